/*
 * Four pieces of UI share this file. A drop-down check list of sources keeps its selection in its
 * own list of ints, apart from the items, so the selection survives reloads and can hold values
 * that have no item. A multi-column check list of channels is filled per resource type and raises
 * ChannelsSelect after a user changes a check. A grid reads, deletes and writes a node's parameter
 * values through `ExecQryNE` and `ExecCommand`. A dialog edits a channel through three combos
 * bound to query results and one built from an enum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// A drop-down list of the data sources (sp_list TYPESOURCE, by their dr offset) with a check box
    /// each: DataSourcesList holds the checked ones, AllDataSourcesList all of them.
    /// </summary>
    public class DataSourcesListControl : UserControl
    {
        /// <summary>
        /// Read-only: it only ever shows the names of the checked items, joined by ShowText.
        /// </summary>
        private readonly KryptonTextBox text = new KryptonTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly KryptonButton drop = new KryptonButton { Dock = DockStyle.Right, Width = 22, Text = "v" };
        private readonly CheckedListBox list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None };
        private readonly ToolStripDropDown popup = new ToolStripDropDown { Padding = Padding.Empty };
        /// <summary>
        /// The selection starts as { 0 }, so a source with key 0 comes up checked. Values with no
        /// matching item stay here and are still returned by the getters; with { 0, 5 } and sources
        /// 1 to 4, nothing is checked and the text is empty, yet DataSourcesList returns [0, 5].
        /// </summary>
        private List<int> selected = new List<int> { 0 };

        public DataSourcesListControl()
        {
            Size = new Size(200, 21);
            Controls.Add(text);
            Controls.Add(drop);
            popup.Items.Add(new ToolStripControlHost(list) { Padding = Padding.Empty, AutoSize = false, Size = new Size(200, 120) });
            // The host is resized to the control's current width on each click, so the popup
            // matches it, and it opens directly below the control (y = Height).
            drop.Click += (s, e) => { ((ToolStripControlHost)popup.Items[0]).Size = new Size(Width, 120); popup.Show(this, 0, Height); };
            // ItemCheck fires before the check state changes, so the handler uses e.NewValue and
            // not the list's own state.
            list.ItemCheck += (s, e) =>
            {
                if (e.Index >= list.Items.Count)
                    return;
                int value = ((Item)list.Items[e.Index]).Value;
                // Removing first and then adding keeps a value from being counted twice, and puts
                // newly checked values at the end. With { 0 }, checking 3 and then 1 gives { 0, 3,
                // 1 }, and DataSourcesListStr becomes "0,3,1".
                selected.Remove(value);
                if (e.NewValue == CheckState.Checked)
                    selected.Add(value);
                ShowText();
            };
        }

        /// <summary>The items: value (the source's dr offset) and name.</summary>
        public void SetSources(IEnumerable<KeyValuePair<int, string>> sources)
        {
            list.Items.Clear();
            foreach (var s in sources)
                list.Items.Add(new Item { Value = s.Key, Name = s.Value }, selected.Contains(s.Key));
            ShowText();
        }

        private class Item
        {
            public int Value;
            public string Name;
            public override string ToString() { return Name; }
        }

        private void ShowText()
        {
            // Names appear in item order, and only for selected values that have an item.
            text.Text = string.Join(", ", list.Items.Cast<Item>().Where(i => selected.Contains(i.Value)).Select(i => i.Name).ToArray());
        }

        public List<int> DataSourcesList
        {
            // A copy is returned, so changing it does not change the control.
            get { return new List<int>(selected); }
            set
            {
                // Null clears the selection. Any ItemCheck raised by the loop below only removes
                // and re-adds values this new list already decides, so the list keeps the same
                // values.
                selected = value == null ? new List<int>() : new List<int>(value);
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, selected.Contains(((Item)list.Items[i]).Value));
                ShowText();
            }
        }

        public int[] DataSourcesListArr
        {
            get { return selected.ToArray(); }
            // A null array becomes null, which the list setter turns into an empty selection.
            set { DataSourcesList = value == null ? null : value.ToList(); }
        }

        public string DataSourcesListStr
        {
            // For example, { 0, 3 } gives "0,3" and an empty selection gives "".
            get { return string.Join(",", selected); }
            // Empty parts are dropped, so "1,,3" gives [1, 3] and null or "" clears the selection.
            // A part that is not a number makes int.Parse throw.
            set { DataSourcesList = (value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(); }
        }

        public List<int> AllDataSourcesList
        {
            // Returns every item's value in list order, checked or not.
            get { return list.Items.Cast<Item>().Select(i => i.Value).ToList(); }
        }
    }

    /// <summary>The channels (directions dr) of the shown feeders to check: A+, A-, R+, R- or those of t_channels.</summary>
    public class ChannelListControl : UserControl
    {
        /// <summary>
        /// The items are laid out in columns 60 pixels wide.
        /// </summary>
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, MultiColumn = true, ColumnWidth = 60 };
        /// <summary>
        /// Set while this code changes the list itself, so those changes raise no ChannelsSelect.
        /// </summary>
        private bool loading;

        public ChannelListControl()
        {
            Size = new Size(260, 40);
            Controls.Add(list);
            // BeginInvoke defers the event until after the check state has really changed, since
            // ItemCheck fires before it does, so handlers reading GetChannelsList see the new
            // state. Nothing is raised before the handle exists.
            list.ItemCheck += (s, e) => { if (!loading && IsHandleCreated) BeginInvoke((MethodInvoker)(() => ChannelsSelect?.Invoke(this, EventArgs.Empty))); };
        }

        public event EventHandler ChannelsSelect;

        private class Channel
        {
            public int Dr;
            public string Name;
            public override string ToString() { return Name; }
        }

        /// <summary>Lists the channels of the resource type (the four energy directions when t_channels has none).</summary>
        public void LoadChannels(DM dm, int eType, bool checkAll)
        {
            loading = true;
            list.Items.Clear();
            string[] names = { "A+", "A-", "R+", "R-" };
            // With no connection the table is null and the four default directions are listed. The
            // resource type fills {0}.
            DataTable table = dm?.ExecQryNE("SELECT DISTINCT c.dr, c.cname FROM channels_get_all() c JOIN t_fiders f ON f.idfiders = c.idfiders WHERE f.etype = {0} ORDER BY c.dr", eType);
            if (table != null && table.Rows.Count > 0)
                foreach (DataRow r in table.Rows)
                {
                    int dr = Convert.ToInt32(r["dr"]);
                    string name = r["cname"].ToString();
                    // An empty cname falls back to a fixed name for dr 1 to 4; for example dr 3
                    // gives "R+" and dr 7 gives "7".
                    list.Items.Add(new Channel { Dr = dr, Name = name != "" ? name : dr > 0 && dr <= 4 ? names[dr - 1] : dr.ToString() }, checkAll);
                }
            else
                foreach (var c in names.Select((n, i) => new Channel { Dr = i + 1, Name = n }))
                    list.Items.Add(c, checkAll);
            loading = false;
        }

        public string GetChannelsStr
        {
            // Gives the checked dr values in item order, for example "1,3".
            get { return string.Join(",", GetChannelsList); }
        }

        public string SetChannelsStr
        {
            set
            {
                // Parts are trimmed and then compared as text with each dr, so " 2" matches dr 2
                // but "02" does not. Items not listed are unchecked.
                var drs = (value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                loading = true;
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, drs.Contains(((Channel)list.Items[i]).Dr.ToString()));
                loading = false;
            }
        }

        public List<int> GetChannelsList
        {
            get { return list.CheckedItems.Cast<Channel>().Select(c => c.Dr).ToList(); }
        }
    }

    /// <summary>
    /// The extra parameters of a tree node (t_nodeparam) that its type has (sp_typenodeparamset by
    /// TypeDenom, of the resource EtypeParam), in a grid of name, value and date of the value.
    /// </summary>
    public class AddNodeParams : UserControl
    {
        /// <summary>
        /// Rows cannot be added or deleted; only the loaded parameters are edited.
        /// </summary>
        private readonly KryptonDataGridView grid = new KryptonDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
        /// <summary>
        /// Holds the last loaded rows. While it is null, DeleteParams and SaveParams do nothing.
        /// </summary>
        private DataTable table;

        public AddNodeParams()
        {
            Controls.Add(grid);
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        public DM Dm { get; set; }
        public int NodeId { get; set; }
        public string TypeDenom { get; set; }
        public string EtypeParam { get; set; }

        public void ClearParams()
        {
            grid.DataSource = null;
            table = null;
        }

        /// <summary>Reads the parameters of the node's type with the node's current values (or their defaults).</summary>
        public void LoadParams()
        {
            // Without a connection or a node type nothing is read, and the previous table and grid
            // stay as they were.
            if (Dm == null || string.IsNullOrEmpty(TypeDenom))
                return;
            // For each parameter of the type this takes the node's latest-dated value, or the
            // default, with that value's date or today. The type matches without regard to case, a
            // parameter with no etype or etype 0 fits every resource, and hint parameters are left
            // out.
            table = Dm.ExecQryNE(@"SELECT s.paramdenom, s.nameparam,
 coalesce((SELECT p.paramval FROM t_nodeparam p WHERE p.idnode = {0} AND p.paramdenom = s.paramdenom ORDER BY p.dateval DESC LIMIT 1), s.defval) as paramval,
 coalesce((SELECT p.dateval FROM t_nodeparam p WHERE p.idnode = {0} AND p.paramdenom = s.paramdenom ORDER BY p.dateval DESC LIMIT 1), current_date) as dateval
FROM sp_typenodeparam s JOIN sp_typenodeparamset st ON st.paramdenom = s.paramdenom
WHERE upper(st.typedenom) = upper('{1}') AND coalesce(s.etype, 0) in (0, {2}) AND coalesce(s.ishint, 0) = 0
ORDER BY s.nameparam", NodeId, TypeDenom.Replace("'", "''"), string.IsNullOrEmpty(EtypeParam) ? "0" : EtypeParam);
            if (table == null)
                return;
            grid.DataSource = table;
            // paramdenom is hidden but stays in the table, because DeleteParams and SaveParams key
            // their rows by it.
            grid.Columns["paramdenom"].Visible = false;
            grid.Columns["nameparam"].ReadOnly = true;
            grid.Columns["nameparam"].HeaderText = CommonResource.lblName;
            grid.Columns["paramval"].HeaderText = CommonResource.cParam;
            grid.Columns["dateval"].HeaderText = CommonResource.cDate;
        }

        /// <summary>Deletes the node's values of the shown parameters at their shown dates.</summary>
        public void DeleteParams()
        {
            if (table == null)
                return;
            // EndEdit commits a cell still being edited into the table before the rows are read.
            grid.EndEdit();
            // The date used is the one now shown in the grid, including any date the user has
            // changed.
            foreach (DataRow r in table.Rows)
                Dm.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0} AND paramdenom = '{1}' AND dateval = {2}",
                    NodeId, r["paramdenom"].ToString().Replace("'", "''"), MainVar.DateToDateFormat(Convert.ToDateTime(r["dateval"])));
        }

        /// <summary>Writes the shown values that are not empty; false when one is refused.</summary>
        public bool SaveParams()
        {
            // True when nothing is loaded, since there is nothing to write.
            if (table == null)
                return true;
            grid.EndEdit();
            foreach (DataRow r in table.Rows)
            {
                // A DBNull value converts to "", so empty and null values are both skipped.
                string value = r["paramval"].ToString();
                if (value == "")
                    continue;
                // Writing stops at the first refused insert; rows already inserted stay. A missing
                // date is written as today, with the current user's id.
                if (!Dm.ExecCommand("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval, iduser) VALUES ({0}, '{1}', '{2}', {3}, {4})",
                        NodeId, r["paramdenom"].ToString().Replace("'", "''"), value.Replace("'", "''"),
                        MainVar.DateToDateFormat(r["dateval"] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(r["dateval"])), MainVar.UserInfo.userId))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// The dialog of a channel of calculated data: its name, the quantity (sp_quality) and its
    /// direction, how it is integrated, and the unit (sp_unit).
    /// </summary>
    public class ChannelEdit : KryptonForm
    {
        private readonly DM dm;
        private readonly KryptonTextBox tbName = new KryptonTextBox { Width = 220 };
        private readonly KryptonComboBox cbParam = new KryptonComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonComboBox cbIntegration = new KryptonComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonComboBox cbUnit = new KryptonComboBox { Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };

        public ChannelEdit(DM dm)
        {
            this.dm = dm;
            Text = CommonResource.arm_cChannel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 170);
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
            AddRow(layout, CommonResource.lblName, tbName);
            AddRow(layout, CommonResource.cParam, cbParam);
            AddRow(layout, CommonResource.lblPeriodIntegr, cbIntegration);
            AddRow(layout, CommonResource.grpUnits, cbUnit);
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK };
            var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel };
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
            // Checked on OK: a blank name or no chosen quantity or unit sets DialogResult to None,
            // which keeps the dialog open. The integration is not checked.
            ok.Click += (s, e) => { if (tbName.Text.Trim() == "" || cbParam.SelectedValue == null || cbUnit.SelectedValue == null) DialogResult = DialogResult.None; };

            // Bind leaves a combo empty when its query returns null.
            Bind(cbParam, dm.ExecQryNE("SELECT idparam, txt FROM sp_quality ORDER BY idparam"), "idparam", "txt");
            Bind(cbUnit, dm.ExecQryNE("SELECT idunit, nameunit FROM sp_unit ORDER BY idunit"), "idunit", "nameunit");
            var integrations = new DataTable();
            integrations.Columns.Add("id", typeof(int));
            integrations.Columns.Add("name");
            // One row per enum value: its int as id and its text as name.
            foreach (MainVar.Integration i in Enum.GetValues(typeof(MainVar.Integration)))
                integrations.Rows.Add((int)i, MainVar.Integration2String(i));
            Bind(cbIntegration, integrations, "id", "name");
        }

        public ChannelEdit(DM dm, string name, int param, int integration, int unit) : this(dm)
        {
            tbName.Text = name;
            cbParam.SelectedValue = param;
            cbIntegration.SelectedValue = integration;
            cbUnit.SelectedValue = unit;
        }

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            layout.Controls.Add(new KryptonLabel { Text = label, AutoSize = true });
            layout.Controls.Add(control);
        }

        private static void Bind(ComboBox cb, DataTable table, string value, string display)
        {
            if (table == null)
                return;
            cb.ValueMember = value;
            cb.DisplayMember = display;
            cb.DataSource = table;
        }

        public string Cname { get { return tbName.Text.Trim(); } }
        /// <summary>
        /// Convert.ToInt32 of a null SelectedValue gives 0, so with nothing chosen Cparam,
        /// Cintegration and Cunit are 0.
        /// </summary>
        public int Cparam { get { return Convert.ToInt32(cbParam.SelectedValue); } }
        public string CparamName { get { return cbParam.Text; } }
        public int Cintegration { get { return Convert.ToInt32(cbIntegration.SelectedValue); } }
        public int Cunit { get { return Convert.ToInt32(cbUnit.SelectedValue); } }
        public string CunitName { get { return cbUnit.Text; } }

        /// <summary>The direction (dr) the quantity is kept under.</summary>
        public int CparamDr
        {
            // The query runs on every get and reads the chosen quantity's dr, where a null dr
            // counts as 1.
            get { return dm.GetNumberNE("SELECT coalesce(dr, 1) FROM sp_quality WHERE idparam = {0}", Cparam); }
        }
    }
}
