namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    using System;
    using System.Runtime.InteropServices;

    // SETUP

    public enum Mode{Spi=0, I2C=1, AsyncBitBang=2, SerialPort=3};

    // ENUMERATIONS

    /// <summary>
    /// Clocking rate for I2C interfaces.
    ///  <pre class="pre_doxygen">
    ///  I2C_CLOCK_STANDARD_MODE=   100000,
    ///  I2C_CLOCK_FAST_MODE=       400000,
    ///  I2C_CLOCK_FAST_MODE_PLUS= 1000000,
    ///  I2C_CLOCK_HIGH_SPEED_MODE=3400000,
    ///  </pre>
    /// </summary>
    public enum I2C_CLOCKRATE{
        /// <summary> Standard I2C mode (100 kHz clock). </summary>
        I2C_CLOCK_STANDARD_MODE = 100000,

        /// <summary> I2C fast mode (400 kHz clock). </summary>
        I2C_CLOCK_FAST_MODE     = 400000,

        /// <summary> I2C fast mode plus (1 MHz clock). </summary>
        I2C_CLOCK_FAST_MODE_PLUS = 1000000,

        /// <summary>high speed mode is usable with FT2232H chips only!</summary>
        I2C_CLOCK_HIGH_SPEED_MODE = 3400000};

    /// <summary>
    /// Structure representing the list of FTDI device on the bus.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FT_DEVICE_LIST_INFO_NODE
    {
        /// <summary>See FTDI FTD2XX documentation</summary>
        public System.UInt32 Flags;

        /// <summary>See FTDI FTD2XX documentation</summary>
        public System.UInt32 Type;

        /// <summary>See FTDI FTD2XX documentation</summary>
        public System.UInt32 ID;

        /// <summary>See FTDI FTD2XX documentation</summary>
        public System.UInt32 LocId;

        /// <summary>See FTDI FTD2XX documentation</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public System.Char[] SerialNumber;

        /// <summary>See FTDI FTD2XX documentation</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public System.Char[] Description;

        /// <summary>See FTDI FTD2XX documentation</summary>
        public System.IntPtr ftHandle;
    }

    /// <summary>
    /// MPSSE channel configuration
    /// <list type="bullet">
    /// <item><description><em>Clockrate</em> :  Standard (100 kHz), fast (400 kHz), fast+ (1 MHz), high (3.4 MHz).</description></item>
    /// <item><description><b>LatencyTimer</b> : Specifies the latency (ms) to allow before interrupting MCU for low-throughput.</description></item>
    /// <item><description><b>Options</b> : describes the I2C protocol options.</description></item>
    /// </list>
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]

    public struct CHANNEL_CONFIG
    {
        /// <summary>
        /// Layout is Sequential, so field order matches the native channel configuration; an enum
        /// field marshals with the size of its int underlying type.
        /// </summary>
        public I2C_CLOCKRATE clockRate;

        /// <summary>
        /// Latency in milliseconds, as the summary above states; being one byte, it allows values
        /// from 0 to 255.
        /// </summary>
        public System.Byte latencyTimer;

        public System.UInt32 options;
    };

    /// <summary>
    /// FTDI device type
    /// </summary>
    public enum FTDI_DEVICE_TYPE
    {
        /// <summary> FT2232H_DEVICE_TYPE</summary>
        FT2232H_DEVICE_TYPE ,
        /// <summary> FT4232H_DEVICE_TYPE</summary>
        FT4232H_DEVICE_TYPE,
        /// <summary> low speed device</summary>
        LOW_SPEED_DEVICE
    };

    /// <summary>Opens channel specifically where specified</summary>
    public enum FTDI_CHANNEL{
        /// <summary> channel A</summary>
        A,
        /// <summary> channel B</summary>
        B,
    };

}
