using System;
using System.Drawing;
using System.Windows.Forms;
using ARM;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

namespace Mailer
	{
	partial class Makets
		{
		private void btnWebSelectSign_Click(object sender, EventArgs e)
			{
			using (var frm = new ARM.VocESign(ARM.MainVar.localDM, false, true))
				if (frm.ShowDialog() == DialogResult.OK && frm.SelectedId != null)
					{
					txtWebUsedSign.Tag = frm.SelectedId;
					txtWebUsedSign.Text = frm.SelectedName;
					}
			}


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

        private System.ComponentModel.IContainer components = null;

        // The layout: the trees of tasks and transports on the left, on the right the tasks with
        // their objects, or the transports with the form of the selected one.
        private KryptonSplitContainer spMainCont, spRightMakets, spRightTransports;
        private KryptonNavigator TCTree;
        private KryptonHeaderGroup HGMakets;
        private KryptonComboBox cbbMaketsTreeMode, cbbMaketsFilter;
        private SortButton sortBtn, sortBtnTransports;
        private KryptonTreeView tvMakets, tvTransports;
        private ContextMenuStrip mnMakets, mnTransport;
        private ToolStripMenuItem mnAddDir, mnDelDir, mnRenameDir, mnAddTask, mnEditTask, mnCopyTask, mnCopyFull, mnCopyEmpty, mnDelTask, mnRunTask;
        private ToolStripMenuItem mnAddTr, mnCopyTr, mnDelTr, mnRunTr;
        private KryptonLabel lblMaket, lblObjects;
        private KryptonButton btnNewMaket, btnEditMaket, btnDelMaket, btnRunMaket, btnAddObjects, btnDelObjects;
        private KryptonDropButton btnCopyMaket;
        private ContextMenuStrip cmsCopyMaket;
        private KryptonDataGridView GrdMakets, GrdObjects, GrdTransports;
        private DataGridViewTextBoxColumn idtask, taskname, maketname, transportname, direction, idmaket, serials, eics;
        private DataGridViewCheckBoxColumn colChoose;
        private DataGridViewTextBoxColumn colCode, colCodeInMaket, colName, colSerialNum, colEIC, colCallNum, colOrderNum;
        private DataGridViewComboBoxColumn colDirection;
        private DataGridViewTextBoxColumn colTrId, colTrName, colTrDir;
        private DataGridViewImageColumn colTrImg;
        private KryptonTextBox txtFindObjects;
        private GridFilter cpMakets, cpFider;

        // The transport's form.
        private KryptonPanel panTransport;
        private KryptonTextBox txtTransportName, txtInBox, txtOutBox;
        private KryptonComboBox cbbTransportType, cbbPeriodity;
        private GroupBox grbDirection, grbEmail, grbPOP3, grbFtp, grbUPPD, grbWebAPI, grbWebPreinstalled, grbWebResponse, grbWebSign;
        private KryptonRadioButton rbtIncom, rbtOutcom, rbtEmailInBody, rbtEmailInAttachment, krbPOP, krbIMAP;
        private KryptonPanel panDays;
        private KryptonCheckBox chbMonday, chbTuesday, chbWednesday, chbThursday, chbFriday, chbSaturday, chbSunday;
        private KryptonNumericUpDown nudMonthDay, nudStartHours, nudStartMinutes, nudFinishHours, nudFinishMinutes, nudRetryNumb, nudSector;
        private KryptonLabel lblMonthDay, lblRetryNumb;
        private KryptonCheckBox chbContinuously, chbToFirstSuccessSend;
        private KryptonButton btnInBox, btnOutBox, btnAddEdit, btnCancel, btnAddTransport, btnCopyTransport, btnDelTransport, btnRunTransport, btnTestEmail;
        private KryptonTextBox txtEmailSender, txtPop3Server, txtPop3Port, txtPop3Login, txtPop3Pass, txtSmtpServer, txtSmtpPort, txtSmtpLogin, txtSmtpPassword, txtSmtpDomain;
        private KryptonTextBox txtProxyAddress, txtProxyPort, txtProxyLogin, txtProxyPassword;
        private KryptonComboBox cbbEmailCodepage, cbbPop3SecureOptions, cbbSmtpSecureOptions, cbbSmtpAuthType;
        private KryptonCheckBox chbUUEncode, chbOneSmtpPop3Password, chbDelAfterRead, chbPop3SSL, chbSmtpSSL, chbOldSendingType, chbUseProxy;
        private KryptonTextBox txtFtpAddress, txtFtpPort, txtFtpPath, txtFtpLogin, txtFtpPassword;
        private KryptonComboBox cbTypeFTP;
        private KryptonLabel lblFtpAddressExample, lblFtpPathExample, lblTestEmail;
        private KryptonTextBox txtUppdAddress, txtUppdPort, txtUppdUser, txtUppdPassword;
        private KryptonDropButton btnWebPreinstalled;
        private ContextMenuStrip cmsWebPreinstalled;
        private KryptonLabel lblWebMethod, lblWebContentType, lblWebAuthType;
        private KryptonComboBox cbbWebMethod, cbbWebAuthType;
        private KryptonTextBox txtWebContentType, txtWebUrl, txtWebUser, txtWebPassword, txtWebResponseOk, txtWebResponseFail, txtWebErrorTag, txtWebUsedSign;
        private KryptonCheckBox cbbWebUseSign;
        private KryptonButton btnWebSelectSign;
        private DataGridView grdUrlParams;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            Text = CommonResource.cMakets;
            Size = new Size(1100, 720);
            StartPosition = FormStartPosition.CenterScreen;

            // Menus of the trees.
            mnMakets = new ContextMenuStrip(components);
            mnAddDir = Item(mnMakets.Items, "Add folder", mnAddDir_Click);
            mnRenameDir = Item(mnMakets.Items, "Rename folder", mnRenameDir_Click);
            mnDelDir = Item(mnMakets.Items, "Delete folder", mnDelDir_Click);
            mnAddTask = Item(mnMakets.Items, "Add task", mnAddTask_Click);
            mnEditTask = Item(mnMakets.Items, CommonResource.btEdit, mnEditTask_Click);
            mnCopyTask = Item(mnMakets.Items, "Copy task", null);
            mnCopyFull = Item(mnCopyTask.DropDownItems, "With objects", mnCopyFull_Click);
            mnCopyEmpty = Item(mnCopyTask.DropDownItems, "Without objects", mnCopyEmpty_Click);
            mnDelTask = Item(mnMakets.Items, CommonResource.btDelete, mnDelTask_Click);
            mnRunTask = Item(mnMakets.Items, "Run", mnRunTask_Click);
            mnMakets.Opening += mnMakets_Opening;
            mnTransport = new ContextMenuStrip(components);
            mnAddTr = Item(mnTransport.Items, "Add transport", mnAddTr_Click);
            mnCopyTr = Item(mnTransport.Items, "Copy transport", mnCopyTr_Click);
            mnDelTr = Item(mnTransport.Items, CommonResource.btDelete, mnDelTr_Click);
            mnRunTr = Item(mnTransport.Items, "Run", mnRunTr_Click);
            mnTransport.Opening += mnTransport_Opening;

            // Left: the trees.
            spMainCont = new KryptonSplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1, SplitterDistance = 280 };
            TCTree = new KryptonNavigator { Dock = DockStyle.Fill };
            var pgMakets = new KryptonPage { Text = CommonResource.cMakets };
            var pgTransports = new KryptonPage { Text = "Transports" };
            TCTree.Pages.AddRange(new[] { pgMakets, pgTransports });
            TCTree.SelectedIndexChanged += TCTree_SelectedIndexChanged;
            HGMakets = new KryptonHeaderGroup { Dock = DockStyle.Top, Height = 51, HeaderVisibleSecondary = false };
            HGMakets.ValuesPrimary.Heading = "View";
            cbbMaketsTreeMode = new KryptonComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
            cbbMaketsTreeMode.Items.AddRange(new object[] { "By transport", "By format", "By direction", "By folder" });
            cbbMaketsTreeMode.SelectedIndexChanged += cbbMaketsTreeMode_SelectedIndexChanged;
            sortBtn = new SortButton { Dock = DockStyle.Right };
            sortBtn.BtnSortClickEvent += (s, e) => ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode);
            HGMakets.Panel.Controls.Add(cbbMaketsTreeMode);
            HGMakets.Panel.Controls.Add(sortBtn);
            tvMakets = new KryptonTreeView { Dock = DockStyle.Fill, HideSelection = false, ContextMenuStrip = mnMakets, ImageList = MainVar.ilConfTree };
            tvMakets.AfterSelect += tvMakets_AfterSelect;
            tvMakets.NodeMouseClick += tvMakets_NodeMouseClick;
            tvMakets.MouseDown += tvMakets_MouseDown;
            pgMakets.Controls.Add(tvMakets);
            pgMakets.Controls.Add(HGMakets);
            tvTransports = new KryptonTreeView { Dock = DockStyle.Fill, HideSelection = false, ContextMenuStrip = mnTransport, ImageList = MainVar.ilConfTree };
            tvTransports.AfterSelect += tvTransports_AfterSelect;
            tvTransports.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) tvTransports.SelectedNode = e.Node; };
            sortBtnTransports = new SortButton { Dock = DockStyle.Top };
            sortBtnTransports.BtnSortClickEvent += sortBtnTransports_BtnSortClickEvent;
            pgTransports.Controls.Add(tvTransports);
            pgTransports.Controls.Add(sortBtnTransports);
            spMainCont.Panel1.Controls.Add(TCTree);

            // Right: the tasks and their objects.
            spRightMakets = new KryptonSplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 300 };
            lblMaket = new KryptonLabel { Text = CommonResource.cMakets, AutoSize = true };
            btnNewMaket = Button(CommonResource.cAddElement, btNewMaket_Click);
            btnEditMaket = Button(CommonResource.btEdit, btEditMaket_Click);
            cmsCopyMaket = new ContextMenuStrip(components);
            Item(cmsCopyMaket.Items, "With objects", tsmiFull_Click);
            Item(cmsCopyMaket.Items, "Without objects", tsmiEmpty_Click);
            btnCopyMaket = new KryptonDropButton { Text = "Copy", AutoSize = true, ContextMenuStrip = cmsCopyMaket };
            btnCopyMaket.Click += (s, e) => btnCopyMaket.PerformDropDown();
            btnDelMaket = Button(CommonResource.btDelete, btDelMaket_Click);
            btnRunMaket = Button("Run", (s, e) => { if (GrdMakets.CurrentRow != null) RunMakets(new System.Collections.Generic.List<int> { Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value) }, false); });
            cbbMaketsFilter = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
            cbbMaketsFilter.Items.AddRange(new object[] { "All", "Sending", "Receiving" });
            cpMakets = new GridFilter { Width = 220 };
            var barMakets = Bar(lblMaket, btnNewMaket, btnEditMaket, btnCopyMaket, btnDelMaket, btnRunMaket, cbbMaketsFilter, cpMakets);
            GrdMakets = Grid();
            idtask = TextColumn("idtask", "Id", false, 50);
            taskname = TextColumn("taskname", "Task", true, 260);
            maketname = TextColumn("maketname", "Format", true, 180);
            transportname = TextColumn("transportname", "Transport", true, 160);
            direction = TextColumn("direction", "Dir", true, 40);
            idmaket = TextColumn("idmaket", "idmaket", false, 50);
            serials = TextColumn("serials", "serials", false, 50);
            eics = TextColumn("eics", "eics", false, 50);
            GrdMakets.Columns.AddRange(new DataGridViewColumn[] { idtask, taskname, maketname, transportname, direction, idmaket, serials, eics });
            GrdMakets.CellEnter += GrdMakets_CellEnter;
            GrdMakets.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) btEditMaket_Click(s, e); };
            spRightMakets.Panel1.Controls.Add(GrdMakets);
            spRightMakets.Panel1.Controls.Add(barMakets);

            lblObjects = new KryptonLabel { Text = CommonResource.lblMaketObj, AutoSize = true };
            btnAddObjects = Button(CommonResource.cAddElement, btnAddObjects_Click);
            btnDelObjects = Button(CommonResource.btDelete, btnDelObjects_Click);
            txtFindObjects = new KryptonTextBox { Width = 160 };
            txtFindObjects.TextChanged += txtFindObjects_TextChanged;
            cpFider = new GridFilter { Width = 220 };
            var barObjects = Bar(lblObjects, btnAddObjects, btnDelObjects, txtFindObjects, cpFider);
            GrdObjects = Grid();
            GrdObjects.ReadOnly = false;
            colChoose = new DataGridViewCheckBoxColumn { Name = "colChoose", HeaderText = string.Empty, Width = 30 };
            colCode = TextColumn("colCode", "Id", true, 60);
            colCodeInMaket = TextColumn("colCodeInMaket", "Code in layout", true, 110);
            colName = TextColumn("colName", "Name", true, 260);
            colSerialNum = TextColumn("colSerialNum", "Serial", true, 110);
            colEIC = TextColumn("colEIC", "EIC", true, 120);
            colCallNum = TextColumn("colCallNum", "Call number", false, 80);
            colDirection = new DataGridViewComboBoxColumn { Name = "colDirection", HeaderText = "Direction", Width = 90, Visible = false };
            colDirection.Items.AddRange("All", "A+", "A-", "R+", "R-");
            colOrderNum = TextColumn("colOrderNum", "No", true, 50);
            foreach (var c in new DataGridViewColumn[] { colCode, colName, colSerialNum, colEIC, colCallNum })
                c.ReadOnly = true;
            GrdObjects.Columns.AddRange(new DataGridViewColumn[] { colChoose, colCode, colCodeInMaket, colName, colSerialNum, colEIC, colCallNum, colDirection, colOrderNum });
            GrdObjects.CellBeginEdit += (s, e) => cellValueBeforeEdit = GrdObjects[e.ColumnIndex, e.RowIndex].Value;
            GrdObjects.CellEndEdit += GrdObjects_CellEndEdit;
            GrdObjects.ColumnHeaderMouseClick += GrdObjects_ColumnHeaderMouseClick;
            spRightMakets.Panel2.Controls.Add(GrdObjects);
            spRightMakets.Panel2.Controls.Add(barObjects);

            // Right: the transports and the form of the selected one.
            spRightTransports = new KryptonSplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 200, Visible = false };
            spRightTransports.SplitterMoved += spRightTransports_SplitterMoved;
            btnAddTransport = Button(CommonResource.cAddElement, btnAddTransport_Click);
            btnCopyTransport = Button("Copy", btnCopyTransport_Click);
            btnDelTransport = Button(CommonResource.btDelete, btnDelTransport_Click);
            btnRunTransport = Button("Run", btnRunTransport_Click);
            var barTransports = Bar(btnAddTransport, btnCopyTransport, btnDelTransport, btnRunTransport);
            GrdTransports = Grid();
            colTrId = TextColumn("colTrId", "Id", true, 50);
            colTrName = TextColumn("colTrName", "Transport", true, 300);
            colTrImg = new DataGridViewImageColumn { Name = "colTrImg", HeaderText = string.Empty, Width = 24 };
            colTrDir = TextColumn("colTrDir", "Dir", false, 30);
            GrdTransports.Columns.AddRange(new DataGridViewColumn[] { colTrId, colTrName, colTrImg, colTrDir });
            GrdTransports.CellFormatting += GrdTransports_CellFormatting;
            GrdTransports.SelectionChanged += GrdTransports_SelectionChanged;
            spRightTransports.Panel1.Controls.Add(GrdTransports);
            spRightTransports.Panel1.Controls.Add(barTransports);
            panTransport = new KryptonPanel { Dock = DockStyle.Fill, AutoScroll = true };
            spRightTransports.Panel2.Controls.Add(panTransport);
            InitializeTransportForm();

            spMainCont.Panel2.Controls.Add(spRightMakets);
            spMainCont.Panel2.Controls.Add(spRightTransports);
            Controls.Add(spMainCont);
            Load += Makets_Load;
            FormClosing += Makets_FormClosing;
            ResumeLayout(false);
            PerformLayout();
            // The splitters where no layout was saved, once the window has its size.
            Shown += (s, e) =>
            {
                if (Config.Instance.MaketsSpliterDist == 0)
                    spMainCont.SplitterDistance = 300;
                if (Config.Instance.MaketsRightMaketsSpliterDist == 0)
                    spRightMakets.SplitterDistance = 330;
                spRightTransports.SplitterDistance = 180;
            };
        }

        private void InitializeTransportForm()
        {
            var common = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 4 };
            txtTransportName = new KryptonTextBox { Width = 260 };
            cbbTransportType = Combo(160, "E-mail", "UPPD", "FTP", "Folder", "Web API", "GarPok");
            cbbTransportType.SelectedIndexChanged += cbbTransportType_SelectedIndexChanged;
            grbDirection = new GroupBox { Text = "Direction", Height = 44, Width = 220 };
            rbtIncom = new KryptonRadioButton { Text = "Incoming", Location = new Point(8, 16), AutoSize = true };
            rbtOutcom = new KryptonRadioButton { Text = "Outgoing", Location = new Point(110, 16), AutoSize = true };
            grbDirection.Controls.AddRange(new Control[] { rbtIncom, rbtOutcom });
            cbbPeriodity = Combo(160, "Manually", "Hourly", "Daily", "Weekly", "Monthly");
            cbbPeriodity.SelectedIndexChanged += cbbPeriodity_SelectedIndexChanged;
            panDays = new KryptonPanel { Height = 24, Width = 420 };
            chbMonday = Day("Mo", 0); chbTuesday = Day("Tu", 1); chbWednesday = Day("We", 2); chbThursday = Day("Th", 3);
            chbFriday = Day("Fr", 4); chbSaturday = Day("Sa", 5); chbSunday = Day("Su", 6);
            lblMonthDay = new KryptonLabel { Text = "Day of month", AutoSize = true };
            nudMonthDay = Nud(1, 31);
            nudStartHours = Nud(0, 23); nudStartMinutes = Nud(0, 59); nudFinishHours = Nud(0, 23); nudFinishMinutes = Nud(0, 59);
            foreach (var n in new[] { nudStartHours, nudStartMinutes }) n.ValueChanged += StartTimesCheck;
            foreach (var n in new[] { nudFinishHours, nudFinishMinutes }) n.ValueChanged += FinishTimesCheck;
            lblRetryNumb = new KryptonLabel { Text = "Attempts", AutoSize = true };
            nudRetryNumb = Nud(1, 31);
            nudRetryNumb.ValueChanged += nudRetryNumb_ValueChanged;
            chbContinuously = new KryptonCheckBox { Text = "Continuously", AutoSize = true };
            chbContinuously.CheckedChanged += chbContinuously_CheckedChanged;
            chbToFirstSuccessSend = new KryptonCheckBox { Text = "Send every time", AutoSize = true };
            txtInBox = new KryptonTextBox { Width = 260 }; btnInBox = Button("...", btnInBox_Click);
            txtOutBox = new KryptonTextBox { Width = 260 }; btnOutBox = Button("...", btnOutBox_Click);
            nudSector = Nud(1, 9);
            Row(common, "Name", txtTransportName, "Type", cbbTransportType);
            Row(common, string.Empty, grbDirection, "Schedule", cbbPeriodity);
            Row(common, "Days", panDays, lblMonthDay, nudMonthDay);
            Row(common, "From", Flow(nudStartHours, nudStartMinutes), "To", Flow(nudFinishHours, nudFinishMinutes));
            Row(common, lblRetryNumb, nudRetryNumb, string.Empty, Flow(chbContinuously, chbToFirstSuccessSend));
            Row(common, "Inbox", Flow(txtInBox, btnInBox), "Outbox", Flow(txtOutBox, btnOutBox));
            Row(common, "Sector", nudSector, string.Empty, null);

            // E-mail.
            grbEmail = new GroupBox { Text = "E-mail", Visible = false };
            var email = Table(grbEmail);
            txtEmailSender = new KryptonTextBox { Width = 220 };
            rbtEmailInBody = new KryptonRadioButton { Text = "In the body", AutoSize = true };
            rbtEmailInAttachment = new KryptonRadioButton { Text = "As attachment", AutoSize = true };
            cbbEmailCodepage = Combo(200);
            chbUUEncode = new KryptonCheckBox { Text = "UUEncode", AutoSize = true };
            grbPOP3 = new GroupBox { Text = " " + CommonResource.txtPOP3 + " ", AutoSize = true };
            var pop = Table(grbPOP3);
            krbPOP = new KryptonRadioButton { Text = CommonResource.txtPOP3, AutoSize = true, Checked = true };
            krbIMAP = new KryptonRadioButton { Text = CommonResource.txtIMAP, AutoSize = true };
            krbPOP.CheckedChanged += krbPOP_CheckedChanged;
            krbIMAP.CheckedChanged += krbIMAP_CheckedChanged;
            txtPop3Server = new KryptonTextBox { Width = 200 }; txtPop3Port = Port();
            txtPop3Login = new KryptonTextBox { Width = 160 }; txtPop3Pass = new KryptonTextBox { Width = 160, PasswordChar = '*' };
            chbOneSmtpPop3Password = new KryptonCheckBox { Text = "Same password for SMTP", AutoSize = true };
            chbDelAfterRead = new KryptonCheckBox { Text = "Delete after reading", AutoSize = true };
            chbPop3SSL = new KryptonCheckBox { Text = "SSL", AutoSize = true, Visible = false };
            cbbPop3SecureOptions = Combo(120);
            Row(pop, string.Empty, Flow(krbPOP, krbIMAP), string.Empty, Flow(chbDelAfterRead, chbPop3SSL));
            Row(pop, "Server", txtPop3Server, "Port", txtPop3Port);
            Row(pop, "Login", txtPop3Login, "Password", txtPop3Pass);
            Row(pop, "Security", cbbPop3SecureOptions, string.Empty, chbOneSmtpPop3Password);
            txtSmtpServer = new KryptonTextBox { Width = 200 }; txtSmtpPort = Port();
            txtSmtpLogin = new KryptonTextBox { Width = 160 }; txtSmtpPassword = new KryptonTextBox { Width = 160, PasswordChar = '*' };
            chbSmtpSSL = new KryptonCheckBox { Text = "SSL", AutoSize = true, Visible = false };
            txtSmtpDomain = new KryptonTextBox { Width = 160 };
            cbbSmtpAuthType = Combo(160, "No authorization", "AUTH", "POP3 before SMTP");
            chbOldSendingType = new KryptonCheckBox { Text = "Old sending", AutoSize = true };
            cbbSmtpSecureOptions = Combo(120);
            chbUseProxy = new KryptonCheckBox { Text = "Proxy", AutoSize = true };
            txtProxyAddress = new KryptonTextBox { Width = 160 }; txtProxyPort = Port();
            txtProxyLogin = new KryptonTextBox { Width = 120 }; txtProxyPassword = new KryptonTextBox { Width = 120, PasswordChar = '*' };
            btnTestEmail = Button("Test mail", btnTestEmail_Click);
            Row(email, "Sender", txtEmailSender, string.Empty, Flow(rbtEmailInBody, rbtEmailInAttachment));
            Row(email, "Code page", cbbEmailCodepage, string.Empty, chbUUEncode);
            Row(email, string.Empty, grbPOP3, string.Empty, null);
            Row(email, "SMTP server", txtSmtpServer, "Port", Flow(txtSmtpPort, chbSmtpSSL));
            Row(email, "Login", txtSmtpLogin, "Password", txtSmtpPassword);
            Row(email, "Domain", txtSmtpDomain, "Authorization", cbbSmtpAuthType);
            Row(email, "Security", cbbSmtpSecureOptions, string.Empty, chbOldSendingType);
            Row(email, chbUseProxy, Flow(txtProxyAddress, txtProxyPort), "Proxy login", Flow(txtProxyLogin, txtProxyPassword));
            lblTestEmail = new KryptonLabel { AutoSize = true };
            Row(email, string.Empty, btnTestEmail, string.Empty, lblTestEmail);

            // FTP.
            grbFtp = new GroupBox { Text = "FTP", Visible = false };
            var ftp = Table(grbFtp);
            txtFtpAddress = new KryptonTextBox { Width = 220 }; txtFtpPort = Port(); txtFtpPath = new KryptonTextBox { Width = 220 };
            txtFtpLogin = new KryptonTextBox { Width = 160 }; txtFtpPassword = new KryptonTextBox { Width = 160, PasswordChar = '*' };
            foreach (var t in new[] { txtFtpAddress, txtFtpPath })
            {
                t.Enter += txtFtp_Enter;
                t.Leave += txtFtp_Leave;
            }
            cbTypeFTP = Combo(120, "Active", "Passive");
            lblFtpAddressExample = new KryptonLabel { Text = "ftp://host", AutoSize = true, Visible = false };
            lblFtpPathExample = new KryptonLabel { Text = "/dir/", AutoSize = true, Visible = false };
            Row(ftp, "Address", txtFtpAddress, "Port", txtFtpPort);
            Row(ftp, string.Empty, lblFtpAddressExample, string.Empty, lblFtpPathExample);
            Row(ftp, "Path", txtFtpPath, "Mode", cbTypeFTP);
            Row(ftp, "Login", txtFtpLogin, "Password", txtFtpPassword);

            // UPPD.
            grbUPPD = new GroupBox { Text = "UPPD", Visible = false };
            var uppd = Table(grbUPPD);
            txtUppdAddress = new KryptonTextBox { Width = 200 }; txtUppdPort = Port();
            txtUppdUser = new KryptonTextBox { Width = 160 }; txtUppdPassword = new KryptonTextBox { Width = 160, PasswordChar = '*' };
            Row(uppd, "Server", txtUppdAddress, "Port", txtUppdPort);
            Row(uppd, "User", txtUppdUser, "Password", txtUppdPassword);

            // Web API.
            grbWebAPI = new GroupBox { Text = "Web API", Visible = false };
            var web = Table(grbWebAPI);
            grbWebPreinstalled = new GroupBox { Text = "Presets", AutoSize = true, Visible = false };
            cmsWebPreinstalled = new ContextMenuStrip(components);
            btnWebPreinstalled = new KryptonDropButton { Text = "Presets", AutoSize = true, ContextMenuStrip = cmsWebPreinstalled, Dock = DockStyle.Fill };
            btnWebPreinstalled.Click += btnWebPreinstalled_Click;
            grbWebPreinstalled.Controls.Add(btnWebPreinstalled);
            lblWebMethod = new KryptonLabel { Text = "Method", AutoSize = true };
            cbbWebMethod = Combo(120);
            lblWebContentType = new KryptonLabel { Text = "Content type", AutoSize = true };
            txtWebContentType = new KryptonTextBox { Width = 200 };
            txtWebUrl = new KryptonTextBox { Width = 420 };
            txtWebUrl.TextChanged += txtWebUrl_TextChanged;
            lblWebAuthType = new KryptonLabel { Text = "Authorization", AutoSize = true };
            cbbWebAuthType = Combo(120, "None", "Basic");
            txtWebUser = new KryptonTextBox { Width = 160 }; txtWebPassword = new KryptonTextBox { Width = 160, PasswordChar = '*' };
            grbWebResponse = new GroupBox { Text = "Response", AutoSize = true };
            var resp = Table(grbWebResponse);
            txtWebResponseOk = new KryptonTextBox { Width = 160 }; txtWebResponseFail = new KryptonTextBox { Width = 160 }; txtWebErrorTag = new KryptonTextBox { Width = 160 };
            Row(resp, "Ok", txtWebResponseOk, "Fail", txtWebResponseFail);
            Row(resp, "Error tag", txtWebErrorTag, string.Empty, null);
            grbWebSign = new GroupBox { Text = "Signature", AutoSize = true };
            cbbWebUseSign = new KryptonCheckBox { Text = "Sign", AutoSize = true };
            cbbWebUseSign.CheckedChanged += cbbWebUseSign_CheckedChanged;
            txtWebUsedSign = new KryptonTextBox { Width = 200, ReadOnly = true, Enabled = false };
            btnWebSelectSign = Button("...", btnWebSelectSign_Click);
            btnWebSelectSign.Enabled = false;
            grbWebSign.Controls.Add(Flow(cbbWebUseSign, txtWebUsedSign, btnWebSelectSign));
            grdUrlParams = new DataGridView { Height = 80, Width = 420, ReadOnly = true, Visible = false, AllowUserToAddRows = false };
            Row(web, string.Empty, grbWebPreinstalled, string.Empty, null);
            Row(web, lblWebMethod, cbbWebMethod, lblWebContentType, txtWebContentType);
            Row(web, "URL", txtWebUrl, string.Empty, null);
            Row(web, string.Empty, grdUrlParams, string.Empty, null);
            Row(web, lblWebAuthType, cbbWebAuthType, "User", Flow(txtWebUser, txtWebPassword));
            Row(web, string.Empty, grbWebResponse, string.Empty, grbWebSign);

            btnAddEdit = Button(CommonResource.btSave, btnAddEdit_Click);
            btnCancel = Button(CommonResource.btCancel, btnCancel_Click);
            var buttons = Bar(btnAddEdit, btnCancel);
            buttons.Dock = DockStyle.Bottom;
            var typePanel = new Panel { Dock = DockStyle.Top, Height = 400 };
            typePanel.Controls.AddRange(new Control[] { grbEmail, grbFtp, grbUPPD, grbWebAPI });
            panTransport.Controls.Add(typePanel);
            panTransport.Controls.Add(common);
            panTransport.Controls.Add(buttons);
        }

        #region Building the controls
        private ToolStripMenuItem Item(ToolStripItemCollection items, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            if (click != null)
                item.Click += click;
            items.Add(item);
            return item;
        }

        private static KryptonButton Button(string text, EventHandler click)
        {
            var b = new KryptonButton { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }

        private static FlowLayoutPanel Bar(params Control[] controls)
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            bar.Controls.AddRange(controls);
            return bar;
        }

        private static FlowLayoutPanel Flow(params Control[] controls)
        {
            var p = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            p.Controls.AddRange(controls);
            return p;
        }

        private static KryptonDataGridView Grid()
        {
            return new KryptonDataGridView
            {
                Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, ReadOnly = true, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false
            };
        }

        private static DataGridViewTextBoxColumn TextColumn(string name, string header, bool visible, int width)
        {
            return new DataGridViewTextBoxColumn { Name = name, HeaderText = header, Visible = visible, Width = width };
        }

        private static KryptonComboBox Combo(int width, params object[] items)
        {
            var c = new KryptonComboBox { Width = width, DropDownStyle = ComboBoxStyle.DropDownList };
            c.Items.AddRange(items);
            return c;
        }

        private static KryptonNumericUpDown Nud(int min, int max)
        {
            return new KryptonNumericUpDown { Minimum = min, Maximum = max, Width = 50 };
        }

        private KryptonTextBox Port()
        {
            var t = new KryptonTextBox { Width = 60 };
            t.KeyPress += txtNumeric_KeyPress;
            return t;
        }

        private KryptonCheckBox Day(string text, int index)
        {
            var c = new KryptonCheckBox { Text = text, Location = new Point(4 + index * 58, 2), AutoSize = true };
            panDays.Controls.Add(c);
            return c;
        }

        private static TableLayoutPanel Table(GroupBox box)
        {
            box.AutoSize = true;
            box.Dock = DockStyle.Top;
            var t = new TableLayoutPanel { Location = new Point(3, 16), AutoSize = true, ColumnCount = 4 };
            box.Controls.Add(t);
            return t;
        }

        private static void Row(TableLayoutPanel table, object label1, Control c1, object label2, Control c2)
        {
            table.Controls.Add(label1 as Control ?? new KryptonLabel { Text = (string)label1, AutoSize = true });
            table.Controls.Add(c1 ?? new Label());
            table.Controls.Add(label2 as Control ?? new KryptonLabel { Text = (string)label2, AutoSize = true });
            table.Controls.Add(c2 ?? new Label());
        }
        #endregion
		}
	}
