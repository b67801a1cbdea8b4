/*
 * Tests FtdiGpio's single-pin read-modify-write for both chip families, SpiWrapper's clock and
 * data read-back, and the FTCI2C and libMPSSE calls from enumeration through open, write, read and
 * close. The GPIO tests take a handle from LibMPSSEWrapper.OpenChannel(1) and wrap it in an
 * FtdiDeviceInfo whose DeviceType decides which family of calls FtdiGpio accepts. Each pin test
 * snapshots all pins, changes one, and compares the rest with the snapshot. In these calls the
 * first argument true selects the low group and false the high group. Pin indexes start at 0 while
 * struct fields start at 1.
 */
using System;
using System.Text;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using Xunit;

namespace FtdiWrapper.Tests
{
    /// <summary>
    /// The wrappers over FTCJTAG, FTCSPI, FTCI2C and libMPSSE, on the stand-in's libraries.
    /// </summary>
    public class NativeWrapperTests
    {
        /// <summary>
        /// Turns a NUL-padded ASCII buffer filled by a native call into a string cut at the first
        /// NUL; a buffer with no NUL gives IndexOf -1 and Substring throws.
        /// </summary>
        private static string Text(byte[] bytes)
        {
            string text = Encoding.ASCII.GetString(bytes);
            return text.Substring(0, text.IndexOf('\0'));
        }

        private static FtdiGpio OpenGpio(FTDI_DEVICE_TYPE deviceType)
        {
            IntPtr handle = IntPtr.Zero;
            // OpenChannel must succeed; its raw handle is then passed to FtdiGpio together with
            // the chip family under test.
            Assert.Equal(0u, LibMPSSEWrapper.OpenChannel(1, ref handle));
            return new FtdiGpio(new FtdiDeviceInfo { FtHandle = handle, DeviceType = deviceType });
        }

        [Fact]
        public void HiSpeedGpioBitChangesOnlyThatPin()
        {
            FtdiGpio gpio = OpenGpio(FTDI_DEVICE_TYPE.FT2232H_DEVICE_TYPE);
            // Setup writes give a known start: high index 5 low, high index 0 high and low index 1
            // high.
            gpio.ReadModifyWriteHiSpeedDeviceGPIObit(false, 5, false);
            gpio.ReadModifyWriteHiSpeedDeviceGPIObit(false, 0, true);
            gpio.ReadModifyWriteHiSpeedDeviceGPIObit(true, 1, true);
            FTC_LOW_HIGH_PINS lowBefore;
            FTH_LOW_HIGH_PINS highBefore;
            gpio.GetHiSpeedDeviceGPIOs(out lowBefore, out highBefore);
            // High index 5 is field bPin6, and it must start low so the write below is a real
            // change.
            Assert.False(highBefore.bPin6LowHighState);

            gpio.ReadModifyWriteHiSpeedDeviceGPIObit(false, 5, true);

            FTC_LOW_HIGH_PINS low;
            FTH_LOW_HIGH_PINS high;
            gpio.GetHiSpeedDeviceGPIOs(out low, out high);
            // Only the expected change is written into the snapshot, so whole-struct equality
            // shows that no other pin moved.
            highBefore.bPin6LowHighState = true;
            Assert.Equal(highBefore, high);
            Assert.Equal(lowBefore, low);
            // Index 0 of the high group is bPin1 and index 1 of the low group is bPin2; both keep
            // their setup values through the later write.
            Assert.True(high.bPin1LowHighState);
            Assert.True(low.bPin2LowHighState);
        }

