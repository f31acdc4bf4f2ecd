/*
 * Runs manual PostgreSQL maintenance chosen in a grid: an optional database-wide ANALYZE, then
 * VACUUM and REINDEX for each selected table row. On load the grid gets one row per fixed table
 * name plus an "other" row, and the catalog is queried for every ordinary public table not in the
 * fixed list. The execute button sets a busy flag, shows a message panel, times ServDB and logs
 * success or failure. ServDB walks the grid rows and expands the "other" row into the queried
 * table list. The VACUUM, REINDEX and ANALYZE helpers share one Stopwatch field, and each restarts
 * it before timing its step.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using calriVex;

namespace ARM
{
    public partial class ServiceDBManual : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        private DM dm;
        public StreamReader sr;
        private ecLogger logger;
        /// <summary>
        /// Tag values for the grid rows, in display order; "other" is a placeholder row, not a
        /// table, and ServDB replaces it with every name in tblNameListOther.
        /// </summary>
        List<string> tblNameList = new List<string>() { "d_gr", "d_gr30", "d_autoread", "d_quality", "d_jurnal", "d_log", "other" };
        /// <summary>
        /// Filled in Load with quote_ident-formatted public table names that are not in
        /// tblNameList; until Load runs it is empty, so the "other" row then does nothing.
        /// </summary>
        List<string> tblNameListOther = new List<string>();
        /// <summary>
        /// Shared per-step timer for doReindex, doAnalyze and doVacuum; btnExec_Click times the
        /// whole run with its own local Stopwatch.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Set while a run is in progress, so a second click logs a notice and returns instead of
        /// starting another run.
        /// </summary>
        private bool _execNow;

        public ServiceDBManual(DM dm)
        {
            this.dm = dm;

            InitializeComponent();
            
            // The panel is brought in front of the other controls and hidden until btnExec_Click
            // shows it for a run.
            pMessage.BringToFront();
            pMessage.Visible = false;
        }

        private void ServiceDBManual_Load(object sender, EventArgs e)
        {
            logger = new ecLogger(MsgType.TRACE, this.Handle);
            SetLang();
            FillGrd();
            // relkind 'r' keeps only ordinary tables, and quote_ident returns each name in double
            // quotes when the name needs quoting.
            var dt = dm.ExecQryNE("SELECT quote_ident(c.relname) FROM   pg_class c JOIN   pg_namespace n ON n.oid = c.relnamespace" +
                                $"\r\n\t\t\t\tWHERE  c.relkind = 'r' AND    n.nspname = 'public' ORDER BY 1");

            // Tables covered by a fixed row are removed here, so checking both that row and
            // "other" does not process them twice.
            tblNameListOther = dt.Rows.Cast<DataRow>().Select(r => r[0].ToString()).Where(s=> !tblNameList.Contains(s)).ToList();
        }

        private void ServiceDBManual_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void SetLang()
        {
            Text = Properties.CommonResource.txtServForm;
            gbSet.Values.Heading = Properties.CommonResource.txtObjTypeOper;
            lbMessage.Text = Properties.CommonResource.lbMessage + "...";
            btnExec.Text = Properties.CommonResource.cExec1;
        }

        private void FillGrd()
        {
            int index = 0;
            string name = "";
            foreach (var tblName in tblNameList)
            {
                // Rows.Add returns the new row's index, which is used below to fill that row.
                index = grd.Rows.Add();
                switch(tblName)
                {
                    case "d_gr"      : name = Properties.CommonResource.tabTGr; break;
                    case "d_gr30"    : name = Properties.CommonResource.tabGr30; break;
                    case "d_autoread": name = Properties.CommonResource.tabAutoread; break;
                    case "d_quality" : name = Properties.CommonResource.tabQualityParams; break;
                    case "d_jurnal"  : name = Properties.CommonResource.tabEventJournal; break;
                    case "d_log"     : name = MainVar.ToLang(Config.Instance.activeLanguage, "Журнал роботи системи", "System log", "Журнал работи системы"); break;
                    default          : name = MainVar.ToLang(Config.Instance.activeLanguage, "Інші...", "Other...", "Остальные..."); break;
                }
                grd.Rows[index].Cells[0].Value = name;
                // The Tag holds the table name that ServDB reads, while the Value shows the
                // translated caption.
                grd.Rows[index].Cells[0].Tag = tblName;
                // Both check columns start as the int 0, meaning unchecked; ServDB treats null and
                // "0" as not selected.
                grd.Rows[index].Cells[1].Value = 0;
                grd.Rows[index].Cells[2].Value = 0;
            }
        }

        private void btnExec_Click(object sender, EventArgs e)
        {
            // In service mode no message box is shown; only the log entry is written.
            if (_execNow)
            {
                if (!MainVar.isService) 
                    MessageBox.Show(Properties.CommonResource.cBackupingIsInProgress, Properties.CommonResource.cOperationUnavailable);
                Program.Logger.ToLog(Properties.CommonResource.cBackupingIsInProgress);
                return;
            }

            Program.Logger.ToLog(Properties.CommonResource.logRun + " Services DB Manual");
            _execNow = true;
            if (!MainVar.isService)
            {
                pMessage.Visible = true;
                // Update repaints the form now, so the message panel is visible before the
                // blocking database work starts on this thread.
                Update();
            }

            Stopwatch sw = new Stopwatch();
            try
            {
                sw.Start();
                if (ServDB())
                {
                    sw.Stop();
                    // The format gives hours, minutes, seconds and milliseconds; for example,
                    // 65.25 seconds prints as 00:01:05.250.
                    string msg = Properties.CommonResource.txtServFormOk + String.Format(Properties.CommonResource.cDuration, sw.Elapsed.ToString(@"hh\:mm\:ss\.fff"));
                    Program.Logger.ToLog(msg);
                    // The message box appears only in interactive mode without autorun, while the
                    // log entry is written in every case.
                    if (!MainVar.isService && !Config.Instance.autoRun) MessageBox.Show(msg, Properties.CommonResource.cInformation);
                }
                else
                {
                    Program.Logger.ToLog(Properties.CommonResource.txtServFormErr);
                    if (!MainVar.isService && !Config.Instance.autoRun) MessageBox.Show(Properties.CommonResource.txtServFormErr, Properties.CommonResource.cError);
                }
            }
            finally
            {
                // The busy flag is cleared and the panel hidden even if ServDB throws, so the
                // button can start a new run.
                _execNow = false;
                pMessage.Visible = false;
            }
        }

        private bool ServDB()
        {
            int error = 0;
            int errorReindex = 0;
            int errorVacuum = 0;

            // A failed ANALYZE counts as an error but does not stop the per-table steps.
            if (cbAnalyze.Checked && !doAnalyze()) error++;
            for (int i = 0; i < grd.Rows.Count; i++)
            {
                string tblName = grd.Rows[i].Cells[0].Tag.ToString();
                // Until the user ticks the cell, its value is the int 0. The "0" check stops that
                // int from being cast to bool, a cast that would throw.
                bool isVacuum = grd.Rows[i].Cells[1].Value != null &&
                                grd.Rows[i].Cells[1].Value.ToString() != "0" &&
                                (bool)grd.Rows[i].Cells[1].Value;
                bool isReindex = grd.Rows[i].Cells[2].Value != null &&
                                grd.Rows[i].Cells[2].Value.ToString() != "0" &&
                                (bool)grd.Rows[i].Cells[2].Value;
                // Отримати інші таблиці
                if (tblName == "other")
                {
                    // For the "other" row each selected operation runs on every table found at
                    // load time, and each failing table adds one to its counter.
                    foreach (var tName in tblNameListOther)
                    {
                        if (isVacuum && !doVacuum(tName)) errorVacuum++;
                        if (isReindex && !doReindex(tName)) errorReindex++;
                    }
                }
                else
                {
                    if (isVacuum && !doVacuum(tblName)) errorVacuum++;
                    if (isReindex && !doReindex(tblName)) errorReindex++;
                }
            }
            // Перевірка результату
            return error == 0 && errorVacuum == 0 && errorReindex == 0;
        }

        // Виконання REINDEX
        private bool doReindex(string tblName)
        {
            bool result=true;
            Program.Logger.ToLog($"Start REINDEX INDEX for {tblName}");
            // Single quotes in the table name are doubled so the name stays one SQL string
            // literal; for example O'Neil becomes 'O''Neil'. The names of the other tables come
            // from quote_ident, so the table's name is compared in that form.
            var indexes = dm.ExecQryNE($"SELECT i.relname " + 
                                        $" FROM pg_index idx JOIN pg_class t ON t.oid = idx.indrelid" +
                                        $"\r\nJOIN pg_class i ON i.oid = idx.indexrelid WHERE quote_ident(t.relname) = '{tblName?.Replace("'", "''")}'")
                            .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
            foreach (var indName in indexes)
            {
                // The executed SQL wraps the name in double quotes and doubles any inner double
                // quote, so a"b becomes "a""b". sIndex is the unquoted form used only in log
                // lines.
                string sql = $"REINDEX INDEX \"{indName.Replace("\"", "\"\"")}\";";
                string sIndex = $"REINDEX INDEX {indName};";
                try
                {
                    Program.Logger.ToLog($"   start {sIndex}");
                    sw.Restart();
                    // A false return marks the table as failed, but the loop goes on to the
                    // remaining indexes.
                    if (dm.ExecCommandNE(sql))
                    {
                        sw.Stop();
                        Program.Logger.ToLog($"    + {sIndex} duration: {sw.Elapsed.ToString(@"hh\:mm\:ss\.fff")}");
                    }
                    else
                    {
                        sw.Stop();
                        Program.Logger.ToLog($"   !Error {sIndex}");
                        result = false;
                    }
                }
                catch (Exception e)
                {
                    sw.Stop();
                    Program.Logger.ToLog($"   !Error {sIndex} : {e}");
                    // In interactive mode the exception is shown, the table is marked as failed
                    // and the remaining indexes are skipped.
                    if (!MainVar.isService && !Config.Instance.autoRun)
                    {
                        MessageBox.Show($"{Properties.CommonResource.cError} {sIndex} : {e}", Properties.CommonResource.cError);
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        private bool doAnalyze()
        {
            // The result starts as false, so both a false return and an exception report failure.
            bool result = false;
            try
            {
                Program.Logger.ToLog($"Start ANALYZE");
                sw.Restart();
                if (dm.ExecCommandNE("ANALYZE;"))
                {
                    sw.Stop();
                    Program.Logger.ToLog($"   Successful implementation ANALYZE, duration: {sw.Elapsed.ToString(@"hh\:mm\:ss\.fff")}");
                    result = true;
                }
            }
            catch (Exception)
            {
                sw.Stop();
            }
            return result;
        }

        private bool doVacuum(string tblName)
        {
            bool result = false;
            try
            {
                Program.Logger.ToLog($"Start VACUUM ANALYZE " + tblName);
                string sSQL = $"VACUUM (VERBOSE, ANALYZE) {tblName};";
                // When MainVar.SUBD_VERS is 12 or more, SKIP_LOCKED makes VACUUM skip relations it
                // cannot lock at once instead of waiting, and VERBOSE is dropped.
                if (MainVar.SUBD_VERS >= 12) sSQL = $"VACUUM (ANALYZE, SKIP_LOCKED) {tblName};";
                sw.Restart();
                // Names from tblNameListOther already carry quote_ident quoting, and each name is
                // inserted into the SQL as given.
                if (dm.ExecCommandNE(sSQL))
                {
                    sw.Stop();
                    Program.Logger.ToLog($"   Successful implementation VACUUM ANALYZE " + tblName + $", duration: {sw.Elapsed.ToString(@"hh\:mm\:ss\.fff")}");
                    result = true;
                }
            }
            catch (Exception e)
            {
                sw.Stop();
                result = false;
                Program.Logger.ToLog($"   !Error VACUUM ANALYZE: {e}");
                // The message box is shown only in interactive mode without autorun, while the log
                // entry above is written in every mode.
                if (!MainVar.isService && !Config.Instance.autoRun)
                {
                    MessageBox.Show($"{Properties.CommonResource.cError} VACUUM ANALYZE: {e}", Properties.CommonResource.cError);
                }
            }
            return result;
        }
        
        private void mainTimer_Tick(object sender, EventArgs e)
        {
        }

        private void stmServTime_ValueChanged(object sender, EventArgs e)
        {
        }

        private void nudPeriod_ValueChanged(object sender, EventArgs e)
        {
        }

        private void cbAutomatic_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void UpdateState(bool now)
        {
        }
    }
}
