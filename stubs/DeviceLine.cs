// The line of the device stand-ins (GamaMeter, GsmModem, MBusHeatMeter, ModbusSlave, Uspd), linked
// into each: TCP on 127.0.0.1 as a network-to-serial converter, or a serial device.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    internal static class DeviceLine
    {
        /// <summary>Serves each TCP connection to 127.0.0.1:port (0: any free port) on its own thread until it closes.</summary>
        public static TcpListener Listen(int port, Action<Stream> serve)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = l.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try { using (c) serve(c.GetStream()); }
                            catch (IOException) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return l;
        }

        /// <summary>Serves "tcp:PORT" until the program is stopped, else the device named, read and written through one stream.</summary>
        public static void Run(string line, Action<Stream> serve)
        {
            if (line.StartsWith("tcp:"))
            {
                Listen(int.Parse(line.Substring(4)), serve);
                Console.WriteLine("Listening on 127.0.0.1:" + line.Substring(4));
                Thread.Sleep(Timeout.Infinite);
            }
            using (FileStream f = new FileStream(line, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                Console.WriteLine("Answering on " + line);
                serve(f);
            }
        }

        public static byte[] ReadExact(Stream s, int n)
        {
            byte[] b = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0)
                    throw new IOException("closed");
                got += r;
            }
            return b;
        }
    }
}
