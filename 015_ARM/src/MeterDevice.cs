/*
 * Abstract base for meter drivers. Its constructor reads one meter's row and the related tables
 * into connection, timeout, sync, channel, zone and parameter settings, and binds the meter to its
 * connection's port and link units. Subclasses supply the handshake and the profile, archive,
 * energy and journal readers. The MakeSql_ helpers return statement text, and statements placed in
 * queryResult are sent by the ExecSqls family. The static GetLastDate family works out the date to
 * resume reading from, limited by a per-table depth from GetDeep, and Remote runs queued remote
 * commands and writes their joined result to remotetasks.
 */
using System;
using Npgsql;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ARM
{
    /// <summary>
    /// Áàçîâûé êëàññ äëÿ ðàáîòû ñ÷åò÷èêîâ
    /// </summary>
    public abstract class MeterDevice : Device
    {
        /// <summary>
        /// Êîëè÷åñòâî ïîïûòîê âûçîâåòñÿ ïðè ÷òåíèè ñ ÒÑÎÂ
        /// </summary>
        private readonly byte repeat = 10;
        /// <summary>
        /// Ñîñòîÿíèå ÷òåíèÿ.
        /// </summary>
        public string[] queryResult = new string[1];

        public bool isNeedPortConnect = true;
        /// <summary>
        /// Cleared by the constructor when the serial is listed in the NoGetTimeMeters config
        /// setting.
        /// </summary>
        public bool useTimeRequest = true;

        /// <summary>
        /// Per-meter dump flag, set in the constructor from the USE_DUMP meter parameter.
        /// </summary>
        private bool _useDump;
        public bool useDump
        {
            // Dumping is on if this meter's flag or either config dump flag is set, so assigning
            // false cannot turn it off while a config flag is on.
            get { return _useDump || Config.Instance.useDump_ || Config.Instance.useDump; }
            set { _useDump = value; }
        }

        private bool _showSqls;
        public bool showSqls
        {
            // Same rule as useDump: the config flag overrides a local false.
            get { return _showSqls || Config.Instance.showSqls; }
            set { _showSqls = value; }
        }
        /// <summary>
        /// Òàéìàóò ÷òåíèÿ (ìñ)
        /// </summary>
        private readonly uint readTimeout;
        /// <summary>
        /// Fixed after construction: taken from readTm, or 10000 when any of the four timeout
        /// columns fails to parse.
        /// </summary>
        public uint ReadTimeout
        {
            get { return readTimeout; }
        }
        /// <summary>
        /// Òàéìàóò çàïèñè (ìñ)
        /// </summary>
        private readonly uint writeTimeout;
        /// <summary>
        /// Taken from writeTm; it falls back to 1000 together with the other timeouts.
        /// </summary>
        public uint WriteTimeout
        {
            get { return this.writeTimeout; }
        }

        /// <summary>
        /// Çàäåðæêà ìåæäó ïåðåäà÷åé çàïðîñà è ÷òåíèåì îòâåòà (ìñ)
        /// </summary>
        private readonly uint delayHD;
        /// <summary>
        /// Taken from writedelay, default 250; CheckEcho passes it to Port.Write along with the
        /// write timeout.
        /// </summary>
        public uint DelayHD
        {
            get { return delayHD; }
        }

        /// <summary>
        /// After construction this equals FuncClass.GetConnectCount(); the initializer value 10
        /// holds only until the constructor replaces it.
        /// </summary>
        public byte Repeat
        {
            get { return repeat; }
        }

        /// <summary>
        /// Picks the retry count by precedence: the HANDHSAKE_REPEAT meter parameter (repeatDop)
        /// first, then the caller's hardRepeat, then Repeat. Zero means "not set" at each level, so
        /// repeatDop 0 and hardRepeat 3 gives 3, and both 0 gives Repeat.
        /// </summary>
        public byte GetRepeat(byte hardRepeat)
        {
            if (repeatDop > 0)
                return repeatDop;

            if (hardRepeat > 0)
                return hardRepeat;

            return Repeat;
        }

        /// <summary>
        /// False when needsync is not "1", when minsync/maxsync are unusable, or after DoSynchroTry
        /// ran before 06:00 on a clock-change day.
        /// </summary>
        public bool UseSync
        {
            get { return useSync; }
        }

        /// <summary>
        /// Upper bound passed to CompareTimes; it is 300 when the configured pair is invalid.
        /// </summary>
        public int MaxSync
        {
            get { return maxSync; }
        }

        public int deviceType;

        /// <summary>deviceType of the importers: the meters whose data they take.</summary>
        public static class Role
        {
            public const int Consumer = 0;
        }

        private modbus _modbus;
        /// <summary>The Modbus master over this meter's port (drivers that frame their own requests take its CRC).</summary>
        protected modbus modbus
        {
            // Created on first use with this meter and reused after that.
            get { return _modbus ?? (_modbus = new modbus(this)); }
        }

        /// <summary>This meter, for the log lines of drivers that name it so.</summary>
        protected Device Device
        {
            get { return this; }
        }
        /// <summary>
        /// Taken from the IdDevice column and exposed through IdConnect.
        /// </summary>
        private readonly int idConnect;
        /// <summary>
        /// Bit mask of channels dr 1–4, where bit 0 is dr 1 and bit 3 is dr 4. It is 0x0F when
        /// channel loading fails.
        /// </summary>
        public int drMeter;
        /// <summary>
        /// Parsed from dt_start as text, and DateTime with ticks 0 when the column is missing or
        /// unparsable. startDate is filled from the same column separately by a direct cast.
        /// </summary>
        protected DateTime setDate;
        /// <summary>
        /// Serial text. CheckSerial compares it numerically with MeterSerial, and the
        /// NoGetTimeMeters check matches it as text.
        /// </summary>
        public string nMeter;
        /// <summary>
        /// CheckSerial compares this with nMeter; this class never fills it.
        /// </summary>
        public ulong MeterSerial;
        /// <summary>
        /// The CallNum column, or the last two characters of the serial when CallNum is blank.
        /// NChannel is read from it.
        /// </summary>
        protected string nCall;
        /// <summary>
        /// Meter parameters by name: t_schetParam rows first, then node parameters only for names
        /// not already present.
        /// </summary>
        public Hashtable MeterParam = new Hashtable();
        /// <summary>
        /// Feeder parameters with the same precedence; the constructor reads ZONE_OFFSET, ZONE_DST
        /// and ZONE_SUT from it.
        /// </summary>
        public Hashtable FiderParam = new Hashtable();
        protected Hashtable HTConfig = new Hashtable();
        protected DateTime DTChangeProgram = new DateTime(1, 1, 1);
        /// <summary>
        /// Parsed from nCall in the constructor; it stays 0 when parsing fails.
        /// </summary>
        private readonly byte nChannel;
        /// <summary>
        /// "0000" when the passw column is empty, otherwise the passw text passed through
        /// decryptPassword.
        /// </summary>
        protected string password;

        /// <summary>
        /// Ñîåäèíåíèå ñ ñ÷åò÷èêîì: 0 - Âûêë 1 - Ïðÿìîå(â òîì ÷èñëå è îïòè÷åñêîå), 2 - Ìîäåì, 3 - GPRS, 4 - Ñîåäèíåíèå ÷åðåç GSM ìîäåì
        /// </summary>
        protected int physicalConnectionType;

        /// <summary>
        /// Êîëè÷åñòâî ïîïûòîê ïîâòîðà ñèíõðîíèçàöèè
        /// </summary>
        protected uint handHTimeOut;

        /// <summary>
        /// Set only in the constructor from HANDHSAKE_REPEAT; 0 means GetRepeat applies no
        /// override.
        /// </summary>
        protected readonly byte repeatDop = 0;

        protected bool useSync;
        /// <summary>
        /// Remote answers "error5" while this is false, and Close clears it.
        /// </summary>
        public bool handshake;
        /// <summary>
        /// PC time minus meter time in seconds. It is NaN until GetTimeSmart first asks the meter.
        /// </summary>
        public double TimeDiff = double.NaN;
        /// <summary>
        /// These defaults are replaced in the constructor by minsync/maxsync, or by 15/300 when
        /// those are invalid.
        /// </summary>
        protected int maxSync = 600;
        protected int minSync = 5;
        /// <summary>
        /// Remote sets this before a SetMeterTime command calls SetTime.
        /// </summary>
        protected bool isManualSetTime = false;
        /// <summary>
        /// Remote sets it to false after processing, whether the commands succeed or fail.
        /// </summary>
        public bool isRequestErrors = true;

        /// <summary>
        /// Remote does nothing and returns false unless this is true.
        /// </summary>
        public bool UseRemoteCommand = false;
        /// <summary>
        /// Remote runs these in list order, and each adds one entry to the '#'-joined result.
        /// </summary>
        public List<ecRemote.RequestType> RemoteCommands = new List<ecRemote.RequestType>();
        /// <summary>
        /// Argument for each command that needs one. Remote reads it by command key, and a missing
        /// key throws, so the session result becomes "error3".
        /// </summary>
        public Dictionary<ecRemote.RequestType, object> RemoteCommandsParams = new Dictionary<ecRemote.RequestType, object>();



        /// <summary>
        /// These read flags are filled in the constructor from the per-port extended parameters,
        /// several of them by reference through GetMeterExtParams.
        /// </summary>
        public bool readGr = true;
        public bool readAu = true;
        public bool readJr = true;
        public bool readMu = true;
        public bool readGrP = true;
        public bool readCurDay = true;
        public bool readCurrent = true;
        public bool readQualityParams = false;
        /// <summary>
        /// When true, LoadLogEventDataSmart skips reading once the journal already reaches today.
        /// </summary>
        public bool ReadJrOneTimeInDay = false;
        public bool MultimMonitor = false;
        public bool MultimMonitorOnly = false;// Òîëüêî ÷òåíèå ìóëüòèìîíèòîðà

        /// <summary>
        /// Success flags for each read stage. LoadAutoreadProfile, LoadQualityParams and
        /// LoadLogEventDataSmart set their own flags here.
        /// </summary>
        public bool ReadAuOK = false;
        public bool ReadCurOK = false;
        public bool ReadGrOK = false;
        public bool ReadGrPOK = false;
        public bool ReadMuOK = false;
        public bool ReadJrOK = false;
        public bool ReadQualityParamsOK = false;


        /// <summary>
        /// Set by SaveCurrentAu when it queues rows: GetGrPOK for any accepted value, and GetAuOK
        /// only for the first interval of the day.
        /// </summary>
        public bool GetAuOK;
        public bool GetGrOK;
        public bool GetGrPOK;

        public bool NeedCalcGR = false;
        public bool NeedCalcGRP = false;
        
        public bool OnlyCurrent = false;
        public int logSession = -1;
        /// <summary>
        /// Taken from idPorts. It is the port key for extended parameters, depth lookups and the
        /// channel flags in LoadChannels2.
        /// </summary>
        public int PortID = -1;
        /// <summary>
        /// The dr numbers 1–4 enabled in drMeter, added in ascending order when built from the
        /// mask.
        /// </summary>
        protected List<int> drMeterList = new List<int>();

        public int maxTimeDx = Config.Instance.SyncMaxTimeDiff;
        /// <summary>
        /// PC daylight-saving state at construction time; nothing here updates it later.
        /// </summary>
        public bool IsDaylightSavingTime = DateTime.Now.IsDaylightSavingTime();
        /// <summary>
        /// 04:00, the time of day that CheckSummerToWinterTime watches for on the changeover day.
        /// </summary>
        protected TimeSpan SummerToWinterTime = new TimeSpan(0, 4, 0);
        /// <summary>
        /// Stays 1 unless t_Schet.MeterKoef parses as a double.
        /// </summary>
        protected double MeterKoef = 1;
        /// <summary>
        /// Null until the constructor fills it, either from channels_get or with one entry per set
        /// bit of drMeter.
        /// </summary>
        public List<MeterChannel> meterChannels = null;
        /// <summary>
        /// Zone offset in minutes from ZONE_OFFSET. -1 turns both date conversions off, so an
        /// offset of exactly -1 minute cannot be expressed.
        /// </summary>
        protected int timeShift = -1;
        /// <summary>
        /// False when ZONE_DST is present and not "1"; the date conversions then shift one more
        /// hour while the PC is in DST.
        /// </summary>
        protected bool useDST = true;
        /// <summary>
        /// CheckSummerToWinterTime toggles this on each 04:00 stamp of the changeover day.
        /// </summary>
        protected bool isH25 = false;
        /// <summary>
        /// When garbageToBuf is set, ClearInputDataExt keeps the discarded bytes in garbageBuf and
        /// empties the list at the start of each call.
        /// </summary>
        protected bool garbageToBuf = false;
        protected List<byte> garbageBuf = null;
        /// <summary>
        /// The last DeviceLink found among the connection's units, or null.
        /// </summary>
        protected Device unit;
        /// <summary>
        /// The connection's first unit, cast to Port; comPort reads and writes it.
        /// </summary>
        protected Device intUnit;
        public MeterConfig meterConfig;
        /// <summary>
        /// Static: when set, every ExecSqls variant returns without touching the database.
        /// </summary>
        public static bool IsTestKey;

        /// <summary>
        /// Number of distinct zones in this month's season. It is 0 when ZONE_SUT is -1 and stays 3
        /// when the season lookup finds nothing.
        /// </summary>
        protected int zoneCount = 3;

        public List<int> SlavesReadGr = null;
        public List<int> SlavesReadAu = null;

        public DateTime? DataMinDate;
        /// <summary>
        /// CheckManualProfilePeriod reports a manual period only when both of these are set.
        /// </summary>
        public DateTime? StartPeriodDate;
        public DateTime? StopPeriodDate;

        /// <summary>
        /// Format placeholders: {0} is the row's dt, {1} the signal reference and {2} the new
        /// statedt. SetTU_Done uses the sendok=3 form.
        /// </summary>
        private const string sqlUpdateTu1 = "update d_valtu set sendok=1, statedt={2} where dt={0} and signalref={1}";
        private const string sqlUpdateTu3 = "update d_valtu set sendok=3, statedt={2} where dt={0} and signalref={1}";

        /// <summary>
        /// Each driver implements this; repeat is the retry count, which GetRepeat can supply.
        /// </summary>
        public abstract void HandShake(int repeat);

        /// <summary>A meter without a clock: the PC time stands in for it.</summary>
        public virtual DateTime GetTime() { return DateTime.Now; }

        public virtual void SetConnectParameters()
        {
        }

        /// <summary>
        /// Asks the meter only once. The first call stores PC-minus-meter seconds in TimeDiff and
        /// returns the meter time; later calls derive the meter time from the PC clock. Example: a
        /// meter 12 s behind gives TimeDiff 12, so later calls return Now minus 12 s. Setting
        /// TimeDiff back to NaN forces a new query.
        /// </summary>
        public DateTime GetTimeSmart()
        {
            if (double.IsNaN(TimeDiff))
            {
                var meterTime = GetTime();
                TimeDiff = (DateTime.Now - meterTime).TotalSeconds;
                return meterTime;
            }

            // Only as exact as the offset measured on the first call; meter drift after that is
            // not seen.
            return DateTime.Now.AddSeconds(-TimeDiff);
        }

        /// <summary>
        /// The default only reports that the command is not supported; drivers with a settable
        /// clock override it.
        /// </summary>
        public virtual void SetTime(DateTime newTime)
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.cNotSupported);
        }

        /// <summary>
        /// The default logs and returns false, so SetTU_Done reports failure for drivers that don't
        /// override it.
        /// </summary>
        public virtual bool SetTU(object tu)
        {
            if (logger != null)
                logger.ToLogError("SetTU is not realized");

            return false;
        }

        /// <summary>
        /// After a successful SetTU, marks the newest d_valtu row for the signal with sendok 3 and
        /// the current time. Returns true only when SetTU succeeds, the reference parses and such a
        /// row exists; any exception gives false.
        /// </summary>
        public bool SetTU_Done(object tu)
        {
            if (SetTU(tu))
            {
                try
                {
                    long signalRef;
                    if (!long.TryParse(tu.ToString().Split('@')[1].Split(';')[0].Split('.')[0], out signalRef))
                        return false;
                    object lastDt = ModuleDB.SelectScalarNE("select max(dt) from d_valtu where signalref={0}", signalRef);
                    // max(dt) comes back null or DBNull when the signal has no rows, and then
                    // nothing is updated.
                    if (lastDt != null && lastDt != DBNull.Value && lastDt is DateTime)
                    {
                        ModuleDB.ExecNonQuery(string.Format(sqlUpdateTu3, MainVar.DateToDateTimeFormatMiSec((DateTime)lastDt, false), signalRef, MainVar.SqlNow()));
                        return true;
                    }
                }
                catch { }
            }

            return false;
        }

        public virtual void DoDeviceUpdate()
        {
        }

        public virtual void CopyFrom(MeterDevice dev)
        {
        }

        /// <summary>
        /// Decides whether the meter clock may be corrected, using CompareTimes with minSync and
        /// maxSync. When SyncIntervalCheck is on, it returns -2 for a correction that would move
        /// the meter into another profile interval. File ports always get 0.
        /// </summary>
        public int DoSynchroTry(DateTime DTMeter)
        {
            if (comPort is FilePort)
                return 0;

            // On a day MainVar marks as a clock change, before 06:00, useSync is cleared; nothing
            // in this method sets it back.
            if (MainVar.SummerToWinter(DateTime.Now) || MainVar.WinterToSummer(DateTime.Now))
            {
                if (DateTime.Now.Hour < 6)
                    useSync = false;
            }

            DateTime now = DateTime.Now;
            int result = FuncClass.CompareTimes(DTMeter, now, maxSync, minSync);
            // The difference is capped at SyncMaxTimeDiff, padded by 15 s and signed toward the PC
            // time, so shifted approximates where the meter clock lands after correction.
            int diff = Math.Abs((int)(now - DTMeter).TotalSeconds);
            if (diff > Config.Instance.SyncMaxTimeDiff)
                diff = Config.Instance.SyncMaxTimeDiff;

            int shift = diff + 15;
            if (DTMeter > now)
                shift = -diff - 15;

            // Example with 30-minute intervals: meter 10:29:40 and PC 10:30:10 give diff 30, shift
            // 45 and shifted 10:30:25. Intervals 20 and 21 differ, so the result is -2. Meter
            // 10:28:50 and PC 10:29:20 stay in interval 20 and keep the CompareTimes result.
            if (result == 0 && Config.Instance.SyncIntervalCheck)
            {
                var shifted = DTMeter.AddSeconds(shift);
                if ((DTMeter.Hour * 60 + DTMeter.Minute) / meterInterval != (shifted.Hour * 60 + shifted.Minute) / meterInterval)
                    return -2;
            }

            return result;
        }

        /// <summary>
        /// Ñîõðàíåíèå ïîêàçàíèé àâòîñ÷èòûâàíèÿ
        /// </summary>
        /// <returns></returns>
        protected List<string> SaveCurrentAu(int dr, double value, DateTime valueDate)
        {
            // Queues AddToData statements for one reading only when its time is less than 10
            // minutes from the nearest interval boundary; otherwise the list is empty. With 30
            // minutes, 00:04 rounds to 00:00 (zone 1) and gives both the code-30 row and the
            // code-8 row. 13:20 rounds to 13:30, exactly 10 minutes away, so nothing is queued.
            List<string> listSql = new List<string>();
            DateTime dtIntervalStart = valueDate.RoundToNearest(new TimeSpan(0, meterInterval, 0));
            if (Math.Abs((dtIntervalStart - valueDate).TotalMinutes) < 10)
            {
                // The zone is the interval's 1-based number within the day. Only zone 1, the
                // midnight interval, is also written with code 8.
                int zone = Np(dtIntervalStart);
                listSql.Add(MainVar.MakeExecSQL(
                    "AddToData", idFider + ", '" + dtIntervalStart.ToString(MainVar.cDTime) + "', " + value.ToString("F5") +
                    ", 1, 1, " + dr + ", 30, 0,255,100," +zone));
                GetGrPOK = true;

                if(zone == 1)
                {
                    listSql.Add(MainVar.MakeExecSQL(
                    "AddToData", idFider + ", '" + dtIntervalStart.ToString(MainVar.cDTime) + "', " + value.ToString("F5") +
                    ", 1, 1, " + dr + ", 8, 0,255,100,0"));
                    GetAuOK = true;
                }
            }
            return listSql;
        }

        /// <summary>
        /// 1-based index of the interval that holds dtx's time of day: minutes since midnight
        /// divided by meterInterval, plus 1. Example: 13:45 with 30 minutes gives 825/30 + 1 = 28.
        /// meterInterval must not be 0.
        /// </summary>
        protected int Np(DateTime dtx)
        {
            return (dtx.Hour * 60 + dtx.Minute) / meterInterval + 1;
        }

        /// <summary>
        /// Needs both StartPeriodDate and StopPeriodDate, raises the start to startDate, and
        /// returns false when the stop falls before that start. When no period is set, stDate is
        /// Now and the result is false.
        /// </summary>
        protected bool CheckManualProfilePeriod(out DateTime stDate)
        {
            if (!StartPeriodDate.HasValue || !StopPeriodDate.HasValue)
            {
                stDate = DateTime.Now;
                return false;
            }

            stDate = StartPeriodDate.Value;
            if (stDate < startDate)
                stDate = startDate;

            if (StopPeriodDate.Value < stDate)
                return false;

            if (useDump)
            {
                WWErrors.ToConsole(Capt + ": " +
                    MainVar.ToLang(Config.Instance.activeLanguage, "Читання профайла за період", "Reading profile for a period", "Чтение профайла за период") +
                    " " + stDate.ToString(MainVar.cDTime) + "-" + StopPeriodDate.Value.ToString(MainVar.cDTime));
            }

            return true;
        }

        public Device Unit
        {
            get { return unit; }
        }

        public Device IntUnit
        {
            get { return intUnit; }
        }

        public int IdConnect
        {
            get { return idConnect; }
        }

        public string Nmeter
        {
            get { return nMeter; }
        }

        /// <summary>
        /// byte.TryParse writes 0 into channel when nCall is not a number from 0 to 255, so the
        /// result is then 0 rather than nChannel. For example "78" gives 78 and "300" gives 0.
        /// </summary>
        public byte NChannel
        {
            get
            {
                byte channel = nChannel;
                byte.TryParse(nCall, out channel);
                return channel;
            }
        }

        public DateTime SetDate
        {
            get { return setDate; }
            set { setDate = value; }
        }

        public bool IsModemConnect { get; set; }

        /// <summary>
        /// Loads every setting for one meter from the reader row and several lookups. Inner try
        /// blocks supply defaults for optional columns. Any other failure is wrapped with the
        /// caption and DataBaseParametrError and rethrown, so the meter is not created.
        /// </summary>
        protected MeterDevice(System.Data.IDataReader myRead, Connect con) : base(myRead)
        {
            devCon = con;
            // True only when the connection has exactly two units and the second is a
            // DeviceModem2.
            IsModemConnect = con.ALUnits.Count == 2 && con.ALUnits[1] as DeviceModem2 != null;
            try
            {
                try
                {
                    capt = ARM.Properties.CommonResource.cCounter + " " + myRead["serial"];
                }
                catch { }

                //ñîõðàéíèì ñâîé èä

                idConnect = Convert.ToInt32(myRead["IdDevice"].ToString());

                //ñîõðàéíèì ñåðèéíûé íîìåð
                nMeter = myRead["Serial"].ToString();

                //ñîõðàéíèì  äàòó óñòàíîâêè ñ÷åò÷èêà
                try
                {
                    setDate = DateTime.Parse(myRead["dt_start"].ToString());
                }
                catch
                {
                    setDate = new DateTime(0);
                }
                //çàïîìíèì íîìåð òåëåôîíà ñ÷åò÷èêà
                try
                {
                    nCall = myRead["CallNum"].ToString();
                }
                catch
                {
                    nCall = "";
                }

                // A blank CallNum falls back to the serial's last two characters; serial
                // "12345678" gives "78".
                if ((nCall.Trim().Length == 0) && (nMeter.Length >= 2))
                    nCall = nMeter.Substring(nMeter.Length - 2);

                try
                {
                    nChannel = string.IsNullOrEmpty(nCall) ? (byte)0 : (byte)int.Parse(nCall);
                }
                catch { }


                //çàïîìíèì ïàðîëü ñ÷åò÷èêà
                try
                {
                    nametype = ModuleDB.SelectString("select nametype from sp_usertypeschet where idbasictype=" + myRead["idTypeSchet"] + " and idsubtype in (select idsubtypeschet from t_schet where idschet=" + myRead["idDevice"] + ")");
                }
                catch { }

                if (myRead["passw"].ToString() == "")
                    password = "0000";
                else
                    password = decryptPassword(myRead["passw"].ToString());
                //çàïîìíèì ñïîñîá ôèçè÷åñêîãî ñîåäèíåíèÿ
                physicalConnectionType = Convert.ToInt32(myRead["IdTypePort"]);

                //çàïîìíèì çíà÷åíèÿ òàéìàóòîâ
                try
                {
                    // All four values share one try. A failure in any of them resets all four to
                    // 10000/1000/250/500, including values already parsed.
                    readTimeout = uint.Parse(myRead["readTm"].ToString());
                    writeTimeout = uint.Parse(myRead["writeTm"].ToString());
                    delayHD = uint.Parse(myRead["writedelay"].ToString());

                    //çàïîìíèì êîëè÷åñòâî ïîïûòîê ïîâòîðà ñèíõðîíèçàöèè
                    handHTimeOut = uint.Parse(myRead["handhtm"].ToString());
                }
                catch
                {
                    readTimeout = 10000;
                    writeTimeout = 1000;
                    delayHD = 250;
                    handHTimeOut = 500;
                }
                try
                {
                    useSync = myRead["needsync"].ToString() == "1";
                    minSync = int.Parse(myRead["minsync"].ToString());
                    maxSync = int.Parse(myRead["maxsync"].ToString());
                    // Synchronisation needs a window with max above min. For example, min 30 and
                    // max 30 turn it off and restore 15/300.
                    if ((minSync == 0 && maxSync == 0) || maxSync <= minSync)
                    {
                        useSync = false;
                        minSync = 15;
                        maxSync = 300;
                    }
                }
                catch
                {
                    useSync = false;
                    minSync = 15;
                    maxSync = 300;
                }

                //çàïîìíèì àäðåñà Äð
                try
                {                                                            
                    // The channel-table branch needs USE_CHANNELS to be "1" and drMeter to equal
                    // 15 at this point. Otherwise the drMeter mask column decides the channels.
                    if(ModuleDB.SelectStringNE("select val from t_sysparam where paramname = 'USE_CHANNELS'") == "1" && drMeter == 15)
                    {
                        var dt = ModuleDB.Select(string.Format("select * from {0}channels_get({1}) order by dr", MainVar.FuncPrefix, IdFider), true);
                        meterChannels = MeterChannel.LoadChannels(dt);
                        dt.Close();

                        foreach(var ch in meterChannels)
                        {
                            if(ch.dr < 5)
                            {
                                drMeterList.Add(ch.dr);
                                // Each channel with dr 1–4 sets bit dr-1; dr 3 adds 4.
                                drMeter += (1 << (ch.dr - 1));
                            }
                        }
                    }
                    else
                    {
                        meterChannels = new List<MeterChannel>();

                        // Bits 0–3 enable dr 1–4; mask 5 (binary 0101) gives dr 1 and dr 3.
                        drMeter = int.Parse(myRead["drMeter"].ToString());

                        if((drMeter & 0x01) > 0)
                        {
                            drMeterList.Add(1);
                            meterChannels.Add(new MeterChannel() { dr = 1 });
                        }

                        if((drMeter & 0x02) > 0)
                        {
                            drMeterList.Add(2);
                            meterChannels.Add(new MeterChannel() { dr = 2 });
                        }

                        if((drMeter & 0x04) > 0)
                        {
                            drMeterList.Add(3);
                            meterChannels.Add(new MeterChannel() { dr = 3 });
                        }

                        if((drMeter & 0x08) > 0)
                        {
                            drMeterList.Add(4);
                            meterChannels.Add(new MeterChannel() { dr = 4 });
                        }
                    }
                }
                catch
                {
                    // On any failure all four dr channels are assumed.
                    drMeter = 0x0F;
                    meterChannels = new List<MeterChannel>();
                    for(int i = 1; i <= 4; i++)
                    {
                        drMeterList.Add(i);
                        meterChannels.Add(new MeterChannel() { dr = i });
                    }
                }

                unit = null;
                // If several units are DeviceLink, the last one wins; unit stays null when there
                // is none.
                foreach (var d in con.ALUnits)
                {
                    if (d is DeviceLink)
                        unit = (DeviceLink)d;
                }
                // The first unit must be a Port; otherwise the cast throws and the outer catch
                // rethrows.
                intUnit = (Port)con.ALUnits[0];

                //ñîçäàäèì è çàãðóçèì êîíôèãóðàöèþ ñ÷åò÷èêà. Çäåñü ãðóãóðàöèÿ äëÿ âñåõ - è ýíåðãîìåðîâ äëÿ îäíîôàçûíûõ èëè òðåõôàçíûõ
                meterConfig = new MeterConfig();

                PortID = int.Parse(myRead["idPorts"].ToString());

                #region banks

                // çàãðóçèì ïàðàìåòðû íàñòðîåê ÷òåíèÿ ñ ÁÀÍÊÈ


                readCurDay = FuncClass.GetMeterExtParam(IdDevice, 5, PortID, true);
                readQualityParams = FuncClass.GetMeterExtParam(idDevice, 7, PortID);
                ReadJrOneTimeInDay = FuncClass.GetMeterExtParam(idDevice, 8, PortID);

                MultimMonitor = FuncClass.GetMeterExtParam(idDevice, 9, PortID);
                readCurrent = FuncClass.GetMeterExtParam(IdDevice, 10, PortID, true);

                FuncClass.GetMeterExtParams(PortID, IdDevice, ref readGr, ref readAu, ref readJr,
                    ref readMu, ref readGrP);

                #endregion

                #region Ïðîïåðòè

                try
                {
                    var dt = ModuleDB.Select($"select paramname, val from t_schetParam where idschet = {IdDevice}", true);
                    // Hashtable.Add throws on a repeated paramname. That ends this block, so the
                    // remaining rows and the node parameters are not loaded.
                    while (dt.Read())
                        MeterParam.Add(dt["paramname"].ToString(), dt["val"].ToString());
                    dt.Close();

                    // Node parameters only fill names missing from t_schetParam, so table values
                    // take precedence.
                    var dct = GetNodeParamSet(IdDevice, "METER");
                    foreach (var k in dct.Keys)
                    {
                        if (!MeterParam.ContainsKey(k))
                            MeterParam.Add(k, dct[k]);
                    }
                }
                catch { }

                try
                {
                    var dt = ModuleDB.Select($"select paramname, val from t_fidersparam where idFiders = {IdFider}", true);
                    while (dt.Read())
                        FiderParam.Add(dt["paramname"].ToString(), dt["val"].ToString());
                    dt.Close();
                    var dct = GetNodeParamSet(IdFider, "FIDER");

                    foreach (var k in dct.Keys)
                    {
                        if (!FiderParam.ContainsKey(k))
                            FiderParam.Add(k, dct[k]);
                    }
                }
                catch { }
                #endregion

                // Replaces the readonly default of 10 with the configured connect count.
                repeat = FuncClass.GetConnectCount();

                // A HANDHSAKE_REPEAT value that is not a byte leaves repeatDop at 0, meaning no
                // override.
                if (MeterParam.ContainsKey("HANDHSAKE_REPEAT") && !byte.TryParse(MeterParam["HANDHSAKE_REPEAT"].ToString(), out repeatDop))
                {
                    repeatDop = 0;
                }

                if (MeterParam.ContainsKey("USE_DUMP"))
                {
                    useDump = MeterParam["USE_DUMP"].ToString().Trim() == "1";
                }

                if (MeterParam.ContainsKey("SHOW_SQL"))
                {
                    showSqls = MeterParam["SHOW_SQL"].ToString().Trim() == "1";
                }

                try
                {
                    // Turns dump on for the connection's ports when this meter's useDump is on;
                    // the OR never turns a port's dump off.
                    foreach (var d in devCon.ALUnits)
                    {
                        var x = d as Port;
                        if (x != null)
                        {
                            x.UseDump |= useDump;
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // Direct cast: a value that is not a DateTime gives DateTime.MinValue.
                    // CheckManualProfilePeriod clamps periods to this date.
                    startDate = (DateTime)myRead["dt_start"]; // èñïîëüçóåòñÿ ïðè ÷òåíèè
                }
                catch
                {
                    startDate = DateTime.MinValue;
                }

                #region Êîýôôèöèåíò ñ÷åò÷èêà

                try
                {
                    // Keeps the value 1 when the query or the parse fails.
                    MeterKoef = double.Parse(SQLQuery
                        .SelectScalar("select MeterKoef from t_Schet where idSchet = " + IdDevice.ToString(), DBToolKit.sqlConn).ToString());
                }
                catch
                {
                }

                #endregion


                // The match is exact on each comma-separated item, so spaces count: "111, 222"
                // does not match serial "222".
                if (!string.IsNullOrEmpty(Config.Instance.NoGetTimeMeters) &&
                    Config.Instance.NoGetTimeMeters.Split(',').Contains(nMeter))
                {
                    WWErrors.ToConsole("Отримання часу вимкнено у конфігураційному файлі!", this);
                    useTimeRequest = false;
                }

                #region Shifts

                if (MainVar.UseMeterTimeZone)
                {
                    // ZONE_OFFSET is in minutes, and an unparsable value gives -1, which turns
                    // conversion off. When UseMeterTimeZone is off, timeShift stays -1.
                    if (FiderParam.ContainsKey("ZONE_OFFSET") && !int.TryParse(FiderParam["ZONE_OFFSET"].ToString(), out timeShift))
                        timeShift = -1;

                    if (FiderParam.ContainsKey("ZONE_DST") && FiderParam["ZONE_DST"].ToString() != "1")
                        useDST = false;
                }

                // The season tree id defaults to 1001; a ZONE_SUT of -1 means no zones.
                int idSubSeason = 1001;

                if (FiderParam.ContainsKey("ZONE_SUT") && !int.TryParse(FiderParam["ZONE_SUT"].ToString(), out idSubSeason))
                    idSubSeason = 1001;

                if (idSubSeason == -1)
                {
                    zoneCount = 0;
                }
                else
                {

                    // Looks up the season for the current month, then counts its distinct zones.
                    // If either query yields nothing, zoneCount keeps 3.
                    var sc = SQLQuery.SelectScalar(
                        $"select s.idseason from t_seasonsmonth m join t_seasons s on m.idseason=s.idseason where idstree={idSubSeason} and idmonth={DateTime.Now.Month}",
                        DBToolKit.sqlConn);
                    if (sc != null && sc.ToString() != "")
                    {
                        var idSeason = int.Parse(sc.ToString());

                        sc = SQLQuery
                            .SelectScalar($"select count(*) from (select idzone from t_zoneswork where idseason={idSeason} group by idzone) z",
                                DBToolKit.sqlConn);

                        if (sc != null && sc.ToString() != "")
                        {
                            zoneCount = int.Parse(sc.ToString());
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                string strEx = ARM.Properties.CommonResource.cCreateClassError + Capt;
                throw WWErrors.CatchException(ex, strEx, ecErrors.DataBaseParametrError);
            }
        }

        /// <summary>
        /// Returns "" for empty input, the raw text when usesEncPwd is off, and the AES-decrypted
        /// text otherwise. A decryption failure falls back to the raw text.
        /// </summary>
        protected string decryptPassword(string encryptPwd)
        {
            if (string.IsNullOrEmpty(encryptPwd))
                return "";

            if (!usesEncPwd)
            {
                return encryptPwd;
            }

            try
            {
                return Cryptor_AES.Dec(encryptPwd, true);
            }
            catch
            {      
                return encryptPwd;
            }
        }

        /// <summary>
        /// LoadChannels2 fills this; after a call that fails early it is empty rather than null.
        /// </summary>
        protected List<Channel2> Channels2 { get; set; }

        /// <summary>
        /// Builds one Channel2 per active slave meter linked to this feeder, ordered by channel,
        /// then loads each slave's channels and parameters. The need* flags come from
        /// t_schetextparam rows for this PortID with table ids 1–6, and default to true when no row
        /// exists. Errors are only logged, and channels added before a failure remain.
        /// </summary>
        protected void LoadChannels2()
        {
            try
            {
                Channels2 = new List<Channel2>();
                var sql = $"select l.*, m.serial, " +
                          $" m.meterkoef, coalesce(m.callnum,0) as callnum, " +
                          $" m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, "
                          + $" sp.etype, "
                          + $"coalesce(p1.active, 1) as needAU,"
                          + $"coalesce(p2.active, 1) as needGR, "
                          + $"coalesce(p6.active, 1) as needGRPok, "
                          + $"coalesce(p3.active, 1) as needSOB, "
                          + $"coalesce(p4.active, 1) as needParam,"
                          + $"coalesce(p5.active, 1) as needCur "
                          + $"from t_FiderLink l, sp_grcom gr, t_schet m "
                          + $"left join sp_typeschet sp on m.idTypeSchet=sp.idTypeSchet "
                          + $"left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport={ PortID } "
                          + $"left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport={ PortID } "
                          + $"left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport={ PortID } "
                          + $"left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport={ PortID } "
                          + $"left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport={ PortID } "
                          + $"left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport={PortID } " 
                          + $"where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and "
                          + $"l.idMaster={idFider}";
                        // When SubDevices is given, only slaves whose meters are in that list are
                        // read.
                        if (SubDevices != null && SubDevices.Count > 0)
                        {
                            sql += $" and l.idslave in (select idfiders from t_schet where idschet in ({ SubDevicesString }))";
                        }

                        sql += " order by channel";

                if (useDump)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logCreateMeterList, this);
                }

                IDataReader dt = null;
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    dt = SQLQuery.Select(sql, DBToolKit.sqlConn, true);

                    while (dt.Read())
                    {
                        // A drmeter of "0" is taken as 15, all four channels. Any unparsable
                        // column throws out of the loop to the logging catch.
                        var ch2 = new Channel2()
                        {
                            idSlaveFider = int.Parse(dt["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(dt["idSchet"].ToString()),
                            serial = ulong.Parse(dt["serial"].ToString()),
                            type = int.Parse(dt["idTypeSchet"].ToString()),
                            channel = int.Parse(dt["channel"].ToString()),
                            channelDr = int.Parse(dt["dr"].ToString()),
                            koef = double.Parse(dt["koef"].ToString()),
                            drMeter = dt["drmeter"].ToString() == "0" ? 15 : int.Parse(dt["drmeter"].ToString()),
                            period = int.Parse(dt["periodgr"].ToString()),
                            needAU = dt["needAU"].ToString() == "1",
                            needGR = dt["needGR"].ToString() == "1",
                            needGRPok = dt["needGRPok"].ToString() == "1",
                            needSOB = dt["needSOB"].ToString() == "1",
                            needParam = dt["needParam"].ToString() == "1",
                            needCur = dt["needCur"].ToString() == "1",
                            callnum = dt["callnum"].ToString(),
                            meterkoef = double.Parse(dt["meterkoef"].ToString()),
                            etype = int.Parse(dt["etype"].ToString()),
                        };
                        Channels2.Add(ch2);
                    }
                    dt.Close();
                    
                } finally {
                    // Closes the reader even when a row fails to parse.
                    if (dt != null && !dt.IsClosed) dt.Close();
                }

                if (Config.Instance.useDump_)
                {
                    WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logMeterSelected, Channels2.Count), this);
                }

                foreach (var ch in Channels2)
                {
                    // Per-slave parameters follow the same precedence as MeterParam: t_schetParam
                    // rows first, then node parameters only for missing names.
                    ch.MChannels = MeterChannel.LoadChannels(MainVar.localDM, ch.idSlaveFider);
                    var info = ModuleDB.Select("select paramname, val from t_schetParam where idschet = " +
                                               ch.idSlaveMeter, true);
                    while (info.Read())
                        ch.MParams.Add(info["paramname"].ToString(), info["val"].ToString());
                    info.Close();

                    var dct = GetNodeParamSet(ch.idSlaveMeter, "METER");
                    foreach (var k in dct.Keys)
                    {
                        if (!ch.MParams.ContainsKey(k))
                            ch.MParams.Add(k, dct[k]);
                    }
                }


            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.logErrorMeterListCreate, ex);
            }
        }

        /// <summary>
        /// Picks the conftree node under which new meters are bound. NODE_ROOT is used if it names
        /// an existing node. Otherwise it takes the highest parent of the feeder nodes linked to
        /// this feeder, and failing that inserts a new OBJECT node named with cUSPD and the serial.
        /// </summary>
        protected int GetRootNodeForDCUMeters()
        {
            object rootNode = null;
            if (MeterParam.ContainsKey("NODE_ROOT") && MeterParam["NODE_ROOT"].ToString() != "")
            {
                try
                {
                    rootNode = int.Parse(MeterParam["NODE_ROOT"].ToString());
                }
                catch { }

                if (rootNode != null)
                {
                    try
                    {
                        // A count of zero goes through the same catch as a query failure, so both
                        // cases log the warning and fall back.
                        if (Convert.ToInt32(
                                ModuleDB.SelectScalarNE("select count(*) from t_conftree where idnode={0}", rootNode)) <=
                            0)
                            throw new NoMessageException();
                    }
                    catch
                    {
                        string s = ("Warning: Invalid DCU root node to bind new meters (node=" + rootNode + ")");
                        WWErrors.ToDbLog(s, -1, PortID, MainVar.DbLogMessageType.LinkMeterToDCU, IdDevice);
                        WWErrors.ToConsole(s);
                        rootNode = null;
                    }
                }
            }

            if (rootNode == null)
            {
                rootNode = ModuleDB.SelectScalarNE(
                    "select max(parentref) from t_conftree where typedenom='FIDER' and objref in (select idslave from t_fiderlink where idmaster={0})",
                    idFider);
                if (rootNode == null || rootNode is DBNull)
                {
                    // The new id is max(idnode)+1, or 1 for an empty table. The node points to
                    // itself through objref and has parent 0.
                    rootNode = ModuleDB.SelectScalar("select coalesce( (select max({0}) + 1 from {1}), 1)", "idnode", "t_conftree");
                    ModuleDB.ExecNonQuery(
                        $"insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({rootNode},{0},'{"OBJECT"}','{ARM.Properties.CommonResource.cUSPD + " " + nMeter}',{rootNode},{0},1)");
                }
            }

            return (int)rootNode;
        }
        /// <summary>
        /// Àáñòðàêòíûé ìåòîä çàãðóçêè íàñòðîåê ñ÷åò÷èêà.
        /// </summary>
        public virtual void GetConfig()
        {
        }
        /// <summary>
        /// Àáñòðàêòíûé ìåòîä çàãðóçêè èíôîðàìöèè ñ ñ÷åò÷èêà
        /// </summary>
        public virtual void GetData(int idParam)
        {
        }

        /// <summary>
        /// Returns the serial text for a t_Schet id, or "" when the column is DBNull. Database
        /// errors are wrapped and rethrown.
        /// </summary>
        public static string GetDBSerial(int iDMeter)
        {
            string serial = "";
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            try
            {
                object res = SQLQuery.SelectScalar("select Serial from t_Schet where idSchet = " + iDMeter, DBToolKit.sqlConn);
                if (!(res is DBNull))
                    serial = res.ToString();
            }
            catch (Exception ex)
            {
                string strEx = ARM.Properties.CommonResource.cErrorGetSerial + iDMeter;
                throw WWErrors.CatchException(ex, strEx, ecErrors.DataBaseParametrError);
            }

            return serial;
        }

        /// <summary>
        /// À áñòðàêòíûé ìåòîä ðàáîòû ñ òåêóùèì ñîñòîÿíèåì ðåëå ó÷åòà
        /// </summary>
        /// <returns>1 - Áûëî âêëþ÷åíèå, 0 - Âûêëþ÷åíèå, -1 - Îøèáêà</returns>
        public virtual int GetRelayState()
        {
            return -1;
        }

        public virtual void SetRelayState(int state)
        {
        }

        public virtual Hashtable GetMeterParams(string param)
        {
            return null;
        }

        public virtual bool SetMeterParams(Hashtable paramList)
        {
            return false;
        }

        public virtual bool ExecAlarm(object state)
        {
            return false;
        }

        public virtual void LoadCurrent()
        {
        }
        /// <summary>
        /// Ñ÷èòûâàíèå ïðîôèëÿ íàãðóçêè
        /// </summary>
        public abstract void LoadProfileData();

        /// <summary>
        /// The default clears ReadGrPOK for drivers without an autoread profile.
        /// </summary>
        public virtual void LoadAutoreadProfile()
        {
            ReadGrPOK = false;
        }

        /// <summary>
        /// Ñ÷èòûâàíèå àðõèâà
        /// </summary>
        public abstract void LoadArchiveData();

        /// <summary>
        /// Ñ÷èòûâàíèå õàðàêòåðèñòèê êà÷åñòâà
        /// </summary>
        public virtual void LoadQualityParams()
        {
            ReadQualityParamsOK = false;
        }

        /// <summary>
        /// Ñ÷èòûâàíèå íà÷àëüíûõ àêòèâíóþ è ðåàêòèâíóþ ýíåðãèè
        /// </summary>
        public abstract void LoadEnergyParam();

        /// <summary>
        /// Ñ÷èòûâàíèå æóðíàëîâ. Âûïîëíÿåòñÿ äëÿ ìåòîäà äîñòóïà LAN
        /// </summary>
        public abstract void LoadLogEventData();
        /// <summary>
        /// Ñ÷èòûâàíèå æóðíàëîâ. Âûïîëíÿåòñÿ äëÿ ìåòîäà äîñòóïà LAN
        /// </summary>
        public void LoadLogEventDataSmart()
        {
            // In once-a-day mode the journal is read only when GetLastDataJurnalV2 is before
            // today. After reading, if the journal date still does not reach today, earlier idsob
            // -1 markers are deleted and one dated today is added through AddToLog. ReadJrOK ends
            // up true on every path, even when reading is skipped.
            if (ReadJrOneTimeInDay)
            {
                if (GetLastDataJurnalV2(idDevice, PortID) >= DateTime.Today)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cJurnalReadOnceDaily);
                }
                else
                {
                    LoadLogEventData();
                    if (GetLastDataJurnal(idDevice, PortID) < DateTime.Today)
                    {
                        ModuleDB.ExecNonQuery($"delete from d_jurnal where idfiders={idFider} and idsob=-1");
                        ModuleDB.ExecNonQuery(MainVar.MakeExecSQL("AddToLog", idFider + ", '" + DateTime.Today.ToString(MainVar.cDTimeMiSec) + "'," + -1));
                    }
                }
            }
            else
            {
                LoadLogEventData();
            }
            ReadJrOK = true;
        }

        /// <summary>
        /// Ðàçìûêàíèå ñîåäèíåíèÿ
        /// </summary>
        public override void Close()
        {
            // Only clears handshake, so Remote answers "error5" until handshake is set again.
            handshake = false;
        }

        public Port comPort
        {
            // intUnit must hold a Port; otherwise the cast throws.
            get { return (Port)this.intUnit; }
            set { this.intUnit = value; }
        }

        /// <summary>
        /// ïðîâåðêà ýõà íà ïîðò êîìóíèêàöèè
        /// </summary>
        protected bool CheckEcho()
        {
            // Returns whether the port sends our bytes back. It is true at once if the port
            // already uses echo and false if no check is wanted. Otherwise it writes six test
            // bytes and reads six back within a fifth of ReadTimeout (2000 ms for 10000). The
            // buffer starts as zeros and every test byte is non-zero, so unfilled bytes count as a
            // mismatch, and an exception also gives false.
            if (comPort.UseEcho)
                return true;

            if (!comPort.NeedCheckEcho)
                return false;

            bool checkResult = true;
            try
            {
                byte[] testBytes = new byte[] { 0xFF, 0xFE, 0xFD, 0xFC, 0xFB, 0xFA };
                byte[] testRead = new byte[testBytes.Length];

                comPort.Write(WriteTimeout, DelayHD, testBytes);
                comPort.Read(ReadTimeout / 5, testRead, testRead.Length);

                for (int i = 0; i < testBytes.Length; i++)
                {
                    if (testBytes[i] != testRead[i])
                    {
                        checkResult = false;
                        break;
                    }
                }
            }
            catch
            {
                checkResult = false;
            }

            return checkResult;
        }


        /// <summary>
        /// Î÷èñòêà âõîäíîãî áóôåðà
        /// </summary>
        public void ClearInputData()
        {
            // Serial ports only, with an 800 ms timeout per byte.
            ClearInputDataExt(true, false);
        }

        protected void ClearInputDataExt(bool useSerial, bool useNetwork)
        {
            ClearInputDataExt(useSerial, useNetwork, 800);
        }

        /// <summary>
        /// Î÷èñòêà âõîäíîãî áóôåðà
        /// </summary>
        protected void ClearInputDataExt(bool useSerial, bool useNetwork, uint timeOut)
        {
            // Drains stale bytes one at a time, and returns at once unless the port type matches
            // the requested kind. The loop ends on the first exception from Read, after one
            // minute, or after 64000 bytes with a warning. A timeOut of 0 means 800 ms.
            if (!(useSerial && comPort is SerialPort2) &&
                !(useNetwork && (comPort is NetworkPort || comPort is NetworkPortUdp)))
                return;

            if (useDump)
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.cCleanBuffer, this);
            }

            DateTime timeOvr = DateTime.Now.AddMinutes(1);
            int counter = 0;

            byte[] buf = new byte[1];
            string readAll = "";
            // garbageBuf holds only the bytes from this call.
            if (garbageToBuf)
            {
                if (garbageBuf == null)
                    garbageBuf = new List<byte>();
                else
                    garbageBuf.Clear();
            }
            try
            {
                do
                {
                    comPort.Read(timeOut == 0 ? 800 : timeOut, buf, 1, false);
              
                    if (garbageToBuf)
                        garbageBuf.Add(buf[0]);

                    readAll += " " + BitConverter.ToString(buf);
                    counter++;

                    if (counter > 64000)
                    {
                        WWErrors.ToConsole(ARM.Properties.CommonResource.cCleanBufferGarbage, this);
                        break;
                    }
                } while (timeOvr >= DateTime.Now);
                
            }
            catch
            {
            }
            finally
            {
                // The byte count is reported only when bytes were read, and the hex dump only with
                // useDump.
                if (readAll != "")
                {
                    WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, $"Збір сміття, розмір { counter } байт", $"Garbage was read, size {counter } bytes", $"Прочитан мусор, размер {counter } байт"));
                    if (useDump)
                        WWErrors.ToConsole("R<- " + readAll);
                }
            }
        }

     

        #region Äàòà âðåìÿ ñ÷åò÷èêà



        /// <summary>
        /// Ëîêàëüíîå âðåìÿ è âðåìÿ íåîáîõîäèìîãî ñäâèãà
        /// </summary>
        public void CheckSummerToWinterTime(DateTime dt)
        {
            // Tracks the repeated hour on the changeover day: the first stamp at 04:00 sets isH25
            // and the second clears it. Other times leave it unchanged.
            if (Functions.SummerToWinter(dt) && dt.TimeOfDay == SummerToWinterTime && !isH25)
            {
                //îáðàáîòêà ïåðåâîäà ëåòíåãî â çèìíåå
                isH25 = true;
                return;
            }

            if (Functions.SummerToWinter(dt) && dt.TimeOfDay == SummerToWinterTime && isH25)
            {
                isH25 = false;
                return;
            }
        }

        #endregion

        #region Îáðàáîòêà çàíîñà â ÁÄ
        /// <summary>
        /// Reads one t_SchetParam value by meter id and name, with quotes in the name doubled. A
        /// missing row, DBNull or an error gives "". It also overwrites the shared DBToolKit.strCon
        /// with MainVar.ConStr.
        /// </summary>
        protected string GetDBParam(int id, string pName)
        {
            DBToolKit.strCon = MainVar.ConStr;
            string sql = string.Format("select Val from t_SchetParam where idSchet={0} and ParamName='{1}'", id, pName?.Replace("'", "''"));

            try
            {
                object res = SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
                if (res == null)
                    return "";

                return res.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Appends to sqls instead of returning a statement; otherwise the same as the feeder
        /// overload below.
        /// </summary>
        protected void MakeSql_InsertInQuality(List<string> sqls, int fider, DateTime valueDateTime, double value, int smallCode)
        {
            sqls.Add(MainVar.MakeExecSQL("AddToData",
                fider.ToString() + ",'" +
                valueDateTime.ToString(MainVar.cDTime) + "'," +
                value + ", 1, 1, " + smallCode + ", 7, 0,255,0,0"));
        }


        /// <summary>
        /// Quality row for this feeder with the small code and then 7 after the value and two 1s.
        /// </summary>
        protected string MakeSql_InsertInQuality(DateTime valueDateTime, double value, int smallCode)
        {
            //Äîáàâëÿåì çàïèñü â òàáëèöó êà÷åñòâà
            return MainVar.MakeExecSQL("AddToData", idFider + ",'" + valueDateTime.ToString(MainVar.cDTime) + "'," +
                                                    value + ", 1, 1, " + smallCode + ", 7, 0,255,0,0");
        }

        protected string MakeSql_InsertInQuality(int fider, DateTime valueDateTime, double value, int smallCode)
        {
            //Äîáàâëÿåì çàïèñü â òàáëèöó êà÷åñòâà
            return MainVar.MakeExecSQL("AddToData", fider + ",'" + valueDateTime.ToString(MainVar.cDTime) + "'," +
                                                    value + ", 1, 1, " + smallCode + ", 7, 0,255,0,0");
        }

        /// <summary>
        /// code is spliced in as written after the value, so it must supply every field between the
        /// value and the trailing 0,0.
        /// </summary>
        protected string MakeSql_InsertInQuality(DateTime valueDateTime, double value, string code)
        {
            //Äîáàâëÿåì çàïèñü â òàáëèöó êà÷åñòâà
            return MainVar.MakeExecSQL("AddToData", IdFider + ",'" + valueDateTime.ToString(MainVar.cDTime) + "'," +
                                                    value + "," + code  + ",0,0");

        }

        /// <summary>
        /// Energy row with 8 after dr and the zone after that. The shorter overloads use this
        /// feeder and zone 0.
        /// </summary>
        protected string MakeSql_AddToData(int fider, DateTime dt, double value, int dr, int zone)
        {
            //Äîáàâëÿåì çàïèñü â òàáëèöó àêòèâíîé ýíåðãèè è ìîùíîñòè
            return MainVar.MakeExecSQL("AddToData", fider + ", '" + dt.ToString(MainVar.cDTime) + "', " + value +
                                                    ", 1, 1, " + dr + ", 8, " + zone + ",255,1,0");

        }

        /// <summary>
        /// Builds one AddToQuality statement per entry, using the key as the parameter code and the
        /// value as the value.
        /// </summary>
        protected List<string> MakeSql_AddToQuality(DateTime dt, Dictionary<int, double> dict)
        {
            return Enumerable.Select(dict, x => MakeSql_AddToQuality(idFider, dt, x.Value, x.Key)).ToList();
        }

        /// <summary>
        /// Arguments are written as feeder, date, code, value. Calculate_PQS_Params relies on this
        /// order when it splits statements.
        /// </summary>
        protected string MakeSql_AddToQuality(int fider, DateTime dt, double value, int code)
        {
            //Äîáàâëÿåì çàïèñü â òàáëèöó ïàðàìåòðîâ êà÷åñòâà
            return MainVar.MakeExecSQL("AddToQuality", fider + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + code + "," + value);

        }

        protected string MakeSql_AddToData(DateTime dt, double val, int dr)
        {
            return MakeSql_AddToData(IdFider, dt, val, dr, 0);
        }

        protected string MakeSql_AddToData(DateTime dt, double val, int dr, int zone)
        {
            return MakeSql_AddToData(IdFider, dt, val, dr, zone);
        }

        /// <summary>
        /// Ôîðìèððîâàíèå çàïèñè íà çàíåñåíèå îäíîãî èíòåðâàë³ïðîôèëÿ.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="value"></param>
        /// <param name="h25"></param>
        protected string MakeSql_AddToGr(DateTime dt, double value, int dr, int h25 = 0, int? ind = null)
        {
            // The index is ind when given, else the 1-based interval number from the time of day;
            // 01:30 with 30 minutes gives 90/30+1 = 4. An h25 above 0 writes 1 for the repeated
            // hour.
            return MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) +
                                                    "', " + value + ", 1, 1, " + dr + ", 29, " +
                                                    (h25 > 0 ? 1 : 0) + ", 255, 100 , " +
                                                    (ind ?? ((int)(dt.TimeOfDay.TotalMinutes / meterInterval) + 1)));
        }

    #endregion

    /// <summary>
    /// Runs the queued remote commands and stores one result for the session. Returns false only
    /// when remote commands are off, otherwise true. Without a handshake the result is "error5".
    /// Any exception, such as a missing parameter or a null parameter list, discards partial
    /// results and stores "error3". On success the results are '#'-joined in command order and the
    /// connection is closed.
    /// </summary>
    public virtual bool Remote(int idSession)
    {
        if (!UseRemoteCommand)
            return false;

        try
        {
            if (!handshake)
            {
                RemoteSetResult(idSession, "error" + 5);
                return true;
            }

            var results = new List<string>();
            foreach (var cmd in RemoteCommands)
            {
                WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logExecRemoteCommand, cmd), this);
                object res = 0;
                switch (cmd)
                {
                    case ecRemote.RequestType.GetMeterTime:
                    {
                        var mDt = GetTime();
                        // Positive when the meter lags the PC, in seconds.
                        res = (DateTime.Now - mDt).TotalSeconds;

                        break;
                    }

                    case ecRemote.RequestType.SetMeterTime:
                    {
                        // The parameter is a number of seconds added to the meter's current time.
                        // The result is the difference read back afterwards, so a meter 30 s
                        // behind with parameter 30 should report about 0.
                        double diff = Convert.ToDouble(RemoteCommandsParams[cmd]);
                        var mDt = GetTime();

                        var hDt = mDt.AddSeconds(diff);

                        isManualSetTime = true;
                        SetTime(hDt);

                        mDt = GetTime();
                        res = (DateTime.Now - mDt).TotalSeconds;

                        break;
                    }

                    case ecRemote.RequestType.GetRelayState:
                    {
                        res = GetRelayState();

                        break;
                    }

                    case ecRemote.RequestType.SetRelayState:
                    {
                        int newState = Convert.ToInt32(RemoteCommandsParams[cmd]);

                        SetRelayState(newState);

                        // The subclass that exposes relaySetOk reports the requested state
                        // directly; other meters read the state back.
                        if (this is WELBERO_DC24 && (this as WELBERO_DC24).relaySetOk)
                        {
                            res = newState;
                        }
                        else
                        {
                            res = GetRelayState();
                        }

                        break;
                    }

                    case ecRemote.RequestType.GetMeterParams:
                    {
                        var paramList = GetMeterParams(RemoteCommandsParams[cmd].ToString());
                        if (paramList == null)
                            throw new NoMessageException();

                        string pars = "";

                        foreach (DictionaryEntry ar in paramList)
                        {
                            // Builds "key=value;..." and trims the final ';'.
                            pars += ar.Key.ToString() + '=' + ar.Value + ';';
                        }

                        res = pars.Trim(';');
                        break;
                    }

                    case ecRemote.RequestType.SetMeterParams:
                    {
                        Hashtable ht = new Hashtable();

                        // Input such as "1=abc;2=5" gives {1:"abc", 2:"5"}. Items without '=' or
                        // with a non-integer key are skipped, and a repeated key throws, ending
                        // the session with "error3".
                        string[] hts = RemoteCommandsParams[cmd].ToString().Split(';');
                        for (int i = 0; i < hts.Length; i++)
                        {
                            var pars = hts[i].Split('=');
                            int key;
                            if (pars.Length > 1 && int.TryParse(pars[0].Trim(), out key))
                            {
                                ht.Add(key, pars[1].Trim());
                            }
                        }

                        res = SetMeterParams(ht);
                        break;
                    }

                    case ecRemote.RequestType.ExecAlarm:
                    {
                        res = ExecAlarm(RemoteCommandsParams[cmd]);
                        break;
                    }

                    case ecRemote.RequestType.GetEnergyParam:
                        {
                            LoadEnergyParam();

                            res = true;
                            break;
                        }

                    case ecRemote.RequestType.SetTU:
                        {
                            res = SetTU_Done(RemoteCommandsParams[cmd]);
                            break;
                        }

                    default:
                    {
                        // Unknown commands add "0", the initial value of res.
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logUnknownRemoteCmd + " = " + cmd.ToString());
                        break;
                    }
                }

                results.Add(res.ToString());
            }

            RemoteSetResult(idSession, string.Join("#", results.ToArray()));

            isRequestErrors = false;
            Close();
        }
        catch
        {
            isRequestErrors = false;
            RemoteSetResult(idSession, "error" + 3);
        }
        return true;
    }

        public static void RemoteSetResult(int idSession, object result)
        {
            // Single quotes in the result are doubled before it is spliced into the update.
            ModuleDB.ExecNonQuery(string.Format("Update remotetasks set result='{1}' where idsession={0}", idSession, Convert.ToString(result).Replace("'", "''")));
        }

        private static System.DateTime GetLastDate(int sqlNum, int iDMeter, int idPort)
        {
            return MeterDevice.GetLastDate(sqlNum, iDMeter, idPort, (string[])null);
        }

        /// <summary>
        /// Loads the query text for sqlNum from sqlqry for the current database type, optionally
        /// replaces one substring, formats in the meter id and reads a date. DBNull becomes ticks
        /// 0. The date is raised to today minus the table depth from GetDeep, so depth 30 turns an
        /// older date into today-30, except for query 62 with depth 0. Any failure returns today
        /// minus the depth known so far.
        /// </summary>
        private static DateTime GetLastDate(int sqlNum, int iDMeter, int idPort, string[] replace)
        {
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            int deep = MainVar.DefaulReqDeep;
            DateTime res;
            try
            {
                string sql = (string)SQLQuery.SelectScalar("select sql_str from sqlqry where sql_id=" + sqlNum.ToString() + " and sql_type='" + MainVar.cDB_TYPE + "'", DBToolKit.sqlConn);
                if (replace != null)
                    sql = sql.Replace(replace[0], replace[1]);
                sql = string.Format(sql, iDMeter.ToString());
                object vRes = SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);

                // A null scalar, meaning no row, fails the unboxing cast and goes to the catch.
                res = vRes is DBNull ? new DateTime(0) : (DateTime)vRes;
                deep = GetDeep(SqlCodeToTableNum(sqlNum), iDMeter, idPort);
                if (res.AddDays(deep) < DateTime.Today)
                {
                    if (!(sqlNum == 62 && deep == 0))
                        res = DateTime.Today.AddDays(-deep);
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("GetLastDate error", ex);
                res = DateTime.Today.AddDays((double)-deep);
            }
            return res;
        }

        /// <summary>
        /// Like GetLastDate but with fixed queries. Query 62 takes max dt of d_quality for
        /// parameter Dr, or for parameters 1–100 when Dr is 0. Other ids take max dt of d_autoread
        /// (26, zn1 set) or d_gr (val set) for channel Dr, ignoring rcode 111. dataExists tells
        /// whether such a row exists. The date is raised to the meter's dt_start and then to today
        /// minus the depth; on error all three outputs fall back to today minus the depth.
        /// </summary>
        protected static DateTime GetLastDateExt(int sqlNum, int idFider, int idMeter, int idPort, int Dr, out DateTime dtStart, out bool dataExists)
        {
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            int deep = MainVar.DefaulReqDeep;
            DateTime res;
            try
            {
                object vRes;

                if (sqlNum == 62)
                {
                    vRes = SQLQuery.SelectScalar(
                            string.Format("select max(dt) from d_quality where idfiders={0} and idparam{1}",
                                idFider, Dr == 0 ? " between 1 and 100" : ("=" + Dr)),
                            DBToolKit.sqlConn);
                }
                else
                {
                    var tableName = sqlNum == 26 ? "d_autoread" : "d_gr";
                    var fieldName = sqlNum == 26 ? "zn1" : "val";

                    vRes = SQLQuery.SelectScalar(
                        string.Format("Select max(dt)from {0} where idFiders={1} and dr={2} and {3} is not null and rcode<>{4}", 
                            tableName, idFider, Dr, fieldName, 111),
                        DBToolKit.sqlConn);
                }

                if (vRes is DBNull)
                {
                    res = new DateTime(0);
                    dataExists = false;
                }
                else
                {
                    res = (DateTime)vRes;
                    dataExists = true;
                }

                vRes = SQLQuery.SelectScalar(string.Format("select dt_start from t_Schet where idSchet={0}", idMeter), DBToolKit.sqlConn);
                if (!(vRes is DBNull))
                {
                    dtStart = (DateTime)vRes;
                    if (res < dtStart)
                        res = dtStart;
                }
                else
                {
                    dtStart = new DateTime(0);
                }

                deep = GetDeep(SqlCodeToTableNum(sqlNum), idMeter, idPort);
                if (res.AddDays(deep) < DateTime.Today)
                {
                    res = DateTime.Today.AddDays(-deep);
                }
            }
            catch 
            {
                res = DateTime.Today.AddDays(-deep);
                dtStart = res;
                dataExists = false;
            }
            return res;
            
        }

        /// <summary>
        /// Uses the GrP date when only GrP is read and the Gr date otherwise, rounded down to the
        /// interval; 10:47 with 30 minutes gives 10:30.
        /// </summary>
        protected DateTime GetLastPointProfilSmart(int iDMeter, int idPort)
        {
            if (readGrP && !readGr)
            {
                return GetLastDataGrPokazV2(iDMeter, idPort).RoundDown(new TimeSpan(0, meterInterval, 0));
            }

            return GetLastPointProfilV2(iDMeter, idPort).RoundDown(new TimeSpan(0, meterInterval, 0));
        }

        public static System.DateTime GetLastPointProfil(int iDMeter, int idPort)
        {
            return MeterDevice.GetLastDate(20, iDMeter, idPort);
        }

        /// <summary>
        /// Starts from query 20 and moves one period ahead when d_gr already holds a value at or
        /// after that date; 10:00 with a 30-minute period gives 10:30. Query errors leave the
        /// GetLastDate result unchanged.
        /// </summary>
        public static DateTime GetLastPointProfilV2(int idMeter, int idPort = 0)
        {
            DateTime res = GetLastDate(20, idMeter, idPort);

            try
            {
                var d = ModuleDB.SelectScalar(string.Format(
                    "(Select max(dt)from d_Gr where idFiders=(Select idFiders from t_Schet where idSchet={0}) and rcode=100 and val is not null)", idMeter));
                DateTime dt = d is DBNull ? new DateTime(0) : (DateTime)d;
                if (dt >= res)
                {
                    var gr = int.Parse(ModuleDB.SelectScalar(string.Format(
                        "select gr.value from t_schet s, sp_grcom gr where s.idschet={0} and s.idgrcom=gr.idgrcom", idMeter)).ToString());

                    res = res.AddMinutes(gr);
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// Same as GetLastPointProfilV2, but checks d_gr for the given feeder directly.
        /// </summary>
        public static DateTime GetLastPointProfilV3(int idFider, int idMeter, int idPort)
        {
            DateTime res = GetLastDate(20, idMeter, idPort);
            try
            {
                var d = ModuleDB.SelectScalar(string.Format(
                    "(Select max(dt)from d_Gr where idFiders={0} and rcode=100 and val is not null)", idFider));
                DateTime dt = d is DBNull ? new DateTime(0) : (DateTime)d;

                if (dt >= res)
                {
                    var gr = int.Parse(ModuleDB.SelectScalar(string.Format(
                        "select gr.value from t_schet s, sp_grcom gr where s.idschet={0} and s.idgrcom=gr.idgrcom", idMeter)).ToString());

                    res = res.AddMinutes(gr);
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// For device types 1 and 3, returns the earliest query-20 date over the slaves, starting
        /// from Now. All slaves count when subDevs is null, otherwise only those whose id string is
        /// in subDevs, and with no matching slave the result is Now. GetSlaves returns a flat list
        /// whose even positions hold slave ids, and slaves are looked up with port 0.
        /// </summary>
        public static System.DateTime GetLastPointProfil(int iDMeter, int devType, ArrayList subDevs, int idPort)
        {
            ArrayList arrayList;
            if (devType != 1 && devType != 3)
                return MeterDevice.GetLastDate(20, iDMeter, idPort);
            DateTime now = DateTime.Now;
            arrayList = FuncClass.GetSlaves(iDMeter);
            for (int index = 0; index < arrayList.Count / 2; ++index)
            {
                int num = int.Parse(arrayList[2 * index].ToString());
                if (subDevs == null || subDevs.IndexOf(num.ToString()) != -1)
                {
                    DateTime lastDate = MeterDevice.GetLastDate(20, num, 0);
                    if (lastDate < now)
                        now = lastDate;
                }
            }
            return now;
        }

        /// <summary>
        /// Same slave scheme as GetLastPointProfil, with query 26.
        /// </summary>
        public static System.DateTime GetLastDataBillingWithSlave(int iDMeter, int devType, ArrayList subDevs, int idPort)
        {
            ArrayList arrayList;
            if (devType != 1 && devType != 3)
                return MeterDevice.GetLastDate(26, iDMeter, idPort);
            System.DateTime now = System.DateTime.Now;
            arrayList = FuncClass.GetSlaves(iDMeter);
            for (int index = 0; index < arrayList.Count / 2; ++index)
            {
                int num = int.Parse(arrayList[2 * index].ToString());
                if (subDevs == null || subDevs.IndexOf(num.ToString()) != -1)
                {
                    System.DateTime lastDate = MeterDevice.GetLastDate(26, num, 0);
                    if (lastDate < now)
                        now = lastDate;
                }
            }
            return now;
        }

        /// <summary>
        /// Same slave scheme, with query 64.
        /// </summary>
        public static System.DateTime GetLastPointProfil30WithSlave(int iDMeter, int devType, ArrayList subDevs, int idPort)
        {
            ArrayList arrayList;
            if (devType != 1 && devType != 3)
                return MeterDevice.GetLastDate(64, iDMeter, idPort);
            System.DateTime now = System.DateTime.Now;
            arrayList = FuncClass.GetSlaves(iDMeter);
            for (int index = 0; index < arrayList.Count / 2; ++index)
            {
                int num = int.Parse(arrayList[2 * index].ToString());
                if (subDevs == null || subDevs.IndexOf(num.ToString()) != -1)
                {
                    System.DateTime lastDate = MeterDevice.GetLastDate(64, num, 0);
                    if (lastDate < now)
                        now = lastDate;
                }
            }
            return now;
        }

        public System.DateTime GetLastDataBillingV2()
        {
            return GetLastDataBillingV2(IdDevice, PortID);
        }

        /// <summary>
        /// Query-26 date, moved back one day when it falls at midnight and no d_Autoread row (rcode
        /// not 107) exists at exactly that time; the time part is always dropped. For example,
        /// today 00:00 with no such row gives yesterday.
        /// </summary>
        public static System.DateTime GetLastDataBillingV2(int idMeter, int idPort = 0)
        {
            DateTime res = GetLastDate(26, idMeter, idPort);

            try
            {
                var d = ModuleDB.SelectScalar(string.Format(@"Select 1 WHERE EXISTS(Select 1 from d_Autoread
 where idFiders=(Select idFiders from t_Schet where idSchet={0}) and rcode!=107 and dt={1})", idMeter, MainVar.DateToDateFormat(res)));

                if (d == null || d is DBNull || d.ToString() != "1")
                {
                    if (res == res.Date)
                        res = res.AddDays(-1);
                }
            }
            catch { }

            return res.Date;
        }

        /// <summary>
        /// Starts from the billing date and, if d_Autoread holds later rows (rcode not 107),
        /// returns the newest one plus one second.
        /// </summary>
        public static System.DateTime GetLastDataAutoread(int idMeter, int idPort)
        {
            DateTime res = GetLastDataBillingV2(idMeter, idPort);

            try
            {
                var d = ModuleDB.SelectScalar(string.Format(@"(select max(dt) from d_Autoread
 where idFiders=(Select idFiders from t_Schet where idSchet={0}) and rcode!=107 and dt>{1})", idMeter, MainVar.DateToDateFormat(res)));

                if (!(d is DBNull))
                {
                    res = (DateTime)d;
                    res = res.AddSeconds(1);
                }
            }
            catch { }

            return res;
        }

        public static System.DateTime GetLastDataBilling(int idMeter, int idPort = 0)
        {
            return MeterDevice.GetLastDate(26, idMeter, idPort);
        }

        public static System.DateTime GetLastDataJurnal(int idMeter, int idPort = 0)
        {
            return MeterDevice.GetLastDate(49, idMeter, idPort);
        }

        /// <summary>
        /// Query-49 date, moved back one day when no d_jurnal row exists at exactly that time, then
        /// cut to the date.
        /// </summary>
        public static DateTime GetLastDataJurnalV2(int idMeter, int idPort = 0)
        {
            DateTime res = GetLastDate(49, idMeter, idPort);

            try
            {
                var d = ModuleDB.SelectScalar(string.Format(@"Select 1 WHERE EXISTS (Select 1 from d_jurnal 
 where idFiders=(Select idFiders from t_Schet where idSchet={0}) and dt={1}) ", idMeter, MainVar.DateToDateFormat(res)));

                if (d is DBNull || d.ToString() != "1")
                {
                    res = res.AddDays(-1);
                }
            }
            catch { }

            return res.Date;
        }

        public static System.DateTime GetLastDataMultim(int idMeter, int idPort)
        {
            return MeterDevice.GetLastDate(48, idMeter, idPort);
        }

        public static System.DateTime GetLastDataGrPokaz(int idMeter, int idPort)
        {
            return MeterDevice.GetLastDate(59, idMeter, idPort);
        }

        /// <summary>
        /// Like GetLastPointProfilV2 for query 59, but checks d_gr rows that have val_pokaz set.
        /// </summary>
        public static System.DateTime GetLastDataGrPokazV2(int idMeter, int idPort = 0)
        {
            var res = GetLastDate(59, idMeter, idPort);

            try
            {
                var d = ModuleDB.SelectScalar(string.Format(
                    "(Select max(dt)from d_Gr where idFiders=(Select idFiders from t_Schet where idSchet={0}) and rcode=100 and val_pokaz is not null)", idMeter));
                DateTime dt = d is DBNull ? new DateTime(0) : (DateTime)d;
                if (dt >= res)
                {
                    var gr = int.Parse(ModuleDB.SelectScalar(string.Format(
                        "select gr.value from t_schet s, sp_grcom gr where s.idschet={0} and s.idgrcom=gr.idgrcom", idMeter)).ToString());

                    res = res.AddMinutes(gr);
                }
            }
            catch { }

            return res;
        }

        public static System.DateTime GetLastDataQualityParam(int idMeter, int idPort)
        {
            return MeterDevice.GetLastDate(62, idMeter, idPort);
        }

        public static System.DateTime GetLastDataQualityGrParam(int idMeter, int idPort)
        {
            return MeterDevice.GetLastDate(65, idMeter, idPort);
        }

        /// <summary>
        /// string.Replace changes every "4" in the stored query text into typeParam, not only the
        /// first.
        /// </summary>
        public static System.DateTime GetLastDataQualityParam(int idMeter, int idPort, int typeParam)
        {
            return MeterDevice.GetLastDate(65, idMeter, idPort, new string[2]
            {
        "4",
        typeParam.ToString()
            });
        }

        /// <summary>
        /// Maps query ids to table numbers for GetDeep. These match the idtable values in
        /// LoadChannels2 (1 needAU, 2 needGR, 3 needSOB, 4 needParam, 6 needGRPok). Quality queries
        /// 62 and 65 share 7, and unknown ids give 0.
        /// </summary>
        private static int SqlCodeToTableNum(int code)
        {
            if (code == 20)
                return 2;
            if (code == 26)
                return 1;
            if (code == 49)
                return 3;
            if (code == 48)
                return 4;
            if (code == 59)
                return 6;
            if (code == 62)
                return 7;
            if (code == 65)
                return 7;
            return 0;
        }

        public static int GetDeepGrPokaz(int idMeter)
        {
            return MeterDevice.GetDeep(6, idMeter, 0);
        }

        public static int GetDeep(int idMeter, int idPort)
        {
            return MeterDevice.GetDeep(0, idMeter, idPort);
        }

        /// <summary>
        /// Reads the depth query (sqlqry id 50), formats it with the table number, meter and port,
        /// and parses the scalar. On failure it retries with port 0, then falls back to
        /// MainVar.DefaulReqDeep, logging each failure.
        /// </summary>
        protected static int GetDeep(int tableNum, int idMeter, int idPort)
        {
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            try
            {
                String sk = (string)SQLQuery.SelectScalar("select sql_str from sqlqry where sql_id=50 and sql_type='" + MainVar.cDB_TYPE + "'", DBToolKit.sqlConn);
                string sql = string.Format(sk, tableNum, idMeter, idPort);
                return int.Parse(SQLQuery.SelectScalar(sql, DBToolKit.sqlConn).ToString());
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("GetDeep error", ex);
                try
                {
                    string sql = string.Format((string)SQLQuery.SelectScalar("select sql_str from sqlqry where sql_id=50 and sql_type='" + MainVar.cDB_TYPE + "'", DBToolKit.sqlConn), tableNum, idMeter, 0);
                    return int.Parse(SQLQuery.SelectScalar(sql, DBToolKit.sqlConn).ToString());
                }
                catch (Exception ex2)
                {
                    WWErrors.ToConsole("GetDeep error 2", ex2);
                    return MainVar.DefaulReqDeep;
                }
            }
        }

        /// <summary>
        /// Âûïîëíèòü SQL îïåðàòîðû
        /// </summary>
        public void ExecSqls()
        {
            // Uses the batched form; the bool overload sends the array through
            // SQLQuery.ExecNonQuery instead.
            if (IsTestKey)
                return;
            ExecAllSqlsAtOnce();
        }

        public void ExecSqls(bool showSqls)
        {
            if (IsTestKey)
                return;

            try
            {
                if (queryResult == null)
                    return;

                // The argument hides the showSqls property, so the caller alone decides whether
                // the statements are logged.
                if (showSqls)
                {
                    foreach (var q in queryResult)
                    {
                        if (!string.IsNullOrEmpty(q))
                            WWErrors.ToConsole(" SQLS << "+q, this);
                    }
                }
                
                SQLQuery.ExecNonQuery(DBToolKit.sqlConn, this.queryResult);
                
            }
            catch (Exception ex)
            {
                string strEx = Capt + ARM.Properties.CommonResource.cWriteDbError + ex;
                throw WWErrors.CatchException(ex, false, true, strEx);
            }
        }


        /// <summary>
        /// Sends queryResult in blocks wrapped in MainVar.OraBegin/OraEnd, with at most 1000
        /// non-empty statements per block. Empty or null entries are skipped and not counted, so
        /// 2500 statements make blocks of 1000, 1000 and 500. Errors are wrapped with the caption
        /// and rethrown.
        /// </summary>
        public void ExecAllSqlsAtOnce()
        {
            if (IsTestKey)
                return;

            try
            {
                if (queryResult == null || queryResult.Length == 0)
                    return;

                var dmatrix = new StringBuilder();
                dmatrix.Append(MainVar.OraBegin);
                int ndx = 0;

                foreach (var q in queryResult)
                {
                    if (!string.IsNullOrEmpty(q))
                    {
                        dmatrix.AppendFormat("{0};\r\n", q);
                        ndx++;
                    }

                    if (ndx == 1000)
                    {
                        dmatrix.Append(MainVar.OraEnd);
                        var qr = dmatrix.ToString();

                        if (showSqls)
                        {
                            if (!string.IsNullOrEmpty(qr))
                                WWErrors.ToConsole(" SQLS <<\r\n" + qr, this);
                        }

                        SQLQuery.ExecAllQuerysAtOnce(DBToolKit.sqlConn, qr.ToString());
                        dmatrix = new StringBuilder();
                        dmatrix.Append(MainVar.OraBegin);
                        ndx = 0;
                    }
                }

                if (ndx > 0)
                {
                    dmatrix.Append(MainVar.OraEnd);
                    var qr = dmatrix.ToString();

                    if (showSqls)
                    {
                        if (!string.IsNullOrEmpty(qr))
                            WWErrors.ToConsole(" SQLS <<\r\n" + qr, this);
                    }
                    SQLQuery.ExecAllQuerysAtOnce(DBToolKit.sqlConn, qr.ToString());
                }

            }
            catch (Exception ex)
            {
                string strEx = Capt + ARM.Properties.CommonResource.cWriteDbError + ex;
                throw WWErrors.CatchException(ex, false, true, strEx);
            }
        }

        /// <summary>
        /// Logs entries from idx down to 0 when showSqls is on, then passes idx to
        /// ExecNonQueryDesc; idx must lie within queryResult.
        /// </summary>
        protected void ExecSqlsDesc(int idx)
        {
            if (IsTestKey)
                return;

            try
            {
                if (queryResult == null)
                    return;

                if (showSqls)
                {
                    for (int i = idx; i >= 0; i--)
                    {
                        if (!string.IsNullOrEmpty(queryResult[i]))
                            WWErrors.ToConsole(" SQLS << "+queryResult[i], this);
                    }
                }

                SQLQuery.ExecNonQueryDesc(DBToolKit.sqlConn, false, idx, queryResult);
            }
            catch (Exception ex)
            {
                string strEx = Capt + ARM.Properties.CommonResource.cWriteDbError + ex;
                throw WWErrors.CatchException(ex, false, true, strEx);
            }

        }

        /// <summary>
        /// True only when the reported interval equals meterInterval; a mismatch is logged.
        /// </summary>
        protected bool CheckInterval(int interval)
        {
            if (interval != meterInterval)
            {
                WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.cWrongIterval, interval, meterInterval), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the fixed text "5" whatever the port settings.
        /// </summary>
        protected string BoudeRatToStrNum()
        {
            return "5";
        }

        /// <summary>
        /// Numeric comparison, so leading zeros in nMeter are ignored: "00123" matches 123. A
        /// non-numeric serial never matches.
        /// </summary>
        public virtual bool CheckSerial()
        {
            ulong serial;

            return ulong.TryParse(nMeter, out serial) && MeterSerial == serial;
        }

        /// <summary>
        /// PC time to meter time: subtract the zone offset, and one more hour when the PC time is
        /// in DST and the meter does not use DST. Example: offset 120, in DST, useDST false: 12:00
        /// becomes 09:00.
        /// </summary>
        public DateTime DateToMeterDate(DateTime dt)
        {
            if (timeShift == -1)
                return dt;

            if (dt.IsDaylightSavingTime() && !useDST)
                return dt.AddMinutes(-timeShift-60);

            return dt.AddMinutes(-timeShift);
        }

        /// <summary>
        /// Inverse of DateToMeterDate: add the offset, and without DST add an hour when the shifted
        /// time, or that time plus one hour for meter times outside DST, is in DST. Example: offset
        /// 120 and a summer meter time of 09:00 give 11:00, then 12:00.
        /// </summary>
        public DateTime MeterDateToDate(DateTime dt)
        {
            if (timeShift == -1)
                return dt;

            var res = dt;

            if (!useDST)
            {
                res = res.AddMinutes(timeShift);

                if (!dt.IsDaylightSavingTime())
                {
                    if (res.AddMinutes(60).IsDaylightSavingTime())
                        res = res.AddMinutes(60);
                } else if (res.IsDaylightSavingTime())
                    res = res.AddMinutes(60);
            }
            else
            {
                res = res.AddMinutes(timeShift);
            }


            return res;
        }

        /// <summary>
        /// Angle in degrees for a cosine; 0.5 gives 60. Inputs outside -1..1 give NaN.
        /// </summary>
        public static double Cos2Angle(double cosFi)
        {
            return Math.Acos(cosFi) / (Math.PI / 180);
        }

        /// <summary>
        /// Reads a node parameter through the meter's conftree node. A missing node, a missing
        /// value or an error gives "".
        /// </summary>
        public string GetMeterParam(string pName)
        {
            var sql = string.Format("select idnode from t_conftree where typedenom='METER' and objref={0}", IdDevice);
            try
            {
                object vRes = SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
                if (vRes == null)
                    return "";

                sql = string.Format("select paramval from t_nodeparam where idnode={0} and paramdenom='{1}'", vRes, pName?.Replace("'", "''"));
                vRes = SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
                if (vRes == null)
                    return "";

                return vRes.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the newest value by dateval together with its date; pDate stays null when no row
        /// is found.
        /// </summary>
        public string GetMeterParamWithDate(string pName, out DateTime? pDate)
        {
            try
            {
                pDate = null;
                var sql = $"select idnode from t_conftree where typedenom='METER' and objref={IdDevice}";
                var vRes = SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
                if (vRes == null)
                {
                    return "";
                }

                sql = $"select paramval,dateval from t_nodeparam where idnode={vRes} and paramdenom='{pName?.Replace("'", "''")}' order by dateval desc";

                IDataReader dt = SQLQuery.Select(sql, DBToolKit.sqlConn, true);

                string result = "";
                if (dt != null)
                {
                    if (dt.Read())
                    {
                        result = Convert.ToString(dt[0]);
                        pDate = Convert.ToDateTime(dt[1]);
                    }

                    dt.Close();
                }
                return result;
            }
            catch
            {
                pDate = null;
                return "";
            }
        }

        /// <summary>
        /// Removes the name from t_schetparam, not from the node parameters that SetMeterParam
        /// writes. Errors are ignored.
        /// </summary>
        public void RemoveMeterParam(string pName)
        {
            try
            {
                string sql = $"delete from t_schetparam where idschet={idDevice} and paramname='{pName?.Replace("'", "''")}'";

                SQLQuery.ExecNonQuery(sql, DBToolKit.sqlConn);
            }
            catch { }
        }

        /// <summary>
        /// Parameters of the conftree node for (denom, objId). Rows come newest first and only the
        /// first of each name is kept, so the newest value wins. A failure returns whatever was
        /// gathered so far.
        /// </summary>
        public static Dictionary<string, string> GetNodeParamSet(int objId, string denom)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            try
            {
                object idnode = SQLQuery.SelectScalar($"select idnode from t_conftree where typedenom='{denom?.Replace("'", "''")}' and objref={objId}", DBToolKit.sqlConn);
                if (idnode == null)
                    return ret;

                var dr = SQLQuery.Select($"select paramdenom, paramval from t_nodeparam where idnode={idnode} order by dateval desc", DBToolKit.sqlConn, true);
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        if(!ret.ContainsKey(dr["paramdenom"].ToString()))
                            ret.Add(dr["paramdenom"].ToString(), dr["paramval"].ToString());
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
        }


        public void SetMeterParam(string pName, string val, int idMeter = -1)
        {
            SetMeterParam(pName, val, DateTime.MinValue, true, idMeter);
        }

        /// <summary>
        /// Writes a node parameter for idMeter, or this meter when it is -1, first deleting older
        /// values of the name when useDel is set. Nothing is written when the meter has no conftree
        /// node. Hashtable.Add throws if MeterParam already has the name and the catch hides it, so
        /// the database is updated but MeterParam keeps the old value.
        /// </summary>
        public void SetMeterParam(string pName, string val, DateTime dt, bool useDel, int idMeter = -1)
        {
            try
            {
                if (idMeter == -1) 
                    idMeter = idDevice;

                object vRes = SQLQuery.SelectScalar(string.Format("select idnode from t_conftree where typedenom='METER' and objref={0}", idMeter), DBToolKit.sqlConn);
                if (vRes == null)
                    return;

                if (useDel)
                {
                    SQLQuery.ExecNonQuery(string.Format("delete from t_nodeparam where idnode={0} and paramdenom='{1}'", vRes, pName?.Replace("'", "''")), DBToolKit.sqlConn);
                }

                SQLQuery.ExecNonQuery(
                    $"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values({vRes}, '{pName?.Replace("'", "''")}', '{val?.Replace("'", "''")}', {MainVar.DateToDateTimeFormat(dt)})",
                    DBToolKit.sqlConn);

                MeterParam.Add(pName, val);
            }
            catch { }
        }

        /// <summary>
        /// Parses queued statements back into values and appends derived AddToQuality rows for the
        /// same time. Each statement is split on commas. A four-field AddToQuality is keyed by its
        /// code (third field); other statements with eight or more fields are keyed
        /// "dr.dim.smallcode". With useAddToData false, the third field picks one of 18 fixed keys.
        /// A repeated key throws in Add and that statement is skipped, so the first value wins.
        /// </summary>
        public void Calculate_PQS_Params(List<string> querys, DateTime dt, bool useAddToData = true)
        {

            var valDict = new Dictionary<string, double>();
            foreach (var query in querys)
            {
                try
                {
                    var qspl = query.Split(',');
                    if (useAddToData)
                    {   // 0       1         2        3      4          5      6       7
                        // AddToData(idfider, dt, value, daten, actualn, dr, dim, smallcode, tariff, zone)
                        if (qspl.Length == 4 && qspl[0].ToLower().Contains("addtoquality"))
                        {
                            // The value is the fourth field with spaces and the closing
                            // parenthesis trimmed.
                            valDict.Add(qspl[2].Trim(), Convert.ToDouble(qspl[3].Trim(' ', ')')));
                        }
                        else
                        {
                            if (qspl.Length < 8)
                                continue;

                            var p0 = qspl[5].Trim() + '.' + qspl[6].Trim() + '.' + qspl[7].Trim();

                            valDict.Add(p0, Convert.ToDouble(qspl[2].Trim()));
                        }
                    }
                    else
                    {
                        // AddToQuality(fider, dt, value, name, idparam)
                        if (qspl.Length < 4)
                            continue;

                        var obis = "";
                        int imin;

                        if (int.TryParse(qspl[2].Trim(), out imin))
                        {
                            switch (imin)
                            {
                                case 1: obis = "21.7.0"; break;
                                case 2: obis = "41.7.0"; break;
                                case 3: obis = "61.7.0"; break;
                                case 4: obis = "29.7.0"; break;
                                case 5: obis = "49.7.0"; break;
                                case 6: obis = "69.7.0"; break;
                                case 7: obis = "14.7.0"; break;
                                case 8: obis = "31.7.0"; break;
                                case 9: obis = "51.7.0"; break;
                                case 10: obis = "71.7.0"; break;
                                case 11: obis = "32.7.0"; break;
                                case 12: obis = "52.7.0"; break;
                                case 13: obis = "72.7.0"; break;
                                case 14: obis = "81.7.40"; break;
                                case 15: obis = "81.7.51"; break;
                                case 16: obis = "81.7.62"; break;
                                case 17: obis = "81.7.10"; break;
                                case 18: obis = "81.7.20"; break;
                            }

                            if (!string.IsNullOrEmpty(obis))
                                valDict.Add(obis, Convert.ToDouble(qspl[3].Trim(' ', ')')));
                        }
                    }
                }
                catch { }
            }

            // Nothing is derived when no value was parsed.
            if (valDict.Count <= 0)
                return;

            double degrad = 180 / Math.PI;
            double val;
            double p = 0;
            double q = p;
            int idparam = 22;

            // Param 22 is the sum of keys 21.7.0, 41.7.0 and 61.7.0. Absent keys count as 0, so it
            // is written even when all three are missing.
            val = 0;
            if (valDict.ContainsKey("21.7.0"))
                val += valDict["21.7.0"];

            if (valDict.ContainsKey("41.7.0"))
                val += valDict["41.7.0"];

            if (valDict.ContainsKey("61.7.0"))
                val += valDict["61.7.0"];

            if (!double.IsNaN(val))
            {
                querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam, val.ToString("F5"))));
            }


            double q1, q2, q3, p1, p2, p3;
            p1 = p2 = p3 = q1 = q2 = q3 = 0;

            // Each of q1..q3 uses a value already given under its code (19, 20 or 21). Otherwise
            // it is the product of two values times the sine of an angle in degrees, divided by
            // 1000, and is then also written under that code. Example: 230 × 5 × sin 30° / 1000 =
            // 0.575.
            if (valDict.ContainsKey("19"))
                q1 = valDict["19"];
            else if (valDict.ContainsKey("31.7.0") && valDict.ContainsKey("32.7.0") && valDict.ContainsKey("81.7.40"))
            {
                idparam = 19;
                q1 = valDict["31.7.0"] * valDict["32.7.0"] * Math.Sin(valDict["81.7.40"] / degrad) / 1000;

                if (!double.IsNaN(q1))
                {
                    querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam, q1.ToString("F5"))));
                }
            }

            if (valDict.ContainsKey("20"))
                q2 = valDict["20"];
            else if (valDict.ContainsKey("51.7.0") && valDict.ContainsKey("52.7.0") && valDict.ContainsKey("81.7.51"))
            {
                idparam = 20;
                q2 = valDict["51.7.0"] * valDict["52.7.0"] * Math.Sin(valDict["81.7.51"] / degrad) / 1000;
                if (!double.IsNaN(q2))
                {
                    querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam, q2.ToString("F5"))));
                }
            }

            if (valDict.ContainsKey("21"))
                q3 = valDict["21"];
            else if (valDict.ContainsKey("71.7.0") && valDict.ContainsKey("72.7.0") && valDict.ContainsKey("81.7.62"))
            {
                idparam = 21;
                q3 = valDict["71.7.0"] * valDict["72.7.0"] * Math.Sin(valDict["81.7.62"] / degrad) / 1000;
                if (!double.IsNaN(q3))
                {
                    querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam, q3.ToString("F5"))));
                }

            }

            // Param 23 is q1+q2+q3, where each term is 0 when neither of its sources exists.
            idparam = 23;
            q = q1 + q2 + q3;
            if (!double.IsNaN(q))
            {
                querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam, q.ToString("F5"))));
            }

            // Param 24 sums three more keys the same way, so it is 0 when none of them exists.
            idparam = 24;
            if (valDict.ContainsKey("29.7.0"))
                p += valDict["29.7.0"];

            if (valDict.ContainsKey("49.7.0"))
                p += valDict["49.7.0"];

            if (valDict.ContainsKey("69.7.0"))
                p += valDict["69.7.0"];

            if (!double.IsNaN(p))
            {
                querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam, p.ToString("F5"))));
            }

            // Param 25 is only written when p is non-zero, which keeps the division defined.
            if (p != 0 && !double.IsNaN(p)) 
            {
                idparam = 25;
                val = val / p; // tgFi
                if (!double.IsNaN(val))
                {
                    querys.Add(MainVar.MakeExecSQL("AddToQuality",
                        string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idparam,
                            val.ToString("F5"))));
                }
            }
        }

        /// <summary>
        /// Strips spaces, dashes and line breaks, then parses each two-digit pair in base 16;
        /// "0A-FF" gives {0x0A, 0xFF}. An odd digit count makes the last Substring throw, and a
        /// non-hex pair throws FormatException.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            hex = hex.Replace(" ", "").Replace("-", "").Replace("\n", "").Replace("\r", "");
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }
    }
}
