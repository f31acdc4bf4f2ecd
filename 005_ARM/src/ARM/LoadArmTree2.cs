/*
 * Builds a WinForms tree of ViewTreeNode objects from rows of v_View_Tree. LoadTree has two modes.
 * With MainVar.UseSpeedTree off, it clears the tree and runs one full query. With it on, it loads
 * either the first levels or only the subtree under param.findNode. Rows come from
 * TreeData.GetDataSet or param.dm.ExecQry. Any existing node for findNode is removed first, and
 * its parent and position are remembered so the rebuilt subtree lands in the same place.
 * loadTreeFromPoint and addNode then recurse over parentref links, optionally attach t_nodeparam
 * values, and finally select, expand and prune nodes.
 */
namespace ARM
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;
    using MWControls;

    public static class LoadArmTree2
    {
        /// <summary>
        /// Ends with "WHERE 1=1" so every caller can simply append " AND ..." filters. result1 adds
        /// select columns, each ending in a comma, in front of f.eiccode. result2 adds joins after
        /// the t_fiders join.
        /// </summary>
        private static string getViewTreeFullSQL(LoadTreeParams param)
        {
            string result1 = "";
            string result2 = "";
            #region select part
            if (param.useBillingNum)
            {
                // serial2 takes the BILLING_SERIAL value of an account whose dt_end is null and
                // falls back to the serial as text. addNode reads serial2 only when useBillingNum
                // is set.
                result1 += @"coalesce(b.val, cast(t.serial as varchar(20))) as serial2,";
                result2 += @"LEFT JOIN (select idfiders, val from t_schetparam p inner join t_schet s on p.idschet=s.idschet where paramname='BILLING_SERIAL' and dt_end is null) b on (t.objref=b.idfiders)";
            }
            if (param.onlyUseManual)
            {
                // In the full query UseManual is the constant '1'. So when dsParam is not loaded,
                // the USE_MANUAL check in loadTreeFromPoint lets every CALCDATA row through.
                result1 += @"'1' as UseManual,";
            }
            #endregion
            return string.Format("SELECT t.*, 0 as bp,{0} f.eiccode FROM v_view_tree t\r\n  LEFT JOIN t_fiders f on  f.idfiders=t.objref AND t.typedenom in ('FIDER','CALCDATA') {1}\r\nWHERE 1=1", result1, result2);
        }

        /// <summary>
        /// Composes the SQL, fetches the rows, rebuilds all or part of the tree, then selects and
        /// expands the requested node. If fetching fails it returns early, and the tree may already
        /// have been cleared by then.
        /// </summary>
        public static void LoadTree(LoadTreeParams param)
        {
            var treeView = param.treeView;
            string sql = "";
            // Old-tree mode always clears the tree and rebuilds it from one full query, with
            // filters appended to its WHERE.
            if (!MainVar.UseSpeedTree)
            {
                treeView.Nodes.Clear();
                treeView.ImageList = param.ilTree;
                #region select

                sql = getViewTreeFullSQL(param);
                if (!string.IsNullOrEmpty(param.sqlFiders))
                {
                    // Strips leading and trailing commas so the IN list parses, e.g. ",12,15,"
                    // becomes "12,15". The trimmed value is written back into param.
                    param.sqlFiders = param.sqlFiders.Trim(',');
                    // Rows of any type other than FIDER, CALCDATA or LINK are not affected. Rows
                    // of those three types are kept only when their objRef is in the list.
                    sql += " and ( (TypeDenom != 'FIDER' AND TypeDenom != 'CALCDATA' AND TypeDenom != 'LINK') or ((TypeDenom = 'FIDER' OR TypeDenom = 'CALCDATA' OR TypeDenom = 'LINK') and objRef in (" +
                          param.sqlFiders + ")) )";
                }

                // A UzelList containing "0" skips the node-access filter below. Otherwise the
                // access lists are reloaded before UzelList or UzelFullListStr is used.
                if (!MainVar.UserInfo.UzelList.FindInList("0"))
                {
                    MainVar.UserInfo.LoadUserAccessFull();
                }

                if (!string.IsNullOrEmpty(MainVar.UserInfo.UzelList) &&
                    !MainVar.UserInfo.UzelList.FindInList("0"))
                {
                    // On PG with UseFunc, the database function nodetree2 expands UzelList.
                    // Otherwise the precomputed UzelFullListStr is placed straight into the IN
                    // list.
                    if (MainVar.UserInfo.UseFunc && Config.Instance.DB_TYPE == "PG")
                    {
                        sql += string.Format(" AND t.idNode in (select nodetree2('{0}',0)) ",
                                             MainVar.UserInfo.UzelList);
                    }
                    else
                    {
                        sql += string.Format(" AND t.idNode in ({0}) ", MainVar.UserInfo.UzelFullListStr);
                    }
                }

                if (param.eType != 0)
                {
                    // eType 0 means no filter. Otherwise rows with eType 0 or the requested value
                    // are kept, e.g. eType 2 gives "in (0,2)".
                    sql += " AND t.eType in (0," + param.eType + ")";
                }

                if (!param.useLink)
                {
                    sql += " AND t.TypeDenom != 'LINK'";
                }

                // When showFiders is false, METER rows are removed.
                if (!param.showFiders)
                {
                    sql += " AND t.TypeDenom != 'METER'";
                }

                if (!param.useCalcData)
                {
                    sql += " AND t.typedenom != 'CDDIR' AND t.typedenom != 'CDDIRGROUP' AND t.typedenom != 'CALCDATA'";
                }

                #endregion
            } //old tree
            else
            {
                // The tree is cleared and ArmExpandedList reset unless the database is PG,
                // findNode names a real node (not empty, "0" or "-1"), and fullRefresh is off.
                // Only in that case are the existing nodes kept and just one subtree reloaded.
                if ((Config.Instance.DB_TYPE != "PG") || (string.IsNullOrEmpty(param.findNode) ||
                                                          param.findNode == "0") || param.fullRefresh ||
                    param.findNode == "-1")
                {
                    treeView.Nodes.Clear();
                    treeView.ImageList = param.ilTree;
                    TreeData.ArmExpandedList.Clear();
                }

                // A non-empty tree here means a partial reload, and user access is refreshed
                // before its node lists are used.
                if (treeView.Nodes.Count != 0)
                {
                    MainVar.UserInfo.LoadUserAccessFull();
                }

                var rightPart = string.Empty;
                #region select

                // On a filtered full refresh, the rows are limited to nodetree2 of filterNodes
                // instead of the user's access list.
                if (param.fullRefresh && !string.IsNullOrEmpty(param.filterNodes))
                {
                    rightPart += string.Format(" AND t.idNode in (select nodetree2('{0}',0)) {1}", param.filterNodes,
                                               rightPart);
                }
                else if (!string.IsNullOrEmpty(MainVar.UserInfo.UzelList) &&
                         !MainVar.UserInfo.UzelList.FindInList("0"))
                {
                    
                    if (MainVar.UserInfo.UseFunc && Config.Instance.DB_TYPE == "PG")
                    {
                        rightPart += String.Format(@" AND t.idNode in (select nodetree2('{0}',0)) ",
                                                   MainVar.UserInfo.UzelList);
                    }
                    else
                    {
                        rightPart += String.Format(@" AND t.idNode in ({0}) ", MainVar.UserInfo.UzelFullListStr);
                    }
                }

                if (!string.IsNullOrEmpty(param.sqlFiders))
                {
                    param.sqlFiders = param.sqlFiders.Trim(',');
                    rightPart += " AND ((TypeDenom != 'FIDER' AND TypeDenom != 'CALCDATA' AND TypeDenom != 'LINK') OR " +
                                 "((TypeDenom = 'FIDER' OR TypeDenom = 'CALCDATA' OR TypeDenom = 'LINK') AND objRef in (" +
                                 param.sqlFiders + ")) )";
                }

                if (param.eType != 0)
                {
                    if (MainVar.CompareVersion(MainVar.DB_VERS, "4.1.4.1") >= 0)
                    {
                        if (param.useCalcData)
                        {
                            rightPart += @" AND (SubTreeMeterExist(t.idnode," + param.eType +
                                         @") OR t.typedenom IN ('CALCDATA','CDDIR','CDDIRGROUP'))";
                        }
                        else
                        {
                            rightPart += @" AND SubTreeMeterExist(t.idnode," + param.eType + @")";
                        }
                    }
                    else
                    {
                        rightPart += " AND t.eType in (0," + param.eType + ")";
                    }
                }
                if (!param.useLink)
                {
                    rightPart += " AND t.TypeDenom != 'LINK'";
                }

                if (!param.showFiders)
                {
                    rightPart += " AND t.TypeDenom != 'METER'";
                }

                if (!param.useCalcData)
                {
                    rightPart += " AND t.typedenom != 'CDDIR' AND t.typedenom != 'CDDIRGROUP' AND t.typedenom != 'CALCDATA'";
                }

                // toAdd1 and toAdd2 fill the extra column and join slots of
                // TreeSql.ViewTreeLoadSql. The full-query path builds its own equivalents in
                // getViewTreeFullSQL instead.
                var toAdd1 = param.useBillingNum ? "coalesce(p.val, cast(m.serial as varchar(20))) as serial2," : "";
                var toAdd2 =
                    param.useBillingNum
                        ? ("LEFT JOIN t_schetparam p ON p.idschet=m.idschet AND " +
                           "m.dt_end is null AND p.paramname='BILLING_SERIAL'")
                        : "";
                if (param.onlyUseManual)
                {
                    toAdd1 += @"np.paramval as UseManual,";

                    toAdd2 += @" LEFT JOIN t_nodeparam np ON np.idnode=t.idnode and np.paramdenom='USE_MANUAL'";
                }

                // For an empty tree, a full query is used on non-PG databases or on fullRefresh.
                // Otherwise the load starts at the roots (parentref=0) with StartTreeLevelCount
                // levels. For a non-empty tree, the load starts at idnode=findNode with
                // NextTreeLevelCount + 1.
                if (treeView.Nodes.Count == 0)
                {
                    if ((Config.Instance.DB_TYPE != "PG") || param.fullRefresh)
                    {
                        sql = getViewTreeFullSQL(param) + rightPart;
                    }
                    else
                    {
                        sql = string.Format(TreeSql.ViewTreeLoadSql, "parentref=0", TreeSql.StartTreeLevelCount, rightPart, toAdd1, toAdd2);
                    }
                }
                else
                {
                    sql = string.Format(TreeSql.ViewTreeLoadSql, "idnode=" + param.findNode,
                                     TreeSql.NextTreeLevelCount + 1, rightPart, toAdd1, toAdd2);
                }

                #endregion
            } //new tree
             
            DataSet ds;

            // Speed-tree loads without filterNodes go through TreeData.GetDataSet, which also
            // receives sql and param. Every other load runs sql directly into the table
            // "v_View_Tree", which loadTreeFromPoint reads.
            if (MainVar.UseSpeedTree && string.IsNullOrEmpty(param.filterNodes))
            {
                ds = TreeData.GetDataSet(TreeControl.eTreeType.ARMTree, sql, param);
                if (ds == null)
                {
                    return; 
                }
            }
            else
            {
                ds = new DataSet();
                if (param.dm == null || !param.dm.ExecQry(ds, "v_View_Tree", sql))
                {
                    return; 
                }
            }

            DataSet dsParam = null;
            // Loads the whole t_nodeparam table ordered by idnode, only when NeedLoadParams is set
            // and dm exists. The result of ExecQry is not checked.
            if (param.NeedLoadParams && param.dm != null)
            {
                dsParam = new DataSet();
                param.dm.ExecQry(dsParam, "param", @"select * from t_nodeparam ORDER BY idnode");
            }

            // An exception while building stops the build, but the selection and pruning steps
            // below still run on whatever was built.
            try
            {
                TreeNode parentNode = null;
                int parentIndex = -1;
                // On a partial reload, the existing node is removed and its parent and index are
                // kept. The rows under that parent's id (0 at root level) are then rebuilt
                // starting at that index.
                if (param.findNode != "" && treeView.Nodes.Count > 0)
                {
                    TreeNode[] findedNode = treeView.Nodes.Find(param.findNode, true);
                    if (findedNode.Length != 0)
                    {
                        parentNode = findedNode[0].Parent;
                        parentIndex = findedNode[0].Index;
                        findedNode[0].Remove();
                    }
                }
                loadTreeFromPoint(treeView, ds, dsParam, parentNode, parentIndex, param);
            }
            catch
            {
            }

            // After a filtered full refresh, the first root node is used. Multi-select trees go
            // through MWTreeView.SelectNode; others set SelectedNode.
            if (param.fullRefresh && !string.IsNullOrEmpty(param.filterNodes) && treeView.Nodes.Count > 0)
            {
                if (param.doSelectNode)
                {
                    if (treeView.MultiSelect == TreeViewMultiSelect.Multi)
                    {
                        (treeView as MWTreeView).SelectNode((treeView as MWTreeView).Nodes[0], false);
                    }
                    else
                    {
                        treeView.SelectedNode = (treeView as MWTreeView).Nodes[0];
                    }
                }

                treeView.Nodes[0].EnsureVisible();
                treeView.Nodes[0].Expand();
            }
            else if (!string.IsNullOrEmpty(param.findNode))
            {
                var findedNode = treeView.Nodes.Find(param.findNode, true);
                if (findedNode.Length != 0)
                {
                    if (param.doSelectNode)
                    {
                        if (treeView.MultiSelect == TreeViewMultiSelect.Multi)
                        {
                            (treeView as MWTreeView).SelectNode(findedNode[0], false);
                        }
                        else
                        {
                            treeView.SelectedNode = findedNode[0];
                        }
                    }

                    findedNode[0].EnsureVisible();
                    findedNode[0].Expand();
                }
            }

            // Partial speed-tree loads skip pruning, so folder nodes whose children are not loaded
            // yet stay in the tree.
            if (param.fullRefresh || !MainVar.UseSpeedTree)
            {
                DeleteEmptyNodes(treeView);
            }
        }

        /// <summary>
        /// Depth-first build. It takes rows whose parentref equals the parent node's Name (0 for
        /// the roots), ordered by param.sort; any other sort value leaves the DataTable order. Only
        /// the top call uses parentIndex; children are always appended.
        /// </summary>
        private static void loadTreeFromPoint(TreeView ViewTree, DataSet ds, DataSet dsParam, TreeNode parentNode,
                                              int parentIndex, LoadTreeParams param)
        {
            int parentref = parentNode == null ? 0 : Convert.ToInt32(parentNode.Name);
            string order = string.Empty;
            switch (param.sort)
            {
                case (TreeSortOrder.Number):
                    order = "sortnum, objref, nodename";
                    break;
                case (TreeSortOrder.Alphabet):
                    order = "nodename, objref";
                    break;
            }

            var parentType = ((ViewTreeNode)parentNode)?.TypeDenom;
            IEnumerable<DataRow> rows = ds.Tables["v_View_Tree"].Select("parentref = " + parentref, order);

            // Where preserves the sorted order within each group. Under a CDDIR or CDDIRGROUP
            // parent, CDDIR and CDDIRGROUP rows come first. At the root they come last.
            if (parentType == "CDDIR" || parentType == "CDDIRGROUP")
                rows = rows.Where(r => nv(r)).Concat(rows.Where(r=>!nv(r)));
            else if (parentref == 0)
                rows = rows.Where(r => !nv(r)).Concat(rows.Where(r => nv(r)));

            foreach (var row in rows)

            {
                // With onlyUseManual, a CALCDATA row is skipped unless its USE_MANUAL value is
                // "1". That value is the first matching row of dsParam when dsParam is loaded,
                // otherwise the row's own UseManual column.
                if (param.onlyUseManual && row["TypeDenom"].ToString() == "CALCDATA")
                {
                    if (dsParam != null)
                    {
                        var paramRow = dsParam.Tables["param"].Select("paramdenom='USE_MANUAL' and idnode=" + row["idNode"]);
                        if (paramRow.Length == 0)
                            continue;
                        if (paramRow[0]["paramval"].ToString() != "1")
                            continue;
                    }
                    else
                    {
                        if (row["UseManual"].ToString() != "1")
                            continue;
                    }
                }

                // Skipped rows, and rows where addNode returns null, also drop their whole
                // subtree, because recursion only descends into nodes that were created.
                TreeNode newNode = addNode(ViewTree, row, parentNode, parentIndex, dsParam, param);
                if (newNode != null)
                {
                    loadTreeFromPoint(ViewTree, ds, dsParam, newNode, -1, param);
                }
            }
        }

        /// <summary>
        /// Builds one ViewTreeNode from a row, including its display text, image and parameters,
        /// and inserts it. MUDIR rows return null, so neither they nor their subtree are shown.
        /// </summary>
        private static TreeNode addNode(TreeView ViewTree, DataRow row, TreeNode parentNode, int parentIndex,
                                        DataSet dsParam, LoadTreeParams param)
        {
            string ficIdNode = row["idNode"].ToString();
            string typeDenom = row["TypeDenom"].ToString();
            if (typeDenom == "MUDIR")
                return null;

            string nodeName = row["NodeName"].ToString();
            string serial = row["Serial"].ToString();
            string serial2 = param.useBillingNum ? row["serial2"].ToString() : row["Serial"].ToString();
            string eicCode = row["eiccode"].ToString();
            string toadd1 = "";
            // Missing serial and EIC values become "-". A "-" serial later maps Serial to
            // long.MinValue.
            serial = string.IsNullOrEmpty(serial) ? "-" : serial;
            eicCode = string.IsNullOrEmpty(eicCode) ? "-" : eicCode;

            if (typeDenom == "FIDER" || typeDenom == "LINK")
            {
                if (!param.useBillingNum)
                {
                    // Example: useSerial and useEIC with serial 123 and EIC X turn the name "N"
                    // into "N(123, X)". With neither flag set, the name is unchanged.
                    toadd1 = param.useSerial && param.useEIC ? string.Format("({0}, {1})", serial, eicCode) :
                             param.useSerial ? string.Format("({0})", serial) :
                             param.useEIC ? string.Format("({0})", eicCode) : "";
                }
                else
                {
                    // useBillingNum is set in this branch, so serial2 is always shown, followed by
                    // the EIC code when useEIC is set.
                    toadd1 = (param.useSerial || param.useBillingNum)  && param.useEIC ? string.Format("({0}, {1})", serial2, eicCode) :
                             (param.useSerial || param.useBillingNum) ? string.Format("({0})", serial2) :
                             param.useEIC ? string.Format("({0})", eicCode) : "";
                }
            }

            if (typeDenom == "CALCDATA")
            {
                // CALCDATA nodes get " (EIC)" only when useEIC is set. Serials are never shown for
                // them.
                toadd1 = param.useEIC ? " (" + eicCode + ")" : "";
            }
            nodeName += toadd1;

            string TypeName = row["NameTypeSchet"].ToString();
            int intObjRef;
            // A non-numeric objRef leaves IdReal at 0. eType uses int.Parse, so an empty value
            // throws and the exception reaches LoadTree's catch.
            int.TryParse(row["objRef"].ToString(), out intObjRef);
            int EType = int.Parse(row["eType"].ToString());

            // Serial must parse as Int64 unless it is "-". A non-numeric serial throws and ends
            // the build the same way.
            var newNode = new ViewTreeNode
            {
                Name = ficIdNode,
                Text = nodeName,
                IdReal = intObjRef,
                TypeDenom = typeDenom,
                EType = EType,
                EicCode = eicCode,
                Serial = string.IsNullOrEmpty(serial) || serial == "-" ? long.MinValue : Convert.ToInt64(serial),
                ImageIndex = GetNumImage(typeDenom, TypeName, param.ilTree)
            };
            // Uses the same image when the node is selected, so its icon does not change on
            // selection.
            newNode.SelectedImageIndex = newNode.ImageIndex;

            // First collects the distinct paramdenom names for this node, then resolves one value
            // per name.
            if (dsParam != null)
            {
                List<object> tParams = new List<object>();
                DataRow[] dr = dsParam.Tables["param"].Select("idnode=" + newNode.Name);
                foreach (DataRow r in dr)
                {
                    if (!tParams.Contains(r["paramdenom"].ToString()))
                    {
                        tParams.Add(r["paramdenom"]);
                    }
                }

                // For each name, picks the row whose dateval is the latest one not after the
                // current time. Ties go to the later row because of >=. Example: dates 10:00,
                // 12:00 and tomorrow at 15:30:45 now give the 12:00 value. If no row qualifies,
                // the value is an empty string.
                foreach (object paramDenom in tParams)
                {
                    object realParam = null;

                    DateTime t = DateTime.MinValue;

                    DateTime tn = DateTime.Now;
                    // Drops the whole-seconds part of both times before they are compared.
                    // DateTime.Parse of dateval throws on text that does not parse as a date.
                    tn = tn.AddSeconds(-tn.Second);

                    dr = dsParam.Tables["param"].Select("idnode=" + newNode.Name + " and paramdenom='" + paramDenom + "'");
                    foreach (DataRow r in dr)
                    {
                        DateTime t_now = DateTime.Parse(r["dateval"].ToString());
                        t_now = t_now.AddSeconds(-t_now.Second);
                        if ((t_now >= t) && (t_now <= tn))
                        {
                            realParam = r["paramval"];
                            t = t_now;
                        }
                    }

                    if (realParam == null)
                    {
                        realParam = "";
                    }

                    // Names were deduplicated above, so each key is added to NodeParam once per
                    // node.
                    newNode.NodeParam.Add(paramDenom, realParam.ToString());
                }
            }

            if (parentNode != null)
            {
                // A node whose Name already exists among the parent's direct children is not
                // inserted again. Root-level inserts have no such check.
                if (parentNode.Nodes.Find(newNode.Name, false).Length == 0)
                {
                    if (parentIndex >= 0)
                    {
                        parentNode.Nodes.Insert(parentIndex, newNode);
                    }
                    else
                    {
                        parentNode.Nodes.Add(newNode);
                    }
                }
            }
            else
            {
                if (parentNode == null && parentIndex >= 0)
                {
                    ViewTree.Nodes.Insert(parentIndex, newNode);
                }
                else
                {
                    ViewTree.Nodes.Add(newNode);
                }
            }

            return newNode;
        }

        /// <summary>
        /// FIDER and LINK nodes with a type name use the image keyed by that name, falling back to
        /// "METER". All other nodes use the image keyed by TypeDenom, falling back to "EMPTY". If
        /// the fallback key is also missing, the result is -1.
        /// </summary>
        private static int GetNumImage(string TypeDenom, string NameTypeSchet, ImageList ilConfTree)
        {
            if (TypeDenom == "FIDER" || TypeDenom == "LINK")
            {
                if (NameTypeSchet != null && NameTypeSchet != string.Empty)
                {
                    var ImageIndex = ilConfTree.Images.IndexOfKey(NameTypeSchet);
                    if (ImageIndex == -1)
                    {
                        ImageIndex = ilConfTree.Images.IndexOfKey("METER");
                    }
                    return ImageIndex;
                }
            }
            var ImageIndex1 = ilConfTree.Images.IndexOfKey(TypeDenom);
            if (ImageIndex1 == -1)
            {
                ImageIndex1 = ilConfTree.Images.IndexOfKey("EMPTY");
            }
            return ImageIndex1;
        }

        /// <summary>
        /// Post-order prune: children are cleaned first, then a node with no children left is
        /// removed unless it is FIDER, CALCDATA or LINK. i-- compensates for the shift after
        /// removal. Example: folder A holding only an empty folder B loses B, then A itself.
        /// </summary>
        private static void DeleteEmptyNodes(TreeView ConfTree)
        {
            for (int i = 0; i < ConfTree.Nodes.Count; i++)
            {
                var Node = (ViewTreeNode)ConfTree.Nodes[i];
                DeleteEmptyNode(Node);
                if ((Node.Nodes.Count == 0) && (Node.TypeDenom != "FIDER") && (Node.TypeDenom != "CALCDATA") && (Node.TypeDenom != "LINK"))
                {
                    Node.Remove();
                    i--;
                }

            }
        }        

        /// <summary>
        /// Applies the same rule one level down, recursively. Removing a child shifts the rest
        /// left, hence i--.
        /// </summary>
        private static void DeleteEmptyNode(ViewTreeNode Node)
        {
            for (int i = 0; i < Node.Nodes.Count; i++)
            {
                var node1 = (ViewTreeNode)Node.Nodes[i];
                DeleteEmptyNode(node1);
                if ((node1.Nodes.Count == 0) && (node1.TypeDenom != "FIDER") && (node1.TypeDenom != "CALCDATA") && (node1.TypeDenom != "LINK"))
                {
                    node1.Remove();
                    i--;
                }
            }
        }

        internal static bool nv(DataRow r)
        {
            string typedenom = r["typedenom"].ToString();
            return (new[] { "CDDIR", "CDDIRGROUP" }).Contains(typedenom);
        }
    }
}
