using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using ARM;
using Tests.Shared;
using Xunit;

namespace BaseUpdate.Tests
{
    public class BaseUpdateTests
    {
        static string Param(string db, string name)
        {
            return Convert.ToString(Stage.Scalar(db, "select val from t_sysparam where paramname = '" + name + "'"));
        }

        [Fact]
        public void Window_ChecksCreatesAndUpdatesTheDatabase()
        {
            const string db = "ectest_bu_window";
            TestDb.Drop(db);
            string dir = Stage.Make("window");
            using (var w = new Window(dir))
            {
                w.FillTestServer(db);
                w.Press("btCheck_Click");
                Assert.Contains("Server version: PostgreSQL 15", w.Info);
                Assert.Contains("Database " + db + " does not exist", w.Info);
                Assert.Equal("Create", w.OnUi(() => w.Field<Control>("btUpdate").Text));

                Window.DbLang = "uk";
                w.Press("btUpdate_Click");
                Assert.Contains("Database created", w.Info);
                Assert.Contains("System log: index by session", w.Info);
                Assert.Contains("Database updated", w.Info);
                Assert.DoesNotContain("Error", w.Info);
                Assert.Equal(0, w.Field<int>("exCode"));
            }
            Assert.Equal("5.3.2", Param(db, "DB_VERSION"));
            Assert.Equal("uk", Param(db, "DB_LANG"));
            Assert.Equal("15", Param(db, "SCRIPT_DEEP"));
            Assert.Equal(1L, Stage.Scalar(db, "select count(*) from web_users where login = 'ec'"));
            Assert.Equal("ISO, DMY", Stage.Scalar(db, "show datestyle"));

            // The connection list the login reads, two folders up; the log beside the scripts.
            var schemas = new DataTable("Schemas");
            foreach (string c in new[] { "BS", "Server", "BaseName", "BaseType", "UserName", "Passw", "StorePassw" })
                schemas.Columns.Add(c);
            schemas.ReadXml(Path.Combine(dir, "..", "..", "Schemas.xml"));
            Assert.Equal(db, schemas.Rows[0]["BaseName"]);
            Assert.Equal(TestDb.Password, Cryptor_AES.Dec(schemas.Rows[0]["Passw"].ToString()));
            Assert.Contains("Database updated", File.ReadAllText(Path.Combine(dir, "BaseMaker.log")));
        }

        [Fact]
        public void Window_KeepsItsSettingsWithTheEncryptedPassword()
        {
            string dir = Stage.Make("settings");
            string cfg = Path.Combine(Application.StartupPath, "BaseUpdate.cfg");
            Config saved;
            using (var w = new Window(dir))
            {
                w.FillTestServer("ectest_bu_settings");
                w.OnUi(() => { w.Form.Close(); return 0; });
                Assert.True(w.Closed);
                using (var fs = File.OpenRead(cfg))
                    saved = (Config)new XmlSerializer(typeof(Config)).Deserialize(fs);
            }
            Assert.Equal("ectest_bu_settings", saved.DataBase);
            Assert.Equal(TestDb.Host + ":" + TestDb.Port, saved.Server);
            Assert.NotEqual(TestDb.Password, saved.Password.Trim());
            Assert.Equal(TestDb.Password, Cryptor_AES.Dec(saved.Password).Trim());
        }

        [Fact]
        public void CreateMode_StopsAfterCreatingWithExitCode1()
        {
            const string db = "ectest_bu_create";
            TestDb.Drop(db);
            using (var w = new Window(Stage.Make("create")))
            {
                MForm.isOnlyCreateMode = true;
                w.FillTestServer(db);
                w.Press("btCheck_Click");
                w.Press("btUpdate_Click");
                Assert.True(w.Closed);
                Assert.Equal(1, Environment.ExitCode);
            }
            Assert.Equal("5.3.0", Param(db, "DB_VERSION"));
        }

