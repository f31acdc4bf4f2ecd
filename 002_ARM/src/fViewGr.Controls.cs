using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The 30-minute table of the view window: the values of the selected points by interval (rows)
    /// and point, channel and day (columns), under headers of the points' paths, the days and the
    /// meters' serial numbers; with totals, zones, forecasts and losses (RefreshTextData).
    /// </summary>
    public partial class fViewGr : fBaseViewForm
    {
        private readonly int grdHeadersRowHeight;
        /// <summary>Day columns under each point and channel header.</summary>
        private int gridSutColumnCount;
        private string strDr = "1";
        private string selFidersAll = "";
        private bool showColSN;
        private bool showDrOnlyData;
        /// <summary>Further nodes shown beside the selection (ids with a leading comma) while showDupl is set.</summary>
        private bool showDupl;
        private string selNodesDop = "";
        private readonly List<DateTime> dateSet = new List<DateTime> { DateTime.Today };

        public fViewGr(DM _dm, object _mainW, object _viewF) : base(_dm, _mainW, _viewF)
        {
            noRefresh = true;
            InitializeComponent();
            grdHeadersRowHeight = gridSutHeaders.RowTemplate.Height;
            cbTypeSutDt.SelectedIndex = 0;
            noRefresh = false;
        }

        /// <summary>The date mode: 0 day, 1 month, 2 period, 4 set of dates, 5 day with shift.</summary>
        private int SutType
        {
            get { return cbTypeSutDt.SelectedIndex; }
        }

        /// <summary>The channels' names tell their data source.</summary>
        private bool isCheckSource
        {
            get { return MainVar.UseSourceTypes; }
        }

        public override bool isTxtMode()
        {
            return true;
        }

        protected override DataGridView GetCurrentGrid()
        {
            return gridSut;
        }

        protected override DataGridView GetHeaderGrid()
        {
            return gridSutHeaders;
        }

        protected override DateTime GetDtBeg()
        {
            return SutType == 4 ? dateSet.First() : dtSutBeg.Value;
        }

        protected override DateTime GetDtEnd()
        {
            return SutType == 4 ? dateSet.Last() : dtSutEnd.Value;
        }

        protected override string GetPrintTitle()
        {
            return CommonResource.tab30Gr + CommonResource.lblFrom + GetDtBeg().ToString(MainVar.cDT) + CommonResource.lblTo + GetDtEnd().ToString(MainVar.cDT)
                + "\r\n" + viewF.GetSelectedTreeObjectsName();
        }

        public override void OnETypeChange()
        {
            clcDr.ChannelsSelect -= Option_Changed;
            clcDr.LoadChannels(gn, viewF.EType, false);
            clcDr.SetChannelsStr = viewF.IsCalcData ? Config.Instance.drCalcDataDailyDR : Config.Instance.drDailyDR;
            clcDr.ChannelsSelect += Option_Changed;
            AdjustControls();
        }

        public override void SetGridFont()
        {
            gridSut.StateCommon.DataCell.Content.Font = string.IsNullOrEmpty(Config.Instance.GridFont) ? null : (Font)new FontConverter().ConvertFromString(Config.Instance.GridFont);
        }

        public override void AdjustControlsEx()
        {
            bool power = rbPower.Checked && viewF.EType == eParamType.ENERGY;
            panLim.Visible = power && cbZoneSut.SelectedIndex > 0;
            if (!panLim.Visible)
                cbLim.Checked = false;
            panZoneSut.Visible = panUnits.Visible = viewF.EType == eParamType.ENERGY;
            dtSutEnd.Enabled = SutType == 2;
            dtSutBeg.Visible = SutType != 4;
            btDateSet.Visible = SutType == 4;
            cbTime.Visible = SutType == 2;
            stmTime.Visible = SutType == 5 || (SutType == 2 && cbTime.Checked);
            stmTime2.Visible = SutType == 2 && cbTime.Checked;
            cbUsePred.Visible = !rbTech.Checked && !rbPokaz.Checked;
            if (!cbUsePred.Visible)
                cbUsePred.Checked = false;
            cbShowPrognosisAnalysis.Enabled = cbPrognosisAnalysisOnlyDiff.Enabled = edPrognosisAnalysisPercent.Enabled = cbUsePred.Checked;
            AdjustTopPanel(panSut, 3);
        }

        /// <summary>The checked channels, with the reactive quadrants of R+ and R- when they are shown.</summary>
        private string GetChannels()
        {
            return string.Join(",", GetChannelsFider(clcDr.GetChannelsList));
        }

        /// <summary>The channels with the quadrants of R+ (-1, -2) and R- (-3, -4) when Config.ShowQuadrant.</summary>
        private List<int> GetChannelsFider(List<int> channels)
        {
            var result = new List<int>(channels);
            if (Config.Instance.ShowQuadrant && viewF.EType == eParamType.ENERGY)
            {
                if (channels.Contains(3))
                    result.AddRange(new[] { -1, -2 });
                if (channels.Contains(4))
                    result.AddRange(new[] { -3, -4 });
            }
            return result.Distinct().ToList();
        }

        private void getAllFiderStr()
        {
            selFidersAll = selFiders;
        }

        /// <summary>The serial number of the point's meter at the moment (dd.MM.yyyy HH:mm:ss; empty: the current meter).</summary>
        private string GetSchetSerial(int fiderId, string dt)
        {
            return gn.GetStringNE("SELECT cast(serial as {2}) FROM t_schet WHERE idschet = {1}fgetidschet({0}, {3})",
                fiderId, MainVar.FuncPrefix, MainVar.cDB_TYPE == "ORA" ? "varchar2(20)" : "varchar", string.IsNullOrEmpty(dt) ? "null" : MainVar.StrToDateTimeFormatNoZone(dt));
        }

        private string GetSchetSerialBilling(int fiderId)
        {
            return gn.GetStringNE("SELECT val FROM t_schetparam p INNER JOIN t_schet s ON p.idschet = s.idschet WHERE paramname = 'BILLING_SERIAL' AND idfiders = {0}", fiderId);
        }

        private string GetEIC(int fiderId)
        {
            return gn.GetStringNE("SELECT eiccode FROM t_fiders WHERE idfiders = {0}", fiderId);
        }

        /// <summary>The interval of the points' meters in minutes (30 when unknown).</summary>
        private string GetTechGrafInterval(string fiders, DateTime dt)
        {
            if (string.IsNullOrEmpty(fiders))
                return "30";
            string value = gn.GetStringNE("SELECT max(g.value) FROM t_schet t, sp_grcom g WHERE t.idfiders IN ({0}) AND t.idgrcom = g.idgrcom AND (t.dt_end IS NULL OR t.dt_end > {1})",
                fiders, MainVar.DateToDateTimeFormat(dt));
            return string.IsNullOrEmpty(value) ? "30" : value;
        }

        /// <summary>Each column's greatest value within a zone (a run of rows of one colour) in red.</summary>
        private void FindGridMaximum()
        {
            if (gridSut.Rows.Count == 0 || cbZoneSut.SelectedIndex <= 0)
                return;
            int ind;
            List<DataGridViewRow> rows = gridSut.Rows.Cast<DataGridViewRow>().Where(r => r.Tag != null && int.TryParse(r.Tag.ToString(), out ind)).ToList();
            if (rows.Count == 0)
                return;
            for (int i = 1; i < gridSut.Columns.Count; i++)
            {
                DataGridViewCell maxCell = null;
                double max = double.MinValue;
                Color zone = rows[0].Cells[i].Style.BackColor;
                foreach (DataGridViewRow row in rows)
                {
                    if (row.Cells[i].Style.BackColor != zone)
                    {
                        if (maxCell != null)
                            maxCell.Style.ForeColor = Color.Red;
                        maxCell = null;
                        max = double.MinValue;
                        zone = row.Cells[i].Style.BackColor;
                    }
                    double v;
                    if (row.Cells[i].Value != null && double.TryParse(row.Cells[i].Value.ToString(), out v) && v >= max)
                    {
                        max = v;
                        maxCell = row.Cells[i];
                    }
                }
                if (maxCell != null)
                    maxCell.Style.ForeColor = Color.Red;
            }
        }

        /// <summary>A point's header is as wide as its day columns together; the other headers follow them.</summary>
        private void gridSutHeaders_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (gridSut.Columns.Count <= 1 || gridSutColumnCount <= 0 || e.Column.Index == 0 || e.Column.Name == "ForScroll")
                return;
            int width = e.Column.Width / gridSutColumnCount;
            for (int c = 0; c < gridSutColumnCount; c++)
            {
                int index = e.Column.Index * gridSutColumnCount + c - (gridSutColumnCount - 1);
                if (index < gridSut.Columns.Count)
                    gridSut.Columns[index].Width = width + (c == 0 ? e.Column.Width - width * gridSutColumnCount : 0);
                if (index < gridSutHeaders3.Columns.Count)
                    gridSutHeaders3.Columns[index].Width = gridSut.Columns[index].Width;
            }
            gridSutHeaders2.HorizontalScrollingOffset = gridSutHeaders3.HorizontalScrollingOffset = gridSutHeaders.HorizontalScrollingOffset = gridSut.HorizontalScrollingOffset;
        }

        private void gridSut_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                gridSutHeaders.HorizontalScrollingOffset = gridSutHeaders2.HorizontalScrollingOffset = gridSutHeaders3.HorizontalScrollingOffset = e.NewValue;
        }

        /// <summary>A cell is rounded to the decimals its column's Tag holds (a number, or the first item of a list).</summary>
        private void gridSut_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            object tag = gridSut.Columns[e.ColumnIndex].Tag;
            if (tag is List<object>)
                tag = ((List<object>)tag).FirstOrDefault();
            double v;
            if (tag == null || e.Value == null || !double.TryParse(e.Value.ToString(), out v))
                return;
            int decimals = Convert.ToInt32(tag);
            e.Value = Math.Round(v, decimals);
            e.CellStyle.Format = (Config.Instance.SeparateDigits ? MainVar.CellFormatThousands : "") + "0." + new string('0', decimals);
        }

        private void timMaxRefresh_Tick(object sender, EventArgs e)
        {
            timMaxRefresh.Enabled = false;
            FindGridMaximum();
            gridSut.Refresh();
        }

        /// <summary>The date mode keeps the end of a day or a month with its start.</summary>
        private void Date_Changed(object sender, EventArgs e)
        {
            if (noRefresh)
                return;
            noRefresh = true;
            if (SutType == 0 || SutType == 5)
                dtSutEnd.Value = dtSutBeg.Value;
            else if (SutType == 1)
            {
                dtSutBeg.Value = new DateTime(dtSutBeg.Value.Year, dtSutBeg.Value.Month, 1);
                dtSutEnd.Value = dtSutBeg.Value.AddMonths(1).AddDays(-1);
            }
            noRefresh = false;
            Option_Changed(sender, e);
        }

        /// <summary>Any option: the controls are laid out anew and the table is read again (a radio button only when it is checked).</summary>
        private void Option_Changed(object sender, EventArgs e)
        {
            if (sender is RadioButton && !((RadioButton)sender).Checked)
                return;
            if (sender == rbKW || sender == rbMW)
                MainVar.useMW = rbMW.Checked;
            if (sender == cbTypeSutDt)
            {
                Date_Changed(null, e);
                return;
            }
            AdjustControls();
            RefreshData();
        }

        private void btDateSet_Click(object sender, EventArgs e)
        {
            using (var sod = new ViewForms.SetOfDate(dateSet))
                if (sod.ShowDialog() == DialogResult.OK)
                {
                    if (dateSet.Count == 0)
                        dateSet.Add(DateTime.Today);
                    RefreshData();
                }
        }

        /// <summary>The headers show the last levels of the points' paths (the item's Tag; 0 all).</summary>
        private void cntMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            PathLevelVisible = Convert.ToInt32(e.ClickedItem.Tag);
            SetTreePathShortByLevel(gridSutHeaders, PathLevelVisible);
        }

        private void fViewGr_Load(object sender, EventArgs e)
        {
            noRefresh = true;
            try
            {
                LoadZone(cbZoneSut.ComboBox);
                clcDr.LoadChannels(gn, viewF.EType, false);
                clcDr.SetChannelsStr = viewF.IsCalcData ? Config.Instance.drCalcDataDailyDR : Config.Instance.drDailyDR;
                clcDr.ChannelsSelect += Option_Changed;
                (MainVar.useMW ? rbMW : rbKW).Checked = true;
                if (Config.Instance.saveWins)
                    (Config.Instance.DailyGrPanTimeRb == 0 ? rb30min : Config.Instance.DailyGrPanTimeRb == 1 ? rb60min : rbTech).Checked = true;
                dtSutBeg.Value = dtSutEnd.Value = DateTime.Today;
            }
            finally
            {
                noRefresh = false;
            }
            AdjustControls();
        }
    }
}
