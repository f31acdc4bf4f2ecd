/*
 * Shows the licence manager's settings and log, and starts and stops the ecHaspManager server. The
 * constructor copies Config into the controls and restores the saved window. MainForm_Load
 * localizes the texts, gives the logger this window's handle and logs in to the database. Without
 * a database the form closes, except as a service, where it just returns; with AutoStart the
 * server starts at once. Start and closing both go through SaveOptions first, so Config always
 * holds the values now on screen.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ARM.Properties;
using Common;

namespace ARM
{
    /// <summary>
    /// The HASP manager's window: its settings, the log, and the licence server (ecHaspManager),
    /// started and stopped here; in the tray when minimized with ToTray.
    /// </summary>
    public partial class MainForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        /// <summary>
        /// Created with no window handle; MainForm_Load gives it Handle, after which log lines
        /// reach WndProc as WM_UPDATE_UI messages.
        /// </summary>
        public static ecLogger logger = new ecLogger(Config.Instance.LogDir, Config.Instance.LoggerLevel, IntPtr.Zero);

        private ecHaspManager manager;
        private bool connected;

        public MainForm()
        {
            InitializeComponent();
            tbIp.Text = Config.Instance.ipAddr;
            // NumericUpDown throws on a Value outside its range, so the saved value is clamped
            // first: port 0 becomes 1 and 70000 becomes 65535.
            nudPort.Value = Math.Max(nudPort.Minimum, Math.Min(nudPort.Maximum, Config.Instance.ipPort));
            nudPing.Value = Math.Max(nudPing.Minimum, Math.Min(nudPing.Maximum, Config.Instance.ipPing));
            cbIgnoreLocal.Checked = Config.Instance.IgnoreLocal;
            cbToTray.Checked = Config.Instance.ToTray;
            cbAutoStart.Checked = Config.Instance.AutoStart;
            cbAutoLogin.Checked = Config.Instance.AutoLogin;
            // An empty size means no geometry was saved, and the default start position stays;
            // Manual is needed for Location to be used.
            if (!Config.Instance.MainFormSize.IsEmpty)
            {
                StartPosition = FormStartPosition.Manual;
                Size = Config.Instance.MainFormSize;
                Location = Config.Instance.MainFormPoint;
            }
            // A saved Minimized state is skipped, so the window never opens minimized.
            if (Config.Instance.MainFormFormState != FormWindowState.Minimized)
                WindowState = Config.Instance.MainFormFormState;
        }

        public override string ToString()
        {
            return CommonResource.cHASPManag;
        }

        protected override void WndProc(ref Message m)
        {
            // A log line: a BSTR in WParam, freed here.
            if (m.Msg == logger.WM_UPDATE_UI)
            {
                // PtrToStringBSTR copies the text, so the BSTR can be freed right after; the
                // message is not passed to base.
                tbLog.AppendText(Marshal.PtrToStringBSTR(m.WParam));
                Marshal.FreeBSTR(m.WParam);
                return;
            }
            base.WndProc(ref m);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Text = CommonResource.cHASPManag + " " + Application.ProductVersion;
            trayIcon.Text = CommonResource.cHASPManag;
            lblIp.Text = CommonResource.cHaspIP;
            lblPort.Text = CommonResource.cHaspPort;
            lblPing.Text = CommonResource.cSilentTimeout;
            cbIgnoreLocal.Text = CommonResource.cHaspIgnoreLocal;
            cbToTray.Text = CommonResource.cToTray;
            cbAutoStart.Text = CommonResource.lblRequestAutostart;
            cbAutoLogin.Text = CommonResource.chbBackupAutologin;
            btStart.Text = CommonResource.cStart;
            btStop.Text = CommonResource.logStop;
            btExit.Text = CommonResource.cExit;

            // The handle exists only once the form is created, which is why this is done here and
            // not in the constructor.
            logger.WinPtr = Handle;
            MainVar.Logger = logger;
            MainVar.mainForm = this;
            logger.ToLog(CommonResource.logRunProgramVersion + " " + Application.ProductVersion, MsgType.MSG);

            // UpdateButtons reads connected, so Start stays disabled without a database.
            connected = ConnectToDB();
            if (!connected)
            {
                logger.ToLog(CommonResource.mErrorConnectToDB + " " + Pwd.LastError, MsgType.ERROR);
                // As a service the form stays open and the server is not started.
                if (!MainVar.isService)
                    Close();
                return;
            }
            if (MainVar.isService)
                BeginInvoke(new Action(ToTray));
            if (Config.Instance.AutoStart)
                StartServer();
            UpdateButtons();
        }

        /// <summary>
        /// Logs in (by itself after WaitDBConnect ms with AutoLogin) and opens the connection the
        /// server writes its address and handshake through.
        /// </summary>
        private bool ConnectToDB()
        {
            int timeout = Config.Instance.AutoLogin ? Config.Instance.WaitDBConnect : -1;
            // Any non-zero result counts as a failed login, and the database connection is not
            // tried.
            if (Pwd.CheckPwd(CommonResource.cUserIdent, "", false, 3, true, timeout, null, logger) != 0)
                return false;
            return DataBaseConnection.Connect(MainVar.ConStr);
        }

        private void StartServer()
        {
            // Saving first builds the manager from what is on screen: a port edited to 5000 before
            // Start is used as 5000.
            SaveOptions();
            manager = new ecHaspManager(logger, Config.Instance.ipAddr, Config.Instance.ipPort, CheckHasp.getLicenseNetworkClients(),
                Config.Instance.ipRtm, Config.Instance.ipWtm, Config.Instance.ipPing);
            manager.Start();
        }

        private void UpdateButtons()
        {
            // false before the first start and after the manager stops.
            bool runs = manager != null && manager.IsRuning();
            btStart.Enabled = connected && !runs;
            btStop.Enabled = runs;
        }

        private void SaveOptions()
        {
            Config.Instance.ipAddr = tbIp.Text.Trim();
            Config.Instance.ipPort = (int)nudPort.Value;
            Config.Instance.ipPing = (int)nudPing.Value;
            Config.Instance.IgnoreLocal = cbIgnoreLocal.Checked;
            Config.Instance.ToTray = cbToTray.Checked;
            Config.Instance.AutoStart = cbAutoStart.Checked;
            Config.Instance.AutoLogin = cbAutoLogin.Checked;
            // A service applies the values in memory only and does not write them out.
            if (!MainVar.isService)
                Config.Instance.Save();
        }

        private void ToTray()
        {
            // The icon is shown before hiding, so a double click can bring the form back.
            trayIcon.Visible = true;
            Hide();
        }

        private void btStart_Click(object sender, EventArgs e)
        {
            StartServer();
            UpdateButtons();
        }

        private void btStop_Click(object sender, EventArgs e)
        {
            // manager is null when the server was never started.
            manager?.Stop();
            UpdateButtons();
        }

        private void btExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Reads the check box and not Config, so an unsaved change takes effect at once.
            if (WindowState == FormWindowState.Minimized && cbToTray.Checked)
                ToTray();
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            trayIcon.Visible = false;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            manager?.Stop();
            trayIcon.Visible = false;
            Config.Instance.MainFormFormState = WindowState;
            // Bounds are kept only in the Normal state; a maximized window keeps the size saved
            // before.
            if (WindowState == FormWindowState.Normal)
            {
                Config.Instance.MainFormSize = Size;
                Config.Instance.MainFormPoint = Location;
            }
            SaveOptions();
            // Logs out only after the server has stopped and the options are saved.
            CheckHasp.HaspLogout();
            logger.ToLog(CommonResource.cExit, MsgType.MSG);
        }
    }
}
