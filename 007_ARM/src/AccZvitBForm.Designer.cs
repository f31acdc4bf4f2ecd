using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using PelleLia;

namespace ARM
{
    partial class AccZvitBForm
    {
        private System.ComponentModel.IContainer components = null;

        private KryptonSplitContainer splitMain;
        private TreeControl Tree;
        private ContextMenuStrip pmTree;
        private ToolStripMenuItem pmnDataHistory;
        private FlowLayoutPanel panTop, panTypeDt, panDt, panDeep, panDoc, panDetail;
        private KryptonComboBox cbTypeDt;
        private KryptonDateTimePicker dtBeg, dtEnd;
        private DateChangeButton btDelDayB, btAddDayB, btDelDayE, btAddDayE;
        private KryptonTextBox txtDeep, txtDeep2;
        private KryptonCheckBox cbAct, cbFoto, cbPlomb, cbDetail;
        private KryptonButton btExec, btLoad, btExcel;
        private KryptonNavigator TCZ;
        private KryptonPage tabZvitB, tabZvitI, tabZvitP, tabZvitND;
        private KryptonDataGridView grdZ, grdZH, grdZH2;
        private KryptonDataGridView grdInput, grdInputH, grdInputH2, grdInputH3;
        private KryptonDataGridView grdP, grdPH, grdPH2;
        private KryptonDataGridView grdND, grdNDH, grdND2, grdNDH2;
        private Panel panND, panNDItog;
        private DataGridViewTextBoxColumn col113, col611;

        /// <summary>
        /// The tree on the left; on the right the period and the options of the report and its four tabs
        /// (balance, input, list of documents, no data). Each report grid stands under one to three
        /// header grids (no rows) that group its columns.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            string kwh = "kWh";
            Text = CommonResource.lblBalanceReport;
            Size = new Size(1100, 650);

            pmnDataHistory = new ToolStripMenuItem(CommonResource.lblReadHistory, null, pmnDataHistory_Click);
            pmTree = new ContextMenuStrip(components);
            pmTree.Items.Add(pmnDataHistory);
            Tree = new TreeControl { Dock = DockStyle.Fill, Type = TreeControl.eTreeType.ConfTree };
            Tree.SchemeTree.ContextMenuStrip = pmTree;
            Tree.AfterSelect += (s, e) => RefreshMenu();

            cbTypeDt = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
            cbTypeDt.Items.AddRange(new object[] { CommonResource.cbMonth, CommonResource.cbYear });
            dtBeg = new KryptonDateTimePicker { Format = DateTimePickerFormat.Short, Width = 100 };
            dtEnd = new KryptonDateTimePicker { Format = DateTimePickerFormat.Short, Width = 100 };
            btDelDayB = DayButton("<", dtBeg, DateOper.DelDay);
            btAddDayB = DayButton(">", dtBeg, DateOper.AddDay);
            btDelDayE = DayButton("<", dtEnd, DateOper.DelDay);
            btAddDayE = DayButton(">", dtEnd, DateOper.AddDay);
            txtDeep = new KryptonTextBox { Width = 35 };
            txtDeep2 = new KryptonTextBox { Width = 35 };
            cbAct = new KryptonCheckBox { Text = CommonResource.lblActs, AutoSize = true, Checked = true };
            cbFoto = new KryptonCheckBox { Text = CommonResource.lblPhotos, AutoSize = true, Checked = true };
            cbPlomb = new KryptonCheckBox { Text = CommonResource.lblSeals, AutoSize = true };
            cbDetail = new KryptonCheckBox { Text = CommonResource.lblDetail, AutoSize = true };
            btExec = new KryptonButton { Text = CommonResource.cExec1, AutoSize = true };
            btLoad = new KryptonButton { Text = CommonResource.btLoadBilling, AutoSize = true };
            btExcel = new KryptonButton { Text = CommonResource.mnExcelExport, AutoSize = true };
            panTypeDt = Pan(cbTypeDt);
            panDt = Pan(btDelDayB, dtBeg, btAddDayB, new KryptonLabel { Text = CommonResource.lblTo }, btDelDayE, dtEnd, btAddDayE);
            panDeep = Pan(new KryptonLabel { Text = CommonResource.lblDepthDay }, txtDeep, txtDeep2);
            panDoc = Pan(cbAct, cbFoto, cbPlomb);
            panDetail = Pan(cbDetail);
            panTop = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            panTop.Controls.AddRange(new Control[] { panTypeDt, panDt, panDeep, panDoc, panDetail, btExec, btLoad, btExcel });

