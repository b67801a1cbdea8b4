using System;
using System.Threading;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    /// <summary>
    /// Extended FtdiPort. Used to handle FTDI device serial port communication mode.  
    /// </summary> 
    [Serializable()]
    public class FtdiPortSerialPort : FtdiPort
    {
        #region Class members

        /// <summary>
        /// Byte that is 0xFF is a 8-bit character..
        /// </summary>
        private const byte FT_XON = 0xFF;
        /// <summary>
        /// Byte that is 0xFF is a 8-bit character..
        /// </summary>
        private const byte FT_XOFF = 0xFF;
        /// <summary>
        /// 100  is a  Time in milliseconds for which to timeout.
        /// </summary>
        private const uint FT_TOUT = 100;

        /// <summary>
        /// 300  is a miliseconds for sleep after operation.
        /// </summary>
        private const int FT_SLEEP_MILLISEC = 300;
        /// <summary>
        /// FlowControl is 2 bytes is None.
        /// </summary>
        private const ushort FT_FLOW_NONE = 0;
        /// <summary>
        /// Default to zero when the parameterless constructor is used, while baudRate and dataBits
        /// default to 38400 and 8.
        /// </summary>
        private int parityBits;
        private int stopBits;
        private int baudRate = 38400;
        private int dataBits = 8;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FtdiPortSerialPort"/> class.
        /// </summary>
        public FtdiPortSerialPort()
        {
            // No serial number is set by this constructor, so InitDevice would open with a null
            // serial number.
            this.Mode = Wrappers.FtdiWrapper.Mode.SerialPort;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FtdiPortSerialPort"/> class.
        /// </summary>
        public FtdiPortSerialPort(string serialNumber, int baudRate, int dataBits, int parityBits, int stopBits)
            : base(serialNumber, Wrappers.FtdiWrapper.Mode.SerialPort)
        {
            this.baudRate = baudRate; 
            this.dataBits = dataBits; 
            this.parityBits = parityBits;
            this.stopBits = stopBits;        
        }
        #endregion

        #region Functions
        /// <summary>
        /// Initialize FTDI device. 
        /// </summary>
        public override void InitDevice()
        {
            base.InitDevice();

            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OK;

            // A 300 ms pause after opening, before any port setting, gives the device time to
            // settle.
            System.Threading.Thread.Sleep(FT_SLEEP_MILLISEC);
            ftStatus = DeviceHandler.SetBaudRate((uint)baudRate);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                // Each failing step closes the device before throwing, so a failed init leaves no
                // open handle.
                DeviceHandler.Close();
                
                throw new Exception(
                    string.Format(
                    "FTDI2XX Error in MCU_Card myFtdiDeviceA.SetBaudRate {0}. ftStatus = {1}",
                    baudRate, ftStatus));
            }
            // Values pass straight to the driver as bytes, so they must already be the driver's
            // codes for word length, stop bits and parity.
            ftStatus = DeviceHandler.SetDataCharacteristics((byte)dataBits, (byte)stopBits, (byte)parityBits);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                DeviceHandler.Close();
                throw new Exception( 
                    string.Format(
                    "FTDI2XX Error in MCU_Card myFtdiDeviceA.SetDataCharacteristics DataBits={0}, StopBits={1}, ParityBits={2} ftStatus = {3}",
                    dataBits, stopBits, parityBits, ftStatus));
            }
            ftStatus = DeviceHandler.SetFlowControl(FT_FLOW_NONE, FT_XON, FT_XOFF);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                DeviceHandler.Close();
                throw new Exception(
                    string.Format(
                    "FTDI2XX Error in MCU_Card myFtdiDeviceA.SetFlowControl FlowControl={0}, ",
                    FT_FLOW_NONE));
            }
            // 100 ms read and write timeouts make ReadBytes return early with fewer bytes instead
            // of blocking.
            ftStatus = DeviceHandler.SetTimeouts(FT_TOUT, FT_TOUT);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                DeviceHandler.Close();
                throw new Exception(
                    string.Format(
                    "FTDI2XX Error in MCU_Card myFtdiDeviceA.SetTimeouts timeout={0}, ",
                    FT_TOUT));
            }

            Console.WriteLine("Serial port Initialization Successful");

        }
        /// <summary>
        /// Using this method to preform write operation on FTDI port.
        /// </summary>
        /// <param name="buffer"> <see cref="System.Buffer"/> to be added to the FTDI handler.</param>
        /// <param name="size">size of <see cref="System.Buffer"/>.</param>
        public void Write(byte[] buffer,int size)
        {
            uint dwBytesWritten = 0x00;
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;
            if (!isInitialized)
            {
                throw new Exception(
                    "FTDI2XX driver is not initialized. Call 'Open' function prior to 'Write'");
            }
            ftStatus = DeviceHandler.Write(buffer, size, ref dwBytesWritten);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK || dwBytesWritten != size)
            {
                throw new Exception(
                    string.Format("Error in MCU_Card Write: {0:x8}. Bytes written = {1} of {2}", ftStatus,
                                    dwBytesWritten, size));
            }
        }
        /// <summary>
        /// Using this method to preform read operation on FTDI port.
        /// </summary>
        /// <param name="size">Number of bytes to read.</param>
        /// <returns>buffer of bytes responsed </returns>
        public byte[] ReadBytes(int size)
        {
            byte[] responseBytes = null;
            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OTHER_ERROR;

            if (!isInitialized)
            {
                throw new Exception(
                    "FTDI2XX driver is not initialized. Call 'Open' function prior to 'Read'");
            }

            uint dwBytesRead = 0x00;
            // One byte longer than requested; it is cut to the bytes read, so a read that times out
            // gives fewer bytes rather than zeros.
            responseBytes = new byte[size + 1];
            ftStatus = DeviceHandler.Read(responseBytes, (uint)size, ref dwBytesRead);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                throw new Exception(
                    string.Format("Error in MCU_Card Read: {0:x8}. Byte array = {1}", ftStatus,
                                    BitConverter.ToString(responseBytes)));
            }
            Array.Resize(ref responseBytes, (int)dwBytesRead);
            return responseBytes;
        }
        #endregion

    }
}
