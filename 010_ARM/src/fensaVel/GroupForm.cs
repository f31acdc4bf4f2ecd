/*
 * Dialog that creates or renames one report group, which it writes through ReportDataModule when
 * Apply is pressed. The constructor takes the parent group id, the group id and the current name;
 * a group id of -1 means a new group. After the dialog returns OK, callers read GroupId and
 * GroupName, where GroupId holds the id InsertIntoVocab assigned to a new group.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace fensaVel
{
    public class GroupForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        private System.ComponentModel.IContainer components;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtnApply;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbGroupName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;

        /// <summary>
        /// -1 until a new group is inserted; afterwards it holds InsertIntoVocab's result, which is
        /// -2 or -1 when the insert fails.
        /// </summary>
        public int GroupId { get; private set; }
        public string GroupName { get { return tbGroupName.Text; } }
        
        /// <summary>
        /// Stored as the group's voc_param, and also required to match in EditVocab's where clause.
        /// </summary>
        private readonly int parent = -1;
        public GroupForm(int parentId, int gid, string name)
        {
            InitializeComponent();
            parent = parentId;
            GroupId = gid;
            // The name is shown only for an existing group. Because the TextChanged handler is
            // wired in InitializeComponent, setting the text here also enables Apply.
            if (gid != -1)
                tbGroupName.Text = name;
        }

        private void BtnApply_Click(object sender, EventArgs e)
        {
            if (GroupId == -1)
            {
                // On failure InsertIntoVocab returns -2 or -1, and the dialog still closes with
                // OK.
                GroupId = ReportDataModule.InsertIntoVocab(tbGroupName.Text, 0, parent);
            }
            else
            {
                ReportDataModule.EditVocab(GroupId, 0, tbGroupName.Text, parent);
            }
            Close();
            DialogResult = DialogResult.OK;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tbGroupName_TextChanged(object sender, EventArgs e)
        {
            // The designer starts Apply disabled, and it stays disabled for empty or
            // whitespace-only names.
            BtnApply.Enabled = tbGroupName.Text.Trim().Length != 0;
        }

        private void GroupEditor_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
            // KeyPreview lets these keys reach the form from the text box. Return applies only
            // when Apply is enabled, so it makes the same name check as the button.
            if (e.KeyCode == Keys.Return && BtnApply.Enabled)
                BtnApply_Click(this, null);
        }


        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbGroupName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.BtnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.kryptonPanel1);
            this.kryptonPanel.Controls.Add(this.kryptonPanel2);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel.Size = new System.Drawing.Size(329, 115);
            this.kryptonPanel.TabIndex = 0;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.tbGroupName);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Padding = new System.Windows.Forms.Padding(15);
            this.kryptonPanel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel1.Size = new System.Drawing.Size(329, 79);
            this.kryptonPanel1.TabIndex = 2;
            // 
            // tbGroupName
            // 
            this.tbGroupName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbGroupName.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.tbGroupName.Location = new System.Drawing.Point(15, 35);
            this.tbGroupName.Name = "tbGroupName";
            this.tbGroupName.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.tbGroupName.Size = new System.Drawing.Size(299, 20);
            this.tbGroupName.TabIndex = 1;
            this.tbGroupName.TextChanged += new System.EventHandler(this.tbGroupName_TextChanged);
            this.kryptonLabel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(15, 15);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel1.Size = new System.Drawing.Size(299, 20);
            this.kryptonLabel1.TabIndex = 0;
            this.kryptonLabel1.Text = "Название группы";
            this.kryptonLabel1.Values.ExtraText = "";
            this.kryptonLabel1.Values.Image = null;
            this.kryptonLabel1.Values.Text = "Название группы";
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.BtnApply);
            this.kryptonPanel2.Controls.Add(this.btnClose);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 79);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel2.Size = new System.Drawing.Size(329, 36);
            this.kryptonPanel2.TabIndex = 3;
            // 
            // BtnApply
            // 
            this.BtnApply.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.BtnApply.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtnApply.Enabled = false;
            this.BtnApply.Location = new System.Drawing.Point(144, 5);
            this.BtnApply.Name = "BtnApply";
            this.BtnApply.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.BtnApply.Size = new System.Drawing.Size(90, 26);
            this.BtnApply.TabIndex = 1;
            this.BtnApply.Text = "Применить";
            this.BtnApply.Values.ExtraText = "";
            this.BtnApply.Values.Image = null;
            this.BtnApply.Values.ImageStates.ImageCheckedNormal = null;
            this.BtnApply.Values.ImageStates.ImageCheckedPressed = null;
            this.BtnApply.Values.ImageStates.ImageCheckedTracking = null;
            this.BtnApply.Values.Text = "Применить";
            this.BtnApply.Click += new System.EventHandler(this.BtnApply_Click);
            // 
            // btnClose
            // 
            this.btnClose.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnClose.Location = new System.Drawing.Point(234, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnClose.Size = new System.Drawing.Size(90, 26);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Закрыть";
            this.btnClose.Values.ExtraText = "";
            this.btnClose.Values.Image = null;
            this.btnClose.Values.ImageStates.ImageCheckedNormal = null;
            this.btnClose.Values.ImageStates.ImageCheckedPressed = null;
            this.btnClose.Values.ImageStates.ImageCheckedTracking = null;
            this.btnClose.Values.Text = "Закрыть";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // GroupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 115);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.Name = "GroupForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Группа отчётов";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.GroupEditor_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