            // Balance: substation, feeder, KTP, transformer, meter, readings from / to, ratio,
            // consumption, profile, losses % and kWh, notes.
            grdZ = Grid(false);
            AddColumns(grdZ, "col", 101, 14);
            col113 = (DataGridViewTextBoxColumn)grdZ.Columns["col113"];
            grdZH = Header(CommonResource.cObject, CommonResource.cFider, CommonResource.lblKtp, CommonResource.lblTransType, CommonResource.lblSerial,
                CommonResource.lblMetrages, CommonResource.lblKoef, CommonResource.cConsumption, CommonResource.lblGraph, CommonResource.tsLoss,
                CommonResource.lblPrimWork, CommonResource.lblPrimOwner);
            grdZH2 = Header("", "", "", "", "", "", "", "", "", "", "%", kwh, "", "");
            NameColumns(grdZH2, "col", 1);
            tabZvitB = Page(CommonResource.tabBalance, grdZ, grdZH2, grdZH);

            // Input: KTP, meter, metered consumption, billed (total, households, legal entities),
            // losses for the month and since the start of the year, note.
            grdInput = Grid(false);
            AddColumns(grdInput, "col", 601, 11);
            col611 = (DataGridViewTextBoxColumn)grdInput.Columns["col611"];
            grdInputH3 = Header(CommonResource.lblKtp, CommonResource.lblSerial, CommonResource.cConsumption, CommonResource.lblBilling, CommonResource.tsLoss, CommonResource.lblNote);
            grdInputH2 = Header("", "", "", CommonResource.cSumAll, CommonResource.lblInclude, "", CommonResource.lblFromYearStart, "");
            NameColumns(grdInputH2, "col", 201);
            grdInputH = Header("", "", "", "", CommonResource.lblConsF, CommonResource.lblConsU, kwh, "%", kwh, "%", "");
            tabZvitI = Page(CommonResource.grIn, grdInput, grdInputH, grdInputH2, grdInputH3);

            // List of documents: district, object, feeder, KTP; acts (name, number, date), photos
            // (name, date), seals (type, number, start, end).
            grdP = Grid(false);
            AddColumns(grdP, "col", 901, 13);
            grdPH = Header(CommonResource.lblRem, CommonResource.cObject, CommonResource.cFider, CommonResource.lblKtp, CommonResource.lblActs, CommonResource.lblPhotos, CommonResource.lblSeals, "");
            grdPH.Columns[7].Name = "col700";
            grdPH2 = Header("", "", "", "", CommonResource.cName, CommonResource.cNumber, CommonResource.cDate, CommonResource.cName, CommonResource.cDate,
                CommonResource.fType, CommonResource.cNumber, CommonResource.cStart, CommonResource.mnEndDate, "");
            grdPH2.Columns[13].Name = "col800";
            grdPH.Columns[7].Width = grdPH2.Columns[13].Width = SystemInformation.VerticalScrollBarWidth;
            tabZvitP = Page(CommonResource.tabDocList, grdP, grdPH2, grdPH);

            // No data: the meters without a reading today (detailed), or their count by node (totals).
            grdND = Grid(false);
            AddColumns(grdND, "col", 1001, 5);
            grdNDH = Header(CommonResource.cFider, CommonResource.lblSerial, CommonResource.lblLastDate, CommonResource.lblMetrages, CommonResource.lblDaysNoData);
            grdND2 = Grid(false);
            AddColumns(grdND2, "col", 1101, 4);
            grdNDH2 = Header(CommonResource.cObject, CommonResource.lblMeters, CommonResource.cNoData, "%");
            panND = new Panel { Dock = DockStyle.Fill, Visible = false };
            panND.Controls.AddRange(new Control[] { grdND, grdNDH });
            panNDItog = new Panel { Dock = DockStyle.Fill };
            panNDItog.Controls.AddRange(new Control[] { grdND2, grdNDH2 });
            tabZvitND = Page(CommonResource.cNoData, panND, panNDItog);

