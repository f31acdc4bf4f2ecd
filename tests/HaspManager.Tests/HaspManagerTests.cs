using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ARM;
using ARM.Properties;
using Common;
using Tests.Shared;
using Xunit;

namespace HaspManager.Tests
{
    /// <summary>
    /// The licence server in an application domain of its own, as on its own machine: its CheckHasp
    /// reads the key of this machine (there is none).
    /// </summary>
    public class ServerSide : MarshalByRefObject
    {
        ecHaspManager manager;

        public void Start(string conStr, int port, ushort maxClients, bool ignoreLocal)
        {
            DataBaseConnection.Connect(conStr);
            Config.Instance.IgnoreLocal = ignoreLocal;
            Config.Instance.ipAddr = "127.0.0.1";
            var log = new ecLogger(Path.Combine(Path.GetTempPath(), "hasp-tests"), MsgType.DEBUG, IntPtr.Zero);
            manager = new ecHaspManager(log, Config.Instance.ipAddr, port, maxClients, 5000, 2000, 1);
            manager.Start();
        }

        public void Stop()
        {
            manager.Stop();
        }
    }

    /// <summary>
    /// A program that takes its licence from the key server: 010's CheckHasp over the network, in
    /// a domain of its own. The handshake's magic comes from t_sysparam, as the server wrote it.
    /// </summary>
    public class ClientSide : MarshalByRefObject
    {
        public int MagicReads { get; private set; }

        public void Use(string conStr, int port)
        {
            MainVar.ConStr = conStr;
            MainVar.localDM = new DM();
            MainVar.localDM.Connect();
            CheckHasp.useNetworkHasp = true;
            CheckHasp.ip = "127.0.0.1";
            CheckHasp.port = port;
            CheckHasp.MagicProc = () => { MagicReads++; return MainVar.GetParamStr("HASPMAN_MAGIC"); };
        }

        public object Call(string command)
        {
            switch (command)
            {
                case "HaspExists": return CheckHasp.HaspExists();
                case "getAppMask": return CheckHasp.getAppMask();
                case "CheckHaspTimeExpiration": return CheckHasp.CheckHaspTimeExpiration();
                case "getLicenseCounters": return CheckHasp.getLicenseCounters();
                case "getFirmName": return CheckHasp.getFirmName();
                case "isHaspTime": return CheckHasp.isHaspTime();
                case "HaspClose": CheckHasp.HaspClose(); return null;
                default: throw new ArgumentException(command);
            }
        }
    }

    public class HaspManagerTests : IDisposable
    {
        readonly List<AppDomain> domains = new List<AppDomain>();
        static readonly string conStr;

        static HaspManagerTests()
        {
            TestDb.Create("ectest_haspman");
            conStr = MainVar.ConStr;
        }

        public void Dispose()
        {
            foreach (var d in domains)
                AppDomain.Unload(d);
        }