        [Fact]
        public void LowSpeedGpioBitChangesOnlyThatPin()
        {
            FtdiGpio gpio = OpenGpio(FTDI_DEVICE_TYPE.LOW_SPEED_DEVICE);
            gpio.ReadModifyWriteLoSpeedDeviceGPIObit(true, 2, false);
            gpio.ReadModifyWriteLoSpeedDeviceGPIObit(false, 3, true);
            FTC_LOW_HIGH_PINS lowBefore;
            FTC_LOW_HIGH_PINS highBefore;
            gpio.GetLowSpeedDeviceGPIOs(out lowBefore, out highBefore);

            gpio.ReadModifyWriteLoSpeedDeviceGPIObit(true, 2, true);

            FTC_LOW_HIGH_PINS low;
            FTC_LOW_HIGH_PINS high;
            gpio.GetLowSpeedDeviceGPIOs(out low, out high);
            // Low index 2 maps to bPin3, the only field expected to change.
            lowBefore.bPin3LowHighState = true;
            Assert.Equal(lowBefore, low);
            Assert.Equal(highBefore, high);
            // High index 3 set during setup is bPin4 and is expected to survive the later write.
            Assert.True(high.bPin4LowHighState);
        }

        [Fact]
        public void GpioRefusesBadHandlePinAndFamily()
        {
            // A zero handle is expected to make the constructor throw.
            Assert.ThrowsAny<Exception>(() => new FtdiGpio(new FtdiDeviceInfo { FtHandle = IntPtr.Zero }));

            FtdiGpio hiSpeed = OpenGpio(FTDI_DEVICE_TYPE.FT2232H_DEVICE_TYPE);
            // On a hi-speed chip, high index 8 is past 0 to 7 and low index 4 is past the low
            // group, so both are expected to throw.
            Assert.ThrowsAny<Exception>(() => hiSpeed.ReadModifyWriteHiSpeedDeviceGPIObit(false, 8, true));
            Assert.ThrowsAny<Exception>(() => hiSpeed.ReadModifyWriteHiSpeedDeviceGPIObit(true, 4, true));
            // Calls of the other family are expected to throw, here and on the low-speed object
            // below.
            Assert.ThrowsAny<Exception>(() => hiSpeed.ReadModifyWriteLoSpeedDeviceGPIObit(true, 0, true));

            FtdiGpio lowSpeed = OpenGpio(FTDI_DEVICE_TYPE.LOW_SPEED_DEVICE);
            Assert.ThrowsAny<Exception>(() => lowSpeed.ReadModifyWriteLoSpeedDeviceGPIObit(false, 4, true));
            Assert.ThrowsAny<Exception>(() => lowSpeed.ReadModifyWriteHiSpeedDeviceGPIObit(false, 0, true));
        }

        [Fact]
        public void SpiWrapperSetsClockAndReadsBackWrittenData()
        {
            var spi = new SpiWrapper(0);
            spi.Open(29);
            uint hertz = 0;
            // The same 29 goes to Open, SetClock and GetClock, and both clock calls must report
            // 200000 Hz.
            spi.SetClock(29, ref hertz);
            Assert.Equal(200000u, hertz);
            hertz = 0;
            spi.GetClock(29, ref hertz);
            Assert.Equal(200000u, hertz);

            byte[] control = { 0x03 };
            byte[] data = { 0xDE, 0xAD, 0xBE };
            // 8 and 24 are bit counts for the one control byte and the three data bytes; the read
            // uses the same counts and must return those three bytes.
            spi.WriteHiSpeedDevice1(new bool[4], true, false, 8, control, 1, true, 24, data, 3, new int[4], new bool[16]);

            var start = new SpiWrapper.FTC_INIT_CONDITION();
            var highPins = new SpiWrapper.FTH_HIGHER_OUTPUT_PINS();
            Assert.Equal(data, spi.ReadHiSpeedDevice(ref start, true, false, 8, control, 1, true, true, 24, ref highPins));
            spi.Close();
        }

        [Fact]
        public void SpiWrapperRefusesADeviceIndexPastTheCount()
        {
            // Index 2 lies past the two devices found, so Open is expected to throw.
            Assert.ThrowsAny<Exception>(() => new SpiWrapper(2).Open(29));
        }