        [Theory]
        [InlineData("127.0.0.1:55432", "wrong", "password authentication failed")]
        [InlineData("no-such-host.invalid:55432", "ecadmin", "Error! ")]
        public void Window_ReportsAWrongPasswordOrAnUnknownServer(string server, string password, string expected)
        {
            using (var w = new Window(Stage.Make("wrong")))
            {
                w.Fill(server.Replace("55432", TestDb.Port.ToString()), "ectest_bu_none", TestDb.User, password);
                w.Press("btCheck_Click");
                Assert.Contains(expected, w.Info);
                Assert.DoesNotContain("does not exist", w.Info);
                Assert.False(w.OnUi(() => w.Field<Control>("btUpdate").Enabled));
            }
        }

        /// <summary>
        /// The install splitter: function bodies with inner ';' end at VOLATILE;, a body without it
        /// runs when the next body starts, --[USPD] drops the statement after it, COMMIT lines are
        /// dropped, a statement may span lines and the last one needs no ';'.
        /// </summary>
        [Fact]
        public void Create_SplitsTheInstallScriptsIntoStatements()
        {
            const string db = "ectest_bu_split";
            TestDb.Drop(db);
            string dir = Stage.Make("split");
            string pg = Path.Combine(dir, "..", "PostgreSQL");
            File.WriteAllText(Path.Combine(pg, "Install_Base_1.sql"), "CREATE DATABASE \"RalroLor\" WITH ENCODING 'UTF8' TEMPLATE template0;\n");
            File.WriteAllText(Path.Combine(pg, "Install_Base_2.sql"), "CREATE TABLE t_a (id integer, s varchar(20));\n-- a comment; not a statement\n");
            File.WriteAllText(Path.Combine(pg, "Install_Base_3.sql"), "CREATE VIEW v_a AS SELECT id FROM t_a;\n");
            File.WriteAllText(Path.Combine(pg, "Install_Base_4.sql"),
                "CREATE OR REPLACE FUNCTION f_two() RETURNS integer AS $$\nDECLARE\n  x integer;\nBEGIN\n  x := 2;\n  RETURN x;\nEND;\n$$ LANGUAGE plpgsql VOLATILE;\n" +
                "CREATE OR REPLACE FUNCTION f_three() RETURNS integer AS $$\n  SELECT 3;\n$$ LANGUAGE sql STABLE;\n" +
                "CREATE OR REPLACE FUNCTION f_four() RETURNS integer AS $$\nBEGIN\n  RETURN f_three() + 1;\nEND;\n$$ LANGUAGE plpgsql IMMUTABLE;\n");
            File.WriteAllText(Path.Combine(pg, "Install_Base_5.sql"),
                "--[USPD]\nINSERT INTO t_a VALUES (1, 'uspd');\nINSERT INTO t_a VALUES (2, 'kept');\nCOMMIT;\nINSERT INTO t_a\n  VALUES (3, 'two lines');\nINSERT INTO t_a VALUES (4, 'last')\n");
            using (var w = new Window(dir))
            {
                MForm.isOnlyCreateMode = true;
                w.FillTestServer(db);
                w.Press("btCheck_Click");
                w.Press("btUpdate_Click");
                Assert.True(w.Closed);
            }
            Assert.Equal(234, Convert.ToInt32(Stage.Scalar(db, "select f_two() * 100 + f_three() * 10 + f_four()")));
            Assert.Equal("2,3,4", Stage.Scalar(db, "select string_agg(id::text, ',' order by id) from v_a"));
        }

        [Fact]
        public void Create_StopsAtAFailedInstallStatementAndReportsTheFailure()
        {
            const string db = "ectest_bu_createfail";
            TestDb.Drop(db);
            string dir = Stage.Make("createfail");
            string pg = Path.Combine(dir, "..", "PostgreSQL");
            File.WriteAllText(Path.Combine(pg, "Install_Base_1.sql"), "CREATE DATABASE \"RalroLor\" WITH ENCODING 'UTF8' TEMPLATE template0;\n");
            File.WriteAllText(Path.Combine(pg, "Install_Base_2.sql"), "CREATE TABLE t_a (id integer);\nINSERT INTO no_such_table VALUES (1);\nCREATE TABLE t_b (id integer);\n");
            using (var w = new Window(dir))
            {
                MForm.isOnlyCreateMode = true;
                w.FillTestServer(db);
                w.Press("btCheck_Click");
                w.Press("btUpdate_Click");
                Assert.False(w.Closed);
                Assert.Contains("\"no_such_table\" does not exist", w.Info);
                Assert.Contains("Error creating database", w.Info);
                Assert.DoesNotContain("Database created", w.Info);
            }
            Assert.Equal(0L, Stage.Scalar(db, "select count(*) from pg_tables where tablename = 't_b'"));
        }

