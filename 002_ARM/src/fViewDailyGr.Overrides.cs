/*
 * Supplies the daily graph view's implementations of the base view form hooks. A refresh adjusts
 * the controls, reloads the zone list and rebuilds the combined feeder list selFidersAll. It then
 * redraws through the button handler that matches the current graph type. Other overrides build
 * the print title from the report, value and period selections, reset the date pickers while timed
 * refresh is on, apply the configured grid font and hand gridSut to grid and Excel export callers.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace ARM
{
    public partial class fViewDailyGr : fBaseViewForm
    {
        public override void RefreshGraphData()
        {
            AdjustControls();
            LoadZone(cbZoneSut.ComboBox, false);
            getAllFiderStr();
            // The handlers are called directly with a null sender and args, and a graph type other
            // than these three draws nothing.
            switch (GetGraphType())
            {
                case GraphType.Lines:
                    btGr1_Click(null, null);
                    break;
                case GraphType.Bars:
                    btGr2_Click(null, null);
                    break;
                case GraphType.Pie:
                    btGr3_Click(null, null);
                    break;
            }
        }
        /// <summary>
        /// Формирует список выбранных ЛЭП и РПВ/РПА, указанных параметрами
        /// </summary>
        private void getAllFiderStr()
        {
            // When cbAllDS is checked, the reserve and backup feeders of the selected tree nodes
            // are appended; otherwise selFidersAll is just selFiders.
            if (cbAllDS.Checked)
            {
                selFidersAll = selFiders;
                string strNodes = viewF.GetSelectedNodes(viewF.TreeFider);
                // With no selected nodes there is nothing to query, so the list stays selFiders.
                if (strNodes == "")
                {
                    selFidersAll = selFiders;
                    return;
                }
                // strNodes is placed as-is into the idnode list, so it has to be a comma-separated
                // list of ids.
                string q = @"select distinct paramval from t_nodeparam where paramval<>'' 
and paramdenom in ('BACKUP_FIDER','RESERVE_FIDER') and idnode in ({0})";
                q = string.Format(q, strNodes);
                try
                {
                    gn.ExecQry(ds, "tblReserve", q);
                    foreach (DataRow myrow in ds.Tables["tblReserve"].Rows)
                    {
                        if (myrow["paramval"].ToString() != "" && myrow["paramval"].ToString() != null)
                        {
                            // Each non-empty value is appended after a comma, e.g. selFiders "5"
                            // with rows "7" and "9" gives "5,7,9".
                            selFidersAll += "," + myrow["paramval"].ToString();
                        }
                    }
                }
                catch (Exception) { }
                return;
            }
            selFidersAll = selFiders;

        }

        public override void SetGridFont()
        {
            // sets the font for grid
            if (!string.IsNullOrEmpty(Config.Instance.GridFont))
            {
                // The stored string is parsed by FontConverter, so it must be in a form that
                // converter can read; an empty setting sets the font to null instead.
                FontConverter cnv = new FontConverter();
                gridSut.StateCommon.DataCell.Content.Font = (Font)cnv.ConvertFromString(Config.Instance.GridFont);

            }
            else gridSut.StateCommon.DataCell.Content.Font = null;
        }

        protected override string GetPrintTitle()
        {
            string tbCaption;
            // An eType of 2 or more always gets the load report caption, while lower values
            // combine the interval caption with the power or load wording.
            if (eType >= 2)
            {
                tbCaption = ARM.Properties.CommonResource.lblLoadReport;
            }
            else
            {
                string ts;
                if (rbM.Checked)
                {
                    ts = ARM.Properties.CommonResource.mPowerL;
                }
                else
                {
                    ts = ARM.Properties.CommonResource.mLoadL;
                }
                if (rb30min.Checked)
                {
                    tbCaption = ARM.Properties.CommonResource.lbl30MinReport + ts;
                }
                else if (rb60min.Checked)
                {
                    tbCaption = ARM.Properties.CommonResource.lblHourReport + ts;
                }
                else
                {
                    tbCaption = ARM.Properties.CommonResource.lblTechnicalReport + ts;
                }
            }
            // SutType picks the period suffix: 0 and 3 give one date, 1 gives the month name and
            // year, 4 gives the set-dates text, and any other value gives a begin-to-end range.
            if (this.SutType == 0 || SutType == 3)
            {
                tbCaption = tbCaption + ARM.Properties.CommonResource.lblOf + dtSutBeg.Value.ToString(MainVar.cDT);
            }
            else if (SutType == 1)
            {
                tbCaption = tbCaption + ARM.Properties.CommonResource.lblOf + MainVar.GetMonthName(dtSutBeg.Value.Month) + " " + dtSutBeg.Value.Year.ToString();
            }
            else if (SutType == 4)
            {
                tbCaption += ARM.Properties.CommonResource.lblForSetDates;
            }
            else
            {
                tbCaption = tbCaption + ARM.Properties.CommonResource.lblFrom + dtSutBeg.Value.ToString(MainVar.cDT) +
                    ARM.Properties.CommonResource.lblTo + dtSutEnd.Value.ToString(MainVar.cDT);
            }
            // The names of the selected tree objects go on a second line of the title.
            tbCaption = tbCaption + "\r\n" + viewF.GetSelectedTreeObjectsName();
            return tbCaption;
        }

        public override void doPrintPreview()
        {
            // Preview only covers the graph tab; with any other tab selected nothing happens.
            if (TCSut.SelectedTab == tabSutGr) zedGrSut.DoPrintPreview();
        }

        public override void AdjustDt()
        {
            SetDTValue();
            // Begin-date controls are locked while timed refresh is on, and end-date controls are
            // also locked for SutType 1, whose end date follows the month.
            cbTypeSutDt.Enabled = dtSutBeg.Enabled = btDelMonthB_GR.Enabled = btDelDayB_GR.Enabled = btAddDayB_GR.Enabled = btAddMonthB_GR.Enabled = !TimeRefreshChecked;
            dtSutEnd.Enabled = btDelMonthE_GR.Enabled = btDelDayE_GR.Enabled = btAddDayE_GR.Enabled = btAddMonthE_GR.Enabled = (this.SutType != 1) && !TimeRefreshChecked;
            // Dates are reset only under timed refresh, and then only when fixDT is off and either
            // the info screen is not shown or an error is flagged.
            if (cbTypeSutDt.Enabled)
                return;
            if (!Config.Instance.fixDT && (viewF.scrInfoView == false || isErr == true))
            {
                switch (this.SutType)
                {
                    case 0:
                        dtSutBeg.Value = DateTime.Now.Date;
                        break;
                    case 1:
                        // Month mode spans the whole current month, e.g. in a 30-day month it runs
                        // from the 1st to the 30th.
                        dtSutBeg.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                        dtSutEnd.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)).Date;
                        break;
                    case 2:
                        dtSutEnd.Value = DateTime.Now.Date;
                        break;
                    case 3:
                        // Types 3 and 4 also reset cbTypeSutDt to its first entry before setting
                        // today's date.
                        cbTypeSutDt.SelectedIndex = 0;
                        dtSutBeg.Value = DateTime.Now.Date;
                        break;
                    case 4:
                        cbTypeSutDt.SelectedIndex = 0;
                        dtSutBeg.Value = DateTime.Now.Date;
                        break;
                    case 5:
                        dtSutBeg.Value = DateTime.Now.Date;
                        break;
                }
            }
        }

        protected override DataGridView GetCurrentGrid()
        {
            return gridSut;
        }

        /// <summary>
        /// Excel export uses gridSut with no report names and no fixed column.
        /// </summary>
        public override void GetDataToExcel(out DataGridView dataView, out List<string> reportNames, out bool useFixedColumn)
        {
            reportNames = null;
            dataView = gridSut;
            useFixedColumn = false;
        }

    }
}
