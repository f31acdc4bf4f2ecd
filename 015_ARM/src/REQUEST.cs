/*
 * Runs a request and reply exchange with a data concentrator (USPD) and stores what comes back.
 * Send builds one binary request for the current REQUEST_TYPES step and writes it to a modem
 * serial port or a socket. Read waits for the reply and verifies it. Translate interprets the
 * reply and picks the next step by rewriting r_type, and Write wraps Send and turns its status
 * into the reDo counter and an iteration reset. These methods share state only through the ref
 * parameters the caller passes back in (r_type, iteration, the two dates and the meters list).
 * Separately, IEC10x_BeginToListen accepts IEC 104 connections and runs IEC10x_Request on its own
 * thread for each one, NextData writes each received value through a stored procedure, and
 * SaveStat and SaveComUsage record traffic statistics.
 */
#region Using directives

using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common;
using System.Globalization;
using ARM.Properties;
using System.IO;
using Protocols2.IEC10x;
using Protocols2.IEC10x.IEC104;
#endregion

namespace ARM
{

    /// <summary>
    /// Abstract and made only of static members, so it is used as a namespace for the exchange
    /// routines; its one piece of shared state is iecListener.
    /// </summary>
    public abstract class REQUEST
    {
        /// <summary>
        /// Replaced with a new listener on every IEC10x_ListenOnce cycle, so it always refers to
        /// the most recently started one. Because it is public, other code can stop it, and that
        /// makes a blocked accept throw.
        /// </summary>
        public static TcpListener iecListener;

        #region Send

        /// <summary>
        /// Builds one request for the step in r_type, with byte 0 reserved for the type code, and
        /// writes it. It returns REQUEST_END when the step has nothing left to send, and in most
        /// such cases r_type has already been switched to the next step. It returns
        /// REQUEST_COUNTINUE after a successful write, REQUEST_FAIL if the write throws, and
        /// REQUEST_UNKNOWN for a type it does not handle.
        /// </summary>
        public static REQUEST_STATUS Send(ModemSerialPort rs, System.Net.Sockets.Socket ns, int uspd_id, ref int iteration, ref DateTime lastDate, ref DateTime nowDate, string name, ref REQUEST_TYPES r_type, ref bool use101, int portId, ref ArrayList meters)
        {
            // Clears the port's receive counters before a new request, so the byte count that Read
            // takes from MODEM_INDX belongs to the reply to this request only.
            if (rs != null)
            {
                rs.MODEM_INDX = 0;
                rs.OriginalPackSize = 0;
                rs.OriginalPackSizeSize = 0;
            }

            // An iteration of -1 stops the exchange at once, without changing r_type or sending
            // anything.
            if (iteration == -1)
            {
                return REQUEST_STATUS.REQUEST_END;
            }

            byte[] buf;

            // Each case either fills buf, leaving byte 0 for the type code written after the
            // switch, or returns early after choosing the next r_type.
            switch (r_type)
            {
                case REQUEST_TYPES.NO_REQUEST:
                    r_type = REQUEST_TYPES.NO_REQUEST;
                    return REQUEST_STATUS.REQUEST_END;
                // Splits the span from lastDate to nowDate into chunks of Config.requestInterval,
                // one chunk per call, with iteration selecting which chunk is sent.
                case REQUEST_TYPES.TRANSFER_ASK:
                    {
                        //параметры разбиения запроса по интервалам
                        TimeSpan ts = FuncClass.StrToSpan(Config.Instance.requestInterval);
                        // Byte 0 holds the type, bytes 1 to 8 the start ticks and bytes 9 to 16
                        // the end ticks, in BitConverter byte order.
                        buf = new byte[1 + 8 + 8]; //тип + 8 из lastDate + 8 из nowdate

                        //высчитываем текущую дату и распределяем на запросы в  USPD
                        Int64 ldt = lastDate.Ticks + ts.Ticks * iteration;

                        // здесь стоить учесть, что пакет запросов по интервалам может приходить раньше чем наступит
                        // время начала нового часа т.е. достижения этого часа уже нет смысла бить на интрервалы.
                        if (ldt >= nowDate.Ticks)
                        {
                            // A non-zero iteration means earlier chunks were already sent, so this
                            // is the normal end. Iteration 0 means lastDate was already at or past
                            // nowDate, so there was nothing to ask for.
                            if (iteration != 0)
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestEnd);
                            }
                            else
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestNoData);
                            }
                            // With NO_REQUEST set, the next Send call ends immediately through the
                            // first case.
                            r_type = REQUEST_TYPES.NO_REQUEST;
                            return REQUEST_STATUS.REQUEST_END;
                        }

                        // Example: with a one-hour interval, lastDate 10:00 and iteration 2, the
                        // window is 12:00 to 13:00; if nowDate is 12:40, the end is cut back to
                        // 12:40 on the next line.
                        Int64 ndt = ldt + ts.Ticks;
                        Console.WriteLine(nowDate.ToLongTimeString());
                        if (ndt > nowDate.Ticks) { ndt = nowDate.Ticks; };

