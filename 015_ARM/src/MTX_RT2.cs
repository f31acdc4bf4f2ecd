/*
 * Polls a device that serves MTX meter data over HTTP and stores readings in the database. The
 * constructor reads connection options, and HandShake must run first: it reads the device
 * configuration, loads the bound meters into Channels and, on the first successful pass with
 * auto-listing on, registers the meters the device reports. The load methods then walk Channels,
 * request daily, half-hourly or event data per meter serial from the last stored date onward, and
 * pass the resulting SQL calls to ExecSqls through queryResult. SendRequest is the single path to
 * the device and returns false with the error text instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ARM.Properties;
using ICSharpCode.SharpZipLib.Zip;

namespace ARM
{
    /// <summary>
    /// версия протокола MTX 1.82
    /// 
    /// Параметры точки опроса:
    /// - auto_meter_list = 1/0 (по умолчанию = 0) автоматическое обновление списка приборов
    /// auto_meter_list = 1 означает что счетчик, если его нет в списке, будет предварительно добавлен в список,
    /// а если он уже есть, то будет привязан к точке опроса
    /// </summary>
    public class MTX_RT2 : MeterDevice
    {
        /// <summary>
        /// IP-адрес
        /// </summary>
        private readonly string IPAddr;
        /// <summary>
        /// Автоматическое добавление счетчиков
        /// </summary>
        private readonly bool AutoAddMeters;
        /// <summary>
        /// Принимать ответы в ZIP
        /// </summary>
        private readonly bool UseZIP;
        /// <summary>
        /// Коллекция привязанных счетчиков
        /// </summary>
        private ArrayList Channels;
        /// <summary>
        /// One bound meter as loaded by LoadChannels, combining its link row, its t_schet row and
        /// its per-port read flags.
        /// </summary>
        private class Channel
        {
            //найденные в идфидерлинке
            public int idSlaveFider;
            /// <summary>
            /// idschet of the meter; the last-stored-date lookups use this id, while data rows are
            /// written against idSlaveFider.
            /// </summary>
            public int idSlaveMeter;
            //через запрос
            public ulong serial;
            /// <summary>
            /// Meter type id from t_schet; it is read from the database but the polling code here
            /// matches rows by serial only.
            /// </summary>
            public byte type;
            /// <summary>
            /// Bit mask of directions to read, checked by NeedDr: bit 1 is direction 1, bit 2
            /// direction 2, bit 4 direction 3, bit 8 direction 4.
            /// </summary>
            public int drMeter;
            /// <summary>
            /// Profile interval in minutes from sp_grcom; LoadProfileData divides the time of day
            /// by it to get the interval index.
            /// </summary>
            public int period;
            /// <summary>
            /// The four need flags come from t_schetextparam rows with idtable 1 to 4 for this port
            /// and default to true when no row exists.
            /// </summary>
            public bool needAU;
            public bool needGR;
            public bool needSOB;
            public bool needParam;
        }

        //sql скрипты для создания привязки
        const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
        /// <summary>
        /// The templates are filled by String.Format, so their numbered placeholders must match the
        /// argument order in AddMeter and UpdateMeter; in sqlInsertMeter, {2} fills both
        /// idtypeschet and idsubtypeschet, and drmeter is fixed at 15, meaning all four directions.
        /// </summary>
        const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set) values(0,10, {0},'{1}',{2})";
        const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2})";
        const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";

        /// <summary>
        /// Stays true until a handshake ends with at least one channel, so the device meter list is
        /// fetched and merged at most on the first such handshake.
        /// </summary>
        private bool first = true;

        /// <summary>
        /// JSON сериализатор
        /// </summary>
        private readonly System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="myRead"></param>
        /// <param name="con"></param>
        public MTX_RT2(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // Clock reads here do not talk to the device (GetTime returns the PC clock), so no
            // port synchronisation is requested.
            isNeedPortConnect = false; //не надо синхронизировать чтение часов с другими устройствами

            // The device address comes from the ipadres column and is put straight into the
            // request URL by SendRequest.
            IPAddr = myRead["ipadres"].ToString();
            // Only the exact string "1" enables the option; any other value or a missing key
            // leaves it false.
            if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
            {
                AutoAddMeters = true;
            }

            if (MeterParam.ContainsKey("MTX_RT2_USE_ZIP") && MeterParam["MTX_RT2_USE_ZIP"].ToString() == "1")
            {
                UseZIP = true;
            }

            UseZIP = true;
        }

        /// <summary>
        /// Rebuilds Channels from scratch, so a later call discards earlier entries; on a database
        /// error the list keeps whatever rows were read before the failure and the error is only
        /// logged.
        /// </summary>
        private void LoadChannels()
        {
            // привязанные к устройству счетчики
            Channels = new ArrayList();
            try
            {
                // Each left join brings one per-port flag table (1 archive, 2 profile, 3 events, 4
                // parameters); coalesce makes a missing row count as active, and only meters
                // without an end date are taken.
                var sqlString = "select l.*, m.serial, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, " +
                              "coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam " +
                              "from t_FiderLink l, sp_grcom gr, t_schet m left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport=" + PortID +
                              " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport=" + PortID +
                              " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport=" + PortID +
                              " left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport=" + PortID +
                              " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom" +
                              " and l.idMaster=" + idFider;

                // When sub-devices are given, only links whose slave fider belongs to one of those
                // meters are kept.
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    sqlString += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                }

                // Rows come back in link channel order, so Channels is polled in that order.
                sqlString += " order by channel";

                if (useDump) WWErrors.ToConsole(CommonResource.logCreateMeterList, this);

                //делаем выборку из БД всех привязанных к "Мастеру" счетчиков через таблицу t_FiderLink
                IDataReader myRead = null;

                // Reuses the shared connection held by DBToolKit, reopening it if needed.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    // Each row is parsed with int, ulong and byte Parse, so a null or non-numeric
                    // column throws and ends the load through the outer catch.
                    myRead = SQLQuery.Select(sqlString, DBToolKit.sqlConn, true);
                    //Результат
                    //счетчики привязанные к точке опроса
                    while (myRead.Read())
                    {
                        // A drmeter value of "0" is read as 15, which lets NeedDr accept all four
                        // directions.
                        Channel channel = new Channel()
                        {
                            idSlaveFider = int.Parse(myRead["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(myRead["idSchet"].ToString()),
                            serial = ulong.Parse(myRead["serial"].ToString()),
                            type = byte.Parse(myRead["idTypeSchet"].ToString()),
                            drMeter = (myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString())),
                            period = int.Parse(myRead["periodgr"].ToString()),
                            needAU = myRead["needAU"].ToString() == "1",
                            needGR = myRead["needGR"].ToString() == "1",
                            needSOB = myRead["needSOB"].ToString() == "1",
                            needParam = myRead["needParam"].ToString() == "1"
                        };

                        Channels.Add(channel);
                    }
                    // The finally block closes the reader only if this line was not reached, for
                    // example after a parse exception.
                    myRead.Close();
                }
                finally
                {
                    if (myRead != null && !myRead.IsClosed)
                    {
                        myRead.Close();
                    }
                }

                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(String.Format(CommonResource.logMeterSelected, Channels.Count), this);
            }
            catch (Exception ex)
            {
                // Errors are swallowed here; the caller sees them only as a short or empty
                // Channels list.
                WWErrors.ToConsole(CommonResource.logErrorMeterListCreate, ex);
            }
        }

        /// <summary>
        /// Отправка запроса на устройство
        /// </summary>
        /// <param name="ipAddr">адрес устройства</param>
        /// <param name="func">имя функции</param>
        /// <param name="param">дополнительные параметры запроса</param>
        /// <param name="result">ответ устройства или текст ошибки</param>
        /// <returns></returns>
        private bool SendRequest(string ipAddr, string func, string param, out string result)
        {
            // Every function goes to the same script; the function name and its arguments travel
            // in the form body.
            string url = String.Format("http://{0}/rt2/com_server.php", ipAddr);
            // param is appended directly after the function name, so callers pass it with a
            // leading '&'; for func get_events and param "&id_device=5" the body starts
            // "f_name=get_events&id_device=5&json=1".
            string postData = String.Format("f_name={0}{1}&json=1&zip={2}", func, param, UseZIP ? 1 : 0);
            try
            {
                if (useDump) WWErrors.ToConsole("S-> " + url + " " + postData);

                // Any exception from here on, network, timeout or unzip, is caught below and
                // turned into a false return with the message as result.
                var request = (HttpWebRequest)WebRequest.Create(url);
                // Only the stream read/write timeout is set from ReadTimeout; the request
                // otherwise uses the default connect timeout.
                request.ReadWriteTimeout = (int)ReadTimeout;
                request.Method = "POST";
                request.Accept = "application/json";
                // The length is taken in characters, which equals the byte count only while the
                // body is plain ASCII.
                request.ContentLength = postData.Length;
                request.ContentType = "application/x-www-form-urlencoded";

                var writer = new StreamWriter(request.GetRequestStream());
                writer.Write(postData);
                writer.Close();

                // Code page 1251 is used both to read the text and to turn it back into bytes for
                // unzipping, so the byte round trip depends on the same encoding on both sides.
                var encoding = Encoding.GetEncoding(1251);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var reader = new StreamReader(response.GetResponseStream(), encoding);
                    result = reader.ReadToEnd();
                }

                // With zipping on, the response text is treated as a ZIP archive and only its
                // first entry is unpacked; that entry's text replaces result.
                if (UseZIP)
                {
                    //ответ упакован в ZIP - распаковываем
                    var zipped = new MemoryStream(encoding.GetBytes(result));
                    using (var unzipped = new MemoryStream())
                    {
                        using (var zip = new ZipInputStream(zipped))
                        {
                            zip.GetNextEntry();
                            long size = zip.Length;
                            // The buffer is sized from the declared entry length and reused for
                            // each read until Read returns zero or less.
                            byte[] buffer = new byte[size];
                            while (true)
                            {
                                size = zip.Read(buffer, 0, buffer.Length);
                                if (size <= 0) break;
                                unzipped.Write(buffer, 0, (int)size);
                            }
                            result = encoding.GetString(unzipped.ToArray());
                        }
                    }
                }

                if (useDump) WWErrors.ToConsole("R<- " + result);
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged here, so callers usually only test the return value and skip
                // the meter or step.
                WWErrors.ToConsole(Capt + CommonResource.cReadError, ex);
                result = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Установка соединения
        /// </summary>
        /// <returns></returns>
        public override void HandShake(int repeat)
        {
            // handshake stays false unless get_router_cfg answers; later checks may set it back to
            // false when no meters are bound.
            handshake = false;
            try
            {
                //прочитаем настройки 
                int i = 0;
                // Up to repeat attempts are made; if repeat is zero or less no request is sent,
                // handshake stays false, and the channel list is still loaded below.
                while (i < repeat)
                {
                    string strReceive;
                    
                    if (!SendRequest(IPAddr, "get_router_cfg", "", out strReceive))
                    {
                        i++;
                        // On the last failed attempt the error text is thrown, which jumps to the
                        // outer catch and skips loading channels; an empty error text instead ends
                        // the loop normally.
                        if (i == repeat && !String.IsNullOrEmpty(strReceive))
                        {
                            throw new Exception(strReceive);
                        }
                        if (!String.IsNullOrEmpty(strReceive)) WWErrors.ToConsole(strReceive);
                    }
                    else
                    {
                        // The reply is parsed as a JSON object; its router_cfg section is
                        // optional, and missing keys only leave MeterSerial unchanged.
                        var input = serializer.Deserialize<Dictionary<string, object>>(strReceive);

                        // Сериализация в ulong (для сравнения с номером счетчика)
                        if (input.ContainsKey("router_cfg")
                            && ((Dictionary<string, object>)input["router_cfg"]).ContainsKey("number"))
                        {
                            // The device number is parsed as ulong, so a non-numeric value throws
                            // and is caught as a connection error.
                            MeterSerial = ulong.Parse(((Dictionary<string, object>)input["router_cfg"])["number"].ToString());
                        }

                        WWErrors.ToConsole("Серийный номер устройства: " + MeterSerial, this);

                        // Согласно протоколу внутри "router_cfg" должен быть ключ "model", сериализован в строку
                        if (input.ContainsKey("router_cfg")
                            && ((Dictionary<string, object>)input["router_cfg"]).ContainsKey("model"))
                        {
                            WWErrors.ToConsole("Модель устройства: " + ((Dictionary<string, object>)input["router_cfg"])["model"], this);
                        }

                        handshake = true;
                        break;
                    }
                }

                // Channels is loaded even when every attempt failed without a thrown error, so the
                // load methods always find a list after this point.
                LoadChannels();

                // With no bound meters and no auto-listing there is nothing to poll; with
                // auto-listing on, the device list below may still add meters.
                if (Channels.Count == 0 && !AutoAddMeters)
                {
                    //не подключены счетчики - выходим
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }

                // The device meter list is merged only once per instance and only after a
                // successful configuration read.
                if (first && handshake)
                {
                    try
                    {
                        if (AutoAddMeters)
                        {
                            //обновим список
                            WWErrors.ToConsole(CommonResource.logAutoMeterListUpdate);
                            string strReceive;
                            if (SendRequest(IPAddr, "get_meters_list", "", out strReceive))
                            {
                                var input = serializer.Deserialize<Dictionary<string, object>>(strReceive);
                                ArrayList mtx_meters = null;
                                // A reply without mtx_devices passes null, which HandleMeterList
                                // ignores.
                                if (input.ContainsKey("mtx_devices")) mtx_meters = (ArrayList)input["mtx_devices"];
                                HandleMeterList(mtx_meters);
                                // Channels is reloaded so meters just added or linked are polled
                                // in this same session.
                                LoadChannels();
                            }
                        }
                    }
                    catch { }
                }

                // Checked again after the optional merge; first is cleared only when at least one
                // channel is ready.
                if (Channels.Count == 0)
                {
                    //не подключены счетчики - выходим
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                    handshake = false;
                }
                else
                {
                    first = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed handshake leaves handshake false
                // for the caller to test.
                WWErrors.ToConsole(Capt + CommonResource.cConnectionError, ex);
            }
        }

        /// <summary>
        /// Закрыть соединение
        /// </summary>
        public override void Close()
        {
            // Nothing is held open between requests, so closing only clears the handshake flag.
            try
            {
                WWErrors.ToConsole(CommonResource.logMeterClose.Trim() + " ", this);
                if (handshake)
                {
                    handshake = false;
                }
            }
            catch { }
            finally { handshake = false; }
        }

        /// <summary>
        /// Прочитать время
        /// </summary>
        /// <returns></returns>
        public override DateTime GetTime()
        {
            try
            {
                // Without a handshake an exception is raised and wrapped below; otherwise the PC
                // clock is returned as the device time.
                if (!handshake) throw new Exception("");
                return DateTime.Now;
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + CommonResource.cReadDateTimeError);
            }
        }

        /// <summary>
        /// Установка времени
        /// </summary>
        /// <param name="newTime"></param>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Нужно ли читать направление dr для счетчика
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static bool NeedDr(Channel ch, int dr)
        {
            // Directions above 4 are never read; values of 4 or less that are not 1 to 4 fall
            // through to true.
            if (dr > 4) return false;
            // Each direction 1 to 4 is checked against its own bit of drMeter; for drMeter 5 (bits
            // 1 and 4) directions 1 and 3 pass and 2 and 4 are refused.
            if (dr == 1 && (ch.drMeter & 1) == 0)
            {
                return false;
            }
            if (dr == 2 && (ch.drMeter & 2) == 0)
            {
                return false;
            }
            if (dr == 3 && (ch.drMeter & 4) == 0)
            {
                return false;
            }
            if (dr == 4 && (ch.drMeter & 8) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Прочитать данные за сутки - архив
        /// </summary>
        public override void LoadArchiveData()
        {
            // Each meter has its own try block, so a bad reply for one meter is logged and the
            // loop goes on to the next.
            try
            {
                // Reset on each call, so it lists only the fiders that got daily data in this
                // pass.
                SlavesReadAu = new List<int>();

                foreach (Channel ch in Channels)
                {
                    if (ch.needAU)
                    {
                        try
                        {
                            // The last stored day is looked up by meter id and port; reading
                            // starts on the day after it.
                            DateTime lastdate = GetLastDataBillingV2(ch.idSlaveMeter, PortID);

                            // A meter whose last stored day is today or later is skipped, so the
                            // current day is never requested.
                            if (lastdate >= DateTime.Today) continue;
                            // читаем данные только за новые сутки
                            lastdate = lastdate.AddDays(1);
                            WWErrors.ToConsole("SN-" + ch.serial + " : " + CommonResource.logLoadArchiveDataFromDate.Trim() + " " + lastdate, this);
                            List<String> list = new List<string>();
                            // Only the date part is sent; for a last stored day of the 4th, s_date
                            // is the 5th.
                            string filter = string.Format("&id_device={0}&s_date={1}", ch.serial, lastdate.ToString("yyyy-MM-dd"));
                            string strReceive;
                            if (SendRequest(IPAddr, "get_day_data", filter, out strReceive))
                            {
                                var input = serializer.Deserialize<Dictionary<string, object>>(strReceive);
                                // An error key or a missing day_data array skips this meter
                                // without writing anything.
                                if (input.ContainsKey("error")) continue;
                                if (!input.ContainsKey("day_data")) continue;
                                foreach (var itemData in ((ArrayList)input["day_data"]))
                                {
                                    var row = (Dictionary<string, object>)itemData;
                                    // The reply may hold rows of other devices, so only rows whose
                                    // aparato equals this serial are used.
                                    if (ulong.Parse(row["aparato"].ToString()) == ch.serial)
                                    {
                                        var date = DateTime.Parse(row["fecha"].ToString());
                                        // Days before the requested start are dropped in case the
                                        // device returns more than asked.
                                        if (date < lastdate) continue;
                                        // Rows are directions 1 to 4 and columns are tariff 0
                                        // (total) to tariff 4; -1 marks a value the device did not
                                        // send.
                                        var result = new double[,] { { -1, -1, -1, -1, -1 }, { -1, -1, -1, -1, -1 }, { -1, -1, -1, -1, -1 }, { -1, -1, -1, -1, -1 } };
                                        //читаем кривые нагрузки для к каждого канала
                                        foreach (var key in row.Keys)
                                        {
                                            if (key.StartsWith("OBIS_"))
                                            {
                                                // Keys are split on '_', taking part 1 as the
                                                // direction and part 3 as the tariff, so a key that
                                                // lacks those parts or has a non-numeric part throws
                                                // and skips the meter.
                                                int i_obis = int.Parse(key.Split('_')[1]);
                                                int i_tar = int.Parse(key.Split('_')[3]);
                                                // Directions not in drMeter and tariffs above 4 are
                                                // ignored; accepted values are stored both in the
                                                // matrix and as a data row with type 8.
                                                if (NeedDr(ch,i_obis) && i_tar <= 4)
                                                {
                                                    // Both comma and dot are replaced by the current
                                                    // culture separator, so "12.5" and "12,5" parse the
                                                    // same under any culture.
                                                    double value = double.Parse(row[key].ToString().Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                                                    result[i_obis - 1, i_tar] = value;
                                                    // The value is joined into the SQL text with its
                                                    // default string form, so the current culture also
                                                    // decides the separator written here.
                                                    list.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + 
                                                        ", '" + date.ToString(MainVar.cDTime) + 
                                                        "', " + value + 
                                                        ", 1, 1, " + 
                                                        i_obis + ", 8, " + 
                                                        i_tar + ", 255, 100, 0"));
                                                }
                                            }
                                        }
                                        //подводим итог по сложению остальных тарифов
                                        //если на одном dr все 4 тарифа = -1 то считаем сумма результата посуммам DR1...04 по этому тарифу будет =0
                                        //если больше одного тарифа данных сумма только по полученным тарифам
                                        //для дальнейших загрузок на клиента можно будет поменять логику если потребуется
                                        for (int i_dr = 1; i_dr < 5; i_dr++)
                                        { // -1 значения игнорируем, т.к. это нет данных по тарифу
                                            // A total is written only when the device sent no
                                            // tariff 0 for that direction and at least one of
                                            // tariffs 1 to 4 is present; if the device sent tariff
                                            // 0, it was already written in the loop above.
                                            bool yesvalue = false;
                                            // Example: tariff 1 = 10.5 and tariff 2 = 3 with
                                            // tariffs 0, 3 and 4 missing gives a tariff 0 row of
                                            // 13.5; with all four missing the total becomes 0 but
                                            // no row is written.
                                            if (result[i_dr - 1, 0] == -1)
                                            {
                                                result[i_dr - 1, 0] = 0;
                                                for (int tar = 1; tar < 5; tar++)
                                                {
                                                    if (result[i_dr - 1, tar] >= 0)
                                                    {
                                                        yesvalue = true;
                                                        result[i_dr - 1, 0] += result[i_dr - 1, tar];
                                                    }
                                                }
                                            }
                                            if (yesvalue)
                                            {
                                                list.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider +
                                                ", '" + date.ToString(MainVar.cDTime) +
                                                "', " + result[i_dr - 1, 0] +
                                                ", 1, 1, " + // по сумме прихода не делим
                                                i_dr + ", 8, " +
                                                "0" + ", 255, 100, 0"));
                                            }
                                        }
                                    }
                                }
                            }
                            // The batch is written only when something was collected; this also
                            // marks the fider as read and sets GetAuOK.
                            if (list.Count > 0)
                            {
                                if (!SlavesReadAu.Contains(ch.idSlaveFider)) SlavesReadAu.Add(ch.idSlaveFider);
                                // queryResult is the shared hand-over to ExecSqls and is replaced
                                // for every meter.
                                queryResult = list.ToArray();
                                ExecSqls();
                                GetAuOK = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse or request failure for one meter is logged with its serial
                            // and the next meter is tried.
                            WWErrors.ToConsole(CommonResource.logErrDataParse.Trim() + " (" + ch.serial + ") :" + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only errors outside the per-meter blocks, such as a null Channels list, reach
                // here and are rethrown wrapped.
                string message = Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Прочитать данные получасового профиля
        /// </summary>
        public override void LoadProfileData()
        {
            // Unlike LoadArchiveData, there is no per-meter catch, so an exception for one meter
            // ends the whole pass for the remaining meters.
            try
            {
                // Reset on each call, so it lists only the fiders that got profile data in this
                // pass.
                SlavesReadGr = new List<int>();

                foreach (Channel ch in Channels)
                {
                    if (ch.needGR)
                    {
                        // читаем данные только после последней записи
                        DateTime lastdate = GetLastPointProfilV2(ch.idSlaveMeter, PortID);
                        // lastdate is the last stored profile point and includes the time of day.
                        WWErrors.ToConsole("SN-" + ch.serial + " : " + CommonResource.logLoadProfileDataFromDate + lastdate, this);
                        List<String> list = new List<string>();
                        // Only the date is sent, so the device answers from the start of that day
                        // and earlier points are dropped by the check below.
                        string filter = string.Format("&id_device={0}&s_date={1}", ch.serial, lastdate.ToString("yyyy-MM-dd"));
                        string strReceive;
                        if (SendRequest(IPAddr, "get_halfhour_data", filter, out strReceive))
                        {
                            var input = serializer.Deserialize<Dictionary<string, object>>(strReceive);
                            if (input.ContainsKey("error")) continue;
                            if (!input.ContainsKey("halfhour_data")) continue;
                            foreach (var itemData in ((ArrayList)input["halfhour_data"]))
                            {
                                var row = (Dictionary<string, object>)itemData;
                                if (ulong.Parse(row["aparato"].ToString()) == ch.serial)
                                {
                                    var date = DateTime.Parse(row["fecha"].ToString());
                                    // Points strictly before the last stored one are skipped; the
                                    // point equal to it is written again.
                                    if (date < lastdate) continue;
                                    // Example: period 30 and a point at 13:30 give (13*60+30)/30+1
                                    // = 28; a period of 0 throws and ends the pass.
                                    int index = (date.Hour * 60 + date.Minute) / ch.period + 1;
                                    //читаем измеренные данные для к каждого тарифа
                                    int tariff = 0;
                                    foreach (var key in row.Keys)
                                    {
                                        if (key.StartsWith("OBIS_LP"))
                                        {
                                            // For keys starting with OBIS_LP, part 2 after
                                            // splitting on '_' is taken as the direction.
                                            int i_lp = int.Parse(key.Split('_')[2]);
                                            if (NeedDr(ch, i_lp))
                                            {
                                                double value = double.Parse(row[key].ToString().Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                                                // Profile rows use data type 29, tariff 0 and the
                                                // interval index computed above.
                                                list.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider +
                                                    ", '" + date.ToString(MainVar.cDTime) +
                                                    "', " + value +
                                                    ", 1, 1, " +
                                                    i_lp + ", 29, " +
                                                    tariff + ", 255, 100, " + index));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Only meters that returned at least one accepted point are added to
                        // SlavesReadGr and set GetGrOK.
                        if (list.Count > 0)
                        {
                            if (!SlavesReadGr.Contains(ch.idSlaveFider)) SlavesReadGr.Add(ch.idSlaveFider);
                            queryResult = list.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a single meter, is rethrown wrapped with the
                // profile read message.
                string message = Capt + CommonResource.cReadProfileError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Прочитать значения накопленной и т.п. энергии
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        /// <summary>
        /// Загрузка данных журнала событий
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    if (ch.needSOB)
                    {
                        // The date of the last stored event is used as the start; events at
                        // exactly that time are written again.
                        DateTime dt = GetLastDataJurnal(ch.idSlaveMeter, PortID);
                        WWErrors.ToConsole("SN-" + ch.serial + " : " + CommonResource.logLoadLogEventData, this);
                        List<String> list = new List<string>();
                        // As with the other loads, only the date part is sent and earlier entries
                        // are filtered below.
                        var filter = string.Format("&id_device={0}&s_date={1}", ch.serial, dt.ToString("yyyy-MM-dd"));
                        string strReceive;
                        if (SendRequest(IPAddr, "get_events", filter, out strReceive))
                        {
                            var input = serializer.Deserialize<Dictionary<string, object>>(strReceive);
                            if (input.ContainsKey("error")) continue;
                            if (!input.ContainsKey("event_log")) continue;
                            foreach (var itemData in ((ArrayList)input["event_log"]))
                            {
                                var row = (Dictionary<string, object>)itemData;
                                if (ulong.Parse(row["aparato"].ToString()) == ch.serial)
                                {
                                    DateTime eventDateTime = DateTime.Parse(row["fecha"].ToString());
                                    // Events from the same day but before the stored time are
                                    // skipped.
                                    if (eventDateTime < dt) continue;
                                    int eventInt = int.Parse(row["evento"].ToString());
                                    // Each event is stored with its numeric code and a timestamp
                                    // kept to milliseconds.
                                    list.Add(MainVar.MakeExecSQL("AddToLog", ch.idSlaveFider + ", '" +
                                                                             eventDateTime.ToString(MainVar.cDTimeMiSec) +
                                                                             "'," + eventInt));
                                }
                            }
                        }
                        // Events are written per meter, and no read flag or success flag is set
                        // for them.
                        if (list.Count > 0)
                        {
                            queryResult = list.ToArray();
                            ExecSqls();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = Capt + CommonResource.cReadEventsError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Отключить/включить все приборы
        /// </summary>
        /// <param name="state"></param>
        public override void SetRelayState(int state)
        {
            WWErrors.ToConsole(Capt + ": Установка состояния реле счетчиков");
            // The call does nothing unless sub-devices are given, yet the loop then covers every
            // meter in Channels.
            if (SubDevices == null || SubDevices.Count == 0) return;
            try
            {
                foreach (Channel ch in Channels)
                {
                    // A state of 0 sends command 1 and any other state sends command 2.
                    var filter = string.Format("&id_device={0}&command={1}", ch.serial,
                        state == 0
                            ? 1
                            : 2);
                    string strReceive;
                    // A failed request or an error reply for one meter only skips its log line;
                    // the loop goes on with the next meter.
                    if (SendRequest(IPAddr, "set_off", filter, out strReceive))
                    {
                        var input = serializer.Deserialize<Dictionary<string, object>>(strReceive);
                        if (!input.ContainsKey("error") && input.ContainsKey("rele_state"))
                        {
                            // rele_state is read as a string; "1" is logged as on and any other
                            // value as off.
                            string state2 = (string)input["rele_state"];
                            WWErrors.ToConsole("SN-" + ch.serial + " : Новое состояния реле счетчика - " +
                                               (state2 == "1" ? "Включено" : "Отключено"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + " " + CommonResource.cSetRelayStateError);
            }
        }
        #region Работа со списком счетчиков

        /// <summary>
        /// обработка списка счетчиков полученных от устройства
        /// </summary>
        /// <param name="mtx_meters"></param>
        private void HandleMeterList(ArrayList mtx_meters)
        {
            // Nothing happens for a null or empty list, so a reply without meters changes nothing.
            if (mtx_meters == null || mtx_meters.Count == 0) return;
            //получили номер родителя узла дерева для группы счетчиков
            int parentMeterNode = GetRootNodeForDCUMeters();

            // Each meter is handled in its own try block; a failure is logged with its number and
            // the rest of the list is still processed.
            foreach (Dictionary<string, object> mtx_meter in mtx_meters)
            {
                try
                {
                    // защищаемся от ненужных типов
                    int meterTypeId = -1; // MTX типы списка mtx_devices:  
                                          // - 1 - "smart", 2 - Меркурий 230, 3 - Меркурий 231, 4 - Меркурий 233, 5 - Меркурий 234 
                                          // - 11 - Меркурий 230 АМ-02, 12 - Меркурий 231 АТ-01, 13 - Меркурий 233 АМ-02, 14 - Меркурий 233 АР-01, 
                                          // - 21 - Запад 300, 22 - Запад 301, 23 - Запад 303J
                    if (mtx_meter["type"].ToString() == "1" || mtx_meter["type"].ToString() == "11" || mtx_meter["type"].ToString() == "14" || mtx_meter["type"].ToString() == "21" || mtx_meter["type"].ToString() == "23")
                    {
                        // Device types 1, 11, 14, 21 and 23 map to meter type 77 and types 2 to 5,
                        // 12, 13 and 22 map to type 46; any other type keeps -1 and is skipped.
                        meterTypeId = 77; // LMT/MTX Роутер счетчик-smart
                    }
                    if (mtx_meter["type"].ToString() == "2" || mtx_meter["type"].ToString() == "3" || mtx_meter["type"].ToString() == "4" || mtx_meter["type"].ToString() == "5"
                        || mtx_meter["type"].ToString() == "12" || mtx_meter["type"].ToString() == "13" || mtx_meter["type"].ToString() == "22")
                    {
                        meterTypeId = 46; // LMT/MTX Роутер счетчик     
                    }
                    if (meterTypeId == -1) continue;

                    // проверяем наличие устройства с таким серийным
                    ulong meterSerial = ulong.Parse(mtx_meter["number"].ToString());
                    // An existing active meter is found by serial together with the mapped type,
                    // so the same serial under another type counts as new.
                    object dbMeterId = ModuleDB.SelectScalar("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null",
                        meterSerial, meterTypeId);
                    // An unknown meter is created and linked; a known one only gets its link to
                    // this polling point checked.
                    if (dbMeterId == null)
                    {
                        AddMeter(mtx_meter, IdFider, meterTypeId, parentMeterNode, PortID);
                    }
                    else
                    {
                        UpdateMeter(mtx_meter, IdFider, (int)dbMeterId, PortID);
                    }
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(CommonResource.cError + " " + CommonResource.cbAutoRefresh + " " + mtx_meter["number"] + " :" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Новый счетчик
        ///  Создаем и заполняем запись в таблице t_Fiders для нового счетчика
        ///  Для этого выставляем дату начала опроса 
        ///  таблицы t_FiderLink и t_fiders заполняются однотипно
        ///  Создаем и заполняем запись в таблице t_schet для нового счетчика
        ///  Задаем имя
        ///  Задаем сетевой номер
        ///  Тип счетчика
        ///  Вкл по умолчанию в профиль
        /// </summary>
        public static int AddMeter(Dictionary<string, object> meter, int masterId, int idTypeSchet, int confTreeNodeId, int idPort)
        {
            // Creates one fider and one meter, adds both to the configuration tree, links the
            // fider to the polling point and resets its read flags; it returns the new meter id.
            WWErrors.ToConsole(CommonResource.mnAddMeter + " '" + meter["model"] + "' " + meter["number"]);
            // серийный номер счетчика - число
            ulong meterSerial = ulong.Parse(meter["number"].ToString());
            // новый t_fiders
            var idFider = ModuleDB.GetNextIdFromSequence("t_fiders");
            // новый t_schet
            var idmeter = ModuleDB.GetNextIdFromSequence("t_schet");
            // дата для записей (установка первым днём текущего месяца)
            string dateSet;
            int nodeId;
            // The start date is the first day of the current month: on the 17th, 16 days are
            // subtracted.
            var nowDt = DateTime.Today;
#pragma warning disable s3220 // Method calls should not resolve ambiguously to overloads with "params"
            // The same formatted date is used for both the fider and the meter rows.
            dateSet = MainVar.DateToDateTimeFormat(nowDt.AddDays(-(DateTime.Today.Day - 1)));
#pragma warning restore s3220 // Method calls should not resolve ambiguously to overloads with "params"
            // The fider is named "Meter" plus the serial and gets type 10.
            ModuleDB.ExecNonQuery(String.Format(
                sqlInsertFider,
                idFider, // idFider
                "Meter " + meterSerial, // заполняем наименование
                dateSet // ставим дату
            ));
            // The new meter is active, has an empty description and null call number, and uses
            // group 40 as its profile group.
            ModuleDB.ExecNonQuery(String.Format(
                    sqlInsertMeter,
                    idmeter, // idMeter
                    idFider, // idFider
                    idTypeSchet, //idTypeSchet - определяется исходя из свойств счетчика
                    meterSerial, // строка серийника 32 числа
                    dateSet, // ставим дату
                    1,
                    "",
                    "null",
                    40 //: значение по умолчанию - профиль 30 минут
                ));
            // Sync fields are set in a second statement because the insert template does not cover
            // them.
            ModuleDB.ExecNonQuery(
                $"update t_schet set needsync=1, minsync=30, maxsync=43200 where idschet={idmeter}"
                );
            // The fider node takes the next sequence id and uses it as its sort number as well.
            nodeId = ModuleDB.GetNextIdFromSequence("t_conftree");
            // The fider node is inserted first, under the root node for device meters, because the
            // meter node below uses its id as parent.
            ModuleDB.ExecNonQuery(String.Format(
                sqlInsertConfTree, // вставляем конфигурацию
                nodeId, // idNode
                confTreeNodeId,
                "FIDER",
                "Meter " + meterSerial,
                idFider,
                nodeId
            ));
            // The meter node id is computed inside SQL as max(idnode)+1, so it does not come from
            // the sequence used for the fider node.
            ModuleDB.ExecNonQuery(String.Format(
             sqlInsertConfTree, // вставляем конфигурацию
             "(select max(idnode) + 1 from t_conftree)", // idNode
             nodeId,
             "METER",
             meterSerial,
             idmeter,
             nodeId + 1
         ));

            // записываем связь точки опроса и прибора
            ModuleDB.ExecNonQuery(String.Format(sqlInsertPortLink, masterId, idFider));
            //вставляем для нового счетчика дополнительные параметры по умолчанию
            InsertMeterExtParam(idmeter, idPort);
            return idmeter;
        }
        /// <summary>
        /// Обновление Счетчика
        /// пока простой (просто пытается устроить связку с мастером)
        /// </summary>
        /// <param name="meter"></param>
        /// <param name="masterId"></param>
        /// <param name="idMeter"></param>
        /// <param name="idPort"></param>
        /// <returns></returns>
        public static int UpdateMeter(Dictionary<string, object> meter, int masterId, int idMeter, int idPort)
        {
            // The link is checked on the meter's fider, not on the meter id itself.
            object objIdFider = ModuleDB.SelectScalar(
                             "select idfiders from t_schet where idschet={0}", idMeter);
            // Only a missing link is added; when the link already exists the meter and its read
            // flags are left as they are.
            if (ModuleDB.SelectScalar(
                    "select count(*) from t_fiderlink where idmaster={0} and idslave={1}", masterId, objIdFider)
                    .ToString() == "0")
            {
                WWErrors.ToConsole(CommonResource.logLinkMeterRpoint, "'" + meter["model"] + "' " + meter["number"], "");
                // записываем связь точки опроса и прибора
                ModuleDB.ExecNonQuery(String.Format(sqlInsertPortLink, masterId, (int)objIdFider));
                //вставляем для счетчика дополнительные параметры по умолчанию
                InsertMeterExtParam(idMeter, idPort);
            }
            // The id passed in is returned unchanged.
            return idMeter;
        }
        #endregion
        #region Дополнительные параметры счетчиков
        /// <summary>
        /// Добавляет дополнительные параметры ТОЛКО ПРИ ДОБАВЛЕНИИ СЧЕТЧИКА
        /// удаляя при необходимости параметры для данной точки опроса.
        /// </summary>
        /// <param name="meterId"></param>
        /// <param name="portId"></param>
        public static void InsertMeterExtParam(int meterId, int portId)
        {
            // Rows for this port and for port 0 are removed first, so repeated calls leave one set
            // of rows per meter and port.
            ModuleDB.ExecNonQuery(String.Format("delete from t_schetextparam where idschet={0} and (idport={1} or idport=0)", meterId, portId));
            // Table 5 is inserted inactive with depth 0; tables 1 to 4 are the ones LoadChannels
            // reads as the archive, profile, event and parameter flags.
            ModuleDB.ExecNonQuery(String.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", meterId, 5, 0, 0, portId));//NOT time
            // Archive, profile and events (tables 1 to 3) are switched on with depth 30, while
            // table 4 below is off, so needParam is false for meters set up here.
            ModuleDB.ExecNonQuery(String.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", meterId, 1, 1, 30, portId));
            ModuleDB.ExecNonQuery(String.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", meterId, 2, 1, 30, portId));
            ModuleDB.ExecNonQuery(String.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", meterId, 3, 1, 30, portId));
            ModuleDB.ExecNonQuery(String.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", meterId, 4, 0, 0, portId));//NOT param
        }
        #endregion
    }
}
