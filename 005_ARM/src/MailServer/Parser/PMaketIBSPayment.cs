/*
 * Imports bank payment rows from a semicolon-separated file, matches each row to a company node
 * and a bill, and writes the valid rows to ibs_pay. DoParsing reads a column layout for the
 * company from sp_list, or uses the built-in default, and turns it into FormatPart entries with
 * GetFormat. It splits each line with SplitCSV and builds one Payment per data row, and bad,
 * unmatched or duplicate rows are flagged with IsError rather than dropped. The parsed list is
 * kept in ParamList on a clone. AddToDataBase later inserts only the Payment entries without
 * IsError and reports the share that passed. All SQL is built by string formatting, with text
 * values passed through EscapeSql.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using ARM;
using ARM.Properties;
using Common;
using System.Globalization;

namespace MailServer.Parser
{ 
    internal class PMaketIBSPayment : IPMaket
    {
        /// <summary>
        /// Layout used when no BANK_FORMAT row exists. Entries are separated by '%%', and each is
        /// Key=column with an optional '|' followed by an exact-parse pattern. Columns are 1-based,
        /// so Dt=2 reads the second field of a row.
        /// </summary>
        private const string defaultFormat = "Dt=2|dd.MM.yyyy%%Time=9|%H:mm:ss%%EDRPOU=4%%Purpose=8%%Sum=7";

        /// <summary>
        /// Lower-case keys; GetFormat lower-cases each layout entry before comparing, so the layout
        /// may use any case.
        /// </summary>
        private const string strDt = "dt";
        private const string strTime = "time";
        private const string strEDRPOU = "edrpou";
        private const string strPurpose = "purpose";
        private const string strSum = "sum";

        /// <summary>
        /// Each hit is one field: line start or a ';', then either a double-quoted value with ""
        /// escapes or a run of non-';' characters. The quotes stay in the returned value.
        /// </summary>
        private readonly Regex regexSplit = new Regex("(?:^|;)(\"(?:[^\"]+|\"\")*\"|[^;]*)", RegexOptions.Compiled);
        /// <summary>
        /// Finds an account/month index in the purpose text, for example '12-345/3-4A ':
        /// digits-digits/one or two digits-one digit, then a non-digit and a word boundary or
        /// another non-digit.
        /// </summary>
        private readonly Regex regexFindAccMonthIndex = new Regex(@"(\d{2,3})-(\d{1,3})/(\d{1,2})-(\d)(\D)(\b|\D)", RegexOptions.Compiled);
        /// <summary>
        /// Contract number used when no account/month index leads to a company, for example
        /// '12/345-AB': two or three digits, '/', up to three digits, '-', and up to two
        /// non-digits.
        /// </summary>
        private readonly Regex regexFindContract = new Regex(@"(\d{2,3})/(\d{1,3})-(\D{0,2})", RegexOptions.Compiled);

        /// <summary>
        /// Each FormatType listed here must appear in the layout, or DoParsing throws and names the
        /// missing keys.
        /// </summary>
        private readonly Dictionary<string, FormatType> typeNames = new Dictionary<string, FormatType>()
        {
            { strDt, FormatType.Date },
            { strTime, FormatType.Time },
            { strEDRPOU, FormatType.EDRPOU },
            { strPurpose, FormatType.Purpose },
            { strSum, FormatType.Sum }
        };

        public PMaketIBSPayment()
        {
            maket = MaketTypes.Maket_IBS_Payments;
        }

        /// <summary>
        /// The task's ObjectId becomes mCodeCompany, the name_param key of the BANK_FORMAT lookup
        /// in DoParsing.
        /// </summary>
        public PMaketIBSPayment(MailTaskRecord task)
        {
            maket = MaketTypes.Maket_IBS_Payments;
            mCodeCompany = task.ObjectId;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed between '...' in the formatted SQL; null
        /// and empty strings come back unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return String.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Each match includes its leading ';', which TrimStart removes. A line starting with ';'
        /// gets a space in front, so its first field comes back as a single space.
        /// </summary>
        private string[] SplitCSV(string text)
        {
            List<string> retList = new List<string>();
            Regex r = regexSplit;
            ((from Match m in r.Matches(text.StartsWith(";") ? " " + text : text) select m).ToList()).ForEach(
                m =>
                {
                    retList.Add(String.IsNullOrEmpty(m.Value) ? String.Empty : m.Value.TrimStart(';'));
                });
            return retList.ToArray();
        }

        /// <summary>
        /// Keeps only entries that start with a known key plus '=' and whose text between '=' and
        /// '|' is an integer. For 'Time=9|%H:mm:ss' this gives Type Time, Column 9 and Format
        /// '%H:mm:ss'; an entry without '|' gets an empty Format. Unknown keys and non-numeric
        /// columns are dropped without a message, and a repeated key yields two parts, of which Get
        /// returns the first.
        /// </summary>
        private List<FormatPart> GetFormat(string format)
        {
            return format.SplitRemoveEmpty("%%")
                .Where(p => typeNames.Any(n => p.ToLower().StartsWith(n.Key + "=")))
                .Where(p => { int i; return int.TryParse(p.Split('=')[1].SplitRemoveEmpty('|')[0], out i); })
                .Select(p =>
                    {
                        string[] splitted = p.SplitRemoveEmpty('=');
                        string[] splitted2 = splitted[1].SplitRemoveEmpty('|');
                        return new FormatPart(typeNames[splitted[0].ToLower()], Convert.ToInt32(splitted2[0]), splitted2.Length > 1 ? splitted2[1] : String.Empty);
                    })
                .ToList();
        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            StreamReader SReader = new StreamReader(fin, Encoding.Default);
            // An empty result falls back to defaultFormat after a console warning.
            string format = MainVar.localDM.GetStringNE("SELECT val FROM sp_list WHERE denom = 'BANK_FORMAT' AND name_param = '{0}'", EscapeSql(mCodeCompany));
            if (String.IsNullOrEmpty(format))
            {
                WWErrors.ToConsole(1, inTransport, CommonResource.errCSVFormatNotSet, defaultFormat);
                format = defaultFormat;
            }
            List<FormatPart> typeFormat = GetFormat(format);
            // Requires at least one part for each of the five types; the message lists the missing
            // keys, for example 'time, sum'.
            if (!typeNames.Values.All(t => typeFormat.Select(f => f.Type).Contains(t)))
            {
                throw new Exception(CommonResource.errCSVNotAllColumnsSet + ": " + String.Join(", ", typeNames
                    .Where(t => !typeFormat.Select(f => f.Type).Contains(t.Value))
                    .Select(t => t.Key)
                    .ToArray()));
            }
            string strRead;
            int line = 1;
            // The first line is a header, checked only for width. The inner loop then consumes the
            // rest of the file and the method returns, so this loop body runs at most once, and an
            // empty file gives null.
            while ((strRead = SReader.ReadLine()) != null)
            {
                string[] columns = SplitCSV(strRead);
                // The width check is made on the header line only, against the largest 1-based
                // column in the layout.
                if (columns.Length < typeFormat.Max(f => f.Column))
                {
                    throw new Exception(CommonResource.errWrongColumnsNumber);
                }
                // Receives one Payment per non-blank data row, error rows included; it is also
                // searched for duplicates within the file.
                ParamList = new ArrayList();
                try
                {
                    while ((strRead = SReader.ReadLine()) != null)
                    {
                        columns = SplitCSV(strRead);
                        // Blank rows are skipped but still advance line, so messages number data
                        // rows from 1, starting with the row after the header.
                        if (columns.All(p => String.IsNullOrEmpty(p.Trim())))
                        {
                            line++;
                            continue;
                        }
                        // Sentinels MinValue, NaN and int.MinValue mean 'not parsed' or 'not
                        // found' and are tested after the column loop.
                        DateTime dt = DateTime.MinValue;
                        DateTime dtTime = DateTime.MinValue;
                        string edrpou = String.Empty;
                        string purpose = String.Empty;
                        string accMonthIndex = String.Empty;
                        double sum = double.NaN;
                        int companyId = int.MinValue;
                        bool isError = false;
                        foreach (FormatPart f in typeFormat)
                        {
                            string colVal = columns[f.Column - 1];
                            switch (f.Type)
                            {
                                case FormatType.Date:
                                    // A failed parse leaves dt at DateTime.MinValue, which is
                                    // reported below. The time of day is cut off here and added
                                    // back from dtTime later.
                                    if (DateTime.TryParseExact(colVal, f.Format, null, DateTimeStyles.None, out dt))
                                    {
                                        dt = dt.Date;
                                    }
                                    break;
                                case FormatType.Time:
                                    // Without a Time pattern the current clock time is used, the
                                    // time column is not parsed, and no time error can arise.
                                    if (String.IsNullOrEmpty(f.Format))
                                    {
                                        dtTime = DateTime.Now;
                                    }
                                    else
                                    {
                                        DateTime.TryParseExact(colVal, f.Format, null, DateTimeStyles.None, out dtTime);
                                    }
                                    break;
                                case FormatType.EDRPOU:
                                    edrpou = colVal.Trim();
                                    break;
                                case FormatType.Purpose:
                                    purpose = colVal;
                                    break;
                                case FormatType.Sum:
                                    // Everything except digits, ',' and '.' is stripped first, so
                                    // '1 234,50 UAH' becomes '1234,50'. ReplaceDecSeparator then
                                    // adjusts the separator for double.TryParse, and any failure
                                    // leaves NaN.
                                    if (!double.TryParse((String.Join(String.Empty,
                                                            colVal
                                                                .ToCharArray()
                                                                .Where(ch => Char.IsDigit(ch) || ch == ',' || ch == '.')
                                                                .Select(ch => ch.ToString())
                                                                .ToArray()))
                                                                .ReplaceDecSeparator(String.Empty), out sum))
                                    {
                                        sum = double.NaN;
                                    }
                                    break;
                            }
                        }
                        // Each failed field is logged on its own, but the row is still built and
                        // stored with isError set, so AddToDataBase can count it.
                        if (dt == DateTime.MinValue)
                        {
                            WWErrors.ToConsole(1, inTransport, CommonResource.errCSVCantParseDate, line, columns[typeFormat.Get(FormatType.Date).Column - 1]);
                            isError = true;
                        }
                        // Time counts as failed only when the layout gives it a pattern.
                        if (!String.IsNullOrEmpty(typeFormat.Get(FormatType.Time).Format) && dtTime == DateTime.MinValue)
                        {
                            WWErrors.ToConsole(1, inTransport, CommonResource.errCSVCantParseTime, line, columns[typeFormat.Get(FormatType.Time).Column - 1]);
                            isError = true;
                        }
                        if (double.IsNaN(sum))
                        {
                            WWErrors.ToConsole(1, inTransport, CommonResource.errCSVCantParseSum, line, columns[typeFormat.Get(FormatType.Sum).Column - 1]);
                            isError = true;
                        }
                        if (!isError)
                        {
                            // The company lookup tries three keys in turn, each only while
                            // companyId is still int.MinValue: the account part of an
                            // account/month index (IBS_NLIC), then a contract number (IBS_NDOG),
                            // then the EDRPOU code (IBS_EDRPOU). Each query keeps tree nodes whose
                            // type equals the MIN_TREE_LEVEL system parameter and whose dated
                            // parameter value equals the key.
                            MatchCollection mc = regexFindAccMonthIndex.Matches(purpose);
                            for (int i = 0; i < mc.Count && companyId == int.MinValue; i++)
                            {
                                // The month is padded to two digits. '12-345/3-4A' splits into
                                // '12-345' and '3-4A'; the part before '-' is '3', one character
                                // long, so the index becomes '12-345/03-4A'. Only splitted[0] goes
                                // to the company query, while the padded text is kept for the bill
                                // check and the stored row.
                                accMonthIndex = mc[i].Groups[0].Value.ToUpper().Trim();
                                string[] splitted = accMonthIndex.SplitRemoveEmpty('/');
                                string ss = splitted[1];
                                if (ss.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0].Length == 1)
                                {
                                    accMonthIndex = splitted[0] + "/0" + ss;
                                }
                                companyId = MainVar.localDM.GetNumberNE(@"
SELECT ct.idnode FROM t_conftree ct
LEFT JOIN (SELECT idnode, paramval as ndog FROM t_nodeparam np WHERE paramdenom = 'IBS_NLIC' AND dateval = COALESCE(
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_NLIC' AND nph.idnode = np.idnode AND np.dateval <= {0}),
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_NLIC' AND nph.idnode = np.idnode))) d ON d.idnode = ct.idnode
WHERE typedenom = (select val FROM t_sysparam WHERE paramname = 'MIN_TREE_LEVEL') AND d.ndog = '{1}'",
                                    MainVar.SqlNow(), splitted[0]);
                            }
                            if (companyId == int.MinValue)
                            {
                                // mc is reused here, so from this point it holds the contract
                                // matches, and those decide the message chosen below.
                                mc = regexFindContract.Matches(purpose);
                                for (int i = 0; i < mc.Count && companyId == int.MinValue; i++)
                                {
                                    string ss = mc[i].Groups[0].Value.ToUpper().Trim();
                                    companyId = MainVar.localDM.GetNumberNE(@"
SELECT ct.idnode FROM t_conftree ct
LEFT JOIN (SELECT idnode, paramval as ndog FROM t_nodeparam np WHERE paramdenom = 'IBS_NDOG' AND dateval = COALESCE(
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_NDOG' AND nph.idnode = np.idnode AND np.dateval <= {0}),
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_NDOG' AND nph.idnode = np.idnode))) d ON d.idnode = ct.idnode
WHERE typedenom = (select val FROM t_sysparam WHERE paramname = 'MIN_TREE_LEVEL') AND d.ndog = '{1}'",
                                        MainVar.SqlNow(), EscapeSql(ss));
                                }
                            }
                            if (companyId == int.MinValue)
                            {
                                // When contract matches exist and an account/month index was
                                // taken, the message names the account part; otherwise it quotes
                                // the whole purpose. The EDRPOU lookup runs in either case.
                                string sMes = String.Format(mc.Count > 0 ? CommonResource.errCSVCantFindCompanyWithAcc : CommonResource.errCSVWrongMonthIndexFormat,
                                                                            line,
                                                                            mc.Count > 0 && !String.IsNullOrEmpty(accMonthIndex) ? accMonthIndex.SplitRemoveEmpty("/")[0] : purpose,
                                                                            edrpou);
                                WWErrors.ToConsole(1, inTransport, sMes);
                                companyId = MainVar.localDM.GetNumberNE(@"
SELECT ct.idnode FROM t_conftree ct
LEFT JOIN (SELECT idnode, paramval as ndog FROM t_nodeparam np WHERE paramdenom = 'IBS_EDRPOU' AND dateval = COALESCE(
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_EDRPOU' AND nph.idnode = np.idnode AND np.dateval <= {0}),
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_EDRPOU' AND nph.idnode = np.idnode))) d ON d.idnode = ct.idnode
WHERE typedenom = (select val FROM t_sysparam WHERE paramname = 'MIN_TREE_LEVEL') AND d.ndog = '{1}'",
                                    MainVar.SqlNow(), EscapeSql(edrpou));
                            }
                            // A row whose company is not found by any key becomes an error. With a
                            // company found, ibs_bill must hold a bill with number accMonthIndex
                            // and b_d1 no earlier than ten months before the payment date. A miss
                            // only clears the month index with a warning and leaves the row valid.
                            if (companyId == int.MinValue)
                            {
                                isError = true;
                                WWErrors.ToConsole(1, inTransport, CommonResource.errCSVCompanyNotFound, line);
                            }
                            else if (MainVar.localDM.GetNumberNE("SELECT id FROM ibs_bill WHERE noderef = {0} AND b_d1 >= {1} AND b_num = '{2}'",
                                                            companyId, MainVar.DateToDateFormat(dt.AddMonths(-10)), EscapeSql(accMonthIndex)) == int.MinValue)
                            {
                                WWErrors.ToConsole(1, inTransport, CommonResource.errCSVBillNotFound, line, accMonthIndex);
                                accMonthIndex = String.Empty;
                            }
                        }
                        // Adds dtTime's hour, minute and second to the day, so 09:15:30 gives the
                        // payment day at 09:15:30. An unparsed dtTime is MinValue, which adds
                        // nothing.
                        dt = dt.AddHours(dtTime.Hour)
                               .AddMinutes(dtTime.Minute)
                               .AddSeconds(dtTime.Second);
                        if (!isError)
                        {
                            // A row is a duplicate when it equals a row already in ibs_pay, or an
                            // earlier row of this file, on company, date-time, sum, EDRPOU, month
                            // index and purpose. The later row is flagged and the first is kept.
                            if (MainVar.localDM.GetNumberNE("SELECT count(*) FROM ibs_pay WHERE noderef = {0} AND dt = {1} AND suma = {2} AND edrpou = '{3}' AND month_index = '{4}' AND pay_purpose = '{5}'", companyId, MainVar.DateToDateTimeFormatMiSec(dt), sum, EscapeSql(edrpou), EscapeSql(accMonthIndex), EscapeSql(purpose)) > 0 ||
                                ParamList.Cast<Payment>().Any(p => p.CompanyId == companyId && p.Dt == dt && p.Sum == sum && p.EDRPOU == edrpou && p.AccMonthIndex == accMonthIndex && p.Purpose == purpose))
                            {
                                isError = true;
                                WWErrors.ToConsole(1, inTransport, CommonResource.errCSVDuplicatePayment, line);
                            }
                        }
                        ParamList.Add(new Payment(companyId, dt, edrpou, purpose, accMonthIndex, sum, isError));
                        line++;
                    }
                }
                catch (OverflowException)
                {
                    throw new OverflowException();
                }
                catch (ArgumentException)
                {
                    throw new ArgumentException();
                }
                catch (FormatException)
                {
                    throw new FormatException();
                }
                catch (Exception GeneralError)
                {
                    throw GeneralError;
                }
                // The parsed state is passed on through Clone(this) on a new instance.
                return new PMaketIBSPayment().Clone(this);
            }
            return null;
        }

        /// <summary>
        /// Inserts only rows without IsError and stamps dateedit with the SQL current time.
        /// DataPercentage is the share of valid rows, so 8 valid rows out of 10 gives 80. Any error
        /// row makes ReturnCode DataError, and an empty list gives 0 with DataOk.
        /// </summary>
        public override SMaketProcessingResult AddToDataBase(int inTaskID, IPMaket.SMaketItem myIMaket)
        {
            int mTransportID = Program.dbManager.GetTransportByTaskId(inTaskID);

            List<Payment> paymentList = myIMaket.Maket.ParamList.Cast<Payment>().ToList();

            foreach (Payment p in paymentList.Where(pm => !pm.IsError).ToList())
            {
                MainVar.localDM.ExecCommandNE("INSERT INTO ibs_pay (noderef, dt, suma, edrpou, month_index, dateedit, pay_purpose) " +
                                    "VALUES ({0}, {1}, {2}, '{3}', '{4}', {5}, '{6}')",
                                    p.CompanyId, MainVar.DateToDateTimeFormatMiSec(p.Dt), p.Sum,
                                    EscapeSql(p.EDRPOU), EscapeSql(p.AccMonthIndex),
                                    MainVar.SqlNow(), EscapeSql(p.Purpose));
            }

            return new SMaketProcessingResult()
            {
                DataPercentage = (paymentList.Count() == 0) ? 0 : (Double)paymentList.Where(pm => !pm.IsError).Count() / paymentList.Count() * 100,
                ReturnCode = (paymentList.Count > 0) && paymentList.Any(pm => pm.IsError) ? eMaketReturnCode.DataError : eMaketReturnCode.DataOk
            };
        }
    }

    /// <summary>
    /// One layout entry: what a column holds, its 1-based position, and an optional exact-parse
    /// pattern.
    /// </summary>
    public class FormatPart
    {
        public FormatType Type { get; set; }
        public int Column { get; set; }
        public string Format { get; set; }
        public FormatPart(FormatType type, int column, string format = "")
        {
            Type = type;
            Column = column;
            Format = format;
        }
    }

    /// <summary>
    /// One parsed bank row. CompanyId is int.MinValue when no company was found, and rows with
    /// IsError are stored only to be counted.
    /// </summary>
    public class Payment
    {
        public int CompanyId { get; set; }
        public DateTime Dt { get; set; }
        public string EDRPOU { get; set; }
        public string Purpose { get; set; }
        public string AccMonthIndex { get; set; }
        public double Sum { get; set; }
        public bool IsError { get; set; }
        public Payment(int companyId, DateTime dt, string edrpou, string purpose, string accMonthIndex, double sum, bool isError = false)
        {
            CompanyId = companyId;
            Dt = dt;
            EDRPOU = edrpou;
            Purpose = purpose;
            AccMonthIndex = accMonthIndex;
            Sum = sum;
            IsError = isError;
        }
    }

    public static class FormatExtention
    {
        /// <summary>
        /// Returns the first part of the given type, or null. DoParsing calls it only after
        /// checking that each type is present.
        /// </summary>
        public static FormatPart Get(this List<FormatPart> format, FormatType type)
        {
            return format.FirstOrDefault(f => f.Type == type);
        }
    }
}
