/*
 * A progress window driven by custom window messages. Other code sends the named message numbers
 * to the form handle to append log text, set the maximum, set the value, or step the bar by one.
 * The close button stays disabled until a value of exactly 100 arrives or ShowClose is called. The
 * expand toggle switches between a 400-pixel-high window that shows the log and a collapsed window
 * sized to the progress bar. ToString returns the text passed to the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    ///  Форма прогресса
    /// </summary>
    public class ProgressForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        private string Capt;
        private System.ComponentModel.IContainer components;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private System.Windows.Forms.ProgressBar progressBar;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbLog;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnExpand;
        private System.Windows.Forms.ImageList imageList;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;

        public ProgressForm(string text)
        {
            InitializeComponent();
            // The text is kept only for ToString; this constructor does not put it on the title
            // bar.
            Capt = text;
        }

        public override string ToString()
        {
            return this.Capt;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // Listen for operating system messages.
            const int WM_SHOW_MESSAGE = 2020;
            const int WM_PROGRESS_MAX_VALUE = 2023;
            const int WM_PROGRESS_VALUE = 2021;
            const int WM_PROGRESS_INC = 2024;

            switch (m.Msg)
            {
                case WM_SHOW_MESSAGE:
                    // WParam carries a BSTR pointer. The form copies the text and then frees the
                    // BSTR, so the sender must allocate a fresh BSTR for each message and must not
                    // free it itself. A zero pointer is ignored.
                    IntPtr pMessage = m.WParam;
                    if (pMessage != IntPtr.Zero)
                    {
                        string message = Marshal.PtrToStringBSTR(pMessage);
                        tbLog.AppendText(message);
                        Marshal.FreeBSTR(pMessage);
                    }
                    break;
                case WM_PROGRESS_MAX_VALUE:
                    IntPtr pMaxValue = m.WParam;
                    if (pMaxValue != IntPtr.Zero)
                    {
                        // The number travels in WParam itself, not behind a pointer. Zero is
                        // treated as absent, so a maximum of 0 cannot be set this way.
                        int maxValue = (int)pMaxValue;
                        progressBar.Maximum = maxValue;
                    }
                    break;
                case WM_PROGRESS_VALUE:
                    IntPtr pValue = m.WParam;
                    if (pValue != IntPtr.Zero)
                    {
                        int value = (int)pValue;
                        // The value must lie between Minimum and Maximum, or ProgressBar throws. A
                        // value of 0 is ignored like the other zero payloads.
                        progressBar.Value = value;
                        // The close button unlocks at exactly 100 regardless of Maximum. For
                        // example, with Maximum 200 it unlocks at the midpoint, and with Maximum
                        // 50 a value of 100 cannot be set at all.
                        if (value == 100)
                            btnClose.Enabled = true;
                    }
                    break;
                case WM_PROGRESS_INC:
                    // The step is capped at Maximum, so repeated increment messages cannot push
                    // Value out of range.
                    if (progressBar.Value < progressBar.Maximum) progressBar.Value++;
                    break;
                default:
                    break; // Ignore other messages.
            }
            // Every message, handled or not, still goes on to the base window procedure.
            base.WndProc(ref m);
        }

        public void ShowClose()
        {
            btnClose.Enabled = true;
        }

        private void btnExpand_CheckedChanged(object sender, EventArgs e)
        {
            // Collapsed height is the bar height plus top and bottom padding plus 10. With the
            // designer's 27-pixel bar and padding of 3 that is 27 + 3 + 3 + 10 = 43.
            this.Height = btnExpand.Checked ? 400 : progressBar.Height + this.Padding.Top + this.Padding.Bottom + 10;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The designer turns ControlBox off, so this button is the form's only close control.
            this.Close();
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbLog = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnExpand = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.tbLog);
            this.kryptonPanel1.Controls.Add(this.kryptonPanel2);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(857, 294);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // tbLog
            // 
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Location = new System.Drawing.Point(0, 27);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.Size = new System.Drawing.Size(857, 267);
            this.tbLog.TabIndex = 2;
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.progressBar);
            this.kryptonPanel2.Controls.Add(this.btnExpand);
            this.kryptonPanel2.Controls.Add(this.btnClose);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Size = new System.Drawing.Size(857, 27);
            this.kryptonPanel2.TabIndex = 1;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar.Location = new System.Drawing.Point(0, 0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(781, 27);
            this.progressBar.TabIndex = 0;
            // 
            // btnExpand
            // 
            this.btnExpand.Checked = true;
            this.btnExpand.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnExpand.Location = new System.Drawing.Point(781, 0);
            this.btnExpand.Name = "btnExpand";
            this.btnExpand.Size = new System.Drawing.Size(38, 27);
            this.btnExpand.StateCheckedNormal.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateCheckedNormal.Back.Image")));
            this.btnExpand.StateCheckedNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnExpand.StateCheckedTracking.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateCheckedTracking.Back.Image")));
            this.btnExpand.StateCheckedTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnExpand.StateNormal.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateNormal.Back.Image")));
            this.btnExpand.StateNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnExpand.StateTracking.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateTracking.Back.Image")));
            this.btnExpand.StateTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnExpand.TabIndex = 1;
            this.btnExpand.Values.Text = "";
            this.btnExpand.CheckedChanged += new System.EventHandler(this.btnExpand_CheckedChanged);
            // 
            // btnClose
            // 
            this.btnClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnClose.Enabled = false;
            this.btnClose.Location = new System.Drawing.Point(819, 0);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(38, 27);
            this.btnClose.StateDisabled.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.StateDisabled.Back.Image")));
            this.btnClose.StateDisabled.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnClose.StateNormal.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.StateNormal.Back.Image")));
            this.btnClose.StateNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnClose.StateTracking.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.StateTracking.Back.Image")));
            this.btnClose.StateTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.TileFlipXY;
            this.btnClose.TabIndex = 2;
            this.btnClose.Values.Text = "";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "up");
            this.imageList.Images.SetKeyName(1, "down");
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(863, 300);
            this.ControlBox = false;
            this.Controls.Add(this.kryptonPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
