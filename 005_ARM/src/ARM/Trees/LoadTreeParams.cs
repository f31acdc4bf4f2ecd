using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using MWControls;

namespace ARM
{
    /// <summary>What a tree loader (LoadConfTree2, LoadArmTree2, LoadSelectFidersTree2) loads, and into which tree.</summary>
    public class LoadTreeParams
    {
        public MWTreeView treeView;
        public DM dm;
        public ImageList ilTree;
        public ContextMenuStrip pMenu;
        /// <summary>Node to reload with its subtree (its id), or "" / "0" / "-1" for the whole tree.</summary>
        public string findNode = "";
        public bool fullRefresh;
        public bool doSelectNode = true;
        /// <summary>Nodes the tree is restricted to (ids, comma separated), with their paths and subtrees.</summary>
        public string filterNodes = "";
        /// <summary>Resource type of the meters shown (t_conftree.etype); 0 shows all.</summary>
        public int eType;
        public TreeSortOrder sort = TreeSortOrder.Number;
        public bool sortChanged;
        public bool showMeters = true;
        public bool showFiders = true;
        public bool useCalcData = true;
        public bool useLink = true;
        public bool useDel = true;
        public bool delEmpty;
        public bool useSerial;
        public bool useEIC;
        public bool useBillingNum;
        public bool onlyUseManual;
        public bool useUnbalanceOnly;
        public bool multiSelect;
        public bool NeedLoadParams;
        /// <summary>Meter modes shown (t_schet.schetmode, comma separated); "" or "0" shows all.</summary>
        public string schetMode = "";
        /// <summary>The only feeders shown (a list of ids or a select of them).</summary>
        public string sqlFiders = "";
        /// <summary>Feeders left out of a selection tree (ids, comma separated).</summary>
        public string fidersToIgnore = "";
        /// <summary>Feeders checked when a selection tree loads (ids, comma separated).</summary>
        public string selectedFiders = "";
    }

    /// <summary>Reads the rows of a tree level by level (the fast tree) and keeps which nodes were read below.</summary>
    public static class TreeData
    {
        /// <summary>Nodes of the workplace tree whose next levels are read.</summary>
        public static List<string> ArmExpandedList = new List<string>();
        /// <summary>Nodes of the configuration tree whose next levels are read.</summary>
        public static List<string> ConfExpandedList = new List<string>();

        public static List<string> ExpandedList(TreeControl.eTreeType type)
        {
            return type == TreeControl.eTreeType.ConfTree ? ConfExpandedList : ArmExpandedList;
        }

        /// <summary>The rows of the tree's select in a table named as its view; null when the select fails.</summary>
        public static DataSet GetDataSet(TreeControl.eTreeType type, string sql, LoadTreeParams param)
        {
            if (param.dm == null)
                return null;
            DataSet ds = new DataSet();
            return param.dm.ExecQry(ds, type == TreeControl.eTreeType.ConfTree ? "v_Conf_Tree" : "v_View_Tree", sql) ? ds : null;
        }
    }

    /// <summary>
    /// The selects of the trees over the views v_conf_tree and v_view_tree. The level-by-level ones
    /// take {0} the first node's condition, {1} how many levels, {2} the conditions on the rows (t),
    /// {3} extra select columns, {4} extra joins (the meter is ser in the configuration tree, m in the
    /// workplace tree).
    /// </summary>
    public static class TreeSql
    {
        public const int StartTreeLevelCount = 3;
        public const int NextTreeLevelCount = 2;

        public const string ConfTreeFullSql = "SELECT t.* FROM v_conf_tree t WHERE 1=1 {0}";

        public const string ConfTreeLoadNodeOld = "SELECT t.* FROM v_conf_tree t WHERE t.idnode in (SELECT id FROM nodetree({0}, 1)) {1}";

        private const string LevelsSql = @"WITH RECURSIVE lv AS (
 SELECT v.idnode, 1 AS level FROM {5} v WHERE {0}
 UNION ALL
 SELECT v.idnode, lv.level + 1 FROM {5} v JOIN lv ON v.parentref = lv.idnode WHERE lv.level < {1})
SELECT t.*, {3} {7} lv.level FROM {5} t JOIN lv ON lv.idnode = t.idnode
 {6} {4}
WHERE 1=1 {2}";

        public static readonly string ConfTreeLoadSql = LevelsSql.Replace("{5}", "v_conf_tree")
            .Replace("{6}", "LEFT JOIN t_schet ser ON ser.idschet = t.objref AND t.typedenom = 'METER'").Replace("{7}", "");
        public static readonly string ViewTreeLoadSql = LevelsSql.Replace("{5}", "v_view_tree")
            .Replace("{6}", "LEFT JOIN t_schet m ON m.idfiders = t.objref AND t.typedenom = 'FIDER' AND m.dt_end IS NULL"
                + " LEFT JOIN t_fiders f ON f.idfiders = t.objref AND t.typedenom in ('FIDER','CALCDATA')").Replace("{7}", "f.eiccode,");
    }
}
