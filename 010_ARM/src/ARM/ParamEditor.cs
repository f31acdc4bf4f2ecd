/*
 * A modal dialog that edits one parameter set of a report. The key of the set (group, direction,
 * step, energy direction, zone, set number) arrives in the constructor. Load fills the lists from
 * the database and the grid from LoadParams. When an existing group is edited, Load also reads the
 * set's objects. The objects button replaces the comma-separated object list. Apply removes the
 * old rows of an existing group, then inserts one rt_paramlist row per ticked parameter. Each
 * inserted row gets the settings shown in the controls, the chosen folder and the object list.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// A parameter set of a report (the rt_paramlist rows of one parameter group with the same direction,
    /// step, energy direction, zone and set number pl_gid): the parameters of the group with their cells
    /// (X column, Y row, I inserted), the set's settings, its folder and its points. A new set (plId -1)
    /// gets the next set number of the report. Saving writes the set anew.
    /// </summary>
    public class ParamEditor : KryptonForm
    {
        /// <summary>
        /// These are the set's key as it was when the dialog opened. They pick which rows
        /// LoadParams ticks and which rows Apply removes, even after the user edits the matching
        /// controls.
        /// </summary>
        private readonly int reportId, groupId, direct, step, edirect, zone, setId, objDirect;
        /// <summary>
        /// This is a comma-separated list of object ids, read as "id" values in Load or returned by
        /// ObjectsVocab. The same list is passed to every inserted parameter row.
        /// </summary>
        private string fiders = "";
        private readonly KryptonComboBox cbGroup = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(140, 8), Width = 300 };
        private readonly KryptonDataGridView grid = new KryptonDataGridView { Location = new Point(10, 40), Size = new Size(560, 200), AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        private readonly KryptonComboBox cbEDirect = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 250), Width = 120 };
        private readonly KryptonNumericUpDown nudStep = new KryptonNumericUpDown { Location = new Point(110, 280), Width = 120, Maximum = 1440 };
        private readonly KryptonNumericUpDown nudZone = new KryptonNumericUpDown { Location = new Point(110, 310), Width = 120, Maximum = 10 };
        private readonly KryptonComboBox cbDirect = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(400, 250), Width = 120 };
        private readonly KryptonComboBox cbObjDirect = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(400, 280), Width = 120 };
        private readonly KryptonComboBox cbFolder = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(400, 310), Width = 170 };
        private readonly KryptonButton btnObjects = new KryptonButton { Text = CommonResource.cObjects, Location = new Point(10, 345), Width = 150 };
        private readonly KryptonLabel lblObjects = new KryptonLabel { Location = new Point(170, 348), AutoSize = true };
        private readonly KryptonButton btnOk = new KryptonButton { Text = CommonResource.btApply, Location = new Point(390, 385) };
        private readonly KryptonButton btnClose = new KryptonButton { Text = CommonResource.btnClose, Location = new Point(480, 385), DialogResult = DialogResult.Cancel };

        public ParamEditor(int plId, int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_zone, int pl_gid, int pl_objdirect)
        {
            reportId = rid;
            groupId = gid;
            direct = pl_direct;
            step = pl_step;
            edirect = pl_edirect;
            zone = pl_zone;
            setId = pl_gid;
            objDirect = pl_objdirect;
            Text = plId == -1 ? CommonResource.cAddParam : CommonResource.cEditParam;
            ClientSize = new Size(580, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            var panel = new KryptonPanel { Dock = DockStyle.Fill };
            Label(panel, CommonResource.cVocGrParam, 10, 10);
            Label(panel, CommonResource.cDr, 10, 252);
            Label(panel, CommonResource.errStep, 10, 282);
            Label(panel, CommonResource.mnZoneSut, 10, 312);
            Label(panel, "V", 300, 252);
            Label(panel, CommonResource.cObjects + " V", 300, 282);
            Label(panel, CommonResource.cVocUserGr, 300, 312);
            panel.Controls.AddRange(new Control[] { cbGroup, grid, cbEDirect, nudStep, nudZone, cbDirect, cbObjDirect, cbFolder, btnObjects, lblObjects, btnOk, btnClose });
            Controls.Add(panel);
            CancelButton = btnClose;
            // The data is read in Load rather than in the constructor, so all controls exist and
            // are laid out before the lists are bound.
            Load += ParamEditor_Load;
            // Binding DataSource in Load also raises this event, which is why LoadParams skips
            // values that are not yet plain ids.
            cbGroup.SelectedIndexChanged += (s, e) => LoadParams();
            btnObjects.Click += btnObjects_Click;
            btnOk.Click += btnOk_Click;
        }

        private static void Label(Control panel, string text, int x, int y)
        {
            panel.Controls.Add(new KryptonLabel { Text = text, Location = new Point(x, y), AutoSize = true });
        }

        private void ParamEditor_Load(object sender, EventArgs e)
        {
            DM dm = DataModule.localDM;
            // Five direction names, for values 0 to 4, come from a database function with
            // MainVar.FuncPrefix in front of its name. An item's index is the value Apply saves as
            // edirect, so this order must stay.
            for (int d = 0; d <= 4; d++)
                cbEDirect.Items.Add(dm.GetString("select {0}fgetdirectionname({1})", MainVar.FuncPrefix, d));
            // Stored values outside 0..4 are clamped to the range. For example, 7 shows as 4 and
            // -1 shows as 0.
            cbEDirect.SelectedIndex = Math.Max(0, Math.Min(edirect, 4));
            foreach (KryptonComboBox cb in new[] { cbDirect, cbObjDirect })
            {
                cb.Items.Add(CommonResource.mnTileVertical);
                cb.Items.Add(CommonResource.mnTileHorizontal);
            }
            // Only 1 selects the second entry; any other stored value shows as the first. Apply
            // saves the index, so such a value is written back as 0.
            cbDirect.SelectedIndex = direct == 1 ? 1 : 0;
            cbObjDirect.SelectedIndex = objDirect == 1 ? 1 : 0;
            // Negative stored values are shown, and later saved, as 0.
            nudStep.Value = Math.Max(0, step);
            nudZone.Value = Math.Max(0, zone);

            // The first row, '-' with id -1, stands for no folder. If it is chosen, Apply saves -1
            // in pl_folder.
            var folders = dm.ExecQry("select -1 as voc_id, '-' as voc_txt union all (select voc_id, voc_txt from rs_vocab where voc_gid = {0} order by voc_txt)",
                (int)CommonLink.VocType.voc_section);
            cbFolder.DisplayMember = "voc_txt";
            cbFolder.ValueMember = "voc_id";
            cbFolder.DataSource = folders;
            if (setId != -1)
                cbFolder.SelectedValue = dm.GetNumber("select coalesce(max(pl_folder), -1) from rt_paramlist where pl_rid = {0} and pl_gid = {1}", reportId, setId);

            var groups = dm.ExecQry("select voc_id, voc_txt from rs_vocab where voc_gid in (1, 2) order by voc_txt");
            cbGroup.DisplayMember = "voc_txt";
            cbGroup.ValueMember = "voc_id";
            cbGroup.DataSource = groups;
            // When an existing group is edited, the group list is locked, because Apply removes
            // rows by this groupId. The current objects are then loaded as the "id" column of
            // table "o", joined with ", ".
            if (groupId != -1)
            {
                cbGroup.SelectedValue = groupId;
                cbGroup.Enabled = false;
                fiders = string.Join(", ", DataModule.GetObjectList("o", reportId, groupId, direct, step, edirect, setId, -1).Tables["o"].Rows
                    .Cast<DataRow>().Select(r => r["id"].ToString()).ToArray());
            }
            LoadParams();
            ShowObjects();
        }

        /// <summary>The group's parameters, those of the set ticked with their cells.</summary>
        private void LoadParams()
        {
            // While the list is being bound, SelectedValue can be null or the whole DataRowView
            // before ValueMember applies. Converting such a value to an int would fail.
            if (cbGroup.SelectedValue == null || cbGroup.SelectedValue is DataRowView)
                return;
            int gid = Convert.ToInt32(cbGroup.SelectedValue);
            DataTable table = DataModule.localDM.ExecQry("select p.p_id, pl.pl_id is not null as use, p.p_name, coalesce(pl.pl_x, 0) as pl_x, coalesce(pl.pl_y, 0) as pl_y, " +
                "coalesce(pl.pl_insert, 0) = 1 as pl_insert from rs_param p left join rt_paramlist pl on pl.pl_pid = p.p_id and pl.pl_rid = {0} and pl.pl_gid = {1} " +
                "and pl.pl_direct = {2} and pl.pl_step = {3} and pl.pl_edirect = {4} where p.p_gid = {5} order by p.p_id", reportId, setId, direct, step, edirect, gid);
            grid.DataSource = table;
            grid.Columns["p_id"].Visible = false;
            grid.Columns["use"].HeaderText = CommonResource.cChoose;
            grid.Columns["p_name"].HeaderText = CommonResource.cParam;
            grid.Columns["p_name"].ReadOnly = true;
            grid.Columns["p_name"].Width = 250;
            grid.Columns["pl_x"].HeaderText = "X";
            grid.Columns["pl_y"].HeaderText = "Y";
            grid.Columns["pl_insert"].HeaderText = "I";
        }

        private void ShowObjects()
        {
            // Spaces and commas both separate ids and empty pieces are dropped, so "12, 15" counts
            // 2 and "" counts 0.
            int count = fiders.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            lblObjects.Text = string.Format(CommonResource.txtSelect, CommonResource.cObjects, count);
        }

        private void btnObjects_Click(object sender, EventArgs e)
        {
            var dlg = new ObjectsVocab { Icon = Icon };
            dlg.Load += (s, a) =>
            {
                // Spaces are removed from the list before each row's idfiders is looked up, so
                // rows already in the set come up ticked.
                foreach (DataGridViewRow row in dlg.VocGrd.Rows)
                    if (MainVar.FindInList(fiders.Replace(" ", ""), row.Cells["idfiders"].Value.ToString()))
                        row.Cells["ch"].Value = 1;
            };
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // The list is replaced only when the picker closes with OK. Cancelling keeps the
                // previous objects.
                fiders = dlg.fiders;
                ShowObjects();
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // EndEdit commits a checkbox or cell still being edited, so a tick made just before
            // Apply is counted.
            grid.EndEdit();
            var table = (DataTable)grid.DataSource;
            DataRow[] used = table == null ? new DataRow[0] : table.Rows.Cast<DataRow>().Where(r => Convert.ToBoolean(r["use"])).ToArray();
            if (used.Length == 0)
            {
                Err.ShowError(CommonResource.cError, CommonResource.txtAddDataShow);
                return;
            }
            // A new set gets the report's highest set number plus one. For example, sets 1 and 2
            // give 3, and a report with no sets gives 1.
            int set = setId != -1 ? setId : DataModule.localDM.GetNumber("select coalesce(max(pl_gid), 0) + 1 from rt_paramlist where pl_rid = {0}", reportId);
            // For an existing group the old rows are removed first, using the key from the
            // constructor. If removal fails, nothing is inserted and the dialog stays open.
            if (groupId != -1 && !DataModule.RemoveParam(reportId, groupId, direct, step, edirect, setId))
                return;
            foreach (DataRow row in used)
            {
                int id = 0;
                if (!DataModule.InsertParam(ref id, reportId, Convert.ToInt32(row["pl_x"]), Convert.ToInt32(row["pl_y"]), Convert.ToBoolean(row["pl_insert"]) ? 1 : 0,
                    (int)nudStep.Value, cbDirect.SelectedIndex, cbObjDirect.SelectedIndex, cbEDirect.SelectedIndex, (int)nudZone.Value,
                    Convert.ToInt32(row["p_id"]), set, Convert.ToInt32(cbFolder.SelectedValue), fiders))
                {
                    // The loop stops at the first failed insert, and the dialog stays open.
                    Err.ShowError(CommonResource.cError, CommonResource.cErrAddRepPar);
                    return;
                }
            }
            DialogResult = DialogResult.OK;
        }
    }
}
