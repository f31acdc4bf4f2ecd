/*
 * Builds a tree view of function nodes from the t_functree table. It starts from rows whose
 * parentref is 0 and recurses through each node's children. The entry overload keeps the data
 * manager in a shared static field, loads the tree in sortnum order, then removes GROUP nodes that
 * have no descendants. FUNCTION rows appear only if the system parameters and the current user's
 * role allow them. Afterwards, the node named by the search key is selected, scrolled into view
 * and expanded.
 */
using System.Windows.Forms;
using System.Data;
using System.Linq;
using ComponentFactory.Krypton.Toolkit;
using pq = ARM.MainVar;

namespace ARM
{
    public static class LoadFuncTree
    {
        /// <summary>
        /// Kept in a static field so NodeAcceptibility can run its queries; both LoadTree
        /// overloads set it.
        /// </summary>
        private static DM lDm;
        public static void LoadTree(KryptonTreeView ConfTree, DM dm, ContextMenuStrip pMenu, string FindNode)
        {
            lDm = dm;
            LoadTree(ConfTree, dm, pMenu, FindNode, TreeSortOrder.Number);
            ClearEmptyBranches(ConfTree.Nodes);
        }
        /// <summary>
        /// Recurses into a group's children before testing its own count, so a group holding only
        /// empty groups ends up with zero descendants and is removed too. Nodes whose Tag is not
        /// GROUP are always kept.
        /// </summary>
        public static void ClearEmptyBranches(TreeNodeCollection ConfTreeNC)
        {
            for (int i = 0; i < ConfTreeNC.Count; i++)
            {
                if (ConfTreeNC[i].Tag.ToString() == "GROUP")
                {
                    if (ConfTreeNC[i].GetNodeCount(true) > 0)
                    {
                        ClearEmptyBranches(ConfTreeNC[i].Nodes);
                    }
                    if (ConfTreeNC[i].GetNodeCount(true) == 0)
                    {
                        // The post-decrement steps the index back after removal, so the sibling
                        // that shifts into slot i is not skipped. Removing index 2 sets i to 1,
                        // and the loop's increment brings it back to 2.
                        ConfTreeNC.Remove(ConfTreeNC[i--]);
                    }
                }
            }
        }
        public static void LoadTree(KryptonTreeView ConfTree, DM dm, ContextMenuStrip pMenu, string FindNode, TreeSortOrder sort)
        {
            lDm = dm;
            // Clearing first stops a reload from adding a second copy of every node.
            ConfTree.Nodes.Clear();
            ConfTree.ImageList = pq.ilConfTree;
            var qry = "select * from t_functree";
            DataSet ds = new DataSet();
            // If the query fails, the tree stays empty and no node is selected.
            if (!dm.ExecQry(ds, "t_functree", qry))
            {
                return;
            }
            // Any exception while building is swallowed, so the tree keeps the nodes added before
            // the failure and the search below still runs.
            try
            {

                loadTreeFromPoint(ConfTree, pMenu, ds, null, sort);
            }
            catch { }
            if (FindNode != "")
            {
                // Node names hold idNode values, so the search key is an id matched at any depth;
                // only the first match is used.
                var ss = ConfTree.Nodes.Find(FindNode, true);
                if (ss.Length > 0)
                {
                    ConfTree.SelectedNode = ss[0];
                    ss[0].EnsureVisible();
                    ConfTree.SelectedNode.Expand();
                }
            }
        }
        private static void loadTreeFromPoint(KryptonTreeView ConfTree, ContextMenuStrip pMenu, DataSet ds, TreeNode parentNode, TreeSortOrder sort)
        {
            // Each node's Name is its id, parsed back here to select its child rows; root rows use
            // parentref 0.
            int idParent = parentNode == null ? 0 : System.Convert.ToInt32(parentNode.Name);
            string orderField=string.Empty;
            //
            // назначаем порядок вывода отображения объектов в дереве
            //
            switch (sort)
            {
                case TreeSortOrder.Alphabet:
                    orderField = "nodename, idnode";
                    break;
                case TreeSortOrder.Number:
                    orderField = "sortnum, idnode";
                    break;
            }
            // Alphabet sorts by nodename and Number by sortnum, with idnode breaking ties in both
            // cases.
            var resRows = ds.Tables["t_functree"].Select("parentref=" + idParent, orderField);
            if (resRows.Length > 0)
            {
                for (int i = 0; i < resRows.Length; i++)
                {
                    //
                    //для функциональных узлов проверяем
                    // - допускают ли системные параметры показ узла
                    // - соответствует ли список доступных функциональных уздлов роли, назначенной текущему пользователю
                    //
                    if (resRows[i]["typedenom"].ToString() == "FUNCTION")
                    {
                        // A rejected FUNCTION node is never added, so its whole subtree is skipped
                        // too.
                        if (NodeAcceptibility(resRows[i]["idNode"].ToString()))
                        {
                            TreeNode child = addNode(ConfTree, pMenu, resRows[i], parentNode);
                            loadTreeFromPoint(ConfTree, pMenu, ds, child, sort);
                        }
                    }
                    else
                    {

                        TreeNode child = addNode(ConfTree, pMenu, resRows[i], parentNode);
                        loadTreeFromPoint(ConfTree, pMenu, ds, child, sort);
                    }
                }
            }
        }
        private static bool NodeAcceptibility(string inIdFunc)
        {
                // Ids 44, 45, 18, 19 and 43 each need a system condition first: 44 needs rows in
                // gr_descr, 45 needs USE_CHANNELS equal to "1" (default "0"), and the rest need
                // EXTEND_CONF_TREE equal to 1.
                switch (inIdFunc)
                {
                    
                    case "44": //Контрагенты
                        if (lDm.GetNumber("select count(*) from gr_descr") == 0) //если групп объектов нет, узел не показывается
                        {
                            return false;
                        }
                        break;
                case "45": //Точки учета И-Каналы
                    if (pq.GetParamStrV2("USE_CHANNELS", "0") != "1")
                    {
                        return false;
                    }
                    break;
                    case "18": //Технологическая карта
                    case "19": //Приборы учета
                    case "43": //Объекты сбора данных
                    if (lDm.GetNumber("select val from t_sysParam where paramName='EXTEND_CONF_TREE'") != 1)
                        {
                            return false;
                        }
                        break;

                }


            // When roles are in use, the id must equal an entry in the comma-separated FuncList
            // exactly, with no trimming. For example, "12,45" allows "45" but not "4".
            if (!pq.UserInfo.useEcRole)
            {
                return true;
            }
            var roleFuncs = pq.UserInfo.FuncList.Split(',');
            return roleFuncs.Contains(inIdFunc.ToString());
        }

        private static TreeNode addNode(KryptonTreeView ConfTree, ContextMenuStrip pMenu, DataRow row, TreeNode parentNode)
        {
            string node_id = row["idNode"].ToString();
            string node_name = row["NodeName"].ToString();
            // The icon index points into pq.ilConfTree and is used for both the normal and the
            // selected image.
            int node_icon = System.Int32.Parse(row["iconidx"].ToString());
            string node_type = row["TypeDenom"].ToString();
            TreeNode child = new TreeNode();
            child.Name = node_id;
            // The type denomination kept in Tag is what ClearEmptyBranches compares with "GROUP".
            child.Tag = node_type;
            child.Text = node_name;
            child.SelectedImageIndex = node_icon;
            child.ImageIndex = child.SelectedImageIndex;
            child.ContextMenuStrip = pMenu;
            if (parentNode != null)
            {
                // A duplicate id under the same parent is not attached, but the node is still
                // returned and its children load into it, so they stay hidden. Root nodes are not
                // checked for duplicates.
                if (parentNode.Nodes.Find(child.Name, false).Length == 0)
                {
                    parentNode.Nodes.Add(child);
                }
            }
            else
            {
                ConfTree.Nodes.Add(child);
            }
            return child;
        }
    }
}
