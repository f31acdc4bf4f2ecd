using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// The data of the report definitions kept in the rt_* tables (rt_report, rt_paramlist, rt_object,
    /// rt_xls) with their dictionaries (rs_vocab, rs_param): the login of the program, the lists of the
    /// administration window and the writing of reports, parameters, objects and stored templates.
    /// A tree node of a report is named r_id + ReportNodeShift, one of a group voc_id.
    /// </summary>
    public static class DataModule
    {
        public const int ReportNodeShift = 100000;

        public static DM localDM
        {
            get { return MainVar.localDM; }
        }

        /// <summary>
        /// Logs in (with the stored account, without the dialog, when autoLogin or when the program runs
        /// a report from its command line) and connects the program's data modules.
        /// </summary>
        public static bool ConnectToDB()
        {
            MainVar.Logger = Program.Logger;
            bool unattended = Environment.GetCommandLineArgs().Length > 1;
            MainVar.isService = unattended;
            int timeout = Config.Instance.autoLogin || unattended ? Math.Max(Config.Instance.WaitDBConnect, 0) : -1;
            if (Pwd.CheckPwd(CommonResource.cUserIdent, Config.Instance.UserName, true, 3, true, timeout, null, Program.Logger) != 0)
                return false;
            var dm = new DM();
            if (!dm.Connect())
                return false;
            MainVar.localDM = dm;
            fensaVel.ReportDataModule.localDM = dm;
            dm.LoadTreeImg(MainVar.ilConfTree);
            return true;
        }

        private static string Esc(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private static string Int(int? value)
        {
            return value.HasValue ? value.ToString() : "null";
        }

        #region Lists of the administration window

        /// <summary>
        /// The reports whose tree nodes are listed in reportIds, those the user may see (repList; "0" all).
        /// </summary>
        public static DataSet GetReportList(string alias, string reportIds, string repList)
        {
            string access = MainVar.FindInList(repList, "0") ? "" : " and r_id in (" + (string.IsNullOrEmpty(repList) ? "-1" : repList) + ")";
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, "select r_id, r_name, r_template, r_docmode from rt_report where r_id + {0} in ({1}){2} order by r_name",
                ReportNodeShift, reportIds, access);
            return ds;
        }

        /// <summary>
        /// The parameter sets of a report: the rows of rt_paramlist of one parameter group, direction, step,
        /// energy direction, zone and set number (pl_gid); folder -1 or -2 all folders.
        /// </summary>
        public static DataSet GetParamGroups(string alias, int rid, int folder)
        {
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, @"select v.voc_id, v.voc_txt, {0}fgetdirectionname(pl.pl_edirect) as pl_edirect_str, pl.pl_direct, pl.pl_step,
 pl.pl_zone, v.voc_param, pl.pl_gid, coalesce(f.voc_txt, '') as folder_name, pl.pl_edirect
from rt_paramlist pl join rs_param p on p.p_id = pl.pl_pid join rs_vocab v on v.voc_id = p.p_gid and v.voc_gid in (1, 2)
 left join rs_vocab f on f.voc_id = pl.pl_folder and f.voc_gid = {1}
where pl.pl_rid = {2}{3}
group by v.voc_id, v.voc_txt, pl.pl_edirect, pl.pl_direct, pl.pl_step, pl.pl_zone, v.voc_param, pl.pl_gid, f.voc_txt
order by pl.pl_gid", MainVar.FuncPrefix, (int)CommonLink.VocType.voc_section, rid, folder >= 0 ? " and pl.pl_folder = " + folder : "");
            return ds;
        }

        /// <summary>The folders used by a report's parameters, "all" (-1) first.</summary>
        public static DataSet GetParamFoldersForFilter(string alias, int rid)
        {
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, "select -1 as voc_id, '{0}' as voc_txt union all (select voc_id, voc_txt from rs_vocab where voc_gid = {1} " +
                "and voc_id in (select pl_folder from rt_paramlist where pl_rid = {2}) order by voc_txt)", Esc(CommonResource.cAll), (int)CommonLink.VocType.voc_section, rid);
            return ds;
        }

        public static int GetParamUserFoldersCount(int rid)
        {
            return localDM.GetNumber("select count(distinct pl_folder) from rt_paramlist, rs_vocab where pl_rid = {0} and voc_id = pl_folder and voc_gid = {1}",
                rid, (int)CommonLink.VocType.voc_section);
        }

        private static string SetFilter(int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_gid)
        {
            return string.Format("pl.pl_rid = {0} and p.p_gid = {1} and pl.pl_direct = {2} and pl.pl_step = {3} and pl.pl_edirect = {4} and pl.pl_gid = {5}",
                rid, gid, pl_direct, pl_step, pl_edirect, pl_gid);
        }

        /// <summary>The parameters of one parameter set with their cells.</summary>
        public static DataSet GetParamList(string alias, int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_gid)
        {
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, "select pl.pl_id, p.p_id, p.p_name, pl.pl_x, pl.pl_y, pl.pl_insert, pl.pl_objdirect " +
                "from rt_paramlist pl join rs_param p on p.p_id = pl.pl_pid where {0} order by pl.pl_id",
                SetFilter(rid, gid, pl_direct, pl_step, pl_edirect, pl_gid));
            return ds;
        }

        /// <summary>The points and groups of one parameter set (of its parameter plId, -1 of all).</summary>
        public static DataSet GetObjectList(string alias, int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_gid, int plId)
        {
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, "select distinct case when o.o_fid > 0 then o.o_fid else o.o_gid end as id, coalesce(f.namefider, g.namegr) as name " +
                "from rt_object o join rt_paramlist pl on pl.pl_id = o.o_plid join rs_param p on p.p_id = pl.pl_pid " +
                "left join t_fiders f on o.o_fid > 0 and f.idfiders = o.o_fid left join gr_descr g on o.o_fid = 0 and g.idgr = o.o_gid " +
                "where {0}{1} order by 2", SetFilter(rid, gid, pl_direct, pl_step, pl_edirect, pl_gid), plId >= 0 ? " and pl.pl_id = " + plId : "");
            return ds;
        }

        /// <summary>
        /// The tree of the report groups (rs_vocab, voc_gid 0, nested by voc_param) with their reports, under
        /// a root node named "null"; a group or report whose group does not exist stands at the root.
        /// </summary>
        public static void FillGroupTree(TreeView tree, ImageList il, TreeSortOrder sort)
        {
            DataTable groups = localDM.ExecQry("select voc_id, voc_txt, voc_param from rs_vocab where voc_gid = 0");
            string access = MainVar.FindInList(MainVar.UserInfo.RepList, "0") ? "" :
                " where r_id in (" + (string.IsNullOrEmpty(MainVar.UserInfo.RepList) ? "-1" : MainVar.UserInfo.RepList) + ")";
            DataTable reports = localDM.ExecQry("select r_id, r_name, r_gid, r_info from rt_report" + access);
            tree.BeginUpdate();
            tree.Nodes.Clear();
            tree.ImageList = il;
            int groupImage = il == null ? -1 : il.Images.IndexOfKey("MSPACKAGE");
            int reportImage = il == null ? -1 : il.Images.IndexOfKey("ReportIco");
            var root = new TreeNode(CommonResource.cReportRootNode, groupImage, groupImage) { Name = "null", Tag = "GROUP" };
            tree.Nodes.Add(root);
            var nodes = new Dictionary<string, TreeNode>();
            foreach (DataRow g in groups.Rows)
                nodes[g["voc_id"].ToString()] = new TreeNode(g["voc_txt"].ToString(), groupImage, groupImage) { Name = g["voc_id"].ToString(), Tag = "GROUP" };
            foreach (DataRow g in Sorted(groups, "voc_id", "voc_txt", sort))
            {
                TreeNode parent;
                if (!nodes.TryGetValue(g["voc_param"].ToString(), out parent) || parent.Name == g["voc_id"].ToString())
                    parent = root;
                parent.Nodes.Add(nodes[g["voc_id"].ToString()]);
            }
            foreach (DataRow r in Sorted(reports, "r_id", "r_name", sort))
            {
                TreeNode parent;
                if (!nodes.TryGetValue(r["r_gid"].ToString(), out parent))
                    parent = root;
                parent.Nodes.Add(new TreeNode(r["r_name"].ToString(), reportImage, reportImage)
                    { Name = (Convert.ToInt32(r["r_id"]) + ReportNodeShift).ToString(), Tag = "REPORT", ToolTipText = r["r_info"].ToString() });
            }
            tree.EndUpdate();
        }

        private static IEnumerable<DataRow> Sorted(DataTable table, string idField, string nameField, TreeSortOrder sort)
        {
            return sort == TreeSortOrder.Alphabet ? table.Rows.Cast<DataRow>().OrderBy(r => r[nameField].ToString())
                : table.Rows.Cast<DataRow>().OrderBy(r => Convert.ToInt32(r[idField]));
        }

        #endregion

        #region Reports

        /// <summary>Adds the report; its new id is set into report.reportId.</summary>
        public static bool InsertReport(ReportParams report)
        {
            int id = localDM.GetMaxInt("r_id", "rt_report");
            if (id < 0)
                return false;
            report.reportId = id;
            return localDM.ExecCommand("insert into rt_report (r_id, r_name, r_gid, r_template, r_info, r_pagenum, r_docmode, r_xls, r_choosefid, " +
                "r_copyrow, r_coordrow, r_cnttyperow, r_copycol, r_coordcol, r_cnttypecol) values ({0}, '{1}', {2}, '{3}', '{4}', {5}, {6}, {7}, {8}, {9}, '{10}', {11}, {12}, '{13}', {14})",
                id, Esc(report.reportName), Int(report.groupId), Esc((report.templateFile ?? "").Replace('\\', '|')), Esc(report.info), report.pageNum, report.docMode,
                report.reportXls, report.chooseFiders, report.copyRow, Esc(report.coordRow), report.cntTypeRow, report.copyCol, Esc(report.coordCol), report.cntTypeCol);
        }

        public static bool EditReport(ReportParams report)
        {
            return localDM.ExecCommand("update rt_report set r_name = '{1}', r_gid = {2}, r_template = '{3}', r_info = '{4}', r_pagenum = {5}, r_docmode = {6}, " +
                "r_xls = {7}, r_choosefid = {8}, r_copyrow = {9}, r_coordrow = '{10}', r_cnttyperow = {11}, r_copycol = {12}, r_coordcol = '{13}', r_cnttypecol = {14} where r_id = {0}",
                report.reportId, Esc(report.reportName), Int(report.groupId), Esc((report.templateFile ?? "").Replace('\\', '|')), Esc(report.info), report.pageNum, report.docMode,
                report.reportXls, report.chooseFiders, report.copyRow, Esc(report.coordRow), report.cntTypeRow, report.copyCol, Esc(report.coordCol), report.cntTypeCol);
        }

        /// <summary>Reads the report report.reportId with its group's name and its stored template's extension and SHA-1.</summary>
        public static void GetReportParams(ReportParams report)
        {
            DataTable t = localDM.ExecQry("select r.*, v.voc_txt, x.x_ext, x.x_bytes from rt_report r left join rs_vocab v on v.voc_gid = 0 and v.voc_id = r.r_gid " +
                "left join rt_xls x on x.x_id = r.r_xls where r.r_id = {0}", report.reportId);
            if (t == null || t.Rows.Count == 0)
                return;
            DataRow row = t.Rows[0];
            report.reportName = row["r_name"].ToString();
            report.groupId = row["r_gid"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["r_gid"]);
            report.groupName = row["voc_txt"].ToString();
            report.templateFile = row["r_template"].ToString().Replace('|', '\\');
            report.info = row["r_info"].ToString();
            report.pageNum = Convert.ToInt32(row["r_pagenum"]);
            report.docMode = Convert.ToInt32(row["r_docmode"]);
            report.reportXls = Convert.ToInt32(row["r_xls"]);
            report.chooseFiders = Convert.ToInt32(row["r_choosefid"]);
            report.copyRow = Convert.ToInt32(row["r_copyrow"]);
            report.coordRow = row["r_coordrow"].ToString();
            report.cntTypeRow = Convert.ToInt32(row["r_cnttyperow"]);
            report.copyCol = Convert.ToInt32(row["r_copycol"]);
            report.coordCol = row["r_coordcol"].ToString();
            report.cntTypeCol = Convert.ToInt32(row["r_cnttypecol"]);
            report.ext = row["x_ext"].ToString();
            report.sha1 = row["x_bytes"] == DBNull.Value ? null : Sha1(HexToBytes(row["x_bytes"].ToString()));
        }

        /// <summary>Deletes the report with its parameters and their objects.</summary>
        public static bool RemoveReport(int reportId)
        {
            return localDM.ExecCommand("delete from rt_object where o_plid in (select pl_id from rt_paramlist where pl_rid = {0})", reportId)
                && localDM.ExecCommand("delete from rt_paramlist where pl_rid = {0}", reportId)
                && localDM.ExecCommand("delete from rt_report where r_id = {0}", reportId);
        }

        /// <summary>Deletes the report group with its reports and, in turn, the groups inside it.</summary>
        public static bool RemoveGroup(int gid)
        {
            DataTable children = localDM.ExecQry("select voc_id from rs_vocab where voc_gid = 0 and voc_param = {0} and voc_id <> {0}", gid);
            if (children == null)
                return false;
            foreach (DataRow child in children.Rows)
                if (!RemoveGroup(Convert.ToInt32(child["voc_id"])))
                    return false;
            DataTable reports = localDM.ExecQry("select r_id from rt_report where r_gid = {0}", gid);
            if (reports == null)
                return false;
            foreach (DataRow r in reports.Rows)
                if (!RemoveReport(Convert.ToInt32(r["r_id"])))
                    return false;
            return localDM.ExecCommand("delete from rs_vocab where voc_gid = 0 and voc_id = {0}", gid);
        }

        #endregion

        #region Parameters and objects

        /// <summary>
        /// Adds a parameter of a report at the cell (x, y) of its set pl_gid; its new id is set into paramId.
        /// The points listed in fiders (comma separated) become its objects.
        /// </summary>
        public static bool InsertParam(ref int paramId, int rid, int x, int y, int insert, int step, int direct, int objdirect, int edirect,
            int zone, int pid, int pl_gid, int folder, string fiders)
        {
            paramId = localDM.GetMaxInt("pl_id", "rt_paramlist");
            if (paramId < 0)
                return false;
            if (!localDM.ExecCommand("insert into rt_paramlist (pl_id, pl_rid, pl_pid, pl_x, pl_y, pl_insert, pl_step, pl_direct, pl_objdirect, pl_edirect, " +
                "pl_zone, pl_gid, pl_folder) values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12})",
                paramId, rid, pid, x, y, insert, step, direct, objdirect, edirect, zone, pl_gid, folder))
                return false;
            return string.IsNullOrEmpty(fiders) || InsertObjects(paramId, fiders, 1, "0");
        }

        /// <summary>
        /// Links the points (objType 1, o_fid; o_gid fKey) or the groups (objType 2, o_gid) listed in
        /// objects to the parameter plid; only ids that exist are linked.
        /// </summary>
        public static bool InsertObjects(int plid, string objects, int objType, string fKey)
        {
            var ids = (objects ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (ids.Any(id => !id.All(char.IsDigit)))
                return false;
            if (ids.Length == 0)
                return true;
            int gid;
            int.TryParse(fKey, out gid);
            string list = string.Join(",", ids);
            return objType == 2
                ? localDM.ExecCommand("insert into rt_object (o_id, o_plid, o_fid, o_gid) select (select coalesce(max(o_id), 0) from rt_object) + row_number() over (order by idgr), " +
                    "{0}, 0, idgr from gr_descr where idgr in ({1})", plid, list)
                : localDM.ExecCommand("insert into rt_object (o_id, o_plid, o_fid, o_gid) select (select coalesce(max(o_id), 0) from rt_object) + row_number() over (order by idfiders), " +
                    "{0}, idfiders, {2} from t_fiders where idfiders in ({1})", plid, list, gid);
        }

        /// <summary>Deletes the parameters of one parameter set of a report with their objects.</summary>
        public static bool RemoveParam(int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_gid)
        {
            string set = "select pl.pl_id from rt_paramlist pl join rs_param p on p.p_id = pl.pl_pid where " + SetFilter(rid, gid, pl_direct, pl_step, pl_edirect, pl_gid);
            return localDM.ExecCommand("delete from rt_object where o_plid in (" + set + ")")
                && localDM.ExecCommand("delete from rt_paramlist where pl_id in (" + set + ")");
        }

        #endregion

        #region Stored templates (rt_xls, the bytes as hex text "0A-1B-...")

        internal static bool ExecWithText(string sql, string name, string ext, string hex)
        {
            IDbCommand cmd = DM.getNewDbCommand(sql, localDM.DBCon);
            cmd.Transaction = localDM.Tran != null && localDM.Tran.Connection != null ? localDM.Tran : null;
            foreach (var p in new[] { Tuple.Create("@name", name), Tuple.Create("@ext", ext), Tuple.Create("@bytes", hex) })
            {
                IDbDataParameter par = cmd.CreateParameter();
                par.ParameterName = p.Item1;
                par.DbType = DbType.String;
                par.Value = p.Item2;
                cmd.Parameters.Add(par);
            }
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>Stores the file as a new template named name (the file's name when empty); returns its id.</summary>
        public static int File2Blob(string path, string name)
        {
            int id = localDM.GetMaxInt("x_id", "rt_xls");
            ExecWithText("insert into rt_xls (x_id, x_name, x_ext, x_bytes) values (" + id + ", @name, @ext, @bytes)",
                string.IsNullOrEmpty(name) ? Path.GetFileName(path) : name, Path.GetExtension(path).Trim('.'), Bytes2Hex(File.ReadAllBytes(path)));
            return id;
        }

        public static void UpdateBlob(string path, string name, int id)
        {
            ExecWithText("update rt_xls set x_name = @name, x_ext = @ext, x_bytes = @bytes where x_id = " + id,
                string.IsNullOrEmpty(name) ? Path.GetFileName(path) : name, Path.GetExtension(path).Trim('.'), Bytes2Hex(File.ReadAllBytes(path)));
        }

        public static bool DeleteBlob(int id)
        {
            return localDM.ExecCommand("delete from rt_xls where x_id = {0}", id);
        }

        /// <summary>
        /// Writes the stored template id into the file path; an existing file whose SHA-1 is sha1 is kept
        /// unless overide.
        /// </summary>
        public static bool Blob2File(string path, int id, bool overide, string sha1)
        {
            if (!overide && File.Exists(path) && sha1 != null && Sha1(File.ReadAllBytes(path)) == sha1)
                return true;
            string hex = localDM.GetString("select x_bytes from rt_xls where x_id = {0}", id);
            if (string.IsNullOrEmpty(hex))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, HexToBytes(hex));
            return true;
        }

        /// <summary>"0A-1B-FF" (or "0A1BFF") as bytes.</summary>
        public static byte[] HexToBytes(string hex)
        {
            hex = (hex ?? "").Replace("-", "").Trim();
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public static string Bytes2Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes ?? new byte[0]);
        }

        private static string Sha1(byte[] bytes)
        {
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
        }

        #endregion
    }
}
