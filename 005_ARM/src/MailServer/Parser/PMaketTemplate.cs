/*
 * Builds the output file of one mail task for one report date and returns a SMaketProcessingResult
 * that describes how complete the data was. DoDeParsing picks one of three paths from task flags:
 * a SQL query dumped as semicolon-separated text, the template parser in Common.TemplateParser, or
 * an older path that reads the template as an XML fragment itself. The older path first tries a
 * bill/act branch when the sp_list table has a val_attach column. Otherwise it turns template tags
 * into numbered placeholders held in TemplateWorkingArray objects, loads fider data according to
 * the first data-bearing tag, and hands both to DoDeParsingCommon, unless a manual step on the
 * task diverts the flow to saving or restoring stored data. The class members IntPeriod and
 * TypeProcessData are assigned here as side effects of tag parsing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using ARM;
using ARM.Properties;
using ARM.UI;
using Common;

namespace MailServer.Parser
{
    internal partial class PMaketTemplate : IPMaket
    {
        /// <summary>
        /// Writes the maket for task and date into newFile and returns a result whose ReturnCode
        /// and DataPercentage describe the data found. specialFileName is set when the real output
        /// lands in another file, either a sibling .pdf or an .xlsx name. specialEmailSubject is
        /// not assigned anywhere in this method. Parsing and data-preparation failures are logged
        /// through WWErrors and then surfaced as a new Exception with no message, so the console
        /// log is where the detail lives.
        /// </summary>
        public override SMaketProcessingResult DoDeParsing(MailTaskRecord task, DateTime date, StreamWriter newFile, ref string specialFileName, ref string specialEmailSubject)
        {
            #region Local variables

            MailTaskRecord tsk = task;
            string template = tsk.Template;
            bool generateMMSOut = false;
            bool suppressEmptyRows = false;
            // Set only by Autoread tags; when true, fiders whose autoread records all lack DataOk
            // are dropped before the output is built.
            bool suppressEmptyFiders = false;
            // Set from the suppressemptysummerhour attribute of a C_GROUP; it reaches
            // DoDeParsingCommon only combined with WinterToSummer for the shifted data date.
            bool suppressEmptyodd = false;
            // Day offset added to date for the data queries; any tag with a datadayshift attribute
            // overwrites it, so the last such tag in the template wins.
            int dayShift = 0;
            // -1 means no hour shift was requested; GRVal tags and a C_GROUP of type Dt set it,
            // and the data load picks the hour-limited GetFiderDataGR overload only when it
            // differs from -1. It is a double so that use_halfhour can add a half step.
            double hourShift = -1;
            bool toEndDay = false;
            byte timeInterval;
            int intTmp = 0;
            int rcv;
            bool boolTmp;
            // Cached revision number for MaketRevision; 0 means not yet queried. The query returns
            // count+1, so once set it is at least 1 and later MaketRevision tags reuse it without
            // another query.
            int winterMinus = 0;
            XmlNamespaceManager nm;
            XmlParserContext context;
            XmlTextReader xttemplate;
            DateTime tmpDT;
            ETemplateType curTemplateType;
            List<TemplateWorkingArray> wa;
            // Next placeholder number per group name. Header, body and footer start at 0 and each
            // C_GROUP type gets its own counter, so the {n} indexes inside one working array are
            // numbered independently of the other arrays.
            Dictionary<string, int> argsCounts;
            string tmpGroup = string.Empty;
            string maketText;
            string format = string.Empty;

            #endregion

            // Task defined by a database query: the template text is itself the SQL, and the
            // result table is written as semicolon-separated text with a header line of column
            // names.
            if (tsk.IsSql)
            {
                //задание сформированно по таблицам БД
                DataTable fs_info = null;
                try
                {
                    // The query receives, in this order, the comma-joined fider groups of the
                    // task, the fider IDs, and the start of the report day and of the next day in
                    // database date-time format, so one query covers one calendar day.
                    fs_info = ARM.Program.dbManager.ExecQryException(template, string.Join(", ", ARM.Program.dbManager.GetFidersGroupsByTask(task.TaskId, true)), GetFidersIDs(), ARM.MainVar.DateToDateTimeFormat(date.Date), ARM.MainVar.DateToDateTimeFormat(date.Date.AddDays(1)));
                }
                catch (Exception ee)
                {
                    // Query failures are logged with the transport id and message and then
                    // replaced by a bare exception; the caller only learns that the task failed.
                    WWErrors.ToConsole(1, tsk.TransportId, "{0}: {1}", CommonResource.cSqlExecError, ee.Message);
                    throw new Exception();
                }

                if (fs_info == null)
                {
                    WWErrors.ToConsole(1, tsk.TransportId, CommonResource.errDSNotFound);
                }
                // Map of column name to type; only the keys are used, as the header row. DataTable
                // column names are unique, so ToDictionary meets no duplicate keys here.
                var headers = fs_info.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => c.DataType);
                StringBuilder sb = new StringBuilder();
                // Header line: column names joined with ';' in column order, which matches the
                // order of ItemArray values in the rows written below.
                sb.AppendLine(String.Join(";", headers.Keys.Cast<string>()));
                foreach (var row in fs_info.Rows)
                {
                    // Each cell is made one-line and quote-free: Environment.NewLine and then any
                    // remaining LF are removed, each double quote becomes two single quotes, and
                    // only a value containing ';' is wrapped in double quotes. Example: a;b gives
                    // "a;b", and say "hi" gives say ''hi''. Database nulls arrive as DBNull, whose
                    // text is empty, so they become empty fields.
                    var fields = ((DataRow)row).ItemArray.Select(i =>string.Format("{0}{1}{0}", i != null && i.ToString().Contains(";") ? "\"": string.Empty, i != null ? i.ToString().Replace(Environment.NewLine, string.Empty).Replace("\n", string.Empty).Replace("\"", "''") : null));
                    sb.AppendLine(string.Join(";", fields));
                }
                // The whole text is built in memory and written in one call; the writer stays open
                // for the caller.
                newFile.Write(sb.ToString());

                // A SQL task reports DataOk at 100% whatever the row count, including a result
                // that has only the header line.
                SMaketProcessingResult res = new SMaketProcessingResult(0);
                res.ReturnCode = eMaketReturnCode.DataOk;
                res.DataPercentage = 100;
                return res;
            }
            else if (tsk.UseTemplateParser)
            {
                #region Парсер шаблонов - обработка шаблона и формирование маркета

                // IDs of the fiders attached to the task; both this list and tsk.FidersList must
                // be non-empty for the parser to have anything to query.
                List<int> fiders_fgid = GetFidersIDs();

                // No fiders means nothing to report, so DataError with 0% is returned before any
                // template parsing or database access.
                if ((tsk.FidersList == null) ||
                    (fiders_fgid.Count == 0))
                {
                    SMaketProcessingResult err = new SMaketProcessingResult(0);
                    err.ReturnCode = eMaketReturnCode.DataError;
                    err.DataPercentage = 0;
                    return err;
                }

                //создание рабочего массива - массива строк и тегов
                List<TemplateWorkingPart> wtimpart = Common.TemplateParser.ParseTemplate(template, tsk.Without4950HH,
                    string.Empty, tsk.EnergyUnit, true, 60, out dayShift, out timeInterval, out IntPeriod, out suppressEmptyRows, out format);

                //получение данных
                List<DataElem> data_list = Common.TemplateParser.GetFullData(wtimpart, tsk.FidersList, fiders_fgid, date.AddDays(dayShift), date.AddDays(dayShift + 1),
                    tsk.Without4950HH, tsk.UseLoss, tsk.LossOnly, tsk.UseKoef, tsk.RoundingType, tsk.RoundingPlace, tsk.EnergyUnit, 0, true);

                //вычисление всех выражений и формирование итогового файла
                string finalstr = wtimpart.SelectMany(w => w.ArgList).Count() > 0 ? Common.TemplateParser.GetFinalText(data_list, wtimpart, tsk.FinalCR,
                    tsk.FinalColon, tsk.Without4950HH, tsk.UseKoef, tsk.ZeroValue, tsk.NullValue, tsk.NumberMask, tsk.DecimalSeparator) : template;

                // finalstr now holds the evaluated text, or the raw template when no working part
                // has arguments. With ConvertToPDF the text is first rendered to a PDF in the temp
                // folder under the output's file name, and that PDF is then either streamed into
                // newFile or copied next to it.
                if (tsk.ConvertToPDF)
                {
                    string tempDir = Path.GetTempPath();
                    // newFile must wrap a FileStream; the cast is how the target file name, and
                    // below its directory, are found.
                    string fName = Path.GetFileName(((FileStream)newFile.BaseStream).Name);
                    string fullPath = Path.Combine(tempDir, fName);

                    string errStr;
                    // The copy below opens fullPath, so the converter must have created that file;
                    // otherwise the StreamReader constructor throws.
                    PdfConverter.SaveToFile(finalstr, fullPath, out errStr);

                    // When the output file itself is named .pdf (checked case-insensitively), the
                    // PDF bytes go straight into it; otherwise the PDF becomes a separate file.
                    if (fName.ToLower().EndsWith(".pdf"))
                    {
                        //прямое копирование в МЭК файл pdf
                        using (StreamReader sr = new StreamReader(fullPath))
                        {
                            // Raw byte copy through BaseStream in 1024-byte chunks; the reader
                            // only opens the file and never decodes text, so the binary PDF
                            // reaches newFile unchanged.
                            byte[] buffer = new byte[1024];
                            int numBytesRead;
                            while ((numBytesRead = sr.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                newFile.BaseStream.Write(buffer, 0, numBytesRead);
                            sr.Close();
                        }
                    }
                    else
                    {
                        // The target becomes the output name plus .pdf in the output's directory,
                        // e.g. report.txt becomes report.txt.pdf; newFile itself receives nothing
                        // in this case.
                        fName = Path.Combine(Path.GetDirectoryName(((FileStream)newFile.BaseStream).Name), fName + ".pdf");

                        // Overwrite is allowed, so a PDF already present under that name is
                        // replaced.
                        File.Copy(fullPath, fName, true);

                        // Tells the caller that the real attachment is the .pdf file rather than
                        // newFile.
                        specialFileName = fName;
                    }

                    // The temp PDF is removed on both branches; a failed delete is ignored so it
                    // cannot turn a written report into an error.
                    try { File.Delete(fullPath); }
                    catch { }
                }
                else
                {
                    // Without PDF conversion the evaluated text goes straight into the writer.
                    newFile.Write(finalstr);
                }

                // This path reports DataOk at 100% once the text is written; how complete the
                // GetFullData results were is not reflected here.
                SMaketProcessingResult R = new SMaketProcessingResult(0);
                R.ReturnCode = eMaketReturnCode.DataOk;
                R.DataPercentage = 100;
                return R;

                #endregion
            }
            else
            {
                #region Старый парсер шаблонов

                #region Spec-mask processing

                // Bill and act makets are recognized only when the sp_list table has a val_attach
                // column; otherwise the checks below are skipped and the generic XML template path
                // runs.
                if (ARM.Program.dbManager.IsFieldExists("sp_list", "val_attach"))
                {
                    //задание сформированно по таблицам БД - интеграция с IBS
                    bool isIbsCompanyMailingMaket = ARM.Program.dbManager.IsIbsCompanyMailingMaket(task.MaketId);

                    bool isIbsBill = ARM.Program.dbManager.IsIbsBillMaket(task);

                    string typeAct = ARM.Program.dbManager.GetIbsActType(task);
                    // Act types A1 and A2 go through the same bill lookup as bills, with the bill
                    // type chosen from the act type below.
                    bool isIbsDailyMaket = new string[] { "A1", "A2" }.Contains(typeAct);

                    // Any of the three kinds is handled entirely inside this block and returns;
                    // every other maket falls through to the XML template path.
                    if (isIbsBill || isIbsDailyMaket || isIbsCompanyMailingMaket)
                    {
                        // rc collects a non-fatal status: failed lookups set DataAbsent or
                        // DataError here, but the maket is still built and written, and rc is
                        // returned at the end with 100%.
                        eMaketReturnCode rc = eMaketReturnCode.DataOk;

                        // For a company mailing the fider list is the single fider id that
                        // fgetnodefidersid returns for the node of the bill whose id is
                        // task.ObjectId; a non-numeric ObjectId is passed as int.MinValue. Other
                        // kinds use the accepted fiders of the task, by fider code.
                        List<int> idFiders = isIbsCompanyMailingMaket ? new List<int> { ARM.MainVar.localDM.GetNumberNE("SELECT * FROM fgetnodefidersid((SELECT noderef FROM ibs_bill WHERE id = {0}))", int.TryParse(task.ObjectId, out int ibsBillId) ? ibsBillId : int.MinValue) }
                                                                      : ARM.Program.dbManager.GetAcceptedFiders(task.TaskId).Select(f => f.FiderCode).ToList();

                        // int.MinValue from GetNumberNE is treated as no value, so either an empty
                        // list or that value as the first fider marks the data as absent.
                        if (idFiders.Count == 0 || idFiders.First() == int.MinValue)
                        {
                            rc = eMaketReturnCode.DataAbsent;
                        }

                        Int32 objId = 0;

                        // Company mailing: the template is replaced by a stored maket chosen
                        // through a node parameter of the bill's node. The query takes the
                        // parameter value at the latest date not after now, else the latest value,
                        // else the parameter default, else empty text.
                        if (isIbsCompanyMailingMaket)
                        {
                            //получение шаблона счета-справки
                            const string SQL = @"
SELECT COALESCE(np.paramval, COALESCE(tp.defval, '')) FROM sp_typenodeparamset tps
JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom
LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = (SELECT noderef FROM ibs_bill WHERE id = {0})
WHERE tps.typedenom = (SELECT val from t_sysparam WHERE paramname = 'MIN_TREE_LEVEL') AND tp.paramdenom = '{1}' AND (np.dateVal = COALESCE(
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = (SELECT noderef FROM ibs_bill WHERE id = {0}) AND dateval <= {2}),
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = (SELECT noderef FROM ibs_bill WHERE id = {0})))
OR np.dateVal is null)";

                            // The parameter name depends on whether the maket is a warning maket.
                            // The query yields the id of the maket template to load, or
                            // int.MinValue when nothing matched, in which case the task template
                            // stays.
                            objId = ARM.MainVar.localDM.GetNumberNE(SQL, int.TryParse(task.ObjectId, out int nodeBillId) ? nodeBillId : int.MinValue,
                                ARM.Program.dbManager.IsIbsWarningMaket(task.MaketId) ? "IBS_R1" : "IBS_R2",
                                ARM.MainVar.SqlNow());

                            if (objId != int.MinValue)
                                template = ARM.Program.dbManager.GetMaketTemplate(objId);

                            // objId is reused: after the template is loaded it is reset to the
                            // bill id parsed from ObjectId, which is what GetFullData receives. A
                            // non-numeric ObjectId leaves 0 there and marks the result DataError.
                            if (!int.TryParse(task.ObjectId, out objId))
                                rc = eMaketReturnCode.DataError;
                        }
                        else
                        {
                            //поиск необходимого счета
                            string idNodeType = ARM.MainVar.localDM.GetParamStr("MIN_TREE_LEVEL");
                            // Company of the task; int.MinValue means none was found, which marks
                            // the data as absent but does not stop the bill search.
                            int Tnt1Id = ARM.Program.dbManager.GetCompanyId(task.TaskId);
                            if (Tnt1Id == int.MinValue)
                            {
                                rc = eMaketReturnCode.DataAbsent;
                            }
                            try
                            {
                                // ObjectId holds '/'-separated parts, and for a bill the first
                                // part is the bill type. An ObjectId with no parts makes arr[0]
                                // throw, and the catch below turns that into DataError.
                                string[] arr = task.ObjectId.SplitRemoveEmpty(new char[] { '/' });
                                // Acts use one of two fixed bill types, depending on whether the
                                // act type is A1.
                                string billtype = isIbsBill ? arr[0] : (typeAct == "A1" ? "1П" : "1РП");
                                DateTime dt1 = date;
                                // The bill period runs from date to the day before the same day of
                                // the next month; for a date on the 1st of a 30-day month, dt2 is
                                // the 30th.
                                DateTime dt2 = date.AddMonths(1).AddDays(-1);

                                // Latest bill id for that company, type and exact period. Single
                                // quotes in the bill type are doubled because the value is placed
                                // inside a quoted SQL literal.
                                objId = ARM.MainVar.localDM.GetNumberNE("SELECT max(id) FROM ibs_bill WHERE noderef = {0} AND b_type = '{1}' AND b_d1 = {2} AND b_d2 = {3}",
                                    Tnt1Id, billtype.Replace("'", "''"), ARM.MainVar.DateToDateFormat(dt1), ARM.MainVar.DateToDateFormat(dt2));

                                //IBS PROCEDURE
                                if (isIbsBill && objId == int.MinValue)
                                {
                                    // Only for bills, a missing bill is requested from
                                    // GetDataClass.GetBill with the same company, period and type
                                    // plus the MIN_TREE_LEVEL parameter; acts are never obtained
                                    // this way.
                                    objId = GetDataClass.GetBill(ARM.MainVar.localDM, Tnt1Id.ToString(), dt1, dt2, billtype, idNodeType);
                                }

                                // Without a bill there is nothing to render, so this is the one
                                // lookup failure in the block that returns at once, with DataError
                                // and 0%.
                                if (objId == int.MinValue)
                                    return new SMaketProcessingResult(0) { ReturnCode = eMaketReturnCode.DataError, DataPercentage = 0 };
                            }
                            catch
                            {
                                // Any exception in the bill search only marks DataError; objId
                                // keeps whatever value it had and rendering continues.
                                rc = eMaketReturnCode.DataError;
                            }
                        }

                        // The possibly replaced template is parsed with kWt as the unit and
                        // without the task's Without4950HH setting; the dayShift it returns is not
                        // used for this block's data range.
                        List<TemplateWorkingPart> wtimpart = Common.TemplateParser.ParseTemplate(template, false, string.Empty, EnergyUnits.kWt, true, 0, out dayShift, out timeInterval, out IntPeriod, out suppressEmptyRows, out format);
                        // Data is read for the fiders found above and the single id in objId, over
                        // the one day starting at date.
                        List<DataElem> data_list = Common.TemplateParser.GetFullData(wtimpart, idFiders, new List<int> { objId }, date, date.AddDays(1), tsk.Without4950HH, tsk.UseLoss, tsk.LossOnly,
                                                                                     tsk.UseKoef, tsk.RoundingType, tsk.RoundingPlace, tsk.EnergyUnit, 0, false);
                        // When the template has no argument tags, it is emitted unchanged.
                        string finalstr = wtimpart.SelectMany(w => w.ArgList).Count() > 0 ? Common.TemplateParser.GetFinalText(data_list, wtimpart, tsk.FinalCR,
                            tsk.FinalColon, tsk.Without4950HH, tsk.UseKoef, tsk.ZeroValue, tsk.NullValue, tsk.NumberMask, tsk.DecimalSeparator) : template;

                        // Bills and acts are delivered as PDF; the company mailing maket is
                        // written as text.
                        if (isIbsBill || isIbsDailyMaket)
                        {
                            string tempDir = Path.GetTempPath();
                            // The PDF file is named after the bill number stored for objId.
                            string fName = ARM.MainVar.localDM.GetStringNE("SELECT b_num FROM ibs_bill WHERE id = {0}", objId) + ".pdf";
                            string fullPath = Path.Combine(tempDir, fName);

                            string errStr;
                            // Same converter as the template-parser path; the copy below requires
                            // that fullPath now exists.
                            PdfConverter.SaveToFile(finalstr, fullPath, out errStr);

                            //прямое копирование в МЭК файл pdf
                            using (StreamReader sr = new StreamReader(fullPath))
                            {
                                // Bytes are copied straight into newFile whatever the output
                                // file's own extension, unlike the template-parser path, which
                                // checks for .pdf.
                                byte[] buffer = new byte[1024];
                                int numBytesRead;
                                while ((numBytesRead = sr.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                    newFile.BaseStream.Write(buffer, 0, numBytesRead);
                                sr.Close();
                            }

                            // Temp cleanup; a failed delete is ignored.
                            try { File.Delete(fullPath); }
                            catch { }
                        }
                        else
                        {
                            newFile.Write(finalstr);
                        }
                        // Reports 100% even when rc carries DataAbsent or DataError, so callers
                        // must read ReturnCode to learn of failed lookups.
                        return new SMaketProcessingResult(0) { ReturnCode = rc, DataPercentage = 100 };
                    }
                }

                #endregion

                // The template text is normalized in place by the shared parser before XML
                // reading, and every later step reads the normalized text.
                Common.TemplateParser.OptimizTemplateText(ref template);

                #region Обработка шаблона и формирование макета

                // The template is read as an XML fragment: XmlNodeType.Element together with a
                // parser context allows several top-level elements and bare text without a single
                // root element.
                nm = new XmlNamespaceManager(new NameTable());
                context = new XmlParserContext(null, nm, null, XmlSpace.None);
                xttemplate = new XmlTextReader(template, XmlNodeType.Element, context);
                // With no resolver, external DTDs or entities referenced by a template are not
                // fetched while reading.
                xttemplate.XmlResolver = null;

                // Parsing cursor: curTemplateType and tmpGroup together name the working array
                // that receives text and placeholders. Both change when a section or C_GROUP opens
                // and are restored from Parent when a listed tag closes.
                curTemplateType = ETemplateType.None;
                wa = new List<TemplateWorkingArray>();
                // The three top-level arrays exist from the start with no parent; C_GROUP arrays
                // are added later, with the array current when they open as their parent.
                wa.Add(new TemplateWorkingArray(ETemplateType.Header) { GroupingType = "header", Parent = null });
                wa.Add(new TemplateWorkingArray(ETemplateType.Body) { GroupingType = "body", Parent = null });
                wa.Add(new TemplateWorkingArray(ETemplateType.Footer) { GroupingType = "footer", Parent = null });

                // Scratch values are reset before reading; intTmp, boolTmp, format and tmpDT are
                // overwritten by each tag that reads them, while winterMinus keeps its value
                // across MaketRevision tags.
                tmpGroup = String.Empty;
                format = String.Empty;
                intTmp = 0;
                boolTmp = false;
                tmpDT = DateTime.MinValue;
                maketText = String.Empty;
                winterMinus = 0;

                // One placeholder counter per known group; C_GROUP types are added as they appear.
                argsCounts = new Dictionary<string, int>();
                argsCounts.Add("header", 0);
                argsCounts.Add("body", 0);
                argsCounts.Add("footer", 0);

                #region Try processing text

                // Any exception while reading the template, including the ones thrown on purpose
                // for mismatched In/Out attributes, is logged and rethrown as a bare exception
                // below.
                try
                {
                    //создание рабочего массива - массива строк и тегов
                    while (xttemplate.Read())
                    {
                        // IsStartElement first moves to content, so comments, processing
                        // instructions and whitespace-only nodes are passed over. Start elements,
                        // including empty ones such as <CRLF/>, are handled here, and all other
                        // nodes in the else branch.
                        if (xttemplate.IsStartElement())
                        {
                            // Options for the current tag; each case that creates a TagInfo passes
                            // this fresh dictionary.
                            Dictionary<string, string> tagAttrs = new Dictionary<string, string>();

                            #region switch TagName

                            // Each known tag either writes literal text into maketText, or writes
                            // a {n} placeholder and records a TagInfo in the current array's
                            // ArgList for the later data pass; unknown tags are copied through as
                            // markup.
                            switch (xttemplate.LocalName)
                            {
                                case "header":
                                    curTemplateType = ETemplateType.Header;
                                    tmpGroup = xttemplate.LocalName;
                                    break;

                                case "body":
                                    // A body opened while another array is current is spliced into
                                    // it: that array gets a placeholder whose TagInfo points at
                                    // the body array, and the body's Parent is set so that closing
                                    // it returns there. When the lookup finds no current array, no
                                    // placeholder is written.
                                    if (wa.GetWorkingElem(curTemplateType, tmpGroup) != null)
                                    {
                                        var _wae = wa.GetWorkingElem(curTemplateType, tmpGroup);
                                        _wae.Template += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                        wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo() { Grouping = wa.GetWorkingElem(ETemplateType.Body, null) });
                                        wa.GetWorkingElem(ETemplateType.Body, null).Parent = wa.GetWorkingElem(curTemplateType, tmpGroup);
                                    }
                                    curTemplateType = ETemplateType.Body;
                                    tmpGroup = xttemplate.LocalName;
                                    break;

                                case "footer":
                                    curTemplateType = ETemplateType.Footer;
                                    tmpGroup = xttemplate.LocalName;
                                    break;

                                case "C_GROUP":
                                    // New group whose parent is the array current when the tag
                                    // opens; as with a nested body, the parent gets a placeholder
                                    // pointing at it.
                                    var tmpWA = new TemplateWorkingArray(ETemplateType.C_Group) { Parent = wa.GetWorkingElem(curTemplateType, tmpGroup) };

                                    if (wa.GetWorkingElem(curTemplateType, tmpGroup) != null)
                                    {
                                        var _wae = wa.GetWorkingElem(curTemplateType, tmpGroup);
                                        _wae.Template += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                        wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo() { Grouping = tmpWA });
                                    }

                                    curTemplateType = ETemplateType.C_Group;

                                    // Without attributes nothing more is read, and tmpGroup keeps
                                    // its previous value.
                                    if (!xttemplate.HasAttributes)
                                        break;

                                    // The type attribute becomes the group name and thus the key
                                    // of the new current array; when it is missing, an error
                                    // notice is written into the output text instead of failing.
                                    if (xttemplate.GetAttr("type", out tmpGroup))
                                    {
                                        tmpWA.GroupingType = tmpGroup;
                                    }
                                    else
                                    {
                                        maketText += "Unknown attribute in tag <C_Group>";
                                    }

                                    // Optional sort attribute; non-empty sort names are also
                                    // requested as extra node parameters when data is loaded.
                                    xttemplate.GetAttr("sort", out tmpWA.Sort);

                                    // shift_hours is honored only on a group of type Dt and only
                                    // while no hour shift is set yet; when it cannot be read,
                                    // hourShift stays -1.
                                    if (tmpGroup == "Dt" && hourShift == -1 && !xttemplate.GetAttr("shift_hours", out hourShift))
                                        hourShift = -1;
                                    // These switches latch: once any C_GROUP sets one of them to
                                    // true, later groups cannot turn it off.
                                    if (!generateMMSOut)
                                        xttemplate.GetAttr("generate_mmsout", out generateMMSOut);
                                    if (!suppressEmptyodd)
                                        xttemplate.GetAttr("suppressemptysummerhour", out suppressEmptyodd);
                                    if (!suppressEmptyRows)
                                        xttemplate.GetAttr("suppressemptyrows", out suppressEmptyRows);

                                    // An array is registered once per type and group name, and
                                    // argsCounts keeps one counter per name, so a repeated group
                                    // continues its numbering.
                                    if (wa.GetWorkingElem(curTemplateType, tmpGroup) == null)
                                        wa.Add(tmpWA);

                                    if (argsCounts.ContainsKey(tmpGroup))
                                        break;
                                    argsCounts.Add(tmpGroup, 0);
                                    break;

                                case "CRLF":
                                    // newline="true" writes Environment.NewLine; otherwise a
                                    // literal CRLF is written, which is the same text on Windows.
                                    if (xttemplate.GetAttr("newline", out boolTmp) && boolTmp)
                                    {
                                        maketText += Environment.NewLine;
                                        break;
                                    }
                                    maketText += "\r\n";
                                    break;

                                case "ReportDataTime":
                                case "ReportDateTime":
                                    // Report date tag, both spellings accepted: formatted with
                                    // HeaderDateMask unless a format attribute is given.
                                    if (!xttemplate.GetAttr("format", out format))
                                        format = HeaderDateMask;

                                    xttemplate.GetAttr("shift_days", out intTmp);
                                    xttemplate.GetAttr("UTC", out boolTmp);

                                    // date is moved by shift_days, e.g. shift_days=-1 prints the
                                    // previous day; UTC=true converts to universal time before
                                    // formatting.
                                    tmpDT = date.AddDays(intTmp);
                                    maketText += !boolTmp ? tmpDT.ToString(format) : tmpDT.ToUniversalTime().ToString(format);
                                    break;

                                case "DataDateTime":
                                    // DataDateTime is filled per data record later, so only its
                                    // attributes are stored here, as strings, with a placeholder
                                    // in the text.
                                    if (xttemplate.GetAttr("shift_days", out intTmp))
                                        tagAttrs.Add("shift_days", intTmp.ToString());
                                    if (xttemplate.GetAttr("format", out format))
                                        tagAttrs.Add("format", format);
                                    if (xttemplate.GetAttr("shift_minutes", out intTmp))
                                        tagAttrs.Add("shift_minutes", intTmp.ToString());
                                    if (xttemplate.GetAttr("last_hour", out format))
                                        tagAttrs.Add("last_hour", format);
                                    if (xttemplate.GetAttr("UTC", out boolTmp))
                                        tagAttrs.Add("UTC", boolTmp.ToString());

                                    // The placeholder number comes from the current group's
                                    // counter, and the TagInfo goes to the same group's ArgList in
                                    // the same order.
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "ReportDataTimeUnctrl":
                                case "ReportDateTimeUnctrl":
                                    // Uncontrolled variant: the report date with HeaderDateMask,
                                    // ignoring any attributes.
                                    maketText += date.ToString(HeaderDateMask);
                                    break;

                                case "CurrentDateTime":
                                    tmpDT = DateTime.Now;
                                    format = "yyMMddHHmmss";
                                    // When the format attribute is missing, the "yyMMddHHmmss"
                                    // default is used.
                                    if (!xttemplate.GetAttr("format", out format))
                                        format = "yyMMddHHmmss";
                                    // Current local time, or UTC when UTC=true; the default format
                                    // gives twelve digits from year to second.
                                    if (xttemplate.GetAttr("UTC", out boolTmp) && boolTmp)
                                        tmpDT = tmpDT.ToUniversalTime();
                                    maketText += tmpDT.ToString(format);
                                    break;

                                case "ObjectID":
                                    // ObjectId "0" is replaced by the contract id from the
                                    // database manager; any other value goes through
                                    // GetKOI8RString.
                                    maketText += task.ObjectId == "0" ? ARM.Program.dbManager.ContractId.ToString() : GetKOI8RString(task.ObjectId);
                                    break;

                                case "Node_Param":
                                    // paramname is required; without it an error notice is written
                                    // into the output and no placeholder is created.
                                    if (!xttemplate.GetAttr("paramname", out format))
                                    {
                                        maketText += "Unknown attribute in tag <Node_Param>";
                                        break;
                                    }
                                    // The paramname values of all Node_Param tags are later
                                    // gathered, without duplicates, into the extra parameters
                                    // requested along with fider data.
                                    tagAttrs.Add("paramname", format);

                                    if (xttemplate.GetAttr("nodedenom", out format))
                                        tagAttrs.Add("nodedenom", format);

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo("Node_Param", tagAttrs));
                                    break;

                                case "SortNum":
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName));
                                    break;

                                case "Dr":
                                    if (xttemplate.GetAttr("In", out format))
                                        tagAttrs.Add("In", format);
                                    if (xttemplate.GetAttr("Out", out format))
                                        tagAttrs.Add("Out", format);

                                    // In and Out are parallel comma lists, and their item counts
                                    // must match: In="1,2" with Out="A,B,C" throws. When both are
                                    // absent the counts are 0 and 0, which passes.
                                    if ((tagAttrs.TryGetValue("In", out format) ? format.Split(',').Length : 0) !=
                                        (tagAttrs.TryGetValue("Out", out format) ? format.Split(',').Length : 0))
                                        throw new Exception("Ошибка определения справочников In/Out в теге <Dr />");

                                    maketText += string.Format(@"{{{0}}}", argsCounts.GetCount(tmpGroup, 1));

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "NEK_InOut":
                                    if (xttemplate.GetAttr("In", out format))
                                        tagAttrs.Add("In", format);
                                    if (xttemplate.GetAttr("Out", out format))
                                        tagAttrs.Add("Out", format);

                                    // NEK_InOut requires both lists to be present; their lengths
                                    // are not compared.
                                    if (!tagAttrs.ContainsKey("In") || !tagAttrs.ContainsKey("Out"))
                                        throw new Exception("Ошибка определения атрибутов In/Out в теге <NEK_Dr />");

                                    maketText += string.Format(@"{{{0}}}", argsCounts.GetCount(tmpGroup, 1));

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "FiderGroupID":
                                case "EIC":
                                case "FiderType":
                                case "Koef":
                                case "Meter_Type":
                                case "EC_CustomerIDL":
                                case "EC_CustomerIDP":
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName));
                                    break;

                                case "Fider_Name":
                                    if (xttemplate.GetAttr("transliterate", out boolTmp) && boolTmp)
                                        tagAttrs.Add("transliterate", boolTmp.ToString());
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Rcode":
                                    if (xttemplate.GetAttr("In", out format))
                                        tagAttrs.Add("In", format);
                                    if (xttemplate.GetAttr("Out", out format))
                                        tagAttrs.Add("Out", format);
                                    if (xttemplate.GetAttr("default", out format))
                                        tagAttrs.Add("default", format);

                                    if ((tagAttrs.TryGetValue("In", out format) ? format.Split(',').Length : 0) !=
                                        (tagAttrs.TryGetValue("Out", out format) ? format.Split(',').Length : 0))
                                        throw new Exception("Ошибка определения справочников In/Out в теге <Rcode />");

                                    maketText += string.Format(@"{{{0}}}", argsCounts.GetCount(tmpGroup, 1));

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "FiderGroupID_Dr":
                                    // Expands into two arguments, a FiderGroupID followed by a Dr
                                    // carrying FromFiderGroupIdDr=True, with two consecutive
                                    // placeholders written between the two ArgList additions.
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo("FiderGroupID"));
                                    tagAttrs.Add("FromFiderGroupIdDr", true.ToString());
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo("Dr", tagAttrs));
                                    break;

                                case "UTCoffset":
                                    intTmp = 2;
                                    try
                                    {
                                        // Only the whole-hour part of the machine's current UTC
                                        // offset is used, so an offset of +5:30 counts as 5.
                                        intTmp = DateTimeOffset.Now.Offset.Hours;
                                    }
                                    catch
                                    {
                                        throw new Exception("Ошибка в теге <UTCoffset />");
                                    }
                                    format = String.Empty;
                                    xttemplate.GetAttr("format", out format);

                                    // A sign is prefixed and the hours are formatted with the
                                    // optional format attribute, e.g. an offset of +3 with
                                    // format="00" gives +03.
                                    maketText += (intTmp < 0 ? "-" : "+") + intTmp.ToString(format);
                                    break;

                                case "MaketRevision":
                                    // The revision is computed once per run and reused by later
                                    // MaketRevision tags.
                                    if (winterMinus == 0)
                                    {
                                        if (!xttemplate.GetAttr("dt_begin", out tmpDT))
                                            tmpDT = date;
                                        // Counts archive entries of any task of this transport
                                        // whose data date falls from dt_begin (default the report
                                        // date) through the report date, plus one, so two such
                                        // entries give revision 3. The date expression differs
                                        // between MS SQL and other databases.
                                        winterMinus = ARM.MainVar.localDM.GetNumber("SELECT count(*) + 1 FROM ms_archive WHERE idtask in (SELECT idtask FROM ms_tasks WHERE idtransport = {0}) AND {1} >= {2} AND {1} < {3}",
                                            tsk.TransportId, ARM.MainVar.cDB_TYPE == "MS" ? ARM.MainVar.FieldNameToDateFormat("CONVERT(varchar(10), dtdata, 104)") : "date(dtdata)", ARM.MainVar.DateToDateFormat(tmpDT), ARM.MainVar.DateToDateFormat(date.AddDays(1)));
                                    }
                                    maketText += winterMinus.ToString();
                                    break;

                                case "EnergyType":
                                    if (xttemplate.GetAttr("Out", out format))
                                        tagAttrs.Add("Out", format);

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Unit":
                                    // The numeric value of the task's energy unit, as text, is
                                    // what the In list is matched against.
                                    var enrUnit = ((int)tsk.EnergyUnit).ToString();
                                    if (!String.IsNullOrEmpty(enrUnit) && xttemplate.GetAttr("In", out string s1) && xttemplate.GetAttr("Out", out string s2))
                                    {
                                        string[] inArr = s1.Split(',');
                                        string[] outArr = s2.Split(',');

                                        if (inArr.Length != outArr.Length)
                                            throw new Exception("Ошибка определения справочников In/Out в теге <Unit />");

                                        // A value found in In is replaced by the Out item at the
                                        // same position, e.g. In="1,2" and Out="kW,MW" with unit
                                        // value 2 prints MW; without a match the number itself is
                                        // printed.
                                        if (inArr.Contains(enrUnit))
                                            enrUnit = outArr[Array.IndexOf(inArr, enrUnit)];
                                    }
                                    maketText += enrUnit;
                                    break;

                                case "Qual_Param":
                                    // idparam must parse as a short; otherwise an error notice is
                                    // written and no placeholder is created. The ids of all
                                    // Qual_Param tags later drive the quality-parameter queries.
                                    if (!xttemplate.GetAttr("idparam", out short idParam))
                                    {
                                        maketText += "Unknown attribute in tag <Qual_Param>";
                                        break;
                                    }

                                    tagAttrs.Add("idparam", idParam.ToString());

                                    if (xttemplate.GetAttr("paramname", out boolTmp))
                                        tagAttrs.Add("paramname", boolTmp.ToString());

                                    // textbefore and textafter are stored whether present or not,
                                    // with whatever GetAttr yields for a missing attribute.
                                    xttemplate.GetAttr("textbefore", out format);
                                    tagAttrs.Add("textbefore", format);
                                    xttemplate.GetAttr("textafter", out format);
                                    tagAttrs.Add("textafter", format);

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Journal":
                                    // idevent is kept only if every comma-separated item parses as
                                    // an int: "5,7" is stored, "5,x" is dropped entirely. The ids
                                    // of all Journal tags are later merged into one event query.
                                    if (xttemplate.GetAttr("idevent", out format) && format.SplitRemoveEmpty(',').All(id => int.TryParse(id, out int i)))
                                        tagAttrs.Add("idevent", format);

                                    if (xttemplate.GetAttr("eventname", out boolTmp) && boolTmp)
                                        tagAttrs.Add("eventname", boolTmp.ToString());

                                    if (xttemplate.GetAttr("filter_fidertype", out format))
                                        tagAttrs.Add("filter_fidertype", format);

                                    // type is read only together with onoff.
                                    if (xttemplate.GetAttr("onoff", out boolTmp))
                                    {
                                        tagAttrs.Add("onoff", boolTmp.ToString());
                                        if (xttemplate.GetAttr("type", out format))
                                            tagAttrs.Add("type", format);
                                    }

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "ScriptResult":
                                    // Only the first enabled one of script_name, error_descr,
                                    // priority_name and count is recorded, in that order of
                                    // precedence.
                                    if (xttemplate.GetAttr("script_name", out boolTmp) && boolTmp)
                                        tagAttrs.Add("script_name", boolTmp.ToString());
                                    else if (xttemplate.GetAttr("error_descr", out boolTmp) && boolTmp)
                                        tagAttrs.Add("error_descr", boolTmp.ToString());
                                    else if (xttemplate.GetAttr("priority_name", out boolTmp) && boolTmp)
                                        tagAttrs.Add("priority_name", boolTmp.ToString());
                                    else if (xttemplate.GetAttr("count", out boolTmp) && boolTmp)
                                        tagAttrs.Add("count", boolTmp.ToString());

                                    // error_codes and priority follow the same all-integers rule
                                    // as idevent on Journal.
                                    if (xttemplate.GetAttr("error_codes", out format) && format.SplitRemoveEmpty(',').All(id => int.TryParse(id, out int i)))
                                        tagAttrs.Add("error_codes", format);

                                    if (xttemplate.GetAttr("priority", out format) && format.SplitRemoveEmpty(',').All(id => int.TryParse(id, out int i)))
                                        tagAttrs.Add("priority", format);

                                    if (xttemplate.GetAttr("shift_days", out intTmp))
                                        tagAttrs.Add("shift_days", intTmp.ToString());

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Postach":
                                case "CompanyInfo":
                                    // type defaults to "xeic" when the attribute is absent.
                                    tagAttrs.Add("type", xttemplate.GetAttr("type", "xeic"));
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "SerialNum":
                                case "SerialNum_bil":
                                case "SumGR":
                                case "SumGR125":
                                case "SumGR1100":
                                    if (xttemplate.GetAttr("isforecast", out boolTmp))
                                        tagAttrs.Add("isforecast", boolTmp.ToString());
                                    // datadayshift on any of these tags overwrites the shared
                                    // dayShift that sets the data query date.
                                    if (xttemplate.GetAttr("datadayshift", out intTmp))
                                        dayShift = intTmp;

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "SumGRAll":
                                    // Sets the class-wide processing type to graph data; no
                                    // options are stored for this tag.
                                    TypeProcessData = DBProcessTypeEnum.Graph;
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName));
                                    break;

                                case "GR1_50":
                                case "GR1_25":
                                case "GR1_100":
                                case "Capacity1_50":
                                    if (!xttemplate.GetAttr("devider", out format))
                                        format = " ";

                                    if (xttemplate.GetAttr("suppressemptyrows", out boolTmp) && boolTmp)
                                        suppressEmptyRows = boolTmp;

                                    if (xttemplate.GetAttr("datadayshift", out intTmp))
                                        dayShift = intTmp;

                                    if (xttemplate.GetAttr("isforecast", out boolTmp))
                                        tagAttrs.Add("isforecast", boolTmp.ToString());

                                    // Number of interval values: 50 for the half-hour tags, 25 for
                                    // hourly, 100 for quarter-hour.
                                    rcv = (xttemplate.LocalName == "GR1_50" || xttemplate.LocalName == "Capacity1_50" ? 50 :
                                        (xttemplate.LocalName == "GR1_25" ? 25 : 100));
                                    // When the task sets Without4950HH and GetDayLightSavingTime
                                    // gives a non-zero value for date, the counts become 48, 24 or
                                    // 96.
                                    if (task.Without4950HH && DayLightSavingTime.GetDayLightSavingTime(
                                        date, ARM.Config.Instance.IsUseDaylightSavingTime) != 0)
                                    {
                                        rcv = (xttemplate.LocalName == "GR1_50" || xttemplate.LocalName == "Capacity1_50" ? 48
                                            : (xttemplate.LocalName == "GR1_25" ? 24 : 96));
                                    }

                                    // IntPeriod records how many values this tag emits; a later
                                    // graph tag overwrites it.
                                    IntPeriod = rcv;

                                    TypeProcessData = DBProcessTypeEnum.Graph;

                                    // Writes rcv consecutive placeholders joined by devider
                                    // (default a space), e.g. GR1_25 with devider=";" and the
                                    // counter at 3 writes {3};{4};...;{27}. The start index is
                                    // read straight from argsCounts, so the GetCount call that
                                    // follows has to advance the counter by rcv.
                                    maketText += string.Join(format, Enumerable.Range(0, rcv).Select(
                                        r => "{" + (argsCounts[tmpGroup] + r) + "}"));
                                    // Moves the group's counter past the placeholders just
                                    // written; the returned value is not needed.
                                    argsCounts.GetCount(tmpGroup, rcv);

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "TechGR":
                                    if (!xttemplate.GetAttr("devider", out format))
                                        format = " ";

                                    if (xttemplate.GetAttr("suppressemptyrows", out boolTmp) && boolTmp)
                                        suppressEmptyRows = boolTmp;

                                    if (xttemplate.GetAttr("datadayshift", out intTmp))
                                        dayShift = intTmp;

                                    // integration defaults to 30 minutes; a given value must lie
                                    // in 1..60 and divide 60, otherwise the tag is skipped with no
                                    // placeholder and no argument.
                                    if (!xttemplate.GetAttr("integration", out intTmp))
                                        intTmp = 30;
                                    else if (intTmp <= 0 || intTmp > 60 || 60 % intTmp != 0)
                                        break;

                                    tagAttrs.Add("integration", intTmp.ToString());

                                    // Values per day are 24 hours of 60/integration intervals plus
                                    // one extra hour, e.g. 30 gives 48+2=50 and 15 gives 96+4=100.
                                    // The extra hour is left out when the task sets Without4950HH
                                    // and GetDayLightSavingTime is non-zero for date.
                                    rcv = (60 / intTmp) * 24 + (task.Without4950HH && DayLightSavingTime.GetDayLightSavingTime(
                                        date, ARM.Config.Instance.IsUseDaylightSavingTime) != 0 ? 0 : 60 / intTmp);

                                    IntPeriod = rcv;

                                    TypeProcessData = DBProcessTypeEnum.Graph;

                                    maketText += string.Join(format, Enumerable.Range(0, rcv).Select(
                                        r => "{" + (argsCounts[tmpGroup] + r) + "}"));
                                    argsCounts.GetCount(tmpGroup, rcv);

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Autoread":
                                    // Autoread writes four values per record, as four placeholders
                                    // separated by devider (default a space).
                                    string devider = " ";
                                    TypeProcessData = DBProcessTypeEnum.Autoread;
                                    // When the devider attribute is missing, the " " default
                                    // is used.
                                    if (!xttemplate.GetAttr("devider", out devider))
                                        devider = " ";

                                    if (xttemplate.GetAttr("suppressemptyrows", out boolTmp) && boolTmp)
                                        suppressEmptyRows = boolTmp;

                                    if (xttemplate.GetAttr("suppressemptyfiders", out boolTmp) && boolTmp)
                                        suppressEmptyFiders = boolTmp;

                                    if (xttemplate.GetAttr("datadayshift", out intTmp))
                                        dayShift = intTmp;

                                    if (xttemplate.GetAttr("channel", out intTmp))
                                        tagAttrs.Add("channel", intTmp.ToString());

                                    if (xttemplate.GetAttr("func", out format))
                                    {
                                        tagAttrs.Add("func", format);
                                        // shift_days is stored only together with func, defaulting
                                        // to 0.
                                        tagAttrs.Add("shift_days", xttemplate.GetAttr("shift_days", 0).ToString());
                                    }
                                    if (xttemplate.GetAttr("month_begin", out boolTmp) && boolTmp)
                                        tagAttrs.Add("month_begin", boolTmp.ToString());
                                    if (xttemplate.GetAttr("month_end", out boolTmp) && boolTmp)
                                        tagAttrs.Add("month_end", boolTmp.ToString());

                                    // dt_from_db is stored only when true.
                                    if (xttemplate.GetAttr("dt_from_db", false) == true)
                                        tagAttrs.Add("dt_from_db", bool.TrueString);

                                    if (xttemplate.GetAttr("filter_rcode", out format))
                                    {
                                        // filter_rcode keeps only non-negative integers: " 3,
                                        // x,-1,5" becomes "3,5"; when none remain the attribute is
                                        // not stored.
                                        List<int> filterRCode = format.SplitRemoveEmpty(',').Select(c => int.TryParse(c.Trim(), out int val) ? val : -1).Where(c => c >= 0).ToList();
                                        if (filterRCode.Count > 0)
                                            tagAttrs.Add("filter_rcode", string.Join(",", filterRCode));
                                    }

                                    // Four consecutive placeholders, one per value of an autoread
                                    // record.
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}" + devider + "{"
                                        + argsCounts.GetCount(tmpGroup, 1) + "}" + devider + "{"
                                        + argsCounts.GetCount(tmpGroup, 1) + "}" + devider + "{"
                                        + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Autoread_all":
                                case "Autoread_zn1":
                                case "Autoread_zn2":
                                case "Autoread_zn3":
                                    if (xttemplate.GetAttr("suppressemptyrows", out boolTmp) && boolTmp)
                                        suppressEmptyRows = boolTmp;

                                    if (xttemplate.GetAttr("suppressemptyfiders", out boolTmp) && boolTmp)
                                        suppressEmptyFiders = boolTmp;

                                    if (xttemplate.GetAttr("datadayshift", out intTmp))
                                        dayShift = intTmp;

                                    // shift_months is read by func="max" when the data is loaded.
                                    if (xttemplate.GetAttr("shift_months", out intTmp))
                                        tagAttrs.Add("shift_months", intTmp.ToString());

                                    if (xttemplate.GetAttr("func", out format))
                                    {
                                        tagAttrs.Add("func", format);
                                        tagAttrs.Add("shift_days", xttemplate.GetAttr("shift_days", 0).ToString());
                                    }

                                    if (xttemplate.GetAttr("month_begin", out boolTmp) && boolTmp)
                                        tagAttrs.Add("month_begin", boolTmp.ToString());
                                    if (xttemplate.GetAttr("month_end", out boolTmp) && boolTmp)
                                        tagAttrs.Add("month_end", boolTmp.ToString());

                                    if (xttemplate.GetAttr("channel", out intTmp))
                                        tagAttrs.Add("channel", intTmp.ToString());

                                    if (xttemplate.GetAttr("dt_from_db", false) == true)
                                        tagAttrs.Add("dt_from_db", bool.TrueString);

                                    if (xttemplate.GetAttr("filter_rcode", out format))
                                    {
                                        // Same filtering as for Autoread: items trimmed, parsed,
                                        // and negatives and non-numbers dropped.
                                        List<int> filterRCode = format.SplitRemoveEmpty(',').Select(c => c.Trim()).Select(c => int.TryParse(c, out int val) ? val : -1).Where(c => c >= 0).ToList();
                                        if (filterRCode.Count > 0)
                                            tagAttrs.Add("filter_rcode", string.Join(",", filterRCode));
                                    }

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";

                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "Autoread_diff":
                                    // usekoef is stored only when true.
                                    if (xttemplate.GetAttr("usekoef", out boolTmp) && boolTmp)
                                        tagAttrs.Add("usekoef", boolTmp.ToString());

                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    break;

                                case "GRVal":
                                    if (xttemplate.GetAttr("isforecast", out boolTmp))
                                        tagAttrs.Add("isforecast", boolTmp.ToString());
                                    if (xttemplate.GetAttr("datadayshift", out intTmp))
                                        dayShift = intTmp;

                                    // Only the first GRVal met while no hour shift is set reads
                                    // shift_hours; later GRVal tags keep that value.
                                    if (hourShift == -1)
                                    {
                                        string con = String.Empty;
                                        if (!xttemplate.GetAttr("shift_hours", out hourShift))
                                        {
                                            hourShift = -1;
                                            // A non-numeric shift_hours of the form current±N
                                            // means the current hour plus N, e.g. current+2 at
                                            // 14:xx gives 16.
                                            if (xttemplate.GetAttr("shift_hours", out con) && con.Contains("current"))
                                            {
                                                // After "current" and spaces are removed the rest is
                                                // parsed as an int; a failed parse gives 0, so
                                                // "current" alone means the current hour.
                                                int.TryParse(con.Replace("current", String.Empty).Replace(" ", String.Empty).Trim(), out int hshift);
                                                hourShift = DateTime.Now.Hour + hshift;
                                            }
                                        }

                                        if (hourShift > -1)
                                        {
                                            // to_day_end is read only when some hour shift was
                                            // set.
                                            xttemplate.GetAttr("to_day_end", out toEndDay);
                                            if (!string.IsNullOrEmpty(con) && con.Contains("current") &&
                                                xttemplate.GetAttr("use_halfhour", out boolTmp))
                                            {
                                                // With a current-based shift and use_halfhour, a
                                                // half step is added in the second half of the hour:
                                                // at 14:40 with current+1 the shift becomes 15.5.
                                                hourShift += (DateTime.Now.Minute >= 30 ? 0.5 : 0);
                                            }
                                        }
                                    }

                                    // With integration or ind the tag names a single interval
                                    // value, and its key encodes both, e.g. integration=30 ind=12
                                    // gives GRVal_30_12.
                                    if (xttemplate.HasAttributes && (xttemplate.GetAttribute("integration") != null ||
                                        xttemplate.GetAttribute("ind") != null))
                                    {
                                        intTmp = 0;
                                        // integration must be 15, 30 or 60, and ind must be at
                                        // least 0 and at most 100, 50 or 25 respectively;
                                        // otherwise the tag is skipped with no placeholder and no
                                        // argument.
                                        if (xttemplate.GetAttr("integration", out rcv) && rcv != 30 && rcv != 60 && rcv != 15 ||
                                            xttemplate.GetAttr("ind", out intTmp) && (intTmp < 0 || rcv == 30 && intTmp > 50 ||
                                                rcv == 60 && intTmp > 25 || rcv == 15 && intTmp > 100))
                                            break;
                                        // The interval part of this key is read back during the
                                        // data load to choose the query interval.
                                        wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(
                                            new TagInfo(xttemplate.LocalName + "_" + rcv + "_" + intTmp, tagAttrs));
                                    }
                                    else
                                    {
                                        wa.GetWorkingElem(curTemplateType, tmpGroup).ArgList.Add(new TagInfo(xttemplate.LocalName, tagAttrs));
                                    }

                                    // Here the placeholder is written after the argument is added,
                                    // which keeps the same pairing order as the other tags.
                                    maketText += "{" + argsCounts.GetCount(tmpGroup, 1) + "}";
                                    break;

                                // Saldo tags are dropped with no text and no argument.
                                case "Saldo":
                                    break;

                                default:
                                    // Unknown tags are written back as literal markup with their
                                    // attributes, so other markup in a template passes through;
                                    // attribute values are copied as read.
                                    maketText += "<";
                                    maketText += xttemplate.LocalName;
                                    if (xttemplate.HasAttributes)
                                    {
                                        xttemplate.MoveToFirstAttribute();
                                        do
                                        {
                                            maketText += String.Format(" {0}=\"{1}\"", xttemplate.LocalName, xttemplate.Value);
                                        }
                                        while (xttemplate.MoveToNextAttribute());
                                        xttemplate.MoveToElement();
                                    }
                                    // An empty element is closed inline; otherwise its end tag is
                                    // written later by the end-element branch.
                                    maketText += (xttemplate.IsEmptyElement ? " />" : ">");
                                    break;
                            }

                            #endregion

                            // Literal text from the tag case goes to the array current after the
                            // case ran, so text from a section or C_GROUP tag lands in the newly
                            // opened array.
                            if (!String.IsNullOrEmpty(maketText))
                            {
                                wa.GetWorkingElem(curTemplateType, tmpGroup).Template += maketText;
                                maketText = String.Empty;
                            }
                        }
                        else
                        {
                            // End elements come here. Names in TemplateParser.TagsList move the
                            // cursor back to the parent of the current array; other names are
                            // written as closing markup.
                            if (!String.IsNullOrEmpty(xttemplate.LocalName) && !xttemplate.IsEmptyElement)
                            {
                                //close tags
                                if (Common.TemplateParser.TagsList.Contains(xttemplate.LocalName))
                                {
                                    var ww = wa.GetWorkingElem(curTemplateType, tmpGroup);
                                    // Closing a top-level array, or one that cannot be found,
                                    // resets the cursor to no section and an empty group.
                                    tmpGroup = ww == null || ww.Parent == null ? string.Empty : ww.Parent.GroupingType;
                                    curTemplateType = ww == null || ww.Parent == null ? ETemplateType.None : ww.Parent.TemplateType;
                                }
                                else
                                {
                                    // Closing tags of copied-through markup are kept so the
                                    // template's markup stays balanced.
                                    wa.GetWorkingElem(curTemplateType, tmpGroup).Template += "</" + xttemplate.LocalName + ">";
                                }
                            }

                            //save text
                            if (xttemplate.NodeType == XmlNodeType.Text)
                            {
                                // Text nodes are appended verbatim to the current array, with
                                // entities already decoded by the reader.
                                wa.GetWorkingElem(curTemplateType, tmpGroup).Template += xttemplate.Value;
                            }
                        }
                    }

                    xttemplate.Close();
                }
                catch (Exception ee)
                {
                    // Template errors are logged with the transport id and exception, then
                    // rethrown as a bare exception.
                    WWErrors.ToConsole(1, tsk.TransportId, CommonResource.errProcessShablon, ee);
                    throw new Exception();
                }

                // Collects archive request text for the fider values; it is attached to the
                // returned result as DataArchiveRequest.
                string dataArchReqAuto = string.Empty;

                #endregion

                #region Prepare data

                try
                {
                    // Default data interval of 30 minutes; it changes below for hourly,
                    // quarter-hour or GRVal tags and also sizes the manual data saving.
                    rcv = 30;
                    // Guards the data load: once set, later tags no longer query the database, so
                    // the first tag of a known kind decides the data source.
                    bool isFidersListSend = false;

                    #region Сбор тэгов

                    List<TagInfo> jrnTags;

                    List<Common.fiders_GR_info> fidersList = new List<Common.fiders_GR_info>();

                    // Tag kinds that load autoread data.
                    string[] autoTags = { "Autoread", "Autoread_all", "Autoread_zn1", "Autoread_zn2", "Autoread_zn3" };

                    //получить только теги (убрать строки)
                    List<TagInfo> tags = wa.Where(w => w.TemplateType != ETemplateType.Header && w.TemplateType != ETemplateType.Footer && w.TemplateType != ETemplateType.None).SelectMany(
                        w => w.ArgList).Where(a => !string.IsNullOrEmpty(a.Key)).ToList();
                    //формирование списка параметров
                    List<string> addParams = wa.SelectMany(w => w.ArgList).Where(t => t.Key == "Node_Param").SelectMany(
                        o => o.Options.Where(k => k.Key == "paramname").Select(k => k.Value)).Distinct().ToList();
                    //для сортировки
                    addParams.AddRange(wa.Where(w => w.TemplateType == ETemplateType.C_Group && !string.IsNullOrWhiteSpace(w.Sort)).Select(w => w.Sort));
                    // Customer id tags need the CustomerID parameter loaded with the fiders.
                    if (tags.Any(t => t.Key == "EC_CustomerIDL" || t.Key == "EC_CustomerIDP")) addParams.Add("CustomerID");
                    // idparam values were checked as short when parsed, so Convert.ToInt16
                    // receives valid numbers.
                    List<short> idParams = wa.SelectMany(w => w.ArgList.Where(a => a.Key == "Qual_Param").Select(
                        a => Convert.ToInt16(a.Options["idparam"]))).ToList();

                    #endregion

                    #region Получение данных из БД

                    SMaketProcessingResult[] returnCodes;

                    // tags excludes header, footer and no-section arrays, so only arguments in
                    // body and group arrays can choose the data source. The loop keeps running
                    // after the load to build archive requests for each tag.
                    foreach (TagInfo tag in tags)
                    {
                        //первый и конечный теги для данной команды
                        if (!isFidersListSend)
                        {
                            try
                            {
                                // Any TechGR tag anywhere in the list wins over the current tag;
                                // the first TechGR's integration, default 30, selects the
                                // technical data interval.
                                if (tags.Any(t => t.Key == "TechGR"))
                                {
                                    int dbvt = tags.FirstOrDefault(t => t.Key == "TechGR").Options.Get("integration", 30);
                                    fidersList = ARM.Program.dbManager.GetFiderDataTech(task, date.AddDays(dayShift), true, dbvt, 1, addParams);
                                    isFidersListSend = true;
                                    // Leaves the whole tag loop, so no archive requests are built
                                    // for technical data.
                                    break;
                                }
                                else if (tag.Key == "Journal")
                                {
                                    #region Журнал событий #2

                                    jrnTags = wa.SelectMany(w => w.ArgList.Where(a => a.Key == "Journal")).ToList();
                                    // Event ids of all Journal tags are merged into one list; tags
                                    // without idevent add nothing.
                                    List<int> jrnEventIds = jrnTags.SelectMany(t => t.Options.ContainsKey("idevent") ? t.Options["idevent"].SplitRemoveEmpty(',').Select(id => Convert.ToInt32(id.Trim())) : new List<int>()).ToList();
                                    // On/off mode is requested if any Journal tag has onoff set.
                                    bool jrnIsOnOff = jrnTags.Any(t => t.Options != null && t.Options.Get("onoff", false));

                                    // Events are read for the report date itself; dayShift is not
                                    // applied.
                                    fidersList = ARM.Program.dbManager.GetFiderEventsInfo(task, date, jrnEventIds, jrnIsOnOff, addParams);
                                    isFidersListSend = true;

                                    #endregion
                                }
                                else if (tag.Key == "ScriptResult")
                                {
                                    #region Результаты запуска скриптов

                                    var scriptTags = wa.SelectMany(w => w.ArgList.Where(a => a.Key == "ScriptResult")).ToList();
                                    List<int> errorCodes = scriptTags.SelectMany(t => t.Options.ContainsKey("error_codes") ? t.Options["error_codes"].SplitRemoveEmpty(',').Select(res => Convert.ToInt32(res.Trim())) : new List<int>()).ToList();
                                    List<int> priority = scriptTags.SelectMany(t => t.Options.ContainsKey("priority") ? t.Options["priority"].SplitRemoveEmpty(',').Select(p => Convert.ToInt32(p.Trim())) : new List<int>()).ToList();
                                    // The day shift comes from the first ScriptResult tag that has
                                    // one; Convert.ToInt32 of a missing, null value gives 0.
                                    int scriptShiftDays = Convert.ToInt32(scriptTags.Where(t => t.Options.ContainsKey("shift_days")).Select(t => t.Options["shift_days"]).FirstOrDefault());

                                    // Error codes and priorities from all ScriptResult tags go
                                    // into one query.
                                    fidersList = ARM.Program.dbManager.GetScriptResults(task, date, scriptShiftDays, errorCodes, priority, addParams);
                                    isFidersListSend = true;

                                    #endregion
                                }
                                else if (autoTags.Contains(tag.Key))
                                {
                                    //Autoread
                                    List<fiders_AUTOREAD_info> fiders_autoread_list = new List<fiders_AUTOREAD_info>();
                                    // Only tags of the same autoread kind as the current tag
                                    // supply the func, shift and filter options.
                                    var tgs = tags.Where(t => t.Key == tag.Key);
                                    // The first filter_rcode found is used; null means no
                                    // filtering.
                                    string tmp = tgs.Where(t => t.Options != null && t.Options.ContainsKey("filter_rcode")).Select(t => t.Options["filter_rcode"]).FirstOrDefault();
                                    //classificator codes
                                    List<int> rCodes = tmp == null ? null : tmp.SplitRemoveEmpty(',').Select(c => int.TryParse(c.Trim(), out int val) ? val : -1).Where(c => c >= 0).ToList();
                                    // A group of type Dt means one section per day, so autoread
                                    // data is fetched for every day of the report month, each
                                    // moved by dayShift: a 30-day month makes 30 queries.
                                    if (wa.Any(w => w.TemplateType == ETemplateType.C_Group && w.GroupingType == "Dt"))
                                    {
                                        DateTime dtf = new DateTime(date.Year, date.Month, 1);

                                        for (DateTime dti = dtf; dti < dtf.AddMonths(1); dti = dti.AddDays(1))
                                        {
                                            fiders_autoread_list.AddRange(ARM.Program.dbManager.GetFiderDataAUTOREAD(dti.AddDays(dayShift), task, false, addParams, rCodes));
                                        }
                                    }
                                    else
                                    {
                                        //если задано функцией
                                        string attr_func = tgs.Where(t => t.Options?.ContainsKey("func") == true).Select(t => t.Options["func"]).FirstOrDefault();
                                        // func="max" widens the look-back: shiftDays grows by the
                                        // number of days spanned by shift_months months counted
                                        // back from date minus shift_days. E.g. shift_days 2,
                                        // shift_months 1 and a 30-day span give 32.
                                        if (attr_func == "max")
                                        {
                                            // Int32.MinValue marks tags without the option, and
                                            // FirstOrDefault then yields 0 when no tag has it.
                                            int shiftDays = tgs.Select(t => t.Options?.ContainsKey("shift_days") == true ? t.Options.Get("shift_days", Int32.MinValue) : Int32.MinValue).Where(s => s > Int32.MinValue).FirstOrDefault();
                                            int shiftMonths = tgs.Select(t => t.Options?.ContainsKey("shift_months") == true ? t.Options.Get("shift_months", Int32.MinValue) : Int32.MinValue).Where(s => s > Int32.MinValue).FirstOrDefault();

                                            int originalShiftDays = shiftDays;
                                            shiftDays = originalShiftDays + (date.AddDays(-originalShiftDays) - date.AddDays(-originalShiftDays).AddMonths(-shiftMonths)).Days;
                                            fiders_autoread_list = ARM.Program.dbManager.GetFiderDataAUTOREAD(date.AddDays(dayShift), task, false, addParams, rCodes, true, shiftDays);
                                        }
                                        else if (attr_func == "month")
                                        {
                                            // func="month" reads two points, the last day of the
                                            // previous month and the second-to-last day of the
                                            // report month (first of the next month minus 2), and
                                            // orders them by time.
                                            DateTime df = new DateTime(date.Year, date.Month, 1);
                                            fiders_autoread_list = ARM.Program.dbManager.GetFiderDataAUTOREAD(df.AddDays(-1), task, false, addParams, rCodes);
                                            fiders_autoread_list.AddRange(ARM.Program.dbManager.GetFiderDataAUTOREAD(df.AddMonths(1).AddDays(-2), task, false, addParams, rCodes));
                                            fiders_autoread_list = fiders_autoread_list.OrderBy(f => f.DT).ToList();
                                        }
                                        else
                                        {
                                            // Default: a single day, moved by dayShift.
                                            fiders_autoread_list = ARM.Program.dbManager.GetFiderDataAUTOREAD(date.AddDays(dayShift), task, false, addParams, rCodes);
                                        }
                                    }

                                    if (suppressEmptyFiders)
                                    {
                                        // A fider is removed only if none of its records has
                                        // DataOk.
                                        var suppressFiders = fiders_autoread_list.GroupBy(g => g.idFid).Where(
                                            gr => gr.All(g => g.DataIntegrity.ReturnCode != eMaketReturnCode.DataOk)).Select(gr => gr.Key).ToList();
                                        fiders_autoread_list.RemoveAll(f => suppressFiders.Contains(f.idFid));
                                    }

                                    foreach (fiders_AUTOREAD_info fiders_autoread_info in fiders_autoread_list)
                                    {
                                        fiders_AUTOREAD_info info = fiders_autoread_info;
                                        // Each autoread record becomes a graph record with 50
                                        // value slots; the four readings go to zn1..zn4 and only
                                        // slot 0 is used, to mark presence and carry the record's
                                        // rcode.
                                        fiders_GR_info fgri = new fiders_GR_info(0, 50)
                                        {
                                            CodeInMaket = info.idFider,
                                            IdFiders = info.idFid,
                                            FiderName = info.FiderName,
                                            SerialNumber = info.SerialNumber,
                                            SerialBilNumber = info.SerialBilNumber,
                                            EICcode = info.EICcode,
                                            MeterTypeName = info.MeterTypeName,
                                            dr = info.dr,

                                            zn1 = info.Zn1,
                                            zn2 = info.Zn2,
                                            zn3 = info.Zn3,
                                            zn4 = info.Zn4,
                                            UseSufix = info.UseSufix,
                                            Koef = info.Koef,
                                            DataIntegrity = info.DataIntegrity,
                                            Grouping = info.Grouping,
                                            AddParams = info.AddParams
                                        };
                                        // The presence flag and rcode are set only for records
                                        // with DataOk.
                                        if (info.DataIntegrity.ReturnCode == eMaketReturnCode.DataOk)
                                        {
                                            fgri.val[0].DataPresent = true;
                                            fgri.val[0].rcode = info.RCode;
                                        }
                                        // Records without DataOk are skipped when empty rows are
                                        // suppressed; the conversion above still runs for them.
                                        if (suppressEmptyRows && info.DataIntegrity.ReturnCode != eMaketReturnCode.DataOk)
                                            continue;
                                        fidersList.Add(fgri);
                                    }

                                    // Quality parameters are loaded into fidersList once per
                                    // distinct calendar date among the autoread records.
                                    if (idParams.Count > 0)
                                    {
                                        fiders_autoread_list.Select(f => f.DT.Date).Distinct().ToList().ForEach(
                                            dt => ARM.Program.dbManager.GetQualityParams(fidersList, dt, idParams, task.UseKoef));
                                    }

                                    isFidersListSend = true;
                                }
                                else if (new[] { "GR1_50", "GR1_25", "GR1_100", "SumGR", "SumGR125", "SumGR1100", "Gr60", "Gr30", "Gr15", "Capacity1_50", "Qual_Param" }.Contains(tag.Key)
                                  || tag.Key.StartsWith("GRVal"))
                                {
                                    // With GRVal the interval comes first from a C_GROUP of type
                                    // GrNN (Gr15 gives 15), else from the second part of a GRVal
                                    // key (GRVal_60_3 gives 60); a plain GRVal keeps 30. Without
                                    // GRVal, hourly tags select 60, quarter-hour tags 15, and
                                    // others keep 30.
                                    if (tags.Any(t => t.Key.StartsWith("GRVal")))
                                    {
                                        //поиск потребуемого интервала учета - для спец.отчетов 14.02.2019
                                        var grtg = wa.FirstOrDefault(w => w.TemplateType == ETemplateType.C_Group && w.GroupingType.StartsWith("Gr"));
                                        if (grtg != null && int.TryParse(grtg.GroupingType.Replace("Gr", string.Empty), out intTmp))
                                            rcv = intTmp;
                                        else
                                        {
                                            string[] grValParts = tags.FirstOrDefault(t => t.Key.StartsWith("GRVal")).Key.SplitRemoveEmpty(new char[] { '_' });
                                            if (grValParts.Length > 1 && int.TryParse(grValParts[1], out intTmp))
                                                rcv = intTmp;
                                        }
                                    }
                                    else if (tags.Any(t => new[] { "SumGR125", "GR1_25", "Gr60" }.Contains(t.Key)))
                                        rcv = 60;
                                    else if (tags.Any(t => new[] { "SumGR1100", "GR1_100", "Gr15" }.Contains(t.Key)))
                                        rcv = 15;

                                    // Forecast data is requested if any tag asks for it or the
                                    // task itself is a forecast task.
                                    bool isForecast = tags.Any(t => t.Options?.Get("isforecast", false) == true);
                                    isForecast = isForecast || task.IsForecast;

                                    // With a Dt group and no hour shift, every day of the report
                                    // month is read separately and appended, each with its own
                                    // quality parameters; with an hour shift, a single
                                    // hour-limited query for the shifted date replaces the list.
                                    if (wa.Any(w => w.TemplateType == ETemplateType.C_Group && w.GroupingType == "Dt"))
                                    {
                                        //запрос на секции за целый месяц!
                                        if (hourShift == -1)
                                        {
                                            DateTime df = new DateTime(date.Year, date.Month, 1);
                                            for (DateTime dti = df; dti < df.AddMonths(1); dti = dti.AddDays(1))
                                            {
                                                var fgri = ARM.Program.dbManager.GetFiderDataGR(task, dti.AddDays(dayShift), true, true, rcv, 1, isForecast, addParams);
                                                if (idParams.Count > 0 && fgri.Count > 0)
                                                {
                                                    ARM.Program.dbManager.GetQualityParams(fgri, dti.AddDays(dayShift), idParams, task.UseKoef);
                                                }
                                                fidersList.AddRange(fgri);
                                            }
                                        }
                                        else
                                        {
                                            // toEndDay is passed along with the hour shift; its
                                            // effect lies inside GetFiderDataGR.
                                            fidersList = ARM.Program.dbManager.GetFiderDataGR(task, date.AddDays(dayShift), true, false, rcv, 1, isForecast, addParams, hourShift, toEndDay);
                                            if (idParams.Count > 0 && fidersList.Count > 0)
                                            {
                                                ARM.Program.dbManager.GetQualityParams(fidersList, date.AddDays(dayShift), idParams, task.UseKoef);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a Dt group one day is read, using the
                                        // hour-limited overload only when an hour shift was set.
                                        fidersList = hourShift == -1 ?
                                            ARM.Program.dbManager.GetFiderDataGR(task, date.AddDays(dayShift), true, false, rcv, 1, isForecast, addParams) :
                                            ARM.Program.dbManager.GetFiderDataGR(task, date.AddDays(dayShift), true, false, rcv, 1, isForecast, addParams, hourShift, toEndDay);

                                        if (idParams.Count > 0 && fidersList.Count > 0)
                                        {
                                            ARM.Program.dbManager.GetQualityParams(fidersList, date.AddDays(dayShift), idParams, task.UseKoef);
                                        }
                                    }

                                    // Marks the load as done; later graph tags reuse the same
                                    // list.
                                    isFidersListSend = true;
                                }
                            }
                            catch (Exception e)
                            {
                                // Any load failure ends processing with DataError after logging;
                                // an exception whose Source is DB_CONN_LOST is rethrown instead
                                // and reaches the outer handler below.
                                SMaketProcessingResult res = new SMaketProcessingResult(0);
                                res.ReturnCode = eMaketReturnCode.DataError;

                                WWErrors.ToConsole(1, tsk.TransportId, CommonResource.errProcessCreateMaket + " " + e);

                                if (e.Source == "DB_CONN_LOST") throw e;

                                return res;
                            }
                        }

                        // Archive requests are built for each tag from whatever fidersList holds
                        // at that point, one set per fider and tag kind, using the DataArchReq
                        // format of the database manager.
                        if (ARM.Program.dbManager.IsUseMsArchiveData())
                        {
                            foreach (fiders_GR_info grTmp in fidersList)
                            {
                                switch (tag.Key)
                                {
                                    // Autoread adds four requests per fider, numbered 76 to 79 and
                                    // carrying zn1 to zn4 formatted with NumberMask.
                                    case "Autoread":
                                        dataArchReqAuto = dataArchReqAuto +
                                                          string.Format(ARM.Program.dbManager.DataArchReq, task.IdSession,
                                                              grTmp.CodeInMaket + grTmp.dr, 76, grTmp.zn1.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr) +
                                                          string.Format(ARM.Program.dbManager.DataArchReq, task.IdSession,
                                                              grTmp.CodeInMaket + grTmp.dr, 77, grTmp.zn2.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr) +
                                                          string.Format(ARM.Program.dbManager.DataArchReq, task.IdSession,
                                                              grTmp.CodeInMaket + grTmp.dr, 78, grTmp.zn3.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr) +
                                                          string.Format(ARM.Program.dbManager.DataArchReq, task.IdSession,
                                                              grTmp.CodeInMaket + grTmp.dr, 79, grTmp.zn4.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr);
                                        break;

                                    case "Autoread_all":
                                        // The single-value autoread kinds pass their request
                                        // through IsThisStrExists together with the text built so
                                        // far.
                                        dataArchReqAuto = dataArchReqAuto + IsThisStrExists(dataArchReqAuto, string.Format(ARM.Program.dbManager.DataArchReq, task.IdSession,
                                                grTmp.CodeInMaket + grTmp.dr, 76, grTmp.zn1.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr));
                                        break;

                                    case "Autoread_zn1":
                                        dataArchReqAuto = dataArchReqAuto + IsThisStrExists(dataArchReqAuto, string.Format(ARM.Program.dbManager.DataArchReq,
                                                task.IdSession, grTmp.CodeInMaket + grTmp.dr, 77, grTmp.zn2.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr));
                                        break;

                                    case "Autoread_zn2":
                                        dataArchReqAuto = dataArchReqAuto + IsThisStrExists(dataArchReqAuto, string.Format(ARM.Program.dbManager.DataArchReq,
                                                task.IdSession, grTmp.CodeInMaket + grTmp.dr, 78, grTmp.zn3.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr));
                                        break;

                                    case "Autoread_zn3":
                                        dataArchReqAuto = dataArchReqAuto + IsThisStrExists(dataArchReqAuto, string.Format(ARM.Program.dbManager.DataArchReq,
                                                task.IdSession, grTmp.CodeInMaket + grTmp.dr, 79, grTmp.zn4.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr));
                                        break;

                                    case "SumGR":
                                    case "SumGR125":
                                        // Sum tags add one request numbered 0 with the fider's
                                        // summed value.
                                        dataArchReqAuto = dataArchReqAuto + string.Format(ARM.Program.dbManager.DataArchReq,
                                                task.IdSession, grTmp.CodeInMaket + grTmp.dr, 0, grTmp.val_summ.ToStringOur(NumberMask), 0, grTmp.IdFiders, grTmp.dr);
                                        break;

                                    case "GR1_50":
                                    case "GR1_25":
                                        // Interval tags add one request per interval, numbered tp
                                        // + grCount - 24: GR1_50 gives 26 to 75 and GR1_25 gives 1
                                        // to 25, each with that interval's value and rcode.
                                        int grCount = tag.Key == "GR1_25" ? 25 : 50;
                                        for (int tp = 0; tp < grCount; tp++)
                                        {
                                            dataArchReqAuto = dataArchReqAuto + string.Format(ARM.Program.dbManager.DataArchReq, task.IdSession,
                                                grTmp.CodeInMaket + grTmp.dr, tp + grCount - 24, grTmp.val[tp].val.ToStringOur(NumberMask), grTmp.val[tp].rcode, grTmp.IdFiders, grTmp.dr);
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // One data-integrity result per fider record, to be merged into the overall
                    // result.
                    returnCodes = fidersList.Select(f => f.DataIntegrity).ToArray();

                    // No records at all: log that no data set was found and return a result built
                    // with default values.
                    if (returnCodes.Length == 0)
                    {
                        WWErrors.ToConsole(1, tsk.TransportId, CommonResource.errDSNotFound);
                        return new SMaketProcessingResult(0);
                    }

                    // Consolidates the per-fider results into one return code and percentage.
                    SMaketProcessingResult retValMerge = ARM.Program.dbManager.MPRConsolidation(returnCodes);

                    // For EIC codes that occur once, a mirrored copy is added: fider id and FIDER
                    // grouping negated, dr 1 becomes 2 and anything else 1, NEK_Dr 1 and 2 swapped
                    // with other values becoming 0. Example: fider 12 with dr 1 gets a copy with
                    // id -12 and dr 2. Each such record's Grouping must contain NEK_Dr and FIDER
                    // keys, or the indexer throws.
                    if (generateMMSOut)
                    {
                        //дубли с обратной направленностью MMS: in->out, out->in
                        List<Common.fiders_GR_info> fioGr = fidersList.
                            GroupBy(f => f.EICcode).Where(gr => gr.Count() < 2).Select(gr =>
                            {
                                var f = gr.First();
                                // The copy gets a fresh value array built from the source record's
                                // type and valLength; where the source has data, the copy's
                                // str_val is set to empty text.
                                Common.fiders_GR_info fNew = new Common.fiders_GR_info((int)f.FiderType, f.valLength)
                                {
                                    CodeInMaket = f.CodeInMaket,
                                    IdFiders = -f.IdFiders,
                                    dr = (f.dr == 1 ? 2 : 1),
                                    EICcode = f.EICcode,
                                    FiderTypeCalc = f.FiderTypeCalc,
                                    Grouping = new Dictionary<string, int>(f.Grouping)
                                };
                                //инверсия итогов дублей
                                for (int i = 0; i < f.val.Length; i++)
                                    if (f.val[i].DataPresent)
                                        fNew.val[i].str_val = string.Empty;

                                fNew.Grouping["NEK_Dr"] = f.Grouping["NEK_Dr"] == 1 ? 2 : (f.Grouping["NEK_Dr"] == 2 ? 1 : 0);
                                fNew.Grouping["FIDER"] = -f.Grouping["FIDER"];
                                fNew.Grouping["Dr"] = fNew.dr;
                                // New list objects are made for the copy, while their elements are
                                // shared with the source record.
                                fNew.AddParams = new List<AddParam>(f.AddParams);
                                fNew.QualityParamsList = new List<FiderQualityParam>(f.QualityParamsList);
                                return fNew;
                            }).ToList();
                        // Mirrors are appended after retValMerge was computed, so they do not
                        // change the reported result.
                        fidersList.AddRange(fioGr);
                    }

                    #endregion

                    string tempFilePath = "";
                    // UPPD_DATA_SENDING: RestoreManualData fills fidersList from the saved manual
                    // data and the method returns with the consolidated result and archive
                    // requests, without writing newFile.
                    if (tsk.UPPDManualStep == UPPDManualStep.UPPD_DATA_SENDING)
                    {
                        // A copy is taken before clearing because RestoreManualData fills the same
                        // list through ref.
                        var ffidersList = new List<fiders_GR_info>(fidersList).ToArray();
                        fidersList.Clear();
                        ARM.Program.dbManager.RestoreManualData(ffidersList, ref fidersList);
                        WWErrors.ToConsole(1, tsk.TransportId, CommonResource.logProcessWriteArc1);
                        retValMerge.DataArchiveRequest = dataArchReqAuto;
                        return retValMerge;
                    }
                    else if (tsk.UPPDManualStep == UPPDManualStep.READY_MAKET_SENDING)
                    {
                        // READY_MAKET_SENDING: the writer is flushed and disposed so the file can
                        // be deleted and rewritten with the stored ready maket text; the caller
                        // must not write to newFile afterwards.
                        newFile.Flush();
                        tempFilePath = ((FileStream)newFile.BaseStream).Name;

                        newFile.Dispose();

                        if (File.Exists(tempFilePath))
                            File.Delete(tempFilePath);
                        File.WriteAllText(tempFilePath, ARM.Program.dbManager.RestoreReadyMaket());
                        WWErrors.ToConsole(1, tsk.TransportId, CommonResource.logProcessWriteArc2);
                        retValMerge.DataArchiveRequest = dataArchReqAuto;
                        return retValMerge;
                    }

                    //даже если была ошибка выполнения запроса - формируем макет
                    if (retValMerge.ReturnCode != eMaketReturnCode.DataError || !tsk.SendFullDataOnly)
                    {
                        // DoDeParsingCommon writes the maket from the working arrays and the data.
                        // Summer-hour suppression is passed only when it was requested and the
                        // shifted data date is a winter-to-summer change day.
                        DoDeParsingCommon(fidersList, date, newFile, tsk.Without4950HH, tsk.TransportId, wa,
                            tsk.RoundingType, tsk.RoundingPlace, suppressEmptyodd && ARM.MainVar.WinterToSummer(date.AddDays(dayShift)), suppressEmptyRows);
                    }

                    // UPPD_DATA_ASKING: after writing, the data is saved for manual editing with
                    // 50 and 47 for 30-minute data, or 25 and 23 otherwise, and DontSend keeps it
                    // from being sent.
                    if (tsk.UPPDManualStep == UPPDManualStep.UPPD_DATA_ASKING)
                    {
                        ARM.Program.dbManager.SaveManualData(fidersList, rcv == 30 ? 50 : 25,
                            rcv == 30 ? 47 : 23);
                        WWErrors.ToConsole(1, tsk.TransportId, CommonResource.logProcessWriteArc);
                        return new SMaketProcessingResult(0) { ReturnCode = eMaketReturnCode.DontSend };
                    }
                    else if (tsk.UPPDManualStep == UPPDManualStep.READY_MAKET_ASKING)
                    {
                        // READY_MAKET_ASKING: the finished file is closed, read back whole and
                        // stored as the ready maket; DontSend holds back sending.
                        newFile.Flush();
                        tempFilePath = ((FileStream)newFile.BaseStream).Name;
                        newFile.Dispose();
                        string res = File.ReadAllText(tempFilePath);
                        ARM.Program.dbManager.SaveReadyMaket(res);
                        WWErrors.ToConsole(1, tsk.TransportId, CommonResource.logFormMaket);
                        return new SMaketProcessingResult(0) { ReturnCode = eMaketReturnCode.DontSend };
                    }

                    // Normal exit: the archive requests travel with the consolidated result.
                    retValMerge.DataArchiveRequest = dataArchReqAuto;

                    // With EPPlus available and an Excel file mask, the caller is told to use an
                    // .xlsx name: trailing dots are trimmed and .xlsx appended, so out. becomes
                    // out.xlsx and out.csv becomes out.csv.xlsx.
                    if (ARM.Program.dbManager.IsEPPlusLib && ARM.MaskEditF.IsExcel(task.FileMask)) specialFileName = ((FileStream)newFile.BaseStream).Name.TrimEnd('.') + ".xlsx";

                    return retValMerge;
                }
                catch (Exception ee)
                {
                    // Data-preparation errors, including a rethrown DB_CONN_LOST exception, are
                    // logged and surfaced as a bare exception.
                    WWErrors.ToConsole(1, tsk.TransportId, CommonResource.errPreperData, ee);
                    throw new Exception();
                }

                #endregion

                #endregion

                #endregion
            }
        }
    }
}
