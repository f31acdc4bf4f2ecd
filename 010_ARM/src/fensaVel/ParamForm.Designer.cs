namespace fensaVel
{
	partial class ParamForm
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
			this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel4 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonSplitContainer1 = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
			this.panelParams = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.panelElementList = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonNumericUpDown3 = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.kryptonNumericUpDown2 = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.kryptonNumericUpDown1 = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.kryptonComboBox1 = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonGroupBox1 = new System.Windows.Forms.GroupBox();
			this.useInsert = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.lbGroupDirect = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
			this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbGroupField = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.lGroupField = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.edDataRegion = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.edRegion = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.lbDirect = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
			this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbParam = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbParamGroup = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.panel100 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.panelObjects = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tvObjects = new System.Windows.Forms.TreeView();
			this.kryptonPanel7 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.btnDeSelectAll = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnSelectAll = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.BtnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
			this.kryptonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel4)).BeginInit();
			this.kryptonPanel4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel1)).BeginInit();
			this.kryptonSplitContainer1.Panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel2)).BeginInit();
			this.kryptonSplitContainer1.Panel2.SuspendLayout();
			this.kryptonSplitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelParams)).BeginInit();
			this.panelParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelElementList)).BeginInit();
			this.panelElementList.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonComboBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
			this.kryptonPanel3.SuspendLayout();
			this.kryptonGroupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbGroupField)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbParam)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbParamGroup)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panel100)).BeginInit();
			this.panel100.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelObjects)).BeginInit();
			this.panelObjects.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).BeginInit();
			this.kryptonPanel7.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
			this.kryptonPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// kryptonPanel
			// 
			this.kryptonPanel.Controls.Add(this.kryptonPanel4);
			this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel.Name = "kryptonPanel";
			this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel.Size = new System.Drawing.Size(844, 529);
			this.kryptonPanel.TabIndex = 0;
			// 
			// kryptonPanel4
			// 
			this.kryptonPanel4.Controls.Add(this.kryptonSplitContainer1);
			this.kryptonPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel4.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel4.Name = "kryptonPanel4";
			this.kryptonPanel4.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel4.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel4.Size = new System.Drawing.Size(844, 529);
			this.kryptonPanel4.TabIndex = 1;
			// 
			// kryptonSplitContainer1
			// 
			this.kryptonSplitContainer1.ContainerBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonSplitContainer1.Cursor = System.Windows.Forms.Cursors.Default;
			this.kryptonSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonSplitContainer1.Location = new System.Drawing.Point(5, 5);
			this.kryptonSplitContainer1.Name = "kryptonSplitContainer1";
			this.kryptonSplitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.kryptonSplitContainer1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			// 
			// kryptonSplitContainer1.Panel1
			// 
			this.kryptonSplitContainer1.Panel1.Controls.Add(this.panelParams);
			this.kryptonSplitContainer1.Panel1.Controls.Add(this.kryptonPanel3);
			this.kryptonSplitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonSplitContainer1.Panel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonSplitContainer1.Panel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			// 
			// kryptonSplitContainer1.Panel2
			// 
			this.kryptonSplitContainer1.Panel2.Controls.Add(this.panel100);
			this.kryptonSplitContainer1.Panel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonSplitContainer1.Panel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonSplitContainer1.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.LowProfile;
			this.kryptonSplitContainer1.Size = new System.Drawing.Size(834, 519);
			this.kryptonSplitContainer1.SplitterDistance = 355;
			this.kryptonSplitContainer1.TabIndex = 1;
			// 
			// panelParams
			// 
			this.panelParams.Controls.Add(this.panelElementList);
			this.panelParams.Controls.Add(this.kryptonLabel4);
			this.panelParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelParams.Location = new System.Drawing.Point(5, 142);
			this.panelParams.Name = "panelParams";
			this.panelParams.Padding = new System.Windows.Forms.Padding(5);
			this.panelParams.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelParams.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)74;
			this.panelParams.Size = new System.Drawing.Size(824, 208);
			this.panelParams.TabIndex = 19;
			// 
			// panelElementList
			// 
			this.panelElementList.AutoScroll = true;
			this.panelElementList.Controls.Add(this.kryptonNumericUpDown3);
			this.panelElementList.Controls.Add(this.kryptonNumericUpDown2);
			this.panelElementList.Controls.Add(this.kryptonNumericUpDown1);
			this.panelElementList.Controls.Add(this.kryptonComboBox1);
			this.panelElementList.Controls.Add(this.kryptonLabel10);
			this.panelElementList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelElementList.Location = new System.Drawing.Point(5, 25);
			this.panelElementList.Name = "panelElementList";
			this.panelElementList.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelElementList.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelElementList.Size = new System.Drawing.Size(814, 178);
			this.panelElementList.TabIndex = 2;
			// 
			// kryptonNumericUpDown3
			// 
			this.kryptonNumericUpDown3.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.kryptonNumericUpDown3.Location = new System.Drawing.Point(615, 5);
			this.kryptonNumericUpDown3.Name = "kryptonNumericUpDown3";
			this.kryptonNumericUpDown3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonNumericUpDown3.Size = new System.Drawing.Size(60, 22);
			this.kryptonNumericUpDown3.TabIndex = 4;
			this.kryptonNumericUpDown3.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			// 
			// kryptonNumericUpDown2
			// 
			this.kryptonNumericUpDown2.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.kryptonNumericUpDown2.Location = new System.Drawing.Point(515, 5);
			this.kryptonNumericUpDown2.Name = "kryptonNumericUpDown2";
			this.kryptonNumericUpDown2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonNumericUpDown2.Size = new System.Drawing.Size(60, 22);
			this.kryptonNumericUpDown2.TabIndex = 3;
			this.kryptonNumericUpDown2.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			// 
			// kryptonNumericUpDown1
			// 
			this.kryptonNumericUpDown1.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.kryptonNumericUpDown1.Location = new System.Drawing.Point(405, 5);
			this.kryptonNumericUpDown1.Name = "kryptonNumericUpDown1";
			this.kryptonNumericUpDown1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonNumericUpDown1.Size = new System.Drawing.Size(60, 22);
			this.kryptonNumericUpDown1.TabIndex = 2;
			this.kryptonNumericUpDown1.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			// 
			// kryptonComboBox1
			// 
			this.kryptonComboBox1.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.kryptonComboBox1.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.kryptonComboBox1.DropDownWidth = 135;
			this.kryptonComboBox1.FormattingEnabled = true;
			this.kryptonComboBox1.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.kryptonComboBox1.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.kryptonComboBox1.Location = new System.Drawing.Point(255, 5);
			this.kryptonComboBox1.Name = "kryptonComboBox1";
			this.kryptonComboBox1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonComboBox1.Size = new System.Drawing.Size(135, 21);
			this.kryptonComboBox1.TabIndex = 1;
			// 
			// kryptonLabel10
			// 
			this.kryptonLabel10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.kryptonLabel10.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel10.Location = new System.Drawing.Point(10, 5);
			this.kryptonLabel10.Name = "kryptonLabel10";
			this.kryptonLabel10.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel10.Size = new System.Drawing.Size(99, 20);
			this.kryptonLabel10.TabIndex = 0;
			this.kryptonLabel10.Text = "Начальная дата";
			this.kryptonLabel10.Values.ExtraText = "";
			this.kryptonLabel10.Values.Image = null;
			this.kryptonLabel10.Values.Text = "Начальная дата";
			// 
			// kryptonLabel4
			// 
			this.kryptonLabel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.kryptonLabel4.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel4.Location = new System.Drawing.Point(5, 5);
			this.kryptonLabel4.Name = "kryptonLabel4";
			this.kryptonLabel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel4.Size = new System.Drawing.Size(814, 20);
			this.kryptonLabel4.TabIndex = 1;
			this.kryptonLabel4.Text = "Элемент                                                             Вывод                                  Столбец                   Строка                  Сортировка";
			this.kryptonLabel4.Values.ExtraText = "";
			this.kryptonLabel4.Values.Image = null;
			this.kryptonLabel4.Values.Text = "Элемент                                                             Вывод                                  Столбец                   Строка                  Сортировка";
			// 
			// kryptonPanel3
			// 
			this.kryptonPanel3.Controls.Add(this.kryptonGroupBox1);
			this.kryptonPanel3.Controls.Add(this.kryptonLabel3);
			this.kryptonPanel3.Controls.Add(this.cbParam);
			this.kryptonPanel3.Controls.Add(this.kryptonLabel5);
			this.kryptonPanel3.Controls.Add(this.cbParamGroup);
			this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.kryptonPanel3.Location = new System.Drawing.Point(5, 5);
			this.kryptonPanel3.Name = "kryptonPanel3";
			this.kryptonPanel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel3.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel3.Size = new System.Drawing.Size(824, 137);
			this.kryptonPanel3.TabIndex = 20;
			// 
			// kryptonGroupBox1
			// 
			this.kryptonGroupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.kryptonGroupBox1.BackColor = System.Drawing.Color.Transparent;
			this.kryptonGroupBox1.Controls.Add(this.useInsert);
			this.kryptonGroupBox1.Controls.Add(this.lbGroupDirect);
			this.kryptonGroupBox1.Controls.Add(this.kryptonLabel9);
			this.kryptonGroupBox1.Controls.Add(this.cbGroupField);
			this.kryptonGroupBox1.Controls.Add(this.lGroupField);
			this.kryptonGroupBox1.Controls.Add(this.edDataRegion);
			this.kryptonGroupBox1.Controls.Add(this.kryptonLabel6);
			this.kryptonGroupBox1.Controls.Add(this.edRegion);
			this.kryptonGroupBox1.Controls.Add(this.kryptonLabel1);
			this.kryptonGroupBox1.Controls.Add(this.lbDirect);
			this.kryptonGroupBox1.Controls.Add(this.kryptonLabel8);
			this.kryptonGroupBox1.Location = new System.Drawing.Point(5, 32);
			this.kryptonGroupBox1.Name = "kryptonGroupBox1";
			this.kryptonGroupBox1.Size = new System.Drawing.Size(814, 102);
			this.kryptonGroupBox1.TabIndex = 43;
			this.kryptonGroupBox1.TabStop = false;
			this.kryptonGroupBox1.Text = "Общие настройки";
			// 
			// useInsert
			// 
			this.useInsert.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.useInsert.Location = new System.Drawing.Point(400, 71);
			this.useInsert.Name = "useInsert";
			this.useInsert.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.useInsert.Size = new System.Drawing.Size(289, 20);
			this.useInsert.TabIndex = 43;
			this.useInsert.Text = "Вставлять строки/столбцы при выводе данных";
			this.useInsert.Values.ExtraText = "";
			this.useInsert.Values.Image = null;
			this.useInsert.Values.Text = "Вставлять строки/столбцы при выводе данных";
			// 
			// lbGroupDirect
			// 
			this.lbGroupDirect.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlStandalone;
			this.lbGroupDirect.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.InputControlStandalone;
			this.lbGroupDirect.DisplayMember = "1";
			this.lbGroupDirect.HorizontalScrollbar = true;
			this.lbGroupDirect.Items.AddRange(new object[] {
			"Вертикально",
			"Горизонтально"});
			this.lbGroupDirect.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.lbGroupDirect.Location = new System.Drawing.Point(702, 17);
			this.lbGroupDirect.Name = "lbGroupDirect";
			this.lbGroupDirect.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lbGroupDirect.Size = new System.Drawing.Size(98, 48);
			this.lbGroupDirect.TabIndex = 42;
			// 
			// kryptonLabel9
			// 
			this.kryptonLabel9.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel9.Location = new System.Drawing.Point(594, 17);
			this.kryptonLabel9.Name = "kryptonLabel9";
			this.kryptonLabel9.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel9.Size = new System.Drawing.Size(105, 36);
			this.kryptonLabel9.TabIndex = 41;
			this.kryptonLabel9.Text = "Расположение\r\nмежду группами";
			this.kryptonLabel9.Values.ExtraText = "";
			this.kryptonLabel9.Values.Image = null;
			this.kryptonLabel9.Values.Text = "Расположение\r\nмежду группами";
			// 
			// cbGroupField
			// 
			this.cbGroupField.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.cbGroupField.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.cbGroupField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbGroupField.DropDownWidth = 239;
			this.cbGroupField.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.cbGroupField.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.cbGroupField.Location = new System.Drawing.Point(218, 45);
			this.cbGroupField.Name = "cbGroupField";
			this.cbGroupField.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbGroupField.Size = new System.Drawing.Size(172, 21);
			this.cbGroupField.TabIndex = 22;
			// 
			// lGroupField
			// 
			this.lGroupField.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lGroupField.Location = new System.Drawing.Point(6, 46);
			this.lGroupField.MinimumSize = new System.Drawing.Size(65, 0);
			this.lGroupField.Name = "lGroupField";
			this.lGroupField.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lGroupField.Size = new System.Drawing.Size(206, 20);
			this.lGroupField.TabIndex = 21;
			this.lGroupField.Text = "Элемент для разбивки по группам";
			this.lGroupField.Values.ExtraText = "";
			this.lGroupField.Values.Image = null;
			this.lGroupField.Values.Text = "Элемент для разбивки по группам";
			// 
			// edDataRegion
			//
			this.edDataRegion.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edDataRegion.Location = new System.Drawing.Point(290, 72);
			this.edDataRegion.Name = "edDataRegion";
			this.edDataRegion.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edDataRegion.Size = new System.Drawing.Size(100, 20);
			this.edDataRegion.TabIndex = 20;
			this.edDataRegion.Visible = false;
			// 
			// kryptonLabel6
			// 
			this.kryptonLabel6.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel6.Location = new System.Drawing.Point(6, 72);
			this.kryptonLabel6.MinimumSize = new System.Drawing.Size(65, 0);
			this.kryptonLabel6.Name = "kryptonLabel6";
			this.kryptonLabel6.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel6.Size = new System.Drawing.Size(263, 20);
			this.kryptonLabel6.TabIndex = 19;
			this.kryptonLabel6.Text = "Координаты вывода данных (например, B5 )";
			this.kryptonLabel6.Values.ExtraText = "";
			this.kryptonLabel6.Values.Image = null;
			this.kryptonLabel6.Values.Text = "Координаты вывода данных (например, B5 )";
			this.kryptonLabel6.Visible = false;
			// 
			// edRegion
			// 
			this.edRegion.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edRegion.Location = new System.Drawing.Point(290, 17);
			this.edRegion.Name = "edRegion";
			this.edRegion.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edRegion.Size = new System.Drawing.Size(100, 20);
			this.edRegion.TabIndex = 18;
			// 
			// kryptonLabel1
			// 
			this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel1.Location = new System.Drawing.Point(6, 17);
			this.kryptonLabel1.MinimumSize = new System.Drawing.Size(65, 0);
			this.kryptonLabel1.Name = "kryptonLabel1";
			this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel1.Size = new System.Drawing.Size(278, 20);
			this.kryptonLabel1.TabIndex = 17;
			this.kryptonLabel1.Text = "Координаты области вывода (например, B3:E5)";
			this.kryptonLabel1.Values.ExtraText = "";
			this.kryptonLabel1.Values.Image = null;
			this.kryptonLabel1.Values.Text = "Координаты области вывода (например, B3:E5)";
			// 
			// lbDirect
			// 
			this.lbDirect.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlStandalone;
			this.lbDirect.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.InputControlStandalone;
			this.lbDirect.DisplayMember = "1";
			this.lbDirect.HorizontalScrollbar = true;
			this.lbDirect.Items.AddRange(new object[] {
			"Вертикально",
			"Горизонтально"});
			this.lbDirect.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.lbDirect.Location = new System.Drawing.Point(490, 17);
			this.lbDirect.Name = "lbDirect";
			this.lbDirect.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lbDirect.Size = new System.Drawing.Size(98, 48);
			this.lbDirect.TabIndex = 16;
			// 
			// kryptonLabel8
			// 
			this.kryptonLabel8.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel8.Location = new System.Drawing.Point(396, 17);
			this.kryptonLabel8.Name = "kryptonLabel8";
			this.kryptonLabel8.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel8.Size = new System.Drawing.Size(94, 36);
			this.kryptonLabel8.TabIndex = 15;
			this.kryptonLabel8.Text = "Расположение\r\nданных";
			this.kryptonLabel8.Values.ExtraText = "";
			this.kryptonLabel8.Values.Image = null;
			this.kryptonLabel8.Values.Text = "Расположение\r\nданных";
			// 
			// kryptonLabel3
			// 
			this.kryptonLabel3.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel3.Location = new System.Drawing.Point(400, 11);
			this.kryptonLabel3.MinimumSize = new System.Drawing.Size(65, 0);
			this.kryptonLabel3.Name = "kryptonLabel3";
			this.kryptonLabel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel3.Size = new System.Drawing.Size(67, 20);
			this.kryptonLabel3.TabIndex = 42;
			this.kryptonLabel3.Text = "Параметр";
			this.kryptonLabel3.Values.ExtraText = "";
			this.kryptonLabel3.Values.Image = null;
			this.kryptonLabel3.Values.Text = "Параметр";
			// 
			// cbParam
			// 
			this.cbParam.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.cbParam.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.cbParam.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbParam.DropDownWidth = 239;
			this.cbParam.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.cbParam.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.cbParam.Location = new System.Drawing.Point(473, 10);
			this.cbParam.Name = "cbParam";
			this.cbParam.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbParam.Size = new System.Drawing.Size(254, 21);
			this.cbParam.TabIndex = 41;
			this.cbParam.SelectedIndexChanged += new System.EventHandler(this.cbParam_SelectedIndexChanged);
			// 
			// kryptonLabel5
			// 
			this.kryptonLabel5.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel5.Location = new System.Drawing.Point(12, 11);
			this.kryptonLabel5.MinimumSize = new System.Drawing.Size(65, 0);
			this.kryptonLabel5.Name = "kryptonLabel5";
			this.kryptonLabel5.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel5.Size = new System.Drawing.Size(122, 20);
			this.kryptonLabel5.TabIndex = 1;
			this.kryptonLabel5.Text = "Группа параметров";
			this.kryptonLabel5.Values.ExtraText = "";
			this.kryptonLabel5.Values.Image = null;
			this.kryptonLabel5.Values.Text = "Группа параметров";
			// 
			// cbParamGroup
			// 
			this.cbParamGroup.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.cbParamGroup.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.cbParamGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbParamGroup.DropDownWidth = 239;
			this.cbParamGroup.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.cbParamGroup.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.cbParamGroup.Location = new System.Drawing.Point(140, 10);
			this.cbParamGroup.Name = "cbParamGroup";
			this.cbParamGroup.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbParamGroup.Size = new System.Drawing.Size(254, 21);
			this.cbParamGroup.TabIndex = 0;
			this.cbParamGroup.SelectedIndexChanged += new System.EventHandler(this.cbParamGroup_SelectedIndexChanged);
			// 
			// panel100
			// 
			this.panel100.Controls.Add(this.panelObjects);
			this.panel100.Controls.Add(this.kryptonPanel7);
			this.panel100.Controls.Add(this.kryptonLabel2);
			this.panel100.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel100.Location = new System.Drawing.Point(0, 0);
			this.panel100.Margin = new System.Windows.Forms.Padding(0);
			this.panel100.Name = "panel100";
			this.panel100.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panel100.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)74;
			this.panel100.Size = new System.Drawing.Size(834, 159);
			this.panel100.TabIndex = 1;
			// 
			// panelObjects
			// 
			this.panelObjects.Controls.Add(this.tvObjects);
			this.panelObjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelObjects.Location = new System.Drawing.Point(0, 20);
			this.panelObjects.Name = "panelObjects";
			this.panelObjects.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panelObjects.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panelObjects.Size = new System.Drawing.Size(699, 139);
			this.panelObjects.TabIndex = 4;
			// 
			// tvObjects
			// 
			this.tvObjects.CheckBoxes = true;
			this.tvObjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvObjects.Location = new System.Drawing.Point(0, 0);
			this.tvObjects.Name = "tvObjects";
			this.tvObjects.Size = new System.Drawing.Size(699, 139);
			this.tvObjects.TabIndex = 11;
			// 
			// kryptonPanel7
			// 
			this.kryptonPanel7.Controls.Add(this.btnDeSelectAll);
			this.kryptonPanel7.Controls.Add(this.btnSelectAll);
			this.kryptonPanel7.Dock = System.Windows.Forms.DockStyle.Right;
			this.kryptonPanel7.Location = new System.Drawing.Point(699, 20);
			this.kryptonPanel7.Name = "kryptonPanel7";
			this.kryptonPanel7.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel7.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel7.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel7.Size = new System.Drawing.Size(135, 139);
			this.kryptonPanel7.TabIndex = 3;
			// 
			// btnDeSelectAll
			// 
			this.btnDeSelectAll.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnDeSelectAll.Dock = System.Windows.Forms.DockStyle.Top;
			this.btnDeSelectAll.Location = new System.Drawing.Point(5, 29);
			this.btnDeSelectAll.Name = "btnDeSelectAll";
			this.btnDeSelectAll.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnDeSelectAll.Size = new System.Drawing.Size(125, 24);
			this.btnDeSelectAll.TabIndex = 1;
			this.btnDeSelectAll.Text = "Снять выделение";
			this.btnDeSelectAll.Values.ExtraText = "";
			this.btnDeSelectAll.Values.Image = null;
			this.btnDeSelectAll.Values.ImageStates.ImageCheckedNormal = null;
			this.btnDeSelectAll.Values.ImageStates.ImageCheckedPressed = null;
			this.btnDeSelectAll.Values.ImageStates.ImageCheckedTracking = null;
			this.btnDeSelectAll.Values.Text = "Снять выделение";
			this.btnDeSelectAll.Click += new System.EventHandler(this.btnDeSelectAll_Click);
			// 
			// btnSelectAll
			// 
			this.btnSelectAll.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnSelectAll.Dock = System.Windows.Forms.DockStyle.Top;
			this.btnSelectAll.Location = new System.Drawing.Point(5, 5);
			this.btnSelectAll.Name = "btnSelectAll";
			this.btnSelectAll.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnSelectAll.Size = new System.Drawing.Size(125, 24);
			this.btnSelectAll.TabIndex = 0;
			this.btnSelectAll.Text = "Выделить все";
			this.btnSelectAll.Values.ExtraText = "";
			this.btnSelectAll.Values.Image = null;
			this.btnSelectAll.Values.ImageStates.ImageCheckedNormal = null;
			this.btnSelectAll.Values.ImageStates.ImageCheckedPressed = null;
			this.btnSelectAll.Values.ImageStates.ImageCheckedTracking = null;
			this.btnSelectAll.Values.Text = "Выделить все";
			this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
			// 
			// kryptonLabel2
			// 
			this.kryptonLabel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.kryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.kryptonLabel2.Location = new System.Drawing.Point(0, 0);
			this.kryptonLabel2.Name = "kryptonLabel2";
			this.kryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonLabel2.Size = new System.Drawing.Size(834, 20);
			this.kryptonLabel2.TabIndex = 1;
			this.kryptonLabel2.Text = "Список точек учета";
			this.kryptonLabel2.Values.ExtraText = "";
			this.kryptonLabel2.Values.Image = null;
			this.kryptonLabel2.Values.Text = "Список точек учета";
			// 
			// kryptonPanel2
			// 
			this.kryptonPanel2.Controls.Add(this.BtnApply);
			this.kryptonPanel2.Controls.Add(this.btnClose);
			this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.kryptonPanel2.Location = new System.Drawing.Point(0, 529);
			this.kryptonPanel2.Name = "kryptonPanel2";
			this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel2.Size = new System.Drawing.Size(844, 36);
			this.kryptonPanel2.TabIndex = 5;
			// 
			// BtnApply
			// 
			this.BtnApply.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.BtnApply.Dock = System.Windows.Forms.DockStyle.Right;
			this.BtnApply.Location = new System.Drawing.Point(659, 5);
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
			this.btnClose.Location = new System.Drawing.Point(749, 5);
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
			// ParamForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(844, 565);
			this.Controls.Add(this.kryptonPanel);
			this.Controls.Add(this.kryptonPanel2);
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(860, 38);
			this.Name = "ParamForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Параметр";
			this.Load += new System.EventHandler(this.ParamEditor_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ParamEditor_KeyUp);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ParamEditor_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
			this.kryptonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel4)).EndInit();
			this.kryptonPanel4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel1)).EndInit();
			this.kryptonSplitContainer1.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel2)).EndInit();
			this.kryptonSplitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1)).EndInit();
			this.kryptonSplitContainer1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panelParams)).EndInit();
			this.panelParams.ResumeLayout(false);
			this.panelParams.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelElementList)).EndInit();
			this.panelElementList.ResumeLayout(false);
			this.panelElementList.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonComboBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
			this.kryptonPanel3.ResumeLayout(false);
			this.kryptonPanel3.PerformLayout();
			this.kryptonGroupBox1.ResumeLayout(false);
			this.kryptonGroupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbGroupField)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbParam)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbParamGroup)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panel100)).EndInit();
			this.panel100.ResumeLayout(false);
			this.panel100.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelObjects)).EndInit();
			this.panelObjects.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).EndInit();
			this.kryptonPanel7.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
			this.kryptonPanel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		// FIELDS
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
		private ComponentFactory.Krypton.Toolkit.KryptonButton BtnApply;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel4;
		private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer kryptonSplitContainer1;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panel100;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panelParams;
		private ComponentFactory.Krypton.Toolkit.KryptonListBox lbDirect;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel8;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panelElementList;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel7;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btnDeSelectAll;

		private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectAll;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panelObjects;
		private System.Windows.Forms.TreeView tvObjects;
		
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbParamGroup;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbParam;
		private System.Windows.Forms.GroupBox kryptonGroupBox1;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox edRegion;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox edDataRegion;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbGroupField;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lGroupField;
		private ComponentFactory.Krypton.Toolkit.KryptonListBox lbGroupDirect;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel9;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox useInsert;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel10;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox kryptonComboBox1;
		private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown kryptonNumericUpDown1;
		private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown kryptonNumericUpDown3;
		private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown kryptonNumericUpDown2;
	}
}
