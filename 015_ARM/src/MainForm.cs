/*
 * Lists the points of FuncClass.rPointList, starts and stops the polling, and turns the window
 * messages of the loggers and polling threads into port states and log text. OnHandleCreated
 * publishes the window handle to Tmpp and the loggers so they have a window to post to. On Shown
 * the ports are loaded first, and polling starts only if the licence check passes; the Start
 * button repeats that check. WndProc takes ownership of every BSTR that arrives in wParam and
 * frees it. Closing stops the polling and then clears Tmpp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// The Requester's window: the ports and their state, the log lines the port loggers post
    /// (WM_UPDATE_UI: a BSTR in wParam, the port in lParam), the pool statistics window. The
    /// threads report a port's start, end, error and wait through WWErrors.SendState.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>The window the loggers and threads send their messages to.</summary>
        public static IntPtr Tmpp = IntPtr.Zero;
        /// <summary>
        /// The last form constructed; Blink reads it from any thread and gives up while it is null
        /// or has no handle yet.
        /// </summary>
        private static MainForm instance;
        /// <summary>
        /// AddLog empties the whole log box once it holds more lines than this.
        /// </summary>
        private const int MaxLogLines = 2000;
        /// <summary>
        /// Maps RPoint.ID to its row. LoadPorts rebuilds it, and SetPortState ignores any port ID
        /// that is not in it.
        /// </summary>
        private readonly Dictionary<int, ListViewItem> portItems = new Dictionary<int, ListViewItem>();
        /// <summary>
        /// Ticks of blinking left: 6 gives orange on 6, 4 and 2 and the normal colour on 5, 3 and
        /// 1, then the timer stops.
        /// </summary>
        private int blinkCount;

        public MainForm()
        {
            InitializeComponent();
            instance = this;
            Text = Application.ProductName + " " + Application.ProductVersion;
        }

        /// <summary>Draws attention to the window after an event of a port (the status line blinks).</summary>
        public static void Blink()
        {
            MainForm f = instance;
            if (f == null || !f.IsHandleCreated)
                return;
            // Marshalled with BeginInvoke because the callers are other threads, while the timer
            // and blinkCount are touched only on the UI thread; BeginInvoke needs the handle,
            // hence the check above.
            f.BeginInvoke(new Action(() =>
            {
                f.blinkCount = 6;
                f.blinkTimer.Start();
            }));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Set here rather than in the constructor because the handle exists only from now on,
            // and a recreated handle republishes itself.
            Tmpp = Handle;
            WWErrors.Logger.WinPtr = Handle;
            WWErrors.SetLoggerWindow(Handle);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The ports are listed before the licence check, so the list appears even when polling
            // is refused.
            LoadPorts();
            if (!LicenceAllows())
                return;
            StartRequest();
        }

        /// <summary>The licence key lets the Requester poll; without one the window stays, and nothing is polled.</summary>
        private bool LicenceAllows()
        {
            bool ok;
            try
            {
                // The database serial is checked only when the key exists; any exception counts as
                // no licence.
                ok = CheckHasp.HaspExists() && CheckHasp.CheckDBSerial();
                if (ok)
                    MainVar.HaspInfo = CheckHasp.getFirmName();
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(ex.Message);
                ok = false;
            }
            if (!ok)
            {
                string msg = string.Format(CommonResource.cBadKeyHasp1, Application.ProductName);
                WWErrors.ToConsole(msg);
                lblState.Text = msg;
            }
            return ok;
        }

        private void LoadPorts()
        {
            FuncClass.LoadPoints();
            lvPorts.BeginUpdate();
            lvPorts.Items.Clear();
            portItems.Clear();
            foreach (RPoint p in FuncClass.rPointList)
            {
                // Columns: ID, name, period, active flag, state, time of state; SetPortState
                // writes sub-items 4 and 5, so they start empty.
                ListViewItem it = new ListViewItem(new[] { p.ID.ToString(), p.Name, p.Period.ToString(), p.Active ? "+" : "-", "", "" }) { Tag = p };
                lvPorts.Items.Add(it);
                portItems[p.ID] = it;
            }
            lvPorts.EndUpdate();
        }

        private void StartRequest()
        {
            // A second start while polling runs is ignored.
            if (FuncClass.RequestRunning)
                return;
            FuncClass.Start();
            // The IEC listener thread starts only with both USPD and server mode set; as a
            // background thread it does not keep the process alive.
            if (Config.Instance.useUSPD && Config.Instance.serverMode)
                new Thread(REQUEST.IEC10x_BeginToListen) { IsBackground = true }.Start();
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            lblState.Text = CommonResource.cStart;
        }

        private void StopRequest()
        {
            FuncClass.Stop();
            if (REQUEST.iecListener != null)
                REQUEST.iecListener.Stop();
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            lblState.Text = CommonResource.cReqStop;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            if (LicenceAllows())
                StartRequest();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            StopRequest();
        }

        private void btnPool_Click(object sender, EventArgs e)
        {
            new PoolStat().Show(this);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            // Each selected point is flagged so that it is polled once out of its period.
            foreach (ListViewItem it in lvPorts.SelectedItems)
                ((RPoint)it.Tag).RunOnceNow = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopRequest();
            // Cleared only after StopRequest, once polling has been told to stop.
            Tmpp = IntPtr.Zero;
        }

        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            // Even counts paint orange, odd ones restore the normal colour; the count is
            // decremented after painting.
            lblState.BackColor = blinkCount % 2 == 0 ? Color.Orange : SystemColors.Control;
            if (--blinkCount <= 0)
                blinkTimer.Stop();
        }

        private void SetPortState(int port, string state)
        {
            ListViewItem it;
            if (portItems.TryGetValue(port, out it))
            {
                it.SubItems[4].Text = state;
                it.SubItems[5].Text = DateTime.Now.ToString(MainVar.cDTime);
            }
        }

        private void AddLog(string text)
        {
            // Clearing everything, rather than trimming old lines, keeps AddLog to one check.
            if (tbLog.Lines.Length > MaxLogLines)
                tbLog.Clear();
            tbLog.AppendText(text);
        }

        protected override void WndProc(ref Message m)
        {
            int msg = m.Msg;
            if (msg == ecLogger.WM_ecLOGGER)
            {
                // The text is copied into a managed string first, because the BSTR is freed right
                // after; every WM_ecLOGGER message carries its own BSTR.
                string text = Marshal.PtrToStringBSTR(m.WParam);
                Marshal.FreeBSTR(m.WParam);
                AddLog(text);
                return;
            }
            if (msg == WWErrors.WM_USER_STARTPORT)
                SetPortState(m.WParam.ToInt32(), CommonResource.cStart);
            else if (msg == WWErrors.WM_USER_STOPPORT)
                SetPortState(m.WParam.ToInt32(), m.LParam.ToInt32() == 0 ? "OK" : ecLogger.GetErrorMessage((ecErrors)m.LParam.ToInt32()));
            else if (msg == WWErrors.WM_USER_ERRORPORT)
                SetPortState(m.WParam.ToInt32(), CommonResource.cError);
            else if (msg == WWErrors.WM_USER_WAITPORT)
                SetPortState(m.WParam.ToInt32(), "...");
            else if (msg == SchetRequesterThread.WM_METERS_DONE || msg == (int)UspdModemRequesterThread.WM_USPD_MODEM_DONE)
                lblState.Text = CommonResource.cRequestEnd + " " + DateTime.Now.ToString(MainVar.cTime);
            else if (msg >= ecLogger.WM_ecLOGGER_Progress && msg <= ecLogger.WM_ecLOGGER_StepProgress)
            {
                if (msg == ecLogger.WM_ecLOGGER_Progress_char)
                    Marshal.FreeBSTR(m.WParam);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
