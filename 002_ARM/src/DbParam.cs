/*
 * Loads one report parameter from its rep_paramlist row and writes the rows of its SQL query into
 * the report document. InitFields must run first. It fills the SQL text, the layout settings, the
 * comma-separated object list and ParamElementList, and turns paramCoord into the corners and size
 * of the template block. Execute then calls GetValues, GetGroupParam and PrepareTemplate in that
 * order, because grouping counts only consecutive equal values and the template must be copied
 * before any cell is written. Both public steps store exceptions in LastException and return false
 * instead of throwing; Report and its CurrentDoc must be set before Execute.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using System.Text.RegularExpressions;
using Office;
using fensaVel;

namespace ARM
{
    public class DbParam
    {
        public enum Direction { Vertical = 0, Horisontal = 1 }
        //
        // Получить Выборку таблицы
        //
        public string SqlGetRow { get; protected set; }
        //
        // Идентификатор
        //
        public int Id { get; set; }
        //
        // ссылка на класс работы с базой данных используется для вывода исключения в месте обработки исключений
        //
        public DM Dm { get; set; }
        //
        // последнее исключение в классе
        //
        public Exception LastException { get; set; }
        //
        // Последний обработваемый SQL запрос, используется для анализа ошибок
        //
        public string LastSql { get; set; }
        /// <summary>
        /// Read from sql_txt by InitFields. GetValues replaces its ordering tail on each run, so
        /// after Execute it holds the query that was actually run.
        /// </summary>
        public string Sql { get; private set; }
        public string SqlMode { get; private set; }
        //
        // таблица со значеними полученными по sql запросу
        // 
        public DataSet Values;
        //
        // Существует ли данный параметр в базе данных (при создании скопированных параметров)
        //
        public bool ExistsInBase { get; set; }
        //
        // Выполнять операции сразу или ожидать подтверждения
        //
        public bool AutoCommit { get; set; }
        //
        // Координаты вывода параметра
        //
        public string paramCoord { get; private set; }
        //
        // Координаты вывода данных
        //
        public string dataCoord { get; private set; }
        //
        // Направление вывода данных
        //
        public Direction dataDirect { get; private set; }
        //
        // Направление вывода объекта
        //
        public Direction objDirect { get; private set; }
        //
        // Вставлять ли строки в excel данные
        //
        public bool useInsert { get; private set; }
        //
        // Группирующее поле
        //
        public string groupFieldName { get; private set; }
        //
        // Строка из идентификаторов объектов
        //
        public string objectsStr { get; set; }
        //
        // Имя выбранного параметра
        //
        public string Name { get; private set; }
        //
        // Идентификатор список параметров визуализации ElementsList
        //
        public int paramRef { get; private set; }
        //
        // Класс содержащий общие параметры для всех дочерних классов
        //
        public DbReport Report { get; set; }
        /// <summary>
        /// Set by GetValues to the number of data rows times the number of shown elements, which
        /// matches the progress updates Execute makes. Example: 10 rows and 3 shown elements give
        /// 30.
        /// </summary>
        public int MaxProgress { get; private set; }

        public DbParam(DM dm)
        {
            Id = -1;
            Dm = dm;
            ExistsInBase = false;
            LastException = null;
            AutoCommit = true;
            LoadParents = true;
        }
        public override string ToString()
        {
            return (Name == null) ? base.ToString() : Name;
        }
        /// <summary>
        /// Returns false before any layout field is read when sql_txt is empty or whitespace. Any
        /// exception, such as a missing column, is kept in LastException and also gives false, and
        /// fields assigned before the failure keep their new values.
        /// </summary>
        public bool InitFields(DataRow paramRow)
        {
            try
            {
                // определим параметры отчета
                Id = int.Parse(paramRow["paramlistId"].ToString());
                Sql = paramRow["sql_txt"].ToString();
                SqlMode = paramRow["sql_mode"].ToString();
                if (Sql == null || Sql.Trim().Length == 0)
                    return false;
                paramCoord = paramRow["paramCoord"].ToString();
                dataCoord = paramRow["dataCoord"].ToString();
                dataDirect = (Direction)int.Parse(paramRow["dataDirect"].ToString());
                objDirect = (Direction)int.Parse(paramRow["objDirect"].ToString());
                groupFieldName = paramRow["groupFieldName"].ToString();
                useInsert = (paramRow["useInsert"].ToString() == "1");
                Name = paramRow["p_name"].ToString();
                paramRef = int.Parse(paramRow["paramRef"].ToString());
                // An empty list becomes "0", so the object argument GetValues passes to the query
                // is never empty.
                objectsStr = GetObjectList();
                if (objectsStr == "")
                    objectsStr = "0";
                Values = new DataSet();
                ParamElementList = new List<ParamElement>();
                DataSet ds = new DataSet();
                // Each joined row is one display element: a field, its show mode, its target cell
                // (colNum, rowNum) and its sort index, limited to fields defined for this
                // parameter's paramRef.
                Dm.ExecQry(ds, "ElementList", "select re.FieldName, isShow, colNum, rowNum, sortInd, rp.elementName from rep_ElementList re, "
                    + "rep_paramelements rp, rep_paramlist pl where paramListRef = {0} and re.FieldName=rp.FieldName and pl.paramListId = re.paramListRef and rp.paramRef = pl.paramRef", Id);
                ParamElement el;
                foreach (DataRow row in ds.Tables["ElementList"].Rows)
                {
                    el = new ParamElement();
                    el.FieldName = row["FieldName"].ToString();
                    // These are unboxing casts, so the columns must come back as Int32; any other
                    // numeric type throws and InitFields returns false.
                    el.isShow = (ParamElement.ShowMode)row["isShow"];
                    el.colNum = (int)row["colNum"];
                    el.rowNum = (int)row["rowNum"];
                    el.sortInd = (int)row["sortInd"];
                    el.ElementName = row["ElementName"].ToString();
                    ParamElementList.Add(el);
                }
                try
                {
                    // Example: " B2 : D6" loses its spaces and splits into "B2" and "D6". The
                    // leading letters go through CollumnName2Number and the first digit run
                    // becomes the row, so paramY1 is 2 and paramY2 is 6.
                    string[] splitCoord = paramCoord.Replace(" ", "").Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    paramX1 = ATableDocument.CollumnName2Number(Regex.Match(splitCoord[0], @"^\D+").Value);
                    paramY1 = int.Parse(Regex.Match(splitCoord[0], @"\d+").Value);
                    paramX2 = ATableDocument.CollumnName2Number(Regex.Match(splitCoord[1], @"^\D+").Value);
                    paramY2 = int.Parse(Regex.Match(splitCoord[1], @"\d+").Value);
                }
                catch
                {
                    // A coordinate without a second cell, such as "B2", makes splitCoord[1] throw
                    // and lands here, so the block is treated as a single cell.
                    paramX1 = 1;
                    paramY1 = 1;
                    paramX2 = 1;
                    paramY2 = 1;
                }

                // Both sizes are inclusive, so rows 2 to 6 give paramHeigth 5. Execute shifts each
                // group's output by these sizes to match the copies made by PrepareTemplate.
                paramLength = paramX2 - paramX1 + 1;
                paramHeigth = paramY2 - paramY1 + 1;
                return true;
            }
            catch (Exception exc)
            {
                LastException = exc;
            }
            return false;

        }

        /// <summary>
        /// Joins the ids of this parameter's objects that also exist in t_fiders, skips id 0 and
        /// trims the trailing separator, giving for example "12, 15". Any failure returns an empty
        /// string.
        /// </summary>
        private string GetObjectList()
        {
            try
            {
                string objectsStr = string.Empty;
                DataTable objTbl = Dm.ExecQryNE("select o_id, o_plid from rep_object, t_fiders where idFiders = o_id and o_plid = {0}", Id);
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
        /// Writes every query row once for each shown element, going through the elements in
        /// ParamElementList order as sorted by GetOrder. For each group it works out a starting
        /// cell from the element's rowNum and colNum, shifted by the template size and the group
        /// index, then steps down for vertical data or right for horizontal data. Returns false
        /// with LastException set if any step throws; cells already written stay written.
        /// </summary>
        public bool Execute()
        {
            try
            {
                GetValues();
                GetGroupParam();
                PrepareTemplate();
                Report.ExecuteState = DbReport.ExecState.StartNewObject;
                // доступ к ячейке
                Object[,] cValue = new Object[1, 1];
                int cmode = 0;

                if (useInsert)
                {
                    if (dataDirect == Direction.Vertical)
                        // для вставки строк перед выводом сначала выводится строка, после которой выводятся данные
                        // при вставке данных, сначала выводятся данные, а после них выводится строка
                        cmode = 2;
                    else cmode = 3;
                }

                bool isFirst = true;
                foreach (ParamElement elem in ParamElementList)
                {
                    if (elem.isShow != ParamElement.ShowMode.NotShow)
                    {
                        int crow = elem.rowNum;
                        int col = elem.colNum;
                        string title = elem.ElementName;
                        // groupCnt is the index of the current group and is increased only after
                        // its offsets are computed, so the first group uses offset 0. fc counts
                        // cells written for this element across all groups, padding included. cnt
                        // counts rows in the current group.
                        int groupCnt = 0;
                        string group = "firstgroup";
                        int fc = 0;
                        int cnt = 0;

                        // With groupFieldName "nogroup" the group-change block never runs, so rows
                        // continue from the element's own cell, groupCnt stays 0 and cmode keeps
                        // its starting value.
                        foreach (DataRow row in Values.Tables["data"].Rows)
                        {
                            Report.ExecuteState = DbReport.ExecState.ProceedNextObjectProgress;
                            // Processes pending window messages between rows so the form stays
                            // responsive while the progress state is updated.
                            Application.DoEvents();
                            //отрабатываем значения, для построчного вывода
                            if (groupFieldName != "nogroup" && row[groupFieldName].ToString() != group)
                            {
                                // Objects and data both run down, so a group starts one template
                                // height lower per earlier group, plus fc rows already written.
                                // Example: rowNum 5, paramHeigth 3 and a first group of 4 rows
                                // make the second group start at 5 + 3 + 4 = 12.
                                if (dataDirect == Direction.Vertical && objDirect == Direction.Vertical)
                                {
                                    // отрабатываем построчный вывод, когда объект -строка
                                    crow = elem.rowNum + paramHeigth * groupCnt + fc;
                                    col = elem.colNum;
                                    title = elem.ElementName;
                                    if (useInsert && isFirst
                                        && (elem.isShow == ParamElement.ShowMode.InData || elem.isShow == ParamElement.ShowMode.InDataOne))
                                        cmode = 2;
                                    else
                                        cmode = 0;
                                }
                                // Objects sit side by side and data runs down, so each group uses
                                // its own template copy paramLength columns further right,
                                // starting at the element's row.
                                if (dataDirect == Direction.Vertical && objDirect == Direction.Horisontal)
                                {
                                    // When the second group opens while the first data element is
                                    // being written, the first group's column is filled with empty
                                    // cells, in the current mode, until it has maxGroupLength - 1
                                    // cells. Both data modes pad the same way. Example: with
                                    // maxGroupLength 5 and a first group of 2 rows, cnt goes from
                                    // 2 to 4 and 2 blank cells are added.
                                    if (useInsert)
                                        if (isFirst)
                                            if (groupCnt == 1)
                                            {
                                                // вывод строк
                                                if (elem.isShow == ParamElement.ShowMode.InData)
                                                    while (cnt < maxGroupLength - 1)
                                                    {
                                                        cValue[0, 0] = "";
                                                        Report.CurrentDoc.SetCellValue(crow, col, cValue, cmode);
                                                        Report.CurrentDoc.SetColumnHeader(title, col);
                                                        crow++;
                                                        cnt++;
                                                        fc++;
                                                    }
                                                else if (elem.isShow == ParamElement.ShowMode.InDataOne)
                                                    while (cnt < maxGroupLength - 1)
                                                    {
                                                        cValue[0, 0] = "";
                                                        Report.CurrentDoc.SetCellValue(crow, col, cValue, cmode);
                                                        Report.CurrentDoc.SetColumnHeader(title, col);
                                                        crow++;
                                                        cnt++;
                                                        fc++;
                                                    }
                                            }
                                    crow = elem.rowNum;
                                    col = elem.colNum + paramLength * groupCnt;
                                    if (useInsert && isFirst && groupCnt == 0
                                        && (elem.isShow == ParamElement.ShowMode.InData || elem.isShow == ParamElement.ShowMode.InDataOne))
                                        cmode = 2;
                                    else
                                        cmode = 0;
                                }
                                // This mirrors the previous case with objects stacked down and
                                // data across. Padding advances columns, each group moves
                                // paramHeigth rows down per group index, and the insert mode here
                                // is 3.
                                if (dataDirect == Direction.Horisontal && objDirect == Direction.Vertical)
                                {
                                    if (useInsert)
                                        if (isFirst)
                                            if (groupCnt == 1)
                                            {
                                                // вывод строк
                                                if (elem.isShow == ParamElement.ShowMode.InData)
                                                    while (cnt < maxGroupLength - 1)
                                                    {
                                                        cValue[0, 0] = "";
                                                        Report.CurrentDoc.SetCellValue(crow, col, cValue, cmode);
                                                        Report.CurrentDoc.SetColumnHeader(title, col);
                                                        col++;
                                                        cnt++;
                                                        fc++;
                                                    }
                                                else if (elem.isShow == ParamElement.ShowMode.InDataOne)
                                                    while (cnt < maxGroupLength - 1)
                                                    {
                                                        cValue[0, 0] = "";
                                                        Report.CurrentDoc.SetCellValue(crow, col, cValue, cmode);
                                                        Report.CurrentDoc.SetColumnHeader(title, col);
                                                        col++;
                                                        cnt++;
                                                        fc++;
                                                    }
                                            }
                                    crow = elem.rowNum + paramHeigth * groupCnt;
                                    col = elem.colNum;
                                    if (useInsert && isFirst && groupCnt == 0
                                        && (elem.isShow == ParamElement.ShowMode.InData || elem.isShow == ParamElement.ShowMode.InDataOne))
                                        cmode = 3;
                                    else
                                        cmode = 0;
                                }
                                // Both run across, so this is the column version of the vertical
                                // pair: paramLength per group index plus fc columns already
                                // written.
                                if (dataDirect == Direction.Horisontal && objDirect == Direction.Horisontal)
                                {
                                    crow = elem.rowNum;
                                    col = elem.colNum + paramLength * groupCnt + fc;
                                    if (useInsert && isFirst
                                        && (elem.isShow == ParamElement.ShowMode.InData || elem.isShow == ParamElement.ShowMode.InDataOne))
                                        cmode = 3;
                                    else
                                        cmode = 0;
                                }
                                group = row[groupFieldName].ToString();
                                groupCnt++;
                                cnt = 0;
                            }
                            // Per group, at most maxGroupLength - 1 writes keep a nonzero mode,
                            // and from then on the mode is 0 until a group change sets it again.
                            // Example: with maxGroupLength 4, cnt 0, 1 and 2 keep the mode and cnt
                            // 3 writes with 0.
                            if (cnt >= maxGroupLength - 1)
                                cmode = 0;
                            cValue[0, 0] = row[elem.FieldName];
                            // For elements shown in data once, only the first group (groupCnt is 1
                            // after its increment) is written with the last argument true. Every
                            // other group, and every row when there is no grouping, gets false.
                            if (elem.isShow == ParamElement.ShowMode.InDataOne && groupCnt != 1)
                                Report.CurrentDoc.SetCellValue(crow, col, cValue, cmode, false);
                            else
                                Report.CurrentDoc.SetCellValue(crow, col, cValue, cmode, true);

                            Report.CurrentDoc.SetColumnHeader(title, col);
                            // Only the two data modes move to the next cell; any other shown mode
                            // writes every row into the same cell.
                            if (elem.isShow == ParamElement.ShowMode.InData || elem.isShow == ParamElement.ShowMode.InDataOne)
                            {
                                if (dataDirect == Direction.Vertical)
                                    crow++;
                                else
                                    col++;
                            }
                            cnt++;
                            fc++;
                        }
                        // After the first element shown in data, isFirst is false and the mode is
                        // reset, so every later element writes with mode 0 and never pads.
                        if (elem.isShow == ParamElement.ShowMode.InData || elem.isShow == ParamElement.ShowMode.InDataOne)
                        {
                            isFirst = false;
                            cmode = 0;
                        }
                    }
                }
            }
            catch (Exception exc) {
                LastException = exc;
                return false;
            }
            return true;
        }
        #region Private
        private int groupCount, maxGroupLength, paramX1, paramY1, paramX2, paramY2, paramLength, paramHeigth;

        /// <summary>
        /// Filled by InitFields and sorted in place by GetOrder on each Execute.
        /// </summary>
        public List<ParamElement> ParamElementList;
        /// <summary>
        /// The query receives its arguments in this order: the object list, an empty string, then
        /// Report.DateFrom and Report.DateTo formatted with MainVar.cDTime. Failures are thrown
        /// here and caught by Execute.
        /// </summary>
        private void GetValues()
        {
            // ОБработка запроса SQL
            // добавляем окончание сортировки, прописанное в rep_elementlist
            string order = GetOrder();
            if (order != "")
            {
                // Everything from the first "order by", matched in any case, to the end of the
                // text is cut off and replaced. A stored ordering is therefore overridden whenever
                // elements have sort indexes or a group field is set.
                if (Sql.ToLower().Contains("order by"))
                    Sql = Sql.Substring(0, Sql.ToLower().IndexOf("order by"));
                Sql += " " + order;
            }
            Values = new DataSet();
            Dm.ExecQryCommon(Values, "data", Sql, true, DM.ExceptionAction.ThrowException, objectsStr, "", Report.DateFrom.ToString(MainVar.cDTime), Report.DateTo.ToString(MainVar.cDTime));
            int num = 1;
            if (Values.Tables["data"] != null)
            {

                // Rows whose rownum holds "auto" are numbered 1, 2, 3 in result order. Other rows
                // keep their value and don't advance the counter.
                if (Values.Tables["data"].Columns.Contains("rownum"))
                {
                    foreach (DataRow row in Values.Tables["data"].Rows)
                        if (row["rownum"].ToString() == "auto")
                            row["rownum"] = num++;
                }
                MaxProgress = Values.Tables["data"].Rows.Count * ParamElementList.FindAll(x => x.isShow != ParamElement.ShowMode.NotShow).Count;
            }
        }

        /// <summary>
        /// Sorts ParamElementList in place by sortInd, which also fixes the order in which Execute
        /// writes elements. Example: fields a, b and c with sortInd 0, 2 and 1 give "order by c,b",
        /// and a is left out because only positive indexes sort. Without any positive index, rows
        /// are ordered by the group field so each group comes out as one consecutive run. An empty
        /// or "nogroup" field returns an empty string and the query is left as it is.
        /// </summary>
        private string GetOrder()
        {
            string order = "order by ";
            string separator = "";
            string valueOrder = "";
            ParamElementList.Sort((e1, e2) =>
            {
                if (e1.sortInd > e2.sortInd) return 1;
                else if (e1.sortInd == e2.sortInd) return 0;
                return -1;
            });
            foreach (ParamElement pel in ParamElementList)
            {
                if (pel.sortInd > 0)
                {
                    valueOrder += order + separator + pel.FieldName;
                    separator = ",";
                    order = "";
                }
            }
            if (valueOrder == "" && groupFieldName != "" && groupFieldName != "nogroup")
                valueOrder = "order by " + groupFieldName;
            return valueOrder;
        }

        /// <summary>
        /// Counts runs of equal group values in result order and finds the longest run. Example: A,
        /// A, B, B, B, C gives groupCount 3 and maxGroupLength 3. No grouping counts as one group
        /// as long as the whole result, and an empty grouped result gives 0 and 0.
        /// </summary>
        private void GetGroupParam()
        {
            if (groupFieldName == "nogroup")
            {
                groupCount = 1;
                maxGroupLength = Values.Tables["data"].Rows.Count;
                return;
            }
            int groupCnt = 0;
            int maxLength = 0;
            int length = 0;
            string group = "firstgroup";
            foreach (DataRow row in Values.Tables["data"].Rows)
            {
                if (row[groupFieldName].ToString() != group)
                {
                    group = row[groupFieldName].ToString();
                    groupCnt++;
                    if (length > maxLength)
                        maxLength = length;
                    length = 0;
                }
                length++;
            }
            if (length > maxLength)
                maxLength = length;
            groupCount = groupCnt;
            maxGroupLength = maxLength;
        }

        public bool LoadParents {get; set; }

        /// <summary>
        /// Adds groupCount - 1 copies of the paramCoord block, below it when objects run vertically
        /// and to the right otherwise, so each group gets its own block for the offsets used in
        /// Execute. With one group or none, the template is used as it is.
        /// </summary>
        private void PrepareTemplate()
        {
            if (groupCount <= 1)
                return;
            if (objDirect == Direction.Vertical)
                Report.CurrentDoc.CopyRange(paramCoord, groupCount - 1, AOfficeDocument.InsertMode.Down);
            else
                Report.CurrentDoc.CopyRange(paramCoord, groupCount - 1, AOfficeDocument.InsertMode.Right);
        }
        #endregion
    }
}
