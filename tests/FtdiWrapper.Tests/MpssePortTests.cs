/*
 * Tests FtdiPortSpi and FtdiPortI2C on the channel with serial FTSTUB1A. They cover pin directions
 * and levels on the low and high bytes, SPI data written and read back, and I2C starts, bytes and
 * ACK bits. They also cover the errors expected for an unknown serial, an unopened port, oversized
 * lengths and an I2C clock of 30001. StandIn.FTSTUB_SetFault changes how the channel answers until
 * the channel is opened again. Test parallelization is off for the assembly because the tests open
 * the same channels one after another.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FtdiWrapper.Tests
{
    /// <summary>
    /// GPIO, SPI and I2C over MPSSE through FtdiPortSpi and FtdiPortI2C on the stand-in device.
    /// </summary>
    public class MpssePortTests
    {
        /// <summary>
        /// Fails the test at once if InitDevice left the port closed, so later asserts never run
        /// without a handle.
        /// </summary>
        private static FtdiPortSpi OpenSpi()
        {
            var port = new FtdiPortSpi("FTSTUB1A");
            port.InitDevice();
            Assert.True(port.IsOpen);
            return port;
        }

        [Fact]
        public void GpioPinsAreSetAndReadBackOnBothBytes()
        {
            var port = OpenSpi();

            // Pin 4 of the low byte is made an output and driven high, so ReadPort's bit 1 << 4 =
            // 0x10 must be set.
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPinDirection(false, true, 4));
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPin(false, true, 4));
            Assert.Equal(0x10, port.ReadPort(false) & 0x10);
            bool state = false;
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.ReadDataBit(false, ref state, 4));
            Assert.True(state);
            // A pin of the high byte is set on the high byte's own image, not the low byte's.
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPinDirection(true, true, 7));
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPin(true, true, 7));
            Assert.Equal(0x80, port.ReadPort(true));

            // After these group calls the high byte is expected to read exactly 0x05, binary 0101,
            // so bit 2 reads set and bit 1 reads clear.
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPinsDirectionGroup(true, 0x00, 0x0F));
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPinsGroup(true, 0x05, 0x0F));
            Assert.Equal(0x05, port.ReadPort(true));
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.ReadDataBit(true, ref state, 2));
            Assert.True(state);
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.ReadDataBit(true, ref state, 1));
            Assert.False(state);

            port.Close();
            // Close is expected to drop DeviceHandler as well as close the device.
            Assert.Null(port.DeviceHandler);
        }

        [Fact]
        public void PinSetsAndPortReadsFromTwoThreadsKeepTheirCommandsApart()
        {
            var port = OpenSpi();
            // The high byte holds 0x05 before the other thread starts, so every read below expects
            // 0x05 whether or not a set has just run.
            port.SetPinsGroup(true, 0x05, 0x0F);
            bool done = false;
            Task sets = Task.Run(() =>
            {
                // Volatile.Read makes the loop see the flag that the main thread writes in
                // finally.
                while (!Volatile.Read(ref done))
                {
                    Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SetPinsGroup(true, 0x05, 0x0F));
                }
            });
            try
            {
                // Reads interleave with repeated sets; a read that took bytes of a set command, or
                // lost its own reply, would not equal 0x05.
                for (int i = 0; i < 50; i++)
                {
                    Assert.Equal(0x05, port.ReadPort(true));
                }
            }
            finally
            {
                // The setter is stopped and joined even when an assert fails, so it is not still
                // using the port when Close runs.
                Volatile.Write(ref done, true);
                sets.Wait();
            }
            port.Close();
        }

        [Fact]
        public void ReadsFromADeviceThatStopsAnsweringEndWithAnError()
        {
            var port = OpenSpi();
            // With Silent set, the channel stops answering and ReadPort is expected to throw
            // instead of returning a value.
            StandIn.FTSTUB_SetFault("FTSTUB1A", StandIn.Silent);
            Assert.ThrowsAny<Exception>(() => port.ReadPort(false));

            byte[] control = new byte[0];
            byte[] read = new byte[1];
            int count = 0;
            // SpiRead runs on a task so a hang fails the 5000 ms wait instead of stalling the run;
            // it is expected to return status 17.
            Task<uint> spiRead = Task.Run(() => port.SpiRead(0, 0, 0, 1, 1, 0, ref control, 0, 8, ref read, ref count));
            Assert.True(spiRead.Wait(5000));
            Assert.Equal(17u, spiRead.Result);
            port.Close();
        }

        [Fact]
        public void SpiBytesWrittenComeBackFromSpiRead()
        {
            var port = OpenSpi();
            port.SpiSetSpeed(1000);
            byte[] control = new byte[0];
            byte[] data = { 0x12, 0x34, 0x56 };
            int wait = 1;
            // 24 bits covers the three data bytes, and status 0 is expected; a read with the same
            // mode arguments and 24 bits must then give a count of 3 and the same bytes.
            Assert.Equal(0u, port.SpiWritex(0, 0, 0, 1, 1, 0, ref control, 24, ref data, ref wait));

            byte[] read = new byte[3];
            int count = 0;
            Assert.Equal(0u, port.SpiRead(0, 0, 0, 1, 1, 0, ref control, 0, 24, ref read, ref count));
            Assert.Equal(3, count);
            Assert.Equal(data, read);
            port.SpiReleasePins();
            port.Close();
        }

        [Fact]
        public void SpiReadDropsStaleBytesAndCountsAPartialByte()
        {
            var port = OpenSpi();
            byte[] control = new byte[0];
            byte[] data = { 0xA5 };
            int wait = 0;
            port.SpiWritex(1, 1, 1, 0, 0, 0, ref control, 8, ref data, ref wait);
            // A pin read left unread sits ahead of the reply.
            port.AddToBuffer(0x81);
            // The flush puts the 0x81 reply into the receive queue ahead of anything SpiRead asks
            // for.
            port.SendCommandToDevice();

            byte[] read = new byte[2];
            int count = 0;
            // 13 bits is one full byte plus 5 bits, so the count is 2, and the stale pin-read byte
            // must not show up in the result.
            Assert.Equal(0u, port.SpiRead(1, 1, 1, 0, 0, 0, ref control, 0, 13, ref read, ref count));
            Assert.Equal(2, count);
            Assert.Equal(new byte[] { 0xA5, 0x00 }, read);
            port.Close();
        }

        [Fact]
        public void I2cReadsSwitchesSendsBytesAndReadsThemBack()
        {
            // Pin 6 high and pin 7 low on the low byte, as the AC switches would leave them.
            var spi = OpenSpi();
            // Mask 0xC0 limits the change to pins 6 and 7, and value 0x40 sets only pin 6.
            spi.SetPinsGroup(false, 0x40, 0xC0);
            spi.Close();

            var port = new FtdiPortI2C("FTSTUB1A");
            port.InitDevice();
            Assert.True(port.IsOpen);
            // InitDevice is expected to read those pins into AC_Switch_state, with index 0
            // following pin 6 and index 1 following pin 7.
            Assert.True(port.AC_Switch_state[0]);
            Assert.False(port.AC_Switch_state[1]);

            port.SendStart();
            // SendByteAndCheckACK is expected to return true for both the address byte 0xA0 and
            // the data byte.
            Assert.True(port.SendByteAndCheckACK(0xA0));
            Assert.True(port.SendByteAndCheckACK(0x5A));
            port.GetDataAck();
            port.GetDataNack();
            port.SendStop();
            // All queued commands go out in this one call; their replies are then read raw through
            // DeviceHandler.
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SendCommandToDevice());

            uint available = 0;
            // The buffer is sized from the receive queue, which here must hold exactly the four
            // bytes checked below.
            port.DeviceHandler.GetRxBytesAvailable(ref available);
            byte[] replies = new byte[available];
            uint read = 0;
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.DeviceHandler.Read(replies, available, ref read));
            // Two ACK bits, then the two bytes the slave sends back.
            Assert.Equal(new byte[] { 0x00, 0x00, 0xA0, 0x5A }, replies);

            port.SetI2cClock(400);
            port.SpiIsolate(true);
            // After SpiIsolate(true), pin 4 of the low byte (0x10) is expected to read high.
            Assert.Equal(0x10, port.ReadPort(false) & 0x10);
            port.Close();
        }

        [Fact]
        public void I2cAckBitReadsTheReleasedDataLine()
        {
            var port = new FtdiPortI2C("FTSTUB1A");
            port.InitDevice();
            // NoSlave is set after InitDevice, since opening the channel again clears a fault.
            StandIn.FTSTUB_SetFault("FTSTUB1A", StandIn.NoSlave);
            port.SendStart();
            port.SendByteAndCheckACK(0xA0);
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.SendCommandToDevice());

            byte[] ack = new byte[2];
            uint read = 0;
            // Two bytes are asked for but only the single ACK byte is queued, so one comes back.
            port.DeviceHandler.Read(ack, 2, ref read);
            // No slave pulls the line low, so the bit reads as a NACK.
            Assert.Equal(1u, read);
            Assert.Equal(0xFF, ack[0]);
            port.Close();
        }

        [Fact]
        public void PortErrorsAreReported()
        {
            // An unknown serial is expected to make InitDevice throw.
            Assert.ThrowsAny<Exception>(() => new FtdiPortSpi("NOSUCHSN").InitDevice());

            var port = new FtdiPortSpi("FTSTUB1A");
            // On a port without InitDevice, SendCommandToDevice throws while
            // SendCommandToDevice_Ex returns FT_OTHER_ERROR.
            Assert.ThrowsAny<Exception>(() => port.SendCommandToDevice());
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OTHER_ERROR, port.SendCommandToDevice_Ex());

            byte[] buffer = new byte[1];
            int count = 0;
            // 524289 is 2^19 + 1; given as SpiRead's bit count, or as SpiWritex's sixth argument,
            // it is expected to return status 1.
            Assert.Equal(1u, port.SpiRead(0, 0, 0, 1, 1, 0, ref buffer, 0, 524289, ref buffer, ref count));
            Assert.Equal(1u, port.SpiWritex(0, 0, 0, 1, 1, 524289, ref buffer, 8, ref buffer, ref count));

            // SetI2cClock(30001) is expected to throw even on a port that never had InitDevice.
            Assert.ThrowsAny<Exception>(() => new FtdiPortI2C("FTSTUB1A").SetI2cClock(30001));
        }
    }
}
