namespace ARM.Common
{
    partial class DispControlForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitTree = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.TCTree = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage1 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.Tree = new TreeControl();
            this.trfFiders = new TreeFinder();
            this.schemeSelect = new SchemeSelect();
            this.splControlView = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.pgDataControl = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage2 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.grdPrognoz = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.coldP30 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pgMultiControl = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.pgTypeViewMulti = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.pgTextMultim = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.splMultiText = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.grdMultiText = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFiderName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colWA = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.zedGrParam = new ZedGraph.ZedGraphControl();
            this.nvGrParams = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage3 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.pgDiag = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.pnVectorTop = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.pnVectorTopLeft = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.zedGrVectDiag1 = new ZedGraph.ZedGraphControl();
            this.lbZed1 = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.pnVector3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.zedGrVectDiag3 = new ZedGraph.ZedGraphControl();
            this.lbZed3 = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.pnVectorBottom = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.pnVector4 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.zedGrVectDiag4 = new ZedGraph.ZedGraphControl();
            this.lbZed4 = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.pnVectorBottomLeft = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.zedGrVectDiag2 = new ZedGraph.ZedGraphControl();
            this.lbZed2 = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.VectorViewBar = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage6 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.kryptonPage7 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.kryptonPage4 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnCloseWin = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSaveAs = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.pgScreenShot = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage5 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.pnlTop = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chkbLineN = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btChooseFiders = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnScreenShot = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnChParams = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonNumericUpDown1 = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tmNowData = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btnRefresh = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.grbLog = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lstLog = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.RefreshMultiGrid = new System.Windows.Forms.Timer(this.components);
            this.RefreshPrognozTimer = new System.Windows.Forms.Timer(this.components);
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
            ((System.ComponentModel.ISupportInitialize)(this.grdPrognoz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pgMultiControl)).BeginInit();
            this.pgMultiControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pgTypeViewMulti)).BeginInit();
            this.pgTypeViewMulti.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pgTextMultim)).BeginInit();
            this.pgTextMultim.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splMultiText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splMultiText.Panel1)).BeginInit();
            this.splMultiText.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splMultiText.Panel2)).BeginInit();
            this.splMultiText.Panel2.SuspendLayout();
            this.splMultiText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdMultiText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nvGrParams)).BeginInit();
            this.nvGrParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pgDiag)).BeginInit();
            this.pgDiag.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorTop)).BeginInit();
            this.pnVectorTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorTopLeft)).BeginInit();
            this.pnVectorTopLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnVector3)).BeginInit();
            this.pnVector3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorBottom)).BeginInit();
            this.pnVectorBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnVector4)).BeginInit();
            this.pnVector4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorBottomLeft)).BeginInit();
            this.pnVectorBottomLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VectorViewBar)).BeginInit();
            this.VectorViewBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage4)).BeginInit();
            this.kryptonPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pgScreenShot)).BeginInit();
            this.pgScreenShot.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTop)).BeginInit();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grbLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grbLog.Panel)).BeginInit();
            this.grbLog.Panel.SuspendLayout();
            this.grbLog.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitTree
            // 
            this.splitTree.Cursor = System.Windows.Forms.Cursors.Default;
            this.splitTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTree.Location = new System.Drawing.Point(0, 0);
            this.splitTree.Name = "splitTree";
            // 
            // splitTree.Panel1
            // 
            this.splitTree.Panel1.Controls.Add(this.TCTree);
            this.splitTree.Panel1.Controls.Add(this.trfFiders);
            this.splitTree.Panel1.Controls.Add(this.schemeSelect);
            // 
            // splitTree.Panel2
            // 
            this.splitTree.Panel2.Controls.Add(this.splControlView);
            this.splitTree.Size = new System.Drawing.Size(1197, 505);
            this.splitTree.SplitterDistance = 331;
            this.splitTree.TabIndex = 6;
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
            this.TCTree.Size = new System.Drawing.Size(331, 430);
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
            this.kryptonPage1.Size = new System.Drawing.Size(329, 403);
            this.kryptonPage1.Text = "Точки обліку";
            this.kryptonPage1.ToolTipTitle = "Page ToolTip";
            this.kryptonPage1.UniqueName = "7FE0676704834E4D9EAA66EAED54C73A";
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
            this.Tree.Size = new System.Drawing.Size(329, 403);
            this.Tree.sortBtn = null;
            this.Tree.TabIndex = 44;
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
            this.trfFiders.Size = new System.Drawing.Size(331, 23);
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
            this.schemeSelect.Size = new System.Drawing.Size(331, 52);
            this.schemeSelect.TabIndex = 35;
            // 
            // splControlView
            // 
            this.splControlView.Cursor = System.Windows.Forms.Cursors.Default;
            this.splControlView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splControlView.Location = new System.Drawing.Point(0, 0);
            this.splControlView.Name = "splControlView";
            this.splControlView.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splControlView.Panel1
            // 
            this.splControlView.Panel1.Controls.Add(this.pgDataControl);
            this.splControlView.Panel1.Controls.Add(this.pnlTop);
            this.splControlView.Panel1MinSize = 200;
            // 
            // splControlView.Panel2
            // 
            this.splControlView.Panel2.Controls.Add(this.grbLog);
            this.splControlView.Panel2MinSize = 10;
            this.splControlView.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.splControlView.Size = new System.Drawing.Size(861, 505);
            this.splControlView.SplitterDistance = 420;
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
            this.kryptonPage2,
            this.pgMultiControl});
            this.pgDataControl.SelectedIndex = 0;
            this.pgDataControl.Size = new System.Drawing.Size(861, 390);
            this.pgDataControl.TabIndex = 8;
            this.pgDataControl.Text = "kryptonNavigator1";
            this.pgDataControl.SelectedPageChanged += new System.EventHandler(this.pgDataControl_SelectedPageChanged);
            this.pgDataControl.TabIndexChanged += new System.EventHandler(this.pgDataControl_TabIndexChanged);
            // 
            // kryptonPage2
            // 
            this.kryptonPage2.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage2.Controls.Add(this.grdPrognoz);
            this.kryptonPage2.Flags = 65534;
            this.kryptonPage2.LastVisibleSet = true;
            this.kryptonPage2.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage2.Name = "kryptonPage2";
            this.kryptonPage2.Size = new System.Drawing.Size(859, 363);
            this.kryptonPage2.Text = "Прогноз потужності";
            this.kryptonPage2.ToolTipTitle = "Page ToolTip";
            this.kryptonPage2.UniqueName = "0694AC693B9A4F6516AAD2A218EB52B0";
            // 
            // grdPrognoz
            // 
            this.grdPrognoz.AllowUserToAddRows = false;
            this.grdPrognoz.AllowUserToDeleteRows = false;
            this.grdPrognoz.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdPrognoz.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3,
            this.Column6,
            this.Column7,
            this.Column8,
            this.Column9,
            this.Column10,
            this.coldP30});
            this.grdPrognoz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdPrognoz.Location = new System.Drawing.Point(0, 0);
            this.grdPrognoz.MultiSelect = false;
            this.grdPrognoz.Name = "grdPrognoz";
            this.grdPrognoz.ReadOnly = true;
            this.grdPrognoz.ShowCellErrors = false;
            this.grdPrognoz.ShowCellToolTips = false;
            this.grdPrognoz.ShowEditingIcon = false;
            this.grdPrognoz.Size = new System.Drawing.Size(859, 363);
            this.grdPrognoz.TabIndex = 1;
            this.grdPrognoz.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grdPrognoz_CellContentClick);
            this.grdPrognoz.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.grdPrognoz_RowPrePaint);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Шлях";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 160;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Фідер";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 120;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Інтервал";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Column6
            // 
            this.Column6.HeaderText = "P3, кВт*год";
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            // 
            // Column7
            // 
            this.Column7.HeaderText = "P30, кВт*год";
            this.Column7.Name = "Column7";
            this.Column7.ReadOnly = true;
            // 
            // Column8
            // 
            this.Column8.HeaderText = "P30 Пр, кВт*год";
            this.Column8.Name = "Column8";
            this.Column8.ReadOnly = true;
            // 
            // Column9
            // 
            this.Column9.HeaderText = "P30 Пр. пт, кВт*год";
            this.Column9.Name = "Column9";
            this.Column9.ReadOnly = true;
            // 
            // Column10
            // 
            this.Column10.HeaderText = "dP30, кВт*год";
            this.Column10.Name = "Column10";
            this.Column10.ReadOnly = true;
            // 
            // coldP30
            // 
            this.coldP30.HeaderText = "dP30, %";
            this.coldP30.Name = "coldP30";
            this.coldP30.ReadOnly = true;
            // 
            // pgMultiControl
            // 
            this.pgMultiControl.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.pgMultiControl.Controls.Add(this.pgTypeViewMulti);
            this.pgMultiControl.Flags = 65534;
            this.pgMultiControl.LastVisibleSet = true;
            this.pgMultiControl.MinimumSize = new System.Drawing.Size(50, 50);
            this.pgMultiControl.Name = "pgMultiControl";
            this.pgMultiControl.Size = new System.Drawing.Size(859, 363);
            this.pgMultiControl.Text = "Контроль параметрів якості";
            this.pgMultiControl.ToolTipTitle = "Page ToolTip";
            this.pgMultiControl.UniqueName = "7BA58C4DE6D14BB3CE8CFD67D167DD62";
            // 
            // pgTypeViewMulti
            // 
            this.pgTypeViewMulti.Bar.BarOrientation = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
            this.pgTypeViewMulti.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgTypeViewMulti.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgTypeViewMulti.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgTypeViewMulti.Header.HeaderPositionBar = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
            this.pgTypeViewMulti.Header.HeaderPositionPrimary = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
            this.pgTypeViewMulti.Location = new System.Drawing.Point(0, 0);
            this.pgTypeViewMulti.Name = "pgTypeViewMulti";
            this.pgTypeViewMulti.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.pgTextMultim,
            this.pgDiag,
            this.kryptonPage4});
            this.pgTypeViewMulti.SelectedIndex = 0;
            this.pgTypeViewMulti.Size = new System.Drawing.Size(859, 363);
            this.pgTypeViewMulti.TabIndex = 9;
            this.pgTypeViewMulti.Text = "kryptonNavigator2";
            this.pgTypeViewMulti.SelectedPageChanged += new System.EventHandler(this.pgTypeViewMulti_SelectedPageChanged_1);
            this.pgTypeViewMulti.Selecting += new System.EventHandler<ComponentFactory.Krypton.Navigator.KryptonPageCancelEventArgs>(this.pgTypeViewMulti_Selecting);
            this.pgTypeViewMulti.Selected += new System.EventHandler<ComponentFactory.Krypton.Navigator.KryptonPageEventArgs>(this.pgTypeViewMulti_Selected);
            // 
            // pgTextMultim
            // 
            this.pgTextMultim.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.pgTextMultim.Controls.Add(this.splMultiText);
            this.pgTextMultim.Flags = 65534;
            this.pgTextMultim.LastVisibleSet = true;
            this.pgTextMultim.MinimumSize = new System.Drawing.Size(50, 50);
            this.pgTextMultim.Name = "pgTextMultim";
            this.pgTextMultim.Size = new System.Drawing.Size(857, 336);
            this.pgTextMultim.Text = "Текстовий";
            this.pgTextMultim.ToolTipTitle = "Page ToolTip";
            this.pgTextMultim.UniqueName = "0694AC693B9A4F6516AAD2A218EB52B0";
            // 
            // splMultiText
            // 
            this.splMultiText.Cursor = System.Windows.Forms.Cursors.Default;
            this.splMultiText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splMultiText.Location = new System.Drawing.Point(0, 0);
            this.splMultiText.Name = "splMultiText";
            this.splMultiText.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splMultiText.Panel1
            // 
            this.splMultiText.Panel1.Controls.Add(this.grdMultiText);
            // 
            // splMultiText.Panel2
            // 
            this.splMultiText.Panel2.Controls.Add(this.zedGrParam);
            this.splMultiText.Panel2.Controls.Add(this.nvGrParams);
            this.splMultiText.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.splMultiText.Size = new System.Drawing.Size(857, 336);
            this.splMultiText.SplitterDistance = 159;
            this.splMultiText.SplitterWidth = 10;
            this.splMultiText.TabIndex = 0;
            // 
            // grdMultiText
            // 
            this.grdMultiText.AllowUserToAddRows = false;
            this.grdMultiText.AllowUserToDeleteRows = false;
            this.grdMultiText.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdMultiText.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colPath,
            this.colFiderName,
            this.colDT,
            this.colWA});
            this.grdMultiText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdMultiText.Location = new System.Drawing.Point(0, 0);
            this.grdMultiText.MultiSelect = false;
            this.grdMultiText.Name = "grdMultiText";
            this.grdMultiText.ReadOnly = true;
            this.grdMultiText.ShowCellErrors = false;
            this.grdMultiText.ShowCellToolTips = false;
            this.grdMultiText.ShowEditingIcon = false;
            this.grdMultiText.Size = new System.Drawing.Size(857, 159);
            this.grdMultiText.TabIndex = 0;
            this.grdMultiText.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grdMultiText_CellContentClick);
            this.grdMultiText.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.grdMultiText_RowPrePaint);
            // 
            // colPath
            // 
            this.colPath.HeaderText = "Шлях";
            this.colPath.Name = "colPath";
            this.colPath.ReadOnly = true;
            // 
            // colFiderName
            // 
            this.colFiderName.HeaderText = "Фідер";
            this.colFiderName.Name = "colFiderName";
            this.colFiderName.ReadOnly = true;
            // 
            // colDT
            // 
            this.colDT.HeaderText = "Дата та час";
            this.colDT.Name = "colDT";
            this.colDT.ReadOnly = true;
            // 
            // colWA
            // 
            this.colWA.HeaderText = "WA(kW)";
            this.colWA.Name = "colWA";
            this.colWA.ReadOnly = true;
            // 
            // zedGrParam
            // 
            this.zedGrParam.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zedGrParam.IsShowPointValues = true;
            this.zedGrParam.Location = new System.Drawing.Point(0, 30);
            this.zedGrParam.Margin = new System.Windows.Forms.Padding(4);
            this.zedGrParam.Name = "zedGrParam";
            this.zedGrParam.PointDateFormat = "G";
            this.zedGrParam.PointValueFormat = "g";
            this.zedGrParam.ScrollGrace = 0D;
            this.zedGrParam.ScrollMaxX = 0D;
            this.zedGrParam.ScrollMaxY = 0D;
            this.zedGrParam.ScrollMaxY2 = 0D;
            this.zedGrParam.ScrollMinX = 0D;
            this.zedGrParam.ScrollMinY = 0D;
            this.zedGrParam.ScrollMinY2 = 0D;
            this.zedGrParam.Size = new System.Drawing.Size(857, 137);
            this.zedGrParam.TabIndex = 8;
            this.zedGrParam.ZoomEvent += new ZedGraph.ZedGraphControl.ZoomEventHandler(this.zedGrParam_ZoomEvent);
            this.zedGrParam.DoubleClick += new System.EventHandler(this.zedGrParam_DoubleClick);
            this.zedGrParam.Resize += new System.EventHandler(this.zedGrParam_Resize);
            // 
            // nvGrParams
            // 
            this.nvGrParams.AllowPageReorder = false;
            this.nvGrParams.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.nvGrParams.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.nvGrParams.Dock = System.Windows.Forms.DockStyle.Top;
            this.nvGrParams.Location = new System.Drawing.Point(0, 0);
            this.nvGrParams.Name = "nvGrParams";
            this.nvGrParams.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.kryptonPage3});
            this.nvGrParams.SelectedIndex = 0;
            this.nvGrParams.Size = new System.Drawing.Size(857, 30);
            this.nvGrParams.TabIndex = 9;
            this.nvGrParams.Text = "kryptonNavigator1";
            this.nvGrParams.Visible = false;
            this.nvGrParams.SelectedPageChanged += new System.EventHandler(this.nvGrParams_SelectedPageChanged);
            this.nvGrParams.TabIndexChanged += new System.EventHandler(this.nvGrParams_TabIndexChanged);
            // 
            // kryptonPage3
            // 
            this.kryptonPage3.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage3.Flags = 65534;
            this.kryptonPage3.LastVisibleSet = true;
            this.kryptonPage3.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage3.Name = "kryptonPage3";
            this.kryptonPage3.Size = new System.Drawing.Size(855, 50);
            this.kryptonPage3.Text = "kryptonPage3";
            this.kryptonPage3.ToolTipTitle = "Page ToolTip";
            this.kryptonPage3.UniqueName = "767BE0DEDE0740D469AD7222446E1351";
            // 
            // pgDiag
            // 
            this.pgDiag.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.pgDiag.Controls.Add(this.pnVectorTop);
            this.pgDiag.Controls.Add(this.pnVectorBottom);
            this.pgDiag.Controls.Add(this.VectorViewBar);
            this.pgDiag.Flags = 65534;
            this.pgDiag.LastVisibleSet = true;
            this.pgDiag.MinimumSize = new System.Drawing.Size(50, 50);
            this.pgDiag.Name = "pgDiag";
            this.pgDiag.Size = new System.Drawing.Size(857, 336);
            this.pgDiag.Text = "Діаграма";
            this.pgDiag.ToolTipTitle = "Page ToolTip";
            this.pgDiag.UniqueName = "DD07625075B94561679C0AADDE91EF42";
            this.pgDiag.Resize += new System.EventHandler(this.pgDiag_Resize);
            // 
            // pnVectorTop
            // 
            this.pnVectorTop.Controls.Add(this.pnVectorTopLeft);
            this.pnVectorTop.Controls.Add(this.pnVector3);
            this.pnVectorTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnVectorTop.Location = new System.Drawing.Point(0, 30);
            this.pnVectorTop.Name = "pnVectorTop";
            this.pnVectorTop.Size = new System.Drawing.Size(857, 138);
            this.pnVectorTop.TabIndex = 0;
            // 
            // pnVectorTopLeft
            // 
            this.pnVectorTopLeft.Controls.Add(this.zedGrVectDiag1);
            this.pnVectorTopLeft.Controls.Add(this.lbZed1);
            this.pnVectorTopLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnVectorTopLeft.Location = new System.Drawing.Point(0, 0);
            this.pnVectorTopLeft.Name = "pnVectorTopLeft";
            this.pnVectorTopLeft.Size = new System.Drawing.Size(355, 138);
            this.pnVectorTopLeft.TabIndex = 0;
            this.pnVectorTopLeft.Resize += new System.EventHandler(this.pnVectorTopLeft_Resize);
            // 
            // zedGrVectDiag1
            // 
            this.zedGrVectDiag1.Location = new System.Drawing.Point(0, 89);
            this.zedGrVectDiag1.Margin = new System.Windows.Forms.Padding(4);
            this.zedGrVectDiag1.Name = "zedGrVectDiag1";
            this.zedGrVectDiag1.PointDateFormat = "G";
            this.zedGrVectDiag1.PointValueFormat = "g";
            this.zedGrVectDiag1.ScrollGrace = 0D;
            this.zedGrVectDiag1.ScrollMaxX = 0D;
            this.zedGrVectDiag1.ScrollMaxY = 0D;
            this.zedGrVectDiag1.ScrollMaxY2 = 0D;
            this.zedGrVectDiag1.ScrollMinX = 0D;
            this.zedGrVectDiag1.ScrollMinY = 0D;
            this.zedGrVectDiag1.ScrollMinY2 = 0D;
            this.zedGrVectDiag1.Size = new System.Drawing.Size(248, 79);
            this.zedGrVectDiag1.TabIndex = 14;
            this.zedGrVectDiag1.Load += new System.EventHandler(this.zedGrVectDiag1_Load);
            // 
            // lbZed1
            // 
            this.lbZed1.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbZed1.Location = new System.Drawing.Point(0, 0);
            this.lbZed1.Name = "lbZed1";
            this.lbZed1.Size = new System.Drawing.Size(355, 89);
            this.lbZed1.TabIndex = 16;
            this.lbZed1.Visible = false;
            // 
            // pnVector3
            // 
            this.pnVector3.Controls.Add(this.zedGrVectDiag3);
            this.pnVector3.Controls.Add(this.lbZed3);
            this.pnVector3.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnVector3.Location = new System.Drawing.Point(355, 0);
            this.pnVector3.Name = "pnVector3";
            this.pnVector3.Size = new System.Drawing.Size(502, 138);
            this.pnVector3.TabIndex = 1;
            this.pnVector3.Resize += new System.EventHandler(this.kryptonPanel1_Resize);
            // 
            // zedGrVectDiag3
            // 
            this.zedGrVectDiag3.Location = new System.Drawing.Point(0, 96);
            this.zedGrVectDiag3.Margin = new System.Windows.Forms.Padding(4);
            this.zedGrVectDiag3.Name = "zedGrVectDiag3";
            this.zedGrVectDiag3.PointDateFormat = "G";
            this.zedGrVectDiag3.PointValueFormat = "g";
            this.zedGrVectDiag3.ScrollGrace = 0D;
            this.zedGrVectDiag3.ScrollMaxX = 0D;
            this.zedGrVectDiag3.ScrollMaxY = 0D;
            this.zedGrVectDiag3.ScrollMaxY2 = 0D;
            this.zedGrVectDiag3.ScrollMinX = 0D;
            this.zedGrVectDiag3.ScrollMinY = 0D;
            this.zedGrVectDiag3.ScrollMinY2 = 0D;
            this.zedGrVectDiag3.Size = new System.Drawing.Size(502, 72);
            this.zedGrVectDiag3.TabIndex = 14;
            // 
            // lbZed3
            // 
            this.lbZed3.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbZed3.Location = new System.Drawing.Point(0, 0);
            this.lbZed3.Name = "lbZed3";
            this.lbZed3.Size = new System.Drawing.Size(502, 96);
            this.lbZed3.TabIndex = 15;
            this.lbZed3.Visible = false;
            // 
            // pnVectorBottom
            // 
            this.pnVectorBottom.Controls.Add(this.pnVector4);
            this.pnVectorBottom.Controls.Add(this.pnVectorBottomLeft);
            this.pnVectorBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnVectorBottom.Location = new System.Drawing.Point(0, 168);
            this.pnVectorBottom.Name = "pnVectorBottom";
            this.pnVectorBottom.Size = new System.Drawing.Size(857, 168);
            this.pnVectorBottom.TabIndex = 1;
            // 
            // pnVector4
            // 
            this.pnVector4.Controls.Add(this.zedGrVectDiag4);
            this.pnVector4.Controls.Add(this.lbZed4);
            this.pnVector4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnVector4.Location = new System.Drawing.Point(270, 0);
            this.pnVector4.Name = "pnVector4";
            this.pnVector4.Size = new System.Drawing.Size(587, 168);
            this.pnVector4.TabIndex = 2;
            this.pnVector4.Resize += new System.EventHandler(this.pnVector4_Resize);
            // 
            // zedGrVectDiag4
            // 
            this.zedGrVectDiag4.Location = new System.Drawing.Point(0, 96);
            this.zedGrVectDiag4.Margin = new System.Windows.Forms.Padding(4);
            this.zedGrVectDiag4.Name = "zedGrVectDiag4";
            this.zedGrVectDiag4.PointDateFormat = "G";
            this.zedGrVectDiag4.PointValueFormat = "g";
            this.zedGrVectDiag4.ScrollGrace = 0D;
            this.zedGrVectDiag4.ScrollMaxX = 0D;
            this.zedGrVectDiag4.ScrollMaxY = 0D;
            this.zedGrVectDiag4.ScrollMaxY2 = 0D;
            this.zedGrVectDiag4.ScrollMinX = 0D;
            this.zedGrVectDiag4.ScrollMinY = 0D;
            this.zedGrVectDiag4.ScrollMinY2 = 0D;
            this.zedGrVectDiag4.Size = new System.Drawing.Size(502, 72);
            this.zedGrVectDiag4.TabIndex = 14;
            // 
            // lbZed4
            // 
            this.lbZed4.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbZed4.Location = new System.Drawing.Point(0, 0);
            this.lbZed4.Name = "lbZed4";
            this.lbZed4.Size = new System.Drawing.Size(587, 96);
            this.lbZed4.TabIndex = 18;
            this.lbZed4.Visible = false;
            // 
            // pnVectorBottomLeft
            // 
            this.pnVectorBottomLeft.Controls.Add(this.zedGrVectDiag2);
            this.pnVectorBottomLeft.Controls.Add(this.lbZed2);
            this.pnVectorBottomLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnVectorBottomLeft.Location = new System.Drawing.Point(0, 0);
            this.pnVectorBottomLeft.Name = "pnVectorBottomLeft";
            this.pnVectorBottomLeft.Size = new System.Drawing.Size(270, 168);
            this.pnVectorBottomLeft.TabIndex = 1;
            this.pnVectorBottomLeft.Resize += new System.EventHandler(this.pnVectorBottomLeft_Resize);
            // 
            // zedGrVectDiag2
            // 
            this.zedGrVectDiag2.Location = new System.Drawing.Point(28, 96);
            this.zedGrVectDiag2.Margin = new System.Windows.Forms.Padding(4);
            this.zedGrVectDiag2.Name = "zedGrVectDiag2";
            this.zedGrVectDiag2.PointDateFormat = "G";
            this.zedGrVectDiag2.PointValueFormat = "g";
            this.zedGrVectDiag2.ScrollGrace = 0D;
            this.zedGrVectDiag2.ScrollMaxX = 0D;
            this.zedGrVectDiag2.ScrollMaxY = 0D;
            this.zedGrVectDiag2.ScrollMaxY2 = 0D;
            this.zedGrVectDiag2.ScrollMinX = 0D;
            this.zedGrVectDiag2.ScrollMinY = 0D;
            this.zedGrVectDiag2.ScrollMinY2 = 0D;
            this.zedGrVectDiag2.Size = new System.Drawing.Size(242, 72);
            this.zedGrVectDiag2.TabIndex = 14;
            // 
            // lbZed2
            // 
            this.lbZed2.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbZed2.Location = new System.Drawing.Point(0, 0);
            this.lbZed2.Name = "lbZed2";
            this.lbZed2.Size = new System.Drawing.Size(270, 96);
            this.lbZed2.TabIndex = 17;
            this.lbZed2.Visible = false;
            // 
            // VectorViewBar
            // 
            this.VectorViewBar.Bar.ItemMaximumSize = new System.Drawing.Size(600, 200);
            this.VectorViewBar.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.VectorViewBar.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.ShowEnabled;
            this.VectorViewBar.Button.NextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.VectorViewBar.Button.PreviousButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.VectorViewBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.VectorViewBar.Location = new System.Drawing.Point(0, 0);
            this.VectorViewBar.Name = "VectorViewBar";
            this.VectorViewBar.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.kryptonPage6,
            this.kryptonPage7});
            this.VectorViewBar.SelectedIndex = 0;
            this.VectorViewBar.Size = new System.Drawing.Size(857, 30);
            this.VectorViewBar.TabIndex = 2;
            this.VectorViewBar.Text = "kryptonNavigator1";
            this.VectorViewBar.Visible = false;
            this.VectorViewBar.SelectedPageChanged += new System.EventHandler(this.VectorViewBar_SelectedPageChanged);
            this.VectorViewBar.TabIndexChanged += new System.EventHandler(this.VectorViewBar_TabIndexChanged);
            // 
            // kryptonPage6
            // 
            this.kryptonPage6.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage6.Flags = 65534;
            this.kryptonPage6.LastVisibleSet = true;
            this.kryptonPage6.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage6.Name = "kryptonPage6";
            this.kryptonPage6.Size = new System.Drawing.Size(855, 50);
            this.kryptonPage6.Text = "11111111111kryptonPage65555555444444";
            this.kryptonPage6.ToolTipTitle = "Page ToolTip";
            this.kryptonPage6.UniqueName = "88D82535377F41559890C67369387021";
            this.kryptonPage6.Click += new System.EventHandler(this.kryptonPage6_Click);
            // 
            // kryptonPage7
            // 
            this.kryptonPage7.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage7.Flags = 65534;
            this.kryptonPage7.LastVisibleSet = true;
            this.kryptonPage7.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage7.Name = "kryptonPage7";
            this.kryptonPage7.Size = new System.Drawing.Size(100, 100);
            this.kryptonPage7.Text = "kryptonPage7";
            this.kryptonPage7.ToolTipTitle = "Page ToolTip";
            this.kryptonPage7.UniqueName = "40E801519EB04AA0DC981BEB0F1DC866";
            // 
            // kryptonPage4
            // 
            this.kryptonPage4.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage4.Controls.Add(this.pictureBox1);
            this.kryptonPage4.Controls.Add(this.kryptonPanel2);
            this.kryptonPage4.Controls.Add(this.pgScreenShot);
            this.kryptonPage4.Flags = 65534;
            this.kryptonPage4.LastVisibleSet = true;
            this.kryptonPage4.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage4.Name = "kryptonPage4";
            this.kryptonPage4.Size = new System.Drawing.Size(772, 336);
            this.kryptonPage4.Text = "Знімки";
            this.kryptonPage4.ToolTipTitle = "Page ToolTip";
            this.kryptonPage4.UniqueName = "9271ADF3470543A584B4F788E9D7CAA4";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 60);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(772, 276);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.btnCloseWin);
            this.kryptonPanel2.Controls.Add(this.btnSaveAs);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 30);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Size = new System.Drawing.Size(772, 30);
            this.kryptonPanel2.TabIndex = 11;
            // 
            // btnCloseWin
            // 
            this.btnCloseWin.Location = new System.Drawing.Point(158, 2);
            this.btnCloseWin.Name = "btnCloseWin";
            this.btnCloseWin.Size = new System.Drawing.Size(90, 25);
            this.btnCloseWin.TabIndex = 1;
            this.btnCloseWin.Values.Text = "Закрити";
            this.btnCloseWin.Click += new System.EventHandler(this.kryptonButton2_Click);
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Location = new System.Drawing.Point(10, 2);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(90, 25);
            this.btnSaveAs.TabIndex = 0;
            this.btnSaveAs.Values.Text = "Зберегти як";
            this.btnSaveAs.Click += new System.EventHandler(this.kryptonButton1_Click_2);
            // 
            // pgScreenShot
            // 
            this.pgScreenShot.AllowPageReorder = false;
            this.pgScreenShot.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgScreenShot.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgScreenShot.Dock = System.Windows.Forms.DockStyle.Top;
            this.pgScreenShot.Location = new System.Drawing.Point(0, 0);
            this.pgScreenShot.Name = "pgScreenShot";
            this.pgScreenShot.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.kryptonPage5});
            this.pgScreenShot.SelectedIndex = 0;
            this.pgScreenShot.Size = new System.Drawing.Size(772, 30);
            this.pgScreenShot.TabIndex = 10;
            this.pgScreenShot.Text = "kryptonNavigator1";
            this.pgScreenShot.SelectedPageChanged += new System.EventHandler(this.pgScreenShot_SelectedPageChanged);
            // 
            // kryptonPage5
            // 
            this.kryptonPage5.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage5.Flags = 65534;
            this.kryptonPage5.LastVisibleSet = true;
            this.kryptonPage5.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage5.Name = "kryptonPage5";
            this.kryptonPage5.Size = new System.Drawing.Size(770, 50);
            this.kryptonPage5.Text = "Знімок 1";
            this.kryptonPage5.ToolTipTitle = "Page ToolTip";
            this.kryptonPage5.UniqueName = "767BE0DEDE0740D469AD7222446E1351";
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.chkbLineN);
            this.pnlTop.Controls.Add(this.btChooseFiders);
            this.pnlTop.Controls.Add(this.btnScreenShot);
            this.pnlTop.Controls.Add(this.btnChParams);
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
            this.pnlTop.Size = new System.Drawing.Size(861, 30);
            this.pnlTop.TabIndex = 7;
            // 
            // chkbLineN
            // 
            this.chkbLineN.Location = new System.Drawing.Point(254, 3);
            this.chkbLineN.Name = "chkbLineN";
            this.chkbLineN.Size = new System.Drawing.Size(114, 20);
            this.chkbLineN.TabIndex = 10;
            this.chkbLineN.Values.Text = "Лінійна напруга";
            this.chkbLineN.Visible = false;
            this.chkbLineN.CheckedChanged += new System.EventHandler(this.chkbLineN_CheckedChanged);
            // 
            // btChooseFiders
            // 
            this.btChooseFiders.Location = new System.Drawing.Point(141, 3);
            this.btChooseFiders.Name = "btChooseFiders";
            this.btChooseFiders.Size = new System.Drawing.Size(107, 25);
            this.btChooseFiders.TabIndex = 9;
            this.btChooseFiders.Values.Image = ARM.Properties.Resources.layout_edit;
            this.btChooseFiders.Values.Text = "Точки обліку";
            this.btChooseFiders.Visible = false;
            this.btChooseFiders.Click += new System.EventHandler(this.btChooseFiders_Click);
            // 
            // btnScreenShot
            // 
            this.btnScreenShot.Location = new System.Drawing.Point(371, 3);
            this.btnScreenShot.Name = "btnScreenShot";
            this.btnScreenShot.Size = new System.Drawing.Size(114, 25);
            this.btnScreenShot.TabIndex = 8;
            this.btnScreenShot.Values.Image = ARM.Properties.Resources.application_form_magnify;
            this.btnScreenShot.Values.Text = "Знімок екрану";
            this.btnScreenShot.Visible = false;
            this.btnScreenShot.Click += new System.EventHandler(this.btnScreenShot_Click_1);
            // 
            // btnChParams
            // 
            this.btnChParams.Location = new System.Drawing.Point(158, 3);
            this.btnChParams.Name = "btnChParams";
            this.btnChParams.Size = new System.Drawing.Size(90, 25);
            this.btnChParams.TabIndex = 7;
            this.btnChParams.Values.Text = "Канали";
            this.btnChParams.Click += new System.EventHandler(this.kryptonButton1_Click_1);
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
            this.kryptonNumericUpDown1.Size = new System.Drawing.Size(64, 22);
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
            this.kryptonLabel2.Values.Text = "Глибина контролю  даних (хв.)";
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
            this.tmNowData.Location = new System.Drawing.Point(616, 5);
            this.tmNowData.Name = "tmNowData";
            this.tmNowData.Size = new System.Drawing.Size(154, 21);
            this.tmNowData.TabIndex = 1;
            this.tmNowData.ValueNullable = new System.DateTime(2023, 9, 18, 3, 0, 0, 0);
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
            this.btnRefresh.Values.Text = "Оновити";
            this.btnRefresh.Click += new System.EventHandler(this.kryptonButton1_Click);
            // 
            // grbLog
            // 
            this.grbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grbLog.Location = new System.Drawing.Point(0, 0);
            this.grbLog.Name = "grbLog";
            // 
            // grbLog.Panel
            // 
            this.grbLog.Panel.Controls.Add(this.lstLog);
            this.grbLog.Size = new System.Drawing.Size(861, 75);
            this.grbLog.TabIndex = 0;
            // 
            // lstLog
            // 
            this.lstLog.ContextMenuStrip = this.contextMenuStrip1;
            this.lstLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLog.Location = new System.Drawing.Point(0, 0);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(857, 51);
            this.lstLog.TabIndex = 0;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(133, 26);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(132, 22);
            this.toolStripMenuItem1.Text = "Копіювати";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // RefreshTimer
            // 
            this.RefreshTimer.Interval = 1000;
            this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // RefreshMultiGrid
            // 
            this.RefreshMultiGrid.Interval = 60000;
            this.RefreshMultiGrid.Tick += new System.EventHandler(this.RefreshMultiGrid_Tick);
            // 
            // RefreshPrognozTimer
            // 
            this.RefreshPrognozTimer.Interval = 60000;
            this.RefreshPrognozTimer.Tick += new System.EventHandler(this.RefreshPrognozTimer_Tick);
            // 
            // DispControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1197, 505);
            this.Controls.Add(this.splitTree);
            this.MinimizeBox = false;
            this.Name = "DispControlForm";
            this.Text = "Диспетчерський контроль";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DispControlForm_FormClosed);
            this.Load += new System.EventHandler(this.DispControlForm_Load);
            this.Resize += new System.EventHandler(this.DispControlForm_Resize);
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
            ((System.ComponentModel.ISupportInitialize)(this.grdPrognoz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pgMultiControl)).EndInit();
            this.pgMultiControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pgTypeViewMulti)).EndInit();
            this.pgTypeViewMulti.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pgTextMultim)).EndInit();
            this.pgTextMultim.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splMultiText.Panel1)).EndInit();
            this.splMultiText.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splMultiText.Panel2)).EndInit();
            this.splMultiText.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splMultiText)).EndInit();
            this.splMultiText.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdMultiText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nvGrParams)).EndInit();
            this.nvGrParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pgDiag)).EndInit();
            this.pgDiag.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorTop)).EndInit();
            this.pnVectorTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorTopLeft)).EndInit();
            this.pnVectorTopLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnVector3)).EndInit();
            this.pnVector3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorBottom)).EndInit();
            this.pnVectorBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnVector4)).EndInit();
            this.pnVector4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnVectorBottomLeft)).EndInit();
            this.pnVectorBottomLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.VectorViewBar)).EndInit();
            this.VectorViewBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage4)).EndInit();
            this.kryptonPage4.ResumeLayout(false);
            this.kryptonPage4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pgScreenShot)).EndInit();
            this.pgScreenShot.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTop)).EndInit();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grbLog.Panel)).EndInit();
            this.grbLog.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grbLog)).EndInit();
            this.grbLog.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splitTree;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator TCTree;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage1;
        private TreeControl Tree;
        private TreeFinder trfFiders;
        private SchemeSelect schemeSelect;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splControlView;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator pgDataControl;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage2;
        private ComponentFactory.Krypton.Navigator.KryptonPage pgMultiControl;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator pgTypeViewMulti;
        private ComponentFactory.Krypton.Navigator.KryptonPage pgTextMultim;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlTop;
        private ComponentFactory.Krypton.Navigator.KryptonPage pgDiag;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnVectorBottom;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnVectorTop;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnVector4;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnVectorBottomLeft;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnVector3;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnVectorTopLeft;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker tmNowData;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnRefresh;
        private ZedGraph.ZedGraphControl zedGrVectDiag4;
        private ZedGraph.ZedGraphControl zedGrVectDiag2;
        private ZedGraph.ZedGraphControl zedGrVectDiag3;
        private ZedGraph.ZedGraphControl zedGrVectDiag1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown kryptonNumericUpDown1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lbZed3;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lbZed1;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lbZed4;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lbZed2;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splMultiText;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grdMultiText;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPath;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFiderName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDT;
        private System.Windows.Forms.DataGridViewTextBoxColumn colWA;
        private ZedGraph.ZedGraphControl zedGrParam;
        public System.Windows.Forms.Timer RefreshTimer;
        public System.Windows.Forms.Timer RefreshMultiGrid;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grbLog;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lstLog;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnChParams;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator nvGrParams;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage3;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grdPrognoz;
        public System.Windows.Forms.Timer RefreshPrognozTimer;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage4;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnScreenShot;
        private System.Windows.Forms.PictureBox pictureBox1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator pgScreenShot;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage5;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCloseWin;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSaveAs;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btChooseFiders;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkbLineN;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator VectorViewBar;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage6;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage7;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column6;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column7;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column8;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column9;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column10;
        private System.Windows.Forms.DataGridViewTextBoxColumn coldP30;
    }
}
