namespace ARM
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.kryptonManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lblPath = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtPath = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnSelectDir = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lblCount = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudCount = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.lblAltPath = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtAltPath = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnSelectAltDir = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lblAltCount = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudAltCount = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.chbAutoBackup = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbPgDump = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lblPeriod = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudPeriod = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.lblTime = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.stmTime = new ARM.SelectTime();
            this.lblLast = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.dtpLast = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.chbAutologin = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbMinimize = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnBackupNow = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCustomBackup = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnServDB = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnServDBManual = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lblState = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.mainTimer = new System.Windows.Forms.Timer(this.components);
            this.appNotify = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnExit = new System.Windows.Forms.ToolStripMenuItem();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            this.cmsTray.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonManager
            // 
            this.kryptonManager.GlobalPaletteMode = ComponentFactory.Krypton.Toolkit.PaletteModeManager.Office2007Blue;
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.lblPath);
            this.kryptonPanel.Controls.Add(this.txtPath);
            this.kryptonPanel.Controls.Add(this.btnSelectDir);
            this.kryptonPanel.Controls.Add(this.lblCount);
            this.kryptonPanel.Controls.Add(this.nudCount);
            this.kryptonPanel.Controls.Add(this.lblAltPath);
            this.kryptonPanel.Controls.Add(this.txtAltPath);
            this.kryptonPanel.Controls.Add(this.btnSelectAltDir);
            this.kryptonPanel.Controls.Add(this.lblAltCount);
            this.kryptonPanel.Controls.Add(this.nudAltCount);
            this.kryptonPanel.Controls.Add(this.chbAutoBackup);
            this.kryptonPanel.Controls.Add(this.chbPgDump);
            this.kryptonPanel.Controls.Add(this.lblPeriod);
            this.kryptonPanel.Controls.Add(this.nudPeriod);
            this.kryptonPanel.Controls.Add(this.lblTime);
            this.kryptonPanel.Controls.Add(this.stmTime);
            this.kryptonPanel.Controls.Add(this.lblLast);
            this.kryptonPanel.Controls.Add(this.dtpLast);
            this.kryptonPanel.Controls.Add(this.chbAutologin);
            this.kryptonPanel.Controls.Add(this.chbMinimize);
            this.kryptonPanel.Controls.Add(this.btnBackupNow);
            this.kryptonPanel.Controls.Add(this.btnCustomBackup);
            this.kryptonPanel.Controls.Add(this.btnServDB);
            this.kryptonPanel.Controls.Add(this.btnServDBManual);
            this.kryptonPanel.Controls.Add(this.lblState);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.Size = new System.Drawing.Size(524, 362);
            this.kryptonPanel.TabIndex = 0;
            // 
            // lblPath
            // 
            this.lblPath.Location = new System.Drawing.Point(12, 14);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(130, 20);
            this.lblPath.TabIndex = 1;
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(150, 12);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(330, 22);
            this.txtPath.TabIndex = 2;
            this.txtPath.TextChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // btnSelectDir
            // 
            this.btnSelectDir.Location = new System.Drawing.Point(484, 11);
            this.btnSelectDir.Name = "btnSelectDir";
            this.btnSelectDir.Size = new System.Drawing.Size(26, 24);
            this.btnSelectDir.TabIndex = 3;
            this.btnSelectDir.Values.Text = "...";
            this.btnSelectDir.Click += new System.EventHandler(this.btnSelectDir_Click);
            // 
            // lblCount
            // 
            this.lblCount.Location = new System.Drawing.Point(12, 42);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(130, 20);
            this.lblCount.TabIndex = 4;
            // 
            // nudCount
            // 
            this.nudCount.Location = new System.Drawing.Point(150, 40);
            this.nudCount.Name = "nudCount";
            this.nudCount.Size = new System.Drawing.Size(60, 22);
            this.nudCount.TabIndex = 5;
            this.nudCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCount.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.nudCount.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lblAltPath
            // 
            this.lblAltPath.Location = new System.Drawing.Point(12, 74);
            this.lblAltPath.Name = "lblAltPath";
            this.lblAltPath.Size = new System.Drawing.Size(130, 20);
            this.lblAltPath.TabIndex = 6;
            // 
            // txtAltPath
            // 
            this.txtAltPath.Location = new System.Drawing.Point(150, 72);
            this.txtAltPath.Name = "txtAltPath";
            this.txtAltPath.Size = new System.Drawing.Size(330, 22);
            this.txtAltPath.TabIndex = 7;
            this.txtAltPath.TextChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // btnSelectAltDir
            // 
            this.btnSelectAltDir.Location = new System.Drawing.Point(484, 71);
            this.btnSelectAltDir.Name = "btnSelectAltDir";
            this.btnSelectAltDir.Size = new System.Drawing.Size(26, 24);
            this.btnSelectAltDir.TabIndex = 8;
            this.btnSelectAltDir.Values.Text = "...";
            this.btnSelectAltDir.Click += new System.EventHandler(this.btnSelectDir_Click);
            // 
            // lblAltCount
            // 
            this.lblAltCount.Location = new System.Drawing.Point(12, 102);
            this.lblAltCount.Name = "lblAltCount";
            this.lblAltCount.Size = new System.Drawing.Size(130, 20);
            this.lblAltCount.TabIndex = 9;
            // 
            // nudAltCount
            // 
            this.nudAltCount.Location = new System.Drawing.Point(150, 100);
            this.nudAltCount.Name = "nudAltCount";
            this.nudAltCount.Size = new System.Drawing.Size(60, 22);
            this.nudAltCount.TabIndex = 10;
            this.nudAltCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudAltCount.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.nudAltCount.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // chbAutoBackup
            // 
            this.chbAutoBackup.Location = new System.Drawing.Point(12, 136);
            this.chbAutoBackup.Name = "chbAutoBackup";
            this.chbAutoBackup.Size = new System.Drawing.Size(220, 20);
            this.chbAutoBackup.TabIndex = 11;
            this.chbAutoBackup.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // chbPgDump
            // 
            this.chbPgDump.Location = new System.Drawing.Point(300, 136);
            this.chbPgDump.Name = "chbPgDump";
            this.chbPgDump.Size = new System.Drawing.Size(200, 20);
            this.chbPgDump.TabIndex = 12;
            this.chbPgDump.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lblPeriod
            // 
            this.lblPeriod.Location = new System.Drawing.Point(12, 166);
            this.lblPeriod.Name = "lblPeriod";
            this.lblPeriod.Size = new System.Drawing.Size(130, 20);
            this.lblPeriod.TabIndex = 13;
            // 
            // nudPeriod
            // 
            this.nudPeriod.Location = new System.Drawing.Point(150, 164);
            this.nudPeriod.Name = "nudPeriod";
            this.nudPeriod.Size = new System.Drawing.Size(60, 22);
            this.nudPeriod.TabIndex = 14;
            this.nudPeriod.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPeriod.Maximum = new decimal(new int[] { 365, 0, 0, 0 });
            this.nudPeriod.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lblTime
            // 
            this.lblTime.Location = new System.Drawing.Point(230, 166);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(60, 20);
            this.lblTime.TabIndex = 15;
            // 
            // stmTime
            // 
            this.stmTime.Location = new System.Drawing.Point(300, 164);
            this.stmTime.Name = "stmTime";
            this.stmTime.Size = new System.Drawing.Size(80, 21);
            this.stmTime.TabIndex = 16;
            this.stmTime.Interval = System.TimeSpan.Parse("00:01:00");
            this.stmTime.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lblLast
            // 
            this.lblLast.Location = new System.Drawing.Point(12, 196);
            this.lblLast.Name = "lblLast";
            this.lblLast.Size = new System.Drawing.Size(130, 20);
            this.lblLast.TabIndex = 17;
            // 
            // dtpLast
            // 
            this.dtpLast.Location = new System.Drawing.Point(150, 194);
            this.dtpLast.Name = "dtpLast";
            this.dtpLast.Size = new System.Drawing.Size(160, 21);
            this.dtpLast.TabIndex = 18;
            this.dtpLast.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpLast.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpLast.Enabled = false;
            // 
            // chbAutologin
            // 
            this.chbAutologin.Location = new System.Drawing.Point(12, 226);
            this.chbAutologin.Name = "chbAutologin";
            this.chbAutologin.Size = new System.Drawing.Size(220, 20);
            this.chbAutologin.TabIndex = 19;
            this.chbAutologin.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // chbMinimize
            // 
            this.chbMinimize.Location = new System.Drawing.Point(300, 226);
            this.chbMinimize.Name = "chbMinimize";
            this.chbMinimize.Size = new System.Drawing.Size(200, 20);
            this.chbMinimize.TabIndex = 20;
            this.chbMinimize.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // btnBackupNow
            // 
            this.btnBackupNow.Location = new System.Drawing.Point(12, 260);
            this.btnBackupNow.Name = "btnBackupNow";
            this.btnBackupNow.Size = new System.Drawing.Size(240, 28);
            this.btnBackupNow.TabIndex = 21;
            this.btnBackupNow.Click += new System.EventHandler(this.btnBackupNow_Click);
            // 
            // btnCustomBackup
            // 
            this.btnCustomBackup.Location = new System.Drawing.Point(270, 260);
            this.btnCustomBackup.Name = "btnCustomBackup";
            this.btnCustomBackup.Size = new System.Drawing.Size(240, 28);
            this.btnCustomBackup.TabIndex = 22;
            this.btnCustomBackup.Click += new System.EventHandler(this.btnCustomBackup_Click);
            // 
            // btnServDB
            // 
            this.btnServDB.Location = new System.Drawing.Point(12, 294);
            this.btnServDB.Name = "btnServDB";
            this.btnServDB.Size = new System.Drawing.Size(240, 28);
            this.btnServDB.TabIndex = 23;
            this.btnServDB.Click += new System.EventHandler(this.btnServDB_Click);
            // 
            // btnServDBManual
            // 
            this.btnServDBManual.Location = new System.Drawing.Point(270, 294);
            this.btnServDBManual.Name = "btnServDBManual";
            this.btnServDBManual.Size = new System.Drawing.Size(240, 28);
            this.btnServDBManual.TabIndex = 24;
            this.btnServDBManual.Click += new System.EventHandler(this.btnServDBManual_Click);
            // 
            // lblState
            // 
            this.lblState.Location = new System.Drawing.Point(12, 332);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(500, 20);
            this.lblState.TabIndex = 25;
            // 
            // mainTimer
            // 
            this.mainTimer.Interval = 30000;
            this.mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
            // 
            // appNotify
            // 
            this.appNotify.ContextMenuStrip = this.cmsTray;
            this.appNotify.Visible = true;
            this.appNotify.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.mnOpen_Click);
            // 
            // cmsTray
            // 
            this.cmsTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnOpen,
            this.mnExit});
            this.cmsTray.Name = "cmsTray";
            this.cmsTray.Size = new System.Drawing.Size(120, 48);
            // 
            // mnOpen
            // 
            this.mnOpen.Name = "mnOpen";
            this.mnOpen.Size = new System.Drawing.Size(119, 22);
            this.mnOpen.Click += new System.EventHandler(this.mnOpen_Click);
            // 
            // mnExit
            // 
            this.mnExit.Name = "mnExit";
            this.mnExit.Size = new System.Drawing.Size(119, 22);
            this.mnExit.Click += new System.EventHandler(this.mnExit_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 362);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "calriVex";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            this.kryptonPanel.PerformLayout();
            this.cmsTray.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonManager kryptonManager;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblPath;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtPath;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectDir;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblCount;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudCount;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblAltPath;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtAltPath;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectAltDir;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblAltCount;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudAltCount;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbAutoBackup;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbPgDump;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblTime;
        private ARM.SelectTime stmTime;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblLast;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtpLast;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbAutologin;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbMinimize;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnBackupNow;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCustomBackup;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnServDB;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnServDBManual;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblState;
        private System.Windows.Forms.Timer mainTimer;
        private System.Windows.Forms.NotifyIcon appNotify;
        private System.Windows.Forms.ContextMenuStrip cmsTray;
        private System.Windows.Forms.ToolStripMenuItem mnOpen;
        private System.Windows.Forms.ToolStripMenuItem mnExit;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
