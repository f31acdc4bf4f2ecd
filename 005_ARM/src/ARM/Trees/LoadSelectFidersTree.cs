using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// The tree to check feeders in: the folders of the configuration tree with their feeders,
    /// calculated data and links (and meters when asked), each a ConfTreeNode with a check box.
    /// </summary>
    public static class LoadSelectFidersTree2
    {
        /// <summary>Resource types (t_conftree.etype) a selection tree shows.</summary>
        public static class eCurrentType
        {
            /// <summary>The objects of every resource type.</summary>
            public const int ctObjectsOfMeas = 0;
        }

        private static readonly string[] leafTypes = { "FIDER", "CALCDATA", "LINK", "METER" };

        public static void LoadTree(LoadTreeParams param)
        {
            Fill(param.treeView, param);
        }

        internal static void Fill(TreeView tree, LoadTreeParams param)
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();
            tree.CheckBoxes = true;
            if (param.ilTree != null)
                tree.ImageList = param.ilTree;
            string sql = "SELECT t.* FROM v_conf_tree t WHERE 1=1";
            if (param.eType != 0)
                sql += " AND t.etype in (0," + param.eType + ")";
            if (!param.showMeters)
                sql += " AND t.typedenom != 'METER'";
            if (!param.useLink)
                sql += " AND t.typedenom != 'LINK'";
            if (!param.useCalcData)
                sql += " AND t.typedenom not in ('CALCDATA','CDDIR','CDDIRGROUP')";
            if (!string.IsNullOrEmpty(param.sqlFiders))
                sql += " AND (t.typedenom not in ('FIDER','CALCDATA','LINK') OR t.objref in (" + param.sqlFiders.Trim(',') + "))";
            if (!string.IsNullOrEmpty(param.fidersToIgnore))
                sql += " AND (t.typedenom not in ('FIDER','CALCDATA','LINK') OR t.objref not in (" + param.fidersToIgnore.Trim(',') + "))";
            if (!param.useDel)
                sql += " AND coalesce(t.del, 0) = 0";
            if (!string.IsNullOrEmpty(param.schetMode) && param.schetMode != "0")
                sql += " AND (t.typedenom != 'METER' OR t.schetmode in (" + param.schetMode + "))";
            DataTable table = param.dm == null ? null : param.dm.ExecQry(sql);
            if (table != null)
            {
                string order = param.sort == TreeSortOrder.Alphabet ? "nodename, objref" : "sortnum, objref, nodename";
                AddLevel(tree.Nodes, table, 0, order, param.ilTree);
                RemoveEmpty(tree.Nodes);
                SetCheckedFiders(tree, param.selectedFiders);
            }
            tree.EndUpdate();
        }

        private static void AddLevel(TreeNodeCollection nodes, DataTable table, int parent, string order, ImageList il)
        {
            foreach (DataRow row in table.Select("parentref=" + parent, order))
            {
                string typeDenom = row["typedenom"].ToString();
                int objRef;
                int.TryParse(row["objref"].ToString(), out objRef);
                int image = il == null ? -1 : il.Images.IndexOfKey(typeDenom);
                var node = new ConfTreeNode
                {
                    Name = row["idnode"].ToString(),
                    Text = row["nodename"].ToString(),
                    IdReal = objRef,
                    TypeDenom = typeDenom,
                    EType = Convert.ToInt32(row["etype"]),
                    ImageIndex = image,
                    SelectedImageIndex = image
                };
                nodes.Add(node);
                AddLevel(node.Nodes, table, Convert.ToInt32(row["idnode"]), order, il);
            }
        }

        /// <summary>Folders with nothing to check below them are dropped.</summary>
        private static void RemoveEmpty(TreeNodeCollection nodes)
        {
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                var node = (ConfTreeNode)nodes[i];
                RemoveEmpty(node.Nodes);
                if (node.Nodes.Count == 0 && !leafTypes.Contains(node.TypeDenom))
                    node.Remove();
            }
        }

        private static IEnumerable<ConfTreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (ConfTreeNode node in nodes)
            {
                yield return node;
                foreach (ConfTreeNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>The checked feeders, calculated data and links: their ids, comma separated.</summary>
        public static string GetCheckedFiders(TreeView tree)
        {
            return string.Join(",", AllNodes(tree.Nodes).Where(n => n.Checked && n.TypeDenom != "METER" && leafTypes.Contains(n.TypeDenom))
                .Select(n => n.IdReal.ToString()).Distinct().ToArray());
        }

        public static void SetCheckedFiders(TreeView tree, string fiders)
        {
            var ids = (fiders ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            foreach (ConfTreeNode node in AllNodes(tree.Nodes))
                if (leafTypes.Contains(node.TypeDenom) && ids.Contains(node.IdReal.ToString()))
                {
                    node.Checked = true;
                    node.EnsureVisible();
                }
        }

        /// <summary>
        /// The ticked feeders of a tree with check boxes, where any are ticked; else the feeders under
        /// the selected nodes of the tree (the node itself only, when directOnly): their ids, comma
        /// separated, or "0" when there are none.
        /// </summary>
        public static string GetSelectedFiders(TreeControl tree, bool directOnly)
        {
            string ticked = tree.SchemeTree.CheckBoxes ? GetCheckedFiders(tree.SchemeTree) : "";
            if (ticked != "")
                return ticked;
            var nodes = tree.SelNodes.Count > 0 ? tree.SelNodes.Values.Cast<MWControls.MWTreeNodeWrapper>().Select(w => w.Node) : new[] { tree.SelectedNode };
            var ids = new List<string>();
            foreach (TreeNode node in nodes.Where(n => n != null))
                foreach (ecTreeNode n in directOnly ? new[] { (ecTreeNode)node } : Subtree(node))
                    if ((n.TypeDenom == "FIDER" || n.TypeDenom == "CALCDATA" || n.TypeDenom == "LINK") && !ids.Contains(n.IdReal.ToString()))
                        ids.Add(n.IdReal.ToString());
            return ids.Count == 0 ? "0" : string.Join(",", ids);
        }

        internal static IEnumerable<ecTreeNode> Subtree(TreeNode node)
        {
            if (node is ecTreeNode)
                yield return (ecTreeNode)node;
            foreach (TreeNode child in node.Nodes)
                foreach (ecTreeNode n in Subtree(child))
                    yield return n;
        }
    }

    /// <summary>The feeder selection tree over a plain TreeView (the report generator's object trees).</summary>
    public static class LoadSelectFidersTree
    {
        public static void LoadTree(TreeView tree, DM dm, ImageList il, int eType, bool checkBoxes)
        {
            LoadTree(tree, dm, il, eType, "", checkBoxes, false, "");
        }

        /// <summary>Loads the tree, showing only the feeders in sqlFiders when it is given.</summary>
        public static void LoadTree(TreeView tree, DM dm, ImageList il, int eType, string sqlFiders, bool checkBoxes, bool showMeters, string schetMode)
        {
            LoadSelectFidersTree2.Fill(tree, new LoadTreeParams { dm = dm, ilTree = il, eType = eType, sqlFiders = sqlFiders, showMeters = showMeters, schetMode = schetMode });
            tree.CheckBoxes = checkBoxes;
        }

        public static string GetCheckedFiders(TreeView tree)
        {
            return LoadSelectFidersTree2.GetCheckedFiders(tree);
        }

        public static void SetCheckedFiders(TreeView tree, string fiders)
        {
            LoadSelectFidersTree2.SetCheckedFiders(tree, fiders);
        }
    }

    /// <summary>The workplace tree's selections.</summary>
    public static class LoadViewTree
    {
        /// <summary>The feeders, calculated data and links in the node's subtree: their ids, comma separated.</summary>
        public static string GetSelectedFiders(ViewTreeNode node)
        {
            return string.Join(",", LoadSelectFidersTree2.Subtree(node)
                .Where(n => n.TypeDenom == "FIDER" || n.TypeDenom == "CALCDATA" || n.TypeDenom == "LINK")
                .Select(n => n.IdReal.ToString()).Distinct().ToArray());
        }
    }

    /// <summary>The tree of groups (gr_descr, nested by gr_tree), with their feeders (gr_sostav) when asked.</summary>
    public static class LoadGroupTree
    {
        public static void LoadTree(TreeView tree, DM dm, ImageList il, ContextMenuStrip pMenu, bool showFiders, string findNode, string filter)
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();
            if (il != null)
                tree.ImageList = il;
            DataTable groups = dm.ExecQry("SELECT g.idgr, g.namegr, coalesce(t.parentref, 0) as parentref FROM gr_descr g LEFT JOIN gr_tree t ON t.sonref = g.idgr"
                + (string.IsNullOrEmpty(filter) ? "" : " WHERE g.idgr in (" + filter + ")") + " ORDER BY g.namegr");
            DataTable members = showFiders ? dm.ExecQry("SELECT s.idgr, s.idfiders, f.namefider FROM gr_sostav s JOIN t_fiders f ON f.idfiders = s.idfiders WHERE s.parentref = -1 ORDER BY f.namefider") : null;
            if (groups != null)
                AddGroups(tree.Nodes, groups, members, 0, il, pMenu);
            tree.EndUpdate();
            if (!string.IsNullOrEmpty(findNode) && findNode != "0")
            {
                TreeNode[] found = tree.Nodes.Find(findNode, true);
                if (found.Length > 0)
                    tree.SelectedNode = found[0];
            }
        }

        private static void AddGroups(TreeNodeCollection nodes, DataTable groups, DataTable members, int parent, ImageList il, ContextMenuStrip pMenu)
        {
            int image = il == null ? -1 : il.Images.IndexOfKey("GROUP");
            foreach (DataRow row in groups.Select("parentref=" + parent))
            {
                var node = new GroupTreeNode { Name = row["idgr"].ToString(), Text = row["namegr"].ToString(), NodeType = "GROUP", ImageIndex = image, SelectedImageIndex = image, ContextMenuStrip = pMenu };
                nodes.Add(node);
                AddGroups(node.Nodes, groups, members, Convert.ToInt32(row["idgr"]), il, pMenu);
                if (members == null)
                    continue;
                int fiderImage = il == null ? -1 : il.Images.IndexOfKey("FIDER");
                foreach (DataRow m in members.Select("idgr=" + row["idgr"]))
                    node.Nodes.Add(new GroupTreeNode { Name = row["idgr"] + "-" + m["idfiders"], Text = m["namefider"].ToString(), NodeType = "FIDER", ImageIndex = fiderImage, SelectedImageIndex = fiderImage, ContextMenuStrip = pMenu });
            }
        }
    }

    /// <summary>The request tree: ports, their devices and feeders (t_reqtree).</summary>
    public static partial class LoadReqTree
    {
        public static void LoadTree(LoadTreeParams param)
        {
            TreeView tree = param.treeView;
            tree.Nodes.Clear();
            if (param.ilTree != null)
                tree.ImageList = param.ilTree;
            DataTable table = param.dm == null ? null : param.dm.ExecQry(@"SELECT r.idnode, r.parentref, r.typenode, r.namenode, r.objref,
 coalesce(p.active, 1) as active, coalesce(ts.schetmode, 0) as mode, coalesce(s.idschet, 0) as idschet
FROM t_reqtree r
 LEFT JOIN t_ports p ON r.typenode = 'PORT' AND p.idports = r.objref
 LEFT JOIN t_schet s ON r.typenode = 'FIDER' AND s.idfiders = r.objref AND s.dt_end IS NULL
 LEFT JOIN sp_typeschet ts ON ts.idtypeschet = s.idtypeschet"
                + (param.showMeters ? "" : " WHERE r.typenode != 'METER'"));
            if (table != null)
                AddLevel(tree.Nodes, table, 0, param.sort == TreeSortOrder.Alphabet ? "namenode" : "idnode", param.ilTree);
        }

        private static void AddLevel(TreeNodeCollection nodes, DataTable table, int parent, string order, ImageList il)
        {
            foreach (DataRow row in table.Select("parentref=" + parent, order))
            {
                int image = il == null ? -1 : il.Images.IndexOfKey(row["typenode"].ToString());
                var node = new ReqTreeNode
                {
                    Name = row["idnode"].ToString(),
                    Text = row["namenode"].ToString(),
                    IdReal = Convert.ToInt32(row["objref"]),
                    TypeNode = row["typenode"].ToString(),
                    IsActive = Convert.ToInt32(row["active"]) == 1,
                    Mode = Convert.ToInt32(row["mode"]),
                    IdSchet = Convert.ToInt32(row["idschet"]),
                    ImageIndex = image,
                    SelectedImageIndex = image
                };
                nodes.Add(node);
                AddLevel(node.Nodes, table, Convert.ToInt32(row["idnode"]), order, il);
            }
        }
    }
}
