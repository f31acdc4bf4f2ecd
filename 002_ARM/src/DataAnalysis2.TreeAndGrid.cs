/*
 * Loads the selection tree, turns the tree selection into feeder ids or tree objects, and builds
 * the data grid's columns and rows for the chosen period. LoadTree fills one of two trees
 * depending on the selected tree tab. GetFiders, GetSelectedFiders and GetSelectedPortFiders
 * reduce the selection to a comma-separated id list, while GetObjects, GetSelectedObjects and
 * GetParentObject collect nodes whose TypeDenom equals the value chosen in nodeTypeSelect.
 * PrepareGrid calls getListSource before it reads selSource, fills the fixed columns from these
 * results, and then appends one column per day or month. RefreshData hands off to the refresh
 * routine of the active data tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using MWControls;

namespace ARM
{
    #region Data.7.0 Класс анализ данных

    /// <summary>
    /// Класс анализ данных
    /// </summary>
    public partial class DataAnalysis2 : Form
    {
        /// <summary>
        /// Загрузка дерева
        /// </summary>
        private void LoadTree()
        {
            // Tab index 0 loads the feeder tree with an optional filter; any other index loads the
            // port tree without one.
            if (this.TCTree.SelectedIndex == 0)
            {
                string activeFiders = string.Empty;
                // The filter takes each feeder whose FIDER node sits under a PORT node of an
                // active port, plus every feeder with idtypefider = -2. DISTINCT applies only to
                // the first SELECT, so UNION ALL can repeat ids.
                if (chbOnlyActive.Checked)
                {
                    string sql = @"
SELECT DISTINCT objref FROM t_reqtree
WHERE typenode = 'FIDER' AND parentref IN
	(SELECT idnode FROM t_reqtree WHERE typenode = 'PORT' AND objref IN (SELECT idports FROM t_ports WHERE active = 1))
UNION ALL
SELECT idfiders FROM t_fiders WHERE idtypefider = -2";
                    activeFiders = dm.GetStrObjectList(sql);
                }

                // The list is set before LoadTree so the tree reads the current value. When the
                // checkbox is off, it is reset to empty rather than keeping an earlier list.
                TreeFiders.Param.sqlFiders = activeFiders;
                TreeFiders.LoadTree(string.Empty, false, null);

            }
            else
            {
                TreePorts.LoadTree(string.Empty, false, null);
            }
        }

        /// <summary>
        /// Возвращает родительский объект
        /// </summary>
        /// <param name="node">
        /// Точка учета
        /// </param>
        /// <returns>
        /// Объект, дерева
        /// </returns>
        private ViewTreeNode GetParentObject(ViewTreeNode node)
        {
            // Recursively climbs the ancestors and returns the nearest one whose TypeDenom matches
            // nodeTypeSelect. It returns null at the root. The starting node itself is never
            // tested.
            return node.Parent == null ? null : ((ViewTreeNode) node.Parent).TypeDenom == nodeTypeSelect.SelectedValue ? (ViewTreeNode) node.Parent : GetParentObject((ViewTreeNode) node.Parent);
        }

        /// <summary>
        /// Возвращает объекты
        /// </summary>
        /// <returns>
        /// Коллекция узлов дерева
        /// </returns>
        private List<ViewTreeNode> GetObjects()
        {
            List<ViewTreeNode> objects = new List<ViewTreeNode>();

            // With no focused node in the feeder tree, the result is an empty list.
            if (TreeFiders.SelNode == null) 
                return objects;

            // Each selected node adds either itself or its nearest matching descendants.
            foreach (MWTreeNodeWrapper md in TreeFiders.SelNodes.Values)
            {
                ViewTreeNode node = (ViewTreeNode) md.Node;
                objects.AddRange(GetSelectedObjects(node));
            }

            // The ancestor fallback runs only when no selected node produced a match. For example,
            // if a feeder node is selected while the type is an object type, its matching ancestor
            // is used instead.
            if (objects.Count != 0) 
                return objects;

            ViewTreeNode node1 = GetParentObject((ViewTreeNode) TreeFiders.SelNode);
            if (node1 != null)
                objects.Add(node1);

            return objects;
        }

        private void RefreshData()
        {
            // Autoread and LastAutoread share one refresh routine. A tab value with no case does
            // nothing.
            switch (this.GetTabIndex)
            {
                case TabType.Gr:
                    RefreshGr();
                    break;
                case TabType.Gr30:
                    RefreshGr30();
                    break;
                case TabType.Autoread:
                case TabType.LastAutoread:
                    RefreshAutoread();
                    break;
                case TabType.Event:
                    RefreshEvent();
                    break;
            }
        }

        /// <summary>
        /// Возвращает объекты по выбранным точкам учета в дереве
        /// </summary>
        /// <param name="node">
        /// Точка учета
        /// </param>
        /// <returns>
        /// Коллекция узлов дерева
        /// </returns>
        private List<ViewTreeNode> GetSelectedObjects(ViewTreeNode node)
        {

            List<ViewTreeNode> objects = new List<ViewTreeNode>();
            // The search stops at the first match on each branch, so descendants of a matching
            // node are never added twice. A non-matching leaf adds nothing.
            if (node.TypeDenom == nodeTypeSelect.SelectedValue)
                objects.Add(node);
            else
                foreach (ViewTreeNode t in node.Nodes)
                    objects.AddRange(GetSelectedObjects(t));

            return objects;
        }

        /// <summary>
        /// Возвращает список фидеров для выборки
        /// </summary>
        /// <returns>
        /// Строка с кодами фидеров через запятую
        /// </returns>
        private string GetFiders()
        {
            // A non-empty listFiders overrides the tree selection entirely.
            if (this.listFiders != "")
                return this.listFiders;
            return this.TCTree.SelectedIndex == 0 ? GetSelectedFiders() : this.GetSelectedPortFiders();
        }

        /// <summary>
        /// Возвращает выбранные фидера
        /// </summary>
        /// <returns>
        /// Строка с кодами точек через запятую
        /// </returns>
        public string GetSelectedFiders()
        {
            // "-1" stands in when nothing is selected, so callers always get a non-empty list to
            // place inside IN (...).
            if (this.TreeFiders.SelNodes == null)
                return "-1";

            string fiders = "";

            ArrayList selNodes = new ArrayList();

            foreach (MWTreeNodeWrapper md in this.TreeFiders.SelNodes.Values)
            {
                // Empty results are skipped so the joined list contains no empty items between
                // commas.
                string tmp = LoadViewTree.GetSelectedFiders((ViewTreeNode)md.Node);
                if (tmp != "")
                    selNodes.Add(tmp);
            }

            // Each piece is prefixed with a comma and the leading one is then cut off. For
            // example, pieces "5" and "7,8" give ",5,7,8", which becomes "5,7,8".
            for (int i = 0; i < selNodes.Count; i++)
                fiders = fiders + "," + selNodes[i];
            
            return fiders == "" ? "-1" : fiders.Substring(1, fiders.Length - 1);
        }

        private string GetSelectedPortFiders()
        {
            // The result starts as "-1" and ids are appended after commas, giving lists such as
            // "-1,12,15". With no selection, the result is just "-1".
            string fiders = "-1";
            if (this.TreePorts.SelectedNode == null)
                return fiders;
            ReqTreeNode node = (ReqTreeNode)TreePorts.SelectedNode;
            // A FIDER node in mode 1 or 2 returns only its own IdReal, without the leading -1. A
            // FIDER node in any mode other than 1, 2, 3 or 5 falls through to the port-based query
            // below.
            if (node.TypeNode == "FIDER" && (node.Mode == 1 || node.Mode == 2))
            {
                int idReal = node.IdReal;
                return idReal.ToString();
            }
            DataSet d = new DataSet();
            // A FIDER node in mode 3 or 5 yields the slave feeders linked to it as master. GROUP
            // BY removes repeated slaves.
            if (node.TypeNode == "FIDER" && (node.Mode == 3 || node.Mode == 5))
            {
                this.dm.ExecQry(d, "fiders", "select l.idSlave from t_FiderLink l where l.idMaster={0} group by idSlave", node.IdReal);
                foreach (DataRow dataRow in d.Tables["fiders"].Rows)
                    fiders = fiders + "," + dataRow["idSlave"]?.ToString();
                return fiders;
            }
            // A USPD node yields the feeders listed in that USPD's composition.
            if (node.TypeNode == "USPD")
            {
                this.dm.ExecQry(d, "fiders", "select idFiders from t_sostavuspd u where iduspd={0} group by idFiders", node.IdReal);
                foreach (DataRow dataRow in d.Tables["fiders"].Rows)
                    fiders = fiders + "," + dataRow["idFiders"]?.ToString();
                return fiders;
            }
            // For any other node, the ports beneath it drive the query. When there are no ports,
            // the result stays "-1".
            string portsListStr = LoadReqTree.GetPortsListStr(node);
            if (portsListStr == "")
                return fiders;
            // Unions three sources for the ports: feeders on them whose meter type has SchetMode 1
            // or 2, feeders of USPDs attached to them, and slaves of master feeders on them with
            // SchetMode 3 or 5. The outer GROUP BY deduplicates the ids, and the first SELECT
            // names the column idFiders, which is read below.
            this.dm.ExecQry(d, "fiders", "select * from ( select p.idFiders from t_PortDescr p, t_Schet s, sp_TypeSchet t where p.idPorts in ({0}) and s.idFiders=p.idFiders and s.idTypeSchet=t.idtypeSchet and t.SchetMode in (1,2) union all select idFiders from t_sostavuspd u where iduspd in (select idUspd from t_SystemUSPD where idPorts in ({0})) union all select l.idSlave from t_FiderLink l where l.idMaster in (select p.idFiders from t_Schet s, sp_typeSchet sp, t_portDescr p where s.idTypeSchet=sp.idTypeSchet and sp.SchetMode in (3,5) and s.idFiders=p.idFiders and p.idPorts in ({0})) ) t group by idFiders", portsListStr);
            foreach (DataRow dataRow in d.Tables["fiders"].Rows)
                fiders = fiders + "," + dataRow["idFiders"]?.ToString();
            return fiders;
        }

        /// <summary>
        /// Получение пути в дереве
        /// </summary>
        /// <param name="node"> Элемент дерева </param>
        /// <returns> Полный путь </returns>

        private string GetNodePath(ViewTreeNode node)
        {
            // Builds the path from the root down by recursion. For example, root "A", child "B"
            // and node "C" give "A\B\C".
            return node.Parent == null ? node.Text : string.Format("{0}\\{1}", GetNodePath((ViewTreeNode)node.Parent), node.Text);
        }

        /// <summary>
        /// Количество месяцев в периоде (включительно)
        /// </summary>
        /// <param name="startDate"> Начало периода </param>
        /// <param name="endDate"> Конец периода </param>
        /// <returns> Количество месяцев </returns>
        public int MonthDiff(DateTime startDate, DateTime endDate)
        {
            // Counts months as Year*12+Month and ignores the day. January to March of the same
            // year gives 3-1+1 = 3. December to January of the next year gives
            // (1+12(y+1))-(12+12y)+1 = 2.
            return endDate.Month + endDate.Year * 12 - (startDate.Month + startDate.Year * 12) + 1;
        }

        /// <summary>
        /// Подготовка грида с данными (заголовки, структура)
        /// </summary>
        /// <param name="grd"> Грид для заполнения </param>
        private void PrepareGrid(KryptonDataGridView grd)
        {
            var set = new DataSet();
            bool isFirstCol = true;

            grd.Rows.Clear();
            grd.Columns.Clear();
            int kolDay;
            // kolDay is the number of period columns: inclusive days in daily mode, or inclusive
            // months in monthly mode. A start and end on the same day give 1. The count is kept in
            // kolColumns.
            if (!Config.Instance.DataAnalysis2Monthly)
            {
                kolDay = (EdDtEnd.Value.Date - EdDtStart.Value.Date).Days + 1;
            }
            else
                kolDay = MonthDiff(EdDtStart.Value.Date, EdDtEnd.Value.Date);
            kolColumns = kolDay;

            System.Drawing.Rectangle screenBounds = Screen.AllScreens[0].Bounds;
            int width = screenBounds.Width;

            // The width of the first screen, less 220 and the left panel, is shared evenly among
            // the period columns. The result is then capped at colWidth and raised to at least 5.
            // For example, a screen of 1920 with a 300 panel and 31 days gives 1400/31 = 45.
            int column = (width - 220 - sc.Panel1.Width) / kolDay;
            if (column > colWidth)
            {
                column = colWidth;
            }
            if (column < 5)
            {
                column = 5;
            }

            // Cell borders are drawn only when the grid option is on and columns reached their
            // full colWidth.
            if (Config.Instance.DataAnalysis2CbGridChecked && column == colWidth)
                grd.StateCommon.DataCell.Border.DrawBorders = PaletteDrawBorders.Inherit;
            else
                grd.StateCommon.DataCell.Border.DrawBorders = PaletteDrawBorders.None;

            getListSource();

            if (nodeTypeSelect.SelectedValue == "FIDER")
            {
                string fiders = GetFiders();
                var s = new StringBuilder();
                string sql = string.Empty;
                s.Clear();
                // One SELECT is built per selected data source, skipping -1, and the SELECTs are
                // joined with UNION ALL. Each row carries its source id in drds, so a feeder
                // appears once per source.
                foreach (var ids in this.selSource)
                {
                    if (ids != -1)
                    {
                        if (s.Length != 0)
                            s.AppendLine(" union all ");
                        sql =
                                $@"
                        SELECT f.idfiders, idtypefider, 
                         {MainVar.FuncPrefix}fgetnamenodetype(f.idfiders, 'DISTRICT') as Res,
                         {MainVar.FuncPrefix}fgetnamenodetype(f.idfiders, 'TYPEST') as objectGroup,
                         {MainVar.FuncPrefix}fgetnamenodetype(f.idfiders, 'OBJECT') as object,
                         {MainVar.FuncPrefix}fgetnamenodetype(f.idfiders, 'SHINA') as shina,
                         {MainVar.FuncPrefix}fgetfiderpath(f.idfiders, 0) as objectpath, 
                          f.namefider, f.idobjects, f.etype, c.idnode as idnodefider, s.idSchet, c.typedenom, f.eiccode, ' ' as nametypeschet,' ' as namedr, {ids} as drds
                         FROM t_fiders f, t_schet s, t_conftree c
                         WHERE f.idfiders = s.idfiders AND s.dt_end is null AND idtypefider <> 0 AND idtypecalc <> 0
                         	AND (c.typedenom = 'FIDER' OR c.typedenom = 'CALCDATA') AND c.objref = f.idfiders AND f.idfiders in ({fiders})
                         ";
                        s.AppendLine(sql);
                    }
                }
            
                // If the query fails, the method returns with the grid's columns already cleared.
                if (!this.dm.ExecQry(set, "data", s.ToString()))
                    return;



                // A single CALCDATA row hides the four hierarchy columns and shows the full object
                // path instead.
                if (set.Tables["data"].Select("typedenom = 'CALCDATA'").FirstOrDefault() != null)
                    isFirstCol = false;

                // Rows.Add fills cells by position, so this column order must match the value
                // order below. For example, idnodefider lands in the idobject column. The last
                // four columns receive no value here.
                grd.Columns.Add("idfiders", string.Empty);
                grd.Columns["idfiders"].Visible = false;

                grd.Columns.Add("Res", "РЭС");
                grd.Columns["Res"].Width = 50;
                grd.Columns["Res"].Visible = isFirstCol;

                grd.Columns.Add("objectGroup", "Группа объектов");
                grd.Columns["objectGroup"].Width = 30;
                grd.Columns["objectGroup"].Visible = isFirstCol;

                grd.Columns.Add("object", CommonResource.cObject);
                grd.Columns["object"].Width = 50;
                grd.Columns["object"].Visible = isFirstCol;
                
                grd.Columns.Add("shina", CommonResource.lblShina);
                grd.Columns["shina"].Width = 50;
                grd.Columns["shina"].Visible = isFirstCol;

                grd.Columns.Add("objectpath", CommonResource.cObjPath);
                grd.Columns["objectpath"].Width = 200;
                grd.Columns["objectpath"].Visible = !isFirstCol;

                grd.Columns.Add("nameobject", CommonResource.cPoint);
                grd.Columns["nameobject"].Width = 200;

                grd.Columns.Add("namedr", CommonResource.txtDataSource);
                grd.Columns["namedr"].Width = 100;
                grd.Columns["namedr"].Visible = useDataSources && cbListS.Visible ? true : false;

                grd.Columns.Add("etype", string.Empty);
                grd.Columns["etype"].Visible = false;

                grd.Columns.Add("idobject", string.Empty);
                grd.Columns["idobject"].Visible = false;

                grd.Columns.Add("idschet", string.Empty);
                grd.Columns["idschet"].Visible = false;

                grd.Columns.Add("idtypefider", string.Empty);
                grd.Columns["idtypefider"].Visible = false;

                grd.Columns.Add("nametypeschet", CommonResource.lblMeterType);
                grd.Columns["nametypeschet"].Visible = true;

                grd.Columns.Add("EICcode", CommonResource.lEICCode);
                grd.Columns["EICcode"].Visible = false;

                grd.Columns.Add("drds", CommonResource.txtDataSource);
                grd.Columns["drds"].Visible = false;

                grd.Columns.Add("serial", CommonResource.lblSerial);
                grd.Columns["serial"].Visible = true;

                grd.Columns.Add("nameports", CommonResource.lblPointName);
                grd.Columns["nameports"].Visible = false;

                grd.Columns.Add("idports", CommonResource.cKodPoint);
                grd.Columns["idports"].Visible = false;

                grd.Columns.Add("isactive", string.Empty);
                grd.Columns["isactive"].Visible = false;

                foreach (DataRow row in set.Tables["data"].Rows)
                    grd.Rows.Add(
                            row["idfiders"],
                            row["Res"],
                            row["objectGroup"],
                            row["object"],
                            row["shina"],
                            row["objectpath"],
                            row["namefider"],
                            row["namedr"],
                            row["etype"],
                            row["idnodefider"],
                            row["idSchet"],
                            row["idtypefider"],
                            row["nametypeschet"],
                            row["eiccode"],
                            row["drds"] 
                            );

                FillColumns(grd);
            }
            else
            {
                // For the non-FIDER types, a row is added per matching tree object and per
                // selected source. Each row holds the object's feeder list, its parent path, its
                // name, an empty source name and the source id.
                grd.Columns.Add("idfiders", string.Empty);
                grd.Columns["idfiders"].Visible = false;

                grd.Columns.Add("objectpath", CommonResource.cObjPath);
                grd.Columns["objectpath"].Width = 200;

                grd.Columns.Add("nameobject", CommonResource.cObject);
                grd.Columns["nameobject"].Width = 200;

                grd.Columns.Add("namedr", CommonResource.txtDataSource);
                grd.Columns["namedr"].Width = 100;
                grd.Columns["namedr"].Visible = useDataSources && cbListS.Visible ? true : false;

                grd.Columns.Add("drds", CommonResource.txtDataSource);
                grd.Columns["drds"].Visible = false;

                foreach (var node in GetObjects())
                {
                    foreach (var ids in selSource)
                    {
                        if (ids != -1)
                        {
                            grd.Rows.Add(
                                 LoadViewTree.GetSelectedFiders(node),
                                 node.Parent == null ? string.Empty: GetNodePath((ViewTreeNode)node.Parent),
                                 node.Text,
                                 "",
                                 ids
                            );
                        }
                    }
                }
            }
            
            // haveScript is added after the fixed columns, so the period columns always follow it.
            grd.Columns.Add("haveScript", string.Empty);
            grd.Columns["haveScript"].Visible = false;
            if (GetTabIndex != TabType.LastAutoread)
            {
                // In monthly mode, each step moves one month from the start date. The step is
                // compared using the first day of its month, so the end date's month is included
                // even when the start day is later. For example, a start on the 20th of January
                // and an end on the 5th of March give January, February and March, which matches
                // MonthDiff. AddMonths clamps the day in short months.
                for (DateTime tmpD = EdDtStart.Value.Date; (Config.Instance.DataAnalysis2Monthly ? new DateTime(tmpD.Year, tmpD.Month, 1) : tmpD) <= EdDtEnd.Value.Date; tmpD = Config.Instance.DataAnalysis2Monthly ? tmpD.AddMonths(1) : tmpD.AddDays(1))
                {
                    // The header shows a short date, while Name and the tooltip hold the full day.
                    // In monthly mode, the full day keeps the start's day of month.
                    var text = Config.Instance.DataAnalysis2Monthly ? tmpD.ToString(@"MM.\'yy") : tmpD.Date.ToString("dd.MM");
                    var name = tmpD.Date.ToString("dd.MM.yyyy");
                    
                    var col = new TextAndImageColumn
                    {
                        HeaderText = text,
                        Name = name,
                        FillWeight = 1,
                        Width = column,
                        ToolTipText = name
                    };
                    grd.Columns.Add(col);
                }

                // Sorting is turned off for every column, the fixed ones included.
                foreach (DataGridViewColumn col in grd.Columns)
                    col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            else
            {
                // The last-autoread tab gets a single "last" column instead of the date range.
                var col = new TextAndImageColumn
                {
                    FillWeight = 1,
                    Width = 200,
                    HeaderText = CommonResource.dtAutoreadLast,
                    Name = "last"
                };
                grd.Columns.Add(col);
            }
        }
        #endregion
    }
}
