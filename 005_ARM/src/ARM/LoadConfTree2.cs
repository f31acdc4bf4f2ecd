/*
 * Builds the configuration tree of ConfTreeNode objects from v_Conf_Tree rows. LoadTree decides
 * whether to clear the tree or only reload the subtree of findNode, and composes a filter suffix
 * (rightPart) for a TreeSql template. After fetching the rows, it removes the old node and
 * rebuilds its rows in place through the recursive loadTreeFromPoint and addNode. addNode filters
 * rows by type, deletion flag and SchetMode, and sets read-only state from the row and its parents
 * when UseReadonly is on. The requested node is then selected and expanded.
 */
namespace ARM
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using MWControls;

    public static class LoadConfTree2
    {
        /// <summary>
        /// When false, every node gets ReadOnly false and the rdonly column is not read.
        /// </summary>
        public static bool UseReadonly;
        /// <summary>
        /// Reset to 0 before each build and incremented for each node addNode returns.
        /// </summary>
        private static int cnt;

        public static void LoadTree(LoadTreeParams param)
        {
            var treeView = param.treeView;

            // The tree is kept only on PG with a real findNode (not "", "0" or "-1") and without
            // fullRefresh. In every other case it is cleared and rebuilt.
            if ((Config.Instance.DB_TYPE != "PG") || ((param.findNode == "" || param.findNode == "0") ||
                                                      param.fullRefresh) || param.findNode == "-1")
            {
                treeView.Nodes.Clear();
                treeView.ImageList = param.ilTree;
            }

            // User access is refreshed on partial reloads and always on non-PG databases, before
            // UzelList is read below.
            if ((treeView.Nodes.Count != 0) || (Config.Instance.DB_TYPE != "PG"))
            {
                MainVar.UserInfo.LoadUserAccessFull();
            }

            string rightPart = string.Empty;

            if (param.fullRefresh && !string.IsNullOrEmpty(param.filterNodes))
            {
                // A filtered full refresh limits rows to nodetree2 of filterNodes instead of the
                // user's access list.
                rightPart += string.Format(" AND t.idNode in (select nodetree2('{0}',0)) {1}", param.filterNodes,
                                           rightPart);
            }
            else if (!string.IsNullOrEmpty(MainVar.UserInfo.UzelList) && !MainVar.UserInfo.UzelList.FindInList("0"))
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

            // These filters go into the SQL only when speed tree is off. With speed tree on,
            // addNode still drops LINK, METER and calc data rows, but eType is not applied.
            if (!MainVar.UseSpeedTree)
            {
                if (!param.useLink)
                {
                    rightPart += " AND t.typedenom != 'LINK'";
                }

                if (!param.showMeters)
                {
                    rightPart += " AND t.typedenom != 'METER'";
                }

                if (!param.useCalcData)
                {
                    rightPart += " AND t.typedenom != 'CDDIR' AND t.typedenom != 'CDDIRGROUP' AND t.typedenom != 'CALCDATA'";
                }

                if (param.eType != 0)
                {
                    rightPart += " AND t.eType in (0," + param.eType + ")";
                }
            } //old tree

            string sql;
            // For an empty tree, the full query is used on non-PG databases or fullRefresh; PG
            // with speed tree loads StartTreeLevelCount levels from the roots. A partial reload on
            // PG with speed tree starts at findNode ordered by level and sortnum; otherwise it
            // uses ConfTreeLoadNodeOld.
            if (treeView.Nodes.Count == 0)
            {
                if ((Config.Instance.DB_TYPE != "PG") || param.fullRefresh)
                {
                    sql = string.Format(TreeSql.ConfTreeFullSql, rightPart);
                }
                else if (MainVar.UseSpeedTree)
                {
                    sql = string.Format(TreeSql.ConfTreeLoadSql,
                                     "parentref=0",
                                     TreeSql.StartTreeLevelCount,
                                     rightPart,
                                     param.useBillingNum ? @"COALESCE(sp.val,'') as serial2," : "",
                                     param.useBillingNum
                                         ? @"LEFT JOIN t_schetparam sp on sp.idschet = ser.idschet and sp.paramname = 'BILLING_SERIAL'"
                                         : ""
                        );
                }

                else
                {
                    sql = string.Format(TreeSql.ConfTreeFullSql, rightPart);
                }
            }
            else
            {
                if (MainVar.UseSpeedTree && Config.Instance.DB_TYPE == "PG")
                {
                    sql = string.Format(TreeSql.ConfTreeLoadSql,
                                     "idnode=" + param.findNode,
                                     TreeSql.NextTreeLevelCount + 1,
                                     rightPart + " order by level,sortnum",
                                     param.useBillingNum ? @"COALESCE(sp.val,'') as serial2," : "",
                                     param.useBillingNum
                                         ? @"LEFT JOIN t_schetparam sp on sp.idschet = ser.idschet and sp.paramname = 'BILLING_SERIAL'"
                                         : ""
                        );
                }
                else
                {
                    sql = string.Format(TreeSql.ConfTreeLoadNodeOld,
                        param.findNode, rightPart);
                }
            }

            DataSet ds;

            // Either source fills the table "v_Conf_Tree", which loadTreeFromPoint selects from. A
            // failed fetch returns with the tree possibly already cleared.
            if (MainVar.UseSpeedTree && string.IsNullOrEmpty(param.filterNodes))
            {
                ds = TreeData.GetDataSet(TreeControl.eTreeType.ConfTree, sql, param);
                if (ds == null)
                {
                    return;
                }
            }
            else
            {
                ds = new DataSet();
                if (param.dm == null || !param.dm.ExecQry(ds, "v_Conf_Tree", sql))
                {
                    return;
                }
            }

            try
            {
                // On a partial reload, the old node is removed and its parent and index are kept,
                // so its rebuilt rows are inserted at the same place.
                TreeNode parentNode = null;
                int parentIndex = -1;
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

                cnt = 0;
                loadTreeFromPoint(treeView, ds, parentNode, parentIndex, param);
            }
            catch
            {
            }
            // Selection here always sets SelectedNode, without a multi-select branch.
            if (param.fullRefresh && !string.IsNullOrEmpty(param.filterNodes) && treeView.Nodes.Count > 0)
            {
                if (param.doSelectNode)
                {
                    treeView.SelectedNode = treeView.Nodes[0];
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
                        treeView.SelectedNode = findedNode[0];
                    }

                    findedNode[0].EnsureVisible();
                    findedNode[0].Expand();
                }
            }
        }

        /// <summary>
        /// Depth-first build over rows whose parentref equals the parent's Name (0 for roots). A
        /// null from addNode skips that row's whole subtree.
        /// </summary>
        private static void loadTreeFromPoint(TreeView confTree, DataSet ds, TreeNode parentNode, int parentIndex,
                                              LoadTreeParams param)
        {
            int parentref = parentNode == null ? 0 : int.Parse(parentNode.Name);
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
            DataRow[] rows = ds.Tables["v_Conf_Tree"].Select("parentref=" + parentref, order);
            for (int i = 0; i < rows.Length; i++)
            {
                TreeNode newNode = addNode(confTree, rows[i], parentNode, parentIndex, param);
                if (newNode != null)
                {
                    loadTreeFromPoint(confTree, ds, newNode, -1, param);
                }
            }
        }

        private static TreeNode addNode(TreeView ConfTree, DataRow row, TreeNode parentNode, int parentIndex,
                                        LoadTreeParams param)
        {
            // Columns are read by position (0 idnode, 1 typedenom, 2 name, 3 objref, 6 eType, 8
            // type name), so every query used here must keep that column order.
            string typeDenom = row[1].ToString();
            if (!param.useCalcData)
            {
                // When calc data is off, TARIFF rows are also dropped, along with CALCDATA, CDDIR
                // and CDDIRGROUP.
                if (typeDenom == "CALCDATA" || typeDenom == "TARIFF" || typeDenom == "CDDIR" || typeDenom == "CDDIRGROUP")
                {
                    return null;
                }
            }

            if (!param.showMeters && typeDenom == "METER")
            {
                return null;
            }

            if (!param.useLink && typeDenom == "LINK")
            {
                return null;
            }

            var isDel = false;
            if (typeDenom == "METER")
            {
                isDel = row["Del"].ToString() == "1";
                // Meters whose Del column is "1" are dropped unless useDel is set. Kept ones get a
                // shifted image in GetNumImage.
                if (!param.useDel & isDel)
                {
                    return null;
                }

                // schetMode is a comma list matched exactly, without trimming. Example: "1,3"
                // keeps meters with SchetMode 1 or 3 and drops 2. An empty value or "0" disables
                // the filter.
                if (!string.IsNullOrEmpty(param.schetMode) && param.schetMode != "0")
                {
                    string sm = row["SchetMode"].ToString();
                    string[] sms = param.schetMode.Split(',');
                    var find = false;
                    foreach (string smm in sms)
                    {
                        find = smm == sm;
                        if (find)
                        {
                            break;
                        }
                    }

                    if (!find)
                    {
                        return null;
                    }
                }
            }

            string idnode = row[0].ToString();
            string nodeName = row[2].ToString();
            int.TryParse(row[3].ToString(), out var intObjRef);
            int EType = int.Parse(row[6].ToString());
            int IDType = int.Parse(row["idType"].ToString());
            string typeName = row[8].ToString();
            var readOnly = false;
            if (UseReadonly)
            {
                // && binds tighter than ||. A node is read-only if its row says so, if its parent
                // is ReadOnly, or if GetParentsRdOnly reports it for the parent, so read-only
                // passes down to every descendant.
                readOnly = row["rdonly"].ToString() == "1" || parentNode != null && ((ConfTreeNode)parentNode).ReadOnly
                           || ((ConfTreeNode)parentNode != null && ((ConfTreeNode)parentNode).GetParentsRdOnly(parentNode));
            }
            int imageIndex = GetNumImage(typeDenom, row["NameTypeSchet"].ToString(), isDel, param.ilTree);
            var newNode = new ConfTreeNode
            {
                Name = idnode,
                Text = nodeName,
                IdReal = intObjRef,
                TypeDenom = typeDenom,
                TypeName = typeName,
                IDType = IDType,
                IsDel = isDel,
                EType = EType,
                ReadOnly = readOnly,
                ImageIndex = imageIndex,
                SelectedImageIndex = imageIndex,
                ContextMenuStrip = param.pMenu
            };
            // A Name already among the parent's direct children is not inserted again. Root
            // inserts honour parentIndex only when it is 0 or more.
            if (parentNode != null)
            {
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
            else if (parentNode == null && parentIndex >= 0)
            {
                ConfTree.Nodes.Insert(parentIndex, newNode);
            }
            else
            {
                ConfTree.Nodes.Add(newNode);
            }

            cnt++;
            return newNode;
        }

        /// <summary>
        /// Meters use the image keyed by their type name, falling back to "METER". A deleted meter
        /// takes the next image, so each meter image must be followed by its deleted variant in the
        /// ImageList. Other types use their TypeDenom key or "EMPTY".
        /// </summary>
        private static int GetNumImage(string TypeDenom, string NameTypeSchet, bool isDel, ImageList ilConfTree)
        {
            int ImageIndex;
            if (TypeDenom == "METER")
            {
                ImageIndex = ilConfTree.Images.IndexOfKey(NameTypeSchet);
                if (ImageIndex == -1)
                {
                    ImageIndex = ilConfTree.Images.IndexOfKey("METER");
                }

                if (isDel)
                {
                    ImageIndex++;
                }

                return ImageIndex;
            }
            ImageIndex = ilConfTree.Images.IndexOfKey(TypeDenom);
            if (ImageIndex == -1)
            {
                ImageIndex = ilConfTree.Images.IndexOfKey("EMPTY");
            }

            return ImageIndex;
        }
    }
}
