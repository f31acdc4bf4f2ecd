using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Common;
using MWControls;

namespace ARM
{
    /// <summary>
    /// The object tree of the suite's windows: a multi-select tree (SchemeTree) that loads itself with
    /// the loader of its Type from the settings in Param, with an optional parameter filter above it.
    /// </summary>
    public class TreeControl : UserControl
    {
        /// <summary>Which tree: the configuration tree, the workplace tree, the request (port) tree, or a tree to check feeders in.</summary>
        public enum eTreeType { ConfTree, ARMTree, ReqPoint, NodeSelect }

        /// <summary>What the user selects: anything, or feeders only.</summary>
        public enum eSelectType { None, Fiders }

        public MWTreeView SchemeTree;
        private readonly ParamFilter filter;
        private eTreeType type = eTreeType.ConfTree;
        private Control oldFinderPanel;
        private readonly ToolTip hint = new ToolTip();

        public TreeControl()
        {
            SchemeTree = new MWTreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = MainVar.ilConfTree };
            filter = new ParamFilter { Dock = DockStyle.Top, Visible = false, Tree = this };
            Controls.Add(SchemeTree);
            Controls.Add(filter);
            Param = new LoadTreeParams { treeView = SchemeTree, ilTree = MainVar.ilConfTree };
            SchemeTree.AfterSelect += (s, e) => AfterSelect?.Invoke(this, e);
            SchemeTree.BeforeExpand += SchemeTree_BeforeExpand;
            SchemeTree.NodeMouseHover += (s, e) => { if (!string.IsNullOrEmpty(NodeHintText)) hint.SetToolTip(SchemeTree, NodeHintText); };
            SchemeTree.ItemDrag += (s, e) => { if (AllowNodeDragDrop) DoDragDrop(e.Item, DragDropEffects.Move); };
        }

        public LoadTreeParams Param { get; set; }

        public eTreeType Type
        {
            get { return type; }
            set { type = value; }
        }

        public eSelectType SelectType { get; set; }

        public DM TreeDM
        {
            get { return Param.dm; }
            set { Param.dm = value; filter.dm = value; }
        }

        public bool UseMultiSelect
        {
            get { return SchemeTree.MultiSelect == TreeViewMultiSelect.Multi; }
            set { SchemeTree.MultiSelect = value ? TreeViewMultiSelect.Multi : TreeViewMultiSelect.NoMulti; }
        }

        public TreeNode SelectedNode
        {
            get { return SchemeTree.SelectedNode; }
            set { SchemeTree.SelectedNode = value; }
        }

        public TreeNodeCollection Nodes { get { return SchemeTree.Nodes; } }

        /// <summary>The button whose order the tree is sorted in.</summary>
        public SortButton sortBtn { get; set; }

        /// <summary>Nodes (ids, comma separated) the tree is restricted to by the filter; null or "" for all.</summary>
        public string FilterNodes { get; set; }

        public bool OnFilterMode { get; set; }

        public string NodeHintText { get; set; } = "";

        public bool AllowNodeDragDrop { get; set; }

        /// <summary>Shows the parameter filter above the tree (the older finder panel then hides unless it is preferred).</summary>
        public bool ShowFilter
        {
            get { return filter.Visible; }
            set
            {
                filter.Visible = value;
                if (oldFinderPanel != null)
                    oldFinderPanel.Visible = !value || MainVar.UseOldTreeFinder;
            }
        }

        public Control OldFinderPanel
        {
            get { return oldFinderPanel; }
            set { oldFinderPanel = value; ShowFilter = ShowFilter; }
        }

        public TreeFinder OldTreeFinder { get; set; }
        public SortButton OldSortBtn { get; set; }

        public new event EventHandler AfterSelect;

        public TreeNode SelNode { get { return SchemeTree.SelNode; } }
        public Hashtable SelNodes { get { return SchemeTree.SelNodes; } }
        public void ClearSelNodes() { SchemeTree.ClearSelNodes(); }
        public void SelectNode(TreeNode node, bool add) { SchemeTree.SelectNode(node, add); }
        public void LowlightNode(TreeNode node) { SchemeTree.LowlightNode(node); }

        /// <summary>Loads the whole tree ("" or "0"), or reloads one node with its next levels.</summary>
        public void LoadTree(string findNode, bool fullRefresh, string filterNodes)
        {
            SortButton sort = sortBtn ?? OldSortBtn;
            if (sort != null)
                Param.sort = sort.SortOrder;
            Param.treeView = SchemeTree;
            if (Param.ilTree == null)
                Param.ilTree = SchemeTree.ImageList ?? MainVar.ilConfTree;
            Param.findNode = findNode ?? "";
            Param.fullRefresh = fullRefresh || !string.IsNullOrEmpty(filterNodes ?? FilterNodes);
            Param.filterNodes = filterNodes ?? FilterNodes ?? "";
            Param.multiSelect = UseMultiSelect;
            if (string.IsNullOrEmpty(findNode) || findNode == "0")
                TreeData.ExpandedList(type).Clear();
            Cursor = Cursors.WaitCursor;
            SchemeTree.BeginUpdate();
            try
            {
                switch (type)
                {
                    case eTreeType.ConfTree: LoadConfTree2.LoadTree(Param); break;
                    case eTreeType.ARMTree: LoadArmTree2.LoadTree(Param); break;
                    case eTreeType.NodeSelect: LoadSelectFidersTree2.LoadTree(Param); break;
                    case eTreeType.ReqPoint: LoadReqTree.LoadTree(Param); break;
                }
            }
            finally
            {
                SchemeTree.EndUpdate();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The fast tree reads the levels below a node when it is first opened, unless the children's
        /// children are read already (a full load, or the load of a node above it); the node selected
        /// in the reloaded part is selected again.
        /// </summary>
        private void SchemeTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (!MainVar.UseSpeedTree || (type != eTreeType.ConfTree && type != eTreeType.ARMTree) || !string.IsNullOrEmpty(Param.filterNodes))
                return;
            var expanded = TreeData.ExpandedList(type);
            if (expanded.Contains(e.Node.Name) || e.Node.Nodes.Cast<TreeNode>().Any(n => n.Nodes.Count > 0))
                return;
            expanded.Add(e.Node.Name);
            string id = e.Node.Name;
            BeginInvoke((MethodInvoker)(() =>
            {
                bool select = Param.doSelectNode;
                TreeNode selected = SchemeTree.SelectedNode;
                Param.doSelectNode = false;
                LoadTree(id, false, null);
                Param.doSelectNode = select;
                TreeNode[] again = selected == null || selected.TreeView != null ? new TreeNode[0] : SchemeTree.Nodes.Find(selected.Name, true);
                if (again.Length > 0)
                    SchemeTree.SelectedNode = again[0];
            }));
        }
    }
}
