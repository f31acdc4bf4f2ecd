using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Net;
using System.Net.Sockets;
using ARM;
using Xunit;

namespace Requester.Tests
{
    /// <summary>The meter drivers of 015: a family each read through the engine from its stand-in, and the rules they rest on.</summary>
    public class DriverTests
    {
        /// <summary>The database and the scheduler's pass of RequesterTests (one database for the process).</summary>
        private static void Db()
        {
            typeof(RequesterTests).GetMethod("Db", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private static List<RPoint> RunDuePorts()
        {
            return (List<RPoint>)typeof(RequesterTests).GetMethod("RunDuePorts", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>A port (t_ports, a network converter at 127.0.0.1:ipPort) with one meter of the given type and its parameters.</summary>
        private static void AddMeter(int port, int ipPort, int meter, int type, string typeName, string callNum, string serial, params string[] param)
        {
            Db();
            ModuleDB.ExecNonQuery(string.Format("insert into sp_typeschet (idtypeschet, nametypeschet) select {0}, '{1}' where not exists (select 1 from sp_typeschet where idtypeschet = {0})", type, typeName));
            ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, rsport, ipadres, ipport, period, lastconn, active, readtm, writetm, repeatcnt) values ({0}, 'Port {0}', {1}, 1, '127.0.0.1', {2}, 30, now() - interval '1 day', 1, 1500, 1000, 1)", port, (int)PortType.NetWork, ipPort));
            ModuleDB.ExecNonQuery(string.Format("insert into t_fiders (idfiders, namefider) values ({0}, 'Feeder {0}')", meter));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, callnum, passw, needsync, minsync, maxsync) values ({0}, {0}, {1}, 1, '{2}', current_date - 400, '{3}', '', 0, 5, 600)", meter, type, serial, callNum));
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
        [InlineData(true, 40, 41)]
        [InlineData(false, 42, 43)]
        public void ModbusMeter_ReadOverTcpAndRtuIntoDatabase(bool tcp, int port, int meter)
        {
            var slave = new Stubs.ModbusSlave(77001) { Tcp = tcp, Slave = 5, Power = 2300 };
            var line = slave.Listen(0);
            try
            {
                AddMeter(port, Port(line), meter, 140, "Eastron_SDM120", "5", "77001", "MODBUS_MODE", tcp ? "0" : "1");
                Assert.Contains(RunDuePorts(), p => p.ID == port);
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
                AddMeter(44, Port(line), 45, 141, "WUZ_UA", "9", "24681357");
                Assert.Contains(RunDuePorts(), p => p.ID == 44);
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
                AddMeter(48, dcu.Port, 49, 143, "GWX_DCU", "0", "1");
                AddSlave(49, 50, "710001", 1);
                AddSlave(49, 51, "710002", 2);
                Assert.Contains(RunDuePorts(), p => p.ID == 48);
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

        [Fact]
        public void Importer_ReadsDailyReadingsFromAnotherSystemsDatabase()
        {
            Db();
            global::Tests.Shared.TestDb.Execute("postgres", "drop database if exists ectest_novasys with (force)");
            global::Tests.Shared.TestDb.Execute("postgres", "create database ectest_novasys");
            string dir = global::Tests.Shared.TestDb.OutDir;
            global::Tests.Shared.TestDb.Execute("ectest_novasys", File.ReadAllText(Path.Combine(dir, "..", "stubs", "NovaSysDb", "source.sql")));
            AddMeter(52, 1, 53, 144, "DB_NovaSys", "0", "1",
                "DBTYPE", "PG", "SRVNAME", global::Tests.Shared.TestDb.Host + ":" + global::Tests.Shared.TestDb.Port, "DBNAME", "ectest_novasys",
                "USRNAME", global::Tests.Shared.TestDb.User, "USRPWD", global::Tests.Shared.TestDb.Password);
            AddSlave(53, 54, "900001", 1);
            AddSlave(53, 55, "900002", 2);
            Assert.Contains(RunDuePorts(), p => p.ID == 52);
            DateTime today = DateTime.Today;
            // the total and the zones of each channel as the source database holds them for today
            Assert.Equal(1000 + 7 * 24, Reading(54, 1, today), 3);
            Assert.Equal(2000 + 7 * 24 * 2, Reading(55, 2, today), 3);
            Assert.Equal(800 + 2 + 7 * 8 * 2, Reading(55, 2, today, "zn3"), 3);
        }

        [Fact]
        public void Factory_UnknownTypeWarnsAndSkipsTheMeter()
        {
            var slave = new Stubs.ModbusSlave();
            var line = slave.Listen(0);
            try
            {
                AddMeter(46, Port(line), 47, 142, "NoSuchMeter", "1", "1");
                Assert.Contains(RunDuePorts(), p => p.ID == 46);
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
    }
}
