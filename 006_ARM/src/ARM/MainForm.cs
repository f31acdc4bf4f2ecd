/*
 * Shows the backup and maintenance settings from Config.Instance and writes user changes back once
 * the form has loaded. A timer asks IsTimeToRun whether the automatic backup or maintenance is
 * due. RunBackup calls MakeAutoBackup, which writes either a pg_dump file or a zipped SQL script,
 * copies it to the alternate folder, and trims old copies in each folder with RotateBackups. The
 * _execNow flag is shared by the timer, RunBackup and the manual backup button so that runs never
 * overlap. Closing the window stores its position and saves the configuration.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using Npgsql;
using calriVex;

namespace ARM
{
    /// <summary>
    /// Главное окно: резервное копирование БД по расписанию в папку копий (и в дополнительную
    /// папку), обслуживание БД по расписанию, окна выборочного копирования и обслуживания. В
    /// режиме службы окно скрыто и работает только расписание.
    /// </summary>
    public partial class MainForm : KryptonForm
    {
        /// <summary>
        /// Загружена ли форма (до загрузки изменения настроек не сохраняются)
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Выполняется копирование или обслуживание
        /// </summary>
        private bool _execNow;

        public MainForm()
        {
            InitializeComponent();
            // The tray icon reuses the window icon set by InitializeComponent, so this must run
            // after it.
            appNotify.Icon = Icon;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Point.Empty means no position was stored yet, so the designer's start position is
            // kept.
            if (Config.Instance.MainFormLocation != System.Drawing.Point.Empty)
                Location = Config.Instance.MainFormLocation;
            SetLang();

            txtPath.Text = Config.Instance.backupPath;
            txtAltPath.Text = Config.Instance.alternatePath;
            // Stored counts and periods below 1 are raised to 1 before they reach the numeric
            // controls.
            nudCount.Value = Math.Max(1, Config.Instance.backupsCount);
            nudAltCount.Value = Math.Max(1, Config.Instance.altBackupsCount);
            nudPeriod.Value = Math.Max(1, Config.Instance.autoPeriod);
            // -1: the time of the last backup is the time of the next ones.
            if (Config.Instance.minutesBackupTime == -1)
                Config.Instance.minutesBackupTime = Config.Instance.lastAutoBackup.Hour * 60 + Config.Instance.lastAutoBackup.Minute;
            // The time picker shows minutes from midnight as a time of day, for example 150
            // becomes 02:30.
            stmTime.Value = TimeSpan.FromMinutes(Config.Instance.minutesBackupTime);
            dtpLast.Value = Config.Instance.lastAutoBackup;
            chbAutoBackup.Checked = Config.Instance.autoBackup;
            chbPgDump.Checked = Config.Instance.UsePgDumpFromEC;
            chbAutologin.Checked = Config.Instance.autoLogin;
            chbMinimize.Checked = Config.Instance.minimizeOnStart;
            // _loaded becomes true only after every control is filled, so any Settings_Changed
            // call raised by the assignments above returns without writing Config.
            elemEnabled();

            _loaded = true;
            // Scheduling starts only once the settings are shown, so the timer never runs on
            // unloaded values.
            mainTimer.Start();
        }

        private void SetLang()
        {
            string lang = Config.Instance.activeLanguage;
            // Captions come either from MainVar.ToLang with the active language or from
            // CommonResource.
            Text = appNotify.Text = MainVar.ToLang(lang, "Резервне копіювання БД", "Database backup", "Резервное копирование БД");
            lblPath.Text = MainVar.ToLang(lang, "Папка копій", "Backup folder", "Папка копий");
            lblAltPath.Text = MainVar.ToLang(lang, "Додаткова папка", "Alternate folder", "Дополнительная папка");
            lblCount.Text = lblAltCount.Text = MainVar.ToLang(lang, "Зберігати копій", "Copies kept", "Хранить копий");
            chbAutoBackup.Text = MainVar.ToLang(lang, "Автоматичне копіювання", "Automatic backup", "Автоматическое копирование");
            lblPeriod.Text = CommonResource.cbPeriod + " (" + CommonResource.lblBackupDays + ")";
            lblTime.Text = CommonResource.lblTime;
            lblLast.Text = MainVar.ToLang(lang, "Остання копія", "Last backup", "Последняя копия");
            chbPgDump.Text = "pg_dump";
            chbAutologin.Text = CommonResource.chbBackupAutologin;
            chbMinimize.Text = CommonResource.chbBackupMinimizeOnStart;
            btnBackupNow.Text = MainVar.ToLang(lang, "Копіювати зараз", "Back up now", "Копировать сейчас");
            btnCustomBackup.Text = CommonResource.cCustomBackup + "...";
            btnServDB.Text = CommonResource.txtServForm + "...";
            btnServDBManual.Text = CommonResource.txtServForm + " (" + CommonResource.cManualR + ")...";
            mnOpen.Text = MainVar.ToLang(lang, "Відкрити", "Open", "Открыть");
            mnExit.Text = CommonResource.cExit;
        }

        /// <summary>
        /// Вход в БД: авторизация пользователя (автоматически по настройкам, если autoLogin) и
        /// подключение MainVar.localDM
        /// </summary>
        public static bool ConnectToDB()
        {
            // -1 is passed as the timeout when automatic login is off.
            int timeOut = Config.Instance.autoLogin ? Config.Instance.autoLoginTimeout : -1;
            // A non-zero result from Pwd.CheckPwd is treated as a failed login, and no connection
            // is attempted.
            if (Pwd.CheckPwd(CommonResource.cUserIdent, "", true, 5, true, timeOut, null, null) != 0)
                return false;
            // MainVar.localDM is assigned before Connect, so if Connect throws the new DM object
            // stays in MainVar.localDM while false is returned.
            try
            {
                MainVar.localDM = new DM();
                MainVar.localDM.Connect(null);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Распаковка архива в его папку (все файлы, если fileName пуст)
        /// </summary>
        public static void UnzipArchive(string zipFile, string fileName)
        {
            // Files are extracted next to the archive, and fileName is passed to ExtractZip as its
            // filter.
            var directory = Path.GetDirectoryName(zipFile);
            try
            {
                (new ICSharpCode.SharpZipLib.Zip.FastZip()).ExtractZip(zipFile, directory, fileName);
            }
            catch
            {
                // If extraction fails, a partly written target file is removed. Every error is
                // swallowed, so the caller cannot tell success from failure.
                if (!string.IsNullOrEmpty(fileName) && File.Exists(Path.Combine(directory, fileName)))
                {
                    try
                    {
                        File.Delete(Path.Combine(directory, fileName));
                    }
                    catch { }
                }
            }
        }

        #region Расписание

        /// <summary>
        /// Пора ли выполнять задание с периодом periodDays (в сутках) во время minutes (минуты от
        /// полуночи): в окне AutoBackupMinutesWindow минут после этого времени, а при OutProcessing
        /// пропущенное задание выполняется сразу.
        /// </summary>
        internal static bool IsTimeToRun(DateTime last, int periodDays, int minutes, DateTime now)
        {
            // With window 30, last Mon 02:10, period 1 and minutes 120, now Tue 01:50 gives slot
            // Mon 02:00 and is not in its window, so the result is false. Now Tue 02:05 gives slot
            // Tue 02:00, which is within 30 minutes, so the result is true.
            int window = Config.Instance.AutoBackupMinutesWindow;
            // A negative time means the schedule follows the time of day of the last run.
            if (minutes < 0)
                minutes = last.Hour * 60 + last.Minute;
            // A run late in its window must not push the next one out of its window.
            if (now < last.AddDays(periodDays).AddMinutes(-window))
                return false;
            // slot is the latest scheduled time not later than now: if today's time is still
            // ahead, yesterday's is used.
            DateTime slot = now.Date.AddMinutes(minutes);
            if (slot > now)
                slot = slot.AddDays(-1);
            if (now <= slot.AddMinutes(window))
                return true;
            // Catch-up happens only when OutProcessing is non-zero and the run is overdue by more
            // than the window.
            return Config.Instance.OutProcessing != 0 && now > last.AddDays(periodDays).AddMinutes(window);
        }

        private void mainTimer_Tick(object sender, EventArgs e)
        {
            // Ticks arriving during a run are dropped rather than queued.
            if (_execNow)
                return;
            DateTime now = DateTime.Now;
            // Backup is checked before maintenance, and both can run in the same tick one after
            // the other.
            if (Config.Instance.autoBackup && IsTimeToRun(Config.Instance.lastAutoBackup, Config.Instance.autoPeriod, Config.Instance.minutesBackupTime, now))
                RunBackup();
            if (Config.Instance.autoServ && IsTimeToRun(Config.Instance.lastAutoServ, Config.Instance.autoPeriodServ, Config.Instance.minutesServTime, now))
            {
                _execNow = true;
                try
                {
                    AutoServ(MainVar.localDM);
                }
                finally
                {
                    _execNow = false;
                }
                // This line is reached only if AutoServ returns normally. An exception leaves
                // lastAutoServ unchanged, so later ticks check again.
                Config.Instance.lastAutoServ = DateTime.Now;
                Config.Instance.Save();
            }
        }

        /// <summary>
        /// Резервная копия по настройкам с записью времени последней копии
        /// </summary>
        private void RunBackup()
        {
            _execNow = true;
            Cursor = Cursors.WaitCursor;
            Program.Logger.ToLog(CommonResource.cBackuping);
            lblState.Text = CommonResource.cBackuping;
            // The window is repainted so the state text shows before the backup blocks the UI
            // thread.
            Update();
            try
            {
                string file = MakeAutoBackup(MainVar.localDM);
                if (file != null)
                {
                    DateTime now = DateTime.Now;
                    // Milliseconds are dropped. On failure lastAutoBackup stays unchanged, so the
                    // schedule still sees the backup as due.
                    Config.Instance.lastAutoBackup = dtpLast.Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                    Config.Instance.Save();
                    lblState.Text = string.Format(CommonResource.cBackupSavingCompleteCorrect, file);
                }
                else
                    lblState.Text = CommonResource.cBackupCopyingError;
                Program.Logger.ToLog(lblState.Text);
            }
            finally
            {
                Cursor = Cursors.Default;
                _execNow = false;
            }
        }

        /// <summary>
        /// Резервная копия БД в папку копий: pg_dump (если UsePgDumpFromEC) или скрипт
        /// DELETE + INSERT всех таблиц sp_backuptables в zip-архиве с файлом _dt (его
        /// восстанавливает MakeBackup). Копия повторяется в дополнительной папке, в каждой папке
        /// остаются последние backupsCount (altBackupsCount) копий. Возвращает имя файла копии или
        /// null при ошибке.
        /// </summary>
        internal static string MakeAutoBackup(DM dm)
        {
            Config cfg = Config.Instance;
            try
            {
                Directory.CreateDirectory(cfg.backupPath);
                // pg_dump is used only when it is enabled and the database type is PG; otherwise
                // the script backup is made.
                bool pgDump = cfg.UsePgDumpFromEC && MainVar.cDB_TYPE == "PG";
                string ext = pgDump ? ".backup" : ".zip";
                string prefix = dm.DBCon.Database + "_";
                // The timestamp format sorts by name in time order, which RotateBackups relies on.
                string name = Path.Combine(cfg.backupPath, prefix + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                // The script branch gets the name without an extension, because MakeScriptBackup
                // produces name + ".zip" itself.
                if (pgDump ? !PgDump(name + ext) : !MakeScriptBackup(dm, name))
                    return null;
                // Old copies are removed only after a new copy succeeds. The pattern counts only
                // this database's files with the same extension.
                RotateBackups(cfg.backupPath, prefix + "*" + ext, cfg.backupsCount);
                if (!string.IsNullOrEmpty(cfg.alternatePath))
                {
                    Directory.CreateDirectory(cfg.alternatePath);
                    // An existing file with the same name in the alternate folder is overwritten.
                    File.Copy(name + ext, Path.Combine(cfg.alternatePath, Path.GetFileName(name + ext)), true);
                    RotateBackups(cfg.alternatePath, prefix + "*" + ext, cfg.altBackupsCount);
                }
                return name + ext;
            }
            catch (Exception ex)
            {
                // Any failure, including one in the alternate folder after the main copy exists,
                // is logged and gives null.
                Program.Logger.ToLog(CommonResource.cBackupCopyingError + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Удаляет старые копии: в папке остаются count последних по имени (в имени время копии)
        /// </summary>
        internal static void RotateBackups(string folder, string pattern, int count)
        {
            // At least one copy is always kept. With count 3 and five matching files, the two with
            // the lowest names are deleted.
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles(pattern).OrderByDescending(f => f.Name).Skip(Math.Max(1, count)))
                file.Delete();
        }

        /// <summary>
        /// Копия всех таблиц sp_backuptables в виде скрипта (как в MakeBackup, без периода)
        /// </summary>
        internal static bool MakeScriptBackup(DM dm, string fileName)
        {
            // The list of tables in sortnum order drives both the DELETE and the INSERT parts of
            // the script.
            DataTable tables = dm.ExecQryNE("SELECT * FROM sp_backuptables ORDER BY sortnum");
            if (tables == null)
                return false;
            // _dt is written into the folder of the backup file. It holds the period from
            // DateTime.MinValue to today and the DB_VERSION parameter.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(fileName), "_dt"), string.Format("{0}|{1}|{2}\r\n",
                DateTime.MinValue.ToString("dd.MM.yyyy"), DateTime.Today.ToString("dd.MM.yyyy"), dm.GetParamStr("DB_VERSION")));
            // The script is written in code page 1251.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding(1251)))
            {
                // DELETEs are written in reverse sortnum order and INSERTs in sortnum order, so a
                // table listed earlier is emptied last and filled first.
                for (int i = tables.Rows.Count - 1; i > -1; i--)
                    sw.Write(string.Format("DELETE FROM {0};\r\n", tables.Rows[i]["tablename"]));
                foreach (DataRow table in tables.Rows)
                {
                    string tblName = table["tablename"].ToString();
                    DataTable data = dm.ExecQryNE("SELECT * FROM " + tblName);
                    // A table that cannot be read aborts the backup. MakeAutoBackup catches the
                    // exception and returns null.
                    if (data == null)
                        throw new DataException(CommonResource.cBackupSelectDataError + ": " + tblName);
                    foreach (DataRow row in data.Rows)
                        sw.WriteLine(MakeBackup.MakeInsertSQL(data, row, tblName));
                }
            }
            MakeBackup.Zip(fileName);
            // Success is judged only by whether the zip file exists after MakeBackup.Zip.
            return File.Exists(fileName + ".zip");
        }

        /// <summary>
        /// pg_dump БД подключения в файл (формат custom): pg_dump из папки программы, иначе из PATH
        /// </summary>
        internal static bool PgDump(string file)
        {
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder(MainVar.ConStr);
            // pg_dump.exe, then pg_dump, is looked for in the folder of the assembly that holds
            // Config. If neither exists, the bare name is resolved through PATH.
            string exe = new[] { "pg_dump.exe", "pg_dump" }.Select(f => Path.Combine(Path.GetDirectoryName(typeof(Config).Assembly.Location), f)).FirstOrDefault(File.Exists) ?? "pg_dump";
            // -F c writes the custom archive format, and the connection parameters are taken from
            // MainVar.ConStr.
            ProcessStartInfo psi = new ProcessStartInfo(exe, string.Format("-h \"{0}\" -p {1} -U \"{2}\" -F c -f \"{3}\" \"{4}\"", csb.Host, csb.Port, csb.Username, file, csb.Database))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            // The password reaches pg_dump through the PGPASSWORD environment variable instead of
            // the command line.
            psi.EnvironmentVariables["PGPASSWORD"] = csb.Password;
            using (Process p = Process.Start(psi))
            {
                // Standard error is read to the end before WaitForExit, so a full error pipe
                // cannot block the child process.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    Program.Logger.ToLog("pg_dump: " + err);
                return p.ExitCode == 0;
            }
        }

        /// <summary>
        /// Обслуживание БД по настройкам окна обслуживания (ANALYZE, VACUUM, REINDEX)
        /// </summary>
        internal static void AutoServ(DM dm)
        {
            // The maintenance form's execute handler runs with its saved settings without the form
            // being shown, and the form is disposed afterwards.
            using (ServiceDB serv = new ServiceDB(dm))
                serv.btnExec_Click(null, null);
        }
        #endregion

        #region Обработчики
        private void Settings_Changed(object sender, EventArgs e)
        {
            // The enabled state is updated even before load, while Config is written only after
            // load.
            elemEnabled();
            if (!_loaded)
                return;
            Config.Instance.backupPath = txtPath.Text.Trim();
            Config.Instance.alternatePath = txtAltPath.Text.Trim();
            Config.Instance.backupsCount = (int)nudCount.Value;
            Config.Instance.altBackupsCount = (int)nudAltCount.Value;
            Config.Instance.autoPeriod = (int)nudPeriod.Value;
            // Whole minutes from midnight are stored.
            Config.Instance.minutesBackupTime = (int)stmTime.Value.TotalMinutes;
            Config.Instance.autoBackup = chbAutoBackup.Checked;
            Config.Instance.UsePgDumpFromEC = chbPgDump.Checked;
            Config.Instance.autoLogin = chbAutologin.Checked;
            Config.Instance.minimizeOnStart = chbMinimize.Checked;
        }

        private void elemEnabled()
        {
            // Period and time are editable only while automatic backup is checked.
            lblPeriod.Enabled = nudPeriod.Enabled = lblTime.Enabled = stmTime.Enabled = chbAutoBackup.Checked;
        }

        private void btnSelectDir_Click(object sender, EventArgs e)
        {
            // Both browse buttons share this handler, and the sender decides which path box is
            // filled.
            KryptonTextBox txt = sender == btnSelectAltDir ? txtAltPath : txtPath;
            folderBrowserDialog.SelectedPath = txt.Text;
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                txt.Text = folderBrowserDialog.SelectedPath;
        }

        private void btnBackupNow_Click(object sender, EventArgs e)
        {
            // A manual backup is refused while a scheduled run is in progress.
            if (_execNow)
            {
                MessageBox.Show(CommonResource.cBackupingIsInProgress, CommonResource.cOperationUnavailable);
                return;
            }
            RunBackup();
        }

        private void btnCustomBackup_Click(object sender, EventArgs e)
        {
            using (MakeBackup form = new MakeBackup(MainVar.localDM))
                form.ShowDialog(this);
        }

        private void btnServDB_Click(object sender, EventArgs e)
        {
            using (ServiceDB form = new ServiceDB(MainVar.localDM))
                form.ShowDialog(this);
        }

        private void btnServDBManual_Click(object sender, EventArgs e)
        {
            using (ServiceDBManual form = new ServiceDBManual(MainVar.localDM))
                form.ShowDialog(this);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // In service mode or with minimizeOnStart the window is hidden, while the timer keeps
            // running.
            if (Config.Instance.minimizeOnStart || MainVar.isService)
                Hide();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Свернутое окно остается только значком в трее
            if (WindowState == FormWindowState.Minimized)
                Hide();
        }

        private void mnOpen_Click(object sender, EventArgs e)
        {
            Show();
            // The state is restored after Show, because the window may have been hidden while
            // minimized.
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void mnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Program.Logger.ToLog(CommonResource.cExit);
            // The tray icon is hidden before exit so it does not linger in the tray.
            appNotify.Visible = false;
            // A minimized window reports an off-screen position, so in that case the position is
            // not stored.
            if (WindowState != FormWindowState.Minimized)
                Config.Instance.MainFormLocation = Location;
            Config.Instance.Save();
        }
        #endregion
    }
}
