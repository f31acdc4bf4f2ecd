using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using ARM;
using ICSharpCode.SharpZipLib.Zip;
using Tests.Shared;
using Xunit;

namespace aldaRo.Tests
{
    /// <summary>A database of the suite, and aldaRo logged in to it as the window does (MainForm.ConnectToDB).</summary>
    public class AldaRoDb
    {
        public const string Name = "ectest_aldaro";
        public readonly string ConStr;

        public AldaRoDb()
        {
            TestDb.Create(Name);
            Program.Logger = new ecLogger(Path.Combine(Path.GetTempPath(), "aldaRo.Tests"), MsgType.MSG, IntPtr.Zero);
            Config config = Config.Instance;
            config.autoLogin = true;
            config.autoLoginTimeout = 0;
            config.dntUseLDAP = true;
            config.UserName = "ec";
            config.Password = "ec";
            config.Server = TestDb.Host + ":" + TestDb.Port;
            config.DataBase = Name;
            config.DB_TYPE = "PG";
            Assert.True(MainForm.ConnectToDB());
            ConStr = MainVar.ConStr;
        }
    }

    public class FileServiceTests : IClassFixture<AldaRoDb>
    {
        readonly string etalon;

        public FileServiceTests(AldaRoDb db)
        {
            MainVar.ConStr = db.ConStr;
            etalon = Path.Combine(Path.GetTempPath(), "aldaRo.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(etalon, "sub", "deeper"));
            File.WriteAllText(Path.Combine(etalon, "a.dll"), "etalon a");
            File.WriteAllText(Path.Combine(etalon, "sub", "x.txt"), "etalon x");
            TestDb.Execute(AldaRoDb.Name, "delete from t_update_b; delete from t_update");
        }

        static DataRow Request(int id, string path)
        {
            DataTable t = MainVar.localDM.ExecQry("select * from t_update_b where u_id = {0} and u_path = '{1}'", id, path.Replace("'", "''"));
            return t.Rows.Count == 0 ? null : t.Rows[0];
        }

        /// <summary>aldaRo's window over the etalon folder, serving one kind of request as its timer does.</summary>
        int Serve(MainVar.TypeReq type)
        {
            Config.Instance.EtalonPath = etalon;
            using (var form = new MainForm())
                return (int)typeof(MainForm).GetMethod("doUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { type });
        }

        [Fact]
        public void ChangedFileIsSentZipped_OnlyWhenTheEtalonMatchesItsHash()
        {
            File.WriteAllText(Path.Combine(etalon, "b.dll"), "etalon b, changed after release");
            TestDb.Execute(AldaRoDb.Name, "insert into t_update (path, sha1, update_mode) values (@p0, @p1, 0), ('b.dll', 'AAAA', 0)", "a.dll", Updater.GetSha1(Path.Combine(etalon, "a.dll")));
            TestDb.Execute(AldaRoDb.Name, "insert into t_update_b (u_id, u_path, u_mode) values (7, 'a.dll', 0), (7, 'b.dll', 0)");

            Assert.Equal(1, Serve(MainVar.TypeReq.GetUpdateAll));

            DataRow a = Request(7, "a.dll");
            Assert.Equal(1, a["u_mode"]);
            using (var zip = new ZipInputStream(new MemoryStream(Updater.HexToBytes((string)a["u_text"]))))
            {
                Assert.Equal("a.dll", zip.GetNextEntry().Name);
                Assert.Equal("etalon a", new StreamReader(zip).ReadToEnd());
            }
            Assert.False(File.Exists(Path.Combine(etalon, "a.dll.zip")));
            Assert.Equal(-1, Request(7, "b.dll")["u_mode"]);
        }

        [Fact]
        public void FolderIsListedAsJson_AndAMissingOneIsRefused()
        {
            var client = new ReqUpdater();
            int missing = client.ReqDataToDb("missing");
            int id = client.ReqDataToDb("sub");

            Assert.Equal(1, Serve(MainVar.TypeReq.GetDirInfo));

            Assert.Equal(-1, Request(missing, "missing")["u_mode"]);
            var tree = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(client.GetDataFromDb(id));
            Assert.True(tree.ContainsKey(Path.Combine(etalon, "sub", "x.txt")));
            Assert.IsType<Dictionary<string, object>>(tree[Path.Combine(etalon, "sub", "deeper")]);
        }

        [Fact]
        public void OneFileIsSentToTheClient()
        {
            var client = new ReqUpdater();
            int id = client.ReqDataToDb("sub/x.txt");

            Assert.Equal(1, Serve(MainVar.TypeReq.GetFileContent));

            Assert.Equal("etalon x", File.ReadAllText(client.GetDataFromDb(id)));
        }

        [Fact]
        public void FileThatCannotBeUnpackedIsNotReportedAsLoaded()
        {
            var client = new ReqUpdater();
            int id = client.ReqDataToDb("sub/bad.txt");
            TestDb.Execute(AldaRoDb.Name, "update t_update_b set u_mode = 1, u_text = @p0 where u_id = @p1", MainForm.Bytes2Hex(System.Text.Encoding.ASCII.GetBytes("not a zip")), id);

            Assert.Equal("", client.GetDataFromDb(id));
        }

        [Fact]
        public void EmptyHexTextAndATrailingSeparatorAreRead()
        {
            Assert.Empty(ReqUpdater.HexToBytes(""));
            Assert.Equal(new byte[] { 0x0A, 0x1B }, ReqUpdater.HexToBytes("0A-1B-"));
        }

        [Fact]
        public void FilePutByTheClientIsWrittenIntoTheEtalon()
        {
            TestDb.Execute(AldaRoDb.Name, "insert into t_update_b (u_id, u_path, u_mode, u_type, u_text) values (9, 'put/c.txt', 0, 3, @p0)", MainForm.Bytes2Hex(System.Text.Encoding.ASCII.GetBytes("from client")));

            Assert.Equal(1, Serve(MainVar.TypeReq.PutFile));

            Assert.Equal("from client", File.ReadAllText(Path.Combine(etalon, "put", "c.txt")));
            Assert.Equal(1, Request(9, "put/c.txt")["u_mode"]);
        }

        [Fact]
        public void PathsOutsideTheEtalonAreRefused()
        {
            string outside = etalon + "_outside";
            Directory.CreateDirectory(outside);
            File.WriteAllText(Path.Combine(outside, "o.txt"), "not to be sent");
            string file = "../" + Path.GetFileName(outside) + "/o.txt";
            string put = "../" + Path.GetFileName(outside) + "/p.txt";
            TestDb.Execute(AldaRoDb.Name, "insert into t_update (path, sha1, update_mode) values (@p0, @p1, 0)", file, Updater.GetSha1(Path.Combine(outside, "o.txt")));
            TestDb.Execute(AldaRoDb.Name, "insert into t_update_b (u_id, u_path, u_mode, u_type, u_text) values (11, @p0, 0, 0, null), (12, @p1, 0, 1, null), (13, @p0, 0, 2, null), (14, @p2, 0, 3, '41')",
                file, "../" + Path.GetFileName(outside), put);

            foreach (MainVar.TypeReq type in Enum.GetValues(typeof(MainVar.TypeReq)))
                Serve(type);

            foreach (DataRow r in MainVar.localDM.ExecQry("select * from t_update_b").Rows)
            {
                Assert.Equal(-1, r["u_mode"]);
                Assert.True(r["u_text"] is DBNull || (string)r["u_text"] == "41");
            }
            Assert.False(File.Exists(Path.Combine(outside, "p.txt")));
        }

        [Fact]
        public void RequestsOlderThanADayArePurged()
        {
            TestDb.Execute(AldaRoDb.Name, "insert into t_update_b (u_id, u_path, u_mode, u_date) values (21, 'old.dll', 10, localtimestamp - interval '2 day'), (22, 'new.dll', 10, localtimestamp)");

            Serve(MainVar.TypeReq.PutFile);

            Assert.Null(Request(21, "old.dll"));
            Assert.NotNull(Request(22, "new.dll"));
        }

        [Fact]
        public void HeartbeatTellsTheProgramsTheServerIsWorking()
        {
            TestDb.Execute(AldaRoDb.Name, "update t_sysparam set val = '' where paramname = 'UPSERVERSTATE'");
            Assert.False(MainVar.UpServerWorking());
            Config.Instance.WriteStateInterval = 1;

            Program.StartStateWritter();
            try
            {
                for (int i = 0; i < 50 && !MainVar.UpServerWorking(); i++)
                    Thread.Sleep(100);
                Assert.True(MainVar.UpServerWorking());
                Assert.EndsWith("|0", MainVar.GetParamStr("UPSERVERSTATE", false));
            }
            finally
            {
                Program.StopStateWritter();
            }
        }

        [Fact]
        public void WindowKeepsItsSettingsInTheConfigFile()
        {
            Config.Instance.EtalonPath = etalon;
            var form = new MainForm();
            form.Show();
            form.Close();

            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aldaRo.cfg"));
            Assert.Contains("<EtalonPath>" + etalon + "</EtalonPath>", text);
            Assert.DoesNotContain("<Password>ec</Password>", text);
            Config.Reload();
            Assert.Equal(etalon, Config.Instance.EtalonPath);
            Assert.Equal("ec", Config.Instance.Password);
        }
    }
}
