/*
 * Provides a form for database maintenance on demand or by schedule: it runs ANALYZE, VACUUM and
 * REINDEX through the DM data manager and offers archive-database and partition tools. Load sets
 * up the controls from Config.Instance and the database, and the checkbox and picker handlers
 * write choices back to Config. btnExec_Click guards against re-entry and calls ServDB, which runs
 * the selected steps in a fixed order. When ServDB reports success, UpdateState writes a
 * pipe-separated status record into t_sysparam. Messages go to Program.Logger, and message boxes
 * are shown only when the program is neither running as a service nor auto-run.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Text;
using calriVex;

namespace ARM
{
    public partial class ServiceDB : KryptonForm
    {
        DataSet ds = new DataSet();

        DM dm;

        StreamWriter sw;
        public StreamReader sr;
        StringBuilder currStr = new StringBuilder();
        /// <summary>
        /// Created in ServiceDB_Load with this window's handle, so AddToLog depends on the form
        /// having loaded first.
        /// </summary>
        ecLogger logger;

        /// <summary>
        /// Re-entry guard for btnExec_Click; it is set before the maintenance run and cleared in a
        /// finally block, so a failed run does not leave the form locked.
        /// </summary>
        private bool _execNow = false;

        public ServiceDB(DM dm)
        {
            this.dm = dm;
            InitializeComponent();

            // The progress panel is brought in front of the other controls once and then stays
            // hidden; btnExec_Click only toggles its visibility during a run.
            this.pMessage.BringToFront();
            this.pMessage.Visible = false;
        }

        private void ServiceDB_Load(object sender, EventArgs e)
        {
            logger = new ecLogger(MsgType.TRACE, this.Handle);
            SetLang();

            MainVar.UseArcBaseManual = (dm.GetParamStr("CAN_USE_ARC_BASE") == "1");
            MainVar.ExistsArcBase = false;
            // The archive group appears only on PostgreSQL ("PG") and only when an archive base
            // exists or the CAN_USE_ARC_BASE parameter is "1".
            if (MainVar.cDB_TYPE == "PG" && (MainVar.ExistsArcBase || MainVar.UseArcBaseManual))
            {
                gbArc.Visible = true;

                if (MainVar.ExistsArcBase)
                {
                    btCreateArcDB.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Оновити архівну БД", "Update archive DB", "Обновить архивную БД");
                    string sDt = MainVar.GetLastArcDate(dm);
                    DateTime distribDate;
                    try
                    {
                        // The label gets the last archive date only when it parses with
                        // MainVar.cDT; otherwise the label is hidden rather than showing a partial
                        // text.
                        if (DateTime.TryParseExact(sDt, MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out distribDate))
                            lDtArc.Text += " " + distribDate.ToString(MainVar.cDT);
                        else
                            lDtArc.Visible = false;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    bool isTest = false;
                    string s = dm.GetString("select version()");
                    string minVersion = "12";
                    // Takes the second word of the server's version() text and trims spaces and
                    // commas. For example, "PostgreSQL 13.4, compiled..." yields "13.4", which is
                    // compared with "12.0". A non-negative result enables the button. An empty
                    // string or another prefix leaves isTest false.
                    if (s != "" && s.StartsWith("PostgreSQL ") && s.Split().Length > 1)
                        isTest = (MainVar.CompareVersion(s.Split()[1].Trim(' ', ','), minVersion + ".0") >= 0);
                    if (!isTest)
                    {
                        btCreateArcDB.Enabled = false;
                        lDtArc.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Потрібна версія PostgreSQL >= " + minVersion, "Requires PostgreSQL version >= " + minVersion, "Требуется версия PostgreSQL >= " + minVersion);
                        lDtArc.ForeColor = Color.Red;
                    }
                    else
                        lDtArc.Visible = false;
                }
            }
            else
            {
                gbArc.Visible = false;
                // Shrinks the form to take up the space of the hidden archive group.
                this.Height = 270;
            }

            gbPartition.Visible = false;
            // The presence of the d_gr_future table in the public schema is taken as the sign that
            // partitions exist; it is stored in MainVar.ExistsMonthPartition and chooses the
            // "Create" or "Update" caption.
            bool b = MainVar.ExistsMonthPartition = dm.IsTableExists("d_gr_future", "public");
            btCreatePartition.Text = (!b ? MainVar.ToLang(Config.Instance.activeLanguage, "Створити партиції в БД", "Create partitions in DB", "Создать партиции в БД") :
                MainVar.ToLang(Config.Instance.activeLanguage, "Оновити партиції в БД", "Update partitions in DB", "Обновить партиции в БД"));

            nudPeriod.Value = Config.Instance.autoPeriodServ;
            dtpLastServ.Value = Config.Instance.lastAutoServ;
            dtpLastServ.CalendarTodayDate = DateTime.Today;
            // A stored value of -1 means no service time has been set, so one is derived from the
            // last automatic run and saved. For example, a last run at 14:25 gives 14*60+25 = 865
            // minutes.
            if (Config.Instance.minutesServTime == -1)
            { 
                Config.Instance.minutesServTime = Config.Instance.lastAutoServ.Hour * 60 + Config.Instance.lastAutoServ.Minute;
                Config.Instance.Save();
            }
            // Turns the minute count into a TimeSpan for the time picker, so 865 shows as 14:25;
            // stmServTime_ValueChanged turns it back into minutes.
            stmServTime.Value = DateTime.MinValue.AddMinutes(Config.Instance.minutesServTime) - DateTime.MinValue;

            cbAutomatic.Checked = Config.Instance.autoServ;
            cbReindex.Checked = Config.Instance.backupReindex;
            cbVacuum.Checked = Config.Instance.backupVacuum;
            cbAnalyze.Checked = Config.Instance.backupAnalyze;

            // The schedule controls follow the automatic checkbox from the start, not only after
            // the first click.
            elemEnabled(cbAutomatic.Checked);
        }

        private void ServiceDB_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Установить язык формы
        /// </summary>
        private void SetLang()
        {
            this.Text = Properties.CommonResource.txtServForm;
            cbAutomatic.Text = Properties.CommonResource.chbServAutomatic;
            lblPeriod.Text = Properties.CommonResource.lblServPeriod + " (" + Properties.CommonResource.lblBackupDays + ")";
            lblBackupTime.Text = Properties.CommonResource.lblServTime;
            lblLastBackup.Text = Properties.CommonResource.lblLastServ;

            gbVacuum.Values.Heading = Properties.CommonResource.txtObjTypeOper;
            cbReindex.Text = Properties.CommonResource.cbReindex;
            cbVacuum.Text = Properties.CommonResource.cbVacuum;
            cbAnalyze.Text = "ANALYZE";

            lbMessage.Text = Properties.CommonResource.lbMessage + "...";
            btnExec.Text = Properties.CommonResource.cExec1;

            lDtArc.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Дата розподілу архівної та основної БД", "Distribution date of archive and main database", "Дата распределения архивной и основной БД");
            btCreateArcDB.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Створити архівну БД", "Create arc database", "Создать архивную БД");

            gbPartition.Values.Heading = MainVar.ToLang(Config.Instance.activeLanguage, "Робота з партиціями", "Working with partitions", "Работа с партициями");
        }

        private void AddToLog(string str)
        {
            logger.ToLog(str);
        }

        /// <summary>
        /// Internal so that code outside the form can start maintenance as well; in service mode
        /// every message box is skipped and only the logger is used.
        /// </summary>
        internal void btnExec_Click(object sender, EventArgs e)
        {
            if (_execNow)
            {
                if (!MainVar.isService)
                    MessageBox.Show(Properties.CommonResource.cBackupingIsInProgress, Properties.CommonResource.cOperationUnavailable);
                Program.Logger.ToLog(Properties.CommonResource.cBackupingIsInProgress);
                return;
            }

            Program.Logger.ToLog(Properties.CommonResource.logRun + " Services DB");

            _execNow = true;
            if (!MainVar.isService)
            {
                pMessage.Visible = true;
                // Forces a repaint so the panel shows before the long synchronous database
                // commands block the UI thread.
                this.Update();
            }
            try
            {
                bool f = ServDB();
                if (f)
                {
                    // The run time is recorded in t_sysparam only on success, with now=true so the
                    // stored last-run date equals the current database time.
                    UpdateState(true);
                    Program.Logger.ToLog(Properties.CommonResource.txtServFormOk);
                    if (!MainVar.isService && !Config.Instance.autoRun)
                    {
                        MessageBox.Show(Properties.CommonResource.txtServFormOk, Properties.CommonResource.cInformation);
                    }
                }
                else
                {
                    Program.Logger.ToLog(Properties.CommonResource.txtServFormErr);
                    if (!MainVar.isService && !Config.Instance.autoRun)
                    {
                        MessageBox.Show(Properties.CommonResource.txtServFormErr, Properties.CommonResource.cError);
                    }
                }
            }
            finally
            {
                _execNow = false;
                pMessage.Visible = false;
            }
        }

        /// <summary>
        /// Runs ANALYZE first, then VACUUM, then REINDEX, each only if enabled in Config. The
        /// returned flag is the result of the last step that ran, or the combined VACUUM and
        /// REINDEX result when both are enabled. The ANALYZE result therefore counts only when
        /// neither of the other steps is selected, and false comes back when nothing is selected.
        /// </summary>
        private bool ServDB()
        {
            bool f = false;
            bool g = true;

                if (Config.Instance.backupAnalyze) // аналайз обязательно до вакуум!
                {
                    f = doAnalyze();
                }
                if (Config.Instance.backupVacuum && Config.Instance.backupReindex)
                {
                    // Both steps run even if the vacuum fails, and the non-short-circuit &
                    // combines their results.
                    bool t = doVacuum();
                    g = doReindex();

                    f = t & g;
                }
                else
                {
                    if (Config.Instance.backupVacuum)
                        f = doVacuum();

                    if (Config.Instance.backupReindex)
                        f = doReindex();
                }
            return f;
        }

        /// <summary>
        /// Rebuilds a fixed list of primary-key and date indexes one at a time. A false result from
        /// ExecCommandNE marks failure and moves on to the next index. After an exception, an
        /// interactive session shows the error and stops the loop. In service or auto-run mode the
        /// loop continues, and that exception alone does not change the returned flag.
        /// </summary>
        private bool doReindex()
        {
            bool f = true;

            Program.Logger.ToLog("Start REINDEX INDEX");
            string[] indexList = new string[] { "pk_ms_archive", "pk_ms_archivedata", "pk_d_autoread", "idx_d_autoread", "pk_d_gr", "idx_d_gr_dt", "pk_d_gr30", "idx_d_gr30_dt", "pk_d_jurnal", "idx_d_jurnal", "idx_d_log_dt", "idx_d_log_idsession", "pk_d_quality", "idx_d_quality", "pk_d_report", "idx_d_report", "pk_t_script_res", "idx_t_script_result_sdt" };
            foreach (string index in indexList)
            {
                string quey_reindex = string.Format("REINDEX INDEX {0};", index);
                try
                {
                    Program.Logger.ToLog("    start " + quey_reindex);
                    if (dm.ExecCommandNE(quey_reindex))
                        Program.Logger.ToLog("   + " + quey_reindex);
                    else
                    {
                        Program.Logger.ToLog("   !Error " + quey_reindex);
                        f = false;
                    }
                }
                catch (Exception ex)
                {
                    Program.Logger.ToLog("   !Error " + quey_reindex + " : " + ex);

                    if (!MainVar.isService && !Config.Instance.autoRun)
                    {
                        MessageBox.Show(Properties.CommonResource.cError + " " + quey_reindex + " : " + ex, Properties.CommonResource.cError);
                        f = false;
                        break;
                    }
                }
            }

            return f;
        }

        /// <summary>
        /// Runs VACUUM FULL ANALYZE and returns true only when the command reports success; an
        /// exception is logged and, interactively, shown.
        /// </summary>
        private bool doVacuumFull()
        {
            bool f = false;
            try
            {
                Program.Logger.ToLog("Start VACUUM FULL ANALYZE");
                if (dm.ExecCommandNE("VACUUM FULL ANALYZE;"))
                {
                    Program.Logger.ToLog("   Successful implementation VACUUM FULL ANALYZE");
                    f = true;
                }
            }
            catch (Exception ex)
            {
                Program.Logger.ToLog("   !Error VACUUM FULL ANALYZE: " + ex);

                if (!MainVar.isService && !Config.Instance.autoRun)
                {
                    MessageBox.Show(Properties.CommonResource.cError + " VACUUM FULL ANALYZE: " + ex, Properties.CommonResource.cError);
                    f = false;
                }
            }

            return f;
        }
        /// <summary>
        /// Returns true only when ANALYZE reports success; an exception is swallowed without
        /// logging and gives false.
        /// </summary>
        private bool doAnalyze()
        {
            bool f = false;
            try
            {
                Program.Logger.ToLog("Start ANALYZE");
                if (dm.ExecCommandNE("ANALYZE;"))
                {
                    Program.Logger.ToLog("   Successful implementation ANALYZE");
                    f = true;
                }
            }
            catch (Exception)
            {
            }

            return f;
        }
        private bool doVacuum()
        {
            bool f = false;
            try
            {
                Program.Logger.ToLog("Start VACUUM ANALYZE");
                string cmd = "VACUUM (ANALYZE);";
                // On server version 12 or later the SKIP_LOCKED option is added, so PostgreSQL
                // skips tables it cannot lock at once instead of waiting for them.
                if (MainVar.SUBD_VERS >= 12)
                    cmd = "VACUUM (ANALYZE, SKIP_LOCKED);";
                if (dm.ExecCommandNE(cmd))
                {
                    Program.Logger.ToLog("   Successful implementation VACUUM ANALYZE");
                    f = true;
                }
            }
            catch (Exception ex)
            {
                f = false;
                Program.Logger.ToLog("   !Error VACUUM ANALYZE: " + ex);

                if (!MainVar.isService && !Config.Instance.autoRun)
                {
                    MessageBox.Show(Properties.CommonResource.cError + " VACUUM ANALYZE: " + ex, Properties.CommonResource.cError);
                }
            }

            return f;
        }

        private void mainTimer_Tick(object sender, EventArgs e)
        {
        }

        private void stmServTime_ValueChanged(object sender, EventArgs e)
        {
            // Stores the picker's time of day as whole minutes since midnight and saves the config
            // at once.
            Config.Instance.minutesServTime = (int)stmServTime.Value.TotalMinutes;
            Config.Instance.Save();
        }

        private void nudPeriod_ValueChanged(object sender, EventArgs e)
        {
            Config.Instance.autoPeriodServ = (int)nudPeriod.Value;
            Config.Instance.Save();
        }

        private void cbAutomatic_CheckedChanged(object sender, EventArgs e)
        {
            // Only the in-memory config changes here; this handler does not call Save.
            Config.Instance.autoServ = cbAutomatic.Checked;
            elemEnabled(cbAutomatic.Checked);
        }

        private void elemEnabled(bool isEn)
        {
            lblPeriod.Enabled = lblBackupTime.Enabled = nudPeriod.Enabled = stmServTime.Enabled = lblLastBackup.Enabled = isEn;
        }

        private void cbReindex_CheckedChanged(object sender, EventArgs e)
        {
            // Like the other operation checkboxes, this updates Config.Instance without saving it;
            // ServDB reads the value at run time.
            Config.Instance.backupReindex = cbReindex.Checked;
        }

        private void cbVacuum_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.backupVacuum = cbVacuum.Checked;
        }

        private void cbVacuumFull_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void cbAnalyze_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.backupAnalyze = cbAnalyze.Checked;
        }

        /// <summary>
        /// Writes the SERVDBSTATE record as "runTime|autoFlag|productVersion|lastDate", with both
        /// dates formatted by MainVar.cDTime. When now is false, lastDate is read back from the
        /// fourth field of the existing record. If there are fewer than four fields or that field
        /// fails to parse, the value falls back to Config.Instance.lastAutoServ.
        /// </summary>
        private void UpdateState(bool now)
        {
            string queryParam = "SERVDBSTATE"; // ключ в базе параметров
            DateTime curDate = dm.GetDBDateTime();
            DateTime lastDate = curDate;

            DataTable dt = dm.ExecQryNE("SELECT * FROM t_sysparam WHERE paramname = '{0}'", queryParam);
            bool execUpdate;
            // A null or failed query result counts as no existing row, so an INSERT is built
            // instead of an UPDATE.
            try { execUpdate = dt.Rows.Count > 0; }
            catch (Exception) { execUpdate = false; }
            
            if (!now)
            {
                // Empty fields are dropped by the split, so a record such as "a||b|c" has only
                // three parts and takes the fallback date.
                string[] sarr = (execUpdate ? dt.Rows[0]["val"].ToString() : string.Empty).Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (sarr.Length < 4 || !DateTime.TryParseExact(sarr[3], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out lastDate))
                    lastDate = Config.Instance.lastAutoServ;
            }

            string valueParam = string.Format("{0}|{1}|{2}|{3}", curDate.ToString(MainVar.cDTime), Config.Instance.autoServ ? 1 : 0, Application.ProductVersion, lastDate.ToString(MainVar.cDTime));
            // Both the update and the insert use parameter id 1505; the insert also sets parameter
            // type 15 and an empty description.
            string sql = string.Format(
                (execUpdate ? "UPDATE t_sysparam SET val = '{0}' WHERE paramname = '{1}' AND idparam = 1505" : "INSERT INTO t_sysparam (idparam, paramtype, paramname, val, paramdescr) VALUES (1505, 15, '{1}', '{0}', '')"), 
                valueParam, queryParam
            );
            dm.ExecCommand(sql);
        }

        /// <summary>
        /// Opens the archive-database dialog modally and closes this form after it returns, so the
        /// form reloads its archive state when reopened. Any exception is logged with its message
        /// only.
        /// </summary>
        private void btCreateArcDB_Click(object sender, EventArgs e)
        {
            try
            {
            using (MakeArcBaseF arcForm = new MakeArcBaseF())
                arcForm.ShowDialog();

            this.Close();
            }
            catch (Exception exp) { Program.Logger.ToLog("Create Arc DB exception: " + exp.Message);  }
        }

        /// <summary>
        /// Works like the archive button for the partition dialog: the dialog is shown modally,
        /// this form closes afterwards, and exceptions are only logged.
        /// </summary>
        private void btCreatePartition_Click(object sender, EventArgs e)
        {
            try
            {
                using (MakePartitionF partForm = new MakePartitionF())
                    partForm.ShowDialog();

                this.Close();
            }
            catch (Exception exp) { Program.Logger.ToLog("Create/update partition in DB exception: " + exp.Message); }
        }

    }
}
