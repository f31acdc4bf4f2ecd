// Stand-in for a mail server (no Debian package runs one as a plain user on loopback without
// setup): SMTP (EHLO, MAIL, RCPT, DATA, QUIT) stores each message as a .eml file in the folder of
// each recipient's name (the part before '@') under the root; POP3 (USER, PASS, LIST, RETR, DELE,
// QUIT) serves the folder of the user, and deletes the messages marked when the session quits.
// Any password is taken.
//   mono LoopbackMail.exe <root folder> <smtp port> <pop3 port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LoopbackMail
{
    public class MailBoxServer : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly string root;
        private readonly TcpListener smtp, pop3;
        private volatile bool stopped;
        private int counter;

        public int SmtpPort => ((IPEndPoint)smtp.LocalEndpoint).Port;
        public int Pop3Port => ((IPEndPoint)pop3.LocalEndpoint).Port;

        /// <summary>Port 0 takes a free one.</summary>
        public MailBoxServer(string root, int smtpPort, int pop3Port)
        {
            this.root = root;
            Directory.CreateDirectory(root);
            smtp = new TcpListener(IPAddress.Loopback, smtpPort);
            pop3 = new TcpListener(IPAddress.Loopback, pop3Port);
        }

        public void Start()
        {
            smtp.Start();
            pop3.Start();
            new Thread(() => Accept(smtp, Smtp)) { IsBackground = true }.Start();
            new Thread(() => Accept(pop3, Pop3)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            stopped = true;
            smtp.Stop();
            pop3.Stop();
        }

        /// <summary>The messages in a mailbox.</summary>
        public string[] Messages(string user)
        {
            string dir = Path.Combine(root, user);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.eml").OrderBy(f => f).ToArray() : new string[0];
        }

        private void Accept(TcpListener listener, Action<StreamReader, Stream> session)
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() =>
                {
                    using (client)
                    using (var stream = client.GetStream())
                    {
                        try { session(new StreamReader(stream, Latin1), stream); }
                        catch (IOException) { }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        private static void Send(Stream s, string line)
        {
            byte[] b = Latin1.GetBytes(line + "\r\n");
            s.Write(b, 0, b.Length);
        }

        private void Smtp(StreamReader reader, Stream s)
        {
            Send(s, "220 localhost ESMTP LoopbackMail");
            var rcpt = new List<string>();
            for (string line; (line = reader.ReadLine()) != null;)
            {
                string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpper() : line.ToUpper();
                switch (cmd)
                {
                    case "EHLO": Send(s, "250-localhost"); Send(s, "250 8BITMIME"); break;
                    case "MAIL": rcpt.Clear(); Send(s, "250 OK"); break;
                    case "RCPT":
                        int a = line.IndexOf('<'), b = line.IndexOf('>');
                        rcpt.Add(a >= 0 && b > a ? line.Substring(a + 1, b - a - 1) : line.Substring(line.IndexOf(':') + 1).Trim());
                        Send(s, "250 OK");
                        break;
                    // Replies 250 even when no RCPT was given, storing nothing, and stores
                    // whatever lines arrived if the connection ends before the closing dot; an
                    // SMTP server rejects the first and discards the second.
                    case "DATA":
                        Send(s, "354 End data with <CR><LF>.<CR><LF>");
                        var sb = new StringBuilder();
                        for (string d; (d = reader.ReadLine()) != null && d != ".";)
                            sb.Append(d.StartsWith("..") ? d.Substring(1) : d).Append("\r\n");
                        foreach (string to in rcpt.Distinct())
                        {
                            string dir = Path.Combine(root, to.Split('@')[0]);
                            Directory.CreateDirectory(dir);
                            File.WriteAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Interlocked.Increment(ref counter) + ".eml"), sb.ToString(), Latin1);
                        }
                        Send(s, "250 OK queued");
                        break;
                    case "QUIT": Send(s, "221 Bye"); return;
                    // HELO, RSET, NOOP and VRFY get 502 here, though the SMTP standard requires a
                    // server to accept them.
                    default: Send(s, "502 Command not implemented"); break;
                }
            }
        }

        private void Pop3(StreamReader reader, Stream s)
        {
            Send(s, "+OK LoopbackMail POP3 ready");
            string user = null;
            string[] files = new string[0];
            var deleted = new HashSet<int>();
            for (string line; (line = reader.ReadLine()) != null;)
            {
                string[] p = line.Split(' ');
                int n = 0;
                bool hasN = p.Length > 1 && int.TryParse(p[1], out n) && n >= 1 && n <= files.Length && !deleted.Contains(n);
                switch (p[0].ToUpper())
                {
                    case "USER": user = p.Length > 1 ? p[1].Split('@')[0] : string.Empty; Send(s, "+OK"); break;
                    // Any password is accepted, as is PASS before or without USER, which lists the
                    // .eml files of the root folder itself.
                    case "PASS":
                        files = Messages(user ?? string.Empty);
                        Send(s, "+OK " + files.Length + " messages");
                        break;
                    case "LIST":
                        Send(s, "+OK");
                        foreach (int i in Enumerable.Range(1, files.Length).Where(i => !deleted.Contains(i)))
                            Send(s, i + " " + new FileInfo(files[i - 1]).Length);
                        Send(s, ".");
                        break;
                    case "RETR":
                        if (!hasN) { Send(s, "-ERR no such message"); break; }
                        Send(s, "+OK");
                        // Trailing empty lines of the stored message are dropped before sending,
                        // so RETR may not return the message exactly as it was stored.
                        foreach (string l in File.ReadAllText(files[n - 1], Latin1).Split(new[] { "\r\n" }, StringSplitOptions.None).Reverse().SkipWhile(x => x.Length == 0).Reverse())
                            Send(s, l.StartsWith(".") ? "." + l : l);
                        Send(s, ".");
                        break;
                    case "DELE":
                        if (!hasN) { Send(s, "-ERR no such message"); break; }
                        deleted.Add(n);
                        Send(s, "+OK");
                        break;
                    case "QUIT":
                        foreach (int i in deleted)
                            File.Delete(files[i - 1]);
                        Send(s, "+OK Bye");
                        return;
                    // STAT, TOP, UIDL, NOOP and RSET are not served and get -ERR, though a POP3
                    // server must support STAT, NOOP and RSET.
                    default: Send(s, "-ERR"); break;
                }
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "LoopbackMail");
            var server = new MailBoxServer(root, args.Length > 1 ? int.Parse(args[1]) : 2525, args.Length > 2 ? int.Parse(args[2]) : 2110);
            server.Start();
            Console.WriteLine("LoopbackMail: SMTP {0}, POP3 {1}, mailboxes in {2}", server.SmtpPort, server.Pop3Port, root);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
