using System;
using System.IO;
using System.Runtime.Serialization;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using ARM;
using Xunit;

namespace Requester.Tests
{
    /// <summary>The meter drivers of 015: a family each read through the engine from its stand-in, and the rules they rest on.</summary>
    public class DriverTests
    {
        /// <summary>A port (t_ports, a network converter at 127.0.0.1:ipPort) with one meter of the named type (its row made under the given id where none is installed) and its parameters.</summary>
        private static void AddMeter(int port, int ipPort, int meter, int type, string typeName, string callNum, string serial, params string[] param)
        {
            RequesterTests.Db();
            ModuleDB.ExecNonQuery(string.Format("insert into sp_typeschet (idtypeschet, nametypeschet) select {0}, '{1}' where not exists (select 1 from sp_typeschet where nametypeschet = '{1}')", type, typeName));
            ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, rsport, ipadres, ipport, period, lastconn, active, readtm, writetm, repeatcnt) values ({0}, 'Port {0}', {1}, 1, '127.0.0.1', {2}, 30, now() - interval '1 day', 1, 1500, 1000, 1)", port, (int)PortType.NetWork, ipPort));
            ModuleDB.ExecNonQuery(string.Format("insert into t_fiders (idfiders, namefider) values ({0}, 'Feeder {0}')", meter));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, callnum, passw, needsync, minsync, maxsync) values ({0}, {0}, (select idtypeschet from sp_typeschet where nametypeschet = '{1}'), 1, '{2}', current_date - 400, '{3}', '', 0, 5, 600)", meter, typeName, serial, callNum));
            ModuleDB.ExecNonQuery(string.Format("insert into t_portdescr (idports, idfiders) values ({0}, {1})", port, meter));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep) values ({0}, 1, 1, 1), ({0}, 2, 1, 1), ({0}, 4, 1, 0)", meter));
            for (int i = 0; i + 1 < param.Length; i += 2)
                ModuleDB.ExecNonQuery(string.Format("insert into t_schetparam (idschet, paramname, val) values ({0}, '{1}', '{2}')", meter, param[i], param[i + 1]));
        }

        private static int Port(TcpListener l)
        {
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        private static double Quality(int fider, int idparam)
        {
            return Convert.ToDouble(ModuleDB.SelectScalar(string.Format("select max(val) from d_quality where idfiders = {0} and idparam = {1}", fider, idparam)));
        }

        [Theory]
        [InlineData(true, 90, 91)]
        [InlineData(false, 92, 93)]
        public void ModbusMeter_ReadOverTcpAndRtuIntoDatabase(bool tcp, int port, int meter)
        {
            var slave = new Stubs.ModbusSlave(77001) { Tcp = tcp, Slave = 5, Power = 2300 };
            var line = slave.Listen(0);
            try
            {
                AddMeter(port, Port(line), meter, 1140, "Eastron_SDM120", "5", "77001", "MODBUS_MODE", tcp ? "0" : "1");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == port);
            }
            finally
            {
                line.Stop();
            }
            Assert.Contains("3:64512:2", slave.Received);
            Assert.Equal(230.5, Quality(meter, 11), 1);
            Assert.Equal(2.3, Quality(meter, 1), 2);
            Assert.Equal(50, Quality(meter, 7), 1);
            double import = Convert.ToDouble(ModuleDB.SelectScalar(string.Format("select zn1 from d_autoread where idfiders = {0} and dr = 1", meter)));
            Assert.InRange(import, 1234.4, 1235);
        }

        [Fact]
        public void MBusHeatMeter_SelectedBySecondaryAddressAndRead()
        {
            var heat = new Stubs.MBusHeatMeter { Address = 9, Id = 24681357 };
            var line = heat.Listen(0);
            try
            {
                // the factory names no WUZ_UA: the type reaches its default branch, which finds the class
                AddMeter(44, Port(line), 45, 1141, "WUZ_UA", "9", "24681357");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 44);
            }
            finally
            {
                line.Stop();
            }
            Assert.Contains("long 73 FD 52", heat.Received);
            Assert.Equal(70, Quality(45, 4701));
            Assert.Equal(50, Quality(45, 4702));
            Assert.Equal(12.5, Quality(45, 4230), 3);
            Assert.InRange(Quality(45, 4231), 45.6789, 45.69);
            Assert.InRange(Quality(45, 4710), 3456.78, 3456.8);
        }

        /// <summary>A meter (t_schet, feeder = id) read through a concentrator or importer (t_fiderlink master), not polled itself.</summary>
        private static void AddSlave(int master, int meter, string serial, int channel)
        {
            ModuleDB.ExecNonQuery(string.Format("insert into t_fiders (idfiders, namefider) values ({0}, 'Feeder {0}')", meter));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, callnum) values ({0}, {0}, 107, 1, '{1}', current_date - 400, '{2}')", meter, serial, channel));
            ModuleDB.ExecNonQuery(string.Format("insert into t_fiderlink (idmaster, idslave, channel) values ({0}, {1}, {2})", master, meter, channel));
        }

        private static double Reading(int fider, int dr, DateTime day, string zone = "zn1")
        {
            return Convert.ToDouble(ModuleDB.SelectScalar(string.Format("select {0} from d_autoread where idfiders = {1} and dr = {2} and dt = '{3:yyyy-MM-dd}'", zone, fider, dr, day)));
        }

        [Fact]
        public void Concentrator_HttpApiReadingsOfItsMeters()
        {
            var dcu = new Stubs.DcuHttp();
            dcu.Meters.Add(new Stubs.DcuHttp.Meter { Serial = 710001, Start = 100, PerDay = 12.5 });
            dcu.Meters.Add(new Stubs.DcuHttp.Meter { Serial = 710002, Start = 40, PerDay = 2 });
            dcu.Start(0);
            try
            {
                AddMeter(48, dcu.Port, 49, 1143, "GWX_DCU", "0", "1");
                AddSlave(49, 50, "710001", 1);
                AddSlave(49, 51, "710002", 2);
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 48);
            }
            finally
            {
                dcu.Stop();
            }
            Assert.Contains(dcu.Received, r => r.StartsWith("/rest/lastValues?date="));
            DateTime today = DateTime.Today;
            Assert.Equal(dcu.Meters[0].Reading(today), Reading(50, 2501, today), 3);
            Assert.Equal(dcu.Meters[1].Reading(today), Reading(51, 2501, today), 3);
        }

        /// <summary>
        /// A concentrator's REST API v1 on loopback (plain HTTP) that answers meters/search and meter-types/search
        /// with the page asked for (offset, limit) and count_before_limit, from the given counts.
        /// </summary>
        private static HttpListener ApiV1(int port, int meters, int types)
        {
            var api = new HttpListener();
            api.Prefixes.Add("http://127.0.0.1:" + port + "/v1/");
            api.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = api.GetContext();
                        string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        int offset = int.Parse(System.Text.RegularExpressions.Regex.Match(body, "\"offset\":(\\d+)").Groups[1].Value);
                        int limit = int.Parse(System.Text.RegularExpressions.Regex.Match(body, "\"limit\":(\\d+)").Groups[1].Value);
                        bool isTypes = ctx.Request.Url.AbsolutePath.EndsWith("/meter-types/search");
                        int count = isTypes ? types : meters;
                        var data = Enumerable.Range(offset, Math.Max(0, Math.Min(count, offset + limit) - offset)).Select(i => isTypes
                            ? "{\"id\":" + i + ",\"name\":\"G3M\"}"
                            : "{\"serial_no\":" + (800000 + i) + ",\"is_active\":true,\"logical_device_name\":\"LN" + i + "\",\"meter_type_id\":" + (i % types) + ",\"fw_version\":\"1.0\",\"created_on\":\"2026-01-01 00:00:00\"}");
                        byte[] answer = System.Text.Encoding.UTF8.GetBytes("{\"data\":[" + string.Join(",", data) + "],\"count_before_limit\":" + count + "}");
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                        ctx.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            return api;
        }

        [Fact]
        public void ConcentratorApi_MeterListReadsEveryPageWhenTheTypeCatalogueTakesTwo()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = Port(probe);
            probe.Stop();
            // 150 meters in two pages of 100; the type catalogue (120 types) is read in two pages on the first meter
            HttpListener api = ApiV1(port, 150, 120);
            try
            {
                var list = new ClientAPI("http://127.0.0.1:" + port, false, 5000).GetMetersList();
                Assert.Equal(150, list.Count);
                Assert.Equal(150, list.Select(m => m.Serial).Distinct().Count());
                Assert.All(list, m => Assert.Equal(eMeterType2.GAMA300, m.Type));
            }
            finally
            {
                api.Close();
            }
        }

        [Fact]
        public void Importer_ReadsDailyReadingsFromAnotherSystemsDatabase()
        {
            RequesterTests.Db();
            string source = "ectest_novasys_" + System.Diagnostics.Process.GetCurrentProcess().Id;
            global::Tests.Shared.TestDb.Execute("postgres", "create database " + source);
            string dir = global::Tests.Shared.TestDb.OutDir;
            global::Tests.Shared.TestDb.Execute(source, File.ReadAllText(Path.Combine(dir, "..", "stubs", "NovaSysDb", "source.sql")));
            AddMeter(52, 1, 53, 1144, "DB_NovaSys", "0", "1",
                "DBTYPE", "PG", "SRVNAME", global::Tests.Shared.TestDb.Host + ":" + global::Tests.Shared.TestDb.Port, "DBNAME", source,
                "USRNAME", global::Tests.Shared.TestDb.User, "USRPWD", global::Tests.Shared.TestDb.Password);
            AddSlave(53, 54, "900001", 1);
            AddSlave(53, 55, "900002", 2);
            try
            {
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 52);
            }
            finally
            {
                global::Tests.Shared.TestDb.Drop(source);
            }
            DateTime today = DateTime.Today;
            // the total and the zones of each channel as the source database holds them for today
            Assert.Equal(1000 + 7 * 24, Reading(54, 1, today), 3);
            Assert.Equal(2000 + 7 * 24 * 2, Reading(55, 2, today), 3);
            Assert.Equal(800 + 2 + 7 * 8 * 2, Reading(55, 2, today, "zn3"), 3);
        }

        /// <summary>DLMS data of a meter (its system title KAME + serial) as general-glo-ciphering: AES-GCM, security control 0x30, counter 1.</summary>
        private static byte[] GloCiphered(byte[] title, byte[] key, byte[] apdu)
        {
            var gcm = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine());
            gcm.Init(true, new Org.BouncyCastle.Crypto.Parameters.AeadParameters(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), 96,
                title.Concat(new byte[] { 0, 0, 0, 1 }).ToArray(), new byte[] { 0x30 }.Concat(key).ToArray()));
            byte[] enc = new byte[gcm.GetOutputSize(apdu.Length)];
            gcm.DoFinal(enc, gcm.ProcessBytes(apdu, 0, apdu.Length, enc, 0));
            var res = new MemoryStream();
            res.Write(new byte[] { 0xDB, 8 }, 0, 2);
            res.Write(title, 0, 8);
            res.Write(new byte[] { (byte)(5 + enc.Length), 0x30, 0, 0, 0, 1 }, 0, 6);
            res.Write(enc, 0, enc.Length);
            return res.ToArray();
        }

        [Fact]
        public void DlmsMeter_PushOverCoapAcknowledgedAndDeciphered()
        {
            RequesterTests.Db();
            var probe = new UdpClient(0);
            int udpPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();
            // the UDP server port 100 (with its meter 101), and the port 102 of meter 103 (serial 1002), which calls in
            string key = "000102030405060708090A0B0C0D0E0F";
            ModuleDB.ExecNonQuery("insert into sp_typeschet (idtypeschet, nametypeschet) values (1145, 'OMNIA_DLMS')");
            ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, ipadres, ipport, period, lastconn, active, readtm, writetm, repeatcnt) values (100, 'Port 100', {0}, '127.0.0.1', {1}, 30, now() - interval '1 day', 1, 500, 500, 1), (102, 'Port 102', {2}, '127.0.0.1', 1, 30, now(), 0, 500, 500, 1)",
                (int)PortType.NetWorkUdpToComPort, udpPort, (int)PortType.NetWorkUdp));
            foreach (int m in new[] { 101, 103 })
            {
                ModuleDB.ExecNonQuery(string.Format("insert into t_fiders (idfiders, namefider) values ({0}, 'Feeder {0}')", m));
                ModuleDB.ExecNonQuery(string.Format("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, callnum) values ({0}, {0}, 1145, 1, {1}, current_date - 400, '1')", m, 900 + m - 1));
                ModuleDB.ExecNonQuery(string.Format("insert into t_portdescr (idports, idfiders) values ({0}, {1})", m - 1, m));
                ModuleDB.ExecNonQuery(string.Format("insert into t_schetparam (idschet, paramname, val) values ({0}, 'MKEYS', '{1}')", m, key));
            }
            // its data notification (1.0.1.8.0.255 = 12345), ciphered, in a CoAP POST (token A1..A4, client SAP 0x12, server SAP 1)
            byte[] apdu = { 0x0F, 0, 0, 0, 1, 0, 2, 2, 9, 6, 1, 0, 1, 8, 0, 0xFF, 6, 0, 0, 0x30, 0x39 };
            byte[] push = new byte[] { 0x44, 0x02, 0x12, 0x34, 0xA1, 0xA2, 0xA3, 0xA4, 0xE1, 0xFC, 0xDC, 0x01, 0x21, 0x12, 0x21, 0x01, 0xFF }
                .Concat(GloCiphered(new byte[] { 0x4B, 0x41, 0x4D, 0x45, 0, 0, 3, 0xEA }, MeterDevice.HexToBytes(key), apdu)).ToArray();
            var meter = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 300 } };
            var to = new IPEndPoint(IPAddress.Loopback, udpPort);
            IPEndPoint from = null;
            byte[] ack = null;
            FuncClass.RequestRunning = true;
            FuncClass.LoadPoints();
            var started = FuncClass.CheckPoints(DateTime.Now);
            try
            {
                for (int i = 0; i < 30 && ack == null; i++)
                {
                    meter.Send(push, push.Length, to);
                    try { ack = meter.Receive(ref from); }
                    catch (SocketException) { }
                }
                // the server port listens for the next caller until a datagram that is no CoAP data ends it
                while (started.Any(p => p.IsRunning()) || FuncClass.rPointList.Single(p => p.ID == 102).IsRunning())
                {
                    meter.Send(new byte[] { 0 }, 1, to);
                    System.Threading.Thread.Sleep(300);
                }
            }
            finally
            {
                ModuleDB.ExecNonQuery("update t_ports set active = 0");
                meter.Close();
            }
            // acknowledged (2.01 Created, its message id and token) by the meter's own port, where its data was deciphered
            Assert.NotNull(ack);
            Assert.Equal(new byte[] { 0x64, 0x41, 0x12, 0x34, 0xA1, 0xA2, 0xA3, 0xA4 }, ack.Take(8).ToArray());
            string log = Directory.GetFiles(Config.Instance.logDir, "*id102.log", SearchOption.AllDirectories).Select(File.ReadAllText).Single();
            Assert.Contains("DECRYPTED DATA --" + BitConverter.ToString(apdu), log);
        }

        [Fact]
        public void Factory_UnknownTypeWarnsAndSkipsTheMeter()
        {
            var slave = new Stubs.ModbusSlave();
            var line = slave.Listen(0);
            try
            {
                AddMeter(46, Port(line), 47, 1142, "NoSuchMeter", "1", "1");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 46);
            }
            finally
            {
                line.Stop();
            }
            Assert.Empty(slave.Received);
            Assert.Equal(0, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_quality where idfiders = 47")));
        }

        /// <summary>A line that takes what is written and gives back the answer prepared for it.</summary>
        private class Line : Port
        {
            public MemoryStream Answer;
            public MemoryStream Sent;
            private Line() : base(null) { }
            public override void Write(uint timeOut, uint halfDuplex, params byte[] buffer) { Sent.Write(buffer, 0, buffer.Length); }
            public override int Write(byte[] buffer, int offset, int len) { Sent.Write(buffer, offset, len); return len; }
            public override void Write(bool useDump, uint timeOut, uint halfDuplex, params byte[] buffer) { Write(timeOut, halfDuplex, buffer); }
            public override byte[] Read(uint timeOut, byte firstByte, int length) { throw new NotSupportedException(); }
            public override byte[] Read(uint timeOut, bool useDump) { throw new NotSupportedException(); }
            public override void Read(uint timeOut, byte[] buffer, int count)
            {
                if (Answer.Read(buffer, 0, count) < count)
                    throw new TimeoutException("no answer");
            }
            public override void Read(uint timeOut, byte[] buffer, int count, bool useDump) { Read(timeOut, buffer, count); }
            public override string Read(uint timeOut) { throw new NotSupportedException(); }
            public override string Read(bool useDump, uint timeOut) { throw new NotSupportedException(); }
            public override string Read(bool useDump, uint timeOut, bool allChars) { throw new NotSupportedException(); }
            public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut) { throw new NotSupportedException(); }
            public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte) { throw new NotSupportedException(); }
            public override void Read(uint timeOut, byte[] buffer, byte firstByte, int count) { throw new NotSupportedException(); }
            public override void Read(uint timeOut, byte[] buffer, byte firstByte, int count, bool useDump) { throw new NotSupportedException(); }
            public override void Open() { }
            public override void Close() { }

            /// <summary>The Modbus master of a meter on a line that answers with the given bytes.</summary>
            public static modbus Master(Line line, params byte[] answer)
            {
                line.Answer = new MemoryStream(answer);
                line.Sent = new MemoryStream();
                var meter = (MeterDevice)FormatterServices.GetUninitializedObject(typeof(Eastron_SDM120));
                meter.comPort = line;
                return new modbus(meter);
            }
        }

        private static byte[] WithCrc(params byte[] frame)
        {
            ushort crc = Stubs.ModbusSlave.Crc(frame, frame.Length);
            byte[] res = new byte[frame.Length + 2];
            frame.CopyTo(res, 0);
            res[frame.Length] = (byte)crc;
            res[frame.Length + 1] = (byte)(crc >> 8);
            return res;
        }

        [Fact]
        public void Concentrator_ClockRequestsWithoutAReplyGiveNoValue()
        {
            // not connected: each request comes back empty
            var dc = new TelnoVik.Protocol();
            Assert.Null(dc.GetMeterTime(new TelnoVik.cGetData()));
            Assert.Null(dc.GetDcTime());
            Assert.Equal(TelnoVik.ResponseType.Unknown, dc.SetDcTime(DateTime.Now));
            Assert.Null(dc.GetMeterRelayState(new TelnoVik.cGetData()));
            var qt = new QualeTo.Protocol();
            Assert.Null(qt.GetMeterTime(new QualeTo.cGetData()));
            Assert.Null(qt.GetMeterTariffs(new QualeTo.cGetData()));
        }

        [Fact]
        public void Concentrator_ReplyWhoseHeaderComesInTwoPiecesIsRead()
        {
            var time = new DateTime(2024, 5, 1, 10, 0, 0);
            var qt = new QualeTo.Protocol();
            byte[] reply = TelnoVik.Protocol.CreateResponse(TelnoVik.ResponseType.DCTime, TelnoVik.Protocol.ClassToByteArray(time));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var dcu = System.Threading.Tasks.Task.Run(() =>
            {
                // a TelnoVik concentrator, then a QualeTo one
                for (int i = 0; i < 2; i++, reply = QualeTo.Protocol.CreateResponse(QualeTo.ResponseType.DCTime, qt.ClassToByteArray(time)))
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    s.ReadTimeout = 5000;
                    s.Read(new byte[1024], 0, 1024);
                    s.Write(reply, 0, 2);
                    System.Threading.Thread.Sleep(300);
                    s.Write(reply, 2, reply.Length - 2);
                    System.Threading.Thread.Sleep(300);
                }
            });
            try
            {
                var dc = new TelnoVik.Protocol();
                Assert.True(dc.Connect("127.0.0.1", Port(listener)));
                Assert.Equal(time, dc.GetDcTime());
                dc.Close();
                Assert.True(qt.Connect("127.0.0.1", Port(listener)));
                Assert.Equal(time, qt.GetDcTime());
                qt.Close();
                Assert.True(dcu.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Concentrator_ReplyOfATypeTheMessagesNeverCarryIsRefused()
        {
            // a meter list or daily readings read as before; a System.Version in their place is refused unread
            var meters = new System.Collections.Generic.List<TelnoVik.cMeter> { new TelnoVik.cMeter { Serial = 7123456 } };
            object read = TelnoVik.Protocol.GetResponseObject(TelnoVik.Protocol.CreateResponse(TelnoVik.ResponseType.Meters, TelnoVik.Protocol.ClassToByteArray(meters)));
            Assert.Equal(7123456ul, ((System.Collections.Generic.List<TelnoVik.cMeter>)read).Single().Serial);
            Assert.Throws<SerializationException>(() => TelnoVik.Protocol.GetResponseObject(TelnoVik.Protocol.CreateResponse(TelnoVik.ResponseType.Meters, TelnoVik.Protocol.ClassToByteArray(new Version(1, 2)))));

            var qt = new QualeTo.Protocol();
            var readings = new QualeTo.cAutoreadList();
            readings.auList.Add(new QualeTo.cAutoread { tall = 15.7 });
            read = qt.GetResponseObject(QualeTo.Protocol.CreateResponse(QualeTo.ResponseType.Autoread, qt.ClassToByteArray(readings)));
            Assert.Equal(15.7, ((QualeTo.cAutoreadList)read).auList.Single().tall);
            Assert.Throws<SerializationException>(() => qt.GetResponseObject(QualeTo.Protocol.CreateResponse(QualeTo.ResponseType.Autoread, qt.ClassToByteArray(new Version(1, 2)))));
        }

        [Fact]
        public void Concentrator_DlmsDataCarriesItsPayloadToTheMeter()
        {
            // a concentrator that answers a DLMS request with the payload the request carries
            var qt = new QualeTo.Protocol();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var dcu = System.Threading.Tasks.Task.Run(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    s.ReadTimeout = 5000;
                    byte[] req = new byte[4096];
                    int n = s.Read(req, 0, req.Length);
                    var meter = (QualeTo.cGetData)qt.ByteArrayToClass(req, QualeTo.Protocol.RequestHeaderSize, n - QualeTo.Protocol.RequestHeaderSize - 1);
                    byte[] reply = QualeTo.Protocol.CreateResponse(QualeTo.ResponseType.DLMSData, qt.ClassToByteArray(meter.value));
                    s.Write(reply, 0, reply.Length);
                    System.Threading.Thread.Sleep(300);
                }
            });
            try
            {
                Assert.True(qt.Connect("127.0.0.1", Port(listener)));
                typeof(QualeTo.Protocol).GetField("userLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(qt, QualeTo.eUserLevel.ReadWrite);
                Assert.Equal(new byte[] { 0xC0, 0x01, 0xC1 }, qt.SendDLMSData(new QualeTo.cGetData { mSerial = 7123456 }, new byte[] { 0xC0, 0x01, 0xC1 }));
                qt.Close();
                Assert.True(dcu.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Modbus_RtuFrameCrcAndExceptionReplies()
        {
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            // the request carries the CRC low byte first: 01 03 00 00 00 0A C5 CD
            modbus mb = Line.Master(line, WithCrc(1, 3, 20, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 4, 0, 0, 0, 5));
            object[] res = mb.sendRequest(0, 10, typeof(uint), typeof(uint), typeof(uint), typeof(uint), typeof(uint));
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 10, 0xC5, 0xCD }, line.Sent.ToArray());
            Assert.Equal(new object[] { 1u, 2u, 3u, 4u, 5u }, res);

            // an exception reply (function | 0x80, code 2: no such register) gives no values
            mb = Line.Master(line, WithCrc(1, 0x83, 2));
            Assert.Null(mb.sendRequest(0xFC00, 2, typeof(uint)));
            Assert.Contains("exception 2", mb.modbusStatus);

            // a reply whose CRC does not match is refused
            byte[] bad = WithCrc(1, 3, 2, 0, 7);
            bad[bad.Length - 1] ^= 0xFF;
            mb = Line.Master(line, bad);
            Assert.Null(mb.sendRequest(0, 1, typeof(ushort)));
            Assert.Equal("CRC Error", mb.modbusStatus);

            // TCP: the MBAP header instead of the CRC, the answer matched by its transaction id
            mb = Line.Master(line, 0, 1, 0, 0, 0, 5, 7, 4, 2, 0xFF, 0xFE);
            mb.useModbusTCP = true;
            mb.Slave = 7;
            Assert.Equal(new object[] { (short)-2 }, mb.sendRequestInput(3, 1, typeof(short)));
            Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 6, 7, 4, 0, 3, 0, 1 }, line.Sent.ToArray());
        }

        [Fact]
        public void Modbus_ValueDecodersAndWordOrder()
        {
            byte[] buf = { 0x43, 0x66, 0x80, 0x00, 0x00, 0x01, 0x00, 0x02 };
            Assert.Equal(230.5f, modbus.GetValueFloat32(buf, 0));
            Assert.Equal(0x00010002u, modbus.GetValueUInt32(buf, 4));
            // Ext: the low word first
            Assert.Equal(0x00020001u, modbus.GetValueUInt32Ext(buf, 4));
            Assert.Equal(230.5f, modbus.GetValueFloat32Ext(new byte[] { 0x80, 0x00, 0x43, 0x66 }, 0));
            Assert.Equal(-2, modbus.GetValueInt32Ext(new byte[] { 0xFF, 0xFE, 0xFF, 0xFF }, 0));
            Assert.Equal(1.5, modbus.GetValueDouble(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Reverse(BitConverter.GetBytes(1.5))), 0));
            Assert.Equal(0x0004000300020001ul, modbus.GetValueUInt64Ext(new byte[] { 0, 1, 0, 2, 0, 3, 0, 4 }, 0));

            // a meter whose typed reads come low word first (useExtFunc)
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            modbus mb = Line.Master(line, WithCrc(1, 3, 4, 0x80, 0x00, 0x43, 0x66));
            mb.useExtFunc = true;
            Assert.Equal(new object[] { 230.5f }, mb.sendRequest(0, 2, typeof(float)));
        }

        [Fact]
        public void AbbAlpha_IntervalFlaggedOnAnyChannelKeepsItsBadQuality()
        {
            // one interval of two channels (the first flagged by bit 0x40), then the 8-byte tail
            // with the last interval's time 15.10.26 12:30 in BCD
            byte[] class17 = { 0x40, 5, 0x00, 7, 0, 0, 0x26, 0x10, 0x15, 0x12, 0x30, 0 };
            Type t = typeof(ABBAlpha).GetNestedType("Class17", System.Reflection.BindingFlags.NonPublic);
            object c = t.GetConstructor(new[] { typeof(byte[]), typeof(byte), typeof(int) }).Invoke(new object[] { class17, (byte)2, 30 });
            var intervals = (ABBMeters.interval[])t.GetField("AInterval").GetValue(c);
            Assert.Single(intervals);
            Assert.Equal(new ushort[] { 5, 7 }, intervals[0].valueInterval);
            Assert.Equal((byte)101, intervals[0].Quality);
        }

        [Fact]
        public void DlmsReply_BitStringOfWholeBytesKeepsLaterValuesInStep()
        {
            // structure of two: a bit-string of 16 bits (2 bytes), then unsigned8 5
            byte[] reply = { 0x02, 0x02, 0x04, 0x10, 0xAA, 0xBB, 0x11, 0x05 };

            var ht = new System.Collections.Hashtable();
            Chint_CHS320.CreateHT(reply, false, ht);
            Assert.Equal(2, ht.Count);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, (byte[])ht[0]);
            Assert.Equal(5, Convert.ToInt32(ht[1]));

            var addax = FormatterServices.GetUninitializedObject(typeof(ADDAX));
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            ht = new System.Collections.Hashtable();
            typeof(ADDAX).GetField("HT", flags).SetValue(addax, ht);
            typeof(ADDAX).GetMethod("CreateHT", flags).Invoke(addax, new object[] { reply, false });
            Assert.Equal(2, ht.Count);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, (byte[])ht[0]);
            Assert.Equal(5, Convert.ToInt32(ht[1]));
        }

        [Fact]
        public void BidDcu_MidnightReadingStoredInTheLastSlotOfThePreviousDay()
        {
            int port;
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            port = Port(t);
            t.Stop();
            DateTime today = DateTime.Today;
            string rows = "{\"rows\":[{\"meterNumber\":\"720001\",\"RTC\":\"" + today.ToString("yyyy-MM-dd") + " 00:00:00.000000\",\"apparentEnergy\":123.5}]}";
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = http.GetContext();
                        bool profile = ctx.Request.Url.Query.Contains("InstantaneousNik");
                        byte[] b = System.Text.Encoding.UTF8.GetBytes(profile ? rows : "{\"rows\":[]}");
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            try
            {
                AddMeter(130, port, 131, 188, "BidDCU", "0", "1");
                AddSlave(131, 132, "720001", 1);
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 130);
            }
            finally
            {
                http.Close();
            }
            // the 00:00 reading closes the previous day's last half-hour: stored at 23:30, slot 48
            using (var r = ModuleDB.Select("select dt, ind, val_pokaz from d_gr where idfiders = 132 and val_pokaz is not null"))
            {
                Assert.True(r.Read());
                Assert.Equal(today.AddMinutes(-30), Convert.ToDateTime(r["dt"]));
                Assert.Equal(48, Convert.ToInt32(r["ind"]));
                Assert.Equal(123.5, Convert.ToDouble(r["val_pokaz"]), 3);
                Assert.False(r.Read());
            }
        }

        [Fact]
        public void Argo_ClockReadAsSentAtSecond59()
        {
            // day, month, year from 2000, hour, minute, second
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            Type t = typeof(Argo).GetNestedType("CalendarPacket", System.Reflection.BindingFlags.NonPublic);
            object p = Activator.CreateInstance(t, (ushort)1);
            t.BaseType.GetField("READ_DATA", flags).SetValue(p, new byte[] { 15, 10, 26, 12, 30, 59 });
            Assert.True((bool)t.GetMethod("AfterMakeOut", flags).Invoke(p, null));
            Assert.Equal(new DateTime(2026, 10, 15, 12, 30, 59), (DateTime)t.GetProperty("Value").GetValue(p));
        }

        [Fact]
        public void MBusRecord_VifExtensionSkippedWithStorageBits()
        {
            // DIF 0x8C (BCD 8, a DIFE follows), DIFE 0x10 (storage 2), VIF 0xFB and its extension 0x00,
            // the value 12345678, then the next record's DIF
            byte[] rec = { 0x8C, 0x10, 0xFB, 0x00, 0x78, 0x56, 0x34, 0x12, 0x04 };
            var p = new ParamDescr(rec, 0);
            Assert.Equal(12345678L, Convert.ToInt64(p.value));
            Assert.Equal(8, p.Length);
        }

        /// <summary>A row of t_ports for a port built by hand: a network port at 127.0.0.1:ipPort with the given modem string.</summary>
        private static System.Data.IDataReader PortRow(int ipPort, string modemStr)
        {
            RequesterTests.Db();
            var t = new System.Data.DataTable();
            foreach (string c in new[] { "idports", "nameports", "writetm", "readtm", "writedelay", "repeatcnt", "ipadres", "ipport", "ModemStr" })
                t.Columns.Add(c);
            t.Columns.Add("lastconn", typeof(DateTime));
            t.Rows.Add("1", "Port 1", "1000", "1000", "0", "1", "127.0.0.1", ipPort.ToString(), modemStr, DateTime.Now);
            var r = t.CreateDataReader();
            r.Read();
            return r;
        }

        [Fact]
        public void NetworkPort_FramedReplyAcrossTwoBlocksAndWriteFromAnOffset()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var port = new NetworkPort(PortRow(Port(device), "iskrahead")) { Active = true };
            try
            {
                port.Open();
                using (TcpClient c = device.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    s.ReadTimeout = 5000;
                    // the request is the 3 bytes from offset 1, behind the block header 03 00 len
                    port.Write(new byte[] { 9, 1, 2, 3, 9 }, 1, 3);
                    byte[] request = new byte[6];
                    for (int n = 0; n < request.Length; )
                        n += s.Read(request, n, request.Length - n);
                    Assert.Equal(new byte[] { 3, 0, 3, 1, 2, 3 }, request);
                    // a reply of 4 bytes in a block of 2 and a block of 5
                    byte[] reply = { 3, 0, 2, 0xA1, 0xA2, 3, 0, 5, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7 };
                    s.Write(reply, 0, reply.Length);
                    byte[] buf = new byte[4];
                    port.Read(3000, buf, buf.Length);
                    Assert.Equal(new byte[] { 0xA1, 0xA2, 0xA3, 0xA4 }, buf);
                }
            }
            finally
            {
                port.Close();
                device.Stop();
            }
        }

        [Fact]
        public void NetworkPort_ReplyFromItsStartByteCutShortByTheTimeoutIsNotTakenAsRead()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var port = new NetworkPort(PortRow(Port(device), "")) { Active = true };
            try
            {
                port.Open();
                using (TcpClient c = device.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    // a whole frame of 4 bytes from 7E, after a byte of noise
                    s.Write(new byte[] { 0x55, 0x7E, 1, 2, 3 }, 0, 5);
                    byte[] buf = new byte[4];
                    port.Read(2000, buf, 0x7E, buf.Length);
                    Assert.Equal(new byte[] { 0x7E, 1, 2, 3 }, buf);
                    // then only 3 bytes of the next frame before the time runs out
                    s.Write(new byte[] { 0x7E, 5, 6 }, 0, 3);
                    Assert.ThrowsAny<Exception>(() => port.Read(1000, buf, 0x7E, buf.Length));
                }
            }
            finally
            {
                port.Close();
                device.Stop();
            }
        }

        [Fact]
        public void NetworkPort_ReplyOfUnknownLengthIsReadWhole()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var port = new NetworkPort(PortRow(Port(device), "")) { Active = true };
            try
            {
                port.Open();
                using (TcpClient c = device.AcceptTcpClient())
                {
                    c.GetStream().Write(new byte[] { 0x68, 1, 2, 3, 0x16 }, 0, 5);
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal(new byte[] { 0x68, 1, 2, 3, 0x16 }, port.Read(2000, false));
                }
            }
            finally
            {
                port.Close();
                device.Stop();
            }
        }

        [Fact]
        public void NetworkPortUdp_ClientReadsTheRepliesToItsRequestFromTheirStartByte()
        {
            using (var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } })
            {
                var port = new NetworkPortUdp(PortRow(((IPEndPoint)device.Client.LocalEndPoint).Port, "")) { Active = true };
                try
                {
                    port.Open();
                    port.Write(new byte[] { 9, 1, 2, 3, 9 }, 1, 3);
                    IPEndPoint from = null;
                    Assert.Equal(new byte[] { 1, 2, 3 }, device.Receive(ref from));
                    // two frames of 4 bytes from 7E, the first datagram with 2 bytes after its frame
                    device.Send(new byte[] { 0x7E, 1, 2, 3, 0xAA, 0xBB }, 6, from);
                    device.Send(new byte[] { 0x7E, 5, 6, 7 }, 4, from);
                    byte[] buf = new byte[4];
                    port.Read(2000, buf, 0x7E, buf.Length);
                    Assert.Equal(new byte[] { 0x7E, 1, 2, 3 }, buf);
                    port.Read(2000, buf, 0x7E, buf.Length);
                    Assert.Equal(new byte[] { 0x7E, 5, 6, 7 }, buf);
                }
                finally
                {
                    port.Close();
                }
            }
        }

        [Fact]
        public void Concentrator_RootNodeMadeWhenNoMeterIsLinkedYet()
        {
            RequesterTests.Db();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var dcu = (MeterDevice)FormatterServices.GetUninitializedObject(typeof(Eastron_SDM120));
            dcu.MeterParam = new System.Collections.Hashtable();
            dcu.nMeter = "140";
            typeof(Device).GetField("idFider", flags).SetValue(dcu, 140);
            int root = (int)typeof(MeterDevice).GetMethod("GetRootNodeForDCUMeters", flags).Invoke(dcu, null);
            Assert.Equal("OBJECT", ModuleDB.SelectScalar("select typedenom from t_conftree where idnode = " + root));
        }

        [Fact]
        public void Sa9x_NegativeValueKeepsItsSign()
        {
            // -1.5: exponent byte 0x81, then the sign bit with the mantissa's top bits
            var getFloat = typeof(MeterDevice).Assembly.GetType("ARM.Sa9x+Command").GetMethod("GetFloat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Equal(-1.5f, (float)getFloat.Invoke(null, new object[] { new byte[] { 0x81, 0xC0, 0, 0 }, 0 }));
        }

        [Fact]
        public void DcuTd12_ReplyInTwoBlocksIsJoined()
        {
            // the 8-byte wrapper, then a get-response-with-datablock: C4 02, its last-block flag, the block number
            byte[] first = { 0, 1, 0, 0x66, 0, 1, 0, 15, 0xC4, 0x02, 0xC1, 0x00, 0, 0, 0, 1, 0, 0x82, 0, 3, 0xAA, 0xBB, 0xCC };
            byte[] last = { 0, 1, 0, 0x66, 0, 1, 0, 13, 0xC4, 0x02, 0xC1, 0x01, 0, 0, 0, 2, 0, 3, 0xDD, 0xEE, 0xFF };
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            line.Answer = new MemoryStream(first.Concat(last).ToArray());
            line.Sent = new MemoryStream();
            var dcu = (DCU_4S4_TD12)FormatterServices.GetUninitializedObject(typeof(DCU_4S4_TD12));
            dcu.comPort = line;
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(DCU_4S4_TD12).GetField("useNetwork", flags).SetValue(dcu, true);
            var res = (byte[])typeof(DCU_4S4_TD12).GetMethod("GetBuffer", flags).Invoke(dcu, new object[] { false, 1000u, null, (byte)0, null });
            // the first block whole, then the payload of the last one; the next block was asked for
            Assert.Equal(first.Skip(8).Concat(new byte[] { 0xDD, 0xEE, 0xFF }).ToArray(), res);
            Assert.Equal(new byte[] { 0xC0, 0x02, 0xC1, 0, 0, 0, 1 }, line.Sent.ToArray().Skip(8).ToArray());
        }

        [Fact]
        public void Embee_ChecksumOfAReplyLongerThan255Bytes()
        {
            // a frame of 300 bytes: delimiter, data, checksum (CRC-8, polynomial 0xB5, over the data), delimiter
            byte[] frame = new byte[300];
            byte crc = 0;
            for (int i = 1; i < frame.Length - 2; i++)
            {
                frame[i] = (byte)(i * 7);
                crc ^= frame[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0xB5) : (byte)(crc << 1);
            }
            var bcc = typeof(Embee).GetMethod("BCC", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var run = System.Threading.Tasks.Task.Run(() => (byte)bcc.Invoke(null, new object[] { frame, frame.Length }));
            Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(crc, run.Result);
        }

        [Fact]
        public void EcDc_MeterListSyncOfAPortWithNoMetersYet()
        {
            RequesterTests.Db();
            var dc = (EC_DC)FormatterServices.GetUninitializedObject(typeof(EC_DC));
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(DeviceConnection).GetField("idFider", flags).SetValue(dc, 140);
            dc.nMeter = "555";
            var meter = new TelnoVik.cMeter { Name = "Meter 7123456", Serial = 7123456, Type = TelnoVik.eMeterType.METER_EC_1F, DtStart = DateTime.Today, Active = 1, CallNum = "1" };
            typeof(EC_DC).GetMethod("HandleMeterList", flags).Invoke(dc, new object[] { new System.Collections.Generic.List<TelnoVik.cMeter> { meter } });
            // the new object node of the concentrator, the meter under it, linked to the port
            Assert.Equal(1, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from t_conftree where typedenom = 'OBJECT' and nodename like '% 555'")));
            Assert.Equal(1, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from t_schet s join t_fiderlink l on l.idslave = s.idfiders where l.idmaster = 140 and s.serial = 7123456")));
        }

        [Fact]
        public void Mbt2m_ErrorReplyOfFiveBytesGivesItsCode()
        {
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            line.Answer = new MemoryStream(WithCrc(0, 0x83, 2));
            line.Sent = new MemoryStream();
            var meter = (MBT2M)FormatterServices.GetUninitializedObject(typeof(MBT2M));
            meter.comPort = line;
            var read = typeof(MBT2M).GetMethod("ReadData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.Equal(new byte[] { 2 }, (byte[])read.Invoke(meter, new object[] { (byte)3, new byte[] { 0x3f, 0xfe, 0, 0 }, 0 }));
        }

        [Fact]
        public void Lzqm_RatiosReadAsDecimalBcd()
        {
            var bcd = typeof(LZQM).GetMethod("ShortFromBCD", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Equal((ushort)120, (ushort)bcd.Invoke(null, new object[] { new byte[] { 0x01, 0x20 }, 0 }));
        }

        [Fact]
        public void IrkaAscii_ReplyCutShortByATimeoutIsNotTakenAsAValue()
        {
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            var meter = (Irka_ASCII)FormatterServices.GetUninitializedObject(typeof(Irka_ASCII));
            meter.comPort = line;
            var send = typeof(Irka_ASCII).GetMethod("SendCommand", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // '!', slave 0, the command, the value, three trailer bytes and '$'
            byte[] reply = { 33, 0, (byte)'C', (byte)'1', (byte)'2', (byte)'3', (byte)'.', (byte)'4', (byte)'5', 0x30, 0x0D, 0x0A, 36 };
            line.Answer = new MemoryStream(reply);
            line.Sent = new MemoryStream();
            Assert.Equal("123.45", (string)send.Invoke(meter, new object[] { 'C' }));

            // the line goes quiet after nine bytes
            line.Answer = new MemoryStream(reply, 0, 9);
            var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => send.Invoke(meter, new object[] { 'C' }));
            Assert.IsType<TimeoutException>(e.InnerException);
        }

        [Fact]
        public void KcmDcu_BlockTransferOfTenBlocksKeepsEveryBlock()
        {
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            var answer = new MemoryStream();
            for (byte k = 1; k <= 10; k++)
            {
                // network header, then get-response-with-datablock: last flag, block number, raw data of 3 bytes
                byte[] block = { 0xc4, 0x02, 0xc1, (byte)(k == 10 ? 1 : 0), 0, 0, 0, k, 0x00, 0x03, k, k, k };
                answer.Write(new byte[] { 0, 1, 0, 1, 0, 1, 0, (byte)block.Length }, 0, 8);
                answer.Write(block, 0, block.Length);
            }
            line.Answer = new MemoryStream(answer.ToArray());
            line.Sent = new MemoryStream();
            var dcu = (KCM_DCU_05)FormatterServices.GetUninitializedObject(typeof(KCM_DCU_05));
            dcu.comPort = line;
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(KCM_DCU_05).GetField("useNetwork", flags).SetValue(dcu, true);
            var buf = (byte[])typeof(KCM_DCU_05).GetMethod("GetBuffer", flags).Invoke(dcu, new object[] { false, 1000u, null, (byte)0, null });

            // the first block whole, then the data of the other nine
            Assert.Equal(13 + 9 * 3, buf.Length);
            for (byte k = 2; k <= 10; k++)
                Assert.Equal(new byte[] { k, k, k }, buf.Skip(13 + (k - 2) * 3).Take(3).ToArray());
            // each next-block request acknowledges the block just read: 1 to 9
            byte[] sent = line.Sent.ToArray();
            Assert.Equal(9 * 15, sent.Length);
            Assert.Equal(Enumerable.Range(1, 9).Select(n => (byte)n), Enumerable.Range(0, 9).Select(n => sent[n * 15 + 14]));
        }

        [Fact]
        public void Nemo96_HandshakeReportsOnlyWhenEveryAttemptFailed()
        {
            RequesterTests.Db();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            var meter = (Nemo96HD)FormatterServices.GetUninitializedObject(typeof(Nemo96HD));
            meter.comPort = line;
            typeof(Nemo96HD).GetField("mb", flags).SetValue(meter, new modbus(meter));
            // one attempt that succeeds: model 0x1101, current ratio 5, voltage ratio 1
            line.Answer = new MemoryStream(WithCrc(1, 3, 2, 0x11, 0x01).Concat(WithCrc(1, 3, 2, 0, 5)).Concat(WithCrc(1, 3, 2, 0, 1)).ToArray());
            line.Sent = new MemoryStream();
            meter.HandShake(1);
            Assert.True(meter.handshake);

            // one attempt that gets no answer
            meter.handshake = false;
            line.Answer = new MemoryStream();
            Assert.ThrowsAny<Exception>(() => meter.HandShake(1));
            Assert.False(meter.handshake);
        }

        [Theory]
        // status bits 0 and 63 went on: their journal codes are 101 and 164
        [InlineData(571, 101, 164, 1UL | 1UL << 63)]
        // status bit 1 went on (102), then off (2)
        [InlineData(572, 102, 2, 0UL)]
        public void Ergomera126G_StatusRebuiltFromTheJournalGivesNoEventForTheSameState(int idFider, int olderCode, int newerCode, ulong state)
        {
            RequesterTests.Db();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var meter = (Ergomera126G)FormatterServices.GetUninitializedObject(typeof(Ergomera126G));
            meter.IdFider = idFider;
            ModuleDB.ExecNonQuery(string.Format("insert into d_jurnal (idfiders, dt, idsob) values ({0}, now() - interval '2 hour', {1}), ({0}, now() - interval '1 hour', {2})", idFider, olderCode, newerCode));
            var mask = (System.Collections.BitArray)typeof(Ergomera126G).GetMethod("getLastMask", flags).Invoke(meter, null);
            var events = (System.Collections.Generic.IEnumerable<int>)typeof(Ergomera126G).GetMethod("getEventList", flags).Invoke(meter, new object[] { state, mask });
            Assert.Empty(events);
        }

        [Fact]
        public void Ergomera126G_DailyArchiveOf126_09StartsTheDayAfterTheLastStored()
        {
            RequesterTests.Db();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            line.Answer = new MemoryStream();
            line.Sent = new MemoryStream();
            var meter = (Ergomera126G)FormatterServices.GetUninitializedObject(typeof(Ergomera126G));
            meter.comPort = line;
            meter.IdFider = meter.IdDevice = 573;
            typeof(Ergomera126G).GetField("is126_09", flags).SetValue(meter, true);
            typeof(Ergomera126G).GetField("useManufacturerProtocol", flags).SetValue(meter, true);
            // the last daily value stored is of two days back
            ModuleDB.ExecNonQuery("insert into t_fiders (idfiders, namefider) values (573, 'Feeder 573')");
            ModuleDB.ExecNonQuery("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start) values (573, 573, (select idtypeschet from sp_typeschet where nametypeschet = 'GAMA_G3M'), 1, '573', current_date - 400)");
            ModuleDB.ExecNonQuery("insert into d_quality (idfiders, dt, idparam, val) values (573, current_date - 2, 2501, 1)");
            // no answer: the read ends after its first request, which asks for the next day from the day before it
            Assert.ThrowsAny<Exception>(() => typeof(Ergomera126G).GetMethod("loadProfile", flags).Invoke(meter, new object[] { (byte)1 }));
            Assert.Contains("%5 " + DateTime.Today.AddDays(-2).ToString("dd.MM.yy"), System.Text.Encoding.ASCII.GetString(line.Sent.ToArray()));
        }

        [Fact]
        public void ProMeter_ReadoutLongerThan1024CharsIsReadWhole()
        {
            RequesterTests.Db();
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            var meter = (ProMeter)FormatterServices.GetUninitializedObject(typeof(ProMeter));
            meter.comPort = line;
            // STX, 3000 chars of a day's profile, ETX, then the BCC, CRC and EOT bytes
            byte[] readout = new byte[] { 2 }.Concat(Enumerable.Repeat((byte)'5', 3000)).Concat(new byte[] { 3, 0x31, 0x32, 4 }).ToArray();
            line.Answer = new MemoryStream(readout);
            line.Sent = new MemoryStream();
            object[] args = { 1000u, null };
            int len = (int)typeof(ProMeter).GetMethod("ReadData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(meter, args);
            Assert.Equal(readout.Length, len);
            Assert.Equal(new string('5', 3000), new string((char[])args[1], 1, 3000));
        }

        [Fact]
        public void ProMeter_ReplyWhoseCrcDoesNotMatchIsRejected()
        {
            RequesterTests.Db();
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            var meter = (ProMeter)FormatterServices.GetUninitializedObject(typeof(ProMeter));
            meter.comPort = line;
            var send = typeof(ProMeter).GetMethod("SendCommand", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new[] { typeof(string), typeof(string), typeof(char[]).MakeByRefType(), typeof(int).MakeByRefType() }, null);
            // SOH P0 STX (12345678) ETX, its CRC as the 7-bit line carries it, EOT
            byte[] frame = System.Text.Encoding.ASCII.GetBytes("\x01P0\x02(12345678)\x03");
            ushort crc = Functions.CRC16(frame, 0, frame.Length);
            byte[] reply = frame.Concat(new byte[] { (byte)(crc & 0x7F), (byte)(crc >> 8 & 0x7F), 4 }).ToArray();
            line.Answer = new MemoryStream(reply);
            line.Sent = new MemoryStream();
            Assert.True((bool)send.Invoke(meter, new object[] { "P1", "(00000000)", null, 0 }));
            // the same reply with one digit changed on the line
            reply[6] = (byte)'9';
            line.Answer = new MemoryStream(reply);
            var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => send.Invoke(meter, new object[] { "P1", "(00000000)", null, 0 }));
            Assert.Contains("CRC", e.InnerException.Message);
        }

        [Fact]
        public void Zb_PlainMeterPolledAfterAnExtendedOneSendsWithItsParityBit()
        {
            // a converter that answers nothing and keeps what each connection sends
            var sent = new System.Collections.Generic.List<byte>();
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient c = l.AcceptTcpClient())
                        {
                            c.ReceiveTimeout = 30000;
                            byte[] b = new byte[256];
                            for (int n; (n = c.GetStream().Read(b, 0, b.Length)) > 0; )
                                lock (sent)
                                    sent.AddRange(b.Take(n));
                        }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            try
            {
                AddMeter(610, Port(l), 611, 109, "ZB", "1", "1", "ZB_INTEP", "1");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 610);
                AddMeter(612, Port(l), 613, 109, "ZB", "2", "2");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 612);
            }
            finally
            {
                l.Stop();
            }
            // the plain meter's sign-on "/?2!" CR LF, each byte with its even-parity bit 7
            byte[] signOn = { 0xAF, 0x3F, 0xB2, 0x21, 0x8D, 0x0A };
            lock (sent)
                Assert.Contains(BitConverter.ToString(signOn), BitConverter.ToString(sent.ToArray()));
        }

        /// <summary>A plain ZB meter's reply block: STX, the lines, ETX and the block check.</summary>
        private static byte[] ZbBlock(string text)
        {
            string block = "\x02" + text + "\x03";
            byte bcc = 0;
            for (int i = 1; i < block.Length; i++)
                bcc ^= (byte)block[i];
            return System.Text.Encoding.ASCII.GetBytes(block + (char)(bcc & 0x7F));
        }

        [Fact]
        public void Zb_ProfileOfTheOnlyChannelBit0x10IsStoredAsChannel3()
        {
            // a plain meter whose profile configuration "80(801030)" enables the profile (0x80) with
            // the channel byte 0x10 alone, at 30 minutes: each day one record of 05DC (1.5 per hour)
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient c = l.AcceptTcpClient())
                        {
                            c.ReceiveTimeout = 30000;
                            NetworkStream ns = c.GetStream();
                            var cmd = new System.Text.StringBuilder();
                            for (int b; (b = ns.ReadByte()) >= 0; )
                            {
                                cmd.Append((char)(b & 0x7F));
                                string q = cmd.ToString();
                                // a line ends at LF, a framed command at the check byte after ETX
                                if (q[0] == '\x01' ? q.Length < 2 || q[q.Length - 2] != '\x03' : q[q.Length - 1] != '\n')
                                    continue;
                                cmd.Clear();
                                byte[] answer = null;
                                if (q.StartsWith("/?"))
                                    answer = System.Text.Encoding.ASCII.GetBytes("/ZFB4ZxB\r\n");
                                else if (q.StartsWith("\x06" + "040"))
                                    answer = ZbBlock("0(614)\r\n1(0)\r\n11(" + DateTime.Now.ToString("HH:mm:ss") + ")\r\n12(" + DateTime.Now.ToString("yy-MM-dd") + ")\r\n");
                                else if (q.StartsWith("\x06" + "041"))
                                    answer = new byte[] { 6 };
                                else if (q.Contains("9040("))
                                {
                                    string day = q.Substring(q.IndexOf("9040(") + 5, 6);
                                    answer = ZbBlock("80(801030)\r\n(" + day.Substring(0, 2) + "-" + day.Substring(2, 2) + "-" + day.Substring(4, 2) + " 00:00)\r\n4000(05DC)\r\n");
                                }
                                if (answer != null)
                                    ns.Write(answer, 0, answer.Length);
                            }
                        }
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            try
            {
                AddMeter(614, Port(l), 615, 109, "ZB", "1", "614");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 614);
            }
            finally
            {
                l.Stop();
            }
            Assert.Equal(0.75, Convert.ToDouble(ModuleDB.SelectScalar("select max(val) from d_gr where idfiders = 615 and dr = 3")), 3);
            Assert.Equal(0, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_gr where idfiders = 615 and dr <> 3")));
        }

        [Theory]
        [InlineData(typeof(ZB))]
        [InlineData(typeof(Gama_M))]
        public void IecMeter_NoAnswerWithDumpOnIsLoggedAsNothing(Type driver)
        {
            // the dump of a read that got no byte: ZB's ReadData then returns 0, Gama's handshake sends its option select again
            var log = driver.GetMethod("PrepareBufToLog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Equal("", log.Invoke(null, new object[] { new char[64], 0 }));
        }

        [Fact]
        public void Qalcosonic_DateTimeWithTheSummerTimeFlagIsRead()
        {
            RequesterTests.Db();
            Type type = typeof(Qalcosonic).GetNestedType("DataType", System.Reflection.BindingFlags.NonPublic);
            var getValue = typeof(Qalcosonic).GetMethod("GetValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // type F: minute 30, hour 10 with the summer-time bit 0x80, day 15, month 3, year 24
            object[] args = { Enum.Parse(type, "dt"), new byte[] { 30, 0x80 | 10, 0x0F, 0x33 }, 0, 1.0 };
            Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0), (DateTime)getValue.Invoke(null, args));
            Assert.Equal(4, (int)args[2]);
        }

        [Fact]
        public void MetCom_P02HeaderMapsEveryTariffChannel()
        {
            RequesterTests.Db();
            var meter = FormatterServices.GetUninitializedObject(typeof(MetCom));
            // the billing header: time, status, period, channel count, then each channel id and unit
            string header = "P.02(2610150000)(00)(60)(2)(1-0:1.8.0)(kWh)(1-0:3.8.4)(kvarh)";
            var chCfg = new string[2];
            Assert.True((bool)typeof(MetCom).GetMethod("readP02Config", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(meter, new object[] { header, 2, chCfg }));
            Assert.Equal(new[] { "1,8,0", "3,8,4" }, chCfg);
        }

        [Fact]
        public void Spe542_ArchiveReplyParsed()
        {
            // ISI and the function (0x14, an archive array), then HT-separated fields: channel 1,
            // archive 213, two header fields, and one record of value, empty unit and time stamp
            var reply = new System.Collections.Generic.List<byte> { 0x10, 0x01, 0x00, 0x80, 0x10, 0x1F, 0x14, 0x10, 0x02 };
            reply.AddRange(System.Text.Encoding.ASCII.GetBytes("\t1\t213\t0\t0\t12.5\t\t15-10-26/00:00:00\f"));
            reply.AddRange(new byte[] { 0x10, 0x03, 0, 0, 0, 0 });
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var spe = FormatterServices.GetUninitializedObject(typeof(SPE542));
            typeof(SPE542).GetField("Cp866", flags).SetValue(spe, System.Text.Encoding.GetEncoding(866));
            var args = new object[] { reply.ToArray(), reply.Count - 4, Activator.CreateInstance(typeof(SPE542).GetNestedType("sData", flags)) };
            Assert.True((bool)typeof(SPE542).GetMethod("ParseAnswer", flags).Invoke(spe, args));
            object rec = ((System.Collections.IList)args[2].GetType().GetField("ldata").GetValue(args[2]))[0];
            Assert.Equal("12.5", rec.GetType().GetField("val").GetValue(rec));
            Assert.Equal(new DateTime(2026, 10, 15), rec.GetType().GetField("dt").GetValue(rec));
        }

        [Fact]
        public void Apator_ArchiveReadingsScaledByTheirOwnMultiplier()
        {
            // a CORAX3 on the line, 7-bit even parity: its sign-on, the programming mode and R1 (the
            // serial and clock), and the readout of channel 1's total and tariffs
            Func<string, byte[]> even = t => t.Select(c => (byte)(Convert.ToString(c, 2).Count(b => b == '1') % 2 == 1 ? c | 0x80 : c)).ToArray();
            Func<string, string> bcc = t => t + (char)t.Skip(1).Aggregate(0, (x, c) => x ^ c);
            DateTime now = DateTime.Now;
            string clock = string.Concat(new[] { now.Day, now.Month, now.Year - 2000, now.Second, now.Minute, now.Hour }.Select(x => x.ToString("X2")));
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient c = l.AcceptTcpClient())
                        {
                            c.ReceiveTimeout = 30000;
                            Stream s = c.GetStream();
                            string got = "";
                            for (int b; (b = s.ReadByte()) >= 0; )
                            {
                                got += (char)(b & 0x7F);
                                string answer = null;
                                if (got[0] == '\u0001' && got.Length > 1 && got[got.Length - 2] == '\u0003')
                                {
                                    // R1 00(): STX, '(', the serial, then the clock at char 49 (CORAX3)
                                    if (got.StartsWith("\u0001R1")) answer = bcc("\u0002(12345678".PadRight(49, '0') + clock + ")\u0003");
                                    got = "";
                                }
                                else if (got[0] != '\u0001' && got.EndsWith("\r\n"))
                                {
                                    if (got.StartsWith("/?")) answer = "/APA5CORAX3-1234\r\n";
                                    else if (got == "\u0006151\r\n") answer = bcc("\u0001P0\u0002(12345678)\u0003");
                                    else if (got == "\u0006150\r\n") answer = bcc("\u00020.0.0(12345678)\r\n1.8.0(100*kWh)\r\n1.8.1(60*kWh)\r\n1.8.2(40*kWh)\r\n1.8.3(0*kWh)\r\n!\r\n\u0003");
                                    else answer = bcc("\u0002!\r\n\u0003");
                                    got = "";
                                }
                                if (answer != null) { byte[] a = even(answer); s.Write(a, 0, a.Length); }
                            }
                        }
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            try
            {
                // readings in MWh (GN), the profile in kWh (GP)
                AddMeter(5851, Port(l), 5852, 15851, "APATOR_CORAX3", "12345678", "12345678", "APATOR_GN_MBT", "1", "APATOR_GP_MBT", "0");
                ModuleDB.ExecNonQuery("update t_schetextparam set active = 0 where idschet = 5852 and idtable = 2");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 5851);
            }
            finally
            {
                l.Stop();
            }
            Assert.Equal(100000, Convert.ToDouble(ModuleDB.SelectScalar("select max(zn1) from d_autoread where idfiders = 5852 and dr = 1")));
        }

        [Fact]
        public void Sharky_TextReplyWhoseChecksumCoversEtxIsRead()
        {
            // STX, the text, ETX, then the 8-bit sum of all bytes after STX up to and including ETX
            var frame = new System.Collections.Generic.List<byte> { 0x02 };
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes("9.20(12345678)\r\n!"));
            frame.Add(0x03);
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            line.Answer = new MemoryStream(frame.ToArray());
            line.Sent = new MemoryStream();
            var meter = (MeterDevice)FormatterServices.GetUninitializedObject(typeof(Sharky));
            meter.comPort = line;
            var read = typeof(Sharky).GetMethod("readStringWZU", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.Equal("9.20(12345678)", read.Invoke(meter, new object[] { "L0" }));
        }

        [Fact]
        public void Sharky_SetTimeOverTheTextProtocolIsNotTakenForAnMBusRequest()
        {
            // SHARKY_PROT 1: the meter speaks the text protocol and has no M-Bus master
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            line.Answer = new MemoryStream();
            line.Sent = new MemoryStream();
            var meter = (MeterDevice)FormatterServices.GetUninitializedObject(typeof(Sharky));
            meter.comPort = line;
            typeof(Sharky).GetField("useWZU", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(meter, true);
            meter.SetTime(DateTime.Now);
            Assert.Equal(0, line.Sent.Length);
        }

        [Fact]
        public void Svtu11_CurrentValuesPastAStringAndPastParameter255()
        {
            // one page: parameter 300 a string "AB" with its terminator, parameter 301 the word
            // 0x1234 (each entry a header of type << 11 | number); then an empty page
            byte[] page = { 0x2C, 0x39, (byte)'A', (byte)'B', 0, 0x2D, 0x09, 0x34, 0x12 };
            var answer = new MemoryStream();
            answer.Write(new byte[] { 0x44, (byte)page.Length, 0, 0, 0 }, 0, 5);
            answer.Write(page, 0, page.Length);
            answer.Write(new byte[] { 0, 0, 0x44, 0, 0, 0, 0, 0, 0 }, 0, 9);
            var line = (Line)FormatterServices.GetUninitializedObject(typeof(Line));
            line.Answer = new MemoryStream(answer.ToArray());
            line.Sent = new MemoryStream();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var meter = (MeterDevice)FormatterServices.GetUninitializedObject(typeof(Svtu11TRP));
            meter.comPort = line;
            var current = new System.Collections.Hashtable();
            typeof(HeatSvtu).GetField("HTCurent", flags).SetValue(meter, current);
            typeof(Svtu11TRP).GetField("DictDataLength", flags).SetValue(meter, new System.Collections.Generic.Dictionary<byte, byte> { { 1, 2 }, { 7, 0 } });
            typeof(Svtu11TRP).GetMethod("ReadCurrentVal", flags).Invoke(meter, new object[] { (byte)0x14 });
            Assert.Equal("AB", current[(ushort)300]);
            Assert.Equal((ushort)0x1234, current[(ushort)301]);
            // the second request asks for the page after 301, both bytes of its number
            Assert.Equal(new byte[] { 2, 0x2E, 0x01 }, line.Sent.ToArray().Skip(17).Take(3).ToArray());
        }

        /// <summary>An M-Bus long frame (0x68 L L 0x68, the bytes, sum, 0x16) of total length len.</summary>
        private static byte[] LongFrame(int len, Action<byte[]> fill)
        {
            byte[] f = new byte[len];
            f[0] = f[3] = 0x68;
            f[1] = f[2] = (byte)(len - 6);
            fill(f);
            for (int i = 4; i < len - 2; i++)
                f[len - 2] += f[i];
            f[len - 1] = 0x16;
            return f;
        }

        [Fact]
        public void X12_ProfileWhoseRecordsAllLieBeforeTheLastStoredHourEnds()
        {
            // the meter's only profile record is ten days old, older than the last stored hour (yesterday 22:00) and any asked for
            uint old = (uint)(DateTime.Today.AddDays(-10) - new DateTime(2000, 1, 1)).TotalSeconds;
            byte[] current = LongFrame(62, f => { f[7] = 0x57; f[8] = 0x55; f[41] = 0x0F; BitConverter.GetBytes((uint)(DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds).CopyTo(f, 22); });
            byte[] profile = LongFrame(62, f => { BitConverter.GetBytes(old).CopyTo(f, 20); BitConverter.GetBytes(1234500000UL).CopyTo(f, 32); });
            int profileRequests = 0;
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var device = new System.Threading.Thread(() =>
            {
                try
                {
                    using (TcpClient c = l.AcceptTcpClient())
                    {
                        c.ReceiveTimeout = 30000;
                        Stream s = c.GetStream();
                        byte[] b = new byte[300];
                        Action<int, int> read = (at, n) => { for (int got = 0; got < n; ) { int r = s.Read(b, at + got, n - got); if (r <= 0) throw new IOException("closed"); got += r; } };
                        // bounded: past 200 profile requests the line is closed
                        while (profileRequests < 200)
                        {
                            read(0, 1);
                            byte[] answer = null;
                            if (b[0] == 0x10)
                            {
                                read(1, 4);
                                if (b[1] == 0x4B) answer = current;
                                else { profileRequests++; answer = profile; }
                            }
                            else if (b[0] == 0x68)
                            {
                                read(1, 3);
                                read(4, b[1] + 2);
                                answer = new byte[] { 0xE5 };
                            }
                            else if (b[0] == 7)
                            {
                                read(1, 8);
                                answer = new byte[] { 0xFF };
                            }
                            if (answer != null) s.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }) { IsBackground = true };
            device.Start();
            try
            {
                AddMeter(552, Port(l), 553, 1552, "X12_V", "7", "5557");
                ModuleDB.ExecNonQuery(string.Format("insert into d_quality (idfiders, dt, idparam, dr, val) values (553, '{0:yyyy-MM-dd} 22:00', 2401, 0, 1)", DateTime.Today.AddDays(-1)));
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 552);
            }
            finally
            {
                l.Stop();
            }
            Assert.InRange(profileRequests, 1, 60);
        }

        [Fact]
        public void TelecartDcu_QualityResumedInTheAfternoonAsksWholeDaysAfterIt()
        {
            DateTime resume = DateTime.Today.AddDays(-2).AddHours(15);
            var asked = new System.Collections.Generic.List<DateTime>();
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var device = new System.Threading.Thread(() =>
            {
                try
                {
                    using (TcpClient c = l.AcceptTcpClient())
                    {
                        c.ReceiveTimeout = 30000;
                        var r = new StreamReader(c.GetStream(), System.Text.Encoding.ASCII);
                        var w = new StreamWriter(c.GetStream(), System.Text.Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        string q;
                        // bounded: the line is closed after 300 requests
                        for (int n = 0; n < 300 && (q = r.ReadLine()) != null; n++)
                        {
                            if (q == "GETDATETIME")
                                w.WriteLine(DateTime.Now.ToString(MainVar.cDTime) + ";");
                            else if (q.StartsWith("STATSECONDPROFILE;"))
                                lock (asked)
                                    asked.Add(DateTime.ParseExact(q.Split(';')[3], MainVar.cDTime, null));
                            w.WriteLine("DONE;");
                        }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }) { IsBackground = true };
            device.Start();
            try
            {
                AddMeter(554, Port(l), 555, 1554, "Telecart_DCU", "0", "1");
                AddSlave(555, 556, "730001", 1);
                ModuleDB.ExecNonQuery("insert into t_schetextparam (idschet, idtable, active, deep) values (555, 7, 1, 5)");
                ModuleDB.ExecNonQuery(string.Format("insert into d_quality (idfiders, dt, idparam, dr, val) values (556, '{0:yyyy-MM-dd HH:mm}', 1, 0, 230)", resume));
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 554);
            }
            finally
            {
                l.Stop();
            }
            // from the resume time to its midnight, then each day from its midnight
            lock (asked)
                Assert.Equal(new[] { resume, resume.Date.AddDays(1), resume.Date.AddDays(2) }, asked);
        }

        [Fact]
        public void We826_EmptyCounterFieldLeavesTheLaterChannelsTheirOwn()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var device = new System.Threading.Thread(() =>
            {
                try
                {
                    using (TcpClient c = l.AcceptTcpClient())
                    {
                        c.ReceiveTimeout = 30000;
                        var r = new StreamReader(c.GetStream(), System.Text.Encoding.ASCII);
                        string q;
                        // bounded: the line is closed after 10 requests
                        for (int n = 0; n < 10 && (q = r.ReadLine()) != null; n++)
                            if (q == "meter")
                            {
                                byte[] reply = System.Text.Encoding.ASCII.GetBytes("100,,300\n");
                                c.GetStream().Write(reply, 0, reply.Length);
                            }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }) { IsBackground = true };
            device.Start();
            try
            {
                AddMeter(557, Port(l), 558, 1557, "We826T216", "0", "1");
                AddSlave(558, 559, "740001", 1);
                AddSlave(558, 560, "740002", 2);
                AddSlave(558, 561, "740003", 3);
                ModuleDB.ExecNonQuery("update t_schet set meterkoef = 1 where idschet in (559, 560, 561)");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 557);
            }
            finally
            {
                l.Stop();
            }
            Assert.Equal(100, Convert.ToDouble(ModuleDB.SelectScalar("select max(zn1) from d_autoread where idfiders = 559 and dr = 1")), 3);
            Assert.Equal(DBNull.Value, ModuleDB.SelectScalar("select max(zn1) from d_autoread where idfiders = 560"));
            Assert.Equal(300, Convert.ToDouble(ModuleDB.SelectScalar("select max(zn1) from d_autoread where idfiders = 561 and dr = 1")), 3);
        }

        [Fact]
        public void ZlitV_CurrentTotalsKeepTheLeadingZerosOfTheirThousandths()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var device = new System.Threading.Thread(() =>
            {
                try
                {
                    using (TcpClient c = l.AcceptTcpClient())
                    {
                        c.ReceiveTimeout = 30000;
                        Stream s = c.GetStream();
                        byte[] b = new byte[16];
                        Action<int, int> read = (at, n) => { for (int got = 0; got < n; ) { int r = s.Read(b, at + got, n - got); if (r <= 0) throw new IOException("closed"); got += r; } };
                        byte[] now = BitConverter.GetBytes((uint)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds);
                        // bounded: the line is closed after 50 requests
                        for (int n = 0; n < 50; n++)
                        {
                            read(0, 2);
                            byte[] answer = null;
                            if (b[1] == 0x11)
                            {
                                read(2, 2);
                                answer = WithCrc(1, 0x11, 5, (byte)'U', (byte)'R', (byte)'S', (byte)'V', 0);
                            }
                            else if (b[1] == 3)
                            {
                                read(2, 6);
                                // the serial at 0x8000, the clock at 0x800A (Unix seconds), high word first
                                answer = b[3] == 0x0A ? WithCrc(1, 3, 4, now[3], now[2], now[1], now[0]) : WithCrc(1, 3, 4, 0, 0, 0x1E, 0x61);
                            }
                            else if (b[1] == 4)
                            {
                                read(2, 6);
                                // 12 and 5, 7 and 45, 3 and 5: the whole part and the thousandths of the three totals
                                answer = WithCrc(1, 4, 24, 0, 0, 0, 12, 0, 0, 0, 5, 0, 0, 0, 7, 0, 0, 0, 45, 0, 0, 0, 3, 0, 0, 0, 5);
                            }
                            if (answer != null) s.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }) { IsBackground = true };
            device.Start();
            try
            {
                AddMeter(562, Port(l), 563, 1562, "Zlit_V", "1", "7777");
                ModuleDB.ExecNonQuery("update t_schetextparam set active = 0 where idschet = 563 and idtable = 2");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == 562);
            }
            finally
            {
                l.Stop();
            }
            // (V_ and p_ are one channel: the second total is the one kept there)
            Assert.Equal(7.045, Convert.ToDouble(ModuleDB.SelectScalar(string.Format("select max(zn1) from d_autoread where idfiders = 563 and dr = {0}", (int)MainVar.EnergyDirection.p_))), 3);
            Assert.Equal(3.005, Convert.ToDouble(ModuleDB.SelectScalar(string.Format("select max(zn1) from d_autoread where idfiders = 563 and dr = {0}", (int)MainVar.EnergyDirection.r_))), 3);
        }

        [Fact]
        public void WuzUa_RecordOfUnknownTypeWithAScaledUnitParsesEmpty()
        {
            // type 0x02 (not decoded), unit 0x04 (factor 10), then four data bytes
            Type t = typeof(WUZ_UA).GetNestedType("ParamDescr", System.Reflection.BindingFlags.NonPublic);
            object p = Activator.CreateInstance(t, new byte[] { 0x02, 0x04, 1, 2, 3, 4 }, 0, 4702);
            Assert.Null(t.GetField("value").GetValue(p));
            Assert.Equal(6, (int)t.GetProperty("Length").GetValue(p));
        }

        [Theory]
        [InlineData("UltraHeat_UH50", 550, (byte)9, 24681359u)]
        [InlineData("Sharky", 564, (byte)11, 24681361u)]
        public void HeatMeter_MasterIdOnFirstHandshakeThenTheMeterAtItsOwnAddress(string type, int port, byte address, uint serial)
        {
            var heat = new Stubs.MBusHeatMeter { Address = address, Id = serial };
            var line = heat.Listen(0);
            try
            {
                AddMeter(port, Port(line), port + 1, port + 1000, type, address.ToString(), serial.ToString(), "MASTER_ID", "2");
                Assert.Contains(RequesterTests.RunDuePorts(), p => p.ID == port);
            }
            finally
            {
                line.Stop();
            }
            // the master (2) is woken first; the link check and the reads then go to the meter's own address
            Assert.Matches("^long [57]3 02 51$", heat.Received.First());
            Assert.Contains("short 40 " + address.ToString("X2"), heat.Received);
            Assert.DoesNotContain(heat.Received, r => r.StartsWith("short") && r.EndsWith(" 02"));
        }
    }
}
