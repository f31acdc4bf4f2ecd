/*
 * Polls a remote data source over the port's serial link and replicates its archive, load-profile,
 * measurement, event-log and quality records for every meter linked to this feeder. Each Load
 * method first runs HandShakeRemoute, which sends a Version request and sets the shared handshake
 * flag and the Version field. Version then decides how SendCommand lays out each request frame and
 * how each Get method slices the reply. Replies pass through ReadData, which collects a status
 * byte, a 4-byte payload length, the payload and a trailing CRC byte. Every decoded record is
 * turned into a stored-procedure call and written through queryResult and ExecSqls. Close sends
 * CloseConnection only when a handshake is still active.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ARM
{
    /// <summary>
    /// Device driver for the protocol handled by EcReplication; it never reads or sets a clock on
    /// the far side, and gets all of its data through request/response exchanges.
    /// </summary>
    public class DB_RalroLor : MeterDevice
    {
        /// <summary>
        /// Protocol version reported by the remote side. It stays 1 until a handshake reply of
        /// exactly 7 bytes overwrites it, and SendCommand and every parser branch on it.
        /// </summary>
        byte Version = 1;
        /// <summary>
        /// When true, every Get method asks for one calendar day per request and steps day by day
        /// up to today; when false, it sends a single open-ended request per meter.
        /// </summary>
        readonly bool Day_Req;

        /// <summary>
        /// The base constructor receives the reader and connection first, so MeterParam is already
        /// filled in when EC_DAY_REQ is checked here.
        /// </summary>
        public DB_RalroLor(IDataReader myRead, Connect con) : base(myRead, con)
        {
            capt = "DB RalroLor";
            deviceType = 3;
            useTimeRequest = false;
            // Only the exact string "1" turns on day-by-day requests; a missing key or any other
            // value leaves Day_Req false.
            if (MeterParam.ContainsKey("EC_DAY_REQ") && MeterParam["EC_DAY_REQ"].ToString() == "1")
            {
                Day_Req = true;
            }
        }

        /// <summary>
        /// Reads one reply frame and returns the number of bytes accepted, or 0 on failure; a
        /// non-null buffer is filled in place, a null one is replaced. Frame layout: status byte,
        /// 4-byte length N, N payload bytes, 1 CRC byte, so N + 6 bytes in all. A failed CRC throws
        /// instead of returning.
        /// </summary>
        int ReadData(uint tim, ref byte[] buffer)
        {
            int i = 0;
            byte[] b = new byte[1];
            List<byte> data = new List<byte>();
            try
            {
                // First byte is the status code that SendCommand later tests for a nonzero error.
                comPort.Read(tim, b, 1, false);
                data.Add(b[0]);
                i++;
                byte[] siz = new byte[4];
                comPort.Read(tim, siz, 4, false);
                // The length is read with BitConverter, so it uses the machine's byte order.
                int size = BitConverter.ToInt32(siz, 0);
                // A negative length, or one that would overflow once the 6 framing bytes are
                // added, is sent to the catch below, which reports 0 bytes.
                if (size < 0 || size > int.MaxValue - 6)
                {
                    throw new OverflowException();
                }
                // Example: N = 78 gives countByte = 84, meaning 1 status + 4 length + 78 payload +
                // 1 CRC.
                int countByte = size + 6;

                data.AddRange(siz);
                i += 4;
                // Reads the rest of the frame one byte at a time, so a timeout partway through
                // lands in the catch with the partial data kept in data.
                while (i < countByte)
                {
                    comPort.Read(tim, b, 1, false);
                    data.Add(b[0]); i++;
                }
            }
            catch
            {
                // Any read failure zeroes the count. Partial bytes may still be copied into buffer
                // and dumped, but with i = 0 the CRC check is skipped and callers see an empty
                // result.
                i = 0;
            }
            if (data.Count > 0)
            {
                // A null buffer is replaced with an exact-size copy. A caller's buffer that is too
                // small is left untouched and the count is zeroed, so an oversized reply reads as
                // no reply.
                if (buffer == null)
                {
                    buffer = data.ToArray();
                }
                else if (buffer.Length >= data.Count)
                {
                    data.CopyTo(buffer);
                }
                else
                {
                    i = 0;
                }
            }
            if (useDump)
            {
                if (buffer != null)
                {
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, i));
                }
                else
                {
                    WWErrors.ToConsole(Properties.CommonResource.logZeroBytesRecieved, this);
                }
            }
            // The last received byte must match the CRC computed over the bytes before it. Frames
            // of 2 bytes or fewer skip the check, and a mismatch throws rather than returning a
            // count.
            if (i > 2 && !EcReplication.isCorrectCRC(buffer, buffer[i - 1], 0, i - 1))
            {
                throw new Exception(Properties.CommonResource.cCrcError);
            }
            return i;
        }

        /// <summary>
        /// Builds and sends one request, then reads the reply into buf. Returns the reply length,
        /// or -1 when the far side answers InsufficientData for a meter type other than 22. Throws
        /// when nothing arrives, and clears handshake first so the next Load method handshakes
        /// again.
        /// </summary>
        int SendCommand(EcReplication.RequestType command, DateTime dt1, DateTime dt2, int meterNum, short meterType, byte param1, byte param2, ref byte[] buf)
        {
            byte[] send;

            // Version requests and protocol versions up to 2 use the 18-byte layout with a
            // one-byte meter type. Because Version starts at 1, the handshake itself always uses
            // this layout.
            if (command == EcReplication.RequestType.Version || Version <= 2)
            {
                //Сообщение для запроса версии
                //Первый байт, тип сообщения
                //Второй байт, производится формат запроса запроса - после версии протовола 2.0, все команды отличаются версией
                //последующие 4 байта - дата начала запроса
                //затем 4 байта дата конца запроса
                //затем номер прибора учёта
                //затем тип прибора учёта
                //затем два параметра
                //заключительный байт - контрольная сумма (XOR с 0 по 16 байт)

                send = new byte[18];
                send[0] = (byte)command;
                // The second byte carries the per-command format version from GetRequestVersion,
                // except for the Version request, which is fixed at 1.
                send[1] = command == EcReplication.RequestType.Version ? (byte)1 : EcReplication.GetRequestVersion(command);
                Array.Copy(BitConverter.GetBytes(EcReplication.dateTime2int(dt1)), 0, send, 2, 4);
                Array.Copy(BitConverter.GetBytes(EcReplication.dateTime2int(dt2)), 0, send, 6, 4);
                Array.Copy(BitConverter.GetBytes(meterNum), 0, send, 10, 4);
                send[14] = (byte)meterType;
                send[15] = param1;
                send[16] = param2;
                // The checksum byte is computed after every other field is in place, so it must
                // stay the last assignment.
                send[17] = EcReplication.GetCRC(send, 0, 17);
            }
            else
            {
                //Сообщение для запроса версии
                //Первый байт, тип сообщения
                //Второй байт, версии запроса - после версии протовола 2.0, все команды отличаются версией
                //последующие 4 байта - дата начала запроса
                //затем 4 байта дата конца запроса
                //затем номер прибора учёта
                //затем тип прибора учёта
                //затем два параметра
                //заключительный байт - контрольная сумма (XOR с 0 по 18 байт)

                send = new byte[19];
                send[0] = (byte)command;
                send[1] = EcReplication.GetRequestVersion(command);
                Array.Copy(BitConverter.GetBytes(EcReplication.dateTime2int(dt1)), 0, send, 2, 4);
                Array.Copy(BitConverter.GetBytes(EcReplication.dateTime2int(dt2)), 0, send, 6, 4);
                Array.Copy(BitConverter.GetBytes(meterNum), 0, send, 10, 4);
                // From protocol version 3 on, the meter type takes two bytes (14–15), which moves
                // both parameters and the checksum one byte further than in the short layout.
                Array.Copy(BitConverter.GetBytes(meterType), 0, send, 14, 2);
                send[16] = param1;
                send[17] = param2;
                // As in the short layout, the checksum is written last, into the final byte of the
                // 19-byte frame.
                send[18] = EcReplication.GetCRC(send, 0, 19);

            }

            //Отправка данных
            comPort.Write(WriteTimeout, DelayHD, send);
            //Получениеи анализ ответа
            int i = ReadData(ReadTimeout, ref buf);
            // Zero bytes means a timeout, a bad length or an oversized reply. The session is
            // marked as lost before throwing so the next call handshakes again.
            if (i <= 0)
            {
                handshake = false;
                throw new Exception(Properties.CommonResource.cNoDataCommand + EcReplication.RequestTypeToString(command) + ')');
            }
            else if (i >= 6 && buf[0] != 0)
            {
                //<LogValue value0="DBProc: {0}, команда {1}"value1="DBProc: {0}, command {1}"value2="DBProc: {0}, команда {1}"/>
                WWErrors.ToConsole(Properties.CommonResource.logDbEcError, EcReplication.ResponseTypeToString((EcReplication.ResponseType)buf[0]), EcReplication.RequestTypeToString(command));
                // Any nonzero status in a full-size reply is logged. Only InsufficientData changes
                // the result; other error statuses still return the length, and callers treat that
                // as a 6-byte empty reply.
                if (buf[0] == (byte)EcReplication.ResponseType.InsufficientData)
                {
                    //Актуальный счётчик API нет архива T14
                    if (meterType == 22)
                    {
                        buf = null;
                        // For meter type 22 the same request is resent once as type 4, and buf is
                        // reset to null so ReadData allocates a fresh array. The type-4 attempt
                        // cannot recurse again because it no longer matches 22.
                        return SendCommand(command, dt1, dt2, meterNum, 4, param1, param2, ref buf);
                    }
                    else
                    {
                        // -1 makes every Get loop stop for this meter without logging an empty
                        // result.
                        return -1;
                    }
                }
            }
            // A successful reply gives j = 6 + payload length, so callers use j - 6 > 0 to detect
            // data and j - 1 as the offset of the CRC byte.
            return i;
        }

        /// <summary>
        /// The repeat count is passed through but not used by HandShakeRemoute.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }
        public void HandShakeRemoute(int repeat)
        {
            // Once a handshake succeeds, every later Load call in the same session reuses it
            // without asking again.
            if (handshake) return;

            byte[] buf = null;
            // The Version request sends empty dates and zero meter number, type and parameters.
            int i = SendCommand(EcReplication.RequestType.Version, EcReplication.EmptyDate, EcReplication.EmptyDate, 0, 0, 0, 0, ref buf);
            // handshake is true only when a reply arrives with no error handling path returning
            // -1. A reply with no data makes SendCommand throw first, so handshake stays false and
            // the exception reaches the caller.
            handshake = i > 0;
            if (handshake && i == 7)
            {
                // A 7-byte reply has exactly one payload byte at offset 5, which becomes the
                // protocol version. Replies of any other length leave Version unchanged.
                Version = buf[5];
            }
            //<LogValue value0="Версія протокола"value1="Protocol version"value2="Версия протокола"/>
            WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Версія протокола", "Protocol version", "Версия протокола") + ' ' + Version.ToString());
        }

        /// <summary>
        /// Returns the local clock, since useTimeRequest is false and no time command exists in
        /// this protocol.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Intentionally empty; the remote side's clock is never adjusted from here.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
        }

        #region Load
        /// <summary>
        /// Reads archive (autoread) values for each linked meter and writes four energy channels
        /// per record. needAu comes from parameter table 1 and needTp from table 5, and both
        /// default to on when the meter has no row for this port.
        /// </summary>
        void GetArhiveData()
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            //читаем счётчики
            string sql = "select l.*,m.idSchet,m.serial,m.idtypeschet,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needTp from t_FiderLink l, t_schet m " +
                "left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID +
                " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=5 and p2.idport= " + PortID +
                " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;
            // When sub-devices are selected, only meters whose feeder is among them are read.
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            // The reader is disposed by the using block, and the whole per-meter loop runs while
            // it stays open.
            IDbConnection connection = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            using (IDataReader queryResultSchet = SQLQuery.Select(sql, connection, true))
            while (queryResultSchet.Read())
            {
                //необходимо ли запрашивать тот или иной параметр
                bool needAu = queryResultSchet["needAu"].ToString() == "1";
                // A meter with both flags off is skipped entirely.
                bool needTp = queryResultSchet["needTp"].ToString() == "1";
                if (needAu || needTp)
                {
                    //получаем номер прибора , если не смогли - переходим к следующему
                    int meterNum;
                    // A meter's serial must parse as an int because it is sent as the 4-byte meter
                    // number; one that does not is logged and skipped.
                    if (!int.TryParse(queryResultSchet["serial"].ToString(), out meterNum))
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cMeterSerialNotDefined + ' ' + queryResultSchet["serial"].ToString());
                        continue;
                    }

                    //получаем тип счётчика, если не смогли - переходим к следующему
                    short meterType;
                    // The meter type must fit a short; this value also decides the 22→4 fallback
                    // in SendCommand.
                    if (!short.TryParse(queryResultSchet["idtypeschet"].ToString(), out meterType))
                    {
                        WWErrors.ToConsole(meterNum + " " + Properties.CommonResource.cMeterTypeNotDefined + ' ' + queryResultSchet["idtypeschet"].ToString());
                        continue;
                    }

                    //получаем значения из конфигурации для работы с ним
                    int idFiders = int.Parse(queryResultSchet["idSlave"].ToString());
                    int idSchet = int.Parse(queryResultSchet["idSchet"].ToString());

                    DateTime dt;
                    // Sets the resume point: after the last autoread time when table data is
                    // wanted, otherwise the day after the last billing date.
                    if (needTp)
                    {
                        //Если тип таблицы
                        dt = GetLastDataAutoread(idSchet, PortID);
                        // A stored time that is not exactly midnight is moved forward one second
                        // so that record is not requested again, e.g. 13:45:00 becomes 13:45:01; a
                        // midnight value is kept as is.
                        if (dt.Hour != 0 || dt.Minute != 0 || dt.Second != 0)
                        {
                            dt = dt.AddSeconds(1);
                        }
                    }
                    else
                    {
                        // Drops the time of day and moves to the next day, so the last billed day
                        // is never requested twice.
                        dt = GetLastDataBillingV2(idSchet, PortID).Date;
                        dt = dt.AddDays(1);
                    }
                    WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadAutoreadFrom, meterNum, (dt).ToString(MainVar.cDTime)));

                    // Without Day_Req the end stays EmptyDate, which leaves the upper bound of the
                    // range to the far side.
                    DateTime endtm = EcReplication.EmptyDate;
                    while (true)
                    {
                        // With Day_Req the end is the next midnight after dt, so each request
                        // covers the rest of one day.
                        if (Day_Req)
                        {
                            endtm = dt.Date.AddDays(1);
                        }
                        byte[] b = null;
                        // The two flag bytes tell the far side which record kinds to return: 1 or
                        // 0 for needAu, then 1 or 0 for needTp.
                        int j = SendCommand(EcReplication.RequestType.Autoread, dt, endtm, meterNum, meterType, (byte)(needAu ? 1 : 0), (byte)(needTp ? 1 : 0), ref b);

                        // -1 means the far side has too little data for this meter, so no further
                        // days are requested for it.
                        if (j < 0)
                        {
                            break;
                        }
                        else if (j - 6 > 0)
                        {
                            // Records are fixed-size: 4 date bytes, a 2-byte tariff (1 byte before
                            // version 3), four 8-byte doubles and one table byte, for 39 or 38
                            // bytes.
                            int count;
                            if (Version >= 3)
                            {
                                // Example: j = 84 gives (84 - 6) / 39 = 2 records under version 3.
                                count = (j - 6) / 39;
                            }
                            else
                            {
                                count = (j - 6) / 38;
                            }
                            // Each record becomes four statements, one per energy channel.
                            queryResult = new string[count * 4];
                            // t starts at 5 to skip the status byte and the 4-byte length.
                            int n = 0, t = 5;

                            for (int s = 0; s < count; s++)
                            {
                                // BitConverter reads from b at the running offset t, so every
                                // field must advance t by exactly its size or all later records
                                // are misaligned.
                                DateTime dt2 = EcReplication.int2dateTime(BitConverter.ToInt32(b, t));
                                t += 4;
                                short tariff;
                                if (Version >= 3)
                                {
                                    tariff = BitConverter.ToInt16(b, t);
                                    t += 2;
                                }
                                else
                                {
                                    // The single-byte tariff is read as signed, so values above
                                    // 127 become negative.
                                    tariff = (sbyte)b[t];
                                    t++;
                                }
                                double ap = BitConverter.ToDouble(b, t);
                                t += 8;
                                double an = BitConverter.ToDouble(b, t);
                                t += 8;
                                double rp = BitConverter.ToDouble(b, t);
                                t += 8;
                                double rn = BitConverter.ToDouble(b, t);
                                t += 8;
                                byte targetTable = b[t];
                                t++;

                                // Channels 0 to 3 go to the same time and tariff. A value of
                                // exactly -1 is stored as SQL null, and the record's own table
                                // byte picks the target table.
                                queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFiders.ToString() + ",'" + dt2.ToString(MainVar.cDTime) + "'," + (ap == -1 ? "null" : ap.ToString()) + ",1,1," + tariff.ToString() + ",8,0,255," + targetTable.ToString() + ",0");
                                queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFiders.ToString() + ",'" + dt2.ToString(MainVar.cDTime) + "'," + (an == -1 ? "null" : an.ToString()) + ",1,1," + tariff.ToString() + ",8,1,255," + targetTable.ToString() + ",0");
                                queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFiders.ToString() + ", '" + dt2.ToString(MainVar.cDTime) + "'," + (rp == -1 ? "null" : rp.ToString()) + ",1,1," + tariff.ToString() + ",8,2,255," + targetTable.ToString() + ",0");
                                queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFiders.ToString() + ", '" + dt2.ToString(MainVar.cDTime) + "'," + (rn == -1 ? "null" : rn.ToString()) + ",1,1," + tariff.ToString() + ",8,3,255," + targetTable.ToString() + ",0");
                            }
                            // The statements gathered in queryResult are handed to ExecSqls before
                            // the next request, since the next reply overwrites queryResult.
                            ExecSqls();
                            // GetAuOK is set only when at least one record was decoded; an empty
                            // payload leaves it as it was.
                            if (n > 0)
                            {
                                GetAuOK = true;
                            }
                        }
                        else if (Day_Req)
                        {
                            //пустой результат ответа
                            //но включен параметр - запрос данных по одному дню
                            if (useDump)
                            {
                                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logNoAutoreadEc, meterNum, dt.ToString(MainVar.cDT)));
                            }
                            dt = dt.Date.AddDays(1);
                            // An empty day in day-by-day mode moves on to the next day until today
                            // has been requested.
                            if (dt <= DateTime.Today) continue;
                        }
                        else
                        {
                            //Если пустой результат или не включен параметр запроса данных по одному дню
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logNoAutoreadForMeter + meterNum);
                        }
                        // After data, or after an empty day past today, the start moves to the
                        // next midnight. The loop goes on only while that is not later than today.
                        if (Day_Req)
                        {
                            dt = dt.Date.AddDays(1);
                            if (dt <= DateTime.Today) continue;
                        }
                        // Reached in single-request mode or once all days up to today are done.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads load-profile points for each enabled meter (parameter table 2, default on). The
        /// point interval in minutes comes from the sp_grcom value of the meter's group.
        /// </summary>
        void GetProfileData()
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;
            // The inner join condition on idgrcom drops meters with no group, since their interval
            // would be unknown.
            string sqlstr = @"select l.*,m.idSchet,m.serial,m.idtypeschet,g.value,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2 and p.idport= " + PortID + @" left join sp_grcom g on m.idgrcom=g.idgrcom where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=g.idgrcom and l.idMaster=" + idFider;
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sqlstr += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection connection = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            using (IDataReader queryResultSchet = SQLQuery.Select(sqlstr, connection, true))
            while (queryResultSchet.Read())
            {
                // Only an explicit or defaulted flag of "1" enables reading; any other value skips
                // the meter.
                if (queryResultSchet["needRead"].ToString() != "1") continue;

                int meterNum;
                if (!int.TryParse(queryResultSchet["serial"].ToString(), out meterNum))
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterSerialNotDefined + ' ' + queryResultSchet["serial"].ToString());
                    continue;
                }

                short meterType;
                if (!short.TryParse(queryResultSchet["idtypeschet"].ToString(), out meterType))
                {
                    WWErrors.ToConsole(meterNum + " " + Properties.CommonResource.cMeterTypeNotDefined + ' ' + queryResultSchet["idtypeschet"].ToString());
                    continue;
                }

                byte timeInterval;
                // An interval that does not fit a byte throws, which stops the whole profile read
                // instead of skipping just this meter.
                if (!byte.TryParse(queryResultSchet["value"].ToString(), out timeInterval))
                {
                    throw new Exception(Properties.CommonResource.cMeterIntervalNotDefined);
                }
                int idFiders = int.Parse(queryResultSchet["idSlave"].ToString());
                // Unlike the other readers, the resume point is used exactly as returned, with no
                // extra second added.
                DateTime dt = GetLastPointProfilV2(int.Parse(queryResultSchet["idSchet"].ToString()), PortID);
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadProfileDbFrom, meterNum, (dt).ToString(MainVar.cDTime)));

                DateTime endtm = EcReplication.EmptyDate;
                List<string> sqlList = new List<string>();
                while (true)
                {
                    if (Day_Req)
                    {
                        endtm = dt.Date.AddDays(1);
                    }
                    byte[] b = null;
                    // From protocol version 2 on, ProfileV2 is requested. The interval is sent as
                    // the first parameter so the far side can group points by it.
                    int j = SendCommand(Version >= 2 ? EcReplication.RequestType.ProfileV2 : EcReplication.RequestType.Profile, dt, endtm, meterNum, meterType, timeInterval, 0, ref b);
                    if (j < 0)
                    {
                        break;
                    }
                    else if (j - 6 > 0)
                    {
                        // The reply holds several packets one after another. srt starts at 5 to
                        // skip the status byte and the 4-byte length.
                        int srt = 5;
                        // Bytes per point: 18 for version 3 and up (two doubles and two flag
                        // bytes), 10 for version 2 (one double and two flags), 5 for version 1 (a
                        // 4-byte value and one status byte).
                        int count = (Version >= 3 ? 18 : (Version == 2 ? 10 : 5));
                        sqlList.Clear();
                        // Parsing stops at j - 1 so the trailing CRC byte is never read as packet
                        // data.
                        while (srt < j - 1)
                        {
                            // Each packet starts with its own size, then the start time and tariff
                            // of its run of evenly spaced points.
                            int packsize = BitConverter.ToInt32(b, srt);
                            srt += 4;

                            DateTime d1 = EcReplication.int2dateTime(BitConverter.ToInt32(b, srt));
                            srt += 4;
                            short t;
                            // Version 1 sends a signed one-byte tariff; later versions send two
                            // bytes.
                            if (Version == 1)
                            {
                                t = (sbyte)b[srt];
                                srt++;
                            }
                            else
                            {
                                t = BitConverter.ToInt16(b, srt);
                                srt += 2;
                            }

                            // v2 is NaN by default and set only in version 3 and up, so a second
                            // channel row is written only when the reply carries a second value.
                            double v1, v2 = double.NaN;
                            byte q1;
                            byte q2;
                            // Example: packsize 45 with 10-byte points gives (45 - 5) / 10 = 4
                            // points.
                            int pcount = (packsize - 5) / count;
                            for (int p = 0; p < pcount; p++)
                            {
                                if (Version == 1)
                                {
                                    // Version 1 values are raw unsigned integers turned to doubles
                                    // by uint2doubleGr, and the status byte is not consumed here
                                    // but by the shared increment below.
                                    v1 = EcReplication.uint2doubleGr(BitConverter.ToUInt32(b, srt));
                                    srt += 4;
                                    q2 = b[srt];
                                    // These five status codes are stored 20 lower with q1 set to
                                    // 1; any other code is kept as is with q1 = 0.
                                    if (q2 == 120 || q2 == 121 || q2 == 127 || q2 == 221 || q2 == 222)
                                    {
                                        q2 -= 20;
                                        q1 = 1;
                                    }
                                    else
                                    {
                                        q1 = 0;
                                    }
                                }
                                else if (Version == 2)
                                {
                                    // Version 2 order: 8-byte value, then the second flag byte,
                                    // then the first.
                                    v1 = BitConverter.ToDouble(b, srt);
                                    srt += 8;
                                    q2 = b[srt];
                                    srt++;
                                    q1 = b[srt];
                                }
                                else
                                {
                                    // Version 3 adds a second 8-byte value before the two flag
                                    // bytes.
                                    v1 = BitConverter.ToDouble(b, srt);
                                    srt += 8;
                                    v2 = BitConverter.ToDouble(b, srt);
                                    srt += 8;
                                    q2 = b[srt];
                                    srt++;
                                    q1 = b[srt];
                                }
                                // This shared increment consumes the last byte of every point,
                                // whichever version branch ran.
                                srt++;
                                // The slot number counts intervals from midnight starting at 1,
                                // e.g. 01:30 with a 30-minute interval gives 90 / 30 + 1 = 4.
                                int itr = (d1.Hour * 60 + d1.Minute) / timeInterval + 1;
                                // The first value is stored under channel 29 with the tariff, both
                                // flags and the slot number.
                                sqlList.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},29,{4},255,{5},{6}", idFiders, d1.ToString(MainVar.cDTime), v1, t, q1, q2, itr)));
                                // The second value, present only from version 3 on, goes to
                                // channel 30 with the same time and flags.
                                if (!double.IsNaN(v2))
                                {
                                    sqlList.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},30,{4},255,{5},{6}", idFiders, d1.ToString(MainVar.cDTime), v2, t, q1, q2, itr)));
                                }
                                // Points in a packet have no time of their own; each is one
                                // interval after the one before, counted from the packet's start
                                // time.
                                d1 = d1.AddMinutes(timeInterval);
                            }
                        }
                        // Nothing is written and no success flag is set when a reply held packets
                        // but no points.
                        if (sqlList.Count > 0)
                        {
                            queryResult = sqlList.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                            // Records each feeder whose profile was written, created on first use
                            // and kept free of duplicates.
                            if (SlavesReadGr == null)
                            {
                                SlavesReadGr = new List<int>();
                            }
                            if (!SlavesReadGr.Contains(idFiders))
                            {
                                SlavesReadGr.Add(idFiders);
                            }
                        }
                    }
                    else
                    {
                        //пустой результат ответа
                        if (Day_Req)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(Capt + Properties.CommonResource.logNoProfileForDate, meterNum, dt.ToString(MainVar.cDT));
                            }
                            // An empty day moves on to the next day until today has been
                            // requested.
                            dt = dt.Date.AddDays(1);
                            if (dt <= DateTime.Today) continue;
                        }
                        else
                        {
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logNoProfileDb + meterNum);
                        }
                    }
                    // Same day-stepping rule as the archive reader: go on while the next midnight
                    // is not past today.
                    if (Day_Req)
                    {
                        dt = dt.Date.AddDays(1);
                        if (dt <= DateTime.Today) continue;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Reads instantaneous measurements for each enabled meter (parameter table 4, default on).
        /// Every record holds a time and 18 float values.
        /// </summary>
        void GetMeashurement()
        {
            // Indexed by the value position 0–17 in each record; gives the code stored for that
            // value as either the xAC or the xT argument of AddToData.
            byte[] Valtb = { 0x15, 0x29, 0x3D, 0x1D, 0x31, 0x45, 0x0E, 0x1F, 0x33, 0x47, 0x20, 0x34, 0x48, 0x28, 0x33, 0x3E, 0x0A, 0x14 };

            HandShakeRemoute(Repeat);
            if (!handshake) return;
            string sqlstr = "select l.*,m.idSchet,m.serial,m.idtypeschet,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m " +
                "left join t_schetextparam p on m.idschet=p.idschet and p.idtable=4 and p.idport= " + PortID +
                " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sqlstr += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection connection = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            using (IDataReader queryResultSchet = SQLQuery.Select(sqlstr, connection, true))
            while (queryResultSchet.Read())
            {
                if (queryResultSchet["needRead"].ToString() != "1") continue;

                int meterNum;
                if (!int.TryParse(queryResultSchet["serial"].ToString(), out meterNum))
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterSerialNotDefined + ' ' + queryResultSchet["serial"].ToString());
                    continue;
                }

                short meterType;
                if (!short.TryParse(queryResultSchet["idtypeschet"].ToString(), out meterType))
                {
                    WWErrors.ToConsole(meterNum + " " + Properties.CommonResource.cMeterTypeNotDefined + ' ' + queryResultSchet["idtypeschet"].ToString());
                    continue;
                }
                int idFiders = int.Parse(queryResultSchet["idSlave"].ToString());
                DateTime dt = GetLastDataMultim(int.Parse(queryResultSchet["idSchet"].ToString()), PortID);
                // A resume time with nonzero seconds is moved forward one second so that record is
                // not fetched again; whole-minute times stay as they are.
                if (dt.Second > 0)
                {
                    dt = dt.AddSeconds(1);
                }
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadMultimFrom, meterNum, (dt).ToString(MainVar.cDTime)));

                DateTime endtm = EcReplication.EmptyDate;
                while (true)
                {
                    if (Day_Req)
                    {
                        endtm = dt.Date.AddDays(1);
                    }
                    byte[] b = null;
                    // Measurements take no request parameters, so both are zero.
                    int j = SendCommand(EcReplication.RequestType.Multim, dt, endtm, meterNum, meterType, 0, 0, ref b);
                    if (j < 0)
                    {
                        break;
                    }
                    else if (j - 6 > 0)
                    {
                        // A record is 4 date bytes plus 18 floats of 4 bytes each, 76 bytes; e.g.
                        // j = 158 gives (158 - 6) / 76 = 2 records.
                        int count = (j - 6) / 76;
                        // Room for 18 statements per record; records skipped below leave their
                        // slots unfilled.
                        queryResult = new string[count * 12 + count * 6];
                        int n = 0, t = 5;
                        for (int s = 0; s < count; s++)
                        {
                            DateTime dt2 = EcReplication.int2dateTime(BitConverter.ToInt32(b, t));
                            t += 4;
                            // Records older than the resume point are skipped by moving past their
                            // 72 float bytes so the next record stays aligned.
                            if (dt2 < dt)
                            {
                                t += 72;
                                continue;
                            }
                            for (int aa = 0; aa < 18; aa++)
                            {
                                float Iac = BitConverter.ToSingle(b, t);
                                t += 4;
                                int xT, xAC;
                                // Positions 0–12 put the table code in xAC with xT 0. Positions
                                // 13–17 use the fixed 0x51 as xAC and put the table code in xT.
                                if (aa <= 12)
                                {
                                    xT = 0;
                                    xAC = Valtb[aa];
                                }
                                else
                                {
                                    xAC = 0x51;
                                    xT = Valtb[aa];
                                }
                                // Each value is stored under channel 7 with its AC and T codes.
                                queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFiders.ToString() + ",'" + dt2.ToString(MainVar.cDTime) + "'," + Iac.ToString() + ",1,1," + xAC.ToString() + ",7," + xT.ToString() + ",255,0,0");
                            }
                        }
                        ExecSqls();
                    }
                    else
                    {
                        //пустой результат ответа
                        if (Day_Req)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(Capt + Properties.CommonResource.logNoMultimDbForDate, meterNum, dt.ToString(MainVar.cDT));
                            }
                            dt = dt.Date.AddDays(1);
                            if (dt <= DateTime.Today) continue;
                        }
                        else
                        {
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logNoMultimDb + meterNum);
                        }
                    }
                    if (Day_Req)
                    {
                        dt = dt.Date.AddDays(1);
                        if (dt <= DateTime.Today) continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reads event-journal entries for each enabled meter (parameter table 3, default on), each
        /// one a time and a 4-byte event code.
        /// </summary>
        void GetLogEventData()
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            // Same feeder and sub-device selection as the other readers, with only the parameter
            // table number changed.
            string sqlstr = "select l.*,m.idSchet,m.serial,m.idTypeSchet,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m " +
                "left join t_schetextparam p on m.idschet=p.idschet and p.idtable=3 and p.idport= " + PortID +
                " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sqlstr += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection connection = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            using (IDataReader queryResultSchet = SQLQuery.Select(sqlstr, connection, true))
            while (queryResultSchet.Read())
            {
                if (queryResultSchet["needRead"].ToString() != "1") continue;


                int meterNum;
                if (!int.TryParse(queryResultSchet["serial"].ToString(), out meterNum))
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterSerialNotDefined + ' ' + queryResultSchet["serial"].ToString());
                    continue;
                }

                short meterType;
                if (!short.TryParse(queryResultSchet["idtypeschet"].ToString(), out meterType))
                {
                    WWErrors.ToConsole(meterNum + " " + Properties.CommonResource.cMeterTypeNotDefined + ' ' + queryResultSchet["idtypeschet"].ToString());
                    continue;
                }
                int idFiders = int.Parse(queryResultSchet["idSlave"].ToString());
                DateTime dt = GetLastDataJurnal(int.Parse(queryResultSchet["idSchet"].ToString()), PortID);
                if (dt.Second > 0)
                {
                    dt = dt.AddSeconds(1);
                }
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadEventsAcFrom, meterNum, (dt).ToString(MainVar.cDTime)));

                DateTime endtm = EcReplication.EmptyDate;
                while (true)
                {
                    if (Day_Req)
                    {
                        endtm = dt.Date.AddDays(1);
                    }
                    byte[] b = null;
                    int j = SendCommand(EcReplication.RequestType.Jurnal, dt, endtm, meterNum, meterType, 0, 0, ref b);
                    if (j < 0)
                    {
                        break;
                    }
                    else if (j - 6 > 0)
                    {
                        int srt = 5;
                        // Entries are 8 bytes, so this sizes the array for every entry in the
                        // reply.
                        queryResult = new string[(j - 6) / 8];
                        int n = 0;
                        // Stops before the CRC byte at j - 1.
                        while (srt < j - 1)
                        {
                            DateTime d1 = EcReplication.int2dateTime(BitConverter.ToInt32(b, srt));
                            srt += 4;
                            int st = BitConverter.ToInt32(b, srt);
                            srt += 4;
                            // Both fields are read before the age check, so skipping an old entry
                            // still moves srt past it.
                            if (d1 < dt) continue;
                            // The time is written with milliseconds, using the cDTimeMiSec format.
                            queryResult[n++] = MainVar.MakeExecSQL("AddToLog", idFiders.ToString() + ",'" + d1.ToString(MainVar.cDTimeMiSec) + "'," + st.ToString());
                        }
                        ExecSqls();
                    }
                    else
                    {
                        //пустой результат ответа
                        if (Day_Req)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(Capt + Properties.CommonResource.logNoJurnalDbForDate, meterNum, dt.ToString(MainVar.cDT));
                            }
                            dt = dt.Date.AddDays(1);
                            if (dt <= DateTime.Today) continue;
                        }
                        else
                        {
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logNoJurnalDb + meterNum);
                        }
                    }
                    if (Day_Req)
                    {
                        dt = dt.Date.AddDays(1);
                        if (dt <= DateTime.Today) continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reads power-quality parameters (parameter table 7). Unlike the other readers, the flag
        /// defaults to 0 here, so only meters with an explicit active row for this port are read.
        /// </summary>
        void GetQualityParams()
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            // coalesce to 0 means a meter with no row in t_schetextparam is skipped by the check
            // below.
            string sqlstr = "select l.*,m.idSchet,m.serial,m.idTypeSchet,coalesce(p.active,0) as needRead from t_FiderLink l, t_schet m " +
                "left join t_schetextparam p on m.idschet=p.idschet and p.idtable=7 and p.idport= " + PortID +
                " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sqlstr += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection connection = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            using (IDataReader queryResultSchet = SQLQuery.Select(sqlstr, connection, true))
            while (queryResultSchet.Read())
            {
                if (queryResultSchet["needRead"].ToString() != "1") continue;

                int meterNum;
                if (!int.TryParse(queryResultSchet["serial"].ToString(), out meterNum))
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterSerialNotDefined + ' ' + queryResultSchet["serial"].ToString());
                    continue;
                }

                short meterType;
                if (!short.TryParse(queryResultSchet["idtypeschet"].ToString(), out meterType))
                {
                    WWErrors.ToConsole(meterNum + " " + Properties.CommonResource.cMeterTypeNotDefined + ' ' + queryResultSchet["idtypeschet"].ToString());
                    continue;
                }
                int idFiders = int.Parse(queryResultSchet["idSlave"].ToString());
                DateTime dt = GetLastDataQualityParam(int.Parse(queryResultSchet["idSchet"].ToString()), PortID);
                if (dt.Second > 0)
                {
                    dt = dt.AddSeconds(1);
                }
                WWErrors.ToConsole(Capt + Properties.CommonResource.logGetQualityParamsFromDb, meterNum, dt.ToString(MainVar.cDTime));
                DateTime endtm = EcReplication.EmptyDate;
                while (true)
                {
                    if (Day_Req)
                    {
                        endtm = dt.Date.AddDays(1);
                    }
                    byte[] b = null;
                    int j = SendCommand(EcReplication.RequestType.QualityParams, dt, endtm, meterNum, meterType, 0, 0, ref b);
                    if (j < 0)
                    {
                        break;
                    }
                    else if (j - 6 > 0)
                    {
                        int srt = 5;
                        // Entries are 10 bytes: 4 date bytes, a 2-byte parameter code and a 4-byte
                        // float value.
                        queryResult = new string[(j - 6) / 10];
                        int n = 0;
                        while (srt < j - 1)
                        {
                            DateTime d1 = EcReplication.int2dateTime(BitConverter.ToInt32(b, srt));
                            srt += 4;
                            // The parameter code is passed to AddToQuality unchanged, alongside
                            // the value.
                            short par = BitConverter.ToInt16(b, srt);
                            srt += 2;
                            float val = BitConverter.ToSingle(b, srt);
                            srt += 4;
                            // All three fields are consumed before the age check, so skipping
                            // keeps the offset aligned.
                            if (d1 < dt) continue;
                            queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFiders.ToString() + ",'" + d1.ToString(MainVar.cDTimeMiSec) + "'," + par.ToString() + "," + val.ToString());
                        }
                        ExecSqls();
                    }
                    else
                    {
                        //пустой результат ответа
                        if (Day_Req)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(Capt + Properties.CommonResource.logNoQualityForDate, meterNum, dt.ToString(MainVar.cDT));
                            }
                            dt = dt.Date.AddDays(1);
                            if (dt <= DateTime.Today) continue;
                        }
                        else
                        {
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logNoQuality + meterNum);
                        }
                    }
                    if (Day_Req)
                    {
                        dt = dt.Date.AddDays(1);
                        if (dt <= DateTime.Today) continue;
                    }
                    break;
                }
            }
            // Set once every meter has been processed, whether or not any values were found. It is
            // not reached when the handshake fails or an exception escapes.
            ReadQualityParamsOK = true;
        }
        #endregion
        #region Public
        /// <summary>
        /// The public Load methods each log a start message and run the matching reader; each
        /// reader handshakes on its own if needed.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDb, this);
            GetProfileData();
        }
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataDb, this);
            GetArhiveData();
        }
        /// <summary>
        /// Unlike the other Load methods, any exception from the measurement read, including a lost
        /// link or CRC error, is swallowed here.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParamDb, this);
                GetMeashurement();
            }
            catch { }
        }
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventDataDb, this);
            GetLogEventData();
        }
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
            GetQualityParams();
        }
        #endregion
        /// <summary>
        /// Sends CloseConnection only when a session is active, and ignores every error from it.
        /// </summary>
        public override void Close()
        {
            if (handshake)
            {
                // The flag is cleared before sending, so the device counts as disconnected even if
                // the close request fails or times out.
                handshake = false;
                //Закрытие соединения
                try
                {
                    // The close request uses the same frame layout as the active Version, with
                    // empty dates and zero parameters.
                    byte[] buf = null;
                    SendCommand(EcReplication.RequestType.CloseConnection, EcReplication.EmptyDate,
                        EcReplication.EmptyDate, 0, 0, 0, 0, ref buf);
                }
                catch
                {
                }
            }
        }
    }
}
