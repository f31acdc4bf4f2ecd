/*
 * Reads an energy meter over Modbus TCP and queues its readings as stored-procedure calls in
 * queryResult, which ExecSqls then runs. HandShake parses the call number into the slave address
 * that every later request uses. It also reads the serial number and, unless OnlyCurrent is set,
 * checks the meter's interval setting, so it has to run before the other methods. Register reads
 * give the meter clock and the current totals. Two record files read with ReadFileRecord hold the
 * interval profile (file 1, records 0 to 495) and the daily archive (file 2, records 0 to 10).
 * Each record holds up to six 36-byte entries: a 32-bit Unix timestamp followed by four 64-bit
 * values scaled by one million.
 */
using System;

namespace ARM
{
    public class Sea_Asoe : MeterDevice
    {
        /// <summary>
        /// Modbus client built in the constructor with this device as its owner and TCP framing
        /// switched on; its modbusStatus text is appended to every read error.
        /// </summary>
        private readonly modbus mb;
        /// <summary>
        /// Unit address parsed from nCall in HandShake; it keeps the default 0 until then, so
        /// Close, GetTime and the load methods depend on HandShake having run first.
        /// </summary>
        private byte slaveId;

        public Sea_Asoe(System.Data.IDataReader myRead, Connect con) : base(myRead, con)
        {
            // An empty CallNum column becomes an empty nCall, which HandShake later replaces with
            // address 1.
            if (string.IsNullOrEmpty(myRead["CallNum"].ToString()))
                nCall = "";
            mb = new modbus(this)
            {
                useModbusTCP = true
            };
        }
        /// <summary>
        /// Treats the unsigned 32-bit value at start as seconds after 1970-01-01 UTC and returns it
        /// in local time; a value of 3600, for example, is 01:00 UTC on that day shown in the local
        /// zone.
        /// </summary>
        static DateTime BufToDateTime(byte[] buf, int start)
        {
            uint val = modbus.GetValueUInt32Ext(buf, start);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(val).ToLocalTime();
            return dt;
        }
        /// <summary>
        /// Makes up to repeat attempts and stops at the first one whose reads and checks all pass,
        /// setting handshake.
        /// </summary>
        public override void HandShake(int repeat)
        {
            if (string.IsNullOrEmpty(nCall))
                nCall = "1";
            // A call number that is not numeric or lies outside 0 to 255 fails here, before any
            // retry, because it cannot be a one-byte unit address.
            if (!byte.TryParse(nCall, out slaveId))
                throw new Exception(Properties.CommonResource.logCallNumNotEnter);

            for (int i = 0; i < repeat; i++)
            {
                try
                {
                    // Reads two holding registers (function 3) from address 35. The expected
                    // length of 13 is the 9 header bytes of a Modbus TCP reply plus 4 data bytes,
                    // which is why the serial starts at offset 9.
                    byte[] b = mb.sendRequest(slaveId, 35, 2, 3, 13);
                    if (b == null) throw new Exception(Properties.CommonResource.cReadSerialError + ": " + mb.modbusStatus);
                    MeterSerial = modbus.GetValueUInt32Ext(b, 9);
                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString(), this);
                    if (!OnlyCurrent)
                    {
                        //Проверка параметров конфигурации счетчика
                        WWErrors.ToConsole(Properties.CommonResource.logGetMeterInerval, this);
                        // Register 37 holds the interval in seconds: 1800 divided by 60 gives 30.
                        // The result must equal meterInterval, because all the record arithmetic
                        // in the load methods steps in meterInterval minutes.
                        b = mb.sendRequest(slaveId, 37, 1, 3, 11);
                        if (b == null) throw new Exception(Properties.CommonResource.cReadSerialError + ": " + mb.modbusStatus);
                        ushort val = modbus.GetValueUInt16(b, 9);
                        val /= 60;
                        if (val != meterInterval)
                        {
                            WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, val, meterInterval), this);
                            throw new Exception("Ошибка параметров счетчика");
                        }
                    }
                    handshake = true;
                    break;
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, ex);
                    // A failure in any attempt is only logged. On the last attempt the original
                    // exception is replaced by the handshake error. If repeat is zero or less, no
                    // request is sent and handshake keeps its previous value.
                    if (i + 1 == repeat)
                        throw new Exception(Properties.CommonResource.cHandshakeNikError);
                }
            }
        }

        public override void Close()
        {
            // Sets coil 0 with function 15 (write multiple coils), using the address from
            // HandShake.
            mb.SendMultipleCoil(slaveId, 0, 1, 15, new byte[] { 1 });
        }

        public override DateTime GetTime()
        {
            // Two registers from address 0 carry the meter clock as Unix seconds.
            var resTime = mb.sendRequest(slaveId, 0, 2, 3, 13);
            if (resTime == null) throw new Exception(Properties.CommonResource.cReadDateTimeError + ": " + mb.modbusStatus);
            return BufToDateTime(resTime, 9);
        }

        /// <summary>
        /// Returns without sending anything, so callers get no error and the meter clock stays as
        /// it was.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            //Парус не поддерживает установку даты
        }

        /// <summary>
        /// Reads profile entries from file 1 that are not older than the last stored profile time
        /// and queues four values per interval. It first finds the newest filled record, then turns
        /// the time gap into a record number, then reads forward through the ring of 496 records.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            try
            {
                DateTime startReadProfile = GetLastDataGrPokazV2(idDevice, PortID);
                // If the last stored time lies in the future, there is nothing to read.
                if (startReadProfile>DateTime.Now)
                {
                    return;
                }
                DateTime endTime = DateTime.Now;
                // The file holds at most 2976 entries (496 records of six), so a gap longer than
                // 2975 intervals is cut. At 14:47 with a 30-minute interval, endTime becomes 14:30
                // and the start moves 2975 intervals before that.
                if (endTime.Subtract(startReadProfile).TotalMinutes / meterInterval > 2975)
                {
                    endTime = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute / meterInterval * meterInterval);
                    startReadProfile = endTime.AddMinutes(-2975 * meterInterval);
                }
                byte[] buf;
                // maxPos and lastBuf remember the last record found during the search that held at
                // least one entry.
                int maxPos = 0;
                byte[] lastBuf = null;
                //Сначала определяем нужную запись
                int curPos = 495;
                // Searches for the last filled record, starting from the top record 495. A short
                // reply moves down by half the distance to maxPos; a full reply moves up by half
                // that distance and becomes maxPos. A continue inside a do-while still tests the
                // loop condition. If every record is empty, the positions run 495, 248, 124, 62
                // and so on down to 1, and the loop ends with lastBuf still null.
                do
                {
                    // Requests 108 registers (216 bytes), which is six 36-byte entries. Data begin
                    // at offset 11 of the reply, so a reply shorter than 47 bytes holds no
                    // complete entry.
                    buf = mb.ReadFileRecord(slaveId, 1, (ushort)curPos, 108);
                    if (buf == null) throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                    if (buf.Length < (11 + 36))
                    {
                        //неправильно считали, попробуем уменьшить
                        curPos -= Math.Abs(maxPos - curPos) / 2;
                        continue;
                    }
                    //нашли запись, выравниваем
                    if (curPos == 495) break; //уже поставили ту какую надо
                    //если стало больше половины то +, иначе -
                    int NewCurPos = curPos + Math.Abs(maxPos - curPos) / 2;
                    maxPos = curPos;
                    lastBuf = buf;
                    curPos = NewCurPos;
                } while (Math.Abs(maxPos - curPos) > 1);
                // When the search moved away from record 495, the result is the last full record,
                // not the position where the loop stopped.
                if (curPos != 495)
                {
                    curPos = maxPos;
                    buf = lastBuf;
                }
                // No filled record was found, so there is no profile to read.
                if (buf == null || buf.Length < 11 + 36)
                    return;

                // A full record 495 means the file is written to its end. The sixth entry (offset
                // 11 + 5 * 36) is compared with the wanted start. If that entry is not older than
                // the start, reading begins at entry 2975, minus the interval gap, minus one,
                // divided by six to give a record.
                if (curPos == 495 && buf.Length > (11 + 180))
                {
                    var startTime = BufToDateTime(buf, 11 + 180);
                    //если еще не дошли до нужного, перейдем к нему
                    if (startTime < startReadProfile)
                    {
                        //какое время нас интересует
                        int needRec = (int)startReadProfile.Subtract(startTime).TotalMinutes / meterInterval - 1;
                        // needRec is the number of intervals from that entry to the wanted start,
                        // less one. For example, 10:00 against 12:00 with 30 minutes gives 120 /
                        // 30 - 1 = 3, which is record 0, entry 3. The cap of 2970 keeps the index
                        // inside the file.
                        if (needRec > 2970)
                            needRec = 2970; //не существует, не помню что за дата была, но раньше первого лопатили счетчик
                                            //на какую запись необходимо встать
                        curPos = needRec / 6;
                        //если начальная позиция позволяет вытащить нужное время
                        buf = mb.ReadFileRecord(slaveId, 1, (ushort)curPos, 108);
                        if (buf == null) throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                        // needRec % 6 picks the entry inside the record just read. If that entry
                        // is already later than the start, needRec moves back by the surplus
                        // intervals, but never below entry 0.
                        startTime = BufToDateTime(buf, 11 + (needRec % 6) * 36);
                        if (startTime > startReadProfile)
                        {
                            needRec -= (int)(startTime.Subtract(startReadProfile).TotalMinutes / meterInterval);
                            if (needRec < 0) needRec = 0;
                            curPos = needRec / 6;
                        }
                    }
                    else
                        //curPos - столько записей нужно прочитать
                        curPos = ((2975 - (int)startTime.Subtract(startReadProfile).TotalMinutes / meterInterval) - 1) / 6;
                }
                else
                {
                    //curPos - сюда пришествия он указывает на последнюю запись если буфер больше половины указывает на первую
                    //если последняя запись получена выясним где в ней сутки находится
                    int needRec = (buf.Length - 9) / 36 - 1;
                    // If even that newest entry is older than the start, there is nothing new.
                    // Otherwise, record * 6 + entry gives its absolute number, from which the
                    // intervals back to the start plus one are taken away. Record 10, entry 3 is
                    // entry 63; at 14:00 against 12:00 with 30 minutes that drops by 5 to 58, so
                    // reading starts at record 9.
                    var testTime = BufToDateTime(buf, 11 + needRec * 36);
                    //если и она меньше, то прекращаем чтение
                    if (testTime < startReadProfile)
                    {
                        return;
                    }
                    //выберем начало чтения
                    // maxPos - запись с данными которые еще не прочтены, 
                    //смещаемся на номер последней записи в ней
                    needRec += curPos * 6;
                    //сдвинемся на количество записей
                    needRec -= (int)testTime.Subtract(startReadProfile).TotalMinutes / meterInterval + 1;
                    // Clamped at entry 0 so the record number cannot go negative.
                    if (needRec < 0) needRec = 0;
                    curPos = needRec / 6;
                }

                if (useDump)
                    WWErrors.ToConsole(string.Format("Чтение графика начиная с записи №{0}", curPos), this);

                // Reserves one slot per value: the intervals from the start to now plus one, times
                // four. Three hours at 30 minutes gives (6 + 1) * 4 = 28 slots, and reading stops
                // once they are filled.
                queryResult = new string[(((int)DateTime.Now.Subtract(startReadProfile).TotalMinutes / meterInterval + 1) * 4)];
                int resPos = 0;
                // curFile counts the records read, so the ring of 496 records is walked at most
                // once.
                int curFile = 0;
                do
                {
                    buf = mb.ReadFileRecord(slaveId, 1, (ushort)curPos, 108);
                    // On a failed read, the values already queued are stored before the exception
                    // leaves, so a partial read is kept.
                    if (buf == null)
                    {
                        if (resPos > 0)
                        {
                            ExecSqls();
                            GetGrPOK = true;
                        }
                        throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                    }
                    // A record with no complete entry marks the end of the written data.
                    if (buf.Length < 47)
                        break;

                    int pos = 11;
                    while (pos < buf.Length)
                    {
                        var fileTime = BufToDateTime(buf, pos);
                        // Entries whose time falls off the interval grid or has nonzero seconds
                        // are skipped.
                        if ((fileTime.Minute % meterInterval != 0) || (fileTime.Second != 0))
                        {
                            pos += 36;
                            continue;
                        }
                        if (fileTime >= startReadProfile)
                        {
                            // pp0pos is the interval's number within the day, counted from 1. For
                            // example, 13:30 with 30 minutes gives 810 / 30 + 1 = 28.
                            int pp0pos = fileTime.Hour * 60 + fileTime.Minute;
                            pp0pos = pp0pos / meterInterval + 1;
                            for (var j = 1; j < 5; j++)
                            {
                                //Данные графика перепутаны местами с кодами триад(см. р 23.4.9.1)
                                double val = modbus.GetValueUInt64Ext(buf, pos + 4 + (j - 1) * 8);
                                val /= 1000000;
                                queryResult[resPos++] = MainVar.MakeExecSQL("AddToData", this.idFider + ", '" + fileTime.ToString(MainVar.cDTime) + "', " + val.ToString("F6") + ", 1, 1, " + j.ToString() + ", 30, 0, 255, 100, " + pp0pos.ToString());
                            }
                            // Raising the start to the accepted time means any later entry older
                            // than it ends the scan, which stops the walk where the ring turns
                            // back to older data.
                            startReadProfile = fileTime;
                        }
                        else if (resPos > 0)
                        {
                            // Setting curFile to 495 makes the increment below reach 496, which
                            // ends the outer loop.
                            curFile = 495;
                            break;
                        }
                        pos += 36;
                        if (resPos == queryResult.Length)
                            break;
                    }
                    curPos++;
                    // Record 495 is followed by record 0 as the file wraps around.
                    if (curPos == 496)
                        curPos = 0;
                    curFile++;
                } while ((curFile != 496) && (resPos != queryResult.Length));
                // Stores what was queued and sets GetGrPOK.
                if (resPos > 0)
                {
                    ExecSqls();
                    GetGrPOK = true;
                }
            }
            catch (Exception ex)
            {
                string txt = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(ex, true, true, txt);
            }
        }

        /// <summary>
        /// Queues the four current totals and, in OnlyCurrent mode near an interval boundary,
        /// copies them into profile and day rows, then stores them. It then reads the daily archive
        /// from file 2 in the same way LoadProfileData reads file 1.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            try
            {
                DateTime now = DateTime.Now;
                // next is the result of RoundToNearest with a span of meterInterval minutes, and
                // nSlice is its number in the day from 1. For example, next at 00:00 gives 1, and
                // next at 13:30 with 30 minutes gives 28.
                DateTime next = now.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                int nSlice = next.Hour * 60 + next.Minute;
                nSlice = nSlice / meterInterval + 1;

                // Four slots hold the current totals; OnlyCurrent can add up to two more per
                // channel, hence twelve.
                queryResult = new string[(OnlyCurrent ? 12 : 4)];
                int resPos = 0;

                // Start registers of the four 64-bit totals, four registers apart. Each read of 4
                // registers expects 17 bytes: 9 header bytes and 8 data bytes.
                ushort[] PP0Registers = new ushort[] { 2, 6, 10, 14 };
                for (var j = 1; j < 5; j++)
                {
                    //Данные графика перепутаны местами с кодами триад(см. р 23.4.9.1)
                    byte[] resTime = mb.sendRequest(slaveId, PP0Registers[j - 1], 4, 3, 17);
                    if (resTime == null) throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                    double val = modbus.GetValueUInt64Ext(resTime, 9);
                    val /= 1000000;
                    queryResult[resPos++] = MainVar.MakeExecSQL("AddToData", this.idFider + ", '" + now.ToString(MainVar.cDTime) + "', " + val.ToString("F6") + ", 1, 1, " + j.ToString() + ", 8, 0, 255, 100, 0");
                    // Only in OnlyCurrent mode, and within five minutes of next, is the total also
                    // saved as the profile value of interval nSlice at time next. At the first
                    // interval of the day (nSlice 1) it is saved a third time, with the same row
                    // fields as the current total but at time next.
                    if (OnlyCurrent && Math.Abs((next - now).TotalMinutes) < 5)
                    {
                        queryResult[resPos++] = MainVar.MakeExecSQL("AddToData", this.idFider + ", '" + next.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + j.ToString() + ", 30, 0, 255 ,100," + nSlice.ToString());
                        GetGrPOK = true;
                        if (nSlice == 1)
                        {
                            queryResult[resPos++] = MainVar.MakeExecSQL("AddToData", this.idFider + ", '" + next.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + j.ToString() + ", 8, 0, 255 ,100,0");
                            GetAuOK = true;
                        }
                    }
                }
                // The current totals are stored before the archive read, so they are kept even if
                // that read fails.
                ExecSqls();

                DateTime maxTimeA = GetLastDataBillingV2(idDevice, PortID);
                // If the archive is already stored up to today or later, nothing is read; older
                // gaps are limited to 61 days.
                if (DateTime.Today.Subtract(maxTimeA).TotalDays <= 0)
                {
                    return;
                }
                var startReadArchive = maxTimeA;
                if (DateTime.Today.Subtract(startReadArchive).TotalDays > 61)
                    startReadArchive = DateTime.Today.AddDays(-61);
                //Начинаем вычитывать архивные данные
                //Сначала определяем нужную запись
                int curPos = 10;
                byte[] buf;
                // Tries records 10 down to 0 until one holds at least one entry. If none does, buf
                // is record 0's short reply and the check after the loop returns.
                do
                {
                    buf = mb.ReadFileRecord(slaveId, 2, (ushort)curPos, 108);
                    if (buf == null) throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                    if (buf.Length >= (11 + 36))
                        break;

                    curPos--;
                } while (curPos >= 0);

                if (buf.Length < (11 + 36))
                {
                    return;
                }
                // Record 10 with more than one entry counts as a filled file. The date of its
                // second entry picks the start record, using days instead of intervals and the
                // caps 60 and 61 instead of 2970 and 2975.
                if (curPos == 10 && buf.Length > 11 + 36)
                {
                    var startTime = BufToDateTime(buf, 11 + 36).Date;
                    //если еще не дошли до нужного, перейдем к нему
                    if (startTime < startReadArchive)
                    {
                        //какое время нас интересует
                        int needRec = (int)startReadArchive.Subtract(startTime).TotalDays - 1;
                        // needRec is the day distance less one. An entry dated day 1 against a
                        // start on day 8 gives 7 - 1 = 6, which is record 1, entry 0.
                        if (needRec > 60)
                            needRec = 60; //не существует
                                          //на какую запись необходимо встать
                        curPos = needRec / 6;
                        //если начальная позиция позволяет вытащить нужное время
                        buf = mb.ReadFileRecord(slaveId, 2, (ushort)curPos, 108);
                        if (buf == null) throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                        // needRec % 6 picks the entry inside the record. If its date is later than
                        // the start, needRec moves back by the surplus days, but never below 0.
                        startTime = BufToDateTime(buf, 11 + (needRec % 6) * 36).Date;
                        if (startTime > startReadArchive)
                        {
                            needRec -= (int)(startTime.Subtract(startReadArchive).TotalDays);
                            if (needRec < 0) needRec = 0;
                            curPos = needRec / 6;
                        }
                    }
                    else
                        //curPos - столько записей нужно прочитать
                        curPos = (61 - (int)startTime.Subtract(startReadArchive).TotalDays) / 6;
                }
                else
                {
                    //curPos - сюда пришествия он указывает на последнюю запись если буфер больше половины указывает на первую
                    //если последняя запись получена выясним где в ней сутки находится
                    int needRec = (buf.Length - 9) / 36 - 1;
                    var testTime = BufToDateTime(buf, 11 + needRec * 36).Date;
                    //если и она меньше, то прекращаем чтение
                    if (testTime < startReadArchive)
                    {
                        return;
                    }
                    //выберем начало чтения
                    // maxPos - запись с данными которые еще не прочтены, 
                    //смещаемся на номер последней записи в ней
                    needRec += curPos * 6;
                    //сдвинемся на количество записей
                    needRec -= (int)testTime.Subtract(startReadArchive).TotalDays + 1;
                    if (needRec < 0) needRec = 0;
                    curPos = needRec / 6;
                }
                if (useDump)
                    WWErrors.ToConsole(string.Format("Чтение архива начиная с записи №{0}", curPos), this);

                // Four slots per day from the start to today inclusive; a start three days ago
                // gives (3 + 1) * 4 = 16.
                queryResult = new string[(((int)DateTime.Today.Subtract(startReadArchive).TotalDays + 1) * 4)];
                resPos = 0;
                int curFile = 0;
                do
                {
                    buf = mb.ReadFileRecord(slaveId, 2, (ushort)curPos, 108);
                    // A failed read stores what was already queued and sets GetAuOK before the
                    // exception leaves.
                    if (buf == null)
                    {
                        if (resPos > 0)
                        {
                            ExecSqls();
                            GetAuOK = true;
                        }
                        throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                    }
                    if (buf.Length < 47)
                        break;
                    int pos = 11;
                    while (pos < buf.Length)
                    {
                        var fileTime = BufToDateTime(buf, pos);
                        // Only entries stamped exactly at local midnight count as daily values;
                        // all others are skipped.
                        if (fileTime != fileTime.Date)
                        {
                            pos += 36;
                            continue;
                        }
                        if (fileTime >= startReadArchive)
                        {
                            for (var j = 1; j < 5; j++)
                            {
                                //Данные графика перепутаны местами с кодами триад(см. р 23.4.9.1)
                                double val = modbus.GetValueUInt64Ext(buf, pos + 4 + (j - 1) * 8);
                                val /= 1000000;
                                // Daily rows are stored with slice number 0.
                                queryResult[resPos++] = MainVar.MakeExecSQL("AddToData", this.idFider + ", '" + fileTime.ToString(MainVar.cDTime) + "', " + val.ToString("F6") + ", 1, 1, " + j.ToString() + ", 8, 0, 255, 100, 0");
                            }
                            startReadArchive = fileTime;
                        }
                        else if (resPos > 0)
                        {
                            // curFile 10 plus the increment below reaches 11, which ends the walk.
                            curFile = 10;
                            break;
                        }
                        pos += 36;
                        if (resPos == queryResult.Length)
                            break;
                    }
                    curPos++;
                    // Record 10 wraps to record 0.
                    if (curPos == 11)
                        curPos = 0;
                    curFile++;
                } while ((curFile != 11) && (resPos != queryResult.Length));
                if (resPos > 0)
                {
                    ExecSqls();
                    GetAuOK = true;
                }
            }
            catch (Exception ex)
            {
                string txt = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, txt);
            }
        }
        /// <summary>
        /// Reads nothing and returns at once.
        /// </summary>
        public override void LoadEnergyParam()
        {
        }
        /// <summary>
        /// Reads nothing and returns at once.
        /// </summary>
        public override void LoadLogEventData()
        {
        }
    }
}