            TCZ = new KryptonNavigator { Dock = DockStyle.Fill };
            TCZ.Pages.AddRange(new[] { tabZvitB, tabZvitI, tabZvitP, tabZvitND });

            splitMain = new KryptonSplitContainer { Dock = DockStyle.Fill };
            splitMain.Panel1.Controls.Add(Tree);
            splitMain.Panel2.Controls.Add(TCZ);
            splitMain.Panel2.Controls.Add(panTop);
            Controls.Add(splitMain);
            splitMain.SplitterDistance = 260;

            TCZ.SelectedPageChanged += TCZ_SelectedPageChanged;
            cbTypeDt.SelectedIndexChanged += cbTypeDt_SelectedIndexChanged;
            dtBeg.ValueChanged += dtBeg_ValueChanged;
            dtEnd.ValueChanged += dtBeg_ValueChanged;
            cbDetail.CheckedChanged += cbDetail_CheckedChanged;
            btExec.Click += btExec_Click;
            btLoad.Click += btLoad_Click;
            btExcel.Click += btExcel_Click;
            grdZ.Scroll += grdZ_Scroll;
            grdZ.ColumnWidthChanged += grdZ_ColumnWidthChanged;
            grdZ.CellMouseDoubleClick += grdZ_CellMouseDoubleClick;
            grdInput.Scroll += grdInput_Scroll;
            grdInput.ColumnWidthChanged += grdInput_ColumnWidthChanged;
            grdInput.CellMouseDoubleClick += grdInput_CellMouseDoubleClick;
            grdP.Scroll += grdP_Scroll;
            grdP.ColumnWidthChanged += grdP_ColumnWidthChanged;
            tabZvitP.ClientSizeChanged += tabZvitP_ClientSizeChanged;
            grdND.ColumnWidthChanged += grdND_ColumnWidthChanged;
            grdND2.ColumnWidthChanged += grdND2_ColumnWidthChanged;
        }

        private static DateChangeButton DayButton(string text, DateTimePicker date, DateOper operation)
        {
            return new DateChangeButton { Text = text, Width = 24, DateControl = date, DateOperation = operation };
        }

        private static FlowLayoutPanel Pan(params Control[] controls)
        {
            var pan = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            pan.Controls.AddRange(controls);
            return pan;
        }

        private static KryptonPage Page(string text, params Control[] controls)
        {
            var page = new KryptonPage { Text = text };
            page.Controls.AddRange(controls);
            return page;
        }

        /// <summary>A report grid: its rows are filled by the report, its headers are the header grids above it.</summary>
        private static KryptonDataGridView Grid(bool headers)
        {
            var grid = new KryptonDataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                RowHeadersVisible = false, ColumnHeadersVisible = headers, ScrollBars = ScrollBars.Both, SelectionMode = DataGridViewSelectionMode.CellSelect
            };
            grid.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            return grid;
        }

        /// <summary>A header grid: no rows, one column per text, the width of the columns it groups (the report grid's ColumnWidthChanged keeps it).</summary>
        private static KryptonDataGridView Header(params string[] texts)
        {
            var grid = Grid(true);
            grid.Dock = DockStyle.Top;
            grid.ScrollBars = ScrollBars.None;
            grid.Enabled = false;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            grid.ColumnHeadersHeight = 22;
            grid.Height = 23;
            for (int i = 0; i < texts.Length; i++)
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "h" + i, HeaderText = texts[i], SortMode = DataGridViewColumnSortMode.NotSortable });
            return grid;
        }

        private static void NameColumns(DataGridView grid, string prefix, int first)
        {
            for (int i = 0; i < grid.Columns.Count; i++)
                grid.Columns[i].Name = prefix + (first + i).ToString(first < 10 ? "00" : "0");
        }

        private static void AddColumns(DataGridView grid, string prefix, int first, int count)
        {
            for (int i = 0; i < count; i++)
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = prefix + (first + i), Width = 90, SortMode = DataGridViewColumnSortMode.NotSortable });
        }
    }
}
