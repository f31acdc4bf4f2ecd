/*
 * Lets an operator pick a node of the feeder tree and then watches it live: a 24-hour
 * plan-versus-fact grid and a panel of current quality readings. On Start, the selected feeder ids
 * come from the tree, and each id's paramMonitor value gives it a role: plan, fact, or quality
 * slot 1 to 6. Two timers then begin: RefreshGRTimer redraws the grid through DrawGrGrd every 60
 * s, and RefreshQuality refreshes the labels every 3 s. DrawGrGrd fills the hourly arrays plangr,
 * factgr, razngr and percentgr, and grdView_CellFormatting colours cells from them. In demo mode
 * both refreshes use random numbers instead of database queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.Common
{
    public class MonControlForm : Form
    {
        /// <summary>
        /// Data access object taken from MainVar.localDM; the queries in this form go through it,
        /// and the tree control is also given it.
        /// </summary>
        public readonly DM dm;
        /// <summary>
        /// Comma-separated feeder ids returned by the tree on Start; the value "0" means no node is
        /// selected.
        /// </summary>
        private string selFiders;
        /// <summary>
        /// Id of the feeder whose paramMonitor value is "8"; its hourly rows fill the plan row of
        /// the grid.
        /// </summary>
        private int fPlan;
        /// <summary>
        /// Id of the feeder whose paramMonitor value is "9"; its hourly rows fill the fact row of
        /// the grid.
        /// </summary>
        private int fFact;
        /// <summary>
        /// Size of points and valpoints; the role lookups use slots 1 to 9, so slot 0 is never
        /// matched.
        /// </summary>
        private const int Maxpoints = 10;
        /// <summary>
        /// Non-zero entries of points joined by ", " in slot order, used as the IN list of the
        /// quality query; for example points[1]=12 and points[3]=40 give "12, 40".
        /// </summary>
        private string pointsstr;
        /// <summary>
        /// When true, RefreshQuality_Tick appends the query, the row count and each slot/value pair
        /// to the file at filePath.
        /// </summary>
        private bool isLog;
        /// <summary>
        /// Log file in the application base directory; Load deletes it, so each opening of the form
        /// starts with no log.
        /// </summary>
        private string filePath;
        /// <summary>
        /// Parsed copy of selFiders, rebuilt on each Start.
        /// </summary>
        private List<int> SelFidersList = new List<int>();
        /// <summary>
        /// Quality slot to feeder id: paramMonitor values "1" to "6" put an id in slots 1 to 6, and
        /// 0 means the slot is empty.
        /// </summary>
        private int[] points = new int[10];
        /// <summary>
        /// Latest quality value per slot from the last non-demo tick; Double.MinValue marks a slot
        /// with no reading.
        /// </summary>
        private double[] valpoints = new double[10];
        /// <summary>
        /// Chooses random data over database queries; Load replaces the initial true with the
        /// Config value, and the check box changes it after that.
        /// </summary>
        private bool isDemo = true;
        /// <summary>
        /// Hourly arrays indexed by hour 1 to 24; index 0 holds the day total for plan and fact,
        /// and -1 marks an hour with no data. razngr is plan minus fact, and percentgr is that
        /// difference as a percent of plan.
        /// </summary>
        private double[] plangr = new double[25];
        private double[] factgr = new double[25];
        private double[] percentgr = new double[25];
        private double[] razngr = new double[25];
        /// <summary>
        /// DrawGrGrd and RefreshQuality_Tick share this set; both query into the table named
        /// "Grtable" and read it back after ExecQry returns true.
        /// </summary>
        private readonly DataSet ds = new DataSet();

        /// <summary>
        /// Builds the controls and restores the last window state from Config. The scheme selector
        /// is hidden, although RefreshSchemesList still loads it.
        /// </summary>
        public MonControlForm() // КОНСТРУКТОР.
        {
            InitializeComponent();

            dm = MainVar.localDM;
            this.WindowState = Config.Instance.MonfState;
            this.schemeSelect.Hide();

        }

        /// <summary>
        /// Reloads Tree.SchemeTree from scratch with multi-select on and meters hidden; sqlFiders
        /// and fidersToIgnore are passed empty.
        /// </summary>
        private void FillTree()
        {
            string sqlFiders = "";
            LoadSelectFidersTree2.LoadTree(new LoadTreeParams()
            {
                fullRefresh = true,
                dm = dm,
                treeView = Tree.SchemeTree,
                ilTree = MainVar.ilConfTree,
                eType = 0,
                useSerial = Config.Instance.ShowSerial,
                useLink = true,
                useBillingNum = false,
                schetMode = "",
                useDel = false,
                showMeters = false,
                useCalcData = true,
                useUnbalanceOnly = true,
                sqlFiders = sqlFiders,
                fidersToIgnore = string.Empty,
                multiSelect = true
            });
        }

        /// <summary>
        /// Loads the scheme list of kind 1, selects value 0 and then refills the tree through
        /// FillTree.
        /// </summary>
        private void RefreshSchemesList(bool chooseValue)
        {
            schemeSelect.LoadSchemes(1);
            schemeSelect.SelectedValue = 0;
            FillTree();
        }

        /// <summary>
        /// Wires the tree control to dm and the shared image list before RefreshSchemesList fills
        /// the tree, because FillTree reads dm and MainVar.ilConfTree at that point.
        /// </summary>
        private void MonControlForm_Load(object sender, EventArgs e)
        {
            Tree.Type = TreeControl.eTreeType.ARMTree;
            Tree.UseMultiSelect = true;
            Tree.SchemeTree.ImageList = MainVar.ilConfTree;
            Tree.TreeDM = dm;
            Tree.Param.dm = dm;
            Tree.Param.treeView = Tree.SchemeTree;
            // An empty shared image list is replaced by a new one from imListControl and filled
            // through dm, so tree nodes have icons; a list that is already loaded is reused.
            if (MainVar.ilConfTree.Images.Count == 0)
            {
                MainVar.ilConfTree = new imListControl().ilConfTree;
                dm.LoadTreeImg(MainVar.ilConfTree);
            }
            Tree.Param.ilTree = MainVar.ilConfTree;
            Tree.Param.multiSelect = true;
            Tree.Param.showMeters = false;
            Tree.Param.useSerial = Config.Instance.ShowSerial;
            Tree.Param.useEIC = false;
            Tree.Param.useBillingNum = false;
            Tree.Param.useLink = true;
            Tree.Param.useCalcData = true;
            Tree.OnFilterMode = false;
            Tree.OldFinderPanel = null;
            Tree.OldTreeFinder = trfFiders;
            trfFiders.Tree = Tree.SchemeTree;

            RefreshSchemesList(true);

            // The demo flag is restored from Config and mirrored in cbDemo.
            isDemo = Config.Instance.isDemo;
            cbDemo.Checked = isDemo;
            LoadParamGr();
            // ClearGrGrid has to follow LoadParamGr, because LoadParamGr adds the five grid rows
            // that ClearGrGrid clears.
            ClearGrGrid();
            filePath = AppDomain.CurrentDomain.BaseDirectory + "\\MonControllog.TXT";
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
        }

        /// <summary>
        /// Styles the value panels and prepares grdView with five fixed rows, captioned in column
        /// 0: plan, fact, difference, percent deviation and allowed error. The row order matters,
        /// because DrawGrGrd writes rows 0 to 3 by index and grdView_CellFormatting colours them by
        /// the same indexes.
        /// </summary>
        private void LoadParamGr()
        {
            pgDataControl.NavigatorMode = NavigatorMode.Group;
            pnPm.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbPm.StateCommon.ShortText.Font = new System.Drawing.Font(lbPm.Font.FontFamily, 12);
            lbPm.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbPmVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnPmplan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbPmplan.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbPmplanVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnU.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbU.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbUVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnPp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbPp.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbPpVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnHZ.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbHZ.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbHZVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnGTU1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbGTU1.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbGTU1Val.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnGTU2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbGTU2.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbGTU2Val.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnP1m.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbP1m.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbP1mVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            pnP2m.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbP2m.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;
            lbP2mVal.StateCommon.ShortText.TextH = PaletteRelativeAlign.Center;

            // Sets each value column to width 76; the two lines after this loop then override
            // columns 0 and 1 with 186 and 70.
            for (int j = 1; j < grdView.ColumnCount; j++)
            {
                grdView.Columns[j].Width = 76;
            }
            grdView.Rows.Add();
            grdView.Rows.Add();
            grdView.Rows.Add();
            grdView.Rows.Add();
            grdView.Rows.Add();

            grdView.Columns[0].Width = 186;
            grdView.Columns[1].Width = 70;

            grdView[0, 0].Value = "Плановий обсяг відпуску,МВт";
            grdView[0, 1].Value = "Фактичний обсяг відпуску,МВт";
            grdView[0, 2].Value = "Різниця між План-Фактом,МВт";
            grdView[0, 3].Value = "Відсоток відхилення,%";
            grdView[0, 4].Value = "Припустима похибка,%";

            grdView.ClearSelection();
        }

        /// <summary>
        /// Writes the window state and demo flag to Config, so the constructor and Load restore
        /// them on the next opening.
        /// </summary>
        private void MonControlForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Config.Instance.MonfState = this.WindowState;
            Config.Instance.isDemo = isDemo;
        }
        
        /// <summary>
        /// The button text holds the running state: "Старт" means stopped. Starting checks the
        /// selection, assigns feeder roles, switches the layout and draws the grid once before the
        /// timers start. Stopping restores the layout and stops both timers.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (btnRefresh.Text == "Старт")
            {
                selFiders = "0";
                // With no selected node, selFiders stays "0" and Start returns without doing
                // anything.
                if( Tree.SelectedNode != null)
                {
                    selFiders = LoadSelectFidersTree2.GetSelectedFiders( Tree, false );
                }
                if (selFiders == "0")
                {
                    return;
                }
                SelFidersList.Clear();
                // Empty tokens are skipped, so a trailing comma does no harm; for example "5,7,9,"
                // gives 5, 7 and 9.
                foreach (var valstr in selFiders.Split(','))
                {
                    if (!string.IsNullOrEmpty(valstr)) SelFidersList.Add(Convert.ToInt32(valstr));
                }
                // A node with fewer than five feeder ids is rejected with a message, and nothing
                // starts.
                if (SelFidersList.Count < 5)
                {
                    MessageBox.Show("Вибраний не коректний вузол для обробки!\r\nМає бути не меньше 5 фідерів на вузлі!");
                    return;
                }
                // Slots 1 to 9 are cleared so quality roles from an earlier Start do not carry
                // over.
                for (int j = 1; j < Maxpoints; j++)
                {
                    points[j] = 0;
                }
                int n = 0;
                for (int j = 0; j < SelFidersList.Count; j++)
                {
                    // Reads the paramMonitor value of each feeder's FIDER or CALCDATA tree node;
                    // an empty result gives that feeder no role.
                    var par = dm.GetStringNE("select a.paramval from t_conftree b,t_nodeparam a  where (b.typedenom = 'FIDER' or b.typedenom = 'CALCDATA')  and b.objref={0} and a.paramdenom = 'paramMonitor' and a.idnode=b.idnode", SelFidersList[j]);
                    if (par.Length > 0)
                    {
                        // Value "8" marks the plan feeder and "9" the fact feeder, and each adds
                        // to n; "1" to "6" fill quality slots. If two feeders carry the same
                        // value, the later one in SelFidersList wins.
                        if (par == "8") {fPlan = SelFidersList[j];n++;  }
                        if (par == "9") {fFact = SelFidersList[j];n++;}
                        if (par == "1") {points[1] = SelFidersList[j]; }
                        if (par == "2") { points[2] = SelFidersList[j]; }
                        if (par == "3") { points[3] = SelFidersList[j]; }
                        if (par == "4") { points[4] = SelFidersList[j]; }
                        if (par == "5") { points[5] = SelFidersList[j]; }
                        if (par == "6") { points[6] = SelFidersList[j]; }
                    }
                }
                pointsstr = "";
                for (int j = 1; j < Maxpoints; j++)
                {
                    if (points[j] > 0)
                    {
                        if (pointsstr.Length == 0)
                        {
                            pointsstr = points[j].ToString();
                        }
                        else
                        {
                            pointsstr = pointsstr + ", " + points[j].ToString();
                        }
                    }
                    
                }
                // Start needs at least one plan or fact feeder; quality slots alone are not
                // enough.
                if (n < 1)
                {
                    MessageBox.Show("Не проставлені довідникові поля ролі точок!\r\nДовідникове поле фідера <Тип даних моніторингу>");
                    return;
                }
                // Hides the tree panel while monitoring. DrawGrGrd runs here, so the grid fills at
                // once instead of after the first 60 s tick.
                pgDataControl.NavigatorMode = NavigatorMode.BarTabGroup;
                splitTree.Panel1Collapsed = true;

                btnRefresh.Text = "Зупинити";

                DrawGrGrd();

                RefreshGRTimer.Start();
                RefreshQuality.Start();
                
            }
            else
            {
                btnRefresh.Text = "Старт";
                pgDataControl.NavigatorMode = NavigatorMode.Group;
                splitTree.Panel1Collapsed = false;
                RefreshGRTimer.Stop();
                RefreshQuality.Stop();
            }
        }
        #region Графік і якість навантаження
        /// <summary>
        /// Blanks every value cell from column 1 onward, keeping the captions in column 0, and
        /// resets all four hourly arrays to the -1 missing marker. DrawGrGrd calls it first, so an
        /// hour missing from a new query does not keep an old value.
        /// </summary>
        private void ClearGrGrid()
        {
            for (int j = 0; j < grdView.RowCount; j++)
            {
                for (int i = 1; i < grdView.ColumnCount; i++)
                {
                    grdView[i, j].Value = "";
                }
            }
            for (int i = 0; i < 25; i++)
            {
                plangr[i] = -1;
                factgr[i] = -1;
                percentgr[i] = -1;
                razngr[i] = -1;
            }
        }
        /// <summary>
        /// Fills the plan and fact rows for the current day, then works out the difference and
        /// percent rows. Hour i goes to grid column 1+i and array index i. Column 1 and index 0
        /// hold the day total, summed from values rounded to three decimals.
        /// </summary>
        private void DrawGrGrd()
        {
            ClearGrGrid();
            String _qry = "Grtable";
            int clmnsum = 1;
            int rowplan = 0;
            int rowfakt = 1;
            int rowraznost = 2;
            int rowpercent = 3;
            // In demo mode the day comes from tmNowData, otherwise from the clock. Either way it
            // is cut to midnight, and the query covers that day up to, but not including, the next
            // midnight.
            DateTime nowdata = isDemo ? tmNowData.Value : DateTime.Now;
            nowdata = nowdata.Date;
            String sndate = MainVar.DateToDateFormat(nowdata);
            String endate = MainVar.DateToDateFormat(nowdata.AddDays(1));
            Double a1 = 0, b1 = 0;
            if (isDemo)
            {
                // Demo values are random numbers from 0 to 100, rounded to three decimals, drawn
                // fresh on each redraw for both plan and fact.
                Random rnd = new Random();
                for (int i = 1; i < 25; i++)
                {
                    Double randomValue = Math.Round(rnd.NextDouble() * 100,3);
                    plangr[i] = randomValue;
                    grdView[1 + i, rowplan].Value = Math.Round(randomValue,3).ToString("F2");
                    a1 =  a1 + Math.Round(randomValue, 3);

                    randomValue = Math.Round(rnd.NextDouble() * 100,3);
                    factgr[i] = randomValue;
                    grdView[1 + i, rowfakt].Value =  Math.Round(randomValue, 3).ToString("F2");
                    b1 = b1 + Math.Round(randomValue, 3);
                }
                grdView[clmnsum, rowplan].Value = a1.ToString("F2");
                plangr[0] = a1;
                grdView[clmnsum, rowfakt].Value = b1.ToString("F2");
                factgr[0] = b1;
            }
            else
            {
                // A row is used only when ind is from 1 to 24 and rcode is under 200; otherwise
                // that hour stays at -1. For example, a row with ind 13 and real_val 42.3456 sets
                // plangr[13] to 42.3456 and shows 42.35 in column 14.
                String _Command = string.Format("select * from  v_gr60 where dt >={0} and dt < {1} and idfiders = {2} and dr=1 order by dt",sndate, endate, fPlan);
                if (dm.ExecQry(ds, _qry, _Command, new object[0]))
                {
                    foreach (DataRow row in ds.Tables[_qry].Rows)
                    {
                        Int32 inm = Convert.ToInt32(row["ind"]);
                        Int32 rc = Convert.ToInt32(row["rcode"]);
                        if (inm > 0 && inm < 25 && rc < 200)
                        {
                            Double randomValue = Convert.ToDouble(row["real_val"]);
                            plangr[inm] = randomValue;
                            grdView[1 + inm, rowplan].Value = Math.Round(randomValue, 3).ToString("F2");
                            a1 = a1 + Math.Round(randomValue, 3);
                        }
                    }
                    grdView[clmnsum, 0].Value = a1.ToString("F2");
                    plangr[0] = a1;
                }
                // The fact query reuses the same ds table and the same rules for rows, this time
                // for fFact.
                _Command = string.Format("select * from  v_gr60 where dt >={0} and dt < {1} and idfiders = {2} and dr=1 order by dt", sndate, endate, fFact);
                if (dm.ExecQry(ds, _qry, _Command, new object[0]))
                {
                    foreach (DataRow row in ds.Tables[_qry].Rows)
                    {
                        Int32 inm = Convert.ToInt32(row["ind"]);
                        Int32 rc = Convert.ToInt32(row["rcode"]);
                        if (inm > 0 && inm < 25 && rc < 200)
                        {
                            Double randomValue = Convert.ToDouble(row["real_val"]);
                            factgr[inm] = randomValue;
                            grdView[1 + inm, rowfakt].Value = Math.Round(randomValue, 3).ToString("F2");
                            b1 = b1 + Math.Round(randomValue, 3);
                        }
                    }
                    grdView[clmnsum, rowfakt].Value = b1.ToString("F2");
                    factgr[0] = b1;
                }
            }
            // An hour gets a difference only when it has both a plan and a fact value. For
            // example, plan 10 and fact 8 give razngr 2 and percentgr 20; plan 8 and fact 10 give
            // -2 and -25.
            for(int i=1;i<25;i++)
            {
                if (plangr[i] > -1 && factgr[i] > -1)
                {
                    razngr[i] = plangr[i]- factgr[i];
                    grdView[1 + i, rowraznost].Value = Math.Round(razngr[i], 3).ToString("F2");
                    // The percent is written only when the day plan sum is positive and the hour's
                    // plan is not zero. Otherwise percentgr stays at -1 and the percent row stays empty.
                    if (plangr[0] > 0 && plangr[i] != 0)
                    {
                        percentgr[i] = razngr[i] / plangr[i] * 100;
                        grdView[1 + i, rowpercent].Value = Math.Round(percentgr[i], 3).ToString("F2");
                    }
                }
            }
        }
        /// <summary>
        /// Runs every 60 s while monitoring, and each tick queries the whole day again.
        /// </summary>
        private void RefreshGRTimer_Tick(object sender, EventArgs e)
        {
            DrawGrGrd();
        }
        /// <summary>
        /// Colours cells from the arrays that DrawGrGrd filled. While RefreshGRTimer is stopped,
        /// the method returns at once and no colour is changed.
        /// </summary>
        private void grdView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (!RefreshGRTimer.Enabled)
            {
                return;
            }
            if (e.ColumnIndex == 0)
            {
                ((KryptonDataGridView)sender)[e.ColumnIndex, e.RowIndex].Style.BackColor = System.Drawing.Color.LightGray;
            }
            if (e.ColumnIndex == 1)
            {
                ((KryptonDataGridView)sender)[e.ColumnIndex, e.RowIndex].Style.BackColor = System.Drawing.Color.LightGreen;
            }
            // Hour column c maps to array index c-1, matching the 1+i placement in DrawGrGrd.
            if (e.ColumnIndex > 1)
            {
                if (e.RowIndex == 0 || e.RowIndex == 1)
                {
                    // The plan and fact cells of an hour turn red when either side has no data for
                    // that hour.
                    if (plangr[e.ColumnIndex - 1] == -1 || factgr[e.ColumnIndex - 1] == -1)
                    {
                        ((KryptonDataGridView)sender)[e.ColumnIndex, e.RowIndex].Style.BackColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        ((KryptonDataGridView)sender)[e.ColumnIndex, e.RowIndex].Style.BackColor = System.Drawing.Color.LightGray;
                    }
                }
                if (e.RowIndex == 2 || e.RowIndex == 3)
                {
                   // Difference and percent cells turn red only when percentgr is above the
                   // numPercent threshold, which ranges from 1 to 99 and is truncated to an
                   // integer. With a threshold of 5, 7.3 is red, 4.9 is green, and -25 (fact above
                   // plan) is green, as is the missing marker -1.
                   if(percentgr[e.ColumnIndex - 1]>-1 && percentgr[e.ColumnIndex-1] > Convert.ToInt16(numPercent.Value))
                    {
                        ((KryptonDataGridView)sender)[e.ColumnIndex, e.RowIndex].Style.BackColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        ((KryptonDataGridView)sender)[e.ColumnIndex, e.RowIndex].Style.BackColor = System.Drawing.Color.LightGreen;
                    }
                }
            }
        }
        #endregion

        #region Якість
        /// <summary>
        /// Returns the slot (1 to 9) holding the given feeder id, or -1 if none does; the first
        /// matching slot wins, and slot 0 is never searched.
        /// </summary>
        private int FindbyID(int idfiders)
        {
            int inm = -1;
            for(int j=1;j< Maxpoints; j++)
            {
                if(points[j] == idfiders)
                {
                    inm = j;
                    break;
                }
            }
            return inm;
        }
        /// <summary>
        /// Refreshes the quality labels every 3 s. All labels are blanked first, so a slot with no
        /// fresh reading shows empty instead of an old value.
        /// </summary>
        private void RefreshQuality_Tick(object sender, EventArgs e)
        {
            lbPmVal.Text = "";
            lbPmplanVal.Text = "";
            lbPpVal.Text = "";
            lbUVal.Text = "";
            lbHZVal.Text = "";
            lbGTU1Val.Text = "";
            lbGTU2Val.Text = "";
            lbP1mVal.Text = "";
            lbP2mVal.Text = "";
            String qryString = "Grtable";
            if (isDemo)
            {
                Random rnd = new Random();
                lbPmVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbPmplanVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbPpVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbUVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbHZVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbGTU1Val.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbGTU2Val.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbP1mVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
                lbP2mVal.Text = Math.Round(rnd.NextDouble() * 100, 3).ToString("F2");
            }
            else
            {
                // For each feeder and parameter in pointsstr, the query takes the row with the
                // latest dt inside a window from 100 minutes before now to 100 minutes after.
                DateTime nowdate = DateTime.Now;
                String snDate = MainVar.DateToDateTimeFormat(nowdate.AddMinutes(-100));
                String enDate = MainVar.DateToDateTimeFormat(nowdate.AddMinutes(100));
                // All slots are reset to the no-reading marker, so a slot only shows a value that
                // this tick read.
                for (int i = 0; i < Maxpoints; i++)
                {
                    valpoints[i] = Double.MinValue;
                }
                String _Command = string.Format(@"select * from d_quality where (idfiders, idparam, dt) in
(select idfiders, idparam, max(dt) dt
  from d_quality
   where idfiders in ({0})  and dt BETWEEN {1} AND {2}
    group by idfiders, idparam)", pointsstr, snDate, enDate);

                if (isLog)
                {
                    System.IO.File.AppendAllText(filePath, "----------------------\r\n");
                }
                if (isLog)
                {
                    System.IO.File.AppendAllText(filePath, _Command + "\r\n");
                }
                if (dm.ExecQry(ds, qryString, _Command, new object[0]))
                {
                    if (isLog)
                    {
                        System.IO.File.AppendAllText(filePath, "Записів - "+ ds.Tables[qryString].Rows.Count.ToString()+"\r\n");
                    }
                    foreach (DataRow row in ds.Tables[qryString].Rows)
                    {
                        Int32 idfiders = Convert.ToInt32(row["idfiders"]);
                        if (isLog)
                        {
                            System.IO.File.AppendAllText(filePath, "IDFiders - " + idfiders.ToString() + "\r\n");
                        }
                        Int32 inm = FindbyID(idfiders);
                        if (isLog)
                        {
                            System.IO.File.AppendAllText(filePath, "inm - " + inm.ToString() + "\r\n");
                        }
                        // Rows for feeders that hold no slot, or rows with a null val, are
                        // skipped. When one feeder has rows for several parameters, each row
                        // overwrites its slot, so the last row read wins.
                        if (inm > -1 && !(row["val"] is DBNull))
                        {
                            Double rndValue = Convert.ToDouble(row["val"]);
                            valpoints[inm] = rndValue;
                            if (isLog)
                            {
                                System.IO.File.AppendAllText(filePath, "inm/val - " + inm.ToString() + "/" + rndValue.ToString() + "\r\n");
                            }
                        }
                    }
                }
                if (isLog)
                {
                    System.IO.File.AppendAllText(filePath, "Відповідь ____ \r\n");
                }
                // Slot 3 feeds the HZ label, slot 4 the U label, and slots 5 and 6 the two
                // production labels. Outside demo mode the plan, P+ and turbine labels stay blank.
                if (valpoints[3]> Double.MinValue)
                {
                    lbHZVal.Text = valpoints[3].ToString("F2");
                    if (isLog)
                    {
                        System.IO.File.AppendAllText(filePath, "lbHZVal - " + Math.Round(valpoints[3]).ToString("F2") + "\r\n");
                    }
                }
                if (valpoints[4] > Double.MinValue)
                {
                    lbUVal.Text = valpoints[4].ToString("F2");
                    if (isLog)
                    {
                        System.IO.File.AppendAllText(filePath, "lbUVal - " + Math.Round(valpoints[4]).ToString("F2") + "\r\n");
                    }
                }
                // The P- label needs readings in both slots 1 and 2 and shows their sum; for
                // example 120.5 and 30 show 150.50.
                if (valpoints[1] > Double.MinValue & valpoints[2] > Double.MinValue)
                {
                    lbPmVal.Text = (valpoints[1]+ valpoints[2]).ToString("F2");
                }
                if (valpoints[5] > Double.MinValue)
                {
                    lbP1mVal.Text = valpoints[5].ToString("F2");
                }
                if (valpoints[6] > Double.MinValue)
                {
                    lbP2mVal.Text = valpoints[6].ToString("F2");
                }
            }
        }


        #endregion
        /// <summary>
        /// The change takes effect on the next tick of either timer, and the flag is saved to
        /// Config on close.
        /// </summary>
        private void cbDemo_CheckedChanged(object sender, EventArgs e)
        {
            isDemo = cbDemo.Checked;
        }

        /// <summary>
        /// Disposes components, which holds both timers, before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The grid gets a caption column, a sum column, 24 hour columns and a hidden ColCode.
        /// RefreshGRTimer ticks every 60000 ms and RefreshQuality every 3000 ms, and neither is
        /// enabled until Start.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitTree = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.TCTree = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage1 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.splControlView = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.pgDataControl = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage2 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grdView = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col11 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col12 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col13 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col14 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col15 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col16 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col17 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col18 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col19 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col20 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col21 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col22 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col23 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col24 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnP2m = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbP2mVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbP2m = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnGTU2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbGTU2Val = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbGTU2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnP1m = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbP1mVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbP1m = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnGTU1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbGTU1Val = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbGTU1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnHZ = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbHZVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbHZ = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnPp = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbPpVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbPp = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnU = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbUVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbU = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnPmplan = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbPmplanVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbPmplan = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnPm = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbPmVal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbPm = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnlTop = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbDemo = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.numPercent = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnScreenShot = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonNumericUpDown1 = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tmNowData = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btnRefresh = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.grbLog = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lstLog = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.RefreshGRTimer = new System.Windows.Forms.Timer(this.components);
            this.RefreshQuality = new System.Windows.Forms.Timer(this.components);
            this.Tree = new TreeControl();
            this.trfFiders = new TreeFinder();
            this.schemeSelect = new SchemeSelect();
            ((System.ComponentModel.ISupportInitialize)(this.splitTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitTree.Panel1)).BeginInit();
            this.splitTree.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitTree.Panel2)).BeginInit();
            this.splitTree.Panel2.SuspendLayout();
            this.splitTree.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TCTree)).BeginInit();
            this.TCTree.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage1)).BeginInit();
            this.kryptonPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splControlView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splControlView.Panel1)).BeginInit();
            this.splControlView.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splControlView.Panel2)).BeginInit();
            this.splControlView.Panel2.SuspendLayout();
            this.splControlView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pgDataControl)).BeginInit();
            this.pgDataControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage2)).BeginInit();
            this.kryptonPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnP2m)).BeginInit();
            this.pnP2m.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnGTU2)).BeginInit();
            this.pnGTU2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnP1m)).BeginInit();
            this.pnP1m.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnGTU1)).BeginInit();
            this.pnGTU1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnHZ)).BeginInit();
            this.pnHZ.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnPp)).BeginInit();
            this.pnPp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnU)).BeginInit();
            this.pnU.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnPmplan)).BeginInit();
            this.pnPmplan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnPm)).BeginInit();
            this.pnPm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTop)).BeginInit();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grbLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grbLog.Panel)).BeginInit();
            this.grbLog.Panel.SuspendLayout();
            this.grbLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitTree
            // 
            this.splitTree.Cursor = System.Windows.Forms.Cursors.Default;
            this.splitTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTree.Location = new System.Drawing.Point(0, 0);
            this.splitTree.Name = "splitTree";
            this.splitTree.Panel1.Controls.Add(this.TCTree);
            this.splitTree.Panel1.Controls.Add(this.trfFiders);
            this.splitTree.Panel1.Controls.Add(this.schemeSelect);
            this.splitTree.Panel2.Controls.Add(this.splControlView);
            this.splitTree.Size = new System.Drawing.Size(1134, 552);
            this.splitTree.SplitterDistance = 313;
            this.splitTree.TabIndex = 7;
            // 
            // TCTree
            // 
            this.TCTree.Bar.BarAnimation = false;
            this.TCTree.Bar.BarOrientation = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
            this.TCTree.Button.CloseButtonAction = ComponentFactory.Krypton.Navigator.CloseButtonAction.None;
            this.TCTree.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TCTree.Button.ContextButtonAction = ComponentFactory.Krypton.Navigator.ContextButtonAction.None;
            this.TCTree.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TCTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TCTree.Header.HeaderPositionBar = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
            this.TCTree.Location = new System.Drawing.Point(0, 75);
            this.TCTree.Name = "TCTree";
            this.TCTree.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.kryptonPage1});
            this.TCTree.SelectedIndex = 0;
            this.TCTree.Size = new System.Drawing.Size(313, 477);
            this.TCTree.TabIndex = 41;
            this.TCTree.Text = "kryptonNavigator1";
            // 
            // kryptonPage1
            // 
            this.kryptonPage1.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage1.Controls.Add(this.Tree);
            this.kryptonPage1.Flags = 65534;
            this.kryptonPage1.LastVisibleSet = true;
            this.kryptonPage1.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage1.Name = "kryptonPage1";
            this.kryptonPage1.Size = new System.Drawing.Size(311, 450);
            this.kryptonPage1.Text = "Точки обліку";
            this.kryptonPage1.ToolTipTitle = "Page ToolTip";
            this.kryptonPage1.UniqueName = "7FE0676704834E4D9EAA66EAED54C73A";
            // 
            // splControlView
            // 
            this.splControlView.Cursor = System.Windows.Forms.Cursors.Default;
            this.splControlView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splControlView.Location = new System.Drawing.Point(0, 0);
            this.splControlView.Name = "splControlView";
            this.splControlView.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splControlView.Panel1.Controls.Add(this.pgDataControl);
            this.splControlView.Panel1.Controls.Add(this.pnlTop);
            this.splControlView.Panel1MinSize = 200;
            this.splControlView.Panel2.Controls.Add(this.grbLog);
            this.splControlView.Panel2MinSize = 10;
            this.splControlView.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.splControlView.Size = new System.Drawing.Size(816, 552);
            this.splControlView.SplitterDistance = 510;
            this.splControlView.SplitterWidth = 10;
            this.splControlView.TabIndex = 0;
            // 
            // pgDataControl
            // 
            this.pgDataControl.Bar.TabStyle = ComponentFactory.Krypton.Toolkit.TabStyle.LowProfile;
            this.pgDataControl.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgDataControl.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgDataControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgDataControl.Header.HeaderVisibleBar = false;
            this.pgDataControl.Header.HeaderVisiblePrimary = false;
            this.pgDataControl.Header.HeaderVisibleSecondary = false;
            this.pgDataControl.Location = new System.Drawing.Point(0, 30);
            this.pgDataControl.Name = "pgDataControl";
            this.pgDataControl.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.kryptonPage2});
            this.pgDataControl.SelectedIndex = 0;
            this.pgDataControl.Size = new System.Drawing.Size(816, 480);
            this.pgDataControl.TabIndex = 8;
            this.pgDataControl.Text = "kryptonNavigator1";
            // 
            // kryptonPage2
            // 
            this.kryptonPage2.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage2.Controls.Add(this.kryptonPanel2);
            this.kryptonPage2.Flags = 65534;
            this.kryptonPage2.LastVisibleSet = true;
            this.kryptonPage2.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage2.Name = "kryptonPage2";
            this.kryptonPage2.Size = new System.Drawing.Size(814, 453);
            this.kryptonPage2.Text = "Прогноз потужності";
            this.kryptonPage2.ToolTipTitle = "Page ToolTip";
            this.kryptonPage2.UniqueName = "0694AC693B9A4F6516AAD2A218EB52B0";
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.grdView);
            this.kryptonPanel2.Controls.Add(this.pnP2m);
            this.kryptonPanel2.Controls.Add(this.pnGTU2);
            this.kryptonPanel2.Controls.Add(this.pnP1m);
            this.kryptonPanel2.Controls.Add(this.pnGTU1);
            this.kryptonPanel2.Controls.Add(this.pnHZ);
            this.kryptonPanel2.Controls.Add(this.pnPp);
            this.kryptonPanel2.Controls.Add(this.pnU);
            this.kryptonPanel2.Controls.Add(this.pnPmplan);
            this.kryptonPanel2.Controls.Add(this.pnPm);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Size = new System.Drawing.Size(814, 453);
            this.kryptonPanel2.TabIndex = 0;
            // 
            // grdView
            // 
            this.grdView.AllowUserToAddRows = false;
            this.grdView.AllowUserToDeleteRows = false;
            this.grdView.AllowUserToResizeColumns = false;
            this.grdView.AllowUserToResizeRows = false;
            this.grdView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.grdView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colCaption,
            this.colSum,
            this.col1,
            this.col2,
            this.col3,
            this.col4,
            this.col5,
            this.col6,
            this.col7,
            this.col8,
            this.col9,
            this.col10,
            this.col11,
            this.col12,
            this.col13,
            this.col14,
            this.col15,
            this.col16,
            this.col17,
            this.col18,
            this.col19,
            this.col20,
            this.col21,
            this.col22,
            this.col23,
            this.col24,
            this.ColCode});
            this.grdView.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grdView.Location = new System.Drawing.Point(0, 275);
            this.grdView.MultiSelect = false;
            this.grdView.Name = "grdView";
            this.grdView.ReadOnly = true;
            this.grdView.RowHeadersVisible = false;
            this.grdView.RowHeadersWidth = 185;
            this.grdView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.grdView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.grdView.ShowCellErrors = false;
            this.grdView.ShowCellToolTips = false;
            this.grdView.ShowEditingIcon = false;
            this.grdView.ShowRowErrors = false;
            this.grdView.Size = new System.Drawing.Size(814, 178);
            this.grdView.TabIndex = 9;
            this.grdView.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grdView_CellFormatting);
            // 
            // colCaption
            // 
            this.colCaption.Frozen = true;
            this.colCaption.HeaderText = "";
            this.colCaption.Name = "colCaption";
            this.colCaption.ReadOnly = true;
            // 
            // colSum
            // 
            this.colSum.HeaderText = "Сума";
            this.colSum.Name = "colSum";
            this.colSum.ReadOnly = true;
            // 
            // col1
            // 
            this.col1.HeaderText = "00:00-01:00";
            this.col1.Name = "col1";
            this.col1.ReadOnly = true;
            // 
            // col2
            // 
            this.col2.HeaderText = "01:00-02:00";
            this.col2.Name = "col2";
            this.col2.ReadOnly = true;
            // 
            // col3
            // 
            this.col3.HeaderText = "02:00-03:00";
            this.col3.Name = "col3";
            this.col3.ReadOnly = true;
            // 
            // col4
            // 
            this.col4.HeaderText = "03:00-04:00";
            this.col4.Name = "col4";
            this.col4.ReadOnly = true;
            // 
            // col5
            // 
            this.col5.HeaderText = "04:00-05:00";
            this.col5.Name = "col5";
            this.col5.ReadOnly = true;
            // 
            // col6
            // 
            this.col6.HeaderText = "05:00-06:00";
            this.col6.Name = "col6";
            this.col6.ReadOnly = true;
            // 
            // col7
            // 
            this.col7.HeaderText = "06:00-07:00";
            this.col7.Name = "col7";
            this.col7.ReadOnly = true;
            // 
            // col8
            // 
            this.col8.HeaderText = "07:00-08:00";
            this.col8.Name = "col8";
            this.col8.ReadOnly = true;
            // 
            // col9
            // 
            this.col9.HeaderText = "08:00-09:00";
            this.col9.Name = "col9";
            this.col9.ReadOnly = true;
            // 
            // col10
            // 
            this.col10.HeaderText = "09:00-10:00";
            this.col10.Name = "col10";
            this.col10.ReadOnly = true;
            // 
            // col11
            // 
            this.col11.HeaderText = "10:00-11:00";
            this.col11.Name = "col11";
            this.col11.ReadOnly = true;
            // 
            // col12
            // 
            this.col12.HeaderText = "11:00-12:00";
            this.col12.Name = "col12";
            this.col12.ReadOnly = true;
            // 
            // col13
            // 
            this.col13.HeaderText = "12:00-13:00";
            this.col13.Name = "col13";
            this.col13.ReadOnly = true;
            // 
            // col14
            // 
            this.col14.HeaderText = "13:00-14:00";
            this.col14.Name = "col14";
            this.col14.ReadOnly = true;
            // 
            // col15
            // 
            this.col15.HeaderText = "14:00-15:00";
            this.col15.Name = "col15";
            this.col15.ReadOnly = true;
            // 
            // col16
            // 
            this.col16.HeaderText = "15:00-16:00";
            this.col16.Name = "col16";
            this.col16.ReadOnly = true;
            // 
            // col17
            // 
            this.col17.HeaderText = "16:00-17:00";
            this.col17.Name = "col17";
            this.col17.ReadOnly = true;
            // 
            // col18
            // 
            this.col18.HeaderText = "17:00-18:00";
            this.col18.Name = "col18";
            this.col18.ReadOnly = true;
            // 
            // col19
            // 
            this.col19.HeaderText = "18:00-19:00";
            this.col19.Name = "col19";
            this.col19.ReadOnly = true;
            // 
            // col20
            // 
            this.col20.HeaderText = "19:00-20:00";
            this.col20.Name = "col20";
            this.col20.ReadOnly = true;
            // 
            // col21
            // 
            this.col21.HeaderText = "20:00-21:00";
            this.col21.Name = "col21";
            this.col21.ReadOnly = true;
            // 
            // col22
            // 
            this.col22.HeaderText = "21:00-22:00";
            this.col22.Name = "col22";
            this.col22.ReadOnly = true;
            // 
            // col23
            // 
            this.col23.HeaderText = "22:00-23:00";
            this.col23.Name = "col23";
            this.col23.ReadOnly = true;
            // 
            // col24
            // 
            this.col24.HeaderText = "23:00-24:00";
            this.col24.Name = "col24";
            this.col24.ReadOnly = true;
            // 
            // ColCode
            // 
            this.ColCode.HeaderText = "Column1";
            this.ColCode.Name = "ColCode";
            this.ColCode.ReadOnly = true;
            this.ColCode.Visible = false;
            // 
            // pnP2m
            // 
            this.pnP2m.Controls.Add(this.lbP2mVal);
            this.pnP2m.Controls.Add(this.lbP2m);
            this.pnP2m.Location = new System.Drawing.Point(136, 212);
            this.pnP2m.Name = "pnP2m";
            this.pnP2m.Padding = new System.Windows.Forms.Padding(5);
            this.pnP2m.Size = new System.Drawing.Size(100, 57);
            this.pnP2m.TabIndex = 8;
            // 
            // lbP2mVal
            // 
            this.lbP2mVal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbP2mVal.Location = new System.Drawing.Point(5, 25);
            this.lbP2mVal.Name = "lbP2mVal";
            this.lbP2mVal.Size = new System.Drawing.Size(90, 20);
            this.lbP2mVal.TabIndex = 1;
            this.lbP2mVal.Values.Text = "150,02 кВт";
            // 
            // lbP2m
            // 
            this.lbP2m.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbP2m.Location = new System.Drawing.Point(5, 5);
            this.lbP2m.Name = "lbP2m";
            this.lbP2m.Size = new System.Drawing.Size(90, 20);
            this.lbP2m.TabIndex = 0;
            this.lbP2m.Values.Text = "P2-виробіток";
            // 
            // pnGTU2
            // 
            this.pnGTU2.Controls.Add(this.lbGTU2Val);
            this.pnGTU2.Controls.Add(this.lbGTU2);
            this.pnGTU2.Location = new System.Drawing.Point(136, 149);
            this.pnGTU2.Name = "pnGTU2";
            this.pnGTU2.Padding = new System.Windows.Forms.Padding(5);
            this.pnGTU2.Size = new System.Drawing.Size(100, 57);
            this.pnGTU2.TabIndex = 7;
            // 
            // lbGTU2Val
            // 
            this.lbGTU2Val.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbGTU2Val.Location = new System.Drawing.Point(5, 25);
            this.lbGTU2Val.Name = "lbGTU2Val";
            this.lbGTU2Val.Size = new System.Drawing.Size(90, 20);
            this.lbGTU2Val.TabIndex = 1;
            this.lbGTU2Val.Values.Text = "140,00 кВт";
            // 
            // lbGTU2
            // 
            this.lbGTU2.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbGTU2.Location = new System.Drawing.Point(5, 5);
            this.lbGTU2.Name = "lbGTU2";
            this.lbGTU2.Size = new System.Drawing.Size(90, 20);
            this.lbGTU2.TabIndex = 0;
            this.lbGTU2.Values.Text = "ГТУ2";
            // 
            // pnP1m
            // 
            this.pnP1m.Controls.Add(this.lbP1mVal);
            this.pnP1m.Controls.Add(this.lbP1m);
            this.pnP1m.Location = new System.Drawing.Point(25, 212);
            this.pnP1m.Name = "pnP1m";
            this.pnP1m.Padding = new System.Windows.Forms.Padding(5);
            this.pnP1m.Size = new System.Drawing.Size(105, 57);
            this.pnP1m.TabIndex = 6;
            // 
            // lbP1mVal
            // 
            this.lbP1mVal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbP1mVal.Location = new System.Drawing.Point(5, 25);
            this.lbP1mVal.Name = "lbP1mVal";
            this.lbP1mVal.Size = new System.Drawing.Size(95, 20);
            this.lbP1mVal.TabIndex = 1;
            this.lbP1mVal.Values.Text = "240,00 кВт";
            // 
            // lbP1m
            // 
            this.lbP1m.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbP1m.Location = new System.Drawing.Point(5, 5);
            this.lbP1m.Name = "lbP1m";
            this.lbP1m.Size = new System.Drawing.Size(95, 20);
            this.lbP1m.TabIndex = 0;
            this.lbP1m.Values.Text = "P1- виробіток";
            // 
            // pnGTU1
            // 
            this.pnGTU1.Controls.Add(this.lbGTU1Val);
            this.pnGTU1.Controls.Add(this.lbGTU1);
            this.pnGTU1.Location = new System.Drawing.Point(25, 149);
            this.pnGTU1.Name = "pnGTU1";
            this.pnGTU1.Padding = new System.Windows.Forms.Padding(5);
            this.pnGTU1.Size = new System.Drawing.Size(105, 57);
            this.pnGTU1.TabIndex = 5;
            // 
            // lbGTU1Val
            // 
            this.lbGTU1Val.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbGTU1Val.Location = new System.Drawing.Point(5, 25);
            this.lbGTU1Val.Name = "lbGTU1Val";
            this.lbGTU1Val.Size = new System.Drawing.Size(95, 20);
            this.lbGTU1Val.TabIndex = 1;
            this.lbGTU1Val.Values.Text = "210,00 кВт";
            // 
            // lbGTU1
            // 
            this.lbGTU1.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbGTU1.Location = new System.Drawing.Point(5, 5);
            this.lbGTU1.Name = "lbGTU1";
            this.lbGTU1.Size = new System.Drawing.Size(95, 20);
            this.lbGTU1.TabIndex = 0;
            this.lbGTU1.Values.Text = "ГТУ1";
            // 
            // pnHZ
            // 
            this.pnHZ.Controls.Add(this.lbHZVal);
            this.pnHZ.Controls.Add(this.lbHZ);
            this.pnHZ.Location = new System.Drawing.Point(242, 83);
            this.pnHZ.Name = "pnHZ";
            this.pnHZ.Padding = new System.Windows.Forms.Padding(5);
            this.pnHZ.Size = new System.Drawing.Size(100, 57);
            this.pnHZ.TabIndex = 4;
            // 
            // lbHZVal
            // 
            this.lbHZVal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbHZVal.Location = new System.Drawing.Point(5, 25);
            this.lbHZVal.Name = "lbHZVal";
            this.lbHZVal.Size = new System.Drawing.Size(90, 20);
            this.lbHZVal.TabIndex = 1;
            this.lbHZVal.Values.Text = "50,02 Гц";
            // 
            // lbHZ
            // 
            this.lbHZ.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbHZ.Location = new System.Drawing.Point(5, 5);
            this.lbHZ.Name = "lbHZ";
            this.lbHZ.Size = new System.Drawing.Size(90, 20);
            this.lbHZ.TabIndex = 0;
            this.lbHZ.Values.Text = "HZ";
            // 
            // pnPp
            // 
            this.pnPp.Controls.Add(this.lbPpVal);
            this.pnPp.Controls.Add(this.lbPp);
            this.pnPp.Location = new System.Drawing.Point(242, 20);
            this.pnPp.Name = "pnPp";
            this.pnPp.Padding = new System.Windows.Forms.Padding(5);
            this.pnPp.Size = new System.Drawing.Size(100, 57);
            this.pnPp.TabIndex = 3;
            // 
            // lbPpVal
            // 
            this.lbPpVal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPpVal.Location = new System.Drawing.Point(5, 25);
            this.lbPpVal.Name = "lbPpVal";
            this.lbPpVal.Size = new System.Drawing.Size(90, 20);
            this.lbPpVal.TabIndex = 1;
            this.lbPpVal.Values.Text = "140,00 кВт";
            // 
            // lbPp
            // 
            this.lbPp.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPp.Location = new System.Drawing.Point(5, 5);
            this.lbPp.Name = "lbPp";
            this.lbPp.Size = new System.Drawing.Size(90, 20);
            this.lbPp.TabIndex = 0;
            this.lbPp.Values.Text = "P+ відбір";
            // 
            // pnU
            // 
            this.pnU.Controls.Add(this.lbUVal);
            this.pnU.Controls.Add(this.lbU);
            this.pnU.Location = new System.Drawing.Point(136, 82);
            this.pnU.Name = "pnU";
            this.pnU.Padding = new System.Windows.Forms.Padding(5);
            this.pnU.Size = new System.Drawing.Size(100, 57);
            this.pnU.TabIndex = 2;
            // 
            // lbUVal
            // 
            this.lbUVal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbUVal.Location = new System.Drawing.Point(5, 25);
            this.lbUVal.Name = "lbUVal";
            this.lbUVal.Size = new System.Drawing.Size(90, 20);
            this.lbUVal.TabIndex = 1;
            this.lbUVal.Values.Text = "220,00 В";
            // 
            // lbU
            // 
            this.lbU.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbU.Location = new System.Drawing.Point(5, 5);
            this.lbU.Name = "lbU";
            this.lbU.Size = new System.Drawing.Size(90, 20);
            this.lbU.TabIndex = 0;
            this.lbU.Values.Text = "U";
            // 
            // pnPmplan
            // 
            this.pnPmplan.Controls.Add(this.lbPmplanVal);
            this.pnPmplan.Controls.Add(this.lbPmplan);
            this.pnPmplan.Location = new System.Drawing.Point(136, 19);
            this.pnPmplan.Name = "pnPmplan";
            this.pnPmplan.Padding = new System.Windows.Forms.Padding(5);
            this.pnPmplan.Size = new System.Drawing.Size(100, 57);
            this.pnPmplan.TabIndex = 1;
            // 
            // lbPmplanVal
            // 
            this.lbPmplanVal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPmplanVal.Location = new System.Drawing.Point(5, 25);
            this.lbPmplanVal.Name = "lbPmplanVal";
            this.lbPmplanVal.Size = new System.Drawing.Size(90, 20);
            this.lbPmplanVal.TabIndex = 1;
            this.lbPmplanVal.Values.Text = "210,00 кВт";
            // 
            // lbPmplan
            // 
            this.lbPmplan.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPmplan.Location = new System.Drawing.Point(5, 5);
            this.lbPmplan.Name = "lbPmplan";
            this.lbPmplan.Size = new System.Drawing.Size(90, 20);
            this.lbPmplan.TabIndex = 0;
            this.lbPmplan.Values.Text = "P- план";
            // 
            // pnPm
            // 
            this.pnPm.Controls.Add(this.lbPmVal);
            this.pnPm.Controls.Add(this.lbPm);
            this.pnPm.Location = new System.Drawing.Point(25, 19);
            this.pnPm.Name = "pnPm";
            this.pnPm.Padding = new System.Windows.Forms.Padding(5);
            this.pnPm.Size = new System.Drawing.Size(105, 120);
            this.pnPm.TabIndex = 0;
            // 
            // lbPmVal
            // 
            this.lbPmVal.Location = new System.Drawing.Point(8, 50);
            this.lbPmVal.Name = "lbPmVal";
            this.lbPmVal.Size = new System.Drawing.Size(68, 20);
            this.lbPmVal.TabIndex = 1;
            this.lbPmVal.Values.Text = "120,00 кВт";
            // 
            // lbPm
            // 
            this.lbPm.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPm.Location = new System.Drawing.Point(5, 5);
            this.lbPm.Name = "lbPm";
            this.lbPm.Size = new System.Drawing.Size(95, 20);
            this.lbPm.TabIndex = 0;
            this.lbPm.Values.Text = "P- відпуск";
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.cbDemo);
            this.pnlTop.Controls.Add(this.numPercent);
            this.pnlTop.Controls.Add(this.kryptonLabel3);
            this.pnlTop.Controls.Add(this.btnScreenShot);
            this.pnlTop.Controls.Add(this.kryptonPanel1);
            this.pnlTop.Controls.Add(this.kryptonNumericUpDown1);
            this.pnlTop.Controls.Add(this.kryptonLabel2);
            this.pnlTop.Controls.Add(this.kryptonLabel1);
            this.pnlTop.Controls.Add(this.tmNowData);
            this.pnlTop.Controls.Add(this.btnRefresh);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Padding = new System.Windows.Forms.Padding(3);
            this.pnlTop.Size = new System.Drawing.Size(816, 30);
            this.pnlTop.TabIndex = 7;
            // 
            // cbDemo
            // 
            this.cbDemo.Location = new System.Drawing.Point(132, 5);
            this.cbDemo.Name = "cbDemo";
            this.cbDemo.Size = new System.Drawing.Size(97, 20);
            this.cbDemo.TabIndex = 11;
            this.cbDemo.Values.Text = "Демо режим";
            this.cbDemo.CheckedChanged += new System.EventHandler(this.cbDemo_CheckedChanged);
            // 
            // numPercent
            // 
            this.numPercent.Location = new System.Drawing.Point(429, 3);
            this.numPercent.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numPercent.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPercent.Name = "numPercent";
            this.numPercent.Size = new System.Drawing.Size(49, 22);
            this.numPercent.TabIndex = 10;
            this.numPercent.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(262, 5);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(170, 20);
            this.kryptonLabel3.TabIndex = 9;
            this.kryptonLabel3.Values.Text = "Підсвічувати відхилення >%";
            // 
            // btnScreenShot
            // 
            this.btnScreenShot.Location = new System.Drawing.Point(674, 4);
            this.btnScreenShot.Name = "btnScreenShot";
            this.btnScreenShot.Size = new System.Drawing.Size(114, 25);
            this.btnScreenShot.TabIndex = 8;
            this.btnScreenShot.Values.Image = ARM.Properties.Resources.application_form_magnify;
            this.btnScreenShot.Values.Text = "Знімок екрану";
            this.btnScreenShot.Visible = false;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonPanel1.Location = new System.Drawing.Point(102, 3);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(24, 24);
            this.kryptonPanel1.TabIndex = 6;
            // 
            // kryptonNumericUpDown1
            // 
            this.kryptonNumericUpDown1.Location = new System.Drawing.Point(666, 4);
            this.kryptonNumericUpDown1.Maximum = new decimal(new int[] {
            300000,
            0,
            0,
            0});
            this.kryptonNumericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.kryptonNumericUpDown1.Name = "kryptonNumericUpDown1";
            this.kryptonNumericUpDown1.Size = new System.Drawing.Size(49, 22);
            this.kryptonNumericUpDown1.TabIndex = 4;
            this.kryptonNumericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(485, 5);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(183, 20);
            this.kryptonLabel2.TabIndex = 3;
            this.kryptonLabel2.Values.Text = "Період оновлення даних (сек.)";
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(529, 3);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(87, 20);
            this.kryptonLabel1.TabIndex = 2;
            this.kryptonLabel1.Values.Text = "Поточна дата";
            this.kryptonLabel1.Visible = false;
            // 
            // tmNowData
            // 
            this.tmNowData.CustomFormat = "dd.MM.yyyy HH:mm";
            this.tmNowData.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.tmNowData.Location = new System.Drawing.Point(736, 5);
            this.tmNowData.Name = "tmNowData";
            this.tmNowData.Size = new System.Drawing.Size(74, 21);
            this.tmNowData.TabIndex = 1;
            this.tmNowData.ValueNullable = new System.DateTime(2026, 1, 9, 0, 0, 0, 0);
            this.tmNowData.Visible = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnRefresh.Location = new System.Drawing.Point(3, 3);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(99, 24);
            this.btnRefresh.TabIndex = 0;
            this.btnRefresh.Values.Image = ARM.Properties.Resources._001_39;
            this.btnRefresh.Values.Text = "Старт";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // grbLog
            // 
            this.grbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grbLog.Location = new System.Drawing.Point(0, 0);
            this.grbLog.Name = "grbLog";
            this.grbLog.Panel.Controls.Add(this.lstLog);
            this.grbLog.Size = new System.Drawing.Size(816, 32);
            this.grbLog.TabIndex = 0;
            // 
            // lstLog
            // 
            this.lstLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLog.Location = new System.Drawing.Point(0, 0);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(812, 8);
            this.lstLog.TabIndex = 0;
            // 
            // RefreshGRTimer
            // 
            this.RefreshGRTimer.Interval = 60000;
            this.RefreshGRTimer.Tick += new System.EventHandler(this.RefreshGRTimer_Tick);
            // 
            // RefreshQuality
            // 
            this.RefreshQuality.Interval = 3000;
            this.RefreshQuality.Tick += new System.EventHandler(this.RefreshQuality_Tick);
            // 
            // Tree
            // 
            this.Tree.AllowNodeDragDrop = false;
            this.Tree.BackColor = System.Drawing.Color.Transparent;
            this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tree.FilterNodes = null;
            this.Tree.Location = new System.Drawing.Point(0, 0);
            this.Tree.Margin = new System.Windows.Forms.Padding(4);
            this.Tree.Name = "Tree";
            this.Tree.NodeHintText = "";
            this.Tree.OnFilterMode = false;
            this.Tree.SelectedNode = null;
            this.Tree.SelectType = TreeControl.eSelectType.Fiders;
            this.Tree.ShowFilter = false;
            this.Tree.Size = new System.Drawing.Size(311, 450);
            this.Tree.sortBtn = null;
            this.Tree.TabIndex = 45;
            this.Tree.TreeDM = null;
            this.Tree.Type = TreeControl.eTreeType.ARMTree;
            this.Tree.UseMultiSelect = true;
            // 
            // trfFiders
            // 
            this.trfFiders.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.trfFiders.Collapsed = true;
            this.trfFiders.Dock = System.Windows.Forms.DockStyle.Top;
            this.trfFiders.Location = new System.Drawing.Point(0, 52);
            this.trfFiders.Margin = new System.Windows.Forms.Padding(4);
            this.trfFiders.Name = "trfFiders";
            this.trfFiders.Size = new System.Drawing.Size(313, 23);
            this.trfFiders.TabIndex = 40;
            this.trfFiders.Tree = null;
            // 
            // schemeSelect
            // 
            this.schemeSelect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.schemeSelect.Collapsed = false;
            this.schemeSelect.Dock = System.Windows.Forms.DockStyle.Top;
            this.schemeSelect.Location = new System.Drawing.Point(0, 0);
            this.schemeSelect.Margin = new System.Windows.Forms.Padding(4);
            this.schemeSelect.Name = "schemeSelect";
            this.schemeSelect.SelectedIndex = -1;
            this.schemeSelect.SelectedValue = 0;
            this.schemeSelect.Size = new System.Drawing.Size(313, 52);
            this.schemeSelect.TabIndex = 35;
            // 
            // MonControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1134, 552);
            this.Controls.Add(this.splitTree);
            this.Name = "MonControlForm";
            this.Text = "Моніторинг";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MonControlForm_FormClosed);
            this.Load += new System.EventHandler(this.MonControlForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.splitTree.Panel1)).EndInit();
            this.splitTree.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTree.Panel2)).EndInit();
            this.splitTree.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTree)).EndInit();
            this.splitTree.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TCTree)).EndInit();
            this.TCTree.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage1)).EndInit();
            this.kryptonPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splControlView.Panel1)).EndInit();
            this.splControlView.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splControlView.Panel2)).EndInit();
            this.splControlView.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splControlView)).EndInit();
            this.splControlView.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pgDataControl)).EndInit();
            this.pgDataControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage2)).EndInit();
            this.kryptonPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnP2m)).EndInit();
            this.pnP2m.ResumeLayout(false);
            this.pnP2m.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnGTU2)).EndInit();
            this.pnGTU2.ResumeLayout(false);
            this.pnGTU2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnP1m)).EndInit();
            this.pnP1m.ResumeLayout(false);
            this.pnP1m.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnGTU1)).EndInit();
            this.pnGTU1.ResumeLayout(false);
            this.pnGTU1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnHZ)).EndInit();
            this.pnHZ.ResumeLayout(false);
            this.pnHZ.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnPp)).EndInit();
            this.pnPp.ResumeLayout(false);
            this.pnPp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnU)).EndInit();
            this.pnU.ResumeLayout(false);
            this.pnU.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnPmplan)).EndInit();
            this.pnPmplan.ResumeLayout(false);
            this.pnPmplan.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnPm)).EndInit();
            this.pnPm.ResumeLayout(false);
            this.pnPm.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTop)).EndInit();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grbLog.Panel)).EndInit();
            this.grbLog.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grbLog)).EndInit();
            this.grbLog.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Container that owns the two timers; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splitTree;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator TCTree;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage1;
        private TreeFinder trfFiders;
        private SchemeSelect schemeSelect;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splControlView;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator pgDataControl;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlTop;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnScreenShot;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown kryptonNumericUpDown1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker tmNowData;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnRefresh;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grbLog;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lstLog;
        private TreeControl Tree;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnPm;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbPm;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbPmVal;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnPmplan;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbPmplanVal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbPmplan;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnU;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbUVal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbU;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnHZ;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbHZVal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbHZ;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnPp;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbPpVal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbPp;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnP2m;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbP2mVal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbP2m;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnGTU2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbGTU2Val;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbGTU2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnP1m;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbP1mVal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbP1m;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnGTU1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbGTU1Val;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbGTU1;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grdView;
        /// <summary>
        /// grdView_CellFormatting reads its Enabled flag to decide whether to colour cells.
        /// </summary>
        public System.Windows.Forms.Timer RefreshGRTimer;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown numPercent;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCaption;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSum;
        private System.Windows.Forms.DataGridViewTextBoxColumn col1;
        private System.Windows.Forms.DataGridViewTextBoxColumn col2;
        private System.Windows.Forms.DataGridViewTextBoxColumn col3;
        private System.Windows.Forms.DataGridViewTextBoxColumn col4;
        private System.Windows.Forms.DataGridViewTextBoxColumn col5;
        private System.Windows.Forms.DataGridViewTextBoxColumn col6;
        private System.Windows.Forms.DataGridViewTextBoxColumn col7;
        private System.Windows.Forms.DataGridViewTextBoxColumn col8;
        private System.Windows.Forms.DataGridViewTextBoxColumn col9;
        private System.Windows.Forms.DataGridViewTextBoxColumn col10;
        private System.Windows.Forms.DataGridViewTextBoxColumn col11;
        private System.Windows.Forms.DataGridViewTextBoxColumn col12;
        private System.Windows.Forms.DataGridViewTextBoxColumn col13;
        private System.Windows.Forms.DataGridViewTextBoxColumn col14;
        private System.Windows.Forms.DataGridViewTextBoxColumn col15;
        private System.Windows.Forms.DataGridViewTextBoxColumn col16;
        private System.Windows.Forms.DataGridViewTextBoxColumn col17;
        private System.Windows.Forms.DataGridViewTextBoxColumn col18;
        private System.Windows.Forms.DataGridViewTextBoxColumn col19;
        private System.Windows.Forms.DataGridViewTextBoxColumn col20;
        private System.Windows.Forms.DataGridViewTextBoxColumn col21;
        private System.Windows.Forms.DataGridViewTextBoxColumn col22;
        private System.Windows.Forms.DataGridViewTextBoxColumn col23;
        private System.Windows.Forms.DataGridViewTextBoxColumn col24;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColCode;
        public System.Windows.Forms.Timer RefreshQuality;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbDemo;
    }
}
