using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The log of a configurator's job (recalculation, fill, compensation, scripts, import): its
    /// logger writes Log\Conf.log and posts each line to this window (WM_UPDATE_UI, a BSTR in wParam
    /// that the window frees).
    /// </summary>
    public class ConfLog : KryptonForm
    {
        private readonly KryptonTextBox tbLog = new KryptonTextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

        public ecLogger Logger { get; private set; }

        public ConfLog(string title, Form owner)
        {
            Text = title;
            Size = new Size(700, 400);
            StartPosition = FormStartPosition.CenterParent;
            Owner = owner;
            Controls.Add(tbLog);
            CreateHandle();
            Logger = new ecLogger(Path.Combine(Application.StartupPath, "Log"), "Conf.log", MsgType.MSG, Handle, null) { AddPort = false };
        }

        protected override void WndProc(ref Message m)
        {
            if (Logger != null && m.Msg == Logger.WM_UPDATE_UI)
            {
                tbLog.AppendText(Marshal.PtrToStringBSTR(m.WParam));
                Marshal.FreeBSTR(m.WParam);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
