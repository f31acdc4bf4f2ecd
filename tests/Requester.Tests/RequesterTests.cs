using System;
using System.Data;
using System.Linq;
using ARM;
using Tests.Shared;
using Xunit;

namespace Requester.Tests
{
    public class RequesterTests
    {
        /// <summary>
        /// One database for the test classes of the process (DBToolKit keeps its connections for the process),
        /// named after it so that runs side by side keep apart; dropped when the tests end.
        /// </summary>
        private static readonly Lazy<DM> db = new Lazy<DM>(() =>
        {
            string name = "ectest_requester_" + System.Diagnostics.Process.GetCurrentProcess().Id;
            DM dm = TestDb.Create(name);
            EventHandler drop = (s, e) => TestDb.Drop(name);
            AppDomain.CurrentDomain.DomainUnload += drop;
            AppDomain.CurrentDomain.ProcessExit += drop;
            DBToolKit.strCon = MainVar.ConStr;
            // the network pool (read once by the Requester): one TCP-to-serial converter with meters 81 and 82
            poolLine = Stubs.GamaMeter.Listen(0, Gama(81), Gama(82));
            ModuleDB.ExecNonQuery("insert into t_sysparam (idparam, paramtype, paramname, val) values (0, 0, 'NETWORK_POOL1', '127.0.0.1:" + ((System.Net.IPEndPoint)poolLine.LocalEndpoint).Port + "')");
            return dm;
        });

        private static System.Net.Sockets.TcpListener poolLine;

        internal static DM Db()
        {
            return db.Value;
        }

        static RequesterTests()
        {
            Config.Instance.logDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "requester-tests-log", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            Config.Instance.SleepBetweenMeters = 0;
            Config.Instance.NetReopenTimeout = 1;
        }

