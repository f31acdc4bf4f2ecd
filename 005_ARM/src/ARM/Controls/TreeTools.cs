/*
 * Small controls for trees. SortButton flips between two sort orders and reports each click.
 * TreeFinder walks all nodes of a TreeView to select the next text match. ParamFilter sets a
 * TreeControl's FilterNodes from a parameter query and reloads the tree, and its own sort button
 * reloads it with the current filter. NodeTypeSelect fills its combo once, when its handle is
 * created, and reports changes the user makes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.Common
{
    /// <summary>The button that switches a tree between its two sort orders (by number, by name).</summary>
    public class SortButton : UserControl
    {
        private readonly KryptonButton button = new KryptonButton { Dock = DockStyle.Fill };
        private TreeSortOrder sortOrder = TreeSortOrder.Number;

        public SortButton()
        {
            Size = new Size(26, 22);
            Controls.Add(button);
            button.Click += (s, e) =>
            {
                // Each click flips Number to Alphabet or back, and the event is raised only after
                // the new order is set, so handlers read the new SortOrder.
                SortOrder = sortOrder == TreeSortOrder.Alphabet ? TreeSortOrder.Number : TreeSortOrder.Alphabet;
                BtnSortClickEvent?.Invoke(this, EventArgs.Empty);
            };
            ShowOrder();
        }

        /// <summary>Raised after a click has switched the order.</summary>
        public event EventHandler BtnSortClickEvent;

        public TreeSortOrder SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; ShowOrder(); }
        }

        private void ShowOrder()
        {
            // "A" marks alphabetical order; any other order shows "1".
            button.Text = sortOrder == TreeSortOrder.Alphabet ? "A" : "1";
        }
    }

    /// <summary>Finds the next node of a tree whose text holds the typed text.</summary>
    public class TreeFinder : UserControl
    {
        private readonly KryptonTextBox text = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonButton find = new KryptonButton { Dock = DockStyle.Right, Width = 26, Text = ">" };

        public TreeFinder()
        {
            Size = new Size(200, 23);
            Controls.Add(text);
            Controls.Add(find);
            find.Click += (s, e) => FindNext();
            // Enter searches like the button; the key press is suppressed so the box gets no
            // character and no beep.
            text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { FindNext(); e.SuppressKeyPress = true; } };
        }

        public TreeView Tree { get; set; }

        /// <summary>Kept for the layout that shows only the button when collapsed.</summary>
        public bool Collapsed { get; set; }

        /// <summary>
        /// Exposes the protected Get and SetAutoSizeMode of the control.
        /// </summary>
        public new AutoSizeMode AutoSizeMode { get { return GetAutoSizeMode(); } set { SetAutoSizeMode(value); } }

        /// <summary>Selects the first node after the selected one (in tree order, round) whose text holds the text; false when none does.</summary>
        public bool FindNext()
        {
            if (Tree == null || text.Text.Trim() == "")
                return false;
            List<TreeNode> all = new List<TreeNode>();
            Collect(Tree.Nodes, all);
            // When nothing is selected, or the selected node is not in the list, start is -1 and
            // the search begins at the first node.
            int start = Tree.SelectedNode == null ? -1 : all.IndexOf(Tree.SelectedNode);
            for (int i = 1; i <= all.Count; i++)
            {
                // The search wraps around. With 5 nodes and the selected one at index 3, i = 1 to
                // 5 visits 4, 0, 1, 2, 3, so the selected node is tried last. With no nodes the
                // loop never runs, so no modulo by zero happens.
                TreeNode node = all[(start + i + all.Count) % all.Count];
                // Matches the trimmed text anywhere in the node text, ignoring case in the current
                // culture.
                if (node.Text.IndexOf(text.Text.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    Tree.SelectedNode = node;
                    node.EnsureVisible();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first, parent before children: the order nodes appear in an expanded tree.
        /// </summary>
        private static void Collect(TreeNodeCollection nodes, List<TreeNode> all)
        {
            foreach (TreeNode node in nodes)
            {
                all.Add(node);
                Collect(node.Nodes, all);
            }
        }
    }

    /// <summary>
    /// Restricts a TreeControl to the nodes whose parameter (t_nodeparam) holds a value, with their
    /// paths; with the sort button of the tree.
    /// </summary>
    public class ParamFilter : UserControl
    {
        private readonly KryptonComboBox cbParam = new KryptonComboBox { Dock = DockStyle.Left, Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonTextBox tbValue = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonButton btFilter = new KryptonButton { Dock = DockStyle.Right, Width = 26, Text = "=" };
        private readonly KryptonButton btReset = new KryptonButton { Dock = DockStyle.Right, Width = 26, Text = "x" };
        private DM dmValue;

        public ParamFilter()
        {
            Size = new Size(300, 24);
            // The sort button is created once here; the getter-only property cannot be replaced.
            sortButton = new SortButton { Dock = DockStyle.Right };
            Controls.Add(tbValue);
            Controls.Add(cbParam);
            Controls.Add(btFilter);
            Controls.Add(btReset);
            Controls.Add(sortButton);
            btFilter.Click += (s, e) => Apply();
            btReset.Click += (s, e) => Reset();
            // A re-sort reloads the whole tree and keeps the current filter, doing a full refresh
            // only while a filter is set.
            sortButton.BtnSortClickEvent += (s, e) => { if (Tree != null) Tree.LoadTree("0", !string.IsNullOrEmpty(Tree.FilterNodes), Tree.FilterNodes); };
        }

        public TreeControl Tree { get; set; }

        public SortButton sortButton { get; }

        public bool Collapsed { get; set; }

        public bool ShowSortButton
        {
            get { return sortButton.Visible; }
            set { sortButton.Visible = value; }
        }

        /// <summary>The connection; setting it loads the parameters to filter by (sp_typenodeparam).</summary>
        public DM dm
        {
            get { return dmValue; }
            set
            {
                dmValue = value;
                // A null connection skips the query and leaves the parameter list as it was.
                DataTable table = value?.ExecQryNE("SELECT paramdenom, nameparam FROM sp_typenodeparam ORDER BY nameparam");
                if (table == null)
                    return;
                cbParam.ValueMember = "paramdenom";
                cbParam.DisplayMember = "nameparam";
                cbParam.DataSource = table;
            }
        }

        /// <summary>The nodes (ids, comma separated) whose parameter holds the value, or "-1" when none does.</summary>
        public string FindNodes(string paramDenom, string value)
        {
            // Matches values that contain the text, with quotes doubled; % and _ in the typed text
            // act as LIKE wildcards.
            string ids = dmValue.GetStrObjectList("SELECT DISTINCT idnode FROM t_nodeparam WHERE paramdenom = '{0}' AND paramval LIKE '%{1}%'",
                paramDenom.Replace("'", "''"), value.Replace("'", "''"));
            // "-1" keeps the filter non-empty, so LoadTree still loads a filtered tree rather than
            // the whole one.
            return string.IsNullOrEmpty(ids) ? "-1" : ids;
        }

        private void Apply()
        {
            if (Tree == null || dmValue == null || cbParam.SelectedValue == null)
                return;
            // An empty value gives LIKE '%%', which matches every non-null value of that
            // parameter.
            Tree.FilterNodes = FindNodes(cbParam.SelectedValue.ToString(), tbValue.Text);
            Tree.OnFilterMode = true;
            Tree.LoadTree("0", true, Tree.FilterNodes);
        }

        private void Reset()
        {
            if (Tree == null)
                return;
            Tree.FilterNodes = null;
            Tree.OnFilterMode = false;
            // "" is not null, so LoadTree takes it over FilterNodes and loads the tree unfiltered.
            Tree.LoadTree("0", true, "");
        }
    }

    /// <summary>Picks the kind of tree node (t_conftree.typedenom) a window works on.</summary>
    public class NodeTypeSelect : UserControl
    {
        private readonly KryptonLabel header = new KryptonLabel { Dock = DockStyle.Top };
        private readonly KryptonComboBox cbb = new KryptonComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The node type used until another is chosen, and again when an empty value is set.
        /// </summary>
        private string selected = "FIDER";
        /// <summary>
        /// Set while the combo is being bound, so binding raises no CbbChangeIndexEvent.
        /// </summary>
        private bool binding;

        public NodeTypeSelect()
        {
            Size = new Size(300, 52);
            Controls.Add(cbb);
            Controls.Add(header);
            cbb.SelectedIndexChanged += (s, e) =>
            {
                if (cbb.SelectedValue == null || binding)
                    return;
                selected = cbb.SelectedValue.ToString();
                CbbChangeIndexEvent?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler CbbChangeIndexEvent;

        public string HeaderText
        {
            get { return header.Text; }
            set { header.Text = value; }
        }

        public bool Collapsed { get; set; }

        public string SelectedValue
        {
            get { return selected; }
            // The value is kept even before the combo is bound and is applied once it is.
            set { selected = string.IsNullOrEmpty(value) ? "FIDER" : value; if (cbb.DataSource != null) cbb.SelectedValue = selected; }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Loads only once, only with a local connection, and not in the designer.
            if (cbb.DataSource != null || MainVar.localDM == null || DesignMode)
                return;
            DataTable table = MainVar.localDM.ExecQryNE("SELECT DISTINCT typedenom FROM t_conftree WHERE typedenom not in ('METER','LINK','CALCDATA','CDDIR','CDDIRGROUP') ORDER BY typedenom");
            if (table == null)
                return;
            cbb.DisplayMember = cbb.ValueMember = "typedenom";
            binding = true;
            cbb.DataSource = table;
            // Selects the type chosen before binding.
            cbb.SelectedValue = selected;
            binding = false;
        }
    }
}
