/*
 * Reads meter data through a service that exchanges single JSON objects over the device port, and
 * stores it through SQL calls built by MainVar. HandShake reads the service greeting, sends the
 * handshake command and then fills Channels from the database with the meters linked to this
 * device. The archive, profile and event loaders each find the oldest last-stored time across
 * Channels and request rows from that time. They page through the reply until both paging ids come
 * back as "0", and flush one SQL batch per page. Rows are matched to channels by meter serial, so
 * the loaders depend on HandShake having filled Channels first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace ARM
{
    /// <summary>
    /// Device driver whose every request goes through SendCommand and every reply through ReadData,
    /// so each exchange is strictly one request followed by one response.
    /// </summary>
    public class EmbeeUniversal : MeterDevice
    {
        public EmbeeUniversal(IDataReader myRead, Connect con) : base(myRead, con)
        {
        }

        #region доп типы

        /// <summary>
        /// One meter linked to this device, built from one row of the query in loadChannels.
        /// </summary>
        struct Channel
        {
            public int idSlaveFider, idSlaveMeter;
            /// <summary>
            /// Key used to match reply rows to this channel; a default Channel has 0 here, which
            /// the loaders treat as "no such meter".
            /// </summary>
            public long serial;
            /// <summary>
            /// Interval in minutes from sp_grcom; profile rows whose intrvl differs are skipped,
            /// and the value also divides the time of day into point numbers.
            /// </summary>
            public int period;
        }

        #endregion

        #region константы

        /// <summary>
        /// Layout of every timestamp sent to and read from the service, 19 characters long, which
        /// GetTime relies on when cutting the time out of text.
        /// </summary>
        const string dtFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// One serializer shared by all reads and writes of this instance.
        /// </summary>
        readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        #endregion

        #region переменные

        /// <summary>
        /// Filled only by loadChannels; holds boxed Channel values, so readers cast with
        /// Cast&lt;Channel&gt;().
        /// </summary>
        private ArrayList Channels;

        #endregion

        #region служебные процедуры

        /// <summary>
        /// Rebuilds Channels from the database; failures, including finding no meters, are only
        /// logged, so callers must check Channels.Count instead of catching.
        /// </summary>
        private void loadChannels()
        {
            // Assigned before the try so that on any failure Channels is an empty list and not the
            // previous or a null list.
            Channels = new ArrayList();
            try
            {
                // Takes only meters with no dt_end, joined to their group to get the profile
                // interval, and linked to this device through idMaster.
                string sql = "select l.*, m.serial, m.idSchet, gr.value as periodgr from t_FiderLink l, t_schet m, sp_grcom gr " +
                        " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider.ToString();
                //если есть фиктивные, ищем ч/з t_schet
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    // Narrows the list to the slaves whose meter id appears in SubDevicesString.
                    sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                }
                sql += " order by channel";
                if (useDump) WWErrors.ToConsole("Формирование списка счетчиков", this);
                IDataReader read = null;
                // The result of OpenConnection is stored back into the shared DBToolKit.sqlConn
                // before the query uses it.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    read = SQLQuery.Select(sql, DBToolKit.sqlConn, true);
                    while (read.Read())
                    {
                        Channel channel = new Channel
                        {
                            idSlaveFider = Int32.Parse(read["idSlave"].ToString()),
                            idSlaveMeter = Int32.Parse(read["idSchet"].ToString()),
                            serial = Int64.Parse(read["serial"].ToString()),
                            period = Int32.Parse(read["periodgr"].ToString())
                        };
                        Channels.Add(channel);
                    }
                    read.Close();
                }
                finally
                {
                    // Closes the reader when parsing a row throws before the Close in the loop's
                    // end is reached.
                    if (read != null && !read.IsClosed) read.Close();
                }
                if (useDump) WWErrors.ToConsole("Выбрано счетчиков " + Channels.Count.ToString(), this);
                // Thrown only to reach the catch below, which logs it; the empty list is what
                // HandShake then sees.
                if (Channels.Count == 0) throw new Exception("Не найдены счетчики для опроса");
            }
            catch (Exception e)
            {
                WWErrors.ToConsole("Ошибка формирования списка счетчиков!", e);
            }
        }

        //пытается прочитать команду
        private Dictionary<string, object> ReadData(uint tim)
        {
            var sb = "";
            byte[] readBytes = new byte[1];
            try
            {
                //ждем {
                comPort.Read(tim, readBytes, 1);
                // Discards bytes until an opening brace; the first byte waits the full tim, each
                // later byte tim/10, e.g. tim 5000 gives 500 per byte.
                while (readBytes[0] != '{')
                    comPort.Read(tim / 10, readBytes, 1);
                sb += ((char)readBytes[0]).ToString();
                //до конца
                do
                {
                    // Appends one byte at a time until the first '}', so the message is taken to
                    // end at the first closing brace it contains.
                    comPort.Read(tim / 10, readBytes, 1);
                    sb += ((char)readBytes[0]).ToString();
                } while (readBytes[0] != '}');

                if (useDump) WWErrors.ToConsole("R<- " + sb);
                // Numbers in the reply come back from JavaScriptSerializer as int or other numeric
                // types, which is what the cast on cmd below expects.
                var read = serializer.Deserialize<Dictionary<string, object>>(sb);

                //проверяем на таймаут,если есть - читаем впустую
                if (read.ContainsKey("cmd"))
                    if ((int)read["cmd"] == 0x0A)
                        return ReadData(tim);
                return read;
            }
            catch (Exception e)
            {
                string s = Capt + Properties.CommonResource.cReadError;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }

        //отсылает JSON
        private void SendCommand(Dictionary<string, object> outDict)
        {
            try
            {
                // outDict must not already hold "Md5", since Dictionary.Add throws on a duplicate
                // key; so a dictionary can be sent only once.
                outDict.Add("Md5", "0");
                var str = serializer.Serialize(outDict);
                // The hash is computed over this exact text, with a space before the Md5 key and
                // Md5 set to "0"; the receiving side has to rebuild the same text to check it.
                str = str.Replace("\"Md5\"", " \"Md5\"");

                MD5 md5 = MD5.Create();
                // MD5 gives 16 bytes, which Base64 turns into 24 characters ending in "==",
                // trimmed to 22 on the next line.
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                str = Convert.ToBase64String(hash);
                str = str.TrimEnd('='); //на стороне приемника не обрезает

                outDict["Md5"] = str;
                // Serialized again with the real hash, and the same space inserted so the frame
                // matches the hashed layout apart from the hash value.
                str = serializer.Serialize(outDict);
                str = str.Replace("\"Md5\"", " \"Md5\"");

                // The frame is written in the device code page, while the hash above was taken
                // over UTF-8 bytes.
                comPort.Write(false, WriteTimeout, 0, Encoding.GetEncoding(Device.CodePage).GetBytes(str));
                if (useDump) WWErrors.ToConsole("S-> " + str);
            }
            catch (Exception e)
            {
                string s = Capt + ": Ошибка записи";
                throw WWErrors.CatchException(e, true, true, s);
            }
        }
        
        #endregion

        #region переопределенные процедуры

        public override void HandShake(int repeat)
        {
            // Stays false unless the reply holds "a" and at least one channel is then loaded.
            handshake = false;
            try
            {
                //вытаскиваем имя и версию сервиса для лога
                var read = ReadData(handHTimeOut);
                if (read.ContainsKey("name"))
                    WWErrors.ToConsole("Название сервиса: " + read["name"], this);
                if (read.ContainsKey("version"))
                    WWErrors.ToConsole("Версия протокола: " + read["version"], this);

                //шлем запрос на рукопоставание
                var dick = new Dictionary<string, object>
                {
                    { "cmd", 2 },
                    { "hsh", "" },
                    { "plg", true },
                    { "version", 1 }
                };
                SendCommand(dick);
                // An "e" key throws below; the outer catch only logs it, so the method returns
                // with handshake false instead of throwing.
                read = ReadData(ReadTimeout);
                if (read != null)
                {
                    //успешно
                    if (read.ContainsKey("a"))
                        handshake = true;
                    //код ошибки
                    if (read.ContainsKey("e"))
                        throw new Exception(Properties.CommonResource.cErrorCode + read["e"]);
                }

                //пробуем загрузить настройки - они нам понадобятся для определения счетчиков
                loadChannels();

                //если не нашли подключенных счетчиков, то и связи нет
                if (Channels.Count == 0)
                    handshake = false;
            }
            catch (Exception e)
            {
                // Exceptions end here, so HandShake never throws; a failed ReadData before
                // loadChannels leaves Channels as it was.
                WWErrors.ToConsole(Capt + Properties.CommonResource.cConnectionError, e);
            }
        }

        public override DateTime GetTime()
        {
            //шлем запрос на время
            var dick = new Dictionary<string, object>
            {
                { "cmd", 25 }
            };
            SendCommand(dick);
            var read = ReadData(ReadTimeout);
            if (read == null || !read.ContainsKey("timedatectl"))
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            var timeraw = read["timedatectl"].ToString();
            // Skips the 11-character "Local time:" label plus 5 more characters and parses the
            // next 19, the length of dtFormat.
            return DateTime.ParseExact(timeraw.Substring(timeraw.IndexOf("Local time:") + 16, 19), dtFormat, null);
        }

        /// <summary>
        /// Left empty, so a clock correction call does nothing on this device.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            //нет такой функции
        }

        public override void LoadArchiveData()
        {
            try
            {
                String[] energys = { "A+", "A-", "R+", "R-" }; //энергии
                String[] tariffs = { "0", "1", "2", "3" }; //тарифы

                //выбираем последний тек_обор по всем каналам
                DateTime LastTime = DateTime.Now;
                // Starts from DateTime.Now and keeps the earliest stored time, so one lagging
                // meter makes the request cover all meters from that point.
                foreach (Channel channel in Channels)
                {
                    DateTime dtt = MeterDevice.GetLastDataBillingV2(channel.idSlaveMeter);
                    LastTime = (dtt < LastTime) ? dtt : LastTime;
                }
                // With no channels LastTime stays at DateTime.Now, which is never before
                // DateTime.Today, so nothing is requested.
                if (LastTime >= DateTime.Today)
                    return; //нет новых срезов
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDate + LastTime.ToString(), this);

                //делаем запрос начиная с последнего тек_обор.
                var lastRwId = "0"; //для пейджинга по строкам таблицы
                var lastTbRwId = "0"; //для пейджинга по таблицам
                do
                {
                    // Request 32 with code 0xA0 for four energies by four tariffs, from the
                    // earliest stored time up to today's midnight, both sent in UTC.
                    var dick = new Dictionary<string, object>
                    {
                        { "cmd", 32 },
                        { "cmprss", false },
                        { "FromDT", LastTime.ToUniversalTime().ToString(dtFormat) },
                        { "ToDT", DateTime.Today.ToUniversalTime().ToString(dtFormat) },
                        { "code", 0xA0 },
                        { "enrg", energys },
                        { "tarif", tariffs },
                        { "gcl", true },
                        { "lRwId", lastRwId },
                        { "lTbRwId", lastTbRwId },
                        { "max_len", 0 }
                    };
                    SendCommand(dick);
                    var read = ReadData(ReadTimeout);
                    if (read == null || !read.ContainsKey("a"))
                        throw new Exception();
                    // Ids sent back in the next request; the do-while repeats until both come back
                    // as "0".
                    lastRwId = (string)read["lRwId"];
                    lastTbRwId = (string)read["lTbRwId"];
                    ArrayList a = (ArrayList)read["a"];
                    ArrayList c = (ArrayList)read["c"];
                    ArrayList d = (ArrayList)read["d"];
                    ArrayList di = (ArrayList)read["di"];

                    // pos is the row index within a, kept in step with di, and sqlpos is the next
                    // free slot in queryResult.
                    int pos = 0, sqlpos = 0;
                    // A new buffer for every page, since each page is flushed by ExecSqls before
                    // the next request.
                    queryResult = new string[a.Count * (16)]; //максимум 16 показателей
                    foreach (ArrayList line in a)
                    {
                        long sn = Int64.Parse((string)line[c.IndexOf("meter_sn")]);
                        // Channel is a struct, so a miss returns a default value with serial 0
                        // instead of null.
                        Channel chan = Channels.Cast<Channel>().FirstOrDefault(cc => cc.serial == sn);
                        //если нет счетчика с таким serial
                        if (chan.serial == 0)
                        {
                            // pos still advances on skipped rows so that later rows keep finding
                            // their timestamps in di.
                            pos++;
                            continue;
                        }

                        //индекс времени в массиве
                        var pointraw = di.Cast<string>().LastOrDefault(i => Int32.Parse(i) <= pos);
                        // di holds row indices as strings; the last entry not above pos selects
                        // the timestamp in d, e.g. di ["0","3"] and pos 4 pick "3", index 1, so
                        // d[1].
                        var point = di.IndexOf(pointraw);
                        DateTime dt = DateTime.ParseExact((string)d[point], dtFormat, null);
                        dt = dt.AddSeconds(1); //время надо увеличить на секунду
                        // Each row yields up to 16 values: energy codes 1..4 (A+, A-, R+, R-)
                        // times tariffs 0..3. The buffer is sized a.Count * 16 for plain cells
                        // only; split cells add one entry per part and grow the buffer.
                        for (int i = 1; i <= 4; i++)
                            for (int t = 0; t <= 3; t++)
                            {
                                // Looks the cell up by column name, e.g. t=2 and i=3 give column
                                // "T2_R+".
                                string val = (string)line[c.IndexOf("T" + tariffs[t] + "_" + energys[i - 1])];
                                if (!val.Contains(";"))
                                {
                                    // Empty, "-", "!" and "?" cells produce no row, so sqlpos can
                                    // stay below the buffer size.
                                    if ((val != "") && (val != "-") && (val != "!") && (val != "?"))
                                    {
                                        double Val = Double.Parse(val);
                                        queryResult[sqlpos++] = MainVar.MakeExecSQL("AddToData",
                                            chan.idSlaveFider + ", '" + dt.ToString(MainVar.cDTime) +
                                            "', " + Val.ToString() + ", 1, 1, " + i.ToString() + ", 8, " + tariffs[t] + ", 255, 100, 0");
                                    }
                                }
                                else
                                {
                                    // A cell holding ';' carries several values, each possibly
                                    // wrapped in brackets and each stored as its own row.
                                    var parts = val.Split(';');
                                    // Grows the buffer with room for the parts plus another
                                    // a.Count*16, e.g. a.Count 2, sqlpos 31 and 3 parts give 34 >
                                    // 32, so new length 66.
                                    if (sqlpos + parts.Length > queryResult.Length)
                                    {
                                        var buf = queryResult;
                                        Array.Resize(ref buf, sqlpos + parts.Length + a.Count * 16);
                                        queryResult = buf;
                                    }
                                    // Counts only parts that are stored, since skipped parts
                                    // continue before the increment.
                                    int partIndex = 0;
                                    foreach (var p in parts)
                                    {
                                        val = p.TrimStart('[').TrimEnd(']');
                                        if ((val == "") || (val == "-") || (val == "!") || (val == "?"))
                                            continue;
                                        double Val = Double.Parse(val);
                                        // Parts of R+ (i = 3) get codes -1, -2, -3 and so on;
                                        // parts of any other energy get -3, -4 and so on, in place
                                        // of the energy number i.
                                        int energyCode = (i == 3 ? -1 : -3) - partIndex;
                                        partIndex++;
                                        queryResult[sqlpos++] = MainVar.MakeExecSQL("AddToData",
                                            chan.idSlaveFider + ", '" + dt.ToString(MainVar.cDTime) +
                                            "', " + Val.ToString() + ", 1, 1, " + energyCode.ToString() + ", 8, " + tariffs[t] + ", 255, 100, 0");
                                    }
                                }
                            }

                        pos++;
                    }
                    // Runs the statements collected for this page before the next page is
                    // requested.
                    ExecSqls();

                    // Set when any page wrote at least one row; nothing here resets it to false.
                    if (sqlpos > 0) GetAuOK = true;
                } while (lastRwId != "0" || lastTbRwId != "0");
            }
            catch (Exception e)
            {
                String s = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }

        public override void LoadProfileData()
        {
            try
            {
                String[] energys = { "A+", "A-", "R+", "R-" }; //энергии

                //выбираем последний тек_знач по всем каналам
                DateTime LastTime = DateTime.Now;
                // Same earliest-time search as the archive load, using the last stored profile
                // point; with no channels the while loop below never runs.
                foreach (Channel channel in Channels)
                {
                    DateTime dtt = MeterDevice.GetLastPointProfilV2(channel.idSlaveMeter);
                    LastTime = (dtt < LastTime) ? dtt : LastTime;
                }
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataFromDate + LastTime.ToString(), this);

                //делаем запрос начиная с последнего тек_знач.
                while (LastTime < DateTime.Now)
                {
                    // Paging ids start at "0" again for each day requested.
                    var lastRwId = "0"; //для пейджинга по строкам таблицы
                    var lastTbRwId = "0"; //для пейджинга по таблицам
                    do
                    {
                        // Request 32 with code 120, from LastTime up to the next local midnight,
                        // sent in UTC, so one request covers at most one day.
                        var dick = new Dictionary<string, object>
                        {
                            { "cmd", 32 },
                            { "cmprss", false },
                            { "FromDT", LastTime.ToUniversalTime().ToString(dtFormat) },
                            { "ToDT", LastTime.Date.AddDays(1).ToUniversalTime().ToString(dtFormat) },
                            { "code", 120 },
                            { "enrg", energys },
                            { "gcl", true },
                            { "lRwId", lastRwId },
                            { "lTbRwId", lastTbRwId },
                            { "max_len", 0 }
                        };
                        SendCommand(dick);
                        var read = ReadData(ReadTimeout);
                        if (read == null || !read.ContainsKey("a"))
                            throw new Exception();
                        lastRwId = (string)read["lRwId"];
                        lastTbRwId = (string)read["lTbRwId"];
                        ArrayList a = (ArrayList)read["a"];
                        ArrayList c = (ArrayList)read["c"];
                        ArrayList d = (ArrayList)read["d"];
                        ArrayList di = (ArrayList)read["di"];

                        int pos = 0, sqlpos = 0;
                        // Four slots per row are enough, since each energy adds at most one row
                        // even for split cells, which are summed.
                        queryResult = new string[a.Count * (4)]; //максимум 4 показателя
                        foreach (ArrayList line in a)
                        {
                            long sn = Int64.Parse((string)line[c.IndexOf("meter_sn")]);
                            Channel chan = Channels.Cast<Channel>().FirstOrDefault(cc => cc.serial == sn);
                            //если нет счетчика с таким serial
                            if (chan.serial == 0)
                            {
                                pos++;
                                continue;
                            }

                            //интервал должен соответствовать настройкам
                            var intervalraw = Int32.Parse((string)line[c.IndexOf("intrvl")]);
                            // Only rows with the interval set for that meter are stored, because
                            // the interval also sets the point numbers below.
                            if (intervalraw != chan.period)
                            {
                                if (pos == 0) //выводим только 1 раз
                                    WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, intervalraw, chan.period), this);
                                // pos has to advance for skipped rows too, as in the serial-mismatch
                                // path. The warning fires only while pos is still 0.
                                pos++;
                                continue;
                            }

                            //индекс времени в массиве
                            var pointraw = di.Cast<string>().LastOrDefault(i => Int32.Parse(i) <= pos);
                            var point = di.IndexOf(pointraw);
                            // The timestamp from d is read as UTC and turned into local time
                            // further down.
                            DateTime dt = DateTime.ParseExact((string)d[point], dtFormat, null);
                            dt = dt.AddMinutes(-intervalraw); //время надо уменьшить на интервал, так как записывается время конца периода
                            //проверка на смену зимнего/летнего
                            int hinsert = 0;
                            // Checks the clock change on the local time but compares the hour
                            // while dt is still UTC; a match marks the row with hinsert 1, which
                            // goes into the call in place of the tariff.
                            if (MainVar.SummerToWinter(TimeZoneInfo.ConvertTimeFromUtc(dt, TimeZoneInfo.Local)))
                                if (dt.Hour == 1)
                                    hinsert = 1;
                            // Converted after the checks above, so both used the UTC value.
                            dt = TimeZoneInfo.ConvertTimeFromUtc(dt, TimeZoneInfo.Local);
                            // Point number within the local day, e.g. 30-minute interval at 13:30
                            // gives 810/30+1 = 28, and 00:00 gives 1.
                            int offsetpoint = (dt.Hour * 60 + dt.Minute) / intervalraw + 1;
                            
                            for (int i = 1; i <= 4; i++)
                            {
                                // Stays null when every part is a marker, so no row is written for
                                // that energy.
                                double? val = null;
                                string eVal = (string)line[c.IndexOf(energys[i - 1])];
                                // Split values are summed into one stored value, unlike the
                                // archive, which stores each part separately.
                                if (eVal.Contains(";"))
                                {
                                    var parts = eVal.Split(';');
                                    foreach (var p in parts)
                                    {
                                        eVal = p.TrimStart('[').TrimEnd(']');
                                        if ((eVal == "") || (eVal == "-") || (eVal == "!") || (eVal == "?"))
                                            continue;
                                        // val starts at 0 only once a real part is found, so an
                                        // all-marker cell is told apart from a sum of 0.
                                        if (val == null) val = 0;
                                        double Val = Double.Parse(eVal);
                                        val += Val;
                                    }
                                }
                                else
                                {
                                    // This continue skips the rest of this energy only; the loop
                                    // moves on to the next i.
                                    if ((eVal == "") || (eVal == "-") || (eVal == "!") || (eVal == "?"))
                                        continue;

                                    double Val = Double.Parse(eVal);
                                    val = Val;
                                }

                                // Values are stored with type 29 and the point number, unlike
                                // archive rows, which use 8, the tariff and 0.
                                if (val != null)
                                    queryResult[sqlpos++] = MainVar.MakeExecSQL("AddToData",
                                    chan.idSlaveFider + ", '" + dt.ToString(MainVar.cDTime) +
                                    "', " + val.ToString() + ", 1, 1, " + i.ToString() + ", 29, " + hinsert + ", 255, 100, " + offsetpoint.ToString());
                            }

                            pos++;
                        }
                        ExecSqls();

                        if (sqlpos > 0) GetGrOK = true;
                    } while (lastRwId != "0" || lastTbRwId != "0");

                    // Moves to the next local midnight, so after the first partial day each
                    // request covers a whole day.
                    LastTime = LastTime.Date.AddDays(1);
                }
            }
            catch (Exception e)
            {
                String s = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }

        /// <summary>
        /// Left empty, so no energy parameters are read from this device.
        /// </summary>
        public override void LoadEnergyParam()
        {
        }
        
        public override void LoadLogEventData()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);

                // Earliest last journal time across channels; the journal is requested from there
                // up to today's midnight.
                DateTime LastTime = DateTime.Now;
                foreach (Channel channel in Channels)
                {
                    DateTime dtt = MeterDevice.GetLastDataJurnal(channel.idSlaveMeter);
                    LastTime = (dtt < LastTime) ? dtt : LastTime;
                }

                //делаем запрос начиная с последней записи
                var lastRwId = "0"; //для пейджинга по строкам таблицы
                var lastTbRwId = "0"; //для пейджинга по таблицам
                do
                {
                    // Request 35 with code 0; unlike the other requests it has no energy or tariff
                    // lists.
                    var dick = new Dictionary<string, object>
                    {
                        { "cmd", 35 },
                        { "cmprss", false },
                        { "FromDT", LastTime.ToUniversalTime().ToString(dtFormat) },
                        { "ToDT", DateTime.Today.ToUniversalTime().ToString(dtFormat) },
                        { "code", 0 },
                        { "gcl", true },
                        { "lRwId", lastRwId },
                        { "lTbRwId", lastTbRwId },
                        { "max_len", 0 }
                    };
                    SendCommand(dick);
                    var read = ReadData(ReadTimeout);
                    if (read == null || !read.ContainsKey("a"))
                        throw new Exception();
                    lastRwId = (string)read["lRwId"];
                    lastTbRwId = (string)read["lTbRwId"];
                    ArrayList a = (ArrayList)read["a"];
                    ArrayList c = (ArrayList)read["c"];

                    int sqlpos = 0;
                    // At most one log row per reply row, so a.Count slots are enough.
                    queryResult = new string[a.Count];
                    foreach (ArrayList line in a)
                    {
                        long sn = Int64.Parse((string)line[c.IndexOf("meter_sn")]);
                        Channel chan = Channels.Cast<Channel>().FirstOrDefault(cc => cc.serial == sn);
                        //если нет счетчика с таким serial
                        if (chan.serial == 0) continue;

                        // Event time comes from the row's own date_time column, so this load has
                        // no need of d or di.
                        DateTime evdt = DateTime.ParseExact((string)line[c.IndexOf("date_time")], dtFormat, null);
                        // Stored times are turned from UTC to local time and written with
                        // milliseconds.
                        evdt = TimeZoneInfo.ConvertTimeFromUtc(evdt, TimeZoneInfo.Local);

                        string eventid = (string)line[c.IndexOf("comment")];
                        // The event code is the text between "0x" and "<" in the comment column.
                        if (eventid.Contains("0x") && eventid.Contains("<"))
                        {
                            // Takes the characters after "0x" up to "<", e.g. "0x1A<" gives "1A".
                            eventid = eventid.Substring(eventid.IndexOf("0x") + 2, eventid.IndexOf("<") - eventid.IndexOf("0x") - 2);
                            int evid;
                            // Parsed as hex, so "1A" gives 26; text that is not hex is skipped
                            // without error.
                            if (int.TryParse(eventid, NumberStyles.HexNumber, null, out evid))
                            {
                                // Code 0 produces no log row.
                                if (evid != 0)
                                    queryResult[sqlpos++] = MainVar.MakeExecSQL("AddToLog", chan.idSlaveFider + ", '" + evdt.ToString(MainVar.cDTimeMiSec) + "'," + evid);
                            }
                        }
                    }
                    ExecSqls();
                } while (lastRwId != "0" || lastTbRwId != "0");
            }
            catch (Exception e)
            {
                String s = Capt + "Ошибка чтения журнала событий";
                throw WWErrors.CatchException(e, true, true, s);
            }
        }
        #endregion
    }
}
