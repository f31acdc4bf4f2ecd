/*
 * Reads meter data from an external database and turns each new row into an AddToData or AddToLog
 * statement. DB_AC opens the source connection once in HandShakeRemoute, using settings fetched
 * through GetDBParam. Each Load* entry point then runs one Get* method. That method lists the
 * active meters under this fider, checks each serial in the source table sh, reads rows newer than
 * the last stored point and fills queryResult before calling ExecSqls. DBCon, dbType, dbIdx and
 * acMeterParam are shared between these steps, so the handshake must come first and CheckMeterInDB
 * must succeed for a meter before its rows are read. Device supplies identity fields and date
 * helpers, and DeviceConnection adds timeouts and the port.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace ARM
{
    /// <summary>
    /// A consumer-role device with no serial exchange of its own: every Load* override reads tables
    /// of another database through DBCon. Four kinds of data are read: instant measurements, tariff
    /// archives, load profile and event log.
    /// </summary>
    public class DB_AC : MeterDevice
    {
        #region Контекст

        /// <summary>
        /// Connection to the source database, built in HandShakeRemoute and reused by every Get*
        /// method while handshake stays true; it is separate from the connection that
        /// DBToolKit.sqlConn opens for the meter list.
        /// </summary>
        private IDbConnection DBCon;
        /// <summary>
        /// Key read from the DBTYPE device parameter; it picks the connection type and is passed to
        /// SQLQuery.Select for every query on DBCon.
        /// </summary>
        private string dbType;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType, -1 until a handshake succeeds; the date-literal
        /// helpers and the connection string template are both taken from that entry.
        /// </summary>
        private int dbIdx = -1;

        /// <summary>
        /// Three key values copied from the first sh row that matches a serial; GetProfileData uses
        /// them, together with the serial, to filter buf_v_int.
        /// </summary>
        private struct ACMeterParam
        {
            public int n_ob;
            public Int16 syb_rnk;
            public Int16 n_fid;
        }

        /// <summary>
        /// Overwritten by CheckMeterInDB for each meter in turn, so it holds the keys of the meter
        /// currently being processed.
        /// </summary>
        private ACMeterParam acMeterParam;

        #endregion Контекст

        #region Конструктор / Деструктор

        /// <summary>
        /// Создает новый экземпляр класса DB_AC
        /// </summary>
        /// <param name="myRead">Откровая таблица устройств</param>
        /// <param name="con">DC класса Connect через который доступно подключение</param>
        public DB_AC(IDataReader myRead, Connect con)
              : base(myRead, con)
        {
            // Fixed settings for this reader: a display caption, the Consumer role, and the
            // port-connection and time-request flags both cleared; MeterDevice is what acts on
            // these flags.
            capt = "DB AlphaCenter";
            deviceType = MeterDevice.Role.Consumer;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        #endregion

        #region Доступ к текущему состоянию и свойствам объекта

        #endregion

        #region Общие методы

        /// <summary>
        /// Выполняет попытку идентификации удаленной стороны
        /// </summary>
        /// <remarks>
        /// В случае неуспешной попытки вызывается исключение
        /// </remarks>
        /// <param name="repeat">
        /// Число повторов попыток идентификации
        /// </param>
        public override void HandShake(int repeat)
        {
            // Connecting is entirely delegated, so HandShake and the Get* methods share one path
            // and one early exit.
            HandShakeRemoute(repeat);
        }

        /// <summary>
        /// Opens DBCon from device parameters and sets handshake on success. On any failure it
        /// closes what was opened and throws the exception built by WWErrors.CatchException, with
        /// the caption and a connection error text in front of the original message.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                // Once connected, repeated calls from each Get* method return here and reuse the
                // same DBCon.
                if (handshake)
                    return;
                // Cleared so that the catch block only closes a connection created in this
                // attempt, not one left over from an earlier one.
                DBCon = null;

                // выделяем строку подключения к БД
                dbType = GetDBParam(idDevice, "DBTYPE");
                // An unknown type yields an index of -1 or lower and stops the handshake before
                // any connection is built, because the template lookup below needs a valid index.
                dbIdx = MainVar.GetDBIndex(dbType);
                if (dbIdx <= -1)
                    throw new Exception(string.Format(Properties.CommonResource.cDbTypeNotSupported, dbType));
                // USRNAME, USRPWD, SRVNAME and DBNAME fill placeholders {1} to {4} of the ConStr
                // template of the selected entry, and {0} takes that entry's dbProvider.
                string loginName = GetDBParam(idDevice, "USRNAME");
                string loginPass = GetDBParam(idDevice, "USRPWD");
                string sourceName = GetDBParam(idDevice, "SRVNAME");
                string dbName = GetDBParam(idDevice, "DBNAME");
                //Строка подключения
                string stringCon = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, loginName, loginPass, sourceName, dbName);

                // получаем соединение в нужном формате
                // и подключаемся
                DBCon = DM.getNewDbConnectionByType(dbType, stringCon);
                // If Open returns without throwing but the state is not Open, handshake stays
                // false; the Get* methods then return without reading anything.
                DBCon.Open();


                // если все нормально
                if (DBCon.State == ConnectionState.Open)
                    handshake = true;
            }
            catch (Exception e)
            {
                // DBCon may still be null if the failure happened before it was created, for
                // example on an unsupported type.
                if (DBCon != null)
                    DBCon.Close();
                // Capt comes first so the log line shows which device failed to connect.
                string resMes = Capt + Properties.CommonResource.cDbConnectionError + e.Message;

                // пробрасываем исключение
                throw WWErrors.CatchException(e, true, true, resMes);
            }
        }

        #endregion

        #region Методы доступа к данным и файлам устройств

        /// <summary>
        /// Получает время из устройства
        /// </summary>
        /// <returns>DateTime, соответствующий времени устройства в системной таймзоне</returns>
        public override DateTime GetTime()
        {
            // No request is sent: the local clock of this machine is returned, and SetTime below
            // does nothing.
            return DateTime.Now;
        }

        /// <summary>
        /// Задает время в устройстве
        /// </summary>
        /// <param name="newTime">Устанавливаемое системное время</param>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Looks up a serial in the source table sh and copies n_ob, syb_rnk and n_fid from the
        /// first match into par. Returns false when there is no row, or when any query or parse
        /// step throws; a not-found message is logged in both cases, and the caller then skips the
        /// meter.
        /// </summary>
        private bool CheckMeterInDB(IDbConnection con, string serial, out ACMeterParam par)
        {
            bool result = false;

            // Определим кто это
            par.n_fid = 0;
            // The out parameter must be assigned on every path, so all three fields start at 0
            // before anything can throw.
            par.n_ob = 0;
            par.syb_rnk = 0;
            try
            {
                bool fOk = false;
                // Single quotes in the serial are doubled so the value stays one SQL string
                // literal, e.g. ab'c becomes 'ab''c'; rownum<=1 limits the result to the first
                // match.
                IDataReader rdr = SQLQuery.Select(string.Format("select * from sh where n_sh='{0}' and rownum<=1", serial.Replace("'", "''")), con, dbType, true);
                if (rdr != null)
                {
                    if (rdr.Read())
                    {
                        par.n_ob = int.Parse(rdr["n_ob"].ToString());
                        par.syb_rnk = Int16.Parse(rdr["syb_rnk"].ToString());
                        par.n_fid = Int16.Parse(rdr["n_fid"].ToString());
                        fOk = true;
                    }
                    rdr.Close();
                }
                // fOk is true only if a row was read and all three fields parsed; a null reader or
                // an empty result leaves it false.
                result = fOk;
            }
            catch
            {
                // Any exception, including a non-numeric key column, is treated the same as not
                // finding the meter.
                result = false;
            }

            if (!result) WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.cMeterNotFoundAC, serial));

            return result;
        }

        /// <summary>
        /// Reads instant measurements for every linked meter whose idtable 4 setting for this port
        /// is active. Each test_seti row since the last stored measurement becomes up to 18
        /// AddToData statements, one per column listed in digs; queryResult is filled per meter and
        /// ExecSqls is called once per meter.
        /// </summary>
        private void GetMeashurement()
        {
            // Repeat is the retry count passed down; if the connection still did not open, nothing
            // is read.
            HandShakeRemoute(Repeat);
            if (!this.handshake) return;

            // Active meters (dt_end null) linked under this fider through t_FiderLink. The left
            // join with coalesce treats a meter without a t_schetextparam row for idtable 4 and
            // this port as active (needRead 1).
            string sql = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable=4 and p.idport= " + this.PortID.ToString() + " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + this.idFider.ToString();
            // When SubDevices holds ids, only meters whose idschet is in that list are kept;
            // SubDevicesString supplies the list with a leading -1.
            if (this.SubDevices != null && this.SubDevices.Count > 0)
                sql = sql + " and l.idslave in (select idfiders from t_schet where idschet in (" + this.SubDevicesString + "))";

            // The meter list comes from the connection opened from DBToolKit.sqlConn, while the
            // data rows come from DBCon.
            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            var rdrl = SQLQuery.Select(sql, con, true);
            while (rdrl.Read())
            {
                // Only an explicit active value other than 1 skips the meter; the coalesce above
                // makes missing settings count as 1.
                if (rdrl["needRead"].ToString() != "1")
                    continue;

                string serial = rdrl["serial"].ToString();
                // A meter with an empty serial, or one not found in sh, is skipped. A successful
                // check also refreshes acMeterParam, although this method does not use it.
                if (serial == "" || !CheckMeterInDB(DBCon, serial, out acMeterParam))
                    continue;

                int idDevice = int.Parse(rdrl["idSlave"].ToString());

                // Reading resumes from the last measurement already stored for this meter and
                // port, and rows at exactly that time are included by the >= below.
                DateTime lastDate = GetLastDataMultim(int.Parse(rdrl["idSchet"].ToString()), this.PortID);
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadMultimFrom, serial, lastDate.ToString(MainVar.cDTime)));

                string qr;
                // The date literal is built in the syntax of the source database type through the
                // UsedDB entry; rows come in ascending testtime order.
                sql = string.Format("select * from test_seti where n_sh='{0}' and testtime>={1} order by testtime", serial.Replace("'", "''"), MainVar.DateToDateTimeFormat(lastDate, MainVar.UsedDB[dbIdx].dbType));

                var rdr = SQLQuery.Select(sql, DBCon, dbType, true);

                TimeSpan ts = DateTime.Today.Subtract(lastDate.Date);
                // Room for 480 rows of statements per day from the day of lastDate to today.
                // Example: lastDate two days ago gives Days 2, so (2 + 1) * 480 = 1440 slots.
                int maxCount = (ts.Days + 1) * 480;

                queryResult = new string[maxCount];
                int idx = 0;
                DateTime tm;
                // Parallel arrays: index i pairs the code in mmntcd with the column named in digs,
                // and both have 18 entries. Reordering one without the other would store values
                // under the wrong code.
                int[] mmntcd = new int[] { 21, 41, 61, 29, 49, 69, 31, 51, 71, 32, 52, 72, 14, 40, 51, 62, 10, 20 };
                string[] digs = new string[] { "WA", "WB", "WC", "VAA", "VAB", "VAC", "IA", "IB", "IC", "UA", "UB", "UC", "FREQ", "PFANGA", "PFANGB", "PFANGC", "PHANGB", "PHANGC" };

                int countselect = 0;

                while (rdr.Read())
                {
                    // The row time is parsed from its text form, so it depends on the current
                    // culture being able to read what the provider returns.
                    tm = DateTime.Parse(rdr["TESTTIME"].ToString());

                    double dbl;
                    for (int mmnt = 0; mmnt < mmntcd.Count(); mmnt++)
                    {
                        try
                        {
                            // A missing column, a null value or text that is not a number stores 0
                            // instead of skipping the value.
                            dbl = double.Parse(rdr[digs[mmnt]].ToString());
                        }
                        catch
                        {
                            dbl = 0;
                        }

                        int tar, meashtype;

                        // Indexes 0 to 12, FREQ included, use their code as the measurement type
                        // with tariff 0. Indexes 13 to 17 use their code as the tariff value with
                        // measurement type 81. Example: index 13 (PFANGA) gives tar 40 and
                        // meashtype 81.
                        if (mmnt <= 12)
                        {
                            tar = 0;
                            meashtype = mmntcd[mmnt];
                        }
                        else
                        {
                            tar = mmntcd[mmnt];
                            meashtype = 81;
                        }

                        // The query already uses >= lastDate; this check repeats the filter on the
                        // parsed time before anything is queued.
                        if (tm >= lastDate)
                        {
                            // Once queryResult is full, the inner loop stops for this row and for
                            // every later row. Later rows are still read and counted but add
                            // nothing.
                            if (idx >= maxCount) break;
                            // Arguments in order: device id, time in MainVar.cDTime format, value,
                            // two constant 1s, measurement type, the constant 7, tariff, then 255,
                            // 0, 0. dbl.ToString() uses the current culture's decimal separator.
                            qr = (MainVar.MakeExecSQL("AddToData",
                                idDevice.ToString() +
                                ", '" + tm.ToString(MainVar.cDTime) + "', " +
                                dbl.ToString() + ", " +
                                "1" + ", " +
                                "1" + ", " +
                                meashtype.ToString() + ", " +
                                "7" + ", " +
                                tar.ToString() + ", 255,0,0"));

                            queryResult[idx++] = qr;

                            if (idx >= maxCount) break;
                        }
                    }
                    countselect++;

                }

                // countselect counts rows read from test_seti, not statements queued, so it can
                // exceed the number of statements when rows were skipped.
                WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, countselect);

                try
                {
                    // Runs once per meter after its rows are queued; any exception is swallowed so
                    // the next meter is still processed.
                    ExecSqls();
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads tariff archives for linked meters, each in up to two passes: AUTOREAD when the
        /// idtable 1 setting is active and TOU when the idtable 5 setting is active. Each pass
        /// fills queryResult and calls ExecSqls, and GetAuOK is set after any pass that queued at
        /// least one statement.
        /// </summary>
        private void GetArhiveData()
        {
            HandShakeRemoute(Repeat);
            if (!this.handshake) return;

            // Two left joins to t_schetextparam give separate switches for idtable 1 (needAu) and
            // idtable 5 (needTp), each treated as 1 when no row exists for this port.
            string sql = "select l.*,m.idSchet,m.serial,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needTp from t_FiderLink l, t_schet m  left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + this.PortID.ToString() + " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=5 and p2.idport= " + this.PortID.ToString() + " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + this.idFider.ToString();
            if (this.SubDevices != null && this.SubDevices.Count > 0)
                sql = sql + " and l.idslave in (select idfiders from t_schet where idschet in (" + this.SubDevicesString + "))";

            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            var rdrl = SQLQuery.Select(sql, con, true);

            while (rdrl.Read())
            {
                // A meter is skipped only when both switches are off; either one alone lets it
                // through to the passes below.
                if (rdrl["needAu"].ToString() != "1" && rdrl["needTp"].ToString() != "1")
                    continue;

                string serial = rdrl["serial"].ToString();
                if (serial == "" || !CheckMeterInDB(DBCon, serial, out acMeterParam))
                    continue;

                int idDevice = int.Parse(rdrl["idSlave"].ToString());

                // Both passes start from the same last billing point for this meter and port.
                DateTime lastDate = GetLastDataBilling(int.Parse(rdrl["idSchet"].ToString()), this.PortID);

                // Pass 1 reads AUTOREAD, pass 2 reads TOU, and each is skipped when its own switch
                // is off.
                for (int autoreadOrProfile = 1; autoreadOrProfile <= 2; autoreadOrProfile++)
                {
                    //autoreadorprofile: 1-метовые,2-профиль
                    if (autoreadOrProfile == 1 && rdrl["needAu"].ToString() != "1")
                        continue;
                    if (autoreadOrProfile == 2 && rdrl["needTp"].ToString() != "1")
                        continue;

                    string qr;
                    string tableName = "";

                    //очень много вариантов... работаем только с тарифными зонами
                    switch (autoreadOrProfile)
                    {
                        case 1:
                            WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadAutoreadFrom, serial, lastDate.ToString(MainVar.cDTime)));
                            tableName = "AUTOREAD";
                            // AUTOREAD rows since lastDate, oldest day first, grouped by TYP_POK
                            // within a day.
                            sql = string.Format("select * from {0} where n_sh='{1}' and dd_mm_yyyy>={2} order by dd_mm_yyyy, typ_pok", tableName, serial.Replace("'", "''"), MainVar.DateToDateFormat(lastDate, MainVar.UsedDB[dbIdx].dbType));
                            break;
                        case 2:
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logReadCurrent + serial);
                            tableName = "TOU";
                            // TOU is sorted newest day first; with its capacity of 4, only the
                            // newest row that carries values is stored.
                            sql = string.Format("select * from {0} where n_sh='{1}' and dd_mm_yyyy>={2} order by dd_mm_yyyy desc, typ_pok", tableName, serial.Replace("'", "''"), MainVar.DateToDateFormat(lastDate, MainVar.UsedDB[dbIdx].dbType));
                            break;
                    }

                    if (tableName != "")
                    {
                        var rdr = SQLQuery.Select(sql, DBCon, dbType, true);
                        // For TOU, 4 slots hold exactly one row's four values. The loop ends as
                        // soon as idx + 4 exceeds 4, i.e. right after the first row that queued
                        // something.
                        int minutes = 4; //чтобы НЕ скакнуть...только  1 раз.
                        if (autoreadOrProfile != 2)
                        {
                            TimeSpan ts = DateTime.Today.Subtract(lastDate.Date);
                            // For AUTOREAD: 4 * 4 * 2 = 32 slots per day. Example: lastDate two
                            // days ago gives (2 + 1) * 32 = 96 slots.
                            minutes = (ts.Days + 1) * 4 * 4 * 2; //*2 так-как приходят и А+ и А-
                        }

                        queryResult = new string[minutes];
                        int idx = 0;
                        DateTime tm;
                        int typPok;
                        object objA, objAPlus, objAMinus, objR;
                        int countselect = 0;

                        while (rdr.Read())
                        {
                            try
                            {
                                // A failure to read or parse any of these fields stops the whole
                                // pass for this meter; statements queued so far still reach
                                // ExecSqls.
                                tm = DateTime.Parse(rdr["DD_MM_YYYY"].ToString());
                                typPok = int.Parse(rdr["TYP_POK"].ToString());
                                objA = rdr["KWHA"];
                                objAPlus = rdr["AKWH"];
                                objAMinus = rdr["BKWH"];
                                objR = rdr["CKWH"];

                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logReadDataError + ex.Message);
                                break;
                            }

                            // Rows dated more than three hours ahead of the local clock are
                            // ignored, as are rows before lastDate.
                            if (tm >= lastDate && tm < DateTime.Now.AddHours(3))
                            {
                                // Checking for four free slots before the block guarantees that
                                // all four values of a row fit without overrunning queryResult.
                                if (idx + 4 > minutes) break;

                                // The four columns KWHA, AKWH, BKWH and CKWH go into the position
                                // GetMeashurement uses for the tariff, as 0, 1, 2 and 3. TYP_POK
                                // is the measurement type, 8 the constant before it, and 255, 1, 0
                                // the trailing arguments. An empty or DBNull value
                                // (DBNull.ToString() is empty) is skipped.
                                if (objA != null && objA.ToString() != string.Empty)
                                {
                                    qr = (MainVar.MakeExecSQL("AddToData",
                                    idDevice.ToString() +
                                    ", '" + tm.ToString(MainVar.cDTime) + "', " +
                                    MainVar.ToDot(objA) + ", " +
                                    "1" + ", " +
                                    "1" + ", " +
                                    typPok.ToString() + ", " +
                                    "8" + ", " +
                                    "0" + ", 255,1,0"));
                                    queryResult[idx++] = qr;
                                }

                                if (objAPlus != null && objAPlus.ToString() != string.Empty)
                                {
                                    qr = (MainVar.MakeExecSQL("AddToData",
                                    idDevice.ToString() +
                                    ", '" + tm.ToString(MainVar.cDTime) + "', " +
                                    MainVar.ToDot(objAPlus) + ", " +
                                    "1" + ", " +
                                    "1" + ", " +
                                    typPok.ToString() + ", " +
                                    "8" + ", " +
                                    "1" + ", 255,1,0"));
                                    queryResult[idx++] = qr;
                                }


                                if (objAMinus != null && objAMinus.ToString() != string.Empty)
                                {
                                    qr = (MainVar.MakeExecSQL("AddToData",
                                    idDevice.ToString() +
                                    ", '" + tm.ToString(MainVar.cDTime) + "', " +
                                    MainVar.ToDot(objAMinus) + ", " +
                                    "1" + ", " +
                                    "1" + ", " +
                                    typPok.ToString() + ", " +
                                    "8" + ", " +
                                    "2" + ", 255,1,0"));

                                    queryResult[idx++] = qr;
                                }


                                if (objR != null && objR.ToString() != string.Empty)
                                {
                                    qr = (MainVar.MakeExecSQL("AddToData",
                                    idDevice.ToString() +
                                    ", '" + tm.ToString(MainVar.cDTime) + "', " +
                                    MainVar.ToDot(objR) + ", " +
                                    "1" + ", " +
                                    "1" + ", " +
                                    typPok.ToString() + ", " +
                                    "8" + ", " +
                                    "3" + ", 255,1,0"));

                                    queryResult[idx++] = qr;
                                }
                            }
                            // Stops reading once another full row might not fit; for AUTOREAD this
                            // can leave up to three slots unused.
                            if (idx + 4 > minutes) break;
                            countselect++;
                        }
                        WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, countselect);
                        try
                        {
                            ExecSqls();
                        }
                        catch { }
                        // Set whenever at least one statement was queued in this pass, whether or
                        // not ExecSqls threw.
                        if (idx > 0) GetAuOK = true;
                    }//if
                }//for
            }
        }

        /// <summary>
        /// Reads load profile intervals from buf_v_int for linked meters whose idtable 2 setting is
        /// active. Each row's day and interval number give the interval start, and the value is
        /// taken from AK_SUM or, for secondary data, from VAL divided by a feeder coefficient.
        /// GetGrOK is set when a meter queued at least one statement.
        /// </summary>
        private void GetProfileData()
        {
            HandShakeRemoute(Repeat);
            if (!this.handshake) return;

            // Default value column; it switches to VAL inside the row loop when secondary data is
            // enabled.
            string a = "AK_SUM";
            double multiply = 1;

            bool sec = false;
            try
            {
                // Secondary mode is on only when the AC_SECONDARY_DATA parameter is exactly "1"; a
                // missing key or a failed lookup leaves it off.
                if (MeterParam.ContainsKey("AC_SECONDARY_DATA")) sec = MeterParam["AC_SECONDARY_DATA"].ToString() == "1";
            }
            catch { }

            string sql = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m  left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2 and p.idport= " + this.PortID.ToString() + " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + this.idFider.ToString();
            if (this.SubDevices != null && this.SubDevices.Count > 0)
                sql = sql + " and l.idslave in (select idfiders from t_schet where idschet in (" + this.SubDevicesString + "))";

            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            var rdrl = SQLQuery.Select(sql, con, true);

            while (rdrl.Read())
            {
                if (rdrl["needRead"].ToString() != "1")
                    continue;

                string serial = rdrl["serial"].ToString();
                if (serial == "" || !CheckMeterInDB(DBCon, serial, out acMeterParam))
                    continue;

                int idDevice = int.Parse(rdrl["idSlave"].ToString());
                int idSchet = int.Parse(rdrl["idSchet"].ToString());

                if (sec)
                {
                    try
                    {
                        // In secondary mode the divisor comes from fgetfiderkoef for this device.
                        // A null result, unparsable text or a query error falls back to 1, leaving
                        // values unchanged.
                        if (!double.TryParse(SQLQuery.SelectScalar("select fgetfiderkoef(" + idDevice.ToString() + ",null)", con).ToString(), out multiply))
                            multiply = 1;
                    }
                    catch
                    {
                        multiply = 1;
                    }
                }

                // Resumes from the last stored profile point for this meter and port.
                DateTime lastDate = GetLastPointProfil(idSchet, this.PortID);
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadProfileDbFrom, serial, lastDate.ToString(MainVar.cDTime)));

                // Rows are filtered by the three keys CheckMeterInDB stored in acMeterParam plus
                // the serial, then ordered by day, interval number descending and N_GR_TY. The
                // format argument at index 3 is not referenced by the template.
                string qr;
                sql = string.Format(
                    "select * from buf_v_int d where " +
                    "n_ob={0} and syb_rnk={1} and n_fid={2} and dd_mm_yyyy>={4} " +
                    " and n_sh='{5}' order by dd_mm_yyyy,n_inter_ras desc,n_gr_ty",
                    acMeterParam.n_ob,
                    acMeterParam.syb_rnk,
                    acMeterParam.n_fid,
                    0,
                    MainVar.DateToDateFormat(lastDate, MainVar.UsedDB[dbIdx].dbType),
                    serial.Replace("'", "''"));

                // With useDump on, the full query text is logged before it runs.
                if (useDump)
                {
                    WWErrors.ToConsole(Capt + ": " + sql);
                }

                var rdr = SQLQuery.Select(sql, DBCon, dbType, true);

                TimeSpan ts = DateTime.Today.Subtract(lastDate.Date);
                // 4 * 480 slots per day. Example: lastDate yesterday gives Days 1, so 4 * (1 + 1)
                // * 480 = 3840 slots.
                int maxCount = 4 * (ts.Days + 1) * 480; // profile

                queryResult = new string[maxCount];
                int idx = 0;
                DateTime tm;
                int typPok;
                int round10;
                double val;
                int stat, interval;
                int round15;
                int countselect = 0;

                while (rdr.Read())
                {
                    // Reset per row so the flag only marks rows shifted by the adjustment below.
                    round15 = 0;

                    try
                    {
                        tm = DateTime.Parse(rdr["DD_MM_YYYY"].ToString());
                        //DateTime move - время NN_DS_1_8 относится к началу,а GR - к концу периода
                        //начало летнего времени - 1 час не пишет
                        //осень - 2 часа

                        bool sum = MainVar.SummerToWinter(tm.Date);
                        round10 = int.Parse(rdr["N_INTER_RAS"].ToString());

                        // On days that MainVar.SummerToWinter flags, interval numbers from 9
                        // upward move back by two, and results 7 and 8 get round15 = 1. Example: 9
                        // becomes 7 with round15 1, 10 becomes 8 with round15 1, and 11 becomes 9
                        // with round15 0. The repeated slots 7 and 8 are thus told apart by this
                        // flag.
                        if (sum && round10 >= 9)
                        {
                            round10 -= 2;
                            if (round10 == 7 || round10 == 8)
                                round15 = 1;
                        }

                        interval = int.Parse(rdr["INTERV"].ToString());
                        // Interval numbers start at 1. Example: round10 7 with INTERV 30 gives (7
                        // - 1) * 30 = 180 minutes, i.e. 03:00 of that day.
                        tm = tm.Date.AddMinutes((round10 - 1) * interval);

                        typPok = int.Parse(rdr["N_GR_TY"].ToString());
                        stat = int.Parse(rdr["STAT"].ToString());
                        stat = 100; //пока не удалось извлечь статус
                        if (sec) a = "VAL";
                        // A value that does not parse is stored as 0 with status 202 instead of
                        // 100, so the slot still gets a row.
                        if (!double.TryParse(rdr[a].ToString(), out val))
                        {
                            val = 0;
                            stat = 202; //некрректное кол-во данных
                        }

                        // Example: VAL 1200 with coefficient 120 stores 10.
                        if (sec) val = val / multiply;

                    }
                    catch (Exception ex)
                    {
                        // Logs the raw fields of the failing row and stops reading this meter;
                        // statements queued before it still reach ExecSqls.
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataError, ex);
                        WWErrors.ToConsole("Данные из GrRead: " + "N_INTER_RAS" + "={0}," + "INTERV" + "={1}," + "DD_MM_YYYY" + "={2}," + "N_GR_TY" + "={3}," + a + "={4}," + "STAT" + "={5}",
                            rdr["N_INTER_RAS"],
                            rdr["INTERV"],
                            rdr["DD_MM_YYYY"],
                            rdr["N_GR_TY"],
                            rdr[a],
                            rdr["STAT"]);
                        break;
                    }

                    // Checked before queuing, so queryResult never overflows; a full buffer ends
                    // reading for this meter.
                    if (idx >= maxCount) break;

                    if (tm >= lastDate)
                    {
                        // Measurement group 29, with round15 in the tariff position and the
                        // adjusted interval number round10 as the last argument after 255 and the
                        // status.
                        qr = (MainVar.MakeExecSQL("AddToData",
                            idDevice.ToString() +
                            ", '" + tm.ToString(MainVar.cDTime) + "', " +
                            val.ToString() + ", " +
                            "1" + ", " +
                            "1" + ", " +
                            typPok.ToString() + ", " +
                            "29" + ", " +
                            round15.ToString() + ", " +
                            "255" + ", " +
                            stat.ToString() + " , " +
                            round10.ToString()));
                        queryResult[idx++] = qr;
                    }
                    countselect++;
                }
                WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, countselect);
                try
                {
                    ExecSqls();
                }
                catch { }
                // Set whenever this meter queued at least one statement, whether or not ExecSqls
                // threw.
                if (idx > 0) GetGrOK = true;
            }
        }

        //в базе все стандарными, а это нестандартные. преобразуем. 
        //P.S. Может и не везде надо бы
        static int ConvertACEventToEC(int meterType, int ACevent)
        {
            // Maps a source event code to an intermediate code through the switch, then looks up
            // the idsob of sp_sob for that code and the meter type. 255 is the sentinel for no
            // mapping. Example: event 202 gives 22, then the query with gostcode 22 for the
            // meter's idtypeschet.
            int convcode;
            switch (ACevent)
            {
                case 0: convcode = 1; break; // аппаратное отключение 
                case 1: convcode = 2; break; // аппаратное включение 
                case 2: convcode = 19; break;// дистанционное отключение
                case 3: convcode = 20; break;// дистанционное включение
                case 4: convcode = 50; break;// отключение по лимиту 
                case 5: convcode = 51; break;// включение по лимиту 
                case 6: convcode = 100; break;// вскрытие прибора 
                case 7: convcode = 116; break;// подключение внешнего питания  
                case 8: convcode = 255; break;// вскрытие блока зажимов  //255- потому-что нет таких
                case 9: convcode = 117; break;// вскрытие прибора при отключенном питании 
                case 128: convcode = 255; break;// програмирование нового графика
                case 129: convcode = 255; break;// програмирование нового графика выходного реле
                case 130: convcode = 255; break;// програмирование нового графика входного сигнала
                case 131: convcode = 255; break;// програмирование новой скорости обмена
                case 132: convcode = 255; break;// сброс максимальной мощности
                case 133: convcode = 255; break;// сброс максимальной мощности активной составляющей
                case 134: convcode = 255; break;// сброс максимальной мощности реактивной составляющей
                case 135: convcode = 255; break;// програмирование новой миллисекунды часов
                case 136: convcode = 255; break;// перевод прибора в рабочий режим
                case 137: convcode = 255; break;// перевод в режим FACTORY (заводские настойки)
                case 138: convcode = 255; break;// программирование новой даты перехода на летнее/зимнее время
                case 139: convcode = 255; break;// программирование разного времени перехода на летнее/зимнее время
                case 192: convcode = 255; break;// програмирование коэффициента трансформации тока
                case 193: convcode = 255; break;// програмирование коэффициента трансформации напряжения 
                case 194: convcode = 255; break;// програмирование уставки по току в фазе А 
                case 195: convcode = 255; break;// програмирование уставки по току в фазе B 
                case 196: convcode = 255; break;// програмирование уставки по току в фазе С 
                case 197: convcode = 255; break;// програмирование уставки по напряжению i в фазе А 
                case 198: convcode = 255; break;// програмирование уставки по напряжению  в фазе B 
                case 199: convcode = 255; break;// програмирование уставки по напряжению  в фазе С 
                case 200: convcode = 255; break;// програмирование первичного напряжения
                case 201: convcode = 122; break;// пропадание фазного напряжения
                case 202: convcode = 22; break; // пропадание напряжения А
                case 203: convcode = 123; break;// пропадание напряжения B
                case 204: convcode = 120; break;// пропадание напряжения С
                case 205: convcode = 105; break;// пропадание тока   
                case 206: convcode = 118; break;// перекос токов   
                case 207: convcode = 119; break;// перекос напряжений 
                case 208: convcode = 16; break; // однофазный режим  
                case 209: convcode = 11; break; // пропадание напряжения
                case 210: convcode = 15; break; // однофазный режим
                case 211: convcode = 12; break; // включение фазного напряжения
                case 212: convcode = 13; break; // включение напряжения А
                case 213: convcode = 14; break; // включение напряжения В
                case 214: convcode = 109; break;// включение напряжения С
                case 215: convcode = 110; break;// включение тока
                case 216: convcode = 111; break;// исправность токов
                case 217: convcode = 255; break;// программирование включения питания прибора только от напряжения сети 
                case 218: convcode = 255; break;// программирование включения питания прибора 
                case 219: convcode = 255; break;// программирование обязательно наличие даты и времени для включения прибора 
                case 255: convcode = 3; break; // неуспешный доступ     
                default:  //если код события не найден, то отбрасываем
                    convcode = 255;
                    break;
            }

            // Unmapped codes return 255 at once, so no database lookup is made for them.
            if (convcode == 255) return convcode;

            // A connection from DBToolKit.sqlConn is opened on each call, i.e. once per event row
            // read by GetLogEventData.
            var con = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            var res = SQLQuery.SelectScalar(string.Format("select idsob from sp_sob where idtypeschet={0} and gostcode={1}", meterType, convcode), con);
            // No matching sp_sob row also yields 255; a result that is not an integer throws to
            // the caller's catch.
            if (res == null) return 255;
            return int.Parse(res.ToString());
        }



        /// <summary>
        /// Reads event logs from ev_log for linked meters whose idtable 3 setting is active. Each
        /// event is converted to a local event id for the meter's type and queued as an AddToLog
        /// statement with millisecond time.
        /// </summary>
        private void GetLogEventData()
        {
            HandShakeRemoute(Repeat);
            if (!this.handshake) return;

            //выбираем с приборов которые принадлежат данному объекту/разделу
            string sql = "select l.*,m.idSchet,m.serial,m.idTypeSchet,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable=3 and p.idport=" + this.PortID.ToString() + " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + this.idFider.ToString();
            if (this.SubDevices != null && this.SubDevices.Count > 0)
                sql = sql + " and l.idslave in (select idfiders from t_schet where idschet in (" + this.SubDevicesString + "))";

            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            var rdrl = SQLQuery.Select(sql, con, true);
            while (rdrl.Read())
            {
                if (rdrl["needRead"].ToString() != "1")
                    continue;

                string serial = rdrl["serial"].ToString();
                if (serial == "" || !CheckMeterInDB(DBCon, serial, out acMeterParam))
                    continue;

                int idDevice = int.Parse(rdrl["idSlave"].ToString());
                int idSchet = int.Parse(rdrl["idSchet"].ToString());
                // The meter type from t_schet selects which sp_sob rows ConvertACEventToEC can
                // match.
                int tschet = int.Parse(rdrl["idTypeSchet"].ToString()); //тип счетчика-ссответственно можем выбрать код события

                DateTime lastDate = GetLastDataJurnal(idSchet, this.PortID);
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadEventsAcFrom, serial, lastDate.ToString(MainVar.cDTime)));

                string qr;
                sql = string.Format("select * from ev_log where n_sh='{0}' and evtime>={1} order by evtime,evtype", serial.Replace("'", "''"), MainVar.DateToDateTimeFormat(lastDate, MainVar.UsedDB[dbIdx].dbType));
                var rdr = SQLQuery.Select(sql, DBCon, dbType, true);

                TimeSpan ts = DateTime.Today.Subtract(lastDate.Date);
                // Room for 1000 events per day. Example: lastDate today gives (0 + 1) * 1000 =
                // 1000 slots.
                int maxCount = (ts.Days + 1) * 1000;

                queryResult = new string[maxCount];
                int idx = 0;
                DateTime tm;
                int evtype;

                // Computed once before the loop; events dated after tomorrow are ignored.
                DateTime tomorrow = DateTime.Today.AddDays(1);
                while (rdr.Read())
                {
                    try
                    {
                        tm = DateTime.Parse(rdr["EVTIME"].ToString());
                        evtype = int.Parse(rdr["EVTYPE"].ToString());
                        // Conversion runs inside the try, so a failing sp_sob lookup stops reading
                        // this meter just as a bad row does.
                        evtype = ConvertACEventToEC(tschet, evtype);
                    }
                    catch (Exception ex)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataError + ex.Message);
                        break;
                    }

                    // Checked before queuing; when full, reading stops for this meter.
                    if (idx >= maxCount) break;

                    // Both ends are inclusive: events at lastDate itself and events dated tomorrow
                    // are queued.
                    if (tm >= lastDate && tm.Date <= tomorrow)
                    {
                        // AddToLog takes the device id, the time in MainVar.cDTimeMiSec format and
                        // the converted code.
                        qr = (MainVar.MakeExecSQL("AddToLog",
                            idDevice.ToString() +
                            ", '" + tm.ToString(MainVar.cDTimeMiSec) + "'," +
                            evtype.ToString()));

                        queryResult[idx++] = qr;
                    }
                }
                try
                {
                    ExecSqls();
                }
                catch { }
            }
        }



        #endregion Методы доступа к данным и файлам устройств

        public override void LoadProfileData()
        {
            // Handshake failures inside GetProfileData propagate to the caller here; only ExecSqls
            // errors are swallowed inside.
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDb, this);
            GetProfileData();
        }

        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataDb, this);
            GetArhiveData();
        }

        /// <summary>
        /// Unlike the other Load* overrides, every exception from reading measurements is swallowed
        /// here, connection errors included.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParamDb, this);
                GetMeashurement();
            }
            catch { }
        }

        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventDataDb, this);
            GetLogEventData();
        }
    }

    /// <summary>
    /// Base of all devices: reads the id, interval and fider id from the device row with fallbacks,
    /// derives the type code from the runtime class name, and supplies day and month counting
    /// helpers.
    /// </summary>
    public abstract class Device
    {
        /// <summary>
        /// Shared by all instances; the value is a code page number.
        /// </summary>
        public static int CodePage = 1251; // codepage для перекодировки сообщений

        // сведения об устройстве
        protected int idDevice; //id устройства в базе данных
        protected string capt; // название/заголовок устройства
        protected string type; // тип устройства /для удобства запросов/
        protected string nametype; // наименование типа устройства
        protected int meterInterval;
        protected int idFider;
        private ArrayList subDevices;
        // связь/приемопередача
        protected Connect devCon;

        protected ecLogger logger;
        public int HPCode; // используется при поиске хукопорта

        protected Device(IDataReader myRead)
        {

            // usesEncPwd is set from a comparison against database version 4.3, made once per
            // instance.
            usesEncPwd = MainVar.CompareVersionDB("4.3") >= 0;

            logger = WWErrors.Logger;

            try
            {
                // A missing or unconvertible idDevice column leaves -1 instead of failing
                // construction.
                idDevice = Convert.ToInt32(myRead["idDevice"]);
            }
            catch
            {
                idDevice = -1;
            }

            try
            {
                // The Value column sets the interval; without it, or when it does not parse, 30 is
                // used.
                meterInterval = int.Parse(myRead["Value"].ToString());
            }
            catch
            {
                meterInterval = 30;
            }

            try
            {
                // Parsed from idfiders; -1 when absent. DB_AC queries use this value as idMaster.
                idFider = int.Parse(myRead["idfiders"].ToString());
            }
            catch
            {
                idFider = -1;
            }

            // Text after the last dot of the full class name. Example: ARM.DB_AC gives DB_AC.
            type = this.GetType().ToString().Substring(GetType().ToString().LastIndexOf(".") + 1);
        }

        #region Доступ к текущему состоянию и свойствам объекта

        /// <summary>
        /// Уникальный код обекта
        /// </summary>
        public int IdDevice
        {
            get { return idDevice; }
            set { idDevice = value; }
        }

        public int IdFider
        {
            get { return idFider; }
            set { idFider = value; }
        }

        /// <summary>
        /// Название устройства, отображаемое для пользователя
        /// </summary>
        public string Capt
        {
            get { return capt; }
            set { capt = value; }
        }

        /// <summary>
        /// Кодовое название(не наименование) устройства
        /// </summary>
        /// <remarks>
        /// Для различения реализаций сводится с кодовым именем классов объекта
        /// </remarks>
        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Наименование типа устройства, демонстрируемое пользователю
        /// </summary>
        public string NameType
        {
            get
            {
                // Falls back to the class-derived type code when no display name was set.
                if (!string.IsNullOrEmpty(nametype))
                    return nametype;
                return type;
            }
        }

        /// <summary>
        /// Сетевой код устройства
        /// </summary>
        /// <remarks>
        /// Код устройства необходим для обращения к нему через некоторые репитеры, список доступных к использованию ЭХО репитеров и пр.
        /// </remarks>
        public long Number { get; set; }

        /// <summary>
        /// Holds meter ids; when set and non-empty, the DB_AC queries restrict themselves to them
        /// through SubDevicesString.
        /// </summary>
        public ArrayList SubDevices
        {
            get { return subDevices; }
            set { subDevices = value; }
        }

        public string SubDevicesString
        {
            get
            {
                // Starts with -1 and appends each id. Example: ids 5 and 7 give "-1,5,7", and an
                // empty list gives "-1". A null list throws in the foreach, so DB_AC only reads
                // this after checking for null and a positive count.
                string sql = "-1";
                foreach (var sd in subDevices)
                {
                    sql = sql + "," + sd;
                }
                return sql;
            }
        }

        #endregion Доступ к текущему состоянию и свойствам объекта

        #region Общие методы

        /// <summary>
        /// Выполняет открытие объекта
        /// </summary>
        /// <remarks>
        /// Непосредственных действий по открытию соединения с удаленной стороной не должен выполняться
        /// В общем случае выполняет разбор командной строки и загрузку настроек открытия из базы
        /// </remarks>
        virtual public void Open()
        {
        }

        /// <summary>
        /// Закрывает объект
        /// </summary>
        virtual public void Close()
        { }

        /// <summary>
        /// The base version only calls Open and ignores the message.
        /// </summary>
        virtual public void SendSms(string message)
        {
            this.Open();
        }

        /// <summary>
        /// Counts the first days of months that fall within bDate..eDate; 0 when eDate is earlier.
        /// Example in one year: bDate 1 March, eDate 15 May counts 1 March, 1 April and 1 May,
        /// giving 3; bDate 2 March gives 2.
        /// </summary>
        protected static int GetCountFirstDay(DateTime bDate, DateTime eDate)
        {
            int CountDay = 0;
            if (eDate < bDate)
                return CountDay;
            // Stepping back one day makes a bDate that falls on the 1st count its own month.
            bDate = bDate.AddDays(-1);
            CountDay = (eDate.Year - bDate.Year) * 12 + (eDate.Month - bDate.Month);
            return CountDay;
        }

        /// <summary>
        /// Определение количества дней между датами
        /// </summary>
        /// <param name="bDate">Время начала</param>
        /// <param name="eDate">Время окончания</param>
        /// <returns>Количество дней между датами</returns>
        public static int GetCountDays(DateTime bDate, DateTime eDate)
        {
            // Ticks / 864000000000 is a whole day number, so only the calendar days of the two
            // inputs are compared. Example: 23:00 one day to 01:00 the next gives 1; the result is
            // never negative.
            return Math.Abs((int)((eDate.Ticks / 24 / 60 / 60 / 10000000) - (bDate.Ticks / 24 / 60 / 60 / 10000000)));
        }
        /// <summary>
        /// Определение количества дней между датами с учетом знака разницы
        /// </summary>
        /// <param name="bDate">Время начала</param>
        /// <param name="eDate">Время окончания</param>
        /// <returns>Количество дней между датами</returns>
        public static int GetCountDaysNoAbs(DateTime bDate, DateTime eDate)
        {
            // Same day numbers as GetCountDays but keeps the sign, negative when eDate is earlier.
            return (int)((eDate.Ticks / 24 / 60 / 60 / 10000000) - (bDate.Ticks / 24 / 60 / 60 / 10000000));
        }
        #endregion Общие методы

        #region Методы доступа к данным и файлам устройств

        /// <summary>
        /// Starts at DateTime.MinValue.
        /// </summary>
        protected DateTime startDate = DateTime.MinValue;
        /// <summary>
        /// Overwritten in the constructor by the version comparison, so the true here holds only
        /// until then.
        /// </summary>
        protected bool usesEncPwd = true;

        #endregion
    }


    /// <summary>
    /// Adds read and write timeouts, the write delay and the port taken from the Connect object.
    /// </summary>
    public abstract class DeviceConnection : Device
    {
        // интервал ожидания ответа
        protected uint timeOutW;
        protected uint timeOutR;

        // задержка между посылками
        protected uint delayHD;

        // Каждому счетчику выделяется свой номер 
        // (скорее даже, каждому порту счетчиков (com или скол. такие порты нужны) )
        // с которым он будет работать. 
        // Если счетчику выделен интерфейс 1, то работать он может только с ним,
        // так как все интерфейсы работают на разных уровнях, то вызывыать в классе
        // конкретного счетчика другие интерфейсы она тоже может.
        // Код интерфейса берется из настроек.
        protected Port intUnit;

        protected bool isOpen;

        // Конструктор класса

        protected DeviceConnection(IDataReader myRead, Connect con) : base(myRead)
        {

            // Unlike the guarded fields in Device, these use uint.Parse without a fallback, so a
            // missing, empty or negative readtm, writetm or writedelay throws from the
            // constructor.
            timeOutR = uint.Parse(myRead["readtm"].ToString());
            timeOutW = uint.Parse(myRead["writetm"].ToString());
            delayHD = uint.Parse(myRead["writedelay"].ToString()); // задержка после письма

            // По идее, у каждого устройства должна быть своя связь (com), 
            // поэтому используем первый попавшийся уникальный.

            try
            {
                // The first entry of con.ALUnits is used; an empty list or an entry that is not a
                // Port ends in the catch and leaves intUnit null.
                intUnit = (Port)con.ALUnits[0];
            }
            catch
            {
                intUnit = null;
            }
            if (intUnit == null)
            {
                // A missing port only prints a console message; construction continues with
                // intUnit null.
                Console.WriteLine(ARM.Properties.CommonResource.cConnectPortNotSet + this.Capt);
            }
            // Every new connection-based device starts with network number 1.
            Number = 1;
        }




        #region Доступ к текущему состоянию и свойствам объекта

        #endregion Доступ к текущему состоянию и свойствам объекта

        #region Общие методы

        #endregion Общие методы

        #region Методы доступа к данным и файлам устройств

        #endregion Методы доступа к данным и файлам устройств
    }
}
