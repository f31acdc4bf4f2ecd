using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using ARM;
using ecServicesManager;
using Tests.Shared;
using Xunit;
using SW = ecServicesManager.ServicesFunc;

namespace ecServicesManager.Tests
{
    /// <summary>
    /// ecServicesManager's settings (as Program.Main sets them); the services of the test run live in
    /// a service manager (stand-in) of their own.
    /// </summary>
    public static class Scm
    {
        public static void Use()
        {
            MainVar.CurrentAppName = AppList.ecServicesManager;
            MainVar.cConfFileName = "ecServicesManager.cfg";
            Environment.SetEnvironmentVariable("EC_SCM_DIR", Path.Combine(Path.GetTempPath(), "ecServicesManager.Tests.scm"));
        }
    }

    public class LocalServiceTests
    {
        [Fact]
        public void ServiceIsInstalledWithTheDbSettingsStartedQueriedStoppedAndRemoved()
        {
            Scm.Use();
            ecServiceDescr serv = ecServicesList.GetList().First(s => s.ServiceName == "ecServiceInspector");
            string err;
            SW.Uninstall(serv, out err);
            Assert.False(SW.IsServiceInstall(serv));

            // Install as MainF does: the service, then the database settings into its config.
            Assert.True(SW.Install(serv.ServiceName, serv.FileName, serv.Description, "auto", out err), err);
            try
            {
                Assert.True(SW.SetConfDBParams(serv, "ec", true, Cryptor_AES.Enc("secret"), "127.0.0.1:55432", "ectest_none", "PG", out err), err);
                Config.Reload();
                Assert.Equal(new[] { "ec", "secret", "127.0.0.1:55432", "ectest_none", "PG" },
                    new[] { Config.Instance.UserName, Config.Instance.Password, Config.Instance.Server, Config.Instance.DataBase, Config.Instance.DB_TYPE });

                Assert.True(SW.CheckPath(serv, out err), err);
                Assert.Equal(SW.eServiceStartType.Automatic, SW.GetServiceStartType(serv, out err));
                Assert.True(SW.SetServiceStartType(serv, SW.eServiceStartType.Manual, out err), err);

                Assert.True(SW.SetServiceStatus(serv, ServiceControllerStatus.Running, out err), err);
                ecServiceDescr listed = DBCommandManager.GetServicesList(out err, new List<ecServiceDescr> { serv }).Single();
                Assert.True(listed.Installed);
                Assert.Equal(ServiceControllerStatus.Running, listed.Status);
                Assert.Equal(SW.eServiceStartType.Manual, listed.StartType);
                Assert.False(string.IsNullOrEmpty(listed.Version));

                Assert.True(SW.SetServiceStatus(serv, ServiceControllerStatus.Stopped, out err), err);
                Assert.Equal(ServiceControllerStatus.Stopped, SW.GetServiceStatus(serv, out err));
            }
            finally
            {
                Assert.True(SW.Uninstall(serv, out err), err);
                File.Delete(SW.GetConfName(serv.FileName));
            }
            Assert.False(new ecServiceDescr(serv.ServiceName).Installed);
        }
    }

    /// <summary>A command manager on a fresh database, as the service or "use database" runs it.</summary>
    public class CommandManagerFixture : IDisposable
    {
        public readonly DBCommandManager Manager;
        public readonly DM Client;

        public CommandManagerFixture()
        {
            Scm.Use();
            TestDb.Create("ectest_services");
            Config.Reload();
            Manager = new DBCommandManager(MainVar.localDM, null, 1, 0, eCmdModuleType.ServicesManager, false, null);
            Manager.Start();
            Client = new DM();
            Client.Connect();
        }

        public object Execute(eCmdManager cmd, object param, out string err)
        {
            return DBCommandManager.ExecuteCommand(Client, Manager.ManagerID, cmd, param, out err).Result;
        }

        public void Dispose()
        {
            Manager.Stop();
        }
    }

    public class RemoteCommandTests : IClassFixture<CommandManagerFixture>
    {
        private readonly CommandManagerFixture f;

        public RemoteCommandTests(CommandManagerFixture fixture)
        {
            f = fixture;
        }

