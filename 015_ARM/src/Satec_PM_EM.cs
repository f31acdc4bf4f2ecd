/*
 * Reads a PM175, PM180, EM133 or PM130 family meter over Modbus and writes its readings to the
 * database as stored-procedure calls built with MainVar.MakeExecSQL. HandShake must run first: it
 * identifies the model and fills meterType, the scale factors unit1 to unit3 and the
 * float-register flag, which the readers below rely on. The interval energy log (LoadProfile) and
 * the quality log (LoadQualityParams) use the same exchange. A command written at 0xFDB0 returns
 * the log's date and parameter list, a start time is written at 0xF690, and record blocks are then
 * read from 0xF6B0 until the log ends or reaches the present. Instant values come from plain
 * register reads in LoadArchiveData and LoadEnergyParam. All statements are gathered in lists and
 * handed to ExecSqls through queryResult, in batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ARM
{
    public class Satec_PM_EM : MeterDevice
    {
        /// <summary>
        /// Modbus client for this device. Its Slave and useModbusTCP are fixed in the constructor.
        /// useModbusTCP also decides the 6-byte shift applied to raw reply offsets in HandShake,
        /// LoadProfile and LoadQualityParams.
        /// </summary>
        readonly modbus mb;
        /// <summary>
        /// Age limit, in minutes from SIGNAL_DATA_DEEP, for this feeder's d_quality rows; the zero
        /// default turns the cleanup in ClearPrevTIData off.
        /// </summary>
        readonly TimeSpan _dataDeep = new TimeSpan(0);
        /// <summary>
        /// Set by HandShake from the model code; PM130 and XZ make the profile and archive loaders
        /// return at once.
        /// </summary>
        MeterType meterType;
        /// <summary>
        /// unit1 to unit3 are register multipliers chosen in HandShake from the PT ratio; they stay
        /// 0 until a handshake succeeds, so any scaled value read before that comes out as 0.
        /// </summary>
        double unit1;
        double unit2;
        double unit3;
        /// <summary>
        /// Set only for PM130 and EM133 by HandShake; when true, LoadEnergyParam reads IEEE floats
        /// instead of scaled integers.
        /// </summary>
        bool isFloarRegisterType = false;
        /// <summary>
        /// Becomes 1 once LoadProfileData returns without an exception, after which
        /// LoadAutoreadProfile skips its own profile read, because LoadProfile already stores the
        /// first-interval-of-day rows. Nothing here resets it to 0.
        /// </summary>
        int stepNum;

        public Satec_PM_EM(IDataReader myRead, Connect con) : base (myRead, con)
        {
            byte slave;
            // The call number is used as the Modbus slave address; a value that does not parse as
            // a byte from 0 to 255 is reported and replaced by 1.
            if (!byte.TryParse(nCall, out slave))
            {
                WWErrors.ToConsole(Properties.CommonResource.cNoCallWill1, this);
                slave = 1;
            }
            mb = new modbus(this) { Slave = slave, useExtFunc = true };
            byte useModbusTCP;
            // MODBUS_MODE, when present and parseable as a byte, picks the framing: 0 means Modbus
            // TCP and any other value means serial framing, even on a network port. Without a
            // usable value the framing follows the port type.
            if (MeterParam.ContainsKey("MODBUS_MODE") &&
              byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out useModbusTCP))
            {
                mb.useModbusTCP = (useModbusTCP == 0);
            }
            else
            {
                mb.useModbusTCP = (comPort is NetworkPort);
            }
            if (comPort is NetworkPort)
            {
                 (comPort as NetworkPort).SetReopenCount(0);
            }
            // When readMu is the only one of these read flags that is set, the time request is
            // switched off for this session.
            if (readMu && !readGr && !readGrP && !readAu && !readCurDay && !readCurrent && !readJr && !readQualityParams)
            {
                useTimeRequest = false;
            }

            int dataDeep;
            // SIGNAL_DATA_DEEP is read as whole minutes, so 1440 keeps one day of quality rows. It
            // has to be set before ClearPrevTIData runs, because that call reads _dataDeep.
            if (MeterParam.ContainsKey("SIGNAL_DATA_DEEP") && int.TryParse(MeterParam["SIGNAL_DATA_DEEP"].ToString(), out dataDeep))
            {
                _dataDeep = new TimeSpan(0, dataDeep, 0);
            }
            ClearPrevTIData();
        }

        /// <summary>
        /// Deletes this feeder's d_quality rows stamped before now minus _dataDeep; with a depth of
        /// 60 minutes at 12:00, rows before 11:00 are removed. Returns without touching the
        /// database when the depth is zero.
        /// </summary>
        private void ClearPrevTIData()
        {
            if (_dataDeep == new TimeSpan(0))
            {
                return;
            }
            DateTime dat = DateTime.Now - _dataDeep;
            string strSql = $"delete from d_quality where idfiders = {IdFider} and dt < {MainVar.DateToDateFormat(dat)}";
            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { strSql });
        }

        /// <summary>
        /// Model families recognised from the code read in HandShake; XZ marks any code the switch
        /// there does not list.
        /// </summary>
        enum MeterType {PM175 = 1, PM180 = 2, EM133 = 3,  PM130 = 4, XZ = 5};

        /// <summary>
        /// Converts a date to whole seconds since 1970-01-01, dropping fractions, so 1970-01-02
        /// 00:00 gives 86400. MaxValue and MinValue map to the fixed ends 2147483647 and 0. Every
        /// call in this class passes false, so the date is sent in the meter's own clock time,
        /// unconverted.
        /// </summary>
        private static uint Date2Unix(DateTime dt, bool toUniversal)
        {
            if (dt == DateTime.MaxValue)
            {
                return 2147483647;
            }
            if (dt == DateTime.MinValue)
            {
                return 0;
            }
            return (uint)((toUniversal ? dt.ToUniversalTime() : dt).Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }
        /// <summary>
        /// Inverse of Date2Unix: 86400 gives 1970-01-02 00:00, with unspecified kind. With true the
        /// value is treated as UTC and shifted to local time, but every call here passes false, so
        /// meter timestamps are kept as the meter's clock shows them.
        /// </summary>
        private static DateTime Unix2Date(uint dt, bool toLocaltime)
        {
            DateTime dt1970 = new DateTime(1970, 1, 1).AddSeconds(dt);
            if (toLocaltime)
            {
                dt1970 = dt1970.ToLocalTime();
            }
            return dt1970;
        }

        /// <summary>
        /// Maps a profile parameter code to the energy channel 1 to 4 passed to AddToData. Every
        /// other code yields 0, and LoadProfile skips 0 just as it skips anything above 4.
        /// </summary>
        int GetCode(UInt16 code)
        {
            switch (code)
            {
                case 0x1600://DEMAND_CURRENT_A = ;
                    return 0;
                case 0x1601://DEMAND_CURRENT_B = ;
                    return 0;
                case 0x1602://DEMAND_CURRENT_C = ;
                    return 0;
                case 0x1603://DEMAND_CURRENT_AVG = ;
                    return 0;
                case 0x1604://DEMAND_VOLTAGE_AB_AVG = ;
                    return 0;
                case 0x1605://DEMAND_VOLTAGE_BC_AVG = ;
                    return 0;
                case 0x1609://DEMAND_KW = ;
                    return 0;
                case 0x160A://DEMAND_KVAR = ;
                    return 0;
                case 0x160B://DEMAND_KVA = ;
                    return 0;
                case 0x1700://IMPORT_ACTIVE_ENERGY = ;
                    return 1;
                case 0x1701://EXPORT_ACTIVE_ENERGY = ;
                    return 2;
                case 0x1704://IMPORT_REACTIVE_ENERGY = ;
                    return 3;
                case 0x1705://EXPORT_REACTIVE_ENERGY = ;
                    return 4;
                case 0x1708://TOTAL_KVAH = ;
                    return 0;
                case 0x1001://FREQUENCY = ;
                    return 0;
                case 0x1002://LINES_ORDER = ;
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Maps a quality-log parameter code to the id stored through AddToQuality; 0 means the
        /// column is not stored. Ids 8 to 13 match the ids LoadEnergyParam writes for instant
        /// voltages, with the same unit1 and unit2 split, so logged and instant voltages land under
        /// the same ids.
        /// </summary>
        int GetQsualityCode(ushort code)
        {
            switch (code)
            {
                case 0x1600://DEMAND_CURRENT_A = ;
                    return 0;
                case 0x1601://DEMAND_CURRENT_B = ;
                    return 0;
                case 0x1602://DEMAND_CURRENT_C = ;
                    return 0;
                case 0x1603://DEMAND_CURRENT_AVG = ;
                    return 0;
                case 0x1604://DEMAND_VOLTAGE_AB_AVG = ;
                    return 0;
                case 0x1605://DEMAND_VOLTAGE_BC_AVG = ;
                    return 0;
                case 0x1609://DEMAND_KW = ;
                    return 0;
                case 0x160A://DEMAND_KVAR = ;
                    return 0;
                case 0x160B://DEMAND_KVA = ;
                    return 0;
                case 0x1700://IMPORT_ACTIVE_ENERGY = ;
                    return 326;
                case 0x1701://EXPORT_ACTIVE_ENERGY = ;
                    return 327;
                case 0x1704://IMPORT_REACTIVE_ENERGY = ;
                    return 328;
                case 0x1705://EXPORT_REACTIVE_ENERGY = ;
                    return 329;
                case 0x1708://TOTAL_KVAH = ;
                    return 0;
                case 0x1001://FREQUENCY = ;
                    return 0;
                case 0x1002://LINES_ORDER = ;
                    return 7;
                case 0x0c00://VOLTAGE_AN = ;
                    return 11;
                case 0x0c01://VOLTAGE_BN = ;
                    return 12;
                case 0x0c02://VOLTAGE_CN = ;
                    return 13;
                case 0x0c03://VOLTAGE_AVG_LN = ;
                    return 8;
                case 0x0c04://VOLTAGE_AB = ;
                    return 9;
                case 0x0c05://VOLTAGE_BC = ;
                    return 10;
                case 0xf00:
                    return 334;
                case 0xf01:
                    return 335;
                case 0xf02:
                    return 389;
                case 0xf03:
                    return 390;
                case 0xc12:
                    return 0;
                case 0xc13:
                    return 0;
                case 0xc14:
                    return 0;
                case 0xc15:
                    return 0;
                case 0xc16:
                    return 0;
                case 0xc17:
                    return 0;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Multiplier applied to a raw quality-log integer before storage, paired with
        /// GetQsualityCode by code. The unit fields come from HandShake: with PT ratio 1, code
        /// 0x0c00 uses unit1 0.1, so a raw 2305 is stored as 230.5. Code 0x1002 always uses 0.01,
        /// so 5000 becomes 50. Codes not listed keep the raw value.
        /// </summary>
        double GetParamKoef(UInt16 code)
        {
            switch (code)
            {
                case 0x1600://DEMAND_CURRENT_A = ;
                    return 1;
                case 0x1601://DEMAND_CURRENT_B = ;
                    return 1;
                case 0x1602://DEMAND_CURRENT_C = ;
                    return 1;
                case 0x1603://DEMAND_CURRENT_AVG = ;
                    return 1;
                case 0x1604://DEMAND_VOLTAGE_AB_AVG = ;
                    return 1;
                case 0x1605://DEMAND_VOLTAGE_BC_AVG = ;
                    return 1;
                case 0x1609://DEMAND_KW = ;
                    return 1;
                case 0x160A://DEMAND_KVAR = ;
                    return 1;
                case 0x160B://DEMAND_KVA = ;
                    return 1;
                case 0x1700://IMPORT_ACTIVE_ENERGY = ;
                    return 1;
                case 0x1701://EXPORT_ACTIVE_ENERGY = ;
                    return 1;
                case 0x1704://IMPORT_REACTIVE_ENERGY = ;
                    return 1;
                case 0x1705://EXPORT_REACTIVE_ENERGY = ;
                    return 1;
                case 0x1708://TOTAL_KVAH = ;
                    return 1;
                case 0x1001://FREQUENCY = ;
                    return unit2;
                case 0x1002://LINES_ORDER = ;
                    return 0.01;
                case 0x0c00://VOLTAGE_AN = ;
                    return unit1;
                case 0x0c01://VOLTAGE_BN = ;
                    return unit1;
                case 0x0c02://VOLTAGE_CN = ;
                    return unit1;
                case 0x0c03://VOLTAGE_AVG_LN = ;
                    return unit2;
                case 0x0c04://VOLTAGE_AB = ;
                    return unit2;
                case 0x0c05://VOLTAGE_BC = ;
                    return unit2;
                case 0xf00:
                    return unit3;
                case 0xf01:
                    return unit3;
                case 0xf02:
                    return unit3;
                case 0xf03:
                    return 0.001;
                case 0xc12:
                    return 1;
                case 0xc13:
                    return 1;
                case 0xc14:
                    return 1;
                case 0xc15:
                    return 1;
                case 0xc16:
                    return 1;
                case 0xc17:
                    return 1;
                default:
                    return 1;
            }
        }
        /// <summary>
        /// Each pass of the loop is one attempt. A null reply or a caught exception uses up that
        /// attempt, and the next attempt starts again from the serial read. The only ways out are
        /// setting handshake and breaking, or running out of attempts.
        /// </summary>
        public override void HandShake(int repeat)
        {
            while (repeat-- > 0)
            {
                try
                {
                    object[] responce;
                    // Four registers from 0xB400 are decoded as two 32-bit values: the serial
                    // number, then a model code that the switch maps to a family. PM130 codes also
                    // disable the time request.
                    responce = mb.sendRequest(0x03, 0xB400, 4, typeof(uint), typeof(UInt32));
                    if (responce == null)
                    {
                        continue;
                    }
                    MeterSerial = (uint)responce[0];
                    switch ((uint)responce[1])
                    {
                        case 17500:
                        case 17510:
                            meterType = MeterType.PM175;
                            break;
                        case 18000:
                            meterType = MeterType.PM180;
                            break;
                        case 13300:
                        case 13330:
                            meterType = MeterType.EM133;
                            break;
                        case 13010:
                        case 13011:
                        case 13020:
                        case 13030:
                        case 13031:
                        case 13032:
                            meterType = MeterType.PM130;
                            useTimeRequest = false;
                            break;
                        default:
                            meterType = MeterType.XZ;
                            break;
                    }
                    WWErrors.ToConsole($"{Properties.CommonResource.logMeterSerial}{MeterSerial} ({(uint)responce[1]} - {meterType.ToString()})", this);
                    // The model name is cached in AP_SATEC_MODEL; once it is stored, later
                    // handshakes take it from there and skip the raw read.
                    string model = "";
                    if (MeterParam.ContainsKey("AP_SATEC_MODEL") &&
                        MeterParam["AP_SATEC_MODEL"].ToString() != "")
                    {
                        model = MeterParam["AP_SATEC_MODEL"].ToString();
                    }
                    else
                    {
                        // Raw read of six registers holding 12 bytes of text. The text follows the
                        // slave, function and byte-count bytes, and in Modbus TCP 6 more header
                        // bytes come first, hence offset 3 or 9.
                        byte[] r = mb.sendRequest(mb.Slave, 0xb404, 6, 0x03, (mb.useModbusTCP ? 4 : 0) + 6 + 11);
                        byte[] rt = new byte[12];
                        Array.Copy(r, (mb.useModbusTCP ? 6 : 0) + 3, rt, 0, 12);

                        // Swaps the two bytes inside each register before decoding, so raw bytes
                        // "BADC" become "ABCD". Trailing NUL padding is trimmed after the decode.
                        byte[] rt11 = rt.Select((value, index) => new { value, line = index / 2 }).GroupBy(x => x.line).SelectMany(x => x.Select(b => b.value).Reverse()).ToArray();
                        model = Encoding.UTF8.GetString(rt11, 0, 12).TrimEnd('\0');
                        SetMeterParam("AP_SATEC_MODEL", model);
                    }
                    WWErrors.ToConsole("Device model = " + model, this);

                    double pt = 0,ct =0 , uv = 0, uc = 0;
                    // AP_SATEC_SCALE caches the four ratios as pt:ct:uv:uc. Only a value with
                    // exactly four colon-separated parts is used; otherwise the registers are read
                    // and the cache is rewritten.
                    if (MeterParam.ContainsKey("AP_SATEC_SCALE") &&
                        MeterParam["AP_SATEC_SCALE"].ToString() != "" &&
                        MeterParam["AP_SATEC_SCALE"].ToString().Split(':').Length == 4)
                    {
                        pt = double.Parse(MeterParam["AP_SATEC_SCALE"].ToString().Split(':')[0]);
                        ct = double.Parse(MeterParam["AP_SATEC_SCALE"].ToString().Split(':')[1]);
                        uv = double.Parse(MeterParam["AP_SATEC_SCALE"].ToString().Split(':')[2]);
                        uc = double.Parse(MeterParam["AP_SATEC_SCALE"].ToString().Split(':')[3]);
                    }
                    else
                    {
                        // PM180 keeps the PT ratio and CT primary at 0xB481, other models at
                        // 0x901. PT is held in tenths, so a raw 10 gives pt 1.0 and a raw 1000
                        // gives 100.
                        if (meterType == MeterType.PM180)
                        {
                            responce = mb.sendRequest(0x03, 0xB481, 2, typeof(UInt16), typeof(UInt16));
                        }
                        else
                        {
                            responce = mb.sendRequest(0x03, 0x901, 2, typeof(UInt16), typeof(UInt16));
                        }
                        if (responce == null)
                        {
                            continue;
                        }
                        pt = (UInt16)responce[0] * 0.1;
                        ct = (UInt16)responce[1];
                        // 0xF2 holds the voltage scale and then the current scale; the current
                        // scale is in tenths.
                        responce = mb.sendRequest(0x03, 0xF2, 2, typeof(UInt16), typeof(UInt16));
                        if (responce == null)
                        {
                            continue;
                        }
                        uv = (UInt16)responce[0];
                        uc = (UInt16)responce[1] * 0.1;
                        SetMeterParam("AP_SATEC_SCALE", pt.ToString() + ":" + ct.ToString() + ":" + uv.ToString() + ":" + uc.ToString());
                    }
                    WWErrors.ToConsole("Voltage scale = " + uv.ToString() + " Current scale = " + uc.ToString() + " PT ratio = " + pt.ToString() + " CT primary current = " + ct.ToString(), this);
                    // Only the PT ratio picks the units: pt exactly 1 gives unit1 0.1 and unit3
                    // 0.001, and any other ratio, such as 100, gives 1 for both. unit2 is 0.01 in
                    // every case. uv, uc and ct only go to the log and the cache.
                    unit1 = (pt == 1 ? 0.1 : 1);
                    unit2 = 0.01;
                    unit3 = (pt == 1 ? 0.001 : 1);

                    // Only PM130 and EM133 read register 0xF6. Float registers are selected when
                    // its low two bits equal 1, so 0x0001 and 0x0005 set the flag and 0x0003 does
                    // not.
                    if (meterType == MeterType.PM130 || meterType == MeterType.EM133)
                    {
                        responce = mb.sendRequest(0x03, 0xF6, 1, typeof(UInt16));
                        isFloarRegisterType = (((UInt16)responce[0]) & 3) == 1;
                    }
                    handshake = true;
                    break;
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, ex);
                }
            }
            // After a successful break, repeat is zero or more. It ends below 0 only when the loop
            // ran out because every attempt failed.
            if (repeat < 0)
            {
                throw new Exception(Properties.CommonResource.cHandshakeNikError);
            }
        }


        /// <summary>
        /// Reads the meter clock at 0xB550 as a 32-bit count of seconds since 1970 and returns it
        /// without time-zone conversion. A null reply is turned into an exception, so it surfaces
        /// as the same wrapped error as a failed read.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                object[] responce = mb.sendRequest(0x03, 0xB550, 2, typeof(UInt32));
                if (responce == null)
                {
                    throw new Exception();
                }
                return Unix2Date((uint)responce[0], false);
            }
            catch (Exception ex)
            {
                throw (WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cReadDateTimeError));
            }
        }

        public override void SetTime(DateTime newTime)
        {
        }


        /// <summary>
        /// Reads the interval energy log and stores each record as an interval row. A record in the
        /// first interval of the day is stored a second time, in the form that sets the autoread
        /// flag. The second command word is 2 throughout, the slot LoadQualityParams fills with 1
        /// and 2. Values are stored raw, unscaled.
        /// </summary>
        void LoadProfile()
        {
            bool recGrPOk = false;
            bool recAuOk = false;
            // Modbus TCP replies carry 6 more leading bytes, so every byte offset into res below
            // is shifted by addrOffset.
            int addrOffset = mb.useModbusTCP ? 6 : 0;
            try
            {
                // Start point: the time GetLastDataGrPokazV2 returns for this device and port,
                // moved forward below to the meter's date when that date is later.
                DateTime dt = GetLastDataGrPokazV2(IdDevice, PortID);

                // A command written at 0xFDB0 is answered at 0xFDB8. With a last word of 0 the
                // reply carries a date at byte 55; with 2, as further down, it carries the
                // parameter list.
                UInt16[] val10 = new UInt16[] { 9, 2, 0, 0xffff, 0, 0 };
                byte[] res = mb.writeRequest10(mb.Slave, 0xFDB0, 6, val10, 8);
                res = mb.sendRequest(0xFDB8, 40);
                UInt32 dt32 = modbus.GetValueUInt32Ext(res, 55 + addrOffset);
                DateTime dtMeter = Unix2Date(dt32, false);
                if (dtMeter > dt)
                {
                    dt = dtMeter;
                }
                WWErrors.ToConsole(Properties.CommonResource.cGetDataWith + " " + dt.ToString(), this);
                val10 = new UInt16[] { 9, 2, 0, 0xffff, 0, 2 };
                res = mb.writeRequest10(mb.Slave, 0xFDB0, 6, val10, 8);
                res = mb.sendRequest(0xFDB8, 26);
                // The parameter count sits at byte 21 and the 16-bit codes follow, one every 2
                // bytes. Their order fixes the order of values inside each record.
                int prmNum = modbus.GetValueUInt16(res, 21 + addrOffset);
                UInt16[] prmCode = new ushort[prmNum];
                for (int i = 0; i < prmNum; i++)
                {
                    prmCode[i] = modbus.GetValueUInt16(res, 21 + 2 + addrOffset + i * 2);
                }
                // The start time goes into words 8 and 9 of the command, low word first, so
                // 0x12345678 is sent as 0x5678 then 0x1234.
                dt32 = Date2Unix(dt, false);
                val10 = new UInt16[] { 7, 2, 0xffff, 0, 0, 0, 0, 0, (UInt16)(dt32 & 0xffff), (UInt16)(dt32 >> 16), 0, 0, 0, 0, 0, 0 };
                res = mb.writeRequest10(mb.Slave, 0xF690, 16, val10, 8);
                List<string> sqls = new List<string>();
                bool firstPrfl = true;
                DateTime recDt;
                UInt16 state;
                do
                {
                    // The first block is requested with the 6-word command 11, later blocks with
                    // the 4-word command 1; each request is followed by an 88-register read from
                    // 0xF6B0.
                    if (firstPrfl)
                    {
                        val10 = new UInt16[] { 11, 2, 0xffff, 0, 0, 0 };// First Prfl + first meter 
                        res = mb.writeRequest10(mb.Slave, 0xF690, 6, val10, 8);
                        firstPrfl = false;
                    }
                    else
                    {
                        val10 = new UInt16[] { 1, 2, 0xffff, 0 }; //Next recordset
                        res = mb.writeRequest10(mb.Slave, 0xF690, 4, val10, 8);
                    }
                    res = mb.sendRequest(0xF6B0, 88);
                    // recDt and state are reset for each block and end up holding the last record
                    // read, which the loop condition tests.
                    recDt = DateTime.MaxValue;
                    int end = addrOffset;
                    state = 0;
                    // A record is a 16-byte header, with state at offset 0 and time at offset 4,
                    // followed by one signed 32-bit value per parameter. With 4 parameters a
                    // record is 32 bytes, so end advances by 32, and a record is parsed only while
                    // 19 + end + 32 bytes still fit in res.
                    while (true)
                    {
                        if (19 + end + 16 + prmNum * sizeof(Int32) > res.Length)
                        {
                            break;
                        }
                        state = modbus.GetValueUInt16(res, 19 + end);
                        dt32 = modbus.GetValueUInt32Ext(res, 19 + end + 4);
                        recDt = Unix2Date(dt32, false);
                        // A state above 1 ends this block and, through the loop condition, the
                        // whole read; that record is not stored.
                        if (state > 1)
                        {
                            break;
                        }
                        // Interval number within the day, counted from 1. With meterInterval 30,
                        // 13:45 gives 825 / 30 + 1 = 28, and 00:00 gives 1.
                        int cmd = (recDt.Hour * 60 + recDt.Minute) / meterInterval + 1;

                        for (int i = 0; i < prmNum; i++)
                        {
                            int code = GetCode(prmCode[i]);
                            if (code == 0 || code > 4)
                            {
                                continue;
                            }
                            int val = modbus.GetValueInt32Ext(res, 19 + end + 16 + i * 4);
                            sqls.Add(MainVar.MakeExecSQL("AddToData",
                              IdFider.ToString() + ", '" + recDt.ToString(MainVar.cDTime) + "', " +
                              (val).ToString("F5") + ", 1, 1, " +
                              code.ToString() + ", 30, 0, 255, 100," + cmd.ToString()));
                            recGrPOk = true;
                            // The record in interval 1 is also stored with 8 in place of 30 and
                            // interval 0, and only that sets recAuOk.
                            if (cmd == 1)
                            {
                                sqls.Add(MainVar.MakeExecSQL("AddToData",
                                  IdFider.ToString() + ", '" + recDt.ToString(MainVar.cDTime) + "', " +
                                  (val).ToString("F5") + ", 1, 1, " +
                                  code.ToString() + ", 8, 0, 255, 100,0"));
                                recAuOk = true;
                            }
                        }
                        end = 16 + prmNum * sizeof(Int32) + end;
                    }
                    // More than 100 statements are flushed mid-read, so a long backlog is saved in
                    // parts; the two flags are updated after each flush.
                    if (sqls.Count > 100)
                    {
                        queryResult = sqls.ToArray();
                        sqls = new List<string>();
                        ExecSqls();
                        GetAuOK = recAuOk;
                        GetGrPOK = recGrPOk;
                    }
                } while (state <= 1 && recDt.AddMinutes(meterInterval) <= DateTime.Now);
                // Flushes what is left; the flags change here only when something remains to
                // store.
                if (sqls.Count > 0)
                {
                    queryResult = sqls.ToArray();
                    ExecSqls();
                    GetAuOK = recAuOk;
                    GetGrPOK = recGrPOk;
                }
            }
            catch (Exception ex)
            {
                string strErr = Capt + ": Помилка читання графіка показань";
                throw (WWErrors.CatchException(ex, true, true, strErr));
            }
        }
        /// <summary>
        /// Skips PM130 and unrecognised models. stepNum is set only after LoadProfile returns, and
        /// LoadProfile rethrows on failure, so a failed read lets LoadAutoreadProfile try again.
        /// </summary>
        public override void LoadProfileData()
        {
            if (meterType == MeterType.PM130 || meterType == MeterType.XZ) return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            LoadProfile();
            stepNum = 1;
        }
        /// <summary>
        /// Runs LoadProfile only when LoadProfileData has not completed, because one successful
        /// pass already writes the autoread rows.
        /// </summary>
        public override void LoadAutoreadProfile()
        {
            if (meterType == MeterType.PM130 || meterType == MeterType.XZ) return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadAutoreadProfile, this);
            if (stepNum == 0) LoadProfile();
        }
        /// <summary>
        /// Reads six 32-bit counters from 0x3980 and stores items 0, 1, 4 and 5 as channels 1 to 4,
        /// in the same form as LoadProfile's first-interval rows: 8 and interval 0. Every row is
        /// stamped with the request time. Values are written raw, and a null reply fails inside the
        /// try and surfaces as the wrapped error.
        /// </summary>
        public override void LoadArchiveData()
        {
            if (meterType == MeterType.PM130 || meterType == MeterType.XZ) return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);
            try
            {
                List<string> sqls = new List<string>();
                DateTime dtReq;
                dtReq = DateTime.Now;
                object[] responce = mb.sendRequest(0x03, 0x3980, 12, typeof(UInt32), typeof(UInt32), typeof(UInt32), typeof(UInt32),
                    typeof(UInt32), typeof(UInt32));
                sqls.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,1,8,0,255,100,0", IdFider, dtReq.ToString(MainVar.cDTime), (UInt32)responce[0])));
                sqls.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,2,8,0,255,100,0", IdFider, dtReq.ToString(MainVar.cDTime), (UInt32)responce[1])));
                sqls.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,3,8,0,255,100,0", IdFider, dtReq.ToString(MainVar.cDTime), (UInt32)responce[4])));
                sqls.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,4,8,0,255,100,0", IdFider, dtReq.ToString(MainVar.cDTime), (UInt32)responce[5])));
                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                string strErr = Capt + Properties.CommonResource.cLoadCurrentError;
                throw (WWErrors.CatchException(ex, true, true, strErr));
            }
        }

        /// <summary>
        /// Stores instant values through AddToQuality under one request time. It runs for every
        /// model, since there is no meterType check, and it depends on HandShake for
        /// isFloarRegisterType and the unit factors.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
            try
            {
                List<string> sqls = new List<string>();
                DateTime dtReq;
                dtReq = DateTime.Now;
                // The float branch reads the block at 0x3400 in four pieces of 12, 12, 6 and 6
                // registers at 0x3400, 0x340c, 0x3418 and 0x341e. Together they span the same 36
                // registers the integer branch reads in one request. Floats are stored without
                // scaling.
                if (isFloarRegisterType)
                {
                    object[] responce;
                    responce = mb.sendRequest(0x03, 0x3604, 2, Enumerable.Repeat(typeof(float), 1).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (7).ToString() + ","
                        + ((float)responce[0]).ToString("F2")));
                    responce = mb.sendRequest(0x03, 0x3400, 12, Enumerable.Repeat(typeof(float), 6).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (11).ToString() + ","
                        + ((float)responce[0]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (12).ToString() + ","
                        + ((float)responce[1]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (13).ToString() + ","
                        + ((float)responce[2]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (8).ToString() + ","
                        + ((float)responce[3]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (9).ToString() + ","
                        + ((float)responce[4]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (10).ToString() + ","
                        + ((float)responce[5]).ToString("F5")));


                    responce = mb.sendRequest(0x03, 0x340c, 12, Enumerable.Repeat(typeof(float), 6).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (1).ToString() + ","
                        + ((float)responce[0]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (2).ToString() + ","
                        + ((float)responce[1]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (3).ToString() + ","
                        + ((float)responce[2]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (19).ToString() + ","
                        + ((float)responce[3]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (20).ToString() + ","
                        + ((float)responce[4]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (21).ToString() + ","
                        + ((float)responce[5]).ToString("F5")));


                    responce = mb.sendRequest(0x03, 0x3418, 6, Enumerable.Repeat(typeof(float), 3).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (4).ToString() + ","
                        + ((float)responce[0]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (5).ToString() + ","
                        + ((float)responce[1]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (6).ToString() + ","
                        + ((float)responce[2]).ToString("F5")));

                    responce = mb.sendRequest(0x03, 0x341e, 6, Enumerable.Repeat(typeof(float), 3).ToArray());
                    // Cos2Angle turns the three power factors into angles, stored with two
                    // decimals.
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (14).ToString() + ","
                        + MeterDevice.Cos2Angle((float)responce[0]).ToString("F2")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (15).ToString() + ","
                        + MeterDevice.Cos2Angle((float)responce[1]).ToString("F2")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (16).ToString() + ","
                        + MeterDevice.Cos2Angle((float)responce[2]).ToString("F2")));


                    // Ids 22 to 25 come from 0x3580 only in this branch; the integer branch builds
                    // ids 22 to 24 as phase sums and writes no id 25.
                    responce = mb.sendRequest(0x03, 0x3580, 8, Enumerable.Repeat(typeof(float), 4).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (22).ToString() + ","
                        + ((float)responce[0]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (23).ToString() + ","
                        + ((float)responce[1]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (24).ToString() + ","
                        + ((float)responce[2]).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (25).ToString() + ","
                        + ((float)responce[3]).ToString("F5")));
                }
                else
                {
                    object[] responce;
                    // Id 7 is a 32-bit count in hundredths, so a raw 5002 is stored as 50.02.
                    responce = mb.sendRequest(0x03, 0x3604, 2, Enumerable.Repeat(typeof(UInt32), 1).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (7).ToString() + ","
                        + (((UInt32)responce[0]) * 0.01).ToString("F2")));
                    // The 36 registers give 18 values. The first six are unsigned voltages, scaled
                    // by unit1 for ids 11 to 13 and by unit2 for ids 8 to 10. Next come three
                    // groups of three signed values scaled by unit3, and last three power factors.
                    responce = mb.sendRequest(0x03, 0x3400, 36, Enumerable.Repeat(typeof(UInt32), 6).Concat(Enumerable.Repeat(typeof(Int32), 18 - 6)).ToArray());
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (11).ToString() + ","
                        + (((UInt32)responce[0]) * unit1).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (12).ToString() + ","
                        + (((UInt32)responce[1]) * unit1).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (13).ToString() + ","
                        + (((UInt32)responce[2]) * unit1).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (8).ToString() + ","
                        + (((UInt32)responce[3]) * unit2).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (9).ToString() + ","
                        + (((UInt32)responce[4]) * unit2).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (10).ToString() + ","
                        + (((UInt32)responce[5]) * unit2).ToString("F5")));

                    // Each group of three is also summed before scaling: raw 100, 120 and 80 with
                    // unit3 0.001 store 0.10000, 0.12000 and 0.08000, plus 0.30000 under id 22.
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (1).ToString() + ","
                        + (((Int32)responce[6]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (2).ToString() + ","
                        + (((Int32)responce[7]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (3).ToString() + ","
                        + (((Int32)responce[8]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (22).ToString() + ","
                        + (((Int32)(responce[6]) + (Int32)(responce[7]) + (Int32)(responce[8])) * unit3).ToString("F5")));


                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (19).ToString() + ","
                        + (((Int32)responce[9]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (20).ToString() + ","
                        + (((Int32)responce[10]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (21).ToString() + ","
                        + (((Int32)responce[11]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (23).ToString() + ","
                        + (((Int32)(responce[9]) + (Int32)(responce[10]) + (Int32)(responce[11])) * unit3).ToString("F5")));


                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (4).ToString() + ","
                        + (((Int32)responce[12]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (5).ToString() + ","
                        + (((Int32)responce[13]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (6).ToString() + ","
                        + (((Int32)responce[14]) * unit3).ToString("F5")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (24).ToString() + ","
                        + (((Int32)(responce[12]) + (Int32)(responce[13]) + (Int32)(responce[14])) * unit3).ToString("F5")));


                    // Power factors arrive in thousandths, so a raw 950 becomes 0.95 before
                    // Cos2Angle.
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (14).ToString() + ","
                        + MeterDevice.Cos2Angle((Int32)responce[15] * 0.001).ToString("F2")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (15).ToString() + ","
                      + MeterDevice.Cos2Angle((Int32)responce[16] * 0.001).ToString("F2")));
                    sqls.Add(MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + ",'" + dtReq.ToString(MainVar.cDTime) + "'," + (16).ToString() + ","
                      + MeterDevice.Cos2Angle((Int32)responce[17] * 0.001).ToString("F2")));

                }
                // One ExecSqls call stores the whole set, so an exception during the reads leaves
                // nothing from this call stored.
                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                string strErr = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw (WWErrors.CatchException(ex, true, true, strErr));
            }
        }

        /// <summary>
        /// Reads the quality log with the same command sequence as LoadProfile, once with 1 and
        /// once with 2 in the second command word. Each mapped column is stored through
        /// AddToQuality after scaling with GetParamKoef.
        /// </summary>
        public override void LoadQualityParams()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
                // Starting one interval after the last stored quality time avoids reading that
                // record again; both passes start from this same dt.
                DateTime dt = GetLastDataQualityGrParam(IdDevice, PortID).AddMinutes(meterInterval);

                for (ushort type = 1; type <= 2; type++)
                {
                    // dtMonitor belongs to each pass, so a later meter date found in pass 1 does
                    // not move the start of pass 2.
                    DateTime dtMonitor = dt;
                    UInt16[] val10 = new UInt16[] { 9, type, 0, 0xffff, 0, 0 };
                    byte[] res = mb.writeRequest10(mb.Slave, 0xFDB0, 6, val10, 8);
                    res = mb.sendRequest(0xFDB8, 40);
                    // As in LoadProfile, these offsets are shifted by the TCP framing bytes when
                    // Modbus TCP is used.
                    int addrOffset = mb.useModbusTCP ? 6 : 0;
                    UInt32 dt32 = modbus.GetValueUInt32Ext(res, 55 + addrOffset);
                    DateTime dtMeter = Unix2Date(dt32, false);
                    if (dtMeter > dtMonitor)
                    {
                        dtMonitor = dtMeter;
                    }

                    WWErrors.ToConsole(Properties.CommonResource.cGetDataWith + " " + dtMonitor.ToString(), this);
                    val10 = new UInt16[] { 9, type, 0, 0xffff, 0, 2 };
                    res = mb.writeRequest10(mb.Slave, 0xFDB0, 6, val10, 8);
                    res = mb.sendRequest(0xFDB8, 26);
                    // Same layout as in LoadProfile: the count at byte 21 and the codes from byte
                    // 23 onward.
                    int prmNum = modbus.GetValueUInt16(res, 21 + addrOffset);
                    UInt16[] prmCode = new ushort[prmNum];
                    for (int i = 0; i < prmNum; i++)
                    {
                        prmCode[i] = modbus.GetValueUInt16(res, 23 + addrOffset + i * 2);
                        // With useDump set, each code is logged in hex, so the meter's column
                        // order can be checked against GetQsualityCode.
                        if (useDump)
                        {
                            WWErrors.ToConsole("Parameter " + i.ToString() + " code : 0x" + prmCode[i].ToString("X4"), this);
                        }
                    }
                    dt32 = Date2Unix(dtMonitor, false);
                    val10 = new UInt16[] { 7, type, 0xffff, 0, 0, 0, 0, 0, (UInt16)(dt32 & 0xffff), (UInt16)(dt32 >> 16), 0, 0, 0, 0, 0, 0 };
                    res = mb.writeRequest10(mb.Slave, 0xF690, 16, val10, 8);
                    List<string> sqls = new List<string>();
                    bool firstPrfl = true;
                    // Unlike LoadProfile, recDt is not reset per block, so the loop condition
                    // tests the last record time seen in any block of this pass.
                    DateTime recDt = DateTime.MaxValue;
                    UInt16 state;
                    do
                    {
                        if (firstPrfl)
                        {
                            val10 = new UInt16[] { 11, type, 0xffff, 0, 0, 0 };// First Prfl + first meter 
                            res = mb.writeRequest10(mb.Slave, 0xF690, 6, val10, 8);
                            firstPrfl = false;
                        }
                        else
                        {
                            val10 = new UInt16[] { 1, type, 0xffff, 0 }; //Next recordset
                            res = mb.writeRequest10(mb.Slave, 0xF690, 4, val10, 8);
                        }
                        res = mb.sendRequest(0xF6B0, 88);
                        int end = addrOffset;
                        state = 0;
                        while (true)
                        {
                            if (19 + end + 16 + prmNum * sizeof(Int32) > res.Length)
                            {
                                break;
                            }
                            state = modbus.GetValueUInt16(res, 19 + end);
                            dt32 = modbus.GetValueUInt32Ext(res, 19 + end + 4);
                            recDt = Unix2Date(dt32, false);
                            if (state > 1)
                            {
                                break;
                            }
                            int cmd = (recDt.Hour * 60 + recDt.Minute) / meterInterval + 1;

                            for (int i = 0; i < prmNum; i++)
                            {
                                // Columns mapped to 0 are skipped and the rest are scaled; for
                                // example, code 0xf03 multiplies the raw value by 0.001 before
                                // storage.
                                int code = GetQsualityCode(prmCode[i]);
                                if (code == 0)
                                {
                                    continue;
                                }
                                double val = modbus.GetValueInt32Ext(res, 19 + end + 16 + i * 4) * GetParamKoef(prmCode[i]);
                                sqls.Add(MainVar.MakeExecSQL("AddToQuality",
                                  IdFider.ToString() + ",'" + recDt.ToString(MainVar.cDTime) + "'," +
                                  code.ToString() + "," + val.ToString()));
                            }
                            end = 16 + prmNum * sizeof(Int32) + end;
                        }
                        // Batches of more than 100 statements are flushed during the read, so a
                        // long backlog is saved in parts.
                        if (sqls.Count > 100)
                        {
                            queryResult = sqls.ToArray();
                            sqls = new List<string>();
                            ExecSqls();
                        }
                    } while (state <= 1 && recDt.AddMinutes(meterInterval) <= DateTime.Now);
                    // The rest of each pass is flushed before the next pass starts, so pass 1 is
                    // stored even if pass 2 then fails.
                    if (sqls.Count > 0)
                    {
                        queryResult = sqls.ToArray();
                        ExecSqls();
                    }
                }
            }
            catch (Exception ex)
            {
                throw (WWErrors.CatchException(ex, true, true, Properties.CommonResource.cQPReadError));
            }
        }

        public override void LoadLogEventData()
        {
        }
    }
}
