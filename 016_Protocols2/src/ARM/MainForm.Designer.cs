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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlTop = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lblIp = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tbIp = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblPort = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudPort = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.lblPing = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudPing = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.cbIgnoreLocal = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbToTray = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbAutoStart = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbAutoLogin = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btStart = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btStop = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btExit = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.tbLog = new ComponentFactory.Krypton.Toolkit.KryptonRichTextBox();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.lblIp);
            this.pnlTop.Controls.Add(this.tbIp);
            this.pnlTop.Controls.Add(this.lblPort);
            this.pnlTop.Controls.Add(this.nudPort);
            this.pnlTop.Controls.Add(this.lblPing);
            this.pnlTop.Controls.Add(this.nudPing);
            this.pnlTop.Controls.Add(this.cbIgnoreLocal);
            this.pnlTop.Controls.Add(this.cbToTray);
            this.pnlTop.Controls.Add(this.cbAutoStart);
            this.pnlTop.Controls.Add(this.cbAutoLogin);
            this.pnlTop.Controls.Add(this.btStart);
            this.pnlTop.Controls.Add(this.btStop);
            this.pnlTop.Controls.Add(this.btExit);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(584, 128);
            // 
            // lblIp
            // 
            this.lblIp.Location = new System.Drawing.Point(8, 10);
            this.lblIp.Name = "lblIp";
            this.lblIp.Size = new System.Drawing.Size(170, 20);
            // 
            // tbIp
            // 
            this.tbIp.Location = new System.Drawing.Point(180, 8);
            this.tbIp.Name = "tbIp";
            this.tbIp.Size = new System.Drawing.Size(130, 22);
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(8, 38);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(170, 20);
            // 
            // nudPort
            // 
            this.nudPort.Location = new System.Drawing.Point(180, 36);
            this.nudPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.nudPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new System.Drawing.Size(80, 22);
            // 
            // lblPing
            // 
            this.lblPing.Location = new System.Drawing.Point(8, 66);
            this.lblPing.Name = "lblPing";
            this.lblPing.Size = new System.Drawing.Size(170, 20);
            // 
            // nudPing
            // 
            this.nudPing.Location = new System.Drawing.Point(180, 64);
            this.nudPing.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.nudPing.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPing.Name = "nudPing";
            this.nudPing.Size = new System.Drawing.Size(80, 22);
            // 
            // cbIgnoreLocal
            // 
            this.cbIgnoreLocal.Location = new System.Drawing.Point(330, 8);
            this.cbIgnoreLocal.Name = "cbIgnoreLocal";
            // 
            // cbToTray
            // 
            this.cbToTray.Location = new System.Drawing.Point(330, 34);
            this.cbToTray.Name = "cbToTray";
            // 
            // cbAutoStart
            // 
            this.cbAutoStart.Location = new System.Drawing.Point(330, 60);
            this.cbAutoStart.Name = "cbAutoStart";
            // 
            // cbAutoLogin
            // 
            this.cbAutoLogin.Location = new System.Drawing.Point(330, 86);
            this.cbAutoLogin.Name = "cbAutoLogin";
            // 
            // btStart
            // 
            this.btStart.Location = new System.Drawing.Point(8, 96);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(90, 26);
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // btStop
            // 
            this.btStop.Location = new System.Drawing.Point(104, 96);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(90, 26);
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // btExit
            // 
            this.btExit.Location = new System.Drawing.Point(200, 96);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(90, 26);
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            // 
            // tbLog
            // 
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            // 
            // trayIcon
            // 
            this.trayIcon.Icon = System.Drawing.SystemIcons.Application;
            this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(584, 401);
            this.Controls.Add(this.tbLog);
            this.Controls.Add(this.pnlTop);
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.pnlTop.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlTop;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblIp;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbIp;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblPort;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPort;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblPing;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPing;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbIgnoreLocal;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbToTray;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutoStart;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutoLogin;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStart;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btStop;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btExit;
        private ComponentFactory.Krypton.Toolkit.KryptonRichTextBox tbLog;
        private System.Windows.Forms.NotifyIcon trayIcon;
    }
}
