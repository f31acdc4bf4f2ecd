/*
 * Static data layer for report definitions, running every query through the shared ARM.DM in
 * localDM, which must be set before any call. Reports live in rep_report, their parameters in
 * rep_paramlist, and each parameter list's objects and elements in rep_object and rep_ElementList.
 * Report groups are rep_vocab rows with voc_gid 0 whose voc_param holds the parent group. Queries
 * hand {n} placeholders and their arguments to the DM methods, with text first quoted through
 * EscapeSql. Removal methods delete child rows before the rows their subqueries select from, and
 * many methods turn an exception into a failure value instead of raising it.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace fensaVel
{
    public abstract class ReportDataModule
    {
        /// <summary>
        /// Every method dereferences this field, and nothing in this class assigns it. Methods
        /// without a try block let a null DM throw; the others return their failure value.
        /// </summary>
        public static ARM.DM localDM = null;

        /// <summary>
        /// Doubles single quotes so the text fits inside the '...' literals below, e.g. it's
        /// becomes it''s. Null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static bool InsertParam(ref int paramListId, int reportRef, int paramRef, string paramCoord, string dataCoord, 
                                       int dataDirect, int objDirect, string groupFieldName, int useInsert)
        {
            try
            {
                // The id is written back through ref before the insert runs, so the caller holds
                // it even when the insert then fails. If GetMaxInt throws, the caller's value is
                // left unchanged.
                paramListId = localDM.GetMaxInt("paramListId", "rep_paramlist");
                return localDM.ExecCommand("insert into rep_paramlist (paramListId, reportRef, paramRef, paramCoord, dataCoord, " +
                                           "dataDirect, objDirect, groupFieldName, useInsert) values " +
                                           "({0},{1},{2},'{3}','{4}',{5},{6},'{7}',{8})",
                                           new object[] { paramListId, reportRef, paramRef, EscapeSql(paramCoord), EscapeSql(dataCoord), 
                                                          dataDirect, objDirect, EscapeSql(groupFieldName), useInsert });
            }
            catch
            {
                return false;
            }
        }

        public static bool EditParam(int paramListId, int reportRef, int paramRef, string paramCoord, string dataCoord,
                                     int dataDirect, int objDirect, string groupFieldName, int useInsert)
        {
            try
            {
                // The row key goes last, as {8}, after the eight column values in the order of
                // their placeholders.
                return localDM.ExecCommand("update rep_paramlist set reportRef = {0}, paramRef = {1}, paramCoord = '{2}', " +
                                           "dataCoord = '{3}', dataDirect = {4}, objDirect = {5}, groupFieldName = '{6}', useInsert={7} " +
                                           "where paramListId = {8}",
                                           new object[] { reportRef, paramRef, EscapeSql(paramCoord), EscapeSql(dataCoord), dataDirect, objDirect,
                                                          EscapeSql(groupFieldName), useInsert, paramListId });
            }
            catch
            {
                return false;
            }
        }

        public static bool RemoveReport(int reportId)
        {
            try
            {
                // Objects and element lists are found through this report's rep_paramlist rows, so
                // they must be deleted before those rows or they would no longer be reachable. The
                // return value reflects only the final delete of the report row.
                localDM.ExecCommand("delete from rep_object where o_plid in " +
                                            "(select paramlistId from rep_paramlist where reportRef = {0})", new object[] { reportId });
                localDM.ExecCommand("delete from rep_elementlist where paramlistref in " +
                                            "(select paramlistId from rep_paramlist where reportRef = {0})", new object[] { reportId });
                localDM.ExecCommand("delete from rep_paramlist where reportref = {0}", new object[] { reportId });
                return localDM.ExecCommand("delete from rep_report where r_id = {0}", new object[] { reportId });
            }
            catch
            {
                return false;
            }
        }

        public static DataSet Exec(string alias, string sql, params object[] args)
        {
            var ds = new DataSet();
            // The result table is named by the alias, and callers read it back by that name, as
            // GetReportParams does with its own.
            localDM.ExecQry(ds, alias, sql, args);
            return ds;
        }

        public static void GetReportParams(DbReport report)
        {
            // Any failure is swallowed, including the thrown no-row case and an int.Parse on an
            // empty column. Fields assigned before the failure keep their new values and the rest
            // keep their old ones. The vocabulary join supplies the group name only from voc_gid 0
            // rows, and the rep_xls join supplies the template extension.
            try
            {
                var ds = new DataSet();
                localDM.ExecQry(ds, "GetReportParams", "select r.*, v.voc_txt, x.x_ext from rep_report r left join rep_vocab v on  " +
                                                       "r.r_gid = v.voc_id and v.voc_gid = 0 left join rep_xls x on x.x_id = r.r_xls where r.r_id = {0}", 
                                                       report.Id);
                if (ds.Tables["GetReportParams"].Rows.Count > 0)
                {
                    report.Name = ds.Tables["GetReportParams"].Rows[0]["r_name"].ToString();
                    report.GroupName = ds.Tables["GetReportParams"].Rows[0]["voc_txt"].ToString();
                    // Stored template paths use | in place of a backslash, e.g. dir|a.xls reads
                    // back as dir\a.xls.
                    report.TemplateFile = ds.Tables["GetReportParams"].Rows[0]["r_template"].ToString().Replace('|', '\\');
                    report.Info = ds.Tables["GetReportParams"].Rows[0]["r_info"].ToString();
                    report.GroupId = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_gid"].ToString());
                    report.PageNum = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_pagenum"].ToString());
                    report.DocMode = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_docmode"].ToString());
                    report.ReportXls = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_xls"].ToString());
                    report.UseSelect = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_choosefid"].ToString());
                    // Only the text 1 counts as true; any other value, including an empty one,
                    // gives false.
                    report.ArmTab = ds.Tables["GetReportParams"].Rows[0]["r_isvedom"].ToString() == "1";
                    report.CopyRow = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_copyRow"].ToString());
                    report.CoordRow = ds.Tables["GetReportParams"].Rows[0]["r_coordRow"].ToString();
                    report.CntTypeRow = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_cntTypeRow"].ToString());
                    report.CopyCol = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_copyCol"].ToString());
                    report.CoordCol = ds.Tables["GetReportParams"].Rows[0]["r_coordCol"].ToString();
                    report.CntTypeCol = int.Parse(ds.Tables["GetReportParams"].Rows[0]["r_cntTypeCol"].ToString());
                    report.Ext = ds.Tables["GetReportParams"].Rows[0]["x_ext"].ToString();
                }
                else
                {
                    throw new Exception("Ошибка при выполнении запроса");
                }
            }
            catch
            {
            }
        }

        public static int GetObjectCount(int reportId)
        {
            // For each of the report's parameter lists whose parameter belongs to a voc_gid 1
            // group, this counts the list's objects and takes the largest count. Coalesce yields 0
            // when no list matches, so lists holding 3 and 5 objects give 5, and none gives 0.
            int cnt = localDM.GetNumber("select coalesce(max(cnt), 0) as cnt from (select count(*) as cnt from " +
                                        "rep_paramlist, rep_param, rep_vocab, rep_object where paramRef=p_id and p_gid=voc_id and " +
                                        "voc_gid=1 and reportRef={0} and paramListId=o_plid group by paramListId) t", reportId);
            // When no objects are counted, the total row count of t_fiders is used instead.
            if (cnt == 0)
                cnt = localDM.GetNumber("select count(*) as cnt from t_fiders");
            return cnt;
        }

        public static DataSet GetGroupParams(string alias, int gid)
        {
            var ds = new DataSet();
            // Same pattern as GetVocGroup: a single table named by the alias, ordered by id.
            localDM.ExecQry(ds, alias, "select * from rep_param where p_gid = {0} order by p_id", gid);
            return ds;
        }

        public static DataSet GetVocGroup(string alias, int voc_gid)
        {
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, "select * from rep_vocab where voc_gid = {0} order by voc_id", voc_gid);
            return ds;
        }

        public static DataSet GetParamElements(string alias, int pId)
        {
            var ds = new DataSet();
            // The union appends a fixed row with fieldName nogroup and npp 0. Ordering by npp puts
            // it before every real element, since those all carry npp 1.
            localDM.ExecQry(ds, alias, "(select paramRef, elementName, fieldName, 1 as npp " +
                                       "from rep_paramElements e where paramRef = {0} union select {0}, 'Без разбивки', 'nogroup', 0) " +
                                       "order by npp, ElementName", pId);
            return ds;
        }

        public static DataSet GetElementList(string alias, int paramListId)
        {
            var ds = new DataSet();
            localDM.ExecQry(ds, alias, "select * from rep_ElementList where paramListRef = {0}", paramListId);
            return ds;
        }

        public static DataTable GetParamList(int reportId)
        {
            // The quoted names keep their case on every database: the grids look their columns up by them.
            return localDM.ExecQryNE("select paramListId as \"paramListId\", p_name from rep_paramlist, rep_param where paramRef = p_id " +
                                     "and reportRef = {0} order by paramListId", reportId);
        }

        public static DataTable GetElementsList(int paramListId)
        {
            // isShow codes 1 to 3 become display text in isShowTxt. The where clause filters out
            // rows with 0, so the 0 branch never reaches the results. Elements are matched by
            // field name within the same parameter as the list.
            return localDM.ExecQryNE("select ElementName as \"ElementName\", isShow as \"isShow\", case isShow when 0 then 'Не выводить' when 1 then 'В заголовок' when " +
                                     "2 then 'В данные' when 3 then 'В данные один раз' else null end as \"isShowTxt\" " +
                                     "from rep_ElementList el, rep_paramElements pe, rep_paramlist pl where el.FieldName = " +
                                     "pe.FieldName and el.paramListRef = pl.paramListId and pe.paramRef = pl.paramRef and " +
                                     "paramListId = {0} and isShow <> 0 order by ElementName", paramListId);
        }

        public static DataRow GetParam(int paramListId)
        {
            try
            {
                // Rows[0] throws when no row matches, and the catch turns that into null.
                return localDM.ExecQryNE("select * from rep_paramlist left join rep_param on p_id = paramRef " +
                                         "where paramListId = {0}", paramListId).Rows[0];
            }
            catch
            {
            }
            return null;
        }

        public static string GetObjectList(int plId)
        {
            try
            {
                // Trace: with no rows, "0, " trims to "0". Rows 12, 0 and 15 build "12, 15, ",
                // which trims to "12, 15". A lone 0 row gives an empty string, as does any
                // exception.
                string objects = "0, ";
                var dt = GetObjectsTable(plId);
                if (dt.Rows.Count > 0)
                    objects = "";
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["o_id"].ToString() != "0")
                        objects += dr["o_id"] + ", ";
                }
                return objects.Trim(',', ' ');
            }
            catch
            {
            }
            return "";
        }

        public static ArrayList GetObjectListArray(int plId)
        {
            var res = new ArrayList();
            try
            {
                var dt = GetObjectsTable(plId);
                foreach (DataRow dr in dt.Rows)
                {
                    // Zero ids are skipped here as in GetObjectList. The list holds the raw column
                    // values, not parsed ints.
                    if (dr["o_id"].ToString() != "0")
                    {
                        res.Add(dr["o_id"]);
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        private static DataTable GetObjectsTable(int plId)
        {
            // Joining t_fiders returns only object ids that still have a matching idFiders row.
            return localDM.ExecQryNE("select o_id, o_plid from rep_object, t_fiders where " +
                                     "idFiders = o_id and o_plid = {0}", plId);
        }

        public static bool RemoveParam(int paramListId)
        {
            try
            {
                // Child rows go before the rep_paramlist row. True is returned whatever the
                // deletes report, and false only on an exception.
                localDM.ExecCommand("delete from rep_object where o_plid = {0}", new object[] { paramListId });
                localDM.ExecCommand("delete from rep_ElementList where paramListRef = {0}", new object[] { paramListId });
                localDM.ExecCommand("delete from rep_paramlist where paramListId = {0}", new object[] { paramListId });
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool InsertObjects(int plid, string objects)
        {
            try
            {
                // Keeps only digits, commas, spaces and minus signs, so "12,15x" becomes "12,15".
                // A null string throws here and yields false.
                objects = new string(objects.Where(c => char.IsDigit(c) || c == ',' || c == ' ' || c == '-').ToArray());
                if (objects.Length != 0)
                    objects = "," + objects;
                return localDM.ExecCommand("insert into rep_object(o_id, o_plid) select idFiders, {0} " +
                                           "from t_fiders where idFiders in (0{1})",
                                           new object[] { plid, objects });
            }
            catch
            {
            }
            return false;
        }

        public static bool RemoveObjects(int plid)
        {
            try
            {
                // Clears only the list's objects, leaving its elements and the rep_paramlist row
                // in place.
                return localDM.ExecCommand("delete from rep_object where o_plid = {0}", new object[] { plid });
            }
            catch
            {
            }
            return false;
        }

        public static bool InsertElement(int paramListId, string fieldName, int isShow, int rowNum, int colNum, int sortInd)
        {
            try
            {
                // The field name is quoted as text, and the remaining values are numbers.
                return localDM.ExecCommand("insert into rep_ElementList(paramListRef, fieldName, isShow, rowNum, colNum, sortInd) " +
                                           "values ({0}, '{1}', {2}, {3}, {4}, {5})",
                                           new object[] { paramListId, EscapeSql(fieldName), isShow, rowNum, colNum, sortInd });

            }
            catch
            {
            }
            return false;
        }

        public static bool RemoveElements(int paramListId)
        {
            try
            {
                return localDM.ExecCommand("delete from rep_ElementList where paramListRef = {0}", new object[] { paramListId });
            }
            catch
            {
            }
            return false;
        }

        public static int InsertIntoVocab(string name, int gid, int param)
        {
            try
            {
                // The new id is one past the highest non-negative voc_id among voc_gid 0 rows,
                // whatever gid the row is then inserted with. For example, existing ids 1, 4 and 7
                // give 8.
                int newId = localDM.GetNumber("select max(voc_id)+1 from rep_vocab where voc_gid = 0 and voc_id >= 0");
                if (localDM.ExecCommand("insert into rep_vocab (voc_gid, voc_id, voc_txt, voc_param) values ({0},{1},'{2}',{3})",
                                         new object[] { gid, newId, EscapeSql(name), param }))
                    return newId;
                // -2 means the insert reported failure, while the -1 below means an exception;
                // GroupForm stores either one as its GroupId.
                return -2;
            }
            catch
            {
            }
            return -1;
        }

        public static int EditVocab(int id, int gid, string name, int param)
        {
            try
            {
                // Because voc_param is part of the match, the rename touches the row only when
                // param equals its stored parent. The result is 0 when ExecCommand returns true
                // and -1 otherwise.
                return localDM.ExecCommand("update rep_vocab set voc_txt = '{0}' where voc_gid = {1} and voc_id = {2} and voc_param = {3}",
                             new object[] { EscapeSql(name), gid, id, param }) ? 0 : -1;

            }
            catch
            {
            }
            return -1;
        }

        public static bool RemoveGroup(int id)
        {
            try
            {
                // Reports in this group lose their objects, element lists and parameter lists
                // first, in the same child-first order as RemoveReport.
                localDM.ExecCommand("delete from rep_object where o_plid in " +
                               "(select paramlistid from rep_paramlist where reportref in (select r_id from rep_report where r_gid = {0}))",
                               new object[] { id });
                localDM.ExecCommand("delete from rep_elementlist where paramlistref in " +
                               "(select paramlistid from rep_paramlist where reportref in (select r_id from rep_report where r_gid = {0}))",
                               new object[] { id });
                localDM.ExecCommand("delete from rep_paramlist where reportref in (select r_id from rep_report where r_gid = {0})",
                               new object[] { id });
                localDM.ExecCommand("delete from rep_report where r_gid = {0}", new object[] { id });

                // Child groups are voc_gid 0 rows whose voc_param is this id, and each is removed
                // recursively, with its reports, before this group's own row is deleted. For
                // example, group 5 with child 7 and grandchild 9 deletes vocab rows 9, then 7,
                // then 5.
                foreach (DataRow dr in localDM.ExecQryNE("select voc_id from rep_vocab where voc_gid = {0} and voc_param = {1}", 
                                                         new object[] { 0, id }).Rows)
                    RemoveGroup((int)dr["voc_id"]);
                localDM.ExecCommand("delete from rep_vocab where voc_gid = {0} and voc_id = {1}",
                                     new object[] { 0, id });
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static int File2Blob(string path, string name)
        {
            // Takes the id from GetMaxInt on rep_xls and stores the file under it.
            return File2Blob(path, name, localDM.GetMaxInt("x_id", "rep_xls"));
        }

        public static int File2Blob(string path, string name, int id)
        {
            // An id of -1 skips the insert and is returned unchanged, so callers can test for it.
            if (id != -1)
            {
                // The {0} placeholder stays in the SQL for Img2Blob, which receives the path along
                // with it. x_ext gets the extension without its dot, e.g. tpl.xlsx stores xlsx.
                localDM.Img2Blob(path, "insert into rep_xls (x_id, x_name, x_bytes, x_ext) values (" + id + ", '" + EscapeSql(name) +
                                 "', {0}, '" + EscapeSql(Path.GetExtension(path).Trim('.')) + "')");

            }
            return id;
        }

        public static bool DeleteBlob(int id)
        {
            try
            {
                return localDM.ExecCommand("delete from rep_xls where x_id = {0}", new object[] { id });
            }
            catch
            {
            }
            return false;
        }

        public static void UpdateBlob(string path, string name, int id)
        {
            // Keeps x_id and replaces the name and bytes; the {0} placeholder goes to
            // UpdateBlobFile together with the path.
            localDM.UpdateBlobFile(path, "update rep_xls set x_name = '" + EscapeSql(name) + "', x_bytes={0} where x_id=" + id);
        }

        public static long Blob2File(string path, int id, bool overide)
        {
            // The flag is passed to Blob2Image negated.
            return localDM.Blob2Image(path, "select x_bytes from rep_xls where x_id = " + id, !overide);
        }

        public static int GetVocParam(int voc_id, int type)
        {
            try
            {
                // type selects the voc_gid. A stored voc_param of 0 and any exception both return
                // 0.
                return localDM.GetNumber("select voc_param from rep_vocab where voc_id = {0} and voc_gid = {1}", voc_id, type);
            }
            catch
            {
            }
            return 0;
        }

        public static int GetParamGroup(int pid)
        {
            try
            {
                // As in GetVocParam, a p_gid of 0 and an exception both return 0.
                return localDM.GetNumber("select p_gid from rep_param where p_id = {0}", pid);
            }
            catch
            {
            }
            return 0;
        }

    }
}