        T In<T>(string name) where T : MarshalByRefObject
        {
            var domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
            domains.Add(domain);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        ClientSide Client(int port)
        {
            var client = In<ClientSide>("client" + domains.Count);
            client.Use(conStr, port);
            return client;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string Param(string name)
        {
            return MainVar.localDM.GetParamStr(name);
        }

        [Fact]
        public void Start_StopsWithItsMessageWithoutAKey()
        {
            // As the service: the message goes to the log, not to a message box.
            MainVar.isService = true;
            Config.Instance.KeyType = (byte)Key.Guardant;
            Assert.False(Program.HaspPresent());
            string log = File.ReadAllText(Path.Combine(MainForm.logger.GetLogPath(), MainForm.logger.GetLogName()));
            Assert.Contains(string.Format(CommonResource.logKeySerNotFound, "Guardant"), log);
        }

        [Fact]
        public void Server_AnswersEachCommandOfTheClientFromItsKey()
        {
            int port = FreePort();
            var server = In<ServerSide>("server");
            server.Start(conStr, port, 10, false);

            // The answers of a server without a key. Each command on a new connection: the next
            // call pings first, and a server without a key drops the client.
            var answers = new Dictionary<string, object>
            {
                { "HaspExists", false }, { "getAppMask", 0 }, { "CheckHaspTimeExpiration", -1 },
                { "getLicenseCounters", -1 }, { "getFirmName", "" }, { "isHaspTime", false }, { "HaspClose", null }
            };
            foreach (var command in answers)
            {
                var client = Client(port);
                Assert.Equal(command.Value, client.Call(command.Key));
                Assert.Equal(1, client.MagicReads);
                Assert.Equal(10, Cryptor_AES.Dec(Param("HASPMAN_MAGIC")).Length);
                Assert.Equal(CommonResource.cNetHaspConnectError, client.Call("getFirmName"));
            }
            Assert.Equal("127.0.0.1", Param("HASPMAN_IP"));
            Assert.Equal(port.ToString(), Param("HASPMAN_PORT"));

            server.Stop();
            Assert.Null(Param("HASPMAN_PORT"));
        }

        [Fact]
        public void Server_RefusesPastTheClientLimitAndOnItsOwnAddressWhenSet()
        {
            int port = FreePort();
            var server = In<ServerSide>("server");
            server.Start(conStr, port, 1, false);
            var first = Client(port);
            Assert.Equal("", first.Call("getFirmName"));

            var second = Client(port);
            Assert.Equal(CommonResource.cNetHaspConnectError, second.Call("getFirmName"));
            Assert.Equal(0, second.MagicReads);

            // The first client leaves (dropped at its ping): the place is free again.
            first.Call("getFirmName");
            object answer = null;
            for (int i = 0; i < 20 && !"".Equals(answer); i++, Thread.Sleep(100))
                answer = second.Call("getFirmName");
            Assert.Equal("", answer);
            server.Stop();

            port = FreePort();
            var own = In<ServerSide>("own");
            own.Start(conStr, port, 10, true);
            var local = Client(port);
            Assert.Equal(CommonResource.cNetHaspConnectError, local.Call("getFirmName"));
            Assert.Equal(0, local.MagicReads);
            own.Stop();
        }

        [Fact]
        public void DataBaseConnection_ReadsAStatementOfItsBaseType()
        {
            Assert.True(DataBaseConnection.Connect(conStr));
            Assert.Equal("delete from rs_vocab where voc_gid = {0} and voc_id = {1}", DataBaseConnection.GetSql(803));
        }

        [Fact]
        public void DataBaseConnection_ReopensTheSharedConnectionFoundClosed()
        {
            Assert.True(DataBaseConnection.Connect(conStr));
            DataBaseConnection.DBToolKit.sqlConn.Close();
            object answer = null;
            var query = new Thread(() => { try { answer = DataBaseConnection.SelectScalar("select 1"); } catch (Exception e) { answer = e; } }) { IsBackground = true };
            query.Start();
            Assert.True(query.Join(20000), "the query is still retrying");
            Assert.Equal(1, Convert.ToInt32(answer));
        }

        [Fact]
        public void DataBaseConnection_SetsTheLastConnectionOfThePlatformOfItsAsdu()
        {
            Assert.True(DataBaseConnection.Connect(conStr));
            DataBaseConnection.ExecNonQuery("insert into t_systemuspd (iduspd, asdu) values (81, '0081'), (82, '0082')",
                "insert into t_platform (idplatform, iduspd) values (81, 81), (82, 82)");
            DataBaseConnection.SetPlatformLastConn("0082", new DateTime(2026, 10, 5, 12, 30, 0));
            Assert.Equal(new DateTime(2026, 10, 5, 12, 30, 0), DataBaseConnection.SelectScalar("select lastconn from t_platform where idplatform = 82"));
            Assert.Equal(DBNull.Value, DataBaseConnection.SelectScalar("select lastconn from t_platform where idplatform = 81"));
        }
    }
}
