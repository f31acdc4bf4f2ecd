/*
 * Static helpers that read and change the report configuration tables through the shared localDM,
 * which must be assigned before any call. A report owns parameters in rep_paramlist, and each
 * parameter owns object ids in rep_object and display elements in rep_ElementList. The removal
 * methods delete children before parents because the child deletes find their rows through the
 * parent table. Report groups in rep_vocab nest through voc_param, and template files are stored
 * as blobs in rep_xls. Many methods catch exceptions and report failure through their return value
 * instead.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using System.IO;

namespace ARM
{
    /// <summary>
    /// Содержит доупльнительные функции для работы с отчетами:
    /// Выполение запроса
    /// Получение списка параметров в отчете
    /// Удаление параметра из отчета
    /// получение параметров отчета
    /// Добавление параметра в отчет
    /// получение списка параметров для визуализации в "ElementList"
    /// вставка параметров визуализации
    /// получение информации об отчете
    /// </summary>
    public abstract class ReportDataModule
    {
        /// <summary>
        /// Shared by every method in the class; nothing here assigns it.
        /// </summary>
        public static DM localDM;

        /// <summary>
        /// Doubles single quotes for values placed inside quoted SQL literals, so it's becomes
        /// it''s, and null stays null. Numeric arguments are not passed through it.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region PARAM UPDATE
        /// <summary>
        /// Добавить параметр в отчет
        /// </summary>
        /// <param name="paramListId">Идентификатор параметра</param>
        /// <param name="reportRef">Идентификатор отчета</param>
        /// <param name="paramRef">Идентификатор выбранной категории параметра в таблице "ELEMENTS"</param>
        /// <param name="paramCoord">Координаты начала параметра в excel</param>
        /// <param name="dataCoord">Координаты начала визуализации в excel</param>
        /// <param name="dataDirect">Способ визуализации Data- 0-столбец , 1-строка</param>
        /// <param name="objDirect">Способ визуализации объекта- 0-столбец , 1-строка</param>
        /// <param name="groupFieldName">Имя поля в ORACLE для разбивки объекта</param>
        /// <param name="useInsert">При значении 1 будет произведен вызов макроса insert excel фаила для вставки строк</param>
        /// <returns></returns>
        public static bool InsertParam(ref int paramListId, int reportRef,
           int paramRef, string paramCoord, string dataCoord, int dataDirect,
            int objDirect, string groupFieldName, int useInsert)
        {
            try
            {
                // The id is written back through ref before the insert, so the caller holds it
                // even when ExecCommand then returns false or throws.
                paramListId = localDM.GetMaxInt("paramListId", "rep_paramlist");
                return localDM.ExecCommand("insert into rep_paramlist (paramListId, reportRef, paramRef," +
                " paramCoord, dataCoord, dataDirect, objDirect, groupFieldName, useInsert) " +
                "values ({0},{1},{2},'{3}','{4}',{5},{6},'{7}',{8})",
                paramListId, reportRef, paramRef, EscapeSql(paramCoord), EscapeSql(dataCoord), dataDirect, objDirect, EscapeSql(groupFieldName), useInsert);
            }
            catch { return false; }
        }
        /// <summary>
        /// Редактировать параметр
        /// </summary>
        /// <param name="paramListId">Идентификатор параметра</param>
        /// <returns></returns>
        public static bool EditParam(int paramListId,
            int reportRef, int paramRef, string paramCoord, string dataCoord,
            int dataDirect, int objDirect, string groupFieldName, int useInsert)
        {
            try
            {
                // Overwrites every stored setting of the row, escaping the text values and
                // formatting the numbers directly.
                return localDM.ExecCommand("update rep_paramlist set reportRef = {0}, "
                + "paramRef = {1}, paramCoord = '{2}', dataCoord = '{3}', dataDirect = {4}, "
                + "objDirect = {5}, groupFieldName = '{6}', useInsert={7} where paramListId = {8}",
                reportRef, paramRef, EscapeSql(paramCoord), EscapeSql(dataCoord), dataDirect, objDirect, EscapeSql(groupFieldName), useInsert, paramListId);
            }
            catch { return false; }
        }
        public static bool RemoveReport(int reportId)
        {
            try
            {
                // Object and element rows are found through rep_paramlist, so they must go before
                // the paramlist rows. Only the result of the final delete of the report row is
                // returned.
                localDM.ExecCommand("delete from rep_object where o_plid in (select paramlistId from rep_paramlist where reportRef = {0})", reportId);
                localDM.ExecCommand("delete from rep_elementlist where paramlistref in (select paramlistId from rep_paramlist where reportRef = {0})", reportId);
                localDM.ExecCommand("delete from rep_paramlist where reportref = {0}", reportId);
                return localDM.ExecCommand("delete from rep_report where r_id = {0}", reportId);
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns a new DataSet whose result table is named by alias.
        /// </summary>
        public static System.Data.DataSet Exec(string alias, string sql, params object[] args)
        {
            DataSet ds = new DataSet();
            localDM.ExecQry(ds, alias, sql, args);
            return ds;
        }

        /// <summary>
        /// Получить общие параметры отчета по его Id
        /// </summary>
        /// <param name="report">Отчет с заданным Id</param>
        public static void GetReportParams(DbReport report)
        {
            try
            {
                DataSet localDS = new DataSet();
                // The left joins keep the report even when it has no group name or no template
                // file row.
                localDM.ExecQry(localDS, "GetReportParams", "select r.*, v.voc_txt, x.x_ext from rep_report r "
                    + "left join rep_vocab v on  r.r_gid = v.voc_id and v.voc_gid = 0 "
                    + "left join rep_xls x on x.x_id = r.r_xls where r.r_id = {0}", report.Id);
                // With no matching row, the thrown exception is swallowed by the empty catch and
                // the report keeps its previous values. A parse failure part way through leaves
                // the properties set so far changed.
                if (localDS.Tables["GetReportParams"].Rows.Count > 0)
                {
                    report.Name = localDS.Tables["GetReportParams"].Rows[0]["r_name"].ToString();
                    report.GroupName = localDS.Tables["GetReportParams"].Rows[0]["voc_txt"].ToString();
                    // Stored paths use '|' for backslashes, so "tpl|a.xls" becomes "tpl\a.xls".
                    report.TemplateFile = localDS.Tables["GetReportParams"].Rows[0]["r_template"].ToString().Replace('|', '\\');
                    report.Info = localDS.Tables["GetReportParams"].Rows[0]["r_info"].ToString();
                    report.GroupId = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_gid"].ToString());
                    report.PageNum = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_pagenum"].ToString());
                    report.DocMode = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_docmode"].ToString());
                    report.ReportXls = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_xls"].ToString());
                    report.UseSelect = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_choosefid"].ToString());
                    // Only the text "1" counts as true.
                    report.ArmTab = localDS.Tables["GetReportParams"].Rows[0]["r_isvedom"].ToString() == "1";

                    report.CopyRow = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_copyRow"].ToString());
                    report.CoordRow = localDS.Tables["GetReportParams"].Rows[0]["r_coordRow"].ToString();
                    report.CntTypeRow = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_cntTypeRow"].ToString());

                    report.CopyCol = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_copyCol"].ToString());
                    report.CoordCol = localDS.Tables["GetReportParams"].Rows[0]["r_coordCol"].ToString();
                    report.CntTypeCol = int.Parse(localDS.Tables["GetReportParams"].Rows[0]["r_cntTypeCol"].ToString());
                    report.Ext = localDS.Tables["GetReportParams"].Rows[0]["x_ext"].ToString();
                }
                else
                    throw new Exception("Ошибка при выполнении запроса");
            }
            catch { }
        }
        /// <summary>
        /// Получить максимальное количество объектов в параметрах отчета. В SQl запросе должны использоваться маркеры {0} - объекты
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public static int GetObjectCount(int reportId)
        {
            // максимальное количество объектов в параметрах
            int posCount = localDM.GetNumber("select coalesce(max(cnt), 0) as cnt from (select count(*) as cnt from rep_paramlist, rep_param, rep_vocab, rep_object where paramRef=p_id and p_gid=voc_id and voc_gid=1 and reportRef={0} and paramListId=o_plid group by paramListId) t", reportId);
            // The query counts objects for each parameter of the report whose group has voc_gid 1
            // and takes the largest count, so counts 3 and 5 give 5. When there are none, the
            // total number of t_fiders rows is used instead.
            if (posCount == 0)
                posCount = localDM.GetNumber("select count(*) as cnt from t_fiders");
            return posCount;
        }
        public static System.Data.DataSet GetGroupParams(string alias, int gid)
        {
            DataSet localDS = new DataSet();
            localDM.ExecQry(localDS, alias, "select * from rep_param where p_gid = {0} order by p_id", gid);
            return localDS;
        }
        public static System.Data.DataSet GetVocGroup(string alias, int voc_gid)
        {
            DataSet localDS = new DataSet();
            localDM.ExecQry(localDS, alias, "select * from rep_vocab where voc_gid = {0} order by voc_id", voc_gid);
            return localDS;
        }
        public static System.Data.DataSet GetParamElements(string alias, int pId)
        {
            DataSet localDS = new DataSet();
            // The union adds a pseudo element 'Без разбивки' with field 'nogroup', sorted first
            // through npp 0. That field name is the value DbParam treats as no grouping.
            localDM.ExecQry(localDS, alias, "(select paramRef, elementName, fieldName, 1 as npp from rep_paramElements e where paramRef = {0} "
                + "union select {0}, 'Без разбивки', 'nogroup', 0) order by npp, ElementName", pId);
            return localDS;
        }
        public static System.Data.DataSet GetElementList(string alias, int paramListId)
        {
            DataSet localDS = new DataSet();
            localDM.ExecQry(localDS, alias, "select * from rep_ElementList where paramListRef = {0}", paramListId);
            return localDS;
        }
        public static DataTable GetParamList(int reportId)
        {
            return localDM.ExecQryNE("select paramListId, p_name from rep_paramlist, rep_param where paramRef = p_id and reportRef = {0} order by paramListId", reportId);
        }
        /// <summary>
        /// Получить список параметров для избражения выделенных в окне параметров
        /// </summary>
        /// <param name="paramListId">ID видимого параметра</param>
        /// <returns></returns>
        public static DataTable GetElementsList(int paramListId)
        {
            // Turns isShow values 0 to 3 into display texts and leaves out rows with isShow 0, so
            // only shown elements are listed, sorted by name.
            return localDM.ExecQryNE("select ElementName, isShow, case isShow when 0 then 'Не выводить' when 1 then 'В заголовок' "
                                + "when 2 then 'В данные' when 3 then 'В данные один раз' else null end as isShowTxt "
                                + "from rep_ElementList el, rep_paramElements pe, rep_paramlist pl "
                                + "where el.FieldName = pe.FieldName and el.paramListRef = pl.paramListId "
                                + "and pe.paramRef = pl.paramRef "
                                + "and paramListId = {0} and isShow <> 0 order by ElementName", paramListId);
        }

        public static DataRow GetParam(int paramListId)
        {
            try
            {
                // Rows[0] throws when nothing matches; that case and any query failure return
                // null.
                return localDM.ExecQryNE("select * from rep_paramlist left join rep_param on p_id = paramRef where paramListId = {0}", paramListId).Rows[0];
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Получить список идентификаторов, которые используются в запросе вместо макроса {0}
        /// </summary>
        /// <param name="plId">Идентификатор параметра</param>
        /// <returns></returns>
        public static string GetObjectList(int plId)
        {
            try
            {
                // Starts from "0" so an empty table yields "0". Once rows exist, the list is
                // rebuilt from ids other than 0, so ids 7, 0 and 9 give "7, 9". A table holding
                // only id 0 gives an empty string, as does any failure.
                string objectsStr = "0, ";
                DataTable objTbl = GetObjectsTable(plId);
                if (objTbl.Rows.Count > 0)
                    objectsStr = "";
                foreach (DataRow row in objTbl.Rows)
                {
                    if (row[0].ToString() != "0")
                        objectsStr += row[0] + ", ";
                }
                return objectsStr.Trim(',', ' ');
            }
            catch { return ""; }
        }
        /// <summary>
        /// Получить список идентификаторов, которые используются в запросе вместо макроса {0}
        /// </summary>
        /// <param name="plId">Идентификатор параметра</param>
        /// <returns></returns>
        public static ArrayList GetObjectListArray(int plId)
        {
            // Filters the same way as GetObjectList but keeps the raw id values; after a failure,
            // the ids collected so far are returned.
            ArrayList objectsArray = new ArrayList();
            try
            {
                DataTable objTbl = GetObjectsTable(plId);
                foreach (DataRow row in objTbl.Rows)
                {
                    if (row[0].ToString() != "0")
                        objectsArray.Add(row[0]);
                }
            }
            catch { }
            return objectsArray;
        }

        /// <summary>
        /// Получить таблицу объектов из базы данных
        /// </summary>
        /// <param name="plId"></param>
        /// <returns></returns>
        private static DataTable GetObjectsTable(int plId)
        {
            // Only objects whose id also exists in t_fiders are returned.
            return localDM.ExecQryNE("select o_id, o_plid from rep_object, t_fiders where idFiders = o_id and o_plid = {0}", plId);
        }
        public static bool RemoveParam(int paramListId)
        {
            try
            {
                // Children are deleted first, then the parameter. The ExecCommand results are
                // ignored, so true only means nothing threw.
                localDM.ExecCommand("delete from rep_object where o_plid = {0}", paramListId);
                localDM.ExecCommand("delete from rep_ElementList where paramListRef = {0}", paramListId);
                localDM.ExecCommand("delete from rep_paramlist where paramListId = {0}", paramListId);
                return true;
            }
            catch { return false; }
        }
        public static bool InsertObjects(int plid, string objects)
        {
            try { 
                // добавление идентификатоов вместо макроса {0} в запросе
                // идентификаторы 
                if (!Regex.IsMatch(objects, @"^[\d\s,]*$"))
                    return false;
                // The pattern above admits only digits, whitespace and commas, including an empty
                // string; null throws and ends in false. A leading comma attaches the list to the
                // fixed 0, so "12,15" gives in (0,12,15) and an empty list gives in (0). Only ids
                // present in t_fiders are inserted.
                if (objects.Length != 0)
                    objects = "," + objects;
                return localDM.ExecCommand("insert into rep_object(o_id, o_plid) select idFiders, {0} from t_fiders where idFiders in (0{1})", plid, objects);
            }
            catch { }
            return false;
        }
        public static bool RemoveObjects(int plid)
        {
            try { return localDM.ExecCommand("delete from rep_object where o_plid = {0}", plid); }
            catch { }
            return false;
        }
        public static bool InsertElement(int paramListId, string fieldName, int isShow, int rowNum, int colNum, int sortInd)
        {
            try
            {
                // The field name is quoted and escaped. isShow, rowNum, colNum and sortInd are the
                // values DbParam reads back as show mode, target cell and sort index.
                return localDM.ExecCommand("insert into rep_ElementList(paramListRef, fieldName, isShow, rowNum, colNum, sortInd) values ({0}, '{1}', {2}, {3}, {4}, {5})",
                    paramListId, EscapeSql(fieldName), isShow, rowNum, colNum, sortInd);
            }
            catch { }
            return false;
        }
        public static bool RemoveElements(int paramListId)
        {
            try { return localDM.ExecCommand("delete from rep_ElementList where paramListRef = {0}", paramListId); }
            catch { }
            return false;
        }

        // Таблица rep_vocab
        public static int InsertIntoVocab(string name, int gid, int param)
        {
            try
            {
                // The new id is one more than the largest non-negative voc_id among voc_gid 0
                // rows, whatever gid is passed. Returns that id on success, -2 when ExecCommand
                // reports failure and -1 when anything throws.
                int id = localDM.GetNumber("select max(voc_id)+1 from rep_vocab where voc_gid = 0 and voc_id >= 0");
                return (localDM.ExecCommand("insert into rep_vocab (voc_gid, voc_id, voc_txt, voc_param) values ({0},{1},'{2}',{3})", gid, id, EscapeSql(name), param))
                    ? id : -2;
            }
            catch { }
            return -1;
        }
        public static int EditVocab(int id, int gid, string name, int param)
        {
            try
            {
                // gid, id and param must all match the stored row. Returns 0 when ExecCommand
                // reports success and -1 otherwise.
                return (localDM.ExecCommand("update rep_vocab set voc_txt = '{0}' where voc_gid = {1} and voc_id = {2} and voc_param = {3}", EscapeSql(name), gid, id, param))
                    ? 0 : -1;
            }
            catch { }
            return -1;
        }
        public static bool RemoveGroup(int id)
        {
            // Deletes the group's reports together with their parameters, objects and elements,
            // then recurses into each child group whose voc_param is this id, and deletes the
            // group's own vocab row last. Example: group 5 with child group 8 clears group 8 and
            // its row inside the call for 5, before row 5 is deleted. A failure in a child call is
            // caught there and does not stop the parent.
            try
            {
                // Element lists of the deleted parameters are removed here, as in
                // RemoveReport.
                localDM.ExecCommand("delete from rep_object where o_plid in (select paramlistid from rep_paramlist where reportref in (select r_id from rep_report where r_gid = {0}))", id);
                localDM.ExecCommand("delete from rep_elementlist where paramlistref in (select paramlistid from rep_paramlist where reportref in (select r_id from rep_report where r_gid = {0}))", id);
                localDM.ExecCommand("delete from rep_paramlist where reportref in (select r_id from rep_report where r_gid = {0})", id);
                localDM.ExecCommand("delete from rep_report where r_gid = {0}", id);
                DataTable tbl = localDM.ExecQryNE("select voc_id from rep_vocab where voc_gid = {0} and voc_param = {1}", 0, id);
                foreach (DataRow row in tbl.Rows)
                {
                    // voc_id is unboxed as int, so the column must come back as Int32; otherwise
                    // the parent call fails and keeps its own row.
                    RemoveGroup((int)row["voc_id"]);
                }
                localDM.ExecCommand("delete from rep_vocab where voc_gid = {0} and voc_id = {1}", 0, id);
                return true;
            }
            catch { }
            return false;
        }
        // Таблица rep_xls
        public static int File2Blob(string path, string name)
        {
            // This reads the next id from rep_xls, the table the insert writes to.
            return File2Blob(path, name, localDM.GetMaxInt("x_id", "rep_xls"));
        }
        /// <summary>
        /// The extension is stored without its dot, so "plan.xlsx" gives "xlsx", and the name goes
        /// through EscapeSql. The {0} marker is left for Img2Blob to fill, and the id passed in is
        /// returned unchanged.
        /// </summary>
        public static int File2Blob(string path, string name, int id)
        {
            // если id==-1 записи отчета еще не присваен x_id и файл еще не записан в bytes - полея,
            // запись будет добавлена позже
            // если id!=-1 необходимо добавить запись в rep_xlsпри создании запись
            if (id != -1)
                localDM.Img2Blob(path, "insert into rep_xls (x_id, x_name, x_bytes, x_ext) values (" + id + ", '"
                    + EscapeSql(name) + "', {0}, '" + Path.GetExtension(path).Trim('.') + "')");
            return id;
        }
        public static bool DeleteBlob(int id)
        {
            try { return localDM.ExecCommand("delete from rep_xls where x_id = {0}", id); }
            catch { return false; }
        }
        public static void UpdateBlob(string path, string name, int id)
        {
            // Replaces the name and bytes and leaves the stored x_ext as it is.
            localDM.UpdateBlobFile(path, "update rep_xls set x_name = '" + EscapeSql(name) + "', x_bytes={0} where x_id=" + id);
        }

        // Рабоата с типом ссылки
        public static long Blob2File(string path, int id, bool overide)
        {
            // The overide flag is passed to Blob2Image negated, and the id is concatenated into
            // the SQL as a number.
            return localDM.Blob2Image(path, "select x_bytes from rep_xls where x_id = " + id, !overide);
        }

        public static int GetVocParam(int voc_id, int type)
        {
            // Exceptions give 0, so a stored 0 and a failure return the same value.
            try { return localDM.GetNumber("select voc_param from rep_vocab where voc_id = {0} and voc_gid = {1}", voc_id, type); }
            catch { }
            return 0;
        }
        public static int GetParamGroup(int pid)
        {
            try { return localDM.GetNumber("select p_gid from rep_param where p_id = {0}", pid); }
            catch { }
            return 0;
        }
        #endregion
    }
}
