/*
 * Talks to a meter through the MBus helper and also with raw bytes on comPort. HandShake probes
 * for echo with a single 0x00 byte, sends a sum-checked frame to the slave address and, on a 0xFF
 * reply, reads the current-value frame. ReadCurrentVal selects that frame with an acknowledged
 * write, then caches it in curBuf and splits it into CurentParams, which GetTime, getSerial and
 * LoadCurrent reuse. LoadProfileData walks hourly records from the last stored time up to now. It
 * asks for each hour by a seconds-since-2000 timestamp and shifts that timestamp when the record
 * times returned differ from the request.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ARM
{
    public class X12_V : MeterDevice
    {
        #region Variables

        /// <summary>
        /// Slave is the address placed first in the handshake frame; CallNum sets it, an empty
        /// value gives 7 and an unparsable one gives 0.
        /// </summary>
        MBus mBus;
        readonly List<ParamDescr> CurentParams = new List<ParamDescr>();
        /// <summary>
        /// Cached reply frame; while it is set, ReadCurrentVal returns it without asking the meter
        /// again.
        /// </summary>
        byte[] curBuf = null;
        bool isFirst = true;
        #endregion
        #region Constructors & Destructor.
        public X12_V(IDataReader myRead, Connect con) : base(myRead, con)
        {
            mBus = new MBus(this);
            if (!string.IsNullOrEmpty(myRead["CallNum"].ToString()))
            {
                byte.TryParse(myRead["CallNum"].ToString(), out mBus.Slave);
            }
            else
            {
                mBus.Slave = 7;
            }
        }

        #endregion
        #region Work functions

        /// <summary>
        /// Little-endian packed BCD to int: the bytes are read from last to first as hex digits and
        /// parsed as decimal, so {0x21,0x43} gives 4321.
        /// </summary>
        static int IntFromBCD(byte[] buf, int start, int len)
        {
            string str = "";
            for (int i = len - 1; i >= 0; i--)
                str += buf[start + i].ToString("X2");
            return int.Parse(str);
        }
        /// <summary>
        /// Pads the decimal text to 2*countBCD digits and stores each digit pair as one byte, low
        /// pair first, e.g. 56 with countBCD 2 gives {0x56,0x00}.
        /// </summary>
        static byte[] IntToBCD(int value, int countBCD)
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
        /// Each pass clears handshake and input, writes 0x00 and waits up to 1000 for one byte. A
        /// 0x80 reply counts as a failed pass and retries, any other byte turns echo handling on,
        /// and no reply turns it off.
        /// </summary>
        public override void HandShake(int repeat)
        {
            while (repeat > 0)
            {
                handshake = false;
                this.comPort.UseEcho = false;
                ClearInputData();
                byte[] hd = { 0x00 };
                this.comPort.Write(WriteTimeout, DelayHD, hd);
                byte[] ans = new byte[1];
                try
                {
                    this.comPort.Read(1000, ans, ans.Length, true);
                    if (ans[0] != 0x80)
                        this.comPort.UseEcho = true;
                    else
                    {
                        repeat--;
                        continue;
                    }
                }
                catch
                {
                    this.comPort.UseEcho = false;
                }
                isFirst = false;
                // The frame ends with a 16-bit sum of its first seven bytes, low byte first; for
                // Slave 7 the bytes add up to 352 = 0x0160, giving 0x60 then 0x01.
                hd = new byte[] { mBus.Slave, 0x04, 0x5A, 0x01, 0x0A, 0x00, 0xF0, 0xFF, 0xFF };
                ushort crc = 0;
                for (int i = 0; i < 7; i++) crc += hd[i];
                hd[7] = (byte)(crc & 0xFF);
                hd[8] = (byte)(crc >> 8);
                this.comPort.Write(WriteTimeout, DelayHD, hd);
                ans = new byte[1];
                try
                {
                    this.comPort.Read(ReadTimeout, ans, ans.Length, true);
                }
                catch
                {
                }
                // Success needs a 0xFF reply and a frame read, after which the serial and frame
                // bytes 13 and 14 are logged and the method returns; anything else uses up one
                // repeat.
                if (ans[0] == 0xFF && ReadCurrentVal())
                {
                    MeterSerial = (ulong)getSerial();
                    string v = curBuf[13].ToString("X2") + (curBuf[14] == 0x04 ? " Revers" : "Direct");
                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString() + " " + Properties.CommonResource.cMeterVersion + v, this);
                    handshake = true;
                    return;
                }
                else
                    repeat--;
            }
        }
        /// <summary>
        /// Integer widths that ParamDescr.type yields: 1, 4 or 8 bytes.
        /// </summary>
        enum DataType
        {
            none,
            int1,
            int4,
            int8
        }
        /// <summary>
        /// One record of the frame: tp picks the data width, code identifies the quantity, and
        /// length is the total number of bytes the record takes.
        /// </summary>
        class ParamDescr
        {
            public byte tp;
            public ushort code;
            public object value;
            public int idParamInDB;
            public int length;
            int DataLength
            {
                get
                {
                    switch (tp)
                    {
                        case 01: return 1;
                        case 03:
                        case 04:
                            return 4;
                        case 07:
                            return 8;
                        default: return 0;
                    }
                }
            }
            public ParamDescr(byte[] buf, int start)
            {
                tp = buf[start++];
                // Length is two bytes for tp and code plus the data width, e.g. 6 for tp 4. A 0xFF
                // before the code adds one byte and makes code 0xFF00 plus the next byte, so 0xFF
                // 0x18 gives 0xFF18.
                length = 2 + DataLength;
                if (buf[start] == 0xFF)
                {
                    start++;
                    length += 1;
                    code = (ushort)(0xFF00 + buf[start++]);
                }
                else
                    code = buf[start++];

                value = GetValue(type, buf, start, koef);
                // Only codes 16 and 24 get database ids; other records keep 0 and LoadCurrent
                // skips them.
                switch (code)
                {
                    case 16: idParamInDB = 2035; break; //’2035’ ПЕРЕТОКИ Текущие перетоки по модулям энергии
                    case 24: idParamInDB = 2001; break; //’2001’ ЭПЗ.  Значения осреднения энергии за 30 минут
                }
            }

            public DataType type
            {
                get
                {
                    switch (tp)
                    {
                        case 01: return DataType.int1;
                        case 03:
                        case 04:
                            return DataType.int4;
                        case 07:
                            return DataType.int8;
                        default: return DataType.none;
                    }
                }
            }

            /// <summary>
            /// Codes 16 and 0xFF18 are scaled by 1e-6, e.g. a raw 2500000 becomes 2.5.
            /// </summary>
            public double koef
            {
                get
                {
                    switch (code)
                    {
                        case 16: return 1e-6;
                        case 0xFF18: return 1e-6;
                        default: return 1;
                    }
                }
            }
        }
        /// <summary>
        /// Reads a little-endian integer at start and turns it into a double when koef is neither 1
        /// nor 0; with koef 1 an unknown type returns null.
        /// </summary>
        private static object GetValue(DataType type, byte[] data, int start, double koef)
        {
            object val = null;
            switch (type)
            {
                case DataType.int1:
                    val = data[start];
                    start += 1;
                    break;
                case DataType.int4:
                    val = BitConverter.ToInt32(data, start);
                    start += 4;
                    break;
                case DataType.int8:
                    val = BitConverter.ToInt64(data, start);
                    start += 8;
                    break;
            }
            if (koef != 1 && koef != 0)
                val = double.Parse(val.ToString()) * koef;
            return val;
        }
        private static void ConvertUnit(ParamDescr param)
        {
        }
        /// <summary>
        /// Each of up to three tries first sends the write 0x51 0x01 0xFF 0x52 0x00 and needs an
        /// 0xE5 reply, then requests the frame. A missing acknowledgement or a bad checksum uses up
        /// that try.
        /// </summary>
        bool ReadCurrentVal()
        {
            if (curBuf == null)
            {
                CurentParams.Clear();
                int reps = 3;
                while (curBuf == null && reps-- > 0)
                {
                    var data = mBus.ReadData(0x68, 0x53, new byte[] { 0x51, 0x01, 0xFF, 0x52, 0x00 }, false);
                    if (data == null || data[0] != 0xE5)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cCrcError);
                        continue;
                    }
                    curBuf = mBus.ReadData(0x10, 0x4B, null, false);
                    ClearInputData();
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
                    // Records begin at byte 41 and are read until a 0x0F or 0x1F byte or the last
                    // two bytes, with each record advancing start by its own length.
                    int start = 41;
                    while (start < curBuf.Length - 2)
                    {
                        if (curBuf[start] == 0x1F || curBuf[start] == 0x0F)
                            break;
                        ParamDescr prm = new ParamDescr(curBuf, start);
                        start += prm.length;
                        ConvertUnit(prm);
                        CurentParams.Add(prm);
                    }
                }
            }
            return curBuf != null;
        }
        /// <summary>
        /// Serial as 8 BCD digits at offset 7; -1 when no frame longer than 19 bytes is cached.
        /// </summary>
        int getSerial()
        {
            if (curBuf != null && curBuf.Length > 19)
                return IntFromBCD(curBuf, 7, 4);
            return -1;
        }
        /// <summary>
        /// The meter time is the little-endian seconds count at byte 22 of the cached frame,
        /// counted from 2000-01-01, so 86400 gives 2000-01-02 00:00.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                if (ReadCurrentVal())
                {
                    DateTime tm = new DateTime(2000, 1, 1);
                    tm = tm.AddSeconds(BitConverter.ToUInt32(curBuf, 22));
                    return tm;
                }
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }
        public override void SetTime(DateTime newTime)
        {
            WWErrors.ToConsole(Properties.CommonResource.cNotSupported);
        }
        /// <summary>
        /// Stores each record with a positive database id as one AddToData call, all with the same
        /// local timestamp.
        /// </summary>
        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logReadCurrentData, this);
            try
            {
                List<string> sqlList = new List<string>();
                if (!ReadCurrentVal())
                    throw new Exception(Properties.CommonResource.logErrorReadCurrData);
                DateTime tmNow = DateTime.Now;
                foreach (ParamDescr dr in CurentParams)
                    if (dr.idParamInDB > 0)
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
        public override void LoadArchiveData()
        {
        }
        /// <summary>
        /// Same seconds-since-2000 encoding as GetTime, read at any offset.
        /// </summary>
        private DateTime bufToDate(byte[] buf, int start)
        {
            return new DateTime(2000, 1, 1).AddSeconds(BitConverter.ToUInt32(buf, start));
        }
        public override void LoadProfileData()
        {
            try
            {
                var dateLast = GetLastDataQualityGrParam(idDevice, PortID);
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataFromDate + dateLast.ToString(), this);
                DateTime dnow = DateTime.Now;
                // When the last stored time is today, the start moves back to midnight so today's
                // hours are read again.
                if (dateLast.Date == dnow.Date) dateLast = dateLast.Date;
                DateTime d = dateLast, date = dnow;
                List<string> sqlList = new List<string>();
                int repeat = 2;
                byte idPack = 1;
                // Three setup writes must each be acknowledged (packet 1, profile type 1, then
                // four 0xFF bytes); if any one fails, the method returns without storing anything.
                bool ok = mBus.ReadOk(0x68, 0x53, new byte[] { 0x51, 0x01, 0xFF, 0x51, idPack }, true, repeat);
                if (!ok) return;
                byte profileType = 0x01;
                ok = mBus.ReadOk(0x68, 0x53, new byte[] { 0x51, 0x01, 0xFF, 0x52, profileType }, true, repeat);
                if (!ok) return;
                ok = mBus.ReadOk(0x68, 0x53, new byte[] { 0x51, 0x04, 0xFF, 0x54, 0xFF, 0xFF, 0xFF, 0xFF }, true, repeat);
                if (!ok) return;
                if (ok)
                {
                    // Profile type 1 means hourly steps of 3600 s; any other type would step by a
                    // day.
                    int grPeriod = (profileType == 1 ? 1 : 24) * 3600;
                    int newDeltaTZ = 0;
                    bool isPhantom = false;
                    while (d < date)
                    {
                        WWErrors.ToConsole(string.Format("request for date={0}", d));
                        // The requested time is sent as 4 little-endian bytes of seconds since
                        // 2000-01-01, plus the correction held in newDeltaTZ.
                        byte[] dt = BitConverter.GetBytes((uint)(d - new DateTime(2000, 1, 1)).TotalSeconds + newDeltaTZ);
                        ok = mBus.ReadOk(0x68, 0x53, new byte[] { 0x51, 0x04, 0xFF, 0x53, dt[0], dt[1], dt[2], dt[3] }, true, repeat);
                        if (!ok) break;
                        byte[] buf = mBus.ReadData(0x10, 0x7B, null, true, repeat);
                        // A reply of 22 bytes or less, or one whose length past 22 is not a whole
                        // number of 40-byte records, ends the walk.
                        if (buf == null || buf.Length <= 22)
                            break;
                        int hourCount = 40;
                        if ((buf.Length - 22) % hourCount > 0)
                            break;
                        DateTime dt1 = DateTime.MinValue;
                        // countPacket divides the whole length by 40, so 102 bytes give 2 records,
                        // with times at offsets 20 and 60 and 8-byte values at 32 and 72.
                        int countPacket = buf.Length / hourCount;
                        for (int i = 0; i < countPacket; i++)
                        {
                            dt1 = bufToDate(buf, 20 + hourCount * i);
                            WWErrors.ToConsole(string.Format("get date={0}", dt1));
                            if (isPhantom)
                            {
                                if (dt1 >= d)
                                    isPhantom = false;
                            }
                            else
                            {
                                // The first record later than the request sets a negative
                                // correction, e.g. asking for 10:00 and getting 11:00 gives -3600.
                                // The rest of the reply is dropped, so the same d is asked for
                                // again with the shifted time.
                                if (dt1 > d && newDeltaTZ == 0)
                                {
                                    newDeltaTZ = (int)(d - dt1).TotalSeconds;
                                    isPhantom = true;
                                    break;
                                }
                            }
                            if (isPhantom && dt1 >= d)
                                isPhantom = false;
                            // A record older than dateLast sets a positive correction instead, but
                            // only when no correction is set yet.
                            if (newDeltaTZ == 0 && dt1 < dateLast)
                            {
                                newDeltaTZ = (int)(dateLast - dt1).TotalSeconds;
                                isPhantom = true;
                            }
                            // Only records between dateLast and now are stored, as parameter 2401
                            // scaled by 1e-6. The last argument is 1 at midnight (hour plus minute
                            // equals 0), and d follows the newest stored time.
                            if (dt1 >= dateLast && dt1 < dnow)
                            {
                                Double val = BitConverter.ToUInt64(buf, 32 + hourCount * i) * 1e-6;
                                sqlList.Add(MainVar.GetQualityGrSQL(idFider, dt1, 2401, val, 1, 1, 0, (byte)(dt1.Hour + dt1.Minute == 0 ? 1 : 0)));
                                d = dt1;
                            }
                            if (dt1 > date) break;
                        }
                        // Batches of 24 or more statements are flushed during the walk, and the
                        // remainder is flushed after it.
                        if (sqlList.Count >= 24)
                        {
                            queryResult = sqlList.ToArray();
                            ExecSqls();
                            sqlList.Clear();
                            GetGrPOK = true;
                            GetAuOK = true;
                        }
                        // After a correction d is not stepped, so the next pass repeats d with the
                        // new offset.
                        if (!isPhantom)
                            d = d.AddSeconds(grPeriod);
                        else
                            isPhantom = false;
                        ClearInputData();
                    }
                }
                if (sqlList.Count > 0)
                {
                    queryResult = sqlList.ToArray();
                    ExecSqls();
                    GetGrPOK = true;
                    GetAuOK = true;
                }
            }
            catch (Exception e)
            {
                string strMess = Capt + ": " + Properties.CommonResource.logReadDataError;
                throw WWErrors.CatchException(e, true, true, strMess);
            }
        }
        public override void LoadEnergyParam()
        {
        }
        public override void LoadLogEventData()
        {
        }
        public override void SetConnectParameters()
        {
        }
        #endregion Work functions        
    }
}
