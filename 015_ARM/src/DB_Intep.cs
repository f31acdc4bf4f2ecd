/*
 * Reads metering data for the meters linked to one feeder from an external source database and
 * turns each value into AddToData or AddToQuality statements for the local database.
 * HandShakeRemoute opens and caches the source connection and, once per connection, lets
 * ReadInversType decide which source columns hold each energy direction; the archive, profile and
 * quality readers call it first and return when no handshake exists. Each reader then lists the
 * local meters under idFider and PortID, maps every serial or point number to a source id with
 * GetMeterId, reads rows newer than the last stored date and passes the built statements through
 * queryResult to ExecSqls. With USE3YEAR set, archive and profile reads switch to month-by-month
 * passes over a fixed span, and the profile variant then recalculates stored intervals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

/// <summary>
/// Чтение из БД счетчика ИНТЕРА
/// </summary>
namespace ARM
{
    /// <summary>
    /// A MeterDevice that never talks to a port: every value comes from SQL on the source
    /// connection DBCon, while the meter list and the last stored dates come from the local
    /// database. State set by HandShakeRemoute (DBCon, dbType, dbIdx and the column names) is
    /// shared by all readers, so each reader calls HandShakeRemoute before its first source query.
    /// </summary>
    public class DB_Intep : MeterDevice
    {
        /// <summary>
        /// Source connection, created by HandShakeRemoute and reused across calls while handshake
        /// stays true; the interrupt path in HandShakeRemoute and Close close it.
        /// </summary>
        IDbConnection DBCon = null;
        /// <summary>
        /// Source database type read from the device's DBTYPE parameter; it is passed with every
        /// source query and used by MainVar.GetDBIndex to pick the connection-string template.
        /// </summary>
        string dbType = null;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType; -1 until a handshake, and a value of -1 or less
        /// makes HandShakeRemoute throw. The readers use it to format dates in the source dialect.
        /// </summary>
        int dbIdx = -1;
        /// <summary>
        /// Point type searched in the source database (SOURCE_TYPE); GetMeterId treats 0 as 1. When
        /// it equals 3 and the local interval is 3 minutes, the profile readers also probe the
        /// short-interval table.
        /// </summary>
        readonly int _inSource;
        /// <summary>
        /// Base for the dr codes written locally (EC_SOURCE_TYPE): records get the base plus 1 to
        /// 4, and 10000 acts as base 0 in most places. It is not readonly because the profile
        /// readers set it to 17200 for a second pass.
        /// </summary>
        int _outSource;
        /// <summary>
        /// Source column names of the four energy channels; readings use the same names with an M
        /// suffix, and per-phase values prefix A, B or C. ReadInversType replaces them with the
        /// inverted set, where ApName and AmName trade columns and Q1/Q2 trade with Q3/Q4.
        /// </summary>
        string ApName = "ER";
        string AmName = "ED";
        string Q1Name = "Q1";
        string Q2Name = "Q2";
        string Q3Name = "Q3";
        string Q4Name = "Q4";
        /// <summary>
        /// True when the source parameter read by ReadInversType equals 3; it also makes GetMeterId
        /// look up points by number only.
        /// </summary>
        bool _isInversEnergy;
        /// <summary>
        /// Square root of three (about 1.732), the divisor getPhaseU applies to voltages in its two
        /// ranges.
        /// </summary>
        double q3 = Math.Sqrt(3.0);
        /// <summary>
        /// Set only when READ_QUALITY is exactly "1" after trimming; otherwise LoadEnergyParam
        /// returns at once.
        /// </summary>
        bool _readQuality;
        /// <summary>
        /// Set when USE3YEAR is "1"; redirects LoadArchiveData and LoadProfileData to their
        /// month-by-month variants and makes LoadEnergyParam do nothing.
        /// </summary>
        bool _user3year;

        /// <summary>
        /// Fixes the device identity and reads four optional settings from MeterParam. A missing or
        /// blank key leaves the field at its default, 0 or false, so absent settings need no entry.
        /// </summary>
        public DB_Intep(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            capt = "DB Intep";
            deviceType = 3;
            // No port connection and no clock request: the meter is reached only through the
            // database, and GetTime just returns the local clock.
            isNeedPortConnect = false;
            useTimeRequest = false;
            if (MeterParam.Contains("SOURCE_TYPE"))
            {
                // Blank text is treated like a missing key and leaves the default 0.
                if (MeterParam["SOURCE_TYPE"].ToString().Trim() != string.Empty)
                {
                    // A non-numeric value such as "abc" falls back to 0, which GetMeterId then
                    // reads as point type 1.
                    if (!int.TryParse(MeterParam["SOURCE_TYPE"].ToString().Trim(), out _inSource))
                    {
                        _inSource = 0;
                    }
                }
            }
            if (MeterParam.Contains("EC_SOURCE_TYPE"))
            {
                if (MeterParam["EC_SOURCE_TYPE"].ToString().Trim() != string.Empty)
                {
                    // Same fallback for the output base: an unparseable value gives 0, so records
                    // are written with dr 1 to 4.
                    if (!int.TryParse(MeterParam["EC_SOURCE_TYPE"].ToString().Trim(), out _outSource))
                    {
                        _outSource = 0;
                    }
                }
            }
            if (MeterParam.Contains("READ_QUALITY"))
            {
                if (MeterParam["READ_QUALITY"].ToString().Trim() != string.Empty)
                {
                    // Any value but exactly "1", for example "yes" or "2", leaves quality reading
                    // off.
                    _readQuality = MeterParam["READ_QUALITY"].ToString().Trim() == "1";
                }
            }
            if (MeterParam.Contains("USE3YEAR"))
            {
                if (MeterParam["USE3YEAR"].ToString().Trim() != string.Empty)
                {
                    _user3year = MeterParam["USE3YEAR"].ToString().Trim() == "1";
                }
            }
        }

        /// <summary>
        /// Delegates to HandShakeRemoute, so the framework's handshake opens the source connection
        /// instead of talking to a port.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }
        /// <summary>
        /// Opens the source connection once and keeps it; later calls return at once while
        /// handshake is true, which is why every reader can call it first without reconnecting.
        /// Connection settings come from device parameters through GetDBParam, and any failure
        /// closes the connection and is rethrown as the exception returned by
        /// WWErrors.CatchException.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            string USRName;
            string USRPWD;
            string SRVName;
            string DBName;
            string ConStr;
            try
            {
                // An interrupted request drops the cached connection and clears handshake, so the
                // next call reconnects from scratch.
                if (FuncClass.IsRequestInterrupted())
                {
                    handshake = false;
                    if (DBCon != null)
                        DBCon.Close();
                    return;
                }
                // Already connected: nothing is reopened and the column names stay as set on the
                // first connection.
                if (handshake)
                {
                    return;
                }
                // Reset before reconnecting, so the catch block closes only a connection created
                // in this attempt.
                DBCon = null;
                // DBTYPE decides both the provider class and the connection-string template; an
                // unknown type is rejected just below.
                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);

                // GetDBIndex gives -1 or less for an unknown type; the throw lands in the catch
                // below and reaches the caller as a connection error.
                if (dbIdx <= -1)
                {
                    throw new Exception(string.Format(ARM.Properties.CommonResource.cDbTypeNotSupported, dbType));
                }

                // User, password, server and database name are further device parameters read
                // through GetDBParam for this idDevice.
                USRName = GetDBParam(idDevice, "USRNAME");
                USRPWD = GetDBParam(idDevice, "USRPWD");
                SRVName = GetDBParam(idDevice, "SRVNAME");
                DBName = GetDBParam(idDevice, "DBNAME");

                // The template's placeholders take, in order, provider, user, password, server and
                // database name; reordering these arguments would have to match every UsedDB
                // template.
                ConStr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, USRName, USRPWD, SRVName, DBName);


                // DM.getNewDbConnectionByType picks the connection class for dbType; Open throws
                // on failure, which the catch reports.
                DBCon = DM.getNewDbConnectionByType(dbType, ConStr);
                DBCon.Open();
                // handshake becomes true only for an open connection, after ReadInversType has had
                // its chance to change the column names. Running ReadInversType again after a
                // reconnect is harmless because it assigns fixed names rather than toggling them.
                if (DBCon.State == ConnectionState.Open)
                {
                    ReadInversType();
                    handshake = true;
                }
            }
            catch (Exception e)
            {
                // The half-opened connection is closed before reporting, so a failed attempt does
                // not keep it open.
                if (DBCon != null)
                {
                    DBCon.Close();
                }
                // The message joins Capt, the resource text for a connection error and the
                // exception text.
                string S = Capt + ARM.Properties.CommonResource.cDbConnectionError + e.Message;
                throw WWErrors.CatchException(e, true, true, S);
            }
        }

        /// <summary>
        /// No time is read from the source: the local clock is returned.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Does nothing: meter time is not set through the database.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
        }
        /// <summary>
        /// Узнать номер счетчика в БД
        /// </summary>
        /// <param name="meterSerial">серийник по базе интера</param>
        /// <returns>mid по базе интера</returns>
        private object GetMeterId(string meterSerial, int source, int npoint)
        {
            // Resolves the source point id (mid) for a local meter, with point type source and 0
            // read as 1. Inverted sources look up only by npoint: the child point of the point
            // whose npoint matches. Otherwise the serial is matched as given, then with a leading
            // zero (12345 also tries 012345), and the npoint lookup is the last attempt. Null
            // means no match, and every caller then logs and skips the meter.
            object _ret = null;
            if (_isInversEnergy)
            {
                // The inner select finds the parent point by its number; the outer one returns the
                // child with the wanted point type.
                _ret = SQLQuery.SelectScalar(string.Format("Select mid from ryda.points where parent=(select mid from ryda.points where npoint={0}) and coalesce(ptype,1)={1}", npoint, source == 0 ? 1 : source), DBCon, dbType);
            }
            else
            {
                // Point-type condition shared by both serial queries; coalesce makes a point
                // without ptype count as type 1.
                string _S = string.Format("coalesce(p.ptype,1)={0}", source == 0 ? 1 : source);
                // Doubling single quotes keeps a serial such as 12'3 from ending the SQL literal
                // early.
                string safeSerial = meterSerial == null ? null : meterSerial.Replace("'", "''");
                // Joins meters to points on mid, so a serial match must also carry the requested
                // point type; SelectScalar gives null when no row matches, which triggers the next
                // attempt.
                _ret = SQLQuery.SelectScalar("select unique p.mid from ryda.meters m, ryda.points p where m.mtrsn='" + safeSerial + "' and m.mid=p.mid and " + _S, DBCon, dbType);
                if (_ret == null)
                {
                    // Second attempt with a leading zero prepended to the serial.
                    _ret = SQLQuery.SelectScalar("select unique p.mid from ryda.meters m, ryda.points p where m.mtrsn='0" + safeSerial + "' and m.mid=p.mid and " + _S, DBCon, dbType);
                }
                if (_ret == null)
                {
                    // Last attempt: the child of the point numbered npoint. npoint is 0 when the
                    // local sortnum was not numeric, and then point 0 is searched.
                    _ret = SQLQuery.SelectScalar(string.Format("Select mid from ryda.points where parent=(select mid from ryda.points where npoint={0}) and coalesce(ptype,1)={1}", npoint, source == 0 ? 1 : source), DBCon, dbType);
                }
            }
            return _ret;
        }
        /// <summary>
        /// Получить интервала интегрирования профиля нагрузки
        /// </summary>
        /// <returns>Интервал интегрирования</returns>
        private int GetMeterInterval(object meterId, int ecInterval)
        {
            // Derives the source profile interval in minutes from the feeder's VINFO text, falling
            // back to the local interval ecInterval. VINFO containing _30_ gives 30, else _15_
            // gives 15; otherwise, and when VINFO is missing or the query throws, ecInterval is
            // returned except that 3 becomes 30. Examples: VINFO "A_15_B" → 15; no VINFO and
            // ecInterval 3 → 30; no VINFO and ecInterval 15 → 15.
            try
            {
                // meterId is formatted straight into the query, so it is whatever value GetMeterId
                // returned.
                object obj = SQLQuery.SelectScalar(string.Format("Select VINFO from ryda.feeders where mid={0}", meterId), DBCon, dbType);
                if (obj != null)
                {
                    // _30_ is checked first, so text holding both tokens gives 30.
                    if (obj.ToString().Contains("_30_")) return 30;
                    if (obj.ToString().Contains("_15_")) return 15;
                    return ecInterval == 3 ? 30 : ecInterval;
                }
            }
            catch { }
            // Reached when VINFO is null or the query failed; same fallback as above.
            if (ecInterval != 3)
                return ecInterval;
            return 30;
        }

        /// <summary>
        /// Определить тип энерегии - ап/ам
        /// </summary>
        private void ReadInversType()
        {
            // Reads one source parameter and, when it equals 3, switches to the inverted column
            // names. A missing parameter leaves the defaults; a non-numeric value throws in
            // int.Parse, is swallowed, and also leaves the names unchanged.
            try
            {
                //ED/ER
                object obj = SQLQuery.SelectScalar("select vvalue from ryda.parameter where npid=42", DBCon, dbType);
                if (obj != null)
                {
                    _isInversEnergy = int.Parse(obj.ToString()) == 3;
                }
                // The six names are assigned together so the M, A, B and C column names built from
                // them stay consistent in every reader.
                if (_isInversEnergy)
                {
                    ApName = "ED";
                    AmName = "ER";
                    Q1Name = "Q3";
                    Q2Name = "Q4";
                    Q3Name = "Q1";
                    Q4Name = "Q2";
                }
            }
            catch { };

        }
        /// <summary>
        /// Нулевой тип при чтении по А, Б, С не используем.
        /// </summary>
        double checkNull(object x)
        {
            try
            {
                // Lenient parse for the second term of a reactive sum: null, empty text (DBNull
                // gives empty text) or unparseable text yields 0, so a missing Q2 or Q4 value adds
                // nothing. The first term is parsed strictly by the callers, so its absence aborts
                // the sum instead.
                if ((x == null) || (x.ToString() == ""))
                    return 0;
                // Parses in the current culture; a value such as "1,5" or "1.5" only parses when
                // it matches that culture's decimal separator.
                return double.Parse(x.ToString());
            }
            catch
            {
                return 0;
            }

        }
        /// <summary>
        /// Loads the period readings (the M columns of BILLORG) for every enabled local meter and
        /// writes four channels, each with a total and three phase values. Each meter starts at the
        /// date from GetLastDateExt; if BILLORG rows carry a time of day, the months table is read
        /// from the same start as well. A meter's statements are collected in ExecSql and executed
        /// together before the next meter.
        /// </summary>
        public override void LoadArchiveData()
        {
            // The 3-year mode replaces this run completely.
            if (_user3year)
            {
                LoadArchiveData3Year();
                return;
            }
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveDataDb, this);
            HandShakeRemoute(Repeat);

            // HandShakeRemoute throws on a failed connection, so this guard covers the interrupted
            // case, where it returns with handshake false.
            if (!handshake) return;

            // Lists local meters under feeder idFider with serial, point number (sortnum) and two
            // per-port switches from t_schetextparam (idtable 1 and 5); coalesce(...,1) makes a
            // meter with no switch row count as enabled. Only meters whose dt_end is null are
            // listed.
            string _S = string.Format("select l.*,m.idSchet,m.serial,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needTp, t.sortnum from t_FiderLink l, t_conftree t, t_schet m left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport={0} left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=5 and p2.idport={0} where l.idSlave=m.idFiders and m.dt_end is null and t.objref=l.idslave and t.typedenom='FIDER' and l.idMaster={1}", PortID, idFider);
            if ((SubDevices != null) && (SubDevices.Count > 0))
            {
                // Restricts the run to the meters in SubDevices when that list is non-empty;
                // SubDevicesString supplies their idschet values.
                _S = _S + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            // The meter list comes from the local database on its own connection while source
            // reads use DBCon, so both readers stay open together.
            IDbConnection TmpDBCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader schet = SQLQuery.Select(_S, TmpDBCon, true);
            while (schet.Read())
            {
                // Returns at once on interrupt, leaving the current meter's statements unwritten.
                if (FuncClass.IsRequestInterrupted()) return;
                // A meter enabled only by needTp passes this test and gets an id lookup, but
                // nothing is read for it below, since reading requires needAu.
                if ((schet["needAu"].ToString() == "1") || (schet["needTp"].ToString() == "1"))
                {
                    string Serial = schet["serial"].ToString();
                    if (Serial != "")
                    {
                        // idSlave is the local device id used in every AddToData call; idSchet is
                        // used only to look up the last stored date.
                        int idDev = int.Parse(schet["idSlave"].ToString());
                        int idSch = int.Parse(schet["idSchet"].ToString());
                        int npoint;
                        // sortnum feeds GetMeterId's point-number lookup; a non-numeric value
                        // becomes 0.
                        if (!int.TryParse(schet["sortnum"].ToString(), out npoint)) npoint = 0;

                        // The lookup runs on the source connection DBCon with the configured point
                        // type.
                        object _DBMeterID = GetMeterId(Serial, _inSource, npoint);
                        if (_DBMeterID == null)
                        {
                            // A meter missing in the source is logged with serial, point number
                            // and point type, and the loop moves on.
                            WWErrors.ToConsole(string.Format("Внимание! Счетчик с/н={0} код={1} источник={2} в БД не найден...", Serial, npoint, _inSource));
                            continue;
                        }

                        List<string> ExecSql = new List<string>();

                        DateTime LastDate;
                        // An output base of 10000 counts as 0 both here, for the last-date lookup
                        // with dr base+1, and below for the written dr values.
                        int _dsource = _outSource;
                        if (_outSource == 10000) _dsource = 0;
                        bool usewindow;
                        DateTime d1 = MeterDevice.GetLastDateExt(26, idDev, idSch, PortID, _dsource + 1, out LastDate, out usewindow);
                        bool isHalfHour = false;
                        if (LastDate < d1)
                        {
                            // When the last stored date is earlier than the computed start,
                            // reading starts at midnight of the following day: a start at 14:20 on
                            // day D becomes day D+1 at 00:00.
                            d1 = d1.Date.AddDays(1);
                        }
                        // Only needAu enables reading; everything down to GetAuOK belongs to this
                        // one meter.
                        if (schet["needAu"].ToString() == "1")
                        {

                            if (useDump) WWErrors.ToConsole(Capt + string.Format(ARM.Properties.CommonResource.logReadAutoreadFrom, Serial, d1.ToString(MainVar.cDTime)));

                            // Reads every BILLORG row of the meter from d1 on, dates formatted for
                            // the source dialect through dbIdx; order by 1,2 sorts by the first
                            // two columns of the table.
                            _S = string.Format("select * from ryda.BILLORG where mid={0} and date_time>={1} order by 1,2", _DBMeterID, MainVar.DateToDateFormat(d1, MainVar.UsedDB[dbIdx].dbType));
                            if (showSqls) WWErrors.ToConsole(_S);
                            // The source reader is opened on DBCon while the meter list reader
                            // stays open on the local connection.
                            IDataReader data = SQLQuery.Select(_S, DBCon, dbType, true);
                            DateTime rdate;
                            int cnt;
                            object valA = null;
                            object valB = null;
                            object valC = null;
                            object valD = null;
                            int st = 100;
                            int sl = 0;
                            // Upper bound for accepted dates: two days after today, so rows
                            // stamped up to two days ahead are kept.
                            DateTime today = DateTime.Today.AddDays(2);
                            while (data.Read())
                            {
                                if (FuncClass.IsRequestInterrupted()) return;
                                // DATE_TIME is parsed from its text in the current culture, so the
                                // provider's date text must be readable in that culture.
                                rdate = DateTime.Parse(data["DATE_TIME"].ToString());
                                // isHalfHour latches: once a row with a time other than midnight
                                // is seen, it stays true for the rest of this meter, later rows
                                // keep their time, and the months table is read afterwards. Rows
                                // before that are cut to their date.
                                if (!isHalfHour) isHalfHour = (rdate.Hour != 0) || (rdate.Minute != 0);
                                if (!isHalfHour) rdate = rdate.Date;
                                // One pass per channel: cnt 1 reads the ApName reading, 2 the
                                // AmName reading, 3 the sum of the Q1 and Q2 readings, 4 the sum
                                // of the Q3 and Q4 readings. valA holds the total and valB, valC
                                // and valD the phase A, B and C values.
                                for (cnt = 1; cnt <= 4; cnt++)
                                {
                                    valA = null;
                                    valB = null;
                                    valC = null;
                                    valD = null;
                                    try
                                    {
                                        string M = "";
                                        switch (cnt)
                                        {
                                            case 1:
                                                M = ApName + "M";
                                                break;
                                            case 2:
                                                M = AmName + "M";
                                                break;
                                            case 3:
                                                M = Q1Name + "M";
                                                break;
                                            case 4:
                                                M = Q3Name + "M";
                                                break;
                                        }
                                        if (M != "")
                                        {
                                            // Raw value first; for cnt 3 and 4 it is replaced by
                                            // the sum below. If the sum fails part way, values
                                            // already set remain: a failure on the Q1 total leaves
                                            // the raw column in valA and the phases null.
                                            valA = data[M];
                                            if (cnt == 3)
                                            {
                                                try
                                                {
                                                    // Inverted sources build these names from Q3 and Q4,
                                                    // so the channel order stays the same whatever the
                                                    // source direction.
                                                    object o1 = data[Q1Name + "M"];
                                                    object o2 = data[Q2Name + "M"];
                                                    // Example: Q1M 12.5 and Q2M empty give 12.5 + 0 =
                                                    // 12.5; an empty Q1M throws in double.Parse and the
                                                    // rest of this block is skipped.
                                                    valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["A" + Q1Name + "M"];
                                                    o2 = data["A" + Q2Name + "M"];
                                                    valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["B" + Q1Name + "M"];
                                                    o2 = data["B" + Q2Name + "M"];
                                                    valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["C" + Q1Name + "M"];
                                                    o2 = data["C" + Q2Name + "M"];
                                                    valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                }
                                                catch { }
                                            }
                                            else if (cnt == 4)
                                            {
                                                try
                                                {
                                                    // Same summing for channel 4 with Q3 and Q4: Q3M 4
                                                    // and Q4M 1 give 5.
                                                    object o1 = data[Q3Name + "M"];
                                                    object o2 = data[Q4Name + "M"];
                                                    valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["A" + Q3Name + "M"];
                                                    o2 = data["A" + Q4Name + "M"];
                                                    valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["B" + Q3Name + "M"];
                                                    o2 = data["B" + Q4Name + "M"];
                                                    valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["C" + Q3Name + "M"];
                                                    o2 = data["C" + Q4Name + "M"];
                                                    valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                // For the two active channels the phase values are
                                                // taken as stored, without parsing.
                                                valB = data["A" + M];
                                                valC = data["B" + M];
                                                valD = data["C" + M];
                                            }
                                        }
                                        else continue;
                                    }
                                    catch (Exception e)
                                    {
                                        // An unknown column name lands here; the break leaves the
                                        // channel loop, so the remaining channels of this row are
                                        // not written and sl is not counted for them.
                                        WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + e.Message);
                                        break;
                                    }
                                    // Keeps rows from d1 to two days ahead; while isHalfHour is
                                    // false rdate is a date, so the d1 comparison uses its
                                    // midnight.
                                    if ((rdate >= d1) && (rdate.Date <= today))
                                    {
                                        // Status 102 for output bases from 10196 up to 15095,
                                        // otherwise 100; it becomes the status argument of
                                        // AddToData.
                                        if ((_outSource >= 10196) && (_outSource < 15096))
                                        {
                                            st = 102;
                                        }
                                        else
                                        {
                                            st = 100;
                                        }

                                        int _dsource_ = _outSource;
                                        if (_outSource == 10000) _dsource_ = 0;
                                        if (valA != null && valA.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valA) + ",1,1," + (_dsource_ + cnt).ToString() + ",8,0,255," + st.ToString() + ",0"));
                                        if (valB != null && valB.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valB) + ",1,1," + (_dsource_ + cnt).ToString() + ", 8, 1, 255," + st.ToString() + ",0"));
                                        if (valC != null && valC.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valC) + ",1,1," + (_dsource_ + cnt).ToString() + ",8,2,255," + st.ToString() + ",0"));
                                        if (valD != null && valD.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valD) + ",1,1," + (_dsource_ + cnt).ToString() + ",8,3,255," + st.ToString() + ",0"));
                                    }
                                    // sl counts channel passes, four per complete row, hence sl /
                                    // 4 in the log.
                                    sl++;
                                }
                            }
                            // The BILLORG reader is closed before the months query reuses the
                            // variable.
                            data.Close();
                            if (isHalfHour)
                            {
                                // Only when BILLORG carried times of day: the months table is read
                                // from the same d1 with the same per-channel mapping.
                                _S = string.Format("select * from ryda.months where mid={0} and date_time>={1} order by 1,2", _DBMeterID, MainVar.DateToDateFormat(d1, MainVar.UsedDB[dbIdx].dbType));
                                if (showSqls) WWErrors.ToConsole(_S);
                                data = SQLQuery.Select(_S, DBCon, dbType, true);
                                while (data.Read())
                                {
                                    // Months rows keep their full timestamp; they are not cut to a
                                    // date.
                                    rdate = DateTime.Parse(data["DATE_TIME"].ToString());
                                    for (cnt = 1; cnt <= 4; cnt++)
                                    {
                                        valA = null;
                                        valB = null;
                                        valC = null;
                                        valD = null;
                                        try
                                        {
                                            string M = "";
                                            switch (cnt)
                                            {
                                                case 1:
                                                    M = ApName + "M";
                                                    break;
                                                case 2:
                                                    M = AmName + "M";
                                                    break;
                                                case 3:
                                                    M = Q1Name + "M";
                                                    break;
                                                case 4:
                                                    M = Q3Name + "M";
                                                    break;
                                            }
                                            if (M != "")
                                            {
                                                valA = data[M];
                                                if (cnt == 3)
                                                {
                                                    try
                                                    {
                                                        object o1 = data[Q1Name + "M"];
                                                        object o2 = data[Q2Name + "M"];
                                                        valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["A" + Q1Name + "M"];
                                                        o2 = data["A" + Q2Name + "M"];
                                                        valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["B" + Q1Name + "M"];
                                                        o2 = data["B" + Q2Name + "M"];
                                                        valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["C" + Q1Name + "M"];
                                                        o2 = data["C" + Q2Name + "M"];
                                                        valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                    }
                                                    catch { }
                                                }
                                                else if (cnt == 4)
                                                {
                                                    try
                                                    {
                                                        object o1 = data[Q3Name + "M"];
                                                        object o2 = data[Q4Name + "M"];
                                                        valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["A" + Q3Name + "M"];
                                                        o2 = data["A" + Q4Name + "M"];
                                                        valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["B" + Q3Name + "M"];
                                                        o2 = data["B" + Q4Name + "M"];
                                                        valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["C" + Q3Name + "M"];
                                                        o2 = data["C" + Q4Name + "M"];
                                                        valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                    }
                                                    catch { }
                                                }
                                                else
                                                {
                                                    valB = data["A" + M];
                                                    valC = data["B" + M];
                                                    valD = data["C" + M];
                                                }
                                            }
                                            else continue;
                                        }
                                        catch (Exception e)
                                        {
                                            // Unlike the BILLORG loop there is no break here: the
                                            // channel still goes to the filter with whatever
                                            // values were set before the error.
                                            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + e.Message);
                                        }
                                        // Months rows from d1 up to three hours after the current
                                        // time are written.
                                        if (rdate >= d1)
                                        {
                                            // The three-hour margin takes the current time, not
                                            // the two-days-ahead bound used for BILLORG.
                                            if (rdate < DateTime.Now.AddHours(3))
                                            {
                                                if ((_outSource >= 10196) && (_outSource < 15096))
                                                {
                                                    st = 102;
                                                }
                                                else
                                                {
                                                    st = 100;
                                                }

                                                int _dsource_ = _outSource;
                                                if (_outSource == 10000) _dsource_ = 0;
                                                if (valA != null && valA.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valA) + ",1,1," + (_dsource_ + cnt).ToString() + ",8,0,255," + st.ToString() + ",0"));
                                                if (valB != null && valB.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valB) + ",1,1," + (_dsource_ + cnt).ToString() + ", 8, 1, 255," + st.ToString() + ",0"));
                                                if (valC != null && valC.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valC) + ",1,1," + (_dsource_ + cnt).ToString() + ",8,2,255," + st.ToString() + ",0"));
                                                if (valD != null && valD.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valD) + ",1,1," + (_dsource_ + cnt).ToString() + ",8,3,255," + st.ToString() + ",0"));
                                            }
                                        }
                                        sl++;
                                    }
                                }
                                data.Close();
                            }
                            // The log figure counts rows from both tables, e.g. 10 rows read fully
                            // give sl 40 and log 10.
                            if (sl > 0 && ExecSql.Count > 0)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, sl / 4);
                            }
                            else
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                            // ExecSqls runs what queryResult holds, and the field is cleared
                            // afterwards; a write error is only logged and the next meter is still
                            // processed.
                            try
                            {
                                queryResult = ExecSql.ToArray();
                                ExecSqls();
                                queryResult = null;
                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.cWriteDbError + ex.Message);
                            }
                            // GetAuOK is set whenever statements were built for a meter and is not
                            // cleared in this method.
                            if (ExecSql.Count > 0) GetAuOK = true;
                        }
                    }
                }
            }
            schet.Close();
        }
        /// <summary>
        /// Back-fills BILLORG readings month by month over a fixed span, with the same meter list,
        /// id lookup and channel mapping as LoadArchiveData but without GetLastDateExt. Each month
        /// is read as a half-open range [startDate, endDate), written as its own batch, and skipped
        /// when the local d_autoread table already holds a matching row on its first day.
        /// </summary>
        private void LoadArchiveData3Year()
        {
            WWErrors.ToConsole("Чтение данных на начало суток за 3 года", this);
            HandShakeRemoute(Repeat);

            if (!handshake) return;

            // Same meter list and switches as LoadArchiveData, including the SubDevices filter
            // below.
            string _S = string.Format("select l.*,m.idSchet,m.serial,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needTp, t.sortnum from t_FiderLink l, t_conftree t, t_schet m left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport={0} left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=5 and p2.idport={0} where l.idSlave=m.idFiders and m.dt_end is null and t.objref=l.idslave and t.typedenom='FIDER' and l.idMaster={1}", PortID, idFider);
            if ((SubDevices != null) && (SubDevices.Count > 0))
            {
                _S = _S + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection TmpDBCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader schet = SQLQuery.Select(_S, TmpDBCon, true);
            while (schet.Read())
            {
                if (FuncClass.IsRequestInterrupted()) return;
                if ((schet["needAu"].ToString() == "1") || (schet["needTp"].ToString() == "1"))
                {
                    string Serial = schet["serial"].ToString();
                    if (Serial != "")
                    {
                        int idDev = int.Parse(schet["idSlave"].ToString());
                        int idSch = int.Parse(schet["idSchet"].ToString());
                        int npoint;
                        if (!int.TryParse(schet["sortnum"].ToString(), out npoint)) npoint = 0;

                        // A meter missing in the source is skipped for the whole span.
                        object _DBMeterID = GetMeterId(Serial, _inSource, npoint);
                        if (_DBMeterID == null)
                        {
                            WWErrors.ToConsole(string.Format("Внимание! Счетчик с/н={0} код={1} источник={2} в БД не найден...", Serial, npoint, _inSource));
                            continue;
                        }

                        // Fixed start and end of the back-fill span; every iteration advances one
                        // calendar month, so each meter gets the same fixed number of monthly
                        // passes.
                        DateTime startDate = new DateTime(2017, 1, 1);
                        while (startDate < new DateTime(2020, 1, 1))
                        {
                            DateTime endDate = startDate.AddMonths(1);
                            // Skip test: counts local d_autoread rows of this device on the
                            // month's first day with dr within 4 of _outSource, e.g. base 200
                            // accepts dr 196 to 204. Any hit skips the whole month; only the first
                            // day of the month is looked at. The count is turned into an int
                            // through its text.
                            if (int.Parse(SQLQuery.SelectScalar(string.Format("select count(*) from d_autoread where idFiders={0} and dt>={1} and dt<{2} and dr>={3}-4 and dr<={3}+4", idDev, MainVar.DateToDateFormat(startDate), MainVar.DateToDateFormat(startDate.AddDays(1)), _outSource), TmpDBCon).ToString()) > 0)
                            {
                                startDate = endDate;
                                continue;
                            }
                            // With useDump on, each queried month is logged with its start and
                            // end.
                            if (useDump) WWErrors.ToConsole(Capt + string.Format(": Запрос данных по счетчику {0} с {1} по {2}", Serial, startDate.ToString(MainVar.cDTime), endDate.ToString(MainVar.cDTime)));

                            // Half-open month range in the source dialect; a row stamped exactly
                            // at endDate belongs to the next month.
                            _S = string.Format("select * from ryda.BILLORG where mid={0} and date_time>={1} and date_time<{2} order by 1,2", _DBMeterID, MainVar.DateToDateFormat(startDate, MainVar.UsedDB[dbIdx].dbType), MainVar.DateToDateFormat(endDate, MainVar.UsedDB[dbIdx].dbType));
                            if (showSqls) WWErrors.ToConsole(_S);
                            IDataReader data = SQLQuery.Select(_S, DBCon, dbType, true);
                            DateTime rdate;
                            int cnt;
                            object valA = null;
                            object valB = null;
                            object valC = null;
                            object valD = null;
                            int st = 100;
                            int sl = 0;
                            bool isHalfHour = false;
                            // A new batch per month, so a write error affects only that month.
                            List<string> ExecSql = new List<string>();
                            while (data.Read())
                            {
                                if (FuncClass.IsRequestInterrupted()) return;
                                // Same latch as LoadArchiveData, but reset for each month, so a
                                // month with only midnight rows is read as dates.
                                rdate = DateTime.Parse(data["DATE_TIME"].ToString());
                                if (!isHalfHour) isHalfHour = (rdate.Hour != 0) || (rdate.Minute != 0);
                                if (!isHalfHour) rdate = rdate.Date;
                                for (cnt = 1; cnt <= 4; cnt++)
                                {
                                    valA = null;
                                    valB = null;
                                    valC = null;
                                    valD = null;
                                    try
                                    {
                                        string M = "";
                                        switch (cnt)
                                        {
                                            case 1:
                                                M = ApName + "M";
                                                break;
                                            case 2:
                                                M = AmName + "M";
                                                break;
                                            case 3:
                                                M = Q1Name + "M";
                                                break;
                                            case 4:
                                                M = Q3Name + "M";
                                                break;
                                        }
                                        if (M != "")
                                        {
                                            valA = data[M];
                                            if (cnt == 3)
                                            {
                                                try
                                                {
                                                    object o1 = data[Q1Name + "M"];
                                                    object o2 = data[Q2Name + "M"];
                                                    valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["A" + Q1Name + "M"];
                                                    o2 = data["A" + Q2Name + "M"];
                                                    valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["B" + Q1Name + "M"];
                                                    o2 = data["B" + Q2Name + "M"];
                                                    valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["C" + Q1Name + "M"];
                                                    o2 = data["C" + Q2Name + "M"];
                                                    valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                }
                                                catch { }
                                            }
                                            else if (cnt == 4)
                                            {
                                                try
                                                {
                                                    object o1 = data[Q3Name + "M"];
                                                    object o2 = data[Q4Name + "M"];
                                                    valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["A" + Q3Name + "M"];
                                                    o2 = data["A" + Q4Name + "M"];
                                                    valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["B" + Q3Name + "M"];
                                                    o2 = data["B" + Q4Name + "M"];
                                                    valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                    o1 = data["C" + Q3Name + "M"];
                                                    o2 = data["C" + Q4Name + "M"];
                                                    valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                valB = data["A" + M];
                                                valC = data["B" + M];
                                                valD = data["C" + M];
                                            }
                                        }
                                        else continue;
                                    }
                                    catch (Exception e)
                                    {
                                        WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + e.Message);
                                        break;
                                    }
                                    // Accepts rdate from startDate up to endDate's date; status
                                    // and dr follow the same rules as LoadArchiveData.
                                    if ((rdate >= startDate) && (rdate.Date <= endDate))
                                    {
                                        if ((_outSource >= 10196) && (_outSource < 15096))
                                        {
                                            st = 102;
                                        }
                                        else
                                        {
                                            st = 100;
                                        }

                                        int _dsource = _outSource;
                                        if (_outSource == 10000) _dsource = 0;
                                        if (valA != null && valA.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valA) + ",1,1," + (_dsource + cnt).ToString() + ",8,0,255," + st.ToString() + ",0"));
                                        if (valB != null && valB.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valB) + ",1,1," + (_dsource + cnt).ToString() + ", 8, 1, 255," + st.ToString() + ",0"));
                                        if (valC != null && valC.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valC) + ",1,1," + (_dsource + cnt).ToString() + ",8,2,255," + st.ToString() + ",0"));
                                        if (valD != null && valD.ToString() != string.Empty)
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valD) + ",1,1," + (_dsource + cnt).ToString() + ",8,3,255," + st.ToString() + ",0"));
                                    }
                                    sl++;
                                }
                            }
                            // The BILLORG reader of this month is closed before the months table
                            // may reuse the variable.
                            data.Close();
                            if (isHalfHour)
                            {
                                // The months table is limited to the same half-open month.
                                _S = string.Format("select * from ryda.months where mid={0} and date_time>={1} and date_time<{2} order by 1,2", _DBMeterID, MainVar.DateToDateFormat(startDate, MainVar.UsedDB[dbIdx].dbType), MainVar.DateToDateFormat(endDate, MainVar.UsedDB[dbIdx].dbType));
                                if (showSqls) WWErrors.ToConsole(_S);
                                data = SQLQuery.Select(_S, DBCon, dbType, true);
                                while (data.Read())
                                {
                                    rdate = DateTime.Parse(data["DATE_TIME"].ToString());
                                    for (cnt = 1; cnt <= 4; cnt++)
                                    {
                                        valA = null;
                                        valB = null;
                                        valC = null;
                                        valD = null;
                                        try
                                        {
                                            string M = "";
                                            switch (cnt)
                                            {
                                                case 1:
                                                    M = ApName + "M";
                                                    break;
                                                case 2:
                                                    M = AmName + "M";
                                                    break;
                                                case 3:
                                                    M = Q1Name + "M";
                                                    break;
                                                case 4:
                                                    M = Q3Name + "M";
                                                    break;
                                            }
                                            if (M != "")
                                            {
                                                valA = data[M];
                                                if (cnt == 3)
                                                {
                                                    try
                                                    {
                                                        object o1 = data[Q1Name + "M"];
                                                        object o2 = data[Q2Name + "M"];
                                                        valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["A" + Q1Name + "M"];
                                                        o2 = data["A" + Q2Name + "M"];
                                                        valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["B" + Q1Name + "M"];
                                                        o2 = data["B" + Q2Name + "M"];
                                                        valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["C" + Q1Name + "M"];
                                                        o2 = data["C" + Q2Name + "M"];
                                                        valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                    }
                                                    catch { }
                                                }
                                                else if (cnt == 4)
                                                {
                                                    try
                                                    {
                                                        object o1 = data[Q3Name + "M"];
                                                        object o2 = data[Q4Name + "M"];
                                                        valA = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["A" + Q3Name + "M"];
                                                        o2 = data["A" + Q4Name + "M"];
                                                        valB = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["B" + Q3Name + "M"];
                                                        o2 = data["B" + Q4Name + "M"];
                                                        valC = double.Parse(o1.ToString()) + checkNull(o2);
                                                        o1 = data["C" + Q3Name + "M"];
                                                        o2 = data["C" + Q4Name + "M"];
                                                        valD = double.Parse(o1.ToString()) + checkNull(o2);
                                                    }
                                                    catch { }
                                                }
                                                else
                                                {
                                                    valB = data["A" + M];
                                                    valC = data["B" + M];
                                                    valD = data["C" + M];
                                                }
                                            }
                                            else continue;
                                        }
                                        catch (Exception e)
                                        {
                                            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + e.Message);
                                        }
                                        // Months rows must lie inside the month, start inclusive
                                        // and end exclusive.
                                        if (rdate >= startDate)
                                        {
                                            if (rdate < endDate)
                                            {
                                                if ((_outSource >= 10196) && (_outSource < 15096))
                                                {
                                                    st = 102;
                                                }
                                                else
                                                {
                                                    st = 100;
                                                }

                                                int _dsource = _outSource;
                                                if (_outSource == 10000) _dsource = 0;
                                                if (valA != null && valA.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valA) + ",1,1," + (_dsource + cnt).ToString() + ",8,0,255," + st.ToString() + ",0"));
                                                if (valB != null && valB.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valB) + ",1,1," + (_dsource + cnt).ToString() + ", 8, 1, 255," + st.ToString() + ",0"));
                                                if (valC != null && valC.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valC) + ",1,1," + (_dsource + cnt).ToString() + ",8,2,255," + st.ToString() + ",0"));
                                                if (valD != null && valD.ToString() != string.Empty)
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + rdate.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valD) + ",1,1," + (_dsource + cnt).ToString() + ",8,3,255," + st.ToString() + ",0"));
                                            }
                                        }
                                        sl++;
                                    }
                                }
                                data.Close();
                            }
                            // sl / 4 is logged per month, counting rows from both tables.
                            if (sl > 0 && ExecSql.Count > 0)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, sl / 4);
                            }
                            else
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                            try
                            {
                                // Each month is written separately; a failure is only logged and
                                // the next month is still read.
                                queryResult = ExecSql.ToArray();
                                ExecSqls();
                                queryResult = null;
                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.cWriteDbError + ex.Message);
                            }


                            // Moves to the next month whether or not anything was written.
                            startDate = endDate;
                        }
                    }
                }
            }
            schet.Close();
        }


        /// <summary>
        /// Parses any value with double.TryParse in the current culture; failure gives NaN and
        /// false. A null argument makes ToString throw, which the catch turns into the same result,
        /// and DBNull gives empty text, so it also fails. Callers rely on NaN to skip writing a
        /// value.
        /// </summary>
        private bool getDouble(object data, out double val)
        {
            try
            {
                // TryParse already leaves 0 on failure, so NaN is set explicitly for callers that
                // test IsNaN.
                if (!double.TryParse(data.ToString(), out val))
                {
                    val = double.NaN;
                    return false;
                }
                return true;
            }
            catch
            {
                val = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Чтение профилей нагрузки.
        /// </summary>
        public override void LoadProfileData()
        {
            // Reads interval data for every enabled meter: interval energies go out at the
            // interval start with 29 after dr, and the matching M readings at its end with 30. The
            // source interval mint comes from GetMeterInterval and the local one gmint from
            // sp_grcom; a meter whose source interval is shorter is skipped, and a longer one is
            // split into mint/gmint equal parts. For the 3-minute case two tables may be read in
            // two passes, the second with base 17200.
            if (_user3year)
            {
                LoadProfileData3Year();
                return;
            }
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataDb, this);
            HandShakeRemoute(Repeat);

            if (!handshake) return;

            // _kc divides the interval energies and is read per meter from the source meters
            // table; _pri_peregruz is set true here and never changed, so the division always
            // happens.
            double _kc = 1;
            bool _pri_peregruz = true;
            // Same meter list as the archive reader but with one switch (t_schetextparam idtable
            // 2) and the local interval value from sp_grcom joined by idgrcom; a meter without an
            // sp_grcom match is not listed.
            string _S = string.Format("select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead, t.sortnum, g.value as mint from t_FiderLink l, t_conftree t, sp_grcom g, t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2 and p.idport={0} where l.idSlave=m.idFiders and m.dt_end is null and t.objref=l.idslave and t.typedenom='FIDER' and l.idMaster={1} and m.idgrcom=g.idgrcom", PortID, idFider);
            if ((SubDevices != null) && (SubDevices.Count > 0))
            {
                _S = _S + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection TmpDBCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            // The list stays open on the local connection for the whole run while source queries
            // use DBCon.
            IDataReader schet = SQLQuery.Select(_S, TmpDBCon, true);
            List<string> ExecSql = new List<string>();
            // The configured output base is saved once, because the second pass of a meter sets
            // _outSource to 17200 and each meter starts again from this saved value.
            int _dsource = _outSource;
            while (schet.Read())
            {
                if (FuncClass.IsRequestInterrupted()) return;
                // One switch decides reading here; a meter with needRead other than "1" is skipped
                // without a lookup.
                if (schet["needRead"].ToString() == "1")
                {
                    string Serial = schet["serial"].ToString();
                    if (Serial != "")
                    {
                        int idDev = int.Parse(schet["idSlave"].ToString());
                        int idSch = int.Parse(schet["idSchet"].ToString());
                        int npoint;
                        if (!int.TryParse(schet["sortnum"].ToString(), out npoint)) npoint = 0;

                        // Same lookup as the archive reader; a missing meter is logged and
                        // skipped.
                        object _DBMeterID = GetMeterId(Serial, _inSource, npoint);
                        if (_DBMeterID == null)
                        {
                            WWErrors.ToConsole(string.Format("Внимание! Счетчик с/н={0} код={1} источник={2} в БД не найден...", Serial, npoint, _inSource));
                            continue;
                        }

                        int gmint;
                        // A non-numeric local interval falls back to 30 minutes.
                        if (!int.TryParse(schet["mint"].ToString(), out gmint)) gmint = 30;
                        // The source interval is derived from VINFO with gmint as fallback, so an
                        // unknown source interval equals the local one except that 3 becomes 30.
                        int mint = GetMeterInterval(_DBMeterID, gmint);
                        // A source interval shorter than the local one is not aggregated, so the
                        // meter is skipped with a warning. Example: gmint 30 and mint 15 →
                        // skipped; gmint 15 and mint 30 → read and split in two.
                        if (gmint > mint)
                        {
                            WWErrors.ToConsole(string.Format("Внимание! Счетчик {0} (npoint={1} источник={4}): интервал в Интеп={2} в ЭЦ={3} - пропускаю, переход к следующему...", Serial, npoint, mint, gmint, _inSource));
                            continue;
                        }

                        if (_pri_peregruz)
                        {
                            try
                            {
                                // A null kc makes ToString throw and, like a non-numeric value,
                                // leaves the divisor at 1. Example: kc 2 turns an interval value
                                // of 10 into 5.
                                string val = SQLQuery.SelectScalar("select kc from ryda.meters where mid=" + _DBMeterID, DBCon, dbType).ToString();
                                if (!double.TryParse(val, out _kc)) _kc = 1;
                            }
                            catch
                            { _kc = 1; }
                        }

                        // State of the one- or two-pass loop below: new16 marks the first pass,
                        // obj16 and obj30 hold the existence probes of the profile and halfhour
                        // tables, and use16 records that probing happened.
                        bool new16 = true;
                        object obj16 = null;
                        object obj30 = null;
                        bool use16 = false;
                        _outSource = _dsource;
                        // Runs once per table to read. Without probing only halfhour is read. With
                        // probing: halfhour present → read it, and if profile also has data, a
                        // second pass reads profile with base 17200; only profile present → read
                        // profile with mint 3; neither → nothing is read.
                        while (true)
                        {
                            DateTime LastDate;
                            bool usewindow;
                            // The start date is looked up per pass with dr _outSource+1, so the
                            // 17200 pass keeps its own progress.
                            DateTime d1 = MeterDevice.GetLastDateExt(20, idDev, idSch, PortID, _outSource + 1, out LastDate, out usewindow);


                            if (useDump) WWErrors.ToConsole(Capt + string.Format(ARM.Properties.CommonResource.logReadProfileDbFrom, Serial, d1.ToString(MainVar.cDTime)));
                            // Probing happens only on the first pass and only when both the local
                            // interval and the source point type are 3.
                            if (new16 && gmint == 3 && _inSource == 3)
                            {
                                // rownum<=1 limits the count to 0 or 1, so the result text is
                                // compared with "1" below. The {0} argument fills no placeholder.
                                _S = string.Format("select count(*) from ryda.profile where mid={1} and date_time>={2} and rownum<=1", 0, _DBMeterID, MainVar.DateToDateTimeFormat(d1, MainVar.UsedDB[dbIdx].dbType));
                                obj16 = SQLQuery.SelectScalar(_S, DBCon, dbType);
                                _S = string.Format("select count(*) from ryda.halfhour where mid={1} and date_time>={2} and rownum<=1", 0, _DBMeterID, MainVar.DateToDateTimeFormat(d1, MainVar.UsedDB[dbIdx].dbType));
                                obj30 = SQLQuery.SelectScalar(_S, DBCon, dbType);
                                use16 = true;
                            }
                            // modeMultiProf asks for the second pass; it is set only when both
                            // tables have data from d1 on.
                            bool modeMultiProf = false;
                            string Tbl;
                            if (use16)
                            {
                                if (new16)
                                {
                                    if (obj30 != null && obj30.ToString() == "1")
                                    {
                                        Tbl = "halfhour";
                                        modeMultiProf = (obj16 != null && obj16.ToString() == "1");
                                        // Halfhour data use the interval derived from VINFO;
                                        // profile passes use 3.
                                        mint = GetMeterInterval(_DBMeterID, gmint);
                                    }
                                    else if (obj16 != null && obj16.ToString() == "1")
                                    {
                                        Tbl = "profile";
                                        mint = 3;
                                    }
                                    else break;
                                }
                                else
                                {
                                    if (obj16 != null && obj16.ToString() == "1")
                                    {
                                        Tbl = "profile";
                                        mint = 3;
                                    }
                                    else break;
                                }
                            }
                            else Tbl = "halfhour";
                            // Reads the chosen table from d1 on, ordered by date and source so
                            // rows of the same interval stay together.
                            _S = string.Format("select * from ryda.{0} where mid={1} and date_time>={2} order by mid,date_time,nsource", Tbl, _DBMeterID, MainVar.DateToDateTimeFormat(d1, MainVar.UsedDB[dbIdx].dbType));
                            if (useDump) WWErrors.ToConsole(Capt + ": " + _S);
                            IDataReader data = SQLQuery.Select(_S, DBCon, dbType, true);
                            // ExecSql is shared by all meters and passes and cleared before each
                            // pass, so each pass is written as its own batch.
                            ExecSql.Clear();
                            int hhmm, ihhmm;
                            DateTime dt, dt1;
                            double valA, valAA, valB, valBA, valC, valCA, valD, valDA, valBB, valCB, valDB;
                            int st = 100;
                            int sl = 0;
                            // Upper bound for interval starts: two days after today.
                            DateTime today = DateTime.Today.AddDays(2);
                            while (data.Read())
                            {
                                if (FuncClass.IsRequestInterrupted()) return;

                                int winter = 0;
                                int summer = 0;
                                try
                                {
                                    // Snaps the row to a slot of mint minutes. date_time marks the
                                    // interval end: dt1 starts mint minutes earlier, hhmm is its
                                    // minute of day, ihhmm its 1-based slot, and dt1 and dt are
                                    // reset to slot start and end. Example, mint 30 and a row at
                                    // 10:30: dt1 10:00, hhmm 600, slot 21, dt 10:30. A row at
                                    // 10:37 lands in the same slot with hhmm 607.
                                    dt = DateTime.Parse(data["date_time"].ToString());
                                    dt1 = dt.AddMinutes(-mint);
                                    hhmm = dt1.Hour * 60 + dt1.Minute;
                                    ihhmm = (hhmm / mint) + 1;
                                    dt1 = dt1.Date.AddMinutes((ihhmm - 1) * mint);
                                    dt = dt1.AddMinutes(mint);
                                    // Only on a day MainVar.SummerToWinter flags. A source value
                                    // ending in 9 sets winter. Otherwise an interval ending at
                                    // 04:00 gets summer and its end moved back to 03:00. With
                                    // winter set, an interval starting in hour 3 whose end is not
                                    // in hour 4 gets summer. An empty NSOURCE throws on indexing
                                    // and leaves both flags 0.
                                    if (MainVar.SummerToWinter(dt1.Date))
                                    {
                                        try
                                        {
                                            string s = data["NSOURCE"].ToString();
                                            if (s[s.Length - 1] == '9')
                                            {
                                                winter = 1;
                                            }
                                            if (winter == 0)
                                            {
                                                if ((dt.Hour == 4) && (dt.Minute == 0))
                                                {
                                                    summer = 1;
                                                    dt = dt.AddHours(-1);
                                                }
                                            }
                                            if (winter == 1)
                                            {
                                                if ((dt1.Hour == 3) && (dt.Hour != 4))
                                                {
                                                    summer = 1;
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                    // Status from the halfhour STATUS column: 0 → 100, 1 → 201, 2
                                    // → 202, other or unreadable → 100. The profile table keeps
                                    // 100.
                                    st = 100;
                                    if (Tbl == "halfhour")
                                    {
                                        try
                                        {
                                            st = int.Parse(data["STATUS"].ToString());
                                            switch (st)
                                            {
                                                case 0:
                                                    st = 100;
                                                    break;
                                                case 1:
                                                    st = 201;
                                                    break;
                                                case 2:
                                                    st = 202;
                                                    break;
                                                default:
                                                    st = 100;
                                                    break;
                                            }
                                        }
                                        catch
                                        { st = 100; }
                                    }
                                    // A missing ApName value marks the whole row with status 202
                                    // even though other channels may still be written.
                                    if (!getDouble(data[ApName], out valA))
                                    {
                                        valA = double.NaN;
                                        st = 202;
                                    }
                                    if (!getDouble(data[AmName], out valB))
                                    {
                                        valB = double.NaN;
                                    }
                                    // Reactive channels add the second column only when the first
                                    // parsed: Q1 3.0 and Q2 1.5 give 4.5; an empty Q1 gives NaN
                                    // whatever Q2 holds.
                                    if (!getDouble(data[Q1Name], out valC))
                                    {
                                        valC = double.NaN;
                                    }
                                    else if (getDouble(data[Q2Name], out valBB))
                                    {
                                        valC += valBB;
                                    }
                                    // valDA briefly holds the Q4 value here; it is overwritten
                                    // below by the Q3 reading, so these two blocks must keep their
                                    // order.
                                    if (!getDouble(data[Q3Name], out valD))
                                    {
                                        valD = double.NaN;
                                    }
                                    else if (getDouble(data[Q4Name], out valDA))
                                    {
                                        valD += valDA;
                                    }
                                    // Only interval energies are divided by _kc; the M readings
                                    // below are written unscaled.
                                    if (_pri_peregruz)
                                    {
                                        if (!double.IsNaN(valA)) valA = valA / _kc;
                                        if (!double.IsNaN(valB)) valB = valB / _kc;
                                        if (!double.IsNaN(valC)) valC = valC / _kc;
                                        if (!double.IsNaN(valD)) valD = valD / _kc;
                                    }
                                    // Readings (the M columns) of the same row, summed the same
                                    // way; they are written at the interval end dt.
                                    if (!getDouble(data[ApName + "M"], out valAA))
                                    {
                                        valAA = double.NaN;
                                    }
                                    if (!getDouble(data[AmName + "M"], out valBA))
                                    {
                                        valBA = double.NaN;
                                    }
                                    if (!getDouble(data[Q1Name + "M"], out valCA))
                                    {
                                        valCA = double.NaN;
                                    }
                                    else if (getDouble(data[Q2Name + "M"], out valCB))
                                    {
                                        valCA += valCB;
                                    }
                                    if (!getDouble(data[Q3Name + "M"], out valDA))
                                    {
                                        valDA = double.NaN;
                                    }
                                    else if (getDouble(data[Q4Name + "M"], out valDB))
                                    {
                                        valDA += valDB;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A read error, such as a column missing in the chosen table,
                                    // ends the row loop of this pass; statements built so far are
                                    // still written.
                                    WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError, e);
                                    break;
                                }
                                // Writes only intervals starting at d1 or later and no more than
                                // two days ahead.
                                if ((dt1 >= d1) && (dt1.Date <= today))
                                {
                                    // Output bases 10196 to 15095 force status 102 over the value
                                    // taken from STATUS.
                                    if ((_outSource >= 10196) && (_outSource < 15096))
                                    {
                                        st = 102;
                                    }

                                    // DataMinDate tracks the earliest interval start written
                                    // during the run, across meters and passes.
                                    if (DataMinDate == null) DataMinDate = dt1;
                                    else
                                    {
                                        if (DataMinDate > dt1) DataMinDate = dt1;
                                    }
                                    // hhmm1 is the 1-based slot of the interval end, e.g. dt 10:30
                                    // with mint 30 → 22.
                                    int hhmm1 = (dt.Hour * 60 + dt.Minute) / mint + 1;
                                    int mdiv = 1;
                                    // mdiv parts per source interval, e.g. mint 30 and gmint 15 →
                                    // 2, mint 30 and gmint 3 → 10; integer division drops any
                                    // remainder, so mint 30 and gmint 20 give 1.
                                    if (mint > gmint)
                                    {
                                        mdiv = mint / gmint;
                                    }
                                    // One local slot per source row. Each channel writes up to two
                                    // records with dr = base + 1 to 4: the energy at dt1 with 29,
                                    // the winter flag and hhmm, and the reading at dt with 30, the
                                    // summer flag and hhmm1.
                                    if (mdiv == 1)
                                    {
                                        int _dsource_ = _outSource;
                                        if (_outSource == 10000) _dsource_ = 0;
                                        ihhmm = _dsource_ + 1;
                                        if (!double.IsNaN(valA))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valA) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                        if (!double.IsNaN(valAA))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valAA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                        ihhmm = _dsource_ + 2;
                                        if (!double.IsNaN(valB))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valB) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                        if (!double.IsNaN(valBA))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valBA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                        ihhmm = _dsource_ + 3;
                                        if (!double.IsNaN(valC))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valC) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                        if (!double.IsNaN(valCA))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valCA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                        ihhmm = _dsource_ + 4;
                                        if (!double.IsNaN(valD))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valD) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                        if (!double.IsNaN(valDA))
                                            ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valDA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));
                                    }
                                    else
                                    {
                                        double dmend;
                                        double dmendAA;
                                        double dmendCA;
                                        double dmendDA;
                                        // Splits the row into mdiv consecutive slots of gmint
                                        // minutes. Energies are divided evenly: valA 6 with mdiv 2
                                        // writes 3 at 10:00 and 3 at 10:15.
                                        for (int i = 0; i < mdiv; i++)
                                        {
                                            // Slots here are counted in gmint minutes: dt1 10:15
                                            // with gmint 15 → 42, dt 10:45 → 44.
                                            hhmm = (dt1.Hour * 60 + dt1.Minute) / gmint + 1;
                                            hhmm1 = (dt.Hour * 60 + dt.Minute) / gmint + 1;
                                            int _dsource_ = _outSource;
                                            if (_outSource == 10000) _dsource_ = 0;
                                            ihhmm = _dsource_ + 1;
                                            dmend = valA / mdiv;
                                            if (!double.IsNaN(valA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(dmend) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            // Meter readings are written once and undivided, on
                                            // the first part, where dt is the source interval end.
                                            dmendAA = valAA;
                                            if (i == 0 && !double.IsNaN(valAA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(dmendAA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                            ihhmm = _dsource_ + 2;
                                            if (!double.IsNaN(valB))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valB / mdiv) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            if (i == 0 && !double.IsNaN(valBA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(valBA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                            ihhmm = _dsource_ + 3;
                                            dmend = valC / mdiv;
                                            if (!double.IsNaN(valC))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(dmend) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            dmendCA = valCA;
                                            if (i == 0 && !double.IsNaN(valCA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(dmendCA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                            ihhmm = _dsource_ + 4;
                                            dmend = valD / mdiv;
                                            if (!double.IsNaN(valD))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(dmend) + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            dmendDA = valDA;
                                            if (i == 0 && !double.IsNaN(valDA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(dmendDA) + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));
                                            // Both ends advance by one local slot for the next
                                            // part.
                                            dt1 = dt1.AddMinutes(gmint);
                                            dt = dt.AddMinutes(gmint);
                                        }
                                    }
                                }
                                // sl counts source rows read in this pass, including rows outside
                                // the date filter.
                                sl++;
                            }
                            data.Close();
                            // The log reports rows read in this pass only.
                            if (sl > 0 && ExecSql.Count > 0)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, sl);
                            }
                            else
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                            // Write errors of a pass are swallowed; the loop continues with the
                            // next pass or meter.
                            try
                            {
                                queryResult = ExecSql.ToArray();
                                ExecSqls();
                                queryResult = null;
                            }
                            catch (Exception ex)
                            {
                            }
                            // GetGrOK is set whenever a pass built statements.
                            if (ExecSql.Count > 0) GetGrOK = true;
                            // A single pass ends here; in the two-pass case the loop repeats once
                            // over the profile table, and that second pass always ends it because
                            // new16 is false then.
                            if ((!new16) || (!modeMultiProf)) break;
                            new16 = false;
                            // The second pass writes under base 17200, which also drives its
                            // last-date lookup and dr values.
                            _outSource = 17200;
                        }
                    }
                }
            }
            schet.Close();
        }
        /// <summary>
        /// Month-by-month back-fill of profile data over a fixed span, with the same meter list,
        /// interval checks, scaling and table probing as LoadProfileData, each month read as a
        /// half-open range. Each month with written data is then post-processed locally: interval
        /// values are recomputed from consecutive readings, the clock-change day gets a stored
        /// query, and Recalc.CopyGrToGr30 copies the month to the 30-minute table. A month is
        /// skipped when d_gr30 already has a matching record on its first day.
        /// </summary>
        public void LoadProfileData3Year()
        {
            WWErrors.ToConsole("Чтение данных профиля нагрузки за 3 года", this);
            HandShakeRemoute(Repeat);

            if (!handshake) return;

            double _kc = 1;
            bool _pri_peregruz = true;
            string _S = string.Format("select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead, t.sortnum, g.value as mint from t_FiderLink l, t_conftree t, sp_grcom g, t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2 and p.idport={0} where l.idSlave=m.idFiders and m.dt_end is null and t.objref=l.idslave and t.typedenom='FIDER' and l.idMaster={1} and m.idgrcom=g.idgrcom", PortID, idFider);
            if ((SubDevices != null) && (SubDevices.Count > 0))
            {
                _S = _S + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection TmpDBCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader schet = SQLQuery.Select(_S, TmpDBCon, true);
            int _dsource = _outSource;
            while (schet.Read())
            {
                if (FuncClass.IsRequestInterrupted()) return;
                if (schet["needRead"].ToString() == "1")
                {
                    string Serial = schet["serial"].ToString();
                    if (Serial != "")
                    {
                        int idDev = int.Parse(schet["idSlave"].ToString());
                        int idSch = int.Parse(schet["idSchet"].ToString());
                        int npoint;
                        if (!int.TryParse(schet["sortnum"].ToString(), out npoint)) npoint = 0;

                        object _DBMeterID = GetMeterId(Serial, _inSource, npoint);
                        if (_DBMeterID == null)
                        {
                            WWErrors.ToConsole(string.Format("Внимание! Счетчик с/н={0} код={1} источник={2} в БД не найден...", Serial, npoint, _inSource));
                            continue;
                        }

                        int gmint;
                        if (!int.TryParse(schet["mint"].ToString(), out gmint)) gmint = 30;
                        // Interval rules as in LoadProfileData: a shorter source interval skips
                        // the meter for the whole span.
                        int mint = GetMeterInterval(_DBMeterID, gmint);
                        if (gmint > mint)
                        {
                            WWErrors.ToConsole(string.Format("Внимание! Счетчик {0} (npoint={1} источник={4}): интервал в Интеп={2} в ЭЦ={3} - пропускаю, переход к следующему...", Serial, npoint, mint, gmint, _inSource));
                            continue;
                        }

                        if (_pri_peregruz)
                        {
                            try
                            {
                                // The divisor is read once per meter and used for every month of
                                // the span.
                                string val = SQLQuery.SelectScalar("select kc from ryda.meters where mid=" + _DBMeterID, DBCon, dbType).ToString();
                                if (!double.TryParse(val, out _kc)) _kc = 1;
                            }
                            catch
                            { _kc = 1; }
                        }

                        // Fixed start and end of the back-fill span; each iteration moves one
                        // calendar month.
                        DateTime startDate = new DateTime(2017, 1, 1);
                        while (startDate < new DateTime(2020, 1, 1))
                        {
                            DateTime endDate = startDate.AddMonths(1);
                            // Skip check like the archive back-fill, against d_gr30 with dr within
                            // 4 of the current _outSource and only on the month's first day.
                            if (int.Parse(SQLQuery.SelectScalar(string.Format("select count(*) from d_gr30 where idFiders={0} and dt>={1} and dt<{2} and dr>={3}-4 and dr<={3}+4", idDev, MainVar.DateToDateFormat(startDate), MainVar.DateToDateFormat(startDate.AddDays(1)), _outSource), TmpDBCon).ToString()) > 0)
                            {
                                startDate = endDate;
                                continue;
                            }
                            if (useDump) WWErrors.ToConsole(Capt + string.Format(": Запрос данных по счетчику {0} с {1} по {2}", Serial, startDate.ToString(MainVar.cDTime), endDate.ToString(MainVar.cDTime)));
                            // A fresh list per month; grLoaded records whether any pass of the
                            // month built statements, which gates the post-processing below.
                            List<string> ExecSql = new List<string>();
                            bool grLoaded = false;
                            bool new16 = true;
                            object obj16 = null;
                            object obj30 = null;
                            bool use16 = false;
                            // Each month starts from the configured base, since a previous month's
                            // second pass left 17200 in _outSource.
                            _outSource = _dsource;
                            while (true)
                            {
                                if (new16 && gmint == 3 && _inSource == 3)
                                {
                                    // Probing starts at the month start, so a table with data only
                                    // after this month still counts as present.
                                    _S = string.Format("select count(*) from ryda.profile where mid={1} and date_time>={2} and rownum<=1", 0, _DBMeterID, MainVar.DateToDateTimeFormat(startDate, MainVar.UsedDB[dbIdx].dbType));
                                    obj16 = SQLQuery.SelectScalar(_S, DBCon, dbType);
                                    _S = string.Format("select count(*) from ryda.halfhour where mid={1} and date_time>={2} and rownum<=1", 0, _DBMeterID, MainVar.DateToDateTimeFormat(startDate, MainVar.UsedDB[dbIdx].dbType));
                                    obj30 = SQLQuery.SelectScalar(_S, DBCon, dbType);
                                    use16 = true;
                                }
                                bool modeMultiProf = false;
                                string Tbl;
                                if (use16)
                                {
                                    if (new16)
                                    {
                                        if (obj30 != null && obj30.ToString() == "1")
                                        {
                                            Tbl = "halfhour";
                                            modeMultiProf = (obj16 != null && obj16.ToString() == "1");
                                            mint = GetMeterInterval(_DBMeterID, gmint);
                                        }
                                        else if (obj16 != null && obj16.ToString() == "1")
                                        {
                                            Tbl = "profile";
                                            mint = 3;
                                        }
                                        else break;
                                    }
                                    else
                                    {
                                        if (obj16 != null && obj16.ToString() == "1")
                                        {
                                            Tbl = "profile";
                                            mint = 3;
                                        }
                                        else break;
                                    }
                                }
                                else Tbl = "halfhour";
                                // Half-open month range in the source dialect for the chosen
                                // table.
                                _S = string.Format("select * from ryda.{0} where mid={1} and date_time>={2} and date_time<{3} order by mid,date_time,nsource", Tbl, _DBMeterID, MainVar.DateToDateTimeFormat(startDate, MainVar.UsedDB[dbIdx].dbType), MainVar.DateToDateTimeFormat(endDate, MainVar.UsedDB[dbIdx].dbType));
                                if (useDump) WWErrors.ToConsole(Capt + ": " + _S);
                                IDataReader data = SQLQuery.Select(_S, DBCon, dbType, true);
                                ExecSql.Clear();
                                int hhmm, ihhmm;
                                DateTime dt, dt1;
                                double valA, valAA, valB, valBA, valC, valCA, valD, valDA, valBB, valCB, valDB;
                                int st = 100;
                                int sl = 0;
                                DateTime today = DateTime.Today.AddDays(2);
                                while (data.Read())
                                {
                                    if (FuncClass.IsRequestInterrupted()) return;

                                    int winter = 0;
                                    int summer = 0;
                                    try
                                    {
                                        dt = DateTime.Parse(data["date_time"].ToString());
                                        dt1 = dt.AddMinutes(-mint);
                                        hhmm = dt1.Hour * 60 + dt1.Minute;
                                        ihhmm = (hhmm / mint) + 1;
                                        // today is reused here for the interval's day, so the
                                        // two-days-ahead value set before the loop plays no part
                                        // in this method's filter.
                                        today = dt1.Date;
                                        dt1 = today.AddMinutes((ihhmm - 1) * mint);
                                        dt = dt1.AddMinutes(mint);
                                        if (MainVar.SummerToWinter(dt1.Date))
                                        {
                                            try
                                            {
                                                string s = data["NSOURCE"].ToString();
                                                if (s[s.Length - 1] == '9')
                                                {
                                                    winter = 1;
                                                }
                                                if (winter == 0)
                                                {
                                                    if ((dt.Hour == 4) && (dt.Minute == 0))
                                                    {
                                                        summer = 1;
                                                        dt = dt.AddHours(-1);
                                                    }
                                                }
                                                if (winter == 1)
                                                {
                                                    if ((dt1.Hour == 3) && (dt.Hour != 4))
                                                    {
                                                        summer = 1;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                        if (Tbl == "halfhour")
                                        {
                                            try
                                            {
                                                st = int.Parse(data["STATUS"].ToString());
                                                switch (st)
                                                {
                                                    case 0:
                                                        st = 100;
                                                        break;
                                                    case 1:
                                                        st = 201;
                                                        break;
                                                    case 2:
                                                        st = 202;
                                                        break;
                                                    default:
                                                        st = 100;
                                                        break;
                                                }
                                            }
                                            catch
                                            { st = 100; }
                                        }
                                        // Channel parsing, reactive sums and scaling follow the
                                        // same rules as LoadProfileData.
                                        if (!getDouble(data[ApName], out valA))
                                        {
                                            valA = double.NaN;
                                            st = 202;
                                        }
                                        if (!getDouble(data[AmName], out valB))
                                        {
                                            valB = double.NaN;
                                        }
                                        if (!getDouble(data[Q1Name], out valC))
                                        {
                                            valC = double.NaN;
                                        }
                                        else if (getDouble(data[Q2Name], out valBB))
                                        {
                                            valC += valBB;
                                        }
                                        if (!getDouble(data[Q3Name], out valD))
                                        {
                                            valD = double.NaN;
                                        }
                                        else if (getDouble(data[Q4Name], out valDA))
                                        {
                                            valD += valDA;
                                        }
                                        if (_pri_peregruz)
                                        {
                                            if (!double.IsNaN(valA)) valA = valA / _kc;
                                            if (!double.IsNaN(valB)) valB = valB / _kc;
                                            if (!double.IsNaN(valC)) valC = valC / _kc;
                                            if (!double.IsNaN(valD)) valD = valD / _kc;
                                        }
                                        if (!getDouble(data[ApName + "M"], out valAA))
                                        {
                                            valAA = double.NaN;
                                        }
                                        if (!getDouble(data[AmName + "M"], out valBA))
                                        {
                                            valBA = double.NaN;
                                        }
                                        if (!getDouble(data[Q1Name + "M"], out valCA))
                                        {
                                            valCA = double.NaN;
                                        }
                                        else if (getDouble(data[Q2Name + "M"], out valCB))
                                        {
                                            valCA += valCB;
                                        }
                                        if (!getDouble(data[Q3Name + "M"], out valDA))
                                        {
                                            valDA = double.NaN;
                                        }
                                        else if (getDouble(data[Q4Name + "M"], out valDB))
                                        {
                                            valDA += valDB;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A read error ends this pass's row loop; statements
                                        // already built are still written.
                                        WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError, e);
                                        break;
                                    }
                                    // Keeps interval starts inside the month; with a midnight
                                    // endDate, dt1.Date < endDate drops a slot starting at
                                    // endDate.
                                    if ((dt1 >= startDate) && (dt1.Date < endDate))
                                    {
                                        if ((_outSource >= 10196) && (_outSource < 15096))
                                        {
                                            st = 102;
                                        }

                                        if (DataMinDate == null) DataMinDate = dt1;
                                        else
                                        {
                                            if (DataMinDate > dt1) DataMinDate = dt1;
                                        }
                                        // Slot numbers and the split factor follow the same rules
                                        // as LoadProfileData.
                                        int hhmm1 = (dt.Hour * 60 + dt.Minute) / mint + 1;
                                        int mdiv = 1;
                                        if (mint > gmint)
                                        {
                                            mdiv = mint / gmint;
                                        }
                                        if (mdiv == 1)
                                        {
                                            int _dsource_ = _outSource;
                                            if (_outSource == 10000) _dsource_ = 0;
                                            ihhmm = _dsource_ + 1;
                                            // Values go in through double.ToString, using the
                                            // current culture's number format.
                                            if (!double.IsNaN(valA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + valA.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            if (!double.IsNaN(valAA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + valAA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                            ihhmm = _dsource_ + 2;
                                            if (!double.IsNaN(valB))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + valB.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            if (!double.IsNaN(valBA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + valBA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                            ihhmm = _dsource_ + 3;
                                            if (!double.IsNaN(valC))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + valC.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            if (!double.IsNaN(valCA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + valCA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                            ihhmm = _dsource_ + 4;
                                            if (!double.IsNaN(valD))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + valD.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                            if (!double.IsNaN(valDA))
                                                ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + valDA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));
                                        }
                                        else
                                        {
                                            double dmend;
                                            double dmendAA;
                                            double dmendCA;
                                            double dmendDA;
                                            for (int i = 0; i < mdiv; i++)
                                            {
                                                // Each part writes both the energies and the
                                                // readings divided by mdiv, at dt1 and dt
                                                // respectively. Example mdiv 2: reading 100 becomes
                                                // 50 at 10:30 and 50 at 10:45.
                                                hhmm = (dt1.Hour * 60 + dt1.Minute) / gmint + 1;
                                                hhmm1 = (dt.Hour * 60 + dt.Minute) / gmint + 1;
                                                int _dsource_ = _outSource;
                                                if (_outSource == 10000) _dsource_ = 0;
                                                ihhmm = _dsource_ + 1;
                                                dmend = valA / mdiv;
                                                if (!double.IsNaN(valA))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + dmend.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                                dmendAA = valAA / mdiv;
                                                if (!double.IsNaN(valAA))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + dmendAA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                                ihhmm = _dsource_ + 2;
                                                if (!double.IsNaN(valB))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + (valB / mdiv).ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                                if (!double.IsNaN(valBA))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + (valBA / mdiv).ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                                ihhmm = _dsource_ + 3;
                                                dmend = valC / mdiv;
                                                if (!double.IsNaN(valC))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + dmend.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                                dmendCA = valCA / mdiv;
                                                if (!double.IsNaN(valCA))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + dmendCA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));

                                                ihhmm = _dsource_ + 4;
                                                dmend = valD / mdiv;
                                                if (!double.IsNaN(valD))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt1.ToString(MainVar.cDTime) + "'," + dmend.ToString() + ",1,1," + ihhmm.ToString() + ",29," + winter.ToString() + ",255," + st.ToString() + "," + hhmm.ToString()));
                                                dmendDA = valDA / mdiv;
                                                if (!double.IsNaN(valDA))
                                                    ExecSql.Add(MainVar.MakeExecSQL("AddToData", idDev.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + dmendDA.ToString() + ",1,1," + ihhmm.ToString() + ",30," + summer.ToString() + ",255," + st.ToString() + "," + hhmm1.ToString()));
                                                // Both ends advance by one local slot for the next
                                                // part.
                                                dt1 = dt1.AddMinutes(gmint);
                                                dt = dt.AddMinutes(gmint);
                                            }
                                        }
                                    }
                                    sl++;
                                }
                                data.Close();
                                // The log reports rows read in this pass of this month.
                                if (sl > 0 && ExecSql.Count > 0)
                                {
                                    WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, sl);
                                }
                                else
                                    WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                                try
                                {
                                    // Write errors are swallowed; the month still counts as loaded
                                    // if statements were built.
                                    queryResult = ExecSql.ToArray();
                                    ExecSqls();
                                    queryResult = null;
                                }
                                catch (Exception ex)
                                {
                                }
                                // grLoaded stays true once any pass of the month built statements.
                                if (ExecSql.Count > 0) grLoaded = true;
                                if ((!new16) || (!modeMultiProf)) break;
                                new16 = false;
                                // The second pass of the month writes under base 17200.
                                _outSource = 17200;
                            }
                            // Post-processing runs on the local database only for months where
                            // statements were built.
                            if (grLoaded)
                            {
                                if (useDump) WWErrors.ToConsole(ARM.Properties.CommonResource.logRun + " RecalcGrFromPakaz");
                                try
                                {
                                    // Recomputes each d_gr val of the device in [startDate,
                                    // endDate) as the reading of the next later row with the same
                                    // dr minus this row's reading, skipping rows with rcode 108 or
                                    // no reading. Example: readings 100.0 at 10:00 and 100.5 at
                                    // 10:30 give val 0.5 at 10:00; a row with no later reading
                                    // keeps its val through coalesce. The PG form rounds to 6
                                    // decimals; the other uses top 1 and style 104 dates.
                                    _S = MainVar.cDB_TYPE == "PG"
                                        ? "update d_gr ugr set val = coalesce(round(((select val_pokaz from d_gr where idfiders = ugr.idfiders and dr = ugr.dr and dt > ugr.dt order by dt asc limit 1 )  - ugr.val_pokaz) :: numeric, 6), val) where val_pokaz is not null and idfiders = {1} and dt >= to_timestamp('{0}','dd.mm.yyyy HH24:mi:ss') and rcode<>108"
                                        : "update d_gr set val = coalesce(((select top 1 gr1.val_pokaz from d_gr gr1 where gr1.idfiders = d_gr.idfiders and gr1.dr = d_gr.dr and gr1.dt > d_gr.dt order by gr1.dt asc ) - d_gr.val_pokaz), val) where val_pokaz is not null and idfiders = {1} and dt >= convert(datetime,'{0}',104) and rcode<>108";
                                    // The end bound is appended in the same dialect as the main
                                    // statement.
                                    _S += MainVar.cDB_TYPE == "PG"
                                        ? " and dt < to_timestamp('{2}','dd.mm.yyyy HH24:mi:ss')"
                                        : " and dt < convert(datetime,'{2}',104)";
                                    // Placeholders: {0} start, {1} device, {2} end; cDTime text
                                    // must match the dd.mm.yyyy HH24:mi:ss pattern the SQL parses.
                                    _S = string.Format(_S, startDate.ToString(MainVar.cDTime), idDev, endDate.ToString(MainVar.cDTime));
                                    if (showSqls) WWErrors.ToConsole("SQL: {0}", _S);
                                    ModuleDB.ExecNonQuery(_S);
                                    // If the clock-change day found from startDate lies in this
                                    // month, a stored query is run for that day.
                                    DateTime sd = SchetRequesterThread.GetSummerToWinterDay(startDate);
                                    if (sd >= startDate.Date && sd < endDate)
                                    {
                                        // The stored query is fetched by sql_id 61 for the local
                                        // database type; {0} is the day, {1} the device and {2}
                                        // the next day.
                                        _S = ModuleDB.SelectScalar("select sql_str from sqlqry where sql_id=61 and sql_type='" + MainVar.cDB_TYPE + "'").ToString();
                                        _S = string.Format(_S, sd.ToString(MainVar.cDTime), idDev, sd.AddDays(1).ToString(MainVar.cDTime));
                                        if (Config.Instance.showSqls) WWErrors.ToConsole("SQL: {0}", _S);
                                        ModuleDB.ExecNonQuery(_S);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Recalculation errors are logged; the copy into the 30-minute
                                    // table still runs.
                                    WWErrors.ToConsole(ARM.Properties.CommonResource.logCalcGrError, e);
                                }
                                if (useDump) WWErrors.ToConsole(ARM.Properties.CommonResource.logRun + " Recalc.CopyGrToGr30");

                                //Перенос данных в таблицу за 30 минут.
                                Recalc.CopyGrToGr30(false, MainVar.localDM, idDev, startDate, endDate);
                            }

                            // Moves to the next month whether or not data was found.
                            startDate = endDate;
                        }
                    }
                }
            }
            schet.Close();
        }

        /// <summary>
        /// Получить фазное напряжение.
        /// </summary>
        double getPhaseU(double u)
        {
            // Treats readings of 85–115 or 320–440 as line voltages and divides by √3; anything
            // else is returned as is. Example: 380 → 219.39, 100 → 57.74, 230 → 230.
            if ((u >= 85) && (u <= 115) || (u >= 320) && (u <= 440))
            {
                return u / q3;
            }
            return u;
        }

        /// <summary>
        /// Получить данные по качеству электроэнергии.
        /// </summary>
        public override void LoadEnergyParam()
        {
            // Reads instantaneous values from the source's archive and current tables and writes
            // one AddToQuality record per quantity: frequency, three currents and voltages, phase
            // angles and, when voltage, current and angle are present, three power values per
            // phase. Runs only with READ_QUALITY on and never in 3-year mode; the start is the
            // last stored quality time plus one second.
            if (!_readQuality) return;
            if (_user3year)
            {
                //не реализовано.
                return;
            }
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParam2, this);
            HandShakeRemoute(Repeat);

            if (!handshake) return;

            // Same meter list as the profile reader, but with the switch from t_schetextparam
            // idtable 4.
            string _S = string.Format("select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead, t.sortnum, g.value as mint from t_FiderLink l, t_conftree t, sp_grcom g, t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable=4 and p.idport={0} where l.idSlave=m.idFiders and m.dt_end is null and t.objref=l.idslave and t.typedenom='FIDER' and l.idMaster={1} and m.idgrcom=g.idgrcom", PortID, idFider);
            if ((SubDevices != null) && (SubDevices.Count > 0))
            {
                _S = _S + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            IDbConnection TmpDBCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader schet = SQLQuery.Select(_S, TmpDBCon, true);
            List<string> ExecSql = new List<string>();
            while (schet.Read())
            {
                // On interrupt the meter list reader is closed before returning.
                if (FuncClass.IsRequestInterrupted())
                {
                    schet.Close();
                    return;
                }
                if (schet["needRead"].ToString() == "1")
                {
                    string Serial = schet["serial"].ToString();
                    if (Serial != "")
                    {
                        int idDev = int.Parse(schet["idSlave"].ToString());
                        int idSch = int.Parse(schet["idSchet"].ToString());
                        int npoint;
                        if (!int.TryParse(schet["sortnum"].ToString(), out npoint)) npoint = 0;

                        // A meter missing in the source is logged through a resource message and
                        // skipped.
                        object _DBMeterID = GetMeterId(Serial, _inSource, npoint);
                        if (_DBMeterID == null)
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.cMeterNotFoundIntera, Serial);
                            continue;
                        }

                        // One second past the last stored time, so a row stored at exactly that
                        // time is not read again.
                        DateTime d1 = MeterDevice.GetLastDataQualityParam(idSch, PortID, 0);
                        d1 = d1.AddSeconds(1);
                        if (useDump) WWErrors.ToConsole(Capt + string.Format(ARM.Properties.CommonResource.logReadMultimFrom, Serial, d1.ToString(MainVar.cDTime)));
                        // Union of the archive and current tables, both from d1, sorted by mid and
                        // date; rows from either table are written alike.
                        _S = string.Format("select mid,date_time,er,q1,ed,q3,freq,cosf,volt,currento,volt2,volt3,curr2,curr3,nfiu1,nfiu2,nfiu3,nfii1,nfii2,nfii3 from ryda.curr_power_arch a where mid={0} and DATE_TIME>={1}  union all select mid,date_time,er,q1,ed,q3,freq,cosf,volt,currento,volt2,volt3,curr2,curr3,nfiu1,nfiu2,nfiu3,nfii1,nfii2,nfii3 from ryda.curr_power where mid={0} and DATE_TIME>={1} order by 1,2", _DBMeterID, MainVar.DateToDateTimeFormat(d1, MainVar.UsedDB[dbIdx].dbType));
                        if (useDump) WWErrors.ToConsole(Capt + ": " + _S);
                        IDataReader data = SQLQuery.Select(_S, DBCon, dbType, true);
                        // A null reader means nothing is read for this meter.
                        if (data != null)
                        {
                            if (FuncClass.IsRequestInterrupted())
                            {
                                data.Close();
                                schet.Close();
                                return;
                            }
                            ExecSql.Clear();
                            // Degrees-to-radians factor (π/180) for the angle differences.
                            double c = 2 * Math.PI / 360d;
                            while (data.Read())
                            {
                                double tmp, ia, v1, v1a, AP, v2, AQ, v3, v2a, v3a, fi1, fi2, fi3, i1, i2, i3, AS;
                                // Codes written: 7 frequency; 8–10 CURRENTO, CURR2, CURR3; 11–13
                                // VOLT, VOLT2, VOLT3; 14–16 angle differences; 17–18 NFIU2 and
                                // NFIU3; then per phase 1–3, 19–21 and 4–6 for the three power
                                // values. Numbers are formatted with F6 in the current culture.
                                DateTime date = DateTime.Parse(data["date_time"].ToString());
                                if (date >= d1)
                                {
                                    // A missing or unparseable frequency writes nothing; the other
                                    // quantities of the row are handled independently.
                                    if (getDouble(data["FREQ"], out tmp) && !double.IsNaN(tmp))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 7, tmp.ToString("F6"))));
                                    }
                                    // A failed parse leaves the current NaN, which also blocks
                                    // phase A powers below.
                                    if (getDouble(data["CURRENTO"], out i1) && !double.IsNaN(i1))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 8, i1.ToString("F6"))));
                                    }
                                    if (getDouble(data["CURR2"], out i2) && !double.IsNaN(i2))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 9, i2.ToString("F6"))));
                                    }
                                    if (getDouble(data["CURR3"], out i3) && !double.IsNaN(i3))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 10, i3.ToString("F6"))));
                                    }
                                    // The voltage is stored as read and then converted with
                                    // getPhaseU for the power formulas only; a failed parse leaves
                                    // NaN, which blocks that phase's power.
                                    if (getDouble(data["VOLT"], out v1) && !double.IsNaN(v1))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 11, v1.ToString("F6"))));
                                        v1 = getPhaseU(v1);
                                    }
                                    if (getDouble(data["VOLT2"], out v2) && !double.IsNaN(v2))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 12, v2.ToString("F6"))));
                                        v2 = getPhaseU(v2);
                                    }
                                    if (getDouble(data["VOLT3"], out v3) && !double.IsNaN(v3))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 13, v3.ToString("F6"))));
                                        v3 = getPhaseU(v3);
                                    }
                                    // Phase angle = current angle minus voltage angle, e.g. NFII1
                                    // 10 and NFIU1 -20 give 30; if either is missing the angle is
                                    // NaN and phase A powers are skipped.
                                    if (getDouble(data["NFII1"], out ia) && getDouble(data["NFIU1"], out v1a))
                                    {
                                        fi1 = ia - v1a;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 14, fi1.ToString("F6"))));
                                    }
                                    else fi1 = double.NaN;
                                    // Same for phase B: the angle is set only when both NFII2 and
                                    // NFIU2 parse.
                                    if (getDouble(data["NFII2"], out ia) && getDouble(data["NFIU2"], out v2a))
                                    {
                                        fi2 = ia - v2a;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 15, fi2.ToString("F6"))));
                                    }
                                    else fi2 = double.NaN;
                                    if (getDouble(data["NFII3"], out ia) && getDouble(data["NFIU3"], out v3a))
                                    {
                                        fi3 = ia - v3a;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 16, fi3.ToString("F6"))));
                                    }
                                    else fi3 = double.NaN;
                                    if (getDouble(data["NFIU2"], out tmp))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 17, tmp.ToString("F6"))));
                                    }
                                    if (getDouble(data["NFIU3"], out tmp))
                                    {
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 18, tmp.ToString("F6"))));
                                    }

                                    //Мгновенная полная мощность фазы А
                                    if ((!double.IsNaN(v1)) && (!double.IsNaN(i1)) && (!double.IsNaN(fi1)))
                                    {
                                        // Per phase: P = I·U·cos φ / 1000, Q = I·U·sin φ / 1000, S
                                        // = I·U / 1000. Example: I 5, U 220, φ 30° → P 0.953, Q
                                        // 0.55, S 1.1.
                                        AP = i1 * v1 * Math.Cos(fi1 * c) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 1, AP.ToString("F6"))));

                                        AQ = i1 * v1 * Math.Sin(fi1 * c) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 19, AQ.ToString("F6"))));

                                        // Apparent power uses only current and voltage, yet it is
                                        // written only when the angle is known too.
                                        AS = (i1 * v1) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 4, AS.ToString("F6"))));
                                    }


                                    // Phase B powers go out under codes 2, 20 and 5.
                                    if ((!double.IsNaN(v2)) && (!double.IsNaN(i2)) && (!double.IsNaN(fi2)))
                                    {
                                        AP = i2 * v2 * Math.Cos(fi2 * c) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 2, AP.ToString("F6"))));

                                        AQ = i2 * v2 * Math.Sin(fi2 * c) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 20, AQ.ToString("F6"))));

                                        AS = (i2 * v2) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 5, AS.ToString("F6"))));
                                    }

                                    // Phase C powers go out under codes 3, 21 and 6.
                                    if ((!double.IsNaN(v3)) && (!double.IsNaN(i3)) && (!double.IsNaN(fi3)))
                                    {
                                        AP = i3 * v3 * Math.Cos(fi3 * c) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 3, AP.ToString("F6"))));

                                        AQ = i3 * v3 * Math.Sin(fi3 * c) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 21, AQ.ToString("F6"))));

                                        AS = (i3 * v3) / 1000d;
                                        ExecSql.Add(MainVar.MakeExecSQL("AddToQuality", String.Format("{0},'{1}',{2},{3}", idDev, date.ToString(MainVar.cDTime), 6, AS.ToString("F6"))));
                                    }
                                }
                                try
                                {
                                    queryResult = ExecSql.ToArray();
                                    ExecSqls();
                                    queryResult = null;
                                }
                                catch
                                {
                                }
                                // Quality data set GetGrOK, the same flag the profile readers use.
                                if (ExecSql.Count > 0) GetGrOK = true;
                            }
                            data.Close();
                        }
                    }
                }
            }
            schet.Close();
        }

        /// <summary>
        /// No event log is read from the source database.
        /// </summary>
        public override void LoadLogEventData()
        {
        }


        public override void Close()
        {
            try
            {
                // Closes the source connection and ignores any error from Close.
                if (DBCon != null) DBCon.Close();
            }
            catch { };
        }
    }
}