        private int? StateOf(eCmdManager cmd)
        {
            object state = f.Client.GetObject("select state from t_command where modref={0} and cmdid={1} order by dt desc limit 1", f.Manager.ManagerID, (int)cmd);
            return state is DBNull || state == null ? (int?)null : Convert.ToInt32(state);
        }

        [Fact]
        public void CommandsRoundTripThroughTheTableToTheManager()
        {
            string err;
            var list = f.Execute(eCmdManager.GetServicesList, null, out err) as List<ecServiceDescr>;
            Assert.True(list != null, err);
            Assert.Contains(list, s => s.ServiceName == "ecServiceInspector" && !s.Installed);
            Assert.Contains(DBCommandManager.GetDBCommandManagers(f.Client), m => m.ModId == f.Manager.ManagerID && m.ModType == eCmdModuleType.ServicesManager);

            // A program beside its config and today's log as its logger writes it.
            string dir = Path.Combine(Path.GetTempPath(), "ecServicesManager.Tests.app");
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "Svc.exe");
            File.WriteAllText(SW.GetConfName(exe), "<Config><LogDir>" + Path.Combine(dir, "log") + "</LogDir></Config>");
            var logger = new ecLogger(Path.Combine(dir, "log"), "Svc.log", MsgType.DEBUG, IntPtr.Zero, null);
            for (int i = 1; i <= 40; i++)
                logger.ToLog("line " + i);

            string log = f.Execute(eCmdManager.GetServiceLog, exe + ";30", out err) as string;
            Assert.True(log != null, err);
            Assert.Contains("line 40", log);
            Assert.DoesNotContain("line 10\r", log);

            string conf = f.Execute(eCmdManager.GetServiceConfig, exe, out err) as string;
            Assert.True(conf != null, err);
            object saved = f.Execute(eCmdManager.SetServiceConfig, new Dictionary<string, string> { { SW.GetConfName(exe), conf.Replace("</Config>", "<AutoLogin>true</AutoLogin></Config>") } }, out err);
            Assert.True(err == null, err);
            Assert.Equal("OK", saved);
            Assert.Contains("<AutoLogin>true</AutoLogin>", File.ReadAllText(SW.GetConfName(exe)));
            Assert.Equal(1, StateOf(eCmdManager.SetServiceConfig));
        }

        [Fact]
        public void CommandsOnAnUnknownServiceOrUnknownCommandsComeBackFailed()
        {
            string err;
            Assert.Null(f.Execute(eCmdManager.StartService, new ecServiceDescr { ServiceName = "ecNoSuchService" }, out err));
            Assert.StartsWith("ERROR:", err);
            Assert.Contains("1060", err);
            Assert.Equal((int)eCmdState.Fail, StateOf(eCmdManager.StartService));
            // a parameter of a type the rows never carry is refused unread
            Assert.Null(f.Execute(eCmdManager.StartService, new Version(1, 2), out err));
            Assert.Contains("System.Version", err);

            Assert.Null(f.Execute(eCmdManager.SetServiceStartType, "ecNoSuchService;" + (int)SW.eServiceStartType.Manual, out err));
            Assert.Contains("1060", err);

            Assert.Null(f.Execute(eCmdManager.RestartService, null, out err));
            Assert.Contains("Unknown command", err);
            Assert.Equal((int)eCmdState.Fail, StateOf(eCmdManager.RestartService));

            ecServiceDescr info = f.Execute(eCmdManager.GetServiceInfo, "ecNoSuchService", out err) as ecServiceDescr;
            Assert.False(info.Installed);
        }

        [Fact]
        public void ACommandToNoRunningManagerTimesOut()
        {
            string err;
            Assert.Null(DBCommandManager.ExecuteCommand(f.Client, f.Manager.ManagerID + 1000, eCmdManager.GetServicesList, null, out err, 2).Result);
            Assert.Contains("timeout", err);
            Assert.Null(DBCommandManager.ExecuteCommand(f.Client, 0, eCmdManager.GetServicesList, null, out err).Result);
            Assert.Contains("Incorrect modId", err);
        }
    }
}
