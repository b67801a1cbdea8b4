using System;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    /// <summary>
    /// Extended FtdiPort. Used to handle FTDI device async bit bang communication mode.  
    /// </summary>    
    [Serializable()]
    public class FtdiPortAsyncBitBang : FtdiPort
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FtdiPortAsyncBitBang"/> class.
        /// </summary>
        public FtdiPortAsyncBitBang():base()
        {
            // Set after base() finishes, so Mode is AsyncBitBang once construction completes.
            Mode = Wrappers.FtdiWrapper.Mode.AsyncBitBang;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FtdiPortAsyncBitBang"/> class with the specified device serial number.
        /// </summary>
        /// <param name="serialNumber">FTDI device serial number.</param>
        public FtdiPortAsyncBitBang(string serialNumber)
            : base(serialNumber, Wrappers.FtdiWrapper.Mode.AsyncBitBang)
        {
            
        }

        /// <summary>
        /// Initialize FTDI device. 
        /// </summary>
        public override void InitDevice()
        {
            base.InitDevice();

            FTDI2XX.FT_STATUS ftStatus = FTDI2XX.FT_STATUS.FT_OK;

            // Statuses are OR-ed, so any failing step makes the total non-OK, though the failing
            // call cannot be told from the combined value.
            ftStatus |= DeviceHandler.ResetDevice();
            ftStatus |= DeviceHandler.Purge((UInt32)(FTDI2XX.FT_PURGE.FT_PURGE_RX));
            ftStatus |= DeviceHandler.Purge((UInt32)(FTDI2XX.FT_PURGE.FT_PURGE_TX));
            ftStatus |= DeviceHandler.InTransferSize(65536);
            ftStatus |= DeviceHandler.SetCharacters(0, false, 0, false);
            ftStatus |= DeviceHandler.SetTimeouts(1000, 1000);
            ftStatus |= DeviceHandler.SetLatency(16);
            ftStatus |= DeviceHandler.SetBaudRate(115200);
            // Mask 0 makes every pin an input until a later direction command sets outputs.
            ftStatus |= DeviceHandler.SetBitMode(0, (byte)FTDI2XX.FT_BIT_MODES.FT_BIT_MODE_ASYNC_BITBANG);

            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                // Close is never called here and the device stays open; both placeholders print
                // the same status.
                throw new Exception(String.Format("Error in initializing the ASYNC_BIT_BANG {0}, DeviceHandler.Close() is successful - {0}", ftStatus));
            }
        }

    }
}
