using System.Runtime.InteropServices;

namespace FtdiWrapper.Tests
{
    /// <summary>
    /// The stand-in device's own call (not a D2XX one) that gives a channel a fault until the
    /// channel is opened again.
    /// </summary>
    internal static class StandIn
    {
        public const int Silent = 1;
        public const int NoSlave = 2;
        public const int ShortWrite = 3;

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void FTSTUB_SetFault(string serial, int fault);
    }
}
