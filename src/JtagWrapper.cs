using System;
using System.Runtime.InteropServices;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    /// <summary>
    /// The GPIO calls of FTDI's ftcjtag.dll that FtdiGpio makes. The JTAG_ calls serve low-speed
    /// chips, the JTAG_...HiSpeedDevice calls FT2232H and FT4232H; each sets or reports the pins
    /// of every group whose flag is true, and returns an FTC status code.
    /// </summary>
    public class JtagWrapper
    {
        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint JTAG_GetGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, out FTC_LOW_HIGH_PINS pLowPinsInputData,
            bool bControlHighInputOutputPins, out FTC_LOW_HIGH_PINS pHighPinsInputData);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint JTAG_SetGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, ref FTC_INPUT_OUTPUT_PINS pLowInputOutputPinsData,
            bool bControlHighInputOutputPins, ref FTC_INPUT_OUTPUT_PINS pHighInputOutputPinsData);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint JTAG_GetHiSpeedDeviceGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, out FTC_LOW_HIGH_PINS pLowPinsInputData,
            bool bControlHighInputOutputPins, out FTH_LOW_HIGH_PINS pHighPinsInputData);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint JTAG_SetHiSpeedDeviceGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, ref FTC_INPUT_OUTPUT_PINS pLowInputOutputPinsData,
            bool bControlHighInputOutputPins, ref FTH_INPUT_OUTPUT_PINS pHighInputOutputPinsData);
    }
}
