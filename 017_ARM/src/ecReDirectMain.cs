/*
 * Main window of a port-redirection tool. It loads two port settings from Config.Instance into the
 * form's controls, writes them back on Run and on a real close, and hands them to a ReDirectThread
 * on Run. Log text reaches tbLog as a custom window message whose WParam carries a BSTR, which
 * WndProc appends and then frees. A user close only hides the form to the tray, unless Exit set
 * isClose first. LoadPortConf runs in the constructor, before Load creates the logger.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ARM
{
	public partial class ecReDirectMain : Form
	{		
        /// <summary>
        /// Custom message number given to the logger as WM_UPDATE_UI; WndProc matches on it.
        /// </summary>
        const int WM_ADDTOLOG = 2020;

        ecPort PortOut;
        ecPort PortIn;
        ReDirectThread RDThread;

        ecLogger logger;
        /// <summary>
        /// Set only by Exit; while false, a user close just hides the window.
        /// </summary>
        bool isClose;

        public ecReDirectMain() : base()
		{
            InitializeComponent();
            // Must follow InitializeComponent, because it fills controls created there.
            LoadPortConf();
        }

        public override string ToString()
        {
            return "ecReDirect";
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref System.Windows.Forms.Message msg)
        {
            switch (msg.Msg)
            {
                case WM_ADDTOLOG:
                    {
                        // WParam holds a BSTR: it is copied into a managed string first and freed
                        // after, so it must not be read once FreeBSTR has run.
                        tbLog.AppendText(Marshal.PtrToStringBSTR(msg.WParam));
                        tbLog.Refresh();
                        Marshal.FreeBSTR(msg.WParam);
                    }
                    break;
            }
            base.WndProc(ref msg);
        }

        void ecReDirectMain_Load(object sender, EventArgs e)
        {
            // The logger gets this window's handle and message number, so log text arrives through
            // WndProc on the UI thread.
            logger = new ecLogger(Config.Instance.LogDir, "ReDirect.log", MsgType.DEBUG, this.Handle, this) { WM_UPDATE_UI = WM_ADDTOLOG };
            logger.ToLog("==================================================", MsgType.MSG);
            logger.ToLog("Запуск программы. Версия [" + Application.ProductVersion + "]", MsgType.MSG);
            cbAutoRun.Checked = Config.Instance.AutoRun;

            // A stored X of 0 or less keeps the default window position.
            if (Config.Instance.MainFormPoint.X > 0)
            {
                this.Location = Config.Instance.MainFormPoint;
            }
        }

        void ecReDirectMain_Shown(object sender, EventArgs e)
        {
            if (cbAutoRun.Checked)
            {
                // Shown fires after Load has set cbAutoRun from config, so autorun takes the same
                // Run path, including SavePortConf.
                btRun.PerformClick();
            }
        }        

        void ecReDirectMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close without Exit becomes a hide; other reasons, such as Windows
            // shutdown, save the config and let the form close.
            if (e.CloseReason == CloseReason.UserClosing && !isClose)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                SavePortConf();

                Config.Instance.AutoRun = cbAutoRun.Checked;
                Config.Instance.MainFormPoint = this.Location;
                Config.Instance.Save();

                logger.ToLog("Закрытие программы", MsgType.MSG);
            }
        }

        void btExit_Click(object sender, EventArgs e)
        {
            isClose = true;
            this.Close();
        }

        void trayIco_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        void btClearLog_Click(object sender, EventArgs e)
        {
            tbLog.Clear();
        }

        void btRun_Click(object sender, EventArgs e)
        {
            SavePortConf();
            // Switches to the log tab at index 1.
            tc.SelectedIndex = 1;

            logger.ToLog("--------------------------------------------------", MsgType.MSG);
            logger.ToLog("Запуск перенаправления портов", MsgType.MSG);

            btRun.Enabled = false;
            btStop.Enabled = true;
            // Exit stays disabled until Stop re-enables it.
            btExit.Enabled = false;

            // A new thread object is made for each run, using the same PortIn and PortOut objects
            // that SavePortConf just updated.
            RDThread = new ReDirectThread(PortIn, PortOut, logger);
            RDThread.StartReDirect();
        }

        void btStop_Click(object sender, EventArgs e)
        {
            btRun.Enabled = true;
            btStop.Enabled = false;
            btExit.Enabled = true;

            if (RDThread != null)
            {
                RDThread.StopReDirect();
            }

            logger.ToLog("Остановка перенаправления портов", MsgType.MSG);
        }

        void LoadPortConf()
        {
            PortOut = Config.Instance.PortOut;
            PortIn = Config.Instance.PortIn;

            if (PortOut == null)
            {
                PortOut = new ecPort();
            }

            // TypePort is used directly as the index into RS, Modem, Ethernet.
            cbTypePortOut.SelectedIndex = PortOut.TypePort;
            // NumericUpDown rejects values outside 1..1000 with ArgumentOutOfRangeException.
            edRSPortOut.Value = PortOut.RSPort;
            // The speed is matched as text: a speed not in the list, e.g. 14400, gives -1 and
            // leaves nothing selected.
            cbRSSpeedOut.SelectedIndex = cbRSSpeedOut.Items.IndexOf(PortOut.RSSpeed.ToString());
            edIPAddrOut.Text = PortOut.IPAddr;
            edIPPortOut.Text = PortOut.IPPort;
            edModemStrOut.Text = PortOut.ModemStr;

            if (PortIn == null)
            {
                PortIn = new ecPort();
            }

            cbTypePortIn.SelectedIndex = PortIn.TypePort;
            edRSPortIn.Value = PortIn.RSPort;
            cbRSSpeedIn.SelectedIndex = cbRSSpeedIn.Items.IndexOf(PortIn.RSSpeed.ToString());
            edIPAddrIn.Text = PortIn.IPAddr;
            edIPPortIn.Text = PortIn.IPPort;
            edModemStrIn.Text = PortIn.ModemStr;
        }

        void SavePortConf()
        {
            PortOut.TypePort = cbTypePortOut.SelectedIndex;
            // The decimal goes to text, then to int, e.g. 3 gives "3" and then 3.
            PortOut.RSPort = int.Parse(edRSPortOut.Value.ToString());
            // Needs a selected speed; with SelectedIndex -1 the Items indexer throws.
            PortOut.RSSpeed = int.Parse(cbRSSpeedOut.Items[cbRSSpeedOut.SelectedIndex].ToString());
            PortOut.IPAddr = edIPAddrOut.Text;
            PortOut.IPPort = edIPPortOut.Text;
            PortOut.ModemStr = edModemStrOut.Text;
            // PortMode marks the side: OUT for the passive port, IN for the active one.
            PortOut.PortMode = "OUT";

            PortIn.TypePort = cbTypePortIn.SelectedIndex;
            PortIn.RSPort = int.Parse(edRSPortIn.Value.ToString());
            PortIn.RSSpeed = int.Parse(cbRSSpeedIn.Items[cbRSSpeedIn.SelectedIndex].ToString());
            PortIn.IPAddr = edIPAddrIn.Text;
            PortIn.IPPort = edIPPortIn.Text;
            PortIn.ModemStr = edModemStrIn.Text;
            PortIn.PortMode = "IN";

            Config.Instance.PortOut = PortOut;
            Config.Instance.PortIn = PortIn;
            Config.Instance.Save();
        }
    }
}
