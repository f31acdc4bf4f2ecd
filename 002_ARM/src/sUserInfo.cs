/*
 * Holds one user's identity and access rights read from the database and answers questions about
 * them. LoadUserAccess fills comma-separated id lists (Uzel, Sch, Grp, Fid, Rep, Maket, Transport
 * and function lists) and per-application access levels. It reads from the group link table or the
 * user link table, as chosen by UseGroupAccess. LoadUserAccessFull then expands the Uzel and Fid
 * lists into full and lower node trees. getAllowedSchemas and getAllowedFiders combine these lists
 * into id strings for queries, with "0" and "-1" handled as special values. SetAllowedFunctions
 * disables or removes the form components named in NotAllowedControls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Data;

namespace ARM
{
    /// <summary>
    /// Информация для пользователя
    /// </summary>
    public class sUserInfo
    {
        /// <summary>
        /// When true, getAppAccess falls back to the AppList.ALL entry and then to NO_ACCESS,
        /// instead of granting FULL_ACCESS.
        /// </summary>
        public bool useEcRole;
        public int userId;
        public int userGroup;
        public string userName;
        public string userFIO;
        public string userDbUn;
        public string userDbPwd;
        /// <summary>
        /// The comma-separated lists are filled by LoadUserAccess; the constructor sets UzelList,
        /// SchList and FidList to "0" and the others to empty.
        /// </summary>
        public string UzelList;
        public string FuncList;
        /// <summary>
        /// Each entry may hold several comma-separated component names. The constructor leaves this
        /// null, and SetAllowedFunctions does nothing while it is null.
        /// </summary>
        public List<string> NotAllowedControls;
        public string SchList;
        public string GrpList;
        public string FidList;
        public string RepList;
        public string MaketList;
        public string TransportList;
        /// <summary>
        /// Lists built by LoadUzelFullList: after its reset each starts with "0", and the expanded
        /// ids are appended after it.
        /// </summary>
        public List<string> UzelFullListArr;
        public List<string> UzelDownListArr;
        /// <summary>
        /// Per-application levels read from link rows whose tp is at least 100 and below
        /// MainVar.FUNC_CODE.
        /// </summary>
        public List<sUserAccess> UserAccess;
        /// <summary>
        /// True when FuncList is not empty after loading.
        /// </summary>
        public bool UseFunc;

        /// <summary>
        /// Полный список узлов в виде строки через запятую
        /// </summary>
        public string UzelFullListStr
        {
            get { return string.Join(",", UzelFullListArr.ToArray()); }
            // The setter splits on commas and drops empty parts, e.g. "1,,2" gives two entries,
            // and the getter joins them back as "1,2".
            set { UzelFullListArr = new List<string>(value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); }
        }

        /// <summary>
        /// Список нижестоящих узлов в виде строки через запятую
        /// </summary>
        public string UzelDownListStr
        {
            get { return string.Join(",", UzelDownListArr.ToArray()); }
            set { UzelDownListArr = new List<string>(value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); }
        }

        /// <summary>
        /// Использовать группу пользователя 
        /// с переносом на пользователя
        /// </summary>
        public bool UseGroupAccess = true;

        /// <summary>
        /// Defaults: no user (id -1), "0" lists for Uzel, Sch, Fid and both trees, empty strings
        /// elsewhere, and group access on.
        /// </summary>
        public sUserInfo()
        {
            useEcRole = false;
            userId = -1;
            userGroup = 0;
            userName = "";
            userFIO = "";
            userDbUn = "";
            userDbPwd = "";
            UzelList = "0";
            SchList = "0";
            GrpList = "";
            FidList = "0";
            RepList = "";
            MaketList = "";
            TransportList = "";
            UzelFullListStr = "0";
            UzelDownListStr = "0";
            UserAccess = new List<sUserAccess>();
            FuncList = "";
            UseGroupAccess = true;
        }

        /// <summary>
        /// Reads the idlink values of one type code tp for the given id, from web_GroupLink by
        /// group or from web_UserLink by user depending on userInfo.UseGroupAccess, and joins them
        /// with commas. No rows give an empty string. Id and tp are formatted directly into the SQL
        /// text.
        /// </summary>
        private static string loadList(IDbConnection con, int Id, int tp, sUserInfo userInfo)
        {
            IDbCommand cmd = con.CreateCommand();
            cmd.CommandText = string.Format(userInfo.UseGroupAccess ? "select idlink from web_GroupLink where idGr={0} and tp={1}"
                : "select idlink from web_UserLink where iduser={0} and tp={1}", Id, tp);
            List<string> ids = new List<string>();
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                    ids.Add(reader[0].ToString());
            return string.Join(",", ids);
        }

        private bool getAllowedFunctions(IDbConnection con, int Id)
        {
            // The function list uses type code MainVar.FUNC_CODE.
            FuncList = loadList(con, Id, MainVar.FUNC_CODE, this);
            UseFunc = FuncList != "";
            return true;
        }

        /// <summary>
        /// Перечисление компонентов, хранящихся в полях объекта
        /// </summary>
        private IEnumerable<Component> EnumerateComponents(Component main)
        {
            // Uses reflection on the runtime type to return the non-null values of instance
            // fields, public or not, whose declared type derives from Component. Components that
            // are not held in such a field are not returned.
            return main.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(field => typeof(Component).IsAssignableFrom(field.FieldType))
                .Select(field => new { field, component = (Component)field.GetValue(main) })
                .Where(item => item.component != null)
                .Select(item => item.component);
        }

        /// <summary>
        /// Поиск компонента по имени
        /// </summary>
        private Component cFindByName(List<Component> compList, string cName)
        {
            foreach (Component comp in compList)
            {
                // Matching uses the Name property read by reflection; components without that
                // property are skipped, and the first match is returned.
                PropertyInfo nameProp = comp.GetType().GetProperty("Name");
                if (nameProp != null && nameProp.GetValue(comp, null).ToString() == cName)
                    return comp;
            }
            return null;
        }

        /// <summary>
        /// Блокировка недоступных пользователю элементов
        /// </summary>
        /// <param name="mainComponent">Форма или контрол</param>
        public void SetAllowedFunctions(Control mainComponent)
        {
            // Nothing is locked until NotAllowedControls has been assigned.
            if (NotAllowedControls == null || mainComponent == null) return;

            List<Component> components = EnumerateComponents(mainComponent).ToList();
            foreach (string names in NotAllowedControls)
            {
                foreach (string name in names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Component comp = cFindByName(components, name);
                    if (comp == null) continue;

                    // Menu items, tool buttons and other controls are only disabled, but a tab
                    // page is removed from its parent TabControl.
                    if (comp is ToolStripMenuItem)
                        (comp as ToolStripMenuItem).Enabled = false;
                    else if (comp is ToolStripButton)
                        (comp as ToolStripButton).Enabled = false;
                    else if (comp is TabPage)
                        ((comp as TabPage).Parent as TabControl).TabPages.Remove(comp as TabPage);
                    else if (comp is Control)
                        (comp as Control).Enabled = false;
                }
            }
        }

        /// <summary>
        /// Узлы дерева для списка узлов
        /// </summary>
        /// <param name="idList">Список узлов через запятую</param>
        /// <param name="mode">0 - полный список, 1 - нижестоящие</param>
        private string[] GetNodeTree(string idList, int mode)
        {
            // For each id, calls the database function {prefix}nodetree(id, mode) and collects the
            // id column of every row. Results for all ids are concatenated without removing
            // duplicates.
            return idList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(x => MainVar.localDM.ExecQryNE("SELECT * FROM {0}nodetree({1}, " + mode + ")", new object[] { MainVar.FuncPrefix, x })
                    .Rows.Cast<DataRow>()
                    .Select(r => r["id"].ToString()))
                .ToArray();
        }

        /// <summary>
        /// Resets both trees to "0". For database version 3.4.2 or later it then appends two sets
        /// of trees: those of UzelList, and those of the t_conftree nodes of type FIDER, CALCDATA
        /// or LINK whose objref is in FidList. Mode 0 feeds the full list and mode 1 the lower
        /// list.
        /// </summary>
        private void LoadUzelFullList()
        {
            UzelFullListStr = "0";
            UzelDownListStr = "0";
            // Older databases keep only "0" in both lists.
            if (MainVar.CompareVersion(MainVar.DB_VERS, "3.4.2") < 0) return;

            if (UzelList != "")
            {
                UzelFullListArr.AddRange(GetNodeTree(UzelList, 0));
                UzelDownListArr.AddRange(GetNodeTree(UzelList, 1));
            }

            if (FidList != "")
            {
                string nodes = string.Join(",", MainVar.localDM.ExecQryNE(@"
select idnode from t_conftree
 where (typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK')
  and objref in({0})
                    ", new object[] { FidList }).Rows.Cast<DataRow>().Select(r => r["idnode"].ToString()).ToArray());
                UzelFullListArr.AddRange(GetNodeTree(nodes, 0));
                UzelDownListArr.AddRange(GetNodeTree(nodes, 1));
            }
        }

        /// <summary>
        /// Загрузка полного списка доступных узлов
        /// </summary>
        public void LoadUserAccessFull()
        {
            // Expansion runs only when neither UzelList nor FidList is exactly "0".
            if (UzelList != "0" && FidList != "0")
                LoadUzelFullList();
        }

        /// <summary>
        /// Загрузка прав доступа пользователя
        /// </summary>
        /// <param name="con">Соединение с БД</param>
        /// <param name="Id">Код пользователя или группы</param>
        public bool LoadUserAccess(IDbConnection con, int Id)
        {
            // Type codes 0 to 6 fill UzelList, SchList, GrpList, FidList, RepList, MaketList and
            // TransportList in that order. For Uzel and Fid, when MainVar.FindInList finds "0" in
            // the list, the whole list is replaced by "0".
            UzelList = loadList(con, Id, 0, this);
            if (MainVar.FindInList(UzelList, "0")) UzelList = "0";
            SchList = loadList(con, Id, 1, this);
            GrpList = loadList(con, Id, 2, this);
            FidList = loadList(con, Id, 3, this);
            if (MainVar.FindInList(FidList, "0")) FidList = "0";
            RepList = loadList(con, Id, 4, this);
            MaketList = loadList(con, Id, 5, this);
            TransportList = loadList(con, Id, 6, this);
            getAllowedFunctions(con, Id);

            // Rows whose tp is at least 100 and below MainVar.FUNC_CODE are read as access pairs:
            // tp becomes the AppList value and idlink becomes the AppAccess value.
            IDbCommand cmd = con.CreateCommand();
            UserAccess.Clear();
            if (UseGroupAccess)
                cmd.CommandText = string.Format("select * from web_GroupLink where idGr={0} and tp>=100 and tp<{1}", Id, MainVar.FUNC_CODE);
            else
                cmd.CommandText = string.Format("select * from web_UserLink where iduser={0} and tp>=100 and tp<{1}", Id, MainVar.FUNC_CODE);

            IDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // A row whose values don't parse is skipped without notice.
                try
                {
                    sUserAccess access = new sUserAccess()
                    {
                        appId = (AppList)int.Parse(reader["tp"].ToString()),
                        appAccess = (AppAccess)int.Parse(reader["idlink"].ToString())
                    };
                    UserAccess.Add(access);
                }
                catch { }
            }
            // Every path that reaches the end returns true.
            reader.Close();
            return true;
        }

        /// <summary>
        /// The user's rights grant the function (its id, a t_functree node, stands in FuncList);
        /// funcName: its name in the tree of functions.
        /// </summary>
        public bool IsFuncAllowed(DM dm, Enum func, out string funcName)
        {
            // The enum value is used as the t_functree node id, and the name is looked up even
            // when the function is not allowed.
            int id = Convert.ToInt32(func);
            funcName = dm.GetStringNE("select nodename from t_functree where idnode = {0}", id);
            return MainVar.FindInList(FuncList, id.ToString());
        }

        /// <summary>
        /// Уровень доступа к приложению
        /// </summary>
        public AppAccess getAppAccess(AppList app)
        {
            // An entry for the exact application wins. Without useEcRole, access is otherwise
            // full. With useEcRole, the AppList.ALL entry decides, and with no such entry there is
            // no access. Example: useEcRole set and only an ALL entry present, so that entry's
            // level is returned for any application.
            foreach (sUserAccess access in UserAccess)
            {
                if (access.appId == app)
                    return access.appAccess;
            }
            if (useEcRole)
            {
                foreach (sUserAccess access in UserAccess)
                {
                    if (access.appId == AppList.ALL)
                        return access.appAccess;
                }
                return AppAccess.NO_ACCESS;
            }
            return AppAccess.FULL_ACCESS;
        }

        /// <summary>
        /// Список доступных схем
        /// </summary>
        public string getAllowedSchemas(DM dm)
        {
            // A non-empty SchList is returned unchanged. Schemas are derived only when SchList is
            // empty and FidList is not: "0" if FidList holds "0", otherwise the distinct
            // t_treemembers trees of the FidList ids.
            string schemas = SchList;
            if (SchList == "" && FidList != "")
            {
                if (MainVar.FindInList(FidList, "0"))
                    schemas = "0";
                else
                    schemas = dm.GetStrObjectList("select distinct idtree from t_treemembers where idmember in({0})", new object[] { FidList });
            }
            return schemas;
        }

        /// <summary>
        /// Список доступных фидеров
        /// </summary>
        public string getAllowedFiders(DM dm)
        {
            // Uses the user's own SchList as the schema filter.
            return getAllowedFiders(dm, SchList);
        }

        /// <summary>
        /// Список доступных фидеров для указанных схем
        /// </summary>
        public string getAllowedFiders(DM dm, string schemes)
        {
            // Starts from FidList. nodeFiders collects the ids returned by
            // {prefix}fgetnodefidersid for each UzelList id, unless UzelList is empty or holds
            // "0".
            string fiders = FidList;
            string nodeFiders = "";
            if (UzelList != "" && !MainVar.FindInList(UzelList, "0"))
            {
                nodeFiders = string.Join(",", UzelList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .SelectMany(x => dm.ExecQryNE("SELECT * FROM {0}fgetnodefidersid({1})", new object[] { MainVar.FuncPrefix, x })
                        .Rows.Cast<DataRow>()
                        .Select(r => r["id"].ToString()))
                    .ToArray());
            }

            // A schema value of "-1" together with node results selects the node ids directly.
            if (schemes == "-1" && nodeFiders != "")
            {
                fiders = nodeFiders;
            }
            else if (schemes != "")
            {
                // For schema lists without "0", the tree members are loaded, with "-1" standing
                // for none. If "-1" is among the schemas and there are no node ids, the t_fiders
                // ids that belong to no tree are appended.
                if (!MainVar.FindInList(schemes, "0"))
                {
                    fiders = dm.GetStrObjectList("select distinct idmember from t_treemembers where idtree in({0})", new object[] { schemes });
                    if (fiders == "") fiders = "-1";
                    if (MainVar.FindInList(schemes, "-1") && nodeFiders == "")
                    {
                        string freeFiders = dm.GetStrObjectList("SELECT idfiders FROM t_fiders WHERE idfiders NOT IN (SELECT idmember FROM t_treemembers)", new object[0]);
                        if (freeFiders != "") fiders = fiders + "," + freeFiders;
                    }
                }
                // When FidList is not empty, the node ids are put in front of the result.
                if (nodeFiders != "" && FidList != "")
                {
                    if (fiders == "-1" || fiders == "")
                        fiders = nodeFiders;
                    else
                        fiders = nodeFiders + "," + fiders;
                }
            }

            // Final filter. Without node ids, an empty FidList gives "-1"; a FidList without "0"
            // is intersected with the result; and a FidList with "0" turns a bare "0" into empty.
            // With node ids, the result is intersected with them.
            if (nodeFiders == "")
            {
                if (FidList != "")
                {
                    if (!MainVar.FindInList(FidList, "0"))
                    {
                        // E.g. FidList "3,5" and result "5,7" give "5", while FidList "3" and
                        // result "7" have no overlap and give "-1".
                        fiders = string.Join(",", FidList.Split(',').Intersect(fiders.Split(',')).ToArray());
                        if (fiders == string.Empty) fiders = "-1";
                    }
                    else if (fiders == "0")
                    {
                        fiders = string.Empty;
                    }
                }
                else
                {
                    return "-1";
                }
            }
            else if (fiders != "")
            {
                // E.g. node ids "4,5" and result "5,6" give "5"; a lone "0" left after the
                // intersection becomes empty.
                fiders = string.Join(",", nodeFiders.Split(',').Intersect(fiders.Split(',')).ToArray());
                if (fiders == string.Empty) fiders = "-1";
                if (fiders == "0") fiders = string.Empty;
            }
            return fiders;
        }
    }
}
