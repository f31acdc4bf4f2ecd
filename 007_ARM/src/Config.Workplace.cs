using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>Config: the settings of the operator's workplace (ARM) and its views.</summary>
    public partial class Config
    {
        /// <summary>The windows and views keep their last settings (dates, units, intervals, chart).</summary>
        public bool saveWins = true;
        /// <summary>The views keep fixed dates (in the view window's fix* fields) instead of following today.</summary>
        public bool fixDT;
        /// <summary>Values are shown in MW.</summary>
        public bool UseMW;
        /// <summary>Decimals of interval values and of meter readings.</summary>
        public int PrecisionGR = 3;
        public int PrecisionAutoread = 3;
        /// <summary>Numbers are shown with a thousands separator.</summary>
        public bool SeparateDigits;
        /// <summary>The grids' font (FontConverter text); empty: the default.</summary>
        public string GridFont = "";
        /// <summary>Table headers show the tree path of a point, its EIC code; totals stand above the rows.</summary>
        public bool ShowFiderPath = true;
        public bool ShowEIC;
        public bool ShowTotalInTop;
        /// <summary>The repeated hour of the autumn day has rows of its own.</summary>
        public bool Show25h;
        /// <summary>The serial number row of the 30-minute table: shown, its kind (-1 not chosen, 0 serial, 1 billing serial, 2 EIC).</summary>
        public bool ShowColSN;
        public bool ShowBillSer;
        public int SelectColSN = -1;
        /// <summary>The 30-minute table shows only the channels that have data.</summary>
        public bool ShowDrOnlyData;

        #region Daily load profile (fViewDailyGr)
        public string drDailyDR = "1";
        public string drCalcDataDailyDR = "1";
        /// <summary>-1: not saved yet.</summary>
        public int DailyGrCbTypeSutSelIndex = -1;
        public int DailyGrCbZoneSutSelIndex = -1;
        /// <summary>Interval: 0 30 min, 1 60 min, 2 technical; values: 0 consumption, 1 power, 2 readings, 3 per cent; 0 without loss, 1 with loss, 2 loss.</summary>
        public byte DailyGrPanTimeRb;
        public byte DailyGrPanEdRb;
        public byte DailyGrPanLossRb;
        public bool DailyGrCbPrognozChecked;
        /// <summary>standart, smoothing or histo.</summary>
        public string DailyGrLineType = "standart";
        public bool CbAllDs;
        public int ViewFTCSutSelectedIndex;
        public float Gr0LineWidth;
        public bool Gr0SymbolIsVisible;
        public int Gr0ScrViewWindowType = -1;
        #endregion

        #region Data analysis (DataAnalysis2)
        public Size DataAnalysis2Size;
        public Point DataAnalysis2Point;
        public FormWindowState DataAnalysis2FormState;
        public int DataAnalysis2SpliterDist = 300;
        public bool DataAnalysis2OnlyActive;
        public bool DataAnalysis2Monthly;
        public bool DataAnalysis2CbGridChecked;
        public int DataAnalysis2CbFltEventIndex;
        public bool DataAnalysis2CbCriticalChecked;
        public bool DataAnalysis2CbScriptChecked;
        /// <summary>The cells show the result codes of the 30-minute data and of the readings.</summary>
        public bool DataAnalysis2Rcodes = true;
        public bool DataAnalysis2RcodesAu = true;

        /// <summary>The columns of the analysis grid, in order (ColumnOptions): kept as SetColumnDataAnalysis in the file.</summary>
        [XmlIgnore]
        public List<ColumnSetDataAnalysis> SetColumnDataAnalysis = new List<ColumnSetDataAnalysis>
        {
            new ColumnSetDataAnalysis { TypeDenom = "BASETABLE", ParamDenom = "objectpath", NameParam = Properties.CommonResource.cObjPath },
            new ColumnSetDataAnalysis { TypeDenom = "BASETABLE", ParamDenom = "nameobject", NameParam = Properties.CommonResource.cPoint },
            new ColumnSetDataAnalysis { TypeDenom = "BASETABLE", ParamDenom = "nametypeschet", NameParam = Properties.CommonResource.lblMeterType },
            new ColumnSetDataAnalysis { TypeDenom = "BASETABLE", ParamDenom = "serial", NameParam = Properties.CommonResource.lblSerial },
        };

        [XmlArray("SetColumnDataAnalysis")]
        public ColumnSetDataAnalysis[] SetColumnDataAnalysisArr
        {
            get { return SetColumnDataAnalysis.ToArray(); }
            set { SetColumnDataAnalysis = (value ?? new ColumnSetDataAnalysis[0]).ToList(); }
        }
        #endregion
    }
}