                        DateTime dal = DateTime.Now;
                        // If the window end lies within half an interval of the current clock, the
                        // end is moved up to now. For example, with a one-hour interval, an end of
                        // 12:40 and a clock of 13:00, the gap is 20 minutes, which is under 30, so
                        // the end becomes 13:00. The end can then lie past nowDate.
                        if (dal.Ticks - ndt < ts.Ticks / 2)
                        {
                            dal = DateTime.Now;
                            ndt = dal.Ticks;

                        }
                        // The start and end are stored as raw DateTime ticks, so the receiver has
                        // to decode them as 64-bit tick counts.
                        BitConverter.GetBytes(ldt).CopyTo(buf, 1);
                        BitConverter.GetBytes(ndt).CopyTo(buf, 9);

                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logGetDataFromTo, new DateTime(ldt), new DateTime(ndt)));

                    }
                    break;
                // запрос на модификацию базы
                case REQUEST_TYPES.MODIFY_BASE_ASK:
                    WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logCheckUspdDB);
                    // A positive result is treated below as meaning the concentrator's database
                    // needs updating.
                    int intretval = FuncClass.NeedToUpdateUspd(uspd_id);
                    #region Проверка настроек
                    // The system parameter USPD_UPDATE_MODE must equal 1 for an update to be sent.
                    // It is parsed before the try block, so a non-numeric value raises an
                    // exception out of Send instead of returning REQUEST_FAIL.
                    int tt = int.Parse(ModuleDB.SelectScalar("select Val from t_SysParam where ParamName='USPD_UPDATE_MODE'").ToString());
                    #endregion
                    //надо или нет обновлять базу:
                    if ((intretval > 0) && (tt == 1))
                    {
                        ArrayList arr_sqls = new ArrayList();

                        //формируем запрос
                        String sql = FuncClass.MakeSQLforRefreshUSPD(uspd_id, ref arr_sqls);
                        // The SQL text is encoded as UTF-16 little-endian, so each character takes
                        // two bytes.
                        byte[] v_sql = Encoding.GetEncoding("unicode").GetBytes(sql);

                        // Byte 0 holds the type, bytes 1 to 4 a length field, then the SQL bytes,
                        // then a two-byte CRC. Example: 10 characters give 20 SQL bytes, a 27-byte
                        // buffer, a length field of 22 and the CRC at bytes 25 and 26.
                        buf = new byte[5 + v_sql.Length + 2];

                        //размер SQL + CRC_SQL
                        BitConverter.GetBytes(v_sql.Length + 2).CopyTo(buf, 1);
                        v_sql.CopyTo(buf, 5);
                        // The CRC covers only the SQL bytes and is placed right after them, at
                        // offset 5 plus the SQL length; the length field counts the SQL plus these
                        // two CRC bytes.
                        BitConverter.GetBytes(Functions.CRC16(v_sql, 0, v_sql.Length)).CopyTo(buf, v_sql.Length + 5);

                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestNeedUpdate);
                        // Logs the individual statements that MakeSQLforRefreshUSPD collected in
                        // arr_sqls, alongside the combined text that is sent.
                        WWErrors.ToConsole(arr_sqls, name);
                    }
                    else
                    {
                        // The message tells apart "update needed but disabled by the setting" from
                        // "no update needed".
                        if (intretval > 0)
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestUpdateDisable);
                        }
                        else
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestNoNeedUpdate);
                        }
                        // When no update is sent, the base step is skipped and the sequence moves
                        // straight to asking for the readable interval of the first meter in
                        // meters.
                        r_type = REQUEST_TYPES.DATA_INTERVAL_BYID_ASK;
                        return REQUEST_STATUS.REQUEST_END;
                    }
                    break;
                // запрос на время
                case REQUEST_TYPES.DATETIME_ASK:
                    buf = new byte[1];
                    break;
                // запрос на установку времени
                case REQUEST_TYPES.DATETIME_MODIFY:
                    // Byte 0 holds the type and bytes 1 to 8 the ticks of the local time set one
                    // second ahead of now.
                    buf = new byte[9];
                    DateTime dtAfter = DateTime.Now;
                    dtAfter = dtAfter.AddSeconds(1);
                    BitConverter.GetBytes(dtAfter.Ticks).CopyTo(buf, 1);
                    break;
                // запрос на версию
                case REQUEST_TYPES.VERSION_ASK:
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestVersion);
                        buf = new byte[1];
                        break;
                    }
                // запрос на получение интервала, в который можно считывать данные, уже сохраненные в контроллере
                case REQUEST_TYPES.DATA_INTERVAL_ASK:
                    buf = new byte[1];
                    break;
                //запрос интервала, в который можно считывать данные, уже сохраненные в контроллере, используя номера контроллера выбранные по каналам
                case REQUEST_TYPES.DATA_INTERVAL_BYID_ASK:
                    // Byte 0 holds the type, bytes 1 to 4 the controller id from meters[0] and
                    // byte 5 the authentication method from meters[1]. meters is a flat list in
                    // groups of four entries per meter: id, method, a number passed to UpdateBase,
                    // and a next-read date or an empty string.
                    buf = new byte[6];
                    //id контроллера
                    BitConverter.GetBytes(int.Parse(meters[0].ToString())).CopyTo(buf, 1);
                    //id метода аутентификации                    
                    buf[5] = (byte)int.Parse(meters[1].ToString());
                    break;
                // запрос на передачу данных по определенному периоду
                case REQUEST_TYPES.TRANSFER_BYID_ASK:
                    {
                        //параметры разбиения запроса по интервалам
                        TimeSpan ts = FuncClass.StrToSpan(Config.Instance.requestInterval);
                        //в первой итерации, если полученная дата получения данных в следующий раз > даты заполнения отчётности
                        if ((iteration == 0) && ((meters[3].ToString() != "") && ((DateTime)(meters[3]) > lastDate)))
                        {
                            // On the first chunk only, a stored next-read date later than lastDate
                            // moves the start forward. Because lastDate is passed by ref, later
                            // iterations keep counting from this new start.
                            lastDate = (DateTime)(meters[3]);
                        }


                        // The request is 23 bytes: byte 0 the type, bytes 1 to 8 the start ticks,
                        // bytes 9 to 16 the end ticks, bytes 17 to 20 the controller id, byte 21
                        // the authentication method and byte 22 the settings byte.
                        buf = new byte[1 + 8 + 8 + 6]; //тип + 8 из lastDate + 8 из nowdate + 4 id контроллера + 1 метод аутентификации + 1 настройка
                        //высчитываем текущую дату и распределяем на запросы в  USPD
                        Int64 ldt = lastDate.Ticks + ts.Ticks * iteration;

                        // здесь стоить учесть, что пакет запросов по интервалам может приходить раньше чем наступит
                        // время начала нового часа т.е. достижения этого часа уже нет смысла бить на интрервалы.
                        if (ldt >= nowDate.Ticks)
                        {
                            // Iteration 0 means this meter had no interval to read at all;
                            // otherwise its reading simply finished.
                            if (iteration != 0)
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestReadMeter, meters[0], meters[1], meters[2]));
                            }
                            else
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestMeterNoData, meters[0], meters[1], meters[2]));

                            }
                            // Drops the finished meter's four entries, so that meters[0] to
                            // meters[3] now describe the next meter. nowDate is reset to the
                            // current time so the next meter's window is measured from now.
                            meters.RemoveRange(0, 3 + 1);
                            nowDate = DateTime.Now;
                            // If more meters remain, the sequence goes back to asking for the next
                            // meter's readable interval; otherwise the exchange ends.
                            if (meters.Count > 0)
                            {
                                r_type = REQUEST_TYPES.DATA_INTERVAL_BYID_ASK;
                            }
                            else
                            {
                                r_type = REQUEST_TYPES.NO_REQUEST;
                            }


                            return REQUEST_STATUS.REQUEST_END;
                        }

                        Int64 ndt = ldt + ts.Ticks;
                        Console.WriteLine(nowDate.ToLongTimeString());
                        // This case caps an overshooting end at the current clock, not at nowDate.
                        // Example: with a one-hour interval, a start of 12:00 and a nowDate of
                        // 12:30, the end of 13:00 is replaced by the current time.
                        if (ndt > nowDate.Ticks) { ndt = DateTime.Now.Ticks; };


                        BitConverter.GetBytes(ldt).CopyTo(buf, 1);
                        BitConverter.GetBytes(ndt).CopyTo(buf, 9);

                        // The controller id and authentication method are taken from the current
                        // meter's group, in the same positions as in DATA_INTERVAL_BYID_ASK.
                        BitConverter.GetBytes(int.Parse(meters[0].ToString())).CopyTo(buf, 17);
                        buf[17 + 4] = (byte)int.Parse(meters[1].ToString());
                        //Настройки 0-быстрый 1-удобный
                        buf[17 + 5] = 0;



                        // Logs the meter fields together with the exact window being requested.
                        var message1 = string.Format(CommonResource.logUspdRequestReadMeter, meters[0], meters[1], meters[2]) +
                             " " + new DateTime(ldt).ToString() + " " + new DateTime(ndt).ToString();
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + message1);
                    }
                    break;
                default:
                    // Unhandled types return without sending anything and leave r_type unchanged.
                    return REQUEST_STATUS.REQUEST_UNKNOWN;
            }

            try
            {
                // data is the same array as buf, so setting byte 0 here also changes what is
                // dumped below. With use101 set, byte 0 keeps the zero that a new array starts
                // with.
                byte[] data = buf;
                int size = buf.Length;
                if (!use101)
                {
                    data[0] = (byte)r_type;
                }
                //Если есть ModemSerialPort то через него и отправляем данные
                if (rs != null)
                {
                    // Write passes only one of rs and ns, so from there only one of these two
                    // sends runs.
                    rs.Write(data, 0, size);
                }
                //иначе через TCPNetworkStream
                if (ns != null)
                {
                    ns.Send(data);
                }
                // Passes false here, whereas Read passes true for received bytes, so the dump
                // separates the two directions.
                FuncClass.DumpIt(BitConverter.ToString(buf, 0, buf.Length), false);
            }
            catch
            {
                // Any exception while writing or dumping is reported only as REQUEST_FAIL; the
                // exception itself is not logged.
                return REQUEST_STATUS.REQUEST_FAIL;
            }

            // Signals that a request was written and a reply should now be read and passed to
            // Translate.
            return REQUEST_STATUS.REQUEST_COUNTINUE;
        }

        #endregion

        #region Translate

        /// <summary>
        /// Interprets a verified reply, whose first byte is a code compared with REQUEST_TYPES
        /// members. In the order this code sets up, VERSION_ASK leads to DATETIME_ASK, then to
        /// DATETIME_MODIFY or MODIFY_BASE_ASK, then to DATA_INTERVAL_BYID_ASK and then to
        /// TRANSFER_BYID_ASK, and Send moves on to the next meter or to NO_REQUEST. REQUEST_END
        /// means r_type now holds the next step. REQUEST_COUNTINUE leaves r_type as it is.
        /// REQUEST_RETRY and REQUEST_FAIL report a bad or unexpected reply.
        /// </summary>
        public static REQUEST_STATUS Translate(byte[] values, bool useSync, int minS, int maxS, string name, int uspd_id, ref REQUEST_TYPES r_type, ref DateTime dtNow, ref DateTime dtLast, ArrayList meters)
        {
            switch (r_type)
            {
                // With nothing requested, any reply is accepted and the exchange goes on.
                case REQUEST_TYPES.NO_REQUEST:
                    return REQUEST_STATUS.REQUEST_COUNTINUE;
                // запрос интервала для считывания данных
                // перезаписали границы интервала
                case REQUEST_TYPES.TRANSFER_ASK:
                    //количество записей сгрупированных по каналам
                    if (REQUEST_TYPES.INFO == (REQUEST_TYPES)values[0])
                    {

                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestUpdateBase);


                        int tCnt = FuncClass.UpdateBase(values, name);

                        // A negative count means storing failed, so REQUEST_RETRY is returned and
                        // r_type stays the same.
                        if (tCnt < 0)
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestUpdateBaseError);
                            return REQUEST_STATUS.REQUEST_RETRY;
                        }
                        else
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestUpdateBaseInfo, tCnt));
                            // r_type stays the transfer step, so the next Send builds the next
                            // time chunk from iteration.
                            return REQUEST_STATUS.REQUEST_COUNTINUE;
                        }

                    }
                    else
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestIntervalError);
                        return REQUEST_STATUS.REQUEST_FAIL;
                    }
                //когда перезаписываем интервалы по конкретным контроллерам
                case REQUEST_TYPES.TRANSFER_BYID_ASK:
                    //количество записей сгруппированных по каналам
                    if (REQUEST_TYPES.INFOBYID == (REQUEST_TYPES)values[0])
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestExecSqls, meters[0], meters[1], meters[2]));


                        // Same as TRANSFER_ASK except that the reply code is INFOBYID and the
                        // current meter's third field is passed to UpdateBase.
                        int tCnt = FuncClass.UpdateBase(values, name, int.Parse(meters[2].ToString()));

                        if (tCnt < 0)
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestExecSqlsError);
                            return REQUEST_STATUS.REQUEST_RETRY;
                        }
                        else
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestUpdateBaseInfo, tCnt));
                            return REQUEST_STATUS.REQUEST_COUNTINUE;
                        }

                    }
                    else
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestIntervalError);
                        return REQUEST_STATUS.REQUEST_FAIL;
                    }
                // запрос на модификацию
                case REQUEST_TYPES.MODIFY_BASE_ASK:
                    // The raw first byte is compared with the codes for modified, failure and CRC
                    // error; any other byte counts as failure.
                    switch (values[0])
                    {
                        case (byte)REQUEST_TYPES.MODIFIED:
                            // Records in t_systemUSPD the time at which the concentrator's
                            // database was last brought up to date.
                            ModuleDB.ExecNonQuery("UPDATE t_systemUSPD set last_update=" + MainVar.DateToDateTimeFormat(DateTime.Now) + " where idUspd =" + uspd_id);
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestBaseUpdateSuccess);
                            r_type = REQUEST_TYPES.DATA_INTERVAL_BYID_ASK;
                            return REQUEST_STATUS.REQUEST_END;
                        case (byte)REQUEST_TYPES.FAIL:
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestBaseUpdateError);
                            return REQUEST_STATUS.REQUEST_FAIL;
                        // A CRC error in the sent SQL gives REQUEST_RETRY, so the same request can
                        // be built and sent again, unlike the FAIL reply.
                        case (byte)REQUEST_TYPES.CRC_ERROR:
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestBaseUpdateCrc);
                            return REQUEST_STATUS.REQUEST_RETRY;
                        default:
                            return REQUEST_STATUS.REQUEST_FAIL;
                    }
                // запрос версии базы
                case REQUEST_TYPES.VERSION_ASK:
                    if (REQUEST_TYPES.VERSION == (REQUEST_TYPES)values[0])
                    {

                        string version;
                        string minversion;
                        try
                        {
                            version = values[1].ToString();
                            version += ".";
                            version += values[2].ToString();
                            version += ".";
                            version += values[3].ToString();
                            version += ".";
                            version += values[4].ToString();
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestBaseVersion + " [" + version + "]");
                            #region Проверка настроек
                            minversion = ModuleDB.SelectScalar("select Val from t_SysParam where ParamName='MIN_VERS_DB_USPD'").ToString();
                            // An empty MIN_VERS_DB_USPD setting falls back to requiring version
                            // 1.0.
                            if (minversion == "")
                            {
                                minversion = "1.0";
                            }

                            #endregion
                        }
                        catch
                        {
                            return REQUEST_STATUS.REQUEST_FAIL;
                        }
                        // Only a result of 0 continues to the clock check; any other result skips
                        // both the time sync and the base update.
                        int retval = MainVar.CompareVersion(version, minversion);
                        if (retval == 0)
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestBaseVersionSuccess);
                            r_type = REQUEST_TYPES.DATETIME_ASK;
                            return REQUEST_STATUS.REQUEST_END;
                        }
                        else
                        {
                            // Both outcomes log the minimum version and then go straight to
                            // reading the meters' intervals.
                            if (retval < 0)
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestBaseVersionError1, minversion));
                            }
                            else
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestBaseVersionError2, minversion));
                            }
                            r_type = REQUEST_TYPES.DATA_INTERVAL_BYID_ASK;
                            return REQUEST_STATUS.REQUEST_END;
                        }
                    }
                    else
                        return REQUEST_STATUS.REQUEST_FAIL;
                // ответ на запрос даты
                case REQUEST_TYPES.DATETIME_ASK:
                    if (REQUEST_TYPES.TIME == (REQUEST_TYPES)values[0])
                    {
                        try
                        {
                            // Bytes 1 to 8 hold the concentrator's clock as DateTime ticks.
                            DateTime dtUspd = new DateTime(BitConverter.ToInt64(values, 1));
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestTime + " - [" + dtUspd.ToString() + "]");
                            // With sync turned off, the clock is only logged and the sequence
                            // moves on to the database check.
                            if (!useSync)
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestSyncDisabled);
                                r_type = REQUEST_TYPES.MODIFY_BASE_ASK;
                                return REQUEST_STATUS.REQUEST_END;
                            }
                            // The sign of the result chooses the action: positive fails the
                            // exchange, negative means no correction is needed, and zero sends the
                            // local time through DATETIME_MODIFY.
                            int retval = FuncClass.CompareTimes(dtUspd, DateTime.Now, maxS, minS);
                            if (retval > 0)
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestSyncError1);
                                return REQUEST_STATUS.REQUEST_FAIL;
                            }
                            if (retval < 0)
                            {
                                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestSyncNotNeed);
                                r_type = REQUEST_TYPES.MODIFY_BASE_ASK;
                                return REQUEST_STATUS.REQUEST_END;
                            }
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestSync);
                            r_type = REQUEST_TYPES.DATETIME_MODIFY;
                            return REQUEST_STATUS.REQUEST_END;
                        }
                        catch
                        {
                            WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestTimeReadError);
                            return REQUEST_STATUS.REQUEST_FAIL;
                        }
                    }
                    else
                        return REQUEST_STATUS.REQUEST_FAIL;
                case REQUEST_TYPES.DATETIME_MODIFY:
                    // A SET reply confirms the clock was changed; anything else gives
                    // REQUEST_RETRY with r_type kept, so the time is sent again.
                    if (REQUEST_TYPES.SET == (REQUEST_TYPES)values[0])
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestSyncSuccess);
                        r_type = REQUEST_TYPES.MODIFY_BASE_ASK;
                        return REQUEST_STATUS.REQUEST_END;
                    }
                    else
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestSyncError);
                        return REQUEST_STATUS.REQUEST_RETRY;
                    }
                // получены параметры об интервале, в котором можно считывать данные, сохраненные в контроллере
                // запись в БД последнего искомого периода и расчет искомого периода
                case REQUEST_TYPES.DATA_INTERVAL_ASK:
                    if (REQUEST_TYPES.DATA_INTERVAL == (REQUEST_TYPES)values[0])
                    {
                        //нижняя граница
                        DateTime dtLeft = new DateTime(BitConverter.ToInt64(values, 1));
                        //верхняя граница
                        DateTime dtRight = new DateTime(BitConverter.ToInt64(values, 9));

                        // Narrows the requested span to its overlap with the range the
                        // concentrator holds. Example: dtLast 08:00 and dtNow 12:00 with a reply
                        // of 09:00 to 11:30 become 09:00 to 11:30, while a reply of 07:00 to 13:00
                        // leaves both dates unchanged.
                        if (dtLeft > dtLast)
                        {
                            dtLast = dtLeft;
                        }
                        if (dtRight < dtNow)
                        {
                            dtNow = dtRight;
                        }

                        // Even this non-per-meter interval step goes on to the per-meter transfer.
                        r_type = REQUEST_TYPES.TRANSFER_BYID_ASK;
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestDataRead);
                        return REQUEST_STATUS.REQUEST_END;
                    }
                    else
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestIntervalError);
                        return REQUEST_STATUS.REQUEST_RETRY;
                    }
                // получены параметры об интервале, в котором можно считывать данные, сохраненные в контроллере ПО ID
                case REQUEST_TYPES.DATA_INTERVAL_BYID_ASK:
                    if (REQUEST_TYPES.INTERVALSBYID == (REQUEST_TYPES)values[0])
                    {
                        //нижняя граница
                        DateTime dtLeft = new DateTime(BitConverter.ToInt64(values, 1));
                        //верхняя граница
                        DateTime dtRight = new DateTime(BitConverter.ToInt64(values, 9));

                        // The narrowing works the same way as in DATA_INTERVAL_ASK. dtLast can
                        // only move later here, so a value left over from an earlier meter is not
                        // moved back.
                        if (dtLeft > dtLast)
                        {
                            dtLast = dtLeft;
                        }
                        if (dtRight < dtNow)
                        {
                            dtNow = dtRight;
                        }

                        r_type = REQUEST_TYPES.TRANSFER_BYID_ASK;

                        return REQUEST_STATUS.REQUEST_END;
                    }
                    else
                    {
                        // The error message names the current meter's fields; returning
                        // REQUEST_RETRY keeps the step the same.
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + string.Format(CommonResource.logUspdRequestGetIntervalError, meters[0], meters[1], meters[2]));
                        return REQUEST_STATUS.REQUEST_RETRY;
                    }
                default:
                    return REQUEST_STATUS.REQUEST_FAIL;
            }
        }

        #endregion

        /// <summary>
        /// Receives one reply and verifies it. client == null selects the modem serial port;
        /// otherwise the socket is read into the caller's data buffer. On true, buf holds the
        /// verified packet. On false, reDo is set to -1 when the connection is gone or nothing
        /// arrived on the socket, and is increased by one in the other failure cases.
        /// </summary>
        public static bool Read(ModemSerialPort RS, System.Net.Sockets.Socket client, string name, ref int reDo, REQUEST_TYPES r_type, bool use101, ref byte[] buf, byte[] data)
        {
            int readLength;
            //если работаем в режиме последовательного порта
            if (client == null)
            {
                //в течении какого времени должны принять данные
                DateTime currTime = DateTime.Now.AddMilliseconds(UspdModemRequesterThread.TIMEOUT_DATA_RECEIVE);

                //пока не пришли данные, либо не истек таймаут, либо не отвалился модем...
                while (!RS.packetReceived)
                {
                    // Polls in a tight loop until packetReceived, which is set outside this
                    // method, turns true, the TIMEOUT_DATA_RECEIVE deadline passes, or the
                    // carrier-detect line drops.
                    if ((currTime < DateTime.Now) || (!RS.CDHolding))
                    {
                        break;
                    }
                }

                //если данные не пришли
                if (!RS.packetReceived)
                {
                    RS.MODEM_INDX = 0;
                    // A dropped carrier means the modem link is lost, so reDo is set to -1; a
                    // timeout with the carrier still up only adds one to reDo.
                    if (!RS.CDHolding)
                    {
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logConnectLost);
                        reDo = -1;
                    }
                    else
                    {
                        RS.MODEM_INDX = 0;
                        WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logShortPacketError + RS.MODEM_INDX + " " + CommonResource.cByte);
                        reDo++;
                    }
                    return false;
                }
                // Clears the flag so the next Read waits for a new packet instead of reusing this
                // one.
                RS.packetReceived = false;
                // A packet flagged as received but with no bytes counts as no answer.
                if (RS.MODEM_INDX <= 0)
                {
                    WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logNoAnswer);
                    reDo++;
                    return false;
                }
                // buf now refers to the port's own receive buffer, and only the first MODEM_INDX
                // bytes of it are valid.
                buf = RS.MODEM_DATA;
                readLength = RS.MODEM_INDX;
            }
            else
            {

                try
                {
                    readLength = 0;
                    do
                    {
                        // Keeps appending into data at offset readLength. After each read it
                        // pauses 100 ms and repeats while the socket still reports bytes
                        // available, so a reply split across several segments is joined together.
                        readLength += client.Receive(data, readLength, data.Length - readLength, SocketFlags.None);
                        Thread.Sleep(100);

                    }
                    while ((client.Available != 0));
                    if (readLength == 0)
                    {
                        // A read of zero bytes is treated as an error, so it takes the same path
                        // as a socket exception and sets reDo to -1.
                        throw new Exception("No data");
                    }

                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdNoData, ex);
                    reDo = -1;
                    return false;
                }
                FuncClass.DumpIt(BitConverter.ToString(data, 0, readLength), true);
                buf = data;
            }

            // VerifyPack checks the packet against the step in r_type and the use101 mode, and
            // returns either the packet to use or null.
            buf = FuncClass.VerifyPack(buf, readLength, r_type, use101);

            if (buf == null)
            {
                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdWrongPacket);
                reDo++;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the channel and sends one request. The serial port is used when it exists and
        /// rsConnection is set. Otherwise a modem setup is reported as a connection error with reDo
        /// set to -1, and a network setup uses the socket. It returns true only when a reply should
        /// now be read.
        /// </summary>
        public static bool Write(bool isModem, ModemSerialPort RS, System.Net.Sockets.Socket client, int uspd_id, ref int iteration, ref DateTime lastDate, ref DateTime date, string name, ref REQUEST_TYPES r_type, bool use101, int port_id, ref ArrayList meterList, ref int reDo)
        {
            REQUEST_STATUS retval;
            if ((RS != null) && (RS.rsConnection))
            {
                retval = Send(RS, null, uspd_id, ref iteration, ref lastDate, ref date, name, ref r_type, ref use101, port_id, ref meterList);

            }
            else
            {
                if (isModem)
                {
                    WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdConnectError);
                    reDo = -1;
                    return false;
                }
                else
                {
                    retval = Send(null, client, uspd_id, ref iteration, ref lastDate, ref date, name, ref r_type, ref use101, port_id, ref meterList);
                }
            }

            switch (retval)
            {
                // A finished step resets reDo to 1 and iteration to 0, so the next step starts
                // from its first chunk.
                case REQUEST_STATUS.REQUEST_END:
                    reDo = 1;
                    iteration = 0;
                    return false;
                case REQUEST_STATUS.REQUEST_FAIL:
                    WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + CommonResource.logUspdRequestFail);
                    reDo++;
                    return false;
                case REQUEST_STATUS.REQUEST_COUNTINUE:
                    return true;
            }

            // REQUEST_UNKNOWN, or any other status, adds one to reDo without logging.
            reDo++;
            return false;
        }

        #region LastSend
        /// <summary>
        /// Ends an exchange. Unless use101 is set, it sends the single byte held in eop. When
        /// isLast is set, it also closes the connection: for a modem, through the Hayes escape
        /// "+++" with one-second guard pauses, then ATH to hang up and ATZ to reset, before closing
        /// the port.
        /// </summary>
        public static void LastSend(System.Net.Sockets.Socket client, ModemSerialPort RS, bool use101, bool isModem, bool isLast)
        {
            byte eop = 0xCC;
            if (isModem == true)
            {
                try
                {
                    if (!use101)
                    {
                        // GetBytes of a short gives two bytes and only the first is written; on a
                        // little-endian machine that first byte is eop itself.
                        RS.Write(BitConverter.GetBytes((short)eop), 0, 1);
                        FuncClass.DumpIt(eop.ToString(), false);
                    }
                    if (isLast)
                    {
                        Thread.Sleep(1000);
                        RS.Write("+++");
                        Thread.Sleep(1000);
                        RS.Write("ATH\r");
                        RS.Write("ATZ\r");
                        RS.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Modem errors are logged by their message, while socket errors in the branch
                    // below are ignored.
                    WWErrors.ToConsole(ex.Message);
                }
            }
            else
            {
                try
                {
                    if (!use101)
                    {
                        client.Send(BitConverter.GetBytes((short)eop), 1, SocketFlags.None);
                        FuncClass.DumpIt(eop.ToString(), false);
                    }
                    if (isLast)
                    {
                        client.Close();
                    }

                }
                catch
                { ; }
            }
        }
        #endregion
        #region NextData

        /// <summary>
        /// запись данных из источника в АРМ
        /// </summary>
        /// <param name="ioa">ioa</param>
        /// <param name="value">значение параметра</param>
        /// <param name="valueIndx">индекс</param>
        /// <param name="uc">тип класса данных из источника</param>
        /// <param name="dt">дата данных из источника</param>
        /// <param name="dataUnit">данные из источника</param>
        /// <returns></returns>
        public static bool NextData(string ioa, object value, int valueIndx, UserClass uc, DateTime dt, ASDU dataUnit)
        {
            // Pads the ioa to seven digits and splits it as 4 + 2 + 1. For example, "1203" becomes
            // "0001203", which gives asdu "0001", np "20" and dr "3".
            ioa = ioa.PadLeft(7, '0');
            string asdu = ioa.Substring(0, 4);
            string np = ioa.Substring(4, 2);
            string dr = ioa.Substring(6, 1);

            return NextData(asdu, np, dr, value, valueIndx, uc, dt, dataUnit);
        }
        public static bool NextData(string asdu, string np, string dr, object value, int valueIndx, UserClass uc, DateTime dt, ASDU dataUnit)
        {
            // A null value writes nothing and reports false.
            if (value == null)
                return false;

            // Numbers the half-hour slot of the day from 1 to 48 using integer division. For
            // example, 13:45 gives 825 / 30 = 27, plus 1 = 28; 00:00 gives 1 and 23:59 gives 48.
            int Idposchas = ((dt.Hour * 60 + dt.Minute) / 30) + 1;

            // An empty value is stored as "0".
            string fValue = value.ToString() == "" ? "0" : value.ToString();
            string idSession = "255";
            string SP_Name_Insert = "AddToData";
            // Placeholders 0 to 7 are filled at the end with the meter id, the date, the value,
            // dr, sKind2, StatusWInsert, the session and the half-hour slot; the constants 1, 1
            // and 100 are fixed.
            string SP_ParamString_Insert = "{0},'{1}', {2}, 1, 1, {3}, {4}, {5}, {6},100,{7}";
            string sKind2 = "";
            string StatusWInsert = "0";
            // The user class decides whether and how the value is stored. An empty sKind2 after
            // this switch means nothing is written and false is returned; that is the case for
            // UserClass6, for unlisted classes, and for the conditional branches when their test
            // fails.
            switch (uc)
            {

                case UserClass.UserClass2:
                    sKind2 = "8";
                    break;
                case UserClass.UserClass1:
                    sKind2 = "29";
                    break;
                case UserClass.UserClass3:
                    // Values of this class are stored only when they are non-negative and their
                    // timestamp is more than 30 minutes in the past.
                    if (float.Parse(fValue) >= 0)
                    {
                        if (dt < DateTime.Now.AddMinutes(-30))
                        {
                            sKind2 = "29";
                        }
                    }
                    // Indexes 48 and 49 are stored with status "1" instead of "0".
                    if (valueIndx == 48 || valueIndx == 49)
                    {
                        StatusWInsert = "1";
                    }
                    break;
                // Maps valueIndx 0 to 17 to fixed dr codes, replacing the one taken from the ioa.
                // Indexes 6 to 10 share dr "81" and differ only in StatusWInsert, and any other
                // index gets dr "0".
                case UserClass.UserClass4:
                    sKind2 = "7";
                    if (valueIndx == 0)
                        dr = "31";
                    else if (valueIndx == 1)
                        dr = "51";
                    else if (valueIndx == 2)
                        dr = "71";
                    else if (valueIndx == 3)
                        dr = "32";
                    else if (valueIndx == 4)
                        dr = "52";
                    else if (valueIndx == 5)
                        dr = "72";
                    else if (valueIndx == 6)
                    {
                        dr = "81";
                        StatusWInsert = "40";
                    }
                    else if (valueIndx == 7)
                    {
                        dr = "81";
                        StatusWInsert = "51";
                    }
                    else if (valueIndx == 8)
                    {
                        dr = "81";
                        StatusWInsert = "62";
                    }
                    else if (valueIndx == 9)
                    {
                        dr = "81";
                        StatusWInsert = "10";
                    }
                    else if (valueIndx == 10)
                    {
                        dr = "81";
                        StatusWInsert = "20";
                    }
                    else if (valueIndx == 11)
                        dr = "14";
                    else if (valueIndx == 12)
                        dr = "21";
                    else if (valueIndx == 13)
                        dr = "41";
                    else if (valueIndx == 14)
                        dr = "61";
                    else if (valueIndx == 15)
                        dr = "29";
                    else if (valueIndx == 16)
                        dr = "49";
                    else if (valueIndx == 17)
                        dr = "69";
                    else
                        dr = "0";
                    break;
                // Switches to the log procedures and a three-placeholder template; string.Format
                // ignores the extra arguments passed later. A dr of "1" selects AddToLog_gost.
                case UserClass.UserClass5:
                    sKind2 = " ";
                    SP_Name_Insert = (dr == "1") ? "AddToLog_gost" : "AddToLog";
                    SP_ParamString_Insert = "{0},'{1}', {2}";
                    // A record stamped with exactly this fixed date clears sKind2, so it is not
                    // stored.
                    if (dt == new DateTime(2000, 01, 01))
                    {
                        sKind2 = "";
                    }
                    break;
                case UserClass.UserClass6:
                    // UserClass6 values are only shown on the console and never stored.
                    WWErrors.ToConsole(dataUnit.SlaveName + ": " + CommonResource.logUspdOrMeterTime + " [" + fValue + "]");
                    break;
                case UserClass.UserClass7:
                    // Every index except 4 is stored, with the index itself as its status.
                    if (valueIndx != 4)
                    {
                        sKind2 = "8";
                        StatusWInsert = valueIndx.ToString();
                    }
                    break;
                case UserClass.UserClass9:
                    // Same age and sign test as UserClass3, but with a different kind and no
                    // special status indexes.
                    if (float.Parse(fValue) >= 0)
                    {
                        if (dt < DateTime.Now.AddMinutes(-30))
                        {
                            sKind2 = "30";
                        }
                    }
                    break;
            }
            if (sKind2 != "")
            {
                double numValue;
                // The value must also parse as a number under the current culture; if it does not,
                // nothing is written.
                if (!double.TryParse(fValue, NumberStyles.Float, CultureInfo.CurrentCulture, out numValue))
                {
                    return false;
                }
                int id_schet;
                try
                {
                    // Finds the meter by its np and asdu, joined through the feeder to its USPD
                    // membership; single quotes in both are doubled before they are inserted into
                    // the text.
                    string sqlt = "select s.idFiders "
                                 + " from t_schet s, t_fiders f, t_sostavuspd su, t_systemuspd u "
                                 + " where np = '{0}' and asdu = '{1}'"
                                 + " and s.idfiders = f.idfiders"
                                 + " and f.idfiders = su.idfiders"
                                 + " and su.iduspd = u.iduspd";
                    sqlt = string.Format(sqlt, (np ?? "").Replace("'", "''"), (asdu ?? "").Replace("'", "''"));
                    string s_id_schet = ModuleDB.SelectScalar(sqlt).ToString();
                    id_schet = int.Parse(s_id_schet);
                }
                catch
                {
                    // Any failure in the lookup or the id parse returns false without writing.
                    return false;
                }
                SP_ParamString_Insert = string.Format(SP_ParamString_Insert, id_schet, dt.ToString(MainVar.cDTime), fValue, dr, sKind2, StatusWInsert, idSession, Idposchas);
                // With showSqls enabled, the exact procedure call is echoed to the console before
                // it runs.
                if (Config.Instance.showSqls)
                {
                    WWErrors.ToConsole(dataUnit.SlaveName + ": SQLS << " + MainVar.MakeExecSQL(SP_Name_Insert, SP_ParamString_Insert));
                }
                ModuleDB.ExecNonQuery(MainVar.MakeExecSQL(SP_Name_Insert, SP_ParamString_Insert));
                return true;
            }
            return false;
        }

        #endregion

        #region IEC10x_Request

        /// <summary>
        /// Функция опроса по протоколу 104. (Как функция-обертка для 2-го потока сервера 104).
        /// </summary>
        /// <param name="param"></param>
        public static void IEC10x_Request_NoReturn(object param)
        {
            // Discards the result so the method fits the void ParameterizedThreadStart signature
            // that the Thread constructor in IEC10x_ListenOnce needs.
            IEC10x_Request(param);
        }

        /// <summary>
        /// Функция опроса по протоколу 104.
        /// </summary>
        /// <param name="param">[Common.Connection, string, ArrayList, bool?(IsCloseCon)]</param>
        /// <returns></returns>
        public static bool IEC10x_Request(Object param)
        {
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            ArrayList pr = (ArrayList)param;
            bool result = false;
            // Both ids come from the thread name that IEC10x_ListenOnce sets, so running this on a
            // thread named differently makes int.Parse throw.
            int id_session = int.Parse(Thread.CurrentThread.Name.Split('\x0002')[0]);
            int idPort = int.Parse(Thread.CurrentThread.Name.Split('\x0002')[1]);
            Common.Connection s = (Common.Connection)pr[0];
            FuncClass.SetDecSeparator(".");
            string asdu = (string)pr[1];
            // The address is read as hexadecimal; for example, "1A" becomes 26.
            UInt16 asdu_value = UInt16.Parse(asdu, NumberStyles.HexNumber);
            IEC104 iec = new IEC104(true, asdu_value);
            iec.ShowMessages = true;
            iec.SaveToLog = false;
            iec.DetailLog = Config.Instance.useDump;
            // Without a fourth entry, IsCloseCon keeps the IEC104 object's default.
            if (pr.Count > 3)
                iec.IsCloseCon = (bool)pr[3];
            FuncClass.MakeIecRequestList(iec, (ArrayList)pr[2], idPort);
            WWErrors.ToDbLog(iec.SlaveName, id_session, idPort, MainVar.DbLogMessageType.StartRequestUsdp, 104);
            // Runs the master session over the connection, with NextData passed as the callback
            // for each received value.
            ecErrors ret = iec.RunMaster(s, WWErrors.ToConsole, WWErrors.Logger, NextData);
            // Traffic and duration are recorded whether or not the session succeeded.
            SaveStat(iec.LastSessionDuration, iec.InTraffic, iec.OutTrafic, ModuleDB.GetPortName(idPort), ret, id_session, idPort);
            if (ret == ecErrors.NO_ERRORS)
            {
                // Recalculation and the platform timestamp update happen only after an error-free
                // session.
                FuncClass.RecalcPokaz(asdu, (ArrayList)pr[2], idPort);
                FuncClass.UpdatePlatform(asdu, DateTime.Now);
                result = true;
                WWErrors.ToDbLog(iec.SlaveName, id_session, idPort, MainVar.DbLogMessageType.EndRequestUspd, 0);
            }
            else
            {
                // The last exception's text, when there is one, is appended to the error message
                // stored in the database log.
                string addMes = iec.LastException == null ? " " : " " + iec.LastException?.ToString();
                WWErrors.ToDbLog(iec.SlaveName + ": " + ecLogger.GetErrorMessage(ret) + addMes, id_session, idPort, MainVar.DbLogMessageType.Error, 104);
            }
            return result;
        }

        #endregion

        #region SaveStat

        /// <summary>
        /// Сохранение статистики обмена с параметрами.
        /// </summary>
        /// <param name="dur">Продолжительность сессии обмена</param>
        /// <param name="inTraf">Принятый трафик</param>
        /// <param name="outTraf">Переданный трафик</param>
        /// <param name="status">Статус ошибки в сессии обмена.</param>
        /// <param name="namePort">Наименование порта</param>
        /// <param name="id_session">ID обменной сессии</param>
        /// <param name="port">ID порта</param>
        public static void SaveStat(TimeSpan dur, UInt64 inTraf, UInt64 outTraf, string namePort, ecErrors status, int id_session, int port)
        {
            // Both figures go to the database log; the byte total and the seconds are cast to int
            // for the numeric field.
            WWErrors.ToDbLog((inTraf + outTraf).ToString() + " " + CommonResource.cByte, id_session, port, MainVar.DbLogMessageType.RequestSize, (int)(inTraf + outTraf));
            WWErrors.ToDbLog(dur.TotalSeconds.ToString() + " " + CommonResource.cSec + ".", id_session, port, MainVar.DbLogMessageType.RequestTime, (int)(dur.TotalSeconds));
            if (!Config.Instance.SaveStatToFile)
            {
                return;
            }
            string fileName, sdir;
            sdir = Config.Instance.logDir;
            // Every session appends a line to one shared traffic.stat file in logDir.
            fileName = sdir + Path.DirectorySeparatorChar + "traffic.stat";
            bool wasExc;
            wasExc = false;
            DateTime dtMomento = DateTime.Now;
            StreamWriter tw = null;
            // Keeps trying for up to about 10 seconds, pausing one second after each failed
            // attempt. Despite its name, wasExc turns true on success and ends the loop.
            while (!wasExc && dtMomento.AddSeconds(10) > DateTime.Now)
            {
                try
                {
                    if (!File.Exists(fileName))
                    {
                        File.Create(fileName).Close();
                    }
                    // Opens in append mode with code page 1251 (Windows Cyrillic).
                    tw = new StreamWriter(fileName, true, Encoding.GetEncoding(1251));
                    tw.Write("Date: [{0}] Port: [{1}] Status [{2}] Received(bytes): [{3}] Sended(bytes): [{4}] Duration: [{5}] \r\n",
                        DateTime.Now, namePort, ecLogger.GetErrorMessage(status), inTraf, outTraf, dur);
                    tw.Flush();
                    tw.Close();
                    wasExc = true;
                }
                catch
                {
                    // Closes a half-opened writer before the next attempt so the file is not left
                    // open.
                    if (tw != null)
                    {
                        tw.Close();
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Сохранение статистики с параметрами.
        /// </summary>
        /// <param name="comNum">Занятость порта.</param>
        /// <param name="namePort">Наименование порта</param>
        /// <param name="state">Текущее состояние</param>
        public static void SaveComUsage(string comNum, string namePort, string state)
        {
            if (!Config.Instance.SaveStatToFile)
            {
                return;
            }
            string fileName;
            string sdir = Config.Instance.logDir;
            // Each port gets its own file, named after comNum.
            fileName = sdir + Path.DirectorySeparatorChar + comNum + "_stat.txt";
            bool wasExc = false;
            DateTime dtMomento = DateTime.Now;
            StreamWriter tw = null;
            while (!wasExc && dtMomento.AddSeconds(10) > DateTime.Now)
            {
                try
                {
                    // AppendAllText opens, writes and closes the file in one call, and it is
                    // retried within the same 10-second window as SaveStat.
                    File.AppendAllText(fileName, string.Format("{0} State: [{1}] Port: [{2}]\r\n", DateTime.Now, state, namePort), Encoding.GetEncoding(1251));
                    wasExc = true;
                }
                catch (Exception)
                {
                    if (tw != null)
                    {
                        tw.Close();
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        #endregion

        #region IEC10x_BeginToListen
        /// <summary>
        /// Accepts IEC 104 connections on port 2404 and starts one polling thread per accepted
        /// concentrator. On exit it listens again, after a second, while polling is enabled.
        /// </summary>
        public static void IEC10x_BeginToListen()
        {
            //Если не была отключена функция, перезапускаем.
            do
            {
                // Between listen cycles, waits up to one second in 100 ms steps and stops early
                // once RequestRunning is cleared.
                IEC10x_ListenOnce();
                for (int i = 0; i < 10 && FuncClass.RequestRunning; i++)
                    Thread.Sleep(100);
            }
            while (FuncClass.RequestRunning);
        }

        /// <summary>
        /// Runs one listening session: it opens the server socket and hands each accepted client to
        /// its own thread until RequestRunning is cleared or an error occurs, and it logs the start
        /// and end of the session to the database.
        /// </summary>
        private static void IEC10x_ListenOnce()
        {
            int id_session = FuncClass.GetSessionId();
            // An unnamed thread is given a name built from the session id plus 2; when the thread
            // already has a name, the session id is taken as one less than GetSessionId returned.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = ((id_session + 2).ToString() + "-1" + ((char)2).ToString() + ((char)2).ToString() + "0");
            }
            else
            {
                id_session--;
            }
            WWErrors.ToDbLog(CommonResource.logServer, id_session, -104, MainVar.DbLogMessageType.StartRequestPort, 104);

            TcpClient client = null;
            try
            {
                // Listens on every local interface on 2404, the standard IEC 60870-5-104 port.
                iecListener = new TcpListener(IPAddress.Any, 2404);
                iecListener.Start();
                WWErrors.ToConsole(CommonResource.logWaiting104);
                // AcceptTcpClient blocks, so a cleared RequestRunning is noticed only after the
                // next connection arrives, or when the listener is stopped, which makes the
                // pending accept throw into the catch below.
                while (FuncClass.RequestRunning)
                {
                    ///Создали объект класса при поступлении входящего подключения.
                    client = iecListener.AcceptTcpClient();
                    WWErrors.ToConsole(CommonResource.logClient104Connected + client.Client.RemoteEndPoint);
                    // Removes everything from the first colon onward, turning "host:port" into
                    // "host".
                    string ip = client.Client.RemoteEndPoint.ToString().Remove(client.Client.RemoteEndPoint.ToString().IndexOf(':'));
                    // Connections from addresses for which NeedToRequestUspd returns false are
                    // closed without polling.
                    if (!FuncClass.NeedToRequestUspd(ip))
                    {
                        client.Close();
                        continue;
                    }
                    Thread thr = new Thread(IEC10x_Request_NoReturn);
                    // 2 - id порта в базе, 3 - имя порта.
                    int portId;
                    portId = (int)(FuncClass.GetPortIdByIp(ip));
                    // The fields are separated by character 2: the session id, the port id, the
                    // port name and the sort number. IEC10x_Request reads the first two.
                    thr.Name = id_session.ToString() + '\x0002' + portId.ToString() + '\x0002' + ModuleDB.GetPortName(portId) + '\x0002' + ModuleDB.GetPortSortNum(portId);
                    ArrayList pr = new ArrayList();
                    NetworkConnection nc = new NetworkConnection(client);
                    string asdu = FuncClass.GetAsduByIp(ip);
                    pr.Add(nc);
                    pr.Add(asdu);
                    // Without a fourth entry, IEC10x_Request leaves IsCloseCon at its default.
                    pr.Add(null); // Все платформы подряд.
                    // The defaults are a read timeout of 30000 and a write timeout of -1, which
                    // GetPlatformTimeouts may replace for this ASDU before they are copied to the
                    // connection.
                    int Rtm = 30000, Wtm = -1;
                    FuncClass.GetPlatformTimeouts(asdu, ref Rtm, ref Wtm);
                    nc.Wtm = Wtm;
                    nc.Rtm = Rtm;
                    // Each accepted concentrator is polled on its own thread, so the loop goes
                    // straight back to accepting.
                    thr.Start(pr);
                }
                iecListener.Stop();
                if (client != null)
                {
                    client.Close();
                }
            }
            catch (Exception e)
            {
                // The error is logged, and the cleanup after it ignores any further exception.
                WWErrors.ToConsole(CommonResource.logServerError, e);
                try
                {
                    iecListener.Stop();
                    if (client != null)
                    {
                        client.Close();
                    }
                }
                catch { }
            }
            finally
            {
                // The end of the session is logged even after an error.
                WWErrors.ToDbLog(CommonResource.logServer, id_session, -1, MainVar.DbLogMessageType.EndRequestPort, 104);
            }
        }
        #endregion
    }
}
