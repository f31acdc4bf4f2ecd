using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ARM;
using Common;
using MailBoxServer = LoopbackMail.MailBoxServer;
using Program = ARM.Program;
using MailServer.Dispatcher;
using MimeKit;
using Xunit;

namespace MailServer.Tests
{
    /// <summary>A layout sent by mail, FTP and folder, and one received by POP3 and parsed into the database.</summary>
    [Collection("mail")]
    public class TransportTests
    {
        private readonly MailFixture fx;

        public TransportTests(MailFixture fx)
        {
            this.fx = fx;
        }

        private ETaskResult Send(int transportId, DateTime day, out MailTaskRecord task, string extra = null)
        {
            fx.Profile(day, 1, i => 1.25);
            task = fx.Task(MaketTypes.Maket_30817, transportId, day, "draminus = 0, drrplus = 0, drrminus = 0, email_addres_list = 'ops@localhost', email_subject = 'Layout <yyyy-MM-dd>'" + (extra ?? string.Empty));
            return new DeParsingTask(MaketTypes.Maket_30817, task, Program.dbManager.GetTransportRecord(transportId)).TaskRealization(false, true);
        }

        [Fact]
        public void ByMail_TheLayoutArrivesAttached()
        {
            using (var server = new MailBoxServer(Path.Combine(fx.Dir, "mail1"), 0, 0))
            {
                server.Start();
                int tr = fx.Transport(TransportType.ByEmail, 'O', string.Format("email_sender = 'mailserver@localhost', email_smtp_addres = '127.0.0.1', email_smtp_port = {0}", server.SmtpPort));
                MailTaskRecord task;
                Assert.Equal(ETaskResult.AllOk, Send(tr, new DateTime(2023, 6, 1), out task));
                var message = MimeMessage.Load(server.Messages("ops").Single());
                Assert.Equal("Layout 2023-06-01", message.Subject);
                var att = (MimePart)message.Attachments.Single();
                Assert.Equal("30817_20230601.txt", att.FileName);
                using (var ms = new MemoryStream())
                {
                    att.Content.DecodeTo(ms);
                    Assert.StartsWith("((//30817:230601:", System.Text.Encoding.ASCII.GetString(ms.ToArray()));
                }
            }
        }

        [Fact]
        public void ByMail_AnUnreachableServerIsATransportError()
        {
            int port;
            var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            int tr = fx.Transport(TransportType.ByEmail, 'O', string.Format("email_sender = 'mailserver@localhost', email_smtp_addres = '127.0.0.1', email_smtp_port = {0}", port));
            MailTaskRecord task;
            Assert.Equal(ETaskResult.TransportError, Send(tr, new DateTime(2023, 6, 2), out task));
        }

        [Fact]
        public void RequestOfConf_RunsTheTaskForItsDate()
        {
            int tr = fx.Transport(TransportType.ByFile, 'O');
            MailTaskRecord task;
            Send(tr, new DateTime(2023, 6, 5), out task);
            // Conf asks the date and sends through the transport only for a sending task.
            Assert.Equal(TransferDirections.SENDING, task.Direct);
            fx.Dm.ExecCommand("INSERT INTO ms_remoterequest VALUES (7, now(), 0, '{0}|1', '2023-06-06', 0)", task.TaskId);
            fx.Profile(new DateTime(2023, 6, 6), 1, i => 1);
            var work = new MailWork(Program.dispatcher);
            work.CheckRemoteRequests();
            for (int i = 0; i < 100 && fx.Dm.GetNumber("select isdone from ms_remoterequest where idrequest = 7") != 1; i++)
            {
                Program.dispatcher.RunDueTasks();
                Thread.Sleep(50);
            }
            Assert.Equal(1, fx.Dm.GetNumber("select isdone from ms_remoterequest where idrequest = 7"));
            int session = int.Parse(fx.Dm.GetString("select addinfo from ms_remoterequest where idrequest = 7"));
            Assert.Contains("30817_20230606.txt", fx.Dm.GetString("select filelink from ms_archive where idarc = {0} and ismanual = 1", session));
            Assert.True(File.Exists(Path.Combine(Program.dbManager.GetTransportRecord(tr).OutboxPath, "30817_20230606.txt")));
        }

        [Fact]
        public void ByFolder_TheLayoutStaysInTheOutbox()
        {
            int tr = fx.Transport(TransportType.ByFile, 'O');
            MailTaskRecord task;
            Assert.Equal(ETaskResult.AllOk, Send(tr, new DateTime(2023, 6, 3), out task));
            string file = Path.Combine(Program.dbManager.GetTransportRecord(tr).OutboxPath, "30817_20230603.txt");
            Assert.StartsWith("((//30817:230603:", File.ReadAllText(file));
        }

        [Fact]
        public void ByFtp_TheLayoutIsStoredOnTheServer()
        {
            string root = Path.Combine(fx.Dir, "ftp");
            Directory.CreateDirectory(root);
            var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using (var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1}", port, root)) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                try
                {
                    for (int i = 0; i < 50; i++)
                    {
                        try { using (new TcpClient("127.0.0.1", port)) break; }
                        catch (SocketException) { Thread.Sleep(100); }
                    }
                    int tr = fx.Transport(TransportType.ByFTP, 'O', string.Format("savefile_path = 'ftp://127.0.0.1:{0}/@anonymous:x'", port));
                    MailTaskRecord task;
                    Assert.Equal(ETaskResult.AllOk, Send(tr, new DateTime(2023, 6, 4), out task));
                    Assert.StartsWith("((//30817:230604:", File.ReadAllText(Path.Combine(root, "30817_20230604.txt")));
                }
                finally
                {
                    ftp.Kill();
                }
            }
        }

