namespace ARM
{
    partial class ServiceDB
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceDB));
            this.panWork = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.gbPartition = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lPart = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btCreatePartition = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.gbArc = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lDtArc = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btCreateArcDB = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.gbVacuum = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.cbAnalyze = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbVacuum = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbReindex = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.panExec = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnExec = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.panSettings = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.pMessage = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbMessage = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblPeriod = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbAutomatic = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lblBackupTime = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.dtpLastServ = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.nudPeriod = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.lblLastBackup = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.stmServTime = new SelectTime();
            this.mainTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.panWork)).BeginInit();
            this.panWork.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbPartition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbPartition.Panel)).BeginInit();
            this.gbPartition.Panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbArc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbArc.Panel)).BeginInit();
            this.gbArc.Panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbVacuum)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbVacuum.Panel)).BeginInit();
            this.gbVacuum.Panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panExec)).BeginInit();
            this.panExec.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panSettings)).BeginInit();
            this.panSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pMessage)).BeginInit();
            this.pMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // panWork
            // 
            this.panWork.Controls.Add(this.gbPartition);
            this.panWork.Controls.Add(this.gbArc);
            this.panWork.Controls.Add(this.gbVacuum);
            this.panWork.Controls.Add(this.panExec);
            this.panWork.Controls.Add(this.panSettings);
            this.panWork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panWork.Location = new System.Drawing.Point(0, 0);
            this.panWork.Name = "panWork";
            this.panWork.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.panWork.Size = new System.Drawing.Size(563, 372);
            this.panWork.TabIndex = 2;
            // 
            // gbPartition
            // 
            this.gbPartition.CaptionStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.GroupBoxCaption;
            this.gbPartition.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gbPartition.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.gbPartition.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.gbPartition.Location = new System.Drawing.Point(0, 185);
            this.gbPartition.Name = "gbPartition";
            this.gbPartition.Panel.Controls.Add(this.lPart);
            this.gbPartition.Panel.Controls.Add(this.btCreatePartition);
            this.gbPartition.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.gbPartition.Size = new System.Drawing.Size(563, 71);
            this.gbPartition.TabIndex = 26;
            this.gbPartition.Values.Heading = "БД з партиціями (Partition table)";
            this.gbPartition.Visible = false;
            // 
            // lPart
            // 
            this.lPart.Location = new System.Drawing.Point(202, 14);
            this.lPart.Name = "lPart";
            this.lPart.Size = new System.Drawing.Size(15, 20);
            this.lPart.TabIndex = 32;
            this.lPart.Values.Text = "-";
            // 
            // btCreatePartition
            // 
            this.btCreatePartition.Location = new System.Drawing.Point(10, 12);
            this.btCreatePartition.Name = "btCreatePartition";
            this.btCreatePartition.Size = new System.Drawing.Size(184, 24);
            this.btCreatePartition.TabIndex = 30;
            this.btCreatePartition.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCreatePartition.Values.Image")));
            this.btCreatePartition.Values.Text = "Створити партиції в БД";
            this.btCreatePartition.Click += new System.EventHandler(this.btCreatePartition_Click);
            // 
            // gbArc
            // 
            this.gbArc.CaptionStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.GroupBoxCaption;
            this.gbArc.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gbArc.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.gbArc.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.gbArc.Location = new System.Drawing.Point(0, 256);
            this.gbArc.Name = "gbArc";
            this.gbArc.Panel.Controls.Add(this.lDtArc);
            this.gbArc.Panel.Controls.Add(this.btCreateArcDB);
            this.gbArc.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.gbArc.Size = new System.Drawing.Size(563, 71);
            this.gbArc.TabIndex = 25;
            this.gbArc.Values.Heading = "Архівна БД";
            this.gbArc.Visible = false;
            // 
            // lDtArc
            // 
            this.lDtArc.Location = new System.Drawing.Point(202, 14);
            this.lDtArc.Name = "lDtArc";
            this.lDtArc.Size = new System.Drawing.Size(235, 20);
            this.lDtArc.TabIndex = 32;
            this.lDtArc.Values.Text = "Дата розподілу архівної та основної БД  ";
            // 
            // btCreateArcDB
            // 
            this.btCreateArcDB.Location = new System.Drawing.Point(10, 12);
            this.btCreateArcDB.Name = "btCreateArcDB";
            this.btCreateArcDB.Size = new System.Drawing.Size(184, 24);
            this.btCreateArcDB.TabIndex = 30;
            this.btCreateArcDB.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCreateArcDB.Values.Image")));
            this.btCreateArcDB.Values.Text = "Створити архівну БД";
            this.btCreateArcDB.Click += new System.EventHandler(this.btCreateArcDB_Click);
            // 
            // gbVacuum
            // 
            this.gbVacuum.CaptionStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.GroupBoxCaption;
            this.gbVacuum.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbVacuum.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.gbVacuum.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.gbVacuum.Location = new System.Drawing.Point(0, 120);
            this.gbVacuum.Name = "gbVacuum";
            this.gbVacuum.Panel.Controls.Add(this.cbAnalyze);
            this.gbVacuum.Panel.Controls.Add(this.cbVacuum);
            this.gbVacuum.Panel.Controls.Add(this.cbReindex);
            this.gbVacuum.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.gbVacuum.Size = new System.Drawing.Size(563, 63);
            this.gbVacuum.TabIndex = 23;
            this.gbVacuum.Values.Heading = "Операції";
            // 
            // cbAnalyze
            // 
            this.cbAnalyze.Location = new System.Drawing.Point(440, 9);
            this.cbAnalyze.Name = "cbAnalyze";
            this.cbAnalyze.Size = new System.Drawing.Size(75, 20);
            this.cbAnalyze.TabIndex = 2;
            this.cbAnalyze.Values.Text = "ANALYZE";
            this.cbAnalyze.CheckedChanged += new System.EventHandler(this.cbAnalyze_CheckedChanged);
            // 
            // cbVacuum
            // 
            this.cbVacuum.Location = new System.Drawing.Point(222, 9);
            this.cbVacuum.Name = "cbVacuum";
            this.cbVacuum.Size = new System.Drawing.Size(75, 20);
            this.cbVacuum.TabIndex = 1;
            this.cbVacuum.Values.Text = "VACUUM";
            this.cbVacuum.CheckedChanged += new System.EventHandler(this.cbVacuum_CheckedChanged);
            // 
            // cbReindex
            // 
            this.cbReindex.Location = new System.Drawing.Point(13, 9);
            this.cbReindex.Name = "cbReindex";
            this.cbReindex.Size = new System.Drawing.Size(72, 20);
            this.cbReindex.TabIndex = 0;
            this.cbReindex.Values.Text = "REINDEX";
            this.cbReindex.CheckedChanged += new System.EventHandler(this.cbReindex_CheckedChanged);
            // 
            // panExec
            // 
            this.panExec.AutoScroll = true;
            this.panExec.Controls.Add(this.btnExec);
            this.panExec.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panExec.Location = new System.Drawing.Point(0, 327);
            this.panExec.Name = "panExec";
            this.panExec.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panExec.Size = new System.Drawing.Size(563, 45);
            this.panExec.TabIndex = 24;
            // 
            // btnExec
            // 
            this.btnExec.Location = new System.Drawing.Point(224, 14);
            this.btnExec.Name = "btnExec";
            this.btnExec.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.btnExec.Size = new System.Drawing.Size(157, 24);
            this.btnExec.TabIndex = 8;
            this.btnExec.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnExec.Values.Image")));
            this.btnExec.Values.Text = "Виконати зараз";
            this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
            // 
            // panSettings
            // 
            this.panSettings.AutoScroll = true;
            this.panSettings.Controls.Add(this.pMessage);
            this.panSettings.Controls.Add(this.lblPeriod);
            this.panSettings.Controls.Add(this.cbAutomatic);
            this.panSettings.Controls.Add(this.lblBackupTime);
            this.panSettings.Controls.Add(this.dtpLastServ);
            this.panSettings.Controls.Add(this.nudPeriod);
            this.panSettings.Controls.Add(this.lblLastBackup);
            this.panSettings.Controls.Add(this.stmServTime);
            this.panSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.panSettings.Location = new System.Drawing.Point(0, 0);
            this.panSettings.Name = "panSettings";
            this.panSettings.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panSettings.Size = new System.Drawing.Size(563, 120);
            this.panSettings.TabIndex = 7;
            // 
            // pMessage
            // 
            this.pMessage.Controls.Add(this.lbMessage);
            this.pMessage.Location = new System.Drawing.Point(108, 12);
            this.pMessage.Name = "pMessage";
            this.pMessage.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlToolTip;
            this.pMessage.Size = new System.Drawing.Size(350, 98);
            this.pMessage.TabIndex = 27;
            // 
            // lbMessage
            // 
            this.lbMessage.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.TitleControl;
            this.lbMessage.Location = new System.Drawing.Point(115, 37);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(101, 29);
            this.lbMessage.TabIndex = 0;
            this.lbMessage.Values.Text = "Чекайте...";
            // 
            // lblPeriod
            // 
            this.lblPeriod.AutoSize = false;
            this.lblPeriod.Location = new System.Drawing.Point(12, 39);
            this.lblPeriod.Name = "lblPeriod";
            this.lblPeriod.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblPeriod.Size = new System.Drawing.Size(347, 20);
            this.lblPeriod.TabIndex = 21;
            this.lblPeriod.Values.Text = "Період автоматичного запуску обслуговування";
            // 
            // cbAutomatic
            // 
            this.cbAutomatic.Location = new System.Drawing.Point(15, 12);
            this.cbAutomatic.Name = "cbAutomatic";
            this.cbAutomatic.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cbAutomatic.Size = new System.Drawing.Size(192, 20);
            this.cbAutomatic.TabIndex = 26;
            this.cbAutomatic.Values.Text = "Автоматичне обслуговування";
            this.cbAutomatic.CheckedChanged += new System.EventHandler(this.cbAutomatic_CheckedChanged);
            // 
            // lblBackupTime
            // 
            this.lblBackupTime.AutoSize = false;
            this.lblBackupTime.Location = new System.Drawing.Point(12, 64);
            this.lblBackupTime.Name = "lblBackupTime";
            this.lblBackupTime.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblBackupTime.Size = new System.Drawing.Size(347, 20);
            this.lblBackupTime.TabIndex = 25;
            this.lblBackupTime.Values.Text = "Час запуску обслуговування";
            // 
            // dtpLastServ
            // 
            this.dtpLastServ.CalendarTodayDate = new System.DateTime(2010, 3, 1, 0, 0, 0, 0);
            this.dtpLastServ.CustomFormat = "dd.MM.yyyy HH:mm";
            this.dtpLastServ.Enabled = false;
            this.dtpLastServ.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpLastServ.Location = new System.Drawing.Point(304, 90);
            this.dtpLastServ.Name = "dtpLastServ";
            this.dtpLastServ.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.dtpLastServ.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.dtpLastServ.Size = new System.Drawing.Size(115, 21);
            this.dtpLastServ.TabIndex = 23;
            // 
            // nudPeriod
            // 
            this.nudPeriod.Location = new System.Drawing.Point(365, 37);
            this.nudPeriod.Maximum = new decimal(new int[] {
            256,
            0,
            0,
            0});
            this.nudPeriod.Name = "nudPeriod";
            this.nudPeriod.Size = new System.Drawing.Size(54, 22);
            this.nudPeriod.TabIndex = 22;
            this.nudPeriod.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudPeriod.ValueChanged += new System.EventHandler(this.nudPeriod_ValueChanged);
            // 
            // lblLastBackup
            // 
            this.lblLastBackup.AutoSize = false;
            this.lblLastBackup.Location = new System.Drawing.Point(12, 90);
            this.lblLastBackup.Name = "lblLastBackup";
            this.lblLastBackup.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblLastBackup.Size = new System.Drawing.Size(277, 20);
            this.lblLastBackup.TabIndex = 24;
            this.lblLastBackup.Values.Text = "Час останнього запуску обслуговування";
            // 
            // stmServTime
            // 
            this.stmServTime.Interval = System.TimeSpan.Parse("00:01:00");
            this.stmServTime.Location = new System.Drawing.Point(365, 64);
            this.stmServTime.Name = "stmServTime";
            this.stmServTime.Size = new System.Drawing.Size(54, 21);
            this.stmServTime.TabIndex = 20;
            this.stmServTime.Value = System.TimeSpan.Parse("19:00:00");
            this.stmServTime.ValueChanged += new System.EventHandler(this.stmServTime_ValueChanged);
            // 
            // mainTimer
            // 
            this.mainTimer.Interval = 20000;
            this.mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
            // 
            // ServiceDB
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(563, 372);
            this.Controls.Add(this.panWork);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ServiceDB";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Обслуговування бази даних";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServiceDB_FormClosing);
            this.Load += new System.EventHandler(this.ServiceDB_Load);
            ((System.ComponentModel.ISupportInitialize)(this.panWork)).EndInit();
            this.panWork.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gbPartition.Panel)).EndInit();
            this.gbPartition.Panel.ResumeLayout(false);
            this.gbPartition.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbPartition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbArc.Panel)).EndInit();
            this.gbArc.Panel.ResumeLayout(false);
            this.gbArc.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbArc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbVacuum.Panel)).EndInit();
            this.gbVacuum.Panel.ResumeLayout(false);
            this.gbVacuum.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbVacuum)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panExec)).EndInit();
            this.panExec.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panSettings)).EndInit();
            this.panSettings.ResumeLayout(false);
            this.panSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pMessage)).EndInit();
            this.pMessage.ResumeLayout(false);
            this.pMessage.PerformLayout();
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel panWork;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panSettings;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbVacuum;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAnalyze;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbVacuum;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbReindex;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panExec;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExec;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblBackupTime;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtpLastServ;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblLastBackup;
        private SelectTime stmServTime;
        private System.Windows.Forms.Timer mainTimer;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutomatic;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pMessage;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbMessage;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbArc;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btCreateArcDB;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lDtArc;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbPartition;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lPart;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btCreatePartition;
    }
}
