using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ARM;
using ICSharpCode.SharpZipLib.Zip;
using Npgsql;
using Tests.Shared;
using Xunit;

namespace CheckUpdate.Tests
{
    public class SetLangTests
    {
        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        readonly string dir = Path.Combine(Path.GetTempPath(), "CheckUpdate.Tests", Guid.NewGuid().ToString("N"));
        static readonly string Cfg = string.Join(Environment.NewLine, "<Config>", "  <name>Київ</name>", "  <activeLanguage>uk</activeLanguage>", "  <activeLanguage>ru</activeLanguage>", "</Config>");

        public SetLangTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
            File.WriteAllText(Path.Combine(dir, "ARM.cfg"), Cfg, Cp1251);
            File.WriteAllText(Path.Combine(dir, "sub", "deeper", "aldaRo.cfg"), Cfg, Cp1251);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), Cfg, Cp1251);
        }

        static void Run(params string[] args)
        {
            typeof(mainF).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void SetsTheFirstLanguageTagOfEveryConfigBelowTheFolder()
        {
            Run("setlang", "en", "'" + dir + "'");

            string expected = Cfg.Replace("<activeLanguage>uk<", "<activeLanguage>en<");
            Assert.Equal(expected, File.ReadAllText(Path.Combine(dir, "ARM.cfg"), Cp1251).TrimEnd());
            Assert.Equal(expected, File.ReadAllText(Path.Combine(dir, "sub", "deeper", "aldaRo.cfg"), Cp1251).TrimEnd());
            Assert.Equal(Cfg, File.ReadAllText(Path.Combine(dir, "notes.txt"), Cp1251));
        }

        [Fact]
        public void TakesOnlyTwoLetterCodes()
        {
            Run("setlang", "eng", dir);

            Assert.Equal(Cfg, File.ReadAllText(Path.Combine(dir, "ARM.cfg"), Cp1251));
        }
    }

    public class UpdaterTests
    {
        const string Db = "ectest_checkupdate";
        readonly string root = Path.Combine(Path.GetTempPath(), "CheckUpdate.Tests", Guid.NewGuid().ToString("N"));

        /// <summary>aldaRo's part: each request is answered with the etalon file, zipped, as hex bytes.</summary>
        static void Serve(string etalon, List<string> asked, CancellationToken stop)
        {
            using (var con = new NpgsqlConnection(TestDb.ConnectionString(Db)))
            {
                con.Open();
                while (!stop.IsCancellationRequested)
                {
                    var requests = new List<Tuple<int, string>>();
                    using (var reader = new NpgsqlCommand("select u_id, u_path from t_update_b where u_mode = 0", con).ExecuteReader())
                        while (reader.Read())
                            requests.Add(Tuple.Create(reader.GetInt32(0), reader.GetString(1)));
                    foreach (var r in requests)
                    {
                        asked.Add(r.Item2);
                        var zipped = new MemoryStream();
                        using (var zip = new ZipOutputStream(zipped))
                        {
                            zip.PutNextEntry(new ZipEntry(Path.GetFileName(r.Item2)));
                            byte[] bytes = File.ReadAllBytes(Path.Combine(etalon, r.Item2));
                            zip.Write(bytes, 0, bytes.Length);
                        }
                        var cmd = new NpgsqlCommand("update t_update_b set u_text = @t, u_mode = 1 where u_id = @i and u_path = @p", con);
                        cmd.Parameters.AddWithValue("t", BitConverter.ToString(zipped.ToArray()));
                        cmd.Parameters.AddWithValue("i", r.Item1);
                        cmd.Parameters.AddWithValue("p", r.Item2);
                        cmd.ExecuteNonQuery();
                    }
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void UpdateBringsTheProgramFolderUpToTheEtalon()
        {
            string cli = Path.Combine(root, "cli") + Path.DirectorySeparatorChar, etalon = Path.Combine(root, "etalon");
            Directory.CreateDirectory(cli);
            Directory.CreateDirectory(Path.Combine(etalon, "sub"));
            File.WriteAllText(cli + "a.dll", "old a");
            File.WriteAllText(cli + "same.dll", "same");
            File.WriteAllText(Path.Combine(etalon, "a.dll"), "etalon a");
            File.WriteAllText(Path.Combine(etalon, "same.dll"), "same");
            File.WriteAllText(Path.Combine(etalon, "sub", "new.dll"), "new file");
            File.WriteAllText(Path.Combine(root, "evil.dll"), "outside");
            File.WriteAllText(cli + "version", "5.2.0");
            File.SetLastAccessTime(cli + "version", new DateTime(2020, 1, 1));

            TestDb.Create(Db);
            TestDb.Execute(Db, "update t_sysparam set val = '1' where paramname = 'UPDATE_ENABLE'");
            TestDb.Execute(Db, "update t_sysparam set val = to_char(localtimestamp, 'DD.MM.YYYY HH24:MI:SS') || '|0|0|1.0|0' where paramname = 'UPSERVERSTATE'");
            foreach (var file in new[] { "a.dll", "same.dll", "sub/new.dll" })
                TestDb.Execute(Db, "insert into t_update (path, sha1, update_mode) values (@p0, @p1, 1)", file, Updater.GetSha1(Path.Combine(etalon, file)));
            TestDb.Execute(Db, "insert into t_update (path, sha1, update_mode) values ('../evil.dll', 'AAAA', 1)");
            foreach (var field in new[] { Tuple.Create("ecPath", cli), Tuple.Create("versionPath", cli + "version") })
                typeof(Updater).GetField(field.Item1, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field.Item2);

            var asked = new List<string>();
            var stop = new CancellationTokenSource();
            var server = new Thread(() => Serve(etalon, asked, stop.Token));
            server.Start();
            // The user answers the question with OK and closes the progress window when it allows.
            var user = new System.Windows.Forms.Timer { Interval = 200 };
            user.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f is ProgressForm && f.Controls.Find("btnClose", true)[0].Enabled)
                        f.Close();
                    else if (!(f is ProgressForm) && f.Modal)
                        f.DialogResult = DialogResult.OK;
            };
            user.Start();
            try
            {
                Updater.Check();
            }
            finally
            {
                user.Stop();
                stop.Cancel();
                server.Join();
            }

            Assert.Equal("etalon a", File.ReadAllText(cli + "a.dll"));
            Assert.Equal("new file", File.ReadAllText(Path.Combine(cli, "sub", "new.dll")));
            Assert.Equal("5.3.0", File.ReadAllText(cli + "version"));
            Assert.Equal(new[] { "a.dll", "sub/new.dll" }, asked.OrderBy(p => p));
            Assert.Equal("outside", File.ReadAllText(Path.Combine(root, "evil.dll")));
        }

        [Fact]
        public void ReplaceKeepsTheProgramFilesWhenADownloadedCopyIsMissing()
        {
            string cli = Path.Combine(root, "cli") + Path.DirectorySeparatorChar, tmp = Path.Combine(root, "tmp") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(cli);
            Directory.CreateDirectory(tmp);
            File.WriteAllText(cli + "a.dll", "old a");
            File.WriteAllText(cli + "b.dll", "old b");
            File.WriteAllText(tmp + "a.dll", "etalon a");
            TestDb.Create(Db);
            var files = (System.Collections.Hashtable)typeof(Updater).GetField("updateFiles", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            files.Clear();
            files.Add(tmp + "a.dll", cli + "a.dll");
            files.Add(tmp + "b.dll", cli + "b.dll");

            try
            {
                Assert.False((bool)typeof(Updater).GetMethod("ReplaceOldFiles", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
                Assert.Equal("old a", File.ReadAllText(cli + "a.dll"));
                Assert.Equal("old b", File.ReadAllText(cli + "b.dll"));
            }
            finally
            {
                // The updater keeps the connection it started with; closed, it connects again to the
                // database that the next test makes anew under the same name.
                ((DM)typeof(Updater).GetField("dm", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Disconnect();
            }
        }
    }
}
