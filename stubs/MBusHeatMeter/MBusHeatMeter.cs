// Stand-in for an M-Bus (EN 13757-3) heat meter on the bus (the Requester's M-Bus drivers: WUZ_UA …),
// on a serial line or behind a network converter. It takes its primary address or, after a
// secondary-address selection (SND_UD to 0xFD, CI 0x52, its identification number in BCD, wildcards
// 0xF), address 0xFD; it acknowledges SND_UD and SND_NKE with 0xE5 and answers REQ_UD2 with RSP_UD:
// the fixed header (identification, maker, version, medium heat) and the records heat energy
// (10 Wh), volume (0.01 m3), power (W), flow (l/h), flow and return temperature, temperature
// difference (°C, K), its clock (type F) and the operating hours. The counters grow from its power
// and flow over the time since it started. A frame with a wrong checksum gets no answer.
//   MBusHeatMeter.exe <device, e.g. /tmp/vcomB | tcp:PORT> [primary address] [identification number]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Stubs
{
    public class MBusHeatMeter
    {
        public byte Address = 1;
        public uint Id = 12345678;
        public double PowerW = 12500, FlowLh = 540, FlowTemp = 70.4, ReturnTemp = 50.2;
        public double StartEnergyWh = 45678900, StartVolumeM3 = 3456.78, StartHours = 15000;
        public readonly DateTime Started = DateTime.Now;
        bool selected;
        /// <summary>Frames served, as "short C A" or "long C A CI".</summary>
        public readonly List<string> Received = new List<string>();

        static byte Sum(byte[] b, int start, int len)
        {
            byte s = 0;
            for (int i = start; i < start + len; i++)
                s += b[i];
            return s;
        }

        static byte[] Bcd(long v, int bytes)
        {
            byte[] r = new byte[bytes];
            for (int i = 0; i < bytes; i++)
            {
                r[i] = (byte)((v % 10) | ((v / 10 % 10) << 4));
                v /= 100;
            }
            return r;
        }

        /// <summary>Type F: minute, hour, day with the year's low bits, month with its high bits.</summary>
        static byte[] TypeF(DateTime t)
        {
            int y = t.Year % 100;
            return new[] { (byte)t.Minute, (byte)t.Hour, (byte)(t.Day | ((y & 7) << 5)), (byte)(t.Month | ((y >> 3) << 4)) };
        }

        /// <summary>The RSP_UD frame of this moment.</summary>
        public byte[] Response()
        {
            double hours = (DateTime.Now - Started).TotalHours;
            var d = new List<byte> { 0x08, Address, 0x72 };
            d.AddRange(Bcd(Id, 4));
            d.AddRange(new byte[] { 0x2D, 0x2C, 0x01, 0x04, 0x01, 0x00, 0x00, 0x00 });
            d.AddRange(new byte[] { 0x0C, 0x04 }); d.AddRange(Bcd((long)((StartEnergyWh + PowerW * hours) / 10), 4));
            d.AddRange(new byte[] { 0x0C, 0x14 }); d.AddRange(Bcd((long)((StartVolumeM3 + FlowLh / 1000 * hours) * 100), 4));
            d.AddRange(new byte[] { 0x0B, 0x2B }); d.AddRange(Bcd((long)PowerW, 3));
            d.AddRange(new byte[] { 0x0B, 0x3B }); d.AddRange(Bcd((long)FlowLh, 3));
            d.AddRange(new byte[] { 0x0B, 0x5B }); d.AddRange(Bcd((long)Math.Round(FlowTemp), 3));
            d.AddRange(new byte[] { 0x0B, 0x5F }); d.AddRange(Bcd((long)Math.Round(ReturnTemp), 3));
            d.AddRange(new byte[] { 0x0B, 0x63 }); d.AddRange(Bcd((long)Math.Round(FlowTemp - ReturnTemp), 3));
            d.AddRange(new byte[] { 0x04, 0x6D }); d.AddRange(TypeF(DateTime.Now));
            d.AddRange(new byte[] { 0x0B, 0x22 }); d.AddRange(Bcd((long)(StartHours + hours), 3));
            var f = new List<byte> { 0x68, (byte)d.Count, (byte)d.Count, 0x68 };
            f.AddRange(d);
            f.Add(Sum(d.ToArray(), 0, d.Count));
            f.Add(0x16);
            return f.ToArray();
        }

        bool Mine(byte a)
        {
            return a == Address || (a == 0xFD && selected);
        }

        /// <summary>Does the selection (identification number, wildcard nibbles 0xF) name this meter?</summary>
        bool Matches(byte[] id)
        {
            byte[] own = Bcd(Id, 4);
            for (int i = 0; i < 4; i++)
                for (int n = 0; n < 8; n += 4)
                {
                    int want = (id[i] >> n) & 0xF;
                    if (want != 0xF && want != ((own[i] >> n) & 0xF))
                        return false;
                }
            return true;
        }

        /// <summary>Answers the frames on a line until it closes.</summary>
        public void Serve(Stream s)
        {
            while (true)
            {
                byte start = DeviceLine.ReadExact(s, 1)[0];
                byte[] answer = null;
                if (start == 0x10)
                {
                    byte[] b = DeviceLine.ReadExact(s, 4);
                    if (b[3] != 0x16 || Sum(b, 0, 2) != b[2])
                        continue;
                    lock (Received)
                        Received.Add(string.Format("short {0:X2} {1:X2}", b[0], b[1]));
                    if ((b[0] & 0x4F) == 0x40 && (b[1] == Address || b[1] == 0xFD))
                    {
                        // SND_NKE: a reset ends the selection
                        if (b[1] == 0xFD) selected = false;
                        answer = new byte[] { 0xE5 };
                    }
                    else if ((b[0] & 0x4F) == 0x4B && Mine(b[1]))
                        answer = Response();
                }
                else if (start == 0x68)
                {
                    byte[] h = DeviceLine.ReadExact(s, 3);
                    if (h[0] != h[1] || h[2] != 0x68)
                        continue;
                    byte[] b = DeviceLine.ReadExact(s, h[0] + 2);
                    if (b[b.Length - 1] != 0x16 || Sum(b, 0, h[0]) != b[h[0]])
                        continue;
                    byte c = b[0], a = b[1], ci = h[0] > 2 ? b[2] : (byte)0;
                    lock (Received)
                        Received.Add(string.Format("long {0:X2} {1:X2} {2:X2}", c, a, ci));
                    if (a == 0xFD && ci == 0x52 && h[0] >= 11)
                    {
                        byte[] id = new byte[4];
                        Array.Copy(b, 3, id, 0, 4);
                        selected = Matches(id);
                        if (selected)
                            answer = new byte[] { 0xE5 };
                    }
                    else if ((c & 0x4F) == 0x43 && Mine(a))
                        answer = new byte[] { 0xE5 };
                }
                if (answer != null)
                {
                    s.Write(answer, 0, answer.Length);
                    s.Flush();
                }
            }
        }

        /// <summary>Serves the meter on TCP connections to 127.0.0.1:port (0: any free port).</summary>
        public TcpListener Listen(int port)
        {
            return DeviceLine.Listen(port, Serve);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("MBusHeatMeter <device|tcp:port> [primary address] [identification number]");
                return;
            }
            MBusHeatMeter m = new MBusHeatMeter
            {
                Address = args.Length > 1 ? byte.Parse(args[1]) : (byte)1,
                Id = args.Length > 2 ? uint.Parse(args[2]) : 12345678
            };
            DeviceLine.Run(args[0], m.Serve);
        }
    }
}
