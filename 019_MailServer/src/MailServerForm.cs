using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using MailServer.Dispatcher;
using WWErrors = global::Common.WWErrors;

namespace ARM
{
    /// <summary>
    /// The mail server's window: its queue of tasks (waiting, running, ended) and its log, the
    /// switch of the automatic mode (sending by the transports' schedules), and the check, every
    /// MailServerCheckPeriodSec seconds, of the schedule, of the requests Conf queued and of the
    /// status line the services' monitors read (MAILERSTATE).
    /// </summary>
    public class MailServerForm : KryptonForm, dispatcherListener
    {
        /// <summary>The request whose work is logged now (d_log.val), -1 for the scheduled work.</summary>
        public int GlobalRequestID = -1;

        private readonly MailWork work;
        private readonly ListView lvTasks = new ListView { Dock = DockStyle.Top, Height = 220, View = View.Details, FullRowSelect = true };
        private readonly KryptonRichTextBox txtLog = new KryptonRichTextBox { Dock = DockStyle.Fill, ReadOnly = true, Font = new Font(FontFamily.GenericMonospace, 8.5f) };
        private readonly KryptonCheckButton btAuto = new KryptonCheckButton { Text = "Automatic mode", AutoSize = true };
        private readonly KryptonButton btSendNow = new KryptonButton { Text = CommonResource.txtSending, AutoSize = true };
        private readonly KryptonLabel lblState = new KryptonLabel { AutoSize = true };
        private readonly Timer timer = new Timer();

        public MailServerForm()
        {
            Text = "MailServer";
            Icon = Properties.Resources.ConfIcon;
            Size = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;
            lvTasks.Columns.Add("Id", 50);
            lvTasks.Columns.Add("Task", 380);
            lvTasks.Columns.Add("Time", 150);
            lvTasks.Columns.Add("Attempts", 70);
            lvTasks.Columns.Add("State", 120);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { btAuto, btSendNow, lblState });
            Controls.Add(txtLog);
            Controls.Add(lvTasks);
            Controls.Add(bar);

            work = new MailWork(Program.dispatcher);
            Program.dispatcher.addListener(this);
            btAuto.Checked = Config.Instance.IsPressedBt_StartAuto || Config.Instance.autoStart;
            btAuto.CheckedChanged += (s, e) => { Config.Instance.IsPressedBt_StartAuto = btAuto.Checked; Config.Instance.Save(); ShowState(); };
            btSendNow.Click += (s, e) => SendNow();
            timer.Interval = Math.Max(Config.Instance.MailServerCheckPeriodSec, 1) * 1000;
            timer.Tick += (s, e) => Check();
            Shown += (s, e) =>
            {
                Config.Instance.IsPressedBt_StartAuto = btAuto.Checked;
                WWErrors.ToConsole(0, 0, "MailServer {0} ({1})", Application.ProductVersion, MainVar.isService ? "service" : "window");
                ShowState();
                Check();
                Program.dispatcher.Start();
                timer.Start();
                if (MainVar.isService)
                    WindowState = FormWindowState.Minimized;
            };
            FormClosing += (s, e) => timer.Stop();
        }

        private void ShowState()
        {
            lblState.Text = (btAuto.Checked ? "Automatic" : "Manual") + (MainVar.isService ? ", service" : string.Empty);
        }

        /// <summary>The schedule (in the automatic mode), the requests of Conf and the status line.</summary>
        private void Check()
        {
            try
            {
                if (btAuto.Checked)
                    work.CheckSchedule(DateTime.Now);
                work.CheckRemoteRequests();
                Program.dbManager.SaveCurrentStatus();
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, 0, CommonResource.cError + ": " + ex.Message);
            }
            if (btAuto.Checked != Config.Instance.IsPressedBt_StartAuto)
                btAuto.Checked = Config.Instance.IsPressedBt_StartAuto;
        }

        /// <summary>Every sending transport's tasks for the previous day, now.</summary>
        private void SendNow()
        {
            foreach (var tr in Program.dbManager.GetTransportPeriodity().Where(t => t.Direction == global::Common.TransferDirections.SENDING))
                work.EnqueueTransport(tr.TransportId, DateTime.Today.AddDays(-1), true, true);
        }

        /// <summary>A line of the log (WWErrors: a BSTR in wParam).</summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == global::Common.WWErrors.WM_USER && m.WParam != IntPtr.Zero)
            {
                string text = Marshal.PtrToStringBSTR(m.WParam);
                Marshal.FreeBSTR(m.WParam);
                if (txtLog.TextLength > 200000)
                    txtLog.Clear();
                txtLog.AppendText(text.EndsWith("\n") ? text : text + Environment.NewLine);
                return;
            }
            base.WndProc(ref m);
        }

        #region dispatcherListener
        public void taskListUpdated(ArrayList tasks, ArrayList tasksInProcessing)
        {
            Ui(() =>
            {
                lvTasks.BeginUpdate();
                lvTasks.Items.Clear();
                foreach (taskInfo t in tasksInProcessing)
                    lvTasks.Items.Add(Row(t, "Running"));
                foreach (taskInfo t in tasks)
                    lvTasks.Items.Add(Row(t, "Waiting"));
                foreach (taskInfo t in Program.dispatcher.TerminatedTasks)
                    lvTasks.Items.Add(Row(t, "Failed"));
                lvTasks.EndUpdate();
            });
        }

        private static ListViewItem Row(taskInfo t, string state)
        {
            return new ListViewItem(new[] { t.getTaskUID().ToString(), t.getTaskName(), t.getTaskTime().ToString(MainVar.cDTime), t.getAttemtCount().ToString(), state }) { Name = t.getTaskUID().ToString() };
        }

        public void taskStarted(ulong taskIndx)
        {
            SetState(taskIndx, "Running");
        }

        public void taskTerminated(ulong taskIndx)
        {
            SetState(taskIndx, "Failed");
        }

        public void taskFinished(ulong taskIndx)
        {
            SetState(taskIndx, "Done");
        }

        private void SetState(ulong id, string state)
        {
            Ui(() =>
            {
                var item = lvTasks.Items[id.ToString()];
                if (item != null)
                    item.SubItems[4].Text = state;
            });
        }

        private void Ui(Action a)
        {
            if (IsDisposed || !IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(a);
            else
                a();
        }
        #endregion
    }
}
