namespace ARM
{
    partial class MainF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainF));
            this.btCheckService = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lState = new System.Windows.Forms.Label();
            this.lInstallUn = new System.Windows.Forms.Label();
            this.btInstallUninstall = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lStartStop = new System.Windows.Forms.Label();
            this.btStartStop = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbService = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lServName = new System.Windows.Forms.Label();
            this.btSetStartType = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbStartType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lServInfo = new System.Windows.Forms.Label();
            this.btEditServices = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.gbCheckApp = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.btEditConf = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btStartApp = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btGetLog = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.TC = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.tabService = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.tabSettings = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.tbLog = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.statusLab = new System.Windows.Forms.Label();
            this.cbUseDB = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.tabRemote = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.krManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.cbService)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbStartType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbCheckApp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbCheckApp.Panel)).BeginInit();
            this.gbCheckApp.Panel.SuspendLayout();
            this.gbCheckApp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TC)).BeginInit();
            this.TC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabService)).BeginInit();
            this.tabService.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabSettings)).BeginInit();
            this.tabSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabRemote)).BeginInit();
            this.SuspendLayout();
            // 
            // btCheckService
            // 
            this.btCheckService.Location = new System.Drawing.Point(21, 113);
            this.btCheckService.Name = "btCheckService";
            this.btCheckService.Size = new System.Drawing.Size(159, 24);
            this.btCheckService.TabIndex = 0;
            this.btCheckService.Values.Text = "Check service (status)";
            this.btCheckService.Click += new System.EventHandler(this.btCheckService_Click);
            // 
            // lState
            // 
            this.lState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lState.BackColor = System.Drawing.Color.Transparent;
            this.lState.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lState.Location = new System.Drawing.Point(216, 114);
            this.lState.Name = "lState";
            this.lState.Size = new System.Drawing.Size(380, 46);
            this.lState.TabIndex = 1;
            this.lState.Text = "-";
            // 
            // lInstallUn
            // 
            this.lInstallUn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lInstallUn.BackColor = System.Drawing.Color.Transparent;
            this.lInstallUn.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lInstallUn.Location = new System.Drawing.Point(216, 160);
            this.lInstallUn.Name = "lInstallUn";
            this.lInstallUn.Size = new System.Drawing.Size(380, 46);
            this.lInstallUn.TabIndex = 3;
            this.lInstallUn.Text = "-";
            // 
            // btInstallUninstall
            // 
            this.btInstallUninstall.Enabled = false;
            this.btInstallUninstall.Location = new System.Drawing.Point(21, 159);
            this.btInstallUninstall.Name = "btInstallUninstall";
            this.btInstallUninstall.Size = new System.Drawing.Size(159, 24);
            this.btInstallUninstall.TabIndex = 2;
            this.btInstallUninstall.Values.Text = "Install service";
            this.btInstallUninstall.Click += new System.EventHandler(this.btInstallUninstall_Click);
            // 
            // lStartStop
            // 
            this.lStartStop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lStartStop.BackColor = System.Drawing.Color.Transparent;
            this.lStartStop.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lStartStop.Location = new System.Drawing.Point(216, 206);
            this.lStartStop.Name = "lStartStop";
            this.lStartStop.Size = new System.Drawing.Size(380, 46);
            this.lStartStop.TabIndex = 7;
            this.lStartStop.Text = "-";
            // 
            // btStartStop
            // 
            this.btStartStop.Enabled = false;
            this.btStartStop.Location = new System.Drawing.Point(21, 206);
            this.btStartStop.Name = "btStartStop";
            this.btStartStop.Size = new System.Drawing.Size(159, 24);
            this.btStartStop.TabIndex = 6;
            this.btStartStop.Values.Text = "Start service";
            this.btStartStop.Click += new System.EventHandler(this.btStartStop_Click);
            // 
            // cbService
            // 
            this.cbService.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbService.DropDownWidth = 541;
            this.cbService.FormattingEnabled = true;
            this.cbService.Items.AddRange(new object[] {
            "1. Опитувач (Requester)",
            "2. Сервер макетів (MailServer)",
            "3. Сервіс оновлень клієнтів ЕЦ (ecFileService)",
            "4. Сервер розрахунків (DataBaseInspector)",
            "5. Сервіс бекапів БД (calriVex)",
            ""});
            this.cbService.Location = new System.Drawing.Point(21, 37);
            this.cbService.Name = "cbService";
            this.cbService.Size = new System.Drawing.Size(547, 21);
            this.cbService.TabIndex = 18;
            this.cbService.SelectedIndexChanged += new System.EventHandler(this.cbService_SelectedIndexChanged);
            // 
            // lServName
            // 
            this.lServName.AutoSize = true;
            this.lServName.BackColor = System.Drawing.Color.Transparent;
            this.lServName.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lServName.Location = new System.Drawing.Point(18, 17);
            this.lServName.Name = "lServName";
            this.lServName.Size = new System.Drawing.Size(74, 13);
            this.lServName.TabIndex = 19;
            this.lServName.Text = "Select service";
            // 
            // btSetStartType
            // 
            this.btSetStartType.Enabled = false;
            this.btSetStartType.Location = new System.Drawing.Point(21, 258);
            this.btSetStartType.Name = "btSetStartType";
            this.btSetStartType.Size = new System.Drawing.Size(159, 24);
            this.btSetStartType.TabIndex = 20;
            this.btSetStartType.Values.Text = "Set Start Type";
            this.btSetStartType.EnabledChanged += new System.EventHandler(this.btSetStartType_EnabledChanged);
            this.btSetStartType.Click += new System.EventHandler(this.btSetStartType_Click);
            // 
            // cbStartType
            // 
            this.cbStartType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStartType.DropDownWidth = 158;
            this.cbStartType.Enabled = false;
            this.cbStartType.FormattingEnabled = true;
            this.cbStartType.Items.AddRange(new object[] {
            "Auto (Deployed)",
            "Auto",
            "Manual",
            "Disabled"});
            this.cbStartType.Location = new System.Drawing.Point(219, 259);
            this.cbStartType.Name = "cbStartType";
            this.cbStartType.Size = new System.Drawing.Size(158, 21);
            this.cbStartType.TabIndex = 21;
            // 
            // lServInfo
            // 
            this.lServInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lServInfo.BackColor = System.Drawing.Color.Transparent;
            this.lServInfo.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lServInfo.Location = new System.Drawing.Point(19, 71);
            this.lServInfo.Name = "lServInfo";
            this.lServInfo.Size = new System.Drawing.Size(518, 39);
            this.lServInfo.TabIndex = 22;
            this.lServInfo.Text = "-";
            // 
            // btEditServices
            // 
            this.btEditServices.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btEditServices.Location = new System.Drawing.Point(568, 36);
            this.btEditServices.Name = "btEditServices";
            this.btEditServices.Size = new System.Drawing.Size(28, 23);
            this.btEditServices.TabIndex = 23;
            this.btEditServices.Values.Image = ((System.Drawing.Image)(resources.GetObject("btEditServices.Values.Image")));
            this.btEditServices.Click += new System.EventHandler(this.btEditServices_Click);
            // 
            // gbCheckApp
            // 
            this.gbCheckApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbCheckApp.Location = new System.Drawing.Point(12, 296);
            this.gbCheckApp.Name = "gbCheckApp";
            // 
            // gbCheckApp.Panel
            // 
            this.gbCheckApp.Panel.Controls.Add(this.btEditConf);
            this.gbCheckApp.Panel.Controls.Add(this.btStartApp);
            this.gbCheckApp.Panel.Controls.Add(this.btGetLog);
            this.gbCheckApp.Size = new System.Drawing.Size(584, 66);
            this.gbCheckApp.TabIndex = 25;
            this.gbCheckApp.Values.Heading = "Check service/application";
            // 
            // btEditConf
            // 
            this.btEditConf.Location = new System.Drawing.Point(403, 8);
            this.btEditConf.Name = "btEditConf";
            this.btEditConf.Size = new System.Drawing.Size(158, 24);
            this.btEditConf.TabIndex = 3;
            this.btEditConf.Values.Text = "Edit Conf file";
            this.btEditConf.Click += new System.EventHandler(this.btEditConf_Click);
            // 
            // btStartApp
            // 
            this.btStartApp.Location = new System.Drawing.Point(8, 8);
            this.btStartApp.Name = "btStartApp";
            this.btStartApp.Size = new System.Drawing.Size(158, 24);
            this.btStartApp.TabIndex = 1;
            this.btStartApp.Values.Text = "Start as App";
            this.btStartApp.Click += new System.EventHandler(this.btStartApp_Click);
            // 
            // btGetLog
            // 
            this.btGetLog.Location = new System.Drawing.Point(205, 8);
            this.btGetLog.Name = "btGetLog";
            this.btGetLog.Size = new System.Drawing.Size(158, 24);
            this.btGetLog.TabIndex = 2;
            this.btGetLog.Values.Text = "Show Log file";
            this.btGetLog.Click += new System.EventHandler(this.btGetLog_Click);
            // 
            // TC
            // 
            this.TC.AllowPageReorder = false;
            this.TC.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TC.Location = new System.Drawing.Point(0, 0);
            this.TC.Name = "TC";
            this.TC.PageBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.TC.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.tabService,
            this.tabSettings,
            this.tabRemote});
            this.TC.SelectedIndex = 0;
            this.TC.Size = new System.Drawing.Size(614, 396);
            this.TC.TabIndex = 26;
            this.TC.SelectedPageChanged += new System.EventHandler(this.TC_SelectedIndexChanged);
            // 
            // tabService
            // 
            this.tabService.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabService.Controls.Add(this.lServName);
            this.tabService.Controls.Add(this.gbCheckApp);
            this.tabService.Controls.Add(this.btCheckService);
            this.tabService.Controls.Add(this.btEditServices);
            this.tabService.Controls.Add(this.lState);
            this.tabService.Controls.Add(this.lServInfo);
            this.tabService.Controls.Add(this.btInstallUninstall);
            this.tabService.Controls.Add(this.cbStartType);
            this.tabService.Controls.Add(this.lInstallUn);
            this.tabService.Controls.Add(this.btSetStartType);
            this.tabService.Controls.Add(this.btStartStop);
            this.tabService.Controls.Add(this.lStartStop);
            this.tabService.Controls.Add(this.cbService);
            this.tabService.Flags = 65534;
            this.tabService.LastVisibleSet = true;
            this.tabService.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabService.Name = "tabService";
            this.tabService.Padding = new System.Windows.Forms.Padding(3);
            this.tabService.Size = new System.Drawing.Size(612, 369);
            this.tabService.Text = "Service";
            this.tabService.ToolTipTitle = "Page ToolTip";
            this.tabService.UniqueName = "1BAA0E9050B342BB3090695774B73C45";
            // 
            // tabSettings
            // 
            this.tabSettings.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabSettings.Controls.Add(this.tbLog);
            this.tabSettings.Controls.Add(this.statusLab);
            this.tabSettings.Controls.Add(this.cbUseDB);
            this.tabSettings.Flags = 65534;
            this.tabSettings.LastVisibleSet = true;
            this.tabSettings.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabSettings.Size = new System.Drawing.Size(612, 369);
            this.tabSettings.Text = "Settings and Log";
            this.tabSettings.ToolTipTitle = "Page ToolTip";
            this.tabSettings.UniqueName = "D0C51CB2AD2A4685338708B549E467FB";
            // 
            // tbLog
            // 
            this.tbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbLog.Location = new System.Drawing.Point(3, 84);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.Size = new System.Drawing.Size(605, 282);
            this.tbLog.TabIndex = 2;
            // 
            // statusLab
            // 
            this.statusLab.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusLab.BackColor = System.Drawing.Color.Transparent;
            this.statusLab.ForeColor = System.Drawing.Color.Navy;
            this.statusLab.Location = new System.Drawing.Point(25, 48);
            this.statusLab.Name = "statusLab";
            this.statusLab.Size = new System.Drawing.Size(566, 28);
            this.statusLab.TabIndex = 1;
            this.statusLab.Text = "DataBase: ";
            // 
            // cbUseDB
            // 
            this.cbUseDB.Location = new System.Drawing.Point(28, 19);
            this.cbUseDB.Name = "cbUseDB";
            this.cbUseDB.Size = new System.Drawing.Size(183, 20);
            this.cbUseDB.TabIndex = 0;
            this.cbUseDB.Values.Text = "Management using DataBase";
            this.cbUseDB.CheckedChanged += new System.EventHandler(this.cbUseDB_CheckedChanged);
            // 
            // tabRemote
            // 
            this.tabRemote.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabRemote.Flags = 65534;
            this.tabRemote.LastVisibleSet = true;
            this.tabRemote.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabRemote.Name = "tabRemote";
            this.tabRemote.Size = new System.Drawing.Size(612, 369);
            this.tabRemote.Text = "Remote Manager";
            this.tabRemote.ToolTipTitle = "Page ToolTip";
            this.tabRemote.UniqueName = "F2E0498ACBE54589129C6D421BF195C1";
            // 
            // krManager
            // 
            this.krManager.GlobalPaletteMode = ComponentFactory.Krypton.Toolkit.PaletteModeManager.Office2007Blue;
            // 
            // MainF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(614, 396);
            this.Controls.Add(this.TC);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(510, 435);
            this.Name = "MainF";
            this.Text = "RalroLor Services Manager";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainF_FormClosed);
            this.Load += new System.EventHandler(this.MainF_Load);
            ((System.ComponentModel.ISupportInitialize)(this.cbService)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbStartType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbCheckApp.Panel)).EndInit();
            this.gbCheckApp.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gbCheckApp)).EndInit();
            this.gbCheckApp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TC)).EndInit();
            this.TC.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabService)).EndInit();
            this.tabService.ResumeLayout(false);
            this.tabService.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabSettings)).EndInit();
            this.tabSettings.ResumeLayout(false);
            this.tabSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabRemote)).EndInit();
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonButton btCheckService;
        private System.Windows.Forms.Label lState;
        private System.Windows.Forms.Label lInstallUn;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btInstallUninstall;
        private System.Windows.Forms.Label lStartStop;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStartStop;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbService;
        private System.Windows.Forms.Label lServName;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btSetStartType;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbStartType;
        private System.Windows.Forms.Label lServInfo;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btEditServices;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbCheckApp;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStartApp;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btGetLog;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btEditConf;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator TC;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabService;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabSettings;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbUseDB;
        private System.Windows.Forms.Label statusLab;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbLog;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabRemote;
        private ComponentFactory.Krypton.Toolkit.KryptonManager krManager;
    }
}
