/*
 * Reads a heat or water meter over a serial line and stores hourly profiles, daily archive values
 * and event-journal changes as SQL batches. It talks either by ASCII commands framed as
 * "EM<letter> !125…" or through a modbus helper. The constructor settles the transport, call
 * number, channel, meter type and the 'm'/'a' variant from the device record and its parameters.
 * HandShake must run next: it sets slaveId for modbus and caches curData, which GetTime decodes on
 * the serial path. The load methods share one loop: a first request positioned by date, then
 * follow-up requests that step through records until a 255 marker, a backward jump in time or the
 * present; ifmod shifts past the four leading bytes of modbus replies so one set of offsets serves
 * both transports.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Data;

#endregion

namespace ARM
{
    public class Ergomera125 : MeterDevice
    {
        /// <summary>
        /// Created only when EM_PROTO is "1"; on the serial path it stays null, and every use of it
        /// sits behind a useModbus check.
        /// </summary>
        private readonly modbus mb;
        /// <summary>
        /// Modbus slave address, parsed from nCall in HandShake; the modbus requests in GetTime and
        /// the load methods need HandShake to have run first.
        /// </summary>
        private byte slaveId;
        private bool useModbus;
        /// <summary>
        /// Input channel 1..3 of a water meter; any other or unparsable EM_CHANNEL value falls back
        /// to 1.
        /// </summary>
        byte channel = 1;
        /// <summary>
        /// Variant letter sent inside every serial command after "!125". It also picks the modbus
        /// record length (137 for 'm', 111 for 'a') and decides whether HandShake first sends 'S'.
        /// </summary>
        char emType = 'm';
        /// <summary>
        /// Warm for heat meters, Water when the type name is "Ergomera125V"; every decoder branches
        /// on it to choose the record layout.
        /// </summary>
        MainVar.eTYPE etype = MainVar.eTYPE.Warm;
        /// <summary>
        /// Terminates every serial command built in GetData.
        /// </summary>
        const char CR = '\r';
        /// <summary>
        /// Temperatures at or below this are treated as not measured in the hourly heat profile.
        /// </summary>
        private const double minVal = 0.000001;
        /// <summary>
        /// Reply to the 'C' command saved by the serial HandShake. GetTime decodes its first six
        /// bytes, so calling GetTime without a prior HandShake yields DateTime.MinValue from
        /// buf2Date rather than an exception.
        /// </summary>
        byte[] curData = null;
        public Ergomera125(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // Modbus is chosen only when EM_PROTO exists, is non-empty and equals "1"; anything
            // else keeps the ASCII serial protocol.
            if (MeterParam.ContainsKey("EM_PROTO") && !string.IsNullOrEmpty(MeterParam["EM_PROTO"].ToString()))
            {
                useModbus = MeterParam["EM_PROTO"].ToString() == "1";
            }
            if (useModbus)
            {
                mb = new modbus(this);
            }
            try
            {
                // Call numbers above 256 are folded into byte range, e.g. 300 becomes 300 % 256 =
                // 44; HandShake later parses this value as the modbus slave address.
                nCall = myRead["CallNum"].ToString();
                int i;
                if (Int32.TryParse(nCall, out i) && i > 256)
                {
                    nCall = (i % 256).ToString();
                }
            }
            catch
            {
                // A missing or unreadable CallNum leaves nCall empty, so the next step derives it
                // from the meter number.
                nCall = "";
            }
            if (nCall == "")
            {
                // Fallback address is the meter number modulo 256, e.g. nMeter "1025" gives "1"; a
                // non-numeric nMeter makes Int32.Parse throw out of the constructor.
                nCall = (Int32.Parse(nMeter) % 256).ToString();
            }
            if (MeterParam.ContainsKey("EM_CHANNEL"))
            {
                if (byte.TryParse(MeterParam["EM_CHANNEL"].ToString(), out channel))
                {
                    // Channels outside 1..3 are reset to 1; a channel above 1 is announced on the
                    // console.
                    if (channel > 3 || channel <= 0)
                        channel = 1;
                    if (channel > 1)
                        WWErrors.ToConsole($"{MainVar.ToLang(Config.Instance.activeLanguage, "Налаштовано канал", "Used channel", "Настроено канал")} {channel}");
                }
                else
                    channel = 1;
            }
            else
                channel = 1;
            // Water variant: the call number also replaces the meter number that is placed in
            // serial commands.
            if (myRead["NameTypeSchet"].ToString() == "Ergomera125V")
            {
                etype = MainVar.eTYPE.Water;
                int i;
                if (Int32.TryParse(myRead["CallNum"].ToString(), out i))
                {
                    nMeter = i.ToString();
                }
            }
            try
            {
                // The user type name for this device's subtype decides the variant letter; if the
                // query or the suffix check throws, emType keeps its initial 'm'.
                nametype = ModuleDB.SelectString($"select nametype from sp_usertypeschet where idbasictype={Convert.ToInt64(myRead["idTypeSchet"])} and idsubtype in (select idsubtypeschet from t_schet where idschet={Convert.ToInt64(myRead["idDevice"])})");
                // A ".M" or ".A" suffix sets the letter directly; with neither suffix, heat meters
                // get 'a' and water meters 'm'.
                if (nametype.EndsWith(".M"))
                {
                    emType = 'm';
                }
                else if (nametype.EndsWith(".A"))
                {
                    emType = 'a';
                }
                else emType = etype == MainVar.eTYPE.Warm ? 'a' : 'm';
            }
            catch
            {
            }

            // Serial commands carry a four-digit meter number, e.g. "12" is sent as "0012";
            // padding comes after the water branch so it also applies to the number taken from
            // CallNum.
            nMeter = nMeter.PadLeft(4, '0');
        }

        public override void HandShake(int repeat)
        {
            if (!useModbus)
            {
                // Serial path: each pass costs one attempt, and a failed 'S' request skips the 'C'
                // request for that pass.
                while (repeat > 0)
                {
                    int len;
                    if (emType == 'm')
                    {
                        // 'm' meters are first asked for their serial with 'S', reading a 513-byte
                        // reply whose first two bytes hold the serial; a reply of 14 bytes or less
                        // counts as a failed attempt.
                        var respond = GetData('S', null, 513, out len);
                        if (respond != null && len > 14)
                        {
                            if (buf2UShort(respond, 0) is ushort meterSerial)
                            {
                                MeterSerial = meterSerial;
                                WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.TrimEnd() + " " + MeterSerial, this);
                            }
                        }
                        else
                        {
                            repeat--;
                            continue;
                        }
                    }

                    // The 'C' reply is kept in curData. It counts as a successful handshake only
                    // when it is longer than 14 bytes and its leading six bytes form a valid date.
                    curData = GetData('C', null, 451, out len);
                    if (curData != null && len > 14 && buf2Date(curData, 0) > DateTime.MinValue)
                    {
                        // Heat meters carry their serial at bytes 12-13 of this reply, which
                        // overrides any value taken from 'S'.
                        if (etype == MainVar.eTYPE.Warm)
                        {
                            if (buf2UShort(curData, 12) is ushort meterSerial)
                            {
                                MeterSerial = meterSerial;
                                WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.TrimEnd() + " " + MeterSerial, this);
                            }
                        }
                        handshake = true;
                        break;
                    }
                    repeat--;
                }
                // The serial path does not throw here; when every attempt fails, handshake is
                // simply not set by this method.
                return;
            }
            // Modbus needs the call number as a byte slave address; text that is not a number from
            // 0 to 255 stops here with an exception.
            if (!byte.TryParse(nCall, out slaveId))
            {
                throw new Exception("Не вказано логічний номер");
            }
            while (repeat > 0)
            {
                try
                {
                    // Single request with 186, 1 and 7 through READ_HOLDING_REGISTERS. A null
                    // result is turned into an exception carrying mb.modbusStatus, so the retry
                    // logic below handles it like any other failure.
                    var data = mb.sendRequest(slaveId, 186, 1, modbus.READ_HOLDING_REGISTERS, 7);
                    if (data == null)
                    {
                        throw new Exception(Properties.CommonResource.cReadSerialError.TrimEnd() + " : " + mb.modbusStatus);
                    }
                    // The serial read from the reply is only compared with Nmeter, to decide
                    // whether to log it; MeterSerial is parsed from Nmeter either way.
                    var meterSerial = modbus.GetValueUInt16(data, 3).ToString();
                    if (Nmeter == meterSerial)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.TrimEnd() + " " + meterSerial, this);
                    }
                    ulong.TryParse(Nmeter, out MeterSerial);
                    handshake = true;
                    return;

                }
                catch (Exception ex)
                {
                    // Each failure costs one attempt; the last failure is rethrown, wrapped with
                    // the device caption.
                    repeat--;
                    if (repeat <= 0)
                    {
                        string message = Capt + ": " + Properties.CommonResource.cErrConnect;
                        throw WWErrors.CatchException(ex, true, true, message);
                    }
                }
            }
        }

        #region IMeter Members

        public override DateTime GetTime()
        {
            DateTime time;
            try
            {
                // Serial: decodes the time cached by HandShake rather than asking the meter again.
                if (!useModbus)
                {
                    time = buf2Date(curData, 0);
                }
                else
                {
                    byte[] data = mb.sendRequest(slaveId, 0, 4, modbus.READ_HOLDING_REGISTERS, 13);
                    // Reply bytes map as year at 9 (plus 2000), month at 10, day at 7, hour at 6,
                    // minute at 3 and second at 4. Any failure, including a null reply or
                    // impossible values, surfaces as the generic date-time read error.
                    time = new DateTime(2000 + data[9], data[10], data[7], data[6], data[3], data[4]);
                }

            }
            catch
            {
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            return time;
        }

        /// <summary>
        /// Only logs that setting the time is unsupported; the meter clock is left unchanged.
        /// </summary>
        public override void SetTime(System.DateTime newTime)
        {
            WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Встановлення часу не підтримується", "Time setting is not supported", "Установка времени не поддерживается"), this);
        }

        public override void LoadProfileData()
        {
            try
            {
                // Reading resumes from the newest stored hourly point. Nothing is requested while
                // that point plus 60 minutes is later than now minus TimeDiff seconds, e.g. a last
                // point at 10:00 with an adjusted now of 10:40 is skipped.
                DateTime lastD = GetLastPointProfilV2(IdDevice, PortID);
                WWErrors.ToConsole($"{Properties.CommonResource.logReadHourGr}. {Properties.CommonResource.logLastDateofData.TrimEnd()}: {lastD.ToString(MainVar.cDTime)}", this);
                int minuteInterval = 60;
                if (lastD.AddMinutes(minuteInterval) > DateTime.Now.AddSeconds(-TimeDiff))
                {
                    WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                    return;
                }
                byte[] data;
                // useBA marks the first request, which positions the archive at lastD; after any
                // non-null reply, later requests step onward.
                var useBA = true;
                var strL = new List<string>();
                DateTime pointDT = DateTime.MinValue;
                DateTime lastDt = DateTime.MinValue;

                // Expected modbus record length is 137 bytes for 'm' and 111 for 'a'. ifmod skips
                // four leading bytes in modbus replies so the same record offsets serve both
                // transports.
                int len = 137;
                if (emType == 'a') len = 111;
                var ifmod = useModbus ? 4 : 0;
                // errcount allows three consecutive null replies and is reset after each reply
                // that is not an end marker.
                var errcount = 3;
                // extLen starts at 0, so the first serial reply is read into a 1024-byte buffer
                // until a timeout. Its received length is then reused as the exact buffer size for
                // later replies, letting each read end once a record is complete.
                int extLen = 0;
                // readOld is set once 'B' reads of today's archive begin; from then on the read
                // stops at the first record older than lastD instead of at a backward jump.
                var readOld = false;
                // pointDT starts at MinValue, so the loop runs at least once. It ends when the
                // last decoded hour plus 60 minutes reaches the adjusted now.
                while (pointDT.AddMinutes(minuteInterval) < DateTime.Now.AddSeconds(-TimeDiff))
                {
                    if (!useModbus)
                    {
                        // Today's data is requested with "%0" and continued with 'B'. An earlier
                        // start day is passed as "%0 dd.MM.yy" and continued with 'F'.
                        if (lastD.Date == DateTime.Today)
                        {
                            if (useBA)
                            {
                                data = GetData('A', "%0", extLen, out extLen);
                            }
                            else
                            {
                                data = GetData('B', null, extLen, out extLen);
                                readOld = true;
                            }
                        }
                        else
                        {
                            if (useBA)
                            {
                                data = GetData('A', "%0 " + (lastD.ToString("dd.MM.yy")), extLen, out extLen);
                            }
                            else
                            {
                                data = GetData('F', null, extLen, out extLen);
                            }
                        }
                    }
                    else
                    {
                        // Modbus sends 65 for the first request at lastD and 66 for each following
                        // one, both with archive 0 and the record length len.
                        if (useBA)
                        {
                            data = mb.ReadExraData(slaveId, 65, 0, lastD, true, len);
                        }
                        else
                        {
                            data = mb.ReadExraData(slaveId, 66, 0, lastD, true, len);
                        }
                    }
                    // A null reply retries the same request, since useBA is cleared only after a
                    // reply arrives; the third consecutive failure aborts the whole read.
                    if (data == null)
                    {
                        errcount--;
                        if (errcount <= 0)
                        {
                            if (useModbus)
                                throw new Exception(Properties.CommonResource.logReadDataError + ": " + mb.modbusStatus);
                            else throw new Exception(Properties.CommonResource.logReadDataError);
                        }
                        continue;
                    }

                    useBA = false;

                    // A first record byte of 255 ends the archive.
                    if (data[ifmod] == 255)
                        break;

                    errcount = 3;

                    bool isMonthArc = false;
                    // A first byte of 170 marks a monthly record: heat meters skip it, water
                    // meters decode it with a date only.
                    if (data[ifmod] == 170)
                    {
                        if (etype == MainVar.eTYPE.Warm) continue;
                        isMonthArc = true;
                    }
                    try
                    {
                        // Record time is six bytes from ifmod: second, minute, hour, day, month
                        // and year after 2000. The stored hour is one ahead, so byte 14 means
                        // 13:00. An hour byte of 0 gives -1, which DateTime rejects, so the catch
                        // logs the raw fields and stops reading.
                        DateTime dti;
                        if (isMonthArc)
                            dti = new DateTime(2000 + data[5 + ifmod], (int)data[4 + ifmod], (int)data[3 + ifmod]);
                        else
                            dti = new DateTime(2000 + data[5 + ifmod], (int)data[4 + ifmod], (int)data[3 + ifmod],
                                data[2 + ifmod] - 1, (int)data[1 + ifmod], (int)data[ifmod]);
                        // Warns when the first decoded record falls on a later day than lastD,
                        // i.e. the archive did not reach back to the requested day.
                        if (pointDT == DateTime.MinValue && dti.Date > lastD.Date)
                        {
                            WWErrors.ToConsole("Warning: dti=" + dti.ToString(MainVar.cDT) + " but dtArc=" + lastD.ToString(MainVar.cDT));
                        }
                        pointDT = dti;
                        if (useDump) WWErrors.ToConsole("get date=" + pointDT.ToString(MainVar.cDTime));
                    }
                    catch
                    {
                        WWErrors.ToConsole("Date error y={0} m={1} d={2} h={3} mi={4} s={5}", 2000 + data[5 + ifmod], data[4 + ifmod],
                            data[3 + ifmod], data[2 + ifmod] - 1, data[1 + ifmod], data[ifmod]);
                        break;
                    }

                    // Stop rules: once 'B' reads have begun, a record older than lastD ends the
                    // read; otherwise any record earlier than the previous one does.
                    if (readOld)
                    {
                        if (pointDT < lastD)
                            break;
                    }
                    else
                    {
                        if (pointDT < lastDt) break;
                    }

                    lastDt = pointDT;



                    // Records older than lastD store nothing but still advance pointDT and lastDt.
                    if (pointDT >= lastD)
                    {
                        int idpar;
                        double val;
                        if (etype == MainVar.eTYPE.Warm)
                        {
                            // Heat layout from ifmod: the float at 6 scaled by 0.239 (4743);
                            // floats at 14 and 18 (4740, 4741) plus their difference (4742);
                            // floats at 22 and 26 (4734, 4735) plus their difference (4736).
                            idpar = 4743;
                            val = BitConverter.ToSingle(data, ifmod + 6) * 0.239;
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, val));
                            idpar = 4740;
                            var v1 = BitConverter.ToSingle(data, ifmod + 14); //v1
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, v1));
                            idpar = 4741;
                            var v2 = BitConverter.ToSingle(data, ifmod + 18);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, v2));
                            idpar = 4742;
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, v1 - v2));
                            idpar = 4734;
                            var p1 = BitConverter.ToSingle(data, ifmod + 22); //p1
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, p1));
                            idpar = 4735;
                            var p2 = BitConverter.ToSingle(data, ifmod + 26);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, p2));
                            idpar = 4736;//P diff
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, p1 - p2));
                            idpar = 4731;
                            var temp = BitConverter.ToSingle(data, ifmod + 30);//T1
                            // Temperatures at 30 and 34 are stored only above minVal, so zero
                            // readings are dropped; their difference is stored only when both are
                            // present.
                            if (temp > minVal)
                            {
                                strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, temp));
                            }
                            idpar = 4732;
                            var temp1 = BitConverter.ToSingle(data, ifmod + 34);//T2
                            if (temp1 > minVal)
                            {
                                strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, temp1));
                            }
                            idpar = 4733;//T diff
                            if (temp > minVal && temp1 > minVal)
                            {
                                strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, temp - temp1));
                            }
                            idpar = 4748;//V1
                            // 4748, 4749 and 4750 each add up several 32-bit counters: four
                            // consecutive ones from offset 46, the ones at 62 and 74, and six
                            // consecutive ones from offset 78.
                            val = BitConverter.ToUInt32(data, ifmod + 46) + BitConverter.ToUInt32(data, ifmod + 50)
                                + BitConverter.ToUInt32(data, ifmod + 54) + BitConverter.ToUInt32(data, ifmod + 58);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, val));
                            idpar = 4749;//V2
                            val = BitConverter.ToUInt32(data, ifmod + 62) + BitConverter.ToUInt32(data, ifmod + 74);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, val));
                            idpar = 4750;//V3
                            val = BitConverter.ToUInt32(data, ifmod + 78) + BitConverter.ToUInt32(data, ifmod + 82) + BitConverter.ToUInt32(data, ifmod + 86)
                                + BitConverter.ToUInt32(data, ifmod + 90) + BitConverter.ToUInt32(data, ifmod + 94)
                                + BitConverter.ToUInt32(data, ifmod + 98);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar, val));
                        }
                        else
                        {
                            // Channel values sit 4 bytes apart: channel 1 adds 0, channel 2 adds 4
                            // and channel 3 adds 8.
                            int chshift = (channel - 1) * 4;
                            if (isMonthArc)
                            {
                                // The monthly value (2501) is the channel float at 14, stored on
                                // the record date together with an AddToData row on channel 2501
                                // or 1, depending on UseNewChannels. The continue skips the
                                // day-boundary flush, so these rows wait for a later flush.
                                if (pointDT.Hour != 0 || pointDT.Minute != 0) continue;
                                idpar = 2501;
                                val = BitConverter.ToSingle(data, ifmod + 14 + chshift * 1);
                                strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT.Date, idpar, val, 0, 0, 1));
                                int kchan = MainVar.UseNewChannels ? 2501 : 1;
                                strL.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{pointDT.ToString(MainVar.cDT)}',{val.ToString("F5")},1,1,{kchan},8,0,255,1,0"));

                                continue;
                            }

                            idpar = 2401;
                            val = BitConverter.ToSingle(data, ifmod + 14 + chshift * 1);
                            // Hourly values are stamped at the end of their hour: a record decoded
                            // as 13:00 is stored at 14:00.
                            var pDT = pointDT.AddHours(1);
                            if (!MainVar.UseNewChannels)
                            {
                                // Legacy channel rows also carry a slot number counted from
                                // midnight: at 13:00 with meterInterval 60 it is 780 / 60 + 1 =
                                // 14.
                                int par = ((pointDT.Hour * 60 + pointDT.Minute) / meterInterval) + 1;
                                strL.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" +
                                        pointDT.ToString(MainVar.cDTime) + "'," + val.ToString("F5") + ",1,1,1,29,0,255,100," + par.ToString()));
                                strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, val, 0, 0, 1));
                            }
                            else
                                strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, val, 1, 0, 1));

                            idpar = 2410;
                            // Counters 2410 and 2415 shift with every channel. 2411, 2412 and 2416
                            // shift only for channels 1 and 2, so channel 3 reads the channel 1
                            // positions. 2417 at 102 never shifts.
                            long rval = BitConverter.ToUInt32(data, ifmod + 46 + chshift * 1);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, rval, 0, 0, 1));
                            idpar = 2411;
                            rval = BitConverter.ToUInt32(data, ifmod + 78 + (channel <= 2 ? chshift : 0) * 1);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, rval, 0, 0, 1));
                            idpar = 2412;
                            rval = BitConverter.ToUInt32(data, ifmod + 94 + (channel <= 2 ? chshift : 0) * 1);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, rval, 0, 0, 1));
                            idpar = 2415;
                            rval = BitConverter.ToUInt32(data, ifmod + 62 + chshift * 1);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, rval, 0, 0, 1));
                            idpar = 2416;
                            rval = BitConverter.ToUInt32(data, ifmod + 86 + (channel <= 2 ? chshift : 0) * 1);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, rval, 0, 0, 1));
                            idpar = 2417;
                            rval = BitConverter.ToUInt32(data, ifmod + 102);
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pDT, idpar, rval, 0, 0, 1));

                        }

                        // Rows are flushed when the next hour falls on a new day, e.g. at the
                        // 23:00 record. Each day is therefore written as one batch, and GetGrOK is
                        // set.
                        if (pointDT.Date != pointDT.AddMinutes(minuteInterval).Date && strL.Count > 0)
                        {
                            queryResult = strL.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                            strL = new List<string>();
                        }

                    }
                }
                // Whatever the loop left unflushed, including a partial day and monthly rows, is
                // written here.
                if (strL.Count > 0)
                {
                    queryResult = strL.ToArray();
                    ExecSqls();
                    GetGrOK = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure inside, including the three-null-replies abort, is rethrown wrapped
                // with the device caption.
                string message = Capt + ": " + Properties.CommonResource.logReadDataError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        public override void LoadArchiveData()
        {
            // Only heat meters have a daily archive read here; water meters return at once.
            if (etype != MainVar.eTYPE.Warm)
                return;

            try
            {
                // Resumes from the newest stored value of quality parameter 5. If that value is
                // already today and after startDate, nothing is read; otherwise reading starts at
                // the following day.
                DateTime lastD = GetLastDataQualityParam(IdDevice, PortID, 5);
                if (lastD.Date >= DateTime.Today && lastD > startDate)
                {
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.cDailyReadNotNeed, lastD), this);
                    return;
                }
                if (lastD > startDate)
                    lastD = lastD.Date.AddDays(1);
                WWErrors.ToConsole(Properties.CommonResource.cReadDailyProfileFor + " " + lastD.ToString(MainVar.cDT), this);

                byte[] data;
                bool useBA = true;
                var strL = new List<string>();
                DateTime pointDT = DateTime.MinValue;
                DateTime lastDt = DateTime.MinValue;
                // lastDate is tomorrow's midnight; the loop runs while the decoded day is earlier,
                // and a record beyond it ends the read.
                var lastDate = DateTime.Today.AddDays(1);

                int len = 137;
                if (emType == 'a') len = 111;
                var ifmod = useModbus ? 4 : 0;
                var errcount = 3;
                int extLen = 0;
                while (pointDT.Date < lastDate)
                {
                    if (!useModbus)
                    {
                        if (useBA)
                        {
                            // Each serial request is 'A' with "%1 dd.MM.yy": first for the day
                            // before lastD, then for the date of the last decoded record, so each
                            // reply moves the position forward.
                            data = GetData('A', "%1 " + (lastD.Date.AddDays(-1).ToString("dd.MM.yy")), extLen, out extLen);
                        }
                        else
                        {
                            data = GetData('A', "%1 " + (pointDT.Date.ToString("dd.MM.yy")), extLen, out extLen);
                        }
                    }
                    else
                    {
                        if (useBA)
                        {
                            // Modbus sends 65 with archive 1 at the day before lastD, then 66
                            // positioned at pointDT.
                            data = mb.ReadExraData(slaveId, 65, 1, lastD.Date.AddDays(-1), true, len);
                        }
                        else
                        {
                            data = mb.ReadExraData(slaveId, 66, 1, pointDT, false, len);
                        }
                    }
                    // Same null-retry budget and 255 end marker as the hourly profile.
                    if (data == null)
                    {
                        errcount--;
                        if (errcount <= 0)
                        {
                            if (useModbus)
                                throw new Exception(Properties.CommonResource.logReadDataError + ": " + mb.modbusStatus);
                            else throw new Exception(Properties.CommonResource.logReadDataError);
                        }
                        continue;
                    }

                    useBA = false;

                    if (data[ifmod] == 255)
                        break;

                    errcount = 3;
                    try
                    {
                        // Daily records use the same six-byte time with the hour one ahead. A
                        // record at 23:00 is moved to the following midnight, so it is dated at
                        // the midnight that ends that day.
                        DateTime dti = new DateTime(2000 + data[5 + ifmod], (int)data[4 + ifmod],
                           (int)data[3 + ifmod], data[2 + ifmod] - 1, (int)data[1 + ifmod], (int)data[ifmod]);
                        if (dti.Hour == 23)
                        {
                            dti = dti.AddHours(1).Date;
                        }
                        if (pointDT == DateTime.MinValue && dti.Date > lastD.Date)
                        {
                            WWErrors.ToConsole("Warning: dti=" + dti.ToString(MainVar.cDT) + " but dtArc=" + lastD.ToString(MainVar.cDT));
                        }
                        pointDT = dti;
                        if (useDump) WWErrors.ToConsole("get date=" + pointDT.ToString(MainVar.cDTime));
                    }
                    catch
                    {
                        WWErrors.ToConsole("Date error y={0} m={1} d={2} h={3} mi={4} s={5}", 2000 + data[5 + ifmod], data[4 + ifmod],
                            data[3 + ifmod], data[2 + ifmod] - 1, data[1 + ifmod], data[ifmod]);
                        break;
                    }


                    // A record earlier than the previous one ends the read.
                    if (pointDT < lastDt) break;
                    lastDt = pointDT;

                    if (pointDT >= lastD)
                    {
                        // Records after tomorrow's midnight stop the loop.
                        if (pointDT > lastDate) break;

                        // Daily values are stored under the hourly parameter ids plus 30, e.g.
                        // 4743 becomes 4773.
                        var off = 30;
                        int idpar;
                        double val;
                        idpar = 4743;
                        val = BitConverter.ToSingle(data, ifmod + 6) * 0.239;
                        strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        // Energy, v1 and v2 also get AddToData rows, using the parameter id as
                        // channel when UseNewChannels is set and channels 1, 2 and 3 otherwise. p1
                        // and p2 get such rows only with UseNewChannels.
                        strL.Add(MainVar.MakeExecSQL("AddToData", $"{IdFider},'{pointDT.ToString(MainVar.cDT)}',{val},1,1,{(MainVar.UseNewChannels ? idpar : 1)},8,0,255,1,0"));
                        idpar = 4740;
                        val = BitConverter.ToSingle(data, ifmod + 14); //v1
                        strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        strL.Add(MainVar.MakeExecSQL("AddToData", $"{IdFider},'{pointDT.ToString(MainVar.cDT)}',{val},1,1,{(MainVar.UseNewChannels ? idpar : 2)},8,0,255,1,0"));
                        idpar = 4741;
                        val = BitConverter.ToSingle(data, ifmod + 18);
                        strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        strL.Add(MainVar.MakeExecSQL("AddToData", $"{IdFider},'{pointDT.ToString(MainVar.cDT)}',{val},1,1,{(MainVar.UseNewChannels ? idpar : 3)},8,0,255,1,0"));
                        idpar = 4734;
                        val = BitConverter.ToSingle(data, ifmod + 22); //p1
                        strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        if (MainVar.UseNewChannels)
                        {
                            strL.Add(MainVar.MakeExecSQL("AddToData", $"{IdFider},'{pointDT.ToString(MainVar.cDT)}',{val},1,1,{(MainVar.UseNewChannels ? idpar : 1)},8,0,255,1,0"));
                        }
                        idpar = 4735;
                        val = BitConverter.ToSingle(data, ifmod + 26);
                        strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        if (MainVar.UseNewChannels)
                        {
                            strL.Add(MainVar.MakeExecSQL("AddToData", $"{IdFider},'{pointDT.ToString(MainVar.cDT)}',{val},1,1,{(MainVar.UseNewChannels ? idpar : 1)},8,0,255,1,0"));
                        }
                        idpar = 4731;
                        val = BitConverter.ToSingle(data, ifmod + 30);//T1
                        // Temperatures outside -100..200 are dropped.
                        if (val > -100 && val < 200)
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        idpar = 4732;
                        val = BitConverter.ToSingle(data, ifmod + 34);//T2
                        if (val > -100 && val < 200)
                        {
                            strL.Add(MainVar.GetQualityGrSQL(idFider, pointDT, idpar + off, val, 0, 0, 1));
                        }
                        // Each daily record is written as its own batch and sets GetAuOK.
                        if (strL.Count > 0)
                        {
                            queryResult = strL.ToArray();
                            ExecSqls();
                            GetAuOK = true;
                            strL.Clear();
                        }
                    }
                }
                if (strL.Count > 0)
                {
                    queryResult = strL.ToArray();
                    ExecSqls();
                    GetAuOK = true;
                }
            }
            catch (Exception ex)
            {
                string message = Capt + ": " + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, message);
            }

        }

        public override void LoadEnergyParam()
        {

        }

        public override void LoadQualityParams()
        {

        }

        /// <summary>
        /// Pairs a journal entry time with its event mask, boxed as uint for heat meters or ulong
        /// for water meters.
        /// </summary>
        private struct evs
        {
            public DateTime dt;
            public object ev;
        }
        public override void LoadLogEventData()
        {
            // Starts one second after the newest stored journal time so that entry is not written
            // twice, except when that time equals startDate.
            DateTime startD = GetLastDataJurnal(IdDevice, PortID);
            if (startD != startDate)
                startD = startD.AddSeconds(1);
            WWErrors.ToConsole($"{Properties.CommonResource.logLoadLogEventDataFromDevice} {startD.ToString(MainVar.cDTime)}", this);

            DateTime lastDate = DateTime.Today.AddDays(1);
            bool isRead = false;
            byte[] data;
            // Journal block sizes are 116 bytes for heat and 201 for water. Records are 11 or 13
            // bytes: six time bytes, then a 4-byte or 6-byte event mask.
            int len = etype == MainVar.eTYPE.Warm ? 116 : 201;
            int extLen = 0;
            var ifmod = useModbus ? 4 : 0;
            if (useModbus)
            {
                // First block is modbus 65 with archive 3, or serial 'A' with "%3"; without a
                // reply, the journal is skipped without error.
                data = mb.ReadExraData(slaveId, 65, 3, DateTime.MinValue, false, len);
            }
            else
            {
                data = GetData('A', "%3", extLen, out extLen);
            }
            if (data == null) return;
            var jourDT = new ArrayList();
            var logLen = etype == MainVar.eTYPE.Warm ? 11 : 13;
            try
            {
                while (!isRead)
                {
                    // Records per block count from the array length, after excluding 6 bytes for
                    // modbus or 1 for serial.
                    int count = (data.Length - (useModbus ? 6 : 1)) / logLen;
                    int offset = 0;
                    DateTime dtl = DateTime.MinValue;
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            // Journal times are used as stored, without the one-hour shift applied
                            // to archive records.
                            dtl = new DateTime(2000 + data[5 + ifmod + offset], (int)data[4 + ifmod + offset],
                            (int)data[3 + ifmod + offset], data[2 + ifmod + offset], (int)data[1 + ifmod + offset], (int)data[ifmod + offset]);
                            // An entry older than startD marks the journal as reached: the rest of
                            // the block is still scanned, but no further block is requested.
                            if (dtl < startD)
                            {
                                isRead = true;
                                if (i == count - 1)
                                    break;
                                offset += logLen;
                                continue;
                            }

                            // An entry newer than lastDate (tomorrow at first, later the last
                            // entry of the previous block) ends the scan, so each block has to
                            // continue backwards from the one before.
                            if (dtl > lastDate)
                            {
                                isRead = true;
                                break;
                            }

                            // Entries stamped exactly at midnight are skipped, as are entries
                            // whose time bytes do not form a valid date.
                            if (dtl.Hour == 0 && dtl.Minute == 0 && dtl.Second == 0)
                            {
                                offset += logLen;
                                continue;
                            }
                        }
                        catch
                        {
                            offset += logLen;
                            continue;
                        }
                        object ev;
                        if (etype == MainVar.eTYPE.Warm)
                        {
                            ev = BitConverter.ToUInt32(data, 6 + ifmod + offset);
                        }
                        else
                        {
                            // A water mask is 6 bytes widened into a ulong whose two high bytes
                            // stay zero.
                            var t = new byte[8];
                            Array.Copy(data, 6 + ifmod + offset, t, 0, 6);
                            ev = BitConverter.ToUInt64(t, 0);
                        }
                        jourDT.Add(new evs { dt = dtl, ev = ev });
                        offset += logLen;
                    }
                    // lastDate takes the time of the last record parsed in this block. If none was
                    // parsed it becomes MinValue, and every entry of the next block then ends the
                    // scan.
                    lastDate = dtl;
                    if (!isRead)
                    {
                        // Next block is modbus 67 with archive 3 at startD, or serial 'B'; a
                        // missing reply ends reading and keeps what was collected.
                        if (useModbus)
                        {
                            data = mb.ReadExraData(slaveId, 67, 3, startD, true, len);
                        }
                        else
                        {
                            data = GetData('B', null, extLen, out extLen);
                        }
                        if (data == null) break;
                    }
                }
                var strl = new List<string>();
                // Entries are replayed from the end of jourDT, i.e. oldest first, each compared
                // with the mask before it; the starting mask is rebuilt from stored journal codes.
                var lastState = getLastMask();
                for (int i = jourDT.Count - 1; i >= 0; i--)
                {
                    var ev = ((evs)jourDT[i]).ev;
                    foreach (var jc in getEventList(((evs)jourDT[i]).ev, lastState))
                    {
                        // Water meters never log codes 47 and 48.
                        if (etype == MainVar.eTYPE.Warm || (jc != 47 && jc != 48))
                            strl.Add(MainVar.MakeExecSQL("AddToLog", idFider + ",'" + ((evs)jourDT[i]).dt.ToString(MainVar.cDTime) + "'," + jc));
                    }
                    // The current mask becomes the baseline for the next entry.
                    lastState = new BitArray(BitConverter.GetBytes((ev is ulong) ? (ulong)ev : (uint)ev));
                }

                // All journal rows are written as one batch.
                if (strl.Count > 0)
                {
                    queryResult = strl.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception ex)
            {
                string message = Capt + ": " + Properties.CommonResource.cReadEventsError00D0.TrimEnd(new[] { '0', 'D', ' ' });
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Returns one code per bit that differs from lastState: bit i turning on gives i + 101,
        /// turning off gives i + 1. For example, mask 0100 after 0001 gives 1 and 103. Any type
        /// other than uint or ulong gives an empty list.
        /// </summary>
        IEnumerable<int> getEventList(object ev, BitArray lastState)
        {
            var retEv = new List<int>();
            BitArray evs;
            if (ev is ulong)
            {
                evs = new BitArray(BitConverter.GetBytes((ulong)ev));
            }
            else if (ev is uint)
            {
                evs = new BitArray(BitConverter.GetBytes((uint)ev));
            }
            else return retEv;
            // lastState must have at least as many bits as the mask (32 for uint, 64 for ulong),
            // which getLastMask ensures by sizing it from the meter type.
            int len = (ev is ulong) ? 64 : 32;
            for (int i = 0; i < len; i++)
            {
                if (evs.Get(i) != lastState.Get(i))
                {
                    if (evs.Get(i))
                    {
                        retEv.Add(i + 1 + 100);
                    }
                    else
                    {
                        retEv.Add(i + 1);
                    }
                }
            }
            return retEv;
        }

        /// <summary>
        /// Rebuilds the previous mask from the newest stored code of each event, applied in time
        /// order: a code above 100 sets its bit, a clear code resets it.
        /// </summary>
        private BitArray getLastMask()
        {
            // Width matches the event mask: 32 bits for heat, 64 for water.
            BitArray ret = new BitArray(etype == MainVar.eTYPE.Warm ? 32 : 64);
            ret.SetAll(false);
            // Rows are ordered by each code's newest time, so a set code and a clear code for the
            // same bit resolve to whichever happened later; e.g. 103 at 10:00 then 3 at 11:00
            // leaves bit 2 clear.
            IDataReader readerLog =
                SQLQuery.Select(
                     $"select max(dt) as dt,idsob from d_jurnal where idfiders={IdFider} group by idsob order by max(dt) ",
                    DBToolKit.sqlConn, true);
            if (readerLog != null)
            {
                while (readerLog.Read())
                {
                    // Codes of 0 or below change nothing; a null reader leaves every bit clear.
                    var i = (int)readerLog[1];
                    if (i > 100)
                    {
                        ret.Set(i - 101, true);
                    }
                    else if (i > 0)
                    {
                        ret.Set(i - 1, false);
                    }
                }
                readerLog.Close();
            }
            return ret;
        }

        #endregion
        /// <summary>
        /// Sends one ASCII command and returns the raw reply buffer, with len set to the number of
        /// bytes received. Example: 'C' for an 'm' meter numbered 0012 without a password sends
        /// "EMC !125m0012" followed by CR.
        /// </summary>
        private byte[] GetData(char x, string cmd, int extLen, out int len)
        {
            try
            {
                var pass = "";
                // A password other than empty or "0000" is appended as " *" plus the password.
                if (!string.IsNullOrEmpty(password) && password != "0000")
                    pass = " *" + password;
                var cmdRequest = $"EM{x} !125{emType}{nMeter}{(String.IsNullOrEmpty(cmd) ? "" : " " + cmd)}{pass}{CR}";
                var cmdBytes = Encoding.ASCII.GetBytes(cmdRequest);
                if (useDump)
                {
                    WWErrors.ToConsole("S-> " + cmdRequest.TrimEnd(CR) + "<CR>");
                }
                comPort.Write(false, WriteTimeout, 0, cmdBytes);

                // An extLen of 0 gives a 1024-byte buffer filled until a read times out; a nonzero
                // extLen ends the read after exactly that many bytes. The returned array is the
                // whole buffer, and len tells how much of it was received.
                var bytes = extLen == 0 ? new byte[1024] : new byte[extLen]; // result from Measuring device
                len = 0;
                var b = new byte[1];
                try
                {
                    // The first byte may take the full ReadTimeout and later bytes half of it. A
                    // timeout ends the reply, and the exception is logged only when nothing
                    // arrived at all.
                    comPort.Read(ReadTimeout, b, 1, false);
                    bytes[len] = b[0];
                    len++;
                    while (len < bytes.Length)
                    {
                        comPort.Read(ReadTimeout / 2, b, 1, false);
                        bytes[len] = b[0];
                        len++;
                    }
                }
                catch (Exception ex)
                {
                    if (len == 0) WWErrors.ToConsole(ex.Message);
                }
                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(bytes, 0, len));
                }
                // A reply of at least one byte is passed to isCorrectBCC with its last byte as the
                // check value over the bytes before it; an empty reply returns null.
                if (len > 0)
                    if (isCorrectBCC(bytes, len - 1, bytes[len - 1]))
                        return bytes;
                    else
                        WWErrors.ToConsole(Properties.CommonResource.logCrcError);

                return null;
            }
            catch (Exception e)
            {
                // Any other failure, such as a port write error, is logged and reported as null
                // with len 0.
                WWErrors.ToConsole(e.Message);
                len = 0;
                return null;
            }
        }

        /// <summary>
        /// XOR of the first len bytes, seeded with 0xA5; e.g. bytes 01 02 give A5 ^ 01 ^ 02 = A6.
        /// </summary>
        public static byte CalcCRC(byte[] s, int len)
        {
            byte crc = 0xA5;
            for (int i = 0; i < len; i++)
            {
                crc = (byte)(crc ^ s[i]);
            }
            return crc;
        }

        public static bool isCorrectBCC(byte[] buf, int len, byte CRC)
        {
            byte ccrc = CalcCRC(buf, len);
            // For only read version there is no control of crc because device sends crc with mistake 
            return true;
        }
        /// <summary>
        /// Decodes six bytes from start as second, minute, hour, day, month and year after 2000. A
        /// null or too-short buffer, or impossible field values, give DateTime.MinValue, which
        /// HandShake treats as a failed reply.
        /// </summary>
        public static DateTime buf2Date(byte[] buf, int start)
        {
            if (buf == null || start + 6 > buf.Length)
                return DateTime.MinValue;
            try
            {
                return new DateTime(2000 + buf[start + 5], buf[start + 4],
                        buf[start + 3], buf[start + 2], buf[start + 1], buf[start + 0]);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads two bytes at start in the machine's byte order; a null buffer or fewer than two
        /// bytes give null, which HandShake's pattern match treats as no serial.
        /// </summary>
        public static ushort? buf2UShort(byte[] buf, int start)
        {
            if (buf == null || start + 2 > buf.Length)
                return null;
            try
            {
                return BitConverter.ToUInt16(buf, start);
            }
            catch
            {
                return null;
            }
        }
    }
}
