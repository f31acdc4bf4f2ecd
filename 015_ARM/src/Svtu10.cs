/*
 * Polls a heat meter over a serial link and stores the results through SQL calls and the d_report
 * table. Svtu10 sends ASCII commands and collects each reply with readData, which ends a reply at
 * a line feed or form feed. It caches the current-values reply in curBuf, and CurrentParams splits
 * that reply into name/value pairs shared by HandShake, LoadCurrent and GetTime. Archive and event
 * reads go through readArchive, which sends a binary request, saves the raw text reply to d_report
 * and returns its lines for parseArchive to turn into per-row values. Svtu10M5MX builds on
 * HeatSvtu instead: it maps device codes to server ids and reads the hourly profile by first
 * fetching the variable layout and then fetching records hour by hour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

using System.Globalization;

namespace ARM
{
    /// <summary>
    /// Driver that talks to the meter with ASCII commands. The current-values reply is read once
    /// and then reused by every method that needs it, because nothing shown sets curBuf back to
    /// null.
    /// </summary>
    public class Svtu10 : MeterDevice
    {
        
        public Svtu10(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
        }
        //=================== ОБЩИЕ ===============================
        public override void HandShake(int repeat)
        {
            // The flag is cleared first, so a failed current-values read leaves the device marked
            // as not connected.
            handshake = false;
            ClearInputData();
            // The current-values read doubles as the link check. Because its reply is cached, a
            // later LoadCurrent or GetTime reuses it without sending another request.
            if (ReadCurrentVal())
            {
                List<byte> req = new List<byte>();
                // Unlike CurSt, this command is sent without a CR/LF ending.
                req.AddRange(Encoding.ASCII.GetBytes("GetInfrm3"));
                comPort.Write(WriteTimeout, 0, req.ToArray());
                // The fixed pause gives the meter time to answer before readData starts waiting
                // for the first byte; the other requests in this class use the same pause.
                Thread.Sleep(500);
                ulong uu;
                // The reply goes through the code-page decoding path. Only a reply that parses
                // wholly as an unsigned integer sets MeterSerial; otherwise the previous value
                // stays.
                string serStr = readData(true);
                if (ulong.TryParse(serStr, out uu))
                {
                    MeterSerial = uu;
                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.TrimEnd() + " " + MeterSerial.ToString(), this);
                }
                // Set whether or not the serial number parsed, since only the current-values read
                // decides success.
                handshake = true;
            }
        }
        /// <summary>
        /// Used by GetTime on the DATE and TIME values joined by one space. With a null provider,
        /// the '/' in the pattern stands for the current culture's date separator.
        /// </summary>
        private static string dtFormat = "dd/MM/yyyy HH:mm"; //дата формата выдачи дылелка
        /// <summary>
        /// Applied to the first eight characters of a daily archive row after trailing spaces are
        /// trimmed, both in parseArchive and in getTableDate.
        /// </summary>
        private static string dtFormat2 = "d/MM/yy";         //дата формата выдачи даты архива
        
        /// <summary>
        /// Ключ - наименование параметра, значение - полученное значение
        /// </summary>
        private Dictionary<string, string> _curentParams = null;

        /// <summary>
        /// Получение текуших параметров
        /// </summary>
        private Dictionary<string, string> CurrentParams
        {
            // Parses curBuf once and caches the result. While curBuf is null it returns a fresh
            // empty dictionary without caching it, so a later successful read can still be parsed.
            get
            {
                if (_curentParams == null)
                {
                    if (curBuf == null)
                    {
                        return new Dictionary<string, string>();
                    }
                    _curentParams = new Dictionary<string,string>();
                    try
                    {
                        // The reply is a list of name=value items separated by tabs. For example
                        // "T1=65.2\tT2=40.1\r\n" yields keys T1 and T2 with values "65.2" and
                        // "40.1".
                        string[] pars = curBuf.TrimEnd('\r', '\n').Split('\t');
                        foreach (string curPar in pars)
                        {
                            // Empty pieces are dropped, so "X=" gives one part and "A=B=C" gives
                            // three; both fail the two-part test and are skipped.
                            string[] pr = curPar.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                            if (pr.Length == 2)
                            {
                                // Keys are trimmed and upper-cased so they match getCurrParamId
                                // and GetTime. A repeated name makes Add throw, and the empty
                                // catch then keeps the pairs read so far as the cached result.
                                _curentParams.Add(pr[0].Trim().ToUpper(), pr[1].Trim());
                            }
                        }
                    }
                    catch { }
                    return _curentParams;
                }
                return _curentParams;
            }
        }
        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrentData, this);
            try
            {
                // Uses the cached reply when one exists. A failed read becomes the exception
                // wrapped by the catch below.
                if (!ReadCurrentVal())
                {
                    throw new Exception(Properties.CommonResource.logErrorReadCurrData);
                }
                // One timestamp, taken from the host clock rather than the meter, is shared by
                // every value in this batch.
                DateTime dt = DateTime.Now;
                List<string> sqls = new List<string>();
                foreach (var curV in CurrentParams)
                {
                    int iid = getCurrParamId(curV.Key);
                    double curVal;
                    // Names without a server id (-1) and values that are not invariant-culture
                    // numbers are skipped silently, so only mapped numeric parameters are written.
                    if (iid > 0 && double.TryParse(curV.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out curVal))
                    {
                        // The value is formatted with the invariant culture, so a decimal comma
                        // from the host locale cannot end up in the SQL text. The trailing
                        // arguments are fixed.
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + curVal.ToString(CultureInfo.InvariantCulture) +
                            ",1,1," + iid.ToString() + ",7,0,255,100,0"));
                    }
                }
                // The batch is placed in queryResult before ExecSqls is called; every writer in
                // this file uses this order.
                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception er)
            {
                string eMes = Capt + ": " + Properties.CommonResource.logErrorReadCurrData;
                // Any failure, including the one thrown above, is rethrown through WWErrors with
                // the device caption as a prefix.
                throw WWErrors.CatchException(er, true, true, eMes);
            }
        }
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDevice, this);
            try
            {
                // Reading resumes from the date of the last stored daily data for this device and
                // port.
                DateTime lastDay = MeterDevice.GetLastDataQualityParam(idDevice, PortID, 5);
                // If the stored data already reaches today, nothing is requested from the meter.
                if (lastDay.Date >= DateTime.Today)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cDailyReadNotNeed, lastDay.ToString(MainVar.cDTime));
                    return;
                }
                //Кол-во каналов
                byte channelCount = 1;

                // channelCount is fixed at 1, so the loop runs once, for channel 1.
                for (byte chn = 1; chn <= channelCount; chn++)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + ' ' + lastDay.ToString(MainVar.cDT) + " channel=" + chn.ToString());
                    //Читаем ответ, парсим, сохраняем полученный архив в БД (в таблицу d_report)
                    List<string> resp = readArchive(true, lastDay, chn);
                    // A missing reply, or a table from which no row was stored, aborts with
                    // NoMessageException, which the catch below wraps.
                    if (resp == null)
                    {
                        throw new NoMessageException();
                    }
                    if (!parseArchive(true, resp, lastDay))
                    {
                        throw new NoMessageException();
                    }

                    // Set only after the archive has parsed and at least one row was built.
                    GetAuOK = true;
                }
            }
            catch (Exception er)
            {
                string eMes = Capt + ": " + Properties.CommonResource.logReadDataError + ' ';
                throw WWErrors.CatchException(er, true, true, eMes);
            }
        }
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logReadHourGr, this);
            try
            {
                DateTime lastDay = MeterDevice.GetLastDataQualityParam(idDevice, PortID, 4);
                //Кол-во каналов
                byte channelCount = 1;
                // Reading restarts at midnight of the last stored day, so that whole day is
                // requested and its rows are sent again.
                DateTime curReadDt = lastDay.Date;
                // One request is made per day up to and including today; a last day three days
                // back gives four requests.
                while (curReadDt <= DateTime.Today)
                {
                    for (byte chn = 1; chn <= channelCount; chn++)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logGerHourGrFor.Trim() + ' ' + curReadDt.ToString(MainVar.cDT) + " channel=" + chn.ToString());
                        //Читаем ответ, парсим, сохраняем полученный архив в БД (в таблицу d_report)
                        List<string> resp = readArchive(false, curReadDt, chn);
                        if (resp == null)
                        {
                            throw new NoMessageException();
                        }
                        // The date in the reply header must equal the requested day. Any other
                        // date, including an unreadable header (DateTime.MinValue), stops the
                        // whole loop with an exception. By then readArchive has already saved the
                        // raw reply to d_report.
                        if (getTableDate(resp, MainVar.RepType.Graphic) != curReadDt)
                        {
                            throw new Exception("Was received archive for another date");
                        }
                        if (!parseArchive(false, resp, curReadDt))
                        {
                            throw new NoMessageException();
                        }
                        GetGrOK = true;
                    }
                    // Moves to the next calendar day.
                    curReadDt = curReadDt.Date.AddDays(1);
                }
            }
            catch (Exception er)
            {
                string eMes = Capt + ": " + Properties.CommonResource.logReadDataError + ' ';
                throw WWErrors.CatchException(er, true, true, eMes);
            }
        }
        /// <summary>
        /// Energy parameters are not read for this device; the override does nothing.
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        //=================== СЕРВИСНАЯ ЧАСТЬ ===============================
        /// <summary>
        /// Получение id на сервере для текущих параметров
        /// </summary>
        private int getCurrParamId(string pName)
        {
            // Maps the upper-cased names from CurrentParams to server parameter ids. An unlisted
            // name returns -1, which LoadCurrent drops with its iid > 0 test.
            switch (pName)
            {
                case "T1":
                    return 4701;
                case "T2":
                    return 4702;
                case "VOLSPD1":
                    return 4113;
                case "VOLSPD2":
                    return 4117;
                case "MASSSPD1":
                    return 4114;
                case "MASSSPD2":
                    return 4118;
                case "HEATSPD1":
                    return 4137;
                case "HEATSPD2":
                    return 4138;
                case "SUMVOLUME1":
                    return 4710;
                case "SUMVOLUME2":
                    return 4711;
                case "SUMMASS1":
                    return 4704;
                case "SUMMASS2":
                    return 4705;
                case "SUMHEAT1":
                    return 4713;
                case "SUMHEAT2":
                    return 4714;
                case "POWTIME":
                    return 4145;
                case "POWOFFTIME":
                    return 4146;
            }
            return -1;
        }
        #region Общение со счётчиком
        /// <summary>
        /// Чтение текущей даты/времени
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                DateTime curTime;
                // DATE and TIME must both be present and, joined as "DATE TIME", must match
                // dtFormat exactly. Otherwise the exception below is raised and wrapped by the
                // catch.
                if (ReadCurrentVal()
                    && CurrentParams.ContainsKey("DATE") && CurrentParams.ContainsKey("TIME")
                    && DateTime.TryParseExact(CurrentParams["DATE"] + " " + CurrentParams["TIME"], dtFormat, null, DateTimeStyles.None, out curTime))
                {
                    return curTime;
                }
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            catch (Exception er)
            {
                throw WWErrors.CatchException(er, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }
        public override void SetTime(DateTime newTime)
        {
            // Setting the clock is not supported. The call only logs a message and does not
            // contact the meter.
            WWErrors.ToConsole(Properties.CommonResource.cNotSupported);
        }
        public override void SetConnectParameters()
        {
        }
        /// <summary>
        /// Raw reply to CurSt. It stays null until a read returns something, so at most one
        /// successful CurSt request is made per instance.
        /// </summary>
        private string curBuf;

        /// <summary>
        /// Чтение текущих данных
        /// </summary>
        private bool ReadCurrentVal()
        {
            // CurSt is sent only while curBuf is null, so a read where readData returned null is
            // tried again on the next call.
            if (curBuf == null)
            {
                ClearInputData();
                comPort.Write(WriteTimeout, 0, Encoding.ASCII.GetBytes("CurSt\r\n"));
                Thread.Sleep(500);
                // Read without translation, as plain ASCII.
                curBuf = readData(false);
            }
            return (curBuf != null);
        }
        /// <summary>
        /// Чтение архива
        /// </summary>
        /// <param name="isDayArc">Суточный</param>
        /// <param name="arcDt">Дата чтения</param>
        /// <param name="channel">Канал</param>
        /// <returns></returns>
        private List<string> readArchive(bool isDayArc, DateTime arcDt, byte channel, bool isErrors = false)
        {
            // Builds a binary request: the ASCII text StrtArch, one archive-code byte, day, month
            // and a count byte. Event reads add a zero byte and a checksum.
            ClearInputData();
            List<byte> req = new List<byte>();
            req.AddRange(Encoding.ASCII.GetBytes("StrtArch")); //StrtArch0810300110 – дата 25.12, канал 2. Дата до 26.12
            byte aCode;
            if (isErrors)
            {
                aCode = 3;
            }
            else
            {
                // The code is a binary string whose first digit is channel-1. Channel 1 gives
                // 01000010 = 66 for the daily archive and 01000000 = 64 for the hourly one;
                // channel 2 gives 194 and 192.
                aCode = isDayArc? Convert.ToByte(string.Format("{0}1000010", channel - 1), 2) : Convert.ToByte(string.Format("{0}1000000", channel - 1), 2);
            }
            req.Add(aCode);
            // Day and month are sent as raw byte values, not as ASCII digits, and no year is sent.
            req.Add((byte)arcDt.Day);
            req.Add((byte)arcDt.Month);
            if (isDayArc)
            { 
                // Daily requests ask for every day from arcDt through today. An arcDt three days
                // before today at midnight gives TotalDays 3 and a count of 4. A time part on
                // arcDt lowers TotalDays, and the int cast truncates it.
                int cnt = (int)(DateTime.Today - arcDt).TotalDays + 1;
                // The byte cast keeps only the low eight bits of the count.
                req.Add((byte)cnt);
            }
            else
            {
                // Hourly and event requests always ask for a single day.
                req.Add((byte)1);
            }
            if (isErrors)
            {
                req.Add(0);
                // The checksum starts at index 8, just past the eight ASCII characters of
                // StrtArch. It therefore covers the code, day, month, count and zero bytes.
                req.Add(calcSuperPuperCrc(req, 8));
            }
            comPort.Write(WriteTimeout, 0, req.ToArray());
            Thread.Sleep(500);
            List<string> result = null;
            // Collects one readData result per line until the meter sends nothing or an error
            // marker. result stays null when even the first line is missing, and callers treat
            // that as no data.
            while (true)
            {
                string curStr = readData(true);
                if (curStr == null || curStr.Length <= 0)
                {
                    break;
                }
                if (result == null)
                {
                    result = new List<string>();
                }
                result.Add(curStr);
            }
            // The raw reply is saved before it is returned, so it reaches d_report even if the
            // caller later rejects it. Event reports are dated by arcDt; daily and hourly reports
            // get their date from the text through getTableDate.
            saveReportInDB(result, isErrors? MainVar.RepType.Events : isDayArc ? MainVar.RepType.Features : MainVar.RepType.Graphic, channel, isErrors? arcDt : DateTime.MinValue);
            return result;
        }
        /// <summary>
        /// Вычисляет контрольную сумму пакета запроса. Стартовая позиция задается параметром
        /// </summary>
        /// <param name="req">Массив байт - запрос</param>
        /// <param name="start">Стартовая позиция, с которой начинается подсчет контрольной суммы</param>
        /// <returns></returns>
        private byte calcSuperPuperCrc(List<byte> req, int start)
        {
            // Sums the bytes from start to the end, seeded with 1; byte addition wraps modulo 256.
            // For the bytes 3, 10, 4, 1, 0 after the command, the result is 1+3+10+4+1+0 = 19.
            byte crc = 1;
            for (int i = start; i < req.Count; i++)
            {
                crc += req[i];
            }
            return crc;
        }
        /// <summary>
        /// Парсинг архива и получение данных с графика
        /// </summary>
        /// <param name="isDayArc">Суточный</param>
        /// <param name="arc">Полученные данные сообщения</param>
        /// <returns></returns>
        private bool parseArchive(bool isDayArc, List<string> arc, DateTime arcDt)
        {
            // A missing or empty reply gives false, which both callers turn into a
            // NoMessageException.
            if (arc == null || arc.Count <= 0)
            { 
                return false;
            }
            List<string> sqls = new List<string>();
            //Порядок следования параметров
            int[] codes;
            if (isDayArc)
            {
                // Each entry matches the token at the same position in a data row. 0 means the
                // token is not stored; any other value is the server id it is stored under. Daily
                // rows must split into 19 tokens and hourly rows into 17.
                codes = new int[] { 0, 0, 0, 0, 4761, 4762, 0, 4770, 4771, 4772, 4773, 0, 0, 0, 0, 4767, 4768, 0, 0 };
            }
            else
            {
                codes = new int[] { 0, 0, 4731, 4732, 0, 4740, 4741, 4742, 4743, 0, 0, 0, 0, 4737, 4738, 0, 0 };
            }
            //пропускаем заголовок
            int curIdx = 0;
            // The table body starts after the second line that begins with dashes. With fewer than
            // two such lines the index runs past the list, and the exception goes to the caller's
            // catch.
            for (; !(arc[curIdx].TrimStart().StartsWith("--------")); curIdx++) ;
            curIdx++;
            for (; !(arc[curIdx].TrimStart().StartsWith("--------")); curIdx++) ;
            curIdx++;
            for (int nr = curIdx; nr < arc.Count; nr++)
            {
                // A third dashed line closes the body.
                if (arc[nr].TrimStart().StartsWith("--------"))
                {
                    break;
                }
                // Spaces and slashes both split, so a date written with two slashes becomes three
                // tokens, each counted as its own position in the codes array.
                string[] vals = arc[nr].Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length != codes.Length)
                {
                    WWErrors.ToConsole(string.Format("Incorrect vars count={0} (expected {1}) {2}", vals.Length, codes.Length, arc[nr]));
                    // A row with the wrong token count ends parsing of the rest of the table, but
                    // rows already converted are still written.
                    break;  
                }
                DateTime dTime = DateTime.MinValue;
                // Daily rows take their date from the first eight characters. A row whose date
                // does not parse is skipped rather than treated as fatal.
                if (isDayArc && !DateTime.TryParseExact((arc[nr].Substring(0, 8)).TrimEnd(), dtFormat2, null, DateTimeStyles.None, out dTime))
                {
                    continue;
                }
                if (!isDayArc)
                {
                    // Hourly rows carry the hour in the first token; a first token of 13 gives
                    // 13:00 on arcDt's day. A non-numeric token throws.
                    dTime = arcDt.Date.AddHours(int.Parse(vals[0].Trim()));
                }
                // Rows before startDate, or at or after the current moment, are not stored.
                if (dTime < startDate || dTime >= DateTime.Now)
                {
                    continue;
                }
                for (int vNum = 0; vNum < codes.Length; vNum++)
                {
                    double rVal;
                    // getValue parses with the current culture, unlike LoadCurrent, and
                    // rVal.ToString() below formats with it too.
                    if (codes[vNum] > 0 && getValue(vals, vNum, out rVal))
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dTime.ToString(MainVar.cDTime) + "'," + codes[vNum].ToString() + "," + rVal.ToString()));
                    }
                }
            }
            // Returns true only when at least one value was built, so a table whose rows were all
            // filtered out counts as a failure.
            if (sqls.Count > 0)
            {
                queryResult = sqls.ToArray();
                ExecSqls();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Чтение журнала событий
        /// </summary>
        /// <returns></returns>
        private List<string> readEvents()
        {
            // Requests the event journal with GetInfrm4 and gathers lines the same way readArchive
            // does. It then hands them to saveReportInDB without an explicit date.
            ClearInputData();
            List<byte> req = new List<byte>();
            req.AddRange(Encoding.ASCII.GetBytes("GetInfrm4"));
            comPort.Write(WriteTimeout, 0, req.ToArray());
            Thread.Sleep(500);
            List<string> result = null;
            while (true)
            {
                string curStr = readData(true);
                if (curStr == null || curStr.Length <= 0)
                {
                    break;
                }
                if (result == null)
                {
                    result = new List<string>();
                }
                result.Add(curStr);
            }
            this.saveReportInDB(result, MainVar.RepType.Events, 1, DateTime.MinValue);
            return result;
        }
        public override void LoadLogEventData()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
                // Resumes after the newest event report stored for this feeder. When there is no
                // row the result is DBNull, whose ToString is empty, so the configured start date
                // is used.
                object rr = SQLQuery.SelectScalar(string.Format("select max(dt) from d_report where idfiders={0} and reptype={1}", idFider, (int)MainVar.RepType.Events), DBToolKit.sqlConn);
                DateTime startReadDate;
                if (rr == null || rr.ToString() == "")
                {
                    startReadDate = startDate.Date;
                }
                else
                {
                    // Starts at the day after the last stored report, so that day is not requested
                    // again.
                    startReadDate = ((DateTime)rr).Date.AddDays(1);
                }
                // Reading never starts earlier than startDate.
                if (startDate > startReadDate)
                {
                    startReadDate = startDate.Date;
                }
                // The depth limit is in days. When the start lies further back, it moves forward
                // to today minus deep: a start 40 days back with deep 30 begins 30 days back.
                int deep = GetDeep(3, idDevice, PortID); 
                DateTime endReadDate = DateTime.Today;
                if (endReadDate.AddDays(-deep) > startReadDate)
                {
                    endReadDate = DateTime.Today;
                    startReadDate = endReadDate.AddDays((double)(-deep));
                }
                TimeSpan diff = (DateTime.Today - startReadDate);
                // Counts down from the oldest day to today, so a start two days back gives i = 2,
                // 1, 0 and three requests. A start after today makes the count negative, and
                // nothing is read.
                for (int i = (int)diff.TotalDays; i >= 0; i--)
                {
                    bool isDayRead = false;
                    // Будем считать что 1 канал
                    if (readArchive(isDayRead, DateTime.Today.AddDays(-i), 1, true) == null)
                    {
                        // The first day with no reply stops the loop, so later days are not tried
                        // in this run.
                        break;
                    }
                }
            }
            catch (Exception er)
            {
                throw WWErrors.CatchException(er, true, true, Capt + ": " + Properties.CommonResource.logLoadLogEventDataError);
            }
        }
        //=================== ДОПОЛНИТЕЛЬНЫЕ ===============================
        /// <summary>
        /// Получение значения из массива по индексу и преобразорвание в double
        /// </summary>
        private bool getValue(string[] vals, int valIdx, out double val)
        {
            // An index past the end and non-numeric text both give false with val set to 0.
            // Parsing uses the current culture.
            if (vals.Length > valIdx && double.TryParse(vals[valIdx].Trim(), out val))
            {
                return true;
            }
            val = 0;
            return false;
        }
        /// <summary>
        /// Добавляет таблицу в d_report
        /// если таблицу не получится добавить в БД - вернет false
        /// </summary>
        private bool saveReportInDB(List<string> table, MainVar.RepType repType, byte channel, DateTime dt)
        {
            // Nothing is saved for a missing or empty reply, or for any channel above 1.
            if (table == null || table.Count <= 0 || channel > 1)
            {
                return false;
            }
            List<string> sql_inserts = new List<string>();

            DateTime tableDate;
            if (dt == DateTime.MinValue)
            {
                // Without an explicit date, the date is read from the report text. If none is
                // found, DateTime.MinValue comes back and nothing is saved.
                tableDate = this.getTableDate(table, repType);
            }
            else
            {
                tableDate = dt;
            }
            
            // Reports of the Unknown type are not saved either.
            if (tableDate > DateTime.MinValue && repType != MainVar.RepType.Unknown)
            {
                //Удаление ранее загруженного архива
                SQLQuery.ExecNonQuery(string.Format("delete from d_report where reptype={0} and dt={1} and idfiders={2};", (int)repType, MainVar.DateToDateTimeFormat(tableDate), idFider), DBToolKit.sqlConn);
                // All lines are joined without separators into one text value. Each line keeps the
                // line ending readData read with it.
                this.makeSql_InsertInReport(sql_inserts, tableDate, repType, string.Join("", table.ToArray()));
                queryResult = sql_inserts.ToArray();
                // A failing insert is swallowed and reported only as false.
                try { this.ExecSqls();  return true; }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Чтение даты таблицы
        /// </summary>
        private DateTime getTableDate(List<string> table, MainVar.RepType repType)
        {
            try
            {
                // Only the Features and Graphic report types are recognised. Any other type, a
                // missing marker or a short line ends in DateTime.MinValue, because the empty
                // catch also absorbs index errors.
                switch (repType)
                {
                    case MainVar.RepType.Features:
                        {
                            int nr = 0;
                            // The date comes from the first row after the second dashed line, the
                            // same row where parseArchive begins.
                            for (; !(table[nr].TrimStart().StartsWith("--------")); nr++) ;
                            nr++;
                            for (; !(table[nr].TrimStart().StartsWith("--------")); nr++) ;
                            nr++;
                            
                            DateTime dTime;
                            if (DateTime.TryParseExact((table[nr].Substring(0, 8)).TrimEnd(), dtFormat2, null, DateTimeStyles.None, out dTime)) 
                            {
                                return dTime;
                            }
                        }
                        break;
                    case MainVar.RepType.Graphic:
                        {
                            int nr = 0;
                            // Searches for the heading line of the hourly table; the date is the
                            // ten characters right after that heading, parsed as dd/MM/yyyy. If no
                            // line has the heading, the index runs past the end and the catch
                            // returns MinValue.
                            for (; !(table[nr].TrimStart().StartsWith("Среднечасовые значения параметров за ")); nr++) ;
                            const string mark = "Среднечасовые значения параметров за ";
                            int pos = table[nr].IndexOf(mark);
                            DateTime dTime;
                            if (pos >= 0 && DateTime.TryParseExact(table[nr].Substring(pos + mark.Length, 10).Trim(), "dd/MM/yyyy", null, DateTimeStyles.None, out dTime))
                            {
                                return dTime;
                            }
                        }
                        break;
                }
            }
            catch
            { }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Генерирует запрос добавления записи в d_report
        /// </summary>
        /// <param name="sqls"></param>
        /// <param name="valueDateTime"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        private void makeSql_InsertInReport(List<string> sqls, DateTime valueDateTime, MainVar.RepType type, string value)
        {
            // Apostrophes are removed from the report text so it cannot end the quoted literal
            // early. The other values are numbers or formatted dates.
            string sqlStr = String.Format("insert into d_report(idfiders, dt, reptype, repdata)values ({0},{1},{2},'{3}')",
                idFider, MainVar.DateToDateTimeFormat(valueDateTime), (int)type, value.Replace("'", ""));
            sqls.Add(sqlStr);
        }
        /// <summary>
        /// Общий метод чтения данных. 
        /// Jбрабатывает сообщение счётчика. Убирает 00 в начале строки, преобразует данные в строку.
        /// </summary>
        /// <returns>Полностью считанные данные. null возвращается в случае ошибки чтения или наличия признаков ошибки</returns>
        private string readData(bool withTranslate = false)
        {
            // Reads one byte at a time: the first with the full ReadTimeout, the rest with half of
            // it.
            List<byte> resBuf = new List<byte>();
            byte[] buf = new byte[1];
            try
            {
                comPort.Read(ReadTimeout, buf, 1);
                resBuf.Add(buf[0]);
                uint timeout = ReadTimeout / 2;
                // The loop also stops once more than 65536 bytes are collected, even without a
                // terminator.
                do
                {
                    comPort.Read(timeout, buf, 1);
                    resBuf.Add(buf[0]);
                    // A line feed (10) or a form feed (12) ends the reply. After a form feed, one
                    // more byte is read with a timeout of 1000 and kept.
                    if (buf[0] == 10 || buf[0] == 12)
                    {  
                        if (buf[0] == 12)
                        {
                            comPort.Read(1000, buf, 1);
                            resBuf.Add(buf[0]);
                        }
                        break;
                    }

                } while (resBuf.Count <= 65536);
            }
            catch { }
            // Read exceptions are swallowed and whatever arrived is decoded. If the first read
            // fails the buffer is empty and the result is an empty string, which the
            // line-collecting loops treat as the end.
            byte[] resArr = resBuf.ToArray();
            string resStr;

            if (withTranslate)
            {
                try
                {
                    // Control sequences are stripped before decoding with code page 866. If that
                    // code page cannot be obtained, the unstripped bytes are decoded as UTF-8
                    // instead.
                    resStr = Encoding.GetEncoding(866).GetString(clearNoprintData(resArr)); //преобразование кирилицы (без этого русских букв не будет)
                }
                catch
                {
                    resStr = Encoding.UTF8.GetString(resArr);
                }
            }
            else
            {
                // The untranslated path keeps every byte, terminators included, and decodes it as
                // ASCII.
                resStr = Encoding.ASCII.GetString(resArr); 
            }

            if (useDump)
            {
                WWErrors.ToConsole("R<- " + resStr.TrimEnd('\r','\n'));
            }
            //Возвращает null если считывание данных с прибора не удалось
            if ((resArr.Length == 2 && resArr[0] == 12 && resArr[1] == 4)
               || (resArr.Length == 8 && resArr[0] == 27 && resArr[7] == 27))
            {
                // Two exact replies count as failure: the two bytes 12, 4, or eight bytes that
                // begin and end with ESC (27). Any other reply is returned as text, even one that
                // contains those bytes.
                return null;
            }

            return resStr;  
        }
        /// <summary>
        /// Заглушка чтения серийного номера. В счётчике нет метода получения серийного номера
        /// </summary>
        private int getSerial()
        {
            return -1;
        }
        /// <summary>
        /// Метод удаления управляющих символов
        /// </summary>
        private byte[] clearNoprintData(byte[] a)
        {
            // Copies the bytes except control sequences. ESC followed by 0x21 drops three bytes
            // (the ESC and the two after it), and ESC followed by 0x78 drops seven. The pairs 12,
            // 4 and 120, 0 are removed the same way, with the index advanced by three.
            List<byte> res = new List<byte>();
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == 0x1B && a.Length > (i+1))
                {
                    if (a[i + 1] == 0x21)
                    {
                        i += 2;
                        continue;
                    }
                    if (a[i + 1] == 0x78)
                    {
                        i += 6;
                        continue;
                    }
                }
                if (a[i] == 12 && a.Length > (i + 1) && a[i + 1] == 4)
                {
                    i += 2;
                    continue;
                }
                if (a[i] == 120 && a.Length > (i + 1) && a[i + 1] == 0)
                {
                    i += 2;
                    continue;
                }
                // Any remaining ESC, form feed or NUL byte is dropped on its own. Everything else
                // is kept, line feeds included.
                if (a[i] == 0x1B || a[i] == 12 || a[i] == 0x00)
                {
                    continue;
                }
                res.Add(a[i]);
            }
            return res.ToArray();
        }
        #endregion
    }

    /// <summary>
    /// Heat-meter variant built on HeatSvtu's binary reads. It supplies its own code tables, clock
    /// read and hourly-profile read.
    /// </summary>
    public class Svtu10M5MX : HeatSvtu
    {
        public Svtu10M5MX(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
        }
        //=================== ВНУТРЕННЯЯ ЧАСТЬ ===============================
        /// <summary>
        /// Получение id параметра для архива
        /// </summary>
        protected int ConvertArcCode(ushort code)
        {

            // Translates archive variable ids from the device into server parameter ids. -1 marks
            // ids that LoadProfileData skips; id 1, the record timestamp, is not listed.
            switch (code)
            {
                case 2:
                    return 4740;    // время работы по T1
                case 3:
                    return 4741;    // время работы по T2
                case 4:
                    return 428;    // время работы прибора
                case 5:
                    return 429;     // время работы тепловычислителя                                
                case 58:
                    return 430;     // время работы ИП2                             

                case 6:
                    return 4731;    // масса 1-го трубопровода
                case 7:
                    return 4732;
                case 8:
                    return 433; //T1                                   
                case 9:
                    return 434; //T2                                   
                case 10:
                    return 435; //TW
                case 11:
                    return 436; //TP1     
                case 12:
                    return 437; //TW2     
                case 13:
                    return 438; //P1      
                case 14:
                    return 439; //P2      
                case 15:
                    return 440; //P3      
                case 16:
                    return 441; //P4      
                case 17:
                    return 442; // время работы ИТ
                case 18:
                    return 4745; // тепловая энергия
                case 19:
                    return 444; //Q1      
                case 20:
                    return 445; //Q2      
                case 21:
                    return 446; //Q3

                case 22:
                    return 463; // тепло подпиточной воды			
                case 23:
                    return 464; // тепло на ГВС			
                case 24:
                    return 465; // тепло обратного
                case 25:
                    return 466; // тепло расчетное за сутки			
                case 26:
                    return 467; // тепло за прошлые сутки			
                case 27:
                    return 468; // тепло расчетное по Г722			

                case 44:
                    return 4737; // несоотв. темпер. Т1-Т2
                case 45:
                    return 4738; // несоотв. темпер. Т1712
                                
                case 46:
                    return 449; // Время работы SSM1                                
                case 47:
                    return 450; // Время работы SSM2
                case 48:
                    return 453; // Время работы SSM1                                
                case 49:
                    return 454; // Время работы SSM2
                case 50:
                    return 455; // Скорость v1                                
                case 51:
                    return 456; // Скорость v2
                case 52:
                    return 457; // Скорость vw                                
                case 53:
                    return 458; // Скорость P1
                case 54:
                    return 459; // Скорость P2                                
                case 55:
                    return 460; // Скорость P3
                case 56:
                    return 451; // Скорость f1                                
                case 57:
                    return 452; // Скорость f2

                case 100:
                    return 469; // время работы по Q1                               
                case 101:
                    return 470; // время работы по Q2                               
                case 102:
                    return 471; // время работы по Q3                               
                case 103:
                    return 472; // время работы по P1                               
                case 104:
                    return 473; // время работы по P2                               
                case 105:
                    return 474; // время работы по P3                               
                case 106:
                    return 475; // время работы по T1                               
                case 107:
                    return 476; // время работы по T2                               
                case 108:
                    return 477; // время работы по TW                               
                case 109:
                    return 478; //Масса M1					
                case 110:
                    return 479; //Масса M2					
                case 111:
                    return 480; //Объем V1											
                case 112:
                    return 481; //Объем V2											
                case 113:
                    return 482; //Разность масс М1-М2										
                case 114:
                    return 483; //Разность объёмов V1-V2										
                case 115:
                    return 484; // время Работы Прибора/ теплосчетчика                                  
            }
            return -1;
        }
        /// <summary>
        /// Получение кода из нашей БД по коду считывания мгновенных значений параметров на приборе
        /// </summary>
        protected override int ConvertCurCode(ushort code)
        {
            // Overrides the base mapping for current-value codes. Unlisted codes give -1.
            switch (code)
            {
                case 2:
                    return 4701;    // температура T1 в кранах                                 
                case 3:
                    return 4702;    // температура T2 в кранах
                case 4:
                    return 4103;    // время работы                                
                case 5:
                    return 4104;    // количество включений  прибора
                case 6:
                    return 4105;    // количество включений  тепловычислителя                                
                case 7:
                    return 4106;    // количество включений ИП1                               
                case 8:
                    return 4107;    // количество включений ИП2                                
                case 9:
                    return 4108;    // маска включений первичных преобразователей 
                case 15:
                    return 4707;    // T1                                 
                case 16:
                    return 4708;    // T2
                case 17:
                    return 4111;    // TW
                case 18:
                    return 4112;    // TP1                                 
                case 25:
                    return 4113;    // скорость v1
                case 26:
                    return 4114;    // масса m1
                case 27:
                    return 4710;    // v1						
                case 28:
                    return 4704;    // m1 					
                case 29:
                    return 4117;    // скорость v2                                
                case 30:
                    return 4118;    // масса m2
                case 31:
                    return 4711;    // v2 						
                case 32:
                    return 4705;    // m2 						
                case 33:
                    return 4121;    // Объем прямой воды			
                case 34:
                    return 4122;    // Объем подпиточной воды
                case 35:
                    return 4123;    // Объем гвс                                
                case 36:
                    return 4124;    // Объем утечки           
                case 37:
                    return 4125;    // Объем обратной воды
                case 38:
                    return 4126;    // Масса прямой воды                                
                case 39:
                    return 4127;    // Масса подпиточной воды 
                case 40:
                    return 4128;    // Масса гвс                                
                case 41:
                    return 4129;    // Масса утечки                                                              
                case 42:
                    return 4130;    //  Масса обратной воды                                  
                case 43:
                    return 4131;    // Квартирный учет Q 
                case 44:
                    return 4132;    // M1-M2                            	               
                case 50:
                    return 4715;	// Тепловая энергия
                case 51:
                    return 4134;    // Тепло P1                                           
                case 52:
                    return 4135;    // Тепло P2                               
                case 53:
                    return 4136;    // Тепло P3                               
                case 55:
                    return 4137;    // Мощность                               
                case 56:
                    return 4138;    // Объемный расход
                case 57:
                    return 4139;    // Масс. расход                                 
                case 58:
                    return 4140;    // квартирный учет q							
                case 60:
                    return 4141;    // Объемный расход по V1
                case 61:
                    return 4142;    // Объемный расход по V2
                case 62:
                    return 4143;    // Масса расход по М1                           
                case 63:
                    return 4144;    // Масса расход по М2
                case 80:
                    return 4145;    // Время нормированного потребления энергии
                case 81:
                    return 4146;    // Время отсутствия расхода теплоносителя                                          
                case 82:
                    return 4147;    // Макс аварий поступ. за 180 ч
            }
            return -1;
        }
        //=================== ОБЩИЕ ===============================
        /// <summary>
        /// Чтение текущей даты/времени
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                // Reads the current-values block selected by 19 through the base class, then takes
                // entry 91 from HTCurent. A missing entry comes back as null and, like any
                // non-DateTime value, raises the error below.
                ReadCurrentVal(19);
                object dtObj = this.HTCurent[(ushort)91];
                if (dtObj is DateTime)
                {
                    return (DateTime)dtObj;
                }
                throw new Exception();
            }
            catch (Exception er)
            {
                throw WWErrors.CatchException(er, true, true, Capt + ": Ошибка при считывании даты/времени счетчика");
            }
        }

        public override void LoadProfileData()
        {
            try
            {
                //последний считанный получас
                DateTime lastRead = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
                WWErrors.ToConsole("Чтение часового графика" , this);
                WWErrors.ToConsole("Дата последних данных " + lastRead.ToString(MainVar.cDTime), this);
                // Stepping back one hour makes the first data request ask for the hour of the last
                // stored point, so that point is fetched again.
                lastRead = lastRead.AddHours(-1);
                byte varCount = 0;
                int curVarNum = 0;
                ushort curVarId = 0;
                GraphTyepRec[] gVars = null;
                // The first loop reads the archive layout page by page with command 31, passing
                // the next variable id as two bytes, low byte first. An empty reply, or one of 8
                // bytes or fewer, ends it.
                while (true)
                {
                    //Читаем узнаем длину графика
                    byte[] resp = ReadData(31, new byte[] { 1, (byte)(curVarId & 0x00FF), (byte)(curVarId >> 8) }, true);
                    if (resp == null || resp.Length <= 8)
                    {
                        break;
                    }
                    // Byte 3 holds the number of variables per record and sizes gVars on the first
                    // page. Descriptors follow in 4-byte groups from index 4: length, a two-byte
                    // id, then type.
                    varCount = resp[3];
                    if (gVars == null)
                    {
                        gVars = new GraphTyepRec[varCount];
                    }
                    //первый и последний параметры архива id=1 - это дата/время
                    //собираем данные по профилю
                    for (int i = 4; i < resp.Length; i += 4)
                    {
                        // BitConverter reads the id in the host's byte order.
                        ushort curId = BitConverter.ToUInt16(resp, i + 1);
                        // An id is recorded only when it differs from the last one recorded, so
                        // repeated ids across pages are not added twice. More new ids than
                        // varCount would go past the end of gVars.
                        if (curId != (curVarNum > 0 ? gVars[curVarNum - 1].id : 0))
                        {
                            //такого параметра еще не было
                            gVars[curVarNum].id = curId;
                            gVars[curVarNum].len = resp[i];
                            gVars[curVarNum].type = resp[i + 3];
                            curVarNum++;
                        }
                        curVarId = curId;
                    }
                    // The next page is requested from the id after the last one seen.
                    curVarId++;
                }
                // No layout page arrived at all, so records cannot be decoded.
                if (gVars == null)
                {
                    throw new Exception("Ошибка чтения заголовка архива");
                }
                if (useDump)
                {
                    WWErrors.ToConsole("Количество переменных в архиве " + varCount.ToString() + "(" + gVars.Length + ")", this);
                }
                
                //Получаем данные по профилю
                System.Collections.Hashtable ht = new System.Collections.Hashtable();
                while (true)
                {
                    // Stops once the next hour lies in the future. Otherwise it asks with command
                    // 32 for data starting one hour after lastRead, with the date packed by
                    // DateToDateArr.
                    if (lastRead.AddHours(1) > DateTime.Now)
                    {
                        break;
                    }

                    byte[] dt = DateToDateArr(lastRead.AddHours(1));
                    byte[] resp = ReadData(32, new byte[] { 1, dt[0], dt[1], dt[2], dt[3] }, true);
                    //2.9 запись в графике 120 мин
                    if (resp == null)
                    {
                        break;
                    }
                    DateTime prevRead = lastRead;
                    // The reply is consumed as back-to-back records of varCount fields, each
                    // field's length taken from the layout.
                    for (int i = 0; i < resp.Length; )
                    {
                        Hashtable col = new Hashtable();
                        for (int j = 0; j < varCount; j++)
                        {
                            // GetValue decodes each field by its layout type. Fields are keyed by
                            // variable id, so id 1 yields the record time.
                            col.Add(gVars[j].id, GetValue(gVars[j].type, resp, i, gVars[j].len));
                            i += gVars[j].len;
                        }
                        //Если в графике ничего не считалось, то надо взять другие даты
                        //Проверка для предотвращения зацикливания, если вдруг опрос спнулит со следующей или той же датой)
                        object ctd = col[(ushort)1];
                        // Records whose id-1 field did not decode to a DateTime are dropped.
                        if (ctd is DateTime)
                        {
                            DateTime curPortion = (DateTime)ctd;
                            // A record whose timestamp equals the last one read is not added
                            // again. lastRead moves to the record time, so each request asks for
                            // the hour after the newest record. If no record has a DateTime in id
                            // 1, lastRead stays the same and reading stops.
                            if (curPortion != lastRead)
                            {
                                ht.Add(curPortion, col);
                            }
                            lastRead = curPortion;
                            if (useDump)
                            {
                                WWErrors.ToConsole("Прочитан интервал - " + lastRead.ToString(MainVar.cDTime), this);
                            }
                        }
                    }
                    // If no record is newer than the previous position, reading ends instead of
                    // repeating the same request.
                    if (lastRead <= prevRead)
                    {
                        break;
                    }
                }
                // Sized for varCount entries per record. The first pass fills one entry per record
                // from id 18; the second fills one per mapped id other than 1.
                queryResult = new string[ht.Count * varCount];
                int resCnt = 0;
                foreach (DateTime dt in ht.Keys)
                {
                    // The first pass writes id 18 per hour with an hour index of hour+1, so a
                    // record at 13:00 gets 14. It stops at the first record without id 18, taken
                    // in Hashtable order, which is unspecified.
                    if (!((Hashtable)ht[dt]).ContainsKey((ushort)18))
                    {
                        break;
                    }
                    int idp = dt.Hour + 1;
                    // Parses the decoded value's text. A non-numeric value throws and ends the
                    // whole read through the catch.
                    double val = double.Parse(((Hashtable)ht[dt])[(ushort)18].ToString());
                    // F5 gives five decimals, using the current culture's decimal separator.
                    queryResult[resCnt++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + val.ToString("F5") +
                                                    ", 1, 1, 1, 29, 0, 255, 100, " + idp.ToString());
                }
                foreach (DateTime dt in ht.Keys)
                {
                    foreach (ushort cId in ((Hashtable)ht[dt]).Keys)
                    {
                        // The timestamp field is not stored as a value.
                        if (cId == 1)
                        {
                            continue;
                        }
                        int iid = this.ConvertArcCode(cId);
                        if (iid == -1)
                        {
                            continue;
                        }
                        double dVl = double.Parse(((Hashtable)ht[dt])[cId].ToString());
                        // Raw integers are scaled by id range: ids 6–17 are divided by 100, 44–47
                        // by 1000 and 48–55 by 10. A raw 12345 for id 8 is stored as 123.45.
                        if (cId >= 6 && cId <= 17) dVl /= 100;
                        if (cId >= 44 && cId <= 47) dVl /= 1000;
                        if (cId >= 48 && cId <= 55) dVl /= 10;
                        queryResult[resCnt++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + dVl.ToString("F5") + ", 1, 1, " +
                                                        iid.ToString() + ", 7, 0, 255, 100, 0");
                    }
                }
                // Writes the whole batch; GetGrOK is set only if at least one statement was
                // produced.
                this.ExecSqls();
                if (resCnt > 0)
                {
                    this.GetGrOK = true;
                }
            }
            catch (Exception er)
            {
                throw WWErrors.CatchException(er, true, true, Capt + ": Ошибка при считывании графика");
            }
        }
    }
}
