// Stands in for MWControls (MWTreeView, the multi-select tree view, and its node wrapper), which no
// registry serves: the members the suite calls, over the WinForms TreeView.
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MWControls
{
    /// <summary>How many nodes a tree lets the user select at a time.</summary>
    public enum TreeViewMultiSelect { NoMulti, Multi }

    /// <summary>A selected node of an MWTreeView, with the colours it had before it was highlighted.</summary>
    public class MWTreeNodeWrapper
    {
        public MWTreeNodeWrapper(TreeNode node)
        {
            Node = node;
            BackColor = node.BackColor;
            ForeColor = node.ForeColor;
        }

        public TreeNode Node { get; }
        public Color BackColor { get; }
        public Color ForeColor { get; }

        /// <summary>Gives the node back its own colours.</summary>
        public static void Deselect(MWTreeNodeWrapper wrapper)
        {
            wrapper.Node.BackColor = wrapper.BackColor;
            wrapper.Node.ForeColor = wrapper.ForeColor;
        }
    }

    /// <summary>
    /// A tree view that keeps a set of selected nodes: with MultiSelect = Multi a Ctrl-click adds a node
    /// to the set or takes it out, a plain click makes the node the only one selected.
    /// </summary>
    public class MWTreeView : TreeView
    {
        public MWTreeView()
        {
            HideSelection = false;
        }

        public TreeViewMultiSelect MultiSelect { get; set; } = TreeViewMultiSelect.NoMulti;

        /// <summary>The selected nodes, as MWTreeNodeWrapper keyed by the node's hash code.</summary>
        public Hashtable SelNodes { get; } = new Hashtable();

        /// <summary>The node selected last.</summary>
        public TreeNode SelNode { get; private set; }

        public void ClearSelNodes()
        {
            foreach (MWTreeNodeWrapper w in SelNodes.Values)
                MWTreeNodeWrapper.Deselect(w);
            SelNodes.Clear();
            SelNode = null;
        }

        /// <summary>Adds the node to the selection (or makes it the only one), and makes it current.</summary>
        public void SelectNode(TreeNode node, bool addToSelection)
        {
            if (node == null)
                return;
            if (!addToSelection || MultiSelect == TreeViewMultiSelect.NoMulti)
                ClearSelNodes();
            if (!SelNodes.ContainsKey(node.GetHashCode()))
            {
                SelNodes.Add(node.GetHashCode(), new MWTreeNodeWrapper(node));
                if (MultiSelect == TreeViewMultiSelect.Multi)
                {
                    node.BackColor = SystemColors.Highlight;
                    node.ForeColor = SystemColors.HighlightText;
                }
            }
            SelNode = node;
            if (SelectedNode != node)
                SelectedNode = node;
        }

        public void LowlightNode(TreeNode node)
        {
            node.BackColor = BackColor;
            node.ForeColor = ForeColor;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            bool add = MultiSelect == TreeViewMultiSelect.Multi && (ModifierKeys & Keys.Control) != 0;
            if (add && SelNodes.ContainsKey(e.Node.GetHashCode()) && SelNodes.Count > 1 && e.Action != TreeViewAction.Unknown)
            {
                MWTreeNodeWrapper w = (MWTreeNodeWrapper)SelNodes[e.Node.GetHashCode()];
                MWTreeNodeWrapper.Deselect(w);
                SelNodes.Remove(e.Node.GetHashCode());
            }
            else if (e.Node != SelNode || !SelNodes.ContainsKey(e.Node.GetHashCode()))
                SelectNode(e.Node, add);
            base.OnAfterSelect(e);
        }
    }
}
