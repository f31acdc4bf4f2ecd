// Stand-in for a USPD (a data collection unit with its meters behind it) answering the Requester's
// USPD exchange (REQUEST.Send/Translate with FuncClass) over TCP. A request is [type][data]; an
// answer is [length: 4 bytes][type][data], little-endian, times as DateTime ticks:
//   5 version -> 105 [4 bytes];  3 time -> 106 [ticks];  4 [ticks] set the time -> 107;
//   2 [length][statements, UTF-16][CRC16] its meter list -> 102, or 104 when the CRC does not match;
//   6 -> 108 [from][to] the data it holds;  7 [controller id][authentication] -> 109 [from][to] of that meter;
//   8 [from][to][controller id][authentication][mode] -> 110 [length][statements, UTF-16][CRC16]: the
//   meter's half-hour profile in the range as AddToData calls for its metering point "{idfiders}";
//   1 [from][to] -> 101, the same for every meter of its list, with their points; 0xCC ends the session.
// It answers from its own state: its version and clock, the load of each meter (controller id), the
// day its data begins and the meter list the Requester gave it.
//   Uspd.exe <port> [controller=kW ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
    public class Uspd
    {
        public byte[] Version = { 1, 0, 0, 0 };
        /// <summary>Its clock against the computer's.</summary>
        public TimeSpan ClockOffset;
        /// <summary>The mean load (kW) of each meter behind it, by controller id; the load follows a daily curve.</summary>
        public readonly Dictionary<int, double> Load = new Dictionary<int, double>();
        /// <summary>The day its stored data begins.</summary>
        public DateTime DataFrom = DateTime.Today.AddDays(-1);
        /// <summary>Its meter list as the Requester last sent it: controller id, authentication, metering point.</summary>
        public readonly List<int[]> Meters = new List<int[]>();
        /// <summary>Every request received, as "type:..." (for the checks).</summary>
        public readonly List<string> Received = new List<string>();

        public DateTime Now
        {
            get { return DateTime.Now + ClockOffset; }
        }

        /// <summary>The energy (kWh) of a meter over the half hour that starts at t.</summary>
        public double Energy(int controller, DateTime t)
        {
            return Math.Round(Load[controller] * (1 + 0.5 * Math.Sin((t.TimeOfDay.TotalHours - 6) * Math.PI / 12)) / 2, 3);
        }

        /// <summary>CRC-16 (CCITT, reflected, start 0) as the exchange checks it.</summary>
        public static ushort Crc(byte[] b, int start, int end)
        {
            ushort crc = 0;
            for (int i = start; i < end; i++)
            {
                crc ^= b[i];
                ushort x = (ushort)((crc ^ (crc << 4)) & 0xFF);
                crc = (ushort)((crc >> 8) ^ (x << 8) ^ (x << 3) ^ (x >> 4));
            }
            return crc;
        }

        /// <summary>The half hours of a meter's profile within [from, to) that it holds, as statements for the point given.</summary>
        private string Profile(int controller, DateTime from, DateTime to, string point)
        {
            StringBuilder sb = new StringBuilder();
            if (!Load.ContainsKey(controller))
                return "";
            DateTime t = new DateTime(Math.Max(from.Ticks, DataFrom.Ticks));
            t = t.Date.AddMinutes(Math.Ceiling(t.TimeOfDay.TotalMinutes / 30) * 30);
            for (; t < to && t.AddMinutes(30) <= Now; t = t.AddMinutes(30))
                sb.AppendFormat(CultureInfo.InvariantCulture, "select AddToData({0},'{1:dd.MM.yyyy HH:mm:ss}',{2},1,1,1,29,0,255,100,0);\r\n", point, t, Energy(controller, t));
            return sb.ToString();
        }

        private static byte[] Statements(byte type, string sql)
        {
            byte[] s = Encoding.Unicode.GetBytes(sql);
            return new[] { type }.Concat(BitConverter.GetBytes(s.Length + 2)).Concat(s).Concat(BitConverter.GetBytes(Crc(s, 0, s.Length))).ToArray();
        }

        private static byte[] Range(byte type, DateTime from, DateTime to)
        {
            return new[] { type }.Concat(BitConverter.GetBytes(from.Ticks)).Concat(BitConverter.GetBytes(to.Ticks)).ToArray();
        }

        /// <summary>Answers one Requester until it ends the session or closes.</summary>
        public void Serve(Stream s)
        {
            while (true)
            {
                int type = s.ReadByte();
                if (type < 0 || type == 0xCC)
                    return;
                byte[] answer;
                lock (this)
                {
                    Received.Add(type.ToString());
                    switch (type)
                    {
                        case 5:
                            answer = new byte[] { 105 }.Concat(Version).ToArray();
                            break;
                        case 3:
                            answer = new byte[] { 106 }.Concat(BitConverter.GetBytes(Now.Ticks)).ToArray();
                            break;
                        case 4:
                            ClockOffset = new DateTime(BitConverter.ToInt64(DeviceLine.ReadExact(s, 8), 0)) - DateTime.Now;
                            answer = new byte[] { 107 };
                            break;
                        case 2:
                            {
                                int len = BitConverter.ToInt32(DeviceLine.ReadExact(s, 4), 0);
                                byte[] body = DeviceLine.ReadExact(s, len);
                                if (len < 2 || Crc(body, 0, len - 2) != BitConverter.ToUInt16(body, len - 2))
                                {
                                    answer = new byte[] { 104 };
                                    break;
                                }
                                foreach (string st in Encoding.Unicode.GetString(body, 0, len - 2).Split(';'))
                                {
                                    Match m = Regex.Match(st, @"insert into meters \(idcontroller, auth, idfiders\) values \((\d+), (\d+), (\d+)\)");
                                    if (st.Trim().StartsWith("delete from meters"))
                                        Meters.Clear();
                                    else if (m.Success)
                                        Meters.Add(new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value) });
                                }
                                answer = new byte[] { 102 };
                                break;
                            }
                        case 6:
                            answer = Range(108, DataFrom, Now);
                            break;
                        case 7:
                            {
                                byte[] r = DeviceLine.ReadExact(s, 5);
                                int id = BitConverter.ToInt32(r, 0);
                                Received[Received.Count - 1] += ":" + id;
                                answer = Range(109, Load.ContainsKey(id) ? DataFrom : Now, Now);
                                break;
                            }
                        case 8:
                            {
                                byte[] r = DeviceLine.ReadExact(s, 22);
                                int id = BitConverter.ToInt32(r, 16);
                                Received[Received.Count - 1] += ":" + id;
                                answer = Statements(110, Profile(id, new DateTime(BitConverter.ToInt64(r, 0)), new DateTime(BitConverter.ToInt64(r, 8)), "{idfiders}"));
                                break;
                            }
                        case 1:
                            {
                                byte[] r = DeviceLine.ReadExact(s, 16);
                                DateTime from = new DateTime(BitConverter.ToInt64(r, 0)), to = new DateTime(BitConverter.ToInt64(r, 8));
                                answer = Statements(101, string.Concat(Meters.Select(m => Profile(m[0], from, to, m[2].ToString()))));
                                break;
                            }
                        default:
                            answer = new byte[] { 103 };
                            break;
                    }
                }
                byte[] frame = BitConverter.GetBytes(answer.Length).Concat(answer).ToArray();
                s.Write(frame, 0, frame.Length);
                s.Flush();
            }
        }

        public TcpListener Listen(int port)
        {
            return DeviceLine.Listen(port, Serve);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Uspd <port> [controller=kW ...]");
                return;
            }
            Uspd u = new Uspd();
            foreach (string a in args.Skip(1))
                u.Load[int.Parse(a.Split('=')[0])] = double.Parse(a.Split('=')[1], CultureInfo.InvariantCulture);
            u.Listen(int.Parse(args[0]));
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
