using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using MWControls;

namespace ARM
{
    /// <summary>
    /// The view window of the workplace: the object tree and the tree of groups on the left, the views
    /// (fBaseViewForm) on the right. A view reads the selection of the trees through this window
    /// (viewF) and shows it when a node or a view is chosen; the window keeps the fixed dates of the
    /// views (fix*).
    /// </summary>
    public class fView : KryptonForm
    {
        private readonly DM dm;
        private readonly MainW mainW;
        private readonly KryptonSplitContainer sc = new KryptonSplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        private readonly KryptonNavigator TCTree = new KryptonNavigator { Dock = DockStyle.Fill };
        private readonly KryptonPage tabObjects = new KryptonPage { Text = CommonResource.cObjects };
        private readonly KryptonPage tabGroups = new KryptonPage { Text = CommonResource.tabTreeGroup };
        private readonly TreeFinder finder = new TreeFinder { Dock = DockStyle.Fill };
        private readonly SortButton sortBtn = new SortButton { Dock = DockStyle.Right };
        private readonly KryptonTreeView TreeGroups = new KryptonTreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly KryptonNavigator TCView = new KryptonNavigator { Dock = DockStyle.Fill };
        /// <summary>The functions of the program the user's role grants (t_functree); a double click opens one.</summary>
        private readonly KryptonPage tabFunctions = new KryptonPage { Text = CommonResource.tabFunctions };
        private readonly KryptonTreeView TreeFunctions = new KryptonTreeView { Dock = DockStyle.Fill };
        /// <summary>The card of the counterparty: its page shows while a counterparty node (FIRMA) is selected.</summary>
        private readonly fViewVocFirm card;

        /// <summary>The object tree (the workplace tree, several nodes selectable).</summary>
        public readonly TreeControl TreeFider = new TreeControl { Dock = DockStyle.Fill, Type = TreeControl.eTreeType.ARMTree };
        /// <summary>The selected node of the object tree and its type.</summary>
        public TreeNode selNode;
        public string selNodeType = "";
        /// <summary>The selected node is a counterparty (FIRMA): its card shows and may be edited.</summary>
        public bool isFirma;
        public bool isEdit;
        /// <summary>The resource type of the selected node (eParamType; a node without one is electricity).</summary>
        public int EType = eParamType.ENERGY;
        /// <summary>The selection is calculated data.</summary>
        public bool IsCalcData;
        /// <summary>The dates the views keep when Config.fixDT is set: the date mode (fBaseViewForm.dtType) and the two dates with a time.</summary>
        public int fixType;
        public int fixY1 = DateTime.Today.Year, fixM1 = DateTime.Today.Month, fixD1 = DateTime.Today.Day, fixH1, fixMM1;
        public int fixY2 = DateTime.Today.Year, fixM2 = DateTime.Today.Month, fixD2 = DateTime.Today.Day;
        /// <summary>Above this many rows a view asks before it reads them.</summary>
        public int globalC = 200000;
        /// <summary>The tree's selection changed since the chart was drawn.</summary>
        public bool TreeAffectedNeedRedrawFlag;
        /// <summary>The window shows the dates it was opened with (an information screen).</summary>
        public bool scrInfoView;

