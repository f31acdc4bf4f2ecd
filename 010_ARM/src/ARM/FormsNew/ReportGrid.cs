/*
 * A date-range dialog that starts from the period settings of the parent report form and lets the
 * user pick a single day, a whole month, a plain interval, an interval shifted by a time of day,
 * or an interval with separate start and end times. The date-type combo decides which date and
 * time controls are visible, and the date handlers keep the end date in step with the start. The
 * time step buttons learn their target box from their Tag, which is set on load. Execute turns the
 * choices into a start and end moment, hands them to the parent form to fill this form's grid, and
 * then numbers the rows.
 */
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ARM.FormsNew
{
    public partial class ReportGrid : KryptonForm
    {
        fensaVel.ReportTree parentForm;

        public ReportGrid(fensaVel.ReportTree parentForm)
        {
            InitializeComponent();

            this.parentForm = parentForm;

            // Copies the parent's period settings so the dialog opens with the same range the
            // parent shows.
            cbDateType.SelectedIndex = parentForm.cbDateType.SelectedIndex;
            dtpDateB.Value = parentForm.dtpDateB.Value;
            txtTimeB.Text = parentForm.txtTimeB.Text;
            dtpDateE.Value = parentForm.dtpDateE.Value;
            txtTimeE.Text = parentForm.txtTimeE.Text;
            txtTime.Text = parentForm.txtTime.Text;
        }

        private void cbDateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int type = cbDateType.SelectedIndex;

            // Each case shows only the controls its mode needs; in modes 0 and 1 the start-date
            // handler is called so the end date is set at once.
            switch (type)
            {
                case 0:// дата
                    dtpDateE.Visible = false;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    dtpDateB_ValueChanged(dtpDateB, new EventArgs());
                    break;

                case 1:// месяц
                    dtpDateE.Visible = false;
                    dtpDateB_ValueChanged(dtpDateB, new EventArgs());
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    break;

                case 2:// интервал
                    dtpDateE.Visible = true;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    break;

                case 3:// интервал со сдвигом
                    dtpDateE.Visible = true;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = true;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    break;

                case 4:// интервал с выбором времени
                    dtpDateE.Visible = true;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = true;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = true;
                    break;

            }

        }

        private void dtpDateB_ValueChanged(object sender, EventArgs e)
        {
            // In mode 0 the end date mirrors the start date, so the range is that single day.
            if (cbDateType.SelectedIndex == 0)
            {
                dtpDateE.Value = dtpDateB.Value;
            }
            if (cbDateType.SelectedIndex == 1) // месяц
            {
                // In mode 1 the start snaps to the first of the month and the end to its last day,
                // found with DaysInMonth (29 for a leap-year February).
                dtpDateB.Value = new DateTime(dtpDateB.Value.Year, dtpDateB.Value.Month, 1);
                dtpDateE.Value = new DateTime(dtpDateB.Value.Year, dtpDateB.Value.Month, DateTime.DaysInMonth(dtpDateB.Value.Year, dtpDateB.Value.Month));
            }
        }

        private void ReportGrid_Load(object sender, EventArgs e)
        {
            // The time step handlers read their target box from the button's Tag, so these
            // assignments must happen before any step button is clicked.
            btnTimeUp.Tag = (MaskedTextBox)txtTime.ContainedControl;
            btnTimeDown.Tag = (MaskedTextBox)txtTime.ContainedControl;

            btnTimeUpB.Tag = (MaskedTextBox)txtTimeB.ContainedControl;
            btnTimeDownB.Tag = (MaskedTextBox)txtTimeB.ContainedControl;
            btnTimeUpE.Tag = (MaskedTextBox)txtTimeE.ContainedControl;
            btnTimeDownE.Tag = (MaskedTextBox)txtTimeE.ContainedControl;
            setRowNumber();
        }


        private void setRowNumber()
        {
            foreach (DataGridViewRow row in this.reportDataGridView.Rows)
            {
                // Row headers show numbers starting at 1, taken from each row's zero-based index.
                row.HeaderCell.Value = string.Format("{0}", (row.Index + 1));
            }
        }

        public void setColumnHeaders(List<string> columnHeaders)
        {
            int i = 0;
            // Headers are assigned to columns in order, so the list needs at least as many entries
            // as the grid has columns.
            foreach (DataGridViewColumn column in reportDataGridView.Columns)
            {
                column.HeaderCell.Value = columnHeaders[i++];
            }
        }

        private void btnTimeUpB_Click(object sender, EventArgs e)
        {
            MaskedTextBox txt = (MaskedTextBox)((Button)sender).Tag;
            int min = MainVar.TxtToMin(txt.Text);
            min += 30;
            // Stepping past 1440 minutes wraps to 0, so 1440 itself is still accepted, and 1420
            // plus 30 gives 0.
            if (min > 1440) min = 0;
            txt.Text = MainVar.MinToTxt(min);
        }

        private void btnTimeDownB_Click(object sender, EventArgs e)
        {
            MaskedTextBox txt = (MaskedTextBox)((Button)sender).Tag;
            int min = MainVar.TxtToMin(txt.Text);
            min -= 30;
            // Stepping below 0 wraps to 1440, so 20 minus 30 gives 1440.
            if (min < 0) min = 1440;
            txt.Text = MainVar.MinToTxt(min);
        }

        private void btnExec_Click(object sender, EventArgs e)
        {
            DateTime dt1 = dtpDateB.Value.Date;
            // The end is midnight after the end date, so the last day is included in full.
            DateTime dt2 = dtpDateE.Value.Date.AddDays(1);

            if (cbDateType.SelectedIndex == 3) // интервал со сдвигом
            {
                // Mode 3 shifts both ends by the same time, so day D to day D+2 at 08:00 gives D
                // 08:00 up to D+3 08:00.
                dt1 = dt1.AddMinutes(MainVar.TxtToMin(txtTime.Text));
                dt2 = dt2.AddMinutes(MainVar.TxtToMin(txtTime.Text));
            }

            if (cbDateType.SelectedIndex == 4) // интервал с временем
            {
                dt1 = dt1.AddMinutes(MainVar.TxtToMin(txtTimeB.Text));
                // Mode 4 rebuilds the end from the end date itself plus its own time, without the
                // extra day.
                dt2 = dtpDateE.Value.Date.AddMinutes(MainVar.TxtToMin(txtTimeE.Text));
            }

            parentForm.refreshReportGrid(dt1, dt2, this);
            // Rows are numbered again after the parent has refilled the grid.
            this.setRowNumber();

        }

        private void dtpDateB_ValueChanged_1(object sender, EventArgs e)
        {
            // Same rules as the other start-date handler: mode 0 copies the start into the end,
            // and mode 1 widens the range to the whole month.
            if (cbDateType.SelectedIndex == 0)
            {
                dtpDateE.Value = dtpDateB.Value;
            }

            if (cbDateType.SelectedIndex == 1) // месяц
            {
                dtpDateB.Value = new DateTime(dtpDateB.Value.Year, dtpDateB.Value.Month, 1);
                dtpDateE.Value = new DateTime(dtpDateB.Value.Year, dtpDateB.Value.Month, DateTime.DaysInMonth(dtpDateB.Value.Year, dtpDateB.Value.Month));
            }
        }

    }
}