        [Fact]
        public void Ftci2cWritesAndReadsBackOnTheEnumeratedChannel()
        {
            uint devices = 0;
            Assert.Equal(0u, I2CWrapper.I2C_GetNumHiSpeedDevices(ref devices));
            Assert.Equal(2u, devices);
            byte[] name = new byte[FtdiDefs.MAX_NUM_DEVICE_NAME_CHARS];
            byte[] channel = new byte[FtdiDefs.MAX_NUM_CHANNEL_CHARS];
            uint location = 0;
            uint deviceType = 0;
            // Name and channel come back in byte buffers sized by FtdiDefs, and Text trims them
            // for I2C_OpenHiSpeedDevice.
            Assert.Equal(0u, I2CWrapper.I2C_GetHiSpeedDeviceNameLocIDChannel(0, name, (uint)name.Length, ref location, channel, (uint)channel.Length, ref deviceType));

            IntPtr handle = IntPtr.Zero;
            Assert.Equal(0u, I2CWrapper.I2C_OpenHiSpeedDevice(Text(name), location, Text(channel), ref handle));
            Assert.Equal(0u, I2CWrapper.I2C_InitDevice(handle, 74));
            byte[] control = { 0xA0, 0x00 };
            byte[] data = { 0x11, 0x22, 0x33 };
            var page = new FTC_PAGE_WRITE_DATA();
            // The write sends both control bytes, while the read sends only the first one before
            // reading 3 bytes that must equal the written data.
            Assert.Equal(0u, I2CWrapper.I2C_Write(handle, control, 2, true, 100, true, I2CWrapper.PAGE_WRITE_TYPE, data, 3, true, 100, ref page));
            byte[] read = new byte[3];
            Assert.Equal(0u, I2CWrapper.I2C_Read(handle, control, 1, true, 100, I2CWrapper.PAGE_READ_TYPE, read, 3));
            Assert.Equal(data, read);
            Assert.Equal(0u, I2CWrapper.I2C_Close(handle));
        }

        [Fact]
        public void LibMpsseWritesAndReadsBackOnChannelZero()
        {
            uint channels = 0;
            Assert.Equal(0u, LibMPSSEWrapper.GetNumChannels(ref channels));
            Assert.Equal(2u, channels);
            var node = new FT_DEVICE_LIST_INFO_NODE();
            Assert.Equal(0u, LibMPSSEWrapper.GetChannelInfo(0, ref node));
            // SerialNumber is a NUL-padded char array, so it is trimmed before the comparison.
            Assert.Equal("FTSTUB1A", new string(node.SerialNumber).TrimEnd('\0'));

            IntPtr handle = IntPtr.Zero;
            Assert.Equal(0u, LibMPSSEWrapper.OpenChannel(0, ref handle));
            var config = new CHANNEL_CONFIG { clockRate = I2C_CLOCKRATE.I2C_CLOCK_FAST_MODE, latencyTimer = 16 };
            Assert.Equal(0u, LibMPSSEWrapper.InitChannel(handle, ref config));
            byte[] data = { 0x0A, 0x0B };
            uint transferred = 0;
            // 0x50 is the device address; the write sends only a start bit, and exactly 2 bytes
            // must be reported as transferred.
            Assert.Equal(0u, LibMPSSEWrapper.DeviceWrite(handle, 0x50, 2, data, ref transferred, LibMPSSEWrapper.I2C_TRANSFER_OPTIONS_START_BIT));
            Assert.Equal(2u, transferred);
            byte[] read = new byte[2];
            transferred = 0;
            // Flags are ORed bits, so the read adds a start, a stop and a NACK on its last byte.
            uint options = LibMPSSEWrapper.I2C_TRANSFER_OPTIONS_START_BIT | LibMPSSEWrapper.I2C_TRANSFER_OPTIONS_STOP_BIT | LibMPSSEWrapper.I2C_TRANSFER_OPTIONS_NACK_LAST_BYTE;
            Assert.Equal(0u, LibMPSSEWrapper.DeviceRead(handle, 0x50, 2, read, ref transferred, options));
            Assert.Equal(2u, transferred);
            Assert.Equal(data, read);
            // The stop released the bus: a read with no start of its own reaches no slave.
            Assert.NotEqual(0u, LibMPSSEWrapper.DeviceRead(handle, 0x50, 1, read, ref transferred, 0));
            // Closing the channel must return status 0 even after the failed read.
            Assert.Equal(0u, LibMPSSEWrapper.CloseChannel(handle));
        }
    }
}
