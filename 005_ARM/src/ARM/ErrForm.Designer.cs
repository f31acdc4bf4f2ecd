namespace ARM
{
    partial class ErrForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrForm));
            this.ErrPan = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.panel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.errMsg = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
            this.ErrImg = new System.Windows.Forms.PictureBox();
            this.btDetail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.detailMsg = new ComponentFactory.Krypton.Toolkit.KryptonRichTextBox();
            this.panBtn = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            ((System.ComponentModel.ISupportInitialize)(this.ErrPan)).BeginInit();
            this.ErrPan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panBtn)).BeginInit();
            this.panBtn.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrPan
            // 
            this.ErrPan.Controls.Add(this.panel1);
            this.ErrPan.Controls.Add(this.ErrImg);
            this.ErrPan.Dock = System.Windows.Forms.DockStyle.Top;
            this.ErrPan.Location = new System.Drawing.Point(0, 0);
            this.ErrPan.Name = "ErrPan";
            this.ErrPan.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.ErrPan.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormMain;
            this.ErrPan.Size = new System.Drawing.Size(400, 165);
            this.ErrPan.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.errMsg);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(66, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(8);
            this.panel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.panel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormMain;
            this.panel1.Size = new System.Drawing.Size(334, 165);
            this.panel1.TabIndex = 11;
            // 
            // errMsg
            // 
            this.errMsg.AutoSize = false;
            this.errMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.errMsg.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(139)))));
            this.errMsg.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.errMsg.Location = new System.Drawing.Point(8, 8);
            this.errMsg.Name = "errMsg";
            this.errMsg.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.errMsg.Size = new System.Drawing.Size(318, 149);
            this.errMsg.StateCommon.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.errMsg.TabIndex = 0;
            this.errMsg.Text = "-";
            this.errMsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ErrImg
            // 
            this.ErrImg.BackColor = System.Drawing.Color.Transparent;
            this.ErrImg.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("ErrImg.BackgroundImage")));
            this.ErrImg.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ErrImg.Dock = System.Windows.Forms.DockStyle.Left;
            this.ErrImg.Location = new System.Drawing.Point(0, 0);
            this.ErrImg.Name = "ErrImg";
            this.ErrImg.Size = new System.Drawing.Size(66, 165);
            this.ErrImg.TabIndex = 9;
            this.ErrImg.TabStop = false;
            // 
            // btDetail
            // 
            this.btDetail.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btDetail.Location = new System.Drawing.Point(21, 8);
            this.btDetail.Name = "btDetail";
            this.btDetail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btDetail.Size = new System.Drawing.Size(31, 23);
            this.btDetail.TabIndex = 2;
            this.btDetail.Values.ExtraText = "";
            this.btDetail.Values.Image = ((System.Drawing.Image)(resources.GetObject("btDetail.Values.Image")));
            this.btDetail.Values.ImageStates.ImageCheckedNormal = null;
            this.btDetail.Values.ImageStates.ImageCheckedPressed = null;
            this.btDetail.Values.ImageStates.ImageCheckedTracking = null;
            this.btDetail.Values.Text = "";
            this.btDetail.Click += new System.EventHandler(this.btDetail_Click);
            // 
            // btOk
            // 
            this.btOk.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btOk.Location = new System.Drawing.Point(130, 8);
            this.btOk.Name = "btOk";
            this.btOk.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btOk.Size = new System.Drawing.Size(110, 24);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "Принимаю";
            this.btOk.Values.ExtraText = "";
            this.btOk.Values.Image = ((System.Drawing.Image)(resources.GetObject("btOk.Values.Image")));
            this.btOk.Values.ImageStates.ImageCheckedNormal = null;
            this.btOk.Values.ImageStates.ImageCheckedPressed = null;
            this.btOk.Values.ImageStates.ImageCheckedTracking = null;
            this.btOk.Values.Text = "Принимаю";
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // detailMsg
            // 
            this.detailMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.detailMsg.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.detailMsg.Location = new System.Drawing.Point(0, 203);
            this.detailMsg.Name = "detailMsg";
            this.detailMsg.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.detailMsg.ReadOnly = true;
            this.detailMsg.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.detailMsg.Size = new System.Drawing.Size(400, 203);
            this.detailMsg.TabIndex = 4;
            // 
            // panBtn
            // 
            this.panBtn.Controls.Add(this.btDetail);
            this.panBtn.Controls.Add(this.btOk);
            this.panBtn.Dock = System.Windows.Forms.DockStyle.Top;
            this.panBtn.Location = new System.Drawing.Point(0, 165);
            this.panBtn.Name = "panBtn";
            this.panBtn.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.panBtn.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormMain;
            this.panBtn.Size = new System.Drawing.Size(400, 38);
            this.panBtn.TabIndex = 5;
            // 
            // ErrForm
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btOk;
            this.ClientSize = new System.Drawing.Size(400, 406);
            this.Controls.Add(this.detailMsg);
            this.Controls.Add(this.panBtn);
            this.Controls.Add(this.ErrPan);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ErrForm";
            this.ShowInTaskbar = false;
            this.Text = "ErrForm";
            this.Load += new System.EventHandler(this.ErrForm_Load);
            this.Resize += new System.EventHandler(this.ErrForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ErrPan)).EndInit();
            this.ErrPan.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panBtn)).EndInit();
            this.panBtn.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel ErrPan;
        private ComponentFactory.Krypton.Toolkit.KryptonRichTextBox detailMsg;
        private System.Windows.Forms.PictureBox ErrImg;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panBtn;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panel1;
        private ComponentFactory.Krypton.Toolkit.KryptonWrapLabel errMsg;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btDetail;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btOk;
    }
}
