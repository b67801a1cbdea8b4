/*
 * Declares cdecl I2C entry points in libMPSSE.dll under shorter managed names through EntryPoint.
 * Channels are counted and described by index, and the handle from OpenChannel is the IntPtr that
 * InitChannel, DeviceRead, DeviceWrite and CloseChannel take.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public class LibMPSSEWrapper
    {
        /// <summary>
        /// The option values are distinct bits (1, 2, 8), so they can be ORed into the options
        /// argument of DeviceRead and DeviceWrite.
        /// </summary>
        public const uint I2C_TRANSFER_OPTIONS_START_BIT = 1;
        public const uint I2C_TRANSFER_OPTIONS_STOP_BIT = 2;
        public const uint I2C_TRANSFER_OPTIONS_NACK_LAST_BYTE = 8;

        [DllImport("libMPSSE.dll", EntryPoint = "I2C_GetNumChannels", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetNumChannels(ref uint numHiSpeedDevices);

        [DllImport("libMPSSE.dll", EntryPoint = "I2C_GetChannelInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetChannelInfo(uint channelIndex, ref FT_DEVICE_LIST_INFO_NODE deviceInfoListNode);

        [DllImport("libMPSSE.dll", EntryPoint = "I2C_OpenChannel", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint OpenChannel(uint channelIndex, ref IntPtr pftHandle);

        [DllImport("libMPSSE.dll", EntryPoint = "I2C_InitChannel", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint InitChannel(IntPtr pftHandle, ref CHANNEL_CONFIG channelConfig);

        [DllImport("libMPSSE.dll", EntryPoint = "I2C_CloseChannel", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CloseChannel(IntPtr pftHandle);

        /// <summary>
        /// bytesTransfered is passed by reference so the library can report the count it moved.
        /// </summary>
        [DllImport("libMPSSE.dll", EntryPoint = "I2C_DeviceRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeviceRead(IntPtr pftHandle, uint deviceAddress, uint bytesToTransfer, byte[] readDataBuffer, ref uint bytesTransfered, uint options);

        [DllImport("libMPSSE.dll", EntryPoint = "I2C_DeviceWrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeviceWrite(IntPtr pftHandle, uint deviceAddress, uint bytesToTransfer, byte[] writeBuffer, ref uint bytesTransfered, uint options);

    }
}
