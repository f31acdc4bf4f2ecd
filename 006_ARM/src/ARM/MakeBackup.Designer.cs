namespace ARM
{
    partial class MakeBackup
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakeBackup));
            this.kryptonManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.txtLog = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.panSettings = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnRecover = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.panFile = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnSelectDir = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtFile = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblFile = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panDates = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.dtEnd = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.dtBegin = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.lblDtEnd = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblDtBegin = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnBackup = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.panBackupType = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chbConf = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbData = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.workerTables = new System.ComponentModel.BackgroundWorker();
            this.workerArchive = new System.ComponentModel.BackgroundWorker();
            this.workerRecover = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panSettings)).BeginInit();
            this.panSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panFile)).BeginInit();
            this.panFile.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDates)).BeginInit();
            this.panDates.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panBackupType)).BeginInit();
            this.panBackupType.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonManager
            // 
            this.kryptonManager.GlobalPaletteMode = ComponentFactory.Krypton.Toolkit.PaletteModeManager.Office2007Blue;
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.txtLog);
            this.kryptonPanel.Controls.Add(this.panSettings);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.kryptonPanel.Size = new System.Drawing.Size(644, 320);
            this.kryptonPanel.TabIndex = 2;
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Location = new System.Drawing.Point(0, 55);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(644, 265);
            this.txtLog.TabIndex = 8;
            // 
            // panSettings
            // 
            this.panSettings.AutoScroll = true;
            this.panSettings.Controls.Add(this.btnRecover);
            this.panSettings.Controls.Add(this.panFile);
            this.panSettings.Controls.Add(this.panDates);
            this.panSettings.Controls.Add(this.btnBackup);
            this.panSettings.Controls.Add(this.panBackupType);
            this.panSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.panSettings.Location = new System.Drawing.Point(0, 0);
            this.panSettings.Name = "panSettings";
            this.panSettings.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panSettings.Size = new System.Drawing.Size(644, 55);
            this.panSettings.TabIndex = 7;
            // 
            // btnRecover
            // 
            this.btnRecover.Location = new System.Drawing.Point(502, 26);
            this.btnRecover.Name = "btnRecover";
            this.btnRecover.Size = new System.Drawing.Size(139, 24);
            this.btnRecover.TabIndex = 39;
            this.btnRecover.Values.Text = "Восстановить";
            this.btnRecover.Visible = false;
            this.btnRecover.Click += new System.EventHandler(this.btnRecover_Click);
            // 
            // panFile
            // 
            this.panFile.Controls.Add(this.btnSelectDir);
            this.panFile.Controls.Add(this.txtFile);
            this.panFile.Controls.Add(this.lblFile);
            this.panFile.Location = new System.Drawing.Point(259, 3);
            this.panFile.Name = "panFile";
            this.panFile.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panFile.Size = new System.Drawing.Size(237, 50);
            this.panFile.TabIndex = 38;
            // 
            // btnSelectDir
            // 
            this.btnSelectDir.Location = new System.Drawing.Point(208, 25);
            this.btnSelectDir.Name = "btnSelectDir";
            this.btnSelectDir.Size = new System.Drawing.Size(26, 22);
            this.btnSelectDir.TabIndex = 101;
            this.btnSelectDir.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectDir.Values.Image")));
            this.btnSelectDir.Values.Text = "...";
            this.btnSelectDir.Click += new System.EventHandler(this.btnSelectDir_Click);
            // 
            // txtFile
            // 
            this.txtFile.Location = new System.Drawing.Point(3, 25);
            this.txtFile.Name = "txtFile";
            this.txtFile.ReadOnly = true;
            this.txtFile.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtFile.Size = new System.Drawing.Size(205, 20);
            this.txtFile.TabIndex = 100;
            this.txtFile.Tag = "0";
            // 
            // lblFile
            // 
            this.lblFile.Location = new System.Drawing.Point(3, 5);
            this.lblFile.MinimumSize = new System.Drawing.Size(100, 0);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(142, 20);
            this.lblFile.TabIndex = 2;
            this.lblFile.Values.Text = "Файл резервной копии";
            // 
            // panDates
            // 
            this.panDates.Controls.Add(this.dtEnd);
            this.panDates.Controls.Add(this.dtBegin);
            this.panDates.Controls.Add(this.lblDtEnd);
            this.panDates.Controls.Add(this.lblDtBegin);
            this.panDates.Location = new System.Drawing.Point(117, 3);
            this.panDates.Name = "panDates";
            this.panDates.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panDates.Size = new System.Drawing.Size(138, 50);
            this.panDates.TabIndex = 21;
            // 
            // dtEnd
            // 
            this.dtEnd.CalendarTodayDate = new System.DateTime(0);
            this.dtEnd.CalendarTodayText = "Сегодня:";
            this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtEnd.Location = new System.Drawing.Point(32, 26);
            this.dtEnd.Name = "dtEnd";
            this.dtEnd.Size = new System.Drawing.Size(103, 21);
            this.dtEnd.TabIndex = 63;
            // 
            // dtBegin
            // 
            this.dtBegin.CalendarTodayDate = new System.DateTime(0);
            this.dtBegin.CalendarTodayText = "Сегодня:";
            this.dtBegin.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtBegin.Location = new System.Drawing.Point(32, 4);
            this.dtBegin.Name = "dtBegin";
            this.dtBegin.Size = new System.Drawing.Size(103, 21);
            this.dtBegin.TabIndex = 62;
            // 
            // lblDtEnd
            // 
            this.lblDtEnd.Location = new System.Drawing.Point(3, 28);
            this.lblDtEnd.Name = "lblDtEnd";
            this.lblDtEnd.Size = new System.Drawing.Size(32, 20);
            this.lblDtEnd.TabIndex = 51;
            this.lblDtEnd.Values.ExtraText = "По";
            this.lblDtEnd.Values.Text = " ";
            // 
            // lblDtBegin
            // 
            this.lblDtBegin.AutoSize = false;
            this.lblDtBegin.Location = new System.Drawing.Point(9, 5);
            this.lblDtBegin.Name = "lblDtBegin";
            this.lblDtBegin.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.lblDtBegin.Size = new System.Drawing.Size(26, 20);
            this.lblDtBegin.TabIndex = 52;
            this.lblDtBegin.Values.ExtraText = "С";
            this.lblDtBegin.Values.Text = " ";
            // 
            // btnBackup
            // 
            this.btnBackup.Location = new System.Drawing.Point(502, 3);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(139, 24);
            this.btnBackup.TabIndex = 36;
            this.btnBackup.Values.Text = "Копировать";
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // panBackupType
            // 
            this.panBackupType.Controls.Add(this.chbConf);
            this.panBackupType.Controls.Add(this.chbData);
            this.panBackupType.Location = new System.Drawing.Point(3, 3);
            this.panBackupType.Name = "panBackupType";
            this.panBackupType.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panBackupType.Size = new System.Drawing.Size(110, 50);
            this.panBackupType.TabIndex = 20;
            // 
            // chbConf
            // 
            this.chbConf.CheckPosition = ComponentFactory.Krypton.Toolkit.VisualOrientation.Right;
            this.chbConf.Location = new System.Drawing.Point(4, 26);
            this.chbConf.Name = "chbConf";
            this.chbConf.Size = new System.Drawing.Size(111, 20);
            this.chbConf.TabIndex = 1;
            this.chbConf.Values.ExtraText = " ";
            this.chbConf.Values.Text = "Конфигурация";
            this.chbConf.CheckedChanged += new System.EventHandler(this.chbConf_CheckedChanged);
            // 
            // chbData
            // 
            this.chbData.Checked = true;
            this.chbData.CheckPosition = ComponentFactory.Krypton.Toolkit.VisualOrientation.Right;
            this.chbData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbData.Location = new System.Drawing.Point(4, 7);
            this.chbData.Name = "chbData";
            this.chbData.Size = new System.Drawing.Size(73, 20);
            this.chbData.TabIndex = 0;
            this.chbData.Values.ExtraText = " ";
            this.chbData.Values.Text = "Данные";
            this.chbData.CheckedChanged += new System.EventHandler(this.chbData_CheckedChanged);
            // 
            // workerTables
            // 
            this.workerTables.WorkerReportsProgress = true;
            this.workerTables.WorkerSupportsCancellation = true;
            this.workerTables.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerTables_DoWork);
            this.workerTables.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.workerTables_ProgressChanged);
            this.workerTables.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerTables_RunWorkerCompleted);
            // 
            // workerArchive
            // 
            this.workerArchive.WorkerSupportsCancellation = true;
            this.workerArchive.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerArchive_DoWork);
            this.workerArchive.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerArchive_RunWorkerCompleted);
            // 
            // workerRecover
            // 
            this.workerRecover.WorkerReportsProgress = true;
            this.workerRecover.WorkerSupportsCancellation = true;
            this.workerRecover.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerRecover_DoWork);
            this.workerRecover.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerRecover_RunWorkerCompleted);
            this.workerRecover.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.workerRecover_ProgressChanged);
            // 
            // MakeBackup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(644, 320);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MakeBackup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Создание/восстановление копии базы данных";
            this.Load += new System.EventHandler(this.MakeBackup_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MakeBackup_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            this.kryptonPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panSettings)).EndInit();
            this.panSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panFile)).EndInit();
            this.panFile.ResumeLayout(false);
            this.panFile.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDates)).EndInit();
            this.panDates.ResumeLayout(false);
            this.panDates.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panBackupType)).EndInit();
            this.panBackupType.ResumeLayout(false);
            this.panBackupType.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonManager kryptonManager;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panSettings;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtBegin;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDtBegin;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDtEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panBackupType;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbConf;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbData;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnBackup;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panDates;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panFile;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblFile;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtFile;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectDir;
        private System.ComponentModel.BackgroundWorker workerTables;
        private System.ComponentModel.BackgroundWorker workerArchive;
        private System.ComponentModel.BackgroundWorker workerRecover;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtLog;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnRecover;
    }
}
