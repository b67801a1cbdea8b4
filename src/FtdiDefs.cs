/*
 * Holds fixed numeric values for status codes and for the largest device name and channel lengths.
 */
using System;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public class FtdiDefs
    {
        public const UInt32 FTC_SUCCESS = 0U;
        public const UInt32 FTC_DEVICE_IN_USE = 27U;
        public const UInt32 MAX_NUM_DEVICE_NAME_CHARS = 100;
        public const UInt32 MAX_NUM_CHANNEL_CHARS = 5;            
    }
}
