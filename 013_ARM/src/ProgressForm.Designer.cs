using System;
using System.Drawing;
using System.Windows.Forms;
namespace ARM
{
    partial class ProgressForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
            // 
            // 
            // 
            this.btnExpand.StateCheckedNormal.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateCheckedNormal.Back.Image")));
            this.btnExpand.StateCheckedNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
            // 
            // 
            // 
            this.btnExpand.StateCheckedTracking.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateCheckedTracking.Back.Image")));
            this.btnExpand.StateCheckedTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
            // 
            // 
            // 
            this.btnExpand.StateNormal.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateNormal.Back.Image")));
            this.btnExpand.StateNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
            // 
            // 
            // 
            this.btnExpand.StateTracking.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnExpand.StateTracking.Back.Image")));
            this.btnExpand.StateTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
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
            // 
            // 
            // 
            this.btnClose.StateDisabled.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.StateDisabled.Back.Image")));
            this.btnClose.StateDisabled.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
            // 
            // 
            // 
            this.btnClose.StateNormal.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.StateNormal.Back.Image")));
            this.btnClose.StateNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
            // 
            // 
            // 
            this.btnClose.StateTracking.Back.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.StateTracking.Back.Image")));
            this.btnClose.StateTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.CenterMiddle;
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

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbLog;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ProgressBar progressBar;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnExpand;
        private ImageList imageList;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
    }
}
