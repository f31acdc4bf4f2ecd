using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ARM;
using Tests.Shared;
using Xunit;

namespace calriVex.Tests
{
    public class CalriVexTests
    {
        static readonly string TempDir = Path.Combine(Path.GetTempPath(), "calriVex.Tests");

        static CalriVexTests()
        {
            Program.Logger = new ecLogger(MsgType.TRACE, IntPtr.Zero);
            if (Directory.Exists(TempDir))
                Directory.Delete(TempDir, true);
        }

        static string NewDir()
        {
            string dir = Path.Combine(TempDir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string Rows(DM dm, string query)
        {
            return dm.GetString("select coalesce(string_agg(r::text, ';' order by r::text), '') from (" + query + ") r");
        }

        static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static void PumpUntil(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timeout");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Answers the message boxes the form shows, in turn, and keeps their texts.</summary>
        sealed class Answers : IDisposable
        {
            public readonly List<string> Texts = new List<string>();
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            readonly HashSet<Form> answered = new HashSet<Form>();

            public Answers(Form owner, params DialogResult[] results)
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != owner && f.Visible && !answered.Contains(f)).ToList())
                    {
                        answered.Add(box);
                        Texts.Add(box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string ?? box.Text);
                        box.DialogResult = results[Math.Min(Texts.Count, results.Length) - 1];
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        static MakeBackup ShowMakeBackup(DM dm)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Config.Instance.weAre = true;
            MakeBackup form = new MakeBackup(dm);
            form.Show();
            Application.DoEvents();
            return form;
        }

        // A backup of the data of 1-14.12.2026, with or without the configuration.
        static void BackupPeriod(MakeBackup form, bool conf, string zip)
        {
            Find<CheckBox>(form, "chbConf").Checked = conf;
            Find<CheckBox>(form, "chbData").Checked = true;
            Find<DateTimePicker>(form, "dtBegin").Value = new DateTime(2026, 12, 1);
            Find<DateTimePicker>(form, "dtEnd").Value = new DateTime(2026, 12, 14);
            Find<TextBox>(form, "txtFile").Text = zip;
            Find<Button>(form, "btnBackup").PerformClick();
            PumpUntil(() => File.Exists(zip) && Find<Button>(form, "btnBackup").Enabled);
        }

        static void Restore(MakeBackup form, string zip)
        {
            KryptonLog(form).Text = "";
            form.Recover(zip);
            PumpUntil(() => KryptonLog(form).Text.Contains(ARM.Properties.CommonResource.cBackupRestored) || KryptonLog(form).Text.Contains(ARM.Properties.CommonResource.cBackupRestoreFailed));
        }

        static TextBox KryptonLog(Form form)
        {
            return Find<TextBox>(form, "txtLog");
        }

        [Fact]
        public void CustomBackupOfPeriodRestoresItsRowsIntoEmptiedTables()
        {
            DM dm = TestDb.Create("ectest_calrivex");
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, rcode, dr, h25) select 5, date '2026-12-05', i, i * 0.25, 1, 1, 0 from generate_series(1, 48) i");
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, rcode, dr, h25) values (5, date '2026-11-20', 1, 7, 1, 1, 0)");
            dm.ExecCommand("insert into d_report (idfiders, dt, reptype, repdata) values (5, timestamp '2026-12-05 10:20:30', 2, 'O''Neil; 3,5')");
            string inPeriod = Rows(dm, "select * from d_gr where dt >= date '2026-12-01'") + Rows(dm, "select * from d_report");
            string zip = Path.Combine(NewDir(), "custom.zip");

            using (MakeBackup form = ShowMakeBackup(dm))
            using (new Answers(form, DialogResult.OK))
            {
                BackupPeriod(form, false, zip);

                dm.ExecCommand("delete from d_gr");
                dm.ExecCommand("delete from d_report");
                Restore(form, zip);
            }

            Assert.Equal(inPeriod, Rows(dm, "select * from d_gr") + Rows(dm, "select * from d_report"));
            Assert.Equal(0, dm.GetNumber("select count(*) from d_gr where dt < date '2026-12-01'"));
        }