        public fView(DM dm, MainW mainW)
        {
            this.dm = dm;
            this.mainW = mainW;
            Text = CommonResource.cObjects;
            Icon = Resources.ConfIcon;
            Size = new Size(1100, 700);

            var finderPanel = new Panel { Dock = DockStyle.Top, Height = 24 };
            finderPanel.Controls.Add(finder);
            finderPanel.Controls.Add(sortBtn);
            tabObjects.Controls.Add(TreeFider);
            tabObjects.Controls.Add(finderPanel);
            tabGroups.Controls.Add(TreeGroups);
            tabFunctions.Controls.Add(TreeFunctions);
            TCTree.Pages.AddRange(new[] { tabObjects, tabGroups, tabFunctions });
            TreeFunctions.NodeMouseDoubleClick += (s, e) => this.mainW?.OpenFunction(e.Node.Name);
            sc.Panel1.Controls.Add(TCTree);
            sc.Panel2.Controls.Add(TCView);
            Controls.Add(sc);

            TreeFider.TreeDM = dm;
            TreeFider.Param.useLink = true;
            TreeFider.Param.useCalcData = true;
            TreeFider.UseMultiSelect = true;
            TreeFider.sortBtn = sortBtn;
            TreeFider.SchemeTree.ImageList = TreeFider.Param.ilTree = MainVar.ilConfTree;
            finder.Tree = TreeFider.SchemeTree;
            sortBtn.BtnSortClickEvent += (s, e) => TreeFider.LoadTree("0", true, null);
            TreeFider.AfterSelect += (s, e) => TreeSelectionChanged();
            TreeGroups.AfterSelect += (s, e) => TreeSelectionChanged();
            TCTree.SelectedPageChanged += (s, e) =>
            {
                foreach (fBaseViewForm view in Views)
                    view.TCTreeChanged();
                TreeSelectionChanged();
            };
            TCView.SelectedPageChanged += (s, e) => ShowView(ActiveView);

            AddView(new fViewDailyGr(dm, mainW, this), CommonResource.lblGraphDay.Trim());
            AddView(new fViewGr(dm, mainW, this), CommonResource.tab30Gr);
            AddView(card = new fViewVocFirm(dm, mainW, this), CommonResource.mnFirma);
            ((KryptonPage)card.Parent).Visible = false;
            Load += (s, e) =>
            {
                sc.SplitterDistance = 280;
                LoadTrees();
            };
        }

        /// <summary>The hosted views, in the order of their tabs.</summary>
        public IEnumerable<fBaseViewForm> Views
        {
            get { return TCView.Pages.Cast<KryptonPage>().SelectMany(p => p.Controls.OfType<fBaseViewForm>()); }
        }

        public fBaseViewForm ActiveView
        {
            get { return TCView.SelectedPage == null ? null : TCView.SelectedPage.Controls.OfType<fBaseViewForm>().FirstOrDefault(); }
        }

        /// <summary>Hosts a view in a tab of its own.</summary>
        public void AddView(fBaseViewForm view, string title)
        {
            view.TopLevel = false;
            view.FormBorderStyle = FormBorderStyle.None;
            view.Dock = DockStyle.Fill;
            var page = new KryptonPage { Text = title };
            page.Controls.Add(view);
            TCView.Pages.Add(page);
            view.Show();
        }

        private void ShowView(fBaseViewForm view)
        {
            if (view == null || !IsHandleCreated)
                return;
            view.AdjustDt();
            view.SetGridFont();
            view.OnETypeChange();
            view.RefreshData();
        }

        public void LoadTrees()
        {
            TreeFider.LoadTree("0", true, null);
            LoadGroupTree.LoadTree(TreeGroups, dm, MainVar.ilConfTree, null, false, "0", "");
            LoadFuncTree.LoadTree(TreeFunctions, dm, null, "");
        }

        private void TreeSelectionChanged()
        {
            selNode = TreeFider.SelectedNode;
            var node = selNode as ecTreeNode;
            selNodeType = node == null ? "" : node.TypeDenom;
            isFirma = selNodeType == "FIRMA";
            ((KryptonPage)card.Parent).Visible = isFirma;
            if (isFirma)
                TCView.SelectedPage = (KryptonPage)card.Parent;
            int eType = node == null || node.EType == 0 ? eParamType.ENERGY : node.EType;
            bool calc = !IsGroupSelected && node != null && (node.TypeDenom == "CALCDATA" || node.TypeDenom == "CDDIR");
            bool changed = eType != EType || calc != IsCalcData;
            EType = eType;
            IsCalcData = calc;
            TreeAffectedNeedRedrawFlag = true;
            fBaseViewForm view = ActiveView;
            if (view == null || !IsHandleCreated)
                return;
            if (changed)
                view.OnETypeChange();
            view.RefreshData();
        }

