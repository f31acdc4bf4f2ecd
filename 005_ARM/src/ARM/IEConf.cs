/*
 * Moves configuration data between the database, SQL text and spreadsheet workbooks. ExportTbl
 * with MakeInsertSQL turns the rows of one table into an INSERT script. ExportConfToExcel fills a
 * template workbook with each feeder's tree path, receive groups and current node parameters.
 * ImportConfFromExcel and ImportCalcFidersFromExcel read such a workbook back into t_ConfTree and
 * the tables hanging off it. Both imports switch the thread culture to en-US, copy the sheets into
 * object arrays and close the file before writing anything, then do every write inside one dm
 * transaction. CreatePort and the small string helpers exist only to serve the configuration
 * import.
 */
using System;
using System.Data;
using System.Collections;                    //Hashtable
using System.IO;                             // Path
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Office;                                //MS Office
using System.Windows.Forms;

using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// All members are static and the class keeps no fields, so nothing carries over between calls;
    /// each method works only with the dm and document objects it receives, or, for the Excel
    /// export, with the one returned by ATableDocument.GetInstance.
    /// </summary>
    class IEConf
    {
        /// ------------------------------------------------------------------------
        /// <summary>
        /// Подготовка конфигурации к экспорту
        /// </summary>
        /// ------------------------------------------------------------------------
        public static string[] ExportTbl(DM dm, string TblName, string where, int baseType)
        {
            // ExportTbl returns a script in three parts: a marker line with the database type and
            // the table name, an optional delete statement for tables whose name starts with d_,
            // and one INSERT per row matched by the where text; when no row matches, only the
            // marker line comes back.
            DataSet ds = new DataSet();
            List<string> sqls;
            string selectSql;

            sqls = new List<string>();
            // The marker starts with --, which SQL treats as a comment, so it is ignored if the
            // script is run as it stands. For a table t_x the line reads --[TYPE:t_x], where TYPE
            // is MainVar.cDB_TYPE.
            sqls.Add("--[" + MainVar.cDB_TYPE + ":" + TblName + "]");

            // The {0} in this text is left as a slot for the column list. Here it receives "*",
            // and InsertCleanSqls passes the same text with "max(dt)" and "min(dt)", so the where
            // argument has to make sense for all three selects.
            selectSql = "select {0} from " + TblName + " " + where;
            dm.ExecQry(ds, TblName, selectSql, "*");

            // The delete statement is built only when rows were found, because its two date bounds
            // come from those rows.
            if (ds.Tables[TblName].Rows.Count > 0)
            {
                InsertCleanSqls(dm, TblName, selectSql, baseType, sqls);
            }
            
            // Rows are turned into INSERTs in the order the select returned them, and the same
            // baseType is passed on each time so that every date is written in the target
            // database's format.
            for (int i = 0; i < ds.Tables[TblName].Rows.Count; i++)
            {
                sqls.Add(MakeInsertSQL(ds.Tables[TblName], ds.Tables[TblName].Rows[i], TblName, baseType));
            }

            return sqls.ToArray();
        }

        /// <summary>
        /// Adds nothing for any table whose name does not start with d_. For a d_ table it adds one
        /// delete that clears the dt range of the exported rows, so running the script replaces
        /// that range instead of stacking duplicates.
        /// </summary>
        private static void InsertCleanSqls(DM dm, string tblName, string selectSql, int baseType, List<string> sqlLst)
        {
            if (tblName.StartsWith("d_"))
            {
                // Both bounds are read through the same select as the export, so they cover
                // exactly the exported rows. The casts need dt to come back as a date value.
                DateTime v_date_end = (DateTime)dm.GetObject(selectSql, "max(dt)");
                DateTime v_date_start = (DateTime)dm.GetObject(selectSql, "min(dt)");
                // Both ends are inclusive. If the exported rows span dt from A to B, every row of
                // the table with dt from A to B is deleted before the inserts run, including rows
                // that the where text did not select.
                sqlLst.Add(string.Format("delete from {0} where dt >= {1} and dt <= {2}", tblName, MainVar.DateToDateTimeFormat(v_date_start, MainVar.UsedDB[baseType].dbType), MainVar.DateToDateTimeFormat(v_date_end, MainVar.UsedDB[baseType].dbType)));
            }
        }

        /// <summary>
        /// Преобразование строки таблицы в строку sql-предложения INSERT INTO .. 
        /// </summary>
        /// <param name="tbl">таблица</param>
        /// <param name="row">строка</param>
        /// <param name="tab_name">название таблицы</param>
        /// <param name="baseType">тип БД (значение из списка TargClientsForm.BaseTypes) </param>
        public static string MakeInsertSQL(DataTable tbl, DataRow row, string tab_name, int baseType)
        {
            // Builds the column list and the value list in the same column order, so each value
            // lines up with its name. Example: columns id (int), name (string) and dt (DateTime)
            // holding 5, a'b and DBNull give INSERT INTO t (id,name,dt) VALUES(5,'a''b',null).
            string res = "INSERT INTO " + tab_name + " (";
            int i;

            // Имена полей
            for (i = 0; i <= tbl.Columns.Count - 1; i++)
            {
                // Every name except the last is followed by a comma; the last one closes the list
                // and opens VALUES(. A table with no columns leaves only the opening text.
                if (i < tbl.Columns.Count - 1)
                    res += tbl.Columns[i].ColumnName + ",";
                else
                    res += tbl.Columns[i].ColumnName + ") VALUES(";
            }

            // Значения полей
            for (i = 0; i <= tbl.Columns.Count - 1; i++)
            {
                // The case is chosen by the full CLR type name of the column. Only String and
                // DateTime get special handling; every other type is written as its ToString text.
                switch (tbl.Columns[i].DataType.ToString())
                {
                    case "System.String":
                        // Strings are always quoted, with each single quote doubled.
                        // Convert.ToString turns DBNull into an empty string, so a null text cell
                        // comes out as '' rather than null.
                        res += "'" + Convert.ToString(row[i]).Replace("'", "''") + "'";
                        break;

                    case "System.DateTime":
                        // DBNull.ToString() is empty, which is how a missing date is recognised
                        // and written as null. A present date is cast back to DateTime and
                        // formatted for MainVar.UsedDB[baseType].dbType.
                        string dd = row[i].ToString();
                        if (dd == "")
                            dd = "null";
                        else
                            dd = MainVar.DateToDateTimeFormat((DateTime)row[i], MainVar.UsedDB[baseType].dbType);

                        res += dd;
                        break;

                    default:
                        // Numbers and other values go in unquoted as their ToString text. An empty
                        // text, which DBNull gives, becomes the keyword null.
                        string s = row[i].ToString();
                        if (s == "")
                            s = "null";
                        res += s;
                        break;
                }

                // A comma follows every value except the last, which closes the VALUES list.
                if (i < tbl.Columns.Count - 1)
                    res += ",";
                else
                    res += ")";
            }

            return (res);
        }

        /// ------------------------------------------------------------------------------------------
        /// <summary> Создание файла Excel для экспорта конфигурации </summary>
        /// <param name="Fiders">Перечень ID фидеров для экспорта</param>
        public static void ExportConfToExcel(DM dm, string Fiders)
        {
            //Докуим.EM-15019. Импорт и экспорт конфигурации из Excel.
            ATableDocument dotConf = ATableDocument.GetInstance();
            // Without a table document nothing can be built, so the user gets the message and the
            // method returns before any query runs.
            if (dotConf == null)
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mTableEditorErr + " " + ARM.Properties.CommonResource.cExpTablNo);
                return;
            }

            //Проверяем наличие файла шаблона
            string TemplPath = Application.StartupPath + @"\Reports\Templates\ExportConf." + dotConf.GetDefaultTemplateExt();
            // The template is ExportConf under Reports\Templates in the startup folder, with
            // whatever extension the document object reports as its default. If the file is
            // missing, the message shows the full path and the export stops.
            if (!File.Exists(TemplPath))
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mReportNotFound + " " + TemplPath, "");
                return;
            }

            //выборка данных
            DataSet ds = new DataSet();
            // The empty tree column comes first, at ordinal 0, and is filled below. Fiders is
            // placed as-is inside in(...), so it must be a comma-separated list of feeder ids.
            dm.ExecQry(ds, "export", "select '' as tree, v.* from v_conf_export v where idFiders in ({0:G})", Fiders);
            //Подготовка полей для создания колонок
            //Определяем, сколько колонок и их названия нужны для вывода иерархии
            int maxlevel = 0;
            // maxColumns keeps the path text of the deepest row. Its levels decide which hierarchy
            // columns are added to the table.
            string maxColumns = "";
            string[] aCols;
            // For each exported row, the walk starts at the parent of the row's FIDER node and
            // climbs t_ConfTree through parentref until it reaches 0. The feeder itself is never
            // part of the path.
            foreach (DataRow dr in ds.Tables["export"].Rows)
            {
                //Получаем иерархию для текущей строки
                int currId = dm.GetNumber("select ParentRef from t_ConfTree where ObjRef={0} and TypeDenom='FIDER'", dr["idFiders"]);
                // prop stays empty for the first ancestor and is "|" after that, so the separator
                // only appears between levels.
                string tree = "";
                string prop = "";
                int level = 0; // Уровень вложенности конфтрии
                while (currId != 0)
                {
                    Dictionary<string, object> rowDictionary = dm.GetDictionary(string.Format("select * from t_ConfTree where idNode={0}", currId));
                    string type = rowDictionary["TypeDenom"].ToString();  // Тип узла (тип 1-го уровня)
                    string name = rowDictionary["nodename"].ToString();   // Наименование узла
                    string sort = rowDictionary["sortnum"].ToString();    // Сорт. номер
                    currId = int.Parse(rowDictionary["parentref"].ToString());
                    // Each ancestor is put in front, so the text reads from the root downwards.
                    // Example: a feeder under SITE sort 3 named North, which sits under AREA sort
                    // 1 named Main, gives AREA=[1]Main|SITE=[3]North with level 2.
                    tree = type + "=" + "[" + sort + "]" + name + prop + tree;
                    prop = "|";
                    level++;
                }
                dr["tree"] = tree;
                // Only a strictly deeper path replaces the current maximum, so among rows of equal
                // depth the first one read decides the columns.
                if (level > maxlevel)
                {
                    maxlevel = level;
                    maxColumns = tree;
                }
            }

            //Вставляем в итоговый набор колонки иерархии
            //При этом для читаемости вставляем перед каждой колонкой иерархии ее номер
            //(т.к. номер не выводится в Excel колонка переносится на второй план)
            aCols = maxColumns.Split('|');
            // Counting starts at 1 so that the hierarchy columns follow the tree column. Each
            // level gets a _NUM column and then a name column. Example: AREA=..|SITE=.. gives the
            // order tree, AREA_NUM, AREA, SITE_NUM, SITE, followed by the view's own columns.
            int iCol = 1;
            foreach (string cols in aCols)
            {
                // Only the type part before = names the column; the sort number and the name stay
                // in the path text for the next loop.
                string curCol = cols.Split('=')[0];
                ds.Tables["export"].Columns.Add(curCol + "_NUM");
                ds.Tables["export"].Columns[curCol + "_NUM"].SetOrdinal(iCol++);
                ds.Tables["export"].Columns.Add(curCol);
                ds.Tables["export"].Columns[curCol].SetOrdinal(iCol++);
            }

            // Заполняем значения для колонок иерархии
            foreach (DataRow dr in ds.Tables["export"].Rows)
            {
                // aCols is reused here and ends up holding the levels of the last row, which the
                // parameter step below relies on.
                aCols = dr["tree"].ToString().Split('|');
                foreach (string cols in aCols)
                {
                    string cur_level = cols.Split('=')[0];
                    string cur_name = cols.Split('=')[1];
                    // The sort number is the text between the leading [ and the first ], and it is
                    // then cut out of the name. Example: [3]North gives cur_level_num 3 and
                    // cur_name North.
                    string cur_level_num = cur_name.Substring(1, cur_name.IndexOf("]") - 1);
                    cur_name = cur_name.Replace("[" + cur_level_num + "]", "");

                    // A row whose path has a type that the deepest row did not have cannot be
                    // placed in a column. The user is told and the method returns before the
                    // workbook is opened.
                    if (!ds.Tables["export"].Columns.Contains(cur_level))
                    {
                        Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.cErrDiff, "");
                        return;
                    }

                    dr[cur_level + "_NUM"] = cur_level_num;
                    dr[cur_level] = cur_name;
                }
            }

            // Докуим EM-15887: Экспорт конфигурации - Добавление в Отчет групп приема для точек приема в одну колонку
            // при формировании отчета вывести группы в одну колонку, разделяя их символом |
            foreach (DataRow dr in ds.Tables["export"].Rows)
            {
                // The port column holds "-" or stays empty when a feeder has no receive point;
                // such rows keep their grp value from the view.
                string idPort = dr["idPorts"].ToString();
                if (idPort != "-" && idPort != string.Empty)
                {
                    //Получаем иерархию групп для текущей строки
                    int currId = dm.GetNumber("select parentRef from t_reqTree where TypeNode='PORT' and ObjRef={0}", idPort);
                    // The receive groups are collected from the port's parent upwards, nearest
                    // group first. Example: a port in G2 inside G1 gives G2|G1. CreatePort reads
                    // this list from its end, so the import rebuilds the chain starting at the
                    // root.
                    string grp = "";
                    string prop = "";
                    while (currId != 0)
                    {
                        Dictionary<string, object> rowDictionary = dm.GetDictionary(string.Format("select * from t_reqTree where idNode={0}", currId));
                        grp = grp + prop + rowDictionary["namenode"].ToString();
                        prop = "|";
                        currId = int.Parse(rowDictionary["parentref"].ToString());
                    }
                    //заполняем колонку
                    dr["grp"] = grp;
                }
            }
            
            // выборка параметров
            DataSet ds1 = new DataSet();
            // dsParam has one column per TYPE|PARAM pair and one row per exported row, plus a
            // leading header row. The name column, not a column map, ties the values to a node
            // type.
            DataSet dsParam = new DataSet();
            dsParam.Tables.Add("param");
            // Parameter columns are collected for the level types of the last processed row, plus
            // FIDER and METER, which are never part of the path because the walk starts above the
            // feeder.
            List<string> srcList = new List<string>(aCols);
            srcList.Add("FIDER=");
            srcList.Add("METER=");
            foreach (string st in srcList)
            {
                // Hint parameters and names starting with IBS_ are left out, and the order by puts
                // each type's columns in name order.
                string typeDenom = st.Split('=')[0];
                dm.ExecQry(ds1, "param", @"
select ps.paramdenom from sp_typenodeparamset ps join sp_typenodeparam tp on ps.paramdenom=tp.paramdenom
  where typedenom = '{0}' and tp.ishint=0 and ps.paramdenom not like 'IBS_%' order by paramdenom", typeDenom); //IBS_* исключается - докуим. EM-17812
                foreach (DataRow dr in ds1.Tables["param"].Rows)
                {
                    string colName = dr["paramdenom"].ToString();
                    dsParam.Tables["param"].Columns.Add(typeDenom + "|" + colName);
                }
            }
            // The first row repeats the column names. It becomes the header of the second sheet,
            // which is why parameter row i+1 belongs to export row i.
            DataRow drHeader = dsParam.Tables["param"].Rows.Add();
            foreach (DataColumn dc in dsParam.Tables["param"].Columns)
            {
                drHeader[dc] = dc.ColumnName;
            }
            // Every exported row adds one parameter row, even when no node is found, so the two
            // tables stay aligned by position.
            foreach (DataRow dr in ds.Tables["export"].Rows)
            {
                // Получаем ID счетчика
                int idNode = dm.GetNumberNE("select idNode from t_ConfTree where ObjRef={0}fgetidschet({1}, null) and TypeDenom='METER'", MainVar.FuncPrefix, dr["idFiders"]);
                // A row whose feeder has no meter node, so the lookup gives 0 or less, reads its
                // parameters starting from the FIDER node.
                if (idNode <= 0)
                {
                    // Если счетчика не существует, работаем с фидером
                    idNode = dm.GetNumberNE("select idNode from t_ConfTree where ObjRef={0} and TypeDenom='FIDER'", dr["idFiders"]);
                }
                drHeader = dsParam.Tables["param"].Rows.Add();
                // Загружаем значения текущих параметров
                while (idNode > 0)
                {
                    // For the current node, takes each parameter's latest non-null value dated no
                    // later than now. The walk then moves to the parent, so ancestors fill the
                    // columns of their own type; if two levels share a type, the higher one writes
                    // last and wins.
                    dm.ExecQry(ds1, "val", @"
select * from t_nodeparam p1 left join t_conftree t on t.idnode=p1.idnode
 where p1.idnode={0} and paramval is not null 
       and dateval =(select max(dateval) from t_nodeparam p2 where p2.idnode=p1.idnode and p1.paramdenom=p2.paramdenom and p2.dateval<={1})
  order by p1.paramdenom", idNode, MainVar.DateToDateTimeFormat(DateTime.Now));
                    foreach (DataRow dr1 in ds1.Tables["val"].Rows)
                    {
                        // Values whose TYPE|PARAM has no column, such as hint or IBS_ parameters,
                        // are skipped.
                        if (dsParam.Tables["param"].Columns.Contains(dr1["typedenom"].ToString() + "|" + dr1["paramdenom"]))
                            drHeader[dr1["typedenom"].ToString() + "|" + dr1["paramdenom"]] = dr1["paramval"].ToString();
                    }
                    // Переходим к родительскому элем.
                    idNode = dm.GetNumber("select ParentRef from t_ConfTree where idNode={0}", idNode);
                }
            }

            // The id columns and the path text were only needed to build the data and are dropped
            // before anything is written.
            ds.Tables["export"].Columns.Remove("idfiders");
            ds.Tables["export"].Columns.Remove("tree");
            ds.Tables["export"].Columns.Remove("idPorts");

            //Создаем файл и заполняем
            try
            {
                // Everything from here on runs inside try so that the finally block shows and
                // releases the document even if filling fails.
                dotConf.Create(TemplPath);

                // GetRangeValues takes the first column and row, then the last column and row, so
                // [1,1] is cell J1 of the template. If J1 does not mention EIC, the eiccode column
                // is dropped from the data. If J1 does but the view has no eiccode, template
                // column J is removed so that the other columns stay in place.
                if (!dotConf.GetRangeValues(10, 1, 11, 2)[1, 1].ToString().Contains("EIC"))
                {
                    // Если в шаблоне нет колонки "EIC" - не экспортировать ее.
                    if (ds.Tables["export"].Columns.Contains("eiccode"))
                        ds.Tables["export"].Columns.Remove("eiccode");
                }
                else if (!ds.Tables["export"].Columns.Contains("eiccode"))
                    dotConf.RemoveRange("J:J", ATableDocument.DeleteMode.Left);



                // Template columns A to F are removed. Then one column is copied in for each data
                // column to the left of sortNumFider, taken from the rightmost one back to ordinal
                // 0, with row 1 set to that column's name, so the header matches the hierarchy
                // columns that vary per export.
                dotConf.RemoveRange("A:F", ATableDocument.DeleteMode.Left);
                for (int i = ds.Tables["export"].Columns["sortNumFider"].Ordinal - 1; i >= 0; i--)
                {
                    dotConf.CopyRange("A:A", 1, AOfficeDocument.InsertMode.Right);
                    dotConf.SetCellValue(1, 1, ds.Tables["export"].Columns[i].ColumnName);
                }

                // The whole table is copied into one array and written in a single range call
                // starting at row 2, below the header. The array is 0-based while the sheet
                // coordinates are 1-based.
                int rows = ds.Tables["export"].Rows.Count;
                int cols = ds.Tables["export"].Columns.Count;
                object[,] values = new object[rows, cols];
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        values[i, j] = ds.Tables["export"].Rows[i][j];
                    }
                }

                dotConf.SetRangeValue(2, 1, rows + 1, cols, values);

                // Формат книги
                //Удаляем из отчета поля, которые не будут использоваться при обновлении конфиругации из EXCEL
                ds.Tables["export"].Columns.Remove("sortnumfider");
                // After sheet 1 is written, the table is reshaped for the left block of sheet 2.
                // Columns that the update from Excel does not use are dropped, and FIDER, SERIAL
                // and EIC become the header names that ImportConfFromExcel searches for.
                ds.Tables["export"].Columns.Remove("etype");
                ds.Tables["export"].Columns.Remove("nametype");
                ds.Tables["export"].Columns.Remove("koefi");
                ds.Tables["export"].Columns.Remove("koefu");
                // ToList takes a copy first, because removing columns while the collection itself
                // is being enumerated would throw.
                ds.Tables["export"].Columns.Cast<DataColumn>().Where(c => c.ColumnName.Contains("_NUM")).ToList().ForEach(c =>
                {
                    ds.Tables["export"].Columns.Remove(c);                 // удаляю уровни вложенности
                });
                ds.Tables["export"].Columns["namefider"].ColumnName = "FIDER";
                ds.Tables["export"].Columns["serial"].ColumnName = "SERIAL";
                if (ds.Tables["export"].Columns.Contains("eiccode"))
                    ds.Tables["export"].Columns["eiccode"].ColumnName = "EIC";
                // Заполнение 2-ого листа
                rows = dsParam.Tables["param"].Rows.Count;
                // The lookup by "serial" still finds the column renamed to SERIAL, since
                // DataColumnCollection falls back to a case-insensitive match. The left block runs
                // up to and including SERIAL; for example, AREA, SITE, FIDER, SERIAL gives cols1 =
                // 4.
                int cols1 = ds.Tables["export"].Columns["serial"].Ordinal + 1;
                int cols2 = dsParam.Tables["param"].Columns.Count;
                cols = cols1 + cols2;
                // Row 0 of the array combines the export column names with the parameter header
                // row. Each later row i joins export row i-1 with parameter row i, and the two
                // tables were kept aligned above for this.
                values = new object[rows, cols];
                for (int i = 0; i < cols1; i++)
                {
                    values[0, i] = ds.Tables["export"].Columns[i].ColumnName;
                }
                for (int j = 0; j < cols2; j++)
                {
                    values[0, cols1 + j] = dsParam.Tables["param"].Rows[0][j];
                }
                for (int i = 1; i < rows; i++)
                {
                    for (int j = 0; j < cols1; j++)
                    {
                        values[i, j] = ds.Tables["export"].Rows[i - 1][j];
                    }
                    for (int j = 0; j < cols2; j++)
                    {
                        values[i, cols1 + j] = dsParam.Tables["param"].Rows[i][j];
                    }
                }
                // Only an MsExcel document gets the second sheet; other document types end with
                // just the main sheet.
                if (dotConf is MsExcel)
                {
                    dotConf.OpenSheet(2);
                    dotConf.SetRangeValue(1, 1, rows, cols, values);
                }
            }
            finally
            {
                // Runs on every path once the try has started, including when filling throws.
                dotConf.Show();
                dotConf.Release();
            }
        }

        /// <summary>
        /// Cut 100 length string
        /// </summary>
        private static string Cut100(string s)
        {
            // Trims the text, replaces single quotes with backquotes so it can sit between quotes
            // in the SQL built by hand, and keeps at most 100 characters. Example: " a'b " becomes
            // a`b.
            s = s.Trim().Replace("'", "`");
            if (s.Length > 100)
                return s.Remove(100);
            else
                return s;
        }

        private static string Cut16(object o)
        {
            // Null gives an empty string; otherwise the trimmed text is cut to 16 characters.
            // Quotes are left alone, so callers that put the result into SQL wrap it in SqlStr.
            if (o == null)
                return "";
            string s = o.ToString().Trim();
            if (s.Length > 16)
                return s.Remove(16);
            else
                return s;
        }

        private static string SqlStr(object o)
        {
            // Doubles single quotes so the value can go between quotes in a statement; null gives
            // an empty string.
            return o == null ? "" : o.ToString().Replace("'", "''");
        }

        private static string SqlNum(object o)
        {
            // Returns the trimmed text unchanged and only checks it. An empty value passes, and
            // anything else must parse as an invariant-culture float. Example: 12.5 and 1e3 pass,
            // while 1,5 throws a FormatException that carries the text, which the import's row
            // handler logs as a failed row.
            string s = o == null ? "" : o.ToString().Trim();
            double d;
            if (s != "" && !double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                throw new FormatException(s);
            return s;
        }

        private static string Cut100Obj(object o)
        {
            // Does the same as Cut100 but takes an object, so sheet cells that are null become an
            // empty string instead of throwing.
            if (o == null)
                return "";
            string s = o.ToString().Trim();
            s = s.Replace("'", "`");
            if (s.Length > 100)
                return s.Remove(100);
            else
                return s;
        }

        /// <summary>
        ///  Создание фидера, прибора, порта по данным файла  Excel
        /// </summary>
        public static bool ImportConfFromExcel(DM dm, string FileName, DateTime DtStart, int idGrCOM, ecLogger Logger, ATableDocument doc, bool originalName)
        {
            //смена культуры для корректного преобразования double -> string при сравнении наименований параметров.
            var currCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // en-US makes numbers read from cells turn into text with a dot, which the comparisons
            // and SqlNum checks expect. The finally block at the end puts the previous culture
            // back on every exit.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                //Открываем файл
                if (!doc.Create(FileName))
                {
                    Logger.ToLog(ARM.Properties.CommonResource.cErrOpenFile, MsgType.ERROR);
                    return false;
                }
                // The where 1=2 returns no rows and serves only to give the import table the
                // column set of the export view.
                DataSet dsMeter = new DataSet();
                //выборка данных
                dm.ExecQry(dsMeter, "import", "select * from v_conf_export where 1=2");

                // GetLastUsedCellXY gives the used column count first and the row count second. A
                // used range that reaches 256 columns or 65536 rows, the sheet limits of older
                // Excel files, is read as 100 columns and 10000 rows instead.
                int[] geomXY = doc.GetLastUsedCellXY();
                int colCnt = geomXY[0] == 256 ? 100 : geomXY[0];
                int rowCnt = geomXY[1] == 65536 ? 10000 : geomXY[1];

                // определение наличия колонки EIC      
                object[,] head = doc.GetRangeValues(1, 1, colCnt, 1);
                // Header cells are indexed [1, column]. Any header that contains EIC switches on
                // the EIC handling below and the feeder-name offset on the second sheet.
                bool EICExist = false;
                for (int i = 1; i <= colCnt; i++)
                    if (head[1, i] != null && head[1, i].ToString().Contains("EIC"))
                    {
                        EICExist = true;
                        break;
                    }

                // The import table's columns must match the sheet's columns by position. A sheet
                // without EIC therefore drops eiccode from the table, and a sheet with EIC whose
                // view lacks eiccode loses column J before its cells are read.
                if (!EICExist)
                {
                    if (dsMeter.Tables["import"].Columns.Contains("eiccode"))
                        dsMeter.Tables["import"].Columns.Remove("eiccode");
                }
                else
                {
                    if (!dsMeter.Tables["import"].Columns.Contains("eiccode"))
                        doc.RemoveRange("J:J", ATableDocument.DeleteMode.Left);
                }

                //Загрузка в память данных из первого листа
                object[,] values = doc.GetRangeValues(1, 1, colCnt, rowCnt);
                // The first sheet is read as [row, column], both starting at 1.
                if (values == null)
                {
                    Logger.ToLog(ARM.Properties.CommonResource.cErrLoadDataFromFile, MsgType.ERROR);
                    return false;
                }

                //Загрузка в память данных из второго листа
                object[,] values2 = null;
                // The second sheet is optional. Any failure while opening or reading it leaves
                // values2 null, and the parameter step is skipped without an error.
                try
                {
                    doc.OpenSheet(2);
                    int[] geomXY2 = doc.GetLastUsedCellXY();
                    int colCnt2 = geomXY2[0] == 256 ? 100 : geomXY2[0];
                    int rowCnt2 = geomXY2[1] == 65536 ? 10000 : geomXY2[1];
                    values2 = doc.GetRangeValues(1, 1, colCnt2, rowCnt2);
                }
                catch { }

                // The file is saved and closed before any database work, so everything after this
                // reads only the in-memory arrays.
                doc.Save(FileName);
                doc.Close();

                //Определяем реальный размер книжного блока
                for (int i = 1; i <= colCnt; i++)
                {
                    // The real width ends before the first empty header cell. Example: headers in
                    // columns 1 to 34 with column 35 empty give colCnt 34.
                    if (values[1, i] == null || string.IsNullOrEmpty(values[1, i].ToString()))
                    {
                        colCnt = i - 1;
                        break;
                    }
                }

                //Определяем, сколько колонок надо для иерархии
                int ExpColNum = dsMeter.Tables["import"].Columns.Count - 2; //2 служебные колонки
                // The leftmost colCnt - ExpColNum columns are hierarchy columns. Example: a view
                // with 30 columns gives ExpColNum 28, so a sheet with 34 headed columns has 6
                // hierarchy columns, three number and name pairs.
                int CurCol = 0;
                // For each hierarchy header that is not a _NUM header, a TYPE_NUM column and a
                // TYPE column are added at the front in sheet order. Any header that is not a type
                // known to sp_typenode ends the import before the transaction starts.
                for (int i = 0; i < colCnt - ExpColNum; i++)
                {
                    string ColName = values[1, i + 1].ToString();
                    // цикл прерывается при достижении колонки с "№"
                    if (ColName.Contains("№"))
                        break;

                    //докуим. EM-14113. Переход на новые шаблоны Excel -> _NUM не должен заноситься в DataSet
                    if (!ColName.Contains("_NUM"))
                    {
                        if (dm.GetNumber("select count(*) from sp_typenode where TypeDenom='{0}'", SqlStr(ColName)) == 0)
                        {
                            Logger.ToLog(ARM.Properties.CommonResource.cErrStructFile + " " + ColName, MsgType.ERROR);
                            return false;
                        }
                        //generate _Num column1
                        dsMeter.Tables["import"].Columns.Add(ColName + "_NUM");
                        dsMeter.Tables["import"].Columns[ColName + "_NUM"].SetOrdinal(CurCol++);
                        //generate column2
                        dsMeter.Tables["import"].Columns.Add(ColName);
                        dsMeter.Tables["import"].Columns[ColName].SetOrdinal(CurCol++);
                    }
                }

                //Приводим CALLNUM к текстовому виду
                int idx = dsMeter.Tables["import"].Columns["callnum"].Ordinal;
                // callnum and then serial are recreated at their old position as plain string
                // columns, so numeric cells such as phone numbers or serials load as text instead
                // of failing a typed column.
                dsMeter.Tables["import"].Columns["callnum"].ColumnName = "tmp";
                dsMeter.Tables["import"].Columns.Add("callnum");
                foreach (DataRow dr in dsMeter.Tables["import"].Rows)
                    dr["callnum"] = dr["tmp"].ToString();
                dsMeter.Tables["import"].Columns.Remove("tmp");
                dsMeter.Tables["import"].Columns["callnum"].SetOrdinal(idx);
                // Serial тоже в текст переделать
                int idx1 = dsMeter.Tables["import"].Columns["serial"].Ordinal;
                dsMeter.Tables["import"].Columns["serial"].ColumnName = "tmp";
                dsMeter.Tables["import"].Columns.Add("serial");
                foreach (DataRow dr in dsMeter.Tables["import"].Rows)
                    dr["serial"] = dr["tmp"].ToString();
                dsMeter.Tables["import"].Columns.Remove("tmp");
                dsMeter.Tables["import"].Columns["serial"].SetOrdinal(idx1);
                //Добавляем колонку для хранения первоначального номера строки XLS
                dsMeter.Tables["import"].Columns.Add("XlsRowNum");

                //Реальное количество записей на первом листе
                int RowCnt = 0;


                //Заполняем dsMeter загруженными данными
                for (int i = 1; i < rowCnt; i++)
                {
                    // Data rows are sheet rows 2 to rowCnt, copied position by position over the
                    // first colCnt columns. XlsRowNum lies beyond them, so it stays empty until it
                    // is set with the sheet row number used in every log message.
                    object[] row = new object[colCnt];
                    for (int j = 0; j < colCnt; j++)
                    {
                        row[j] = values[i + 1, j + 1];
                    }
                    try
                    {
                        // LoadDataRow converts each value to its column type. A row that fails,
                        // for example text in a numeric column, is logged with its sheet row
                        // number and counted in RowCnt.
                        DataRow drow = dsMeter.Tables["import"].LoadDataRow(row, true);
                        drow["XlsRowNum"] = (i + 1).ToString();
                    }
                    catch (Exception e)
                    {
                        RowCnt++;
                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrLoadString, i + 1) + "\r\n" + e.Message, MsgType.ERROR);
                    }
                }

                // RowCnt becomes the number of rows actually loaded. Example: rowCnt 11, meaning a
                // header and ten data rows, with two failures gives 11 - 2 - 1 = 8, so rows 0 to 7
                // of the table are processed.
                RowCnt = rowCnt - RowCnt - 1;

                //cбор динамических параметров
                string dynParErr = "";
                // dynParErr holds the message for the step being tried. When an exception follows,
                // the message is logged together with the exception text.
                try
                {
                    //докуим. EM-17313. Захват имен родительских вершин, чтобы не обращаться к БД повторно
                    Dictionary<string, int[]> idSchetFider = new Dictionary<string, int[]>();

                    // One transaction covers every row and the parameter sheet. A row that fails
                    // is only logged by its own catch, so the writes it made before failing stay
                    // in place and are committed with the rest.
                    dm.StartTransaction();

                    //Разбираем данные, заносим фидеры начиная со 2-ой строки
                    for (int j = 0; j < RowCnt; j++)
                    {
                        DataRow dr = dsMeter.Tables["import"].Rows[j];
                        try
                        {
                            int idMeter = 0;
                            int idFider = 0;
                            bool MeterExist = false;
                            string idTypeSchet = "";

                            // Rows with no feeder name are skipped without a message.
                            if (dr["NameFider"].ToString() == "")
                                continue;

                            //Определяем, это LINK или фидер/счетчик
                            bool IsLink = false;
                            // A LINK row only adds a LINK node pointing at an existing feeder and
                            // takes none of the meter, port or parameter steps.
                            if (dr["eType"].ToString().Trim() == "LINK")
                                IsLink = true;

                            string Serial = "";
                            string SerialI = "";
                            if (!IsLink)
                            {
                                // A Serial equal to the marker word is logged as a load error and
                                // the row is skipped.
                                if (dr["Serial"].ToString().Trim() == "ПРЕКРАЩЕНИЕ")
                                {
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrLoadString, dr["XlsRowNum"]), MsgType.ERROR);
                                    continue;
                                }
                                //докуим. EM-16229.
                                Serial = dr["Serial"].ToString().Trim();
                                // SerialI is the form used to match and store t_schet.serial:
                                // numeric text loses its leading zeros, for example 000123 becomes
                                // 123. Non-numeric serials fall back to a numeric SortNumFider
                                // and, failing that, to the raw text. The original Serial is kept
                                // for names and BILLING_SERIAL.
                                if (Serial != "")
                                {
                                    long Sr = 0;
                                    //сравниваем серийный номер без нулей в начале строки.
                                    if (long.TryParse(Serial, out Sr))
                                        SerialI = Sr.ToString();
                                    else if (long.TryParse(dr["SortNumFider"].ToString().Trim(), out Sr))
                                        SerialI = Sr.ToString();
                                    else
                                        SerialI = Serial;
                                }
                                if (Serial != "")
                                {
                                    // When a serial is given, the meter type named in the row must
                                    // exist; otherwise the row fails with a message naming the
                                    // type.
                                    idTypeSchet = dm.GetStringNE("select idTypeSchet from sp_TypeSchet where NameTypeSchet='{0}'", SqlStr(dr["NameTypeSchet"]));
                                    if (idTypeSchet == "")
                                    {
                                        dynParErr = string.Format(ARM.Properties.CommonResource.cErrTypeMet, dr["NameTypeSchet"]);
                                        throw new Exception();
                                    }
                                    //Проверяем существует ли уже такой прибор
                                    if ((idMeter = dm.GetNumberNE("SELECT idschet FROM t_schet WHERE serial = {0} AND idtypeschet = {1} and dt_end is null", SqlNum(SerialI), idTypeSchet)) > 0)
                                    {
                                        // An active meter, one with no dt_end, with the same
                                        // serial and type is reused instead of added again, and a
                                        // warning is logged.
                                        MeterExist = true;
                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.cWarnMet, Serial), MsgType.WARNING);
                                    }
                                }
                            }

                            //докуим. EM-17057.Расширить форму загрузки конфигурации из Excel
                            // проходим столько раз, сколько уровней вертикальной иерархии присутствует в таблице
                            int ParentRef = 0;
                            // Hierarchy columns come in pairs: the number cell, read into
                            // TypeDenom and used as the sort number, and the name cell. The node
                            // type is taken from the name column's header. ParentRef starts at 0,
                            // the root, and moves down one level for each non-empty name.
                            for (int j1 = 0; j1 < colCnt - ExpColNum; j1 += 2)
                            {
                                string TypeDenom = Cut100(dr[j1].ToString());
                                string TypeName = dsMeter.Tables["import"].Columns[j1 + 1].ColumnName.ToUpper();
                                string NodeName = Cut100(dr[j1 + 1].ToString());

                                if (!string.IsNullOrEmpty(NodeName))
                                {
                                    int idNode;
                                    // When matching by name, a node of the same type and name
                                    // under the current parent is reused. If there is none, the
                                    // code falls through and creates the node.
                                    if (originalName)//докуим. EM-17313. Загрузка конфигурации по ORIGINAL_NAME.
                                    {
                                        string idNodeStr1 = dm.GetStringNE("select min(idNode) from t_ConfTree where TypeDenom='{0}' and NodeName='{1}' and ParentRef={2}", TypeName, NodeName, ParentRef);
                                        if (!string.IsNullOrEmpty(idNodeStr1))//если узел уже имеется, то он становится родителем для следующего уровня
                                        {
                                            ParentRef = int.Parse(idNodeStr1);
                                            continue;
                                        }
                                    }
                                    else//докуим. EM-17648.
                                    {
                                        // When matching by sort number, the node of this type with
                                        // that number is found anywhere in the tree, renamed if
                                        // its name differs and moved under the current parent if
                                        // it hangs elsewhere. Each move is logged.
                                        string idNodeStr = dm.GetStringNE("select min(idNode) from t_ConfTree where TypeDenom='{0}' and SortNum={1}", TypeName, SqlNum(TypeDenom));
                                        if (!string.IsNullOrEmpty(idNodeStr))
                                        {
                                            idNode = int.Parse(idNodeStr);
                                            dm.ExecCommand("UPDATE t_ConfTree SET NodeName='{0}' WHERE idNode={1} and coalesce(NodeName,'')<>'{0}'", NodeName, idNode);
                                            idNodeStr = dm.GetStringNE("select ParentRef from t_ConfTree where idNode={0}", idNode);
                                            if (ParentRef != int.Parse(idNodeStr))
                                            {
                                                //докуим. EM-15674. Нормализация записей в таблице t_conftree
                                                dm.ExecCommand("UPDATE t_ConfTree SET ParentRef={0} WHERE idNode={1}", ParentRef, idNode);
                                                Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMoveNode, TypeDenom, NodeName));
                                            }
                                            ParentRef = idNode;
                                            continue;
                                        }
                                    }

                                    // A new node gets its id from dm.GetMaxInt. An empty number
                                    // cell takes the next sort number after the highest one used
                                    // for that type.
                                    idNode = dm.GetMaxInt("idNode", "t_ConfTree");

                                    //докуим. EM-16229.
                                    if (string.IsNullOrEmpty(TypeDenom))
                                        TypeDenom = dm.GetStringNE("select coalesce(max(SortNum),0) + 1 from t_ConfTree where TypeDenom='{0}'", TypeName);

                                    // A failed insert makes the whole row fail with a message
                                    // naming the node and its type.
                                    if (!dm.ExecCommand("INSERT INTO t_ConfTree (idNode, TypeDenom, NodeName, objRef, ParentRef, SortNum, EType)  " +
                                        "VALUES({0},'{1}','{2}',{3},{4},{5},{6})", idNode, TypeName, NodeName, 0, ParentRef, SqlNum(TypeDenom), 0))
                                    {
                                        dynParErr = string.Format(ARM.Properties.CommonResource.cErrCreateNod, NodeName, TypeName);
                                        throw new Exception();
                                    }
                                    ParentRef = idNode;
                                    // Each created node is recorded both in the database log and
                                    // in the import log.
                                    MainVar.ToDbLog(MainVar.DbLogMessageType.AddConfTreeNode, idNode, string.Format(ARM.Properties.CommonResource.AddConfTreeNode, TypeName, NodeName));
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.AddConfTreeNode, TypeName, NodeName));
                                }

                            }

                            // The linked feeder is found through an active meter with this serial,
                            // or, without a serial, through the FIDER node with the row's
                            // SortNumFider. If neither exists, the link is logged as unresolved
                            // and skipped.
                            if (IsLink)
                            {
                                dynParErr = ARM.Properties.CommonResource.cErrAddLink;
                                string NameFider = Cut100(dr["NameFider"].ToString());

                                //докуим. EM-15979. Доработка загрузки конфигурации из Excel
                                //докуим. EM-17313. Загрузка конфигурации по ORIGINAL_NAME.
                                Serial = dr["Serial"].ToString().Trim();
                                int idFidr;
                                string SortN = dr["SortNumFider"].ToString().Trim();
                                if (Serial != "")
                                    idFidr = dm.GetNumberNE("SELECT max(idfiders) FROM t_schet WHERE serial = {0} and dt_end is null", SqlNum(Serial));
                                else
                                    idFidr = dm.GetNumberNE("select max(objref) from t_ConfTree where TypeDenom='FIDER' and SortNum={0}", SqlNum(SortN));
                                if (idFidr == 0)
                                {
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrNoFiderForLink, NameFider));
                                    continue;
                                }

                                // Without a serial, SortNumFider was only used to find the feeder,
                                // so the LINK node takes the next number after the highest FIDER
                                // or LINK sort number; with a serial, the row's own number is
                                // kept.
                                if (Serial == "")
                                    SortN = dm.GetStringNE("select coalesce(max(SortNum),0) + 1 from t_ConfTree where TypeDenom='FIDER' or TypeDenom='LINK'");

                                int idNode = dm.GetMaxInt("idNode", "t_ConfTree");
                                // The LINK node points at the feeder through objRef, hangs under
                                // the last hierarchy node and carries EType 1.
                                if (!dm.ExecCommand("INSERT INTO t_ConfTree (idNode, TypeDenom, NodeName, objRef, ParentRef, SortNum, EType)  " +
                                                    "VALUES({0},'{1}','{2}',{3},{4},{5},{6})", idNode, "LINK", NameFider, idFidr, ParentRef, SqlNum(SortN), 1))
                                    throw new Exception();

                                Logger.ToLog(string.Format(ARM.Properties.CommonResource.cAddLinkOK, NameFider), MsgType.MSG);
                                continue; //Для линков больше ничего не нужно
                            }

                            //проверяем наличие фидера или точки учета, создаем точку учета, если ее нет

                            string eType = dm.GetStringNE("select val from t_sysparam where paramname='ETYPE' and ParamDescr='{0}'", SqlStr(dr["eType"]));
                            // The eType cell holds a description that t_sysparam maps to a number
                            // under ETYPE; an unknown description fails the row.
                            if (string.IsNullOrEmpty(eType))
                            {
                                dynParErr = string.Format(ARM.Properties.CommonResource.cErrTypeRes, dr["eType"]);
                                throw new Exception();
                            }
                            int eTypei = int.Parse(eType);

                            //докуим. EM-17313. Загрузка конфигурации по ORIGINAL_NAME.
                            if (originalName)
                            {
                                // The existing feeder is looked up by name, parent and eType, or
                                // otherwise by SortNumFider and eType. The lookup by number also
                                // renames the node and the feeder and moves the node under the
                                // current parent, as the hierarchy levels do. When found, the
                                // FIDER node becomes ParentRef for the meter.
                                string idFiderStr1 = dm.GetStringNE("select min(idNode) from t_ConfTree where TypeDenom='FIDER' and NodeName='{0}' and ParentRef={1} and eType={2}", Cut100(dr["NameFider"].ToString()), ParentRef, eTypei);
                                if (!string.IsNullOrEmpty(idFiderStr1))//если узел уже имеется, то он становится родителем
                                {
                                    ParentRef = int.Parse(idFiderStr1);
                                    idFider = int.Parse(dm.GetStringNE("select ObjRef from t_ConfTree where idNode={0}", ParentRef));
                                }
                            }
                            else
                            {
                                string idFiderStr = dm.GetStringNE("select min(idNode) from t_ConfTree where TypeDenom='FIDER' and SortNum={0} and eType={1}", SqlNum(Cut100(dr["SortNumFider"].ToString())), eTypei);
                                if (!string.IsNullOrEmpty(idFiderStr))
                                {
                                    int idNode = int.Parse(idFiderStr);
                                    dm.ExecCommand("UPDATE t_ConfTree SET NodeName='{0}' WHERE idNode={1} and coalesce(NodeName,'')<>'{0}'", Cut100(dr["NameFider"].ToString()), idNode);
                                    idFider = int.Parse(dm.GetStringNE("select ObjRef from t_ConfTree where idNode={0}", idNode));
                                    //докуим. EM-17648.
                                    dm.ExecCommand("UPDATE t_fiders SET namefider='{0}' WHERE idFiders={1} and coalesce(namefider,'')<>'{0}'", Cut100(dr["NameFider"].ToString()), idFider);

                                    idFiderStr = dm.GetStringNE("select ParentRef from t_ConfTree where idNode={0}", idNode);
                                    if (ParentRef != int.Parse(idFiderStr))
                                    {
                                        //докуим. EM-15674. Нормализация записей в таблице t_conftree
                                        dm.ExecCommand("UPDATE t_ConfTree SET ParentRef={0} WHERE idNode={1}", ParentRef, idNode);
                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMoveFider, Cut100(dr["SortNumFider"].ToString()), Cut100(dr["NameFider"].ToString())));
                                    }
                                    ParentRef = idNode;
                                }
                            }

                            // idFider still being 0 means no FIDER node matched, so a new feeder
                            // is created from the row.
                            dynParErr = ARM.Properties.CommonResource.cErrAddFider;
                            if (idFider == 0)
                            {
                                // докуим. EM-16231. Фидер без точки учета. Если точки нет, но значение серийного номера было установлено, то скорее всего это ошибка.
                                if (MeterExist)
                                {
                                    // докуим. EM-17473. Счетчик уже был добавлен на предыдущей строке в структуре
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMeterExist2, Serial), MsgType.ERROR);
                                    // A serial that already belongs to an active meter cannot
                                    // start a new feeder, because that meter is already placed
                                    // elsewhere, so the row is logged as an error and skipped.
                                    continue;
                                }

                                // The feeder type and the calculation type must both exist by
                                // name; either one missing fails the row.
                                string idTypeFider = dm.GetStringNE("select idTypeFider from sp_TypeFiders where NameType='{0:G}'", SqlStr(dr["NameType"]));
                                if (idTypeFider == "")
                                {
                                    dynParErr = string.Format(ARM.Properties.CommonResource.cErrTypeDev, dr["NameType"]);
                                    throw new Exception();
                                }

                                string idTypeCalc = dm.GetStringNE("SELECT idtypecalc FROM sp_typecalc WHERE nametypecalc = '{0:G}'", SqlStr(dr["nametypecalc"]));
                                if (string.IsNullOrEmpty(idTypeCalc))
                                {
                                    dynParErr = string.Format(ARM.Properties.CommonResource.cErrAccount, dr["nametypecalc"]);
                                    throw new Exception();
                                }

                                //проверяем формат коэффициентов, т.к. в коэфф. должен быть '/'
                                if (dr["KoefI"].ToString().IndexOf("/") < 0)
                                {
                                    // Both ratios must contain "/", because they are split on it
                                    // further down. A ratio without it fails the row before
                                    // anything is created.
                                    dynParErr = string.Format(ARM.Properties.CommonResource.cMistTP, dr["KoefI"]);
                                    throw new Exception();
                                }
                                if (dr["KoefU"].ToString().IndexOf("/") < 0)
                                {
                                    dynParErr = string.Format(ARM.Properties.CommonResource.cMistU, dr["KoefU"]);
                                    throw new Exception();
                                }

                                idFider = dm.GetMaxInt("idFiders", "t_Fiders");

                                //докуим. EM-17535. Убрал возможность передачи idSystem
                                string res = dm.ExecProc(207, idFider, Cut100(dr["NameFider"].ToString()), System.DateTime.Now.ToString(MainVar.cDT), 0, idTypeFider, idTypeCalc, 0, eTypei);
                                // The stored procedure must answer OK; any other text becomes the
                                // exception message, which is logged with cErrAddFider.
                                if (res != "OK")
                                    throw new Exception(res);

                                int idNode = dm.GetMaxInt("idNode", "t_ConfTree");

                                //докуим. EM-16229
                                string SortNum = dr["SortNumFider"].ToString();
                                // An empty SortNumFider takes the next number after the highest
                                // FIDER sort number.
                                if (string.IsNullOrEmpty(SortNum))
                                    SortNum = dm.GetStringNE("select coalesce(max(SortNum),0) + 1 from t_ConfTree where TypeDenom='FIDER'");
                                dm.ExecCommand("INSERT INTO t_ConfTree (idNode, TypeDenom, NodeName, objRef, ParentRef, SortNum, EType)  " +
                                               "VALUES({0},'FIDER','{1}',{2},{3},{4},{5})", idNode, Cut100(dr["NameFider"].ToString()), idFider, ParentRef, SqlNum(SortNum), eTypei);
                                ParentRef = idNode;

                                //Значения коэфф. трансформации
                                int Ki_h = int.Parse(dr["KoefI"].ToString().Substring(0, dr["KoefI"].ToString().IndexOf("/")));
                                int Ki_l = int.Parse(dr["KoefI"].ToString().Substring(dr["KoefI"].ToString().IndexOf("/") + 1));
                                int Ku_h = int.Parse(dr["KoefU"].ToString().Substring(0, dr["KoefU"].ToString().IndexOf("/")));
                                int Ku_l = int.Parse(dr["KoefU"].ToString().Substring(dr["KoefU"].ToString().IndexOf("/") + 1));
                                // Example: KoefI 600/5 and KoefU 10000/100 give 120 × 100 = 12000,
                                // stored as 12000.00000 under the en-US culture. A side that is
                                // not an integer, such as 600/, throws in int.Parse and fails the
                                // row. The ratio row starts at a fixed date and has a null end
                                // date.
                                double Kou = ((double)Ki_h / (double)Ki_l) * ((double)Ku_h / (double)Ku_l);
                                dm.ExecCommand("insert into t_FidersKoef (idFiders, dtStart, dtEnd, ki_h, ki_l, ku_h, ku_l, koef) values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
                                                idFider, MainVar.DateToDateTimeFormat(DateTime.Parse("01.01.2000")), "null", Ki_h, Ki_l, Ku_h, Ku_l, Kou.ToString("F5"));
                            }
                            else
                            {
                                //докуим. EM-17474 Добавлена проверка на присутствие активного счетчика у данного фидера
                                if (dm.GetNumber("select count(*) from t_Schet where idFiders={0:G} and dt_end is null", idFider) == 0)
                                {
                                    // докуим. EM-16231. Фидер без точки учета. Если точки нет, но значение серийного номера было установлено, то скорее всего это ошибка.
                                    if (MeterExist)
                                    {
                                        // докуим. EM-17313. Счетчик уже был добавлен на предыдущей строке в структуре
                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMeterExist, Serial), MsgType.ERROR);
                                        // The feeder has no active meter, but the serial belongs
                                        // to one somewhere else, so it cannot be moved here.
                                        // Otherwise only a warning is logged and a new meter is
                                        // added below.
                                        continue;
                                    }
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrAddFiderMet, Cut100(dr["NameFider"].ToString())), MsgType.WARNING);
                                }
                                else
                                {
                                    // The feeder already has an active meter. If the serial
                                    // matched a different meter, the row is rejected. Otherwise
                                    // that meter is adopted and marked as existing, so a row
                                    // carrying a new serial updates the feeder's meter rather than
                                    // adding a second one.
                                    int idMeter1 = dm.GetNumber("select max(idschet) from t_Schet where idFiders={0:G} and dt_end is null", idFider); // докуим. EM-13901. Загрузка конфигурации
                                    if (MeterExist && idMeter != idMeter1)
                                    {
                                        // докуим. EM-17313. Счетчик уже был добавлен на предыдущей строке в структуре 2
                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMeterExist, Serial), MsgType.ERROR);
                                        continue;
                                    }
                                    idMeter = idMeter1;
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrAddFiderMet2, Cut100(dr["NameFider"].ToString())), MsgType.WARNING);
                                    MeterExist = true;
                                }
                            }

                            //докуим. EM-14686. Добавление EIC-кода фидера при загрузке конфигурации. Важно обновлять этот параметр при повторном создании конфигурации.
                            if (dsMeter.Tables["import"].Columns.Contains("eiccode"))
                            {
                                // The EIC code is written only when the sheet has the column and
                                // the cell is not empty, cut to 16 characters, and only if it
                                // differs from the stored value.
                                if (!string.IsNullOrEmpty(Cut16(dr["eiccode"])))
                                    dm.ExecCommand("update t_fiders set eiccode='{0}' where idfiders={1} and coalesce(eiccode,'')<>'{0}'", SqlStr(Cut16(dr["eiccode"])), idFider);
                            }

                            if (!MeterExist)
                            {
                                dynParErr = ARM.Properties.CommonResource.mnAddMeterErr + "!";

                                // A row with no serial describes a feeder without a meter.
                                // continue also skips the BILLING_SERIAL, receive point and
                                // accuracy parameter steps for that row.
                                if (Serial == "")
                                    continue;

                                idMeter = dm.GetMaxInt("idSchet", "t_Schet");

                                string Password = "";
                                // Meters of type id 2 get a fixed password; every other type gets
                                // an empty one.
                                if (idTypeSchet == "2")
                                    Password = "ABCDEFGH";

                                // DrMeter is a bit mask: digits 1 to 4 anywhere in TypeIzm set
                                // bits 0 to 3. Example: 13 gives 1 + 4 = 5. An empty cell or "-"
                                // gives all four bits, 15.
                                int DrMeter = 0;
                                string TypeIzm = dr["TypeIzm"].ToString().Trim();
                                if (TypeIzm == "" || TypeIzm == "-")
                                    DrMeter = (int)Math.Pow(2, 4) - 1;
                                else
                                {
                                    if (TypeIzm.Contains("1"))
                                        DrMeter += (int)Math.Pow(2, 0);
                                    if (TypeIzm.Contains("2"))
                                        DrMeter += (int)Math.Pow(2, 1);
                                    if (TypeIzm.Contains("3"))
                                        DrMeter += (int)Math.Pow(2, 2);
                                    if (TypeIzm.Contains("4"))
                                        DrMeter += (int)Math.Pow(2, 3);
                                }

                                // The meter factor and np default to 1 when their cells are empty.
                                string MeterKoef = "1";
                                if (dr["MeterKoef"].ToString().Trim() != "")
                                    MeterKoef = dr["MeterKoef"].ToString();

                                string np = "1";
                                //докуим. EM-16302
                                if (dr["np"].ToString().Trim() != "")
                                    np = dr["np"].ToString();

                                //докуим. EM-17019.

                                string and_active = "1";
                                // The active flag column is optional and defaults to 1.
                                if (dsMeter.Tables["import"].Columns.Contains("schet_active") && dr["schet_active"].ToString().Trim() != "")
                                    and_active = dr["schet_active"].ToString();

                                //докуим. EM-17405. Экспорт/Импорт конфигурации. Добавление вложения в поисковый телефон.
                                //Существует 2 вида загрузки параметров callnum и rep_callnum.
                                string callnum = "";
                                string rep_callnum = "";
                                // A phone cell in the form 123(456) gives callnum 123 and
                                // rep_callnum 456. Without a parenthesis, the whole cell is
                                // callnum and there is no repeater number.
                                if (!string.IsNullOrEmpty(dr["CallNum"].ToString().Trim()))
                                {
                                    callnum = dr["CallNum"].ToString().Trim().Contains("(") ? dr["CallNum"].ToString().Trim().Split(new char[2] { '(', ')' })[0] : dr["CallNum"].ToString().Trim();
                                    rep_callnum = dr["CallNum"].ToString().Trim().Contains("(") ? dr["CallNum"].ToString().Trim().Split(new char[2] { '(', ')' })[1] : "";
                                }

                                // The meter type id is written both as idTypeSchet and as
                                // idSubTypeSchet. The start date is the DtStart chosen by the
                                // caller, not a date from the sheet.
                                if (!dm.ExecCommand("INSERT INTO t_Schet (idSchet, idFiders, idTypeSchet, idGRCOM, Serial, " +
                                    "                                     CallNum, Passw, np, MeterKoef, DrMeter, dt_start, " +
                                    "                                     isActive,idSubTypeSchet) " +
                                    "VALUES ({0},{1},{2},{3},{4}, {5}, '{6}',{7},{8},{9}, {10}, {11},{12})",
                                    idMeter, idFider, idTypeSchet, idGrCOM, SqlNum(SerialI), dm.CheckNull(callnum), Password, SqlNum(np), SqlNum(MeterKoef), DrMeter,
                                    MainVar.StrToDateFormat(DtStart.ToString(MainVar.cDT)), SqlNum(and_active), idTypeSchet))
                                {
                                    dynParErr = ARM.Properties.CommonResource.mnAddMeterErr + string.Format(" №{0}!", Serial);
                                    throw new Exception();
                                }

                                // The METER node is named after the original Serial text and hangs
                                // under ParentRef, which is the feeder's node by this point.
                                int idNode = dm.GetMaxInt("idNode", "t_ConfTree");
                                if (!dm.ExecCommand("INSERT INTO t_ConfTree (idNode, TypeDenom, NodeName, objRef, ParentRef, EType)  " +
                                    "VALUES({0},'METER','{1}',{2},{3},{4})", idNode, SqlStr(Serial), idMeter, ParentRef, eTypei))
                                {
                                    dynParErr = ARM.Properties.CommonResource.mnAddMeterErr + string.Format(" №{0}!", Serial);
                                    throw new Exception();
                                }

                                //докуим. EM-17405.
                                if (rep_callnum != "")
                                    dm.ExecCommand("insert into t_SchetParam (idSchet, ParamName, Val) values ({0}, 'REP_CALLNUM', '{1}')", idMeter, SqlStr(rep_callnum));

                                // REP_CALLNUM is inserted without removing an earlier value first.
                                Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMetAddSucs, Serial), MsgType.MSG);

                            }
                            else
                                if (idMeter > 0)
                            {
                                //докуим. EM-17473 Учет замен прибора - update
                                string idTypeSchet1 = dm.GetStringNE("select idTypeSchet from t_schet where idSchet={0}", idMeter);

                                string Password = "";
                                if (idTypeSchet == "2")
                                    Password = "ABCDEFGH";

                                int DrMeter = 0;
                                string TypeIzm = dr["TypeIzm"].ToString().Trim();
                                if (TypeIzm == "" || TypeIzm == "-")
                                    DrMeter = (int)Math.Pow(2, 4) - 1;
                                else
                                {
                                    if (TypeIzm.Contains("1"))
                                        DrMeter += (int)Math.Pow(2, 0);
                                    if (TypeIzm.Contains("2"))
                                        DrMeter += (int)Math.Pow(2, 1);
                                    if (TypeIzm.Contains("3"))
                                        DrMeter += (int)Math.Pow(2, 2);
                                    if (TypeIzm.Contains("4"))
                                        DrMeter += (int)Math.Pow(2, 3);
                                }

                                string MeterKoef = "1";
                                if (dr["MeterKoef"].ToString().Trim() != "")
                                    MeterKoef = dr["MeterKoef"].ToString();

                                string np = "1";
                                //докуим. EM-16302
                                if (dr["np"].ToString().Trim() != "")
                                    np = dr["np"].ToString();

                                //докуим. EM-17019.
                                string and_active = "1";
                                if (dsMeter.Tables["import"].Columns.Contains("schet_active") && dr["schet_active"].ToString().Trim() != "")
                                    and_active = dr["schet_active"].ToString();

                                //докуим. EM-17405. Экспорт/Импорт конфигурации. Добавление вложения в поисковый телефон.
                                //Существует 2 вида загрузки параметров callnum и rep_callnum.
                                string callnum = "";
                                string rep_callnum = "";
                                if (!string.IsNullOrEmpty(dr["CallNum"].ToString().Trim()))
                                {
                                    callnum = dr["CallNum"].ToString().Trim().Contains("(") ? dr["CallNum"].ToString().Trim().Split(new char[2] { '(', ')' })[0] : dr["CallNum"].ToString().Trim();
                                    rep_callnum = dr["CallNum"].ToString().Trim().Contains("(") ? dr["CallNum"].ToString().Trim().Split(new char[2] { '(', ')' })[1] : "";
                                }

                                // The update reuses the row values prepared just as for a new
                                // meter. Only the password depends on the type named in the row.
                                string sqlCommand = "UPDATE t_Schet set idTypeSchet={1}, idGRCOM={2}, Serial={3}, " +
                                                                   "CallNum={4}, Passw='{5}', np={6}, MeterKoef={7}, " +
                                                                   "DrMeter={8}, isActive={9}, idSubTypeSchet={10} " +
                                                    "where idSchet={0}";
                                // When the stored type equals the row's type, the shorter
                                // statement leaves idTypeSchet and idSubTypeSchet untouched. The
                                // same argument list is still passed, and its slots {1} and {10}
                                // go unused.
                                if (idTypeSchet1 == idTypeSchet)
                                    sqlCommand = "UPDATE t_Schet set idGRCOM={2}, Serial={3}, " +
                                                                   "CallNum={4}, Passw='{5}', np={6}, MeterKoef={7}, " +
                                                                   "DrMeter={8}, isActive={9} " +
                                                 "where idSchet={0}";

                                // SerialI is written, so a meter replaced under the same feeder
                                // takes the new number without leading zeros.
                                if (!dm.ExecCommand(sqlCommand, idMeter, idTypeSchet, idGrCOM, SqlNum(SerialI),
                                                    dm.CheckNull(callnum), Password, SqlNum(np), SqlNum(MeterKoef), DrMeter, SqlNum(and_active), idTypeSchet))
                                {
                                    dynParErr = string.Format(ARM.Properties.CommonResource.cErrMeterUpdate, Serial);
                                    throw new Exception();
                                }

                                //докуим. EM-17405.
                                if (rep_callnum != "")
                                    dm.ExecCommand("insert into t_SchetParam (idSchet, ParamName, Val) values ({0}, 'REP_CALLNUM', '{1}')", idMeter, SqlStr(rep_callnum));

                                // The METER node is renamed to the original Serial so that the
                                // tree shows the sheet's text.
                                dm.ExecCommand("UPDATE t_ConfTree set NodeName='{1}' where typedenom='METER' and objref={0}", idMeter, SqlStr(Serial));
                                Logger.ToLog(string.Format(ARM.Properties.CommonResource.cMeterUpdate, Serial), MsgType.MSG);
                            }

                            //докуим. EM-17375.
                            if (idMeter > 0)
                            {
                                // BILLING_SERIAL is replaced on every pass, keeping the serial
                                // exactly as typed, leading zeros included.
                                dm.ExecCommand("delete from t_SchetParam where idSchet={0} and ParamName='BILLING_SERIAL'", idMeter);
                                dm.ExecCommand("insert into t_SchetParam (idSchet, ParamName, Val) values ({0}, 'BILLING_SERIAL', '{1}')", idMeter, SqlStr(Serial));
                            }

                            //докуим. EM-18536.
                            // Проверяем точку приема
                            dynParErr = "";
                            // With no concentrator name, or "-", the feeder is bound to a receive
                            // point. With a name, it is linked to that device's feeder instead.
                            if ((dr["NameUSPD"].ToString().Trim() == "" || dr["NameUSPD"].ToString().Trim() == "-"))
                            {
                                if (dr["NamePorts"].ToString().Trim() != "")
                                {
                                    //докуим. EM-18677.
                                    string and_active = "1";
                                    if (dsMeter.Tables["import"].Columns.Contains("port_active") && dr["port_active"].ToString().Trim() != "")
                                        and_active = dr["port_active"].ToString();

                                    string idSector = "0";
                                    //докуим. EM-18306. Поле idSector
                                    if (dsMeter.Tables["import"].Columns.Contains("idsector") && dr["idsector"].ToString().Trim() != "")
                                        idSector = dr["idsector"].ToString();

                                    // CreatePort returns an existing matching port or a new one,
                                    // and 0 on failure, which fails the row.
                                    int iPort = CreatePort(dm, Logger, Cut100(dr["NamePorts"].ToString()), dr["NameTypePort"].ToString(), dr["Port"].ToString(), dr["Address"].ToString().TrimStart(' '), dr["Period"].ToString(), 0, eTypei, dr["grp"].ToString(), dr["SortNumPort"].ToString(), and_active, idSector);
                                    if (iPort == 0)
                                        throw new Exception();
                                    // The binding is made only when it does not exist yet. The
                                    // feeder then also gets a FIDER node in t_ReqTree under the
                                    // port's node.
                                    if (dm.GetStringNE("select max(idPorts) from t_portDescr where idPorts={0} and idFiders={1}", iPort, idFider) == "")
                                    {
                                        dynParErr = ARM.Properties.CommonResource.cBindFiderErr;
                                        if (dm.ExecProc(210, iPort, idFider) != "OK")
                                            throw new Exception();

                                        int idNodePort = dm.GetNumber("select idNode from t_reqTree where TypeNode='PORT' and ObjRef={0}", iPort);
                                        string idNode = dm.GetMaxInt("idNode", "t_ReqTree").ToString();
                                        dm.ExecCommand("insert into t_ReqTree (idNode, TypeNode, NameNode, ObjRef, ParentRef, SortNum) " +
                                                       "values({0},'FIDER','{1}',{2},{3},{4})",
                                                       idNode, Cut100(dr["NameFider"].ToString()), idFider, idNodePort, 0);
                                    }
                                }
                            }
                            else
                            {
                                // The master feeder is one whose meter has a type with schetmode 3
                                // or 5 and a descr equal to the name. When none matches, nothing
                                // is linked and no message is logged.
                                string idFiderUspd = dm.GetStringNE(@"
select f.idfiders
 from t_fiders f join t_schet s on f.idfiders = s.idfiders join sp_typeschet t on s.idtypeschet = t.idtypeschet
  where schetmode in (3,5) and descr='{0}'", SqlStr(dr["NameUSPD"].ToString().Trim()));
                                if (idFiderUspd != "" && dm.GetStringNE("select max(idMaster) from t_fiderlink where idMaster={0} and idSlave={1}", idFiderUspd, idFider) == "")
                                {
                                    dynParErr = ARM.Properties.CommonResource.cBindErrUSPD;
                                    dm.ExecCommand("INSERT INTO t_fiderlink (idMaster, idSlave, channel, dr, koef) VALUES ({0}, {1}, 1, 1, 1)", idFiderUspd, idFider);
                                }
                            }

                            //докуим. EM-16707.
                            dm.ExecCommand("DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname in ('ACCURACY_CLASS_TI', 'ACCURACY_CLASS_TU', 'CALC_DR_IN', 'CALC_DR_OUT', 'PHASE_CNT')", idFider);
                            // Accuracy and direction parameters are replaced, not appended, so a
                            // re-import leaves one value each.
                            if (idMeter > 0)
                                dm.ExecCommand("DELETE FROM t_schetparam WHERE idschet = {0} AND paramname = 'ACCURACY_CLASS'", idMeter);

                            dm.ExecCommand("INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES ({0}, 'ACCURACY_CLASS_TI', '{1}')", idFider, SqlStr(dr["ti"]));
                            dm.ExecCommand("INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES ({0}, 'ACCURACY_CLASS_TU', '{1}')", idFider, SqlStr(dr["tu"]));
                            // Each direction cell maps to a number: empty gives 0, A+ gives 1, and
                            // any other text gives 2.
                            dm.ExecCommand("INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES ({0}, 'CALC_DR_IN', '{1}')", idFider, String.IsNullOrEmpty(dr["drin"].ToString().Trim()) ? 0 : dr["drin"].ToString().Trim() == "A+" ? 1 : 2);
                            dm.ExecCommand("INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES ({0}, 'CALC_DR_OUT', '{1}')", idFider, String.IsNullOrEmpty(dr["drout"].ToString().Trim()) ? 0 : dr["drout"].ToString().Trim() == "A+" ? 1 : 2);
                            if (idMeter > 0)
                                dm.ExecCommand("INSERT INTO t_schetparam (idschet, paramname, val) VALUES ({0}, 'ACCURACY_CLASS', '{1}')", idMeter, SqlStr(dr["ac"]));
                            // An empty phase count becomes 3. The map entry below is added only
                            // after every step of the row has passed, so only such rows can
                            // receive parameters from the second sheet. A second row with the same
                            // serial and feeder name fails on the duplicate key after its writes
                            // are done.
                            dm.ExecCommand("INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES ({0}, 'PHASE_CNT', '{1}')", idFider, SqlStr(dr["fcnt"].ToString().Trim() == "" ? "3" : dr["fcnt"].ToString().Trim()));
                            //докуим. EM-18536.
                            idSchetFider.Add(Serial + "_" + Cut100(dr["NameFider"].ToString().Trim()), new int[] { idMeter, idFider });
                        }
                        catch (Exception e)
                        {
                            // The row number is always logged. The step's message is added when
                            // one was set, and the exception text comes with it.
                            Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrLoadString, dr["XlsRowNum"]), MsgType.ERROR);
                            if (dynParErr != "")
                                Logger.ToLog(dynParErr + " " + e.Message, MsgType.ERROR);
                        }
                    }

                    //докуим. EM-17648.
                    if (values2 != null && doc is MsExcel)
                    {
                        // The parameter sheet is used only when it was read and the document is an
                        // MsExcel one.
                        dynParErr = "";
                        Logger.ToLog(ARM.Properties.CommonResource.ImportParam, MsgType.MSG);

                        StringBuilder sb = new StringBuilder();
                        int ColSerial = -1;
                        // The SERIAL header marks the end of the left block. It must sit at column
                        // 2 or later, because the feeder name is read from the column before it.
                        for (int i = 1; i <= values2.GetLength(1); i++)
                        {
                            if (values2[1, i] != null && values2[1, i].ToString().Trim() == "SERIAL")
                            {
                                ColSerial = i;
                                break;
                            }
                        }

                        if (ColSerial < 2)
                            Logger.ToLog(ARM.Properties.CommonResource.ImpotParamNoSerial, MsgType.ERROR);
                        else
                        {
                            //получили собственные наименования параметров
                            Dictionary<string, bool> ParamWH = new Dictionary<string, bool>();
                            // For each TYPE|PARAM header, the flag for parameters with history is
                            // looked up by parameter name alone. An unknown parameter, which the
                            // lookup reports as int.MinValue, is logged and its column ignored.
                            for (int j = ColSerial + 1; j <= values2.GetLength(1); j++)
                            {
                                string ParamName = values2[1, j].ToString();
                                if (ParamName.Contains("|"))
                                {
                                    ParamName = ParamName.Split('|')[1];
                                    int WithHist = dm.GetNumberNE("select withhistory from sp_typenodeparam where paramdenom='{0}'", SqlStr(ParamName));
                                    if (WithHist == int.MinValue)
                                    {
                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.ImportParamNoParam, ParamName), MsgType.ERROR);
                                        continue;
                                    }
                                    if (!ParamWH.ContainsKey(ParamName))
                                        ParamWH.Add(ParamName, WithHist == 1);
                                }
                            }

                            // Заполнение параметров в БД
                            for (int i = 2; i <= values2.Length / values2.GetLength(1); i++)
                            {
                                // считываем значения для строки с SERIAL
                                if (values2[i, ColSerial] != null)
                                {
                                    // Если вся строка пустая, то переходим к следующей
                                    bool IsEmpty = true;
                                    // Rows run from 2 to values2.Length / GetLength(1), the number
                                    // of rows. A row is used only if its SERIAL cell is set and at
                                    // least one parameter cell to its right has text.
                                    for (int j = ColSerial + 1; j <= values2.GetLength(1); j++)
                                        if (values2[i, j] != null && values2[i, j].ToString().Trim() != "")
                                        {
                                            IsEmpty = false;
                                            break;
                                        }
                                    if (IsEmpty)
                                        continue;

                                    // The feeder name sits one column before SERIAL, or two when
                                    // the first sheet had an EIC header, matching the layout the
                                    // export writes.
                                    string Serial = values2[i, ColSerial].ToString().Trim();
                                    // считываем предыдущий столбец название фидера
                                    string Fider = Cut100(values2[i, ColSerial - (EICExist ? 2 : 1)].ToString());
                                    // докуим. EM-18536.
                                    if (!idSchetFider.ContainsKey(Serial + "_" + Fider))
                                    {
                                        // Parameters can only go to a serial and feeder pair that
                                        // the first sheet imported in this run.
                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.ImportParamNoMeter, Serial), MsgType.ERROR);
                                        continue;
                                    }
                                    int idMeter = idSchetFider[Serial + "_" + Fider][0];
                                    int idFider = idSchetFider[Serial + "_" + Fider][1];

                                    // HireTree maps a node type to a node id: the meter node, then
                                    // the feeder node and each ancestor up to the root. Where a
                                    // type repeats, the nearest node keeps it.
                                    Dictionary<string, int> HireTree = new Dictionary<string, int>();
                                    if (idMeter > 0)
                                    {
                                        int idNode = dm.GetNumberNE("select idNode from t_ConfTree where ObjRef={0} and TypeDenom='METER'", idMeter);
                                        if (idNode > 0)
                                            HireTree.Add("METER", idNode);
                                    }

                                    int idNode1 = dm.GetNumberNE("select idNode from t_ConfTree where ObjRef={0} and TypeDenom='FIDER'", idFider);
                                    while (idNode1 > 0)
                                    {
                                        // По списку родительских вершин остальные библиотечные параметры
                                        string tDenom = dm.GetString("select typedenom from t_conftree where idnode={0}", idNode1);
                                        if (!HireTree.ContainsKey(tDenom))
                                            HireTree.Add(tDenom, idNode1);
                                        idNode1 = dm.GetNumber("select ParentRef from t_ConfTree where idNode={0}", idNode1);
                                    }

                                    // Each non-empty cell under a TYPE|PARAM header goes to the
                                    // node of that type on the row's path. A type missing from the
                                    // path is logged as a warning and the cell skipped.
                                    for (int j = ColSerial + 1; j <= values2.GetLength(1); j++)
                                    {
                                        if (values2[i, j] != null && values2[i, j].ToString().Trim() != "")
                                        {
                                            string Val = values2[i, j].ToString().Trim();
                                            string Param = values2[1, j].ToString().Trim();
                                            if (Param.Contains("|") == true)
                                            {
                                                string typeDenom = Param.Split('|')[0];
                                                Param = Param.Split('|')[1];
                                                if (ParamWH.ContainsKey(Param))//докуим. EM-18536. Отсечь лишние параметры
                                                {
                                                    //докуим. EM-14671. Загрузка конфигурации. Проблема с "параметрами с историей"
                                                    DateTime dtv = ParamWH[Param] ? DtStart : new DateTime(1753, 1, 1);
                                                    if (!HireTree.ContainsKey(typeDenom))
                                                    {
                                                        Logger.ToLog(string.Format(ARM.Properties.CommonResource.ImportParamNoNode, typeDenom, Serial), MsgType.WARNING);
                                                        continue;
                                                    }
                                                    // A history parameter is stored at DtStart and
                                                    // replaces only the value of that date. Other
                                                    // parameters use a fixed early date and first drop
                                                    // every stored value of that parameter for the node.
                                                    int idNode = HireTree[typeDenom];
                                                    // докуим. EM-18536.
                                                    if (ParamWH[Param])
                                                        sb.AppendFormat("delete from t_nodeparam where idnode={0} and paramdenom='{1}' and dateval={2};", idNode, SqlStr(Param), MainVar.DateToDateFormat(dtv));
                                                    else
                                                        sb.AppendFormat("delete from t_nodeparam where idnode={0} and paramdenom='{1}';", idNode, SqlStr(Param));
                                                    sb.AppendFormat("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES ({0}, '{1}', '{2}', {3}); ", idNode, SqlStr(Param), MainVar.ToDot(Val.Replace("'", "''")), MainVar.DateToDateFormat(dtv));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // All parameter statements go as one command wrapped in MainVar.OraBegin
                        // and OraEnd. Its result is not checked here; only an exception reaches
                        // the rollback.
                        if (sb.Length > 0)//докуим. EM-17648.
                            dm.ExecCommand("{0}{1}{2}", MainVar.OraBegin, sb.ToString(), MainVar.OraEnd);
                    }

                    // true means the transaction was committed, even if single rows were logged as
                    // failed.
                    dm.CommitTransaction();
                    return true;
                }
                catch (Exception e)
                {
                    // Rolls back every write of the run, rows from the first sheet included.
                    dm.RollbackTransaction();
                    if (dynParErr != "")
                        Logger.ToLog(dynParErr + " " + e.Message, MsgType.ERROR);
                    return false;
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = currCulture;
            }
        }

        //добавление Групп и ТУ по именам
        private static int CreatePort(DM dm, ecLogger Logger, string NamePort, string TypePort, string NumPort,
                                      string PortParam, string Period, int idUSPD, int EType, string grp, string sort,
                                      string isActive, string idSector)
        {
            // Returns the id of a port that matches the row, or creates one, together with its
            // receive group chain in t_ReqTree. Every failure is logged and gives 0.
            try
            {
                string NewNamePort = NamePort;

                // An unknown port type also raises an error window through Err.ShowError before
                // the exception is logged below.
                string idTypePort = dm.GetStringNE("select idTypePort from sp_TypePort where NameTypePort='{0:G}'", SqlStr(TypePort));
                if (idTypePort == "")
                {
                    string msg = string.Format(ARM.Properties.CommonResource.cErrTypePoint, TypePort);
                    Err.ShowError(ARM.Properties.CommonResource.cError, msg, "");
                    throw new Exception();
                }

                //докуим. EM-18536. Импорт групп приема
                // Проверка: Если гр. приема уже есть в t_ReqTree, то не добавлять ее.
                string idParent = "0";//-1 - не нашли вершину (отца)
                //прверяем группы приема
                if (!string.IsNullOrEmpty(grp) && grp != "-")
                {
                    // grp lists the nearest group first, as the export builds it, so it is walked
                    // from its last element, the root, downwards. Example: G2|G1 looks for G1
                    // under 0 and then for G2 under G1. The first missing level sets idParent to
                    // -1, and the chain is built after the port is created.
                    string[] nodes = grp.Split('|');
                    for (int i = nodes.Length - 1; i >= 0; i--)
                    {
                        string idNode = dm.GetStringNE("select idNode from t_reqTree where NameNode='{0}' and parentRef={1}", Cut100(nodes[i]), idParent);
                        if (idNode == "")
                        {
                            idParent = "-1";
                            break;
                        }
                        idParent = idNode;
                    }
                }
                //-----------------------------

                string nm = dm.GetStringNE("select max(NameNode) from t_reqtree where NameNode='{0}' and parentRef={1}", NamePort, idParent);//докуим. EM-18457.
                // A receive node with this name under the same parent means a port may already
                // exist. It is searched by name and connection values, first with the plain name
                // and then with the suffixed name the import would give it. If neither is found,
                // the new port takes the suffixed name, for example Name (COM3) for RS.
                if (nm != "")
                {
                    //проверяем есть ли такая же точка учета
                    string idPort = "";
                    if (TypePort == "Ethernet")
                    {
                        idPort = dm.GetStringNE("select max(idPorts) from t_Ports where NamePorts='{0:G}' and idTypePort={1} and coalesce(cast(ipPort as varchar{4}), '')='{2}' and coalesce(ipAdres, '')='{3}'",
                                                 SqlStr(nm), idTypePort, SqlStr(NumPort), SqlStr(PortParam), MainVar.cDB_TYPE == "ORA" ? "2(50)" : "");
                        if (idPort == "")
                        {
                            idPort = dm.GetStringNE("select max(idPorts) from t_Ports where NamePorts='{0:G}' and idTypePort={1} and coalesce(cast(ipPort as varchar{4}), '')='{2}' and coalesce(ipAdres, '')='{3}'",
                                                     SqlStr(NamePort + " (" + PortParam + ":" + NumPort + ")"), idTypePort, SqlStr(NumPort), SqlStr(PortParam), MainVar.cDB_TYPE == "ORA" ? "2(50)" : "");
                            if (idPort == "")
                                NewNamePort = NewNamePort + " (" + PortParam + ":" + NumPort + ")";
                        }
                    }
                    else if (TypePort == "RS")
                    {
                        idPort = dm.GetStringNE("select max(idPorts) from t_Ports where NamePorts='{0}' and idTypePort={1} and coalesce(cast(RSPort as varchar{3}), '')='{2}' and modemStr is null",
                                                 SqlStr(nm), idTypePort, SqlStr(NumPort), MainVar.cDB_TYPE == "ORA" ? "2(50)" : "");
                        if (idPort == "")
                        {
                            idPort = dm.GetStringNE("select max(idPorts) from t_Ports where NamePorts='{0:G}' and idTypePort={1:G} and coalesce(cast(RSPort as varchar{3}), '')='{2:G}' and modemStr is null",
                                                     SqlStr(NamePort + " (COM" + NumPort + ")"), idTypePort, SqlStr(NumPort), MainVar.cDB_TYPE == "ORA" ? "2(50)" : "");
                            if (idPort == "")
                                NewNamePort = NewNamePort + " (COM" + NumPort + ")";
                        }
                    }
                    else if (TypePort == "Modem")
                    {
                        idPort = dm.GetStringNE("select max(idPorts) from t_Ports where NamePorts='{0:G}' and idTypePort={1:G} and coalesce(cast(RSPort as varchar{4}), '')='{2:G}' and modemStr='{3:G}'",
                                                 SqlStr(nm), idTypePort, SqlStr(NumPort), SqlStr(PortParam), MainVar.cDB_TYPE == "ORA" ? "2(50)" : "");
                        if (idPort == "")
                        {
                            idPort = dm.GetStringNE("select max(idPorts) from t_Ports where NamePorts='{0:G}' and idTypePort={1:G} and coalesce(cast(RSPort as varchar{4}), '')='{2:G}' and modemStr='{3:G}'",
                                                     SqlStr(NamePort + " (" + PortParam + ")"), idTypePort, SqlStr(NumPort), SqlStr(PortParam), MainVar.cDB_TYPE == "ORA" ? "2(50)" : "");
                            if (idPort == "")
                                NewNamePort = NewNamePort + " (" + PortParam + ")";
                        }
                    }
                    // A port found by either lookup is returned at once, and no tree nodes are
                    // added. Types other than Ethernet, RS and Modem never match here and always
                    // create a new port.
                    if (idPort != "")
                        return int.Parse(idPort);
                }

                // The new port id comes from dm.GetMaxInt. For Ethernet, NumPort and PortParam
                // fill the two address fields. RS and Modem use NumPort as one speed value and
                // 9600 as the other, and Modem also stores PortParam as its modem string.
                int idOldPorts = dm.GetMaxInt("idPorts", "t_Ports");
                //докуим. EM-17057.
                string speedS = "";
                string speedI = "";
                string ipAdrF = "";
                string ipAdr = "";
                bool isModem = false;
                string modemStr = "";
                string dt = System.DateTime.Now.ToString(MainVar.cDTime);
                if (TypePort == "Ethernet")
                {
                    ipAdr = NumPort;
                    ipAdrF = PortParam;
                }
                else if (TypePort == "RS")
                {
                    speedS = NumPort;
                    speedI = "9600";
                }
                else if (TypePort == "Modem")
                {
                    speedS = NumPort;
                    speedI = "9600";
                    modemStr = PortParam;
                    isModem = true;
                }
                // The procedure receives many fixed settings along with the row values. An idUSPD
                // of 0 is passed as an empty string, and any answer other than OK is logged and
                // gives 0.
                string res = dm.ExecProc(219, idOldPorts, NewNamePort, speedS, speedI, ipAdrF, ipAdr, (isModem ? 1 : 0), modemStr, Period, dt, isActive, "10", "3", idTypePort, (idUSPD == 0 ? "" : idUSPD.ToString()),
                                                             "10000", "2000", "180", "2000", EType, "0", "");
                // After a successful create, a non-zero sector is written to the port.
                if (res == "OK")
                {
                    //докуим. EM-18677. Поле idSector
                    if (idSector != "0")
                        dm.ExecCommand("update t_ports set idSector={0} where idPorts={1}", SqlNum(idSector), idOldPorts);


                    //если родителя не существует
                    if (idParent == "-1")
                    {
                        // Rebuilds the group chain from the root, reusing each group that exists
                        // and inserting each one that is missing. idParent ends on the lowest
                        // group.
                        idParent = "0"; //начинаем с корня
                        string[] nodes = grp.Split('|');
                        for (int i = nodes.Length - 1; i >= 0; i--)
                        {
                            string idNode = dm.GetStringNE("select idNode from t_reqTree where NameNode='{0}' and parentRef={1}", Cut100(nodes[i]), idParent);
                            if (idNode == "") //не нашли
                            {
                                idNode = dm.GetMaxInt("idNode", "t_reqTree").ToString();
                                dm.ExecCommand("INSERT INTO t_ReqTree (idNode, NameNode, TypeNode, objRef, ParentRef, SortNum)  " +
                                                "VALUES({0},'{1}','{2}','{3}',{4},{5})", idNode, Cut100(nodes[i]), "GROUP", 0, idParent, 0);
                            }
                            idParent = idNode;
                        }
                    }

                    // The PORT node hangs under the lowest group, or under 0 when grp was empty.
                    // An empty sort cell takes the next PORT sort number.
                    int idNode1 = dm.GetMaxInt("idNode", "t_reqTree");

                    if (string.IsNullOrEmpty(sort))
                        sort = dm.GetStringNE("select coalesce(max(SortNum),0) + 1 from t_ReqTree where TypeNode='PORT'");
                    dm.ExecCommand("INSERT INTO t_ReqTree (idNode, NameNode, TypeNode, objRef, ParentRef, SortNum)  " +
                                                "VALUES({0},'{1}','{2}','{3}',{4},{5})", idNode1, SqlStr(NewNamePort), "PORT", idOldPorts, idParent, SqlNum(sort));

                    return idOldPorts;
                }
                else
                {
                    // The procedure's answer is added to the log message. The caller treats 0 as a
                    // failed row.
                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cCreatePointErr + " " + res, NamePort), MsgType.ERROR);
                    return 0;
                }
            }
            catch (Exception e)
            {
                // Exceptions from lookups, inserts or SqlNum end here, so the caller only ever
                // sees 0.
                Logger.ToLog(string.Format(ARM.Properties.CommonResource.cCreatePointErr + " " + e, NamePort), MsgType.ERROR);
                return 0;
            }
        }

        /// <summary>
        /// Создание вычислительного типа фидера по данным Excel-файла
        /// </summary>
        /// remarks:
        /// докуим. EM-15372. Бухгалтерия ->Отчетность по юр.лицам -> Загрузка конфигурации участков расчета
        public static bool ImportCalcFidersFromExcel(DM dm, string FileName, ecLogger Logger, ATableDocument doc, bool originalName)
        {
            //смена культуры для корректного преобразования double -> string при сравнении наименований параметров.
            var currCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Same culture switch as the configuration import, undone in the finally block.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                //Открываем файл
                if (!doc.Create(FileName))
                {
                    Logger.ToLog(ARM.Properties.CommonResource.cErrOpenFile, MsgType.ERROR);
                    return false;
                }

                // Same size caps as the configuration import: reaching the legacy sheet limits
                // means reading 100 columns and 10000 rows.
                int[] geomXY = doc.GetLastUsedCellXY();
                int colCnt = geomXY[0] == 256 ? 100 : geomXY[0];
                int rowCnt = geomXY[1] == 65536 ? 10000 : geomXY[1];

                //Загружаем данные из файла
                object[,] values = doc.GetRangeValues(1, 1, colCnt, rowCnt);

                //Если данные не загружены, сообщаем об ошибке и завершаем работу
                if (values == null)
                {
                    Logger.ToLog(ARM.Properties.CommonResource.cErrLoadDataFromFile, MsgType.ERROR);
                    return false;
                }

                // The file is saved and closed before any database work; only the values array is
                // used after this.
                doc.Save(FileName);
                doc.Close();

                //Определяем реальный размер книжного блока
                for (int i = 1; i <= colCnt; i++)
                {
                    if (values[1, i] == null || string.IsNullOrEmpty(values[1, i].ToString()))
                    {
                        colCnt = i - 1;
                        break;
                    }
                }

                // All other columns are found relative to the GROUP header. Two columns before it
                // hold the group's sort number and one before it the DrCalc code. After it come
                // the factor, the sign, the priority, the feeder's sort number and the feeder
                // name. Columns 1 to IndGr - 3 hold the CDDIR levels.
                int IndGr = -1;
                for (int i = 1; i <= colCnt; i++)
                {
                    if (values[1, i].ToString() == "GROUP")
                    {
                        IndGr = i;
                        break;
                    }
                }
                if (IndGr == -1)
                {
                    Logger.ToLog(ARM.Properties.CommonResource.cErrConfFileStruct, MsgType.ERROR);
                    return false;
                }

                //Вычисление максимального sortNum для узлов [CDDIR]
                long sortNumDir = dm.GetNumberNE("SELECT coalesce(max(sortnum), 0) + 1 FROM t_conftree WHERE TypeDenom='CDDIR'");//докуим. EM-17939. Ошибка создания [CDDIR]

                // sortNumDir is read once before the loop and increases with each CDDIR node
                // created. mes starts as a generic error and is replaced by the message for the
                // failing step.
                string mes = ARM.Properties.CommonResource.cError + "! ";

                try
                {
                    dm.StartTransaction();

                    //Разбираем данные начиная со 2-ой строки
                    for (int RowNum = 2; RowNum <= rowCnt; RowNum++)
                    {
                        // Rows with an empty group name are skipped. A non-empty one starts a
                        // group that spans every following row with the same name.
                        string Name = Cut100Obj(values[RowNum, IndGr]); //Наименование расчетной группы
                        if (!string.IsNullOrEmpty(Name))                //Для расчетных групп
                        {
                            // A factor cell that is not an integer gives 1.
                            int CalcFace;                               //Коэффициент для группы фидеров
                            if (!int.TryParse(Cut100Obj(values[RowNum, IndGr + 1]), out CalcFace))
                                CalcFace = 1;

                            // Наполняем структуру иерархии [CDDIR]
                            int idSuperior = 0; //вершина (предок) иерархии
                            // Levels are read left to right and stop at the first empty cell. Each
                            // one is found by name under the current parent or created there.
                            // Example: A then B gives A under the root and B under A.
                            for (int i = 1; i < IndGr - 2; i++) //докуим. EM-16217. Загрузка фидеров учета без индексов
                            {
                                string TypeDenom = Cut100Obj(values[RowNum, i]);
                                if (string.IsNullOrEmpty(TypeDenom))
                                    break;//дошли до пустого столбца перед названием расчетной группы

                                string idNode = dm.GetStringNE("select min(idNode) from t_ConfTree where TypeDenom='CDDIR' and NodeName='{0}' and ParentRef={1}", TypeDenom, idSuperior);//докуим. EM-17939. Ошибка создания [CDDIR]
                                if (!string.IsNullOrEmpty(idNode))
                                    idSuperior = int.Parse(idNode);                                 //узел уже создан ранее
                                else
                                {
                                    idNode = dm.GetMaxInt("idNode", "t_ConfTree").ToString();

                                    if (!dm.ExecCommand("INSERT INTO t_ConfTree (idNode, TypeDenom, NodeName, objRef, ParentRef, SortNum, EType)  VALUES({0},'CDDIR','{1}',null,{2},{3},{4})", idNode, TypeDenom, idSuperior, sortNumDir++, 0))   //внедряем одним узлом иерархии ниже
                                    {
                                        mes = string.Format(ARM.Properties.CommonResource.cErrCreateNod, TypeDenom, "CDDIR");
                                        throw new Exception();
                                    }
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.logCreateNode, TypeDenom), MsgType.MSG);
                                    idSuperior = int.Parse(idNode);
                                }
                            }

                            //Строки таблицы, в которых расчетная группа определена - формирование участка расчета
                            bool  error = false;
                            List<string[]> Fiders = new List<string[]>();
                            string[] fider;
                            // The first row of a group also holds a feeder, so reading starts on
                            // it. The loop moves RowNum forward and, at the first row with another
                            // name, steps back one so that the outer for's increment lands on that
                            // row.
                            while (RowNum <= rowCnt) //для фиксированного  idSuperior перебираем расчетные значения из таблицы
                            {
                                //проверяем, осталась ли наша строка расчетной группы
                                if (Cut100Obj(values[RowNum, IndGr]) != Name)
                                {
                                    RowNum--; //вернемся для считывания предка и коэффициента
                                    break; //у нас нет вершины расчетной группы
                                }

                                //докуим. EM-17939. Ошибка создания [CDDIR]
                                string Sort = Cut100Obj(values[RowNum, IndGr + 4]); //Сортировочный номер фидера
                                string NameFider = Cut100Obj(values[RowNum, IndGr + 5]); //Имя фидера
                                string FiderId; //Id фидера в учете для участка расчета

                                // A feeder is looked up by name among FIDER and CALCDATA nodes, or
                                // by sort number. A sort cell that is not a whole number counts as
                                // not found.
                                if (originalName) //докуим. EM-18182. Загрузка расчетных групп по ORIGINAL_NAME
                                    FiderId = dm.GetStringNE("select max(objref) from t_ConfTree where (TypeDenom='FIDER' or TypeDenom='CALCDATA') and NodeName='{0}'", NameFider);//докуим. EM-19204
                                else
                                {
                                    long sortNumFider;
                                    FiderId = long.TryParse(Sort, out sortNumFider)
                                        ? dm.GetStringNE("select max(objref) from t_ConfTree where (TypeDenom='FIDER' or TypeDenom='CALCDATA') and SortNum={0}", sortNumFider)
                                        : "";
                                }

                                if (string.IsNullOrEmpty(FiderId))
                                {
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrFiderNotFound, NameFider), MsgType.ERROR);
                                    error = true;
                                    RowNum++; //читаем далее
                                    continue; //не будем выходить, чтобы проигнорировать все строки расчетной группы
                                }

                                fider = new string[3];
                                fider[0] = FiderId;
                                // An empty priority gives 1 and an empty sign gives +.
                                fider[1] = Cut100Obj(values[RowNum, IndGr + 3]) == "" ? "1" : Cut100Obj(values[RowNum, IndGr + 3]); //Приоритет
                                fider[2] = Cut100Obj(values[RowNum, IndGr + 2]) == "" ? "+" : Cut100Obj(values[RowNum, IndGr + 2]); //+/-

                                // The same feeder with the same priority twice in one group is an
                                // error. The same feeder with a different priority is accepted.
                                if (Fiders.Exists(f => f[0] == fider[0] && f[1] == fider[1]))
                                {
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrFiderDuplicate, NameFider), MsgType.ERROR);
                                    error = true;
                                    RowNum++; //читаем далее
                                    continue; //не будем выходить, чтобы проигнорировать все строки расчетной группы
                                }

                                Fiders.Add(fider);
                                RowNum++; //следующая строка расчетной группы
                            }

                            // Any bad row skips only this group. Its rows have all been read, so
                            // the outer loop goes on with the next group.
                            if (error)
                            {
                                Logger.ToLog(string.Format(ARM.Properties.CommonResource.cErrCreateCalcGroup, Name), MsgType.ERROR);
                                continue;
                            }

                            //сформируем участок расчета
                            if (RowNum > rowCnt)
                                RowNum = rowCnt; //последняя строка таблицы
                            // RowNum ends on the group's last row, whether the loop broke on a new
                            // name or ran past the end, so the sort number and DrCalc below are
                            // read from that row. The node at idSuperior is passed to DBCalcFider.
                            DBCalcFider dbFider = new DBCalcFider(dm, 0, idSuperior);
                            try
                            {
                                //докуим. EM-17939. Ошибка создания [CDDIR]
                                long SortNumCalc1 = -1;//если в файле не задан, вычисляется как max(sortNum) + 1
                                // A sort cell that is not a number takes the next number after the
                                // highest CALCDATA sort number.
                                if (!long.TryParse(Cut100Obj(values[RowNum, IndGr - 2]), out SortNumCalc1))
                                    SortNumCalc1 = dm.GetNumberNE("SELECT coalesce(max(sortnum), 0) + 1 FROM t_conftree WHERE TypeDenom='CALCDATA'");

                                //докуим. EM-18715. Загрузка конфигурации в части расчетных групп
                                string DrCalc = Cut16(values[RowNum, IndGr - 1]);

                                // The group is matched by name or by sort number, following the
                                // same originalName choice as the feeder lookup.
                                int resCalc;
                                if (originalName)//докуим. EM-18182. Загрузка расчетных групп по ORIGINAL_NAME
                                    resCalc = dbFider.CreateOrUpdateCalcFiderByName(Name, CalcFace, Fiders, SortNumCalc1, DrCalc);
                                else
                                    resCalc = dbFider.CreateOrUpdateCalcFiderBySortNum(Name, CalcFace, Fiders, SortNumCalc1, DrCalc);
                                // 1 means created and 2 means updated; any other result is treated
                                // as a failure.
                                if (resCalc==1)
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.logCreateCalcGroup, Name), MsgType.MSG);
                                else if (resCalc == 2)
                                    Logger.ToLog(string.Format(ARM.Properties.CommonResource.logUpdateCalcGroup, Name), MsgType.MSG);
                                else
                                    throw new Exception();
                            }
                            catch
                            {
                                // mes carries the group's name to the log written by the outer
                                // catch.
                                mes = string.Format(ARM.Properties.CommonResource.cErrCreateCalcGroup, Name);
                                throw;//иначе результат работы метода равен true и транзакция через CommitTransaction подтвердится
                            }
                        }
                    }
                    // Commits only after every group has been created, updated or skipped because
                    // of its own row errors.
                    dm.CommitTransaction();
                    return true;
                }
                catch (Exception e)
                {
                    // A failed group rolls back the CDDIR nodes and the groups already written in
                    // this run.
                    dm.RollbackTransaction();
                    if (mes != "")
                        Logger.ToLog(mes + " " + e.Message, MsgType.ERROR);
                    return false;
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = currCulture;
            }
        }
    }
}