        /// <summary>
        /// A port (t_ports) with GAMA G3M meters (t_schet, address = call number; the type as installed). fullRead: one day
        /// back of billing, profile and events, the instant values and the clock set; else the
        /// current readings only.
        /// </summary>
        private static void AddGamaPort(int port, int type, string ip, int ipPort, bool fullRead, params int[] meters)
        {
            Db();
            ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, rsport, ipadres, ipport, period, lastconn, active, readtm, writetm, repeatcnt) values ({0}, 'Port {0}', {1}, 1, '{2}', {3}, 30, now() - interval '1 day', 1, 1500, 1000, 1)", port, type, ip, ipPort));
            foreach (int m in meters)
            {
                ModuleDB.ExecNonQuery(string.Format("insert into t_fiders (idfiders, namefider) values ({0}, 'Feeder {0}')", m));
                ModuleDB.ExecNonQuery(string.Format("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, callnum, passw, needsync, minsync, maxsync) values ({0}, {0}, (select idtypeschet from sp_typeschet where nametypeschet = 'GAMA_G3M'), 1, {1}, current_date - 400, '{0}', '', {2}, 5, 600)", m, 5000 + m, fullRead ? 1 : 0));
                ModuleDB.ExecNonQuery(string.Format("insert into t_portdescr (idports, idfiders) values ({0}, {1})", port, m));
                ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep) values ({0}, 1, {1}, 1), ({0}, 2, {1}, 1), ({0}, 3, {1}, 1), ({0}, 4, {1}, 0)", m, fullRead ? 1 : 0));
            }
        }

        private static Stubs.GamaMeter Gama(int id, int clockOffset = 0)
        {
            return new Stubs.GamaMeter { Address = id.ToString(), Serial = (ulong)(5000 + id), ClockOffset = TimeSpan.FromSeconds(clockOffset) };
        }

        /// <summary>The scheduler's pass: the ports due are started; waits for them to end.</summary>
        internal static System.Collections.Generic.List<RPoint> RunDuePorts()
        {
            FuncClass.RequestRunning = true;
            FuncClass.LoadPoints();
            var started = FuncClass.CheckPoints(DateTime.Now);
            try
            {
                foreach (RPoint p in started)
                    Assert.True(p.RThread.Join(TimeSpan.FromMinutes(2)));
            }
            finally
            {
                ModuleDB.ExecNonQuery("update t_ports set active = 0");
            }
            return started;
        }

        [Fact]
        public void Poll_DuePortReadsMeterIntoDatabase()
        {
            var meter = Gama(31, -20);
            var line = Stubs.GamaMeter.Listen(0, meter);
            try
            {
                AddGamaPort(30, (int)PortType.NetWork, "127.0.0.1", ((System.Net.IPEndPoint)line.LocalEndpoint).Port, true, 31);
                var started = RunDuePorts();
                Assert.Contains(started, p => p.ID == 30);
            }
            finally
            {
                line.Stop();
            }
            string fider = " where idfiders = 31";
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_autoread" + fider + " and zn1 is not null and zn2 is not null")) > 0);
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_gr" + fider + " and val is not null")) > 0);
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_jurnal" + fider)) > 0);
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_quality" + fider)) > 0);
            // the meter clock was 20 s behind: set through its W5 1.0.0
            Assert.True(Math.Abs(meter.ClockOffset.TotalSeconds) < 10);
            Assert.Contains(meter.Received, r => r.StartsWith("W5 1.0.0("));
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_log where idports = 30")) > 0);
        }

        [Fact]
        public void Poll_ProfileHeaderOverTwoLinesKeepsEveryChannel()
        {
            // the meter's profile header goes on to a second line after its second channel
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var meter = Gama(33);
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                        using (var c = listener.AcceptTcpClient())
                            Stubs.GamaMeter.Serve(c.GetStream(), new SplitHeader(c.GetStream()), meter);
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                AddGamaPort(32, (int)PortType.NetWork, "127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, true, 33);
                Assert.Contains(RunDuePorts(), p => p.ID == 32);
            }
            finally
            {
                listener.Stop();
            }
            Assert.Equal(4, Convert.ToInt32(ModuleDB.SelectScalar("select count(distinct dr) from d_gr where idfiders = 33 and val is not null")));
        }

        /// <summary>A meter's line whose profile replies have "\r\n" after the header's second channel (its check byte kept right).</summary>
        private class SplitHeader : System.IO.Stream
        {
            private readonly System.IO.Stream line;
            public SplitHeader(System.IO.Stream line) { this.line = line; }
            public override void Write(byte[] buffer, int offset, int count)
            {
                string s = new string(buffer.Skip(offset).Take(count).Select(b => (char)(b & 0x7F)).ToArray());
                if (s.Contains("(kW)(2.5)"))
                    s = s.Replace("(kW)(2.5)", "(kW)\r\n(2.5)").Remove(s.Length + 1) + (char)(s[s.Length - 1] ^ ('\r' ^ '\n'));
                line.Write(System.Text.Encoding.ASCII.GetBytes(s), 0, s.Length);
            }
            public override void Flush() { line.Flush(); }
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, System.IO.SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }

        [Fact]
        public void MakeExecSQL_ByDatabaseType()
        {
            string current = MainVar.cDB_TYPE;
            try
            {
                MainVar.cDB_TYPE = "PG";
                Assert.Equal("select AddToData(1,2)", MainVar.MakeExecSQL("AddToData", "1,2"));
                MainVar.cDB_TYPE = "ORA";
                Assert.Equal("begin AddToData(1,2); end;", MainVar.MakeExecSQL("AddToData", "1,2"));
                MainVar.cDB_TYPE = "MS";
                Assert.Equal("exec dbo.AddToData 1,2", MainVar.MakeExecSQL("AddToData", "1,2"));
            }
            finally
            {
                MainVar.cDB_TYPE = current;
            }
        }

        [Fact]
        public void PortSchedule_SnapsToPeriodAndNeverAhead()
        {
            DateTime t = new DateTime(2024, 1, 25, 10, 47, 33);
            Assert.Equal(new DateTime(2024, 1, 25, 10, 45, 0), RPoint.GetLastConnection(t, 15));
            Assert.Equal(new DateTime(2024, 1, 25, 9, 0, 0), RPoint.GetLastConnection(t, 180));
            Assert.True(RPoint.GetLastConnection(DateTime.Now.AddDays(1), 0) <= DateTime.Now);
            Assert.Equal(new DateTime(0), RPoint.GetLastConnection("", 30));
        }

        [Fact]
        public void ParameterSchedule_DisabledParameterIsNeverDue()
        {
            foreach (string enable in new[] { "1", "0" })
            {
                var xml = System.Xml.XmlReader.Create(new System.IO.StringReader("<Param IdParameter=\"1\" IdNode=\"1\" IdMeter=\"1\" Capt=\"U\" IntervalRead=\"60\" Enable=\"" + enable + "\" RunImmed=\"1\" />"));
                xml.Read();
                Assert.Equal(enable == "1", new SettingOneParam(xml).Run(null));
            }
        }

        [Fact]
        public void MeterClock_ComparedWithSyncWindow()
        {
            DateTime now = DateTime.Now;
            Assert.Equal(1, FuncClass.CompareTimes(now.AddSeconds(400), now, 300, 15));
            Assert.Equal(-1, FuncClass.CompareTimes(now.AddSeconds(5), now, 300, 15));
            Assert.Equal(0, FuncClass.CompareTimes(now.AddSeconds(-60), now, 300, 15));
        }

        [Fact]
        public void StoredProcedures_WriteProfileReadingAndQuality()
        {
            Db();
            MainVar.cDB_TYPE = "PG";
            SQLQuery.ExecNonQuery(DBToolKit.sqlConn,
                MainVar.MakeExecSQL("AddToData", "7,'25.01.2024 10:30:00',5.5,1,1,1,29,0,255,100,0"),
                MainVar.MakeExecSQL("AddToData", "7,'25.01.2024 00:00:00',123.4,1,1,1,8,0,255,1,0"),
                MainVar.MakeExecSQL("AddToQuality", "7,'25.01.2024 10:31:00',11,230.1"));
            Assert.Equal(22, Convert.ToInt32(SQLQuery.SelectScalar("select ind from d_gr where idfiders=7 and dr=1", DBToolKit.sqlConn)));
            Assert.Equal(123.4, Convert.ToDouble(SQLQuery.SelectScalar("select zn1 from d_autoread where idfiders=7 and dr=1", DBToolKit.sqlConn)), 3);
            Assert.Equal(230.1, Convert.ToDouble(SQLQuery.SelectScalar("select val from d_quality where idfiders=7 and idparam=11", DBToolKit.sqlConn)), 3);
        }

        [Fact]
        public void MeterThatDoesNotAnswer_LoggedAndTheNextMeterRead()
        {
            var line = Stubs.GamaMeter.Listen(0, Gama(42));     // meter 41 is not on the line
            try
            {
                AddGamaPort(40, (int)PortType.NetWork, "127.0.0.1", ((System.Net.IPEndPoint)line.LocalEndpoint).Port, false, 41, 42);
                ModuleDB.ExecNonQuery("update t_sysparam set val = '1' where paramname = 'HANDSHAKE_REPEAT'");    // one try a meter
                RunDuePorts();
            }
            finally
            {
                line.Stop();
                ModuleDB.ExecNonQuery("update t_sysparam set val = '3' where paramname = 'HANDSHAKE_REPEAT'");
            }
            Assert.Equal(0, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_autoread where idfiders = 41")));
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_autoread where idfiders = 42 and zn1 > 0")) > 0);
            Assert.Equal(1, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_log where idports = 40 and idtypemes = " + (int)MainVar.DbLogMessageType.Error + " and val = " + (int)ecErrors.HandShakeError)));
            Assert.Equal((int)ecErrors.NotFullData, Convert.ToInt32(ModuleDB.SelectScalar("select val from d_log where idports = 40 and idtypemes = " + (int)MainVar.DbLogMessageType.EndRequestPort)));
        }

        [Fact]
        public void RemoteCommand_ExecutedOnItsMeterAndTheTaskClosed()
        {
            var meter = Gama(52);
            var line = Stubs.GamaMeter.Listen(0, meter);
            try
            {
                AddGamaPort(50, (int)PortType.NetWork, "127.0.0.1", ((System.Net.IPEndPoint)line.LocalEndpoint).Port, false, 52);
                // meter clock, then set it 30 s back, then the relay (none on this meter)
                ModuleDB.ExecNonQuery("insert into remotetasks (idtask, idport, nametask, devlist, dtstart) values (7, 50, 'clock', '52 #19#23@-30#20', now())");
                Assert.Contains(RunDuePorts(), p => p.ID == 50);
            }
            finally
            {
                line.Stop();
            }
            Assert.Equal("1", ModuleDB.SelectString("select isdone from remotetasks where idtask = 7"));
            string[] result = ModuleDB.SelectString("select result from remotetasks where idtask = 7").Split('#');
            Assert.Equal(3, result.Length);
            Assert.InRange(double.Parse(result[1], System.Globalization.CultureInfo.InvariantCulture), 25, 35);
            Assert.Equal("-1", result[2]);
            Assert.InRange(meter.ClockOffset.TotalSeconds, -35, -25);
        }

        [Fact]
        public void Iec104_ListenerPollsTheUspdThatConnects()
        {
            Db();
            // a USPD at 127.0.0.1 (port 60, common address 0001) with meter 61 at its platform 01
            ModuleDB.ExecNonQuery("insert into t_ports (idports, nameports, idtypeport, ipadres, period, lastconn, active, iduspd) values (60, 'USPD 60', 4, '127.0.0.1', 30, now(), 0, 6)");
            ModuleDB.ExecNonQuery("insert into t_systemuspd (iduspd, idports, asdu) values (6, 60, '0001')");
            ModuleDB.ExecNonQuery("insert into sp_typeschet (idtypeschet, nametypeschet) values (1008, 'USPD meter')");
            ModuleDB.ExecNonQuery("insert into t_fiders (idfiders, namefider) values (61, 'Feeder 61')");
            ModuleDB.ExecNonQuery("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, np) values (61, 61, 1008, 1, 61, current_date - 10, 1)");
            ModuleDB.ExecNonQuery("insert into t_sostavuspd (iduspd, idcontroller, idfiders) values (6, 1, 61)");
            DateTime half = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(-30);
            // the session's requests are due at every hour, from midnight on (so it fails at any hour if they are not)
            var master = new Protocols2.IEC10x.IEC104.IEC104(true, (ushort)1);
            FuncClass.MakeIecRequestList(master, null, 60);
            Assert.All(master.Requests, r => Assert.True(r.LastRequest + r.Interval < DateTime.Today));
            FuncClass.RequestRunning = true;
            var listener = new System.Threading.Thread(REQUEST.IEC10x_BeginToListen) { IsBackground = true };
            listener.Start();
            try
            {
                // the USPD: the suite's own IEC 60870-5-104 slave, answering the interrogations of
                // user class 1 (the last half hour) and 2 (the day-start reading) from its state
                var slave = new Protocols2.IEC10x.IEC104.IEC104(false, (ushort)1);
                var con = new Common.NetworkConnection("127.0.0.1", 2404) { Rtm = 5000, Wtm = 5000 };
                for (int i = 0; i < 50 && con.Open() != ecErrors.NO_ERRORS; i++)
                    System.Threading.Thread.Sleep(100);
                slave.RunSlave(con, WWErrors.Logger,
                    (string asdu, Protocols2.GetIoaListMethodObject ioa, Protocols2.IEC10x.UserClass uc, ref DateTime[] dt) =>
                    {
                        dt[0] = uc == Protocols2.IEC10x.UserClass.UserClass1 ? half : DateTime.Today;
                        return uc == Protocols2.IEC10x.UserClass.UserClass1 ? new[] { new object[] { 1.25d, (byte)108 } } : new[] { new object[] { 4321.5d * 10000 } };
                    },
                    dt => true,
                    (uc, asdu, ioa, log) => new[] { new Protocols2.GetIoaListMethodObject { ioa = "0001011" } },
                    null);
                for (int i = 0; i < 50 && ModuleDB.SelectString("select count(*) from d_log where idports = 60 and idtypemes = " + (int)MainVar.DbLogMessageType.EndRequestUspd) == "0"; i++)
                    System.Threading.Thread.Sleep(100);
            }
            finally
            {
                FuncClass.RequestRunning = false;
                REQUEST.iecListener.Stop();
                // ended before the next test sets RequestRunning again, which would restart it
                listener.Join(10000);
            }
            Assert.Equal(1.25, Convert.ToDouble(ModuleDB.SelectScalar(string.Format("select val from d_gr where idfiders = 61 and dr = 1 and ind = {0}", half.Hour * 2 + half.Minute / 30 + 1))), 3);
            Assert.Equal(4321.5, Convert.ToDouble(ModuleDB.SelectScalar("select zn1 from d_autoread where idfiders = 61 and dr = 1")), 3);
        }

        [Fact]
        public void Uspd_ClockMeterListAndProfileOverItsProtocol()
        {
            Db();
            // a USPD 100 s behind with the meter of controller 5 (metering point 111); its settings older than its meter list
            // (named localhost: the IEC 104 listener of the other test finds its USPD by the address 127.0.0.1)
            var uspd = new Stubs.Uspd { ClockOffset = TimeSpan.FromSeconds(-100) };
            uspd.Load[5] = 2;
            var line = uspd.Listen(0);
            try
            {
                ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, ipadres, ipport, period, lastconn, active, iduspd, readtm, writetm, repeatcnt) values (110, 'USPD 110', 1, 'localhost', {0}, 30, now() - interval '1 day', 1, 11, 1500, 1000, 1)",
                    ((System.Net.IPEndPoint)line.LocalEndpoint).Port));
                ModuleDB.ExecNonQuery("insert into t_systemuspd (iduspd, idports, asdu, needsync, minsync, maxsync) values (11, 110, '0011', 1, 5, 600)");
                ModuleDB.ExecNonQuery("insert into t_fiders (idfiders, namefider) values (111, 'Feeder 111')");
                ModuleDB.ExecNonQuery("insert into t_sostavuspd (iduspd, idcontroller, auth, idfiders) values (11, 5, 0, 111)");
                ModuleDB.ExecNonQuery("update t_sysparam set val = '1' where paramname = 'USPD_UPDATE_MODE'");
                Assert.Contains(RunDuePorts(), p => p.ID == 110);
            }
            finally
            {
                line.Stop();
                ModuleDB.ExecNonQuery("update t_sysparam set val = '0' where paramname = 'USPD_UPDATE_MODE'");
            }
            Assert.InRange(uspd.ClockOffset.TotalSeconds, -5, 5);
            Assert.Equal(new[] { 5, 0, 111 }, uspd.Meters.Single());
            Assert.NotEqual("", ModuleDB.SelectString("select last_update from t_systemuspd where iduspd = 11"));
            // the profile of the day before, each half hour in d_gr (ind 1..48)
            DateTime day = DateTime.Today.AddDays(-1);
            Assert.Equal(48, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_gr where idfiders = 111 and dr = 1 and cast(dt as date) = '" + day.ToString("yyyy-MM-dd") + "'")));
            Assert.Equal(uspd.Energy(5, day.AddHours(13)), Convert.ToDouble(ModuleDB.SelectScalar("select val from d_gr where idfiders = 111 and dr = 1 and ind = 27 and cast(dt as date) = '" + day.ToString("yyyy-MM-dd") + "'")), 3);
            Assert.Equal("0", ModuleDB.SelectString("select val from d_log where idports = 110 and idtypemes = " + (int)MainVar.DbLogMessageType.EndRequestUspd));
        }

        [Fact]
        public void PortPool_TwoPortsShareThePooledLineInTurn()
        {
            // ports 80 and 85 take their line from the network pool 1 (ipport -1)
            AddGamaPort(80, (int)PortType.NetWork, "", -1, false, 81);
            AddGamaPort(85, (int)PortType.NetWork, "", -1, false, 82);
            Assert.Equal(2, RunDuePorts().Count);
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_autoread where idfiders = 81 and zn1 > 0")) > 0);
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_autoread where idfiders = 82 and zn1 > 0")) > 0);
            // the window's statistics: the pooled line is free again and nothing waits for it
            var stat = PoolController.GetStat().Single(s => s.PortName == "127.0.0.1:" + ((System.Net.IPEndPoint)poolLine.LocalEndpoint).Port);
            Assert.Equal(0, stat.Owner);
            Assert.Empty(stat.Query);
        }

        [Fact]
        public void Modem_DataCallToTheMeterAndSms()
        {
            var meterLine = Stubs.GamaMeter.Listen(0, Gama(71));
            var modem = new Stubs.GsmModem();
            modem.Numbers["5550171"] = "127.0.0.1:" + ((System.Net.IPEndPoint)meterLine.LocalEndpoint).Port;
            var modemLine = modem.Listen(0);
            int modemPort = ((System.Net.IPEndPoint)modemLine.LocalEndpoint).Port;
            try
            {
                // a meter called through the modem; a port that only sends an SMS (mode 7) on request
                AddGamaPort(70, (int)PortType.NetWork, "127.0.0.1", modemPort, false, 71);
                ModuleDB.ExecNonQuery("update t_ports set modemstr = 'ATD5550171' where idports = 70");
                ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, ipadres, ipport, period, lastconn, active, portmode, readtm, writetm, repeatcnt, modemstr) values (75, 'SMS 75', 1, '127.0.0.1', {0}, 30, now(), 0, 7, 1500, 1000, 1, 'ATD5550175')", modemPort));
                ModuleDB.ExecNonQuery("insert into remotetasks (idtask, idport, nametask, devlist, dtstart) values (8, 75, 'Feeder 71 is on', '', now())");
                RunDuePorts();
            }
            finally
            {
                meterLine.Stop();
                modemLine.Stop();
            }
            Assert.True(Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_autoread where idfiders = 71 and zn1 > 0")) > 0);
            Assert.Contains("ATD5550171", modem.Commands);
            Assert.Contains("ATH", modem.Commands);
            Assert.Contains(modem.Sms, m => m.Item1 == "5550175" && m.Item2 == "Feeder 71 is on");
        }

        [Fact]
        public void Modem_QuickDialFailureAfterARebootFindsTheModemUnregistered()
        {
            Db();
            // a modem out of the network: the call fails at once, and AT+CREG? answers "+CREG: 0,0"
            var modem = new Stubs.GsmModem { Registered = false };
            var modemLine = modem.Listen(0);
            int modemPort = ((System.Net.IPEndPoint)modemLine.LocalEndpoint).Port;
            try
            {
                ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, ipadres, ipport, period, lastconn, active, readtm, writetm, writedelay, repeatcnt, modemstr) values (76, 'Modem 76', {0}, '127.0.0.1', {1}, 30, now(), 0, 1500, 1000, 0, 1, 'ATD5550176')", (int)PortType.NetWork, modemPort));
                // the port may be rebooted; its one reboot is behind it
                ModuleDB.ExecNonQuery("insert into t_sysparam (idparam, paramtype, paramname, val) values (0, 0, 'REBOOT_MODEM', '127.0.0.1:" + modemPort + "')");
                var con = new Connect(76);
                ModuleDB.ExecNonQuery("delete from t_sysparam where paramname = 'REBOOT_MODEM'");
                var device = (DeviceModem2)con.ALUnits[1];
                typeof(DeviceModem2).GetField("oneReboot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(device, 1);
                ((Port)con.ALUnits[0]).Open();
                Assert.ThrowsAny<Exception>(() => device.Open());
                ((Port)con.ALUnits[0]).Close();
                Assert.Contains("AT+CREG?", modem.Commands);
                Assert.Equal(1, device.connect_result);
            }
            finally
            {
                modemLine.Stop();
            }
        }

        [Fact]
        public void Modem_DialAnsweredOkIsNoDataCall()
        {
            Db();
            // a voice call (";"): the modem answers OK, and no CONNECT comes
            var modem = new Stubs.GsmModem();
            var modemLine = modem.Listen(0);
            try
            {
                ModuleDB.ExecNonQuery(string.Format("insert into t_ports (idports, nameports, idtypeport, ipadres, ipport, period, lastconn, active, readtm, writetm, writedelay, repeatcnt, modemstr) values (77, 'Modem 77', {0}, '127.0.0.1', {1}, 30, now(), 0, 1500, 1000, 0, 1, 'ATD5550177;')", (int)PortType.NetWork, ((System.Net.IPEndPoint)modemLine.LocalEndpoint).Port));
                var con = new Connect(77);
                var device = (DeviceModem2)con.ALUnits[1];
                ((Port)con.ALUnits[0]).Open();
                Assert.ThrowsAny<Exception>(() => device.Open());
                ((Port)con.ALUnits[0]).Close();
                Assert.NotEqual(0, device.connect_result);
            }
            finally
            {
                modemLine.Stop();
            }
        }

        [Fact]
        public void PortSchedule_SundayOnlyWeekRunsOnSundays()
        {
            Db();
            // a port polled on Sundays alone: the week mask counts from Monday (bit 0), Sunday is bit 6
            ModuleDB.ExecNonQuery("insert into t_portschedule (idports, alltime, allweek, dayofweek, allmonth) values (140, 1, 0, 64, 1)");
            var point = new RPoint(false, "Port 140", (int)PortType.NetWork, 30, 140, "", "1", "1", "0", "0", "0", "140");
            DateTime sunday = new DateTime(2024, 6, 16, 12, 0, 0);
            point.LastConnection = sunday.AddMinutes(-30);
            Assert.True(point.NeedToRun(sunday, RPoint.PointRunType.Automatic));
            point.LastConnection = sunday.AddDays(1).AddMinutes(-30);
            Assert.False(point.NeedToRun(sunday.AddDays(1), RPoint.PointRunType.Automatic));
        }

        [Fact]
        public void ProfileReadingHoles_FilledFromTheSameChannelOnly()
        {
            Db();
            // channel 1 misses 01:00; channel 2 starts at 03:00, after channel 1's last reading
            ModuleDB.ExecNonQuery("insert into d_gr (idfiders, dt, ind, rcode, val_pokaz, dr, h25) values " +
                "(141, '2024-06-10 00:30', 2, 0, 10, 1, 0), (141, '2024-06-10 01:30', 4, 0, 12, 1, 0), " +
                "(141, '2024-06-10 03:00', 7, 5, 50, 2, 0), (141, '2024-06-10 03:30', 8, 5, 51, 2, 0)");
            SchetRequesterThread.FixGrPokazHoles(141, 141, new DateTime(2024, 6, 10), 30);
            Assert.Equal(10, Convert.ToDouble(ModuleDB.SelectScalar("select val_pokaz from d_gr where idfiders = 141 and dr = 1 and dt = '2024-06-10 01:00'")));
            Assert.Equal(2, Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from d_gr where idfiders = 141 and dr = 2")));
        }

        /// <summary>The suite's IEC 60870-5-104 station, for its frames alone.</summary>
        private class Iec104Frames : Protocols2.IEC10x.IEC104.IEC104
        {
            public Iec104Frames() : base(false, (ushort)1) { }

            /// <summary>The receive number of the confirmation sent after the peer's frame numbered sendNum.</summary>
            public int Confirm(int sendNum)
            {
                localBuff[2] = (byte)(sendNum << 1);
                localBuff[3] = (byte)(sendNum >> 7);
                MakeShortPack(localBuff, Protocols2.IEC10x.IEC104.FrameType104.ft104Confirm);
                return (localBuff[4] | localBuff[5] << 8) >> 1;
            }

            public Protocols2.IEC10x.IObject[] Decode(params byte[] asdu)
            {
                asdu.CopyTo(localBuff, 6);
                Assert.Equal(ecErrors.NO_ERRORS, Translate(0));
                return _iObjects;
            }
        }

        [Fact]
        public void Iec104_ConfirmsThePeersFramesPast127()
        {
            Assert.Equal(201, new Iec104Frames().Confirm(200));
        }

        [Fact]
        public void Iec104_DecodesEachNormalizedValueWithItsMinute()
        {
            // type 10 (normalized value, CP24Time2a), two objects, spontaneous, common address 1:
            // 0.5 and 0.25, each at minute 30 of the hour
            var objects = new Iec104Frames().Decode(10, 2, 3, 0, 1, 0,
                1, 0, 0, 0x00, 0x40, 0, 0, 0, 30,
                2, 0, 0, 0x00, 0x20, 0, 0, 0, 30);
            Assert.Equal(0.5f, objects[0].Value[0]);
            Assert.Equal(0.25f, objects[1].Value[0]);
            Assert.Equal(30, objects[0].Date.Minute);
            Assert.Equal(30, objects[1].Date.Minute);
        }
    }
}
