using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    partial class addFider
    {
        private System.ComponentModel.IContainer components = null;

        private KryptonNavigator TC;
        private KryptonPage tsMain, tsKT, tsBypass, tsControl, tsDopParam, tabDataSource, tsParams;
        private KryptonTextBox edName, edSortNum, edEICCode, edKtIH, edKtIL, edKtUH, edKtUL, edKT, edBypass, txtFixedDay;
        private KryptonDateTimePicker edDTStart;
        private DateTimePicker dtSwitch;
        private KryptonComboBox cbType, cbbTypeCalc, cbRes, cbbZoneSut, cbPhase, cbTimeZone, cbbAccuracyClassTI, cbbAccuracyClassTU;
        private KryptonNumericUpDown nudCalcDay, edCompensation, tbConPower, tbMaxPower;
        private KryptonCheckBox cbIsFixed, cbDSLT, cbControlTar;
        private KryptonLabel lblFixedDay;
        private KryptonGroupBox grDrIn, grDrOut, grNEKIn, grNEKOut;
        private KryptonRadioButton rbtApIn, rbtAmIn, rbtApOut, rbtAmOut, rbtNEKApIn, rbtNEKAmIn, rbtNEKApOut, rbtNEKAmOut, rb_BpSum, rb_BpReplace;
        private KryptonButton btnOK, btnCancel, btKoef, btSelBypass, btDelBypass, btAddJur, btnReplaceHistory, btnInputRest;
        private KryptonDataGridView grJournal, grdDS;
        private AddNodeParams addNodeParams;
        private ToolTip tt;

        private static T Put<T>(Control parent, string label, T control, int row, int width = 200) where T : Control
        {
            if (label != null)
                parent.Controls.Add(new KryptonLabel { Text = label, Location = new Point(8, 10 + row * 28), AutoSize = true });
            control.Location = new Point(label == null ? 8 : 190, 8 + row * 28);
            control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        private KryptonGroupBox Pair(Control parent, string title, int x, int y, KryptonRadioButton first, KryptonRadioButton second)
        {
            var box = new KryptonGroupBox { Text = title, Location = new Point(x, y), Size = new Size(170, 64) };
            first.Location = new Point(10, 4);
            first.AutoSize = second.AutoSize = false;
            first.Width = second.Width = 70;
            second.Location = new Point(90, 4);
            box.Panel.Controls.Add(first);
            box.Panel.Controls.Add(second);
            parent.Controls.Add(box);
            return box;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var res = ARM.Properties.CommonResource.ResourceManager;
            tt = new ToolTip(components);
            TC = new KryptonNavigator { Dock = DockStyle.Fill };
            tsMain = new KryptonPage { Text = Properties.CommonResource.mnGeneral };
            tsKT = new KryptonPage { Text = Properties.CommonResource.pKT };
            tsBypass = new KryptonPage { Text = Properties.CommonResource.cSwitch };
            tsControl = new KryptonPage { Text = Properties.CommonResource.lblControlTar };
            tsDopParam = new KryptonPage { Text = Properties.CommonResource.cRestore };
            tabDataSource = new KryptonPage { Text = Properties.CommonResource.txtDataSource };
            tsParams = new KryptonPage { Text = Properties.CommonResource.cAddParam };
            TC.Pages.AddRange(new[] { tsMain, tsKT, tsBypass, tsControl, tsDopParam, tabDataSource, tsParams });
            TC.SelectedPageChanged += TC_SelectedIndexChanged;

            // General
            edName = Put(tsMain, Properties.CommonResource.lblName, new KryptonTextBox(), 0, 320);
            edSortNum = Put(tsMain, "N", new KryptonTextBox { Text = "0" }, 1, 80);
            edDTStart = Put(tsMain, Properties.CommonResource.cDate, new KryptonDateTimePicker { Format = DateTimePickerFormat.Short }, 2, 120);
            edDTStart.Enter += edDTStart_Enter;
            cbType = Put(tsMain, Properties.CommonResource.fType, new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 3);
            cbbTypeCalc = Put(tsMain, Properties.CommonResource.txtTypeCalcPar, new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 4);
            cbRes = Put(tsMain, Properties.CommonResource.lblRes, new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 5);
            edEICCode = Put(tsMain, Properties.CommonResource.lEICCode, new KryptonTextBox { MaxLength = 16, CharacterCasing = CharacterCasing.Upper }, 6);
            edEICCode.TextChanged += edEICCode_TextChanged;
            edEICCode.Enter += edEICCode_Enter;
            edEICCode.Leave += edEICCode_Leave;
            cbbZoneSut = Put(tsMain, Properties.CommonResource.mnZoneSut, new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 7);
            nudCalcDay = Put(tsMain, "RECALC_DAY", new KryptonNumericUpDown { Minimum = 0, Maximum = 31 }, 8, 80);
            cbIsFixed = Put(tsMain, null, new KryptonCheckBox { Text = Properties.CommonResource.cIsFixedCalcData }, 9);
            cbIsFixed.CheckedChanged += cbIsFixed_CheckedChanged;
            lblFixedDay = new KryptonLabel { Text = Properties.CommonResource.lblFixedDay, Location = new Point(220, 10 + 9 * 28), Visible = false };
            tsMain.Controls.Add(lblFixedDay);
            txtFixedDay = new KryptonTextBox { Location = new Point(340, 8 + 9 * 28), Width = 110, ReadOnly = true, Visible = false };
            tsMain.Controls.Add(txtFixedDay);
            edCompensation = Put(tsMain, "%", new KryptonNumericUpDown { DecimalPlaces = 2, Minimum = -100, Maximum = 100 }, 10, 80);
            tbConPower = Put(tsMain, Properties.CommonResource.cPower, new KryptonNumericUpDown { DecimalPlaces = 3, Maximum = 1000000 }, 11, 120);
            tbMaxPower = Put(tsMain, Properties.CommonResource.pPowerLimit, new KryptonNumericUpDown { DecimalPlaces = 3, Maximum = 1000000 }, 12, 120);
            cbPhase = Put(tsMain, "Phases", new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 13, 80);
            cbPhase.Items.AddRange(new object[] { "1", "2", "3" });
            cbTimeZone = Put(tsMain, Properties.CommonResource.lblTradeZone, new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 14, 320);
            cbDSLT = Put(tsMain, null, new KryptonCheckBox { Text = "DST" }, 15);
            cbbAccuracyClassTI = Put(tsMain, "TI", new KryptonComboBox(), 16, 80);
            cbbAccuracyClassTU = Put(tsMain, "TU", new KryptonComboBox(), 17, 80);
            foreach (var cb in new[] { cbbAccuracyClassTI, cbbAccuracyClassTU })
                cb.Items.AddRange(new object[] { "0.2", "0.2S", "0.5", "0.5S", "1.0" });

            rbtApIn = new KryptonRadioButton { Text = "A+" };
            rbtAmIn = new KryptonRadioButton { Text = "A-" };
            rbtApOut = new KryptonRadioButton { Text = "A+" };
            rbtAmOut = new KryptonRadioButton { Text = "A-" };
            rbtNEKApIn = new KryptonRadioButton { Text = "A+" };
            rbtNEKAmIn = new KryptonRadioButton { Text = "A-" };
            rbtNEKApOut = new KryptonRadioButton { Text = "A+" };
            rbtNEKAmOut = new KryptonRadioButton { Text = "A-" };
            grDrIn = Pair(tsMain, Properties.CommonResource.cDr + " IN", 530, 8, rbtApIn, rbtAmIn);
            grDrOut = Pair(tsMain, Properties.CommonResource.cDr + " OUT", 530, 76, rbtApOut, rbtAmOut);
            grNEKIn = Pair(tsMain, Properties.CommonResource.cFiderNEK + " IN", 530, 144, rbtNEKApIn, rbtNEKAmIn);
            grNEKOut = Pair(tsMain, Properties.CommonResource.cFiderNEK + " OUT", 530, 212, rbtNEKApOut, rbtNEKAmOut);
            rbtApIn.CheckedChanged += rbtApIn_CheckedChanged;
            rbtApOut.CheckedChanged += rbtApOut_CheckedChanged;
            rbtNEKApIn.CheckedChanged += rbtNEKApIn_CheckedChanged;
            rbtNEKApOut.CheckedChanged += rbtNEKApOut_CheckedChanged;

            // Transformer ratios
            edKtIH = Put(tsKT, "I1", new KryptonTextBox { Text = "1" }, 0, 100);
            edKtIL = Put(tsKT, "I2", new KryptonTextBox { Text = "1" }, 1, 100);
            edKtUH = Put(tsKT, "U1", new KryptonTextBox { Text = "1" }, 2, 100);
            edKtUL = Put(tsKT, "U2", new KryptonTextBox { Text = "1" }, 3, 100);
            edKT = Put(tsKT, Properties.CommonResource.pKT, new KryptonTextBox { Text = "1" }, 4, 100);
            btKoef = Put(tsKT, null, new KryptonButton { Text = Properties.CommonResource.btEdit }, 5, 160);
            btKoef.Click += btKoef_Click;

            // Bypass
            edBypass = Put(tsBypass, Properties.CommonResource.cSwitch, new KryptonTextBox { ReadOnly = true }, 0, 260);
            edBypass.TextChanged += edBypass_TextChanged;
            btSelBypass = new KryptonButton { Text = "...", Location = new Point(456, 8), Width = 30 };
            btSelBypass.Click += btSelBypass_Click;
            btDelBypass = new KryptonButton { Text = "X", Location = new Point(490, 8), Width = 30, Enabled = false };
            btDelBypass.Click += btDelBypass_Click;
            tsBypass.Controls.Add(btSelBypass);
            tsBypass.Controls.Add(btDelBypass);
            rb_BpSum = Put(tsBypass, null, new KryptonRadioButton { Text = Properties.CommonResource.lblSum }, 1, 150);
            rb_BpReplace = new KryptonRadioButton { Text = Properties.CommonResource.cRestore, Location = new Point(170, 36), Checked = true };
            tsBypass.Controls.Add(rb_BpReplace);
            rb_BpSum.CheckedChanged += rb_BpSum_CheckedChanged;
            dtSwitch = Put(tsBypass, Properties.CommonResource.cDate, new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm" }, 2, 160);
            dtSwitch.ValueChanged += dtSwitch_ValueChanged;
            dtSwitch.Validating += dtSwitch_Validating;
            btAddJur = new KryptonButton { Text = Properties.CommonResource.lblAdd, Location = new Point(360, 64), Width = 120, Enabled = false };
            btAddJur.Click += btAddJur_Click;
            tsBypass.Controls.Add(btAddJur);
            grJournal = new KryptonDataGridView { Location = new Point(8, 100), Size = new Size(640, 300), AllowUserToAddRows = false, ReadOnly = true, RowHeadersVisible = false, AutoGenerateColumns = false };
            grJournal.Columns.Add(new DataGridViewTextBoxColumn { Name = "dtBeg", HeaderText = Properties.CommonResource.cOn, DataPropertyName = "dtBeg", Width = 160 });
            grJournal.Columns.Add(new DataGridViewTextBoxColumn { Name = "dtEnd", HeaderText = Properties.CommonResource.cOff, DataPropertyName = "dtEnd", Width = 160 });
            grJournal.Columns.Add(new DataGridViewButtonColumn { Name = "del", HeaderText = "", Text = "X", UseColumnTextForButtonValue = true, Width = 40 });
            grJournal.CellContentClick += grJournal_CellContentClick;
            tsBypass.Controls.Add(grJournal);
            btnReplaceHistory = new KryptonButton { Text = Properties.CommonResource.cMeter + " ...", Location = new Point(8, 410), Width = 200 };
            btnReplaceHistory.Click += btnReplaceHistory_Click;
            tsBypass.Controls.Add(btnReplaceHistory);

            // Control, opening balance, data sources, node parameters
            cbControlTar = Put(tsControl, null, new KryptonCheckBox { Text = Properties.CommonResource.lblControlTar }, 0, 300);
            btnInputRest = Put(tsDopParam, null, new KryptonButton { Text = Properties.CommonResource.cRestore }, 0, 200);
            btnInputRest.Click += btnInputRest_Click;
            grdDS = new KryptonDataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            tabDataSource.Controls.Add(grdDS);
            addNodeParams = new AddNodeParams { Dock = DockStyle.Fill };
            tsParams.Controls.Add(addNodeParams);

            // Buttons
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 38, FlowDirection = FlowDirection.RightToLeft };
            btnCancel = new KryptonButton { Text = Properties.CommonResource.btCancel, DialogResult = DialogResult.Cancel, Width = 100 };
            btnOK = new KryptonButton { Text = Properties.CommonResource.btOk, Width = 100 };
            btnOK.Click += btnOK_Click;
            bottom.Controls.Add(btnCancel);
            bottom.Controls.Add(btnOK);

            ClientSize = new Size(760, 600);
            Controls.Add(TC);
            Controls.Add(bottom);
            CancelButton = btnCancel;
            StartPosition = FormStartPosition.CenterParent;
            Name = "addFider";
            Load += addFider_Load;
        }
    }
}
