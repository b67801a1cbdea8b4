using System;
using System.Threading;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{    

   /// <summary>
    /// Basic class for communicating with FTDI devices via FTD2XX driver. Provides functions for cross-platform communication handling.    
    /// </summary>    
    [Serializable()]        
    public class FtdiPort:MarshalByRefObject
    {
        /// <summary>
        /// Command for reading low byte of the FTDI chip data bits.
        /// </summary>            
        protected const byte FTDI_CMD_Read_Data_bits_LowByte = 0x81;

        /// <summary>
        /// Command for reading high byte of the FTDI chip data bits.
        /// </summary>     
        protected const byte FTDI_CMD_Read_Data_bits_HighByte = 0x83;            

        /// <summary>
        /// Command for setting low byte of the FTDI chip data bits.
        /// </summary>            
        protected const byte FTDI_CMD_Set_Data_bits_LowByte = 0x80;

        /// <summary>
        /// Command for setting high byte of the FTDI chip data bits.
        /// </summary>           
        protected const byte FTDI_CMD_Set_Data_bits_HighByte = 0x82;                

        /// <summary>
        /// Starts unsignaled; Open sets it, so Wait only blocks between a SetBusy and the matching
        /// ReleaseBusy.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(false); 

        /// <summary>
        /// FTDI device handler.
        /// </summary>
        public FTDI2XX DeviceHandler { get; private set; }

        /// <summary>
        /// FTDI device serial number.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// FTDI device mode.
        /// </summary>
        public Mode Mode { get; protected set; }

        /// <summary>
        /// Global internal variable that represents the current state of the FTDI device data bits.
        /// </summary>
        public byte globalCurrentState { get; set; }

        /// <summary>
        /// Global internal variable that represents the current state of the FTDI device data bits direction.
        /// </summary>
        public byte globalCurrentDirection { get; set; }

        /// <summary>
        /// The high byte's own images of its data bits and their direction, for SetPin and
        /// SetPinDirection.
        /// </summary>
        private byte highCurrentState;
        private byte highCurrentDirection;

        /// <summary>
        /// Total number of AC switches of chiller main/backup
        /// </summary>
        public const uint AC_SWITCH_NUMBER = 2u; 

        /// <summary>
        /// Array representing the state of the AC switches: true stands for open, false - close.
        /// </summary>
        public bool[] AC_Switch_state = new bool[AC_SWITCH_NUMBER];

        /// <summary>
        /// FTDI device output buffer for sending commands.
        /// </summary>
        public byte[] byOutputBuffer;

        /// <summary>
        /// FTDI device input buffer for retrieving data.
        /// </summary>
        public byte[] byInputBuffer;

        /// <summary>
        /// Number of bytes to be sent to FTDI device.
        /// </summary>
        public int dwNumBytesToSend;

        /// <summary>
        /// Number of sent bytes to FTDI device.
        /// </summary>
        public uint dwNumBytesSent;

        /// <summary>
        /// Number of bytes to be read from FTDI device.
        /// </summary>
        public uint dwNumBytesToRead;

        /// <summary>
        /// Number of read bytes from FTDI device.
        /// </summary>
        public uint dwNumBytesRead;

        /// <summary>
        /// Static, so ReadPort, ReadDataBit and the pin group sets are serialized across every
        /// FtdiPort instance in the process, not just per device.
        /// </summary>
        protected static object lockObject = new object();
        /// <summary>
        /// Guards only the write to the device; the shared byte counters and buffers are still
        /// touched outside this lock by AddToBuffer and the reset after it.
        /// </summary>
        private object SendCommandLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="FtdiPort"/> class. Basic class for handling FTDI devices via FTD2XX driver. It creates a new instance of <see cref="FTDI2XX"/>.
        /// </summary>
        public FtdiPort()
        {
            // Open runs before the buffers exist, so anything reached from Open must not touch
            // byOutputBuffer or byInputBuffer.
            Open();

            // 65536 plus two spare bytes; AddToBuffer does no bounds check, so more queued bytes
            // than this without a send throws IndexOutOfRangeException.
            byOutputBuffer = new byte[65536 + 2];
            byInputBuffer = new byte[65536 + 2];
        }

        public void Open()
        {
            // Marks the port as not busy so a Wait issued right after construction or reopen does
            // not block.
            resetEvent.Set();                       

            // Replaces any previous handler without closing it, so callers should Close first when
            // reopening.
            DeviceHandler = new FTDI2XX();
        }

        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease =
                (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // A zero initial lease time gives the remoting object an infinite lifetime, so a
                // remote client's proxy never expires while the process runs.
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }

        public void Wait()
        {
           resetEvent.WaitOne();
        }
        public void SetBusy()
        {
           resetEvent.Reset();
        }
        public void ReleaseBusy()
        {
           resetEvent.Set();
        }

        /// <summary>
        /// Initializes the <see cref="FtdiPort"/>> class with the specified serial number and communication mode. Basic class for handling FTDI devices via FTD2XX driver. It creates a new instance of <see cref="FTDI2XX"/> .
        /// </summary>
        /// <param name="serialNumber">FTDI device serial number.</param>
        /// <param name="mode">Communication mode of the FTDI device.</param>
        public FtdiPort(string serialNumber, Mode mode)
            : this()
        {
            SerialNumber = serialNumber;
            this.Mode = mode;
        }

        /// <summary>
        /// Closes the instance of the <see cref="FTDI2XX"/> if it is open.
        /// </summary>
        public virtual void Close()
        {
            // DeviceHandler is cleared only when it was open; a created but unopened handler
            // survives Close.
            if (DeviceHandler != null && DeviceHandler.IsOpen)
            {
                DeviceHandler.Close();
                DeviceHandler = null;
            }

            // After Close the buffers are null, so any later AddToBuffer throws until InitDevice
            // allocates them again.
            byOutputBuffer = null;
            byInputBuffer = null;
        }

        /// <summary>
        /// Returns a value that indicates whether the instance of the <see cref="FTDI2XX"/> is open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // Throws NullReferenceException after Close, because Close sets DeviceHandler to
                // null.
                return DeviceHandler.IsOpen;
            }
        }

        /// <summary>
        /// Returns true if <see cref="FtdiPort"/> instance is initialized, otherwise it returns false.
        /// </summary>
        public bool isInitialized
        {
            get
            {
                // Same check as IsOpen, so an instance counts as initialized exactly when its
                // device is open, and it also throws after Close.
                return DeviceHandler.IsOpen;
            }
        }

        /// <summary>
        /// Returns value of <see cref="AC_SWITCH_NUMBER"/> variable.
        /// </summary>
        public uint get_AC_SWITCH_NUMBER()
        {
            return AC_SWITCH_NUMBER;
        }

        /// <summary>
        /// Synchronizes MPSSE engine with the device.
        /// </summary>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        protected FTDI2XX.FT_STATUS SyncFtdi()
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;

            // Drops any bytes queued but not sent, so the sync sequence always starts from an
            // empty output buffer.
            dwNumBytesToSend = 0;
            AddToBuffer(0x84);
            ftStatus = SendCommandToDevice();
            // 50 ms gives the chip time to answer before the receive queue is checked; a shorter
            // wait can read a queue that is still filling.
            System.Threading.Thread.Sleep(50);

            ftStatus = DeviceHandler.GetRxBytesAvailable(ref dwNumBytesToRead);
            // Bytes pending here are left over from earlier traffic and would corrupt the echo
            // check below, so sync stops.
            if (dwNumBytesToRead != 0)
            {
                Console.WriteLine(string.Format("Error - MPSSE receive buffer should be empty. ftStatus = {0}", ftStatus));
                return ftStatus;

            }

            // The device is expected to echo this byte preceded by 0xFA; that echo pair is what
            // the loop below looks for.
            AddToBuffer(0xAB);
            SendCommandToDevice();
            System.Threading.Thread.Sleep(50);

            ftStatus = DeviceHandler.GetRxBytesAvailable(ref dwNumBytesToRead);
            if (dwNumBytesToRead == 0)
            {
                Console.WriteLine("No bytes available when we sand BAD command");
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("fails when GetRxBytesAvailable. ftStatus = {0}", ftStatus);
                    return ftStatus;
                }
                    return FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            }
            bool blnBadCommandEchoReceived = false;
            ftStatus = DeviceHandler.Read(byInputBuffer, dwNumBytesToRead, ref dwNumBytesRead);

            // dwNumBytesRead is unsigned, so a read of zero bytes makes the bound wrap to
            // uint.MaxValue and the loop runs past the data.
            for (uint i = 0; i < dwNumBytesRead - 1; i++)
            {
                if (byInputBuffer[i] == 0xFA && byInputBuffer[i + 1] == 0xAB)
                {
                    blnBadCommandEchoReceived = true;
                    break;
                }
            }
            if (blnBadCommandEchoReceived == false)
            {
                Console.WriteLine("Error in synchronizing the MPSSE\n");
                return FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            }
            // After a good echo the queue must stay empty once this byte is sent, or sync is
            // reported as failed.
            AddToBuffer(0x85);
            SendCommandToDevice();
            System.Threading.Thread.Sleep(50);
            ftStatus = DeviceHandler.GetRxBytesAvailable(ref dwNumBytesToRead);

            if (dwNumBytesToRead != 0)
            {
                Console.WriteLine("Error - MPSSE receive buffer should be empty. ftStatus = {0}", ftStatus);
                return ftStatus;
            }
            return FTDI2XX.FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Adds a single <see cref="System.Byte"/> to the FTDI device output buffer.
        /// </summary>
        /// <param name="data"><see cref="System.Byte"/> to be added to the output buffer.</param>
        public void AddToBuffer(byte data)
        {
            // Post-increment: the byte goes at the current count, then the count grows, e.g. three
            // calls fill indexes 0, 1, 2 and leave the count at 3.
            byOutputBuffer[dwNumBytesToSend++] = data;
        }

        /// <summary>
        /// Sends a command to FTDI device via output buffer. 
        /// </summary>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        public FTDI2XX.FT_STATUS SendCommandToDevice()
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;

            lock (SendCommandLock)
            {
                // An empty send is treated as a caller error and throws, unlike
                // SendCommandToDevice_Ex which only returns an error code.
                if (dwNumBytesToSend == 0)
                {
                    throw new Exception("Send CommandToDevice have 0 bytes to send");
                }

                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);

                // A short write is only logged; the returned status still comes from Write alone.
                if (dwNumBytesToSend != dwNumBytesSent)
                {
                    Console.WriteLine("Error..Send CommandToDevice dwNumBytesToSend != dwNumBytesSent. ToSend {0}, Sent {1}, ftStatus={2}", dwNumBytesToSend, dwNumBytesSent, ftStatus);
                }
                if (ftStatus == FTDI2XX.FT_STATUS.FT_IO_ERROR)
                {
                    Console.WriteLine("FATAL Error..Error in initializing the MPSSE {0}, need to reset the ThumbKing device!", ftStatus);
                }
            }
            // Reset outside the lock and on every path that returns, so a failed write still drops
            // the queued bytes rather than resending them.
            dwNumBytesToSend = 0;
            return ftStatus;

        }
        /// <summary>
        /// Sends a command to FTDI device via output buffer - extended (used for Front Panel Status).  
        /// </summary>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>

        public FTDI2XX.FT_STATUS SendCommandToDevice_Ex()
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;

            lock (SendCommandLock)
            {
                if (dwNumBytesToSend == 0)
                {
                    Console.WriteLine("Send CommandToDevice have 0 bytes to send");
                    // Returns without resetting dwNumBytesToSend, which is already zero on this
                    // path.
                    return FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
                }

                ftStatus = DeviceHandler.Write(byOutputBuffer, dwNumBytesToSend, ref dwNumBytesSent);

                if (dwNumBytesToSend != dwNumBytesSent)
                {
                    Console.WriteLine("Error..(Front Panel Status) Send CommandToDevice dwNumBytesToSend != dwNumBytesSent. ToSend {0}, Sent {1}, ftStatus={2}",
                                       dwNumBytesToSend, dwNumBytesSent, ftStatus);
                    // A short write that the driver still reports as OK is taken as a hung device:
                    // the port is cycled and FT_EEPROM_WRITE_FAILED is returned as a marker code.
                    if (ftStatus == FTDI2XX.FT_STATUS.FT_OK)
                    {                                              
                        ftStatus = DeviceHandler.CyclePort();                        

                        // The unsent bytes are dropped, not prepended to the next command.
                        dwNumBytesToSend = 0;
                        return FTDI2XX.FT_STATUS.FT_EEPROM_WRITE_FAILED;
                    }
                }
            }
            dwNumBytesToSend = 0;
            return ftStatus;
        }

        /// <summary>
        /// Reads data bits from FTDI device. 
        /// </summary>
        /// <param name="PortHighLow">Read the data bits of the high byte - True, read the data bits of the low byte - False.</param>
        /// <param name="value">Represents the value of the data bits.</param>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>

        public FTDI2XX.FT_STATUS ReadDataBitsByte_Ex(bool PortHighLow, ref byte value, out bool unresponsive)
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            // Never set to true on any path; callers get the unresponsive state only from the
            // FT_EEPROM_READ_FAILED return code.
            unresponsive = false;

            if (PortHighLow)
                AddToBuffer(FTDI_CMD_Read_Data_bits_HighByte);
            else
                AddToBuffer(FTDI_CMD_Read_Data_bits_LowByte);

            ftStatus = SendCommandToDevice_Ex();
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                Console.WriteLine("Error in SendCommandToDevice (Front Panel Status). device:{0} FT_Status={1}", SerialNumber, ftStatus);                
                return ftStatus;
            }
                uint cnt = 0;
                // Polls up to 10 times at 10 ms, about 100 ms, stopping early on data or on a
                // driver error.
                do
                {
                    cnt++;
                    System.Threading.Thread.Sleep(10);
                    ftStatus = DeviceHandler.GetRxBytesAvailable(ref dwNumBytesToRead);
                } while (dwNumBytesToRead == 0 && ftStatus == FTDI2XX.FT_STATUS.FT_OK && cnt < 10);

                // cnt below 10 means data or an error arrived before the last poll; reaching 10
                // with no data counts as a timeout.
                if (cnt < 10 || dwNumBytesToRead != 0)
                {
                    // OR-ing status codes keeps the result non-OK if either call failed, but the
                    // combined value may not name a single FT_STATUS member.
                    ftStatus |= DeviceHandler.Read(byInputBuffer, dwNumBytesToRead, ref dwNumBytesRead);
                }
                else if (ftStatus == FTDI2XX.FT_STATUS.FT_OK)
                {   
                    Console.WriteLine("Failed to read. Most likely ThumbKing unresponsiveness detected in getFrontPanelStatus");
                    // Cycling the port re-enumerates the USB device, so the handle may need
                    // reopening before the next command.
                    ftStatus = DeviceHandler.CyclePort();
                    
                    if (ftStatus == FTDI2XX.FT_STATUS.FT_OK)
                    {
                        string sSource;
                        string sLog;
                        string sEvent;

                        sSource = "TTK";
                        sLog = "TTK Server";
                        sEvent = "ThumbKing Unresponsive detected during getFrontPanelStatus read. Cycle Port";

                        // Creating an event source normally needs administrator rights and can
                        // throw otherwise.
                        if (!System.Diagnostics.EventLog.SourceExists(sSource))
                            System.Diagnostics.EventLog.CreateEventSource(sSource, sLog);

                        System.Diagnostics.EventLog.WriteEntry(sSource, sEvent, System.Diagnostics.EventLogEntryType.Warning, 700);
                    }
                    // Returned whether or not the cycle succeeded, so callers can tell a timeout
                    // apart from ordinary driver errors.
                    return FTDI2XX.FT_STATUS.FT_EEPROM_READ_FAILED;
                }
                   
                // Only a failure combined with a count other than one aborts; an OK status with
                // several bytes still returns the first byte.
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK && dwNumBytesToRead != 1)
                {
                    Console.WriteLine("Error - GPIO cannot be read\n");
                    return ftStatus;
                }
                // Takes the first byte read; after a timeout with a driver error this may be stale
                // data from an earlier read.
                value = byInputBuffer[0];                
            
            
            return ftStatus;
        }
        /// <summary>
        /// Reads the port value, representing the values of the data pins (PortH or Port L).
        /// </summary>
        /// <param name="portHighLow">Read the data bits of the high byte - True, read the data bits of the low byte - False.</param>
        /// <returns>Byte representing the values of the data pins.</returns>
        public byte ReadPort(bool portHighLow)
        {
            lock (lockObject)
            {
                FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
                if (portHighLow)
                    AddToBuffer(FTDI_CMD_Read_Data_bits_HighByte);
                else
                    AddToBuffer(FTDI_CMD_Read_Data_bits_LowByte);

                ftStatus = SendCommandToDevice();
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {
                    throw new Exception("ReadPortByte");
                }

                uint cnt = 0;
                do
                {

                    cnt++;
                    System.Threading.Thread.Sleep(10);
                    ftStatus = DeviceHandler.GetRxBytesAvailable(ref dwNumBytesToRead);

                } while (dwNumBytesToRead == 0 && ftStatus == FTDI2XX.FT_STATUS.FT_OK && cnt < 10);

                if (cnt < 10 || dwNumBytesToRead != 0)
                {
                    ftStatus |= DeviceHandler.Read(byInputBuffer, dwNumBytesToRead, ref dwNumBytesRead);
                }
                // Throws when the status is bad and the count is not one, or when nothing came.
                if ((ftStatus != FTDI2XX.FT_STATUS.FT_OK && dwNumBytesToRead != 1) || dwNumBytesToRead == 0)
                {
                    throw new Exception("ReadPortByte");
                }

                return byInputBuffer[0];
            }
        }
        /// <summary>
        /// Read a specific bit from FTDI device. 
        /// </summary>
        /// <param name="PortHighLow">Read data bits from the high byte - True, read the data bits of the low byte - False.</param>
        /// <param name="state">Represents the state of the data bit: True - reaD data bit is high, False - read data bit is low.</param>
        /// <param name="bitPos">Position of the data bit. </param>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        public FTDI2XX.FT_STATUS ReadDataBit(bool PortHighLow, ref bool state, byte bitPos)
        {   
            lock (lockObject)
            {
               
                byte all_data_bits = 0;
                byte all_data_bits_temp = 0;
                FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
                bool unresponsive = false;                

                ftStatus = ReadDataBitsByte_Ex(PortHighLow, ref all_data_bits, out unresponsive);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {                    
                    return ftStatus;
                }
                // The pin byte is read twice and the results OR-ed, so a bit reads high if it was
                // high in either sample; e.g. 0x01 then 0x04 gives 0x05.
                ftStatus = ReadDataBitsByte_Ex(PortHighLow, ref all_data_bits_temp, out unresponsive);
                if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
                {                    
                    return ftStatus;
                }

                all_data_bits |= all_data_bits_temp;

                // bitPos must be 0 to 7 to address a pin in the byte; larger values shift outside
                // it and leave the bit clear.
                if ((all_data_bits & (1 << bitPos)) == 0)
                    state = false;
                else
                    state = true;

                return ftStatus;

            }
        }

        /// <summary>
        /// Sets the value of  multiple data bits.
        /// </summary>
        /// <param name="PortHighLow">Set the data bits of the low or high byte.</param>
        /// <param name="State">Represent the data bit current state: true - high, false - low.</param>
        /// <param name="currentDirection">Represent the data bits current direction: true - out, false - input.</param>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        public FTDI2XX.FT_STATUS SetPinsGroup(bool PortHighLow, byte State, byte currentDirection)
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            lock (lockObject)
            {
                if (PortHighLow)
                    AddToBuffer(FTDI_CMD_Set_Data_bits_HighByte);
                else
                    AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);
                AddToBuffer(State);
                AddToBuffer(currentDirection);
                ftStatus = SendCommandToDevice();
            }
            return ftStatus;
        }

        /// <summary>
        /// Returns the current values of all data bits. 
        /// </summary>
        /// <returns>Byte representing the value of all data bits.</returns>
        public byte GetPortCurrentState()
        {
            return globalCurrentState;
        }

        /// <summary>
        /// Returns the current direction of all data bits. 
        /// </summary>
        /// <returns>Byte representing the direction of all data bits.</returns>
        public byte GetPortCurrentDirection()
        {
            return globalCurrentDirection;
        }

        /// <summary>
        /// Sets the data bit to a specific position to high or low.
        /// </summary>
        /// <param name="PortHighLow">Set the data bit of the low or high byte.</param>
        /// <param name="state">Represent the data bit current state: true - high, false - low.</param>
        /// <param name="bitPos">Position of the data bit. </param>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        public FTDI2XX.FT_STATUS SetPin(bool PortHighLow, bool state, byte bitPos)
        {
            byte stateToSet = 0;
            byte currentState = PortHighLow ? highCurrentState : globalCurrentState;
            
            if (state)
            {                

                stateToSet = (byte)(currentState | (byte)(1 << bitPos));                
            }
            else
            {
                stateToSet = (byte)(currentState & (byte)(~(1 << bitPos)));                
            }

            // Cached before the send, so the cache records the new state even if the write fails.
            if (PortHighLow)
                highCurrentState = stateToSet;
            else
                globalCurrentState = stateToSet;            

            return SetPinsGroup(PortHighLow, stateToSet, PortHighLow ? highCurrentDirection : globalCurrentDirection);
        }

        /// <summary>
        /// Sets the direction of the data bit at a specific position.
        /// </summary>
        /// <param name="PortHighLow">Sets the direction value at the low or high byte data pins.</param>
        /// <param name="state">The value (direction) to be set.</param>
        /// <param name="bitPos">The position of the data bit.</param>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        public FTDI2XX.FT_STATUS SetPinDirection(bool PortHighLow, bool state, byte bitPos)
        {
            byte stateToSet;
            byte currentDirection = PortHighLow ? highCurrentDirection : globalCurrentDirection;

            if (state)
            {                
                // A set bit marks the pin as an output and a clear bit an input, e.g. direction
                // 0x00 with bitPos 3 gives 0x08.
                stateToSet = (byte)(currentDirection | (byte)(1 << bitPos));
            }
            else
            {
                stateToSet = (byte)(currentDirection & (byte)(~(1 << bitPos)));
            }

            if (PortHighLow)
                highCurrentDirection = stateToSet;
            else
                globalCurrentDirection = stateToSet;
            
            return SetPinsDirectionGroup(PortHighLow, PortHighLow ? highCurrentState : globalCurrentState, stateToSet);
        }

        /// <summary>
        /// Sets all data bit as INPUT or OUTPUT OR OUTHIGHZ.
        /// </summary>
        /// <param name="PortHighLow">Sets the direction of the low or high byte data bits.</param>
        /// <param name="currentState">Represents the current values of the data bits - true HIGH, false - LOW.</param>
        /// <param name="Direction">Represents the data bits direction - true - OUT, false - INPUT</param>
        /// <returns>Status code <see cref="FTDI2XX.FT_STATUS"/></returns>
        public FTDI2XX.FT_STATUS SetPinsDirectionGroup(bool PortHighLow, byte currentState, byte Direction)
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            lock (lockObject)
            {
                if (PortHighLow)
                    AddToBuffer(FTDI_CMD_Set_Data_bits_HighByte);
                else
                    AddToBuffer(FTDI_CMD_Set_Data_bits_LowByte);

                AddToBuffer(currentState);
                AddToBuffer(Direction);
                ftStatus = SendCommandToDevice();
            }

            return ftStatus;
        }

        /// <summary>
        /// Initialize FTDI device. 
        /// </summary>
        public virtual void InitDevice()
        {
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OK;
            dwNumBytesToSend = 0;
			dwNumBytesSent = 0;
			dwNumBytesToRead = 0;
			dwNumBytesRead = 0;
            // The shadows of both bytes reset to zero, all inputs and all low, matching no command sent yet;
            // the device itself is not written here.
            globalCurrentState = 0x00;
            globalCurrentDirection = 0x00;
            highCurrentState = 0x00;
            highCurrentDirection = 0x00;

            byOutputBuffer = new byte[65536 + 2];
            byInputBuffer = new byte[65536 + 2];
            
            // Throws on failure, so subclasses that call this first never configure a device that
            // did not open.
            ftStatus = DeviceHandler.OpenBySerialNumber(SerialNumber);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                throw new Exception("Failed to Open Port during DeviceInit");
            }
        }
    }
}
