/*
 * Opens one channel of a high-speed device through the native ftcspi.dll SPI library and exposes
 * clocked write, read and clock-setting calls on it. The constructor chooses channel "A" for an
 * even device index and "B" for an odd one. Open then counts the devices, looks up the name,
 * location ID and channel for that index, opens the device into ftHandle and initializes it with
 * the given clock divisor. WriteHiSpeedDevice, ReadHiSpeedDevice and SetClock all pass that stored
 * handle, so Open has to succeed before them and Close ends the session. The write, read and clock
 * calls keep the native status in ftStatus and turn any non-success value into an Exception that
 * carries the code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    /// <summary>
    /// SPI WRAPPER CLASS
    /// </summary>
    public class SpiWrapper
    {
        #region CONSTANTS

        /// <summary>
        /// Status value that the wrapper methods compare native return codes against; any other
        /// value is handled as a failure.
        /// </summary>
        const uint FTC_SUCCESS = 0;
        const uint FTC_DEVICE_IN_USE = 27;

        /// <summary>
        /// The name and channel byte buffers below are allocated with these sizes, and Open passes
        /// the same values as the buffer lengths, so a size and its buffer must change together.
        /// </summary>
        const uint MAX_NUM_DEVICE_NAME_CHARS = 100;
        const uint MAX_NUM_CHANNEL_CHARS = 5;
        const uint MAX_NUM_DLL_VERSION_CHARS = 10;
        const uint MAX_NUM_ERROR_MESSAGE_CHARS = 100;

        const uint MAX_FREQ_93LC56_CLOCK_DIVISOR = 29;
        const bool ADBUS3ChipSelect = false;               //   ACTIVE LOW FOR THE 93LC56B SPI EEPROM CHIP SELECT PIN
        const uint ADBUS2DataIn = 0;                        //   ADBUS2 (DATAIN) PIN HIGH WHEN 93LC56B SPI EEPROM IS BUSY

        const int WRITE_CONTROL_BUFFER_SIZE = 256;
        const int WRITE_DATA_BUFFER_SIZE = 65536;
        /// <summary>
        /// ReadHiSpeedDevice allocates its native read buffer at this size on every call and then
        /// trims the result to the byte count the library reports.
        /// </summary>
        const int READ_DATA_BUFFER_SIZE = 65536;
        const int READ_CMDS_DATA_BUFFER_SIZE = 131071;

        const uint SPIEWENCmdIndex = 0;
        const uint SPIEWDSCmdIndex = 1;
        const uint SPIERALCmdIndex = 2;

        const uint MAX_SPI_93LC56_CHIP_SIZE_IN_WORDS = 128;
        const uint NUM_93LC56B_CMD_CONTROL_BITS = 11;
        const uint NUM_93LC56B_CMD_CONTROL_BYTES = 2;

        const uint NUM_93LC56B_CMD_DATA_BITS = 16;
        const uint NUM_93LC56B_CMD_DATA_BYTES = 2;
        #endregion

        #region Variables

        /// <summary>
        /// Set only by the int constructor; its parity picks ftdiChannel, and Open both checks it
        /// against the reported device count and passes it as the lookup index. With the default
        /// constructor it stays 0 and ftdiChannel stays empty.
        /// </summary>
        int deviceIndex;
        /// <summary>
        /// Status of the most recent wrapped call that stores one, so after a method throws it
        /// still holds the code that caused the exception.
        /// </summary>
        uint ftStatus;
        string ftdiChannel = "";
        /// <summary>
        /// IntPtr.Zero means no device is open. Open fills it through SPI_OpenHiSpeedDevice, Close
        /// resets it, and the write, read and SetClock calls pass it to the library as it is.
        /// </summary>
        IntPtr ftHandle = IntPtr.Zero;
        /// <summary>
        /// Filled by SPI_GetHiSpeedDeviceNameLocIDChannel; Open decodes it as ASCII and keeps only
        /// the text before the first NUL byte, so leftover bytes from an earlier, longer value do
        /// not leak into the result.
        /// </summary>
        byte[] byteHiSpeedDeviceName = new byte[MAX_NUM_DEVICE_NAME_CHARS];
        byte[] byteHiSpeedDeviceChannel = new byte[MAX_NUM_CHANNEL_CHARS];
        /// <summary>
        /// Starts at 0xFFFFFFFF so that the first increment in Open's loop wraps it to 0 under
        /// unchecked uint arithmetic.
        /// </summary>
        uint hiSpeedDeviceIndex = 0xFFFFFFFF;

        public bool bClockPinState=false;
        public bool bDataOutPinState = false;
        public bool bChipSelectPinState = false;
        public bool ChipSelectPin = false;

        public bool bWaitDataWriteComplete = false;
        public uint WaitDataWritePin = 0;
        public bool bDataWriteCompleteState = false;
        public uint DataWriteTimeoutmSecs = 0;

        public bool bPin1State = false;
        public bool bPin1ActiveState = false;
        public bool bPin2State = false;
        public bool bPin2ActiveState = false;
        public bool bPin3State = false;
        public bool bPin3ActiveState = false;
        public bool bPin4State = false;
        public bool bPin4ActiveState = false;
        public bool bPin5State = false;
        public bool bPin5ActiveState = false;
        public bool bPin6State = false;
        public bool bPin6ActiveState = false;
        public bool bPin7State = false;
        public bool bPin7ActiveState = false;
        public bool bPin8State = false;
        public bool bPin8ActiveState = false;

        /// <summary>
        /// Type codes start at 1, so FT4232H_DEVICE_TYPE is implicitly 2, the same value the
        /// namespace-level enum spells out.
        /// </summary>
        private enum HI_SPEED_DEVICE_TYPES
        {
            FT2232H_DEVICE_TYPE = 1,
            FT4232H_DEVICE_TYPE
        }

        /// <summary>
        /// The nested structs are passed by ref to the native imports, so the order and number of
        /// their fields define the memory layout the library reads. Each bool field is marshalled
        /// by default as a 4-byte Win32 BOOL, not as a single byte.
        /// </summary>
        public struct FTC_CHIP_SELECT_PINS
        {
            public bool bADBUS3ChipSelectPinState;
            public bool bADBUS4GPIOL1PinState;
            public bool bADBUS5GPIOL2PinState;
            public bool bADBUS6GPIOL3PinState;
            public bool bADBUS7GPIOL4PinState;
        };

        /// <summary>
        /// Only the SPI_CloseDevice import takes this struct; Close calls SPI_Close, which takes
        /// the handle alone.
        /// </summary>
        public struct FTC_CLOSE_FINAL_STATE_PINS
        {
            public bool bTCKPinState;
            public bool bTCKPinActiveState;
            public bool bTDIPinState;
            public bool bTDIPinActiveState;
            public bool bTMSPinState;
            public bool bTMSPinActiveState;
        };



        public struct FTC_HIGHER_OUTPUT_PINS
        {
            public bool bPin1State;
            public bool bPin1ActiveState;
            public bool bPin2State;
            public bool bPin2ActiveState;
            public bool bPin3State;
            public bool bPin3ActiveState;
            public bool bPin4State;
            public bool bPin4ActiveState;
        };

        /// <summary>
        /// Start condition for the write and read calls. WriteHiSpeedDevice1 fills its four fields
        /// in declaration order from a four-element bool array.
        /// </summary>
        public struct FTC_INIT_CONDITION
        {
            public bool bClockPinState;
            public bool bDataOutPinState;
            public bool bChipSelectPinState;
            public bool ChipSelectPin;
        };

        public struct FTC_INPUT_OUTPUT_PINS
        {
            public bool bPin1InputOutputState;
            public bool bPin1LowHighState;
            public bool bPin2InputOutputState;
            public bool bPin2LowHighState;
            public bool bPin3InputOutputState;
            public bool bPin3LowHighState;
            public bool bPin4InputOutputState;
            public bool bPin4LowHighState;
        };

        public struct FTC_LOW_HIGH_PINS
        {
            public bool bPin1LowHighState;
            public bool bPin2LowHighState;
            public bool bPin3LowHighState;
            public bool bPin4LowHighState;
        };

        /// <summary>
        /// Two uint fields sit between the bools, which matters for the marshalled layout.
        /// WriteHiSpeedDevice1 builds this struct from a four-element int array.
        /// </summary>
        public struct FTC_WAIT_DATA_WRITE
        {
	        public bool bWaitDataWriteComplete;
	        public uint WaitDataWritePin;
	        public bool bDataWriteCompleteState;
	        public uint DataWriteTimeoutmSecs;
        };


        /// <summary>
        /// Sixteen flags arranged as State and ActiveState pairs for pins 1 to 8.
        /// WriteHiSpeedDevice1 maps even array indexes to states and odd indexes to active states.
        /// </summary>
        public struct FTH_HIGHER_OUTPUT_PINS
        {
            public bool bPin1State;
            public bool bPin1ActiveState;
            public bool bPin2State;
            public bool bPin2ActiveState;
            public bool bPin3State;
            public bool bPin3ActiveState;
            public bool bPin4State;
            public bool bPin4ActiveState;
            public bool bPin5State;
            public bool bPin5ActiveState;
            public bool bPin6State;
            public bool bPin6ActiveState;
            public bool bPin7State;
            public bool bPin7ActiveState;
            public bool bPin8State;
            public bool bPin8ActiveState;
        };

        /// <summary>
        /// Passed with the chip-select struct to SPI_SetHiSpeedDeviceGPIOs, pairing a direction
        /// flag and a level flag for each of eight pins.
        /// </summary>
        public struct FTH_INPUT_OUTPUT_PINS
        {
            public bool bPin1InputOutputState;
            public bool bPin1LowHighState;
            public bool bPin2InputOutputState;
            public bool bPin2LowHighState;
            public bool bPin3InputOutputState;
            public bool bPin3LowHighState;
            public bool bPin4InputOutputState;
            public bool bPin4LowHighState;
            public bool bPin5InputOutputState;
            public bool bPin5LowHighState;
            public bool bPin6InputOutputState;
            public bool bPin6LowHighState;
            public bool bPin7InputOutputState;
            public bool bPin7LowHighState;
            public bool bPin8InputOutputState;
            public bool bPin8LowHighState;
        };

        /// <summary>
        /// Receives the eight pin levels through the out parameter of SPI_GetHiSpeedDeviceGPIOs.
        /// </summary>
        public struct FTH_LOW_HIGH_PINS
        {
            public bool bPin1LowHighState;
            public bool bPin2LowHighState;
            public bool bPin3LowHighState;
            public bool bPin4LowHighState;
            public bool bPin5LowHighState;
            public bool bPin6LowHighState;
            public bool bPin7LowHighState;
            public bool bPin8LowHighState;
        };

        #endregion

        #region DLL IMPORTS

        /// <summary>
        /// Every import uses the Cdecl convention and returns a uint status. Only this one gives an
        /// EntryPoint; the others are bound by their C# method name, so renaming an extern method
        /// changes the export it looks for.
        /// </summary>
        [DllImport("ftcspi.dll", EntryPoint = "SPI_GetDllVersion", CallingConvention = CallingConvention.Cdecl)]
        static extern uint GetDllVersion(byte[] pDllVersion,
                                         uint bufferSize);

        /// <summary>
        /// With no CharSet given, the string parameter is marshalled as an ANSI string, and the
        /// message is written into the caller's byte buffer up to bufferSize bytes.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetErrorCodeString(string language,
                                                  uint statusCode,
                                                  byte[] pErrorMessage,
                                                  uint bufferSize);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetNumHiSpeedDevices(ref uint NumHiSpeedDevices);

        /// <summary>
        /// Writes the device name and channel into the two byte buffers, limited by the sizes
        /// given, and returns the location ID and device type through the ref parameters.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetHiSpeedDeviceNameLocIDChannel(uint deviceNameIndex,
                                                                byte[] pDeviceName,
                                                                uint deviceNameBufferSize,
                                                                ref uint locationID,
                                                                byte[] pChannel,
                                                                uint channelBufferSize,
                                                                ref uint hiSpeedDeviceType);

        /// <summary>
        /// Both strings are marshalled as ANSI, and the handle comes back through the ref
        /// parameter; Open passes in the values decoded from the lookup.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_OpenHiSpeedDevice(string DeviceName,
                                                 uint locationID,
                                                 string channel,
                                                 ref IntPtr pftHandle);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetHiSpeedDeviceType(IntPtr ftHandle,
                                                    ref uint hiSpeedDeviceType);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_Close(IntPtr ftHandle);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_CloseDevice(IntPtr ftHandle,
                                           ref FTC_CLOSE_FINAL_STATE_PINS pCloseFinalStatePinsData);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_InitDevice(IntPtr ftHandle,
                                          uint clockDivisor);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_TurnOnDivideByFiveClockingHiSpeedDevice(IntPtr ftHandle);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_TurnOffDivideByFiveClockingHiSpeedDevice(IntPtr ftHandle);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_SetDeviceLatencyTimer(IntPtr ftHandle,
                                                     byte timerValue);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetDeviceLatencyTimer(IntPtr ftHandle,
                                                     ref byte timerValue);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetHiSpeedDeviceClock(uint ClockDivisor,
                                                     ref uint clockFrequencyHz);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetClock(uint clockDivisor,
                                         ref uint clockFrequencyHz);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_SetClock(IntPtr ftHandle,
                                         uint clockDivisor,
                                         ref uint clockFrequencyHz);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_SetLoopback(IntPtr ftHandle,
                                           bool bLoopBackState);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_SetHiSpeedDeviceGPIOs(IntPtr ftHandle,
                                                     ref FTC_CHIP_SELECT_PINS pChipSelectsDisableStates,
                                                     ref FTH_INPUT_OUTPUT_PINS pHighInputOutputPinsData);

        /// <summary>
        /// The eight pin levels come back in the out struct, so the caller does not need to
        /// initialize it.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_GetHiSpeedDeviceGPIOs (IntPtr ftHandle,
                                                     out FTH_LOW_HIGH_PINS pHighPinsInputData);
        /// <summary>
        /// Control and data bytes travel in separate arrays, each with its own bit count and byte
        /// count. The ref structs give the start condition, the optional wait for write completion
        /// and the high-pin states.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_WriteHiSpeedDevice(IntPtr ftHandle,
                                                  ref FTC_INIT_CONDITION pWriteStartCondition,
                                                  bool bClockOutDataBitsMSBFirst,
                                                  bool bClockOutDataBitsPosEdge,
                                                  uint numControlBitsToWrite,
                                                  byte[] pWriteControlBuffer,
                                                  uint numControlBytesToWrite,
                                                  bool bWriteDataBits,
                                                  uint numDataBitsToWrite,
                                                  byte[] pWriteDataBuffer,
                                                  uint numDataBytesToWrite,
                                                  ref FTC_WAIT_DATA_WRITE pWaitDataWriteComplete,
                                                  ref FTH_HIGHER_OUTPUT_PINS pHighPinsWriteActiveStates);

        /// <summary>
        /// The library writes the read bytes into pReadDataBuffer and the count it wrote into
        /// pnumDataBytesReturned, so the buffer has to be large enough for numDataBitsToRead.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_ReadHiSpeedDevice(IntPtr ftHandle,
                                                 ref FTC_INIT_CONDITION pReadStartCondition,
                                                 bool bClockOutControBitsMSBFirst,
                                                 bool bClockOutControBitsPosEdge,
                                                 uint numControlBitsToWrite,
                                                 byte[] pWriteControlBuffer,
                                                 uint numControlBytesToWrite,
                                                 bool bClockInDataBitsMSBFirst,
                                                 bool bClockInDataBitsPosEdge,
                                                 uint numDataBitsToRead,
                                                 byte[] pReadDataBuffer,
                                                 out uint pnumDataBytesReturned,
                                                 ref FTH_HIGHER_OUTPUT_PINS pHighPinsReadActiveStates);

        /// <summary>
        /// Together with the next two imports, this one handles queued reads: the sequence is
        /// cleared, read commands are added, and the whole queue is run with its data returned in a
        /// single buffer.
        /// </summary>
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_ClearDeviceCmdSequence(IntPtr ftHandle);

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_AddHiSpeedDeviceReadCmd(IntPtr ftHandle,
                                                       ref FTC_INIT_CONDITION pReadStartCondition,
                                                       bool bClockOutControBitsMSBFirst,
                                                       bool bClockOutControBitsPosEdge,
                                                       uint numControlBitsToWrite,
                                                       byte[] pWriteControlBuffer,
                                                       uint numControlBytesToWrite,
                                                       bool bClockInDataBitsMSBFirst,
                                                       bool bClockInDataBitsPosEdge,
                                                       uint numDataBitsToRead,
                                                       ref FTH_HIGHER_OUTPUT_PINS pHighPinsReadActiveStates) ;
        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint SPI_ExecuteDeviceCmdSequence(IntPtr ftHandle,
                                                        byte[] pReadCmdSequenceDataBuffer,
                                                        out uint pnumDataBytesReturned);

        #endregion Dll Imports

        #region Construction

        /// <summary>
        ///  Default Constructor
        /// </summary>
        public SpiWrapper() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpiWrapper(int deviceIndex)
        {
            ftHandle = IntPtr.Zero;
            this.deviceIndex = deviceIndex;

            // The channel letter comes only from parity: index 0 gives "A", 1 gives "B", 2 gives
            // "A" and 3 gives "B".
            if (deviceIndex % 2 == 0)
            {
                ftdiChannel = "A";
            }
            else
            {
                ftdiChannel = "B";
            }
        }

        #endregion

        #region Public Methods


        //*****************************************************************************
        //  NAME:           Open         
        //  DESCRIPTION:    Opens and initializes the FTDI device channel
        //  INPUTS:         clkDivisor Clock divisor indicates the speed of the serial communication
        //  OUTPUT:         none
        //*****************************************************************************
        public void Open(uint clkDivisor)
        {
            // Stays empty unless a lookup succeeds, and it is this value that is later passed to
            // SPI_OpenHiSpeedDevice.
            string channel = string.Empty;
            
            string deviceName;
            uint hiSpeedDeviceNumber = 0;
            uint locationID = 0;
            uint hiSpeedDeviceType = 0;

            try
            {
                // A failed count call or a count of zero goes to the else branch, which throws
                // without opening anything.
                ftStatus = SpiWrapper.SPI_GetNumHiSpeedDevices(ref hiSpeedDeviceNumber);
                if (ftStatus == FTC_SUCCESS && hiSpeedDeviceNumber > 0)
                {
                    // Valid indexes lie from 0 up to one below the count; for example, with 2
                    // devices, index 2 throws here.
                    if (deviceIndex >= hiSpeedDeviceNumber)
                    {
                        throw new Exception(string.Format("Incorrect device number it should be < {0} ", hiSpeedDeviceNumber));
                    }
                    do
                    {
                        // On the first pass the counter wraps from 0xFFFFFFFF to 0. The lookup
                        // itself is always given deviceIndex, not this counter.
                        hiSpeedDeviceIndex += 1;
                        ftStatus = SPI_GetHiSpeedDeviceNameLocIDChannel((uint)deviceIndex,
                                                                         byteHiSpeedDeviceName,
                                                                         MAX_NUM_DEVICE_NAME_CHARS,
                                                                         ref locationID,
                                                                         byteHiSpeedDeviceChannel,
                                                                         MAX_NUM_CHANNEL_CHARS,
                                                                         ref hiSpeedDeviceType);
                        if (ftStatus == FTC_SUCCESS)
                        {
                            channel = Encoding.ASCII.GetString(byteHiSpeedDeviceChannel);
                            // This keeps the text before the first NUL. If the buffer holds no
                            // NUL, IndexOf returns -1 and Substring throws
                            // ArgumentOutOfRangeException.
                            channel = channel.Substring(0, channel.IndexOf("\0"));
                            
                        }
                    }
                    // The loop repeats only while the lookup succeeds, the counter is below the
                    // device count, the returned channel differs from ftdiChannel (ignoring case
                    // and surrounding spaces), and the counter is not equal to deviceIndex. For
                    // example, with deviceIndex 1 and a returned channel "B", it stops after the
                    // first pass.
                    while( (ftStatus == FTC_SUCCESS)
                        && ((hiSpeedDeviceIndex < hiSpeedDeviceNumber)
                        && (channel != null && (channel.Trim().ToLower() != ftdiChannel.Trim().ToLower())
                        &&  (hiSpeedDeviceIndex != deviceIndex))));
                    
                    // Decoded from whatever the buffer holds after the loop and cut at the first
                    // NUL, the same way the channel is, so a buffer with no NUL throws here as
                    // well.
                    deviceName = Encoding.ASCII.GetString(byteHiSpeedDeviceName);
                    deviceName = deviceName.Substring(0, deviceName.IndexOf("\0"));

                    // Name, location ID and channel come from the same lookup. If the open fails,
                    // the method throws before InitDevice, and ftHandle is left as the library set
                    // it.
                    if (SPI_OpenHiSpeedDevice(deviceName, locationID, channel, ref ftHandle) != FTC_SUCCESS)
                    {
                        throw new Exception("Can not open FTDI device!");
                    }
                    // Initialization runs only when the open produced a non-zero handle, and
                    // clkDivisor is passed through unchanged.
                    if (ftHandle != IntPtr.Zero)
                    {
                        if (SPI_InitDevice(ftHandle, clkDivisor) != FTC_SUCCESS)
                        {
                            throw new Exception("Can not Init FTDI device!");
                        }
                    }
                 }
                else
                {
                    throw new Exception("Can detect connected FTDI device!");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Public wrapper methods

        /// <summary>
        /// Unpacks flat arrays into the marshalled structs: four bools for the start condition,
        /// four ints for the write wait and sixteen bools for the high pins. A shorter array throws
        /// IndexOutOfRangeException before the native call, and extra elements are ignored.
        /// </summary>
        public void WriteHiSpeedDevice1(bool[] pWriteStartCondition, bool bClockOutDataBitsMSBFirst,
                                                  bool bClockOutDataBitsPosEdge,
                                                  uint numControlBitsToWrite,
                                                  byte[] pWriteControlBuffer,
                                                  uint numControlBytesToWrite,
                                                  bool bWriteDataBits,
                                                  uint numDataBitsToWrite,
                                                  byte[] pWriteDataBuffer,
                                                  uint numDataBytesToWrite,
                                                  int[] pWaitDataWriteComplete,
                                                  bool[] pHighPinsWriteActiveStates)
        {
            FTC_INIT_CONDITION _init = new FTC_INIT_CONDITION();

            _init.bClockPinState = pWriteStartCondition[0];
            _init.bDataOutPinState = pWriteStartCondition[1];
            _init.bChipSelectPinState = pWriteStartCondition[2];
            _init.ChipSelectPin = pWriteStartCondition[3];

            FTC_WAIT_DATA_WRITE _waitWrite = new FTC_WAIT_DATA_WRITE();
            // Convert.ToBoolean maps any non-zero int to true. For example, {1, 3, 0, 500} means
            // wait enabled, pin 3, completion state false and a 500 ms timeout. The uint casts are
            // unchecked, so -1 would become 4294967295.
            _waitWrite.bWaitDataWriteComplete = Convert.ToBoolean(pWaitDataWriteComplete[0]);
            _waitWrite.WaitDataWritePin = (uint)pWaitDataWriteComplete[1];
            _waitWrite.bDataWriteCompleteState = Convert.ToBoolean(pWaitDataWriteComplete[2]);
            _waitWrite.DataWriteTimeoutmSecs = (uint)pWaitDataWriteComplete[3];

            FTH_HIGHER_OUTPUT_PINS _highPins = new FTH_HIGHER_OUTPUT_PINS();

            // Pin k reads its state from index 2(k-1) and its active state from index 2(k-1)+1;
            // for example, pin 3 uses indexes 4 and 5.
            _highPins.bPin1State = pHighPinsWriteActiveStates[0];
            _highPins.bPin1ActiveState = pHighPinsWriteActiveStates[1];
            _highPins.bPin2State = pHighPinsWriteActiveStates[2];
            _highPins.bPin2ActiveState = pHighPinsWriteActiveStates[3];
            _highPins.bPin3State = pHighPinsWriteActiveStates[4];
            _highPins.bPin3ActiveState = pHighPinsWriteActiveStates[5];
            _highPins.bPin4State = pHighPinsWriteActiveStates[6];
            _highPins.bPin4ActiveState = pHighPinsWriteActiveStates[7];
            _highPins.bPin5State = pHighPinsWriteActiveStates[8];
            _highPins.bPin5ActiveState = pHighPinsWriteActiveStates[9];
            _highPins.bPin6State = pHighPinsWriteActiveStates[10];
            _highPins.bPin6ActiveState = pHighPinsWriteActiveStates[11];
            _highPins.bPin7State = pHighPinsWriteActiveStates[12];
            _highPins.bPin7ActiveState = pHighPinsWriteActiveStates[13];
            _highPins.bPin8State = pHighPinsWriteActiveStates[14];
            _highPins.bPin8ActiveState = pHighPinsWriteActiveStates[15];

            // The structs are locals passed by ref, so anything the native call writes into them
            // is not copied back into the caller's arrays.
            WriteHiSpeedDevice(ref _init, bClockOutDataBitsMSBFirst, bClockOutDataBitsPosEdge, numControlBitsToWrite,
                pWriteControlBuffer, numControlBytesToWrite, bWriteDataBits, numDataBitsToWrite, pWriteDataBuffer, numDataBytesToWrite, ref _waitWrite, ref _highPins);
        }

        #endregion


        #region Private wrapper methods

        /// <summary>
        /// Forwards the call unchanged to the native write using the handle from Open. Because the
        /// structs are passed by ref, anything the library writes into them reaches the caller's
        /// variables.
        /// </summary>
        public void WriteHiSpeedDevice(ref FTC_INIT_CONDITION pWriteStartCondition, bool bClockOutDataBitsMSBFirst,
                                                  bool bClockOutDataBitsPosEdge,
                                                  uint numControlBitsToWrite,
                                                  byte[] pWriteControlBuffer,
                                                  uint numControlBytesToWrite,
                                                  bool bWriteDataBits,
                                                  uint numDataBitsToWrite,
                                                  byte[] pWriteDataBuffer,
                                                  uint numDataBytesToWrite,
                                                  ref FTC_WAIT_DATA_WRITE pWaitDataWriteComplete,
                                                  ref FTH_HIGHER_OUTPUT_PINS pHighPinsWriteActiveStates)
        {
            try
            {
                 // If Open has not run or Close has reset the handle, IntPtr.Zero is what gets
                 // passed here.
                 ftStatus = SpiWrapper.SPI_WriteHiSpeedDevice(ftHandle,
                                                              ref pWriteStartCondition,
                                                              bClockOutDataBitsMSBFirst,
                                                              bClockOutDataBitsPosEdge,
                                                              numControlBitsToWrite,
                                                              pWriteControlBuffer,
                                                              numControlBytesToWrite,
                                                              bWriteDataBits,
                                                              numDataBitsToWrite,
                                                              pWriteDataBuffer,
                                                              numDataBytesToWrite,
                                                              ref pWaitDataWriteComplete,
                                                              ref pHighPinsWriteActiveStates);
                if (ftStatus != FTC_SUCCESS)
                {
                    // Any non-success status is stored in ftStatus and reported in the message as
                    // its numeric code.
                    throw new Exception(string.Format("SPI_WriteHiSpeedDevice faield , status:{0}", ftStatus));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies the divisor to the open device through ftHandle; clockFrequencyHz is passed
        /// through by ref, so whatever the library writes into it reaches the caller.
        /// </summary>
        public void SetClock(uint clockDivisor,
                              ref uint clockFrequencyHz)
        {
            try
            {
                ftStatus = SpiWrapper.SPI_SetClock(ftHandle,
                                                    clockDivisor,
                                                    ref clockFrequencyHz);
                if (ftStatus != FTC_SUCCESS)
                {
                    throw new Exception(string.Format("SPI_SetClock faield , status:{0}", ftStatus));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike SetClock, this call takes no handle, so it can run before Open; it returns
        /// through clockFrequencyHz whatever the library computes for the divisor.
        /// </summary>
        public void GetClock(uint clockDivisor,
                              ref uint clockFrequencyHz)
        {
            try
            {
                ftStatus = SpiWrapper.SPI_GetClock(clockDivisor,
                                                    ref clockFrequencyHz);
                if (ftStatus != FTC_SUCCESS)
                {
                    throw new Exception(string.Format("SPI_GetClock faield , status:{0}", ftStatus));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs one read into a fresh 65536-byte buffer and returns a copy trimmed to the reported
        /// byte count. For example, if the library reports 2 bytes, the returned array has length
        /// 2.
        /// </summary>
        public byte[] ReadHiSpeedDevice(ref FTC_INIT_CONDITION pReadStartCondition,
                                         bool bClockOutControBitsMSBFirst,
                                         bool bClockOutControBitsPosEdge,
                                         uint numControlBitsToWrite,
                                         byte[] pWriteControlBuffer,
                                         uint numControlBytesToWrite,
                                         bool bClockInDataBitsMSBFirst,
                                         bool bClockInDataBitsPosEdge,
                                         uint numDataBitsToRead,
                                         ref FTH_HIGHER_OUTPUT_PINS pHighPinsReadActiveStates)
        {
            uint numDataBytesReturned = 0;
            // A new buffer is allocated on each call, so no data is shared between reads and the
            // native call never sees bytes from an earlier read.
            byte[] pReadDataBuffer = new byte[READ_DATA_BUFFER_SIZE];

            try
            {
                ftStatus = SpiWrapper.SPI_ReadHiSpeedDevice(ftHandle,
                                                       ref pReadStartCondition,
                                                      bClockOutControBitsMSBFirst,
                                                      bClockOutControBitsPosEdge,
                                                      numControlBitsToWrite,
                                                      pWriteControlBuffer,
                                                      numControlBytesToWrite,
                                                      bClockInDataBitsMSBFirst,
                                                      bClockInDataBitsPosEdge,
                                                      numDataBitsToRead,
                                                      pReadDataBuffer,
                                                      out numDataBytesReturned,
                                                      ref pHighPinsReadActiveStates);
		    //--------------------------------------------------------------------------
		    //  CHECK FOR ERRORS IN READING
		    //--------------------------------------------------------------------------
                if (ftStatus != FTC_SUCCESS)
                {
                    throw new Exception(string.Format("SPI_ReadHiSpeedDevice faield , status:{0}", ftStatus));
                }
		    //--------------------------------------------------------------------------
		    //  COPY THE NUMBER OF DATA BYTES RETURNED
		    //--------------------------------------------------------------------------
                byte[] bReadData = new byte[numDataBytesReturned];
                // Copies only the bytes the library reported; on the throw path above, nothing is
                // copied and no array is returned.
                Buffer.BlockCopy(pReadDataBuffer, 0, bReadData, 0, (int)numDataBytesReturned);

		        return bReadData;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Closes the link to FTDI device
        /// </summary>
        public void Close()
        {
            // Calls SPI_Close only for a non-zero handle and ignores its status. The handle is then
            // reset, so a second Close does nothing.
            if (ftHandle != IntPtr.Zero)
            {
                SPI_Close(ftHandle);
                ftHandle = IntPtr.Zero;
            }

        }

        #endregion Private wrapper methods    

    }

    /// <summary>
    /// These namespace-level structs have the same shapes as the nested ones but are separate
    /// types. Inside SpiWrapper the nested names take precedence, so the imports and public methods
    /// accept SpiWrapper.FTC_INIT_CONDITION and similar types, and a value of one of these types
    /// has to be copied field by field to be used there.
    /// </summary>
    public struct FTC_CHIP_SELECT_PINS
    {
        public bool bADBUS3ChipSelectPinState;
        public bool bADBUS4GPIOL1PinState;
        public bool bADBUS5GPIOL2PinState;
        public bool bADBUS6GPIOL3PinState;
        public bool bADBUS7GPIOL4PinState;
    };

    public struct FTC_CLOSE_FINAL_STATE_PINS
    {
        public bool bTCKPinState;
        public bool bTCKPinActiveState;
        public bool bTDIPinState;
        public bool bTDIPinActiveState;
        public bool bTMSPinState;
        public bool bTMSPinActiveState;
    };

    public struct FTC_HIGHER_OUTPUT_PINS
    {
        public bool bPin1State;
        public bool bPin1ActiveState;
        public bool bPin2State;
        public bool bPin2ActiveState;
        public bool bPin3State;
        public bool bPin3ActiveState;
        public bool bPin4State;
        public bool bPin4ActiveState;
    };

    public struct FTC_INIT_CONDITION
    {
        public bool bClockPinState;
        public bool bDataOutPinState;
        public bool bChipSelectPinState;
        public bool ChipSelectPin;
    };

    public struct FTC_INPUT_OUTPUT_PINS
    {
        public bool bPin1InputOutputState;
        public bool bPin1LowHighState;
        public bool bPin2InputOutputState;
        public bool bPin2LowHighState;
        public bool bPin3InputOutputState;
        public bool bPin3LowHighState;
        public bool bPin4InputOutputState;
        public bool bPin4LowHighState;
    };

    public struct FTC_LOW_HIGH_PINS
    {
        public bool bPin1LowHighState;
        public bool bPin2LowHighState;
        public bool bPin3LowHighState;
        public bool bPin4LowHighState;
    };

    /// <summary>
    /// This struct has no nested counterpart in SpiWrapper, and none of the imports shown take it.
    /// </summary>
    public struct FTC_PAGE_WRITE_DATA
    {
        public uint NumPages;
        public uint NumBytesPerPage;
    };

    public struct FTC_WAIT_DATA_WRITE
    {
        public bool bWaitDataWriteComplete;
        public uint WaitDataWritePin;
        public bool bDataWriteCompleteState;
        public uint DataWriteTimeoutmSecs;
    };

    public struct FTH_HIGHER_OUTPUT_PINS
    {
        public bool bPin1State;
        public bool bPin1ActiveState;
        public bool bPin2State;
        public bool bPin2ActiveState;
        public bool bPin3State;
        public bool bPin3ActiveState;
        public bool bPin4State;
        public bool bPin4ActiveState;
        public bool bPin5State;
        public bool bPin5ActiveState;
        public bool bPin6State;
        public bool bPin6ActiveState;
        public bool bPin7State;
        public bool bPin7ActiveState;
        public bool bPin8State;
        public bool bPin8ActiveState;
    };

    public struct FTH_INPUT_OUTPUT_PINS
    {
        public bool bPin1InputOutputState;
        public bool bPin1LowHighState;
        public bool bPin2InputOutputState;
        public bool bPin2LowHighState;
        public bool bPin3InputOutputState;
        public bool bPin3LowHighState;
        public bool bPin4InputOutputState;
        public bool bPin4LowHighState;
        public bool bPin5InputOutputState;
        public bool bPin5LowHighState;
        public bool bPin6InputOutputState;
        public bool bPin6LowHighState;
        public bool bPin7InputOutputState;
        public bool bPin7LowHighState;
        public bool bPin8InputOutputState;
        public bool bPin8LowHighState;
    };

    public struct FTH_LOW_HIGH_PINS
    {
        public bool bPin1LowHighState;
        public bool bPin2LowHighState;
        public bool bPin3LowHighState;
        public bool bPin4LowHighState;
        public bool bPin5LowHighState;
        public bool bPin6LowHighState;
        public bool bPin7LowHighState;
        public bool bPin8LowHighState;
    };

    /// <summary>
    /// The values are given explicitly as 1 and 2, which match the implicit numbering of the
    /// private nested enum.
    /// </summary>
    public enum HI_SPEED_DEVICE_TYPES
    {
        FT2232H_DEVICE_TYPE = 1,
        FT4232H_DEVICE_TYPE = 2
    }
    // END OF FILE
}
