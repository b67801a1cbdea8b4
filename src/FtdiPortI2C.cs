using System;
using System.Windows.Forms;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper {
    /// <summary>
    /// Queues MPSSE command sequences that bit-bang I2C on the low data byte. Bit 0 is SCK, bit 1
    /// drives SDA and bit 2 reads SDA. globalCurrentState and globalCurrentDirection persist
    /// between calls, so each sequence starts from the line levels the previous one left.
    /// </summary>
    [Serializable]
    public class FtdiPortI2C : FtdiPort {
        private const byte MSB_FALLING_EDGE_CLOCK_BYTE_OUT = 0x11;
        private const byte MSB_RISING_EDGE_CLOCK_BIT_IN = 0x22;
        private const byte MSB_FALLING_EDGE_CLOCK_BIT_OUT = 0x13;
        private const byte MSB_RISING_EDGE_CLOCK_BYTE_IN = 0x20;
        public FtdiPortI2C() {
            Mode = Mode.I2C;
        }
        public FtdiPortI2C(string serialNumber) : base(serialNumber, Mode.I2C) {}

        /// <summary>
        /// Never throws. On any failure it closes the handle, writes to the console and returns
        /// normally.
        /// </summary>
        public override void InitDevice()
        {
            base.InitDevice();

            // FT_OK is 0, so OR-ing each step's status leaves it FT_OK only if every step
            // succeeded. A combined nonzero value need not match any single status.
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OK;

            // 0x012a is 298. It is sent LSB first, as 0x2A then 0x01.
            uint divisor = 0x012a; //Set by experiment to be 299khz -> 300khz 

            ftStatus |= DeviceHandler.ResetDevice();
            ftStatus |= DeviceHandler.Purge((uint)FTDI2XX.FT_PURGE.FT_PURGE_RX);
            ftStatus |= DeviceHandler.Purge((uint)FTDI2XX.FT_PURGE.FT_PURGE_TX);
            ftStatus |= DeviceHandler.InTransferSize(65536);
            ftStatus |= DeviceHandler.SetCharacters(0, false, 0, false);
            ftStatus |= DeviceHandler.SetTimeouts(1000, 1000);
            ftStatus |= DeviceHandler.SetLatency(16);
            ftStatus |= DeviceHandler.SetBitMode(0x0, 0x02);

            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                DeviceHandler.Close();
                Console.WriteLine("Error in initializing the MPSSE {0}", ftStatus);
                return;
            }

            // Up to 10 sync attempts, sleeping 100 ms after each failure. The handle is closed
            // after the tenth failure.
            var i = 0;
            ftStatus = FTDI2XX.FT_STATUS.FT_FAILED_TO_WRITE_DEVICE;
            while (i++ < 10)
            {
                ftStatus = SyncFtdi();
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    System.Threading.Thread.Sleep(100);
                    Console.WriteLine("Error in syc MPSSE DeviceHandlerB {0}", ftStatus);
                    if (i == 10)
                    {
                        DeviceHandler.Close();
                        Console.WriteLine("syncFtdi Timeout, DeviceHandler.Close() is successful");
                        return;
                    }
                }
                else
                {
                    break;
                }

            }

            try
            {

                // 0xD0 makes bits 4, 6 and 7 outputs and bits 0-3 inputs.
                globalCurrentDirection = 0xD0;
                var ret = ReadPort(false);
                // 0x37 keeps bits 0-2, 4 and 5. Bit 3 starts low, and bits 6 and 7 are
                // rebuilt from the two switch reads below.
                globalCurrentState = (byte)(ret & 0x37);
                var bit_state = false;
                ftStatus = ReadDataBit(false, ref bit_state, 6);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                    throw new Exception("readDataBit Exception");
                AC_Switch_state[0] = bit_state;
                if (bit_state)
                    globalCurrentState |= 1 << 6;
                else
                    globalCurrentState &= 0xBF;
                ftStatus = ReadDataBit(false, ref bit_state, 7);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                    throw new Exception("readDataBit Exception");
                AC_Switch_state[1] = bit_state;
                if (bit_state)
                    globalCurrentState |= 1 << 7;
                else
                    globalCurrentState &= 0x7F;

                // Configure outputs and set value to inputs
                byOutputBuffer[dwNumBytesToSend++] = FTDI_CMD_Set_Data_bits_LowByte;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentState;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentDirection;
                // The set-data-bits command carries the value byte before the direction byte. The
                // counter is reset after each write so the next command starts at index 0.
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                    throw new Exception("Set data bits Exception");

                dwNumBytesToSend = 0;
                // Disconnect internal connection of TDI and TDO, disable 3-phase clocking, clocking not adaptive.
                byOutputBuffer[dwNumBytesToSend++] = 0x8A;
                byOutputBuffer[dwNumBytesToSend++] = 0x97;
                byOutputBuffer[dwNumBytesToSend++] = 0x8C;
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                    throw new Exception("Set Clocking Exception");
                dwNumBytesToSend = 0;
                // set configuration again
                byOutputBuffer[dwNumBytesToSend++] = FTDI_CMD_Set_Data_bits_LowByte;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentState;
                byOutputBuffer[dwNumBytesToSend++] = globalCurrentDirection;

                //Sets the clock frequency

                byOutputBuffer[dwNumBytesToSend++] = 0x86;	//set Clk to 60/24 div by Divisor+1 Mhz 
                byOutputBuffer[dwNumBytesToSend++] = (byte)(divisor & 0xFF);	//add Divisor LSB
                byOutputBuffer[dwNumBytesToSend++] = (byte)(divisor >> 8 & 0xFF);	//add divisor MSB

                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                    throw new Exception("Set clock divisor Exception");

                dwNumBytesToSend = 0;

                // Turn off loopback of TDI/TDO connection
                System.Threading.Thread.Sleep(20);

                byOutputBuffer[dwNumBytesToSend++] = 0x85;
                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                    throw new Exception("Turn off loop back of TDI/TDO connection Exception");

                dwNumBytesToSend = 0;

                System.Threading.Thread.Sleep(30);

            
            }
            catch (Exception ex)
            {
                DeviceHandler.Close();
                Console.WriteLine("MPSSE for I2C initialization failed - " + ex.Message + ". DeviceHandler.Close() is successful");
            }
        }


        /// <summary>
        /// Only queues commands, and always returns true. The sampled ACK bit is not read here.
        /// </summary>
        public bool SendByteAndCheckACK(byte dwDataSend) {
            // With length bytes 0,0 the MPSSE clocks out one byte, since the length is encoded as
            // count minus one.
            AddToBuffer(MSB_FALLING_EDGE_CLOCK_BYTE_OUT);	// ByteCommand for MPSSE
            AddToBuffer(0);
            AddToBuffer(0);
            AddToBuffer(dwDataSend); //Data

            //Get ACK
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            // Drops SCK, SDA and bit 2 low. The direction keeps SCK as an output and releases SDA
            // so the slave can drive the ACK.
            globalCurrentState &= 0xF8;
            AddToBuffer(globalCurrentState);
            AddToBuffer((byte)((globalCurrentDirection & 0xF9) | 0x01)); //0000 0001

            // Length 0 means one bit is sampled on the rising edge.
            AddToBuffer(MSB_RISING_EDGE_CLOCK_BIT_IN);//Read 1 bit
            AddToBuffer(0x00);

            // Bring clock back down
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(globalCurrentState);
            // 0x03 turns SCK and SDA back into outputs after the ACK bit.
            AddToBuffer((byte)((globalCurrentDirection & 0xFB) | 0x03));

            return true;
        }


        /// <summary>
        /// Start condition: both lines high, then SDA falls while SCK is high, then SCK falls. Each
        /// level is queued four times before moving on.
        /// </summary>
        public void SendStart() {
            uint i;
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                AddToBuffer(globalCurrentState);
                AddToBuffer(globalCurrentDirection);
            }
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                globalCurrentState |= 0x03; //set state of data and clock line high
                globalCurrentDirection &= 0xFC; //Set direction to outputs
                AddToBuffer(globalCurrentState);
                AddToBuffer(globalCurrentDirection);
            }
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                globalCurrentState &= 0xFD; //set state of data line low
                globalCurrentDirection |= 0x02; //apply output
                AddToBuffer(globalCurrentState);
                AddToBuffer(globalCurrentDirection);
            }
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                globalCurrentState &= 0xFE;	//Now set state of clock line low
                globalCurrentDirection |= 0x01;
                AddToBuffer(globalCurrentState);
                AddToBuffer(globalCurrentDirection);
            }
        }

        /// <summary>
        /// Stop condition: both low, then SCK rises with SDA low, then SDA rises while SCK is high.
        /// </summary>
        public void SendStop() {
            uint i;
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                globalCurrentState &= 0xF8;
                AddToBuffer(globalCurrentState);
                AddToBuffer((byte)((globalCurrentDirection & 0xFB) | 0x03));
            }
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                globalCurrentState &= 0xF8;
                globalCurrentState |= 0x01; //Sate of data line low
                AddToBuffer(globalCurrentState);
                AddToBuffer((byte)((globalCurrentDirection & 0xFB) | 0x03));
            }
            for (i = 0; i < 4; i++) // Repeat commands to ensure arrival
            {
                AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                globalCurrentState &= 0xF8;
                globalCurrentState |= 0x03; //State of clk line now high
                AddToBuffer(globalCurrentState);
                AddToBuffer((byte)((globalCurrentDirection & 0xFB) | 0x03));
            }

            // Tristate the lines
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            // Clearing bits 0-2 of the direction turns SCK and both SDA pins into inputs, leaving
            // the bus to its pull-ups.
            globalCurrentState &= 0xFB;
            AddToBuffer(globalCurrentState);
            globalCurrentDirection &= 0xF8; //home state, all lines tristated
            AddToBuffer(globalCurrentDirection);
        }

        /// <summary>
        /// Reads one byte, then clocks out a 1 bit (NACK) to end a read. Returns 0; the byte
        /// arrives in the device's read buffer, not in the return value.
        /// </summary>
        public byte GetDataNack() {
            //In case this is the last byte, we need to say NACK - either when we are reading or writing
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            globalCurrentState &= 0xF8; //low state of clk and data lines
            AddToBuffer(globalCurrentState);
            // Bits 1 and 2 become inputs and only SCK is driven, so the slave owns SDA while the
            // byte is clocked in.
            AddToBuffer((byte)((globalCurrentDirection & 0xF9) | 0x01));

            AddToBuffer(MSB_RISING_EDGE_CLOCK_BYTE_IN); // Command to scan in a byte
            AddToBuffer(0x00);
            AddToBuffer(0x00);

            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            globalCurrentState |= 0x02; //state of data line to high
            AddToBuffer(globalCurrentState);
            AddToBuffer((byte)((globalCurrentDirection & 0xFB) | 0x03));


            AddToBuffer(MSB_FALLING_EDGE_CLOCK_BIT_OUT); // Clock out one bit
            AddToBuffer(0x00);
            // Only the MSB of 0xFF is sent, giving SDA high on the ninth clock.
            AddToBuffer(0xFF);

            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(globalCurrentState);
            AddToBuffer((byte)((globalCurrentDirection & 0xF9) | 0x01));	//tristate the lines
            return 0;
        }

        /// <summary>
        /// Same as GetDataNack, except SDA is driven low on the ninth clock so the slave sends
        /// another byte.
        /// </summary>
        public byte GetDataAck()
        {
            //In case this is not the last byte, we need to say ACK - either when we are reading or writing
            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            globalCurrentState &= 0xF8;
            AddToBuffer(globalCurrentState);
            AddToBuffer((byte)((globalCurrentDirection & 0xF9) | 0x01));

            AddToBuffer(MSB_RISING_EDGE_CLOCK_BYTE_IN); // Command to scan in a byte
            AddToBuffer(0x00);
            AddToBuffer(0x00);

            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            globalCurrentState &= 0xFD; //state of data line low
            AddToBuffer(globalCurrentState);
            AddToBuffer((byte)((globalCurrentDirection & 0xFB) | 0x03));


            AddToBuffer(MSB_FALLING_EDGE_CLOCK_BIT_OUT); // Clock out one bit
            AddToBuffer(0x00);
            // Only the MSB of 0x00 is sent, so SDA is low on the ninth clock, which is the ACK.
            AddToBuffer(0x00);

            AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
            AddToBuffer(globalCurrentState);
            AddToBuffer((byte)((globalCurrentDirection & 0xF9) | 0x01));	//tristate the lines
            return 0;
        }


        public void SpiIsolate(bool desire_state) { //This function isolates and connects the MPSPI isolator, in the I2cAndSpi box mode it has no actual effect
            SetPin(false, desire_state, 4); //desire state is connect = 0, isolate=1
                                //Free pins for I2C config
                                //AD0 (TCK/SK) I2C SCK
                                //AD1 (TDI/DO)o I2C SDAo
                                //AD2 (TDO/DI)i I2C SDAi
                                //AD3 (TMS/CS)     
                                //AD4 (GPIOL0) Spi Active
                                //AD5 (GPIOL1)
                                //AD6 (GPIOL2)
                                //AD7 (GPIOL3) Enlarge

                                //AC0 (GPIOH0)
                                //AC1 (GPIOH1)
                                //AC2 (GPIOH2)
                                //AC3 (GPIOH3)
                                //AC4 (GPIOH4) Sda_pu_ctrl
                                //AC5 (GPIOH5) Scl_pu_ctrl
                                //AC6 (GPIOH6) AC1
                                //AC7 (GPIOH7) AC2
        }

        /// <summary>
        /// Unlike the other methods, this sends the command at once. Example: 400 kHz gives
        /// 60000/400 = 150, halved to 75, minus 1 = 74.
        /// </summary>
        public void SetI2cClock(int clockKhz) {
            // The limit keeps the divisor at 0 or above; 30000 gives exactly 0. A clockKhz of 0
            // throws DivideByZeroException from the integer division.
            if (clockKhz > 30000)
                throw new Exception("Clock can't be >30000Khz");

            int divisor = ((60000 / clockKhz) / 2) - 1;
            AddToBuffer(0x86);
            AddToBuffer((byte)(divisor & 0xFF));
            AddToBuffer((byte)(divisor >> 8 & 0xFF));
            SendCommandToDevice();
        }
    }
}