        [Fact]
        public void BackupOfDataAndConfigurationRestoresATableOfTypeZeroWhole()
        {
            DM dm = TestDb.Create("ectest_calrivex");
            dm.ExecCommand("update sp_backuptables set backuptype = 0 where tablename = 'd_report'");
            dm.ExecCommand("insert into d_report (idfiders, dt, reptype, repdata) values (5, timestamp '2026-12-05 10:00:00', 2, 'in'), (5, timestamp '2026-11-20 10:00:00', 2, 'out')");
            string before = Rows(dm, "select * from d_report");
            string zip = Path.Combine(NewDir(), "whole.zip");

            using (MakeBackup form = ShowMakeBackup(dm))
            using (new Answers(form, DialogResult.OK))
            {
                BackupPeriod(form, true, zip);

                Restore(form, zip);
                Assert.Contains(ARM.Properties.CommonResource.cBackupRestored, KryptonLog(form).Text);
            }
            Assert.Equal(before, Rows(dm, "select * from d_report"));
        }

        [Fact]
        public void ArchiveThatCannotBeFinishedIsNotLeftAsABackup()
        {
            string file = Path.Combine(NewDir(), "nodt");
            File.WriteAllText(file, "DELETE FROM t_fiders;\r\n");
            // Its "_dt" is missing, so the archive cannot be written whole.
            MakeBackup.Zip(file);
            Assert.False(File.Exists(file + ".zip"));
        }

        [Fact]
        public void RestoreOfAnotherDatabaseVersionIsRefusedWhenNotConfirmed()
        {
            DM dm = TestDb.Create("ectest_calrivex");
            dm.ExecCommand("insert into t_fiders (idfiders, namefider) values (9, 'kept')");
            string file = Path.Combine(NewDir(), "other");
            Assert.True(MainForm.MakeScriptBackup(dm, file));
            dm.ExecCommand("delete from t_fiders");
            dm.ExecCommand("update t_sysparam set val = '9.9.9' where paramname = 'DB_VERSION'");

            using (MakeBackup form = ShowMakeBackup(dm))
            using (Answers answers = new Answers(form, DialogResult.Cancel))
            {
                form.Recover(file + ".zip");
                Assert.Single(answers.Texts);
                Assert.Contains("9.9.9", answers.Texts[0]);
                Assert.Contains("5.3.0", answers.Texts[0]);
            }
            Assert.Equal(0, dm.GetNumber("select count(*) from t_fiders"));
        }

        [Fact]
        public void BackupRestoredIntoAFreshDatabaseBringsBackItsUsers()
        {
            string file = Path.Combine(NewDir(), "users");
            Assert.True(MainForm.MakeScriptBackup(TestDb.Create("ectest_calrivex"), file));
            DM dm = TestDb.Create("ectest_calrivex");

            using (MakeBackup form = ShowMakeBackup(dm))
            using (new Answers(form, DialogResult.OK))
            {
                Restore(form, file + ".zip");
                Assert.Contains(ARM.Properties.CommonResource.cBackupRestored, KryptonLog(form).Text);
            }
            Assert.Equal("ec", dm.GetString("select un from web_users where login = 'ec'"));
        }

        [Fact]
        public void MaintenanceRebuildsTheIndexesAndWritesItsState()
        {
            TestDb.Create("ectest_calrivex");
            // The programs work as the role ec.
            MainVar.ConStr = MainVar.ConStr.Replace("User Id=" + TestDb.User + ";Password=" + TestDb.Password, "User Id=ec;Password=ec");
            DM dm = new DM();
            dm.Connect();
            string before = dm.GetString("select relfilenode from pg_class where relname = 'pk_d_gr'");
            Config.Instance.backupAnalyze = Config.Instance.backupVacuum = Config.Instance.backupReindex = true;
            MainVar.isService = true;
            try
            {
                MainForm.AutoServ(dm);
            }
            finally
            {
                MainVar.isService = false;
            }

            Assert.NotEqual(before, dm.GetString("select relfilenode from pg_class where relname = 'pk_d_gr'"));
            Assert.Equal(1, dm.GetNumber("select count(*) from pg_stat_user_tables where relname = 'd_gr' and last_vacuum is not null and last_analyze is not null"));
            string[] state = dm.GetString("select val from t_sysparam where paramname = 'SERVDBSTATE' and idparam = 1505").Split('|');
            Assert.Equal(4, state.Length);
            Assert.Equal(state[0], state[3]);
        }

