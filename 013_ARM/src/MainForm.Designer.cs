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
            this.mPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.nudPeriod = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.dtpLastUpdate = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.lblLastUpdate = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbMinimizeOnStart = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbAutologin = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnUpdate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbAutomatic = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.panDir = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbDir = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnSelectDir = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lblDir = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.mainTimer = new System.Windows.Forms.Timer(this.components);
            this.appNotify = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mPanel)).BeginInit();
            this.mPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDir)).BeginInit();
            this.panDir.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonManager
            // 
            this.kryptonManager.GlobalPaletteMode = ComponentFactory.Krypton.Toolkit.PaletteModeManager.Office2007Blue;
            // 
            // mPanel
            // 
            this.mPanel.Controls.Add(this.nudPeriod);
            this.mPanel.Controls.Add(this.dtpLastUpdate);
            this.mPanel.Controls.Add(this.lblLastUpdate);
            this.mPanel.Controls.Add(this.cbMinimizeOnStart);
            this.mPanel.Controls.Add(this.cbAutologin);
            this.mPanel.Controls.Add(this.btnUpdate);
            this.mPanel.Controls.Add(this.cbAutomatic);
            this.mPanel.Controls.Add(this.panDir);
            this.mPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mPanel.Location = new System.Drawing.Point(0, 0);
            this.mPanel.Name = "mPanel";
            this.mPanel.Size = new System.Drawing.Size(594, 226);
            this.mPanel.TabIndex = 0;
            // 
            // nudPeriod
            // 
            this.nudPeriod.Location = new System.Drawing.Point(353, 117);
            this.nudPeriod.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
            this.nudPeriod.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPeriod.Name = "nudPeriod";
            this.nudPeriod.Size = new System.Drawing.Size(54, 22);
            this.nudPeriod.TabIndex = 18;
            this.nudPeriod.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // dtpLastUpdate
            // 
            this.dtpLastUpdate.CalendarTodayDate = new System.DateTime(2010, 3, 1, 0, 0, 0, 0);
            this.dtpLastUpdate.CustomFormat = "dd.MM.yyyy HH:mm";
            this.dtpLastUpdate.Enabled = false;
            this.dtpLastUpdate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpLastUpdate.Location = new System.Drawing.Point(189, 143);
            this.dtpLastUpdate.Name = "dtpLastUpdate";
            this.dtpLastUpdate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.dtpLastUpdate.Size = new System.Drawing.Size(124, 21);
            this.dtpLastUpdate.TabIndex = 15;
            // 
            // lblLastUpdate
            // 
            this.lblLastUpdate.Location = new System.Drawing.Point(14, 142);
            this.lblLastUpdate.Name = "lblLastUpdate";
            this.lblLastUpdate.Size = new System.Drawing.Size(169, 20);
            this.lblLastUpdate.TabIndex = 16;
            this.lblLastUpdate.Values.Text = "Время последней проверки";
            // 
            // cbMinimizeOnStart
            // 
            this.cbMinimizeOnStart.Location = new System.Drawing.Point(14, 91);
            this.cbMinimizeOnStart.Name = "cbMinimizeOnStart";
            this.cbMinimizeOnStart.Size = new System.Drawing.Size(301, 20);
            this.cbMinimizeOnStart.TabIndex = 14;
            this.cbMinimizeOnStart.Values.Text = "При запуске сворачивать в панель уведомлений";
            this.cbMinimizeOnStart.CheckedChanged += new System.EventHandler(this.cbMinimizeOnStart_CheckedChanged);
            // 
            // cbAutologin
            // 
            this.cbAutologin.Location = new System.Drawing.Point(14, 65);
            this.cbAutologin.Name = "cbAutologin";
            this.cbAutologin.Size = new System.Drawing.Size(83, 20);
            this.cbAutologin.TabIndex = 13;
            this.cbAutologin.Values.Text = "Автологин";
            this.cbAutologin.CheckedChanged += new System.EventHandler(this.cbAutologin_CheckedChanged);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(441, 190);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(140, 24);
            this.btnUpdate.TabIndex = 7;
            this.btnUpdate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnUpdate.Values.Image")));
            this.btnUpdate.Values.Text = "Обновить";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // cbAutomatic
            // 
            this.cbAutomatic.Location = new System.Drawing.Point(14, 117);
            this.cbAutomatic.Name = "cbAutomatic";
            this.cbAutomatic.Size = new System.Drawing.Size(328, 20);
            this.cbAutomatic.TabIndex = 3;
            this.cbAutomatic.Values.Text = "Работа в автоматическом режиме с интервалом (сек)";
            this.cbAutomatic.CheckedChanged += new System.EventHandler(this.cbAutomatic_CheckedChanged);
            // 
            // panDir
            // 
            this.panDir.Controls.Add(this.tbDir);
            this.panDir.Controls.Add(this.btnSelectDir);
            this.panDir.Controls.Add(this.lblDir);
            this.panDir.Dock = System.Windows.Forms.DockStyle.Top;
            this.panDir.Location = new System.Drawing.Point(0, 0);
            this.panDir.Margin = new System.Windows.Forms.Padding(100);
            this.panDir.Name = "panDir";
            this.panDir.Size = new System.Drawing.Size(594, 54);
            this.panDir.TabIndex = 2;
            // 
            // tbDir
            // 
            this.tbDir.Location = new System.Drawing.Point(164, 23);
            this.tbDir.Name = "tbDir";
            this.tbDir.ReadOnly = true;
            this.tbDir.Size = new System.Drawing.Size(385, 23);
            this.tbDir.TabIndex = 101;
            this.tbDir.Tag = "0";
            // 
            // btnSelectDir
            // 
            this.btnSelectDir.Location = new System.Drawing.Point(555, 23);
            this.btnSelectDir.Name = "btnSelectDir";
            this.btnSelectDir.Size = new System.Drawing.Size(26, 22);
            this.btnSelectDir.TabIndex = 100;
            this.btnSelectDir.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectDir.Values.Image")));
            this.btnSelectDir.Values.Text = "...";
            this.btnSelectDir.Click += new System.EventHandler(this.btnSelectDir_Click);
            // 
            // lblDir
            // 
            this.lblDir.Location = new System.Drawing.Point(3, 23);
            this.lblDir.MinimumSize = new System.Drawing.Size(100, 0);
            this.lblDir.Name = "lblDir";
            this.lblDir.Size = new System.Drawing.Size(100, 20);
            this.lblDir.TabIndex = 1;
            this.lblDir.Values.Text = "Каталог-эталон";
            // 
            // mainTimer
            // 
            this.mainTimer.Interval = 60000;
            this.mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
            // 
            // appNotify
            // 
            this.appNotify.Icon = ((System.Drawing.Icon)(resources.GetObject("appNotify.Icon")));
            this.appNotify.Text = "Сервер обновлений";
            this.appNotify.Visible = true;
            this.appNotify.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.appNotify_MouseDoubleClick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 226);
            this.Controls.Add(this.mPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "ТехноСфера - Резервное копирование базы данных";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.mPanel)).EndInit();
            this.mPanel.ResumeLayout(false);
            this.mPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDir)).EndInit();
            this.panDir.ResumeLayout(false);
            this.panDir.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonManager kryptonManager;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel mPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panDir;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDir;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutomatic;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnUpdate;
        private System.Windows.Forms.Timer mainTimer;
        public System.Windows.Forms.NotifyIcon appNotify;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutologin;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbMinimizeOnStart;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbDir;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectDir;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtpLastUpdate;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblLastUpdate;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPeriod;
    }
}
