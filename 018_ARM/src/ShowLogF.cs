/*
 * Builds a read-only log window in code. With no text given, it loads the log by the program name,
 * and shows the error text when that returns null.
 */
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;
using SW = ecServicesManager.ServicesFunc;

namespace ARM
{
    /// <summary>Shows a service's log: today's log of the program fileName, or the text given (a remote log).</summary>
    public class ShowLogF : KryptonForm
    {
        private KryptonTextBox tbLog;

        public ShowLogF(string fileName, string text = null)
        {
            string err = null;
            if (text == null)
                text = SW.GetLogByExeName(fileName, out err);
            tbLog = new KryptonTextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = text ?? err };
            KryptonButton btOk = new KryptonButton { Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            btOk.Values.Text = CommonResource.btOk;
            // The button docks first because it is added last, so the filling text box takes only
            // the space above it.
            Controls.Add(tbLog);
            Controls.Add(btOk);
            AcceptButton = CancelButton = btOk;
            Text = CommonResource.cTabPageLog + (fileName == null ? "" : " - " + fileName);
            ClientSize = new Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;
            // Moves the caret to the end of the log once the form is shown, so the last lines are
            // in view.
            Shown += (s, e) => { tbLog.SelectionStart = tbLog.TextLength; tbLog.ScrollToCaret(); };
        }
    }
}
