/*
 * Lays out the toolbar of the daily graph form each time controls are adjusted. It resizes the top
 * panels, relabels the mode radio buttons by parameter type, and hides options that don't apply to
 * group selection or text mode. It then arranges the date controls by SutType and places the
 * panels left to right. A database query decides whether cbAllDS appears, so panPred's visibility
 * and the legend position are settled last.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

namespace ARM
{
    public partial class fViewDailyGr : fBaseViewForm
    {
        #region fBaseViewForm methods
        /// <inheritdoc />
        public override void AdjustControlsEx()
        {
            // When the contents are wider than the panel (preferred width minus 4 reaches the
            // actual width), a horizontal scrollbar height is added so the scrollbar doesn't cover
            // them. SutType 5 uses the taller base height to fit the time picker.
            panSut.Height = (SutType == 5 ? panSutHeightTime : panSutHeight) +
                (panSut.PreferredSize.Width - 4 >= panSut.Width ? SystemInformation.HorizontalScrollBarHeight : 0);
            clcDr.Visible = !isGroupSelected();

            // Only the energy type uses consumption and power labels. Every other type shows
            // volume and consumption.
            if (eType == eParamType.ENERGY)
            {
                rbPotr.Text = Properties.CommonResource.tabConsumption;
                rbM.Text = Properties.CommonResource.cPower;
            }
            else
            {
                rbPotr.Text = Properties.CommonResource.cVolume;
                rbM.Text = Properties.CommonResource.cConsumption;
            }

            panZoneSut.Visible = panUnits.Visible = eType == eParamType.ENERGY;
            // A hidden sum toggle is cleared so its state stops applying while it can't be seen.
            if (!btnSum.Visible)
                btnSum.Checked = false;

            rbBeginInt.Visible = !isGroupSelected();
            rbPercent.Visible = isGroupSelected() && isTxtMode();
            rbPercent.Left = 5;
            // If the checked radio button has just been hidden, the selection falls back to rbPotr
            // so a visible option stays checked.
            if (!rbBeginInt.Visible && rbBeginInt.Checked)
                rbPotr.Checked = true;
            if (!rbPercent.Visible && rbPercent.Checked)
                rbPotr.Checked = true;

            // Resets the begin-date controls to visible and btDateSet to hidden, because only case
            // 4 changes them. Without this reset, leaving case 4 would keep the begin-date
            // controls hidden.
            btDateSet.Visible = false;
            labdtSut1.Visible = true;
            dtSutBeg.Visible = true;
            btDelMonthB_GR.Visible = btDelDayB_GR.Visible = btAddDayB_GR.Visible = btAddMonthB_GR.Visible = true;
            switch (SutType)
            {
                case 0:
                    labdtSut1.Values.Text = Properties.CommonResource.lblToDate;
                    DtSut1Changed();
                    panDate.Width = dtSutBeg.Left + dtSutBeg.Width + 3;
                    break;
                case 1:
                    // In this mode the end picker and its step buttons are disabled, so only the
                    // begin date is editable.
                    dtSutEnd.Enabled = false;
                    btDelMonthE_GR.Enabled = btDelDayE_GR.Enabled = btAddDayE_GR.Enabled = btAddMonthE_GR.Enabled = false;
                    labdtSut1.Values.Text = Properties.CommonResource.lblMonthStart;
                    labdtSut2.Values.Text = Properties.CommonResource.lblMonthEnd;
                    DtSut1Changed();
                    panDate.Width = dtSutEnd.Left + dtSutEnd.Width + 3;
                    break;
                case 3:
                    labdtSut1.Values.Text = Properties.CommonResource.lblToDate;

                    // Both pickers jump to the last data date, taken from selGroupFiders when a
                    // group is selected and from selFiders otherwise.
                    DateTime lastData = viewF.IsGroupSelected ?
                        getLastDataDate(selGroupFiders, DataType.Gr) :
                        getLastDataDate(selFiders, DataType.Gr);

                    dtSutEnd.Value = dtSutBeg.Value = lastData;
                    panDate.Width = dtSutBeg.Left + dtSutBeg.Width + 3;
                    break;
                case 4:
                    btDateSet.Visible = true;
                    labdtSut1.Visible = false;
                    dtSutBeg.Visible = false;
                    btDelMonthB_GR.Visible = btDelDayB_GR.Visible = btAddDayB_GR.Visible = btAddMonthB_GR.Visible = false;
                    panDate.Width = dtSutBeg.Left + dtSutBeg.Width + 3;
                    break;
                case 5:
                    labdtSut1.Values.Text = Properties.CommonResource.lblToDate;
                    DtSut1Changed();
                    panDate.Width = dtSutBeg.Left + dtSutBeg.Width + 3;
                    break;
                default:
                    // End-date controls stay editable only while TimeRefreshChecked is false.
                    dtSutEnd.Enabled = !TimeRefreshChecked;
                    btDelMonthE_GR.Enabled = btDelDayE_GR.Enabled = btAddDayE_GR.Enabled = btAddMonthE_GR.Enabled = !TimeRefreshChecked;
                    labdtSut1.Values.Text = Properties.CommonResource.lblPeriodStartRN;
                    labdtSut2.Values.Text = Properties.CommonResource.lblPeriodEndRN;
                    panDate.Width = dtSutEnd.Left + dtSutEnd.Width + 3;
                    break;
            }
            stmTime.Visible = SutType == 5;
            panPred.Visible = true;
            // cbUsePred is hidden in rbTech or rbBeginInt mode, or when DB_VERS compares below
            // "3.3.0". Hiding it also clears it.
            cbUsePred.Visible = !rbTech.Checked && !rbBeginInt.Checked && !(MainVar.CompareVersion(MainVar.DB_VERS, "3.3.0") < 0);
            if (!cbUsePred.Visible)
                cbUsePred.Checked = false;

            panLoss.Left = AdjustTopPanel(panSut, 3, panLoss.Name, panPred.Name, panLegend.Name);

            panDate.Height = (SutType == 5 ? panSutHeightTime : panSutHeight) - 5;
            // The &= keeps panLim hidden if it already is, and also hides it outside text mode.
            panLim.Visible &= isTxtMode();
            // Panels chain left to right, 3 px apart; a hidden panel takes no space. Example: with
            // panUnits at Left 200 and width 100, panLoss goes to 303.
            panUnits.Left = panLim.Visible ? panLim.Left + panLim.Width + 3 : panEd.Left + panEd.Width + 3;
            panLoss.Left = panUnits.Left + panUnits.Width + 3;
            panPred.Left = panLoss.Visible ? panLoss.Left + panLoss.Width + 3 : panLoss.Left;
            panLegend.Left = panPred.Visible ? panPred.Left + panPred.Width + 3 : panPred.Left;

            // The four step buttons sit in a row 1 px below their picker, each one starting at the
            // previous button's right edge.
            btDelMonthB_GR.Location = new Point(dtSutBeg.Location.X, dtSutBeg.Location.Y + dtSutBeg.Height + 1);
            btDelDayB_GR.Location = new Point(btDelMonthB_GR.Location.X + btDelMonthB_GR.Width, btDelMonthB_GR.Location.Y);
            btAddDayB_GR.Location = new Point(btDelDayB_GR.Location.X + btDelDayB_GR.Width, btDelMonthB_GR.Location.Y);
            btAddMonthB_GR.Location = new Point(btAddDayB_GR.Location.X + btAddDayB_GR.Width, btDelMonthB_GR.Location.Y);

            btDelMonthE_GR.Location = new Point(dtSutEnd.Location.X, dtSutEnd.Location.Y + dtSutEnd.Height + 1);
            btDelDayE_GR.Location = new Point(btDelMonthE_GR.Location.X + btDelMonthE_GR.Width, btDelMonthE_GR.Location.Y);
            btAddDayE_GR.Location = new Point(btDelDayE_GR.Location.X + btDelDayE_GR.Width, btDelMonthE_GR.Location.Y);
            btAddMonthE_GR.Location = new Point(btAddDayE_GR.Location.X + btAddDayE_GR.Width, btDelMonthE_GR.Location.Y);

            // The time picker goes 5 px below the begin step buttons, and its label ends at the
            // picker's left edge, 2 px lower.
            stmTime.Location = new Point(dtSutBeg.Location.X, btDelMonthB_GR.Location.Y + btDelMonthB_GR.Height + 5);
            lblTime.Location = new Point(stmTime.Location.X - lblTime.Width, stmTime.Location.Y + 2);
            try
            {
                // cbAllDS appears only when the list query returns rows. Any exception from the
                // query hides it.
                gn.ExecQry(ds, "tblDRall", "select val, name_param from sp_list where denom = 'TYPESOURCE' ");
                cbAllDS.Visible = ds.Tables["tblDRall"].Rows.Count > 0;
            }
            catch (Exception)
            {
                cbAllDS.Visible = false;
            }

            // Replaces the earlier unconditional show of panPred now that cbAllDS is known. The
            // legend is placed again because panPred may have just been hidden.
            panPred.Visible = cbUsePred.Visible || cbAllDS.Visible;
            panLegend.Left = panPred.Visible ? panPred.Left + panPred.Width + 3 : panPred.Left;
        }
        #endregion
    }
}