        static void WriteUpdate(string dir, string text)
        {
            File.WriteAllText(Path.Combine(dir, "update_PG.sql"), text.Replace("\n", "\r\n"));
        }

        /// <summary>
        /// The update splitter: --[USPD] and --[SERVER] drop the statement after them, --[MES] is shown,
        /// a statement runs until the next one starts.
        /// </summary>
        [Fact]
        public void Update_SkipsMarkedBlocksAndShowsMessages()
        {
            const string db = "ectest_bu_upsplit";
            TestDb.Create(db);
            string dir = Stage.Make("upsplit");
            WriteUpdate(dir, "-- [VERSION 5.3.0]\n--[MES] Marked blocks\n--[USPD]\nINSERT INTO t_sysparam (paramname, val) VALUES ('BU_USPD', '1');\nINSERT INTO t_sysparam (paramname, val) VALUES ('BU_KEPT', '1');\n" +
                "--[SERVER]\nINSERT INTO t_sysparam (paramname, val) VALUES ('BU_SERVER', '1');\nUPDATE t_sysparam\n  SET val = '5.3.1' WHERE paramname = 'DB_VERSION';\n");
            using (var w = new Window(dir))
            {
                w.FillTestServer(db);
                w.Press("btCheck_Click");
                w.Press("btUpdate_Click");
               
                Assert.Contains("Marked blocks", w.Info);
                Assert.Contains("Database updated", w.Info);
            }
            Assert.Equal("5.3.1", Param(db, "DB_VERSION"));
            Assert.Equal("1", Param(db, "BU_KEPT"));
            Assert.Equal("", Param(db, "BU_USPD"));
            Assert.Equal("", Param(db, "BU_SERVER"));
        }

        [Fact]
        public void Update_CommitsEachVersionAndReportsAFailedStatement()
        {
            const string db = "ectest_bu_commit";
            TestDb.Create(db);
            string dir = Stage.Make("commit");
            WriteUpdate(dir, "-- [VERSION 5.3.0]\nUPDATE t_sysparam SET val = '5.3.1' WHERE paramname = 'DB_VERSION';\n" +
                "-- [VERSION 5.3.1]\nCREATE TABLE t_bu_second (id integer);\nINSERT INTO no_such_table VALUES (1);\nUPDATE t_sysparam SET val = '5.3.2' WHERE paramname = 'DB_VERSION';\n");
            using (var w = new Window(dir))
            {
                w.FillTestServer(db);
                w.Press("btCheck_Click");
                w.Press("btUpdate_Click");
                Assert.Contains("Current database version: 5.3.1", w.Info);
                Assert.Contains("INSERT INTO no_such_table", w.Info);
                Assert.Contains("Database update error:", w.Info);
                w.Call("btClose_Click", null, EventArgs.Empty);
                Assert.True(w.Closed);
                Assert.Equal(-3, Environment.ExitCode);
            }
            Assert.Equal("5.3.1", Param(db, "DB_VERSION"));
            Assert.Equal(0L, Stage.Scalar(db, "select count(*) from pg_tables where tablename = 't_bu_second'"));
        }

