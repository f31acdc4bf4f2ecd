/*
 * A dialog that deletes computed data of one feeder, either over a chosen date range or from the
 * first stored time onward. The constructor reads the earliest and latest d_gr30 times, bounds the
 * date pickers with them and keeps the exact times in the pickers' Tag properties, which the
 * delete handlers read back. delData asks twice for confirmation unless it runs silently.
 * Depending on the checkboxes it deletes rows from d_gr, d_gr30 and d_autoread, or only the
 * prognosis data, and then writes a log entry.
 */
using System;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    public partial class delCalcDataF : Form
    {

        readonly DM dm;
        readonly int idFider;


        public delCalcDataF(DM dm, int idFider)
        {
            InitializeComponent();

            SetLang();

            this.dm = dm;
            this.idFider = idFider;

            object obj = dm.GetObject("select min(dt) from d_gr30 where idFiders={0}", this.idFider);
            // A null or empty min(dt) means the feeder has no data; the panel is then disabled and
            // the Tags stay unset.
            if ((obj != null) && (obj.ToString() != ""))
            {
                DateTime dt = DateTime.Parse(obj.ToString());
                dtBeg.MinDate = dt.Date;
                dtBeg.Tag = dt;

                // The end picker starts from the day after the first time. Its value and maximum
                // are set to the day after the last time, so the whole last day falls inside the
                // range.
                dtEnd.MinDate = dt.Date.AddDays(1);
                obj = dm.GetObject("select max(dt) from d_gr30 where idFiders={0}", this.idFider);
                DateTime end = DateTime.Parse(obj.ToString());
                dtEnd.Value = end.Date.AddDays(1);
                dtEnd.MaxDate = dtEnd.Value;
                dtEnd.Tag = end;
                lInfo.Text = CommonResource.infoDataMet + " " + dt.ToString(MainVar.cDTime);
            }
            else
            {
                panel.Enabled = false;
                lInfo.Text = CommonResource.infoNoDataCalc;
            }

            edCalcData.Text = dm.GetString("select NameFider from t_Fiders where idfiders={0}", this.idFider);
        }


        public void SetLang()
        {
            Text = CommonResource.btDelDataMeter;
            lCalcData.Text = CommonResource.cFider;
            cbAllData.Text = CommonResource.cbDelDayGraph;
            cbPrognosis.Text = CommonResource.cbDelPrognosis;
            lFrom.Text = CommonResource.lblDelFrom;
            lTo.Text = CommonResource.lblTo;
            cbAll.Text = CommonResource.cbDelAll;
            btDelPer.Text = CommonResource.btDelete;
            btDelAll.Text = CommonResource.btDelAll;
            btClose.Text = CommonResource.btnClose;
        }


        /// <summary>
        /// Deletes from the first stored time with no upper limit and no confirmation. Which tables
        /// are touched depends on the current checkbox states, and it needs dtBeg.Tag to have been
        /// set.
        /// </summary>
        public void DellAllMeterData()
        {
            delData(Convert.ToDateTime(dtBeg.Tag), DateTime.MaxValue, true);
        }


        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void delData(DateTime dtS, DateTime dtE, bool silent)
        {
            if (!silent)
                if (MessageBox.Show(CommonResource.msgConfDelDataCalc, CommonResource.cWarning + "!",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;

            if (!silent)
                if (MessageBox.Show(CommonResource.msgConfDelDataCalc2, CommonResource.cWarning + "!",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;

            try
            {
                string sDtS = MainVar.DateToDateTimeFormat(dtS);
                string sDtE = MainVar.DateToDateTimeFormat(dtE);

                // Every range uses an inclusive start (dt >=) and an exclusive end (dt <).
                if (cbAllData.Checked)
                {
                    dm.ExecCommand("delete from d_gr where idFiders={0} and dt>={1} and dt<{2}", idFider, sDtS, sDtE);
                    dm.ExecCommand("delete from d_gr30 where idFiders={0} and dt>={1} and dt<{2}", idFider, sDtS, sDtE);

                    dm.ExecCommand("delete from d_autoread where idFiders={0} and dt>={1} and dt<{2}", idFider, sDtS, sDtE);
                }

                if (cbPrognosis.Checked)
                {
                    // Removes the d_gr30 rows marked PrognosisCalc, then blanks pr_val on the rows
                    // left in the range.
                    dm.ExecCommand("DELETE FROM d_gr30 WHERE idfiders = {0} AND dt>={1} and dt<{2} and rcode={3}",
                        idFider, sDtS, sDtE, (int)MainVar.Rcode.PrognosisCalc);
                    dm.ExecCommand("UPDATE d_gr30 set pr_val=null WHERE idfiders = {0} AND dt>={1} and dt<{2}",
                        idFider, sDtS, sDtE);
                }

                string msg = string.Format(CommonResource.mComDelCalc2, edCalcData.Text,
                    dtS.ToString(MainVar.cDTime), dtE.ToString(MainVar.cDTime));
                // The log entry is written only after all statements succeed. An exception shows
                // an error box, and statements that already ran stay applied.
                MainVar.ToDbLog(MainVar.DbLogMessageType.DeleteData, idFider, msg);


                if (!silent)
                    MessageBox.Show(this, CommonResource.txtDelDataCalc, CommonResource.cInformation);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cbAll_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the two delete buttons exclusive: whole-data deletion when cbAll is checked,
            // range deletion otherwise.
            btDelAll.Enabled = cbAll.Checked;
            btDelPer.Enabled = !btDelAll.Enabled;
        }

        private void btDelAll_Click(object sender, EventArgs e)
        {
            // The range starts at the exact first stored time; DateTime.MaxValue as the end leaves
            // no upper limit.
            delData(DateTime.Parse(dtBeg.Tag.ToString()), DateTime.MaxValue, false);
        }

        private void btDelPer_Click(object sender, EventArgs e)
        {
            DateTime dts = dtBeg.Value;
            // Clamps the picked dates to the stored first and last times kept in the Tags; the
            // end goes one second past the last time, so the excluded upper bound keeps that row in.
            if (dts < DateTime.Parse(dtBeg.Tag.ToString()))
                dts = DateTime.Parse(dtBeg.Tag.ToString());
            DateTime dte = dtEnd.Value;
            if (dte > DateTime.Parse(dtEnd.Tag.ToString()))
                dte = DateTime.Parse(dtEnd.Tag.ToString()).AddSeconds(1);

            delData(dts, dte, false);
        }

        private void dtBeg_ValueChanged(object sender, EventArgs e)
        {
            btDelPer.Enabled = !btDelAll.Enabled;
        }

        private void cbGr_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the all-data box also checks the prognosis box and locks it. Unchecking the
            // all-data box unlocks the prognosis box but leaves it checked.
            cbPrognosis.Checked = cbAllData.Checked || cbPrognosis.Checked;
            cbPrognosis.Enabled = !(cbAllData.Checked);
        }

    }
}
