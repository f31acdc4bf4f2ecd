/*
 * Shows daily data for the current view as a text grid or a ZedGraph chart, driven by a date-mode
 * combo, two date pickers, a shift time, a channel list and radio groups for interval, quantity,
 * units and losses. The constructor builds and localizes the controls, records designer panel
 * heights, wires chart events and restores the date mode from either configuration or viewF's
 * fixed-date fields. Channel and option changes meet in clcDr_SelectChanged, which rebuilds the
 * channel string strDr, lays out the option panels, persists settings and then calls SaveDTValue
 * and RefreshData. SetDTValue reads viewF's fixed fields into the controls, and SaveDTValue writes
 * them back for the date modes it handles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using ComponentFactory.Krypton.Toolkit;
using ZedGraph;
using System.Linq;

namespace ARM
{
    public partial class fViewDailyGr : fBaseViewForm
    {
        /// <summary>
        /// Set only by SetDTValue when it fails to apply the date settings, for example when a
        /// stored year, month and day do not form a valid DateTime.
        /// </summary>
        private bool isErr;

        private double LeftGraphBound;
        private double RightGraphBound;

        private int datesCount;
        /// <summary>
        /// Captured once in the constructor after InitializeComponent, so they hold designer sizes:
        /// panSut height plus 1, panZoneSut height plus 3, and the row template height of
        /// gridSutHeaders.
        /// </summary>
        private readonly int panSutHeight, panSutHeightTime, grdHeadersRowHeight;
        /// <summary>
        /// Starts with one entry, today's date, added after the date mode has been restored.
        /// </summary>
        private readonly List<DateTime> dateSet;
        /// <summary>
        /// Guards SetDTValue so it applies settings once; it is set only after a run without
        /// exceptions, so a failed run can be retried.
        /// </summary>
        private bool dtValwasSet;

        private System.ComponentModel.IContainer components;
        private KryptonPanel panSut;
        private KryptonPanel panZoneSut;
        private KryptonLabel label1;
        private KryptonPanel panEd;
        private KryptonRadioButton rbPotr;
        private KryptonRadioButton rbM;
        private KryptonPanel panTime;
        private KryptonRadioButton rbTech;
        private KryptonRadioButton rb60min;
        private KryptonRadioButton rb30min;
        private TabControl TCSut;
        private ZedGraphControl zedGrSut;
        private TabPage tabSutTxt;
        private TabPage tabSutGr;
        private ToolStrip toolGr;
        private ToolStripButton btGr1;
        private ToolStripButton btGr2;
        private ToolStripButton btGr3;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btLineIncreaseSut;
        private ToolStripButton btLineDecreaseSut;
        private ToolStripButton btnNodes;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripComboBox cbbGraphWidth;
        private System.Windows.Forms.Timer timMaxRefresh;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbLegend;
        private KryptonDataGridView gridSutHeaders;
        private KryptonRadioButton rbBeginInt;
        private KryptonPanel panDate;
        private PelleLia.DateChangeButton btAddMonthE_GR;
        private PelleLia.DateChangeButton btAddDayE_GR;
        private PelleLia.DateChangeButton btDelDayE_GR;
        private PelleLia.DateChangeButton btDelMonthE_GR;
        private PelleLia.DateChangeButton btAddMonthB_GR;
        private PelleLia.DateChangeButton btAddDayB_GR;
        private PelleLia.DateChangeButton btDelDayB_GR;
        private PelleLia.DateChangeButton btDelMonthB_GR;
        private KryptonLabel kryptonLabel14;
        private KryptonLabel labdtSut2;
        private KryptonPanel panLoss;
        private KryptonRadioButton rbWithoutLoss;
        private KryptonRadioButton rbWithLoss;
        private KryptonRadioButton rbLoss;
        private ToolStripSplitButton btGraphLineType;
        private ToolStripMenuItem mnGraphLineHisto;
        private ToolStripMenuItem mnGraphLineSmoothing;
        private ToolStripMenuItem mnGraphLineStandart;
        private KryptonDateTimePicker dtSutEnd;
        private KryptonDateTimePicker dtSutBeg;
        private KryptonPanel panUnits;
        private KryptonRadioButton rbKW;
        private KryptonRadioButton rbMW;
        private ToolStripButton btnSum;
        private KryptonRadioButton rbPercent;
        private KryptonLabel labdtSut1;
        private KryptonButton btDateSet;
        private KryptonPanel panLegend;
        private KryptonButton btLegend;
        private KryptonComboBox cbZoneSut;
        private KryptonComboBox cbTypeSutDt;
        private KryptonDataGridView gridSut;
        private SelectTime stmTime;
        private KryptonPanel panLim;
        private KryptonCheckBox cbLim;
        private KryptonPanel PDRPokaz;
        private ChannelListControl clcDr;
        private KryptonLabel lblDr;
        private KryptonPanel panPred;
        private KryptonCheckBox cbUsePred;
        private KryptonDataGridView gridSutHeaders2;
        private KryptonLabel lblTime;
        private KryptonCheckBox cbAllDS;
        private ToolStripButton btFromZero;

        /// <summary>
        /// Comma-separated channel codes. This default is replaced whenever the channel list or the
        /// all-sources box changes, and clcDr_SelectChanged may append further codes to it.
        /// </summary>
        private string strDr = "1,2,3,4,-1,-2,-3,-4";
        private string selFidersAll = "";

        /// <summary>
        /// noRefresh is true for the whole of setup and is reset to false only as the last step.
        /// </summary>
        public fViewDailyGr(DM _dm, object _mainW, object _viewF) : base(_dm, _mainW, _viewF)
        {
            noRefresh = true;

            // The point size is 792 divided by the horizontal DPI, so it shrinks as DPI grows: 96
            // DPI gives 8.25 and 120 DPI gives 6.6.
            Font = new Font(Font.Name, 792.0f / this.CreateGraphics().DpiX, Font.Style, Font.Unit, Font.GdiCharSet, Font.GdiVerticalFont);

            // SetLang writes into existing combo items by index, so it has to run after
            // InitializeComponent has created them.
            InitializeComponent();
            SetLang();

            // These sizes are read after InitializeComponent because the designer sets them there.
            grdHeadersRowHeight = gridSutHeaders.RowTemplate.Height;

            panSutHeightTime = panSut.Height + 1;
            panSutHeight = panZoneSut.Height + 3;

            zedGrSut.PointValueEvent += zedGraph_PointValueEvent;
            zedGrSut.ZoomEvent += zedGr_ZoomEvent;
            zedGrSut.MouseDownEvent += zedGr_MouseDownEvent;

            Resize += fViewDailyGr_Resize;

            // With window saving off, the form always opens in day mode (index 0). Otherwise
            // SetDTValue restores the mode from fixed dates or from the saved combo index.
            if (!Config.Instance.saveWins)
            { // если последний вид вед. аналогично
                cbTypeSutDt.SelectedIndex = 0;
            }
            else
            {
                SetDTValue();
            }

            dateSet = new List<DateTime> { DateTime.Today };
            noRefresh = false;

        }

        /// <summary>
        /// Applies localized strings to labels, radio buttons, tool tips and combo items. The order
        /// of cbTypeSutDt items matters: 0 day, 1 month, 2 period, 3 last value, 4 set of dates and
        /// 5 day shift are the indices that SutType, SetDTValue and SaveDTValue test. cbbGraphWidth
        /// gets 14 entries, from the whole period at index 0 down to one hour at index 13.
        /// </summary>
        public void SetLang()
        {
            tabSutTxt.Text = Properties.CommonResource.tabText;
            tabSutGr.Text = Properties.CommonResource.tabGraph;

            label1.Text = Properties.CommonResource.mnZoneSut;
            kryptonLabel14.Text = Properties.CommonResource.lblDateType;
            labdtSut1.Text = Properties.CommonResource.lblPeriodStartRN;
            labdtSut2.Text = Properties.CommonResource.lblPeriodEndRN;
            btDateSet.Text = Properties.CommonResource.btChooseDateSet;
            lblDr.Text = Properties.CommonResource.lblCanals;
            rb30min.Text = Properties.CommonResource.rb30min;
            rb60min.Text = Properties.CommonResource.rb60min;

            rbTech.Text = Properties.CommonResource.rbTech;
            rbPotr.Text = Properties.CommonResource.tabConsumption;
            rbM.Text = Properties.CommonResource.cPower;
            rbBeginInt.Text = Properties.CommonResource.lblMetrages;
            rbKW.Text = Properties.CommonResource.kVt;
            rbMW.Text = Properties.CommonResource.MVt;
            rbWithoutLoss.Text = Properties.CommonResource.lblWithoutLoss;
            rbWithLoss.Text = Properties.CommonResource.lblWithLoss;
            rbLoss.Text = Properties.CommonResource.tsLoss;

            cbTypeSutDt.Items[0] = Properties.CommonResource.cbDay;
            cbTypeSutDt.Items[1] = Properties.CommonResource.cbMonth;
            cbTypeSutDt.Items[2] = Properties.CommonResource.cbPeriod;
            cbTypeSutDt.Items[3] = Properties.CommonResource.cbLastValue;
            cbTypeSutDt.Items[4] = Properties.CommonResource.cSetOfDate;
            cbTypeSutDt.Items[5] = Properties.CommonResource.cbSutShift;

            btGr1.ToolTipText = Properties.CommonResource.btnLinearGr;
            btGr2.ToolTipText = Properties.CommonResource.btnColumnGr;
            btGr3.ToolTipText = Properties.CommonResource.btnRoundGr;
            btLineIncreaseSut.ToolTipText = Properties.CommonResource.btnIncLineWidth;
            btLineDecreaseSut.ToolTipText = Properties.CommonResource.btnDecLineWidth;
            btGraphLineType.ToolTipText = Properties.CommonResource.btnLineType;
            mnGraphLineStandart.Text = Properties.CommonResource.mnPlain;
            mnGraphLineSmoothing.Text = Properties.CommonResource.mnSmoothing;
            mnGraphLineHisto.Text = Properties.CommonResource.mnGistogram;
            btnNodes.ToolTipText = Properties.CommonResource.cDisableNodeIcons;
            btnSum.ToolTipText = Properties.CommonResource.lblSum;
            tsbLegend.ToolTipText = Properties.CommonResource.btnHideLegend;
            cbbGraphWidth.ToolTipText = Properties.CommonResource.txtCbScrViewWindow;
            cbbGraphWidth.Items[0] = Properties.CommonResource.cbbAllPeriod;
            cbbGraphWidth.Items[1] = Properties.CommonResource.cbbDayPeriod;
            cbbGraphWidth.Items[2] = Properties.CommonResource.cbbHalfDayPeriod;
            cbbGraphWidth.Items[3] = Properties.CommonResource.cbb11hPeriod;
            cbbGraphWidth.Items[4] = Properties.CommonResource.cbb10hPeriod;
            cbbGraphWidth.Items[5] = Properties.CommonResource.cbb9hPeriod;
            cbbGraphWidth.Items[6] = Properties.CommonResource.cbb8hPeriod;
            cbbGraphWidth.Items[7] = Properties.CommonResource.cbb7hPeriod;
            cbbGraphWidth.Items[8] = Properties.CommonResource.cbb6hPeriod;
            cbbGraphWidth.Items[9] = Properties.CommonResource.cbb5hPeriod;
            cbbGraphWidth.Items[10] = Properties.CommonResource.cbb4hPeriod;
            cbbGraphWidth.Items[11] = Properties.CommonResource.cbb3hPeriod;
            cbbGraphWidth.Items[12] = Properties.CommonResource.cbb2hPeriod;
            cbbGraphWidth.Items[13] = Properties.CommonResource.cbb1hPeriod;

            cbLim.Text = Properties.CommonResource.mnLimits;
            cbUsePred.Text = Properties.CommonResource.cForecast;
            cbAllDS.Text = Properties.CommonResource.txtDataSourceAll2;
            lblTime.Text = Properties.CommonResource.lShift;
        }


        /// <summary>
        /// True only when the text tab is the selected tab. clcDr_SelectChanged uses it to decide
        /// whether the limits panel is shown.
        /// </summary>
        public override bool isTxtMode()
        {
            if (TCSut.SelectedTab != tabSutTxt)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The selected date-mode index, with the meanings set in SetLang. It is -1 when nothing is
        /// selected.
        /// </summary>
        private int SutType { get => cbTypeSutDt.SelectedIndex; }

        

        /// <summary>
        /// Reloads the channel list for the new EType and then restores the stored selection for
        /// calculated or measured data. The selection handler is detached while this runs, so
        /// loading and restoring do not save settings or refresh. Calculated data also forces the
        /// without-loss option.
        /// </summary>
        public override void OnETypeChange()
        {
            clcDr.ChannelsSelect -= clcDr_SelectChanged;
            clcDr.LoadChannels(gn, viewF.EType, false);
            if (viewF.IsCalcData)
            {
                rbWithoutLoss.Checked = true;
                clcDr.SetChannelsStr = Config.Instance.drCalcDataDailyDR;
            }
            else
            {
                clcDr.SetChannelsStr = Config.Instance.drDailyDR;
            }
            clcDr.ChannelsSelect += clcDr_SelectChanged;
            AdjustControls();

        }

        /// <summary>
        /// Does the same as OnETypeChange but keeps the loaded channel list and only reselects the
        /// stored channels before adjusting the controls.
        /// </summary>
        public override void TCTreeChanged()
        {
            clcDr.ChannelsSelect -= clcDr_SelectChanged;
            if (viewF.IsCalcData)
            {
                rbWithoutLoss.Checked = true;
                clcDr.SetChannelsStr = Config.Instance.drCalcDataDailyDR;
            }
            else
            {
                clcDr.SetChannelsStr = Config.Instance.drDailyDR;
            }
            clcDr.ChannelsSelect += clcDr_SelectChanged;
            AdjustControls();
        }


        /// <summary>
        /// When dates are fixed or the view is an info screen, maps viewF.fixType to a combo index
        /// and picker values. Year maps to the period index 2, and period-shift maps to the month
        /// index 1. The three handlers are detached first so these assignments raise no refresh.
        /// Otherwise it restores the saved combo index, using 0 for -1, and in that branch the
        /// index-change handler stays attached.
        /// </summary>
        private void SetDTValue()
        {
            if (dtValwasSet) return;
            try
            {
                if (Config.Instance.fixDT || viewF.scrInfoView)
                {
                    dtSutBeg.ValueChanged -= dtSut1_ValueChanged;
                    dtSutEnd.ValueChanged -= dtSut1_ValueChanged;
                    cbTypeSutDt.SelectedIndexChanged -= cbTypeSutDt_SelectedIndexChanged;
                    if (viewF.fixType == Convert.ToInt32(dtType.day))
                    {
                        cbTypeSutDt.SelectedIndex = 0;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                    }
                    if (viewF.fixType == Convert.ToInt32(dtType.month))
                    {
                        cbTypeSutDt.SelectedIndex = 1;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                        dtSutEnd.Value = new DateTime(viewF.fixY2, viewF.fixM2, viewF.fixD2);
                    }
                    if (viewF.fixType == Convert.ToInt32(dtType.period))
                    {
                        cbTypeSutDt.SelectedIndex = 2;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                        dtSutEnd.Value = new DateTime(viewF.fixY2, viewF.fixM2, viewF.fixD2);
                    }
                    if (viewF.fixType == Convert.ToInt32(dtType.year))
                    {
                        cbTypeSutDt.SelectedIndex = 2;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                        dtSutEnd.Value = new DateTime(viewF.fixY2, viewF.fixM2, viewF.fixD2);
                    }
                    if (viewF.fixType == Convert.ToInt32(dtType.lastval))
                    {
                        cbTypeSutDt.SelectedIndex = 3;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                    }
                    if (viewF.fixType == Convert.ToInt32(dtType.dayshift))
                    {
                        cbTypeSutDt.SelectedIndex = 5;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                        // Shift time is taken from the fixed hour and minute, and seconds are
                        // dropped.
                        stmTime.Value = new TimeSpan(viewF.fixH1, viewF.fixMM1, 0);
                    }
                    if (viewF.fixType == Convert.ToInt32(dtType.periodshift))
                    {
                        cbTypeSutDt.SelectedIndex = 1;
                        dtSutBeg.Value = new DateTime(viewF.fixY1, viewF.fixM1, viewF.fixD1);
                        dtSutEnd.Value = new DateTime(viewF.fixY2, viewF.fixM2, viewF.fixD2);
                    }
                    dtSutBeg.ValueChanged += dtSut1_ValueChanged;
                    dtSutEnd.ValueChanged += dtSut1_ValueChanged;
                    cbTypeSutDt.SelectedIndexChanged += cbTypeSutDt_SelectedIndexChanged;
                }
                else
                {
                    // A saved index of -1, meaning nothing was selected, falls back to day mode.
                    cbTypeSutDt.SelectedIndex = Config.Instance.DailyGrCbTypeSutSelIndex > -1 ? Config.Instance.DailyGrCbTypeSutSelIndex : 0;
                }
                dtValwasSet = true;
            }
            catch (Exception)
            {
                isErr = true;
                cbTypeSutDt.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Under fixDT, stores the current mode and dates in viewF's fixed fields. Only the begin
        /// date is stored for day, last value and day shift, and day shift also stores the hour and
        /// minute. Index 4 (set of dates) stores nothing, so the earlier fixed values remain.
        /// Without fixDT, only the combo index is saved. Unlike SetDTValue, it does not test
        /// scrInfoView.
        /// </summary>
        private void SaveDTValue()
        {
            if (Config.Instance.fixDT)
            {
                if (cbTypeSutDt.SelectedIndex == 0)
                {
                    viewF.fixType = Convert.ToInt32(dtType.day);
                    viewF.fixD1 = dtSutBeg.Value.Day; viewF.fixM1 = dtSutBeg.Value.Month; viewF.fixY1 = dtSutBeg.Value.Year;
                }
                if (cbTypeSutDt.SelectedIndex == 1)
                {
                    viewF.fixType = Convert.ToInt32(dtType.month);
                    viewF.fixD1 = dtSutBeg.Value.Day; viewF.fixM1 = dtSutBeg.Value.Month; viewF.fixY1 = dtSutBeg.Value.Year;
                    viewF.fixD2 = dtSutEnd.Value.Day; viewF.fixM2 = dtSutEnd.Value.Month; viewF.fixY2 = dtSutEnd.Value.Year;
                }
                if (cbTypeSutDt.SelectedIndex == 2)
                {
                    viewF.fixType = Convert.ToInt32(dtType.period);
                    viewF.fixD1 = dtSutBeg.Value.Day; viewF.fixM1 = dtSutBeg.Value.Month; viewF.fixY1 = dtSutBeg.Value.Year;
                    viewF.fixD2 = dtSutEnd.Value.Day; viewF.fixM2 = dtSutEnd.Value.Month; viewF.fixY2 = dtSutEnd.Value.Year;
                }
                if (cbTypeSutDt.SelectedIndex == 3)
                {
                    viewF.fixType = Convert.ToInt32(dtType.lastval);
                    viewF.fixD1 = dtSutBeg.Value.Day; viewF.fixM1 = dtSutBeg.Value.Month; viewF.fixY1 = dtSutBeg.Value.Year;
                }
                if (cbTypeSutDt.SelectedIndex == 5)
                {
                    viewF.fixType = Convert.ToInt32(dtType.dayshift);
                    viewF.fixD1 = dtSutBeg.Value.Day; viewF.fixM1 = dtSutBeg.Value.Month; viewF.fixY1 = dtSutBeg.Value.Year;
                    viewF.fixH1 = stmTime.Value.Hours; viewF.fixMM1 = stmTime.Value.Minutes;
                }
            }
            else
            {
                Config.Instance.DailyGrCbTypeSutSelIndex = SutType;
            }
        }

        /// <summary>
        /// Shared handler for the channel list, the all-sources box and the option radio buttons.
        /// Channel changes rebuild strDr and refresh, then return early, so they skip the panel
        /// layout and SaveDTValue. Every other sender goes through layout, option-specific steps,
        /// zone colours, SaveDTValue and RefreshData.
        /// </summary>
        private void clcDr_SelectChanged(object sender, EventArgs e)
        {
            if (sender == clcDr || sender == cbAllDS)
            {
                // The configuration gets the plain selection before any codes are appended below,
                // so appended codes are not persisted.
                strDr = clcDr.GetChannelsStr;
                if (viewF.IsCalcData)
                {
                    Config.Instance.drCalcDataDailyDR = strDr;
                }
                else
                {
                    Config.Instance.drDailyDR = strDr;
                }

                List<int> drstr = clcDr.GetChannelsList;
                // When quadrants are enabled and EType is 1, channel 3 adds -1,-2 and channel 4
                // adds -3,-4. For example, a selection of 1,3 becomes 1,3,-1,-2.
                if (drstr.Contains(3) && Config.Instance.ShowQuadrant && viewF.EType == 1) strDr += ",-1,-2";
                if (drstr.Contains(4) && Config.Instance.ShowQuadrant && viewF.EType == 1) strDr += ",-3,-4";

                // For every TYPESOURCE row, each code is offset by the row's val and added if not
                // already present. With codes 1,3 and a val of 100, 101 and 103 are added to the
                // list.
                if (cbAllDS.Checked)
                {
                    List<int> drslist = new List<int>();
                    List<string> dsalllist = new List<string>();

                    drslist = strDr.Split(',').Select(x => int.Parse(x)).ToList();
                    dsalllist = strDr.Split(',').Select(x => x).ToList();
                    gn.ExecQry (ds, "tblDRall", "select val, name_param from sp_list where denom = 'TYPESOURCE' ");
                    foreach (DataRow rowds in ds.Tables[ "tblDRall" ].Rows)
                    {
                        foreach (int dsstr in drslist)
                        {
                            int chAdd = int.Parse(rowds[0].ToString()) + dsstr;
                            if (!dsalllist.Contains(chAdd.ToString()))
                            {
                                dsalllist.Add(chAdd.ToString());
                            }                            
                        }                        
                    }

                    if (dsalllist.Any())
                    {
                        strDr = string.Join(",", dsalllist.ToArray());
                    }
                }

                RefreshData();
                return;
            }

            // Switching radio buttons raises an event for the button that turns off as well as for
            // the one that turns on. Returning on the unchecked one makes the rest run once per
            // switch.
            if (sender.GetType() == typeof (KryptonRadioButton) && !((KryptonRadioButton) sender).Checked) return;

            // The limits panel appears only for power mode, a zone other than the first, the text
            // tab and EType 1. The panels after it are then chained with 3-pixel gaps: with panEd
            // at Left 10 and Width 100, panLim sits at 113 and panUnits at 181.
            if (rbM.Checked && cbZoneSut.SelectedIndex != 0 && isTxtMode() && viewF.EType == 1)
            {
                panLim.Visible = true;
                panLim.Width = 65;
                panLim.Left = panEd.Left + panEd.Width + 3;
                panUnits.Left = panLim.Left + panLim.Width + 3;
                panLoss.Left = panUnits.Left + panUnits.Width + 3;
                panLegend.Left = panLoss.Left + panLoss.Width + 3;
            }
            else
            {
                // When hidden, limits are unchecked and the panel shrinks to 1 pixel, and the
                // following panels are placed with no gaps.
                panLim.Visible = false;
                cbLim.Checked = false;
                panLim.Width = 1;
                panLim.Left = panEd.Left + panEd.Width;
                panUnits.Left = panLim.Left + panLim.Width;
                panLoss.Left = panUnits.Left + panUnits.Width;
                panLegend.Left = panLoss.Left + panLoss.Width;
            }

            if (sender == rbTech)
            {
                // Technical mode forces the without-loss option.
                rbWithoutLoss.Checked = true;
            }
            else if (sender == rbKW || sender == rbMW)
            {
                // This sets a program-wide flag, so the unit choice reaches beyond this form.
                MainVar.useMW = !rbKW.Checked;
            }
            else if (sender == rbWithoutLoss || sender == rbWithLoss || sender == rbLoss)
            {
                // Persists the loss option as 0 without loss, 1 with loss or 2 losses only.
                Config.Instance.DailyGrPanLossRb = (byte) (rbWithoutLoss.Checked ? 0 : rbWithLoss.Checked ? 1 : 2);
            }
            else if (sender == rb30min || sender == rb60min)
            {
                // The shift picker steps by the chosen interval. Moving to 60 minutes when the
                // time is on a half hour moves it back by 30 minutes, so 07:30 becomes 07:00.
                stmTime.Interval = TimeSpan.FromMinutes(rb30min.Checked ? 30 : 60);
                if (stmTime.Value.Minutes == 30 && rb60min.Checked)
                {
                    stmTime.Value = stmTime.Value.Subtract(TimeSpan.FromMinutes(30));
                }
            }

            // With a zone chosen, loads its work data for curSutDate and fills the zone colours on
            // an hourly or half-hourly grid, depending on rb60min.
            if (cbZoneSut.Text != "")
            {
                int zone = Convert.ToInt32(cbZoneSut.SelectedValue);
                fillZoneColorArray(getZoneWorkDataSet(curSutDate, zone, true).Tables["t_ZonesWork"], rb60min.Checked);
            }

            SaveDTValue();
            RefreshData();
        }

        /// <summary>
        /// Reads a meter serial for a feeder. The cast type depends on the database (varchar2(20)
        /// for ORA, otherwise varchar), and the function name carries MainVar.FuncPrefix. The
        /// integer id is formatted straight into the SQL text.
        /// </summary>
        string GetSchetSerial(int fiderId)
        {
            string sql = string.Format("SELECT cast(serial as {2}) FROM t_schet WHERE idschet = {1}fgetidschet({0}, null)",
                fiderId, MainVar.FuncPrefix, MainVar.cDB_TYPE == "ORA" ? "varchar2(20)" : "varchar");
            return gn.GetString(sql);
        }

        /// <summary>
        /// Joins meter parameters to meters and returns the BILLING_SERIAL value for the given
        /// feeder. It reads through GetStringNE rather than GetString.
        /// </summary>
        public string GetSchetSerialBilling(int fiderId)
        {
            string sql = string.Format("select val from t_schetparam p inner join t_schet s on p.idschet = s.idschet where paramname = 'BILLING_SERIAL' and idfiders = {0} ",
              fiderId);
            return gn.GetStringNE(sql);
        }


        /// <summary>
        /// Reads the feeder's eiccode by id, with the integer formatted straight into the SQL text.
        /// </summary>
        string GetEIC(int fiderId)
        {
            string sql = string.Format("SELECT eiccode FROM t_fiders WHERE idfiders = {0}", fiderId);
            return gn.GetString(sql);
        }
        
    }
}
