/*
 * Command-line SPI round trip: each argument after the serial is read as one hex byte, an
 * FtdiPortSpi is opened on that serial, the bytes are written and as many are read back, then
 * printed as two-digit hex. It returns 2 for too few arguments and 1 when the port is not open
 * after InitDevice.
 */
using System;
using System.Globalization;
using System.Linq;
using Intel.GALDETRO.Wrappers.FtdiWrapper;

namespace Example
{
    /// <summary>
    /// Sends hex bytes over SPI on the channel with the given serial number, reads as many back
    /// and prints them: Example.exe SERIAL HEXBYTE...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe SERIAL HEXBYTE...");
                return 2;
            }
            // Each token is one byte in hex, so "0a" gives 10, and a token above FF makes
            // byte.Parse throw.
            byte[] data = args.Skip(1).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();

            var port = new FtdiPortSpi(args[0]);
            port.InitDevice();
            if (!port.IsOpen)
            {
                Console.Error.WriteLine("MPSSE initialization failed");
                return 1;
            }

            byte[] control = new byte[0];
            int wait = 0;
            // Lengths are in bits, so three bytes give 24.
            port.SpiWritex(0, 0, 0, 1, 1, 0, ref control, data.Length * 8, ref data, ref wait);
            byte[] read = new byte[data.Length];
            int count = 0;
            port.SpiRead(0, 0, 0, 1, 1, 0, ref control, 0, data.Length * 8, ref read, ref count);
            port.Close();

            // Take(count) prints only as many bytes as SpiRead reported.
            Console.WriteLine(string.Join(" ", read.Take(count).Select(b => b.ToString("X2"))));
            return 0;
        }
    }
}
