/*
 * Reads a meter over Modbus and stores its values in the database through AddToQuality and
 * AddToData procedure calls. The constructor chooses the slave address, the channel and ASCII
 * framing, then builds the modbus transport. HandShake reads the identity block and stores the
 * serial number that CheckSerial compares against. LoadCurrent reads two live register blocks.
 * LoadProfileData and LoadArchiveData step forward hour by hour or day by day from the last stored
 * time and fetch each record with the function 72 frame built in function48. Each loader collects
 * SQL strings, passes them to ExecSqls through queryResult, and rethrows failures wrapped by
 * WWErrors.CatchException.
 */
namespace ARM
{
    using ARM.Properties;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    public class MBT2MNK : MeterDevice
    {
        /// <summary>
        /// Modbus slave address parsed from nCall in the constructor. It falls back to 1 when nCall
        /// is not a number from 0 to 255.
        /// </summary>
        private byte slaveId;
        /// <summary>
        /// Transport used by every request. It is created in the constructor after the port
        /// settings are applied.
        /// </summary>
        private modbus mb;
        /// <summary>
        /// Zero-based channel index. The configuration value "1" gives 0 and "2" gives 1. Any other
        /// or missing value leaves the default 0.
        /// </summary>
        private readonly byte ChannelNum;
        /// <summary>
        /// Set on the first call of SetParamsForRead, so readParam is filled only once per
        /// instance.
        /// </summary>
        private bool paramsWasSet;
        /// <summary>
        /// Sixteen register indices chosen by SetParamsForRead, with the same sixteen positions as
        /// paramLen and the paramInDB tables.
        /// </summary>
        private byte[] readParam;
        /// <summary>
        /// Request counter written into each function 72 frame. It is incremented after every frame
        /// is built and wraps from 65535 to 0 in the default unchecked context.
        /// </summary>
        private ushort ReqNum;
        /// <summary>
        /// Byte width of each of the sixteen positions, using only the widths GetVal handles: 1, 2
        /// or 4.
        /// </summary>
        private byte[] paramLen = new byte[]
            {
                    2, 2, 4, 4,
                    4, 4, 2, 2,
                    4, 4, 2, 4,
                    4, 1, 4, 4
            };
        /// <summary>
        /// Код параметра в БД по номеру в списке и группе (по умолчанию фаза А)
        /// </summary>
        private int[] paramInDB1 = new int[]
                            {
                                4701, 4702, 4710,  4711,
                                4704, 4705, 4707, 4708,
                                4706, 4715, 4703,   -1,
                                    -1,   -1, 4713,  4714
                            };
        /// <summary>
        /// Код параметра в БД по номеру в списке и группе (по умолчанию фаза А)
        /// </summary>
        private int[] paramInDB2 = new int[]
                            {
                                4731, 4732, 4740,  4741,
                                4734, 4735, 4737, 4738,
                                4736, 4745, 4733, 4084,
                                4087, 4079, 4743,  4744
                            };

        /// <summary>
        /// Reads per-meter settings from MeterParam after the base constructor has run. A bad
        /// address or channel only logs a message and falls back to a default instead of failing
        /// construction.
        /// </summary>
        public MBT2MNK(IDataReader myRead, Connect con) : base(myRead, con)
        {
            if (!byte.TryParse(nCall, out slaveId))
            {
                WWErrors.ToConsole(CommonResource.cNoCallWill1, this);
                slaveId = 1;
            }
            //Проверка входящих в конфигуратор параметров
            if (MeterParam.Contains("CHANNEL_NUM") && MeterParam["CHANNEL_NUM"].ToString().Trim() != string.Empty)
            {
                string tmpStr = MeterParam["CHANNEL_NUM"].ToString().Trim();
                // Only an exact "1" or "2" after trimming is accepted. For example, "02" logs the
                // input error and keeps channel index 0.
                if (tmpStr == "1") ChannelNum = 0;
                else if (tmpStr == "2") ChannelNum = 1;
                else WWErrors.ToConsole("Помилка вводу номеру канала! Буде використаний '1'", this);
            }

            //Если сетевой порт, задать кол-во попыток открытия = 0
            if (comPort is NetworkPort)
                ((NetworkPort)comPort).SetReopenCount(0);
            //Настройки modbus протокола
            mb = new modbus(this);
            //Проверка входящих в конфигуратор параметров протокола
            if (MeterParam.Contains("MODBUS_ASCII") && MeterParam["MODBUS_ASCII"].ToString().Trim() != string.Empty)
            {
                // Only a trimmed "1" turns ASCII framing on, and any other non-empty value sets
                // the flag false. An absent or empty setting leaves the flag as the modbus object
                // set it.
                mb.useModbusASCII = MeterParam["MODBUS_ASCII"].ToString().Trim() == "1";
            }
        }

        /// <summary>
        /// Recomputes the CRC over all bytes except the last two and compares it, byte by byte in
        /// BitConverter order, with those two bytes. Any exception, such as from a null buffer,
        /// gives false instead of propagating.
        /// </summary>
        private bool CheckCRC(byte[] buf)
        {
            try
            {
                byte[] crc = BitConverter.GetBytes(modbus.GetCRC(buf, buf.Length - 2));
                return crc[0] == buf[buf.Length - 2] && crc[1] == buf[buf.Length - 1];
            }
            catch { return false; }
        }
        /// <summary>
        /// Проверка совпадения серийного номера счетчика с БД.
        /// </summary>
        /// <returns>Истина - сер.ном. совпадает.</returns>
        public override bool CheckSerial()
        {
            // For channel index 1 the stored meter number may carry one extra trailing character.
            // If the normal comparison fails, that character is dropped and the rest is compared.
            // For example, stored "123452" is compared as 12345 against MeterSerial.
            if (ChannelNum != 0 && !base.CheckSerial())
            {
                ulong nMtr;
                // A remainder that is not a number makes TryParse fail, so the method returns
                // false.
                return ulong.TryParse(nMeter.Substring(0, nMeter.Length - 1), out nMtr) && MeterSerial == nMtr;
            }
            return base.CheckSerial();
        }
        /// <summary>
        /// Рукопожатие с прибором
        /// </summary>
        /// <param name="repeat">Кол-во попыток подключения</param>
        public override void HandShake(int repeat)
        {
            // Reset first, so a failed or rejected attempt leaves handshake false. Pending input
            // is cleared before the first request.
            handshake = false;
            ClearInputData();
            // A repeat of zero or less sends nothing and leaves handshake false.
            for (int i = 0; i < repeat; i++)
            {
                try
                {
                    // Function 3 read of 7 registers from address 0. The expected 19 bytes are 3
                    // header bytes, 14 data bytes and 2 CRC bytes. A null reply or any exception
                    // moves on to the next attempt.
                    byte[] buf = mb.sendRequest(slaveId, 0, 7, 3, 19);
                    if (buf != null)
                    {
                        // The reply is rejected only when buf[3] differs from 0x17 and buf[4] also
                        // differs from 2. A rejection ends the loop with no further attempts.
                        if (buf[3] != 0x17 && buf[4] != 2)
                        {
                            WWErrors.ToConsole(CommonResource.logUnknownMeterType);
                            break;
                        }

                        // Version parts come from the words at offsets 5 and 7, and the type
                        // number from offset 3.
                        WWErrors.ToConsole(CommonResource.cMeterVersion + modbus.GetValueUInt16(buf, 5) + "." + modbus.GetValueUInt16(buf, 7) + " MBT-2M-" + modbus.GetValueUInt16(buf, 3));
                        // The serial number is the 32-bit value at offsets 13 to 16, the last four
                        // data bytes before the CRC. It becomes MeterSerial for CheckSerial.
                        uint lc = modbus.GetValueUInt32Ext(buf, 13);
                        MeterSerial = lc;
                        WWErrors.ToConsole(CommonResource.lblCounterSerial + " : " + lc);

                        handshake = true;
                        break;
                    }
                }
                catch { /*Не треба*/}
            }
        }
        /// <summary>
        /// Чтение даты и времени из счетчика. 
        /// </summary>
        /// <returns>Дата и время в формате DateTime.</returns>
        public override DateTime GetTime()
        {
            try
            {
                // Reads 3 registers from address 3540. The 11 bytes are 3 header bytes, 6 data
                // bytes and the CRC. A null reply or any other length is turned into an exception,
                // which the catch wraps with the date-read error text.
                byte[] buf = mb.sendRequest(slaveId, 3540, 3, 3, 11);
                if (buf != null && buf.Length == 11)
                {
                    int mtrAddr = 3;
                    // The data bytes are month, day, hour, year minus 2000, second and minute.
                    // Bytes 3,5,14,y,30,15 give 14:15:30 on day 5 of month 3 of year 2000+y.
                    // Values out of range make DateTime throw, and that error is wrapped the same
                    // way.
                    return new DateTime(2000 + buf[mtrAddr + 3], buf[mtrAddr], buf[mtrAddr + 1], buf[mtrAddr + 2], buf[mtrAddr + 5], buf[mtrAddr + 4]);
                }
                throw new Exception();
            }
            catch (Exception ex) { throw WWErrors.CatchException(ex, true, true, CommonResource.cReadDateTimeError); }
        }
        /// <summary>
        /// Установка в приборе даты и времени по времени на ПК
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            // Only logs that the operation is not supported. The meter clock is left unchanged.
            WWErrors.ToConsole(CommonResource.cNotSupported);
        }
        /// <summary>
        /// Установка номеров регистров из БД, которые необходимо считать
        /// </summary>
        /// <returns></returns>
        private bool SetParamsForRead()
        {
            // Later calls return at once because the table is already filled.
            if (paramsWasSet) return true;

            if (ChannelNum == 2)
            {
                readParam = new byte[]
                {
                    22, 23, 25,  26,
                    28, 29, 31,  32,
                    33, 34, 36,  39,
                    40, 78, 41,  42
                };
            }
            else
            {
                readParam = new byte[]
                {
                    0, 1, 3,  4,
                    6, 7, 9, 10,
                   11, 12, 14, 17,
                   18, 77, 19, 20
                };
            }
            // Both branches end here, so every call returns true.
            paramsWasSet = true;
            return true;
        }
        /// <summary>
        /// Получение кода параметра в БД по номеру в списке и группе
        /// </summary>
        /// <param name="idx">Порядковый номер в группе</param>
        /// <param name="type">Номер группы(1-8, 2-32)</param>
        /// <returns>Код параметра в БД или -1, если не найден</returns>
        private int GetParamInDB(int idx, byte type)
        {
            // Group 1 or 2 selects the table. Any other group returns -1, as do entries already
            // stored as -1. An idx outside 0 to 15 throws IndexOutOfRangeException.
            if (type == 1) return paramInDB1[idx];
            if (type == 2) return paramInDB2[idx];
            return -1;
        }
        /// <summary>
        /// Получение значения из масива байт по типу данных и смещению в массиве
        /// </summary>
        /// <param name="buf">Входной массив байт</param>
        /// <param name="idx"> Смещение от начала буфера в байтах</param>
        /// <param name="len">2 - UInt16, 4 - UInt32, 1 - Int8, остальное - double.NaN</param>
        /// <returns>Значение, приведенное к Double</returns>
        private double GetVal(byte[] buf, int idx, int len)
        {
            // Scaling depends on width: two bytes are divided by 100, four bytes by 10000, and one
            // byte is returned unchanged. For example, two bytes holding 12345 give 123.45.
            // BitConverter reads the bytes in host order.
            if (len == 2) return BitConverter.ToUInt16(buf, idx) / 100.0;
            if (len == 4) return BitConverter.ToUInt32(buf, idx) / 10000.0;
            if (len == 1) return buf[idx];
            return double.NaN;
        }
        public override void LoadCurrent()
        {
            try
            {
                // Reads two live blocks and turns selected values into AddToQuality rows stamped
                // with the PC time. When readCurrent is set it also writes AddToData rows. A null
                // first reply is reported as a read error.
                WWErrors.ToConsole(CommonResource.logLoadCurrentData, this);
                if (!SetParamsForRead())
                    throw new Exception();

                // 109 registers from 3540: 218 data bytes plus 3 header bytes and 2 CRC bytes give
                // the 223 expected.
                byte[] buf = mb.sendRequest(slaveId, 3540, 109, 3, 223);
                // One timestamp, taken after the first reply, is shared by every row of this poll.
                DateTime curDate = DateTime.Now;
                if (buf != null)
                {
                    // 97 registers from 3412, expecting 199 bytes (3 + 194 + 2). Only the first
                    // reply is checked for null.
                    byte[] buf2 = mb.sendRequest(slaveId, 3412, 97, 3, 199);

                    List<string> queryes = new List<string>();

                    // Maps byte offsets in the first block to quality codes. Each value is read as
                    // a 32-bit float.
                    Dictionary<int, int> f32 = new Dictionary<int, int>()
                    { { 9, 4701}, {13, 4702}, // P,Q
                      {33, 4707}, {37, 4708}};// IA,IC
                    foreach (var item in f32)
                    {
                        float dbl = modbus.GetValueFloat32Ext(buf, item.Key);
                        // NaN values are skipped, so no row is written for them. F4 keeps four
                        // decimals.
                        if (!float.IsNaN(dbl))
                            queryes.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + curDate.ToString(MainVar.cDTime) + "'," + item.Value + "," + dbl.ToString("F4")));
                    }
                    // The offsets here index the second block, and each value is read with
                    // GetValueDoubleExt.
                    Dictionary<int, int> ui16 = new Dictionary<int, int>()
                    { { 9, 4710}, {25, 4711}, // F,COSf
                      {17, 4704}, {33, 4705}};// Ua,Ub
                    foreach (var item in ui16)
                    {
                        double dbl = modbus.GetValueDoubleExt(buf2, item.Key);
                        if (!double.IsNaN(dbl))
                        {
                            queryes.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + curDate.ToString(MainVar.cDTime) + "'," + item.Value + "," + dbl.ToString("F4")));
                            // The data code is the quality code plus 30: 4710 becomes 4740 and
                            // 4704 becomes 4734. These are the codes LoadArchiveData also writes
                            // with AddToData.
                            if (readCurrent) queryes.Add(MainVar.MakeExecSQL("AddToData",
                                string.Format("{0},'{1}',{2},1,1,{3},8,0,255,1,0", IdFider, curDate.ToString(MainVar.cDTime), dbl, item.Value + 30)));
                        }
                    }
                    // ExecSqls runs what queryResult holds, so the array is assigned just before
                    // the call. ReadCurOK is set only when at least one row was queued.
                    if (queryes.Count > 0)
                    {
                        queryResult = queryes.ToArray();
                        ExecSqls();
                        ReadCurOK = true;
                    }
                }
                else   //Тайм-аут ответа
                    throw new Exception();
            }
            catch (Exception ex)
            { throw WWErrors.CatchException(ex, true, true, Capt + " : " + CommonResource.logReadDataError); }
        }
        /// <summary>
        /// Чтение журнала по часам, запись в таблицу "Quality"
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                WWErrors.ToConsole(CommonResource.logReadHourGr, this);
                if (!SetParamsForRead())
                    throw new Exception();

                // Resumes after the last stored hourly value (group 4). When that time is after
                // startDate and is not midnight, reading starts one hour later. A stored midnight
                // hour is requested again.
                DateTime curDate = GetLastDataQualityParam(IdDevice, PortID, 4);
                if (curDate > startDate && curDate.Hour > 0)
                    curDate = curDate.AddHours(1);
                WWErrors.ToConsole(CommonResource.logLastDateofData.TrimEnd() + " " + curDate.ToString(MainVar.cDTime), this);

                List<string> queries = new List<string>();
                bool first = true;
                // Only hours that have fully ended are requested. With the clock at 14:20, the
                // 13:00 hour is read because it ended at 14:00, but the 14:00 hour is not.
                while (curDate.AddHours(1) < DateTime.Now)
                {
                    // Logs the full start time once, then only the date at each midnight.
                    if (first || curDate.Hour == 0)
                    {
                        WWErrors.ToConsole(CommonResource.logGerHourGrFor.TrimEnd() + " " + curDate.ToString(first ? MainVar.cDTime : MainVar.cDT), this);
                        first = false;
                    }
                    DateTime dt = curDate;

                    // Each pass requests one hourly record. A null reply means the meter did not
                    // answer and aborts the whole read through the catch. Rows queued since the
                    // last flush are then not written.
                    byte[] buf = GetHourRecord(dt);
                    if (buf == null)
                        throw new Exception(CommonResource.cReadTimeoutError);
                    else
                        if (buf.Length == 8)
                    {
                        // An 8-byte reply has no record for this hour. The hour is skipped, and
                        // the loop ends once skipping reaches today's date.
                        WWErrors.ToConsole(CommonResource.cNoData + " " + curDate.ToString(MainVar.cDTime));
                        curDate = curDate.AddHours(1);
                        if (curDate.Date == DateTime.Today)
                            break;
                        continue;
                    }
                    int mtrAddr = 10;
                    // The record repeats its own month, day, hour and year at bytes 6 to 9, in the
                    // same order as the request.
                    DateTime gDate = new DateTime(2000 + buf[9], buf[6], buf[7],
                                                     buf[8], 0, 0);
                    // If the meter returns a later hour than requested, reading jumps to that
                    // hour. An earlier hour stops the loop.
                    if (gDate != curDate)
                    {
                        if (gDate > curDate)
                        {
                            curDate = gDate;
                            dt = gDate;
                        }
                        else
                        {
                            WWErrors.ToConsole("Get date " + gDate.ToString(MainVar.cDTime) + " break");
                            break;
                        }
                    }
                    #region Парсинг даних
                    // Eight 32-bit floats follow from offset 10 to 41, each stored under its own
                    // quality code when not NaN. The first three keep two decimals and the rest
                    // keep four.
                    float dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4731," + dbl.ToString("F2")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4737," + dbl.ToString("F2")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4740," + dbl.ToString("F2")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4734," + dbl.ToString("F4")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4732," + dbl.ToString("F4")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4738," + dbl.ToString("F4")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4741," + dbl.ToString("F4")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4735," + dbl.ToString("F4")));
                    // Offsets 42 to 117 are skipped. Reading resumes at 118 with five more floats.
                    mtrAddr = 118;
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);//E_A+
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4733," + dbl.ToString("F4")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4736," + dbl.ToString("F4")));
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                    {
                        // The last three floats of this group are multiplied by gDg2gCal before
                        // storing. The cast back to float drops the extra double precision.
                        dbl = (float)(dbl * gDg2gCal);
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4745," + dbl.ToString("F4")));
                    }
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                    {
                        dbl = (float)(dbl * gDg2gCal);
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4743," + dbl.ToString("F4")));
                    }
                    dbl = modbus.GetValueFloat32Ext(buf, mtrAddr);
                    mtrAddr += 4;
                    if (!double.IsNaN(dbl))
                    {
                        dbl = (float)(dbl * gDg2gCal);
                        queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4744," + dbl.ToString("F4")));
                    }
                    // Two 16-bit words at offsets 138 and 140 are stored with no NaN check, since
                    // integers cannot be NaN.
                    UInt16 u16 = modbus.GetValueUInt16(buf, mtrAddr);
                    mtrAddr += 2;
                    queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4084," + u16));
                    u16 = modbus.GetValueUInt16(buf, mtrAddr);
                    mtrAddr += 2;
                    queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4087," + u16));
                    // Forty bytes, offsets 142 to 181, are skipped. The third word comes from
                    // offset 182, inside the 226-byte reply (109 * 2 + 8).
                    mtrAddr += 40;
                    u16 = modbus.GetValueUInt16(buf, mtrAddr);
                    mtrAddr += 2;
                    queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4079," + u16));
                    mtrAddr += 2;
                    #endregion
                    // Advances from the requested hour, or from the later hour the meter returned.
                    curDate = curDate.AddHours(1);

                    // Rows are flushed at each midnight boundary and again after the loop. A
                    // failure part-way through therefore loses only rows queued since the last
                    // flush.
                    if (queries.Count > 0 && curDate.Hour == 0)
                    {
                        queryResult = queries.ToArray();
                        ExecSqls();
                        queries.Clear();
                    }
                }
                if (queries.Count > 0)
                {
                    queryResult = queries.ToArray();
                    ExecSqls();
                    queries.Clear();
                }

            }
            catch (Exception ex)
            { throw WWErrors.CatchException(ex, true, true, Capt + " : " + CommonResource.logReadDataError); }
        }
        /// <summary>
        /// Чтение журнала по суткам, запись в таблицу "Quality"
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                WWErrors.ToConsole(CommonResource.cReadDailyProfiles, this);
                if (!SetParamsForRead())
                    throw new Exception();
                // Resumes after the last stored daily value (group 5). A stored time after
                // startDate moves the start to the following midnight.
                DateTime curDate = GetLastDataQualityParam(IdDevice, PortID, 5);
                if (curDate > startDate)
                    curDate = curDate.Date.AddDays(1);
                DateTime lastDataAuto = GetLastDataAutoread(IdDevice, PortID);
                // Reading is skipped only when both the daily data and the last auto-read already
                // reach today.
                if (curDate.Date >= DateTime.Today && lastDataAuto.Date >= DateTime.Today)
                {
                    WWErrors.ToConsole(string.Format(CommonResource.cDailyReadNotNeed, curDate.Date.ToString(MainVar.cDT)));
                    return;
                }
                WWErrors.ToConsole(CommonResource.logLastDateofData.TrimEnd() + " " + curDate.ToString(MainVar.cDTime), this);

                List<string> queries = new List<string>();

                bool first = true;
                // Today is included, so the current day's records are also requested.
                while (curDate.Date <= DateTime.Today)
                {
                    // Every pass that completes sets curDate to a midnight, so from the second
                    // pass on the date is logged for each day.
                    if (first || curDate.Hour == 0)
                    {
                        WWErrors.ToConsole(CommonResource.cReadDailyProfileFor.TrimEnd() + " " + curDate.Date.ToString(MainVar.cDT), this);
                        first = false;
                    }
                    DateTime dt = curDate;

                    // Requests the daily record for that date at midnight.
                    byte[] buf = GetDayRecord(dt.Date);
                    if (buf == null)
                        throw new Exception(CommonResource.cReadTimeoutError);
                    else
                        if (buf.Length == 8)
                        WWErrors.ToConsole(CommonResource.cNoData + " " + curDate.ToString(MainVar.cDTime));
                    else
                    {
                        bool thenPrs = true;
                        int mtrAddr = 10;
                        // The date comes from bytes 6 to 9, as in the hourly record.
                        DateTime gDate = new DateTime(2000 + buf[9], buf[6], buf[7],
                                                         buf[8], 0, 0);
                        // A record stamped 23:00 is treated as belonging to that date and moved to
                        // its midnight, so it can match curDate.
                        if (gDate.Hour == 23) //MBT используется за 23:00 того дня!!!
                        {
                            gDate = gDate.Date;
                            dt = gDate;
                        }
                        // A later date moves curDate forward. An earlier date skips parsing for
                        // this pass only, and the total record is still read.
                        if (gDate != curDate)
                        {
                            if (gDate > curDate)
                                curDate = gDate;
                            else
                            {
                                WWErrors.ToConsole("Get date " + gDate.ToString(MainVar.cDTime) + " break");
                                thenPrs = false;
                            }
                        }
                        if (thenPrs)
                        {
                            #region Парсинг даних
                            // Same layout as the hourly record: eight floats from offset 10, five
                            // from offset 118, then words at 138, 140 and 182. Each value is
                            // stored under its daily code.
                            float flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4761," + flt.ToString("F2")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4767," + flt.ToString("F2")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4770," + flt.ToString("F2")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4764," + flt.ToString("F4")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4762," + flt.ToString("F4")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4768," + flt.ToString("F4")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4771," + flt.ToString("F4")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4765," + flt.ToString("F4")));
                            mtrAddr = 118;
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);//E_A+
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4763," + flt.ToString("F4")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4766," + flt.ToString("F4")));
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                            {
                                flt = (float)(flt * gDg2gCal);
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4775," + flt.ToString("F4")));
                            }
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                            {
                                flt = (float)(flt * gDg2gCal);
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4773," + flt.ToString("F4")));
                            }
                            flt = modbus.GetValueFloat32Ext(buf, mtrAddr);
                            mtrAddr += 4;
                            if (!float.IsNaN(flt))
                            {
                                flt = (float)(flt * gDg2gCal);
                                queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4774," + flt.ToString("F4")));
                            }
                            UInt16 ui = modbus.GetValueUInt16(buf, mtrAddr);
                            mtrAddr += 2;
                            queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4177," + ui));
                            ui = modbus.GetValueUInt16(buf, mtrAddr);
                            mtrAddr += 2;
                            queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4181," + ui));
                            mtrAddr += 40;
                            ui = modbus.GetValueUInt16(buf, mtrAddr);
                            mtrAddr += 2;
                            queries.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "',4173," + ui));
                            mtrAddr += 2;
                            #endregion
                        }
                    }
                    // Requests the total record of the previous day. Its values are stored under
                    // the following day, dtr.
                    buf = GetItogRecord(dt.Date.AddDays(-1));
                    if (buf == null)
                        throw new Exception(CommonResource.cReadTimeoutError);
                    else
                        if (buf.Length == 8)
                    {
                        // With no total record, curDate moves to the next day and the flush check
                        // below is not reached. The loop ends when that next day is today.
                        WWErrors.ToConsole(CommonResource.cNoData + " " + curDate.ToString(MainVar.cDTime));
                        curDate = curDate.Date.AddDays(1);
                        if (curDate.Date == DateTime.Today) break;
                        else continue;
                    }

                    int addr = 10;
                    // Uses the same date bytes and 23:00 rule as the daily record. A normalized
                    // date also replaces dt.
                    DateTime dtt = new DateTime(2000 + buf[9], buf[6], buf[7],
                                                     buf[8], 0, 0);
                    if (dtt.Hour == 23) //MBT используется за 23:00 того дня!!!
                    {
                        dtt = dtt.Date;
                        dt = dtt;
                    }
                    // The total is expected for the day before curDate. If it is later, curDate is
                    // set to its date. If it is earlier, the loop stops.
                    if (dtt.AddDays(1) != curDate)
                    {
                        if (dtt.AddDays(1) > curDate)
                            curDate = dtt;
                        else
                        {
                            WWErrors.ToConsole("Get date " + dtt.ToString(MainVar.cDTime) + " break");
                            break;
                        }
                    }

                    // Values are stamped with the day after dt. A total stamped 23:00 of day 4
                    // gives dt as day 4 and rows for day 5.
                    DateTime dtr = dt.Date.AddDays(1);
                    // Eight-byte doubles at offsets 10, 18, 26 and 34 are written only when readAu
                    // is set and the value is not NaN. Each write sets GetAuOK.
                    double db = modbus.GetValueDoubleExt(buf, addr);
                    if (!(double.IsNaN(db) || !readAu))
                    {
                        queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4740,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                        GetAuOK = true;
                    }
                    addr += 8;
                    db = modbus.GetValueDoubleExt(buf, addr);
                    if (!(double.IsNaN(db) || !readAu))
                    {
                        queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4734,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                        GetAuOK = true;
                    }
                    addr += 8;
                    db = modbus.GetValueDoubleExt(buf, addr);
                    if (!(double.IsNaN(db) || !readAu))
                    {
                        queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4741,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                        GetAuOK = true;
                    }
                    addr += 8;
                    db = modbus.GetValueDoubleExt(buf, addr);
                    if (!(double.IsNaN(db) || !readAu))
                    {
                        queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4735,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                        GetAuOK = true;
                    }
                    // Offsets 42 to 105 are skipped. Four more doubles follow at 106, 114, 122 and
                    // 130.
                    addr = 106;
                    db = modbus.GetValueDoubleExt(buf, addr);
                    if (!(double.IsNaN(db) || !readAu))
                    {
                        queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4736,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                        GetAuOK = true;
                    }
                    addr += 8;
                    db = modbus.GetValueDoubleExt(buf, addr);//E_A+
                    if (!double.IsNaN(db))
                    {
                        // These three values are scaled by gDg2gCal before the readAu check.
                        db *= gDg2gCal;
                        if (readAu)
                        {
                            queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4745,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                            GetAuOK = true;
                        }
                    }
                    addr += 8;
                    db = modbus.GetValueDoubleExt(buf, addr);
                    if (!double.IsNaN(db))
                    {
                        db *= gDg2gCal;
                        if (readAu)
                        {
                            queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4743,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                            GetAuOK = true;
                        }
                    }
                    addr += 8;
                    db = modbus.GetValueDoubleExt(buf, addr);
                    if (!double.IsNaN(db))
                    {
                        db *= gDg2gCal;
                        if (readAu)
                        {
                            queries.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4744,8,0,255,1,0", IdFider, dtr.Date.ToString(MainVar.cDT), db.ToString("F6"))));
                            GetAuOK = true;
                        }
                    }

                    // Moves to the next midnight. Since that has hour 0, the flush below runs on
                    // every pass that queued rows.
                    curDate = curDate.Date.AddDays(1);

                    if (queries.Count > 0 && curDate.Hour == 0)
                    {
                        queryResult = queries.ToArray();
                        ExecSqls();
                        queries.Clear();
                        // ReadAuOK shows that daily rows were passed to ExecSqls.
                        ReadAuOK = true;
                    }
                }
                if (queries.Count > 0)
                {
                    queryResult = queries.ToArray();
                    ExecSqls();
                    queries.Clear();
                    ReadAuOK = true;
                }
            }
            catch (Exception ex)
            { throw WWErrors.CatchException(ex, true, true, Capt + " : " + CommonResource.logReadDataError); }
        }
        /// <summary>
        /// No energy parameters or event log are read for this meter. Both overrides do nothing.
        /// </summary>
        public override void LoadEnergyParam() { }
        public override void LoadLogEventData() { }
        /// <summary>
        /// Запрос модулем профиля записи
        /// </summary>
        /// <param name="Ra">номер параметра запрашиваемой записи</param>
        /// <param name="Rc">количество параметров в запрашиваемой записи</param>
        /// <param name="Wa">номер первого записываемого параметра</param>
        /// <param name="wrdata">данные для записи</param>
        /// <returns>полученный пакет</returns>
        private byte[] function48(UInt16 Ra, UInt16 Rc, UInt16 Wa = 0, byte[] wrdata = null)
        {
            // Wc counts 16-bit words and WB counts bytes of the write data, so 12 bytes give Wc 6
            // and WB 12. Without data, both are zero.
            UInt16 Wc = wrdata == null ? (UInt16)0 : (UInt16)(wrdata.Length / 2);
            UInt16 WB = wrdata == null ? (UInt16)0 : (UInt16)wrdata.Length;

            // Frame layout: slave address, function code 72, then Ra, Rc, Wa, Wc, WB and ReqNum as
            // big-endian byte pairs, then the write data and two CRC bytes.
            List<byte> outdata = new List<byte>();
            outdata.Add(slaveId);
            outdata.Add(72);

            outdata.Add((byte)(Ra >> 8));
            outdata.Add((byte)(Ra));
            outdata.Add((byte)(Rc >> 8));
            outdata.Add((byte)(Rc));
            outdata.Add((byte)(Wa >> 8));
            outdata.Add((byte)(Wa));
            outdata.Add((byte)(Wc >> 8));
            outdata.Add((byte)(Wc));
            outdata.Add((byte)(WB >> 8));
            outdata.Add((byte)(WB));

            outdata.Add((byte)(ReqNum >> 8));
            outdata.Add((byte)(ReqNum));
            ReqNum++;

            if (wrdata != null) outdata.AddRange(wrdata);

            byte[] crc = new byte[2];
            // The CRC from the modbus helper is appended as the last two bytes of the frame.
            mb.GetCRC(outdata.ToArray(), (outdata.Count + 2), ref crc);
            outdata.AddRange(crc);

            // The expected reply length is two bytes per requested register plus 8. For example,
            // 109 registers give 226 bytes.
            return mb.sendRequest(outdata.ToArray(), Rc * 2 + 8);
        }
        /// <summary>
        /// Запрос почасовой записи за указанную дату
        /// </summary>
        /// <param name="dt">начало суток</param>
        /// <returns>полученный пакет</returns>
        private byte[] GetHourRecord(DateTime dt)
        {
            // Writes 12 bytes from parameter 99: month, day, hour and year minus 2000, then zeros.
            // Byte 7 is 0 here, 1 for the daily record and 3 for the total record. Reads 109
            // registers from 2740.
            return function48(2740, 109, 99, new byte[] { (byte)(dt.Month), (byte)(dt.Day), (byte)(dt.Hour), (byte)(dt.Year - 2000), 0, 0, 0, 0, 0, 0, 0, 0, });
        }
        /// <summary>
        /// Запрос посуточной записи за указанную дату
        /// </summary>
        /// <param name="dt">начало суток</param>
        /// <returns>полученный пакет</returns>
        private byte[] GetDayRecord(DateTime dt)
        {
            // Uses the same selector as GetHourRecord with byte 7 set to 1. Callers pass a
            // midnight, so the hour byte is 0.
            return function48(2740, 109, 99, new byte[] { (byte)(dt.Month), (byte)(dt.Day), (byte)(dt.Hour), (byte)(dt.Year - 2000), 0, 0, 0, 1, 0, 0, 0, 0, });
        }
        /// <summary>
        /// Запрос итоговой записи за указанную дату
        /// </summary>
        /// <param name="dt">начало суток</param>
        /// <returns>полученный пакет</returns>
        private byte[] GetItogRecord(DateTime dt)
        {
            // Total record selector with byte 7 set to 3. Reads 116 registers from 2868, so the
            // expected reply is 240 bytes.
            return function48(2868, 116, 99, new byte[] { (byte)(dt.Month), (byte)(dt.Day), (byte)(dt.Hour), (byte)(dt.Year - 2000), 0, 0, 0, 3, 0, 0, 0, 0, });
        }

        /// <summary>
        /// Scale factor applied to three values in each hourly, daily and total record. For
        /// example, 100 becomes 23.9005736.
        /// </summary>
        private static double gDg2gCal = 0.239005736;
    }
}