        [Fact]
        public void ByPop3_ALayoutReceivedIsParsedIntoTheDatabase()
        {
            using (var server = new MailBoxServer(Path.Combine(fx.Dir, "mail2"), 0, 0))
            {
                server.Start();
                fx.Dm.ExecCommand("UPDATE sp_grcom SET value = 60 WHERE idgrcom = 40");
                string layout = "((//30817:230610:0001:++\r\n(1011):48.000:" + string.Join(":", Enumerable.Range(1, 24).Select(h => h <= 12 ? "3.000" : "1.000")) + "\r\n==))\r\n";
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse("energy@localhost"));
                message.To.Add(MailboxAddress.Parse("in@localhost"));
                message.Subject = "30817";
                var body = new BodyBuilder { TextBody = "layout" };
                body.Attachments.Add("30817_20230610.txt", System.Text.Encoding.ASCII.GetBytes(layout));
                message.Body = body.ToMessageBody();
                using (var smtp = new MailKit.Net.Smtp.SmtpClient())
                {
                    smtp.Connect("127.0.0.1", server.SmtpPort, MailKit.Security.SecureSocketOptions.None);
                    smtp.Send(message);
                    smtp.Disconnect(true);
                }

                int tr = fx.Transport(TransportType.ByEmail, 'I', string.Format("email_pop3_addres = 'P:127.0.0.1', email_pop3_port = {0}, email_pop3_login = 'in', email_pop3_passwd = 'x', combine_bitmap = 8192", server.Pop3Port));
                Assert.Equal(TransferDirections.RECEIVING, fx.Task(MaketTypes.Maket_30817, tr, new DateTime(2023, 6, 10), "draminus = 0, drrplus = 0, drrminus = 0, objectid = '1'").Direct);
                Assert.Equal(ETaskResult.AllOk, new ParsingTask(Program.dbManager.GetTransportRecord(tr)).TaskRealization(false, true));

                Assert.Empty(server.Messages("in"));
                Assert.Equal(48, fx.Dm.GetDouble("select sum(val) from d_gr30 where idfiders = 1 and dr = 1 and dt >= '2023-06-10' and dt < '2023-06-11'"), 6);
                // The meter keeps 60-minute data: each hour fills its two half-hours with half its value.
                Assert.Equal(48, fx.Dm.GetNumber("select count(*) from d_gr30 where idfiders = 1 and dr = 1 and dt >= '2023-06-10' and dt < '2023-06-11'"));
                Assert.Equal(1.5, fx.Dm.GetDouble("select val from d_gr30 where idfiders = 1 and dr = 1 and ind = 12 and dt = '2023-06-10 05:30'"), 6);
                Assert.Contains(":100%:0", fx.Dm.GetString("select result from ms_archive where transportref = {0}", tr));

                // The day received is sent on again.
                int outTr = fx.Transport(TransportType.ByFile, 'O');
                var resend = fx.Task(MaketTypes.Maket_30817, outTr, new DateTime(2023, 6, 10), "draminus = 0, drrplus = 0, drrminus = 0");
                new DeParsingTask(MaketTypes.Maket_30817, resend, Program.dbManager.GetTransportRecord(outTr)).TaskRealization(false, true);
                string sent = File.ReadAllText(Path.Combine(Program.dbManager.GetTransportRecord(outTr).OutboxPath, "30817_20230610.txt"));
                Assert.StartsWith("((//30817:230610:", sent);
                Assert.Contains("(1011):48.000:" + string.Join(":", Enumerable.Range(1, 24).Select(h => h <= 12 ? "3.000" : "1.000")) + "\n", sent);
            }
        }

        [Fact]
        public void ByPop3_AConnectionClosedInsideAMessageEndsTheRead()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                // A server that answers the login, then sends the start of the message and hangs up.
                var server = System.Threading.Tasks.Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream(), System.Text.Encoding.ASCII);
                        var writer = new StreamWriter(client.GetStream(), System.Text.Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("+OK ready");
                        reader.ReadLine();
                        writer.WriteLine("+OK");
                        reader.ReadLine();
                        writer.WriteLine("+OK");
                        reader.ReadLine();
                        writer.WriteLine("+OK 100 octets");
                        writer.WriteLine("Subject: 30817");
                    }
                });
                using (var pop = new MailServ.Pop3("127.0.0.1"))
                {
                    pop.Connect("127.0.0.1", port, "in", "x", false);
                    var read = System.Threading.Tasks.Task.Run(() => pop.Retrieve(new MailServ.Pop3("127.0.0.1") { number = 1 }, false));
                    Assert.True(((IAsyncResult)read).AsyncWaitHandle.WaitOne(10000));
                    Assert.IsAssignableFrom<ApplicationException>(read.Exception.InnerException);
                }
                Assert.True(server.Wait(10000));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
