namespace ARM
{
	partial class ecReDirectMain
	{		
		private System.ComponentModel.IContainer components = null;
		
		#region Windows Forms Designer generated code
		
		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		
        /// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ecReDirectMain));
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbAutoRun = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btClearLog = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btStop = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btRun = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btExit = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.trayIco = new System.Windows.Forms.NotifyIcon(this.components);
            this.tc = new System.Windows.Forms.TabControl();
            this.tpControl = new System.Windows.Forms.TabPage();
            this.pnl = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edRSPortOut = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.cbTypePortOut = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbRSSpeedOut = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edIPPortOut = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel11 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel12 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edIPAddrOut = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edModemStrOut = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edRSPortIn = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.cbTypePortIn = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbRSSpeedIn = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edIPPortIn = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel13 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edIPAddrIn = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edModemStrIn = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel14 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tpLog = new System.Windows.Forms.TabPage();
            this.tbLog = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.tc.SuspendLayout();
            this.tpControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnl)).BeginInit();
            this.pnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypePortOut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbRSSpeedOut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypePortIn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbRSSpeedIn)).BeginInit();
            this.tpLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.cbAutoRun);
            this.kryptonPanel1.Controls.Add(this.btClearLog);
            this.kryptonPanel1.Controls.Add(this.btStop);
            this.kryptonPanel1.Controls.Add(this.btRun);
            this.kryptonPanel1.Controls.Add(this.btExit);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 464);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(758, 37);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // cbAutoRun
            // 
            this.cbAutoRun.Location = new System.Drawing.Point(357, 9);
            this.cbAutoRun.Name = "cbAutoRun";
            this.cbAutoRun.Size = new System.Drawing.Size(87, 20);
            this.cbAutoRun.TabIndex = 22;
            this.cbAutoRun.Values.Text = "Автозапуск";
            // 
            // btClearLog
            // 
            this.btClearLog.Location = new System.Drawing.Point(242, 6);
            this.btClearLog.Name = "btClearLog";
            this.btClearLog.Size = new System.Drawing.Size(109, 24);
            this.btClearLog.TabIndex = 21;
            this.btClearLog.Values.Text = "Очистить лог";
            this.btClearLog.Click += new System.EventHandler(this.btClearLog_Click);
            // 
            // btStop
            // 
            this.btStop.Enabled = false;
            this.btStop.Location = new System.Drawing.Point(127, 6);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(109, 24);
            this.btStop.TabIndex = 20;
            this.btStop.Values.Text = "Стоп";
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // btRun
            // 
            this.btRun.Location = new System.Drawing.Point(12, 6);
            this.btRun.Name = "btRun";
            this.btRun.Size = new System.Drawing.Size(109, 24);
            this.btRun.TabIndex = 18;
            this.btRun.Values.Text = "Пуск";
            this.btRun.Click += new System.EventHandler(this.btRun_Click);
            // 
            // btExit
            // 
            this.btExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btExit.Location = new System.Drawing.Point(637, 6);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(109, 24);
            this.btExit.TabIndex = 19;
            this.btExit.Values.Text = "Выход";
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            // 
            // trayIco
            // 
            this.trayIco.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIco.Icon")));
            this.trayIco.Visible = true;
            this.trayIco.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.trayIco_MouseDoubleClick);
            // 
            // tc
            // 
            this.tc.Controls.Add(this.tpControl);
            this.tc.Controls.Add(this.tpLog);
            this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tc.Location = new System.Drawing.Point(0, 0);
            this.tc.Name = "tc";
            this.tc.SelectedIndex = 0;
            this.tc.Size = new System.Drawing.Size(758, 464);
            this.tc.TabIndex = 2;
            // 
            // tpControl
            // 
            this.tpControl.Controls.Add(this.pnl);
            this.tpControl.Controls.Add(this.kryptonPanel2);
            this.tpControl.Location = new System.Drawing.Point(4, 22);
            this.tpControl.Name = "tpControl";
            this.tpControl.Padding = new System.Windows.Forms.Padding(3);
            this.tpControl.Size = new System.Drawing.Size(750, 438);
            this.tpControl.TabIndex = 0;
            this.tpControl.Text = "Конфигурация";
            this.tpControl.UseVisualStyleBackColor = true;
            // 
            // pnl
            // 
            this.pnl.Controls.Add(this.kryptonLabel1);
            this.pnl.Controls.Add(this.edRSPortOut);
            this.pnl.Controls.Add(this.cbTypePortOut);
            this.pnl.Controls.Add(this.kryptonLabel6);
            this.pnl.Controls.Add(this.cbRSSpeedOut);
            this.pnl.Controls.Add(this.kryptonLabel8);
            this.pnl.Controls.Add(this.edIPPortOut);
            this.pnl.Controls.Add(this.kryptonLabel9);
            this.pnl.Controls.Add(this.kryptonLabel11);
            this.pnl.Controls.Add(this.kryptonLabel12);
            this.pnl.Controls.Add(this.edIPAddrOut);
            this.pnl.Controls.Add(this.edModemStrOut);
            this.pnl.Controls.Add(this.kryptonLabel2);
            this.pnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl.Location = new System.Drawing.Point(3, 222);
            this.pnl.Name = "pnl";
            this.pnl.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.TreeViewAlternate;
            this.pnl.Size = new System.Drawing.Size(744, 213);
            this.pnl.TabIndex = 31;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(47, 11);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(339, 20);
            this.kryptonLabel1.TabIndex = 72;
            this.kryptonLabel1.Values.Text = "Параметры пассивного порта (подключен к устройствам)";
            // 
            // edRSPortOut
            // 
            this.edRSPortOut.Location = new System.Drawing.Point(202, 73);
            this.edRSPortOut.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.edRSPortOut.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.edRSPortOut.Name = "edRSPortOut";
            this.edRSPortOut.Size = new System.Drawing.Size(160, 22);
            this.edRSPortOut.TabIndex = 4;
            this.edRSPortOut.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbTypePortOut
            // 
            this.cbTypePortOut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypePortOut.DropDownWidth = 160;
            this.cbTypePortOut.Items.AddRange(new object[] {
            "RS",
            "Modem",
            "Ethernet"});
            this.cbTypePortOut.Location = new System.Drawing.Point(202, 45);
            this.cbTypePortOut.Name = "cbTypePortOut";
            this.cbTypePortOut.Size = new System.Drawing.Size(160, 21);
            this.cbTypePortOut.TabIndex = 3;
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.Location = new System.Drawing.Point(14, 104);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Size = new System.Drawing.Size(118, 20);
            this.kryptonLabel6.TabIndex = 71;
            this.kryptonLabel6.Values.Text = "Скорость RS-порта";
            // 
            // cbRSSpeedOut
            // 
            this.cbRSSpeedOut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRSSpeedOut.DropDownWidth = 160;
            this.cbRSSpeedOut.Items.AddRange(new object[] {
            "300",
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.cbRSSpeedOut.Location = new System.Drawing.Point(202, 100);
            this.cbRSSpeedOut.Name = "cbRSSpeedOut";
            this.cbRSSpeedOut.Size = new System.Drawing.Size(160, 21);
            this.cbRSSpeedOut.TabIndex = 5;
            // 
            // kryptonLabel8
            // 
            this.kryptonLabel8.Location = new System.Drawing.Point(14, 160);
            this.kryptonLabel8.Name = "kryptonLabel8";
            this.kryptonLabel8.Size = new System.Drawing.Size(52, 20);
            this.kryptonLabel8.TabIndex = 65;
            this.kryptonLabel8.Values.Text = "IP-порт";
            // 
            // edIPPortOut
            // 
            this.edIPPortOut.BackColor = System.Drawing.SystemColors.Window;
            this.edIPPortOut.Location = new System.Drawing.Point(202, 156);
            this.edIPPortOut.Name = "edIPPortOut";
            this.edIPPortOut.Size = new System.Drawing.Size(160, 23);
            this.edIPPortOut.TabIndex = 7;
            // 
            // kryptonLabel9
            // 
            this.kryptonLabel9.Location = new System.Drawing.Point(14, 76);
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.Size = new System.Drawing.Size(104, 20);
            this.kryptonLabel9.TabIndex = 63;
            this.kryptonLabel9.Values.Text = "Номер RS-порта";
            // 
            // kryptonLabel11
            // 
            this.kryptonLabel11.Location = new System.Drawing.Point(14, 188);
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.Size = new System.Drawing.Size(143, 20);
            this.kryptonLabel11.TabIndex = 61;
            this.kryptonLabel11.Values.Text = "Строка инициализации";
            // 
            // kryptonLabel12
            // 
            this.kryptonLabel12.Location = new System.Drawing.Point(14, 132);
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.Size = new System.Drawing.Size(58, 20);
            this.kryptonLabel12.TabIndex = 60;
            this.kryptonLabel12.Values.Text = "IP-адрес";
            // 
            // edIPAddrOut
            // 
            this.edIPAddrOut.BackColor = System.Drawing.SystemColors.Window;
            this.edIPAddrOut.Location = new System.Drawing.Point(202, 128);
            this.edIPAddrOut.Name = "edIPAddrOut";
            this.edIPAddrOut.Size = new System.Drawing.Size(160, 23);
            this.edIPAddrOut.TabIndex = 6;
            // 
            // edModemStrOut
            // 
            this.edModemStrOut.BackColor = System.Drawing.SystemColors.Window;
            this.edModemStrOut.Location = new System.Drawing.Point(202, 184);
            this.edModemStrOut.Name = "edModemStrOut";
            this.edModemStrOut.Size = new System.Drawing.Size(160, 23);
            this.edModemStrOut.TabIndex = 8;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(18, 48);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(102, 20);
            this.kryptonLabel2.TabIndex = 46;
            this.kryptonLabel2.Values.Text = "Тип соединения";
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.kryptonLabel3);
            this.kryptonPanel2.Controls.Add(this.edRSPortIn);
            this.kryptonPanel2.Controls.Add(this.cbTypePortIn);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel4);
            this.kryptonPanel2.Controls.Add(this.cbRSSpeedIn);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel5);
            this.kryptonPanel2.Controls.Add(this.edIPPortIn);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel7);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel10);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel13);
            this.kryptonPanel2.Controls.Add(this.edIPAddrIn);
            this.kryptonPanel2.Controls.Add(this.edModemStrIn);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel14);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel2.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.TreeViewAlternate;
            this.kryptonPanel2.Size = new System.Drawing.Size(744, 219);
            this.kryptonPanel2.TabIndex = 32;
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(81, 15);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(306, 20);
            this.kryptonLabel3.TabIndex = 85;
            this.kryptonLabel3.Values.Text = "Параметры активного  порта (ожидает соединения)";
            // 
            // edRSPortIn
            // 
            this.edRSPortIn.Location = new System.Drawing.Point(202, 73);
            this.edRSPortIn.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.edRSPortIn.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.edRSPortIn.Name = "edRSPortIn";
            this.edRSPortIn.Size = new System.Drawing.Size(160, 22);
            this.edRSPortIn.TabIndex = 74;
            this.edRSPortIn.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbTypePortIn
            // 
            this.cbTypePortIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypePortIn.DropDownWidth = 160;
            this.cbTypePortIn.Items.AddRange(new object[] {
            "RS",
            "Modem",
            "Ethernet"});
            this.cbTypePortIn.Location = new System.Drawing.Point(202, 45);
            this.cbTypePortIn.Name = "cbTypePortIn";
            this.cbTypePortIn.Size = new System.Drawing.Size(160, 21);
            this.cbTypePortIn.TabIndex = 73;
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Location = new System.Drawing.Point(18, 104);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(118, 20);
            this.kryptonLabel4.TabIndex = 84;
            this.kryptonLabel4.Values.Text = "Скорость RS-порта";
            // 
            // cbRSSpeedIn
            // 
            this.cbRSSpeedIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRSSpeedIn.DropDownWidth = 160;
            this.cbRSSpeedIn.Items.AddRange(new object[] {
            "300",
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.cbRSSpeedIn.Location = new System.Drawing.Point(202, 100);
            this.cbRSSpeedIn.Name = "cbRSSpeedIn";
            this.cbRSSpeedIn.Size = new System.Drawing.Size(160, 21);
            this.cbRSSpeedIn.TabIndex = 75;
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.Location = new System.Drawing.Point(18, 160);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Size = new System.Drawing.Size(52, 20);
            this.kryptonLabel5.TabIndex = 83;
            this.kryptonLabel5.Values.Text = "IP-порт";
            // 
            // edIPPortIn
            // 
            this.edIPPortIn.BackColor = System.Drawing.SystemColors.Window;
            this.edIPPortIn.Location = new System.Drawing.Point(202, 156);
            this.edIPPortIn.Name = "edIPPortIn";
            this.edIPPortIn.Size = new System.Drawing.Size(160, 23);
            this.edIPPortIn.TabIndex = 77;
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new System.Drawing.Point(18, 76);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new System.Drawing.Size(104, 20);
            this.kryptonLabel7.TabIndex = 82;
            this.kryptonLabel7.Values.Text = "Номер RS-порта";
            // 
            // kryptonLabel10
            // 
            this.kryptonLabel10.Location = new System.Drawing.Point(18, 188);
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.Size = new System.Drawing.Size(143, 20);
            this.kryptonLabel10.TabIndex = 81;
            this.kryptonLabel10.Values.Text = "Строка инициализации";
            // 
            // kryptonLabel13
            // 
            this.kryptonLabel13.Location = new System.Drawing.Point(18, 132);
            this.kryptonLabel13.Name = "kryptonLabel13";
            this.kryptonLabel13.Size = new System.Drawing.Size(58, 20);
            this.kryptonLabel13.TabIndex = 80;
            this.kryptonLabel13.Values.Text = "IP-адрес";
            // 
            // edIPAddrIn
            // 
            this.edIPAddrIn.BackColor = System.Drawing.SystemColors.Window;
            this.edIPAddrIn.Location = new System.Drawing.Point(202, 128);
            this.edIPAddrIn.Name = "edIPAddrIn";
            this.edIPAddrIn.Size = new System.Drawing.Size(160, 23);
            this.edIPAddrIn.TabIndex = 76;
            // 
            // edModemStrIn
            // 
            this.edModemStrIn.BackColor = System.Drawing.SystemColors.Window;
            this.edModemStrIn.Location = new System.Drawing.Point(202, 184);
            this.edModemStrIn.Name = "edModemStrIn";
            this.edModemStrIn.Size = new System.Drawing.Size(160, 23);
            this.edModemStrIn.TabIndex = 78;
            // 
            // kryptonLabel14
            // 
            this.kryptonLabel14.Location = new System.Drawing.Point(18, 48);
            this.kryptonLabel14.Name = "kryptonLabel14";
            this.kryptonLabel14.Size = new System.Drawing.Size(102, 20);
            this.kryptonLabel14.TabIndex = 79;
            this.kryptonLabel14.Values.Text = "Тип соединения";
            // 
            // tpLog
            // 
            this.tpLog.Controls.Add(this.tbLog);
            this.tpLog.Location = new System.Drawing.Point(4, 22);
            this.tpLog.Name = "tpLog";
            this.tpLog.Padding = new System.Windows.Forms.Padding(3);
            this.tpLog.Size = new System.Drawing.Size(750, 438);
            this.tpLog.TabIndex = 1;
            this.tpLog.Text = "Лог работы";
            this.tpLog.UseVisualStyleBackColor = true;
            // 
            // tbLog
            // 
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Location = new System.Drawing.Point(3, 3);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.Size = new System.Drawing.Size(744, 432);
            this.tbLog.StateCommon.Back.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.tbLog.StateCommon.Content.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbLog.TabIndex = 1;
            this.tbLog.WordWrap = false;
            // 
            // ecReDirectMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(758, 501);
            this.Controls.Add(this.tc);
            this.Controls.Add(this.kryptonPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ecReDirectMain";
            this.Text = "Перенаправление портов";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ecReDirectMain_FormClosing);
            this.Load += new System.EventHandler(this.ecReDirectMain_Load);
            this.Shown += new System.EventHandler(this.ecReDirectMain_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            this.tc.ResumeLayout(false);
            this.tpControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnl)).EndInit();
            this.pnl.ResumeLayout(false);
            this.pnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypePortOut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbRSSpeedOut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypePortIn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbRSSpeedIn)).EndInit();
            this.tpLog.ResumeLayout(false);
            this.tpLog.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStop;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btRun;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btExit;
        private System.Windows.Forms.NotifyIcon trayIco;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btClearLog;
        private System.Windows.Forms.TabControl tc;
        private System.Windows.Forms.TabPage tpControl;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnl;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown edRSPortOut;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbTypePortOut;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbRSSpeedOut;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel8;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edIPPortOut;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel9;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel11;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel12;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edIPAddrOut;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edModemStrOut;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown edRSPortIn;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbTypePortIn;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbRSSpeedIn;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edIPPortIn;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel10;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel13;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edIPAddrIn;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edModemStrIn;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel14;
        private System.Windows.Forms.TabPage tpLog;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbLog;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutoRun;
    }
}
