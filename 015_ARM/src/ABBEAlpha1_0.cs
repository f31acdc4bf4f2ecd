/*
 * Decodes the binary data classes that an Alpha 1.0 electricity meter returns and turns them into
 * SQL command strings for billing totals, load-profile intervals, instantaneous readings and
 * configuration. InitStruct is the single entry point for loading a numbered class: it chooses
 * between a DeviceLink and a DeviceConverter read and caches the result either in the base class's
 * HTABBClasses table or in the typed fields clas11, clas12, clas13 and clas17. The public readers
 * GetBillingData, GetProfileData and GetConfig call InitStruct in a fixed order, with class 9 (the
 * meter clock) first, and then read decoded values through GetValue. Billing and profile rows go
 * into the inherited queryResult array. GetConfig writes its rows straight to the database through
 * SQLQuery.
 */
using System;
using System.Collections;
using System.Data;

using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Описывает счетчики Альфа 1.0
    /// </summary>
    public class ABBEAlpha1_0 : ABBMeters
    {
        /// <summary>
        /// Cached decode of class 11. It is replaced only when InitStruct is asked for class 11
        /// with a forced read, and GetBillingData reads it for typeData 11.
        /// </summary>
        private Class11 clas11;
        /// <summary>
        /// Cached decode of class 13, which has the same 196-byte layout as class 11. InitStruct
        /// refreshes it when the month changes, when it has never been read, or when the read is
        /// forced.
        /// </summary>
        private Class11 clas13;
        /// <summary>
        /// Cached decode of class 12. GetBillingData uses only its first record, AClass11[0].
        /// </summary>
        private Class12 clas12;
        /// <summary>
        /// Cached decoded load profile from class 17. GetProfileData rebuilds it on every call
        /// before it emits interval rows.
        /// </summary>
        private Class17 clas17;

        /// <summary>
        /// Packed per-block record of 84 bytes (4 × 21). Each tariff group takes 21 bytes: a 7-byte
        /// kWh total, a 3-byte kW value, a 5-byte timestamp, and two further 3-byte fields.
        /// </summary>
        private struct TOU_Block//Тариф
        {
            public byte[] akwh;
            public byte[] akw;
            public byte[] atd;
            public byte[] akwcum;
            public byte[] akwc;
            public byte[] bkwh;
            public byte[] bkw;
            public byte[] btd;
            public byte[] bkwcum;
            public byte[] bkwc;
            public byte[] ckwh;
            public byte[] ckw;
            public byte[] ctd;
            public byte[] ckwcum;
            public byte[] ckwc;
            public byte[] dkwh;
            public byte[] dkw;
            public byte[] dtd;
            public byte[] dkwcum;
            public byte[] dkwc;

            /// <summary>
            /// Slices fixed offsets out of aBytes, which must hold at least 67 bytes. Tariff A
            /// starts at 0, B at 21 and C at 42, and inside each group kWh, kW and timestamp sit at
            /// offsets +0, +7 and +10.
            /// </summary>
            public TOU_Block(byte[] aBytes)
            {
                akwh = new byte[7];
                Array.Copy(aBytes, 0, akwh, 0, akwh.Length);

                akw = new byte[3];
                Array.Copy(aBytes, 7, akw, 0, akw.Length);

                atd = new byte[5];
                Array.Copy(aBytes, 10, atd, 0, atd.Length);

                akwcum = new byte[3];
                Array.Copy(aBytes, 15, akwcum, 0, akwcum.Length);

                akwc = new byte[3];
                Array.Copy(aBytes, 18, akwc, 0, akwc.Length);
                bkwh = new byte[7];
                Array.Copy(aBytes, 21, bkwh, 0, bkwh.Length);

                bkw = new byte[3];
                Array.Copy(aBytes, 28, bkw, 0, bkw.Length);

                btd = new byte[5];
                Array.Copy(aBytes, 31, btd, 0, btd.Length);

                bkwcum = new byte[3];
                Array.Copy(aBytes, 36, bkwcum, 0, bkwcum.Length);

                bkwc = new byte[3];
                Array.Copy(aBytes, 39, bkwc, 0, bkwc.Length);

                ckwh = new byte[7];
                Array.Copy(aBytes, 42, ckwh, 0, ckwh.Length);

                ckw = new byte[3];
                Array.Copy(aBytes, 49, ckw, 0, ckw.Length);


                ctd = new byte[5];
                Array.Copy(aBytes, 52, ctd, 0, ctd.Length);

                ckwcum = new byte[3];
                Array.Copy(aBytes, 57, ckwcum, 0, ckwcum.Length);

                ckwc = new byte[3];
                Array.Copy(aBytes, 60, ckwc, 0, ckwc.Length);

                dkwh = new byte[7];
                Array.Copy(aBytes, 42, dkwh, 0, dkwh.Length);

                dkw = new byte[3];
                Array.Copy(aBytes, 49, dkw, 0, dkw.Length);


                dtd = new byte[5];
                Array.Copy(aBytes, 52, dtd, 0, dtd.Length);

                dkwcum = new byte[3];
                Array.Copy(aBytes, 57, dkwcum, 0, dkwcum.Length);

                dkwc = new byte[3];
                Array.Copy(aBytes, 60, dkwc, 0, dkwc.Length);
            }
        }


        /// <summary>
        /// Daily billing class: a 2-byte header followed by one or more 196-byte records, each
        /// decoded as a Class11.
        /// </summary>
        private struct Class12
        {
            public byte msndx;
            public byte msstat;

            public DateTime DTReadBillingData;//Дата и время считывания счетчика
            public Class11[] AClass11;

            public bool isInitialize;
            public Class12(byte[] aBytes)
            {
                DTReadBillingData = DateTime.Now;
                // lenkey is the size of one Class11 record and must match the offsets that Class11
                // reads, up to byte 195.
                int lenkey = 196;

                msndx = aBytes[0];
                msstat = aBytes[1];

                // The record count is the total length divided by 196, header included. For
                // example, 198 bytes give 1 record and 394 bytes give 2; in both cases the last
                // record ends inside the buffer because each copy starts 2 bytes in.
                AClass11 = new Class11[aBytes.Length / lenkey];
                if (AClass11.Length > 1) new Exception(Properties.CommonResource.cClass12Error);

                // One scratch buffer is reused for every record. Class11 copies what it needs out
                // of it, so overwriting it on the next pass does not change records already built.
                byte[] aBytesKey = new byte[lenkey];
                for (int i = 0; i < AClass11.Length; i++)
                {
                    // The offset skips the msndx and msstat header bytes before record i.
                    Array.Copy(aBytes, i * lenkey + 2, aBytesKey, 0, aBytesKey.Length);
                    AClass11[i] = new Class11(aBytesKey);
                }
                //Записали инициализацию объекта
                isInitialize = true;

            }

        }
        /// <summary>
        /// One 196-byte billing record: two 84-byte TOU blocks (bytes 0–167), then four 7-byte
        /// reactive-energy counters starting at 168.
        /// </summary>
        private struct Class11//диапозон  снятия показаний
        {
            /// <summary>
            /// This must equal the span TOU_Block reads. Block i starts at i × 84, so the second
            /// block begins at 84 and ends at 167, just before ekvarh4.
            /// </summary>
            private const int SizeTOU_Block = 84;
            public DateTime DTReadBillingData;//Дата и время считывания счетчика
            public TOU_Block[] arrayTOU_block;
            public byte[] ekvarh4;
            public byte[] ekvarh3;
            public byte[] ekvarh2;
            public byte[] ekvarh1;
            public byte[] eavgpf;

            public bool isInitialize;
            public Class11(byte[] aBytes)
            {
                DTReadBillingData = DateTime.Now;
                // There are exactly two TOU blocks. GetBillingData indexes them as
                // arrayTOU_block[i-1] for i = 1 and 2, driven by EBLKCF1 and EBLKCF2.
                arrayTOU_block = new TOU_Block[2];

                byte[] aBytesTOU_Block = new byte[SizeTOU_Block];
                for (int i = 0; i < arrayTOU_block.Length; i++)
                {
                    // The buffer is reused for both blocks, which works because TOU_Block copies
                    // every field into new arrays.
                    Array.Copy(aBytes, i * SizeTOU_Block, aBytesTOU_Block, 0, SizeTOU_Block);
                    arrayTOU_block[i] = new TOU_Block(aBytesTOU_Block);
                }

                #region kvarh
                // The reactive counters are stored in reverse order: quadrant 4 first at 168, then
                // 3 at 175, 2 at 182 and 1 at 189.
                ekvarh4 = new byte[7];
                Array.Copy(aBytes, 168, ekvarh4, 0, ekvarh4.Length);

                ekvarh3 = new byte[7];
                Array.Copy(aBytes, 175, ekvarh3, 0, ekvarh3.Length);


                ekvarh2 = new byte[7];
                Array.Copy(aBytes, 182, ekvarh2, 0, ekvarh2.Length);


                ekvarh1 = new byte[7];
                Array.Copy(aBytes, 189, ekvarh1, 0, ekvarh1.Length);

                eavgpf = new byte[2];
                Array.Copy(aBytes, 191, eavgpf, 0, eavgpf.Length);

                #endregion
                //Записали инициализацию объекта
                isInitialize = true;
            }
        }
        /// <summary>
        /// Load-profile archive: a sequence of fixed-size day records, each with a 6-byte header
        /// and then interval values of 2 bytes per channel.
        /// </summary>
        private struct Class17
        {
            public interval[] AInterval;

            /// <summary>
            /// lplen is the interval length in minutes, dasize the size of one day record in bytes,
            /// and chans the number of channels per interval. A dasize of 0 is rejected up front
            /// because it is used as a divisor.
            /// </summary>
            public Class17(byte[] aBytes, int lplen, int dasize, int chans)
            {
                if (dasize == 0)
                    throw new Exception(Properties.CommonResource.cError + " dasize = 0");
                // Intervals per record. For example, dasize = 54 and chans = 2 give (54 − 6) / 4 =
                // 12.
                int count_for_block = (dasize - 6) / (2 * chans);
                // Trailing bytes short of a full record are ignored. With dasize = 54, a 110-byte
                // buffer gives 2 records and 24 interval slots.
                int block_count = aBytes.Length / dasize;
                AInterval = new interval[block_count * count_for_block];
                byte[] aBytesArchive = new byte[dasize];
                interval[] tempArrayDemand;
                for (int i = 0; i < (aBytes.Length / dasize); i++)
                {
                    Array.Copy(aBytes, i * dasize, aBytesArchive, 0, dasize);
                    //DayRec
                    tempArrayDemand = DayRec(aBytesArchive, lplen, dasize, chans);
                    // A record that failed to decode (DayRec returned an empty array) leaves its
                    // slots at their default values. GetProfileData's try/catch around each
                    // element skips those entries.
                    if (tempArrayDemand.Length == count_for_block)
                        Array.Copy(tempArrayDemand, 0, AInterval, i * count_for_block, count_for_block);
                }
            }
            /// <summary>
            /// Decodes one day record. It builds the base timestamp from the BCD header bytes, then
            /// unpacks each interval's channel words into an interval object stamped lplen × (Q+1)
            /// minutes after that base.
            /// </summary>
            private interval[] DayRec(byte[] aBytes, int lplen, int dasize, int chans)
            {
                try
                {
                    DateTime dt;
                    byte tz = 0;
                    byte demptr = 0;
                    byte demidist = 0;
                    int month = DateTime.Now.Month;

                    // Only bit 0 of header byte 3 is used, and it becomes the hour (0 or 1) of the
                    // base timestamp.
                    tz = (byte)(aBytes[3] & 1);//если 0 то tliv, если 1 то LT

                    demptr = aBytes[3];
                    demidist = aBytes[3];
                    // BCD decoding by way of hex text: byte 0x12 formats as "12" and parses as the
                    // integer 12. A byte with a nibble above 9 makes the conversion throw, which
                    // the catch below turns into an empty result.
                    month = Convert.ToInt32(aBytes[1].ToString("X2"));
                    // The year byte holds only two BCD digits, so ABBMeters.Scale is added to
                    // reach a full year. Any invalid day or month makes the DateTime constructor
                    // throw, which is also caught below.
                    dt = new DateTime(
                        Convert.ToInt32(aBytes[0].ToString("X2")) + ABBMeters.Scale,
                        month,
                        Convert.ToInt32(aBytes[2].ToString("X2")),
                        tz, 0, 0);

                    // Shifting the base by one interval makes each interval carry its end time.
                    // With lplen = 30, interval 0 is stamped 00:30 (plus the hour from bit 0) and
                    // interval 1 is stamped 01:00.
                    dt = dt.AddMinutes(lplen);

                    interval[] aDem;
                    byte[] aDemand = new byte[dasize - 6];
                    Array.Copy(aBytes, 6, aDemand, 0, dasize - 6);
                    // Same count as count_for_block in the constructor, so a successful decode
                    // always fills exactly one record's slots.
                    aDem = new interval[(dasize - 6) / (2 * chans)];

                    ushort[] value = new ushort[chans];
                    int[] t0 = new int[chans * 2];
                    int tx;
                    byte quality = 100;
                    for (int Q = 0; Q < aDem.Length; Q++)
                    {
                        // Array.Copy widens the bytes into the int array. Interval Q takes bytes Q
                        // × 2 × chans through that offset plus 2 × chans − 1 of the data area.
                        Array.Copy(aDemand, Q * t0.Length, t0, 0, t0.Length);
                        quality = 100;
                        for (int i = 0; i < value.Length; i++)
                        {
                            // Each channel word is big-endian. The low 7 bits of the high byte are
                            // the upper part of the value and bit 7 is a flag, so values run from
                            // 0 to 32767.
                            int t1 = (t0[i * 2] & 0x7f) << 8;
                            if ((t0[i * 2] & 0x80) == 0x80)
                                quality = 101;

                            // Example: bytes 0x81, 0x2C give quality 101 and value (1 << 8) + 0x2C
                            // = 300.
                            tx = t1 + t0[i * 2 + 1];
                            value[i] = (ushort)tx;
                        }
                        // The same value array is passed for every interval and is overwritten on
                        // the next pass, so each interval depends on interval keeping its own copy
                        // of the values.
                        aDem[Q] = new interval(dt.AddMinutes(lplen * Q), quality, 0, value);
                    }
                    return aDem;
                }
                catch
                {
                    // Any decode failure drops the whole day record rather than yielding partial
                    // data.
                    return new interval[0];
                }
            }
        }

        /// <summary>
        /// Creates one empty ABBClass per class listed in Lists.HTXmlABBEA1_0Class, keyed by
        /// IdName, so that InitStruct can look up each class by its number as a string.
        /// </summary>
        public ABBEAlpha1_0(System.Data.IDataReader myRead,Connect con)
            : base(myRead,con)
        {
            try
            {
                HTABBClasses = new Hashtable(Lists.HTXmlABBEA1_0Class.Count);

                ABBXmlClass tempABBClass;
                foreach (string key in Lists.HTXmlABBEA1_0Class.Keys)
                {
                    tempABBClass = (ABBXmlClass)Lists.HTXmlABBEA1_0Class[key];
                    HTABBClasses.Add(tempABBClass.IdName, new ABBClass());
                }
            }
            catch (Exception ex)
            {
                string strErr = Capt + ARM.Properties.CommonResource.cCreateAbbError + " ABBEAlpha1_0";
                // Construction failures are rethrown wrapped, with the device caption and the type
                // name.
                throw WWErrors.CatchException(ex, false, true,strErr);
            }
        }
        /// <summary>
        /// Количество дней инетревала между сегодняшним днем и LPP
        /// </summary>
        /// <param name="dtLPP">Последняя запись в профиле LPP</param>
        /// <param name="curDT">Текущее время time date</param>
        /// <param name="delta">Смещение часового пояса в минутах</param>
        /// <param name="lPLen">Интервал профиля</param>
        /// <returns>если вернет -1 то выходим</returns>
        private static short GetCountsDays(DateTime dtLPP, int delta, byte lPLen, DateTime curDT, int iDMeter)
        {
            // A default DateTime (no stored profile point) yields 0. Fewer than lPLen minutes
            // elapsed since that point yields −1, which tells GetProfileData to stop without
            // reading.
            if (dtLPP.Ticks == 0) return 0;
            if (curDT < dtLPP.AddMinutes(lPLen)) return -1;

            short result;
            // Wrapping the ticks in TimeSpan makes Days the whole-day count since
            // DateTime.MinValue, so the difference of the two Days values is a calendar-day
            // difference.
            TimeSpan span = new TimeSpan(curDT.Ticks);
            TimeSpan spanLPP = new TimeSpan(dtLPP.Ticks);
            // This constructor takes hours, minutes and seconds, so span1 is delta hours plus
            // lPLen minutes past midnight. It is the cutoff that decides whether each timestamp
            // counts toward the current day.
            TimeSpan span1 = new TimeSpan(delta, lPLen, 0);
            // Each side past the cutoff adds one day. Example with span1 = 00:30: the last point
            // at 23:30 on day D and the current time 10:00 on day D+2 give 2 − 0 + 1 = 3. With the
            // current time at 00:10 the result is 2 − 0 = 2.
            if (curDT.TimeOfDay > span1)
            {
                if (dtLPP.TimeOfDay >= span1)
                {
                    result = (short)(span.Days - spanLPP.Days + 1);
                }
                else
                {
                    result = (short)(span.Days - spanLPP.Days + 2);
                }
            }
            else
            {
                if (dtLPP.TimeOfDay >= span1)
                {
                    result = (short)(span.Days - spanLPP.Days);
                }
                else
                {
                    result = (short)(span.Days - spanLPP.Days + 1);
                }
            }
            return result;
        }
        /// <summary>
        /// Loads class nClass from the meter when its cached copy is missing or stale, or when read
        /// forces it. Which cache is filled, and which staleness rule applies, depends on the class
        /// number.
        /// </summary>
        protected override void InitStruct(byte nClass, bool read)
        {
            ABBClass abbc = (ABBClass)HTABBClasses[nClass.ToString()];
            // Classes with no case here are never loaded by this method.
            switch (nClass)
            {
                case 0://Основной класс
                case 2:
                case 8:
                case 10:
                case 14:
                    // `|` and `!=` bind tighter than `||`, so this reads as read || (!isInitialize
                    // | (DATREP != DTChangeProgram)). When read is false both sides are evaluated,
                    // which means class 9 must already be loaded. That is why the callers load
                    // class 9 first.
                    if (read || !abbc.isInitialize | Convert.ToDateTime(GetValue("DATREP", 9)) != DTChangeProgram)
                    {
                        // A DeviceLink is read through its own ReadClass overload. A converter, or
                        // a null unit, is read through the DeviceConverter overload.
                        if (unit is DeviceLink)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        if ((unit is DeviceConverter) || (unit == null))
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    }
                    break;
                case 11:
                    // Class 11 is never served from cache on an unforced request; it is read only
                    // when read is true.
                    if (read)
                    {
                        if (unit is DeviceLink)
                            clas11 = new Class11(ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        if ((unit is DeviceConverter) || (unit == null))
                            clas11 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    }
                    break;
                case 12:
                    if ((clas12.DTReadBillingData.Day != DateTime.Today.Day || clas12.DTReadBillingData.Ticks != 0 || read) &&
                        ((unit is DeviceConverter)||(unit==null)))
                        clas12 = new Class12(ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    break;
                case 13:
                    // Class 13 is refreshed once per calendar month, or when its timestamp is
                    // still default (never read), or when forced, and only through a converter or
                    // a null unit.
                    if ((clas13.DTReadBillingData.Month != DateTime.Today.Month || clas13.DTReadBillingData.Ticks == 0 || read) &&
                        ((unit is DeviceConverter) || (unit == null)))
                        clas13 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    break;
                case 9:
                    // DATREP is taken from the cached class 9 before deciding whether class 9
                    // itself must be re-read.
                    if (abbc.isInitialize)
                        curDTChangeProgramm = Convert.ToDateTime(GetValue("DATREP", 9));
                    // When the stored DTChangeProgram differs from the meter's DATREP, or the read
                    // is forced, class 9 is reloaded.
                    if ((curDTChangeProgramm != DTChangeProgram) || read)
                    {
                        if ((unit is DeviceConverter) || (unit == null))
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                        curDTChangeProgramm = Convert.ToDateTime(GetValue("DATREP", 9));
                        // DTChangeProgram is updated to the new DATREP so the staleness test for
                        // classes 0, 2, 8, 10 and 14 compares against the fresh value.
                        DTChangeProgram = curDTChangeProgramm;
                    }
                    break;
            }
        }
        /// <summary>
        /// Looks up the parameter id in Lists.HTXmlParamEAlpha1_0Class and dispatches on its Type.
        /// An unknown id or an unknown type throws. "FuncWithoutData" does nothing.
        /// </summary>
        public override void GetData(int idParam)// по таблице параметров определяет что необходимо считать
        {
            ABBXmlParamClass tempParamClass = (ABBXmlParamClass)Lists.HTXmlParamEAlpha1_0Class[idParam.ToString()];
            if (tempParamClass == null)
                throw new Exception(Properties.CommonResource.cIdentificationParamError);
            switch (tempParamClass.Type)
            {
                case "ReadMeash":
                    GetQuantity(tempParamClass);
                    break;
                case "ReadProfil":
                    GetProfileData();
                    break;
                case "ReadBilling":
                    GetBillingData(tempParamClass.Num);
                    break;
                case "FuncWithoutData":
                    break;
                default:
                    throw new Exception(Properties.CommonResource.cNotSupported); 
            }
        }

        /// <summary>
        /// Reads billing registers for typeData 11, 12 or 13 and fills queryResult with AddToData
        /// commands: per-tariff energy and demand for each active TOU block, a block total, and
        /// four reactive counters.
        /// </summary>
        public override void GetBillingData(byte typeData)
        {
            // The order matters. Class 9 is forced first so the DATREP checks have fresh clock
            // data. Classes 2, 10 and 0 come next, then class 9 is forced again just before the
            // billing class itself.
            byte[] classReads = new byte[] { 9, 2, 10, 0, 9, typeData };
            bool[] isReadForced = new bool[] { true, false, false, false, false, true };
            try
            {
                
                DateTime dtNow = DateTime.Now;

                for (int i = 0; i < classReads.Length; i++)
                {
                    // On the last step the meter time TD from class 9 becomes dtNow, and every
                    // billing row below is stamped from it or from its day or month start.
                    if (i == classReads.Length - 1)
                    {
                        dtNow = (DateTime)GetValue("TD", 9);
                        if (typeData == 12)//Дневные итоги
                        {
                            // For daily totals, if less than a whole day separates the meter time
                            // from the last stored billing point, reading stops with the
                            // "NoError|NoInterval" message before class 12 is requested.
                            if ((int)dtNow.Subtract(MeterDevice.GetLastDataBilling(IdDevice, PortID)).TotalDays == 0)
                            {
                                throw new Exception("NoError|NoInterval");
                            }
                        }
                    }
                    InitStruct(classReads[i], isReadForced[i]);
                }
                GetLogEvent();

                // The values from GetValue "dploce" and "dplocd" in class 0 become the first
                // argument of BCDtoFloat: dplocd + 6 for energy registers and dplocy for demand
                // registers.
                int dplocd = (int)GetValue("dploce", 0);
                int dplocy = (int)GetValue("dplocd", 0);
                // Block totals are wrapped to this limit. For example, dplocd = 2 gives 10^6, so a
                // summed 1,200,000.5 is reduced to 200,000.5.
                double maxValue = Math.Pow(10, 8 - dplocd);
                // Forty slots hold the most this method can write: seven rows per TOU block for
                // two blocks, plus four reactive rows, 18 in total.
                queryResult = new string[40];
                int indQuery = 0;
                double tempDouble;

                // Day and month starts are taken from the meter's clock, not the computer's.
                DateTime dtToDayStart = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day);
                DateTime dtMonthStart = new DateTime(dtNow.Year, dtNow.Month, 1);
                // Fixed conversion settings stored with the billing rows in meterConfig for the
                // database side.
                meterConfig.KoefTransBD = 1000;
                meterConfig.UnitBD = 30;

                // i = 1 and 2 select the two TOU blocks. The EBLKCFi value from class 2 picks the
                // parameter code, and a value of 0 or an empty parameter string skips that block.
                for (int i = 1; i <= 2; i++)
                {
                    int blkcof = (int)GetValue("EBLKCF" + i.ToString(), 2);
                    if (blkcof != 0)
                    {
                        string paramBilling = Get_C_ParameterTOU(blkcof);
                        if (paramBilling == "")
                            continue;
                        double summValue = 0;
                        switch (typeData)
                        {
                            #region 11
                            case 11:
                                // Energy rows carry code 8 with tariff index 1–3. Index 0 is
                                // reserved for the block total written after the three tariffs.
                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.arrayTOU_block[i-1].akwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 1, 255,0,0");
                                // Demand rows are stamped with the block's own timestamp field,
                                // converted by DCBToDateTime. The code is 26 for current data, 6
                                // for daily and 16 for monthly.
                                tempDouble = Functions.BCDtoFloat(dplocy, clas11.arrayTOU_block[i-1].akw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas11.arrayTOU_block[i-1].atd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 26, 1, 255,0,0");

                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.arrayTOU_block[i-1].bkwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 2, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas11.arrayTOU_block[i-1].bkw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas11.arrayTOU_block[i-1].btd).ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling + ", 26, 2, 255,0,0");

                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.arrayTOU_block[i-1].ckwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 3, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas11.arrayTOU_block[i-1].ckw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas11.arrayTOU_block[i-1].ctd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 26, 3, 255,0,0");
                                // Repeated subtraction keeps the total inside the register range
                                // set by maxValue.
                                while (summValue >= maxValue)
                                    summValue -= maxValue;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " +
                                    summValue.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 0, 255,0,0");
                                break;
                            #endregion
                            #region 12
                            case 12:
                                // Daily billing uses only the first record of class 12, with rows
                                // stamped at the start of the meter day.
                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].arrayTOU_block[i-1].akwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 1, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas12.AClass11[0].arrayTOU_block[i-1].akw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas12.AClass11[0].arrayTOU_block[i-1].atd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 6, 1, 255,0,0");
                                               
                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].arrayTOU_block[i-1].bkwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 2, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas12.AClass11[0].arrayTOU_block[i-1].bkw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas12.AClass11[0].arrayTOU_block[i-1].btd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 6, 2, 255,0,0");

                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].arrayTOU_block[i-1].ckwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 3, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas12.AClass11[0].arrayTOU_block[i-1].ckw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas12.AClass11[0].arrayTOU_block[i-1].ctd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 6, 3, 255,0,0");
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                                    summValue.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 0, 255,0,0");
                                               
                                break;
                            #endregion
                            #region 13
                            case 13:
                                // Monthly billing uses class 13, with rows stamped at the first of
                                // the meter's month.
                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.arrayTOU_block[i-1].akwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 1, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas13.arrayTOU_block[i-1].akw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas13.arrayTOU_block[i-1].atd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 16, 1, 255,0,0");

                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.arrayTOU_block[i-1].bkwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 2, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas13.arrayTOU_block[i-1].bkw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas13.arrayTOU_block[i-1].btd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 16, 2, 255,0,0");

                                tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.arrayTOU_block[i-1].ckwh);
                                summValue += tempDouble;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                                    tempDouble.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 3, 255,0,0");
                                tempDouble = Functions.BCDtoFloat(dplocy, clas13.arrayTOU_block[i-1].ckw);
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DCBToDateTime(clas13.arrayTOU_block[i-1].ctd).
                                    ToString(MainVar.cDTime) + "', " + tempDouble.ToString() + ", 1, 1, " +
                                    paramBilling + ", 16, 3, 255,0,0");
                                while (summValue >= maxValue)
                                    summValue -= maxValue;
                                queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                                    summValue.ToString() + ", 1, 1, " + paramBilling.ToString() + ", 8, 0, 255,0,0");
                                break;
                                #endregion
                        }

                    }
                }
                // The four reactive counters use parameter ids 5 to 8 for quadrants 1 to 4, each
                // with code 8 and index 0.
                switch (typeData)
                {
                    case 11:
                        // Quadrant 1 is read from ekvarh1 even though that field comes last in the
                        // record layout.
                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.ekvarh1);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 5 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.ekvarh2);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 6 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.ekvarh3);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 7 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas11.ekvarh4);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 8 , 8, 0, 255,0,0");
                        break;
                    case 12:
                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].ekvarh1);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 5 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].ekvarh2);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 6 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].ekvarh3);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 7 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas12.AClass11[0].ekvarh4);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtToDayStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 8 , 8, 0, 255,0,0");
                        break;
                    case 13:
                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.ekvarh1);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 5 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.ekvarh2);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 6 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.ekvarh3);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 7 , 8, 0, 255,0,0");

                        tempDouble = Functions.BCDtoFloat(dplocd + 6, clas13.ekvarh4);
                        queryResult[indQuery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtMonthStart.ToString(MainVar.cDTime) + "', " +
                            tempDouble.ToString() + ", 1, 1, 8 , 8, 0, 255,0,0");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the device caption and rethrown unchanged, so callers
                // still see the original exception.
                WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logReadDataError, ex);
                throw;
            }
        }
        /// <summary>
        /// Runs the handshake only while the inherited handshake flag is false. It first calls
        /// HandShakeRemoute, then sends function 0xf2 with data byte 0xc8.
        /// </summary>
        public override void HandShake(int repeat)
        {
        
            if (!handshake)
            {
                HandShakeRemoute(repeat);
                byte[] inBuf = null;

                comPort.Write(
                    WriteTimeout,
                    DelayHD,
                    FunctionWithData(0xf2, new byte[] { 0xc8 }));

                comPort.Read(handHTimeOut, inBuf, 2, inBuf.Length);

                // A reply must pass the ABB CRC. A non-zero status byte at index 2 is handed to
                // GetErrorFromMeters.
                if (!CheckCRCABB(inBuf))
                    throw new Exception(Properties.CommonResource.cWrongCrc);
                if (inBuf[2] != 0x00)
                    GetErrorFromMeters(inBuf[2]);

            }
        }

        /// <summary>
        /// Loads the configuration classes from cache where possible and writes one AddToLog row
        /// per configuration item for IdDevice.
        /// </summary>
        public override void GetConfig()
        {
            // Class 9 is not read here, so the class 0, 2, 10 and 14 checks in InitStruct compare
            // against whatever class 9 data is already cached.
            byte[] classReads = new byte[] { 10, 0, 2, 14 };
            bool isReadForced = false;
            try
            {
                for (int i = 0; i < classReads.Length; i++)
                    InitStruct(classReads[i], isReadForced);
                GetLogEvent();
                // HTConfig is cleared first so keys from an earlier call cannot cause
                // duplicate-key errors in Add.
                HTConfig.Clear();

                // Keys 1–3 are profile length, the rplscal scale and Kd, and key 4 is the fixed
                // unit text "Wt".
                HTConfig.Add("1", GetValue("lplen", 14).ToString());// Период профиля (минуты)
                HTConfig.Add("2", GetValue("rplscal", 14).ToString());// unit_transducer (мДж)
                HTConfig.Add("3", GetValue("kdadj", 10).ToString());// Kd
                HTConfig.Add("4", "Wt");
                for (int i = 5; i <= 8; i++)
                {
                    // Keys 5–8 map channel flags io01flg to io04flg to parameter strings. A
                    // channel with an empty parameter gets no key, so the key count can be below
                    // 10.
                    string parameter = Get_C_Parameter(int.Parse(GetValue("io0" + (i - 4).ToString() + "flg", 14).ToString()));
                    if (parameter != "")
                        HTConfig.Add(i.ToString(), "1.1." + parameter + ".29.0.255");
                }
                HTConfig.Add("100", GetValue("mtrsn", 10).ToString());// Серийный номер
                HTConfig.Add("101", GetValue("ACCTID", 2).ToString());// Идентификатор счета

                int indEnd = 0;
                string[] execQuery = new string[HTConfig.Count];
                // execQuery is sized to HTConfig.Count, so every key produces exactly one command.
                // Single quotes in values are doubled so the value stays inside its SQL string
                // literal.
                foreach (string key in HTConfig.Keys)
                    execQuery[indEnd++] = MainVar.MakeExecSQL("AddToLog", IdDevice + ", " + key + ", '" + (HTConfig[key]?.ToString() ?? "").Replace("'", "''") + "'");

                // The shared connection is reopened through DBToolKit before the batch runs.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                SQLQuery.ExecNonQuery(DBToolKit.sqlConn, execQuery);
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, false, true,Capt + Properties.CommonResource.cReadConfigError);
            }
        }

        /// <summary>
        /// Reads load-profile intervals newer than the last stored point and fills queryResult with
        /// one AddToData row per channel and interval.
        /// </summary>
        public override void GetProfileData()
        {
            byte[] classReads = new byte[] { 9, 8, 0, 10, 14, 9, 17 };
            bool[] isReadForced = new bool[] { true,false,false,false,false,false,true };
            try
            {
                //Class 9 - информация о времени
                //Class 8 - Информация о возможностях счетчика
                //Class 0,10,14 Информация о конфигурации счетчика
                //Class 9,17 Чтение профиля
                DateTime dtProfile = MeterDevice.GetLastPointProfil(IdDevice, PortID);
                // nDayReadings tells the class 17 read how many days of profile to fetch, as
                // calculated by GetCountsDays.
                short nDayReadings=0;
                InitStruct(classReads[0], true);
                InitStruct(classReads[1], false);
                InitStruct(classReads[2], false);
                InitStruct(classReads[3], false);
                InitStruct(classReads[4], false);
                InitStruct(classReads[5], false);
                // A plp value of 0 in class 8 means the meter keeps no profile, and the method
                // throws before any class 17 read.
                if ((int)GetValue("plp", 8) == 0)
                    throw new Exception(Properties.CommonResource.cNoProfileInMeter);
                // The dst value from class 9 is passed as GetCountsDays' delta, where it counts as
                // hours in the day cutoff.
                int byteTimeToDayOfWeek = (int)GetValue("dst", 9);
                DateTime dt = (DateTime)GetValue("TD", 9);
                int lplen = (int)GetValue("lplen", 14);
                double kd=double.Parse(GetValue("kdadj", 10).ToString());
                int rplscal=int.Parse(GetValue("rplscal", 14).ToString());
                // Profile scaling factor. For example, kdadj = 2 and rplscal = 5 give 2 × 1000 × 5
                // = 10,000.
                meterConfig.KoefTransLP = kd * 1000 * rplscal;
                meterConfig.LpLen=lplen;
                meterConfig.UnitLP = 27;
                // The meter time TD is used as the current time, so the day count follows the
                // meter's clock.
                nDayReadings = GetCountsDays(dtProfile, byteTimeToDayOfWeek, (byte)lplen, dt, IdDevice);
                // −1 means less than one interval has passed since the last stored point, so
                // nothing is read and queryResult is left untouched.
                if (nDayReadings == -1) return;

                byte nClass = 17;
                // The profile is read only through a converter or a null unit, with lplen, dasize
                // and chans from class 14 describing the record layout.
                if (unit is DeviceConverter || unit == null)
                    clas17 = new Class17(ReadClass(nClass, nDayReadings, 0, (DeviceConverter)unit), (int)GetValue("lplen", 14),
                        (int)GetValue("dasize", 14), (int)GetValue("chans", 14));

                GetLogEvent();

                int chans = (int)GetValue("chans", 14);
                int idParam = 0;
                string paramLP = "";
                // One slot per channel and interval is allocated. Skipped readings leave trailing
                // null entries.
                queryResult = new string[chans* clas17.AInterval.Length];
                int indQery = 0;
                for (int i = 0; i < chans; i++)
                {
                    // A channel whose flag is 0 is skipped entirely. Other flags are turned into
                    // the parameter code by Get_C_Parameter.
                    idParam = (int)GetValue("io0" + (i + 1).ToString() + "flg", 14);
                    if (idParam == 0)
                        continue;
                    paramLP = Get_C_Parameter(idParam);
                    for (int j = 0; j < clas17.AInterval.Length; j++)
                    {
                        try
                        {
                            // The value 32767 and any interval at or before the last stored point
                            // are skipped. Default slots left by undecodable records throw on
                            // access and are caught and skipped.
                            if (clas17.AInterval[j].valueInterval[i] == 32767 || clas17.AInterval[j].DTInterval <= dtProfile)
                                continue;
                        }
                        catch { continue; }
                        // The profile row carries code 29 and the interval's quality, 100 or 101
                        // as set in DayRec.
                        queryResult[indQery++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + clas17.AInterval[j].DTInterval.ToString(MainVar.cDTime) + "', " +
                                clas17.AInterval[j].valueInterval[i].ToString() + ", 1, 1, " + paramLP + ", 29, 0, 255, " +
                                clas17.AInterval[j].Quality.ToString() + ",0");
                    }
                }

            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logReadDataError, ex);
                throw;
            }
        }
        /// <summary>
        /// Instantaneous readings are taken only through a converter or a null unit; a DeviceLink
        /// unit does nothing here.
        /// </summary>
        public void GetQuantity(ABBXmlParamClass tempParamClass)
        {
            if (unit is DeviceConverter || unit == null)
                GetMeashurement((DeviceConverter)unit, tempParamClass);
        }
        /// <summary>
        /// The DeviceLink overload exists only to reject that transport.
        /// </summary>
        private void GetMeashurement(DeviceLink unit,ABBXmlParamClass paramClass)
        {
            throw new Exception(Properties.CommonResource.cLinkNotSupported);
        }
        /// <summary>
        /// Sends an instant-measurement request, waits for a complete reply, and writes a single
        /// signed value into queryResult[0].
        /// </summary>
        private void GetMeashurement(DeviceConverter unit, ABBXmlParamClass tempClass)
        {
            try
            {
                HandShake(Repeat);
                // The request frame carries the parameter's Num in byte 5 and its Phase in byte 6.
                // AbbCrcBuf adds the CRC before sending.
                byte[] SSend = new byte[8];
                SSend[0] = 0x02;
                SSend[1] = 0x1c;
                SSend[2] = 0x01;
                SSend[3] = 0x00;
                SSend[4] = 0x03;
                SSend[5] = tempClass.Num;
                SSend[6] = (byte)tempClass.Phase;
                SSend[7] = 0x00;

                // The reply is a 3-byte control part plus 17 more bytes. The two parts are joined
                // so the CRC check covers the whole frame.
                byte[] byteAnswer = new byte[3 + 14 + 2 + 1]; //кол-во элементов в массиве для ответа
                //Специальная часть для реакции на код 0x0c из документации
                byte[] byteAnswerBuferR = new byte[14 + 2 + 1];

                byte[] byteCotrolResp = new byte[3];

                bool notAnswer = true;
                while (notAnswer)
                {
                    // The request is resent on every pass of the loop until the status byte is
                    // 0x00 or 0x0b.
                    comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(SSend));
                    comPort.Read(ReadTimeout, byteCotrolResp, 2, byteCotrolResp.Length);
                    // The status byte is at index 2 of the control part. 0x00 means data follows
                    // and 0x0b means the meter cannot measure.
                    switch (byteCotrolResp[2])
                    {
                        case 0x00:
                            comPort.Read(ReadTimeout, byteAnswerBuferR, byteAnswerBuferR.Length);
                            Array.Copy(byteCotrolResp, byteAnswer, byteCotrolResp.Length);
                            Array.Copy(byteAnswerBuferR, 0, byteAnswer, byteCotrolResp.Length, byteAnswerBuferR.Length);
                            if (!CheckCRCABB(byteAnswer))
                                throw new Exception(Properties.CommonResource.cWrongCrc);
                            notAnswer = false;
                            break;
                        // Status 0x0c pauses half a second and resends the same request.
                        case 0x0c:
                            System.Threading.Thread.Sleep(500);
                            continue;
                        case 0x0b:
                            throw new Exception(Properties.CommonResource.cCannotMesure);
                    }
                }
                // The value field is 6 bytes, taken at byte 5 + Offset: bytes 5–10 for Offset 0
                // and bytes 11–16 for Offset 6.
                byte[] arrayValue = new byte[6];
                int power = 1;
                // Byte 17 holds direction flags. Bit 1 makes a reactive reading negative and bit 0
                // makes an active reading negative.
                if (tempClass.Offset == 6)//реактивная энергия
                {//если і4=1 и b4=0 или b5=0
                    if ((byteAnswer[17] & 2) != 0)
                        power = -1; 
                }
                else//активная энергия
                {//t b5=0 or b4=1
                    if ((byteAnswer[17] & 1) != 0)
                        power = -1;
                }
                Array.Copy(byteAnswer, 5 + tempClass.Offset, arrayValue, 0, arrayValue.Length);

                // The signed value is formatted with four decimals and written with code 7 at the
                // computer's current time.
                string val = (power * Functions.arByteToNumber(arrayValue)).ToString("N4");
                queryResult[0] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " +
                                val + ", 1, 1, " + tempClass.IdParameter + ", 7, 0, 255,0,0");

            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logReadDataError, ex);
                throw;
            }
        }
    }
}