        /// <summary>The nodes selected in the object tree (none while the groups are shown).</summary>
        internal IEnumerable<TreeNode> GetSelectedTreeNodes()
        {
            if (IsGroupSelected)
                return new TreeNode[0];
            if (TreeFider.SelNodes.Count > 0)
                return TreeFider.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(w => w.Node).ToList();
            return TreeFider.SelectedNode == null ? new TreeNode[0] : new[] { TreeFider.SelectedNode };
        }

        /// <summary>The selected group: its id, or "-1".</summary>
        internal string GetSelectedGroups()
        {
            return IsGroupSelected ? TreeGroups.SelectedNode.Name : "-1";
        }

        /// <summary>A group of the tree of groups is chosen (the views show the group).</summary>
        public bool IsGroupSelected
        {
            get { return TCTree.SelectedPage == tabGroups && TreeGroups.SelectedNode is GroupTreeNode && ((GroupTreeNode)TreeGroups.SelectedNode).NodeType == "GROUP"; }
        }

        public TreeSortOrder tsOrder
        {
            get { return sortBtn.SortOrder; }
        }

        /// <summary>Some selected point has losses: its values with losses differ from those without.</summary>
        public bool IsFidersWithLoss
        {
            get
            {
                string fiders = LoadSelectFidersTree2.GetSelectedFiders(TreeFider, false);
                return !IsGroupSelected && fiders != "0"
                    && dm.Exists("SELECT 1 FROM d_gr30 WHERE idfiders IN ({0}) AND real_val IS DISTINCT FROM real_val2", fiders);
            }
        }

        /// <summary>The names of the selected objects (or the group), comma separated.</summary>
        public string GetSelectedTreeObjectsName()
        {
            if (IsGroupSelected)
                return TreeGroups.SelectedNode.Text;
            return string.Join(", ", GetSelectedTreeNodes().Select(n => n.Text));
        }

        /// <summary>The ids (t_conftree.idnode) of the nodes selected in the tree, comma separated.</summary>
        public string GetSelectedNodes(TreeControl tree)
        {
            IEnumerable<TreeNode> nodes = tree.SelNodes.Count > 0 ? tree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(w => w.Node)
                : tree.SelectedNode == null ? new TreeNode[0] : new[] { tree.SelectedNode };
            return string.Join(",", nodes.Select(n => n.Name));
        }

        /// <summary>The id of the node and those of the point, calculated data and link nodes below it, comma separated.</summary>
        public string GetSelectedFiderLinkNodes(TreeNode node)
        {
            return string.Join(",", LoadSelectFidersTree2.Subtree(node)
                .Where(n => n == node || n.TypeDenom == "FIDER" || n.TypeDenom == "CALCDATA" || n.TypeDenom == "LINK")
                .Select(n => n.Name).Distinct());
        }

        /// <summary>How many 30-minute rows the points' channels have in the days of the period.</summary>
        public int getRecCount(string fiders, string dr, DateTime dtBeg, DateTime dtEnd)
        {
            if (string.IsNullOrEmpty(fiders) || fiders == "-1" || string.IsNullOrEmpty(dr))
                return 0;
            return dm.GetNumberNE("SELECT count(*) FROM d_gr30 WHERE idfiders IN ({0}) AND dr IN ({1}) AND dt >= {2} AND dt < {3}",
                fiders, dr, MainVar.DateToDateFormat(dtBeg.Date), MainVar.DateToDateFormat(dtEnd.Date.AddDays(1)));
        }

        /// <summary>The active view's table or chart in a spreadsheet (the daily profile through its template).</summary>
        public void ExportActiveView()
        {
            fBaseViewForm view = ActiveView;
            if (view is fViewDailyGr)
                ((fViewDailyGr)view).ToExcel();
            else if (view != null)
                view.ExportToExcel();
        }

        public void PrintActiveView()
        {
            fBaseViewForm view = ActiveView;
            if (view == null)
                return;
            if (view.isTxtMode())
                view.PrintGridPreview();
            else
                view.doPrintPreview();
        }
    }
}
