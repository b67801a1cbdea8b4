/*
 * Declares cdecl entry points in ftci2c.dll for I2C work on a high-speed FTDI device, together
 * with the constants those calls take. The handle returned through I2C_OpenHiSpeedDevice is the
 * IntPtr that most later calls take, and I2C_Close or I2C_CloseDevice releases it. Every call
 * returns a uint status, which can be handed to I2C_GetErrorCodeString as statusCode.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public class I2CWrapper
    {
        public const uint MAX_FREQ_CLOCK_DIVISOR = 299;
        //I2C Mode of the device
        public const uint STANDARD_MODE = 1;
        /// <summary>
        /// The mode values are distinct bits (1, 2, 4) for the commsMode argument of I2C_SetMode.
        /// </summary>
        public const uint FAST_MODE = 2;
        public const uint STRETCH_DATA_MODE = 4;

        //Bus transfer type
        public const uint NO_WRITE_TYPE = 0;
        /// <summary>
        /// The write and read groups reuse the numbers 1 and 2, but they go to different
        /// parameters, dataWriteType of I2C_Write and dataReadType of I2C_Read.
        /// </summary>
        public const uint BYTE_WRITE_TYPE = 1;
        public const uint PAGE_WRITE_TYPE = 2;
        public const uint BYTE_READ_TYPE = 1;
        public const uint PAGE_READ_TYPE = 2;

        /// <summary>
        /// Sizes for the arrays passed to I2C_Write and I2C_Read; the declarations themselves do
        /// not enforce them.
        /// </summary>
        public const uint WRITE_CONTROL_BUFFER_SIZE = 256;
        public const uint WRITE_DATA_BUFFER_SIZE = 65536;
        public const uint READ_DATA_BUFFER_SIZE = 65536;


        /// <summary>
        /// EntryPoint maps the native name to a shorter managed one, while the other declarations
        /// use their own names. The native side writes the text into the caller's byte array, and
        /// its length goes in bufferSize.
        /// </summary>
        [DllImport("ftci2c.dll", EntryPoint = "I2C_GetDllVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDllVersion(byte[] pDllVersion, uint bufferSize);

        /// <summary>
        /// With no CharSet given, string arguments marshal as ANSI here and in
        /// I2C_OpenHiSpeedDevice.
        /// </summary>
        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetErrorCodeString(string language, uint statusCode, byte[] pErrorMessage, uint bufferSize);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetNumHiSpeedDevices(ref uint NumHiSpeedDevices);

        /// <summary>
        /// The byte arrays are filled by the callee, with their lengths passed alongside; the three
        /// ref values are written back for the entry at deviceNameIndex.
        /// </summary>
        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetHiSpeedDeviceNameLocIDChannel(uint deviceNameIndex, byte[] pDeviceName, uint deviceNameBufferSize, ref uint locationID, byte[] pChannel, uint channelBufferSize, ref uint hiSpeedDeviceType);

        /// <summary>
        /// The handle comes back through pftHandle and is passed as ftHandle to the later calls.
        /// </summary>
        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_OpenHiSpeedDevice(string DeviceName, uint locationID, string channel, ref IntPtr pftHandle);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetHiSpeedDeviceType(IntPtr ftHandle, ref uint hiSpeedDeviceType);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_Close(IntPtr ftHandle);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_CloseDevice(IntPtr ftHandle, ref FTC_CLOSE_FINAL_STATE_PINS pCloseFinalStatePinsData);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_InitDevice(IntPtr ftHandle, UInt32 clockDivisor);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_TurnOnDivideByFiveClockingHiSpeedDevice(IntPtr ftHandle);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_TurnOffDivideByFiveClockingHiSpeedDevice(IntPtr ftHandle);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_TurnOnThreePhaseDataClockingHiSpeedDevice(IntPtr ftHandle);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_TurnOffThreePhaseDataClockingHiSpeedDevice(IntPtr ftHandle);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_SetDeviceLatencyTimer(IntPtr ftHandle, byte timerValue);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetDeviceLatencyTimer(IntPtr ftHandle, ref byte timerValue);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetHiSpeedDeviceClock(uint ClockDivisor, ref uint clockFrequencyHz);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetClock(uint clockDivisor, ref uint clockFrequencyHz);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_SetClock(IntPtr ftHandle, uint clockDivisor, ref uint clockFrequencyHz);

        /// <summary>
        /// By default a managed bool marshals as a 4-byte Win32 BOOL, here and in every other bool
        /// parameter.
        /// </summary>
        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_SetLoopback(IntPtr ftHandle, bool bLoopBackState);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_SetMode(IntPtr ftHandle, uint commsMode);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_SetHiSpeedDeviceGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, ref FTC_INPUT_OUTPUT_PINS pLowInputOutputPinsData,
            bool bControlHighInputOutputPins, ref FTH_INPUT_OUTPUT_PINS pHighInputOutputPinsData);

        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_GetHiSpeedDeviceGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, out FTC_LOW_HIGH_PINS pLowPinsInputData,
            bool bControlHighInputOutputPins, out FTH_LOW_HIGH_PINS pHighPinsInputData);

        /// <summary>
        /// Sends control and data bytes in one call, each with its own byte count. PageWriteData is
        /// a required ref argument, so a struct must be supplied even for byte writes.
        /// </summary>
        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_Write(IntPtr ftHandle, byte[] WriteControlBuffer, uint numControlBytesToWrite, bool bControlAcknowledge, uint controlAckTimeoutmSecs, bool bStopCondition,
            uint dataWriteType, byte[] WriteDataBuffer, uint numDataBytesToWrite, bool bDataAcknowledge, uint dataAckTimeoutmSecs, ref FTC_PAGE_WRITE_DATA PageWriteData);

        /// <summary>
        /// No count of bytes read comes back, so ReadDataBuffer should already be sized for
        /// numDataBytesToRead.
        /// </summary>
        [DllImport("ftci2c.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint I2C_Read(IntPtr ftHandle, byte[] WriteControlBuffer, uint numControlBytesToWrite, bool bControlAcknowledge, uint controlAckTimeoutmSecs,
            uint dataReadType, byte[] ReadDataBuffer, uint numDataBytesToRead);

    }
}
