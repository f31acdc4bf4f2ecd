/*
 * Edits the row and column copy settings of a DbReport in a dialog. Load copies the report's
 * values into a checkbox, two text boxes and a count-type list for rows, and the same set for
 * columns. Apply writes them back to the same report object and closes. Close leaves the report
 * unchanged. Each copy checkbox enables or disables the panel holding its fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace fensaVel
{
    public class ReportOptionsForm : KryptonForm
    {
        /// <summary>
        /// Read on Load and written only by Apply.
        /// </summary>
        private readonly DbReport report;
        private IContainer components = null;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtnApply;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlCol;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edColEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edColStart;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbColCountType;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCopyCol;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlRow;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edRowEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edRowStart;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbRowCountType;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCopyRow;

        public ReportOptionsForm(DbReport report_) {
            this.InitializeComponent();
            this.report = report_;
        }


        private void ReportOptions_Load(object sender, EventArgs e) {
            // The flag is stored as an int, and only the value 1 counts as checked.
            cbCopyRow.Checked = report.CopyRow == 1;
            // The coordinate string is "start:end", so "A1:C5" fills A1 and C5. Without a colon,
            // index 1 throws after the start is set, leaving the end empty. A null string leaves
            // both fields empty.
            try {
                edRowStart.Text = report.CoordRow.Split(':')[0];
                edRowEnd.Text = report.CoordRow.Split(':')[1];
            } catch { }

            // The list has three items, so the stored value must be between -1 and 2.
            cbRowCountType.SelectedIndex = report.CntTypeRow;
            // Setting Checked above may already have raised CheckedChanged and toggled the panel,
            // so this line restores the panel state to match the checkbox.
            pnlRow.Enabled = cbCopyRow.Checked;

            cbCopyCol.Checked = report.CopyCol == 1;
            try {
                edColStart.Text = report.CoordCol.Split(':')[0];
                edColEnd.Text = report.CoordCol.Split(':')[1];
            } catch { }

            cbColCountType.SelectedIndex = report.CntTypeCol;
            pnlCol.Enabled = cbCopyCol.Checked;
        }

        private void btnClose_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// This handler toggles the panel rather than reading Checked. It stays correct only while
        /// Load keeps the panel and the checkbox in step.
        /// </summary>
        private void cbCopyRow_CheckedChanged(object sender, EventArgs e) {
            pnlRow.Enabled = !pnlRow.Enabled;
        }

        private void cbCopyCol_CheckedChanged(object sender, EventArgs e) {
            pnlCol.Enabled = !pnlCol.Enabled;
        }

        private void BtnApply_Click(object sender, EventArgs e) {
            report.CopyRow = cbCopyRow.Checked ? 1 : 0;
            // The fields are saved even when their panel is disabled. Two empty fields give ":".
            report.CoordRow = edRowStart.Text + ":" + edRowEnd.Text;
            // This is -1 when no item is selected.
            report.CntTypeRow = cbRowCountType.SelectedIndex;

            report.CopyCol = cbCopyCol.Checked ? 1 : 0;
            report.CoordCol = edColStart.Text + ":" + edColEnd.Text;
            report.CntTypeCol = cbColCountType.SelectedIndex;

            Close();
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Both count-type lists hold the same three items, so an index means the same thing for
        /// rows and for columns.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportOptionsForm));
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnlCol = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edColEnd = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edColStart = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbColCountType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbCopyCol = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.pnlRow = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edRowEnd = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edRowStart = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbRowCountType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbCopyRow = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.BtnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCol)).BeginInit();
            this.pnlCol.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbColCountType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlRow)).BeginInit();
            this.pnlRow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbRowCountType)).BeginInit();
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
            this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel.Size = new System.Drawing.Size(608, 364);
            this.kryptonPanel.StateCommon.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel.StateDisabled.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel.StateNormal.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel.TabIndex = 0;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.kryptonLabel7);
            this.kryptonPanel1.Controls.Add(this.pnlCol);
            this.kryptonPanel1.Controls.Add(this.cbCopyCol);
            this.kryptonPanel1.Controls.Add(this.pnlRow);
            this.kryptonPanel1.Controls.Add(this.cbCopyRow);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel1.PanelBackStyle = ((ComponentFactory.Krypton.Toolkit.PaletteBackStyle)(55));
            this.kryptonPanel1.Size = new System.Drawing.Size(608, 267);
            this.kryptonPanel1.StateCommon.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel1.StateDisabled.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel1.StateNormal.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel1.TabIndex = 5;
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel7.Location = new System.Drawing.Point(331, 32);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel7.Size = new System.Drawing.Size(289, 227);
            this.kryptonLabel7.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel7.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel7.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel7.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel7.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel7.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel7.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel7.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel7.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel7.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel7.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel7.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel7.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel7.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel7.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel7.TabIndex = 16;
            this.kryptonLabel7.Text = resources.GetString("kryptonLabel7.Text");
            this.kryptonLabel7.Values.ExtraText = "";
            this.kryptonLabel7.Values.Image = null;
            this.kryptonLabel7.Values.Text = resources.GetString("kryptonLabel7.Values.Text");
            // 
            // pnlCol
            // 
            this.pnlCol.Controls.Add(this.kryptonLabel4);
            this.pnlCol.Controls.Add(this.edColEnd);
            this.pnlCol.Controls.Add(this.edColStart);
            this.pnlCol.Controls.Add(this.kryptonLabel5);
            this.pnlCol.Controls.Add(this.cbColCountType);
            this.pnlCol.Controls.Add(this.kryptonLabel6);
            this.pnlCol.Location = new System.Drawing.Point(9, 148);
            this.pnlCol.Name = "pnlCol";
            this.pnlCol.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.pnlCol.PanelBackStyle = ((ComponentFactory.Krypton.Toolkit.PaletteBackStyle)(58));
            this.pnlCol.Size = new System.Drawing.Size(316, 85);
            this.pnlCol.StateCommon.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.pnlCol.StateDisabled.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.pnlCol.StateNormal.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.pnlCol.TabIndex = 15;
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel4.Location = new System.Drawing.Point(5, 62);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel4.Size = new System.Drawing.Size(103, 20);
            this.kryptonLabel4.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel4.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel4.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel4.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel4.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel4.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel4.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel4.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel4.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel4.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel4.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel4.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel4.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel4.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel4.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel4.TabIndex = 11;
            this.kryptonLabel4.Text = "Число повторов";
            this.kryptonLabel4.Values.ExtraText = "";
            this.kryptonLabel4.Values.Image = null;
            this.kryptonLabel4.Values.Text = "Число повторов";
            // 
            // edColEnd
            // 
            this.edColEnd.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edColEnd.Location = new System.Drawing.Point(132, 31);
            this.edColEnd.Name = "edColEnd";
            this.edColEnd.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edColEnd.Size = new System.Drawing.Size(100, 20);
            this.edColEnd.StateActive.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColEnd.StateActive.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColEnd.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColEnd.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColEnd.StateDisabled.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColEnd.StateDisabled.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColEnd.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColEnd.StateNormal.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColEnd.TabIndex = 10;
            // 
            // edColStart
            // 
            this.edColStart.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edColStart.Location = new System.Drawing.Point(132, 3);
            this.edColStart.Name = "edColStart";
            this.edColStart.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edColStart.Size = new System.Drawing.Size(100, 20);
            this.edColStart.StateActive.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColStart.StateActive.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColStart.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColStart.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColStart.StateDisabled.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColStart.StateDisabled.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColStart.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edColStart.StateNormal.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edColStart.TabIndex = 9;
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel5.Location = new System.Drawing.Point(5, 34);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel5.Size = new System.Drawing.Size(132, 20);
            this.kryptonLabel5.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel5.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel5.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel5.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel5.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel5.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel5.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel5.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel5.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel5.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel5.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel5.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel5.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel5.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel5.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel5.TabIndex = 8;
            this.kryptonLabel5.Text = "Нижний правый угол";
            this.kryptonLabel5.Values.ExtraText = "";
            this.kryptonLabel5.Values.Image = null;
            this.kryptonLabel5.Values.Text = "Нижний правый угол";
            // 
            // cbColCountType
            // 
            this.cbColCountType.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.cbColCountType.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.cbColCountType.DropDownHeight = 100;
            this.cbColCountType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColCountType.DropDownWidth = 20;
            this.cbColCountType.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbColCountType.Items.AddRange(new object[] {
            "по количеству суток в периоде",
            "по количеству фидеров",
            "по количеству групп"});
            this.cbColCountType.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbColCountType.Location = new System.Drawing.Point(132, 59);
            this.cbColCountType.Name = "cbColCountType";
            this.cbColCountType.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbColCountType.Size = new System.Drawing.Size(181, 21);
            this.cbColCountType.StateActive.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateActive.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateCommon.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.DropBack.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateCommon.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbColCountType.StateCommon.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateCommon.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateCommon.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateDisabled.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateDisabled.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateDisabled.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateDisabled.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateDisabled.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateDisabled.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbColCountType.StateDisabled.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateDisabled.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateDisabled.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateDisabled.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateNormal.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateNormal.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateNormal.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateNormal.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateNormal.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateNormal.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbColCountType.StateNormal.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateNormal.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateNormal.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateNormal.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateTracking.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateTracking.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbColCountType.StateTracking.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateTracking.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbColCountType.StateTracking.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateTracking.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.StateTracking.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbColCountType.StateTracking.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbColCountType.TabIndex = 6;
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel6.Location = new System.Drawing.Point(5, 6);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel6.Size = new System.Drawing.Size(126, 20);
            this.kryptonLabel6.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel6.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel6.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel6.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel6.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel6.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel6.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel6.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel6.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel6.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel6.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel6.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel6.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel6.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel6.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel6.TabIndex = 7;
            this.kryptonLabel6.Text = "Левый верхний угол";
            this.kryptonLabel6.Values.ExtraText = "";
            this.kryptonLabel6.Values.Image = null;
            this.kryptonLabel6.Values.Text = "Левый верхний угол";
            // 
            // cbCopyCol
            // 
            this.cbCopyCol.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbCopyCol.Location = new System.Drawing.Point(14, 123);
            this.cbCopyCol.Name = "cbCopyCol";
            this.cbCopyCol.OverrideFocus.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyCol.OverrideFocus.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.OverrideFocus.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.OverrideFocus.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.OverrideFocus.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbCopyCol.Size = new System.Drawing.Size(142, 20);
            this.cbCopyCol.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyCol.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyCol.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyCol.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyCol.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyCol.TabIndex = 14;
            this.cbCopyCol.Text = "Копировать столбцы";
            this.cbCopyCol.Values.ExtraText = "";
            this.cbCopyCol.Values.Image = null;
            this.cbCopyCol.Values.Text = "Копировать столбцы";
            this.cbCopyCol.CheckedChanged += new System.EventHandler(this.cbCopyCol_CheckedChanged);
            // 
            // pnlRow
            // 
            this.pnlRow.Controls.Add(this.kryptonLabel3);
            this.pnlRow.Controls.Add(this.edRowEnd);
            this.pnlRow.Controls.Add(this.edRowStart);
            this.pnlRow.Controls.Add(this.kryptonLabel1);
            this.pnlRow.Controls.Add(this.cbRowCountType);
            this.pnlRow.Controls.Add(this.kryptonLabel2);
            this.pnlRow.Location = new System.Drawing.Point(9, 32);
            this.pnlRow.Name = "pnlRow";
            this.pnlRow.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.pnlRow.PanelBackStyle = ((ComponentFactory.Krypton.Toolkit.PaletteBackStyle)(58));
            this.pnlRow.Size = new System.Drawing.Size(316, 85);
            this.pnlRow.StateCommon.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.pnlRow.StateDisabled.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.pnlRow.StateNormal.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.pnlRow.TabIndex = 13;
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel3.Location = new System.Drawing.Point(5, 62);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel3.Size = new System.Drawing.Size(103, 20);
            this.kryptonLabel3.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel3.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel3.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel3.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel3.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel3.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel3.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel3.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel3.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel3.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel3.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel3.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel3.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel3.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel3.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel3.TabIndex = 11;
            this.kryptonLabel3.Text = "Число повторов";
            this.kryptonLabel3.Values.ExtraText = "";
            this.kryptonLabel3.Values.Image = null;
            this.kryptonLabel3.Values.Text = "Число повторов";
            // 
            // edRowEnd
            // 
            this.edRowEnd.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edRowEnd.Location = new System.Drawing.Point(132, 31);
            this.edRowEnd.Name = "edRowEnd";
            this.edRowEnd.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edRowEnd.Size = new System.Drawing.Size(100, 20);
            this.edRowEnd.StateActive.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowEnd.StateActive.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowEnd.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowEnd.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowEnd.StateDisabled.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowEnd.StateDisabled.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowEnd.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowEnd.StateNormal.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowEnd.TabIndex = 10;
            // 
            // edRowStart
            // 
            this.edRowStart.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edRowStart.Location = new System.Drawing.Point(132, 3);
            this.edRowStart.Name = "edRowStart";
            this.edRowStart.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edRowStart.Size = new System.Drawing.Size(100, 20);
            this.edRowStart.StateActive.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowStart.StateActive.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowStart.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowStart.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowStart.StateDisabled.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowStart.StateDisabled.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowStart.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.edRowStart.StateNormal.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.edRowStart.TabIndex = 9;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(5, 34);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel1.Size = new System.Drawing.Size(132, 20);
            this.kryptonLabel1.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel1.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel1.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel1.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.TabIndex = 8;
            this.kryptonLabel1.Text = "Нижний правый угол";
            this.kryptonLabel1.Values.ExtraText = "";
            this.kryptonLabel1.Values.Image = null;
            this.kryptonLabel1.Values.Text = "Нижний правый угол";
            // 
            // cbRowCountType
            // 
            this.cbRowCountType.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.cbRowCountType.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.cbRowCountType.DropDownHeight = 100;
            this.cbRowCountType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRowCountType.DropDownWidth = 20;
            this.cbRowCountType.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbRowCountType.Items.AddRange(new object[] {
            "по количеству суток в периоде",
            "по количеству фидеров",
            "по количеству групп"});
            this.cbRowCountType.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbRowCountType.Location = new System.Drawing.Point(132, 59);
            this.cbRowCountType.Name = "cbRowCountType";
            this.cbRowCountType.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbRowCountType.Size = new System.Drawing.Size(181, 21);
            this.cbRowCountType.StateActive.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateActive.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateCommon.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.DropBack.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateCommon.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbRowCountType.StateCommon.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateCommon.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateCommon.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateDisabled.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateDisabled.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateDisabled.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateDisabled.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateDisabled.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateDisabled.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbRowCountType.StateDisabled.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateDisabled.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateDisabled.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateDisabled.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateNormal.ComboBox.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateNormal.ComboBox.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateNormal.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateNormal.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateNormal.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateNormal.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbRowCountType.StateNormal.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateNormal.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateNormal.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateNormal.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateTracking.Item.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateTracking.Item.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.cbRowCountType.StateTracking.Item.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateTracking.Item.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbRowCountType.StateTracking.Item.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateTracking.Item.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.StateTracking.Item.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbRowCountType.StateTracking.Item.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbRowCountType.TabIndex = 6;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel2.Location = new System.Drawing.Point(5, 6);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel2.Size = new System.Drawing.Size(126, 20);
            this.kryptonLabel2.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel2.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel2.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel2.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel2.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel2.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel2.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel2.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel2.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel2.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel2.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.kryptonLabel2.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel2.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel2.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel2.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel2.TabIndex = 7;
            this.kryptonLabel2.Text = "Левый верхний угол";
            this.kryptonLabel2.Values.ExtraText = "";
            this.kryptonLabel2.Values.Image = null;
            this.kryptonLabel2.Values.Text = "Левый верхний угол";
            // 
            // cbCopyRow
            // 
            this.cbCopyRow.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbCopyRow.Location = new System.Drawing.Point(14, 7);
            this.cbCopyRow.Name = "cbCopyRow";
            this.cbCopyRow.OverrideFocus.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyRow.OverrideFocus.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.OverrideFocus.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.OverrideFocus.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.OverrideFocus.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbCopyRow.Size = new System.Drawing.Size(133, 20);
            this.cbCopyRow.StateCommon.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyRow.StateCommon.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.StateCommon.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.StateCommon.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.StateCommon.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.StateDisabled.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyRow.StateDisabled.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.StateDisabled.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.StateDisabled.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.StateDisabled.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.StateNormal.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.cbCopyRow.StateNormal.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.StateNormal.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.cbCopyRow.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.cbCopyRow.TabIndex = 12;
            this.cbCopyRow.Text = "Копировать строки";
            this.cbCopyRow.Values.ExtraText = "";
            this.cbCopyRow.Values.Image = null;
            this.cbCopyRow.Values.Text = "Копировать строки";
            this.cbCopyRow.CheckedChanged += new System.EventHandler(this.cbCopyRow_CheckedChanged);
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.BtnApply);
            this.kryptonPanel2.Controls.Add(this.btnClose);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 328);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel2.Size = new System.Drawing.Size(608, 36);
            this.kryptonPanel2.StateCommon.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel2.StateDisabled.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel2.StateNormal.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonPanel2.TabIndex = 4;
            // 
            // BtnApply
            // 
            this.BtnApply.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.BtnApply.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtnApply.Location = new System.Drawing.Point(423, 5);
            this.BtnApply.Name = "BtnApply";
            this.BtnApply.OverrideDefault.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideDefault.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.OverrideDefault.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideDefault.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.OverrideDefault.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideDefault.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.OverrideDefault.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideDefault.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.OverrideFocus.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideFocus.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.OverrideFocus.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideFocus.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.OverrideFocus.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideFocus.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.OverrideFocus.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.OverrideFocus.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.BtnApply.Size = new System.Drawing.Size(90, 26);
            this.BtnApply.StateCommon.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateCommon.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.StateCommon.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateCommon.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateCommon.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateCommon.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateDisabled.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateDisabled.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.StateDisabled.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateDisabled.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.StateDisabled.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateDisabled.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateDisabled.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateDisabled.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.StateNormal.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateNormal.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.StateNormal.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateNormal.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateNormal.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateNormal.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StatePressed.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StatePressed.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.StatePressed.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StatePressed.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.StatePressed.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StatePressed.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StatePressed.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StatePressed.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateTracking.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.BtnApply.StateTracking.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateTracking.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.BtnApply.StateTracking.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateTracking.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.BtnApply.StateTracking.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.BtnApply.StateTracking.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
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
            this.btnClose.Location = new System.Drawing.Point(513, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.OverrideDefault.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideDefault.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.OverrideDefault.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideDefault.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.OverrideDefault.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideDefault.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.OverrideDefault.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideDefault.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.OverrideFocus.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideFocus.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.OverrideFocus.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideFocus.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.OverrideFocus.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideFocus.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.OverrideFocus.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.OverrideFocus.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnClose.Size = new System.Drawing.Size(90, 26);
            this.btnClose.StateCommon.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateCommon.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.StateCommon.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateCommon.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateCommon.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateCommon.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateDisabled.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateDisabled.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.StateDisabled.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateDisabled.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.StateDisabled.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateDisabled.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateDisabled.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateDisabled.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateNormal.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.StateNormal.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateNormal.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.StateNormal.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateNormal.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateNormal.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateNormal.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StatePressed.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StatePressed.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.StatePressed.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StatePressed.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.StatePressed.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StatePressed.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StatePressed.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StatePressed.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateTracking.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateTracking.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.btnClose.StateTracking.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateTracking.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.btnClose.StateTracking.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateTracking.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.btnClose.StateTracking.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.btnClose.StateTracking.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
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
            // ReportOptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(608, 364);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReportOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.StateActive.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateActive.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.StateActive.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateActive.Header.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateActive.Header.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.StateActive.Header.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateActive.Header.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.StateActive.Header.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateActive.Header.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.StateActive.Header.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateActive.Header.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.StateCommon.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.StateCommon.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateCommon.Header.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateCommon.Header.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.StateCommon.Header.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateCommon.Header.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.StateCommon.Header.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateCommon.Header.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.StateCommon.Header.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateCommon.Header.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.StateInactive.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateInactive.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.StateInactive.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateInactive.Header.Back.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateInactive.Header.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Inherit;
            this.StateInactive.Header.Border.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateInactive.Header.Content.Image.Effect = ComponentFactory.Krypton.Toolkit.PaletteImageEffect.Inherit;
            this.StateInactive.Header.Content.LongText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateInactive.Header.Content.LongText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.StateInactive.Header.Content.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.StateInactive.Header.Content.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.Text = "Дополнительные параметры";
            this.Load += new System.EventHandler(this.ReportOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCol)).EndInit();
            this.pnlCol.ResumeLayout(false);
            this.pnlCol.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbColCountType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlRow)).EndInit();
            this.pnlRow.ResumeLayout(false);
            this.pnlRow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbRowCountType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
