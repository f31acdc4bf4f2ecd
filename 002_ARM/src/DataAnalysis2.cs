/*
 * A data-analysis window that shows data for the feeders chosen in a tree, or for a preset feeder
 * list, across several tab pages. At load it sets up a feeder tree and a request-point tree,
 * restores window geometry and filter choices from Config.Instance, and then either loads the tree
 * or refreshes data at once. The refresh button zeroes the shared counters, calls RefreshData,
 * turns the counters into summary labels and then calls RefreshGrid. PreparePanel shows or hides
 * toolbar controls to suit the selected tab. On closing, geometry and the event filter index are
 * written back to Config.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Npgsql;
using System.Globalization;
using System.Drawing;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using MWControls;
using ARM.Common;
using ARM.Properties;

namespace ARM
{
    public partial class DataAnalysis2 : Form
    {
        private readonly DM dm;
        private bool isRefresh;
        private bool showBt;
        private bool useDataSources;

        /// <summary>
        /// True only when the source list is visible and the selection holds something other than
        /// the lone 0 that getListSource uses for "no filter". For example, {0} or an empty list
        /// gives false, while {3} or {0,3} gives true.
        /// </summary>
        bool isCheckSource
        {
            get
            {
                return cbListS.Visible && (selSource.Count > 1 || (selSource.Count == 1 && !selSource.Contains(0)));
            }
        }
        const int colWidth = 51;
        const int colWidthSmall = 5;
        bool isB;
        int ik, kolAll, kolFull, kolFullA, kolFullB, kolColumns;
        double procFull, procFullA, procFullB;
        int endMonth;
        double procEndDay;
        int endMonthFiltr;
        double procEndDayFiltr;
        List<int> lstPort = new List<int>();
        List<int> lstFider = new List<int>();
        /// <summary>
        /// Every colour key starts as false. The keys come from Rcode2Color, so two codes that map
        /// to one colour would make this initializer throw at construction, because Dictionary
        /// rejects a duplicate key.
        /// </summary>
        Dictionary<Color, bool> checkLocal = new Dictionary<Color, bool>()
                                {
                                    {Color.Empty, false},
                                    {Color.White, false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.BypassFiderData), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.FromMaketData), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.Manual), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.ManualFixed), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.CalculatedData), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.CalculatedDataNotFull), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.FillData), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.CompensationData), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.NotFull), false},
                                    {MainVar.Rcode2Color(MainVar.Rcode.NoData), false},
                                };
        Dictionary<Color, bool> checkAnalysisLocal = new Dictionary<Color, bool>()
                                {
                                    {Color.Empty, false},
                                    {Color.LightGreen, false},
                                    {Color.Gold, false},
                                    {Color.OrangeRed, false},
                                    {Color.LightGray, false},
                                    {Color.Violet, false}
                                };
        readonly int[] CodeArr = new int[] { -100, 1, 2, 10, 11, 12, 13, 14, 15, 16, 17, 103, 109, 110, 111, 112, 113, 114, 116, 117, 118, 119, 120, 121 };
        /// <summary>
        /// An empty string means no preset feeders. LoadFormParam then resets the calendar "today"
        /// dates, and the Load handler builds the tree instead of refreshing data straight away.
        /// </summary>
        private string listFiders = "";

        private readonly List<string> listFidersHistory = new List<string>();
        private readonly Dictionary<string, string> fiderDR = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> listFiderDR = new Dictionary<string, List<string>>();
        /// <summary>
        /// Filled by getListSource. It holds source ids, or the single value 0 when no source
        /// filter applies.
        /// </summary>
        private List<int> selSource = new List<int>();
        private bool needFilterRefresh = true;
        private int newSortColumn;
        private ListSortDirection newColumnDirection;
        /// <summary>
        /// Set to true in both constructors. SetLang reads it to decide whether to add the script
        /// entry to the event filter.
        /// </summary>
        private readonly bool useScript;
        private DateTime dtStartfilt;
        private DateTime dtEndfilt;

        private KryptonDataGridView GrdGr;
        private KryptonPanel kryptonPanel1;
        private KryptonButton BtRefresh;
        private KryptonLabel lTo;
        private KryptonLabel lFrom;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private KryptonDateTimePicker EdDtStart;
        private KryptonDateTimePicker EdDtEnd;
        private KryptonButton btToExcel;
        private StatusStrip stsGr;
        private ToolStripProgressBar pbGr;
        private KryptonSplitContainer sc;
        private KryptonNavigator TCTree;
        private KryptonPage tabTreeFider;
        private KryptonPage tabTreePort;
        private KryptonNavigator TC;
        private KryptonPage tabGr;
        private KryptonPage tabGr30;
        private KryptonPage tabAutoread;
        private KryptonDataGridView GrdGr30;
        private StatusStrip stsGr30;
        private ToolStripStatusLabel lbCountGr30;
        private ToolStripProgressBar pbGr30;
        private KryptonDataGridView GrdAutoread;
        private StatusStrip stsAutoread;
        private ToolStripStatusLabel lbCountAutoread;
        private ToolStripProgressBar pbAutoread;
        private ToolStripStatusLabel lbCountGr;
        private KryptonPage tabEvent;
        private KryptonDataGridView GrdEvent;
        private StatusStrip stsEvent;
        private ToolStripStatusLabel lbCountEvent;
        private ToolStripProgressBar pbEvent;
        private KryptonSplitContainer scEvent;
        private KryptonDataGridView GrdDetail;
        private KryptonComboBox cbFltEvent;
        private KryptonPanel kryptonPanel6;
        private KryptonCheckBox cbCritical;
        private KryptonLabel lbDevice;
        private KryptonComboBox cbFilter;
        private KryptonLabel lFilter;
        private KryptonCheckBox cbDelDuplicates;
        private PictureBox pictureBox1;
        private KryptonButton btLegend;
        private KryptonButton btLegendMain;
        private KryptonButton btnConf;
        private KryptonButton btnStat;
        private KryptonContextMenuItems kryptonContextMenuItems1;
        private ContextMenuStrip pmnGr30Cell;
        private ToolStripMenuItem pmnGr30ShowData;
        private ToolStripMenuItem pmnGr30ShowLog;
        private ContextMenuStrip pmnAutoreadCell;
        private ToolStripMenuItem pmnAutoreadShowLog;
        private DataGridViewTextBoxColumn colDt;
        private DataGridViewTextBoxColumn colObjPath;
        private DataGridViewTextBoxColumn colPoint;
        private DataGridViewTextBoxColumn colDescr;
        private DataGridViewTextBoxColumn colGostCode;
        private KryptonCheckBox chbOnlyActive;
        private KryptonHeaderGroup hgrFiders;
        private TreeFinder trfFiders;
        private SortButton sortBtnFiders;
        private NodeTypeSelect nodeTypeSelect;
        private TreeControl TreeFiders;
        private KryptonHeaderGroup hgrPorts;
        private TreeFinder trfPorts;
        private SortButton sortButtonPorts;
        private TreeControl TreePorts;
        private KryptonCheckBox chbCurrent;
        private KryptonPage tabLastAutoread;
        private KryptonDataGridView GrdLastAutoread;
        private StatusStrip stsAutoreadLast;
        private ToolStripStatusLabel lbCountAutoreadLast;
        private ToolStripProgressBar pbAutoreadLast;
        private ContextMenuStrip mnAccPoint;
        private ToolStripMenuItem pmnEditAccPoint;
        private ToolStripMenuItem pmnGr30EditRequestPoint;
        private ToolStripMenuItem pmnAutoreadEdit;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private ToolStripMenuItem pmnGr30EditMeter;
        private ToolStripMenuItem pmnGr30ShowSostav;
        private ToolStripMenuItem pmnGr30ShowAllSostav;
        private KryptonButton btBack;
        private KryptonCheckBox cbScript;
        private KryptonButton btRemoteReq;
        private KryptonLabel textKol;
        private KryptonLabel textKol3;
        private KryptonLabel textKol2;
        private KryptonLabel textKol4;
        private KryptonLabel textKol5;
        private KryptonLabel textKol6;
        private DataSourcesListControl cbListS;

		public DataAnalysis2(DM dm_)
        {
            InitializeComponent();
            dm = dm_;
            useScript = true;
            SetLang();
        }

		/// <summary>
		/// Opens the form preset for a given feeder list and period. Only the tab page chosen by
		/// tabIndex is kept. Index 0 is the graph page, 1 the 30-minute page, 2 autoread, 3 events
		/// and 4 last autoread. Any other value leaves the navigator with no pages.
		/// </summary>
		public DataAnalysis2(DM dm_, string fiders, DateTime dtStart, DateTime dtEnd, int tabIndex)
        {
            InitializeComponent();
            dm = dm_;
            listFiders = fiders;
            useScript = true;

			// SetLang must run before the pages are cleared, because it sets the text of every
			// page, including those about to be removed.
			SetLang();

			TC.Pages.Clear();
			switch (tabIndex)
			{
				case 0:
					TC.Pages.Add(tabGr);
					cbFltEvent.Visible = false;
					break;
				// 30мин пакеты
				case 1:
					TC.Pages.Add(tabGr30);
					cbFltEvent.Visible = false;
					break;
				case 2:
					TC.Pages.Add(tabAutoread);
					cbFltEvent.Visible = false;
					break;
				// события
				case 3:
					TC.Pages.Add(tabEvent);
					// The event filter combo is shown only for the events page.
					cbFltEvent.Visible = true;
					break;
				case 4:
					TC.Pages.Add(tabLastAutoread);
					cbFltEvent.Visible = false;
					break;
				default:
					break;
			}

			EdDtStart.Value = dtStart;
			EdDtEnd.Value = dtEnd;

			// The tree panel is collapsed because the feeders are already given by the caller.
			sc.Panel1Collapsed = true;
		}

        /// <summary>
        /// Fills captions, tooltips and column headers from CommonResource. It writes Items[0] to
        /// Items[2] of cbFltEvent in place, so the combo must already hold at least three items
        /// from InitializeComponent. The script entry, by contrast, is appended. Each constructor
        /// calls this method once.
        /// </summary>
        public void SetLang()
        {
            this.Text=CommonResource.mnDataAnalysis;
            tabTreePort.Text=CommonResource.tabTreePort;
            tabTreeFider.Text=CommonResource.tabTreeFider;
            nodeTypeSelect.HeaderText=CommonResource.cTypeGroup;

            lFrom.Text=CommonResource.lblFrom;
            lTo.Text=CommonResource.lblTo;

            cbFltEvent.Items[0] = CommonResource.cAllPoints;
            cbFltEvent.Items[1] = CommonResource.cbCriticEv;
            cbFltEvent.Items[2] = CommonResource.cbAllEv;
            if (useScript)
                cbFltEvent.Items.Add(CommonResource.cbScriptEv);

            tabGr.Text=CommonResource.tabTGr;
            tabGr30.Text=CommonResource.tab30Gr;
            tabAutoread.Text = CommonResource.cAutoread;
            tabLastAutoread.Text = CommonResource.tabAutoreadLast; 
                
            tabEvent.Text=CommonResource.tabEv;
            lbDevice.Text=CommonResource.lblDescrEv;
            cbCritical.Text=CommonResource.cbShowOnlyCritical;
            cbDelDuplicates.Text=CommonResource.cbDelDuplicates;
            cbScript.Text = CommonResource.cbShowOnlyScript;
            lFilter.Text = CommonResource.cFilter + ":";

            // One ToolTip instance serves all the toolbar buttons.
            ToolTip tlp=new ToolTip();
            tlp.SetToolTip(BtRefresh,CommonResource.btRefresh);
            tlp.SetToolTip(btnStat, CommonResource.cFiderSummary);
            tlp.SetToolTip(btToExcel,CommonResource.mnExcelExport);
            tlp.SetToolTip(btnConf,CommonResource.btAnalysisOptions);
            tlp.SetToolTip(btLegendMain,CommonResource.btAnalysisColors);
            tlp.SetToolTip(btLegend,CommonResource.btAnalysisColorsExt);
            tlp.SetToolTip(btBack,CommonResource.cBack);
            tlp.SetToolTip(btRemoteReq, CommonResource.cRequest);
            colDt.HeaderText = CommonResource.cDateTime;
            colObjPath.HeaderText = CommonResource.cObjPath;
            colPoint.HeaderText = CommonResource.cPoint;
            colDescr.HeaderText = CommonResource.cEvScript;
            chbOnlyActive.Text = CommonResource.cActivOnly;
            chbCurrent.Text = CommonResource.chbCurrent;
            pmnGr30EditRequestPoint.Text = CommonResource.pmnEditRequestPoint;
            pmnGr30EditMeter.Text = CommonResource.pmnEditMeter;
            pmnGr30ShowData.Text = CommonResource.pmnShowData;
            pmnGr30ShowLog.Text = CommonResource.pmnShowLog;
            pmnAutoreadShowLog.Text = CommonResource.pmnShowLog;
            pmnAutoreadEdit.Text = CommonResource.pmnEditRequestPoint;
            pmnGr30ShowSostav.Text = CommonResource.pmnShowSostav;
            pmnGr30ShowAllSostav.Text = CommonResource.pmnShowAllSostav;
        }

        //Инициализация координат экранной формы
        public void LoadFormParam()
        {
            // Saved size and position are applied only when the saved state is not maximized. A
            // size counts only if both dimensions are positive, and a location only if both
            // coordinates are non-negative, so an unset zero or negative value is ignored.
            if (Config.Instance.DataAnalysis2FormState != FormWindowState.Maximized)
            {
                if (Config.Instance.DataAnalysis2Size.Width > 0 && Config.Instance.DataAnalysis2Size.Height > 0)
                    Size = Config.Instance.DataAnalysis2Size;

                if (Config.Instance.DataAnalysis2Point.X >= 0 && Config.Instance.DataAnalysis2Point.Y >= 0)
                    Location = Config.Instance.DataAnalysis2Point;
            }
            // The window state and splitter distance are applied whatever the saved state. This
            // also sets the splitter of a panel that the preset constructor has collapsed.
            WindowState = Config.Instance.DataAnalysis2FormState;
            this.sc.SplitterDistance = Config.Instance.DataAnalysis2SpliterDist;

            if (listFiders == "")
            {
                this.EdDtStart.CalendarTodayDate = DateTime.Now;
                this.EdDtEnd.CalendarTodayDate = DateTime.Now;
            }

            // The handler is detached while the saved value is applied, so restoring the checkbox
            // does not run chbOnlyActive_CheckedChanged during loading.
            chbOnlyActive.CheckedChanged -= chbOnlyActive_CheckedChanged;
            chbOnlyActive.Checked = Config.Instance.DataAnalysis2OnlyActive;
            chbOnlyActive.CheckedChanged += chbOnlyActive_CheckedChanged;
        }

        /// <summary>
        /// Size and location are saved only when the window is not maximized, so the normal bounds
        /// are not overwritten by the maximized ones. After that the whole config is saved.
        /// </summary>
        public void SaveFormParam()
        {
            if (WindowState != FormWindowState.Maximized)
            {
                Config.Instance.DataAnalysis2Size = Size;
                Config.Instance.DataAnalysis2Point = Location;
            }
            Config.Instance.DataAnalysis2FormState = WindowState;
            Config.Instance.DataAnalysis2SpliterDist = sc.SplitterDistance;
            Config.Instance.DataAnalysis2OnlyActive = chbOnlyActive.Checked;
            Config.Instance.Save();
        }

        /// <summary>
        /// Each handler is detached before its saved value is set and attached again afterwards.
        /// Otherwise restoring the filter index would run cbFlt_SelectedIndexChanged and so
        /// RefreshGrid before any data has been loaded.
        /// </summary>
        void LoadFilters()
        {
            // закладка событий
            cbFltEvent.SelectedIndexChanged -= new EventHandler(cbFlt_SelectedIndexChanged);
            cbFltEvent.SelectedIndex = Config.Instance.DataAnalysis2CbFltEventIndex;
            cbFltEvent.SelectedIndexChanged += new EventHandler(cbFlt_SelectedIndexChanged);

            cbCritical.CheckedChanged -= new EventHandler(cbCritical_CheckedChanged);
            cbCritical.Checked = Config.Instance.DataAnalysis2CbCriticalChecked;
            cbCritical.CheckedChanged += new EventHandler(cbCritical_CheckedChanged);

            cbScript.CheckedChanged -= new EventHandler(cbScript_CheckedChanged);
            cbScript.Checked = Config.Instance.DataAnalysis2CbScriptChecked;
            cbScript.CheckedChanged += new EventHandler(cbScript_CheckedChanged);
        }

        /// <summary>
        /// Only the event filter index is written here. The critical and script checkbox states are
        /// read by LoadFilters but not saved by this method.
        /// </summary>
        void SaveFilters()
        {
            Config.Instance.DataAnalysis2CbFltEventIndex = cbFltEvent.SelectedIndex;
        }

        /// <summary>
        /// Shows or hides toolbar controls to suit the selected tab. When no known page is selected
        /// (TabType.None), the switch changes nothing, and only the legend and remote-request lines
        /// after it take effect.
        /// </summary>
        void PreparePanel()
        {
            switch (GetTabIndex)
            {
                case (TabType.Gr):
                case (TabType.Gr30):
                case (TabType.Autoread):
                    chbCurrent.Visible = GetTabIndex == TabType.Autoread;

                    cbFltEvent.Visible = false;
                    btLegend.Visible = btLegendMain.Visible = true;
                    btnConf.Visible = true;
                    lFrom.Visible = true;
                    lTo.Visible = true;
                    EdDtStart.Visible = true;
                    EdDtEnd.Visible = true;
                    // useDataSources must already be set when this runs. The Load handler queries
                    // it just before calling PreparePanel.
                    cbListS.Visible = useDataSources;
                    break;
                case TabType.LastAutoread:
                    chbCurrent.Visible = false;
                    cbFltEvent.Visible = false;
                    btLegend.Visible = btLegendMain.Visible = false;
                    btnConf.Visible = false;
                    pbAutoreadLast.Visible = false;
                    cbListS.Visible = false;
                    break;
                case (TabType.Event):
                    cbFltEvent.Visible = false;
                    chbCurrent.Visible = false;

                    // The event case hides the filter combo and then shows it again, so the net
                    // result is that it stays visible.
                    cbFltEvent.Visible = true;
                    btLegend.Visible = btLegendMain.Visible = false;
                    btnConf.Visible = true;
                    lFrom.Visible = true;
                    lTo.Visible = true;
                    EdDtStart.Visible = true;
                    EdDtEnd.Visible = true;
                    cbScript.Visible = useScript;
                    cbListS.Visible = false;
                    break;
            }
            // This overrides the btLegend visibility set in the switch. The extended legend shows
            // on the 30-minute tab only when DataAnalysis2Rcodes is on, and on the autoread tab
            // only when DataAnalysis2RcodesAu is on. On every other tab it is hidden.
            btLegend.Visible = (GetTabIndex != TabType.LastAutoread && GetTabIndex == TabType.Gr30 && Config.Instance.DataAnalysis2Rcodes) ||
                               (GetTabIndex == TabType.Autoread && Config.Instance.DataAnalysis2RcodesAu);

            // The remote request button is hidden on every tab.
            btRemoteReq.Visible = false;
        }

        /// <summary>
        /// The trees are set up before LoadFormParam and LoadFilters run. The feeder tree is
        /// multi-select with links and calculated data, and the port tree shows meters. Without a
        /// preset feeder list the tree is loaded; with one, data is refreshed right away.
        /// </summary>
        private void DataAnalysis2_Load(object sender, EventArgs e)
        {
            TreeFiders.SchemeTree.ImageList = MainVar.ilConfTree;
            TreeFiders.Type = TreeControl.eTreeType.ARMTree;
            TreeFiders.TreeDM = dm;
            TreeFiders.Param.useLink = true;
            TreeFiders.Param.useCalcData = true;
            TreeFiders.Param.multiSelect = true;
            TreeFiders.OldFinderPanel = hgrFiders;
            TreeFiders.OldTreeFinder = trfFiders;
            TreeFiders.OldSortBtn = sortBtnFiders;
            TreeFiders.ShowFilter = MainVar.UseFilterTree;
            TreeFiders.UseMultiSelect = true;
            trfFiders.Tree = TreeFiders.SchemeTree;

            TreePorts.SchemeTree.ImageList = MainVar.ilConfTree;
            TreePorts.Type = TreeControl.eTreeType.ReqPoint;
            TreePorts.TreeDM = dm;
            TreePorts.Param.showMeters = true;
            TreePorts.OldFinderPanel = hgrPorts;
            TreePorts.OldTreeFinder = trfPorts;
            TreePorts.OldSortBtn = sortButtonPorts;
            TreePorts.ShowFilter = MainVar.UseFilterTree;
            trfPorts.Tree = TreePorts.SchemeTree;

            LoadFormParam();
            LoadFilters();
            MainVar.LoadSourceTypes(true, cbListS);

            // Progress bars and count labels stay hidden until a refresh has counts to show.
            pbGr30.Visible = pbEvent.Visible = pbAutoread.Visible = pbGr.Visible = textKol3.Visible = textKol2.Visible = textKol.Visible = textKol6.Visible = textKol5.Visible = textKol4.Visible = false;

            if (listFiders == "")
            {
                LoadTree();
            }
            else
            {
                RefreshData();
            }

            // The graph page is removed when the config disables it, even if the preset
            // constructor chose it.
            if (!Config.Instance.ShowGrInAnalysis)
            {
                TC.Pages.Remove(tabGr);
            }

            SetAccess();

            // Data-source filtering is turned on only when an sp_list row with denom TYPESOURCE
            // exists.
            useDataSources = dm.Exists("select 1 from sp_list where denom='TYPESOURCE'");
            PreparePanel();
        }

        /// <summary>
        /// The point-editing context menu is disabled while the configuration is read-only.
        /// </summary>
        private void SetAccess()
        {
            mnAccPoint.Enabled = !MainVar.ConfReadOnly;
        }

        /// <summary>
        /// Geometry and the event filter index are saved on every close, whatever the close reason.
        /// </summary>
        private void DataAnalysis2_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveFormParam();
            SaveFilters();
        }

        /// <summary>
        /// Selecting a node that is not FIDER, CALCDATA or SHINA drops the current multi-selection
        /// and selects that node alone. Selecting one of those types instead removes every other
        /// type from the existing selection, so feeder-like nodes are never mixed with other nodes.
        /// </summary>
        private void TreeFiders_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (((ViewTreeNode)e.Node).TypeDenom != "FIDER" && ((ViewTreeNode)e.Node).TypeDenom != "CALCDATA" && ((ViewTreeNode)e.Node).TypeDenom != "SHINA")
            {
                TreeFiders.ClearSelNodes();
                TreeFiders.SelectNode(e.Node, false);
            }
            else
            {
                // Each outer pass removes at most one non-feeder node and then breaks out of the
                // foreach. It must break, because removing from SelNodes while enumerating its
                // Values would throw. The outer loop repeats once per node selected at the start.
                // For example, with 3 nodes selected and 2 of them non-feeders, the first pass
                // removes one, the second removes the other and the third finds nothing to remove.
                if (TreeFiders.SelNodes != null)
                    for (int i = TreeFiders.SelNodes.Count, j = 0; j < i; j++)
                        foreach (MWTreeNodeWrapper nw in TreeFiders.SelNodes.Values)
                            if (((ViewTreeNode)nw.Node).TypeDenom != "FIDER" && ((ViewTreeNode)nw.Node).TypeDenom != "CALCDATA" && ((ViewTreeNode)nw.Node).TypeDenom != "SHINA")
                            {
                                MWTreeNodeWrapper.Deselect(nw);
                                TreeFiders.LowlightNode(nw.Node);
                                TreeFiders.SelNodes.Remove(nw.Node.GetHashCode());
                                break;
                            }
            }
        }

        /// <summary>
        /// Zeroes the counters, takes the filter dates from the date pickers (date part only) and
        /// calls RefreshData. The counters it reads back afterwards then come from that refresh
        /// alone.
        /// </summary>
        private void BtRefresh_Click(object sender, EventArgs e)
        {
           
            ik = kolAll = kolFull  = 0;
            procFull = 0;
            endMonth = 0;
            dtStartfilt = EdDtStart.Value.Date;
            dtEndfilt = EdDtEnd.Value.Date;
            this.RefreshData();
            textKol.Text = textKol2.Text = textKol3.Text = "";
            if (kolAll > 0)
            {
                // The percentages use integer division before they are stored in a double, so they
                // are truncated. For example, kolFull 2 and kolAll 3 give 200/3 = 66, not 66.67.
                // They stay 0 unless kolColumns is positive.
                procFull = kolColumns > 0 && kolAll > 0 ? kolFull*100/kolAll : 0;
                procEndDay = kolColumns > 0 && kolAll > 0 ? endMonth*100/kolAll : 0;
                textKol.Visible = textKol2.Visible = textKol3.Visible = true;
                btnStat.Visible = true;
                // The first letter of the resource string is upper-cased and the rest is kept as
                // it is. Substring(0,1) requires the resource to be non-empty.
                string s = CommonResource.cPoint1.Substring(0,1).ToUpper()+CommonResource.cPoint1.Remove(0,1)+": " + kolAll;
                textKol.Text = s;
                s = string.Format(CultureInfo.InvariantCulture, "На послед. день: {0:#0} шт | {1:#0} %", endMonth, procEndDay);
                textKol2.Text = s;
                s = string.Format(CultureInfo.InvariantCulture, "За период: {0:#0} шт | {1:#0} %", kolFull, procFull);
                textKol3.Text = s;
            }
            else
            {
                // With no points counted, the three summary labels are hidden, but btnStat keeps
                // whatever visibility it had before.
                textKol.Visible = textKol2.Visible = textKol3.Visible = false;
            }
            // RefreshGrid runs after the labels are updated, whether or not any points were found.
            RefreshGrid();
        }

        /// <summary>
        /// Any change of the event filter redraws the grid without reloading data.
        /// </summary>
        private void cbFlt_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshGrid();
        }

        private void btToExcel_Click(object sender, EventArgs e)
        {
            ToExcel();
        }

        /// <summary>
        /// Matches the selected page by reference to each known tab. It returns None when no page
        /// is selected or the page is not one of the five.
        /// </summary>
        private TabType GetTabIndex
        {
            get
            {
                if (TC.SelectedPage == tabGr)
                    return TabType.Gr;
                if (TC.SelectedPage == tabGr30)
                    return TabType.Gr30;
                if (TC.SelectedPage == tabAutoread)
                    return TabType.Autoread;
                if (TC.SelectedPage == tabEvent)
                    return TabType.Event;
                if (TC.SelectedPage == tabLastAutoread)
                    return TabType.LastAutoread;
                return TabType.None;
            }
        }

        /// <summary>
        /// Rebuilds the source filter from the source list control. The result is never empty: it
        /// holds 0 when filtering is off or nothing is chosen.
        /// </summary>
        public void getListSource()
        {
            selSource.Clear();
            // With data sources disabled, the filter is just the single value 0, and isCheckSource
            // then returns false.
            if (!useDataSources)
            {
                selSource.Add(0);
                return;
            }
            // This takes a copy of the control's list. An empty selection
            // becomes 0, meaning no filter. A -1 entry stands for every source, so the whole list
            // of available sources replaces the selection.
            selSource = new List<int>(cbListS.DataSourcesList);
            if (selSource.Count == 0)
                selSource.Add(0);
            if (selSource.Contains(-1))
            {
                selSource.Clear();
                selSource = new List<int>(cbListS.AllDataSourcesList);
            }
        }  
    }
}
