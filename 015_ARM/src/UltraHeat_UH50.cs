/*
 * Reads a heat meter over one of two protocols chosen per device in the constructor. One is M-Bus
 * frames sent through the MBus helper. The other, used when the T550_PROT setting is 1, is a text
 * protocol of CRLF-terminated commands answered by STX/ETX frames that carry code(value) fields.
 * HandShake connects to or selects the meter and caches the current readings: the raw M-Bus reply
 * in curBuf with its parsed records in CurentParams, or the text reply in CurrData. GetTime and
 * LoadCurrent reuse that cache. LoadArchiveData and LoadProfileData read daily and hourly archive
 * records newer than the last stored value and turn them into SQL strings that ExecSqls runs
 * through queryResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Linq;


namespace ARM
{
    /// <summary>
    /// Members used here but not declared, such as MeterParam, comPort, handshake, useDump,
    /// ReadTimeout, startDate, queryResult and ExecSqls, come from MeterDevice.
    /// </summary>
    public class UltraHeat_UH50 : MeterDevice
    {
        /// <summary>
        /// Created only when the text protocol is off, so it stays null in text mode. Its Slave
        /// address is changed in place by HandShake, SetTime and loadArchiveByNum, so the address
        /// one call leaves behind is the one the next request uses.
        /// </summary>
        private readonly MBus mBus;

        /// <summary>
        /// Records parsed from the cached current-data reply. ReadCurrentVal fills it, and
        /// getSerial, getFwData, GetTime and LoadCurrent search it. It is cleared only when
        /// ReadCurrentVal starts a fresh read.
        /// </summary>
        private readonly List<ParamDescr> CurentParams = new List<ParamDescr>();

        /// <summary>
        /// Multiplier for archived energy counts in loadArchiveByNum. It starts at 0.001 and is
        /// replaced by the koef of the energy record (id 4713) whenever ReadCurrentVal parses one
        /// that has a value.
        /// </summary>
        private double koefE = 0.001;
        /// <summary>
        /// Read only by ConvertUnit, for records whose id is 4231.
        /// </summary>
        private double koefTE = 0.001;
        /// <summary>
        /// Multiplier for archived volume counts. It is replaced by the koef of the volume record
        /// (id 4710) even when that record has no value.
        /// </summary>
        private double koefV = 0.01;
        /// <summary>
        /// Fixed multiplier for the two archived temperature columns: a decoded 653 becomes 65.3.
        /// </summary>
        private double koefT = 0.1;
        /// <summary>
        /// Gcal per MWh: 10 MWh is stored as 8.598452 Gcal after rounding to six places.
        /// </summary>
        private const double koefMW2GCal = 0.8598452278589854;
        /// <summary>
        /// Gcal per GJ: 100 GJ becomes 23.885 Gcal.
        /// </summary>
        private const double koefGJ2GCal = 0.23885;
        /// <summary>
        /// Factor applied to every energy value before it is stored. ReadCurrentVal replaces it
        /// through getKoef2GCal from the unit of the energy record. The text-protocol paths only
        /// read it, so there it keeps the MWh factor.
        /// </summary>
        private double koef2GCal = koefMW2GCal;

        /// <summary>
        /// Makes the MASTER_ID activation frame go out only on the first HandShake of this
        /// instance. It is cleared after that first call whether or not the frame was sent.
        /// </summary>
        private bool isFirst = true;
        /// <summary>
        /// Meter serial from the Serial column, sent as BCD when the meter is selected by serial
        /// number. An unparsable value leaves 0.
        /// </summary>
        private int iCall;
        /// <summary>
        /// Set when T550_AUTOCH is 1. ReadCurrentVal then accepts any reply length and maps records
        /// to database ids by their DIF and VIF. When clear, it demands a 254-byte reply and
        /// assigns ids by record position.
        /// </summary>
        private bool autoCh;

        /// <summary>
        /// True only when T550_PROT parses as 1; it switches every public operation to the text
        /// protocol.
        /// </summary>
        private bool useWZU = false;

        /// <summary>
        /// Text reply to the L0 command captured in HandShake. GetTime and LoadCurrent read their
        /// text-mode values from it, so they need a successful handshake first.
        /// </summary>
        private string CurrData;

        /// <summary>
        /// A missing or empty T550_PROT key, or a value that is not a byte, keeps M-Bus mode. In
        /// text mode none of the M-Bus setup below runs.
        /// </summary>
        public UltraHeat_UH50(IDataReader myRead, Connect con) : base(myRead, con)
        {
            byte proto;
            if (MeterParam.Contains("T550_PROT") && MeterParam["T550_PROT"].ToString().Trim() != string.Empty &&
                byte.TryParse(MeterParam["T550_PROT"].ToString().Trim(), out proto))
            {
                useWZU = proto == 1;
            }
            if (!useWZU)
            {
                mBus = new MBus(this);

                // An empty CallNum gives address 254, which HandShake treats as "select by serial
                // number" instead of talking to a primary address. A non-empty value that
                // byte.TryParse rejects leaves Slave at 0, because TryParse writes 0 on failure.
                if (!String.IsNullOrEmpty(myRead["CallNum"].ToString()))
                {
                    byte.TryParse(myRead["CallNum"].ToString(), out mBus.Slave);

                }
                else
                {
                    mBus.Slave = 254;
                }
                int.TryParse(myRead["Serial"].ToString(), out iCall);
            }
            byte auTest;
            // autoCh is set only when the key exists and parses as exactly 1; any other value
            // keeps the fixed positional layout.
            if (MeterParam.Contains("T550_AUTOCH") && MeterParam["T550_AUTOCH"].ToString().Trim() != string.Empty &&
                byte.TryParse(MeterParam["T550_AUTOCH"].ToString().Trim(), out auTest))
            {
                autoCh = auTest == 1;
            }

            if (comPort is NetworkPort)
            {
                (comPort as NetworkPort).SetReopenCount(0);
            }

        }

        
        /// <summary>
        /// Reports its result through the handshake flag. In text mode a failure just returns with
        /// the flag false. In M-Bus mode a missing call number or a meter that never answers
        /// throws.
        /// </summary>
        public override void HandShake(int repeat)
        {


            handshake = false;
            int redial = repeat;
            ClearInputData();
            if (useWZU)
            {
                string metInfo = "";
                // Each of up to repeat attempts sends "/V?" and stops at the first reply that
                // passed the checksum. With repeat 0 or less, nothing is sent and the method
                // returns with handshake false.
                for (; repeat > 0; repeat--)
                {
                    metInfo = readStringWZU("/V?");
                    if (metInfo != "")
                    {
                        break;
                    }
                }
                if (metInfo == "")
                {
                    return;
                }

                WWErrors.ToConsole(Properties.CommonResource.cMeterVersion + metInfo, this);
                // The L0 reply is kept for later calls, and the serial is the text inside
                // 9.20(...). An unparsable serial still leaves MeterSerial at 0, since TryParse
                // writes its out value. The handshake succeeds whenever L0 answered, even without
                // a serial.
                CurrData = readStringWZU("L0");
                if (!string.IsNullOrEmpty(CurrData) && ulong.TryParse(getByObis(CurrData, "9.20"), out MeterSerial))
                {
                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString(), this);
                }
                handshake = !string.IsNullOrEmpty(CurrData);
                return;
            }
            if (string.IsNullOrEmpty(nCall))
            {
                WWErrors.ToConsole(Properties.CommonResource.logCallNumNotEnter, this);
                throw new Exception(Properties.CommonResource.logErrorMeterConnect);
            }
            byte[] ans = null;
            // Keeps the configured address so it can be restored after the activation frame, which
            // goes to the MASTER_ID address instead.
            byte defSlave = mBus.Slave;
            List<byte> data = new List<byte>();
            // если первый раз при запуске ознакомления всегда делаем операцию активации телефона (req_ua)
            if (isFirst && MeterParam.ContainsKey("MASTER_ID") && MeterParam["MASTER_ID"].ToString() != string.Empty)
            {
                // The activation runs only when MASTER_ID parses as a byte. A reply whose first
                // byte is 0xE5, the M-Bus single-character acknowledgement, is followed by a
                // 3-second pause before the meter itself is addressed.
                byte masterID = 2;
                if (byte.TryParse(MeterParam["MASTER_ID"].ToString(), out masterID))
                {
                    mBus.Slave = masterID;
                    data.AddRange(new byte[] { 0x51, 0x01, 0x7C, 0x08, 0x52, 0x57, 0x50, 0x20, 0x53, 0x55, 0x42, 0x4D, 0x01 });
                    ans = mBus.ReadData(0x68, 0x53, data.ToArray(), true, 1);
                    if (ans != null && ans[0] == 0xE5)
                    {
                        Thread.Sleep(3000);
                    }
                }
            }
            mBus.Slave = defSlave;
            isFirst = false;
            // redial counts link tests, and a failure on the pass where redial is 1 throws. So
            // with repeat 3 the meter gets three tries, with handHTimeOut milliseconds between
            // them. With repeat 0 or less the loop is skipped and no link test is made.
            while (redial > 0)
            {
                bool testOk = false;

                // A configured primary address gets a link reset at that address. With 254 the
                // meter is picked by serial number: 0x52, iCall as four BCD bytes, then four 0xFF
                // bytes. Slave stays 253 afterwards, so the requests that follow go to the
                // selected meter.
                if (defSlave != 254)
                {
                    testOk = mBus.ReadOk(0x10, 0x40, null, false, 1); // SND_NKE
                }
                else
                {
                    mBus.Slave = 253;
                    data.Clear();
                    data.AddRange(new byte[] { 0x52 });
                    data.AddRange(MBus.IntToBCD(iCall, 4));
                    data.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });

                    testOk = mBus.ReadOk(0x68, 0x73, data.ToArray(), true, 1); // SND_UD2 без пароля
                }
                if (redial <= 1 && !testOk)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logMeterNotAnswer, this);
                    throw new Exception(Properties.CommonResource.logErrorMeterConnect);
                }
                if (testOk)
                {
                    break;
                }

                redial--;
                if (redial > 0)
                {
                    System.Threading.Thread.Sleep((int) handHTimeOut);
                }
            }
            // Current values are read only once per instance. When curBuf is already filled, the
            // handshake succeeds from the cache without asking again. Otherwise the fixed request
            // 0x51 0x0F 0xA0 must be acknowledged, then after one second the data is read. A
            // refused request or a failed read leaves handshake false.
            if (curBuf == null && mBus.ReadOk(0x68, 0x53, new byte[] {0x51, 0x0F, 0xA0}, true, 1))
            {
                Thread.Sleep(1000);
                if (ReadCurrentVal())
                {
                    MeterSerial = (ulong) getSerial();
                    string sVer = "unknown";
                    byte[] vr = getFwData();
                    if (vr != null)
                    {
                        // The version is the first two bytes of the firmware record in hex; bytes
                        // 0x01 and 0x23 print as "01.23".
                        sVer = vr[0].ToString("X2") + "." + vr[1].ToString("X2");
                    }
                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString() + " " +
                                       Properties.CommonResource.cMeterVersion + sVer, this);
                    handshake = true;
                }
            }
            else
            {
                handshake = curBuf != null;
            }
        }

        /// <summary>
        /// Raw current-data reply. Once a read succeeds it is never cleared in this class, so every
        /// later ReadCurrentVal and HandShake works from this one reply.
        /// </summary>
        byte[] curBuf;
        /// <summary>
        /// Returns true when curBuf holds a reply, reading and parsing it only if it is still
        /// empty. A failed read or a wrong length leaves curBuf null, so the next call tries again.
        /// </summary>
        bool ReadCurrentVal()
        {
            if (curBuf == null)
            {
                CurentParams.Clear();
                // Up to three reads of the current data. A reply that fails MBus.CheckCRC is
                // discarded and counts as a try, and so does no reply at all.
                int testCrcCnt = 3;
                while (curBuf == null && testCrcCnt-- > 0)
                {
                    curBuf = mBus.ReadData(0x10, 0x7B, null, true, 1);
                    bool crcOk = mBus.CheckCRC(curBuf);
                    if (curBuf != null && !crcOk)
                    {
                        if (useDump) WWErrors.ToConsole(Properties.CommonResource.cCrcError);
                        curBuf = null;
                    }
                }
                if (curBuf != null)
                {
                    if (!autoCh)
                    {
                        // The fixed positional layout is only valid for a reply of exactly 254
                        // bytes; any other length is rejected before parsing.
                        if (curBuf.Length != 254)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.cDataLengthError);
                            curBuf = null;
                            return false;
                        }
                    }
                    // Records start at byte 25 and are parsed back to back while startIdx is at
                    // least four bytes before the end of the reply. Each ParamDescr reports its
                    // own Length, which moves startIdx to the next record.
                    int startIdx = 25;
                    int cnt = 0;
                    while (startIdx < curBuf.Length - 3)
                    {
                        cnt++;
                        int idConv = 0;
                        // In the fixed layout, ids come purely from position. Records 8, 9 and
                        // from 11 on get 0, which LoadCurrent skips. Record 10 gets -1, the marker
                        // getSerial looks up.
                        if (!autoCh)
                        {
                            switch (cnt)
                            {
                                case 1: idConv = 4713; break;
                                case 2: idConv = 4710; break;
                                case 3: idConv = 4230; break;
                                case 4: idConv = 4113; break;
                                case 5: idConv = 4701; break;
                                case 6: idConv = 4702; break;
                                case 7: idConv = 4703; break;
                                case 10: idConv = -1; break;
                            }
                        }
                        ParamDescr pr = new ParamDescr(curBuf, startIdx, idConv);
                        if (pr != null)
                        {
                            // In autoCh mode, a record that ParamDescr left without an id gets one
                            // from its DIF/VIF pair. Pairs unitToIdParam does not know stay 0 and
                            // are not stored.
                            if (pr.idParamInDB == 0 && autoCh)
                            {
                                pr.idParamInDB = unitToIdParam(pr.tp, pr.unit);
                            }
                            // The energy record sets koef2GCal from its unit even when it has no
                            // value, so archive energy uses the same factor. Its value is
                            // converted to Gcal: 12.5 with unit 7 becomes 12.5 × 0.8598452 ≈
                            // 10.748065 after rounding.
                            if (pr.idParamInDB == 4713) // мгвт
                            {
                                koef2GCal = getKoef2GCal(pr);
                                if (pr.value != null)
                                {
                                    pr.value = Math.Round(Convert.ToDouble(pr.value) * koef2GCal, 6);
                                    koefE = pr.koef;
                                }
                            }
                            else if (pr.idParamInDB == 4710) // мм3
                            {
                                // Only the scale is taken from the volume record; its value is
                                // stored exactly as parsed.
                                koefV = pr.koef;
                            }
                            startIdx += pr.Length;
                            // ConvertUnit runs after the energy conversion above and changes only
                            // records with id 4231.
                            ConvertUnit(pr);
                            CurentParams.Add(pr);
                            if (autoCh && useDump) WWErrors.ToConsole(
                                string.Format("DIF={0} VIF={1} DBParam:{2} = {3}",
                                    pr.tp.ToString("X2"),
                                    pr.unit.ToString("X2"),
                                    pr.idParamInDB,
                                    pr.value == null ? "null" : pr.value.ToString()
                                ));
                        }
                    }
                }
            }
            return curBuf != null;
        }

        /// <summary>
        /// Picks the factor from the record's unit byte. Codes 7 and 251, and any code not listed,
        /// give the MWh factor; 9 and 15 give the GJ factor. Codes 6 and 14 give the same two
        /// factors divided by 1000.
        /// </summary>
        public double getKoef2GCal(ParamDescr p)
        {
            switch (p.unit)
            {
                //MW
                case 6: return 0.0008598452278589854;
                case 7: return koefMW2GCal;
                //GJ
                case 9: return koefGJ2GCal;
                //kw
                case 14: return 0.00023885;
                //GJ/h
                case 15: return koefGJ2GCal;
                // MWh
                case 251: return koefMW2GCal;

                default: return koefMW2GCal;
            }
        }
        /// <summary>
        /// Maps a VIF code u to a database id, but only when the DIF tp is the one expected for its
        /// group. In M-Bus terms those are 0x0C (8-digit BCD) for energy and volume, 0x0B (6-digit
        /// BCD) for temperatures, and 0x0A (4-digit BCD) for codes 90 to 98. For example, u = 20
        /// with tp 0x0C gives 4710, while u = 20 with tp 0x0B gives 0. Code 120 with tp 0x0C gives
        /// -1, the serial marker; every other pair gives 0.
        /// </summary>
        private int unitToIdParam(int tp, int u)
        {
            switch (u)
            {
                case 4: // E
                case 6: // P
                case 7: // 10^-2 P
                case 9: // GJ
                case 14: // W
                case 15: // GJ/h
                case 251: // W*h
                    if (tp == 0x0C) return 4713;
                    break;
                case 20: // m3
                case 21: // m3/h
                case 22: // m3/h
                    if (tp == 0x0c) return 4710;
                    break;
                case 43:// degC
                case 45:// degC
                case 46:// К
                    if (tp == 0x0B) return 4230;
                    break;
                case 59: // degC
                case 60: // К
                    if (tp == 0x0b) return 4113;
                    break;
                case 90:// l/h
                case 91:// l/h
                    if (tp == 0x0a) return 4701;
                    break;
                case 94: // l
                case 95: // l
                    if (tp == 0x0a) return 4702;
                    break;
                case 98: // m3 вход
                    if (tp == 0x0a) return 4703;
                    break;

                case 99: return 0; // s
                case 120: if (tp == 0x0c) return -1; break; // YearOfManufature
                case 34://сек.
                    return 0; // относительное время S32
                case 109:
                    return 0;
                case 113:
                    return 0;
                case 114:
                    return 0;
            }
            return 0;
        }
        /// <summary>
        /// Scales only records with id 4231 by koefTE; an int value becomes a double. Values of
        /// other types, and all other records, pass through unchanged.
        /// </summary>
        private void ConvertUnit(ParamDescr param)
        {
            if (param.idParamInDB == 4231)
            {
                if (param.value is int)
                {
                    param.value = (int)param.value * koefTE;
                }
                else if (param.value is double)
                {
                    param.value = (double)param.value * koefTE;
                }
            }
        }

        /// <summary>
        /// Returns the value of the record marked -1 cast to int. It returns -1 when there is no
        /// reply, no such record, or a value that is not a boxed int; in the last case the unboxing
        /// throws and the exception is swallowed.
        /// </summary>
        private int getSerial()
        {
            if (curBuf != null)
            {
                try
                {
                    ParamDescr pr = CurentParams.Find(x => x.idParamInDB == -1);
                    if (pr != null)
                    {
                        return (int)pr.value;
                    }
                }
                catch
                {
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the value of the first record typed fw as a byte array. It returns null when
        /// there is no reply, no such record, or a value of another type, because the failing cast
        /// is swallowed.
        /// </summary>
        private byte[] getFwData()
        {
            if (curBuf != null)
            {
                try
                {
                    ParamDescr pr = CurentParams.Find(x => x.type == MBus.DataType.fw);
                    if (pr != null)
                    {
                        return (byte[])pr.value;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Text mode parses 9.36(...) from the cached L0 reply using the literal pattern
        /// yyyy-MM-dd&amp;HH:mm:ss. M-Bus mode takes the first record of type dtF, and a hit also
        /// clears useTimeRequest. Anything else throws, and the catch wraps every failure with the
        /// read-time message.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                if (useWZU)
                {
                    DateTime dt;
                    if (!string.IsNullOrEmpty(CurrData) &&
                        DateTime.TryParseExact(getByObis(CurrData, "9.36"), "yyyy-MM-dd&HH:mm:ss", null, DateTimeStyles.None, out dt))
                    {
                        return dt;
                    }
                }
                else if (ReadCurrentVal())
                {
                    ParamDescr pr = CurentParams.Find(x => x.type == MBus.DataType.dtF);
                    if (pr != null && pr.value is DateTime)
                    {
                        useTimeRequest = false;
                        return (DateTime)pr.value;
                    }
                }
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }


        /// <summary>
        /// Addresses the meter as 253, the address the serial-number selection in HandShake leaves
        /// behind. The payload is a fixed four-byte prefix followed by the time encoded by
        /// MBus.DateTimeToDtF. A missing acknowledgement becomes NoMessageException, and every
        /// failure is wrapped with the sync-error message.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                mBus.Slave = 253;

                DateTime dtTime = newTime;
                List<byte> data = new List<byte>();
                data.AddRange(new byte[] { 0x51, 0x04, 0xED, 0x00 });
                // дата время недели в секундах от начала недели
                // номер недели в году
                // день месяца
                // день недели
                // час
                // пояс
                // 0x00 нет перехода зимнее летнее
                data.AddRange(MBus.DateTimeToDtF(dtTime, false));

                if (!mBus.ReadOk(0x68, 0x53, data.ToArray(), true, 1))
                {
                    throw new NoMessageException();
                }

            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cMeterSyncError);
            }
        }

        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDevice, this);
            try
            {
                if (useWZU)
                {
                    // tLastSt is the last stored daily value, taken with group 5 as
                    // loadArchiveByNum does for daily data. When that is already today and the
                    // requested start is earlier, the archive is not read at all.
                    DateTime tLastSt = GetLastDataQualityParam(idDevice, PortID, 5);
                    DateTime tNow = DateTime.Today;
                    if (tNow == tLastSt && startDate.Date < tNow)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                        return;
                    }
                    // Field 5.1 of the L50 reply holds "index;count". The index is the slot read
                    // first, and count is the size of the ring the index wraps around, for example
                    // "0123;0400". A field without ';' or with a non-numeric count throws, and the
                    // catch below wraps it.
                    string mesInfo = readStringWZU("L50");
                    if (!string.IsNullOrEmpty(mesInfo))
                    {
                        string[] parInfo = getByObis(mesInfo, "5.1").Split(';');
                        string firstNum = parInfo[0];
                        int cnt = int.Parse(parInfo[1]);
                        // получаем значение на начало периода
                        DateTime newDate = tLastSt;
                        List<string> sqls = new List<string>();
                        int readedCnt = 1;
                        // The reply for a slot must begin with the command itself ("L51" plus the
                        // four-digit index). If the first slot fails this check, the method
                        // returns without storing anything and without throwing.
                        string arcInfo = readStringWZU("L51" + firstNum);
                        if (!string.IsNullOrEmpty(arcInfo) && arcInfo.StartsWith("L51" + firstNum))
                        {
                            // A first slot dated no later than tLastSt means there is nothing new.
                            // Otherwise the index moves forward by the whole days since tLastSt,
                            // capped at count, wrapping past count-1. Example: index "0390", count
                            // 400 and 15 days give 405, stored as "0005". If the date does not
                            // parse, newDate becomes DateTime.MinValue and the walk starts at the
                            // unchanged index.
                            if (DateTime.TryParseExact(getByObis(arcInfo, "9.36"), "yyyy-MM-dd&HH:mm:ss", null,
                                DateTimeStyles.None, out newDate))
                            {
                                if (newDate <= tLastSt)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                                    return;
                                }
                                int daysForRead = (int)(newDate - tLastSt).TotalDays;
                                if (daysForRead > cnt) daysForRead = cnt;
                                int ind = int.Parse(firstNum) + daysForRead;
                                if (ind > cnt - 1)
                                {
                                    firstNum = (ind - cnt).ToString().PadLeft(4, '0');
                                }
                                else
                                {
                                    firstNum = ind.ToString().PadLeft(4, '0');
                                }
                            }

                            // Each pass reads one slot and then moves the index down by one,
                            // wrapping from "0000" to count-1. The walk ends on a missing or
                            // non-echoing reply, or on a parsed date outside tLastSt..tNow. It
                            // also ends once readedCnt, which already counts the first read,
                            // exceeds count. A slot whose date does not parse is skipped, and the
                            // walk still moves on.
                            while (newDate <= tNow) // цикл от начала до конца
                            {
                                arcInfo = readStringWZU("L51" + firstNum);
                                if (!string.IsNullOrEmpty(arcInfo) && arcInfo.StartsWith("L51" + firstNum))
                                {
                                    if (DateTime.TryParseExact(getByObis(arcInfo, "9.36"), "yyyy-MM-dd&HH:mm:ss", null,
                                        DateTimeStyles.None, out newDate))
                                    {
                                        // Both ends are inclusive, so a record dated exactly
                                        // tLastSt is written again.
                                        if (newDate >= tLastSt && newDate <= tNow)
                                        {
                                            if (useDump) WWErrors.ToConsole(Properties.CommonResource.logCalcAutoread + " " + newDate.ToString(MainVar.cDT));
                                            //читаем показания за текущие сутки
                                            double readIt;
                                            // getDoubleByObis returns null only for a missing or
                                            // unparsable field, so each field is stored on its
                                            // own. Energy (6.8) is converted with koef2GCal and
                                            // written twice: as daily value 4773 and through
                                            // AddToData as 4743. Volume (6.26) is written likewise
                                            // as 4770 and 4740. The remaining fields are stored as
                                            // read under their own ids.
                                            if (getDoubleByObis(arcInfo, "6.8", out readIt) != null) // мвтч
                                            {
                                                readIt = Math.Round(readIt * koef2GCal, 6);
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4773, readIt, 0, 0, 1, 0));
                                                sqls.Add(MainVar.MakeExecSQL("AddToData",
                                                    string.Format("{0},'{1}',{2},1,1,8,4743,0,255,1,0", IdFider, newDate.ToString(MainVar.cDT),
                                                        readIt)));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.26", out readIt) != null) // м3
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4770, readIt, 0, 0, 1, 0));
                                                sqls.Add(MainVar.MakeExecSQL("AddToData",
                                                    string.Format("{0},'{1}',{2},1,1,8,4740,0,255,1,0", IdFider, newDate.ToString(MainVar.cDT),
                                                        readIt)));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.29", out readIt) != null)// какой-то лог
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4761, readIt, 0, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.28", out readIt) != null)// какой-то лог
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4762, readIt, 0, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.30", out readIt) != null)// какой-то лог
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4763, readIt, 0, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.4", out readIt) != null)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4246, readIt, 1, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.27", out readIt) != null)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4154, readIt, 1, 0, 1, 0));
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    // перейти к следующему из системы
                                    if (int.Parse(firstNum) <= 0)
                                    {
                                        firstNum = (cnt - 1).ToString().PadLeft(4, '0');
                                    }
                                    else
                                    {
                                        firstNum = (int.Parse(firstNum) - 1).ToString().PadLeft(4, '0');
                                    }
                                    readedCnt++;
                                    if (readedCnt > cnt) break; // не могут быть дубли
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            return;
                        }

                        // SQL runs, and ReadAuOK and GetAuOK are set, only when at least one value
                        // was collected. An empty walk returns quietly.
                        if (sqls.Count > 0)
                        {
                            queryResult = sqls.ToArray();
                            ExecSqls();
                            ReadAuOK = GetAuOK = true;
                        }
                        return;
                    }
                    // Reached only when L50 gave no usable reply.
                    throw new NoMessageException();
                }
                else
                {
                    // M-Bus mode reads archive 2, the daily one, allowing up to three tries per
                    // request. A false result becomes NoMessageException, which the catch wraps
                    // like every other failure.
                    if (!loadArchiveByNum(0x02, 3))
                    {
                        throw new NoMessageException();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = Capt + ": " + Properties.CommonResource.logReadDataError + " ";
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }


        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logReadHourGr, this);
            try
            {
                if (useWZU)
                {
                    // Hourly counterpart of the daily text-mode read. It is skipped while less
                    // than an hour has passed since the last stored hourly value (group 4).
                    DateTime tLastSt = GetLastDataQualityParam(idDevice, PortID, 4);
                    DateTime tNow = DateTime.Now;
                    if (tLastSt.AddHours(1) > tNow)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                        return;
                    }
                    string mesInfo = readStringWZU("L40");
                    if (!string.IsNullOrEmpty(mesInfo))
                    {
                        // Only the index is taken from field 4.1; the ring size is the constant
                        // 1080 instead of a value from the reply.
                        string[] parInfo = getByObis(mesInfo, "4.1").Split(';');
                        string firstNum = parInfo[0];
                        int cnt = 1080;
                        // получаем значение на начало периода
                        DateTime newDate = tLastSt;
                        List<string> sqls = new List<string>();
                        int readedCnt = 1;
                        string arcInfo = readStringWZU("L41" + firstNum);
                        if (!string.IsNullOrEmpty(arcInfo) && arcInfo.StartsWith("L41" + firstNum))
                        {
                            if (DateTime.TryParseExact(getByObis(arcInfo, "9.36"), "yyyy-MM-dd&HH:mm:ss", null,
                                DateTimeStyles.None, out newDate))
                            {
                                if (newDate <= tLastSt)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                                    return;
                                }
                                // The index moves forward by the whole hours since tLastSt, capped
                                // at 1080. Example: index "1070" and 20 hours give 1090, stored as
                                // "0010".
                                int daysForRead = (int)(newDate - tLastSt).TotalHours;
                                if (daysForRead > cnt) daysForRead = cnt;
                                int ind = int.Parse(firstNum) + daysForRead;
                                if (ind > cnt - 1)
                                {
                                    firstNum = (ind - cnt).ToString().PadLeft(4, '0');
                                }
                                else
                                {
                                    firstNum = ind.ToString().PadLeft(4, '0');
                                }
                            }

                            while (newDate <= tNow) // цикл от начала до конца
                            {
                                arcInfo = readStringWZU("L41" + firstNum);
                                if (!string.IsNullOrEmpty(arcInfo) && arcInfo.StartsWith("L41" + firstNum))
                                {
                                    if (DateTime.TryParseExact(getByObis(arcInfo, "9.36"), "yyyy-MM-dd&HH:mm:ss", null,
                                        DateTimeStyles.None, out newDate))
                                    {
                                        if (newDate >= tLastSt && newDate <= tNow)
                                        {
                                            if (useDump) WWErrors.ToConsole(Properties.CommonResource.logGerHourGrFor + " " + newDate.ToString(MainVar.cDTime));
                                            //читаем показания за текущие сутки
                                            double readIt;
                                            // Hourly values go only into quality rows, with no
                                            // AddToData call. Energy is converted to Gcal and
                                            // stored as 4743, volume as 4740, and the other fields
                                            // under 4731, 4732, 4733, 4237 and 4060.
                                            if (getDoubleByObis(arcInfo, "6.8", out readIt) != null) // мвтч
                                            {
                                                readIt = Math.Round(readIt * koef2GCal, 6);
                                                sqls.Add(
                                                    MainVar.GetQualityGrSQL(IdFider, newDate, 4743, readIt, 1, 1, 0, 1)
                                                    );
                                            }
                                            if (getDoubleByObis(arcInfo, "6.26", out readIt) != null) // м3
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4740, readIt, 1, 1, 0, 1));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.29", out readIt) != null)// какой-то лог
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4731, readIt, 1, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.28", out readIt) != null)// какой-то лог
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4732, readIt, 1, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.30", out readIt) != null)// какой-то лог
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4733, readIt, 1, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.4", out readIt) != null)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4237, readIt, 1, 0, 1, 0));
                                            }
                                            if (getDoubleByObis(arcInfo, "6.27", out readIt) != null)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(IdFider, newDate, 4060, readIt, 1, 0, 1, 0));
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    // перейти к следующему из системы
                                    if (int.Parse(firstNum) <= 0)
                                    {
                                        firstNum = (cnt - 1).ToString().PadLeft(4, '0');
                                    }
                                    else
                                    {
                                        firstNum = (int.Parse(firstNum) - 1).ToString().PadLeft(4, '0');
                                    }
                                    readedCnt++;
                                    if (readedCnt > cnt) break; // не могут быть дубли
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            return;
                        }

                        if (sqls.Count > 0)
                        {
                            queryResult = sqls.ToArray();
                            ExecSqls();
                            // Only the hourly success flag is set here; the daily flags are
                            // untouched.
                            GetGrPOK = true;
                        }
                        return;
                    }
                    throw new NoMessageException();
                }
                else
                {
                    // M-Bus mode reads archive 1, the hourly one, with the same three tries per
                    // request.
                    if (!loadArchiveByNum(0x01, 3))
                    {
                        throw new NoMessageException();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = Capt + ": " + Properties.CommonResource.logReadDataError + " ";
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Reads eight column codes from the archive descriptor and turns them into byte offsets
        /// inside a 39-byte archive record. It returns false for a descriptor shorter than 60 bytes
        /// or on any exception. An index left at -1 means that column is absent, and when a code
        /// repeats, the later slot wins.
        /// </summary>
        private bool loadConfig(byte[] conf, ref int eIdx, ref int vIdx, ref int t1Idx, ref int t2Idx)
        {
            eIdx = -1;
            vIdx = -1;
            t1Idx = -1;
            t2Idx = -1;
            if (conf == null || conf.Length < 60) return false;
            try
            {
                string s = BitConverter.ToString(conf.Skip(43).Take(16).ToArray()).Replace("-", string.Empty);
                // Each code comes from the low nibbles of a byte pair: the first byte gives the
                // high digit and the second the low digit. For example, bytes 0x30 0x35 give the
                // hex text "3035" and the code 0x05.
                var example = Enumerable.Range(0, s.Length).Where(x => x % 4 == 0).Select(x => Convert.ToByte(s.Substring(x + 1, 1) + s.Substring(x + 3, 1), 16)).ToArray();

                for (int i = 0; i < example.Length; i++)
                {
                    // Slots after the fourth sit one byte further on. Code 0x0D in the sixth slot
                    // (i = 5) gives t1Idx = 6 × 4 + 1 = 25, and code 0x01 in the first slot gives
                    // eIdx = 4.
                    int delta = i >= 4 ? 1 : 0;
                    switch (example[i]) {
                        case 0x01:
                            eIdx = (i + 1) * 4 + delta;
                            break;
                        case 0x05:
                            vIdx = (i + 1) * 4 + delta;
                            break;
                        case 0x0D:
                            t1Idx = (i + 1) * 4 + delta;
                            break;
                        case 0x0E:
                            t2Idx = (i + 1) * 4 + delta;
                            break;
                    }
                }

                return true;
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        /// Reads archive arcNum (2 daily, 1 hourly) from just after the last stored value up to
        /// now, four records per request. It returns false when the handshake or the descriptor
        /// request fails, or when the descriptor cannot be decoded. A failed data request throws
        /// instead.
        /// </summary>
        private bool loadArchiveByNum(byte arcNum, int tryCnt = 1)
        {
            bool res = false;
            // A fresh handshake is forced with address 254, so the meter is selected by iCall even
            // when a primary address was configured; the requests that follow then go to 253. A
            // meter that never answers makes HandShake throw, and the exception reaches the
            // caller's catch.
            mBus.Slave = 254;
            handshake = false;
            HandShake(Repeat);
            if (!handshake) return false;
            mBus.Slave = 253;
            bool crcOk = true;
            // чтение инфо : DataStart Длина Смещ1 Смещ2 Смещ3
            int maxReaded = 5;
            byte[] arcInfo;
            do
            {
                if (!mBus.ReadOk(0x68, 0x53, new byte[] { 0x51, 0x0F, 0xAA, arcNum }, crcOk, tryCnt))
                {
                    return res;
                }
                Thread.Sleep((int)(ReadTimeout / 20));
                arcInfo = mBus.ReadData(0x10, 0x7B, null, crcOk, tryCnt);
                if (arcInfo == null || arcInfo.Length == 86)
                {
                    break;
                }
                maxReaded--;
            } while (maxReaded > 0);
            if (arcInfo != null && arcInfo.Length == 86)
            {
                // Each archive record is 39 bytes and four are fetched per request, so each
                // request asks for 156 bytes.
                const int intervalSize = 39;
                const int partSize = 4;
                // запрос из архива суточных значений
                const int gParamLen = intervalSize*partSize;
                DateTime lastData;
                int shift;
                // When the last stored day is later than startDate, reading begins at the next
                // day. shift is then the number of whole days from there to today: a value stored
                // 11 days ago at midnight gives 10.
                if (arcNum == 0x02) // суточные
                {
                    lastData = GetLastDataQualityParam(idDevice, PortID, 5);
                    if (lastData > startDate)
                    {
                        lastData = lastData.Date.AddDays(1);
                    }
                    shift = (int)(DateTime.Today - lastData).TotalDays;
                } else if (arcNum == 0x01) // часовые
                {
                    // Hourly reading starts at the last stored time itself; shift is the whole
                    // hours since then.
                    lastData = GetLastDataQualityParam(idDevice, PortID, 4);
                    shift = (int) (DateTime.Now - lastData).TotalHours;

                }
                else
                {
                    return false;
                }
                
                DateTime alterDate = lastData;
                DateTime curDate = alterDate;
                // A shift of 0 or less counts as success even if nothing is read. A shift of
                // exactly 0 still makes one pass of the loop. Otherwise res becomes true only once
                // a data reply longer than 10 bytes arrives.
                res = shift <= 0;

                // The descriptor values at bytes 21-25 and 27-31, decoded by bcdAddrToInt, give
                // the ring's start and end; their difference divided by 39 is countBlk, the record
                // count that caps shift. readCount, from bytes 38-41, is added to shift to pick
                // the record, wrapping back by countBlk when the sum passes it.
                int startPos = bcdAddrToInt(arcInfo, 21, 5);
                int countBlk = (bcdAddrToInt(arcInfo, 27, 5) - startPos) / intervalSize;

                if (shift > countBlk)
                {
                    shift = countBlk;
                }

                int readCount = bcdAddrToInt(arcInfo, 38, 4);

                while (shift >= 0)
                {
                    if (arcNum == 2) // суточные
                    {
                        if (curDate.Date >= DateTime.Today)
                        {
                            break;
                        }
                        WWErrors.ToConsole(Properties.CommonResource.logReadnigMonth + " " + curDate.ToString(MainVar.cDT),this);
                    } else if (arcNum == 1) // часовые
                    {
                        if (curDate > DateTime.Now)
                        {
                            break;
                        }
                        WWErrors.ToConsole(Properties.CommonResource.logReadHourGr + " " + curDate.ToString(MainVar.cDTime), this);
                    }
                    byte[] addr;
                    // The record offset times 39, shifted left four bits, is added to startPos.
                    // Example: startPos 0x100, readCount 5, shift 3 and countBlk 100 give 8 × 39 =
                    // 312; 312 << 4 = 4992, plus 256 = 5248 = 0x1480.
                    if (readCount + shift > countBlk)
                    {
                        addr = BitConverter.GetBytes(startPos + ((readCount + shift - countBlk)*intervalSize << 4));

                    }
                    else
                    {
                        addr = BitConverter.GetBytes(startPos + ((readCount + shift)*intervalSize << 4));
                    }
                    // testCnt counts failed attempts for this address. A refused request and a
                    // reply of 10 bytes or less both count, and the third failure throws
                    // NoMessageException. A good reply is processed and leaves the retry loop.
                    int testCnt = 0;
                    while (true)
                    {
                        // The request carries the three low bytes of the address highest first (on
                        // a little-endian machine, addr[0] is the lowest byte), then the length
                        // 156. For 0x1480 these are 0x00, 0x14, 0x80.
                        if (mBus.ReadOk(0x68, 0x53, new[] { (byte)0x51, (byte)0x0F, (byte)0xA9, addr[2], addr[1], addr[0], (byte)gParamLen }, true, 1))
                        {
                            Thread.Sleep((int)(ReadTimeout / 20));
                            byte[] arcValues = mBus.ReadData(0x10, 0x7B, null, true, 1);
                            if (arcValues != null && arcValues.Length > 10) // есть интересный ответ
                            {
                                res = true;

                                int eIdx = -1, vIdx = -1, t1Idx = -1, t2Idx = -1;
                                // The column offsets are decoded again from the same descriptor
                                // for every reply; a descriptor that cannot be decoded aborts the
                                // whole read with false.
                                if (!loadConfig(arcInfo, ref eIdx, ref vIdx, ref t1Idx, ref t2Idx))
                                {
                                    WWErrors.ToConsole("Incorrect config!");
                                    return false;
                                }

                                List<string> sqls = new List<string>();
                                
                                // The four records of a reply are scanned from the last one
                                // (offset 25 + 3 × 39 = 142) down to the first (offset 25).
                                int st = 25 + (partSize - 1)*intervalSize;
                                while (st >= 25)
                                {

                                    DateTime curDataDate = DateTime.MinValue;
                                    if (arcNum == 2)
                                    {
                                        // Daily records carry a date decoded by DtG2Date, and
                                        // hourly ones a date and time decoded by DtF2DateTime; any
                                        // other archive number leaves DateTime.MinValue, which the
                                        // range check below rejects.
                                        curDataDate = MBus.DtG2Date(arcValues, st, true);
                                        if (useDump) WWErrors.ToConsole("dt={0}", curDataDate.ToString(MainVar.cDT));
                                    } else if (arcNum == 1)
                                    {
                                        curDataDate = MBus.DtF2DateTime(arcValues, st, true);
                                        if (useDump) WWErrors.ToConsole("dt={0}", curDataDate.ToString(MainVar.cDTime));
                                    }
                                    // Records older than lastData, or dated more than one year
                                    // past the current year, are not stored.
                                    if (curDataDate >= lastData && curDataDate.Year <= DateTime.Today.Year+1)
                                    {
                                        // alterDate tracks the period after the newest accepted
                                        // record, but it moves only while it is still later than
                                        // startDate. It then decides how far curDate and shift
                                        // advance after this request.
                                        if (alterDate <= curDataDate && alterDate > startDate)
                                        {
                                            // сохранить лишь одну альтеренативу
                                            if (arcNum == 2)
                                                alterDate = curDataDate.Date.AddDays(1);
                                            else
                                                alterDate = curDataDate.AddHours(1);
                                        }
                                        // A value is stored only when its column exists and the
                                        // 4-byte BCD decode does not return int.MinValue, which is
                                        // treated as no value. Energy is scaled by koefE and later
                                        // by koef2GCal, and volume by koefV.
                                        bool enr_ok = eIdx > 0 && !(MBus.IntFromBCD(arcValues, st + eIdx, 4, true) == int.MinValue);
                                        double enr = 0;
                                        double vol = 0;
                                        if (enr_ok)                      
                                        {
                                            enr = MBus.IntFromBCD(arcValues, st + eIdx, 4, true)*koefE;
                                        }
                                        bool vol_ok = vIdx > 0 && !(MBus.IntFromBCD(arcValues, st + vIdx, 4, true) == int.MinValue);
                                        if (vol_ok)
                                        {
                                            vol = MBus.IntFromBCD(arcValues, st + vIdx, 4, true)* koefV;
                                        }

                                        // Temperatures are decoded as 4-byte hex without a
                                        // validity check and scaled by koefT; they stay null only
                                        // when the column is absent.
                                        double? t1 = null;
                                        double? t2 = null;
                                        if (t1Idx > 0)
                                        {
                                            t1 = MBus.IntFromHex(arcValues, st + t1Idx, 4) * koefT;
                                        }
                                        if (t2Idx > 0)
                                        {
                                            t2 = MBus.IntFromHex(arcValues, st + t2Idx, 4) * koefT;
                                        }

                                        // Daily energy and volume go both to quality rows (4773,
                                        // 4770) dated by the day and to AddToData (4743, 4740)
                                        // with the full decoded date. The temperatures go only to
                                        // quality rows 4761 and 4762.
                                        if (arcNum == 2) // суточные
                                        {
                                            if (enr_ok)
                                            {
                                                enr = Math.Round(enr * koef2GCal, 6);
                                                sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate.Date, 4773, enr, 0, 0, 1, 0));
                                                sqls.Add(MainVar.MakeExecSQL("AddToData",
                                                    string.Format("{0},'{1}',{2},1,1,8,4743,0,255,1,0", IdFider, curDataDate.ToString(MainVar.cDT),
                                                        enr)));
                                            }
                                            if (vol_ok)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate.Date, 4770, vol, 0, 0, 1, 0));
                                                sqls.Add(MainVar.MakeExecSQL("AddToData",
                                                    string.Format("{0},'{1}',{2},1,1,8,4740,0,255,1,0", IdFider,
                                                        curDataDate.ToString(MainVar.cDT), vol)));
                                            }
                                            if (t1 != null)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate.Date, 4761, t1, 0, 0, 1, 0));
                                            }
                                            if (t2 != null)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate.Date, 4762, t2, 0, 0, 1, 0));
                                            }
                                        } else if (arcNum == 1)// часовые
                                        {
                                            // Hourly temperatures are added under 4731 and 4732
                                            // even when their column is absent and the value is
                                            // null.
                                            if (enr_ok)
                                            {
                                                enr = Math.Round(enr*koef2GCal, 6);
                                                sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate, 4743, enr, 1, 1, 0, 1));
                                            }
                                            if (vol_ok)
                                            {
                                                sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate, 4740, vol, 1, 1, 0, 1));
                                            }
                                            sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate, 4731, t1, 1, 0, 1, 0));
                                            sqls.Add(MainVar.GetQualityGrSQL(idFider, curDataDate, 4732, t2, 1, 0, 1, 0));
                                        }


                                    }
                                    st -= intervalSize;
                                }

                                // The success flag matching the archive is set only when this
                                // reply produced at least one SQL string.
                                if (sqls.Count > 0)
                                {
                                    queryResult = sqls.ToArray();
                                    ExecSqls();

                                    if (arcNum == 0x02)
                                    {
                                        GetAuOK = true;
                                    }
                                    else
                                    {
                                        GetGrPOK = true;
                                    }
                                }
                                // если получили данные, то просто обновили итератор
                                // если не получили, то пробуем получить повтори
                                break;
                            }
                            testCnt++;
                            if (testCnt < 3) continue;
                            throw new NoMessageException();
                        }
                        testCnt++;
                        if (testCnt >= 3)
                            throw new NoMessageException();
                    }
                    // не обновлять если не прочитали дату
                    if (arcNum == 0x02)
                    {
                        // curDate moves to alterDate and shift drops by the same number of
                        // periods. When alterDate did not move (db = 0), shift drops by the four
                        // records of one request, so the loop still ends. Example: curDate day 1
                        // with records through day 4 moves alterDate to day 5, so db = 4 and shift
                        // falls by 4.
                        int db = (int) (alterDate - curDate).TotalDays;
                        curDate = curDate.AddDays(db);
                        if (db == 0)
                            shift -= partSize;
                        else
                            shift -= db;
                    } else
                    {
                        // Same step for hourly data, counted in whole hours between alterDate and
                        // curDate.
                        int hb = (int) (alterDate - curDate).TotalHours;
                        curDate = curDate.AddHours(hb);
                        if (hb == 0)
                            shift -= partSize;
                        else
                            shift -= hb;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds a hex number from the low nibble of each of len bytes; five bytes give at most
        /// 0xFFFFF. Example: 0x31 0x32 0x30 0x30 0x30 give "12000", parsed as 0x12000 = 73728.
        /// Fewer than len bytes after start throw.
        /// </summary>
        private int bcdAddrToInt(byte[] buf, int start, int len = 5)
        {
            string sNum = string.Empty;
            for (int i = 0; i < len; i++)
            {
                sNum += buf[start + i].ToString("X2").Substring(1, 1);
            }
            return int.Parse(sNum, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Decodes the five-digit address at start, adds offset, shifts the sum left four bits and
        /// returns the bytes of the result. For example, 0x120 plus 3 gives 0x123, then 0x1230.
        /// </summary>
        private byte[] AddrAdd(byte[] buf, int start, int offset)
        {
            return BitConverter.GetBytes((bcdAddrToInt(buf, start) + offset) << 4);
        }

        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logReadCurrentData, this);
            try
            {
                List<string> sqls = new List<string>();
                if (useWZU)
                {
                    // Text mode stores fields of the L0 reply cached by HandShake, all stamped
                    // with the time of this call. Energy (6.8) is converted with koef2GCal to
                    // 4713. Fields 6.26, 6.29, 6.28, 6.30, 6.31, 6.4 and 6.27 go to 4710, 4701,
                    // 4702, 4703, 4208, 4230 and 4022 as read.
                    if (string.IsNullOrEmpty(CurrData))
                    {
                        throw new Exception(Properties.CommonResource.logErrorReadCurrData);
                    }
                    double readIt;
                    DateTime nowTime = DateTime.Now;
                    if (getDoubleByObis(CurrData, "6.8", out readIt) != null) // мвтч
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + Math.Round(readIt * koef2GCal,6) + ",1,1," +
                                                          4713 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.26", out readIt) != null) // м3
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4710 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.29", out readIt) != null)// какой-то лог
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4701 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.28", out readIt) != null)// какой-то лог
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4702 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.30", out readIt) != null)// какой-то лог
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4703 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.31", out readIt) != null)
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4208 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.4", out readIt) != null)
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4230 + ",7,0,255,100,0"));
                    }
                    if (getDoubleByObis(CurrData, "6.27", out readIt) != null)
                    {
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + readIt + ",1,1," +
                                                          4022 + ",7,0,255,100,0"));
                    }
                }
                else
                {
                    // M-Bus mode reuses the cached reply when there is one, so these values are
                    // those read at the first successful handshake of this instance.
                    if (!ReadCurrentVal())
                    {
                        throw new Exception(Properties.CommonResource.logErrorReadCurrData);
                    }
                    DateTime nowTime = DateTime.Now;
                    foreach (ParamDescr pr in CurentParams)
                    {
                        // Records with id 0 (not stored) or -1 (serial), or without a value, are skipped.
                        if (pr.idParamInDB <= 0 || pr.value == null) continue;
                        sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nowTime.ToString(MainVar.cDTime) + "'," + (pr.value?.ToString()) + ",1,1," + pr.idParamInDB + ",7,0,255,100,0"));
                    }
                }
                // queryResult is replaced and ExecSqls called even when no value was found.
                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                string message = Capt + ": " + Properties.CommonResource.logErrorReadCurrData;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        public override void LoadEnergyParam()
        {
            // у данного счетчика нет такого параметра.
            return;
        }

        public override void LoadLogEventData()
        {

        }

        /// <summary>
        /// The serial link is set to 8 data bits, even parity and 1 stop bit, with RTS on and no
        /// flow control.
        /// </summary>
        public override void SetConnectParameters()
        {
            // установка параметров по порту DIN
            if (comPort is SerialPort2)
            {
                ((SerialPort2)comPort).sp.DataBits = 8;
                ((SerialPort2)comPort).sp.Parity = Parity.Even;
                ((SerialPort2)comPort).sp.StopBits = StopBits.One;
                ((SerialPort2)comPort).sp.RtsEnable = true;
                ((SerialPort2)comPort).sp.Handshake = Handshake.None;
            }
        }
        /// <summary>
        /// Sums len bytes from start into a byte, so the sum wraps modulo 256: 0xF0 + 0x20 gives
        /// 0x10. A null buffer gives 0.
        /// </summary>
        private byte getCrc(byte[] buf, int start, int len)
        {
            if (buf == null) return 0;
            byte crc = 0;
            for (int i = start; i < start + len; i++)
            {
                crc += buf[i];
            }
            return crc;
        }

        private bool checkCRC(byte[] a)
        {
            // The frame is STX, then text, then ETX, then a one-byte sum. The sum covers bytes 1
            // through Length-2, so it excludes the STX and the sum byte itself.
            return (a.Length > 3 && a[0] == 0x02 && a[a.Length - 2] == 0x03 && a[a.Length - 1] == getCrc(a, 1, a.Length - 2));
        }

        /// <summary>
        /// Returns the text between "code(" and the next ")" at the first place the code plus "("
        /// occurs anywhere in data. Example: "9.20(12345678)" with code "9.20" gives "12345678". No
        /// match, no closing parenthesis, or empty parentheses give "".
        /// </summary>
        string getByObis(string data, string obis)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(obis))
            {
                return "";
            }
            int i;
            if ((i = data.IndexOf(obis+"(")) >= 0)
            {
                int i2 = i + obis.Length + 1;
                int i3 = data.IndexOf(')',i2);
                if (i3 > i2)
                {
                    return data.Substring(i2, i3 - i2);
                }
            }

            return "";
        }
        /// <summary>
        /// Returns the lower-cased unit after the last '*' (empty when there is none) and puts the
        /// number in d. For example, "123.456*MWh" gives d = 123.456 and "mwh". A '*' at position 0
        /// is not taken as a separator. A missing or unparsable field returns null with d = 0,
        /// which is the test callers use.
        /// </summary>
        string getDoubleByObis(string data, string obis, out double d)
        {
            try
            {
                string s = getByObis(data, obis);
                string code = "";
                int i;
                if ((i = s.LastIndexOf('*')) > 0)
                {
                    code = s.Substring(i + 1).ToLower();
                    s = s.Substring(0, i);
                }
                // The meter writes '.' as its decimal point, so it is swapped for the current
                // culture's separator before double.TryParse, which parses with the current
                // culture.
                if (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".")
                {
                    s = s.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                if (double.TryParse(s, out d))
                {
                    return code;
                }
            }
            catch
            {

            }
            d = 0;
            return null;
        }

        /// <summary>
        /// Sends the command plus CRLF and collects bytes up to ETX (0x03) and then one more byte,
        /// the checksum. It returns the text between STX and ETX, or "" when nothing arrived or the
        /// checksum fails.
        /// </summary>
        string readStringWZU(string cmd)
        {
            List<byte> lstBytes = new List<byte>();
            byte[] cmdBytes = Encoding.UTF8.GetBytes(cmd + "\r\n");
            byte[] buf = new byte[1];
            comPort.Write(WriteTimeout, 0, cmdBytes);
            if (useDump) WWErrors.ToConsole("S-> " + cmd);
            try
            {

                // The first byte may take the full ReadTimeout, and each later byte gets
                // ReadTimeout/5. Any exception from the reads ends reading and keeps the bytes
                // collected so far, which the checksum test then rejects if incomplete.
                comPort.Read(ReadTimeout, buf, 1, false);
                lstBytes.Add(buf[0]);
                do
                {
                    comPort.Read(ReadTimeout/5, buf, 1, false);
                    lstBytes.Add(buf[0]);
                } while (buf[0] != 0x03);
                // код суммы
                comPort.Read(ReadTimeout/5, buf, 1, false);
                lstBytes.Add(buf[0]);
            }
            catch
            {

            }
            if (useDump) WWErrors.ToConsole("R<- " + BitConverter.ToString(lstBytes.ToArray()));
            byte[] res = lstBytes.ToArray();
            if (res.Length == 0)
            {
                WWErrors.ToConsole(
                    Properties.CommonResource.cNoDataCommand + cmd.TrimEnd('\r', '\n') + ")");
                return "";
            }
            if (checkCRC(res))
            {
                // Takes Length-3 characters from index 1, dropping STX, ETX and the checksum, then
                // trims trailing CR, LF and '!'. For example, 02 'A' 'B' 0D 0A 03 sum gives "AB".
                var s = Encoding.ASCII.GetString(res, 1, res.Length-3).TrimEnd('\r', '\n', '!');
                if (useDump) WWErrors.ToConsole("R<- " + s);
                return s;
            }
            WWErrors.ToConsole(Properties.CommonResource.cCrcError);

            return "";
        }
    }
}
