namespace ARM
{
    partial class OptionsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonGroup1 = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbZoneGroup = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel14 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel13 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnPlay = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            this.btnDefaultSoundFile = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSelectSoundFile = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.tbSoundFile = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbUseSignalLimit = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbUseSignal = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbtnColorMaximum = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.kryptonLabel12 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbtnColorLimit1 = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.kryptonLabel11 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonBorderEdge2 = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
            this.cbUseLastUpdate = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbtnState0Color = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tbSelectedWidth = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbtnSelectedColor = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbAlpha = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbtnSwitch = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.cbtnFider = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.cbtnMeter = new ComponentFactory.Krypton.Toolkit.KryptonColorButton();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonBorderEdge1 = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
            this.btnDatasFont = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.tbRefreshPeriod = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnCleanCache = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbCache = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.openWawDialog = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroup1.Panel)).BeginInit();
            this.kryptonGroup1.Panel.SuspendLayout();
            this.kryptonGroup1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbZoneGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAlpha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.kryptonPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.kryptonGroup1);
            this.kryptonPanel.Controls.Add(this.kryptonPanel3);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel.Size = new System.Drawing.Size(297, 579);
            this.kryptonPanel.TabIndex = 0;
            // 
            // kryptonGroup1
            // 
            this.kryptonGroup1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonGroup1.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonGroup1.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.kryptonGroup1.Location = new System.Drawing.Point(0, 0);
            this.kryptonGroup1.Name = "kryptonGroup1";
            this.kryptonGroup1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // 
            // kryptonGroup1.Panel
            // 
            this.kryptonGroup1.Panel.Controls.Add(this.kryptonPanel2);
            this.kryptonGroup1.Size = new System.Drawing.Size(297, 543);
            this.kryptonGroup1.TabIndex = 4;
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.cbZoneGroup);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel14);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel13);
            this.kryptonPanel2.Controls.Add(this.btnPlay);
            this.kryptonPanel2.Controls.Add(this.btnDefaultSoundFile);
            this.kryptonPanel2.Controls.Add(this.btnSelectSoundFile);
            this.kryptonPanel2.Controls.Add(this.tbSoundFile);
            this.kryptonPanel2.Controls.Add(this.cbUseSignalLimit);
            this.kryptonPanel2.Controls.Add(this.cbUseSignal);
            this.kryptonPanel2.Controls.Add(this.cbtnColorMaximum);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel12);
            this.kryptonPanel2.Controls.Add(this.cbtnColorLimit1);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel11);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel10);
            this.kryptonPanel2.Controls.Add(this.kryptonBorderEdge2);
            this.kryptonPanel2.Controls.Add(this.cbUseLastUpdate);
            this.kryptonPanel2.Controls.Add(this.cbtnState0Color);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel9);
            this.kryptonPanel2.Controls.Add(this.tbSelectedWidth);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel8);
            this.kryptonPanel2.Controls.Add(this.cbtnSelectedColor);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel7);
            this.kryptonPanel2.Controls.Add(this.cbAlpha);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel6);
            this.kryptonPanel2.Controls.Add(this.cbtnSwitch);
            this.kryptonPanel2.Controls.Add(this.cbtnFider);
            this.kryptonPanel2.Controls.Add(this.cbtnMeter);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel5);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel4);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel3);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel2);
            this.kryptonPanel2.Controls.Add(this.kryptonBorderEdge1);
            this.kryptonPanel2.Controls.Add(this.btnDatasFont);
            this.kryptonPanel2.Controls.Add(this.tbRefreshPeriod);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel2.Controls.Add(this.btnCleanCache);
            this.kryptonPanel2.Controls.Add(this.cbCache);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel2.Size = new System.Drawing.Size(295, 541);
            this.kryptonPanel2.StateNormal.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TopMiddle;
            this.kryptonPanel2.TabIndex = 1;
            // 
            // cbZoneGroup
            // 
            this.cbZoneGroup.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.cbZoneGroup.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.cbZoneGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbZoneGroup.DropDownWidth = 198;
            this.cbZoneGroup.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbZoneGroup.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbZoneGroup.Location = new System.Drawing.Point(84, 90);
            this.cbZoneGroup.Name = "cbZoneGroup";
            this.cbZoneGroup.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbZoneGroup.Size = new System.Drawing.Size(198, 21);
            this.cbZoneGroup.TabIndex = 42;
            this.cbZoneGroup.SelectionChangeCommitted += new System.EventHandler(this.cbZoneGroup_SelectionChangeCommitted);
            // 
            // kryptonLabel14
            // 
            this.kryptonLabel14.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel14.Location = new System.Drawing.Point(13, 91);
            this.kryptonLabel14.Name = "kryptonLabel14";
            this.kryptonLabel14.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel14.Size = new System.Drawing.Size(65, 20);
            this.kryptonLabel14.TabIndex = 41;
            this.kryptonLabel14.Text = "Тип суток";
            this.kryptonLabel14.Values.ExtraText = "";
            this.kryptonLabel14.Values.Image = null;
            this.kryptonLabel14.Values.Text = "Тип суток";
            // 
            // kryptonLabel13
            // 
            this.kryptonLabel13.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.ToolTip;
            this.kryptonLabel13.Location = new System.Drawing.Point(14, 164);
            this.kryptonLabel13.Name = "kryptonLabel13";
            this.kryptonLabel13.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel13.Size = new System.Drawing.Size(278, 38);
            this.kryptonLabel13.TabIndex = 40;
            this.kryptonLabel13.Text = "Для отключения сигнализации нужно кликнуть \r\nна елементе с превышением лимита";
            this.kryptonLabel13.Values.ExtraText = "";
            this.kryptonLabel13.Values.Image = null;
            this.kryptonLabel13.Values.Text = "Для отключения сигнализации нужно кликнуть \r\nна елементе с превышением лимита";
            // 
            // btnPlay
            // 
            this.btnPlay.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnPlay.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnPlay.Location = new System.Drawing.Point(256, 204);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnPlay.Size = new System.Drawing.Size(27, 24);
            this.btnPlay.TabIndex = 39;
            this.btnPlay.Text = ">";
            this.btnPlay.Values.ExtraText = "";
            this.btnPlay.Values.Image = null;
            this.btnPlay.Values.Text = ">";
            this.btnPlay.CheckedChanged += new System.EventHandler(this.btnPlay_CheckedChanged);
            // 
            // btnDefaultSoundFile
            // 
            this.btnDefaultSoundFile.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnDefaultSoundFile.Location = new System.Drawing.Point(230, 204);
            this.btnDefaultSoundFile.Name = "btnDefaultSoundFile";
            this.btnDefaultSoundFile.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnDefaultSoundFile.Size = new System.Drawing.Size(27, 24);
            this.btnDefaultSoundFile.TabIndex = 38;
            this.btnDefaultSoundFile.Text = "X";
            this.btnDefaultSoundFile.Values.ExtraText = "";
            this.btnDefaultSoundFile.Values.Image = null;
            this.btnDefaultSoundFile.Values.ImageStates.ImageCheckedNormal = null;
            this.btnDefaultSoundFile.Values.ImageStates.ImageCheckedPressed = null;
            this.btnDefaultSoundFile.Values.ImageStates.ImageCheckedTracking = null;
            this.btnDefaultSoundFile.Values.Text = "X";
            this.btnDefaultSoundFile.Click += new System.EventHandler(this.btnDefaultSoundFile_Click);
            // 
            // btnSelectSoundFile
            // 
            this.btnSelectSoundFile.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnSelectSoundFile.Location = new System.Drawing.Point(204, 204);
            this.btnSelectSoundFile.Name = "btnSelectSoundFile";
            this.btnSelectSoundFile.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnSelectSoundFile.Size = new System.Drawing.Size(27, 24);
            this.btnSelectSoundFile.TabIndex = 37;
            this.btnSelectSoundFile.Text = "...";
            this.btnSelectSoundFile.Values.ExtraText = "";
            this.btnSelectSoundFile.Values.Image = null;
            this.btnSelectSoundFile.Values.ImageStates.ImageCheckedNormal = null;
            this.btnSelectSoundFile.Values.ImageStates.ImageCheckedPressed = null;
            this.btnSelectSoundFile.Values.ImageStates.ImageCheckedTracking = null;
            this.btnSelectSoundFile.Values.Text = "...";
            this.btnSelectSoundFile.Click += new System.EventHandler(this.btnSelectSoundFile_Click);
            // 
            // tbSoundFile
            // 
            this.tbSoundFile.Enabled = false;
            this.tbSoundFile.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.tbSoundFile.Location = new System.Drawing.Point(16, 206);
            this.tbSoundFile.Name = "tbSoundFile";
            this.tbSoundFile.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.tbSoundFile.Size = new System.Drawing.Size(190, 20);
            this.tbSoundFile.TabIndex = 36;
            this.tbSoundFile.Text = "Тревога (по умолчанию)";
            // 
            // cbUseSignalLimit
            // 
            this.cbUseSignalLimit.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbUseSignalLimit.Location = new System.Drawing.Point(13, 144);
            this.cbUseSignalLimit.Name = "cbUseSignalLimit";
            this.cbUseSignalLimit.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbUseSignalLimit.Size = new System.Drawing.Size(260, 20);
            this.cbUseSignalLimit.TabIndex = 35;
            this.cbUseSignalLimit.Text = "Сигнал при превышении первого лимита";
            this.cbUseSignalLimit.Values.ExtraText = "";
            this.cbUseSignalLimit.Values.Image = null;
            this.cbUseSignalLimit.Values.Text = "Сигнал при превышении первого лимита";
            this.cbUseSignalLimit.CheckedChanged += new System.EventHandler(this.cbUseSignalLimit_CheckedChanged);
            // 
            // cbUseSignal
            // 
            this.cbUseSignal.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbUseSignal.Location = new System.Drawing.Point(13, 119);
            this.cbUseSignal.Name = "cbUseSignal";
            this.cbUseSignal.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbUseSignal.Size = new System.Drawing.Size(200, 20);
            this.cbUseSignal.TabIndex = 34;
            this.cbUseSignal.Text = "Сигнал при обновлении схемы";
            this.cbUseSignal.Values.ExtraText = "";
            this.cbUseSignal.Values.Image = null;
            this.cbUseSignal.Values.Text = "Сигнал при обновлении схемы";
            this.cbUseSignal.CheckedChanged += new System.EventHandler(this.cbUseSignal_CheckedChanged);
            // 
            // cbtnColorMaximum
            // 
            this.cbtnColorMaximum.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnColorMaximum.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnColorMaximum.Location = new System.Drawing.Point(240, 497);
            this.cbtnColorMaximum.Name = "cbtnColorMaximum";
            this.cbtnColorMaximum.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnColorMaximum.Size = new System.Drawing.Size(46, 23);
            this.cbtnColorMaximum.Splitter = false;
            this.cbtnColorMaximum.Strings.MoreColors = "&Еще цвета...";
            this.cbtnColorMaximum.Strings.NoColor = "&Прозрачный";
            this.cbtnColorMaximum.Strings.RecentColors = "Последние цвета";
            this.cbtnColorMaximum.Strings.StandardColors = "Стандартные цвета";
            this.cbtnColorMaximum.Strings.ThemeColors = "Цвета";
            this.cbtnColorMaximum.TabIndex = 33;
            this.cbtnColorMaximum.Values.ExtraText = "";
            this.cbtnColorMaximum.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnColorMaximum.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnColorMaximum.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnColorMaximum.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnColorMaximum.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnColorMaximum.Values.Text = "";
            this.cbtnColorMaximum.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnColorMaximum_SelectedColorChanged);
            // 
            // kryptonLabel12
            // 
            this.kryptonLabel12.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel12.Location = new System.Drawing.Point(13, 501);
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel12.Size = new System.Drawing.Size(207, 20);
            this.kryptonLabel12.TabIndex = 32;
            this.kryptonLabel12.Text = "Цвет при превышении максимума";
            this.kryptonLabel12.Values.ExtraText = "";
            this.kryptonLabel12.Values.Image = null;
            this.kryptonLabel12.Values.Text = "Цвет при превышении максимума";
            // 
            // cbtnColorLimit1
            // 
            this.cbtnColorLimit1.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnColorLimit1.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnColorLimit1.Location = new System.Drawing.Point(239, 472);
            this.cbtnColorLimit1.Name = "cbtnColorLimit1";
            this.cbtnColorLimit1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnColorLimit1.Size = new System.Drawing.Size(46, 23);
            this.cbtnColorLimit1.Splitter = false;
            this.cbtnColorLimit1.Strings.MoreColors = "&Еще цвета...";
            this.cbtnColorLimit1.Strings.NoColor = "&Прозрачный";
            this.cbtnColorLimit1.Strings.RecentColors = "Последние цвета";
            this.cbtnColorLimit1.Strings.StandardColors = "Стандартные цвета";
            this.cbtnColorLimit1.Strings.ThemeColors = "Цвета";
            this.cbtnColorLimit1.TabIndex = 31;
            this.cbtnColorLimit1.Values.ExtraText = "";
            this.cbtnColorLimit1.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnColorLimit1.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnColorLimit1.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnColorLimit1.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnColorLimit1.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnColorLimit1.Values.Text = "";
            this.cbtnColorLimit1.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnColorLimit1_SelectedColorChanged);
            // 
            // kryptonLabel11
            // 
            this.kryptonLabel11.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel11.Location = new System.Drawing.Point(12, 476);
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel11.Size = new System.Drawing.Size(234, 20);
            this.kryptonLabel11.TabIndex = 30;
            this.kryptonLabel11.Text = "Цвет при превышении первого лимита";
            this.kryptonLabel11.Values.ExtraText = "";
            this.kryptonLabel11.Values.Image = null;
            this.kryptonLabel11.Values.Text = "Цвет при превышении первого лимита";
            // 
            // kryptonLabel10
            // 
            this.kryptonLabel10.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel10.Location = new System.Drawing.Point(13, 429);
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel10.Size = new System.Drawing.Size(96, 16);
            this.kryptonLabel10.StateNormal.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.kryptonLabel10.TabIndex = 29;
            this.kryptonLabel10.Text = "Цвет состояний";
            this.kryptonLabel10.Values.ExtraText = "";
            this.kryptonLabel10.Values.Image = null;
            this.kryptonLabel10.Values.Text = "Цвет состояний";
            // 
            // kryptonBorderEdge2
            // 
            this.kryptonBorderEdge2.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.kryptonBorderEdge2.Location = new System.Drawing.Point(13, 422);
            this.kryptonBorderEdge2.Name = "kryptonBorderEdge2";
            this.kryptonBorderEdge2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonBorderEdge2.Size = new System.Drawing.Size(271, 1);
            this.kryptonBorderEdge2.TabIndex = 28;
            this.kryptonBorderEdge2.Text = "kryptonBorderEdge2";
            // 
            // cbUseLastUpdate
            // 
            this.cbUseLastUpdate.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbUseLastUpdate.Location = new System.Drawing.Point(13, 65);
            this.cbUseLastUpdate.Name = "cbUseLastUpdate";
            this.cbUseLastUpdate.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbUseLastUpdate.Size = new System.Drawing.Size(231, 20);
            this.cbUseLastUpdate.TabIndex = 27;
            this.cbUseLastUpdate.Text = "Отображать дату обновления схемы";
            this.cbUseLastUpdate.Values.ExtraText = "";
            this.cbUseLastUpdate.Values.Image = null;
            this.cbUseLastUpdate.Values.Text = "Отображать дату обновления схемы";
            this.cbUseLastUpdate.CheckedChanged += new System.EventHandler(this.cbUseLastUpdate_CheckedChanged);
            // 
            // cbtnState0Color
            // 
            this.cbtnState0Color.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnState0Color.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnState0Color.Location = new System.Drawing.Point(240, 447);
            this.cbtnState0Color.Name = "cbtnState0Color";
            this.cbtnState0Color.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnState0Color.Size = new System.Drawing.Size(46, 23);
            this.cbtnState0Color.Splitter = false;
            this.cbtnState0Color.Strings.MoreColors = "&Еще цвета...";
            this.cbtnState0Color.Strings.NoColor = "&Прозрачный";
            this.cbtnState0Color.Strings.RecentColors = "Последние цвета";
            this.cbtnState0Color.Strings.StandardColors = "Стандартные цвета";
            this.cbtnState0Color.Strings.ThemeColors = "Цвета";
            this.cbtnState0Color.TabIndex = 26;
            this.cbtnState0Color.Values.ExtraText = "";
            this.cbtnState0Color.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnState0Color.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnState0Color.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnState0Color.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnState0Color.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnState0Color.Values.Text = "";
            this.cbtnState0Color.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnState0Color_SelectedColorChanged);
            // 
            // kryptonLabel9
            // 
            this.kryptonLabel9.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel9.Location = new System.Drawing.Point(13, 451);
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel9.Size = new System.Drawing.Size(214, 20);
            this.kryptonLabel9.TabIndex = 25;
            this.kryptonLabel9.Text = "Цвет отключённого переключателя";
            this.kryptonLabel9.Values.ExtraText = "";
            this.kryptonLabel9.Values.Image = null;
            this.kryptonLabel9.Values.Text = "Цвет отключённого переключателя";
            // 
            // tbSelectedWidth
            // 
            this.tbSelectedWidth.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.tbSelectedWidth.Location = new System.Drawing.Point(245, 394);
            this.tbSelectedWidth.Name = "tbSelectedWidth";
            this.tbSelectedWidth.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.tbSelectedWidth.Size = new System.Drawing.Size(37, 20);
            this.tbSelectedWidth.TabIndex = 24;
            this.tbSelectedWidth.Text = "2";
            this.tbSelectedWidth.TextChanged += new System.EventHandler(this.tbSelectedWidth_TextChanged);
            // 
            // kryptonLabel8
            // 
            this.kryptonLabel8.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel8.Location = new System.Drawing.Point(11, 397);
            this.kryptonLabel8.Name = "kryptonLabel8";
            this.kryptonLabel8.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel8.Size = new System.Drawing.Size(123, 20);
            this.kryptonLabel8.TabIndex = 23;
            this.kryptonLabel8.Text = "Ширина выделения";
            this.kryptonLabel8.Values.ExtraText = "";
            this.kryptonLabel8.Values.Image = null;
            this.kryptonLabel8.Values.Text = "Ширина выделения";
            // 
            // cbtnSelectedColor
            // 
            this.cbtnSelectedColor.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnSelectedColor.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnSelectedColor.Location = new System.Drawing.Point(238, 368);
            this.cbtnSelectedColor.Name = "cbtnSelectedColor";
            this.cbtnSelectedColor.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnSelectedColor.Size = new System.Drawing.Size(46, 23);
            this.cbtnSelectedColor.Splitter = false;
            this.cbtnSelectedColor.Strings.MoreColors = "&Еще цвета...";
            this.cbtnSelectedColor.Strings.NoColor = "&Прозрачный";
            this.cbtnSelectedColor.Strings.RecentColors = "Последние цвета";
            this.cbtnSelectedColor.Strings.StandardColors = "Стандартные цвета";
            this.cbtnSelectedColor.Strings.ThemeColors = "Цвета";
            this.cbtnSelectedColor.TabIndex = 22;
            this.cbtnSelectedColor.Values.ExtraText = "";
            this.cbtnSelectedColor.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnSelectedColor.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnSelectedColor.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnSelectedColor.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnSelectedColor.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnSelectedColor.Values.Text = "";
            this.cbtnSelectedColor.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnSelectedColor_SelectedColorChanged);
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel7.Location = new System.Drawing.Point(11, 372);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel7.Size = new System.Drawing.Size(172, 20);
            this.kryptonLabel7.TabIndex = 21;
            this.kryptonLabel7.Text = "Цвет выделенного элемента";
            this.kryptonLabel7.Values.ExtraText = "";
            this.kryptonLabel7.Values.Image = null;
            this.kryptonLabel7.Values.Text = "Цвет выделенного элемента";
            // 
            // cbAlpha
            // 
            this.cbAlpha.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.cbAlpha.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.cbAlpha.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAlpha.DropDownWidth = 63;
            this.cbAlpha.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbAlpha.Items.AddRange(new object[] {
            "0",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "70",
            "80",
            "90",
            "100"});
            this.cbAlpha.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbAlpha.Location = new System.Drawing.Point(221, 344);
            this.cbAlpha.Name = "cbAlpha";
            this.cbAlpha.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbAlpha.Size = new System.Drawing.Size(63, 21);
            this.cbAlpha.TabIndex = 20;
            this.cbAlpha.SelectedIndexChanged += new System.EventHandler(this.cbAlpha_SelectedIndexChanged);
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel6.Location = new System.Drawing.Point(11, 347);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel6.Size = new System.Drawing.Size(222, 20);
            this.kryptonLabel6.TabIndex = 18;
            this.kryptonLabel6.Text = "Прозрачность элементов (проценты)";
            this.kryptonLabel6.Values.ExtraText = "";
            this.kryptonLabel6.Values.Image = null;
            this.kryptonLabel6.Values.Text = "Прозрачность элементов (проценты)";
            // 
            // cbtnSwitch
            // 
            this.cbtnSwitch.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnSwitch.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnSwitch.Location = new System.Drawing.Point(238, 318);
            this.cbtnSwitch.Name = "cbtnSwitch";
            this.cbtnSwitch.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnSwitch.Size = new System.Drawing.Size(46, 23);
            this.cbtnSwitch.Splitter = false;
            this.cbtnSwitch.Strings.MoreColors = "&Еще цвета...";
            this.cbtnSwitch.Strings.NoColor = "&Прозрачный";
            this.cbtnSwitch.Strings.RecentColors = "Последние цвета";
            this.cbtnSwitch.Strings.StandardColors = "Стандартные цвета";
            this.cbtnSwitch.Strings.ThemeColors = "Цвета";
            this.cbtnSwitch.TabIndex = 17;
            this.cbtnSwitch.Values.ExtraText = "";
            this.cbtnSwitch.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnSwitch.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnSwitch.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnSwitch.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnSwitch.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnSwitch.Values.Text = "";
            this.cbtnSwitch.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnSwitch_SelectedColorChanged);
            // 
            // cbtnFider
            // 
            this.cbtnFider.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnFider.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnFider.Location = new System.Drawing.Point(238, 293);
            this.cbtnFider.Name = "cbtnFider";
            this.cbtnFider.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnFider.Size = new System.Drawing.Size(46, 23);
            this.cbtnFider.Splitter = false;
            this.cbtnFider.Strings.MoreColors = "&Еще цвета...";
            this.cbtnFider.Strings.NoColor = "&Прозрачный";
            this.cbtnFider.Strings.RecentColors = "Последние цвета";
            this.cbtnFider.Strings.StandardColors = "Стандартные цвета";
            this.cbtnFider.Strings.ThemeColors = "Цвета";
            this.cbtnFider.TabIndex = 16;
            this.cbtnFider.Values.ExtraText = "";
            this.cbtnFider.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnFider.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnFider.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnFider.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnFider.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnFider.Values.Text = "";
            this.cbtnFider.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnFider_SelectedColorChanged);
            // 
            // cbtnMeter
            // 
            this.cbtnMeter.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.cbtnMeter.EmptyBorderColor = System.Drawing.Color.Empty;
            this.cbtnMeter.Location = new System.Drawing.Point(238, 268);
            this.cbtnMeter.Name = "cbtnMeter";
            this.cbtnMeter.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbtnMeter.Size = new System.Drawing.Size(46, 23);
            this.cbtnMeter.Splitter = false;
            this.cbtnMeter.Strings.MoreColors = "&Еще цвета...";
            this.cbtnMeter.Strings.NoColor = "&Прозрачный";
            this.cbtnMeter.Strings.RecentColors = "Последние цвета";
            this.cbtnMeter.Strings.StandardColors = "Стандартные цвета";
            this.cbtnMeter.Strings.ThemeColors = "Цвета";
            this.cbtnMeter.TabIndex = 15;
            this.cbtnMeter.Values.ExtraText = "";
            this.cbtnMeter.Values.Image = global::ARM.Properties.Resources.color_swatch;
            this.cbtnMeter.Values.ImageStates.ImageCheckedNormal = null;
            this.cbtnMeter.Values.ImageStates.ImageCheckedPressed = null;
            this.cbtnMeter.Values.ImageStates.ImageCheckedTracking = null;
            this.cbtnMeter.Values.ImageTransparentColor = System.Drawing.Color.White;
            this.cbtnMeter.Values.Text = "";
            this.cbtnMeter.SelectedColorChanged += new System.EventHandler<ComponentFactory.Krypton.Toolkit.ColorEventArgs>(this.cbtnMeter_SelectedColorChanged);
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel5.Location = new System.Drawing.Point(11, 297);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel5.Size = new System.Drawing.Size(163, 20);
            this.kryptonLabel5.TabIndex = 14;
            this.kryptonLabel5.Text = "Цвет отображения фидера";
            this.kryptonLabel5.Values.ExtraText = "";
            this.kryptonLabel5.Values.Image = null;
            this.kryptonLabel5.Values.Text = "Цвет отображения фидера";
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel4.Location = new System.Drawing.Point(11, 322);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel4.Size = new System.Drawing.Size(209, 20);
            this.kryptonLabel4.TabIndex = 13;
            this.kryptonLabel4.Text = "Цвет отображения переключателя";
            this.kryptonLabel4.Values.ExtraText = "";
            this.kryptonLabel4.Values.Image = null;
            this.kryptonLabel4.Values.Text = "Цвет отображения переключателя";
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel3.Location = new System.Drawing.Point(11, 272);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel3.Size = new System.Drawing.Size(172, 20);
            this.kryptonLabel3.TabIndex = 12;
            this.kryptonLabel3.Text = "Цвет отображения счетчика";
            this.kryptonLabel3.Values.ExtraText = "";
            this.kryptonLabel3.Values.Image = null;
            this.kryptonLabel3.Values.Text = "Цвет отображения счетчика";
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel2.Location = new System.Drawing.Point(11, 247);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel2.Size = new System.Drawing.Size(107, 20);
            this.kryptonLabel2.TabIndex = 11;
            this.kryptonLabel2.Text = "Шрифт надписей";
            this.kryptonLabel2.Values.ExtraText = "";
            this.kryptonLabel2.Values.Image = null;
            this.kryptonLabel2.Values.Text = "Шрифт надписей";
            // 
            // kryptonBorderEdge1
            // 
            this.kryptonBorderEdge1.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.kryptonBorderEdge1.Location = new System.Drawing.Point(11, 234);
            this.kryptonBorderEdge1.Name = "kryptonBorderEdge1";
            this.kryptonBorderEdge1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonBorderEdge1.Size = new System.Drawing.Size(271, 1);
            this.kryptonBorderEdge1.TabIndex = 10;
            this.kryptonBorderEdge1.Text = "kryptonBorderEdge1";
            // 
            // btnDatasFont
            // 
            this.btnDatasFont.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnDatasFont.Location = new System.Drawing.Point(124, 241);
            this.btnDatasFont.Name = "btnDatasFont";
            this.btnDatasFont.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnDatasFont.Size = new System.Drawing.Size(160, 25);
            this.btnDatasFont.TabIndex = 9;
            this.btnDatasFont.Values.ExtraText = "";
            this.btnDatasFont.Values.Image = null;
            this.btnDatasFont.Values.ImageStates.ImageCheckedNormal = null;
            this.btnDatasFont.Values.ImageStates.ImageCheckedPressed = null;
            this.btnDatasFont.Values.ImageStates.ImageCheckedTracking = null;
            this.btnDatasFont.Values.Text = "";
            this.btnDatasFont.Click += new System.EventHandler(this.btnDatasFont_Click);
            // 
            // tbRefreshPeriod
            // 
            this.tbRefreshPeriod.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.tbRefreshPeriod.Location = new System.Drawing.Point(247, 40);
            this.tbRefreshPeriod.Name = "tbRefreshPeriod";
            this.tbRefreshPeriod.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.tbRefreshPeriod.Size = new System.Drawing.Size(37, 20);
            this.tbRefreshPeriod.TabIndex = 8;
            this.tbRefreshPeriod.Text = "5";
            this.tbRefreshPeriod.TextChanged += new System.EventHandler(this.tbRefreshPeriod_TextChanged);
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(11, 40);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel1.Size = new System.Drawing.Size(219, 20);
            this.kryptonLabel1.TabIndex = 7;
            this.kryptonLabel1.Text = "Частота обновления дерева (секунд)";
            this.kryptonLabel1.Values.ExtraText = "";
            this.kryptonLabel1.Values.Image = null;
            this.kryptonLabel1.Values.Text = "Частота обновления дерева (секунд)";
            // 
            // btnCleanCache
            // 
            this.btnCleanCache.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnCleanCache.Location = new System.Drawing.Point(190, 11);
            this.btnCleanCache.Name = "btnCleanCache";
            this.btnCleanCache.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnCleanCache.Size = new System.Drawing.Size(94, 24);
            this.btnCleanCache.TabIndex = 6;
            this.btnCleanCache.Text = "Очистить кэш";
            this.btnCleanCache.Values.ExtraText = "";
            this.btnCleanCache.Values.Image = null;
            this.btnCleanCache.Values.ImageStates.ImageCheckedNormal = null;
            this.btnCleanCache.Values.ImageStates.ImageCheckedPressed = null;
            this.btnCleanCache.Values.ImageStates.ImageCheckedTracking = null;
            this.btnCleanCache.Values.Text = "Очистить кэш";
            this.btnCleanCache.Click += new System.EventHandler(this.kryptonButton2_Click);
            // 
            // cbCache
            // 
            this.cbCache.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbCache.Location = new System.Drawing.Point(13, 15);
            this.cbCache.Name = "cbCache";
            this.cbCache.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbCache.Size = new System.Drawing.Size(172, 20);
            this.cbCache.TabIndex = 5;
            this.cbCache.Text = "Кэшировать изображения";
            this.cbCache.Values.ExtraText = "";
            this.cbCache.Values.Image = null;
            this.cbCache.Values.Text = "Кэшировать изображения";
            this.cbCache.CheckedChanged += new System.EventHandler(this.cbCache_CheckedChanged);
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.Controls.Add(this.btnOk);
            this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel3.Location = new System.Drawing.Point(0, 543);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel3.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel3.Size = new System.Drawing.Size(297, 36);
            this.kryptonPanel3.TabIndex = 2;
            // 
            // btnOk
            // 
            this.btnOk.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnOk.Location = new System.Drawing.Point(190, 5);
            this.btnOk.Name = "btnOk";
            this.btnOk.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnOk.Size = new System.Drawing.Size(102, 26);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "ОК";
            this.btnOk.Values.ExtraText = "";
            this.btnOk.Values.Image = null;
            this.btnOk.Values.ImageStates.ImageCheckedNormal = null;
            this.btnOk.Values.ImageStates.ImageCheckedPressed = null;
            this.btnOk.Values.ImageStates.ImageCheckedTracking = null;
            this.btnOk.Values.Text = "ОК";
            // 
            // openWawDialog
            // 
            this.openWawDialog.Filter = "WAV-файл|*.wav";
            this.openWawDialog.Title = "Выберите аудиофайл для воспроизведения";
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(297, 579);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OptionsForm";
            this.Text = "Настройки";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OptionsForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroup1.Panel)).EndInit();
            this.kryptonGroup1.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroup1)).EndInit();
            this.kryptonGroup1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbZoneGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAlpha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.kryptonPanel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonGroup kryptonGroup1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCache;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOk;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbRefreshPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCleanCache;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnDatasFont;
        private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge kryptonBorderEdge1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnMeter;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnSwitch;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnFider;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbAlpha;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnSelectedColor;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbSelectedWidth;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel8;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnState0Color;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel9;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbUseLastUpdate;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel10;
        private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge kryptonBorderEdge2;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnColorLimit1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel11;
        private ComponentFactory.Krypton.Toolkit.KryptonColorButton cbtnColorMaximum;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel12;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbUseSignal;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbUseSignalLimit;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectSoundFile;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbSoundFile;
        private System.Windows.Forms.OpenFileDialog openWawDialog;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnDefaultSoundFile;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnPlay;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel13;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel14;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbZoneGroup;
    }
}
