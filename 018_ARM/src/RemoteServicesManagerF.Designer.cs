namespace ARM
{
    partial class RemoteServicesManagerF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteServicesManagerF));
            this.pan = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.gbApp = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.btEditConf = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btShowLog = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btStartAsApp = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbStartType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.btStartType = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lStartS = new System.Windows.Forms.Label();
            this.btStartS = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lInstallS = new System.Windows.Forms.Label();
            this.btInstallS = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lServInfo = new System.Windows.Forms.Label();
            this.btGetInfo = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lService = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbServices = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btRefreshMan = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lDbVers = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.grManagers = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.nameDS = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dateDS = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sDt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sInfo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lSelManager = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panMain = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btRefreshDB = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lSeDB = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbSchema = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.krManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
            this.lStError = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pan)).BeginInit();
            this.pan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbApp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbApp.Panel)).BeginInit();
            this.gbApp.Panel.SuspendLayout();
            this.gbApp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbStartType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbServices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grManagers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).BeginInit();
            this.panMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbSchema)).BeginInit();
            this.SuspendLayout();
            // 
            // pan
            // 
            this.pan.Controls.Add(this.lStError);
            this.pan.Controls.Add(this.gbApp);
            this.pan.Controls.Add(this.cbStartType);
            this.pan.Controls.Add(this.btStartType);
            this.pan.Controls.Add(this.lStartS);
            this.pan.Controls.Add(this.btStartS);
            this.pan.Controls.Add(this.lInstallS);
            this.pan.Controls.Add(this.btInstallS);
            this.pan.Controls.Add(this.lServInfo);
            this.pan.Controls.Add(this.btGetInfo);
            this.pan.Controls.Add(this.kryptonPanel2);
            this.pan.Controls.Add(this.kryptonPanel1);
            this.pan.Controls.Add(this.panMain);
            this.pan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pan.Location = new System.Drawing.Point(0, 0);
            this.pan.Name = "pan";
            this.pan.Size = new System.Drawing.Size(589, 408);
            this.pan.TabIndex = 1;
            // 
            // gbApp
            // 
            this.gbApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbApp.Location = new System.Drawing.Point(7, 330);
            this.gbApp.Name = "gbApp";
            // 
            // gbApp.Panel
            // 
            this.gbApp.Panel.Controls.Add(this.btEditConf);
            this.gbApp.Panel.Controls.Add(this.btShowLog);
            this.gbApp.Panel.Controls.Add(this.btStartAsApp);
            this.gbApp.Size = new System.Drawing.Size(570, 61);
            this.gbApp.TabIndex = 91;
            this.gbApp.Values.Heading = "Check service/application";
            // 
            // btEditConf
            // 
            this.btEditConf.Location = new System.Drawing.Point(320, 3);
            this.btEditConf.Name = "btEditConf";
            this.btEditConf.Size = new System.Drawing.Size(137, 25);
            this.btEditConf.TabIndex = 92;
            this.btEditConf.Values.Text = "Edit Config File";
            this.btEditConf.Click += new System.EventHandler(this.btEditConf_Click);
            // 
            // btShowLog
            // 
            this.btShowLog.Location = new System.Drawing.Point(163, 3);
            this.btShowLog.Name = "btShowLog";
            this.btShowLog.Size = new System.Drawing.Size(137, 25);
            this.btShowLog.TabIndex = 91;
            this.btShowLog.Values.Text = "Show Log File";
            this.btShowLog.Click += new System.EventHandler(this.btShowLog_Click);
            // 
            // btStartAsApp
            // 
            this.btStartAsApp.Enabled = false;
            this.btStartAsApp.Location = new System.Drawing.Point(3, 3);
            this.btStartAsApp.Name = "btStartAsApp";
            this.btStartAsApp.Size = new System.Drawing.Size(137, 25);
            this.btStartAsApp.TabIndex = 90;
            this.btStartAsApp.Values.Text = "Start as App";
            this.btStartAsApp.Visible = false;
            // 
            // cbStartType
            // 
            this.cbStartType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbStartType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStartType.DropDownWidth = 181;
            this.cbStartType.Enabled = false;
            this.cbStartType.Items.AddRange(new object[] {
            "Auto (Deployed)",
            "Auto",
            "Manual",
            "Disabled"});
            this.cbStartType.Location = new System.Drawing.Point(172, 296);
            this.cbStartType.Name = "cbStartType";
            this.cbStartType.Size = new System.Drawing.Size(183, 21);
            this.cbStartType.TabIndex = 90;
            // 
            // btStartType
            // 
            this.btStartType.Enabled = false;
            this.btStartType.Location = new System.Drawing.Point(12, 294);
            this.btStartType.Name = "btStartType";
            this.btStartType.Size = new System.Drawing.Size(137, 25);
            this.btStartType.TabIndex = 89;
            this.btStartType.Values.Text = "Set start type";
            this.btStartType.Click += new System.EventHandler(this.btStartType_Click);
            // 
            // lStartS
            // 
            this.lStartS.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lStartS.BackColor = System.Drawing.Color.Transparent;
            this.lStartS.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lStartS.Location = new System.Drawing.Point(155, 246);
            this.lStartS.Name = "lStartS";
            this.lStartS.Size = new System.Drawing.Size(422, 36);
            this.lStartS.TabIndex = 88;
            this.lStartS.Text = "-";
            // 
            // btStartS
            // 
            this.btStartS.Enabled = false;
            this.btStartS.Location = new System.Drawing.Point(12, 250);
            this.btStartS.Name = "btStartS";
            this.btStartS.Size = new System.Drawing.Size(137, 25);
            this.btStartS.TabIndex = 87;
            this.btStartS.Values.Text = "Start service";
            this.btStartS.Click += new System.EventHandler(this.btStartS_Click);
            // 
            // lInstallS
            // 
            this.lInstallS.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lInstallS.BackColor = System.Drawing.Color.Transparent;
            this.lInstallS.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lInstallS.Location = new System.Drawing.Point(154, 204);
            this.lInstallS.Name = "lInstallS";
            this.lInstallS.Size = new System.Drawing.Size(423, 36);
            this.lInstallS.TabIndex = 86;
            this.lInstallS.Text = "-";
            // 
            // btInstallS
            // 
            this.btInstallS.Enabled = false;
            this.btInstallS.Location = new System.Drawing.Point(11, 209);
            this.btInstallS.Name = "btInstallS";
            this.btInstallS.Size = new System.Drawing.Size(137, 25);
            this.btInstallS.TabIndex = 85;
            this.btInstallS.Values.Text = "Install service";
            this.btInstallS.Click += new System.EventHandler(this.btInstallS_Click);
            // 
            // lServInfo
            // 
            this.lServInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lServInfo.BackColor = System.Drawing.Color.Transparent;
            this.lServInfo.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lServInfo.Location = new System.Drawing.Point(155, 165);
            this.lServInfo.Name = "lServInfo";
            this.lServInfo.Size = new System.Drawing.Size(422, 36);
            this.lServInfo.TabIndex = 84;
            this.lServInfo.Text = "-";
            // 
            // btGetInfo
            // 
            this.btGetInfo.Enabled = false;
            this.btGetInfo.Location = new System.Drawing.Point(12, 171);
            this.btGetInfo.Name = "btGetInfo";
            this.btGetInfo.Size = new System.Drawing.Size(137, 25);
            this.btGetInfo.TabIndex = 83;
            this.btGetInfo.Values.Text = "Get service info";
            this.btGetInfo.Click += new System.EventHandler(this.btGetInfo_Click);
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.lService);
            this.kryptonPanel2.Controls.Add(this.cbServices);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 127);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(3);
            this.kryptonPanel2.Size = new System.Drawing.Size(589, 29);
            this.kryptonPanel2.TabIndex = 6;
            // 
            // lService
            // 
            this.lService.Location = new System.Drawing.Point(7, 4);
            this.lService.Name = "lService";
            this.lService.Size = new System.Drawing.Size(87, 20);
            this.lService.TabIndex = 76;
            this.lService.Values.Text = "Select Service:";
            // 
            // cbServices
            // 
            this.cbServices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbServices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbServices.DropDownWidth = 181;
            this.cbServices.Location = new System.Drawing.Point(121, 4);
            this.cbServices.Name = "cbServices";
            this.cbServices.Size = new System.Drawing.Size(456, 21);
            this.cbServices.TabIndex = 3;
            this.cbServices.SelectedIndexChanged += new System.EventHandler(this.cbServices_SelectedIndexChanged);
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.btRefreshMan);
            this.kryptonPanel1.Controls.Add(this.lDbVers);
            this.kryptonPanel1.Controls.Add(this.grManagers);
            this.kryptonPanel1.Controls.Add(this.lSelManager);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 29);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Padding = new System.Windows.Forms.Padding(3);
            this.kryptonPanel1.Size = new System.Drawing.Size(589, 98);
            this.kryptonPanel1.TabIndex = 5;
            // 
            // btRefreshMan
            // 
            this.btRefreshMan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRefreshMan.Location = new System.Drawing.Point(558, 6);
            this.btRefreshMan.Name = "btRefreshMan";
            this.btRefreshMan.Size = new System.Drawing.Size(25, 25);
            this.btRefreshMan.TabIndex = 111;
            this.btRefreshMan.Values.Image = ((System.Drawing.Image)(resources.GetObject("btRefreshMan.Values.Image")));
            this.btRefreshMan.Values.Text = "";
            this.btRefreshMan.Click += new System.EventHandler(this.btRefreshMan_Click);
            // 
            // lDbVers
            // 
            this.lDbVers.Location = new System.Drawing.Point(7, 1);
            this.lDbVers.Name = "lDbVers";
            this.lDbVers.Size = new System.Drawing.Size(37, 20);
            this.lDbVers.TabIndex = 110;
            this.lDbVers.Values.Text = "Vers:";
            // 
            // grManagers
            // 
            this.grManagers.AllowUserToAddRows = false;
            this.grManagers.AllowUserToDeleteRows = false;
            this.grManagers.AllowUserToResizeRows = false;
            this.grManagers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grManagers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grManagers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDS,
            this.dateDS,
            this.sDt,
            this.sInfo});
            this.grManagers.Location = new System.Drawing.Point(121, 6);
            this.grManagers.MultiSelect = false;
            this.grManagers.Name = "grManagers";
            this.grManagers.ReadOnly = true;
            this.grManagers.RowHeadersVisible = false;
            this.grManagers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grManagers.Size = new System.Drawing.Size(432, 87);
            this.grManagers.TabIndex = 109;
            this.grManagers.SelectionChanged += new System.EventHandler(this.grManagers_SelectionChanged);
            // 
            // nameDS
            // 
            this.nameDS.DataPropertyName = "modId";
            this.nameDS.FillWeight = 8F;
            this.nameDS.HeaderText = "Id";
            this.nameDS.Name = "nameDS";
            this.nameDS.ReadOnly = true;
            // 
            // dateDS
            // 
            this.dateDS.DataPropertyName = "modName";
            this.dateDS.FillWeight = 40F;
            this.dateDS.HeaderText = "Host (IP address)";
            this.dateDS.Name = "dateDS";
            this.dateDS.ReadOnly = true;
            // 
            // sDt
            // 
            this.sDt.FillWeight = 30F;
            this.sDt.HeaderText = "Start date";
            this.sDt.Name = "sDt";
            this.sDt.ReadOnly = true;
            // 
            // sInfo
            // 
            this.sInfo.FillWeight = 25F;
            this.sInfo.HeaderText = "Info";
            this.sInfo.Name = "sInfo";
            this.sInfo.ReadOnly = true;
            // 
            // lSelManager
            // 
            this.lSelManager.Location = new System.Drawing.Point(7, 30);
            this.lSelManager.Name = "lSelManager";
            this.lSelManager.Size = new System.Drawing.Size(90, 36);
            this.lSelManager.TabIndex = 76;
            this.lSelManager.Values.Text = "Select Services\r\nManager:";
            // 
            // panMain
            // 
            this.panMain.Controls.Add(this.btRefreshDB);
            this.panMain.Controls.Add(this.lSeDB);
            this.panMain.Controls.Add(this.cbSchema);
            this.panMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.panMain.Location = new System.Drawing.Point(0, 0);
            this.panMain.Name = "panMain";
            this.panMain.Padding = new System.Windows.Forms.Padding(3);
            this.panMain.Size = new System.Drawing.Size(589, 29);
            this.panMain.TabIndex = 1;
            // 
            // btRefreshDB
            // 
            this.btRefreshDB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRefreshDB.Location = new System.Drawing.Point(558, 2);
            this.btRefreshDB.Name = "btRefreshDB";
            this.btRefreshDB.Size = new System.Drawing.Size(25, 25);
            this.btRefreshDB.TabIndex = 112;
            this.btRefreshDB.Values.Image = ((System.Drawing.Image)(resources.GetObject("btRefreshDB.Values.Image")));
            this.btRefreshDB.Values.Text = "";
            this.btRefreshDB.Click += new System.EventHandler(this.btRefreshDB_Click);
            // 
            // lSeDB
            // 
            this.lSeDB.Location = new System.Drawing.Point(7, 4);
            this.lSeDB.Name = "lSeDB";
            this.lSeDB.Size = new System.Drawing.Size(99, 20);
            this.lSeDB.TabIndex = 76;
            this.lSeDB.Values.Text = "Select DataBase:";
            // 
            // cbSchema
            // 
            this.cbSchema.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSchema.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSchema.DropDownWidth = 181;
            this.cbSchema.Location = new System.Drawing.Point(121, 4);
            this.cbSchema.Name = "cbSchema";
            this.cbSchema.Size = new System.Drawing.Size(432, 21);
            this.cbSchema.TabIndex = 3;
            this.cbSchema.SelectedIndexChanged += new System.EventHandler(this.cbSchema_SelectedIndexChanged);
            // 
            // krManager
            // 
            this.krManager.GlobalPaletteMode = ComponentFactory.Krypton.Toolkit.PaletteModeManager.Office2007Blue;
            // 
            // lStError
            // 
            this.lStError.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lStError.BackColor = System.Drawing.Color.Transparent;
            this.lStError.ForeColor = System.Drawing.Color.Red;
            this.lStError.Location = new System.Drawing.Point(368, 298);
            this.lStError.Name = "lStError";
            this.lStError.Size = new System.Drawing.Size(207, 35);
            this.lStError.TabIndex = 92;
            this.lStError.Text = "-";
            this.lStError.Visible = false;
            // 
            // RemoteServicesManagerF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 408);
            this.Controls.Add(this.pan);
            this.Name = "RemoteServicesManagerF";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RemoteServicesManagerF";
            this.Load += new System.EventHandler(this.RemoteServicesManagerF_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pan)).EndInit();
            this.pan.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gbApp.Panel)).EndInit();
            this.gbApp.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gbApp)).EndInit();
            this.gbApp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbStartType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbServices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grManagers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).EndInit();
            this.panMain.ResumeLayout(false);
            this.panMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbSchema)).EndInit();
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel pan;
        private ComponentFactory.Krypton.Toolkit.KryptonManager krManager;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panMain;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lSeDB;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbSchema;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lSelManager;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lService;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbServices;
        private System.Windows.Forms.Label lServInfo;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btGetInfo;
        private System.Windows.Forms.Label lInstallS;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btInstallS;
        private System.Windows.Forms.Label lStartS;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStartS;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbStartType;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStartType;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbApp;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStartAsApp;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btEditConf;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btShowLog;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grManagers;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDS;
        private System.Windows.Forms.DataGridViewTextBoxColumn dateDS;
        private System.Windows.Forms.DataGridViewTextBoxColumn sDt;
        private System.Windows.Forms.DataGridViewTextBoxColumn sInfo;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lDbVers;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btRefreshMan;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btRefreshDB;
        private System.Windows.Forms.Label lStError;
    }
}