        [Fact]
        public void ManualReindexOfTheOtherTablesReachesAMixedCaseTable()
        {
            DM dm = TestDb.Create("ectest_calrivex");
            dm.ExecCommand("create table \"MyTab\" (id int primary key)");
            string before = dm.GetString("select relfilenode from pg_class where relname = 'MyTab_pkey'");

            using (ServiceDBManual form = new ServiceDBManual(dm))
            using (new Answers(form, DialogResult.OK))
            {
                form.Show();
                DataGridView grd = Find<DataGridView>(form, "grd");
                grd.Rows[grd.Rows.Count - 1].Cells[2].Value = true;
                Find<Button>(form, "btnExec").PerformClick();
            }

            Assert.NotEqual(before, dm.GetString("select relfilenode from pg_class where relname = 'MyTab_pkey'"));
        }

        [Fact]
        public void ScheduledBackupKeepsTheLastCopiesInEachFolder()
        {
            DM dm = TestDb.Create("ectest_calrivex");
            string main = NewDir(), alt = NewDir();
            foreach (string old in new[] { "2020-01-01", "2020-01-02", "2020-01-03" })
                File.WriteAllText(Path.Combine(main, "ectest_calrivex_" + old + "_00-00-00.zip"), "");
            File.WriteAllText(Path.Combine(main, "other.zip"), "");
            File.WriteAllText(Path.Combine(alt, "ectest_calrivex_2020-01-01_00-00-00.zip"), "");
            Config.Instance.backupPath = main;
            Config.Instance.alternatePath = alt;
            Config.Instance.backupsCount = 2;
            Config.Instance.altBackupsCount = 1;
            Config.Instance.UsePgDumpFromEC = false;

            string file = MainForm.MakeAutoBackup(dm);

            Assert.Equal(new[] { "ectest_calrivex_2020-01-03_00-00-00.zip", Path.GetFileName(file), "other.zip" },
                Directory.GetFiles(main).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(new[] { Path.GetFileName(file) }, Directory.GetFiles(alt).Select(Path.GetFileName));
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(file))
                Assert.Equal(new[] { "_dt", Path.GetFileNameWithoutExtension(file) }, zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n));

            Config.Instance.UsePgDumpFromEC = true;
            string dump = MainForm.MakeAutoBackup(dm);
            Assert.EndsWith(".backup", dump);
            Assert.True(new FileInfo(dump).Length > 0);
            Assert.Equal(3, Directory.GetFiles(main, "*.zip").Length);
        }

        [Fact]
        public void PasswordStaysPlainWhenTheSettingsCannotBeWritten()
        {
            // A folder in the settings file's place makes the save fail.
            string cfg = Path.Combine(Path.GetDirectoryName(typeof(Config).Assembly.Location), "calriVex.cfg");
            Directory.CreateDirectory(cfg);
            try
            {
                Config.Instance.Password = "ec";
                Assert.ThrowsAny<Exception>(() => Config.Instance.Save());
                Assert.Equal("ec", Config.Instance.Password);
            }
            finally
            {
                Directory.Delete(cfg);
            }
        }

        [Fact]
        public void ScheduleRunsInTheWindowAfterItsTimeOrAtOnceWhenMissedAndOutProcessing()
        {
            Config.Instance.AutoBackupMinutesWindow = 30;
            Config.Instance.OutProcessing = 0;
            DateTime last = new DateTime(2026, 12, 10, 19, 40, 0);
            int at1930 = 19 * 60 + 30;

            Assert.True(MainForm.IsTimeToRun(last, 1, at1930, new DateTime(2026, 12, 11, 19, 35, 0)));
            Assert.False(MainForm.IsTimeToRun(last, 1, at1930, new DateTime(2026, 12, 11, 19, 25, 0)));
            Assert.False(MainForm.IsTimeToRun(last, 2, at1930, new DateTime(2026, 12, 11, 19, 35, 0)));
            Assert.False(MainForm.IsTimeToRun(last, 1, at1930, new DateTime(2026, 12, 11, 21, 0, 0)));
            Assert.True(MainForm.IsTimeToRun(last, 1, 23 * 60 + 50, new DateTime(2026, 12, 12, 0, 10, 0)));
            Config.Instance.OutProcessing = 1;
            Assert.True(MainForm.IsTimeToRun(last, 1, at1930, new DateTime(2026, 12, 11, 21, 0, 0)));
        }
    }
}
