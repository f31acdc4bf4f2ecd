// Stand-in for a GSM modem on a serial line (or behind a TCP-to-serial converter), for the
// Requester's modem sessions (DeviceModem2, UspdModemRequesterThread, ModemConnection): AT
// commands with echo (E), text or numeric results (V), the registration, operator, signal and SIM
// queries (AT+CREG?, AT+COPS?, AT+CSQ, AT+CIMI), the balance request by USSD (ATD*...#; or
// AT+CUSD), SMS in text mode (AT+CMGF=1, AT+CMGS: the messages are kept), data calls (ATD<number>:
// CONNECT, then the bytes go to the far end the number leads to, a TCP address; "+++" after a
// pause returns to the commands, ATH hangs up). It answers from its own state: SIM, balance,
// the numbers it reaches and the messages sent.
//   GsmModem.exe <device, e.g. /tmp/vmodemB | tcp:PORT> [number=host:port ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class GsmModem
    {
        public string Imsi = "255030000000001";
        public string Operator = "KYIVSTAR";
        public double Balance = 25.4;
        public int Signal = 21;
        /// <summary>Registered in the network (AT+CREG? status 1), else not registered and not searching (0).</summary>
        public bool Registered = true;
        /// <summary>Milliseconds the network takes to answer a USSD request.</summary>
        public int UssdDelay = 1500;
        /// <summary>Numbers the modem reaches by a data call: the far end's TCP address (host:port).</summary>
        public readonly Dictionary<string, string> Numbers = new Dictionary<string, string>();
        /// <summary>The messages sent: number, text.</summary>
        public readonly List<Tuple<string, string>> Sms = new List<Tuple<string, string>>();
        /// <summary>Every command received (for the checks).</summary>
        public readonly List<string> Commands = new List<string>();

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private static readonly string[] Codes = { "OK", "CONNECT", "RING", "NO CARRIER", "ERROR", "", "NO DIALTONE", "BUSY", "NO ANSWER" };

        /// <summary>Answers on a line until it closes.</summary>
        public void Serve(Stream input, Stream output)
        {
            bool echo = true, verbose = true;
            StringBuilder line = new StringBuilder();
            string smsTo = null;
            TcpClient call = null;
            DateTime lastData = DateTime.MinValue;
            int plus = 0;
            byte[] one = new byte[1];
            object wlock = new object();
            Action<string> send = text =>
            {
                byte[] b = Latin1.GetBytes(text);
                lock (wlock)
                {
                    output.Write(b, 0, b.Length);
                    output.Flush();
                }
            };
            Action<int, string> result = (code, info) =>
            {
                string text = (info != null ? (verbose ? "\r\n" : "") + info + "\r\n" : "");
                send(text + (verbose ? "\r\n" + (code == 1 && info == null ? "CONNECT 9600" : Codes[code]) + "\r\n" : code + "\r"));
            };
            while (input.Read(one, 0, 1) == 1)
            {
                byte c = one[0];
                if (call != null)
                {
                    // data: "+++" after a second of silence returns to the commands
                    if (c == '+' && (plus > 0 || (DateTime.Now - lastData).TotalMilliseconds > 900))
                    {
                        if (++plus == 3)
                        {
                            plus = 0;
                            send(verbose ? "\r\nOK\r\n" : "0\r");
                            lastData = DateTime.Now;
                            CallEnded(ref call);
                            continue;
                        }
                        continue;
                    }
                    try
                    {
                        if (plus > 0)
                            call.GetStream().Write(Latin1.GetBytes(new string('+', plus)), 0, plus);
                        plus = 0;
                        call.GetStream().WriteByte(c);
                    }
                    catch (IOException)
                    {
                    }
                    lastData = DateTime.Now;
                    continue;
                }
                if (smsTo != null)
                {
                    // SMS text up to Ctrl+Z (Esc drops it)
                    if (c == 0x1A || c == 0x1B)
                    {
                        if (c == 0x1A)
                            lock (Sms)
                                Sms.Add(Tuple.Create(smsTo, line.ToString()));
                        result(0, c == 0x1A ? "+CMGS: " + Sms.Count : null);
                        smsTo = null;
                        line.Clear();
                    }
                    else
                        line.Append((char)c);
                    continue;
                }
                if (echo)
                    send(((char)c).ToString());
                if (c == '\n')
                    continue;
                if (c != '\r')
                {
                    line.Append((char)c);
                    continue;
                }
                string cmd = line.ToString().Trim();
                line.Clear();
                if (cmd.Length == 0)
                    continue;
                lock (Commands)
                    Commands.Add(cmd);
                string u = cmd.ToUpperInvariant();
                if (!u.StartsWith("AT"))
                {
                    result(4, null);
                    continue;
                }
                if (u.StartsWith("ATD"))
                {
                    string number = cmd.Substring(3).Trim().TrimStart('T', 't', 'P', 'p');
                    if (number.EndsWith(";"))
                    {
                        // a voice call: the balance request by USSD (*...#)
                        result(0, null);
                        if (number.StartsWith("*"))
                        {
                            Thread.Sleep(UssdDelay);
                            send(Ussd());
                        }
                        continue;
                    }
                    string far;
                    if (Numbers.TryGetValue(number, out far) || Numbers.TryGetValue(number.TrimStart('+'), out far))
                    {
                        try
                        {
                            call = new TcpClient();
                            call.Connect(far.Split(':')[0], int.Parse(far.Split(':')[1]));
                            TcpClient c2 = call;
                            result(1, null);
                            lastData = DateTime.Now;
                            new Thread(() => Relay(c2, send)) { IsBackground = true }.Start();
                            continue;
                        }
                        catch (SocketException)
                        {
                            call = null;
                        }
                    }
                    result(3, null);
                    continue;
                }
                // the other commands: the first of a line (ATE0V1 = E0 and V1)
                if (u.StartsWith("ATE") || u.StartsWith("AT E"))
                {
                    string s = u.Replace(" ", "");
                    int e = s.IndexOf('E', 2), v = s.IndexOf('V', 2);
                    if (e > 0 && e + 1 < s.Length)
                        echo = s[e + 1] == '1';
                    if (v > 0 && v + 1 < s.Length)
                        verbose = s[v + 1] != '0';
                    result(0, null);
                }
                else if (u.StartsWith("ATH"))
                {
                    CallEnded(ref call);
                    result(0, null);
                }
                else if (u == "AT+CSQ")
                    result(0, "+CSQ: " + Signal + ",0");
                else if (u == "AT+CREG?")
                    result(0, "+CREG: 0," + (Registered ? 1 : 0));
                else if (u == "AT+COPS?")
                    result(0, "+COPS: 0,0,\"" + Operator + "\",2");
                else if (u == "AT+CIMI")
                    result(0, Imsi);
                else if (u.StartsWith("AT+CUSD="))
                {
                    result(0, null);
                    Thread.Sleep(UssdDelay);
                    send(Ussd());
                }
                else if (u.StartsWith("AT+CMGS="))
                {
                    smsTo = cmd.Substring(8).Trim().Trim('"');
                    send("\r\n> ");
                }
                else
                    result(0, null);
            }
            CallEnded(ref call);
        }

        private string Ussd()
        {
            return string.Format(CultureInfo.InvariantCulture, "\r\n+CUSD: 0,\"Balance {0:0.00} grn\",15\r\n", Balance);
        }

        private static void CallEnded(ref TcpClient call)
        {
            if (call != null)
                call.Close();
            call = null;
        }

        /// <summary>The far end's bytes to the line while the call lasts.</summary>
        private static void Relay(TcpClient call, Action<string> send)
        {
            byte[] buf = new byte[1024];
            try
            {
                int n;
                while ((n = call.GetStream().Read(buf, 0, buf.Length)) > 0)
                    send(Latin1.GetString(buf, 0, n));
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>Serves the modem on TCP connections to 127.0.0.1:port (a TCP-to-serial converter).</summary>
        public TcpListener Listen(int port)
        {
            return DeviceLine.Listen(port, s => Serve(s, s));
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("GsmModem <device|tcp:port> [number=host:port ...]");
                return;
            }
            GsmModem m = new GsmModem();
            for (int i = 1; i < args.Length; i++)
                m.Numbers[args[i].Split('=')[0]] = args[i].Split('=')[1];
            if (args[0].StartsWith("tcp:"))
            {
                m.Listen(int.Parse(args[0].Substring(4)));
                Console.WriteLine("Listening on 127.0.0.1:" + args[0].Substring(4));
                while (true)
                {
                    Thread.Sleep(1000);
                    Report(m);
                }
            }
            using (FileStream r = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (FileStream w = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                Console.WriteLine("Answering on " + args[0]);
                new Thread(() => { while (true) { Thread.Sleep(1000); Report(m); } }) { IsBackground = true }.Start();
                m.Serve(r, w);
            }
        }

        private static int reported;

        /// <summary>Prints the messages sent since the last time.</summary>
        private static void Report(GsmModem m)
        {
            lock (m.Sms)
                for (; reported < m.Sms.Count; reported++)
                    Console.WriteLine("SMS to " + m.Sms[reported].Item1 + ": " + m.Sms[reported].Item2);
        }
    }
}
