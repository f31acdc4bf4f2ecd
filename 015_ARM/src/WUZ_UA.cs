/*
 * Talks to a meter over M-Bus through the MBus helper and reads everything from one data frame.
 * HandShake may first send a one-time write to a configured MASTER_ID address. It then selects the
 * meter at address 0xFD by its BCD serial and, once that is acknowledged with 0xE5, reads the
 * frame. ReadCurrentVal caches the frame in curBuf and splits its records into CurentParams, which
 * GetTime and LoadEnergyParam then read without further exchange. Archive, profile and event loads
 * do nothing, and setting the clock only logs a notice.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace ARM
{
    public class WUZ_UA : MeterDevice
    {
        #region Variables

        /// <summary>
        /// MBus helper that builds and sends the frames; its Slave field is the current primary
        /// address and is changed during HandShake.
        /// </summary>
        MBus mBus;
        /// <summary>
        /// Meter serial parsed from the Serial column, 0 when it is not a number; it is sent in BCD
        /// form to select the meter.
        /// </summary>
        int iCall;
        /// <summary>
        /// Records decoded from the cached frame, in frame order; the list is rebuilt only while
        /// curBuf is null.
        /// </summary>
        readonly List<ParamDescr> CurentParams = new List<ParamDescr>();
        /// <summary>
        /// Cached reply frame; once set, every later read in this object reuses it instead of
        /// asking the meter again.
        /// </summary>
        byte[] curBuf = null;
        /// <summary>
        /// True until the first HandShake, so the MASTER_ID write is sent at most once per object.
        /// </summary>
        bool isFirst = true;
        #endregion
        #region Constructors & Destructor.
        public WUZ_UA(IDataReader myRead, Connect con) : base(myRead, con)
        {
            mBus = new MBus(this);
            // CallNum sets the primary address: an empty value gives 254, and an unparsable one
            // leaves 0 because TryParse writes 0 on failure.
            if (!string.IsNullOrEmpty(myRead["CallNum"].ToString()))
            {
                byte.TryParse(myRead["CallNum"].ToString(), out mBus.Slave);
            }
            else
            {
                mBus.Slave = 254;
            }
            // For network ports the reopen count is set to 0 before any exchange.
            if (comPort is NetworkPort)
                (comPort as NetworkPort).SetReopenCount(0);
            int.TryParse(myRead["Serial"].ToString(), out iCall);
        }

        #endregion
        #region Work functions

        /// <summary>
        /// Decodes little-endian packed BCD: the bytes become hex digits from last to first and
        /// that text is parsed as decimal, e.g. {0x78,0x56,0x34,0x12} gives "12345678" and
        /// 12345678; a nibble above 9 makes int.Parse throw.
        /// </summary>
        static int IntFromBCD(byte[] buf, int start, int len)
        {
            string str = "";
            for (int i = len - 1; i >= 0; i--)
                str += buf[start + i].ToString("X2");
            return int.Parse(str);
        }
        /// <summary>
        /// Sets handshake true only when the selection is acknowledged and a frame with a valid
        /// checksum is read; a missing call number, or no acknowledgement on the last try, throws.
        /// </summary>
        public override void HandShake(int repeat)
        {
            handshake = false;
            int reps = repeat;
            ClearInputData();
            if (string.IsNullOrEmpty(nCall))
            {
                WWErrors.ToConsole(Properties.CommonResource.logCallNumNotEnter, this);
                throw new Exception(Properties.CommonResource.logErrorMeterConnect);
            }

            byte[] result = null;

            List<byte> data = new List<byte>();

            byte cell4ID;
            // Only on the first call, and only when MASTER_ID parses as a byte, a long frame with
            // this fixed payload goes to that address; an 0xE5 reply is followed by a 3 s pause
            // before selection starts.
            if (isFirst && MeterParam.ContainsKey("MASTER_ID") && MeterParam["MASTER_ID"].ToString() != "" && byte.TryParse(MeterParam["MASTER_ID"].ToString(), out cell4ID))
            {
                mBus.Slave = cell4ID;
                data.AddRange(new byte[] { 0x51, 0x01, 0x7C, 0x08, (byte)'R', (byte)'W', (byte)'P', (byte)' ', (byte)'S', (byte)'U', (byte)'B', (byte)'M', 0x01 });
                result = mBus.ReadData(0x68, 0x53, data.ToArray());
                if (result != null && result[0] == 0xE5)
                    Thread.Sleep(3000);
            }
            isFirst = false;
            // 0xFD is the M-Bus address used for secondary-address selection, so the next frames
            // reach whichever meter matches the serial.
            mBus.Slave = 0xFD;
            for (; reps > 0; reps--)
            {
                data.Clear();
                data.AddRange(new byte[] { 0x52 });
                // The selection payload is CI byte 0x52, then the serial as 4 BCD bytes with the
                // low byte first (12345678 gives 78 56 34 12), then four 0xFF wildcard bytes.
                data.AddRange(IntToBCD(iCall, 4));
                data.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });
                result = mBus.ReadData(0x68, 0x73, data.ToArray());
                // A missed acknowledgement only throws on the final attempt, while earlier misses
                // just loop; with repeat 0 or less the loop never runs and the frame read is tried
                // straight away.
                if (reps <= 1)
                {
                    if (result == null || result[0] != 0xE5)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logMeterNotAnswer, this);
                        throw new Exception(Properties.CommonResource.logErrorMeterConnect);
                    }
                }
                if (result != null && result[0] == 0xE5)
                    break;
            }
            // The same frame supplies the serial and the bytes at offsets 13 and 14 shown as
            // version text; a failed read leaves handshake false without throwing.
            if (ReadCurrentVal())
            {
                MeterSerial = (ulong)getSerial();
                string v = curBuf[13].ToString("X2") + (curBuf[14] == 0x04 ? " Revers" : "Direct");
                WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString() + " " + Properties.CommonResource.cMeterVersion + v, this);
                handshake = true;
            }
        }        
        /// <summary>
        /// Left-pads the decimal text to 2*countBCD digits and parses each digit pair as hex,
        /// filling the array from its last slot backwards, so 1234 with countBCD 4 becomes
        /// "00001234" and then {0x34,0x12,0x00,0x00}.
        /// </summary>
        private byte[] IntToBCD(int value, int countBCD)
        {
            string str = value.ToString();
            int i = str.Length;
            while (i < countBCD * 2)
            {
                str = '0' + str;
                i++;
            }
            i = 0;
            int j = countBCD - 1;
            byte[] arr = new byte[countBCD];
            while (i < str.Length)
            {
                string buf = str.Substring(i, 2);
                arr[j] = byte.Parse(buf, System.Globalization.NumberStyles.HexNumber);
                j--;
                i += 2;
            }
            return arr;
        }
        /// <summary>
        /// Value encodings GetValue can decode; ParamDescr.type only ever yields none, dt, int4,
        /// bcd6 or bcd8.
        /// </summary>
        enum DataType
        {
            none,
            int2,
            int4,
            dt,
            bcd6,
            bcd8,
            float4,
            word2,
            word3
        }
        /// <summary>
        /// One record of the frame: tp is its leading type byte, unit is the byte that picks the
        /// scale, and value is decoded in the constructor.
        /// </summary>
        class ParamDescr
        {
            public byte tp;
            public byte unit;
            public object value;
            public int idParamInDB;

            /// <summary>
            /// Total bytes the record takes, including tp and unit: 4 data bytes for types 4 and
            /// 12, 3 for type 11, plus one skipped byte for 140 and 204; unknown types are taken as
            /// 6 so parsing still advances.
            /// </summary>
            public int Length
            {
                get
                {
                    switch (tp)
                    {
                        case 4: return 6;
                        case 12: return 6;
                        case 140: return 7;
                        case 204: return 7;
                        case 11: return 5;
                        default: return 6;
                    }
                }
            }
            /// <summary>
            /// Types 140 and 204, which both have the high bit set, carry one extra byte after tp
            /// that is skipped; unit must be read before GetValue because both type and koef depend
            /// on it.
            /// </summary>
            public ParamDescr(byte[] buf, int start, int idParam = 0)
            {
                tp = buf[start++];
                if (tp == 204 || tp == 140)
                    start++;
                unit = buf[start++];
                value = GetValue(type, buf, start, koef);
                idParamInDB = idParam;
            }
            /// <summary>
            /// Type 4 is read as a date-time only when unit is 0x6D, and otherwise as a 4-byte
            /// unsigned integer.
            /// </summary>
            public DataType type
            {
                get
                {
                    switch (tp)
                    {
                        case 12: return DataType.bcd8;
                        case 140: return DataType.bcd8;
                        case 204: return DataType.bcd8;
                        case 11: return DataType.bcd6;
                        case 4: return unit == 0x6D ? DataType.dt : DataType.int4;
                        default: return DataType.none;
                    }
                }
            }
            /// <summary>
            /// Scale factor chosen by the unit byte, 1 for any unit not listed; e.g. unit 20 gives
            /// 0.01 and unit 4 gives 10.
            /// </summary>
            public double koef
            {
                get
                {
                    switch (unit)
                    {
                        case 04: return 10;
                        case 20: return 10e-3;
                        case 43: return 1e0;
                        case 60: return 1e-2;
                        case 91: return 1e-0;
                        case 95: return 1e-0;
                        case 99: return 1e-0;
                        case 120: return 1e-0;
                        case 34: return 1e-0;
                        case 109: return 1e-0;
                        default: return 1;
                    }
                }
            }
        }
        /// <summary>
        /// Decodes one value at start; the changes to start here stay local, because the caller
        /// steps through the frame by ParamDescr.Length.
        /// </summary>
        private static object GetValue(DataType type, byte[] data, int start, double koef)
        {
            object val = null;
            switch (type)
            {
                case DataType.dt:
                    byte b1 = data[start], b2 = data[start + 1];
                    int s, m, h, d, y;
                    // The constructor call below takes d as month, h as day, m as hour and s as
                    // minute, so the fields are minute (byte 0, 6 bits), hour (byte 1), day (byte
                    // 2) and month (byte 3), and seconds are always 0.
                    s = data[start] & 0b11_1111; m = data[start + 1] & 0b01_1111; h = data[start + 2] & 0b1_1111; d = data[start + 3] & 0b1111;
                    y = (data[start + 1] & 0b0101_0000) >> 5;
                    // A zero century part is treated as 1, so years start at 2000.
                    if (y == 0) y = 1;
                    // The year within the century joins the high nibble of byte 3 shifted right by
                    // one with the top three bits of byte 2; e.g. byte 3 = 0x15 and byte 2 = 0x8F
                    // give 8|4 = 12, year 2012, month 5, day 15.
                    val = new DateTime(1900 + 100 * y + ((data[start + 3] & 0b1111_0000) >> 1 | data[start + 2] >> 5), d, h, m, s, 0);
                    start += 4;
                    break;
                case DataType.bcd6:
                    val = IntFromBCD(data, start, 3);
                    start += 3;
                    break;
                case DataType.bcd8:
                    val = IntFromBCD(data, start, 4);
                    start += 4;
                    break;
                case DataType.int2:
                    val = BitConverter.ToUInt16(data, start);
                    start += 2;
                    break;
                case DataType.int4:
                    val = BitConverter.ToUInt32(data, start);
                    start += 4;
                    break;
                case DataType.word2:
                    val = BitConverter.ToInt16(data, start);
                    start += 2;
                    break;
                case DataType.word3:
                    val = BitConverter.ToInt32(new byte[] { data[start], data[start + 1], data[start + 2], 0 }, 0);
                    start += 3;
                    break;
                case DataType.float4:
                    val = BitConverter.ToSingle(data, start);
                    start += 4;
                    break;
            }
            // Dates are never scaled; integers and floats become doubles when koef is not 1, e.g.
            // uint 1234 with unit 20 gives 12.34, while with koef 1 the value keeps its integer
            // type.
            if (type != DataType.dt && koef != 1)
            {
                if (val is int)
                    val = (int)val * koef;
                else if (val is uint)
                    val = (uint)val * koef;
                else if (val is short)
                    val = (short)val * koef;
                else if (val is ushort)
                    val = (ushort)val * koef;
                else if (val is float)
                    val = (float)val * koef;
                else if (val != null)
                    val = double.Parse(val.ToString()) * koef;
            }
            return val;
        }
        /// <summary>
        /// Returns true when a frame is cached. If none is cached, up to three short-frame requests
        /// are made until a reply passes CheckCRC, and a reply with a bad checksum is thrown away.
        /// </summary>
        bool ReadCurrentVal()
        {
            if (curBuf == null)
            {
                CurentParams.Clear();
                int reps = 3;
                while (curBuf == null && reps-- > 0)
                {
                    curBuf = mBus.ReadData(0x10, 0x7B, null);
                    bool b = mBus.CheckCRC(curBuf);
                    if (curBuf != null && b == false)
                    {
                        if (useDump)
                            WWErrors.ToConsole(Properties.CommonResource.cCrcError);
                        curBuf = null;
                    }
                }
                if (curBuf != null)
                {
                    // Records begin after the 19 bytes of frame start and fixed header, and the
                    // last two bytes are left out. Ids go by position: records 1 to 7 and 9 get
                    // database ids, while record 8 and those from 10 on keep 0 and are never
                    // stored.
                    int start = 19, i = 0;
                    while (start < curBuf.Length - 2)
                    {
                        i++;
                        int idParam = 0;
                        switch (i)
                        {
                            case 1:
                                idParam = 4231;
                                break;
                            case 2:
                                idParam = 4710;
                                break;
                            case 3:
                                idParam = 4230;
                                break;
                            case 4:
                                idParam = 4113;
                                break;
                            case 5:
                                idParam = 4701;
                                break;
                            case 6:
                                idParam = 4702;
                                break;
                            case 7:
                                idParam = 4703;
                                break;
                            case 9:
                                idParam = 4208;
                                break;
                        }
                        ParamDescr prm = new ParamDescr(curBuf, start, idParam);
                        // Parsing advances by the type-dependent Length, so a wrong length for one
                        // type shifts every later record.
                        start += prm.Length;
                        ConvertUnit(prm);
                        CurentParams.Add(prm);
                    }
                }
            }
            return curBuf != null;
        }
        /// <summary>
        /// Rescales by database id after decoding: id 4231 is divided by 1,000,000 and id 4230 by
        /// 1000. The casts need the value to be a double and an int respectively, which depends on
        /// the unit's koef.
        /// </summary>
        private void ConvertUnit(ParamDescr param)
        {
            if (param.idParamInDB == 4231)
                param.value = (double)param.value / 1000000;//имп. из Дж
            else if (param.idParamInDB == 4230)
                param.value = (int)param.value / 1000.0;//кВт из Вт
        }
        /// <summary>
        /// Serial as 8 BCD digits at offset 7, low byte first; -1 when no frame longer than 19
        /// bytes is cached.
        /// </summary>
        int getSerial()
        {
            if (curBuf != null && curBuf.Length > 19)
                return IntFromBCD(curBuf, 7, 4);
            return -1;
        }
        /// <summary>
        /// Returns the first record decoded as a date-time from the cached frame; a missing frame
        /// or record becomes a wrapped exception.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                if (ReadCurrentVal())
                {
                    var dtPrm = CurentParams.Find(x => x.type == DataType.dt);
                    if (dtPrm != null && dtPrm.value is DateTime)
                        return (DateTime)dtPrm.value;
                }
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }
        /// <summary>
        /// No time is sent to the meter; the call only logs that it is not supported.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            WWErrors.ToConsole(Properties.CommonResource.cNotSupported);
        }
        public override void LoadArchiveData()
        {
        }
        public override void LoadProfileData()
        {
        }
        /// <summary>
        /// Each record with a nonzero database id becomes one AddToData call for this feeder, all
        /// with the same local timestamp, and the batch runs through ExecSqls.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
            try
            {

                if (!ReadCurrentVal())
                    throw new Exception(Properties.CommonResource.logErrorReadCurrData);
                DateTime tmNow = DateTime.Now;
                List<string> sqlList = new List<string>();
                foreach (ParamDescr dr in CurentParams)
                    if (dr.idParamInDB != 0)
                        sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + tmNow.ToString(MainVar.cDTime) + "'," + dr.value + ",1,1," + dr.idParamInDB.ToString() + ",7,0,255,100,0"));
                queryResult = sqlList.ToArray();
                ExecSqls();
            }
            catch (Exception e)
            {
                string strMess = Capt + ": " + Properties.CommonResource.logErrorReadCurrData;
                throw WWErrors.CatchException(e, true, true, strMess);
            }
        }
        public override void LoadLogEventData()
        {
        }
        public override void SetConnectParameters()
        {
            // Serial framing is 8 data bits, even parity, 1 stop bit, with RTS on and no
            // flow control.
            if (comPort is SerialPort2)
            {
                (comPort as SerialPort2).sp.DataBits = 8;
                (comPort as SerialPort2).sp.Parity = Parity.Even;
                (comPort as SerialPort2).sp.StopBits = StopBits.One;
                (comPort as SerialPort2).sp.RtsEnable = true;
                (comPort as SerialPort2).sp.Handshake = Handshake.None;
            }
        }
        #endregion Work functions        
    }
}
