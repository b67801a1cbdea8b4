/*
 * Drives an FTDI chip's MPSSE engine as an SPI master by building byte command streams and sending
 * them through the DeviceHandler inherited from FtdiPort. InitDevice must run first: it resets and
 * configures the chip, syncs with it, sets clocking and reads the pin levels into the shared
 * state. Each transfer (SpiRead or SpiWritex) queues a chip-select start sequence, control bits,
 * data in or out and an end sequence with AddToBuffer, then sends them with one
 * SendCommandToDevice call. The fields globalCurrentState and globalCurrentDirection carry the
 * low-byte pin levels and directions from one call to the next, so every helper updates them and
 * later writes build on the result.
 */
using System;
using System.Threading;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    /// <summary>
    /// SPI-mode port; both constructors tag the base with Mode.Spi, and the methods drive only bits
    /// 0-5 of the low data byte.
    /// </summary>
    [Serializable]
    public class FtdiPortSpi : FtdiPort
    {
        public const int TK_SERIAL_DEVICE_ID_LOCATION = 12;
        public const byte FTDI_CMD_Read_Data_bits_LowByte = 0x81;
        public const byte FTDI_CMD_Read_Data_bits_HighByte = 0x83;
        public const byte FTDI_CMD_Set_Data_bits_LowByte = 0x80;
        public const byte FTDI_CMD_Set_Data_bits_HighByte = 0x82;

        /// <summary>
        /// The helpers choose among these opcodes by bit order and edge. A BYTE opcode is followed
        /// by a two-byte count minus one (plus the data when writing); a BIT opcode is followed by
        /// one count-minus-one byte from 0 to 7.
        /// </summary>
        public const byte MSB_RISING_EDGE_CLOCK_BYTE_IN = 0x20;
        public const byte MSB_RISING_EDGE_CLOCK_BIT_OUT = 0x12;
        public const byte MSB_RISING_EDGE_CLOCK_BYTE_OUT = 0x10;
        public const byte MSB_FALLING_EDGE_CLOCK_BYTE_OUT = 0x11;
        public const byte MSB_RISING_EDGE_CLOCK_BIT_IN = 0x22;
        public const byte MSB_FALLING_EDGE_CLOCK_BYTE_IN = 0x24;
        public const byte MSB_FALLING_EDGE_CLOCK_BIT_OUT = 0x13;
        public const byte MSB_FALLING_EDGE_CLOCK_BIT_IN = 0x26;
        public const byte LSB_RISING_EDGE_CLOCK_BYTE_IN = 0x28;
        public const byte LSB_FALLING_EDGE_CLOCK_BYTE_IN = 0x2C;
        public const byte LSB_RISING_EDGE_CLOCK_BIT_OUT = 0x1A;
        public const byte LSB_FALLING_EDGE_CLOCK_BIT_OUT = 0x1B;
        public const byte LSB_RISING_EDGE_CLOCK_BYTE_OUT = 0x18;
        public const byte LSB_FALLING_EDGE_CLOCK_BYTE_OUT = 0x19;
        public const byte LSB_RISING_EDGE_CLOCK_BIT_IN = 0x2A;
        public const byte LSB_FALLING_EDGE_CLOCK_BIT_IN = 0x2E;

        // SPI Pins
        public const byte SPI_CLK_BIT_POS = 0;
        /// <summary>
        /// The helpers use literal masks for these positions: 0x01 for CLK, 0x02 for MOSI, 0x04 for
        /// MISO, and 0x08, 0x10 and 0x20 for CS0-CS2.
        /// </summary>
        public const byte SPI_MOSI_BIT_POS = 1;
        public const byte SPI_MISO_BIT_POS = 2;
        public const byte SPI_CS0_BIT_POS = 3;
        public const byte SPI_CS1_BIT_POS = 4;
        public const byte SPI_CS2_BIT_POS = 5;
        /// <summary>
        /// Covers bits 0-5, the six SPI pin positions above; InitDevice uses it to drop bits 6 and
        /// 7 from the port value it reads back.
        /// </summary>
        public const byte SPI_MASK_OTHERS = 0x3F;
        public FtdiPortSpi()
        {
            this.Mode = Mode.Spi;
        }
        public FtdiPortSpi(string serialNumber)
            : base(serialNumber, Mode.Spi)
        {
        }

        /// <summary>
        /// Brings the chip from reset to SPI idle in fixed stages. A failing stage closes
        /// DeviceHandler and returns without throwing, so the caller learns of a failure only from
        /// the console output.
        /// </summary>
        public override void InitDevice()
        {
            base.InitDevice();
            // The statuses are ORed together, and FT_OK is zero, so one non-OK result leaves the
            // total non-OK; the logged code may then blend several codes.
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OK;
            ftStatus |= DeviceHandler.ResetDevice();
            ftStatus |= DeviceHandler.Purge((uint)FTDI2XX.FT_PURGE.FT_PURGE_RX);
            ftStatus |= DeviceHandler.Purge((uint)FTDI2XX.FT_PURGE.FT_PURGE_TX);
            ftStatus |= DeviceHandler.InTransferSize(65536u);
            ftStatus |= DeviceHandler.SetCharacters(0, false, 0, false);
            // The 1000 ms timeouts cover only this setup batch and are cut to 100 ms once it
            // succeeds.
            ftStatus |= DeviceHandler.SetTimeouts(1000u, 1000u);
            ftStatus |= DeviceHandler.SetLatency(16);
            ftStatus |= DeviceHandler.SetBitMode(0, 2);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                DeviceHandler.Close();
                Console.WriteLine("Error in initializing the MPSSE. FtStatus={0}, SerialNo={1}", ftStatus, SerialNumber);
                return;
            }

            ftStatus = DeviceHandler.SetTimeouts(100u, 100u);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                DeviceHandler.Close();
                Console.WriteLine("Error in Setting timeout MPSSE. FtStatus={0}, SerialNo={1}", ftStatus, SerialNumber);
                return;
            }

            // Makes up to ten SyncFtdi tries, 100 ms apart. attempt reaches 10 on the tenth pass,
            // so a tenth failure closes the device, while a success on any try breaks out with the
            // device open.
            int attempt = 0;
            while (attempt++ < 10)
            {
                ftStatus = SyncFtdi();
                if (ftStatus == FTDI2XX.FT_STATUS.FT_OK)
                {
                    break;
                }
                Console.WriteLine("Error in syc MPSSE DeviceHandlerA {0}", ftStatus);
                Thread.Sleep(100);
                if (attempt == 10)
                {
                    DeviceHandler.Close();
                    Console.WriteLine("syncFtdi Timeout, DeviceHandler.Close() is successful");
                    return;
                }
            }

            try
            {
                // Every low-byte pin starts as an input; SpiSetStartCondition later makes CLK,
                // MOSI and the selected chip select outputs.
                globalCurrentDirection = 0;
                // Sends three one-byte clock-setup opcodes in one write; a failed write throws
                // into the catch below, which closes the device.
                byOutputBuffer[dwNumBytesToSend++] = 0x8A;
                byOutputBuffer[dwNumBytesToSend++] = 0x97;
                byOutputBuffer[dwNumBytesToSend++] = 0x8D;
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    throw new Exception("Set Clocking Exception");
                }
                dwNumBytesToSend = 0;

                byOutputBuffer[dwNumBytesToSend++] = FTDI_CMD_Set_Data_bits_LowByte;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentState;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentDirection;
                // 0x86 followed by 0x01, 0x00 is the command SpiSetSpeed sends, here with divisor
                // 1. By SpiSetSpeed's formula that is its 15000 kHz ceiling (60000 / 15000 / 2 - 1
                // = 1).
                byOutputBuffer[dwNumBytesToSend++] = 0x86;
                byOutputBuffer[dwNumBytesToSend++] = 0x01;
                byOutputBuffer[dwNumBytesToSend++] = 0x00;
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    throw new Exception("Set direction Exception");
                }
                dwNumBytesToSend = 0;
                Thread.Sleep(20);

                byOutputBuffer[dwNumBytesToSend++] = 0x85;
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                dwNumBytesToSend = 0;
                Thread.Sleep(30);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    throw new Exception("Turn off loop back of TDI/TDO connection Exception");
                }

                // Seeds globalCurrentState from the levels read back, masked to bits 0-5 (for
                // example 0xC9 becomes 0x09). Direction is still 0, so every low-byte pin stays an
                // input after this write.
                byte portValue = ReadPort(false);
                globalCurrentState = (byte)(portValue & SPI_MASK_OTHERS);
                byOutputBuffer[dwNumBytesToSend++] = FTDI_CMD_Set_Data_bits_LowByte;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentState;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentDirection;
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                dwNumBytesToSend = 0;
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    throw new Exception("Set reset & clearCmos Exception");
                }
            }
            catch (Exception)
            {
                // Any step that throws ends up here; the exception is dropped after the close, so
                // InitDevice still returns normally.
                DeviceHandler.Close();
            }
        }

        public void SpiSetSpeed(uint khz)
        {
            if (khz > 15000u)
            {
                khz = 15000u;
            }
            // Integer division throughout. 1000 kHz gives 60000 / 1000 / 2 - 1 = 29 (bytes 0x1D,
            // 0x00). Every speed above 10000 kHz yields divisor 1, and khz of 0 throws
            // DivideByZeroException.
            int divisor = 60000 / (int)khz / 2 - 1;
            AddToBuffer(0x86);
            AddToBuffer((byte)(divisor & 0xFF));
            AddToBuffer((byte)((divisor >> 8) & 0xFF));
            SendCommandToDevice();
        }

        /// <summary>
        /// Clearing direction bits 0-5 turns every SPI pin, chip selects included, into an input.
        /// Bits 6 and 7 keep their direction, and the levels in globalCurrentState are resent
        /// unchanged.
        /// </summary>
        public void SpiReleasePins()
        {
            globalCurrentDirection &= 0xC0;
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(globalCurrentState);
            AddToBuffer(globalCurrentDirection);
            SendCommandToDevice();
        }

        /// <summary>
        /// Nonzero ints count as true for the flag arguments. The whole transaction is sent at
        /// once, then the reply is drained into ReadDataBuffer. Returns 1 for an oversized request,
        /// 17 when nothing arrived, and otherwise the status of the last Read.
        /// </summary>
        public uint SpiRead(int chipSelect, int bchipSelectActiveState, int bclockStartState, int bClockInDataBitsMSBFirst, int bClockInDataBitsPosEdge, int dwNumControlBitToWrite, ref byte[] WriteControlBuffer, int bWriteDataBits, int dwNumDataBitsToRead, ref byte[] ReadDataBuffer, ref int dwNumDataBytesReturned)
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            bool chipSelectActiveState = bchipSelectActiveState != 0;
            bool clockStartState = bclockStartState != 0;
            bool msbFirst = bClockInDataBitsMSBFirst != 0;
            bool posEdge = bClockInDataBitsPosEdge != 0;

            // 524288 bits is 65536 bytes, the largest count a BYTE command's 16-bit
            // count-minus-one field can carry (0xFFFF + 1). It also equals the transfer size set
            // in InitDevice.
            if (dwNumControlBitToWrite > 524288)
            {
                return 1u;
            }
            if (dwNumDataBitsToRead > 524288)
            {
                return 1u;
            }

            SpiSetStartCondition(chipSelect, chipSelectActiveState, clockStartState);
            // Control bits use the opposite edge: posEdge true selects the falling-edge write
            // opcodes.
            SpiWriteControlBit(!posEdge, msbFirst, (uint)dwNumControlBitToWrite, ref WriteControlBuffer);
            SpiReadCommand(clockStartState, msbFirst, posEdge, (uint)dwNumDataBitsToRead);
            SpiSetEndCondition(chipSelectActiveState, clockStartState);
            SendCommandToDevice();

            // Rounds up because a trailing bit-read still returns a whole byte: 12 bits give 1 + 1
            // = 2 bytes, while 16 bits give 2.
            uint bytesExpected;
            if (dwNumDataBitsToRead % 8 == 0)
            {
                bytesExpected = (uint)dwNumDataBitsToRead / 8u;
            }
            else
            {
                bytesExpected = (uint)dwNumDataBitsToRead / 8u + 1u;
            }

            uint bytesAvailable = 0u;
            int idlePolls = 0;
            // Polls until the expected count is queued, the status call fails, or no new byte
            // arrives in ten polls 10 ms apart (the 100 ms read timeout that InitDevice sets).
            ftStatus = DeviceHandler.GetRxBytesAvailable(ref bytesAvailable);
            while (bytesAvailable < bytesExpected && ftStatus == FTDI2XX.FT_STATUS.FT_OK && idlePolls < 10)
            {
                uint lastAvailable = bytesAvailable;
                Thread.Sleep(10);
                ftStatus = DeviceHandler.GetRxBytesAvailable(ref bytesAvailable);
                idlePolls = bytesAvailable > lastAvailable ? 0 : idlePolls + 1;
            }

            uint bytesRead = 0u;
            // Surplus bytes are read first and dropped, so the newest bytesExpected bytes reach
            // ReadDataBuffer; 5 available with 2 expected drops 3. With fewer than expected, the
            // uint difference wraps and the int cast turns negative (3 - 5 gives -2), so nothing
            // is dropped.
            int surplus = (int)(bytesAvailable - bytesExpected);
            if (surplus > 0)
            {
                byte[] discard = new byte[surplus];
                ftStatus = DeviceHandler.Read(discard, (uint)surplus, ref bytesRead);
                bytesAvailable -= (uint)surplus;
            }

            if (bytesAvailable > 0u)
            {
                // ReadDataBuffer must hold bytesAvailable bytes. After an idle timeout the
                // returned count can fall short of bytesExpected.
                ftStatus = DeviceHandler.Read(ReadDataBuffer, bytesAvailable, ref bytesRead);
                dwNumDataBytesReturned = (int)bytesRead;
            }
            else
            {
                dwNumDataBytesReturned = 0;
                return 17u;
            }
            return (uint)ftStatus;
        }

        /// <summary>
        /// Uses the same framing as SpiRead but clocks data out. Here the edge flag counts as set
        /// only when it equals 1, whereas SpiRead treats any nonzero value as set; 0 or 2 therefore
        /// select the rising-edge write opcodes for the control bits.
        /// </summary>
        public uint SpiWritex(int chipSelect, int bchipSelectActiveState, int bclockStartState, int bClockInDataBitsMSBFirst, int bClockInDataBitsPosEdge, int dwNumControlBitToWrite, ref byte[] WriteControlBuffer, int dwNumDataBitsToWrite, ref byte[] WriteDataBuffer, ref int WaitDataWriteCompleteInterval)
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            bool chipSelectActiveState = bchipSelectActiveState != 0;
            bool clockStartState = bclockStartState != 0;
            bool msbFirst = bClockInDataBitsMSBFirst != 0;
            bool outClockEdge = bClockInDataBitsPosEdge != 1;

            if (dwNumControlBitToWrite > 524288)
            {
                return 1u;
            }
            if (dwNumDataBitsToWrite > 524288)
            {
                return 1u;
            }

            SpiSetStartCondition(chipSelect, chipSelectActiveState, clockStartState);
            SpiWriteControlBit(outClockEdge, msbFirst, (uint)dwNumControlBitToWrite, ref WriteControlBuffer);
            if (dwNumDataBitsToWrite > 0)
            {
                SpiWriteCommand(clockStartState, msbFirst, (uint)dwNumDataBitsToWrite, ref WriteDataBuffer);
            }
            SpiSetEndCondition(chipSelectActiveState, clockStartState);
            ftStatus = SendCommandToDevice();

            // Polls the transmit queue without sleeping until it empties or the count runs out. An
            // interval of 3 allows up to 4 polls, because the do body runs before the first test.
            // The local copy leaves the caller's ref value unchanged.
            if (WaitDataWriteCompleteInterval > 0)
            {
                int remaining = WaitDataWriteCompleteInterval;
                uint txBytesWaiting = 1u;
                do
                {
                    ftStatus = DeviceHandler.GetTxBytesWaiting(ref txBytesWaiting);
                } while (remaining-- > 0 && txBytesWaiting != 0u);
            }
            return (uint)ftStatus;
        }

        /// <summary>
        /// Queues two set-data writes, so the clock is already at its start level before the chip
        /// select goes active. First write: the chosen CS pin goes to its inactive level (high when
        /// CS_active_state is false) as an output, CLK goes to CK_Start_State, and CLK and MOSI
        /// become outputs with MISO an input. Second write: the CS pin goes active. A ChipSelect
        /// outside 0-2 touches no CS bit.
        /// </summary>
        private void SpiSetStartCondition(int ChipSelect, bool CS_active_state, bool CK_Start_State)
        {
            byte state = globalCurrentState;
            byte direction = globalCurrentDirection;
            switch (ChipSelect)
            {
                case 0:
                    if (!CS_active_state)
                    {
                        state = (byte)(globalCurrentState | 0x08);
                    }
                    else
                    {
                        state = (byte)(globalCurrentState & ~0x08);
                    }
                    direction = (byte)(globalCurrentDirection | 0x08);
                    break;
                case 1:
                    if (!CS_active_state)
                    {
                        state = (byte)(globalCurrentState | 0x10);
                    }
                    else
                    {
                        state = (byte)(globalCurrentState & ~0x10);
                    }
                    direction = (byte)(globalCurrentDirection | 0x10);
                    break;
                case 2:
                    if (!CS_active_state)
                    {
                        state = (byte)(globalCurrentState | 0x20);
                    }
                    else
                    {
                        state = (byte)(globalCurrentState & ~0x20);
                    }
                    direction = (byte)(globalCurrentDirection | 0x20);
                    break;
            }
            globalCurrentState = state;
            globalCurrentDirection = direction;

            if (CK_Start_State)
            {
                state = (byte)(globalCurrentState | 0x01);
            }
            else
            {
                state = (byte)(globalCurrentState & ~0x01);
            }
            // & binds tighter than |, so this reads ((direction | 0x02) & ~0x04) | 0x01; 0x08
            // becomes 0x0B, which is CS0, MOSI and CLK as outputs and MISO as an input.
            direction = (byte)((globalCurrentDirection | 0x02) & ~0x04 | 0x01);
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(state);
            AddToBuffer(direction);
            globalCurrentDirection = direction;
            globalCurrentState = state;

            switch (ChipSelect)
            {
                case 0:
                    if (CS_active_state)
                    {
                        state = (byte)(globalCurrentState | 0x08);
                    }
                    else
                    {
                        state = (byte)(globalCurrentState & ~0x08);
                    }
                    break;
                case 1:
                    if (CS_active_state)
                    {
                        state = (byte)(globalCurrentState | 0x10);
                    }
                    else
                    {
                        state = (byte)(globalCurrentState & ~0x10);
                    }
                    break;
                case 2:
                    if (CS_active_state)
                    {
                        state = (byte)(globalCurrentState | 0x20);
                    }
                    else
                    {
                        state = (byte)(globalCurrentState & ~0x20);
                    }
                    break;
            }
            globalCurrentState = state;

            if (CK_Start_State)
            {
                state = (byte)(globalCurrentState | 0x01);
            }
            else
            {
                state = (byte)(globalCurrentState & ~0x01);
            }
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(state);
            AddToBuffer(globalCurrentDirection);
            globalCurrentState = state;
        }

        /// <summary>
        /// Whole bytes go out in one byte-out command: the count minus one, low byte first, then
        /// the data. Leftover bits go out in one bit-out command. For 20 bits: count 0x01, 0x00
        /// with bytes [0] and [1], then a bit command with (20 - 1) % 8 = 3, meaning 4 bits from
        /// byte [2]. Zero bits queue nothing.
        /// </summary>
        private void SpiWriteControlBit(bool bOutBitsClockEdge, bool bClockOutBitsMSBFirst, uint dwNumControlBitToWrite, ref byte[] WriteControlBuffer)
        {
            uint byteCount = dwNumControlBitToWrite / 8u;
            uint index = 0u;
            if (byteCount > 0u)
            {
                if (bClockOutBitsMSBFirst)
                {
                    if (bOutBitsClockEdge)
                    {
                        AddToBuffer(MSB_RISING_EDGE_CLOCK_BYTE_OUT);
                    }
                    else
                    {
                        AddToBuffer(MSB_FALLING_EDGE_CLOCK_BYTE_OUT);
                    }
                }
                else if (bOutBitsClockEdge)
                {
                    AddToBuffer(LSB_RISING_EDGE_CLOCK_BYTE_OUT);
                }
                else
                {
                    AddToBuffer(LSB_FALLING_EDGE_CLOCK_BYTE_OUT);
                }
                AddToBuffer((byte)((byteCount - 1u) % 256u));
                AddToBuffer((byte)((byteCount - 1u) / 256u));
                // After the loop, index equals byteCount, so the trailing-bit command takes the
                // next unsent byte; with fewer than 8 bits, index stays 0.
                for (index = 0u; index < byteCount; index++)
                {
                    AddToBuffer(WriteControlBuffer[index]);
                }
            }

            if (dwNumControlBitToWrite % 8u != 0u)
            {
                if (bClockOutBitsMSBFirst)
                {
                    if (bOutBitsClockEdge)
                    {
                        AddToBuffer(MSB_RISING_EDGE_CLOCK_BIT_OUT);
                    }
                    else
                    {
                        AddToBuffer(MSB_FALLING_EDGE_CLOCK_BIT_OUT);
                    }
                }
                else if (bOutBitsClockEdge)
                {
                    AddToBuffer(LSB_RISING_EDGE_CLOCK_BIT_OUT);
                }
                else
                {
                    AddToBuffer(LSB_FALLING_EDGE_CLOCK_BIT_OUT);
                }
                AddToBuffer((byte)((dwNumControlBitToWrite - 1u) % 8u));
                AddToBuffer(WriteControlBuffer[index]);
            }
        }

        /// <summary>
        /// Mirrors SpiWriteControlBit with read opcodes and no data. The edge follows the clock's
        /// start level: low picks the rising-edge opcodes and high the falling-edge ones. For 12
        /// bits: a byte-in with count 0x00, 0x00 (one byte), then a bit-in with 11 % 8 = 3 (four
        /// bits), so two bytes come back.
        /// </summary>
        private void SpiReadCommand(bool bclockStartState, bool bClockInDataBitsMSBFirst, bool bClockInDataBitsPosEdge, uint dwNumDataBitsToRead)
        {
            uint byteCount = dwNumDataBitsToRead / 8u;
            if (byteCount > 0u)
            {
                if (bClockInDataBitsMSBFirst)
                {
                    if (!bclockStartState)
                    {
                        AddToBuffer(MSB_RISING_EDGE_CLOCK_BYTE_IN);
                    }
                    else
                    {
                        AddToBuffer(MSB_FALLING_EDGE_CLOCK_BYTE_IN);
                    }
                }
                else if (!bclockStartState)
                {
                    AddToBuffer(LSB_RISING_EDGE_CLOCK_BYTE_IN);
                }
                else
                {
                    AddToBuffer(LSB_FALLING_EDGE_CLOCK_BYTE_IN);
                }
                AddToBuffer((byte)((byteCount - 1u) % 256u));
                AddToBuffer((byte)((byteCount - 1u) / 256u));
            }

            if (dwNumDataBitsToRead % 8u != 0u)
            {
                if (bClockInDataBitsMSBFirst)
                {
                    if (!bclockStartState)
                    {
                        AddToBuffer(MSB_RISING_EDGE_CLOCK_BIT_IN);
                    }
                    else
                    {
                        AddToBuffer(MSB_FALLING_EDGE_CLOCK_BIT_IN);
                    }
                }
                else if (!bclockStartState)
                {
                    AddToBuffer(LSB_RISING_EDGE_CLOCK_BIT_IN);
                }
                else
                {
                    AddToBuffer(LSB_FALLING_EDGE_CLOCK_BIT_IN);
                }
                AddToBuffer((byte)((dwNumDataBitsToRead - 1u) % 8u));
            }
        }

        /// <summary>
        /// Deactivates all three chip selects (mask 0x38) in one write, clearing them when
        /// CS_active_state is true and setting them otherwise. A second write returns the clock to
        /// its start level, and directions are resent unchanged.
        /// </summary>
        private void SpiSetEndCondition(bool CS_active_state, bool CK_Start_State)
        {
            byte state;
            if (CS_active_state)
            {
                state = (byte)(globalCurrentState & ~0x08 & ~0x10 & ~0x20);
            }
            else
            {
                state = (byte)(globalCurrentState | 0x08 | 0x10 | 0x20);
            }
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(state);
            AddToBuffer(globalCurrentDirection);
            globalCurrentState = state;

            if (CK_Start_State)
            {
                state = (byte)(globalCurrentState | 0x01);
            }
            else
            {
                state = (byte)(globalCurrentState & ~0x01);
            }
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(state);
            AddToBuffer(globalCurrentDirection);
            globalCurrentState = state;
        }

        /// <summary>
        /// Same layout as SpiWriteControlBit, but the edge follows bclockStartState: true picks the
        /// rising-edge write opcodes and false the falling-edge ones. WriteDataBuffer needs
        /// ceil(bits / 8) bytes.
        /// </summary>
        private void SpiWriteCommand(bool bclockStartState, bool bClockOutDataBitsMSBFirst, uint dwNumDataBitsToWrite, ref byte[] WriteDataBuffer)
        {
            uint byteCount = dwNumDataBitsToWrite / 8u;
            uint index = 0u;
            if (byteCount > 0u)
            {
                if (bClockOutDataBitsMSBFirst)
                {
                    if (bclockStartState)
                    {
                        AddToBuffer(MSB_RISING_EDGE_CLOCK_BYTE_OUT);
                    }
                    else
                    {
                        AddToBuffer(MSB_FALLING_EDGE_CLOCK_BYTE_OUT);
                    }
                }
                else if (bclockStartState)
                {
                    AddToBuffer(LSB_RISING_EDGE_CLOCK_BYTE_OUT);
                }
                else
                {
                    AddToBuffer(LSB_FALLING_EDGE_CLOCK_BYTE_OUT);
                }
                AddToBuffer((byte)((byteCount - 1u) % 256u));
                AddToBuffer((byte)((byteCount - 1u) / 256u));
                for (index = 0u; index < byteCount; index++)
                {
                    AddToBuffer(WriteDataBuffer[index]);
                }
            }

            if (dwNumDataBitsToWrite % 8u != 0u)
            {
                if (bClockOutDataBitsMSBFirst)
                {
                    if (bclockStartState)
                    {
                        AddToBuffer(MSB_RISING_EDGE_CLOCK_BIT_OUT);
                    }
                    else
                    {
                        AddToBuffer(MSB_FALLING_EDGE_CLOCK_BIT_OUT);
                    }
                }
                else if (bclockStartState)
                {
                    AddToBuffer(LSB_RISING_EDGE_CLOCK_BIT_OUT);
                }
                else
                {
                    AddToBuffer(LSB_FALLING_EDGE_CLOCK_BIT_OUT);
                }
                AddToBuffer((byte)((dwNumDataBitsToWrite - 1u) % 8u));
                AddToBuffer(WriteDataBuffer[index]);
            }
        }
    }
}
