/*
 * Tests the async bit-bang and serial ports on the channel with serial FTSTUB1B, where written
 * bytes come back on read. It also tests FtdiPort's remoting lease and busy flag. Each port test
 * opens with InitDevice, checks one path and then closes.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Threading.Tasks;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using Xunit;

namespace FtdiWrapper.Tests
{
    /// <summary>
    /// Async bit-bang and the serial port, whose bytes the stand-in loops back, and the sharing
    /// of one FtdiPort between callers.
    /// </summary>
    public class ByteModePortTests
    {
        [Fact]
        public void AsyncBitBangReadsBackThePinsItSet()
        {
            var port = new FtdiPortAsyncBitBang("FTSTUB1B");
            port.InitDevice();
            byte[] pins = { 0x01, 0x80, 0xFF };
            uint written = 0;
            // All three pin bytes must be reported as sent, and Read must return them in the same
            // order.
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.DeviceHandler.Write(pins, pins.Length, ref written));
            Assert.Equal(3u, written);

            byte[] read = new byte[3];
            uint count = 0;
            Assert.Equal(FTDI2XX.FT_STATUS.FT_OK, port.DeviceHandler.Read(read, 3, ref count));
            Assert.Equal(pins, read);
            port.Close();
        }

        [Fact]
        public void SerialPortWritesAndReadsBytes()
        {
            var port = new FtdiPortSerialPort("FTSTUB1B", 9600, 8, 0, 0);
            port.InitDevice();
            port.Write(new byte[] { 0x41, 0x42, 0x43 }, 3);
            Assert.Equal(new byte[] { 0x41, 0x42, 0x43 }, port.ReadBytes(3));
            // A read that times out gives only the bytes that came.
            port.Write(new byte[] { 0x44 }, 1);
            Assert.Equal(new byte[] { 0x44 }, port.ReadBytes(3));
            port.Close();
        }

        [Fact]
        public void SerialPortRefusesWorkBeforeInitDeviceAndReportsAShortWrite()
        {
            var port = new FtdiPortSerialPort("FTSTUB1B", 9600, 8, 0, 0);
            // Before InitDevice no device is open, so both calls are expected to throw.
            Assert.ThrowsAny<Exception>(() => port.Write(new byte[] { 0x41 }, 1));
            Assert.ThrowsAny<Exception>(() => port.ReadBytes(1));

            port.InitDevice();
            // The fault is set after InitDevice because a fault lasts only until the channel is
            // opened again; the two-byte Write is then expected to throw.
            StandIn.FTSTUB_SetFault("FTSTUB1B", StandIn.ShortWrite);
            Assert.ThrowsAny<Exception>(() => port.Write(new byte[] { 0x41, 0x42 }, 2));
            port.Close();
        }

        [Fact]
        public void SharedPortHasEndlessLeaseAndWaitsWhileBusy()
        {
            var port = new FtdiPort();
            var lease = (ILease)port.InitializeLifetimeService();
            // A zero InitialLeaseTime gives a lease that never expires, so the shared port is not
            // dropped while idle.
            Assert.Equal(TimeSpan.Zero, lease.InitialLeaseTime);
            // Without SetBusy, Wait returns at once, even twice in a row; the 5000 ms bound turns
            // a hang into a failure.
            Assert.True(Task.Run(() => { port.Wait(); port.Wait(); }).Wait(5000));

            port.SetBusy();
            Task waiter = Task.Run(() => port.Wait());
            // While the port is busy, Wait must still be blocked after 200 ms, and it must finish
            // once ReleaseBusy is called.
            Assert.False(waiter.Wait(200));
            port.ReleaseBusy();
            Assert.True(waiter.Wait(5000));
        }
    }
}
