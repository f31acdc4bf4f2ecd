namespace fensaVel
{
    partial class ReportForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportForm));
			this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.flatTabControl = new System.Windows.Forms.TabControl();
			this.tabPageMain = new System.Windows.Forms.TabPage();
			this.pReportSettings = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.cbCreateArmTab = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.panelDescr = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tbInfo = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbChooseObjects = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.panelExtProp = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.btReportOptions = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.nudPageNum = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.kryptonLabel13 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.lbDocMode = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
			this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.panelSelectTemplate = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel7 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tbTemplateFile = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.btnBlobs = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnSelectTemplate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnNewTemplate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnEditTemplate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.panelName = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tbName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.panelGroup = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel6 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tbGroup = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.btnSelectGroup = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.label = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.BtnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
			this.kryptonPanel.SuspendLayout();
			this.flatTabControl.SuspendLayout();
			this.tabPageMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pReportSettings)).BeginInit();
			this.pReportSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelDescr)).BeginInit();
			this.panelDescr.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelExtProp)).BeginInit();
			this.panelExtProp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelSelectTemplate)).BeginInit();
			this.panelSelectTemplate.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).BeginInit();
			this.kryptonPanel7.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelName)).BeginInit();
			this.panelName.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelGroup)).BeginInit();
			this.panelGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).BeginInit();
			this.kryptonPanel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
			this.kryptonPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// kryptonPanel
			// 
			this.kryptonPanel.Controls.Add(this.flatTabControl);
			this.kryptonPanel.Controls.Add(this.kryptonPanel2);
			this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel.Name = "kryptonPanel";
			this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel.Size = new System.Drawing.Size(616, 416);
			this.kryptonPanel.TabIndex = 0;
			// 
			// flatTabControl
			// 
			this.flatTabControl.Controls.Add(this.tabPageMain);
			this.flatTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flatTabControl.HotTrack = true;
			this.flatTabControl.ItemSize = new System.Drawing.Size(77, 25);
			this.flatTabControl.Location = new System.Drawing.Point(0, 0);
			this.flatTabControl.Name = "flatTabControl";
			this.flatTabControl.SelectedIndex = 0;
			this.flatTabControl.Size = new System.Drawing.Size(616, 380);
			this.flatTabControl.TabIndex = 6;
			// 
			// tabPageMain
			// 
			this.tabPageMain.Controls.Add(this.pReportSettings);
			this.tabPageMain.Location = new System.Drawing.Point(4, 29);
			this.tabPageMain.Margin = new System.Windows.Forms.Padding(0);
			this.tabPageMain.Name = "tabPageMain";
			this.tabPageMain.Size = new System.Drawing.Size(608, 347);
			this.tabPageMain.TabIndex = 0;
			this.tabPageMain.Tag = false;
			this.tabPageMain.Text = "Основные свойства";
			this.tabPageMain.UseVisualStyleBackColor = true;
			// 
			// pReportSettings
			// 
			this.pReportSettings.Controls.Add(this.cbCreateArmTab);
			this.pReportSettings.Controls.Add(this.panelDescr);
			this.pReportSettings.Controls.Add(this.cbChooseObjects);
			this.pReportSettings.Controls.Add(this.panelExtProp);
			this.pReportSettings.Controls.Add(this.panelSelectTemplate);
			this.pReportSettings.Controls.Add(this.panelName);
			this.pReportSettings.Controls.Add(this.panelGroup);
			this.pReportSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pReportSettings.Location = new System.Drawing.Point(0, 0);
			this.pReportSettings.Name = "pReportSettings";
			this.pReportSettings.Padding = new System.Windows.Forms.Padding(10);
			this.pReportSettings.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.pReportSettings.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.pReportSettings.Size = new System.Drawing.Size(608, 347);
			this.pReportSettings.TabIndex = 5;
			// 
			// cbCreateArmTab
			// 
			this.cbCreateArmTab.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.cbCreateArmTab.Location = new System.Drawing.Point(291, 134);
			this.cbCreateArmTab.Name = "cbCreateArmTab";
			this.cbCreateArmTab.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbCreateArmTab.Size = new System.Drawing.Size(155, 20);
			this.cbCreateArmTab.TabIndex = 9;
			this.cbCreateArmTab.Text = "Создать вкладку в АРМ";
			this.cbCreateArmTab.Values.ExtraText = "";
			this.cbCreateArmTab.Values.Image = null;
			this.cbCreateArmTab.Values.Text = "Создать вкладку в АРМ";
			// 
			// panelDescr
			// 
			this.panelDescr.Controls.Add(this.tbInfo);
			this.panelDescr.Controls.Add(this.kryptonLabel3);
			this.panelDescr.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelDescr.Location = new System.Drawing.Point(10, 154);
			this.panelDescr.Margin = new System.Windows.Forms.Padding(0);
			this.panelDescr.Name = "panelDescr";
			this.panelDescr.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelDescr.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelDescr.Size = new System.Drawing.Size(588, 183);
			this.panelDescr.TabIndex = 7;
			// 
			// tbInfo
			// 
			this.tbInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbInfo.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.tbInfo.Location = new System.Drawing.Point(100, 0);
			this.tbInfo.Multiline = true;
			this.tbInfo.Name = "tbInfo";
			this.tbInfo.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.tbInfo.Size = new System.Drawing.Size(488, 183);
			this.tbInfo.TabIndex = 4;
			// 
			// kryptonLabel3
			// 
			this.kryptonLabel3.Dock = System.Windows.Forms.DockStyle.Left;
			this.kryptonLabel3.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel3.Location = new System.Drawing.Point(0, 0);
			this.kryptonLabel3.MinimumSize = new System.Drawing.Size(100, 0);
			this.kryptonLabel3.Name = "kryptonLabel3";
			this.kryptonLabel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel3.Size = new System.Drawing.Size(100, 183);
			this.kryptonLabel3.TabIndex = 1;
			this.kryptonLabel3.Text = "Описание";
			this.kryptonLabel3.Values.ExtraText = "";
			this.kryptonLabel3.Values.Image = null;
			this.kryptonLabel3.Values.Text = "Описание";
			// 
			// cbChooseObjects
			// 
			this.cbChooseObjects.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbChooseObjects.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.cbChooseObjects.Location = new System.Drawing.Point(10, 134);
			this.cbChooseObjects.Name = "cbChooseObjects";
			this.cbChooseObjects.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbChooseObjects.Size = new System.Drawing.Size(588, 20);
			this.cbChooseObjects.TabIndex = 1;
			this.cbChooseObjects.Text = "Выбирать точки учета при выполнении отчета";
			this.cbChooseObjects.Values.ExtraText = "";
			this.cbChooseObjects.Values.Image = null;
			this.cbChooseObjects.Values.Text = "Выбирать точки учета при выполнении отчета";
			// 
			// panelExtProp
			// 
			this.panelExtProp.Controls.Add(this.btReportOptions);
			this.panelExtProp.Controls.Add(this.nudPageNum);
			this.panelExtProp.Controls.Add(this.kryptonLabel13);
			this.panelExtProp.Controls.Add(this.lbDocMode);
			this.panelExtProp.Controls.Add(this.kryptonLabel4);
			this.panelExtProp.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelExtProp.Location = new System.Drawing.Point(10, 78);
			this.panelExtProp.Margin = new System.Windows.Forms.Padding(5);
			this.panelExtProp.Name = "panelExtProp";
			this.panelExtProp.Padding = new System.Windows.Forms.Padding(2);
			this.panelExtProp.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelExtProp.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelExtProp.Size = new System.Drawing.Size(588, 56);
			this.panelExtProp.TabIndex = 8;
			// 
			// btReportOptions
			// 
			this.btReportOptions.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btReportOptions.Location = new System.Drawing.Point(379, 27);
			this.btReportOptions.Name = "btReportOptions";
			this.btReportOptions.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btReportOptions.Size = new System.Drawing.Size(205, 24);
			this.btReportOptions.TabIndex = 14;
			this.btReportOptions.Text = "Доп. параметры (копирование)";
			this.btReportOptions.Values.ExtraText = "";
			this.btReportOptions.Values.Image = null;
			this.btReportOptions.Values.ImageStates.ImageCheckedNormal = null;
			this.btReportOptions.Values.ImageStates.ImageCheckedPressed = null;
			this.btReportOptions.Values.ImageStates.ImageCheckedTracking = null;
			this.btReportOptions.Values.Text = "Доп. параметры (копирование)";
			this.btReportOptions.Click += new System.EventHandler(this.btReportOptions_Click);
			// 
			// nudPageNum
			// 
			this.nudPageNum.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.nudPageNum.Location = new System.Drawing.Point(498, 5);
			this.nudPageNum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudPageNum.Name = "nudPageNum";
			this.nudPageNum.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.nudPageNum.Size = new System.Drawing.Size(86, 22);
			this.nudPageNum.TabIndex = 13;
			this.nudPageNum.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.NavigatorMini;
			this.nudPageNum.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// kryptonLabel13
			// 
			this.kryptonLabel13.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel13.Location = new System.Drawing.Point(374, 6);
			this.kryptonLabel13.Name = "kryptonLabel13";
			this.kryptonLabel13.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel13.Size = new System.Drawing.Size(129, 20);
			this.kryptonLabel13.TabIndex = 12;
			this.kryptonLabel13.Text = "Номер листа вывода";
			this.kryptonLabel13.Values.ExtraText = "";
			this.kryptonLabel13.Values.Image = null;
			this.kryptonLabel13.Values.Text = "Номер листа вывода";
			// 
			// lbDocMode
			// 
			this.lbDocMode.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.CheckButtonCluster;
			this.lbDocMode.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.CheckButtonCluster;
			this.lbDocMode.Dock = System.Windows.Forms.DockStyle.Left;
			this.lbDocMode.Items.AddRange(new object[] {
            "Создавать отчет в  новом файле",
            "Использовать существующий файл"});
			this.lbDocMode.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Alternate;
			this.lbDocMode.Location = new System.Drawing.Point(107, 2);
			this.lbDocMode.Name = "lbDocMode";
			this.lbDocMode.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lbDocMode.Size = new System.Drawing.Size(241, 52);
			this.lbDocMode.TabIndex = 11;
			// 
			// kryptonLabel4
			// 
			this.kryptonLabel4.Dock = System.Windows.Forms.DockStyle.Left;
			this.kryptonLabel4.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel4.Location = new System.Drawing.Point(2, 2);
			this.kryptonLabel4.MinimumSize = new System.Drawing.Size(105, 0);
			this.kryptonLabel4.Name = "kryptonLabel4";
			this.kryptonLabel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel4.Size = new System.Drawing.Size(105, 52);
			this.kryptonLabel4.TabIndex = 2;
			this.kryptonLabel4.Text = "Параметры\r\nшаблона";
			this.kryptonLabel4.Values.ExtraText = "";
			this.kryptonLabel4.Values.Image = null;
			this.kryptonLabel4.Values.Text = "Параметры\r\nшаблона";
			// 
			// panelSelectTemplate
			// 
			this.panelSelectTemplate.Controls.Add(this.kryptonPanel7);
			this.panelSelectTemplate.Controls.Add(this.kryptonLabel2);
			this.panelSelectTemplate.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSelectTemplate.Location = new System.Drawing.Point(10, 54);
			this.panelSelectTemplate.Margin = new System.Windows.Forms.Padding(100);
			this.panelSelectTemplate.Name = "panelSelectTemplate";
			this.panelSelectTemplate.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelSelectTemplate.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelSelectTemplate.Size = new System.Drawing.Size(588, 24);
			this.panelSelectTemplate.TabIndex = 6;
			// 
			// kryptonPanel7
			// 
			this.kryptonPanel7.Controls.Add(this.tbTemplateFile);
			this.kryptonPanel7.Controls.Add(this.btnBlobs);
			this.kryptonPanel7.Controls.Add(this.btnSelectTemplate);
			this.kryptonPanel7.Controls.Add(this.btnNewTemplate);
			this.kryptonPanel7.Controls.Add(this.btnEditTemplate);
			this.kryptonPanel7.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel7.Location = new System.Drawing.Point(110, 0);
			this.kryptonPanel7.Name = "kryptonPanel7";
			this.kryptonPanel7.Padding = new System.Windows.Forms.Padding(1);
			this.kryptonPanel7.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel7.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel7.Size = new System.Drawing.Size(478, 24);
			this.kryptonPanel7.TabIndex = 8;
			// 
			// tbTemplateFile
			// 
			this.tbTemplateFile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbTemplateFile.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.tbTemplateFile.Location = new System.Drawing.Point(1, 1);
			this.tbTemplateFile.Name = "tbTemplateFile";
			this.tbTemplateFile.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.tbTemplateFile.Size = new System.Drawing.Size(372, 20);
			this.tbTemplateFile.TabIndex = 99;
			// 
			// btnBlobs
			// 
			this.btnBlobs.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnBlobs.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnBlobs.Location = new System.Drawing.Point(373, 1);
			this.btnBlobs.Name = "btnBlobs";
			this.btnBlobs.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnBlobs.Size = new System.Drawing.Size(26, 22);
			this.btnBlobs.TabIndex = 102;
			this.btnBlobs.Values.ExtraText = "";
			this.btnBlobs.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnBlobs.Values.Image")));
			this.btnBlobs.Values.ImageStates.ImageCheckedNormal = null;
			this.btnBlobs.Values.ImageStates.ImageCheckedPressed = null;
			this.btnBlobs.Values.ImageStates.ImageCheckedTracking = null;
			this.btnBlobs.Values.Text = "";
			this.btnBlobs.Click += new System.EventHandler(this.btnBlobs_Click);
			// 
			// btnSelectTemplate
			// 
			this.btnSelectTemplate.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnSelectTemplate.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnSelectTemplate.Location = new System.Drawing.Point(399, 1);
			this.btnSelectTemplate.Name = "btnSelectTemplate";
			this.btnSelectTemplate.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnSelectTemplate.Size = new System.Drawing.Size(26, 22);
			this.btnSelectTemplate.TabIndex = 3;
			this.btnSelectTemplate.Values.ExtraText = "123456";
			this.btnSelectTemplate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectTemplate.Values.Image")));
			this.btnSelectTemplate.Values.ImageStates.ImageCheckedNormal = null;
			this.btnSelectTemplate.Values.ImageStates.ImageCheckedPressed = null;
			this.btnSelectTemplate.Values.ImageStates.ImageCheckedTracking = null;
			this.btnSelectTemplate.Values.Text = "";
			this.btnSelectTemplate.Click += new System.EventHandler(this.btnSelectTemplate_Click);
			// 
			// btnNewTemplate
			// 
			this.btnNewTemplate.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnNewTemplate.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnNewTemplate.Location = new System.Drawing.Point(425, 1);
			this.btnNewTemplate.Name = "btnNewTemplate";
			this.btnNewTemplate.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnNewTemplate.Size = new System.Drawing.Size(26, 22);
			this.btnNewTemplate.TabIndex = 101;
			this.btnNewTemplate.Values.ExtraText = "";
			this.btnNewTemplate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnNewTemplate.Values.Image")));
			this.btnNewTemplate.Values.ImageStates.ImageCheckedNormal = null;
			this.btnNewTemplate.Values.ImageStates.ImageCheckedPressed = null;
			this.btnNewTemplate.Values.ImageStates.ImageCheckedTracking = null;
			this.btnNewTemplate.Values.Text = "";
			this.btnNewTemplate.Click += new System.EventHandler(this.btnNewTemplate_Click);
			// 
			// btnEditTemplate
			// 
			this.btnEditTemplate.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnEditTemplate.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnEditTemplate.Location = new System.Drawing.Point(451, 1);
			this.btnEditTemplate.Name = "btnEditTemplate";
			this.btnEditTemplate.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnEditTemplate.Size = new System.Drawing.Size(26, 22);
			this.btnEditTemplate.TabIndex = 100;
			this.btnEditTemplate.Values.ExtraText = "";
			this.btnEditTemplate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnEditTemplate.Values.Image")));
			this.btnEditTemplate.Values.ImageStates.ImageCheckedNormal = null;
			this.btnEditTemplate.Values.ImageStates.ImageCheckedPressed = null;
			this.btnEditTemplate.Values.ImageStates.ImageCheckedTracking = null;
			this.btnEditTemplate.Values.Text = "";
			this.btnEditTemplate.Click += new System.EventHandler(this.btnEditTemplate_Click);
			// 
			// kryptonLabel2
			// 
			this.kryptonLabel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.kryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel2.Location = new System.Drawing.Point(0, 0);
			this.kryptonLabel2.MinimumSize = new System.Drawing.Size(110, 0);
			this.kryptonLabel2.Name = "kryptonLabel2";
			this.kryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel2.Size = new System.Drawing.Size(110, 24);
			this.kryptonLabel2.TabIndex = 1;
			this.kryptonLabel2.Text = "Путь к шаблону";
			this.kryptonLabel2.Values.ExtraText = "";
			this.kryptonLabel2.Values.Image = null;
			this.kryptonLabel2.Values.Text = "Путь к шаблону";
			// 
			// panelName
			// 
			this.panelName.Controls.Add(this.tbName);
			this.panelName.Controls.Add(this.kryptonLabel1);
			this.panelName.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelName.Location = new System.Drawing.Point(10, 32);
			this.panelName.Margin = new System.Windows.Forms.Padding(100);
			this.panelName.Name = "panelName";
			this.panelName.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelName.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelName.Size = new System.Drawing.Size(588, 22);
			this.panelName.TabIndex = 5;
			// 
			// tbName
			// 
			this.tbName.AcceptsReturn = true;
			this.tbName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbName.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.tbName.Location = new System.Drawing.Point(110, 0);
			this.tbName.Name = "tbName";
			this.tbName.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.tbName.Size = new System.Drawing.Size(478, 20);
			this.tbName.TabIndex = 2;
			this.tbName.TextChanged += new System.EventHandler(this.tbName_TextChanged);
			// 
			// kryptonLabel1
			// 
			this.kryptonLabel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel1.Location = new System.Drawing.Point(0, 0);
			this.kryptonLabel1.MinimumSize = new System.Drawing.Size(110, 0);
			this.kryptonLabel1.Name = "kryptonLabel1";
			this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel1.Size = new System.Drawing.Size(110, 22);
			this.kryptonLabel1.TabIndex = 1;
			this.kryptonLabel1.Text = "Название отчета  ";
			this.kryptonLabel1.Values.ExtraText = "";
			this.kryptonLabel1.Values.Image = null;
			this.kryptonLabel1.Values.Text = "Название отчета  ";
			// 
			// panelGroup
			// 
			this.panelGroup.Controls.Add(this.kryptonPanel6);
			this.panelGroup.Controls.Add(this.label);
			this.panelGroup.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelGroup.Location = new System.Drawing.Point(10, 10);
			this.panelGroup.Margin = new System.Windows.Forms.Padding(100);
			this.panelGroup.Name = "panelGroup";
			this.panelGroup.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelGroup.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelGroup.Size = new System.Drawing.Size(588, 22);
			this.panelGroup.TabIndex = 1;
			// 
			// kryptonPanel6
			// 
			this.kryptonPanel6.Controls.Add(this.tbGroup);
			this.kryptonPanel6.Controls.Add(this.btnSelectGroup);
			this.kryptonPanel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel6.Enabled = false;
			this.kryptonPanel6.Location = new System.Drawing.Point(110, 0);
			this.kryptonPanel6.Name = "kryptonPanel6";
			this.kryptonPanel6.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel6.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel6.Size = new System.Drawing.Size(478, 22);
			this.kryptonPanel6.TabIndex = 8;
			// 
			// tbGroup
			// 
			this.tbGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbGroup.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.tbGroup.Location = new System.Drawing.Point(0, 0);
			this.tbGroup.Name = "tbGroup";
			this.tbGroup.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.tbGroup.ReadOnly = true;
			this.tbGroup.Size = new System.Drawing.Size(452, 20);
			this.tbGroup.TabIndex = 99;
			this.tbGroup.Tag = "0";
			// 
			// btnSelectGroup
			// 
			this.btnSelectGroup.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnSelectGroup.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnSelectGroup.Location = new System.Drawing.Point(452, 0);
			this.btnSelectGroup.Name = "btnSelectGroup";
			this.btnSelectGroup.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnSelectGroup.Size = new System.Drawing.Size(26, 22);
			this.btnSelectGroup.TabIndex = 1;
			this.btnSelectGroup.Text = "...";
			this.btnSelectGroup.Values.ExtraText = "";
			this.btnSelectGroup.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectGroup.Values.Image")));
			this.btnSelectGroup.Values.ImageStates.ImageCheckedNormal = null;
			this.btnSelectGroup.Values.ImageStates.ImageCheckedPressed = null;
			this.btnSelectGroup.Values.ImageStates.ImageCheckedTracking = null;
			this.btnSelectGroup.Values.Text = "...";
			this.btnSelectGroup.Visible = false;
			this.btnSelectGroup.Click += new System.EventHandler(this.btnSelectGroup_Click);
			// 
			// label
			// 
			this.label.Dock = System.Windows.Forms.DockStyle.Left;
			this.label.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.label.Location = new System.Drawing.Point(0, 0);
			this.label.MinimumSize = new System.Drawing.Size(110, 0);
			this.label.Name = "label";
			this.label.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.label.Size = new System.Drawing.Size(110, 22);
			this.label.TabIndex = 1;
			this.label.Text = "Группа";
			this.label.Values.ExtraText = "";
			this.label.Values.Image = null;
			this.label.Values.Text = "Группа";
			// 
			// kryptonPanel2
			// 
			this.kryptonPanel2.Controls.Add(this.progressBar);
			this.kryptonPanel2.Controls.Add(this.BtnApply);
			this.kryptonPanel2.Controls.Add(this.btnClose);
			this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.kryptonPanel2.Location = new System.Drawing.Point(0, 380);
			this.kryptonPanel2.Name = "kryptonPanel2";
			this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel2.Size = new System.Drawing.Size(616, 36);
			this.kryptonPanel2.TabIndex = 4;
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar.Location = new System.Drawing.Point(5, 5);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(426, 26);
			this.progressBar.TabIndex = 2;
			this.progressBar.Visible = false;
			// 
			// BtnApply
			// 
			this.BtnApply.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.BtnApply.Dock = System.Windows.Forms.DockStyle.Right;
			this.BtnApply.Location = new System.Drawing.Point(431, 5);
			this.BtnApply.Name = "BtnApply";
			this.BtnApply.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.BtnApply.Size = new System.Drawing.Size(90, 26);
			this.BtnApply.TabIndex = 1;
			this.BtnApply.Text = "Применить";
			this.BtnApply.Values.ExtraText = "";
			this.BtnApply.Values.Image = null;
			this.BtnApply.Values.ImageStates.ImageCheckedNormal = null;
			this.BtnApply.Values.ImageStates.ImageCheckedPressed = null;
			this.BtnApply.Values.ImageStates.ImageCheckedTracking = null;
			this.BtnApply.Values.Text = "Применить";
			this.BtnApply.Click += new System.EventHandler(this.BtnApply_Click);
			// 
			// btnClose
			// 
			this.btnClose.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnClose.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnClose.Location = new System.Drawing.Point(521, 5);
			this.btnClose.Name = "btnClose";
			this.btnClose.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnClose.Size = new System.Drawing.Size(90, 26);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Закрыть";
			this.btnClose.Values.ExtraText = "";
			this.btnClose.Values.Image = null;
			this.btnClose.Values.ImageStates.ImageCheckedNormal = null;
			this.btnClose.Values.ImageStates.ImageCheckedPressed = null;
			this.btnClose.Values.ImageStates.ImageCheckedTracking = null;
			this.btnClose.Values.Text = "Закрыть";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Файлы MS Excel (*.xls)|*.xls|Файлы MS Excel 2007 (*.xlsx)|*.xlsx| Шаблоны OpenOff" +
    "ice (*.ots) | *.ots";
			this.openFileDialog.Title = "Выберите файл шаблона";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.CheckPathExists = false;
			this.saveFileDialog.Filter = "Файлы MS Excel (*.xls)|*.xls| Файлы MS Excel 2007 (*.xlsx) | *.xlsx | Шаблоны Open" +
    "Office (*.ots) | *.ots";
			this.saveFileDialog.Title = "Укажите название создаваемого файл шаблона";
			// 
			// ReportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(616, 416);
			this.Controls.Add(this.kryptonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.KeyPreview = true;
			this.Name = "ReportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Описание шаблона";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ReportEditor_KeyUp);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReportEditor_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
			this.kryptonPanel.ResumeLayout(false);
			this.flatTabControl.ResumeLayout(false);
			this.tabPageMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pReportSettings)).EndInit();
			this.pReportSettings.ResumeLayout(false);
			this.pReportSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelDescr)).EndInit();
			this.panelDescr.ResumeLayout(false);
			this.panelDescr.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelExtProp)).EndInit();
			this.panelExtProp.ResumeLayout(false);
			this.panelExtProp.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelSelectTemplate)).EndInit();
			this.panelSelectTemplate.ResumeLayout(false);
			this.panelSelectTemplate.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).EndInit();
			this.kryptonPanel7.ResumeLayout(false);
			this.kryptonPanel7.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelName)).EndInit();
			this.panelName.ResumeLayout(false);
			this.panelName.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelGroup)).EndInit();
			this.panelGroup.ResumeLayout(false);
			this.panelGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).EndInit();
			this.kryptonPanel6.ResumeLayout(false);
			this.kryptonPanel6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
			this.kryptonPanel2.ResumeLayout(false);
			this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pReportSettings;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelDescr;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbInfo;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelExtProp;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPageNum;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel13;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lbDocMode;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelSelectTemplate;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel7;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbTemplateFile;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectTemplate;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelName;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelGroup;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel6;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbGroup;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectGroup;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel label;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtnApply;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnNewTemplate;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnEditTemplate;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnBlobs;
        private System.Windows.Forms.ProgressBar progressBar;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btReportOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbChooseObjects;
        private System.Windows.Forms.TabControl flatTabControl;
        private System.Windows.Forms.TabPage tabPageMain;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCreateArmTab;
    }
}
