using System;
using System.Runtime.InteropServices;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    /// <summary>
    /// One FTDI device channel through FTDI's D2XX driver (ftd2xx.dll). Each method makes one
    /// driver call on the handle that OpenBySerialNumber got and returns the driver's status.
    /// </summary>
    public class FTDI2XX
    {
        /// <summary>
        /// Status codes of the D2XX calls.
        /// </summary>
        public enum FT_STATUS : uint
        {
            FT_OK = 0,
            FT_IO_ERROR = 4,
            FT_FAILED_TO_WRITE_DEVICE = 10,
            FT_EEPROM_READ_FAILED = 11,
            FT_EEPROM_WRITE_FAILED = 12,
            FT_OTHER_ERROR = 18
        }

        /// <summary>
        /// Buffer masks for Purge.
        /// </summary>
        public enum FT_PURGE : uint
        {
            FT_PURGE_RX = 1,
            FT_PURGE_TX = 2
        }

        /// <summary>
        /// Modes for SetBitMode.
        /// </summary>
        public enum FT_BIT_MODES : byte
        {
            FT_BIT_MODE_ASYNC_BITBANG = 1
        }

        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;

        /// <summary>
        /// Driver handle; IntPtr.Zero while no device is open.
        /// </summary>
        private IntPtr ftHandle = IntPtr.Zero;

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_OpenEx(string pArg1, uint Flags, ref IntPtr pHandle);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_Close(IntPtr ftHandle);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_ResetDevice(IntPtr ftHandle);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_CyclePort(IntPtr ftHandle);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_Purge(IntPtr ftHandle, uint dwMask);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetUSBParameters(IntPtr ftHandle, uint dwInTransferSize, uint dwOutTransferSize);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetChars(IntPtr ftHandle, byte uEventCh, byte uEventChEn, byte uErrorCh, byte uErrorChEn);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetTimeouts(IntPtr ftHandle, uint dwReadTimeout, uint dwWriteTimeout);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetLatencyTimer(IntPtr ftHandle, byte ucTimer);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetBaudRate(IntPtr ftHandle, uint dwBaudRate);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetDataCharacteristics(IntPtr ftHandle, byte uWordLength, byte uStopBits, byte uParity);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetFlowControl(IntPtr ftHandle, ushort usFlowControl, byte uXon, byte uXoff);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_SetBitMode(IntPtr ftHandle, byte ucMask, byte ucMode);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_Write(IntPtr ftHandle, byte[] lpBuffer, uint dwBytesToWrite, ref uint lpdwBytesWritten);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_Read(IntPtr ftHandle, byte[] lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_GetQueueStatus(IntPtr ftHandle, ref uint lpdwAmountInRxQueue);

        [DllImport("ftd2xx.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern FT_STATUS FT_GetStatus(IntPtr ftHandle, ref uint lpdwAmountInRxQueue, ref uint lpdwAmountInTxQueue, ref uint lpdwEventStatus);

        /// <summary>
        /// True while a handle from a good open is held.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return ftHandle != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Opens the device channel with the given serial number.
        /// </summary>
        /// <returns>Status code <see cref="FT_STATUS"/></returns>
        public FT_STATUS OpenBySerialNumber(string serialNumber)
        {
            IntPtr handle = IntPtr.Zero;
            FT_STATUS ftStatus = FT_OpenEx(serialNumber, FT_OPEN_BY_SERIAL_NUMBER, ref handle);
            if (ftStatus == FT_STATUS.FT_OK)
            {
                ftHandle = handle;
            }
            return ftStatus;
        }

        /// <summary>
        /// Closes the device and drops its handle.
        /// </summary>
        public FT_STATUS Close()
        {
            FT_STATUS ftStatus = FT_Close(ftHandle);
            ftHandle = IntPtr.Zero;
            return ftStatus;
        }

        /// <summary>
        /// Resets the device; it leaves any bit mode.
        /// </summary>
        public FT_STATUS ResetDevice()
        {
            return FT_ResetDevice(ftHandle);
        }

        /// <summary>
        /// Re-enumerates the device on the USB bus.
        /// </summary>
        public FT_STATUS CyclePort()
        {
            return FT_CyclePort(ftHandle);
        }

        /// <summary>
        /// Clears the driver's buffers named by the <see cref="FT_PURGE"/> mask.
        /// </summary>
        public FT_STATUS Purge(uint purgeMask)
        {
            return FT_Purge(ftHandle, purgeMask);
        }

        /// <summary>
        /// Sets the USB transfer size, in and out, in bytes.
        /// </summary>
        public FT_STATUS InTransferSize(uint transferSize)
        {
            return FT_SetUSBParameters(ftHandle, transferSize, transferSize);
        }

        /// <summary>
        /// Sets the event and error characters and whether each is enabled.
        /// </summary>
        public FT_STATUS SetCharacters(byte eventChar, bool eventCharEnable, byte errorChar, bool errorCharEnable)
        {
            return FT_SetChars(ftHandle, eventChar, Convert.ToByte(eventCharEnable), errorChar, Convert.ToByte(errorCharEnable));
        }

        /// <summary>
        /// Sets the read and write timeouts in milliseconds.
        /// </summary>
        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return FT_SetTimeouts(ftHandle, readTimeout, writeTimeout);
        }

        /// <summary>
        /// Sets the latency timer in milliseconds.
        /// </summary>
        public FT_STATUS SetLatency(byte latency)
        {
            return FT_SetLatencyTimer(ftHandle, latency);
        }

        /// <summary>
        /// Sets the serial baud rate.
        /// </summary>
        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return FT_SetBaudRate(ftHandle, baudRate);
        }

        /// <summary>
        /// Sets word length, stop bits and parity, as the driver's codes.
        /// </summary>
        public FT_STATUS SetDataCharacteristics(byte wordLength, byte stopBits, byte parity)
        {
            return FT_SetDataCharacteristics(ftHandle, wordLength, stopBits, parity);
        }

        /// <summary>
        /// Sets the flow control and the XON and XOFF characters.
        /// </summary>
        public FT_STATUS SetFlowControl(ushort flowControl, byte xon, byte xoff)
        {
            return FT_SetFlowControl(ftHandle, flowControl, xon, xoff);
        }

        /// <summary>
        /// Sets the pin direction mask and the bit mode (0 reset, 1 async bit-bang, 2 MPSSE).
        /// </summary>
        public FT_STATUS SetBitMode(byte mask, byte bitMode)
        {
            return FT_SetBitMode(ftHandle, mask, bitMode);
        }

        /// <summary>
        /// Writes the first numBytesToWrite bytes of the buffer; numBytesWritten gets the count sent.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            return FT_Write(ftHandle, dataBuffer, (uint)numBytesToWrite, ref numBytesWritten);
        }

        /// <summary>
        /// Reads up to numBytesToRead bytes into the buffer; numBytesRead gets the count read.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            return FT_Read(ftHandle, dataBuffer, numBytesToRead, ref numBytesRead);
        }

        /// <summary>
        /// Gives the number of bytes waiting in the receive queue.
        /// </summary>
        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            return FT_GetQueueStatus(ftHandle, ref rxQueue);
        }

        /// <summary>
        /// Gives the number of bytes waiting in the transmit queue.
        /// </summary>
        public FT_STATUS GetTxBytesWaiting(ref uint txQueue)
        {
            uint rxQueue = 0;
            uint eventStatus = 0;
            return FT_GetStatus(ftHandle, ref rxQueue, ref txQueue, ref eventStatus);
        }
    }
}
