/*
 * Pairs a device handle with the device type that decides which GPIO calls apply to it.
 */
using System;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public class FtdiDeviceInfo
    {
        public IntPtr FtHandle { get; set; }
        public FTDI_DEVICE_TYPE DeviceType { get; set; }
    }
}
