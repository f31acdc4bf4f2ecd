using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ARM;
using System.Collections;
using ARM.Properties;

namespace ARM
{
    public partial class ProgressForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        readonly string Capt;
        public ProgressForm(string text)
        {
            InitializeComponent();
            Capt = text;
        }
        /// <summary>
        /// Returns the text passed to the constructor, not the window caption.
        /// </summary>
        public override string ToString()
        {
            return Capt;
        }
        [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // The sender places a BSTR in WParam, and this form frees it after appending, so the
            // sender must not free it. A zero WParam goes to the base handler.
            if (m.Msg == ecWinEvents.WM_DEBUGSTRING)
            {
                IntPtr ptrStr = m.WParam;
                if (ptrStr != IntPtr.Zero)
                {
                    string message = Marshal.PtrToStringBSTR(ptrStr);
                    tbLog.AppendText(message);
                    Marshal.FreeBSTR(ptrStr);
                    return;
                }
            }
            else if (m.Msg == ecWinEvents.WM_MAX_PROGRESS)
            {
                IntPtr ptrProc = m.WParam;
                if (ptrProc != IntPtr.Zero)
                {
                    // A maximum of zero cannot be set by message, because a zero WParam falls
                    // through to the base handler.
                    int procent = ptrProc.ToInt32();
                    progressBar.Maximum = procent;
                    return;
                }
            }
            else if (m.Msg == ecWinEvents.WM_SET_PROGRESS)
            {
                IntPtr ptrProc = m.WParam;
                if (ptrProc != IntPtr.Zero)
                {
                    int procent = ptrProc.ToInt32();
                    // Reaching 100 enables Close whatever Maximum is. A value above Maximum makes
                    // ProgressBar throw.
                    progressBar.Value = procent;
                    if (procent == 100)
                        btnClose.Enabled = true;
                    return;
                }
            }
            else if (m.Msg == ecWinEvents.WM_INC_PROGRESS)
            {
                // Increments stop at Maximum, so extra messages are ignored.
                if (progressBar.Value < progressBar.Maximum)
                    progressBar.Value += 1;
                return;
            }
            base.WndProc(ref m);
        }
        public void ShowClose()
        {
            btnClose.Enabled = true;
        }

        private void btnExpand_CheckedChanged(object sender, EventArgs e)
        {
            // The collapsed height keeps only the bar row. With the designer sizes, that is 27 + 3
            // + 3 + 10 = 43 pixels.
            this.Height = btnExpand.Checked ? 400 : progressBar.Height + this.Padding.Top + this.Padding.Bottom + 10;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
