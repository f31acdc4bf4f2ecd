/*
 * Builds the SQL that stores readings parsed from mail messages for fiders and groups, and starts
 * recalculation once they are stored. A private constructor opens three DM connections held in
 * static fields. Most lookups and writes go through dm; dmStatus and dmUPPD are reached only
 * through their own ExecQry wrappers. AddToD_GR, addFidersData and addParadoxData find a fider
 * through the task's ms_mailfiders mapping or a meter serial, optionally apply coefficient and
 * loss corrections, and return a string of AddToData calls without running it. UseRequest runs
 * such text on dm, and ProcessAcceptedData then recalculates each fider, taking a separate path
 * for fiders marked IS_FIXED.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;

using ARM;
using ARM.Properties;
using MailServer.Parser;

namespace MailServer.DB
{
    partial class dbManager
    {
        /// <summary>
        /// Main connection, used for nearly every query in this class. It is public and static, so
        /// the static dmExecQry and CommonExecQry can use it without an instance.
        /// </summary>
        public static DM dm;
        /// <summary>
        /// Second connection, reached only through dmStatusExecQry.
        /// </summary>
        private static DM dmStatus;
        /// <summary>
        /// Third connection, reached only through dmUPPDExecQry.
        /// </summary>
        private static DM dmUPPD;
        
        /// <summary>
        /// Slot for the single instance of this class. The constructor is private, so instances can
        /// only be created inside the class.
        /// </summary>
        private static dbManager instance;

        #region Confirm

        /// <summary>
        /// Format string with seven placeholders for one ms_archivedata row. Only row_code ({1}) is
        /// wrapped in quotes, so every other argument must already be valid SQL literal text.
        /// </summary>
        public readonly string DataArchReq = "insert into ms_archivedata (idarc_ref, row_code, data_code, data_val, rcode, fidersid, dr) values ({0},'{1}',{2},{3},{4},{5},{6});";

        /// <summary>
        /// Holds the number 202 as text.
        /// </summary>
        private readonly string NotAcceptableRcodeList = 202.ToString();

        /// <summary>
        /// Opens the three connections and fixes the number format for this thread. Only a failed
        /// main connection stops construction; a false result from the other two Connect calls does
        /// not. Any exception is rethrown with the main connection string added to the message.
        /// </summary>
        private dbManager()
        {
            try
            {
                dm = new DM();
                dmStatus = new DM();
                dmUPPD = new DM();

                if (!dm.Connect())
                {
                    WWErrors.ToConsole(1, 0, CommonResource.logNotConnectBD);
                    throw new System.Exception(CommonResource.logNotConnectBD);
                }

                dmStatus.Connect();
                dmUPPD.Connect();

                // Numbers are concatenated straight into SQL text elsewhere in this class (for
                // example tmp in AddToD_GR). Forcing "." as the decimal separator keeps 1.5 from
                // being written as 1,5, which would split one SQL argument into two. This affects
                // only the thread that runs the constructor.
                var cultureinfo = 
                    (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                cultureinfo.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureinfo;
            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message + "\r\n" + dm.DBCon.ConnectionString);
            }
        }

        public static bool dmExecQry(DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            return CommonExecQry(dm, DS, Alias, SqlStr, args);
        }

        public bool dmStatusExecQry(DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            return CommonExecQry(dmStatus, DS, Alias, SqlStr, args);
        }

        public bool dmUPPDExecQry(DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            return CommonExecQry(dmUPPD, DS, Alias, SqlStr, args);
        }

        /// <summary>
        /// Shared body of the three ExecQry wrappers. ExecQryCommon is asked to throw, and the
        /// exception is caught here. So a failed query is logged with its SQL text and the method
        /// returns false instead of propagating. The exception details are appended only when
        /// logLevel is above 1.
        /// </summary>
        public static bool CommonExecQry(DM inDM, DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            bool res = false;
            try
            {
                res = inDM.ExecQryCommon(DS, Alias, SqlStr, false, DM.ExceptionAction.ThrowException, args);
            }
            catch (System.Exception e)
            {
                WWErrors.ToConsole(1, 0, "Error in sql: " + SqlStr + (Config.Instance.logLevel > 1 ? " Error: " + e : ""));
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so a value can sit inside '...' in SQL text. For example,
        /// O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Просто получить свойства

        public string getFirmName()
        {
            return dm.GetString("SELECT NameFirma FROM sp_DESCFIRMA");
        }

        public int getFirmCode()
        {
            return dm.GetNumber("SELECT ContractID FROM sp_DESCFIRMA");
        }
        #endregion

        /// <summary>
        /// Looks up the codeinmaket of a subelement: type 'F' when IsFider is true, 'G' for a
        /// group.
        /// </summary>
        private string getFiderNameFromTask(int idTask, int idFider, bool IsFider)
        {
            return dm.GetString(@"SELECT codeinmaket FROM ms_mailfiders WHERE idtask={0} and subelement_id={1} and subelement_type = '{2}'",
                idTask, idFider, IsFider? 'F' : 'G');
        }

        /// <summary>
        /// Reverse lookup from a message code to a subelement id. The callers treat a result of 0
        /// as not found, and then retry with the group type.
        /// </summary>
        private int getFiderIDFromTaskByFiderByCodeinmaket(int idTask, string inCodename, bool IsFider)
        {
            return dm.GetNumber(@"SELECT subelement_id FROM ms_mailfiders WHERE idtask={0} and codeinmaket='{1}' and subelement_type = '{2}'",
                idTask, EscapeSql(inCodename), IsFider? 'F' : 'G');
        }

        #region Получение параметров fider'a

        /// <summary>
        /// Returns false for every task, so the dr swap switches in the callers never run and t_dr
        /// always equals dr.
        /// </summary>
        private bool getRevertDr(int idTask)
        {
            return false;
        }

        /// <summary>
        /// Reads the task's combine_bitmap and passes it to GetCBValue with 8 to decide whether
        /// values are divided by the fider coefficient.
        /// </summary>
        private bool getUseKoef(int idTask)
        {
            bool retRes = false;
            string sqlString = "SELECT combine_bitmap FROM ms_tasks where idtask=" + idTask;
            retRes = GetCBValue(dm.GetNumber(sqlString), 8);
            return retRes;
        }

        /// <summary>
        /// Asks the database function fgetfiderkoef for the fider's coefficient at dt. Any failure
        /// yields 1, which leaves values unchanged when they are divided by it.
        /// </summary>
        private double getKoef(int idFider, System.DateTime dt)
        {
            try
            {
                return dm.GetDouble("SELECT " + MainVar.FuncPrefix + "fgetfiderkoef(idFiders, " + MainVar.DateToDateTimeFormatNoZone(dt) +
                    ") FROM t_Fiders where idFiders=" + idFider);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Same combine_bitmap lookup as getUseKoef, but checked with 32. It decides whether loss
        /// correction is applied.
        /// </summary>
        private bool getUseLoss(int idTask)
        {
            bool retRes = false;
            string sqlString = "SELECT combine_bitmap FROM ms_tasks where idtask=" + idTask;
            retRes = GetCBValue(dm.GetNumber(sqlString), 32);
            return retRes;
        }

        /// <summary>
        /// Calls fgetLoss for a value. A zero value returns 0 without a query. A positive value
        /// that gets 0 back, or any exception, returns val itself. The caller then computes val +
        /// (val - loss), so returning val leaves the reading unchanged. Example: val 100 and loss
        /// 98 give a stored value of 102.
        /// </summary>
        private double getLoss(int idF, double val, System.DateTime dt, int dr)
        {
            if (val == 0)
                return 0;
            try
            {
                double l = dm.GetDouble("SELECT " + MainVar.FuncPrefix + "fgetLoss(" + idF + "," +
                    val + "," + MainVar.DateToDateTimeFormat(dt) + "," + dr + ")" + MainVar.OraDual);
                if (val > 0 && l == 0)
                    return val; else return l;
            }
            catch
            {
                return val;
            }
        }
        #endregion

        /// <summary>
        /// Turns one message row of interval values into AddToData calls, one interval per array
        /// element starting at date. Returns an empty string if the code maps to no fider or group,
        /// or if IntegrationPeriod differs from the value configured for the fider's open meter.
        /// outRealIDFider is set only after both checks pass.
        /// </summary>
        public string AddToD_GR(int inIDTask, string fiderName, MailServer.Parser.IPMaket.AcceptibleValues[] data, int dr, System.DateTime date, int IntegrationPeriod, ref int outRealIDFider, int inRCode)
        {
            int transport = getTransportByTaskId(inIDTask);
            WWErrors.ToConsole(3, transport, "AddToD_GR() Start");

            System.DateTime dt = date;

            int idFider = getFiderIDFromTaskByFiderByCodeinmaket(inIDTask, fiderName, true);
            if (idFider == 0)
                idFider = getFiderIDFromTaskByFiderByCodeinmaket(inIDTask, fiderName, false); //иначе получения данных по группе

            if (idFider == 0) 
            {
                WWErrors.ToConsole(1, getTransportByTaskId(inIDTask), CommonResource.errDataMaket, fiderName, dr);
                return "";
            }

            // Reads the integration period configured for the fider's current meter, the one whose
            // dt_end is null, and compares it with the period in the message.
            int f_IntegrationPeriod = dm.GetNumber(@"select g.value from t_Schet s, sp_grcom g where idfiders=" + idFider + @" and dt_end is null and s.idgrcom=g.idgrcom");
            if (f_IntegrationPeriod != IntegrationPeriod)
            {
                string name = dm.GetString(@"select " + MainVar.FuncPrefix + "fgetfiderpath(idfiders, 0) from t_fiders where idfiders = " + idFider + @"");
                WWErrors.ToConsole(1, transport, CommonResource.errIncomingMaketDataIntegration, IntegrationPeriod, f_IntegrationPeriod, name);
                return "";
            }
            //зафиксированный idFider для сбора телеметрии
            outRealIDFider = idFider;

            bool UseLossFlag = false;
            // Loss correction is considered only for dr 1.
            if (dr == 1 && getUseLoss(inIDTask))
                UseLossFlag = true;

            // t_num is the running interval number written as the last AddToData argument; it
            // starts at 1 for the first interval of the day.
            int t_num = 1; //Виток суток. Нумеруется перых 48 получасовок начиная с 00:00 as 1 => 00:30 as 2...
            var t_dr = dr;
            if (getRevertDr(inIDTask)) {
                switch (dr) {
                    case 1: t_dr = 2; break;
                    case 2: t_dr = 1; break;
                    case 3: t_dr = 4; break;
                    case 4: t_dr = 3; break;
                }
            }

            // An RCode of zero or below falls back to 102.
            int RCode = inRCode <= 0 ? 102 : inRCode;


            StringBuilder quary = new StringBuilder();

            var coli = 0;

            foreach (var value in data)
            {
                double t_val = 1;

                // The coefficient flag and value are fetched again for every element, and the
                // coefficient at the current interval time dt is used. A coefficient of 0 becomes
                // 1 so the division below cannot be by zero.
                var usekoef = getUseKoef(inIDTask);
                if (usekoef) {
                    t_val = getKoef(idFider, dt);
                    if (t_val == 0) t_val = 1;
                }

                System.DateTime recDate;
                int nn;
                // Values whose time has passed into the next calendar day are not stored at their
                // own time. Absent ones are skipped, though the counter and clock still advance.
                // Present ones are stored on date itself under a fixed slot nn. For a 60-minute
                // period nn is always 4. For other periods nn is 7 for the first such value and 8
                // afterwards. These records are written with coli 1. Example with 30 minutes: nn 7
                // gives recDate = date 00:00 + 6*30 min = 03:00.
                if (dt.Date > date.Date)
                {
                    if(!value.IsDataPresent)
                    {
                        t_num++;
                        dt = dt.AddMinutes(IntegrationPeriod);
                        continue;
                    }
                    else
                    {
                        nn = (IntegrationPeriod == 60) ? 4 : ((coli == 0) ? 7 : 8);
                        recDate = date.Date.AddMinutes((nn - 1) * IntegrationPeriod);
                        coli = 1;
                    }            
                }
                else
                {
                    // For a value on the same day, coli returns to 0, so the next value that moves
                    // into the next day is again treated as the first one.
                    coli = 0;
                    recDate = dt;
                    nn = t_num;
                }


                if (value.IsDataPresent)
                {
                    double val = value.Val;

                    if (UseLossFlag)
                    {
                        double lossValue = getLoss(idFider, val, dt, dr);
                        // Adds the difference between the reading and the loss function's result
                        // back onto the reading.
                        val = val + (val - lossValue);
                    }

                    double newval = val/t_val;
                    // The value stored is the rounded tmp. The precision check below works on the
                    // unrounded newval.
                    double tmp = Math.Round(newval, Config.Instance.MaxDecimalPrecision, MidpointRounding.AwayFromZero);

                    // Warns when the coefficient-divided value has non-zero digits from the sixth
                    // decimal place on. Example: 12.3456789 has its separator at index 2,
                    // Substring(8) is "789", and a warning is logged. A text such as 1.5 is too
                    // short to be checked. Text that does not parse as an int also triggers the
                    // warning.
                    if (usekoef && Config.Instance.PrecisionLimitCheck) {
                        var dot = newval.ToString();
                        int n = dot.IndexOf('.');
                        if (n == -1) n = dot.IndexOf(',');
                        if (n >= 0 && n+6 < dot.Length) {
                            var x = dot.Substring(n + 6);
                            var xi = 0;
                            if (!Int32.TryParse(x, out xi) || xi != 0)
                                WWErrors.ToConsole(2, transport, CommonResource.errDataMaket2, fiderName, dr, val, t_val);
                        }
                    }
                    
                    // Each record is appended as an AddToData call ending in ";". Nothing is
                    // executed here; the whole text is returned to the caller.
                    quary.Append(MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.ToString(MainVar.cDTime) + "', " + tmp + ", 1, 1," + t_dr + ", 29, " + coli + ", 255, " + RCode + " , " + nn) + ";");
                    
                }
                t_num++;
                dt = dt.AddMinutes(IntegrationPeriod);
            }
            return quary.ToString();
        }

        /// <summary>
        /// Runs SQL text on the main connection, such as the strings built by the Add methods.
        /// </summary>
        public void UseRequest(string inReq)
        {
            dm.ExecCommand(inReq);
        }

        /// <summary>
        /// Builds AddToData calls for the four daily totals in data[0] to data[3], all stamped with
        /// midnight of the day after inDate, using 8 and columns 0 to 3. data must have at least
        /// four elements. On a missing fider it returns an empty string and leaves outData
        /// untouched. Otherwise outData receives the fider, its meter at that date, t_dr and the
        /// date.
        /// </summary>
        public string addFidersData(int inIDTask, string fiderName, DateTime inDate, MailServer.Parser.IPMaket.AcceptibleValues[] data, int dr, int inRCode, ref MailServer.Parser.IPMaket.sReFillMeterData outData)
        {
            int transport = getTransportByTaskId(inIDTask);

            int idFider = getFiderIDFromTaskByFiderByCodeinmaket(inIDTask, fiderName, true);
            if (idFider == 0)
                idFider = getFiderIDFromTaskByFiderByCodeinmaket(inIDTask, fiderName, false); //иначе получения данных по группе

            if (idFider == 0) 
            {
                WWErrors.ToConsole(1, transport, CommonResource.errProcessGetData + CommonResource.errFiderNotExist, fiderName);
                return "";
            };

            int RCode = inRCode <= 0 ? 102 : inRCode;

            int t_dr = dr;
            if (getRevertDr(inIDTask)) {
                switch (dr) {
                    case 1: t_dr = 2; break;
                    case 2: t_dr = 1; break;
                    case 3: t_dr = 4; break;
                    case 4: t_dr = 3; break;
                }
            }

            // The totals are stored under the following day's midnight, not under inDate.
            var date = inDate.AddDays(1).Date;

            string dt = date.ToString(MainVar.cDT);
            string quary = "";

            // Each total is written only if present, formatted with exactly MaxDecimalPrecision
            // decimals. For example, F3 turns 5 into 5.000.
            if (data[0].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + data[0].Val.ToString("F" + Config.Instance.MaxDecimalPrecision) +
                        ", 1, 1, " + t_dr + ", 8, 0, 255, " + RCode + " , 0") + ";";
            }
            if (data[1].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + data[1].Val.ToString("F" + Config.Instance.MaxDecimalPrecision) +
                        ", 1, 1, " + t_dr + ", 8, 1, 255, " + RCode + " , 0") + ";";
            }
            if (data[2].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + data[2].Val.ToString("F" + Config.Instance.MaxDecimalPrecision) +
                        ", 1, 1, " + t_dr + ", 8, 2, 255, " + RCode + " , 0") + ";";
            }
            if (data[3].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + data[3].Val.ToString("F" + Config.Instance.MaxDecimalPrecision) +
                        ", 1, 1, " + t_dr + ", 8, 3, 255, " + RCode + " , 0") + ";";
            }


            outData.IdFider = idFider;
            outData.IdMeter = dm.GetNumber("select " + MainVar.FuncPrefix + "fGetidSchet(idfiders, " + MainVar.StrToDateFormat(dt) + ") from t_fiders where idfiders = " + idFider);
            outData.Dr = t_dr;
            outData.dtVal = inDate.AddDays(1).Date;
            
            return quary;
        }

        /// <summary>
        /// Handles a message keyed by meter serial instead of code. It finds, among the task's 'F'
        /// subelements, the fider whose meter at date has that serial. The first four elements
        /// become daily totals stamped at the next day's midnight, as in addFidersData. Elements
        /// from index 4 on are 30-minute values starting at date. Unlike the other Add methods,
        /// RCode is fixed at 102. outRealIDFider receives whatever id the lookup returns, with no
        /// zero check.
        /// </summary>
        public string addParadoxData(int inIDTask, string SerialNum, DateTime date, MailServer.Parser.IPMaket.AcceptibleValues[] data, int dr, ref DateTime outStartDate, ref int outRealIDFider)
        {
            // Ищем СЕРИЙНИК
            int idFider = dm.GetNumber(@"select idfiders from (select " + MainVar.FuncPrefix + "fGetidSchet(subelement_id, " + MainVar.StrToDateFormat(date.ToString(MainVar.cDT)) + @") as idschet1 from ms_mailfiders where idtask=" + inIDTask + @" and subelement_type='F') fl, t_schet sc where sc.idschet = idschet1 and sc.serial='" + EscapeSql(SerialNum) + "'");
            outRealIDFider = idFider;

            int t_dr = dr;
            if (getRevertDr(inIDTask)) {
                switch (dr) {
                    case 1: t_dr = 2; break;
                    case 2: t_dr = 1; break;
                    case 3: t_dr = 4; break;
                    case 4: t_dr = 3; break;
                }
            }

            string dt = "'" + date.AddDays(1).Date.ToString(MainVar.cDT) + "'"; 
            string quary = string.Empty;

            if (data[0].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", " + dt + ", " + data[0].Val.ToString("F" + Config.Instance.MaxDecimalPrecision)
                    + ", 1, 1, " + t_dr + ", 8, 0, 255, " + 102 + " , 0 ")
                    + ";";
            }
            if (data[1].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", " + dt + ", " + data[1].Val.ToString("F" + Config.Instance.MaxDecimalPrecision)
                     + ", 1, 1, " + t_dr + ", 8, 1, 255, " + 102 + " , 0 ")
                     + ";";
            }
            if (data[2].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", " + dt + ", " + data[2].Val.ToString("F" + Config.Instance.MaxDecimalPrecision)
                     + ", 1, 1, " + t_dr + ", 8, 2, 255, " + 102 + " , 0 ")
                     + ";";
            }
            if (data[3].IsDataPresent)
            {
                quary += MainVar.MakeExecSQL("AddToData", idFider + ", " + dt + ", " + data[3].Val.ToString("F" + Config.Instance.MaxDecimalPrecision)
                     + ", 1, 1, " + t_dr + ", 8, 3, 255, " + 102 + " , 0 ")
                     + ";";
            }

            int t_num = 1;
            DateTime dt2 = date;

            bool UseLossFlag = false;
            if (dr == 1 && getUseLoss(inIDTask))
                UseLossFlag = true;

            // outStartDate becomes the earlier of date and the latest d_gr30 time stored for this
            // fider and t_dr. Example: date on the 10th and latest stored on the 12th gives the
            // 10th.
            DateTime maxDate = dm.GetDateTime("select max(dt) from d_gr30 where idfiders = " + idFider + " and dr = " + t_dr);
            if (date < maxDate)
                maxDate = date;
            var Colonka = 0;
            foreach (var value in data)
            {
                // Skips the four daily totals already written above. Colonka is incremented on
                // every element, so the fifth element is the first interval, with t_num 1 at dt2 =
                // date.
                if (Colonka++<4) continue;

                double t_val = 1;
                var usekoef = getUseKoef(inIDTask);
                if (usekoef) {
                    t_val = getKoef(idFider, dt2);
                    if (t_val == 0) t_val = 1;
                }


                if (value.IsDataPresent)
                {
                    double val = value.Val;
                    if (UseLossFlag)
                    {
                        double lossValue = getLoss(idFider, val, dt2, dr);
                        val = val + (val - lossValue);
                    }

                    quary += MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt2.ToString(MainVar.cDTime) + "', "
                                + Math.Round(val / t_val, Config.Instance.MaxDecimalPrecision, MidpointRounding.AwayFromZero)
                                + ", 1, 1," + t_dr + @", 29,  0 , 255, " + 102 + " , "
                                + t_num) + ";";
                }
                t_num++;
                // The interval step is fixed at 30 minutes here, regardless of any configured
                // period.
                dt2 = dt2.AddMinutes(30);
            }
            outStartDate = maxDate;
            return quary;
        }

        /// <summary>
        /// Returns the meter id that fGetidSchet gives for the fider mapped to inCodename on
        /// inDate.
        /// </summary>
        public int GetIdSchetByCodeinmaket(int inIdTask, string inCodename, DateTime inDate)
        {
            string dt = inDate.ToString(MainVar.cDT);
            string quary = "select " + MainVar.FuncPrefix + "fGetidSchet(subelement_id, " + MainVar.StrToDateFormat(dt) + ") from ms_mailfiders where idtask={0} and codeinmaket='{1}' and subelement_type = 'F'";
            return dm.GetNumber(quary, inIdTask, EscapeSql(inCodename));
        }

        /// <summary>
        /// Returns the idtypefider of the fider mapped to inCodename in this task.
        /// </summary>
        public int GetIdTypeFiderByCodeinmaket(int inIdTask, string inCodename)
        {
            string quary = @"select idtypefider from t_fiders tf, (select subelement_id from ms_mailfiders where idtask={0} and codeinmaket='{1}' and subelement_type = 'F') a where tf.idfiders = a.subelement_id";
            return dm.GetNumber(quary, inIdTask, EscapeSql(inCodename));
            
        }

        /// <summary>
        /// Recalculates every fider listed after its data was stored. The meter is taken at
        /// inStartDate. For a fider whose IS_FIXED parameter is "1", graph data is first copied on
        /// localDM. Then, only for Graph or Paradox updates, the recalculation SQL is built for 1
        /// and 2 and run on dm. Other fiders are recalculated directly on dm and then copied. Any
        /// fider without a meter (idschet -1) is logged instead. Scripts are run for every fider at
        /// the end.
        /// </summary>
        public void ProcessAcceptedData(System.Collections.Generic.List<int> inFidersList, DateTime inStartDate, DateTime inFinishDate, int inTransport, MailServer.Parser.IPMaket.DBProcessTypeEnum inDBUpdateType)
        {
            string dt = inStartDate.ToString(MainVar.cDT);
            int idschet;
            string isFixed;
            foreach (int idFider in inFidersList)
            {
                idschet = dm.GetNumber("select " + MainVar.FuncPrefix + "fGetidSchet(idfiders, " + MainVar.StrToDateFormat(dt) + ") from t_fiders where idfiders = " + idFider);
                isFixed = dm.GetStringNE(@"select val from t_fidersparam where paramname ='IS_FIXED' and idFiders=" + idFider);
                if (isFixed != null && isFixed == "1") //Зафиксированный фидер
                {
                    // The copy and recalculation calls in this branch are not wrapped in try, so
                    // an exception here ends processing of the rest of the list.
                    Recalc.CopyGrToGr30(false, ARM.MainVar.localDM, idFider, inStartDate, inFinishDate);

                    if (idschet != -1)
                    {
                        if (inDBUpdateType == MailServer.Parser.IPMaket.DBProcessTypeEnum.Graph || inDBUpdateType == MailServer.Parser.IPMaket.DBProcessTypeEnum.Paradox)
                        {
                            WWErrors.ToConsole(3, inTransport, "Fixed Recalc.RecalcArchiveData() 1 Start Fider:" + idFider);
                            // RecalcArchiveData returns either an ArrayList of SQL strings or a
                            // message string. The strings are joined with ";" and run between
                            // OraBegin and OraEnd as one block.
                            object res = Recalc.RecalcArchiveData(ARM.MainVar.localDM, idschet, idFider, 0, inStartDate, 109, 1);
                            if (res is ArrayList && ((ArrayList)res).Count > 0)
                            {
                                string[] quaries = (string[])((ArrayList)res).ToArray(typeof(string));
                                dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", quaries) + MainVar.OraEnd);
                            }
                            else if (res is string)
                            {
                                WWErrors.ToConsole(3, inTransport, res.ToString());
                            }

                            WWErrors.ToConsole(3, inTransport, "Fixed Recalc.RecalcArchiveData() 2 Start   Fider:" + idFider);
                            res = Recalc.RecalcArchiveData(ARM.MainVar.localDM, idschet, idFider, 0, inStartDate, 109, 2);
                            if (res is ArrayList && ((ArrayList)res).Count > 0)
                            {
                                string[] quaries = (string[])((ArrayList)res).ToArray(typeof(string));
                                dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", quaries) + MainVar.OraEnd);
                            }
                            else if (res is string)
                            {
                                WWErrors.ToConsole(3, inTransport, res.ToString());
                            }

                            WWErrors.ToConsole(3, inTransport, "Fixed Recalc.RecalcPakazGr() 1 Start   Fider:" + idFider);
                            // A non-empty SQL string from RecalcPakazGr is run on dm; an empty
                            // result is skipped.
                            string quary = Recalc.RecalcPakazGr(ARM.MainVar.localDM, idschet, idFider, inStartDate, 1);
                            if (!string.IsNullOrEmpty(quary))
                            {
                                dm.ExecCommand(false, quary);
                            }
                            WWErrors.ToConsole(3, inTransport, "Fixed Recalc.RecalcPakazGr() 2 Start   Fider:" + idFider);
                            quary = Recalc.RecalcPakazGr(ARM.MainVar.localDM, idschet, idFider, inStartDate, 2);
                            if (!string.IsNullOrEmpty(quary))
                            {
                                dm.ExecCommand(false, quary);
                            }
                        }
                    } else
                    {
                        WWErrors.ToConsole(1, inTransport, CommonResource.errFiderNoMetter, idFider, inStartDate);
                    }
                } else
                {
                    if (idschet != -1)
                    {
                        WWErrors.ToConsole(3, inTransport, "Recalc.RecalcArchiveData() Start   Fider:" + idFider);
                        // On this path Recalc works on dm directly, so its return values are not
                        // used.
                        Recalc.RecalcArchiveData(dm, idschet, idFider, 0, inStartDate, 109);

                        WWErrors.ToConsole(3, inTransport, "Recalc.RecalcPakazGr() Start   Fider:" + idFider);
                        Recalc.RecalcPakazGr(dm, idschet, idFider, inStartDate);
                        
                    } else
                    {
                        WWErrors.ToConsole(1, inTransport, CommonResource.errFiderNoMetter, idFider, inStartDate);
                    }

                    // The fUpdate_Gr30 call text is built only for this log line; the copy itself
                    // is done by CopyGrToGr30 below.
                    WWErrors.ToConsole(3, inTransport, "CopyGrToGr30() Start   Fider:" + idFider + "   SQL:" + MainVar.MakeExecSQL("fUpdate_Gr30", idFider + ", '" + inStartDate + "', '" + inFinishDate + "'"));

                    try
                    {
                        Recalc.CopyGrToGr30(false, dm, idFider, inStartDate, inFinishDate);
                    }
                    catch (System.Exception ex)
                    {
                        WWErrors.ToConsole(1, inTransport, "CopyGrToGr30() runtime error! Fider:" + idFider + "Error: " + ex);
                    }

                    WWErrors.ToConsole(3, inTransport, "CopyGrToGr30() Finish   Fider:" + idFider);
                }

                // Script failures are logged with their message and do not stop the loop, so later
                // fiders are still processed.
                try
                {
                    Recalc.ExecuteScripts(dm, null, idFider, false);
                }
                catch (System.Exception e)
                {
                    WWErrors.ToConsole(1, inTransport, CommonResource.logScriptCalcError + e.Message);
                }
            }
        }

        /// <summary>
        /// Lists the idFiders of an object using the shared dbSet table "t_Fiders". Returns null
        /// for idObject 0, and an array in row order otherwise.
        /// </summary>
        public int[] getFidersByObject(int idObject)
        {
            if (idObject != 0)
            {
                dmExecQry(dbSet, "t_Fiders", "SELECT idFiders FROM t_Fiders WHERE idObjects={0}", idObject);

                DataTable DT = dbSet.Tables["t_Fiders"];
                DataRowCollection rows = DT.Rows;

                int count = 0;
                int[] resArr = new int[rows.Count];
                foreach (DataRow row in rows)
                {
                    // Each value is read as text from the first column and parsed with int.Parse.
                    resArr.SetValue(int.Parse(row.ItemArray[0].ToString()), count++);
                }

                return resArr;
            }
            return null;
        }

        /// <summary>
        /// Lists a task's fider ids ('F') or group ids ('G') through the dbSet table
        /// "ms_mailFiders". Returns null when idTask is 0.
        /// </summary>
        public int[] getFidersGroupsByTask(int idTask, bool IsFider)
        {
            if (idTask != 0)
            {
                // The placeholders are out of order on purpose to match the args: {0} is idTask
                // and {1} is the type letter.
                dmExecQry(dbSet, "ms_mailFiders", "SELECT subelement_id FROM ms_mailfiders WHERE subelement_type = '{1}' and idtask = {0}", idTask, IsFider ? 'F' : 'G');

                DataTable DT = dbSet.Tables["ms_mailFiders"];
                DataRowCollection rows = DT.Rows;

                int count = 0;
                int[] resArr = new int[rows.Count];
                foreach (DataRow row in rows)
                {
                    resArr.SetValue(int.Parse(row.ItemArray[0].ToString()), count++);
                }

                return resArr;
            }
            return null;
        }
    }
}