        /// <summary>
        /// The section an update starts at: the first at or above DB_VERSION, compared part by part
        /// as numbers; a fix level (fourth part) beyond the last section runs that section again.
        /// </summary>
        [Fact]
        public void Update_StartsAtTheSectionOfTheDatabaseVersion()
        {
            const string db = "ectest_bu_version";
            TestDb.Create(db);
            string dir = Stage.Make("version");
            const string statement = "UPDATE t_sysparam SET val = val WHERE paramname = 'DB_VERSION';\n";
            WriteUpdate(dir, "-- [VERSION 5.3.0]\n" + statement + "-- [VERSION 5.3.1]\n" + statement + "-- [VERSION 5.10.0]\n" + statement);
            using (var w = new Window(dir))
            {
                w.FillTestServer(db);
                foreach (var c in new[] { Tuple.Create("5.3.0", "5.3.0"), Tuple.Create("5.3.0.7", "5.3.1"), Tuple.Create("5.4.0", "5.10.0"),
                    Tuple.Create("5.10.0.1", "5.10.0"), Tuple.Create("5.10.1", (string)null) })
                {
                    TestDb.Execute(db, "update t_sysparam set val = '" + c.Item1 + "' where paramname = 'DB_VERSION'");
                    w.OnUi(() => { w.Field<Control>("edInfo").Text = ""; return 0; });
                    bool needed = (bool)w.Call("checkUpdateFiles");
                    Assert.Equal(c.Item2 != null, needed);
                    Assert.Contains(c.Item2 == null ? "Database update not needed" : "Update from version " + c.Item2 + "\r\n", w.Info);
                }
                File.Delete(Path.Combine(dir, "update_PG.sql"));
                Assert.False((bool)w.Call("checkUpdateFiles"));
                Assert.Equal(-4, w.Field<int>("exCode"));
                Assert.Contains("update_PG.sql not found", w.Info);
            }
        }

        /// <summary>Statements given no connection run on DBToolKit's shared one, as the class says.</summary>
        [Fact]
        public void SQLQuery_RunsOnTheSharedConnectionWhenGivenNone()
        {
            const string db = "ectest_bu_shared";
            TestDb.Create(db);
            using (var con = new Npgsql.NpgsqlConnection(TestDb.ConnectionString(db)))
            {
                DBToolKit.sqlConn = con;
                try
                {
                    Assert.Equal(1, SQLQuery.ExecNonQuery(null, "INSERT INTO t_sysparam (paramname, val) VALUES ('BU_SHARED', '1')"));
                }
                finally
                {
                    DBToolKit.sqlConn = null;
                }
            }
            Assert.Equal("1", Param(db, "BU_SHARED"));
        }

        /// <summary>
        /// The unattended run of an installer: the program itself with the stored settings updates
        /// the database, imports a report template, sets the database language and exits with 0.
        /// </summary>
        [Fact]
        public void AutoMode_UpdatesWithTheStoredSettingsAndExits()
        {
            const string db = "ectest_bu_auto";
            TestDb.Create(db);
            string dir = Stage.Make("auto", withProgram: true);
            byte[] template = { 0xD0, 0xCF, 0x11, 0xE0, 0x01 };
            File.WriteAllBytes(Path.Combine(dir, "..", "..", "Reports", "bu_test.xls"), template);
            File.AppendAllText(Path.Combine(dir, "update_PG.sql"), "-- [VERSION 5.3.2]\r\nINSERT INTO rt_xls (x_id, x_name, x_ext) VALUES (7, 'Test', 'xls');\r\nIMPORT REPORT(7,'bu_test.xls')\r\nUPDATE t_sysparam SET val = '5.3.3' WHERE paramname = 'DB_VERSION';\r\n");
            var cfg = new Config { Server = TestDb.Host + ":" + TestDb.Port, DataBase = db, UserName = TestDb.User, Password = Cryptor_AES.Enc(TestDb.Password.PadRight(15)) };
            using (var fs = File.Create(Path.Combine(dir, "BaseUpdate.cfg")))
                new XmlSerializer(typeof(Config)).Serialize(fs, cfg);

            var psi = new ProcessStartInfo("mono", "BaseUpdate.exe auto en ru") { WorkingDirectory = dir, UseShellExecute = false };
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(120000));
                Assert.Equal(0, p.ExitCode);
            }
            Assert.Equal("5.3.3", Param(db, "DB_VERSION"));
            Assert.Equal("ru", Param(db, "DB_LANG"));
            Assert.Equal(BitConverter.ToString(template), Stage.Scalar(db, "select x_bytes from rt_xls where x_id = 7"));
            Assert.Contains("Database updated", File.ReadAllText(Path.Combine(dir, "BaseMaker.log")));
        }
    }
}
