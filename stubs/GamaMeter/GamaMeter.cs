// Stand-in for GAMA G3M three-phase electricity meters (the Requester's Gama_M driver) on a serial
// line: IEC 61107 mode C, 7 data bits with even parity. Each meter answers "/?address!" with its
// identification and then, by the option it is asked for, the data readout (0), the archive of
// day-start readings (A), the instantaneous values (6), or the programming mode (1): password P1,
// reads R5 of the serial (0.0.0), date (0.9.2), time (0.9.1), load profile (P.01) and journals
// (P.97.0, P.98.x), writes W5 (the clock 1.0.0), and the break B0. Its registers, profile and
// journals follow from its own state: a daily load curve per channel, its clock offset, and the
// events it logs (setting the clock is logged in P.98.41). Meters share a line (RS-485) by address;
// one whose address is not asked stays silent.
//   GamaMeter.exe <device, e.g. /tmp/vcomB | tcp:PORT> [address[:serial[:password[:clock offset s]]] ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class GamaMeter
    {
        private const byte SOH = 1, STX = 2, ETX = 3, ACK = 6, NAK = 0x15;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Journals = { "P.97.0", "P.98.11", "P.98.30", "P.98.31", "P.98.32", "P.98.41", "P.98.50" };

        public string Address = "";
        public ulong Serial = 12345678;
        public string Password = "";
        /// <summary>The meter's clock against the computer's.</summary>
        public TimeSpan ClockOffset;
        /// <summary>Readings of the channels (A+, A-, R+, R-) at the start of the time base.</summary>
        public double[] Start = { 1000, 10, 300, 5 };
        /// <summary>Mean power (kW, kvar) of each channel over a day; the load follows a daily curve.</summary>
        public double[] MeanPower = { 2.4, 0.1, 0.8, 0.05 };
        public int Interval = 30;
        public DateTime Base = DateTime.Today.AddDays(-120);
        /// <summary>Journal entries: journal (P.97.0 ...), time on the meter's clock, event code.</summary>
        public readonly List<Tuple<string, DateTime, int>> Events = new List<Tuple<string, DateTime, int>>();
        /// <summary>Every frame the meter received, as text (for the checks).</summary>
        public readonly List<string> Received = new List<string>();

        public GamaMeter()
        {
            DateTime t = DateTime.Now.AddSeconds(-DateTime.Now.Second);
            for (int d = 1; d <= 5; d++)
                Events.Add(Tuple.Create("P.97.0", t.AddHours(-4 - 23 * (d - 1)), d % 2 + 1));
            Events.Add(Tuple.Create("P.98.31", t.AddHours(-2), 1));
        }

        public DateTime Now
        {
            get { return DateTime.Now + ClockOffset; }
        }

        /// <summary>Load of a channel at a moment: the mean power shaped by the hour of the day.</summary>
        public double Power(int ch, DateTime t)
        {
            return MeanPower[ch] * (1 + 0.5 * Math.Sin((t.TimeOfDay.TotalHours - 6) * Math.PI / 12));
        }

        /// <summary>The register of a channel at a moment (kWh): the start plus the energy of the whole intervals since the base.</summary>
        public double Energy(int ch, DateTime t)
        {
            double e = Start[ch];
            for (DateTime a = Base; a.AddMinutes(Interval) <= t; a = a.AddMinutes(Interval))
                e += Power(ch, a) * Interval / 60.0;
            return Math.Round(e, 3);
        }

        /// <summary>Tariff zone of a moment: 1 day (7-23), 2 night; zone 3 is empty.</summary>
        private static int Zone(DateTime t)
        {
            return t.Hour >= 7 && t.Hour < 23 ? 1 : 2;
        }

        private double ZoneEnergy(int ch, int zone, DateTime t)
        {
            if (zone == 3)
                return 0;
            double e = zone == 1 ? Start[ch] : 0;
            for (DateTime a = Base; a.AddMinutes(Interval) <= t; a = a.AddMinutes(Interval))
                if (Zone(a) == zone)
                    e += Power(ch, a) * Interval / 60.0;
            return Math.Round(e, 3);
        }

        private string Registers(DateTime t, string suffix)
        {
            StringBuilder sb = new StringBuilder();
            for (int ch = 0; ch < 4; ch++)
            {
                string unit = ch < 2 ? "kWh" : "kvarh";
                sb.AppendFormat(Inv, "{0}.8.0{1}({2:0.000}*{3})\r\n", ch + 1, suffix, Energy(ch, t), unit);
                for (int z = 1; z <= 3; z++)
                    sb.AppendFormat(Inv, "{0}.8.{1}{2}({3:0.000}*{4})\r\n", ch + 1, z, suffix, ZoneEnergy(ch, z, t), unit);
            }
            return sb.ToString();
        }

        private string DataReadout()
        {
            return string.Format(Inv, "0.0.0({0})\r\n0.9.1({1:HH:mm:ss})\r\n0.9.2({1:yy-MM-dd})\r\n", Serial, Now) + Registers(Now, "") + "!\r\n";
        }

        /// <summary>Day-start readings of the last days: slot k is the start of the day k days back.</summary>
        private string ArchiveReadout()
        {
            int days = Math.Min(35, (int)(Now.Date - Base).TotalDays);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("0.1.3({0})\r\n0.1.4(72)\r\n", days);
            for (int k = 0; k <= days; k++)
            {
                DateTime d = Now.Date.AddDays(-k);
                sb.AppendFormat(Inv, "0.1.5.{0}({1:yy-MM-dd,HH:mm})\r\n", k, d);
                sb.Append(Registers(d, "." + (100 + k)));
            }
            return sb.Append("!\r\n").ToString();
        }

        private string InstantReadout()
        {
            DateTime t = Now;
            StringBuilder sb = new StringBuilder();
            double total = 0;
            for (int ph = 0; ph < 3; ph++)
            {
                double p = Power(0, t) / 3, u = 229.5 + ph, cos = 0.92 - 0.02 * ph;
                double i = p * 1000 / (u * cos);
                total += p;
                sb.AppendFormat(Inv, "{0}.7.0({1:0.000}*kW)\r\n{2}.7.0({3:0.000}*A)\r\n{4}.7.0({5:0.0}*V)\r\n{6}.7.0({7:0.000})\r\n",
                    21 + 20 * ph, p, 31 + 20 * ph, i, 32 + 20 * ph, u, 33 + 20 * ph, cos);
            }
            sb.AppendFormat(Inv, "14.7.0(50.00*Hz)\r\n16.7.0({0:0.000}*kW)\r\n3.7.0({1:0.000}*kvar)\r\n13.7.0(0.920)\r\n", total, Power(2, t));
            return sb.Append("!\r\n").ToString();
        }

        /// <summary>The profile records whose intervals end after from and not after to (nor after now).</summary>
        private string Profile(DateTime from, DateTime to)
        {
            DateTime end = new DateTime(from.Ticks - from.Ticks % TimeSpan.FromMinutes(Interval).Ticks).AddMinutes(Interval);
            if (to > Now)
                to = Now;
            if (end > to)
                return "P.01(ERR_NoData)\r\n";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("P.01(0{0:yyMMddHHmm})(00)({1})(4)(1.5)(kW)(2.5)(kW)(3.5)(kvar)(4.5)(kvar)\r\n", end, Interval);
            for (; end <= to; end = end.AddMinutes(Interval))
            {
                for (int ch = 0; ch < 4; ch++)
                    sb.AppendFormat(Inv, "({0:0.000})", Power(ch, end.AddMinutes(-Interval)));
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        private string Journal(string name, DateTime from)
        {
            StringBuilder sb = new StringBuilder();
            lock (Events)
                foreach (var e in Events.Where(x => x.Item1 == name && x.Item2 >= from).OrderBy(x => x.Item2))
                    sb.AppendFormat(Inv, "{0}({1:yy-MM-dd,HH:mm})({2:X2})\r\n", name, e.Item2, e.Item3);
            return sb.Length > 0 ? sb.ToString() : name + "(ERR_NoData)\r\n";
        }

        /// <summary>A command of the programming mode: the answer (null: none), or NAK.</summary>
        private byte[] Command(string cmd, string data, ref bool authorized)
        {
            string id = data.IndexOf('(') >= 0 ? data.Substring(0, data.IndexOf('(')) : data;
            string arg = data.IndexOf('(') >= 0 ? data.Substring(data.IndexOf('(') + 1).Split(')')[0] : "";
            if (cmd == "P1")
            {
                authorized = arg == Password;
                return new[] { authorized ? ACK : NAK };
            }
            if (cmd == "R5")
            {
                DateTime t = Now;
                string[] range = arg.Split(';');
                switch (id)
                {
                    case "0.0.0": return Block(id + "(" + Serial + ")");
                    case "0.9.1": return Block(id + "(" + t.ToString("HH:mm:ss", Inv) + ")");
                    case "0.9.2": return Block(id + "(" + t.ToString("yy-MM-dd", Inv) + ")");
                    case "P.01":
                        return Block(Profile(ParseStamp(range[0]), range.Length > 1 && range[1].Length > 0 ? ParseStamp(range[1]) : t));
                }
                if (Journals.Contains(id))
                    return Block(Journal(id, range[0].Length > 0 ? ParseStamp(range[0]) : DateTime.MinValue));
                return Block(id + "(ERROR)");
            }
            if (cmd == "W5")
            {
                if (id == "1.0.0")
                {
                    DateTime set;
                    if (!DateTime.TryParseExact(arg, "yyyyMMddHHmmss", Inv, DateTimeStyles.None, out set))
                        return new[] { NAK };
                    DateTime before = Now;
                    ClockOffset = set - DateTime.Now;
                    lock (Events)
                        Events.Add(Tuple.Create("P.98.41", before, 1));
                    return new[] { ACK };
                }
                return new[] { id == "96.70.1" || id.StartsWith("C.136.") ? ACK : NAK };
            }
            return new[] { NAK };
        }

        /// <summary>"sYYMMDDhhmm" (s the summer-time flag).</summary>
        private static DateTime ParseStamp(string s)
        {
            return DateTime.ParseExact(s.Substring(s.Length - 10), "yyMMddHHmm", Inv);
        }

        private static byte[] Block(string text)
        {
            byte[] b = Encoding.ASCII.GetBytes("\x02" + text + "\x03 ");
            b[b.Length - 1] = Bcc(b, 1, b.Length - 2);
            return b;
        }

        private static byte Bcc(byte[] b, int start, int count)
        {
            byte s = 0;
            for (int i = start; i < start + count; i++)
                s ^= b[i];
            return (byte)(s & 0x7F);
        }

        /// <summary>The byte with the parity bit that makes it even (7E1).</summary>
        private static byte Parity(byte b)
        {
            int n = 0;
            for (int i = 0; i < 7; i++)
                n += (b >> i) & 1;
            return (byte)((b & 0x7F) | (n % 2 == 1 ? 0x80 : 0));
        }

        private static void Send(Stream s, byte[] data)
        {
            if (data == null)
                return;
            byte[] b = data.Select(Parity).ToArray();
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        /// <summary>Answers on a line until it closes: the meters of the list share it by address (a device file is read and written through two streams).</summary>
        public static void Serve(Stream input, Stream s, params GamaMeter[] meters)
        {
            GamaMeter meter = null;     // the meter of the session
            char mode = ' ';            // ' ' idle, 'I' identified, 'P' programming
            bool authorized = false;
            List<byte> frame = new List<byte>();
            byte[] one = new byte[1];
            bool bccNext = false;
            while (input.Read(one, 0, 1) == 1)
            {
                byte c = (byte)(one[0] & 0x7F);
                frame.Add(c);
                if (bccNext)
                {
                    // the end of SOH cmd STX data ETX BCC
                    bccNext = false;
                    byte[] f = frame.ToArray();
                    frame.Clear();
                    // a command straight after the identification is taken in the programming mode
                    if (meter == null || mode == ' ')
                        continue;
                    mode = 'P';
                    // SOH cmd [STX data] ETX BCC: the break B0 has no data
                    int soh = Array.LastIndexOf(f, SOH), stx = Array.IndexOf(f, STX, Math.Max(soh, 0));
                    if (soh < 0 || Bcc(f, soh + 1, f.Length - soh - 2) != c)
                    {
                        Send(s, new[] { NAK });
                        continue;
                    }
                    if (stx < 0)
                        stx = f.Length - 2;
                    string cmd = Encoding.ASCII.GetString(f, soh + 1, stx - soh - 1);
                    string data = stx < f.Length - 2 ? Encoding.ASCII.GetString(f, stx + 1, f.Length - stx - 3) : "";
                    lock (meter.Received)
                        meter.Received.Add(cmd + " " + data);
                    if (cmd == "B0")
                    {
                        mode = ' ';
                        meter = null;
                        continue;
                    }
                    Send(s, meter.Command(cmd, data, ref authorized));
                    continue;
                }
                if (c == ETX && frame.Contains(SOH))
                {
                    bccNext = true;
                    continue;
                }
                if (c != '\n')
                    continue;
                string line = Encoding.ASCII.GetString(frame.ToArray()).TrimEnd('\r', '\n');
                frame.Clear();
                int q = line.LastIndexOf("/?");
                if (q >= 0 && line.EndsWith("!"))
                {
                    string addr = line.Substring(q + 2, line.Length - q - 3);
                    meter = meters.FirstOrDefault(m => m.Address == addr || (addr == "" && meters.Length == 1));
                    mode = meter == null ? ' ' : 'I';
                    authorized = false;
                    if (meter != null)
                    {
                        lock (meter.Received)
                            meter.Received.Add(line);
                        Send(s, Encoding.ASCII.GetBytes("/EGM5G3M-" + meter.Serial.ToString("D10") + "\r\n"));
                    }
                    continue;
                }
                int a = line.LastIndexOf((char)ACK);
                if (meter == null || mode != 'I' || a < 0 || line.Length < a + 4)
                    continue;
                char option = line[a + 3];
                lock (meter.Received)
                    meter.Received.Add("option " + option);
                mode = ' ';
                switch (option)
                {
                    case '0': Send(s, Block(meter.DataReadout())); break;
                    case '6': Send(s, Block(meter.InstantReadout())); break;
                    case 'A': Send(s, Block(meter.ArchiveReadout())); break;
                    case '3':
                        Send(s, Block(string.Concat(Journals.Select(j => meter.Journal(j, DateTime.MinValue)))));
                        break;
                    case '1':
                        mode = 'P';
                        byte[] p0 = Encoding.ASCII.GetBytes("\x01P0\x02(" + meter.Serial + ")\x03 ");
                        p0[p0.Length - 1] = Bcc(p0, 1, p0.Length - 2);
                        Send(s, p0);
                        break;
                }
                if (mode != 'P')
                    meter = null;
            }
        }

        /// <summary>Serves the meters on TCP connections to 127.0.0.1:port, each on its own thread (a network-to-serial converter).</summary>
        public static TcpListener Listen(int port, params GamaMeter[] meters)
        {
            return DeviceLine.Listen(port, s => Serve(s, s, meters));
        }

        public static GamaMeter Parse(string s)
        {
            string[] p = s.Split(':');
            GamaMeter m = new GamaMeter { Address = p[0] };
            if (p.Length > 1) m.Serial = ulong.Parse(p[1]);
            if (p.Length > 2) m.Password = p[2];
            if (p.Length > 3) m.ClockOffset = TimeSpan.FromSeconds(double.Parse(p[3], Inv));
            return m;
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("GamaMeter <device|tcp:port> [address[:serial[:password[:clock offset s]]] ...]");
                return;
            }
            GamaMeter[] meters = args.Length > 1 ? args.Skip(1).Select(Parse).ToArray() : new[] { new GamaMeter() };
            if (args[0].StartsWith("tcp:"))
            {
                Listen(int.Parse(args[0].Substring(4)), meters);
                Console.WriteLine("Listening on 127.0.0.1:" + args[0].Substring(4));
                Thread.Sleep(Timeout.Infinite);
            }
            using (FileStream r = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (FileStream w = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                Console.WriteLine("Answering on " + args[0]);
                Serve(r, w, meters);
            }
        }
    }
}
