/*
 * Edits one t_script row and its node list, then hands the values back to the caller, which reads
 * getFormula and GetExtParams after an OK close. The constructor builds the layout and lists the
 * described Func built-ins. It also loads the script types from t_sysparam and, for a positive id,
 * fills the fields from t_script and t_script_nodes. Nodes are added through a tree-selection
 * dialog and exist only in the grid until the caller writes them. OK closes the form only when a
 * name and type are given and CheckScript compiles the text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The editor of a user script (t_script) for the script dictionary (ScriptVocab): its name,
    /// identifier, description, type (t_sysparam SCRIPT_TYPE), whether it is active, the tree nodes
    /// it runs for (t_script_nodes, each active or not) and its text. The built-ins of Func with
    /// their descriptions are listed beside the text; a double click puts one in. The text is
    /// compiled before it is kept: a syntax error is shown with its line and the form stays open.
    /// </summary>
    public class ScriptWizardForm : KryptonForm
    {
        /// <summary>
        /// Used for the type list, the two loading queries and the node dialog.
        /// </summary>
        private readonly DM dm;
        private readonly KryptonTextBox edName = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonTextBox edDenom = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonTextBox edDescr = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonComboBox cbType = new KryptonComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonCheckBox chActive = new KryptonCheckBox { Text = CommonResource.fActive, Checked = true, AutoSize = true };
        /// <summary>
        /// A fixed-width font, kept tabs and returns and no wrapping let the script be edited as
        /// code.
        /// </summary>
        private readonly KryptonTextBox edScript = new KryptonTextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9) };
        private readonly KryptonListBox lbFunc = new KryptonListBox { Dock = DockStyle.Fill };
        private readonly KryptonLabel lblFunc = new KryptonLabel { Dock = DockStyle.Bottom, Height = 40 };
        private readonly KryptonDataGridView grdNodes = new KryptonDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly KryptonLabel lblError = new KryptonLabel { Dock = DockStyle.Bottom, ForeColor = Color.Red, Height = 20 };

        public ScriptWizardForm(DM dm, int id)
        {
            this.dm = dm;
            Text = CommonResource.fScript;
            Size = new Size(900, 620);
            StartPosition = FormStartPosition.CenterParent;

            var fields = new TableLayoutPanel { Dock = DockStyle.Top, Height = 112, ColumnCount = 4, RowCount = 3 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            fields.Controls.Add(new KryptonLabel { Text = CommonResource.fName, AutoSize = true }, 0, 0);
            fields.Controls.Add(edName, 1, 0);
            fields.Controls.Add(new KryptonLabel { Text = CommonResource.fDenom, AutoSize = true }, 2, 0);
            fields.Controls.Add(edDenom, 3, 0);
            fields.Controls.Add(new KryptonLabel { Text = CommonResource.fDescr, AutoSize = true }, 0, 1);
            fields.Controls.Add(edDescr, 1, 1);
            fields.SetColumnSpan(edDescr, 3);
            fields.Controls.Add(new KryptonLabel { Text = CommonResource.fType, AutoSize = true }, 0, 2);
            fields.Controls.Add(cbType, 1, 2);
            fields.Controls.Add(chActive, 3, 2);

            // The hidden idnode column holds the node id as text; AddNode checks it for duplicates
            // and GetExtParams joins it.
            grdNodes.Columns.Add(new DataGridViewTextBoxColumn { Name = "idnode", Visible = false });
            grdNodes.Columns.Add(new DataGridViewTextBoxColumn { Name = "path", HeaderText = CommonResource.cObjects, ReadOnly = true, FillWeight = 80 });
            grdNodes.Columns.Add(new DataGridViewCheckBoxColumn { Name = "isactive", HeaderText = CommonResource.fActive, FillWeight = 20 });
            var nodeButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            var btAddNode = new KryptonButton { Text = CommonResource.btAddNewElenSch, AutoSize = true };
            var btDelNode = new KryptonButton { Text = CommonResource.btDelete, AutoSize = true };
            btAddNode.Click += (s, e) => AddNode();
            // Only the grid row is removed; nothing reaches the database here.
            btDelNode.Click += (s, e) => { if (grdNodes.CurrentRow != null) grdNodes.Rows.Remove(grdNodes.CurrentRow); };
            nodeButtons.Controls.AddRange(new Control[] { btAddNode, btDelNode });
            var nodesPanel = new Panel { Dock = DockStyle.Bottom, Height = 150 };
            nodesPanel.Controls.Add(grdNodes);
            nodesPanel.Controls.Add(nodeButtons);

            var funcPanel = new Panel { Dock = DockStyle.Right, Width = 240 };
            funcPanel.Controls.Add(lbFunc);
            funcPanel.Controls.Add(lblFunc);
            lbFunc.SelectedIndexChanged += (s, e) => lblFunc.Text = lbFunc.SelectedItem == null ? "" : ((FuncItem)lbFunc.SelectedItem).Description;
            // SelectedText replaces any selected text in the editor, or inserts at the caret when
            // nothing is selected.
            lbFunc.DoubleClick += (s, e) => { if (lbFunc.SelectedItem != null) edScript.SelectedText = ((FuncItem)lbFunc.SelectedItem).Call; };
            // Only public static Func methods carrying LDescriptionAttribute are listed. Overloads
            // are grouped by name and the one with the most parameters is kept, so each name
            // appears once.
            foreach (var m in typeof(Func).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Select(m => new { m, d = m.GetCustomAttributes(typeof(LDescriptionAttribute), false).Cast<LDescriptionAttribute>().FirstOrDefault() })
                .Where(x => x.d != null).GroupBy(x => x.m.Name).Select(g => g.OrderByDescending(x => x.m.GetParameters().Length).First()))
                lbFunc.Items.Add(new FuncItem(m.m, m.d.Description));

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btCancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel };
            var btOk = new KryptonButton { Text = CommonResource.btOk };
            btOk.Click += btOk_Click;
            buttons.Controls.AddRange(new Control[] { btCancel, btOk });
            CancelButton = btCancel;

            // WinForms docks controls from the last added to the first. So buttons takes the
            // bottom edge first, then fields the top, then nodesPanel, lblError and funcPanel, and
            // edScript, added first, fills what is left. nodesPanel and funcPanel work the same
            // way inside.
            Controls.Add(edScript);
            Controls.Add(funcPanel);
            Controls.Add(lblError);
            Controls.Add(nodesPanel);
            Controls.Add(fields);
            Controls.Add(buttons);

            // val is cast to int in the query, so the combo's values are integers like the one
            // LoadScript assigns to SelectedValue.
            DataTable types = dm.ExecQryNE("SELECT cast(val as int) as val, paramdescr FROM t_sysparam WHERE paramname = 'SCRIPT_TYPE' ORDER BY 1");
            cbType.DisplayMember = "paramdescr";
            cbType.ValueMember = "val";
            cbType.DataSource = types;
            // With an id of 0 or less the form opens blank for a new script, with Active checked.
            if (id > 0)
                LoadScript(id);
        }

        /// <summary>A built-in of Func as the list shows it and the text takes it.</summary>
        private class FuncItem
        {
            public readonly string Call, Description;

            public FuncItem(MethodInfo m, string description)
            {
                // Example: a built-in Sum with parameters a and b is shown and inserted as
                // "Func.Sum(a, b)", with the parameter names standing in the places of the
                // arguments.
                Call = "Func." + m.Name + "(" + string.Join(", ", m.GetParameters().Select(p => p.Name)) + ")";
                Description = description;
            }

            public override string ToString()
            {
                return Call;
            }
        }

        private void LoadScript(int id)
        {
            DataTable t = dm.ExecQryNE("SELECT s_name, s_denom, s_descr, s_type, s_active, s_text FROM t_script WHERE s_id = {0}", id);
            // An unknown id leaves the form as for a new script.
            if (t == null || t.Rows.Count == 0)
                return;
            DataRow r = t.Rows[0];
            edName.Text = r["s_name"].ToString();
            edDenom.Text = r["s_denom"].ToString();
            edDescr.Text = r["s_descr"].ToString();
            cbType.SelectedValue = Convert.ToInt32(r["s_type"]);
            // Flags are compared as text, so only a value that reads "1" counts as active; the
            // same holds for each node below.
            chActive.Checked = r["s_active"].ToString() == "1";
            // Line breaks are normalized in two steps so that mixed text shows as lines:
            // "a\nb\r\nc" becomes "a\nb\nc", then "a\r\nb\r\nc". Without the first step an
            // existing CRLF would gain a second CR.
            edScript.Text = r["s_text"].ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
            // The LEFT JOIN keeps nodes that are missing from t_conftree; their path shows empty.
            DataTable nodes = dm.ExecQryNE("SELECT n.idnode, n.isactive, c.nodename as path FROM t_script_nodes n LEFT JOIN t_conftree c ON c.idnode = n.idnode WHERE n.s_ref = {0} ORDER BY n.idnode", id);
            if (nodes != null)
                foreach (DataRow n in nodes.Rows)
                    grdNodes.Rows.Add(n["idnode"].ToString(), n["path"].ToString(), n["isactive"].ToString() == "1");
        }

        private void AddNode()
        {
            // A node is added only when the dialog ends with OK, a node is checked and its Name is
            // not already an idnode in the grid. It starts active. Its path is the tree's
            // FullPath, while loaded rows show nodename.
            using (var frm = new TreeFidersSelect(dm, false, false) { Icon = Icon })
                if (frm.ShowDialog(this) == DialogResult.OK && frm.LastCheckedNode != null
                    && !grdNodes.Rows.Cast<DataGridViewRow>().Any(r => r.Cells["idnode"].Value.ToString() == frm.LastCheckedNode.Name))
                    grdNodes.Rows.Add(frm.LastCheckedNode.Name, frm.LastCheckedNode.FullPath, true);
        }

        /// <summary>The script compiles as ecCalc runs it; else its error with the line, empty when it does.</summary>
        public static string CheckScript(string text)
        {
            string err;
            // The prefix shares the first line of the text, so the line numbers in err match the
            // editor's lines.
            ScriptDotNet.Script.Compile("R=0; " + text, out err);
            return err;
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // A name of only spaces counts as empty.
            if (edName.Text.Trim() == "" || cbType.SelectedValue == null)
            {
                Err.ShowError(CommonResource.mSaveScriptError, CommonResource.fName + ", " + CommonResource.fType);
                return;
            }
            string err = CheckScript(edScript.Text);
            // The label shows the compile error, or is cleared when the text compiles, so an old
            // error does not stay visible.
            lblError.Text = err;
            if (err != string.Empty)
            {
                Err.ShowError(CommonResource.mSaveScriptError, err);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>The script text.</summary>
        public string getFormula()
        {
            return edScript.Text;
        }

        /// <summary>Name, identifier, description, type, active (1/0), node ids and their active flags (comma separated).</summary>
        public string[] GetExtParams()
        {
            // The two node lists follow grid order, so positions match: node 5 active and node 7
            // not give "5,7" and "1,0". true.Equals makes an unset cell "0". SelectedValue is not
            // null after an OK close, because btOk_Click checks it.
            var rows = grdNodes.Rows.Cast<DataGridViewRow>().ToList();
            return new[]
            {
                edName.Text.Trim(), edDenom.Text.Trim(), edDescr.Text.Trim(), cbType.SelectedValue.ToString(), chActive.Checked ? "1" : "0",
                string.Join(",", rows.Select(r => r.Cells["idnode"].Value.ToString())),
                string.Join(",", rows.Select(r => true.Equals(r.Cells["isactive"].Value) ? "1" : "0"))
            };
        }
    }
}
