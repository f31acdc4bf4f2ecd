/*
 * Reads a three-phase meter over a serial port and turns its replies into database rows. HandShake
 * must run first: it sends the request, acknowledgement and encrypted password, then reads the
 * serial number and the channel configuration. That configuration sets grChannels and the useC
 * flags, which LoadProfileData later uses to split profile records into channels. The load methods
 * build SQL calls in a list, store them in queryResult and run them with ExecSqls. LoadProfileData
 * also fills eventLog with code and time pairs, which LoadLogEventData writes afterwards, so the
 * profile must be loaded before the events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ARM.Properties;
using SystemHelper;

namespace ARM
{
    /// <summary>
    ///     Класс счетчика СТРИМ-А1140
    /// </summary>
    public class A1140 : AMeters
    {
        /// <summary>
        /// Lets LoadEnergyParam retry once after closing the connection on its first failure;
        /// nothing in this class sets it back to true, so later failures are reported at once.
        /// </summary>
        private bool _firstreadmultim = true;


        /// <summary>
        /// When the reader's passw column is empty, an eight-zero password is used; otherwise
        /// password is not touched here.
        /// </summary>
        public A1140(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            if (myRead["passw"].ToString() == "")
                password = "00000000";
        }


        /// <summary>
        /// Reads the channel register and parses four hex digits after the first character of the
        /// first reply field, e.g. "(C003)" gives 0xC003; a failed command throws.
        /// </summary>
        protected void ReadDirectionConfig()
        {
            byte[] data = null;
            int offset;
            if (SendCommand("R1", "777001(02)", ref data, out offset))
            {
                MFormat type;
                string[] res = DecryptMessage(data, offset, out type);

                var conf = ushort.Parse(res[0].Substring(1, 4), NumberStyles.HexNumber);
                SetDirectionConfig(conf);
            }
            else
                throw new Exception(CommonResource.cReadProfileConfigError);
        }

        /// <summary>
        /// BitConverter gives the ushort's bytes in machine order (low byte first on little-endian
        /// hosts), so BitArray index k is bit k of the value; 0xC003 sets bits 0, 1, 14 and 15 and
        /// enables all four flags. grChannels always holds 16 entries here.
        /// </summary>
        private void SetDirectionConfig(ushort conf)
        {
            grChannels = new BitArray(BitConverter.GetBytes(conf));
            useC3 = grChannels[14];
            useC4 = grChannels[15];
            useC1 = grChannels[0];
            useC2 = grChannels[1];
        }

        /// <summary>
        /// The loop makes repeat + 1 attempts: with repeat = 2, j takes 1, 2 and 3 inside the body.
        /// An earlier success returns at once because handshake is already true.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if (handshake) return;

                // Clearing input and closing first make every handshake start on a fresh line
                // state.
                ClearInputData();
                Close();

                byte[] data = null;
                var j = 0;
                //Нормализуем номер вызова
                nCall = nCall.PadLeft(3, '0');
                // Padding turns "5" into "005"; an empty or zero call number pads to "000" and is
                // then sent as empty.
                if (nCall == "000")
                    nCall = "";
                var rez = BoudeRatToStrNum();
                while (j++ <= repeat)
                {
                    if (j > 10)
                        WWErrors.ToConsole(CommonResource.logHandshakeTry + (j + 1), this);
                    byte[] bufT = EncryptMessage(MFormat.Request, new[] {nCall});
                    if (useDump)
                        WWErrors.ToConsole("S-> " + IecDecode(bufT, bufT.Length));
                    comPort.Write(false, WriteTimeout, DelayHD, bufT);
                    // Any exception while reading the identification reply, including a reply
                    // shorter than five bytes, counts as a failed attempt and the loop sends a new
                    // request.
                    try
                    {
                        ReadData(ref data, 47, false, 13);
                        rez = ((char) data[4]).ToString();
                    }
                    catch
                    {
                        continue;
                    }

                    // The acknowledgement carries the character taken from the fifth byte of the
                    // identification reply.
                    bufT = EncryptMessage(MFormat.Acknowledgement_ToI, new[] {"0" + rez + HANDSHAKE_MODE});
                    if (useDump)
                        WWErrors.ToConsole("S-> " + IecDecode(bufT, bufT.Length));
                    comPort.Write(false, WriteTimeout, DelayHD, bufT);

                    MFormat type = MFormat.UNKNOWN;

                    var length = ReadData(ref data);
                    var res = DecryptMessage(data, length, out type);
                    //Ответ на первый запрос. Нестабильно, да. Но после этого ответа счетчик только ждёт команды.
                    //Если не проигнорировать его, то счетчик зависнет в позе жди ответа на Р2, который уже может и не придти.
                    if (Config.Instance.Ignore1140SecondAnswer || (type == MFormat.Command && res[0] == "8048"))
                    {
                        // The password step runs when the reply is a Command whose first field is
                        // "8048", or always when Ignore1140SecondAnswer is set; otherwise the loop
                        // starts a new attempt.
                        var pass = password;
                        // The second field loses its first and last characters, e.g. "(1234ABCD)"
                        // becomes "1234ABCD", and is passed with the password to EncryptPassword.
                        var ra = res[1].Substring(1, res[1].Length - 2);
                        var encr = EncryptPassword(pass, ra);

                        bufT = EncryptMessage(MFormat.Command, new[] {"P2", $"({encr})"});
                        if (useDump)
                            WWErrors.ToConsole("S-> " + IecDecode(bufT, bufT.Length));
                        comPort.Write(false, WriteTimeout, DelayHD, bufT);

                        length = ReadData(ref data);
                        var answer = GetMessageFormat(data, length);
                        // handshake becomes true only on an Acknowledgement reply; any other reply
                        // leaves it false, logs a wrong password and retries.
                        if (handshake = answer == MFormat.Acknowledgement)
                        {
                            ReadSerial();

                            WWErrors.ToConsole(CommonResource.logReadChannelConfig, this);
                            // The channel configuration must be read here because LoadProfileData
                            // needs grChannels before it parses any record.
                            ReadDirectionConfig();

                            // Commas are replaced with dots before parsing, and AUTOREAD_KOEF is
                            // divided by the value, e.g. 1000 / 2 = 500; a missing or unparsable
                            // parameter leaves it unchanged.
                            if (MeterParam.ContainsKey("1140_GN_KOEF") &&
                                float.TryParse(
                                    MeterParam["1140_GN_KOEF"].ToString().Replace(',', '.'), out var koef))
                                AUTOREAD_KOEF /= koef;

                            return;
                        }

                        WWErrors.ToConsole(CommonResource.logHandshakeWrongPass, this);
                    }
                }

                // Reached only when every attempt ended without an Acknowledgement.
                throw new Exception(CommonResource.cHandshakeNoAnswer);
            }
            catch
            {
                // The port is closed on any failure, and the original exception is rethrown
                // unchanged.
                Close();
                throw;
            }
        }

        /// <summary>
        /// The string holds seconds, minutes and hours in decimal at 0, 2 and 4, hex day and month
        /// bytes at 6 and 8, and a two-digit year at 12, skipping 10-11. The day keeps two tens
        /// bits and the month one, so a day byte 0x25 or 0xE5 gives 25 and a month byte 0x11 or
        /// 0x91 gives 11. Shorter input returns DateTime.MinValue.
        /// </summary>
        private DateTime StrToDateTime(string str)
        {
            if (str.Length < 14) return DateTime.MinValue;
            var year = str.Substring(12, 2);
            var tmpMonth = byte.Parse(str.Substring(8, 2), NumberStyles.HexNumber);
            var month = ((tmpMonth >> 4) & 1)*10 + (tmpMonth & 15);
            var tmpDay = byte.Parse(str.Substring(6, 2), NumberStyles.HexNumber);
            var day = (((tmpDay >> 4) & 3)*10) + (tmpDay & 15);
            var hour = str.Substring(4, 2);
            var minute = str.Substring(2, 2);
            var second = str.Substring(0, 2);

            return new DateTime(2000 + int.Parse(year), month, day, int.Parse(hour), int.Parse(minute), int.Parse(second));
        }

        /// <summary>
        /// The reply field loses its parentheses and goes through StrToDateTime, so a short field
        /// yields MinValue instead of an exception; a failed command throws.
        /// </summary>
        public override DateTime GetTime()
        {
            byte[] data = null;
            int offset;
            if (SendCommand("R1", "861001(07)", ref data, out offset, 2, false, 3))
            {
                MFormat type;
                var res = DecryptMessage(data, offset, out type);
                return StrToDateTime(res[0].Trim(')', '('));
            }
            throw new Exception(CommonResource.cReadDateTimeError);
        }

        /// <summary>
        /// The written time is newTime plus two seconds. Every failure, including an unsuccessful
        /// command, is wrapped by WWErrors.CatchException with Capt and the message.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                byte[] data = null;
                int offset;
                var corr = newTime.AddSeconds(2);
                var s = DateTimeToStr(corr);
                if (SendCommand("W2", "861001(" + s + ")", ref data, out offset)) return;
                throw new Exception(CommonResource.cConnectionError2);
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true,
                    Capt + CommonResource.cSyncTimeError + e.Message);
            }
        }

        /// <summary>
        /// One RD command returns a block, and each value is taken from a fixed offset in it. All
        /// rows share one timestamp taken just after the read. If the command returns false, an
        /// empty list is executed.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(CommonResource.logLoadEnergyParam, this);
            try
            {
                int offset;
                byte[] data = null;
                var sqls = new List<string>();
                if (SendCommand("RD", "606000(00)", ref data, out offset, 2, true))
                {
                    //Положительная энергия A1 В1 С1
                    var dt = GetTimeSmart();
                    var prefix = idFider + ", '" + dt.ToString(MainVar.cDTime) + "'";
                    var value = GetMesureVal(data, 67);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + "," + value + ", 0,0,14,7,0, 255,100,0"));

                    var ia = GetMesureVal(data, 55);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ia + ",0,0,31,7,0, 255,0,0"));

                    var ib = GetMesureVal(data, 59);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ib + ",0,0,51,7,0, 255,0,0"));

                    var ic = GetMesureVal(data, 63);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ic + ",0,0,71,7,0, 255,0,0"));


                    var ua = GetMesureVal(data, 69);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ua + ",0,0,32,7,0, 255,0,0"));

                    var ub = GetMesureVal(data, 71);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ub + ",0,0,52,7,0, 255,0,0"));

                    var uc = GetMesureVal(data, 73);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + uc + ",0,0,72,7,0, 255,0,0"));


                    //Углы между U_A U_B U_C
                    var uaub = GetMesureVal4Bytes(data, 85);
                    var ubuc = GetMesureVal4Bytes(data, 89);
                    var ucua = GetMesureVal4Bytes(data, 93);
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + uaub + ",0,0, 81,7,40, 255,0,0"));
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ubuc + ",0,0, 81,7,51, 255,0,0"));
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ucua + ",0,0, 81,7,62, 255,0,0"));
                    //Перевод углов в радианы
                    uaub = uaub*2*Math.PI/360;
                    ubuc = ubuc*2*Math.PI/360;
                    ucua = ucua*2*Math.PI/360;
                    // Per phase |I·U·cos φ| / 1000, e.g. I = 5, U = 230, φ = 0 gives 1.15; Abs
                    // keeps the result non-negative when the angle lies between 90 and 270
                    // degrees.
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + Math.Abs(ia*ua*Math.Cos(uaub))/1000 + ",0,0,21,7,0, 255,0,0"));
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + Math.Abs(ib*ub*Math.Cos(ubuc))/1000 + ",0,0,41,7,0, 255,0,0"));
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + Math.Abs(ic*uc*Math.Cos(ucua))/1000 + ",0,0, 61,7,0, 255,0,0"));

                    //Тут можно было бы сделать и 4-ех проводную сеть, но надо знать нейтраль...
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ia*ua/1000 + ",0,0,29,7,0, 255,0,0"));
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ib*ub/1000 + ",0,0,49,7,0, 255,0,0"));
                    sqls.Add(MainVar.MakeExecSQL("AddToData",
                        prefix + ", " + ic*uc/1000 + ",0,0,69,7,0, 255,0,0"));
                }

                // Rows are executed only after all values have been parsed, so a failure while
                // parsing stores nothing.
                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception e)
            {
                // On the first failure the connection is closed and the method calls itself once;
                // because the flag is already false, a second failure falls through to
                // CatchException.
                if (_firstreadmultim)
                {
                    _firstreadmultim = false;
                    Close();
                    LoadEnergyParam();
                    return;
                }

                var msg = Capt + CommonResource.logLoadEnergyParamError;

                throw WWErrors.CatchException(e, true, true, msg);
            }
        }

        /// <summary>
        /// Reads eight bytes written as sixteen hex digits after the opening character, e.g.
        /// "(0102...)" gives 0x01, 0x02, and stores the decoded tariff setup in pj; a failed
        /// command leaves pj unchanged and throws nothing.
        /// </summary>
        private void ReadLastTarifConfig()
        {
            int offset;
            byte[] data = null;
            if (SendCommand("R1", "543005(10)", ref data, out offset))
            {
                MFormat type;
                var res = DecryptMessage(data, offset, out type);

                var rawData = new byte[8];
                for (var i = 0; i < 8; i++)
                    rawData[i] = byte.Parse(res[0].Substring(1 + i*2, 2), NumberStyles.HexNumber);

                pj = ReadTarifConfig(rawData);
            }
        }

        /// <summary>
        /// Compares the last stored billing date with the meter's newest archive date, reads the
        /// missing 512-byte archive records, then stores the current values stamped with the time
        /// taken at the start.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(CommonResource.logLoadArchiveData, this);
            try
            {
                int offset;
                byte[] data = null;
                var sqls = new List<string>();

                var dt = DateTime.Now;
                var toLoad = MeterDevice.GetLastDataBilling(idDevice, PortID);
                WWErrors.ToConsole(CommonResource.logLoadArchiveDataLastData + toLoad + "]", this);

                var dateTo = toLoad;
                var gotTarif = false;
                //Запрос последней даты и параметров архивных тарифных зон
                if (SendCommand("R1", "543008(09)", ref data, out offset))
                {
                    MFormat type;
                    var res = DecryptMessage(data, offset, out type);
                    if (res.Length != 0)
                        dateTo = StrToDateTime1970(res[0].Substring(11, 8));
                    WWErrors.ToConsole(CommonResource.logLoadArchiveDataLastDataMeter + dateTo + "]", this);
                    dateTo = dateTo.RoundToNearest(new TimeSpan(1, 0, 0, 0));
                }

                // The archive is read only when the meter has a newer date than the database.
                if (toLoad < dateTo)
                {
                    //Считать данные
                    var countByte = (int) (dateTo.Date - toLoad.Date).TotalDays*2;
                    if (countByte > 30)
                        countByte = 30;
                    else if (countByte < 2)
                        countByte = 2;

                    var toLoadLength = countByte*512/128;
                    byte[] data1 = null;
                    WWErrors.ToConsole(string.Format(CommonResource.loglogLoadArchiveDataCount, countByte/2),
                        this);
                    var length = ReadData("543", ref data1, countByte, toLoadLength);
                    // countByte is reused as the number of whole 512-byte records received, e.g.
                    // 1536 bytes give 3; a partial tail is ignored.
                    countByte = length/512;
                    //Превод
                    for (var j = 0; j < countByte; j++)
                    {
                        // Each record holds its time at offset 453 and a flag byte just before it.
                        // A record is skipped when the time is empty or when both bit 0 and bit 7
                        // of the flag byte are set (BitArray index 0 is the low bit), e.g. 0x81.
                        var dt1 = BytesToDateTime1970(data1, j*512 + 453);
                        var tr = new BitArray(new[] {data1[j*512 + 453 - 1]});
                        if (dt1 == dt_empty) continue;
                        if (tr[0] && tr[7]) continue;

                        WWErrors.ToConsole(CommonResource.logLoadArchiveDataGetFor + dt1 + "]", this);

                        // The tariff setup at offset 256 is taken before the date check, so pj
                        // reflects the last non-empty record even when that record is older than
                        // toLoad.
                        pj = ReadTarifConfig(data1, j*512 + 256);
                        gotTarif = true;
                        dt1 = dt1.RoundToNearest(new TimeSpan(1, 0, 0, 0));

                        // Older records are not stored again. Autoread values start at the
                        // record's offset 0 and tariffs at offset 128.
                        if (dt1 < toLoad) continue;

                        //I и U
                        ReadAutoreadData(sqls, data1, j*512, dt1);
                        ReadTarifs(sqls, data1, j*512 + 128, dt1);
                    }

                    queryResult = sqls.ToArray();
                    ExecSqls();
                    // GetAuOK is only ever set here, never cleared.
                    if (sqls.Count > 0)
                        GetAuOK = true;
                }
                else
                    WWErrors.ToConsole(CommonResource.logLoadArchiveDataNoData, this);
                //Текущих тарифов не было
                if (!gotTarif)
                    ReadLastTarifConfig();

                WWErrors.ToConsole(CommonResource.logLoadCurrentData, this);
                sqls.Clear();
                //Текущих I и U
                offset = ReadData("507", ref data, 1, 2);
                if (offset > 0)
                    ReadAutoreadData(sqls, data, 0, dt);

                //Текущих Тарифов
                offset = ReadData("508", ref data, 1, 2);
                if (offset > 0)
                    ReadTarifs(sqls, data, 0, dt);

                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception e)
            {
                // Logs the error and rethrows it unchanged.
                WWErrors.ToConsole(CommonResource.logReadDataError, e);
                throw;
            }
        }

        /// <summary>
        /// Writes the window from the last stored point to now, reads back a record count and start
        /// address, and falls back to a day count when the address is zero. It then walks the
        /// profile stream: bytes E4 to ED are markers followed by a time, and any other byte starts
        /// an interval record of three bytes per enabled channel.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(CommonResource.logLoadProfileData, this);
            eventLog = new ArrayList();
            byte[] data = new byte[1];
            byte[] data1 = null;
            int offset;
            MFormat type;
            var curDate = DateTime.Now.Date;
            var offsetPower = 0;

            var toLoad = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
            //Запишем от
            if (!SendCommand("W1", "554001(" + DateTime1970ToStr(toLoad) + DateTime1970ToStr(DateTime.Now) + ")", ref data,
                out offset))
                throw new Exception(CommonResource.cWriteParamError);

            //Сколько
            SendCommand("R1", "554001(04)", ref data1, out offset);
            var res = DecryptMessage(data1, offset, out type);

            // Four hex digits hold the count and the next four the address, e.g. "(0030012A)"
            // gives count 48 and address 298.
            var count = ushort.Parse(res[0].Substring(1, 4), NumberStyles.HexNumber);
            var addr = ushort.Parse(res[0].Substring(5, 4), NumberStyles.HexNumber);
            //нет записей
            if (addr == 0)
            {
                //Запишем более ранное время, сколько есть
                var countToLoad = Device.GetCountDays(toLoad, DateTime.Now) + 1;

                WWErrors.ToConsole(CommonResource.logLoadProfileDataDays + countToLoad + " дней", this);
                if (!SendCommand("W1", "551001(" + countToLoad.ToString("x2") + "00)", ref data1, out offset))
                    throw new Exception(CommonResource.cWriteParamError);

                SendCommand("R1", "551001(04)", ref data1, out offset);
                var res2 = DecryptMessage(data1, offset, out type);

                count = ushort.Parse(res2[0].Substring(1, 4), NumberStyles.HexNumber);
                addr = ushort.Parse(res2[0].Substring(5, 4), NumberStyles.HexNumber);
            }
            else
                WWErrors.ToConsole(CommonResource.logLoadProfileDataFromDate + toLoad, this);

            var sqls = new List<string>();

            byte[] bts = null;
            var length = ReadData("550", ref bts, addr, count);
            // curi is the interval index within the day. When chan1 is set, the next record is
            // added to the previous one, and say, sbt, sat and sct hold the running value per
            // channel.
            var curi = 1;
            var chan1 = false;
            double say = 0, sbt = 0, sat = 0, sct = 0;

            for (var i = 0; i < length;)
            {
                switch (bts[i])
                {
                    case 0xE4:
                        // The marker is followed by a four-byte time, a two-byte direction word
                        // and one more byte, so i advances by 8. With 30-minute intervals, 13:47
                        // gives curi = 827 / 30 = 27, and curDate becomes 13:30.
                        curDate = BytesToDateTime1970(bts, i + 1);
                        //Кол-во 30 минутных интервалова
                        curi = (curDate.Hour*60 + curDate.Minute)/meterInterval;
                        //Откруглим до начала дня
                        curDate = curDate.Date.AddMinutes(curi*meterInterval);
                        // The high byte comes first, e.g. 0xC0, 0x03 gives 0xC003; later records
                        // are then split using the new grChannels.
                        var newDirection = (ushort) (bts[i + 5]*256 + bts[i + 6]);
                        SetDirectionConfig(newDirection);

                        i += 8;
                        break;
                    case 0xE5:
                        // Realigns time like E4 and also logs the event, but has no direction
                        // word, so only five bytes are consumed.
                        curDate = BytesToDateTime1970(bts, i + 1);
                        eventLog.Add(0xE5);
                        eventLog.Add(curDate);
                        curi = (curDate.Hour*60 + curDate.Minute)/meterInterval;
                        curDate = curDate.Date.AddMinutes(curi*meterInterval);
                        i += 5;
                        break;
                    case 0xE6:
                        // E6, E7 and EB are only logged with their time.
                        eventLog.Add(0xE6);
                        eventLog.Add(BytesToDateTime1970(bts, i + 1));
                        i += 5;
                        break;
                    case 0xE7:
                        eventLog.Add(0xE7);
                        eventLog.Add(BytesToDateTime1970(bts, i + 1));
                        i += 5;
                        break;
                    case 0xE8:
                        // Logs the change, applies the new direction word and sets chan1, so the
                        // next record is added onto the previous interval.
                        eventLog.Add(0xE8);
                        eventLog.Add(BytesToDateTime1970(bts, i + 1));
                        var newDirection1 = (ushort) (bts[i + 5]*256 + bts[i + 6]);
                        SetDirectionConfig(newDirection1);

                        chan1 = true;
                        i += 8;
                        break;
                    case 0xEA:
                        // Logs the time and sets chan1, as E8 does, but consumes no direction
                        // word.
                        eventLog.Add(0xEA);
                        var dtChangeC = BytesToDateTime1970(bts, i + 1);
                        eventLog.Add(dtChangeC);
                        chan1 = true;
                        i += 5;
                        break;
                    case 0xEB:
                        eventLog.Add(0xEB);
                        eventLog.Add(BytesToDateTime1970(bts, i + 1));
                        i += 5;
                        break;
                    case 0xED:
                        eventLog.Add(0xED);
                        var dtChangeTimer = BytesToDateTime1970(bts, i + 1);
                        eventLog.Add(dtChangeTimer);
                        // Moving clocks forward skips 60 / meterInterval intervals (2 for 30
                        // minutes). Moving them back steps curi back by the same count and marks
                        // that many following records with trf "1".
                        if (dtChangeTimer.isWinterToSummer()) //Зима в лето
                            curi += 60/meterInterval;
                        else if (dtChangeTimer.isSummerToWinter()) //Лето в зиму
                        {
                            offsetPower = 60/meterInterval;
                            curi -= 60/meterInterval;
                        }

                        i += 5;
                        break;
                    default:
                        //Запись по GR
                        //Если признак границы в режиме Дата - время то curi постоянно увеличивать не надо
                        //Интервал 30 минут
                        var trf = offsetPower-- > 0 ? "1" : "0";
                        // Stepping curi back puts a record that follows E8 or EA on the same
                        // interval as the previous record.
                        if (chan1) curi--;
                        // The walk stops at a 0xFF byte or at an interval whose end is not yet
                        // past; setting i to length ends the outer loop because break only leaves
                        // the switch.
                        if (bts[i] == 0xFF || (curDate.Date.AddMinutes((curi + 1)*meterInterval) >= DateTime.Now))
                        {
                            i = length;
                            break;
                        }
                        // An index past the last slot of the day, 47 for 30 minutes, rolls over to
                        // index 0 of the next day.
                        if (curi > 1440/meterInterval - 1)
                        {
                            curDate = curDate.Date.AddDays(1);
                            curi = 0;
                        }

                        // Skips the record's first byte; i then advances by three for each enabled
                        // channel, in bit order, even when the value is skipped, which keeps the
                        // stream aligned.
                        i++;
                        var curDate1 = curDate.Date.AddMinutes(curi*meterInterval);
                        for (var k = 0; k < grChannels.Length; k++)
                            if (grChannels[k])
                            {
                                i += 3;
                                if (toLoad > curDate1)
                                    continue;

                                // The reading is divided by the number of intervals per hour, e.g.
                                // 1.5 becomes 0.75 for 30-minute intervals.
                                var value = GetBcd8Value(bts, i - 3) / (60d / meterInterval);

                                // Only bits 0, 1, 14 and 15 map to channels; any other enabled bit
                                // gives NaN and no row.
                                var channel = 0;
                                switch (k)
                                {
                                    case 0:
                                        say = chan1 ? say + value : value;
                                        value = say;
                                        channel = (int) PowerChannelType.А;
                                        break;
                                    case 1:
                                        sbt = chan1 ? sbt + value : value;
                                        value = sbt;
                                        channel = (int) PowerChannelType.В;
                                        break;
                                    case 14:
                                        sat = chan1 ? sat + value : value;
                                        value = sat;
                                        channel = (int) PowerChannelType.Р;
                                        break;
                                    case 15:
                                        sct = chan1 ? sct + value : value;
                                        value = sct;
                                        channel = (int) PowerChannelType.С;
                                        break;
                                    default:
                                        value = double.NaN;
                                        break;
                                }

                                // The interval is stored 1-based as curi + 1.
                                if (!double.IsNaN(value))
                                    sqls.Add(MainVar.MakeExecSQL("AddToData", string.Format(addGrSql, idFider,
                                        curDate1.ToString(MainVar.cDTime), value, channel, curi + 1, trf)));
                            }

                        // chan1 applies to one record only, then the index moves to the next
                        // interval.
                        chan1 = false;
                        curi++;
                        break;
                }
            }
            queryResult = sqls.ToArray();
            ExecSqls();
            GetGrOK = sqls.Count > 0;
            WWErrors.ToConsole(CommonResource.logEntriesAdded + sqls.Count, this);
        }

        /// <summary>
        /// The three bytes become six hex digits: the first five are read as a decimal number and
        /// the last as an exponent offset by 6. For example, 12 34 57 gives 12345 · 10^1 = 123450,
        /// and 12 34 53 gives 12.345. A digit a-f or a short array is logged and returns NaN.
        /// </summary>
        private static double GetBcd8Value(byte[] data, int offset)
        {
            try
            {
                var s = data[offset].ToString("x2") + data[offset + 1].ToString("x2") + data[offset + 2].ToString("x2");

                var r = int.Parse(s.Substring(0, 5));
                var power = int.Parse(s.Substring(5, 1));

                return r*Math.Pow(10, power - 6);
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("GetBcd8Value", ex);
            }
            return double.NaN;
        }

        /// <summary>
        /// Writes each code and time pair collected by LoadProfileData as one row, with the time
        /// formatted to milliseconds.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(CommonResource.logLoadLogEventData, this);

            queryResult = new string[eventLog.Count/2 + 1];
            try
            {
                for (var i = 0; i < eventLog.Count/2; i++)
                    queryResult[i] = MainVar.MakeExecSQL("AddToLog",
                        idFider + ", '" + ((DateTime) eventLog[2*i + 1]).ToString(MainVar.cDTimeMiSec) + "'," +
                        eventLog[2 * i]);
            }
            catch (Exception e1)
            {
                var msg = Capt + CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(e1, true, true, msg);
            }

            // ExecSqls runs outside the try block, so its errors are not wrapped with Capt.
            ExecSqls();
        }
    }
}
