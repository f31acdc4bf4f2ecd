/*
 * A dialog for checking feeders in a tree with check boxes. Every constructor comes down to one
 * LoadTreeParams, and the tree is filled from it by LoadSelectFidersTree2 when the form loads. The
 * AfterCheck handler keeps only one node checked when multiSelect is off and tracks the node
 * checked last. OK needs a checked node in single mode. The tree's check boxes, read by
 * LoadSelectFidersTree2, give SelectedFiders.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The dialog to pick feeders (or one feeder, or a meter) in the configuration tree: the checked
    /// ones are SelectedFiders, the one checked last is LastCheckedNode.
    /// </summary>
    public class TreeFidersSelect : KryptonForm
    {
        private readonly LoadTreeParams param;
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, CheckBoxes = true };
        private readonly TreeFinder finder = new TreeFinder { Dock = DockStyle.Top };
        private readonly KryptonButton btOk = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK, Width = 90 };
        private readonly KryptonButton btCancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel, Width = 90 };
        /// <summary>
        /// Guards the handler against re-entry, since unchecking nodes in Uncheck raises AfterCheck
        /// again.
        /// </summary>
        private bool checking;

        public TreeFidersSelect(LoadTreeParams param)
        {
            this.param = param;
            Text = CommonResource.tabTreeFider;
            StartPosition = FormStartPosition.CenterParent;
            // Reads a size from the configuration, with Size.Empty as the default; an empty size
            // falls back to 420 by 560.
            Size size = (Size)MainVar.GetConfigValue("TreeFidersSelectSize", Size.Empty);
            Size = size.IsEmpty ? new Size(420, 560) : size;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(btCancel);
            buttons.Controls.Add(btOk);
            // Later-added controls dock first, so the buttons and the finder take the bottom and
            // top edges and the tree fills the rest.
            Controls.Add(tree);
            Controls.Add(finder);
            Controls.Add(buttons);
            AcceptButton = btOk;
            CancelButton = btCancel;
            finder.Tree = tree;
            tree.AfterCheck += tree_AfterCheck;
            // In single mode OK is refused until a node is checked; in multi mode OK closes even
            // with nothing checked.
            btOk.Click += (s, e) => { if (LastCheckedNode == null && !param.multiSelect) DialogResult = DialogResult.None; };
            // The tree is filled on Load rather than in the constructor.
            Load += (s, e) => LoadSelectFidersTree2.Fill(tree, param);
        }

        public TreeFidersSelect(DM dm, int eType, bool multiSelect, string fidersToIgnore)
            : this(new LoadTreeParams { dm = dm, eType = eType, multiSelect = multiSelect, fidersToIgnore = fidersToIgnore, showMeters = false, ilTree = MainVar.ilConfTree })
        {
        }

        public TreeFidersSelect(DM dm, bool showMeters, bool multiSelect)
            : this(new LoadTreeParams { dm = dm, showMeters = showMeters, multiSelect = multiSelect, ilTree = MainVar.ilConfTree })
        {
        }

        /// <summary>
        /// One feeder of the resource type, with none ignored.
        /// </summary>
        public TreeFidersSelect(DM dm, int eType)
            : this(dm, eType, false, "")
        {
        }

        public TreeFidersSelect(DM dm, int eType, string sqlFiders, string fidersToIgnore, string schetMode, bool multiSelect, bool useLink,
            bool useCalcData, bool showMeters, bool useDel, bool useSerial, bool useBillingNum)
            : this(new LoadTreeParams
            {
                dm = dm, eType = eType, sqlFiders = sqlFiders, fidersToIgnore = fidersToIgnore, schetMode = schetMode, multiSelect = multiSelect,
                useLink = useLink, useCalcData = useCalcData, showMeters = showMeters, useDel = useDel, useSerial = useSerial,
                useBillingNum = useBillingNum, ilTree = MainVar.ilConfTree
            })
        {
        }

        /// <summary>The node checked last (a single choice keeps only it checked).</summary>
        public ConfTreeNode LastCheckedNode { get; private set; }

        /// <summary>The checked feeders: their ids, comma separated.</summary>
        public string SelectedFiders
        {
            get { return LoadSelectFidersTree2.GetCheckedFiders(tree); }
        }

        private void tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            if (e.Node.Checked)
            {
                // In single mode every other node in the tree is unchecked, so only the new one
                // stays checked.
                if (!param.multiSelect)
                    Uncheck(tree.Nodes, e.Node);
                // The cast expects the filled tree to hold ConfTreeNode nodes.
                LastCheckedNode = (ConfTreeNode)e.Node;
            }
            else if (LastCheckedNode == e.Node)
                LastCheckedNode = null;
            checking = false;
        }

        private static void Uncheck(TreeNodeCollection nodes, TreeNode keep)
        {
            foreach (TreeNode node in nodes)
            {
                if (node != keep)
                    node.Checked = false;
                // Recurses into every node's children, the kept node's included.
                Uncheck(node.Nodes, keep);
            }
        }
    }
}
