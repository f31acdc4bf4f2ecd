/*
 * Shows an error dialog with a short message beside an icon and a collapsible, read-only text box
 * for the detailed message. The three-argument constructor fills both texts, then starts collapsed
 * by hiding the details and shrinking the form by their height. The details button toggles
 * visibility and height together, then reruns the resize handler to restore the layout. On load
 * the form is centred on the first entry of Screen.AllScreens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Форма для отображения сообщений об ошибках
    /// Содержит текст сообщения об ошибке и детальное сообщение  
    /// </summary>
    public class ErrForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel ErrPan;
        private System.Windows.Forms.Button btDetail;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.TextBox detailMsg;
        private System.Windows.Forms.Panel panBtn;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label errMsg;
        private System.Windows.Forms.PictureBox ErrImg;
        private System.ComponentModel.IContainer components;

        public ErrForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Форма для отображения сообщений об ошибках
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="errmsg">Сообщение об ошибке</param>
        /// <param name="detailmsg">Детальное описание ошибки</param>
        public ErrForm(string title, string errmsg, string detailmsg)
        {
            InitializeComponent();
            this.Text = title;
            errMsg.Text = errmsg;
            // The null check guards ToLower, and the match ignores case, so a detail of
            // "Permission Denied" also gets the rights-error resource text appended.
            if ((detailmsg != null) && (detailmsg.ToLower().IndexOf("permission denied") != -1))
                errMsg.Text += (" " + Properties.CommonResource.cRightsError);
            detailMsg.Text = detailmsg;
            detailMsg.Visible = false;
            // With the designer sizes, the client height of 406 minus the detail height of 203
            // leaves 203, which is exactly the top panel (165) plus the button panel (38).
            Height -= detailMsg.Height;
        }
        #region Buttons Action

        private void btDetail_Click(object sender, System.EventArgs e)
        {
            // Each height change is paired with the visibility flip, so the collapsed and expanded
            // heights stay in step.
            if (detailMsg.Visible)
            {
                detailMsg.Visible = false;
                Height -= detailMsg.Height;
            }
            else
            {
                Height += detailMsg.Height;
                detailMsg.Visible = true;
            }
            // Called directly with nulls because the handler never reads its arguments.
            ErrForm_Resize(null, null);
        }

        private void btOk_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        #endregion


        private void ErrForm_Resize(object sender, System.EventArgs e)
        {
            // Stretches the top panel down to the button panel, so the message area takes up any
            // height change.
            ErrPan.Height = panBtn.Top;
            // Centres the OK button; at a width of 400 its left is 200 - 55 = 145.
            btOk.Left = panBtn.Width / 2 - btOk.Width / 2;
        }

        private void ErrForm_Load(object sender, System.EventArgs e)
        {
            var scr = Screen.AllScreens[0];
            Location = new Point(scr.Bounds.Width / 2 - Width / 2, scr.Bounds.Height / 2 - Height / 2);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrForm));
            this.ErrPan = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.errMsg = new System.Windows.Forms.Label();
            this.ErrImg = new System.Windows.Forms.PictureBox();
            this.btDetail = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.detailMsg = new System.Windows.Forms.TextBox();
            this.panBtn = new System.Windows.Forms.Panel();
            this.ErrPan.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrImg)).BeginInit();
            this.panBtn.SuspendLayout();
            this.SuspendLayout();
            this.ErrPan.Controls.Add(this.panel1);
            this.ErrPan.Controls.Add(this.ErrImg);
            this.ErrPan.Dock = System.Windows.Forms.DockStyle.Top;
            this.ErrPan.Location = new System.Drawing.Point(0, 0);
            this.ErrPan.Name = "ErrPan";
            this.ErrPan.Size = new System.Drawing.Size(400, 165);
            this.ErrPan.TabIndex = 1;
            this.panel1.Controls.Add(this.errMsg);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(66, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(334, 165);
            this.panel1.TabIndex = 11;
            this.errMsg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.errMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.errMsg.Location = new System.Drawing.Point(0, 0);
            this.errMsg.Name = "errMsg";
            this.errMsg.Padding = new System.Windows.Forms.Padding(5);
            this.errMsg.Size = new System.Drawing.Size(334, 165);
            this.errMsg.TabIndex = 11;
            this.errMsg.Text = "-";
            this.errMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ErrImg.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.ErrImg.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("ErrImg.BackgroundImage")));
            this.ErrImg.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ErrImg.Dock = System.Windows.Forms.DockStyle.Left;
            this.ErrImg.Location = new System.Drawing.Point(0, 0);
            this.ErrImg.Name = "ErrImg";
            this.ErrImg.Size = new System.Drawing.Size(66, 165);
            this.ErrImg.TabIndex = 9;
            this.ErrImg.TabStop = false;
            this.btDetail.Image = ((System.Drawing.Image)(resources.GetObject("btDetail.Image")));
            this.btDetail.Location = new System.Drawing.Point(21, 8);
            this.btDetail.Name = "btDetail";
            this.btDetail.Size = new System.Drawing.Size(30, 23);
            this.btDetail.TabIndex = 2;
            this.btDetail.UseVisualStyleBackColor = true;
            this.btDetail.Click += new System.EventHandler(this.btDetail_Click);
            this.btOk.Image = ((System.Drawing.Image)(resources.GetObject("btOk.Image")));
            this.btOk.Location = new System.Drawing.Point(130, 8);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(110, 23);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "Принимаю";
            this.btOk.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            this.detailMsg.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.detailMsg.Location = new System.Drawing.Point(0, 203);
            this.detailMsg.Multiline = true;
            this.detailMsg.Name = "detailMsg";
            this.detailMsg.ReadOnly = true;
            this.detailMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.detailMsg.Size = new System.Drawing.Size(400, 203);
            this.detailMsg.TabIndex = 4;
            this.panBtn.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panBtn.Controls.Add(this.btDetail);
            this.panBtn.Controls.Add(this.btOk);
            this.panBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panBtn.Location = new System.Drawing.Point(0, 165);
            this.panBtn.Name = "panBtn";
            this.panBtn.Size = new System.Drawing.Size(400, 38);
            this.panBtn.TabIndex = 5;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 406);
            this.Controls.Add(this.panBtn);
            this.Controls.Add(this.detailMsg);
            this.Controls.Add(this.ErrPan);
            this.Name = "ErrForm";
            this.Text = "ErrForm";
            this.Load += new System.EventHandler(this.ErrForm_Load);
            this.Resize += new System.EventHandler(this.ErrForm_Resize);
            this.ErrPan.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrImg)).EndInit();
            this.panBtn.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
