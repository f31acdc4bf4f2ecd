/*
 * Lets the user pick metering points ("fiders") in a scheme tree and then either monitor them live
 * or check a half-hour forecast against actual data. Pressing the start button collects the
 * selected ids, with their paths and names, into parallel lists. On the monitoring page it then
 * prepares the text grid, the graph tabs and the vector panels. FillAskedStruc groups the fiders'
 * MON_ ports into SPortItem entries, and SendListPortToBD writes one RemoteTasks row per port.
 * RefreshTimer then polls each row, re-queues finished or timed-out ports and redraws; on the
 * other page RefreshPrognozTimer refills grdPrognoz. Layout and the parameter selections are read
 * from Config.Instance in the constructor and written back in FormClosed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using ZedGraph;
using ARM;
using System.IO;
using System.Linq;

namespace ARM.Common
{
    /// <summary>
    /// 
    /// </summary>
    public partial class DispControlForm : KryptonForm
    {
        /// <summary>
        /// When true, "now" is taken from the tmNowData picker instead of the clock, the task
        /// timeout drops to 10 seconds, the text grid also sums parameter 1, and each RefreshTimer
        /// tick redraws even if no task finished.
        /// </summary>
        private static bool isDemo = false;
        /// <summary>
        /// Seconds a RemoteTasks row may stay unfinished before ReadFromBd lets its port be
        /// re-sent. Static initializers run in textual order, so isDemo already has its value here.
        /// </summary>
        private static int maxTimeOut = isDemo ? 10 : 60;
        /// <summary>
        /// Taken from MainVar.localDM in the constructor; every query and command in the form goes
        /// through it.
        /// </summary>
        public readonly DM dm;

        /// <summary>
        /// Comma-separated fider ids read from the tree on start, or "0" when nothing is selected.
        /// It is pasted directly into SQL IN lists and into the d_multim query.
        /// </summary>
        private string selFiders;
        /// <summary>
        /// Starts as "0" and gets each fider whose open t_schet row has idgrcom 5. The leading "0"
        /// keeps the IN list in RefreshPrognozGrid valid even when no fider qualifies.
        /// </summary>
        private string selFiders1min;
        /// <summary>
        /// Comma strings matching SelQualityParams and SelQualityParamsGr, used in sp_quality IN
        /// lists. They are rebuilt by LoadParamGr and after the parameter dialog closes with OK.
        /// </summary>
        private string selQualityParams;
        private string selQualityParamsGr;
        private string selQualityGrFiders;
        /// <summary>
        /// Width in minutes of the time window RefreshMultiText draws. It starts from
        /// Config.Instance.ScaleGRView, follows the user's zoom in zedGrParam_ZoomEvent and is
        /// reset by a double-click.
        /// </summary>
        private int cScaleGRView;

        /// <summary>
        /// Three phase colours built from the configured RGB components. They are handed to the
        /// vector painter under the "_colors" key.
        /// </summary>
        private List<Color> colors = new List<Color>
            {
               Color.FromArgb(Config.Instance.UaIaColorR, Config.Instance.UaIaColorG, Config.Instance.UaIaColorB),
               Color.FromArgb(Config.Instance.UbIbColorR, Config.Instance.UbIbColorG, Config.Instance.UbIbColorB),
               Color.FromArgb(Config.Instance.UcIcColorR, Config.Instance.UcIcColorG, Config.Instance.UcIcColorB)
            };

        /// <summary>
        /// One entry per MON_ port of the selected fiders, built by FillAskedStruc and walked on
        /// every RefreshTimer tick.
        /// </summary>
        private List<SPortItem> PortList = new List<SPortItem>();
        /// <summary>
        /// Every RemoteTasks id created in this session, including re-sends. StopRequestTimer
        /// deletes all of them.
        /// </summary>
        private List<int> SessionTasks = new List<int>();

        /// <summary>
        /// SelFidersList, SelFidersNameList and SelFidersPathList are parallel: position k holds
        /// one fider's id, name and path. The same k is that fider's row in grdMultiText and
        /// grdPrognoz, so IndexOf(id) finds both the name and the row.
        /// </summary>
        private List<int> SelFidersList = new List<int>();
        private List<string> SelFidersNameList = new List<string>();
        private List<string> SelFidersPathList = new List<string>();

        /// <summary>
        /// SelQualityParams fixes the order of grdMultiText columns from index 3 onward.
        /// SelQualityParamsGr fixes the order of the nvGrParams tabs after the "all" tab.
        /// </summary>
        private List<int> SelQualityParams = new List<int>();
        private List<int> SelQualityParamsGr = new List<int>();
        /// <summary>
        /// SelQualityGrFiders is the subset drawn in the parameter graph and SelQualityDiagFiders
        /// the subset shown as vector diagrams. Both are reset to the full selection on start and
        /// narrowed through btChooseFiders.
        /// </summary>
        private List<int> SelQualityGrFiders = new List<int>();
        private List<int> SelQualityDiagFiders = new List<int>();

        /// <summary>
        /// Shared by all queries. Tables are addressed by name, and "d_quality" is filled by
        /// several methods, so its rows belong to whichever query ran last.
        /// </summary>
        private DataSet ds = new DataSet();

        public DispControlForm()
        {

            InitializeComponent();
            SetLang();
            dm = MainVar.localDM;

            // A zero size means no size has been saved yet, so the designer size is kept.
            if (Config.Instance.DispfSize != new Size(0, 0)) Size = Config.Instance.DispfSize;
            WindowState = Config.Instance.DispfState;

            splitTree.SplitterDistance = Config.Instance.DispTreeSplit;
            splMultiText.SplitterDistance = Config.Instance.DispsplMultiText;
            splControlView.SplitterDistance = Config.Instance.splControlView;

            cScaleGRView = Config.Instance.ScaleGRView;
            chkbLineN.Checked = Config.Instance.chkbLineN;

            kryptonNumericUpDown1.Value = Config.Instance.MinForA;
            // PrognozTimer is stored in seconds; the timer needs milliseconds, e.g. 60 becomes
            // 60000.
            RefreshPrognozTimer.Interval = 1000 * Config.Instance.PrognozTimer;

            // The saved lists are comma strings such as "22,23,1". Convert.ToInt16 throws
            // FormatException on an empty piece, so an empty or trailing-comma setting stops
            // construction.
            string s = Config.Instance.SelQualityParamsGr;
            foreach (string id in s.Split(','))
                SelQualityParamsGr.Add(Convert.ToInt16(id));

            s = Config.Instance.SelQualityParams;
            foreach (string id in s.Split(','))
                SelQualityParams.Add(Convert.ToInt16(id));
        }     
        private void SetLang()
        {
            grbLog.Text = ARM.Properties.CommonResource.cTabPageLog;
        }

        /// <summary>
        /// Reloads the scheme tree from scratch: measuring objects with multi-select, link and
        /// calculated-data display, and the unbalance-only filter. An empty SQL filter and an empty
        /// ignore list are passed.
        /// </summary>
        private void FillTree()
        {
            string s = "";
            LoadSelectFidersTree2.LoadTree(new LoadTreeParams
            {
                fullRefresh = true,
                dm = dm,
                treeView = this.Tree.SchemeTree,
                ilTree = MainVar.ilConfTree,
                eType = LoadSelectFidersTree2.eCurrentType.ctObjectsOfMeas,
                useSerial = Config.Instance.ShowSerial,
                useLink = true,
                useBillingNum=false,
                schetMode = "",
                useDel = false,
                showMeters = false,
                useCalcData = true,
                useUnbalanceOnly = true,
                sqlFiders = s,
                fidersToIgnore = String.Empty,
                multiSelect = true
            });
        }

        /// <summary>
        /// Loads the schemes of kind 1, selects value 0 and rebuilds the tree. The chooseValue
        /// argument is not read in the body.
        /// </summary>
        private void RefreshSchemesList(bool chooseValue)
        {
            schemeSelect.LoadSchemes(1);
            schemeSelect.SelectedValue = 0;
            FillTree();
        }

        /// <summary>
        /// Configures the tree control and its reload parameters before RefreshSchemesList runs
        /// FillTree, so the first load already uses the shared image list and multi-select.
        /// </summary>
        private void DispControlForm_Load(object sender, EventArgs e)
        {
            Tree.Type = TreeControl.eTreeType.ARMTree;
            Tree.UseMultiSelect = true;
      
            Tree.SchemeTree.ImageList = MainVar.ilConfTree;
            Tree.TreeDM = dm;
            Tree.Param.dm = this.dm;
            Tree.Param.treeView = Tree.SchemeTree;

            //Это для того чтобы все image лист-бокса и даже полностью все размеры объеты все совпадали 
            if (MainVar.ilConfTree.Images.Count == 0)
            {
                // An empty shared list is replaced by a fresh one filled through dm.LoadTreeImg
                // and stored back into MainVar, so later forms find it filled.
                MainVar.ilConfTree = new imListControl().ilConfTree;
                dm.LoadTreeImg(MainVar.ilConfTree);
            }

            Tree.Param.ilTree = MainVar.ilConfTree;
            Tree.Param.multiSelect = true;
            Tree.Param.showMeters = false;
            Tree.Param.useSerial = Config.Instance.ShowSerial;
            Tree.Param.useEIC = false;
            Tree.Param.useBillingNum=false;
            Tree.Param.useLink = true;
            Tree.Param.useCalcData = true;

            Tree.OnFilterMode = false;
            Tree.OldFinderPanel = null;
            Tree.OldTreeFinder = this.trfFiders;
            this.trfFiders.Tree = Tree.SchemeTree;

            // Column widths are restored only after the tree is built. LoadParamGr must run before
            // any grid or graph preparation, because the comma strings it builds are pasted into
            // the sp_quality queries.
            RefreshSchemesList(true);

            MainVar.RestoreGridColumnsWidth("DispControlForm_grdMultiText", grdMultiText);
            LoadParamGr();
            PreparePrognozGrd();
            MainVar.RestoreGridColumnsWidth("DispControlForm_grdPrognoz",grdPrognoz);

            pgDataControl_TabIndexChanged(null, null);

            // Screenshot pages start empty on each opening, so numbering restarts at 1 and earlier
            // screenshot files with the same numbers get overwritten.
            this.pgScreenShot.Pages.Clear();
        }
       
        private void schemeSelect_CbbChangeIndexEvent(object sender, EventArgs e)
        {
            FillTree();
        }

        private void DispControlForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stores window, splitter and control state. DispStartDT is later read by
            // CreateGraphVector as the base of its freshness threshold.
            Config.Instance.DispfSize = Size;
            Config.Instance.DispfState = WindowState;
            Config.Instance.DispTreeSplit = splitTree.SplitterDistance;
            Config.Instance.DispStartDT = this.tmNowData.Value;
            Config.Instance.DispsplMultiText = splMultiText.SplitterDistance;
            Config.Instance.splControlView = splControlView.SplitterDistance;
            Config.Instance.MinForA = Convert.ToInt16(kryptonNumericUpDown1.Value);
            Config.Instance.chkbLineN = chkbLineN.Checked;
            // Written back in the same comma form the constructor parses.
            string s = string.Join(",",SelQualityParamsGr);
            Config.Instance.SelQualityParamsGr = s;
            s = string.Join(",", SelQualityParams);
            Config.Instance.SelQualityParams = s;
            Config.Instance.Save();
            // Widths are saved only when the grid has columns, so a session that never started
            // does not overwrite stored widths.
            if (grdMultiText.Columns.Count > 0)
            {
                MainVar.SaveGridColumnsWidth("DispControlForm_grdMultiText", grdMultiText);
            }

            if (grdMultiText.Columns.Count > 0)
            {
                MainVar.SaveGridColumnsWidth("DispControlForm_grdPrognoz", grdPrognoz);
            }

        }
        
        private void DispControlForm_Resize(object sender, EventArgs e)
        {

            // Only on the monitoring page with the third view tab active: the two left vector
            // panels are set to half the page width and the top panel to half its height.
            if (this.pgDataControl.SelectedIndex == 1 && this.pgTypeViewMulti.SelectedIndex==2)
            {
                int width= this.pgMultiControl.Size.Width;
                int height=this.pgMultiControl.Size.Height;
                this.pnVectorTopLeft.Size = new Size(width / 2, this.pnVectorTopLeft.Size.Height);
                this.pnVectorBottomLeft.Size = new Size(width / 2, this.pnVectorBottomLeft.Size.Height);
                this.pnVectorTop.Size = new Size(this.pnVectorTop.Size.Width, height / 2);
            }
        }
      
        /// <summary>
        /// Fits a vector graph into its panel with a 3:2 width to height chart area plus room for
        /// the title font. Panel 605x500 with font 14 gives w1=600 and 600*0.666667+14=414, so the
        /// graph is 600 wide and 414 high. Panel 605x300 fails the test, so height is 300 and width
        /// is (300-14)*1.5=429.
        /// </summary>
        private void ResizeVector(ZedGraphControl zedGrVectDiag, KryptonPanel pn)
        {
            zedGrVectDiag.Top = 0;
            zedGrVectDiag.Left = 0;
            int h1 = (int)zedGrVectDiag.GraphPane.Title.FontSpec.Size;
            int w1 = pn.ClientSize.Width-5;
            if ((int)(w1 * 0.666667 + h1) < pn.ClientSize.Height)
            {
                zedGrVectDiag.Height = (int)(w1 * 0.666667 + h1);
                zedGrVectDiag.Width = w1;
            }
            else
            {
                zedGrVectDiag.Height = pn.ClientSize.Height;
                zedGrVectDiag.Width = (int)((zedGrVectDiag.Height - h1) * 1.5);
            }
        }

        private void kryptonPanel1_Resize(object sender, EventArgs e)
        {
            ResizeVector(zedGrVectDiag3, pnVector3);
        }

        private void pnVector4_Resize(object sender, EventArgs e)
        {
            ResizeVector(zedGrVectDiag4, pnVector4);
        }

        private void pnVectorTopLeft_Resize(object sender, EventArgs e)
        {
            ResizeVector(zedGrVectDiag1, pnVectorTopLeft);
        }

        private void pnVectorBottomLeft_Resize(object sender, EventArgs e)
        {
            ResizeVector(zedGrVectDiag2, pnVectorBottomLeft);
        }

        private void pgTypeViewMulti_Selecting(object sender, KryptonPageCancelEventArgs e)
        {
          
        }

        private void pgTypeViewMulti_Selected(object sender, KryptonPageEventArgs e)
        {

        }

        /// <summary>
        /// Builds the d_quality query for one fider, returning "" for an empty parameter list so
        /// callers skip it. One id returns long rows (val, dt, idparam, txt, usekoef and the three
        /// factors). Several ids return one row per dt with columns val1..valN. CreateGraphMulti
        /// always passes a single id, so it relies on the txt and idparam columns of the first
        /// form.
        /// </summary>
        private static string CreatePivotSQL(string idFid, string Dt1, string Dt2, string param)
        {
            if (param == "")
            {
                return "";
            }
            if (!param.Contains(","))
            {
                return string.Format("select d.val,d.dt,d.idparam,s.txt, s.usekoef, {0}fgetfiderkoef(d.idfiders, d.dt) as g_koef, " +
                                                         "{0}fgetfiderkoefi(d.idfiders, d.dt) as i_koef, {0}fgetfiderkoefu(d.idfiders, d.dt) as u_koef " +
                         "from d_quality d, sp_quality s where " +
                         "d.idfiders={1}" +                        
                         " and d.dt>={2} and d.dt<{3} and d.idparam={4} and d.idparam = s.idparam order by 2,3",MainVar.FuncPrefix,idFid, Dt1, Dt2, param);
            }
            else
            {
                string Sqll = "";
                string[] ids = param.Split(',');
                string zap = ",";
                // Builds one pivot column per id and drops the comma after the last one. "5,7"
                // gives "min(case when d.idparam=5 then val end) as val1,min(case when d.idparam=7
                // then val end) as val2".
                for (int i = 1; i <= ids.Length; i++)
                {
                    if (i==ids.Length)
                    {
                        zap = "";
                    }                    
                    Sqll = Sqll + string.Format("min(case when d.idparam={0} then val end) as val{1}{2}", ids[i - 1], i, zap);                    
                }
                return string.Format("select d.dt, {0}, s.usekoef, {1}fgetfiderkoef(d.idfiders, d.dt) as g_koef, {1}fgetfiderkoefi(d.idfiders, d.dt) as i_koef," +
                                                                   " {1}fgetfiderkoefu(d.idfiders, d.dt) as u_koef from d_quality d, sp_quality s where " +
                       "d.idfiders={2}" +
                       " and d.dt>={3} and d.dt<{4} and d.idparam in ({5}) and d.idparam = s.idparam group by d.dt,s.usekoef,d.idfiders order by d.dt",Sqll,MainVar.FuncPrefix,idFid,Dt1,Dt2,param);

            }     
           
        }

         /// <summary>
         /// Curve colour by index. Values above 16 are reduced modulo 16: 3 gives Aqua, 16 gives
         /// Tomato, 17 gives Green and 32 gives Red. Negative values reach the default branch and
         /// give Black.
         /// </summary>
         public static System.Drawing.Color GetColor(int i)
        {
            int j;
            if (i > 16)
            {
                j = i % 16;
            }
            else
            {
                j = i;
            }
            switch (j)
            {                
                case 0: return Color.Red;
                case 1: return Color.Green;
                case 2: return Color.Navy;
                case 3: return Color.Aqua;
                case 4: return Color.Magenta;
                case 5: return Color.Maroon;
                case 6: return Color.Orange;
                case 7: return Color.BlueViolet;
                case 8: return Color.PaleGreen;
                case 9: return Color.Blue;
                case 10: return Color.OrangeRed;
                case 11: return Color.PaleTurquoise;
                case 12: return Color.PapayaWhip;
                case 13: return Color.Purple;
                case 14: return Color.Gray;
                case 15: return Color.Indigo;
                case 16: return Color.Tomato;
                default:
                    return Color.Black;
            }
        }

        private double ImplementKoef(double inData, int inKoefType, double inKoefG, double inKoefI, double inKoefU)
        {
            double Data = inData;

            switch (inKoefType)
            {
                case 1: Data *= inKoefU; break;
                case 2: Data *= inKoefI; break;
                case 3: Data *= inKoefG; break;
            }

            return Data;
        }

       

        private void GraphSettingsRechecking(ZedGraphControl zgc)
        {
        }

        /// <summary>
        /// Draws the parameter time series for each fider in SelQualityGrFiders over [dtParamBeg,
        /// dtParamEnd]. When the "all" tab is active it draws every parameter, otherwise only the
        /// tab's parameter. Each query result becomes one curve named "fider (parameter)", coloured
        /// by the fider's position so all parameters of one fider share a colour. The Y range is
        /// then padded from the observed minimum and maximum.
        /// </summary>
        public void CreateGraphMulti(ZedGraphControl zgc, DateTime dtParamBeg, DateTime dtParamEnd)
        {
            // Drops any extra pane so only the main time pane is laid out.
            if (zgc.MasterPane.PaneList.Count > 1) zgc.MasterPane.PaneList.RemoveAt(1);

            GraphPane zp = zgc.GraphPane;
            zp.Tag = "MainPane";

            using (Graphics g = CreateGraphics())
            {
                zgc.MasterPane.SetLayout(g, PaneLayout.SingleRow);
            }

            zp.CurveList.Clear();
            zp.GraphObjList.Clear();
            zp.XAxis.IsVisible = true;
            zp.YAxis.IsVisible = true;
          
            zp.XAxis.Scale.Min = 0;
            zp.YAxis.Scale.Min = 0;
           
            zp.XAxis.Type = AxisType.Date;
            zp.XAxis.Scale.Min = dtParamBeg.ToOADate();
            zp.XAxis.Scale.Max = dtParamEnd.ToOADate();
            // Minor ticks every minute and major ticks every two, labelled with time over day and
            // month.
            zp.XAxis.Scale.MinorStep = 1;
            zp.XAxis.Scale.MinorUnit = DateUnit.Minute;
            zp.XAxis.Scale.MajorStep = 2;
            zp.XAxis.Scale.MajorUnit = DateUnit.Minute;
            zp.XAxis.Scale.Format = "HH:mm\ndd-MMM";
           

            // Start at the opposite extremes so the first point sets both bounds.
            double maxVal = double.MinValue, minVal = double.MaxValue;
            zgc.IsShowHScrollBar = true;
            zgc.IsAutoScrollRange = true;
            zgc.ScrollGrace = 0.01;
            zgc.IsEnableHPan = true;
            zgc.IsEnableHZoom = true;
            zgc.IsEnableVPan = false;
            zgc.IsEnableVZoom = false;

            string s1 = ARM.Properties.CommonResource.cElParam;
            zgc.GraphPane.Title.Text = string.Format("{0} на {1}", s1, dtParamEnd.ToString());
            zp.XAxis.Type = AxisType.Date;
            

            zgc.GraphPane.XAxis.Title.Text = ARM.Properties.CommonResource.cDateTime2;
            zgc.GraphPane.YAxis.Title.Text = "";
            zp.YAxis.Scale.Min = 0;

            string ss_bd = MainVar.DateToDateTimeFormat(dtParamBeg);
            string ss_ed = MainVar.DateToDateTimeFormat(dtParamEnd);

            for (int i = 0; i < SelQualityGrFiders.Count; i++)
            {
                int countparam;
                // Tab 0 is the "all" page, which has no Tag. Any other tab carries a single
                // parameter id in its Tag, so one query per fider is enough.
                if (nvGrParams.SelectedIndex > 0) { countparam = 1; } else { countparam = SelQualityParamsGr.Count; }

                for (int j = 0; j < countparam; j++)
                {
                    string srtparam;
                    if (nvGrParams.SelectedIndex > 0)
                    {
                        srtparam = nvGrParams.SelectedPage.Tag.ToString();
                    }else
                    {
                        srtparam = SelQualityParamsGr[j].ToString(); 
                    }

                    // A single id always goes in, so the non-pivot form of the query comes back.
                    string SQL = CreatePivotSQL(SelQualityGrFiders[i].ToString(), ss_bd, ss_ed, srtparam);

                    string str = "";
                    if (SQL != "")
                    {

                        if (dm.ExecQry(ds, "grD", SQL))
                        {
                            double dt = 0;
                            double val = 0;

                            PointPairList list = new PointPairList();


                            foreach (DataRow dr in ds.Tables["grD"].Rows)
                            {

                                // The parameter text of the last row is kept for the curve label;
                                // all rows of a single-parameter query share the same text.
                                str = dr["txt"].ToString();
                                int ab = int.Parse(dr["usekoef"].ToString());
                                double b = double.Parse(dr["g_koef"].ToString());
                                double c1 = double.Parse(dr["i_koef"].ToString());
                                double d = double.Parse(dr["u_koef"].ToString());

                                dt = new ZedGraph.XDate((DateTime)dr["dt"]);
                                int v = Convert.ToInt32(dr["idparam"]);
                                val = ImplementKoef(Convert.ToDouble(dr["val"]), ab, b, c1, d);
                                // For parameters 11 to 13 with chkbLineN ticked, the value is
                                // multiplied by √3 and rounded to two places, e.g. 230 becomes
                                // 398.37.
                                if (v == 11 || v == 12 || v == 13)
                                {
                                    if (chkbLineN.Checked == true)
                                    {
                                        val = Math.Round(val * Math.Sqrt(3), 2, MidpointRounding.AwayFromZero);
                                    }
                                }
                               
                                if (maxVal < val) maxVal = val;
                                if (minVal > val) minVal = val;

                                list.Add(dt, val);
                            }

                            // Curves are added only when the query returned points. The label
                            // looks up the fider's name through its position in SelFidersList.
                            if(list.Count>0) zp.AddCurve(SelFidersNameList[SelFidersList.IndexOf(SelQualityGrFiders[i])] + " (" + str + ")", list, DispControlForm.GetColor(i), SymbolType.UserDefined);

                            
                        }
                    }
                }
            }
            // If all points share one non-zero value, the axis spans ±10% of it (50 gives 45..55,
            // -50 gives -55..-45). If all are zero, only the maximum is set, to 1. Otherwise 10%
            // of the range is added on each side, e.g. 10..30 gives 8..32, but an end stays at 0
            // when the data touches zero from that side.
            if (minVal == maxVal && minVal!=0)
            {
                zp.YAxis.Scale.Min = maxVal > 0 ? maxVal - maxVal / 10 : maxVal + maxVal / 10;
                zp.YAxis.Scale.Max = maxVal > 0 ? maxVal + maxVal / 10 : maxVal - maxVal / 10;
            }
            else if (minVal == 0 && maxVal == 0)
            {
                zp.YAxis.Scale.Max = 1;
            }
            else
            {
                zp.YAxis.Scale.Min = minVal == 0 && maxVal > 0 ? 0 : minVal - (maxVal - minVal) / 10;
                zp.YAxis.Scale.Max = maxVal == 0 && minVal < 0 ? 0 : maxVal + (maxVal - minVal) / 10;
            }
            zp.YAxis.MajorGrid.IsVisible = true;
            zp.YAxis.MinorGrid.IsVisible = true;
            zp.Chart.Fill = new Fill(Color.White, Color.LightGoldenrodYellow, 45.0f);
            zp.Fill = new Fill(Color.White, Color.FromArgb(220, 220, 255), 45f);
            zgc.AxisChange();

            GraphSettingsRechecking(zgc);
            zgc.Refresh();
        }

        /// <summary>
        /// Draws one fider's vector diagram. ResDT returns the latest d_multim time before now, and
        /// Rez reports whether anything was drawn. If that time is not after DispStartDT minus
        /// kryptonNumericUpDown1 minutes, it returns with the main pane cleared and Rez false. The
        /// caller then shows the no-data list instead.
        /// </summary>
        private void CreateGraphVector(ZedGraphControl zgc, string selFiders, out DateTime ResDT, out bool Rez)
        {
            ResDT = DateTime.MinValue;
            Rez = false;

            if (zgc.MasterPane.PaneList.Count > 1) zgc.MasterPane.PaneList.RemoveAt(1);

            GraphPane zp = zgc.GraphPane;
            zp.Tag = "MainPane";

            using (Graphics g = CreateGraphics())
            {
                zgc.MasterPane.SetLayout(g, PaneLayout.SingleRow);
            }

            zp.CurveList.Clear();
            zp.GraphObjList.Clear();
            zp.XAxis.IsVisible = true;
            zp.YAxis.IsVisible = true;

            zp.XAxis.Scale.Min = 0;
            zp.YAxis.Scale.Min = 0;

            zp.XAxis.Type = AxisType.Linear;

            zgc.IsShowHScrollBar = true;
            zgc.IsAutoScrollRange = true;
            zgc.ScrollGrace = 0.01;
            zgc.IsEnableHPan = true;
            zgc.IsEnableHZoom = true;
            zgc.IsEnableVPan = false;
            zgc.IsEnableVZoom = false;

            // These settings replace the ones just above, leaving the vector graph without
            // horizontal scroll bar, pan or zoom.
            zgc.IsShowHScrollBar = false;
            zgc.IsAutoScrollRange = false;
            zgc.ScrollGrace = 0;
            zgc.IsEnableHPan = false;
            zgc.IsEnableHZoom = false;

            // Holds the one fider id for the painter. If selFiders is not a single integer,
            // int.Parse throws and the painter receives null under "_selecedLinks".
            Dictionary<int, string> selectedLinks = new Dictionary<int, string>();
            try
            {
                selectedLinks.Add(int.Parse(selFiders), "");
            }
            catch (Exception)
            {
                selectedLinks = null;
            }


            DateTime curDtFiderMaxDt = dm.GetDateTimeNE("select max(dt) from d_multim where idfiders={0} and dt < {1}", selFiders, MainVar.DateToDateTimeFormat(isDemo ? tmNowData.Value : DateTime.Now));
            ResDT = curDtFiderMaxDt;
            // The threshold is built from the saved start time, not from now. Saved 10:00 with 5
            // minutes means data must be later than 09:55.
            DateTime dt_sel = Config.Instance.DispStartDT.AddMinutes(-Convert.ToDouble(this.kryptonNumericUpDown1.Value));
            if (DateTime.Compare(curDtFiderMaxDt, dt_sel) <= 0)
            {
                return;
            }
            Rez = true;
            Hashtable htVectorData = dm.ReadDataForVector(selFiders, curDtFiderMaxDt, true, chkbLineN.Checked);
            htVectorData["_selecedLinks"] = selectedLinks;
            htVectorData["_colors"] = colors;

            // A second pane tagged "Vector" is added next to the main pane and laid out as two
            // single-pane groups sized 1.7 to 1. The painter then draws into both panes from
            // htVectorData.
            GraphPane pn1 = new ZedGraph.GraphPane();
            
            pn1.Tag = "Vector";

            GraphPane pn = pn1;

            zgc.MasterPane.Add(pn);
            using (Graphics g = CreateGraphics())
            {
                zgc.MasterPane.SetLayout(g, false, new int[] { 1, 1 }, new float[] { 1.7f, 1 });
            }

            

            VectorDiagramPainter vdp = new VectorDiagramPainter();
            vdp.DrawVectorDiagram(dm, pn, zp, htVectorData);

            zgc.AutoSize = true;
            zgc.AxisChange();
            zgc.Refresh();
        }


        private void DeletePortItemTask(int IdTask)
        {
            dm.ExecCommand("Delete from RemoteTasks where idTask={0}", IdTask);
        }


        /// <summary>
        /// Reserves the next idTask from the sequence and records it in SessionTasks before
        /// inserting. A port with no meters therefore still gets an id but no row. DevList lists
        /// each meter id followed by " #34", e.g. meters 101 and 102 give "101 #34,102 #34". The
        /// start time is the database clock, which is what ReadFromBd compares against.
        /// </summary>
        private int SendItemListPortToBD(SPortItem it)
        {
            int MaxId = dm.GetNextIdFromSequence("seq_idTask_RemoteTasks", "RemoteTasks", "idTask");
            SessionTasks.Add(MaxId);
            if (it.FidersId.Count > 0)
            {
                string sMonitoring = it.FidersId[0].ToString() + " #34";
                for (int j = 1; j < it.FidersId.Count; j++)
                {
                    sMonitoring += "," + it.FidersId[j].ToString() + " #34";
                }

                dm.ExecCommand(@"Insert Into RemoteTasks (idTask, idPort, DevList, dtStart, isdone) values ({0},{1},'{2}',{3},{4})", MaxId, it.idPort, sMonitoring, MainVar.DateToDateTimeFormat(dm.GetDBDateTime()), 15);
            }

            return MaxId;
        }

        /// <summary>
        /// The timer is stopped first so a tick cannot insert new tasks while the session's rows
        /// are being deleted. The list is cleared afterwards so a later start begins empty.
        /// </summary>
        private void StopRequestTimer()
        {
            RefreshTimer.Stop();
            for (int i = 0; i < SessionTasks.Count; i++)
            {
                DeletePortItemTask(SessionTasks[i]);
            }
            SessionTasks.Clear();
        }

        /// <summary>
        /// First send for all ports. Each port gets its task id and database start time and is
        /// marked as waiting (CanStart false). RefreshTimer then takes over polling.
        /// </summary>
        private void SendListPortToBD()
        {
            SetLog(4, "Запускаємо опитування для " + PortList.Count.ToString() + " портів");
            for (int i = 0; i < PortList.Count; i++)
            {
                PortList[i].idTask = SendItemListPortToBD(PortList[i]);
                PortList[i].StartDT = dm.GetDBDateTime();
                PortList[i].CanStart = false;

                SetLog((int)TaskState.Added, "Start: " + PortList[i].nameport);
            }

            RefreshTimer.Start();
        }

        /// <summary>
        /// Builds PortList from a left join of the selected fiders with their open meters on ports
        /// named MON_%, ordered by idports so rows of one port are adjacent. It returns false when
        /// the query fails, returns no rows, or the first row has no port; otherwise it returns
        /// true with at least one port.
        /// </summary>
        private bool FillAskedStruc()
        {
            string s = string.Format("select * from (select idfiders,namefider from t_fiders  where idfiders in ({0})) aa" +
                                    " left join (select c.idfiders, a.idports, a.nameports, c.idschet, a.period from t_ports a, t_portdescr b, t_schet c where a.idports = b.idports " +
                                    " and b.idfiders = c.idfiders and c.dt_end is null and a.nameports like 'MON_%') bb on aa.idfiders = bb.idfiders " +
                                    "  order by idports",selFiders);
            
            PortList.Clear();
            if(Config.Instance.LevelLog>2)
            {
                SetLog(4, s);
            }

            if (dm.ExecQry(ds, "t_Ports", s))
            {
                
                if (ds.Tables["t_Ports"].Rows.Count > 0)
                {
                    // The first row's port seeds curIdPorts; a null there ends the build with
                    // false.
                    if (ds.Tables["t_Ports"].Rows[0]["idports"] is System.DBNull) { return false; }
                   
                    SPortItem curData = new SPortItem();
                    int curIdPorts = Convert.ToInt32(ds.Tables["t_Ports"].Rows[0]["idports"]);
                    curData.FidersId = new List<int>();

                    foreach (DataRow dr in ds.Tables["t_Ports"].Rows)
                    {
                        // A fider with no MON_ port is only logged, and its row is skipped.
                        if (dr["idports"] is System.DBNull) { SetLog((int)TaskState.Added, "Для фідеру: " + dr["namefider"]?.ToString() + " не знайдено точки опитування з MON_ !!!"); }
                        else
                        {
                            int idPorts = Convert.ToInt32(dr["idports"]);

                            // When the port changes, the item being built is pushed with its own
                            // port's id, name, period and meters, and a new item is begun for the
                            // new port; the new row's values are written over the new item only.
                            if (idPorts != curIdPorts)
                            {
                                SetLog((int)DispControlForm.TaskState.Monitoring, "Добавлено порт ");
                                PortList.Add(curData);
                                curData = new SPortItem();
                                curData.FidersId = new List<int>();
                                curIdPorts = idPorts;
                            }
                            curData.nameport = dr["nameports"].ToString();
                            curData.Period= Convert.ToInt32(dr["period"]);
                            curData.CanStart = true;
                            curData.NewStart = DateTime.Now;
                            curData.idPort = idPorts;
                            curData.FidersId.Add(Convert.ToInt32(dr["idschet"]));
                        }
                    }

                    // The item still being built when the loop ends is pushed here, so the last
                    // port is not lost.
                    SetLog((int)DispControlForm.TaskState.Monitoring, "Добавлено порт ");
                    PortList.Add(curData);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Appends a timestamped line and keeps at most 100: adding the 101st removes the oldest.
        /// Selecting the last item keeps the newest line in view.
        /// </summary>
        private void SetLog(int typestr, string str)
        {
            lstLog.Items.Add(DateTime.Now.ToString("HH:mm:ss") + " - " + str);
            if (lstLog.Items.Count > 100)
            {
                lstLog.Items.RemoveAt(0);
            }
            lstLog.SelectedIndex = lstLog.Items.Count - 1;
        }

        /// <summary>
        /// Start/stop toggle, where the button caption holds the state. On start it rebuilds the
        /// selection lists from the tree and, on the monitoring page, prepares the views, builds
        /// ports, draws once, sends tasks and starts RefreshMultiGrid. On any other page it
        /// prepares and fills the forecast grid and starts RefreshPrognozTimer. On stop it deletes
        /// the session's tasks, stops every timer and restores the tree and buttons.
        /// </summary>
        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            SelFidersList.Clear();
            SelFidersPathList.Clear();
            SelFidersNameList.Clear();
            SelQualityGrFiders.Clear();
            SelQualityDiagFiders.Clear();
            lstLog.Items.Clear();

            if (btnRefresh.Text == "Оновити")
            {
                selFiders = "0";
                // The close box is hidden while running; every early return below puts it back.
                ControlBox = false;
                SetLog(4, "Старт формування ...");
                if (this.Tree.SelectedNode != null) { selFiders = LoadSelectFidersTree2.GetSelectedFiders(Tree, false); }
                if (selFiders == "0") { ControlBox = true; return; }
                

                foreach (string s in selFiders.Split(','))
                {
                    // Empty pieces, such as one left by a trailing comma, are skipped. Each id
                    // costs two queries, one for its path and one for its name.
                    if (!string.IsNullOrEmpty(s))
                    {

                        SelFidersList.Add(Convert.ToInt32(s));
                        string sp = dm.GetStringNE("select {1}fgetfiderpath({0},0)", s, MainVar.FuncPrefix);
                        SelFidersPathList.Add(sp);

                        string sn = dm.GetStringNE("select namefider from t_fiders where idfiders={0}", s);
                        SelFidersNameList.Add(sn);

                    }
                }

                for (int i = 0; i < SelFidersList.Count; i++) { SelQualityGrFiders.Add(SelFidersList[i]); SelQualityDiagFiders.Add(SelFidersList[i]); }
                SetLog(4, "Вибрано <" + SelFidersList.Count.ToString() + "> фідерів");

                if (pgDataControl.SelectedIndex == 1)
                {
                    // The text view is selected before the views are prepared. That makes the
                    // check below always pick RefreshMultiText for the first draw.
                    pgTypeViewMulti.SelectedIndex = 0;
                    PrepareMultiGridPanel();
                    PrepareMultuGraphPanel();
                    PrepareVectorPanel();
                    // On failure the caption is not switched, so the next click starts again
                    // instead of stopping.
                    if (!FillAskedStruc())
                    {
                        SetLog(0, "Немає фідерів з точками опитування MON_ !!! Моніторинг не можливий !!! ");
                        ControlBox = true; return;
                    }

                    
                    
                    if (pgTypeViewMulti.SelectedIndex == 0)
                    {
                        RefreshMultiText();
                    }
                    else
                    {
                        RefreshMultiVector();
                    }                 
                    // Tasks are sent after the first draw. From here RefreshTimer redraws when
                    // tasks finish, and RefreshMultiGrid redraws on its own interval.
                    SendListPortToBD();
                    RefreshMultiGrid.Start();
                }
                else
                {
                    PreparePrognozGrd();
                    PrepareFidersListPrognoz();
                    RefreshPrognozGrid();
                    SetLog(1, "Стартує таймер з інтервалом: " + Config.Instance.PrognozTimer.ToString());
                    this.RefreshPrognozTimer.Enabled = true;
                }
              
                // Collapses the tree and switches the caption, so the next click takes the stop
                // branch.
                pgDataControl.NavigatorMode = NavigatorMode.OutlookFull;
                splitTree.Panel1Collapsed = true;
                btnRefresh.Text = "Відмінити";
                btnChParams.Enabled = false;
                btChooseFiders.Visible = true;
            }
            else
            {
                splitTree.Panel1Collapsed = false;
                btnRefresh.Text = "Оновити";
                ControlBox = true;
                pgDataControl.NavigatorMode = NavigatorMode.BarTabGroup;
                StopRequestTimer();
                RefreshMultiGrid.Stop();
                this.RefreshPrognozTimer.Enabled = false;
                btnChParams.Enabled = true;
                btChooseFiders.Visible = false;


            }
        }

        /// <summary>
        /// Keeps the first three fixed columns (path, name, time) and removes the rest, including
        /// an earlier TimeOut column. It then adds one column per selected parameter, named by
        /// position, and sets headers from sp_quality. For [22,1], columns "0" and "1" sit at
        /// indexes 3 and 4, and idparam 1 renames index 4.
        /// </summary>
        private void PrepareMultiGridCols()
        {
            while (grdMultiText.Columns.Count>3)
            {
                grdMultiText.Columns.RemoveAt(grdMultiText.Columns.Count-1);
            }
            for (int Ccol = 0; Ccol < SelQualityParams.Count; Ccol++)
            {                
                grdMultiText.Columns.Add(Ccol.ToString(), Ccol.ToString());
            }
            String SQL = string.Format("select idparam, txt from sp_quality where idparam in ({0})", selQualityParams);
            dm.ExecQry(ds, "d_quality", SQL);
            
            foreach (DataRow dr in ds.Tables["d_quality"].Rows)
            {
                int idparam = Convert.ToInt32(dr["idparam"]);
                string Param = dr["txt"].ToString();
                int indx = SelQualityParams.IndexOf(idparam);
                if (indx>-1) { grdMultiText.Columns[3 + indx].HeaderText = Param; }
                
               
            }            

        }

        /// <summary>
        /// Builds the "all" tab and then one tab per graph parameter with its id in Tag. Texts from
        /// sp_quality come in ascending idparam order and are written to tabs 1, 2, … in that
        /// order.
        /// </summary>
        private void PrepareMultuGraphPanel()
        {
            pgScreenShot.Pages.Clear();
            nvGrParams.Pages.Clear();
            KryptonPage pg = new KryptonPage("Всі");
            nvGrParams.Pages.Add(pg);

            for (int i = 0; i < SelQualityParamsGr.Count; i++)
            {
                pg = new KryptonPage(SelQualityParamsGr[i].ToString());
                pg.Tag = SelQualityParamsGr[i].ToString();
                nvGrParams.Pages.Add(pg);
            }

            String SQL = string.Format("select idparam, txt from sp_quality where idparam in ({0}) order by idparam", selQualityParamsGr);
            dm.ExecQry(ds, "d_quality", SQL);
            int idx = 1;
            foreach (DataRow dr in ds.Tables["d_quality"].Rows)
            {
                int idparam = Convert.ToInt32(dr["idparam"]);
                string Param = dr["txt"].ToString();
                nvGrParams.Pages[idx].Text = Param;
                idx++;

            }

            nvGrParams.Visible = true;
        }

        private void PreparePrognozGrd()
        {

        }
        /// <summary>
        /// One row per selected fider in selection order, then a group-total row. The hidden
        /// TimeOut column starts at "0"; it becomes "1" for fiders whose open meter has an idgrcom
        /// other than 5, and "3" or "2" later in RefreshPrognozGrid. Widths are saved before the
        /// TimeOut column is added again.
        /// </summary>
        private void PrepareFidersListPrognoz()
        {
            grdPrognoz.Rows.Clear();
            if (grdPrognoz.Columns.Count > 0) { MainVar.SaveGridColumnsWidth("DispControlForm_grdPrognoz", grdPrognoz); }
            grdPrognoz.Columns.Add("TimeOut", "");
            grdPrognoz.Columns["TimeOut"].Visible = false;
            int i = 0;
            foreach (String sp in SelFidersPathList)
            {            
                grdPrognoz.Rows.Add();
                grdPrognoz[0, i].Value = sp;
                grdPrognoz[1, i].Value = SelFidersNameList[i];
                grdPrognoz["TimeOut", i].Value = "0";
                i++;
            }
            grdPrognoz.Rows.Add();
            grdPrognoz[1, grdPrognoz.RowCount - 1].Value = "Сумарно по групі";
            grdPrognoz["TimeOut", grdPrognoz.RowCount - 1].Value = "0";

            //Отсев фидеров у которых интервал 1 минута
            String SQL = string.Format("select a.idfiders, b.idgrcom from t_fiders a, t_schet b where a.idfiders = b.idfiders" +
                                      " and a.idfiders in ({0}) and b.dt_end is null", selFiders); 
            dm.ExecQry(ds, "t_fid", SQL);
            selFiders1min = "0";            
            foreach (DataRow dr in ds.Tables["t_fid"].Rows)
            {
                int idfid= Convert.ToInt32(dr["idfiders"]);
                int idgr= Convert.ToInt32(dr["idgrcom"]);
                // The position in SelFidersList is also the grid row, because rows were added in
                // that order.
                int index = SelFidersList.IndexOf(idfid);
                if (idgr != 5)
                {
                    grdPrognoz["TimeOut", index].Value = "1";
                    SetLog(1, SelFidersNameList[index] + ": графік навантаження більше 1хв!!! Контроль прогнозування не можливий!!!");
                }
                else {  selFiders1min = selFiders1min + "," + idfid.ToString(); }
            }

            SetLog(4, "Список фідерів для роботи - " + selFiders1min);

        }

        /// <summary>
        /// Clears the screenshot preview and rebuilds grdMultiText: parameter columns, a hidden
        /// TimeOut column, one row per fider in SelFidersPathList order and a final total row.
        /// Widths are saved before the columns are rebuilt.
        /// </summary>
        private void PrepareMultiGridPanel()
        {

            pictureBox1.Image = null;


            grdMultiText.Rows.Clear();
            if (grdMultiText.Columns.Count > 0) { MainVar.SaveGridColumnsWidth("DispControlForm_grdMultiText", grdMultiText); }
            PrepareMultiGridCols();
            grdMultiText.Columns.Add("TimeOut", "");
            grdMultiText.Columns["TimeOut"].Visible = false;
            
            int i = 0;
            foreach (String sp in SelFidersPathList)
            {
                grdMultiText.Rows.Add();
                grdMultiText[0, i].Value = sp;
                grdMultiText[1, i].Value = SelFidersNameList[i];
                grdMultiText["TimeOut", i].Value = "0";
                i++;
            }
            grdMultiText.Rows.Add();
            grdMultiText[1, grdMultiText.RowCount - 1].Value = "Сума";
            grdMultiText["TimeOut", grdMultiText.RowCount - 1].Value = "0";
        }

        /// <summary>
        /// Sets panel visibility for the number of diagram fiders: one hides the second panel, two
        /// shows it. More than two builds a page bar with one page per pair, ceil(count/2) pages.
        /// Five fiders give p=2, 2*2≠5, so 3 pages: "A / B", "C / D" and "E". With zero fiders the
        /// panels are left as they were.
        /// </summary>
        private void PrepareVectorPanel()
        {
            if (SelQualityDiagFiders.Count == 1)
            {
                this.pnVectorBottom.Visible = false;
                this.pnVector3.Visible = false;
            }

            if (SelQualityDiagFiders.Count > 1)
            {
                this.pnVectorBottom.Visible = false;
                this.pnVector3.Visible = true;
            }

            this.VectorViewBar.Visible = false;


            if (SelQualityDiagFiders.Count > 2)
            {
                this.VectorViewBar.Pages.Clear();
                int p = SelQualityDiagFiders.Count / 2;

                if ((p*2)!= SelQualityDiagFiders.Count)
                {
                    p++;                    
                }
                
                for (int i = 1; i <= p; i++)
                {
                    int n1 = (i - 1) * 2;
                    int n2 = n1 + 1;
                    string s = SelFidersNameList[SelFidersList.IndexOf(SelQualityDiagFiders[n1])];
                    if (n2 < SelQualityDiagFiders.Count)
                    {
                        s = s + " / " + SelFidersNameList[SelFidersList.IndexOf(SelQualityDiagFiders[n2])];
                    }
        
                    KryptonPage pg1 = new KryptonPage(s);
                    this.VectorViewBar.Pages.Add(pg1);
                }

                this.VectorViewBar.Visible = true;
            }

        }

        private void RefreshPrognozText()
        {
           
        }

        /// <summary>
        /// Fills grdMultiText with each fider's newest d_quality moment, with every parameter
        /// recorded at that moment scaled by its factor. Each row's TimeOut flag is set, and sums
        /// of parameters 22 to 24 are written to the last row. The time graph is then redrawn for
        /// the last cScaleGRView minutes.
        /// </summary>
        private void RefreshMultiText()
        {
            double WA_API = 0;
            double VA_API = 0;
            double WB_API = 0;
            double WC_API = 0;

            // Flags are reset first, so a fider that returns no rows is not left marked as stale.
            for (int i = 0; i < grdMultiText.Rows.Count; i++)
            {
                grdMultiText["TimeOut", i].Value = "0";
            }

            // With no selection it returns before the graph is redrawn.
            if (selFiders == "" || selFiders == null)
            {
                return;
            }

            String SQL = string.Format(@"
select q2.*,{0}fgetfiderkoefi(q2.idfiders, q2.dt) as i_koef, {0}fgetfiderkoefu(q2.idfiders, q2.dt) as u_koef, {0}fgetfiderkoef(q2.idfiders, q2.dt) as g_koef
from
(
    select idfiders, max(dt) dt
    from d_quality
    where idfiders in ({1}) 
    group by idfiders
) q1
join d_quality q2 on q2.idfiders = q1.idfiders and q2.dt = q1.dt", MainVar.FuncPrefix, selFiders);
            if (Config.Instance.LevelLog > 2)
            {
                SetLog(Config.Instance.LevelLog, SQL);
            }
            dm.ExecQry(ds, "d_quality", SQL);

            if (ds != null)
            {

                foreach (DataRow dr in ds.Tables["d_quality"].Rows)
                {
                    int idfiders = Convert.ToInt32(dr["idfiders"]);
                    int ind = SelFidersList.IndexOf(idfiders);
                    int val = Convert.ToInt32(dr["idparam"]);
                    if (ind > -1)
                    {
                        grdMultiText[2, ind].Value = Convert.ToDateTime(dr["dt"]);
                        DateTime tmp = isDemo ? this.tmNowData.Value : DateTime.Now;
                        // A row is marked stale ("1", painted aqua) when its data is older than
                        // now minus the configured minutes. At 12:10 with 5 minutes, data from
                        // 12:03 is stale and data from 12:06 is not.
                        if (DateTime.Compare(tmp.AddMinutes(-Convert.ToInt16(kryptonNumericUpDown1.Value)), Convert.ToDateTime(dr["dt"])) > 0) { grdMultiText["TimeOut", ind].Value = "1"; } 
                        else { grdMultiText["TimeOut", ind].Value = "0"; }
                        int indx = SelQualityParams.IndexOf(val);
                        if (indx > -1)
                        {
                            int z = 0;
                            if (val == 8 || val == 9 || val == 10) { z = 2; }
                            if (val == 11 || val == 12 || val == 13) { z = 1; }
                            if (val == 1 || val == 2 || val == 3 || val == 22 || val == 23 || val == 24 || val == 19 || val == 20 || val == 21) { z = 3; }

                            double b = double.Parse(dr["g_koef"].ToString());
                            double c = double.Parse(dr["i_koef"].ToString());
                            double d = double.Parse(dr["u_koef"].ToString());

                            double Val_n = ImplementKoef(Convert.ToDouble(dr["val"]), z, b, c, d);
                            if (val == 11 || val == 12 || val == 13)
                            {
                                if (chkbLineN.Checked == true)
                                {
                                    Val_n = Math.Round(Val_n * Math.Sqrt(3), 2, MidpointRounding.AwayFromZero);
                                }
                            }
                            
                            grdMultiText[3 + indx, ind].Value = Val_n;
                            if (val == 22) { WA_API = WA_API + Val_n; }
                            if (val == 23) { WB_API = WB_API + Val_n; }
                            if (val == 24) { WC_API = WC_API + Val_n; }
                            if (val == 1 && isDemo) { VA_API = VA_API + Val_n; }

                        }
                    }
                }

                // A total is written only when its parameter has a column; parameter 1 is totalled
                // only in demo mode.
                int indxp = SelQualityParams.IndexOf(22);
                if (indxp >= 0) { grdMultiText[3 + indxp, grdMultiText.RowCount - 1].Value = WA_API; }

                indxp = SelQualityParams.IndexOf(23);
                if (indxp >= 0) { grdMultiText[3 + indxp, grdMultiText.RowCount - 1].Value = WB_API; }

                indxp = SelQualityParams.IndexOf(24);
                if (indxp >= 0) { grdMultiText[3 + indxp, grdMultiText.RowCount - 1].Value = WC_API; }

                indxp = SelQualityParams.IndexOf(1);
                if (indxp >= 0 & isDemo) { grdMultiText[3 + indxp, grdMultiText.RowCount - 1].Value = VA_API; }
            }

            DateTime dtParamNow = isDemo ? this.tmNowData.Value : DateTime.Now;
            DateTime dtParamBeg = dtParamNow.AddMinutes(-cScaleGRView);

            CreateGraphMulti(zedGrParam, dtParamBeg, dtParamNow);
        }

        /// <summary>
        /// Builds the comma forms of both parameter lists. Element [0] is read directly; the
        /// constructor always adds at least one element, because Split returns at least one piece.
        /// [22,23,1] gives "22,23,1".
        /// </summary>
        private void LoadParamGr()
        {
            string paramforquery = SelQualityParams[0].ToString();
            for (int i = 1; i < SelQualityParams.Count; i++)
            {
                paramforquery = paramforquery + "," + SelQualityParams[i].ToString();
            }
            selQualityParams = paramforquery;


            paramforquery = SelQualityParamsGr[0].ToString();
            for (int i = 1; i < SelQualityParamsGr.Count; i++)
            {
                paramforquery = paramforquery + "," + SelQualityParamsGr[i].ToString();
            }

            selQualityParamsGr = paramforquery;
        }

        /// <summary>
        /// Draws the pair of diagram fiders on the selected VectorViewBar page. n1 is the 1-based
        /// position of the pair's first fider: page 0 covers positions 1 and 2, page 1 covers 3 and
        /// 4. Odd positions go to zedGrVectDiag1 and lbZed1, even ones to zedGrVectDiag3 and
        /// lbZed3. A fider without fresh data gets the text list instead of a graph.
        /// </summary>
        private void RefreshMultiVector()
        {

            DateTime curDate = DateTime.MinValue;
            bool ResD = false;
            int i = 0;

            foreach (int idFid in SelQualityDiagFiders)
            {
                i++;
               
                int n1 = (VectorViewBar.SelectedIndex) * 2 + 1;


                if (VectorViewBar.SelectedIndex >= 0)
                {
                    // The second panel is hidden when the selected page holds only the last,
                    // unpaired fider.
                    if (n1 == SelQualityDiagFiders.Count)
                    {
                        this.pnVector3.Visible=false;
                    }else
                    {
                        this.pnVector3.Visible = true;
                    }
                }

                    
                if (i == n1 || i == n1 + 1)
                {

          
                    if ((i + 2) % 2 == 1)
                    {                        
                        this.CreateGraphVector(this.zedGrVectDiag1, idFid.ToString(), out curDate, out ResD);
                        bool flag = !ResD;
                        if (flag)
                        {
                            this.DrawNotDataList(this.zedGrVectDiag1, SelFidersPathList[SelFidersList.IndexOf(idFid)], this.SelFidersNameList[SelFidersList.IndexOf(idFid)], this.lbZed1, curDate);
                        }
                        else

                        {
                            this.DrawYesData(this.zedGrVectDiag1, this.lbZed1);
                        }
                    }
                    if ((i + 2) % 2 == 0)
                    {
                        this.CreateGraphVector(this.zedGrVectDiag3, idFid.ToString(), out curDate, out ResD);
                        bool flag = !ResD;
                        if (flag)
                        {
                            this.DrawNotDataList(this.zedGrVectDiag3, SelFidersPathList[SelFidersList.IndexOf(idFid)], this.SelFidersNameList[SelFidersList.IndexOf(idFid)], this.lbZed3, curDate);
                        }
                        else

                        {
                            this.DrawYesData(this.zedGrVectDiag3, this.lbZed3);
                        }
                    }
                }
                   
            }
            // Re-applies the half-size layout now that panel visibility may have changed.
            pgDiag_Resize(null, null);
        }

        /// <summary>
        /// Hides the graph and lists the fider's path, its name and a message. The message depends
        /// on dt: MinValue means no data exists at all; otherwise it gives the last data time.
        /// </summary>
        private void DrawNotDataList (ZedGraphControl zgc, string FiderPath, string FiderName, KryptonListBox lst,DateTime dt)
        {
            lst.Visible = true;
            lst.Items.Clear();
            string st2;
            if (dt == DateTime.MinValue) { st2 = "В базі даних немає жодних даних по цій точці обліку"; }else { st2 = "Остані дані лише за: " + dt.ToString(); }

            lst.Items.Add(FiderPath);
            lst.Items.Add(FiderName);
            lst.Items.Add(st2);

            zgc.Visible= false;
        }

        private void DrawYesData(ZedGraphControl zgc, KryptonListBox lst)
        {
            lst.Visible = false;
            lst.Items.Clear();
            zgc.Visible = true;
        }

        /// <summary>
        /// Two fiders split the page width; more than two also split the height into a 2x2 grid.
        /// </summary>
        private void pgDiag_Resize(object sender, EventArgs e)
        {
            if (SelQualityDiagFiders.Count == 2)
            {
                pnVector3.Width = pgDiag.Width / 2;
            }

            if (SelQualityDiagFiders.Count > 2)
            {
                pnVector3.Width=pgDiag.Width / 2;
                pnVectorBottomLeft.Width = pgDiag.Width / 2;
                pnVectorBottom.Height = pgDiag.Height / 2;
                
            }
        }

        private void pgTypeViewMulti_SelectedPageChanged(object sender, EventArgs e)
        {
        }

      
        /// <summary>
        /// Runs only after the parameter columns exist. The last (total) row is peach, rows with
        /// TimeOut "1" are aqua, and other rows are white.
        /// </summary>
        private void grdMultiText_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (grdMultiText.Columns.Count > 3)
            {
                if (e.RowIndex == (grdMultiText.RowCount - 1))
                {
                    grdMultiText.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.PeachPuff;
                }
                else
                {
                    if (grdMultiText.Rows[e.RowIndex].Cells["TimeOut"].Value.ToString() == "1")
                    {
                        grdMultiText.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Aqua;
                    }else{ grdMultiText.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.White;}
                }
              
            }
        }
    
        /// <summary>
        /// Tab 0 redraws the text grid, tab 1 the vectors, and later tabs show the selected
        /// screenshot and enable its buttons only when screenshots exist. Screenshots can be taken
        /// only from the vector tab.
        /// </summary>
        private void pgTypeViewMulti_SelectedPageChanged_1(object sender, EventArgs e)
        {
            if (pgTypeViewMulti.SelectedIndex == 1)
            {
                RefreshMultiVector();
            }
            if (pgTypeViewMulti.SelectedIndex == 0)
            {
                RefreshMultiText();
            }
            if(pgTypeViewMulti.SelectedIndex>1)
            {
                pgScreenShot_SelectedPageChanged(null, null);
                btnCloseWin.Enabled = btnSaveAs.Enabled = pgScreenShot.Pages.Count > 0;
            }
            btnScreenShot.Visible = pgTypeViewMulti.SelectedIndex == 1;
            pnlTop.Visible = pgTypeViewMulti.SelectedIndex < 2;
            chkbLineN.Visible = pgTypeViewMulti.SelectedIndex < 2;

        }

        private void grdMultiText_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
 
        }
        /// <summary>
        /// Reads the port's RemoteTasks isDone value. On 1 the port may start again after Period
        /// minutes, or SecBetweenWork seconds when Period is 0 (Period 5 gives 300 s), and true is
        /// returned to trigger a redraw. On any other value, once database time passes StartDT plus
        /// maxTimeOut seconds, the port is rescheduled the same way but false is returned. An
        /// Int32.MinValue result is ignored.
        /// </summary>
        public bool ReadFromBd(int it)
        {
            int state = dm.GetNumberNE("select isDone from remotetasks where idtask = {0}", PortList[it].idTask);
            DateTime dtStart = PortList[it].StartDT;
            if (state > Int32.MinValue)
            {
                
                if (state == 1)
                {
                    SetLog((int)TaskState.Added, "Done: "+ PortList[it].nameport);
                    PortList[it].CanStart= true;
                    int intrv = (PortList[it].Period==0)? Config.Instance.SecBetweenWork: 60*PortList[it].Period;
                    PortList[it].NewStart= System.DateTime.Now.AddSeconds(intrv);
                    return true;
                }
                else
                {
                    if (dm.GetDBDateTime() > dtStart.AddSeconds(maxTimeOut))
                    {
                        SetLog((int)TaskState.Working, "TimeOut: " + PortList[it].nameport);
                        PortList[it].CanStart = true;
                        int intrv = (PortList[it].Period == 0) ? Config.Instance.SecBetweenWork : 60 * PortList[it].Period;
                        PortList[it].NewStart = System.DateTime.Now.AddSeconds(intrv);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stopped on entry and restarted on exit, so slow database work cannot overlap the next
        /// tick. Each port that may start and whose NewStart has passed gets a new task. Every
        /// waiting port, including one just sent, is then polled, and any finished task triggers a
        /// redraw of the active view.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            RefreshTimer.Stop();
            bool autoRefresh = false;
            for (int it = 0; it < PortList.Count; it++)
            {
                DateTime curT = DateTime.Now;
                if (PortList[it].CanStart == true && curT > PortList[it].NewStart)
                {
                    PortList[it].idTask = SendItemListPortToBD(PortList[it]);
                    PortList[it].StartDT = dm.GetDBDateTime();
                    PortList[it].CanStart = false;
                    SetLog((int)TaskState.Added, "Start: " + PortList[it].nameport);
                }
                if (PortList[it].CanStart == false && ReadFromBd(it)) { autoRefresh = true; }
            }
            if (autoRefresh||isDemo)
            {
                if (pgTypeViewMulti.SelectedIndex == 0)
                {
                    RefreshMultiText();
                }
                else
                {
                    RefreshMultiVector();
                }
            }
            RefreshTimer.Start();
        }

        /// <summary>
        /// Periodic redraw of the active view, with the same stop-then-restart pattern as
        /// RefreshTimer_Tick.
        /// </summary>
        private void RefreshMultiGrid_Tick(object sender, EventArgs e)
        {
            RefreshMultiGrid.Stop();
                                  
            if (pgTypeViewMulti.SelectedIndex == 0)
            {
                RefreshMultiText();
            }
            else { RefreshMultiVector(); }

            RefreshMultiGrid.Start();
        }

        /// <summary>
        /// Opens the parameter dialog in mode 1 with the current lists. On OK the lists and their
        /// comma strings are replaced; the grid columns and graph tabs change only at the next
        /// start.
        /// </summary>
        private void kryptonButton1_Click_1(object sender, EventArgs e)
        {
            ChannelsMultiParam frm = new ChannelsMultiParam(dm, 1);
            frm.sSelQualityParams = SelQualityParams;
            frm.sSelQualityParamsGr = SelQualityParamsGr;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                SelQualityParams = frm.sSelQualityParams;
                SelQualityParamsGr = frm.sSelQualityParamsGr;
                string s = string.Join(",", SelQualityParamsGr);
                selQualityParamsGr = s;
                s = string.Join(",", SelQualityParams);
                selQualityParams = s;
            }

        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Copies only the selected log line, as Unicode text.
            if (lstLog.SelectedIndex > -1)
            {
                Clipboard.SetText(lstLog.Items[lstLog.SelectedIndex].ToString(), TextDataFormat.UnicodeText);
                
            }
        }

        /// <summary>
        /// Redraws the time graph with the configured window, not the zoomed cScaleGRView.
        /// </summary>
        private void nvGrParams_TabIndexChanged(object sender, EventArgs e)
        {
            DateTime dtParamNow = isDemo ? this.tmNowData.Value : DateTime.Now;
            DateTime dtParamBeg = dtParamNow.AddMinutes(-Config.Instance.ScaleGRView);
            CreateGraphMulti(zedGrParam, dtParamBeg, dtParamNow);

        }

        private void pgDataControl_TabIndexChanged(object sender, EventArgs e)
        {
          

        }

        private void grdPrognoz_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void nvGrParams_SelectedPageChanged(object sender, EventArgs e)
        {
            nvGrParams_TabIndexChanged(sender,e);
        }
        /// <summary>
        /// Fills grdPrognoz for the current half hour and totals columns 3 to 7 into the last row.
        /// Column 5 gets the d_gr30 forecast. Actual scaled d_gr values from the last 40 minutes
        /// are read newest first per fider. The latest minute's value is extrapolated over the rest
        /// of the half hour, giving the projection (column 6), its difference from the forecast
        /// (column 7) and the relative difference (column 8).
        /// </summary>
        private void RefreshPrognozGrid()
        {
            
            
            DateTime dtParamBeg = System.DateTime.Now;
            dtParamBeg = dtParamBeg.AddMinutes(-40);
            DateTime dtParamEnd = System.DateTime.Now;
            if (isDemo)
            {
                dtParamBeg = new DateTime(2024, 5, 1, dtParamBeg.Hour, dtParamBeg.Minute, 0);
                dtParamEnd = new DateTime(2024, 5, 1, dtParamEnd.Hour, dtParamEnd.Minute, 0);
            }
            int n = 0;
            string formdoub = Config.Instance.formatdouble;

            // The half hour containing the end time: at 14:47, dt1 is 14:30 and dt2 is 15:00.
            DateTime dt1 = new DateTime(dtParamEnd.Year, dtParamEnd.Month, dtParamEnd.Day, dtParamEnd.Hour, dtParamEnd.Minute >= 30 ? 30 : 0, 0);
            DateTime dt2 = dt1.AddMinutes(30);
            string stP30dt1 = MainVar.DateToDateTimeFormat(dt1);
            string stP30dt2 = MainVar.DateToDateTimeFormat(dt2);
                        
                       
            //Заполняю показания прогноза            
            String SQL = string.Format(@"
           select idfiders,dt, pr_val as val from d_gr30 where idfiders in ({1}) and dr = 1 and pr_val is not null 
           and dt >= {2} and dt<{3} order by idfiders,dt DESC", MainVar.FuncPrefix, selFiders1min, stP30dt1, stP30dt2);
            dm.ExecQry(ds, "d_quality", SQL);
            // Rows come newest first, so when a fider has several forecast rows its cell ends with
            // the earliest one.
            foreach (DataRow dr in ds.Tables["d_quality"].Rows)
            {
                int idfiders = Convert.ToInt32(dr["idfiders"]);                
                double val1 = Convert.ToDouble(dr["val"]);
                n = SelFidersList.IndexOf(idfiders);
                grdPrognoz[5, n].Value = val1.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);

            }

            //Заполняю фактические показания:
            stP30dt1 = MainVar.DateToDateTimeFormat(dtParamBeg);
            stP30dt2 = MainVar.DateToDateTimeFormat(dtParamEnd);
            SQL = string.Format(@"
           select idfiders,dt, val*{0}fgetfiderkoef(idfiders, dt) as val from d_gr where idfiders in ({1}) and dr = 1
           and dt >= {2} and dt<={3} and val is not null order by idfiders,dt DESC", MainVar.FuncPrefix, selFiders1min, stP30dt1, stP30dt2);
            dm.ExecQry(ds, "d_quality", SQL);
            int idf = 0;
            double pAVG = 0;
            double p30 = 0;
            double p30pr = 0;
            double valpr = 0;
            double valprbd = 0;
            int kolpAVG = 0;
            int kolpminut = 0;
            DateTime d1 = DateTime.Now; DateTime d2 = DateTime.Now;
            bool flag = true;
            double val = 0;
            foreach (DataRow dr in ds.Tables["d_quality"].Rows)
            {
                int idfiders = Convert.ToInt32(dr["idfiders"]);
                // A null or non-numeric value counts as 0.
                try { val = Convert.ToDouble(dr["val"]); } catch { val = 0; }
                DateTime cdt = Convert.ToDateTime(dr["dt"]);
                // A new fider id means the previous fider's group is complete, so its results are
                // written out before the totals are reset.
                if (idfiders != idf)
                {
                    if (idf > 0 && flag == true)
                    {
                        grdPrognoz[3, n].Value = p30.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);
                        grdPrognoz[4, n].Value = p30pr.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);

                        // With d1 at 14:47, d2 is 14:30 and 30-17=13 minutes remain. If p30pr is
                        // 170 and pAVG is 10, the projection is 300; against a forecast of 250 the
                        // difference is 50 and the ratio is 0.20.
                        valpr = p30pr + (30- (d1.Minute - d2.Minute)) * pAVG;
                        
                        if (grdPrognoz[5, n].Value != null)
                        {

                            valprbd = Convert.ToDouble(grdPrognoz[5, n].Value, System.Globalization.CultureInfo.InvariantCulture);
                            grdPrognoz[7, n].Value = (valpr - valprbd).ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);
                            if (valprbd > 0)
                            {
                                grdPrognoz[8, n].Value = ((valpr - valprbd) / valprbd).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                                SetLog(4, "Значення(valpr -7): " + valpr.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture) + "  valprbd-6" + valprbd.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }
         
                        grdPrognoz[6, n].Value = valpr.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);

                    }
                    //Инициализируем переменные            
                    n = SelFidersList.IndexOf(idfiders);
                    idf = idfiders;
                    // The first row of a group is the fider's newest minute. It sets d1, its
                    // half-hour start d2, and the time shown in column 2, which is one minute
                    // after d1.
                    d1 = Convert.ToDateTime(dr["dt"]);
                    d2 = new DateTime(d1.Year, d1.Month, d1.Day, d1.Hour, d1.Minute >= 30 ? 30 : 0, 0);
                    grdPrognoz[2, n].Value = d1.AddMinutes(1).ToString();
                    pAVG = 0;
                    p30 = 0;
                    p30pr = 0;
                    kolpminut = 0;
                    kolpAVG = 0;
                    if (isDemo) { flag = true; }
                    // "3" marks a fider that had actual rows, which keeps it from being turned
                    // into "2" at the end.
                    if (flag == true) { grdPrognoz["TimeOut", n].Value = "3"; }
                }
                if (flag == true)
                {
                    // p30 sums the rows within two minutes of the newest one, and pAVG keeps the
                    // newest value. p30pr sums every row since the half-hour start.
                    if (DateTime.Compare(cdt, d1.AddMinutes(-2)) >= 0)
                    {
                        p30 = p30 + val;
                        kolpminut = kolpminut + 1;
                        if (kolpminut == 1)
                        {
                            pAVG = val;
                        }
                    }
                    if (DateTime.Compare(cdt, d2) >= 0) { p30pr = p30pr + val; kolpAVG = kolpAVG + 1; }
                      
                    

                }
            }
            //Это для последней строки в таблице       
            if (idf > 0 && flag == true)
            {
                grdPrognoz[3, n].Value = p30.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);
                grdPrognoz[4, n].Value = p30pr.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);
                valpr = p30pr + (30 - (d1.Minute - d2.Minute)) * pAVG;
                if (grdPrognoz[5, n].Value != null)
                {

                    valprbd = Convert.ToDouble(grdPrognoz[5, n].Value, System.Globalization.CultureInfo.InvariantCulture);
                    grdPrognoz[7, n].Value = (valpr - valprbd).ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);
                    if (valprbd > 0)
                    {
                        grdPrognoz[8, n].Value = ((valpr - valprbd) / valprbd).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                        SetLog(4, "Значення(valpr -7): " + valpr.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture) + "  valprbd-6: " + valprbd.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    
                }

                grdPrognoz[6, n].Value = valpr.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);

            }

            // Each total is the sum of that column over all rows but the last, skipping empty
            // cells. Values are parsed with the invariant culture, matching how they were written.
            double sum = 0;
            for (int c = 3; c < 8; c++)
            {
                sum = 0;
                for (int i = 0; i < grdPrognoz.RowCount - 1; i++)
                {
                    if (grdPrognoz[c, i].Value != null) sum = sum + Convert.ToDouble(grdPrognoz[c, i].Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                grdPrognoz[c, grdPrognoz.RowCount - 1].Value = sum.ToString(formdoub, System.Globalization.CultureInfo.InvariantCulture);
            }
            // Rows still at "0" had no actual data and become "2", which RowPrePaint paints aqua.
            for (int i = 0; i < grdPrognoz.RowCount - 1; i++)
            {
                if (grdPrognoz["TimeOut", i].Value.ToString() == "0") {grdPrognoz["TimeOut", i].Value = "2"; }
            }

        }
        private void RefreshPrognozTimer_Tick(object sender, EventArgs e)
        {
            SetLog(4, "Робота за розкладом... ");
            RefreshPrognozGrid();
           

        }

        /// <summary>
        /// TimeOut "1" paints orange, "2" aqua, and other values white. The coldP30 cell is green
        /// below 3, yellow from 3 to below 6 and red from 6, judged only when its text is longer
        /// than two characters. "4.50" is yellow and "0" is white.
        /// </summary>
        private void grdPrognoz_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            grdPrognoz.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.White;
            if (grdPrognoz.Rows[e.RowIndex].Cells["TimeOut"].Value.ToString() == "1"){ grdPrognoz.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Orange;}
            if (grdPrognoz.Rows[e.RowIndex].Cells["TimeOut"].Value.ToString() == "2") { grdPrognoz.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Aqua; }
            if (grdPrognoz.Rows[e.RowIndex].Cells["coldP30"].Value != null)
            {
                string st = Convert.ToString(grdPrognoz.Rows[e.RowIndex].Cells["coldP30"].Value); ;
            
                if (st.Length>2)
                {
                     double val = Convert.ToDouble(st, System.Globalization.CultureInfo.InvariantCulture);
                    if(val<3) { grdPrognoz.Rows[e.RowIndex].Cells["coldP30"].Style.BackColor = Color.Green; }
                    if (val >= 3 & val< 6) { grdPrognoz.Rows[e.RowIndex].Cells["coldP30"].Style.BackColor = Color.Yellow; }
                    if (val >= 6) { grdPrognoz.Rows[e.RowIndex].Cells["coldP30"].Style.BackColor = Color.Red; }
                }else{grdPrognoz.Rows[e.RowIndex].Cells["coldP30"].Style.BackColor = Color.White;}
            }
        }

        private void kryptonLabel2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void btnScreenShot_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Captures pgDiag into screenshotN.png in the image cache folder, with the page bar hidden
        /// during capture and then restored. N is one more than the last page's Tag: tags 1, 2 and
        /// 4 give 5. Any old file with that name is deleted and the folder is created if needed
        /// before saving.
        /// </summary>
        private void btnScreenShot_Click_1(object sender, EventArgs e)
        {


            KryptonPage sPage;
            sPage = this.pgDiag;

            bool flag11 = VectorViewBar.Visible;
            VectorViewBar.Visible = false;

            using (Bitmap bitmap = new Bitmap(sPage.Width, sPage.Height))
            {

                int i = 0;
                if (pgScreenShot.Pages.Count > 0)
                {
                    i = Convert.ToInt32(pgScreenShot.Pages[pgScreenShot.Pages.Count - 1].Tag);
                }
                i++;
                KryptonPage pg = new KryptonPage("Знімок " + i.ToString());
                pg.Tag = i;
                sPage.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                
                string fName = Config.Instance.imageCachePath + "screenshot" + i.ToString() + ".png";
                if (System.IO.File.Exists(fName)) { System.IO.File.Delete(fName); }
                if (!System.IO.Directory.Exists(Config.Instance.imageCachePath))
                {
                    System.IO.Directory.CreateDirectory(Config.Instance.imageCachePath);
                }
                bitmap.Save(fName);
                SetLog(4, "Save foto");
                pgScreenShot.Pages.Add(pg);
            }

            VectorViewBar.Visible = flag11;
        }

        private void kryptonButton2_Click(object sender, EventArgs e)
        {
            // Removes only the tab; the file stays in the cache folder. When the last tab goes,
            // the preview image is disposed and cleared.
            if (pgScreenShot.SelectedIndex>-1)
            {
                pgScreenShot.Pages.RemoveAt(pgScreenShot.SelectedIndex);
                if (pgScreenShot.Pages.Count == 0) {pictureBox1.Image.Dispose(); pictureBox1.Image = null;}
                btnCloseWin.Enabled = btnSaveAs.Enabled = pgScreenShot.Pages.Count > 0;
            }
        }

        private void pgScreenShot_SelectedPageChanged(object sender, EventArgs e)
        {
            if (pgScreenShot.SelectedIndex > -1)
            {
                // The Tag number names the file. Copying into a new Bitmap and disposing the one
                // opened from the file releases the file, so a later screenshot with the same
                // number can delete it.
                int i = Convert.ToInt32(pgScreenShot.Pages[pgScreenShot.SelectedIndex].Tag);
                Image imgin;
                using (System.Drawing.Bitmap imgTemp = new Bitmap(Config.Instance.imageCachePath + "screenshot" + i.ToString() + ".png"))
                {
                    imgin = new System.Drawing.Bitmap(imgTemp);
                }
                pictureBox1.Image = imgin;
            }
        }

        private void kryptonButton1_Click_2(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
      
           // The filter order sets FilterIndex 1 to JPEG, 2 to BMP and 3 to GIF in the switch
           // below.
           dlg.Filter = "JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
            dlg.Title = "Save an Image File";
     
            // If the file name is not an empty string open it for saving.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName != "")
                {
                    SetLog(4, "1");
                    System.IO.FileStream fs =
                      (System.IO.FileStream)dlg.OpenFile();
                    SetLog(4, "2");
                    // Saves the Image in the appropriate ImageFormat based upon the
                    // File type selected in the dialog box.
                    // NOTE that the FilterIndex property is one-based.
                    switch (dlg.FilterIndex)
                    {
                        case 1:
                            this.pictureBox1.Image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                            break;

                        case 2:
                            pictureBox1.Image.Save(fs, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;

                        case 3:
                            pictureBox1.Image.Save(fs, System.Drawing.Imaging.ImageFormat.Gif);
                            break;
                    }
                    SetLog(4, "3");
                    fs.Close();
                    SetLog(4, "4");
                }
            }
        }

        private void btChooseFiders_Click(object sender, EventArgs e)
        {
            
            // Opens the fider dialog in mode 2 with the subset for the active view: the graph
            // subset on the text tab, the diagram subset on the vector tab. On OK the graph is
            // redrawn, or the vector pages are rebuilt and redrawn.
            ChannelsMultiParam frm = new ChannelsMultiParam(dm, 2);
            frm.sSelFidersNameList = SelFidersNameList;
            frm.sSelFidersList = SelFidersList;
            if (pgTypeViewMulti.SelectedIndex == 0) { frm.sSelQualityGrFiders = SelQualityGrFiders; }
            if (pgTypeViewMulti.SelectedIndex == 1) { frm.sSelQualityGrFiders = SelQualityDiagFiders; }
            if (frm.ShowDialog() == DialogResult.OK)
            {
                if (pgTypeViewMulti.SelectedIndex == 0)
                {
                    SelQualityGrFiders = frm.sSelQualityGrFiders;
                    DateTime dtParamNow = isDemo ? this.tmNowData.Value : DateTime.Now;
                    DateTime dtParamBeg = dtParamNow.AddMinutes(-Config.Instance.ScaleGRView);
                    CreateGraphMulti(zedGrParam, dtParamBeg, dtParamNow);
                }

                if (pgTypeViewMulti.SelectedIndex == 1)
                {
                    SelQualityDiagFiders = frm.sSelQualityGrFiders;                    
                    PrepareVectorPanel();
                    RefreshMultiVector();
                }
            }
        }

        private void zedGrVectDiag1_Load(object sender, EventArgs e)
        {

        }

        private void zedGrParam_Resize(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Saves the zoomed width so later refreshes keep it: an axis from 10:00 to 10:30 stores 30
        /// minutes.
        /// </summary>
        private void zedGrParam_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            DateTime dt1 = DateTime.FromOADate(zedGrParam.GraphPane.XAxis.Scale.Min);
            DateTime dt2 = DateTime.FromOADate(zedGrParam.GraphPane.XAxis.Scale.Max);
            TimeSpan tsr = dt2 - dt1;
            cScaleGRView = Convert.ToInt32(tsr.TotalMinutes);
        }

        private void zedGrParam_DoubleClick(object sender, EventArgs e)
        {
            cScaleGRView = Config.Instance.ScaleGRView;
        }

        private void chkbLineN_CheckedChanged(object sender, EventArgs e)
        {
            // Redraws the active view so the √3 scaling of parameters 11 to 13 follows the
            // checkbox.
            if(pgTypeViewMulti.SelectedIndex == 0)
            {
                RefreshMultiText();
            }
            else
            {
                RefreshMultiVector();
            }
            
        }

        private void kryptonPage6_Click(object sender, EventArgs e)
        {
            
        }

        private void VectorViewBar_TabIndexChanged(object sender, EventArgs e)
        {

        }

        private void pgDataControl_SelectedPageChanged(object sender, EventArgs e)
        {
           

            // The checkbox is shown only on the monitoring page.
            chkbLineN.Visible=pgDataControl.SelectedIndex == 1;
        }

       

        private void VectorViewBar_SelectedPageChanged(object sender, EventArgs e)
        {
            RefreshMultiVector();
        }

        /// <summary>
        /// State of one polled port. idTask and StartDT describe its current RemoteTasks row, with
        /// StartDT in database time. Period is in minutes (0 means SecBetweenWork seconds).
        /// CanStart is false while a task is waiting. NewStart is the local time after which the
        /// port may be sent again. FidersId holds the idschet values of its meters.
        /// </summary>
        public class SPortItem
        {
            public int idPort;
            public int idTask;
            public string nameport;
            public int SessionId;
            public DateTime StartDT;
            public int Period;
            public bool CanStart;
            public DateTime NewStart;
            public List<int> FidersId;
        }

        /// <summary>
        /// Cast to int for SetLog calls.
        /// </summary>
        public enum TaskState : int
        {
            Added = 0,
            Working = 1,
            Finished = 2,
            Old = 3,
            Monitoring = 4,
            WaitDecision = 5,
        }
    }
}
