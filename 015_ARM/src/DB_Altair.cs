/*
 * Reads energy data for the meters linked to this device from an external database and stores it
 * through AddToData calls. HandShakeRemoute opens that database connection once and sets the
 * shared handshake flag. It looks up the provider and connection-string template by the configured
 * database type. Both readers call it first and then reuse DBCon. For each linked meter with a
 * numeric serial, the archive reader gathers midnight rows of Grafic_E into daily totals, and the
 * profile reader gathers Grafic_P rows into 48 half-hour slots per day. Both go through
 * SCollectorProcessing, fill queryResult and run ExecSqls for that meter.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// База данных. Коллектор "SmartCollector"
    /// </summary>
    public class DB_Altair : MeterDevice
    {
        #region DBLocal

        /// <summary>
        /// Connection to the external database. It is null until HandShakeRemoute builds it, and
        /// both readers reuse it while handshake stays true.
        /// </summary>
        private IDbConnection DBCon = null;
        /// <summary>
        /// Database type read from the DBTYPE device parameter; it picks the connection class and
        /// the date format used in queries.
        /// </summary>
        private string dbType;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType; it stays -1 until the handshake resolves it, and
        /// any value at or below -1 makes the handshake throw.
        /// </summary>
        private int dbIdx = -1;

        /// <summary>
        /// Параметры для SmartCollector
        /// </summary>
        /// <param name="myRead">Датаридер</param>
        /// <param name="con">Коннектор</param>
        public DB_Altair(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // No port connection is needed because the data comes from the database connection
            // opened in HandShakeRemoute.
            capt = "DB Altair";
            deviceType = 3; // прямое подключение
            isNeedPortConnect = false; // direct
            useTimeRequest = false;
        }

        public override void HandShake(int repeat)
        {
            // The handshake for this device is opening the database, so the repeat count is simply
            // passed on.
            HandShakeRemoute(repeat);
        }

        public void HandShakeRemoute(int repeat)
        {
            try
            {
                // Once the flag is set, later calls return at once, so the connection is opened
                // only once while handshake stays true.
                if (handshake)
                    return;

                // Открытие локальной БД
                DBCon = null;

                // GetDBParam looks up each value by this device's id and a parameter name; an
                // unknown type gives a negative index and the exception below.
                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);

                if (dbIdx <= -1)
                {
                    throw new Exception(string.Format(ARM.Properties.CommonResource.cDbTypeNotSupported, dbType));
                }

                string cUserName = GetDBParam(idDevice, "USRNAME");
                string cUserPwd = GetDBParam(idDevice, "USRPWD");
                string sName = GetDBParam(idDevice, "SRVNAME");
                string dName = GetDBParam(idDevice, "DBNAME");

                // The UsedDB template receives the provider, user name, password, server name and
                // database name as format arguments 0 to 4, in that order.
                string myConnStr = string.Format(MainVar.UsedDB[dbIdx].ConStr,
                    MainVar.UsedDB[dbIdx].dbProvider, cUserName, cUserPwd, sName, dName);

                DBCon = DM.getNewDbConnectionByType(dbType, myConnStr);

                DBCon.Open();

                // The flag is set only if the connection reports Open. Otherwise no exception is
                // thrown and handshake stays false, which the readers check before going on.
                if (DBCon.State == ConnectionState.Open)
                {
                    handshake = true;
                }
            }
            catch (Exception ex)
            {
                // В случае ошибки закрываем соединение

                if (DBCon != null)
                    DBCon.Close();

                // The message joins the device caption, a resource text and the original error,
                // and CatchException wraps it for the caller.
                string cep = Capt + ARM.Properties.CommonResource.cDbConnectionError + ex.Message;
                throw WWErrors.CatchException(ex, true, true, cep);
            }
        }

        public override DateTime GetTime()
        {
            // No device clock is read; the local time of this computer is returned.
            return DateTime.Now;
        }

        /// <summary>
        /// Setting the time has no effect for this device.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {

        }

        // Чтение данных мгновенных показаний
        private void GetMeashurement()
        {

        }

        /// <summary>
        /// Holds one collected cell. Dt stays DateTime.MinValue until a row lands in the cell, and
        /// each value stays -1 until its type is received.
        /// </summary>
        public struct SCollector
        {
            public DateTime Dt;
            public double Ap;
            public double Am;
            public double Rp;
            public double Rm;
        }

        /// <summary>
        /// Builds daily total records for each linked meter and needs a successful handshake; it
        /// returns quietly if the connection did not open.
        /// </summary>
        private void GetArhiveData()
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            // Установление времени, с которого запрашивать архивные значения
            string query = "select l.*,m.idSchet,m.serial,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needGp " +
                " from t_FiderLink l, t_schet m " +
                " left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1" +
                    " and p1.idport= " + PortID.ToString() +
                " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=6" +
                    " and p2.idport= " + PortID.ToString() +
                " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider.ToString();

            // When sub-devices are chosen, only meters whose idschet is in SubDevicesString are
            // read.
            if (SubDevices != null && SubDevices.Count > 0)
            {
                query = query + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            // The meter list comes from the main database, while the energy rows come from DBCon.
            IDbConnection masterCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            IDataReader drFider = SQLQuery.Select(query, masterCon, true);

            while (drFider.Read())
            {
                // Coalesce gives 1 when a meter has no parameter row for this port, so reading is
                // on by default.
                bool needAu = drFider["needAu"].ToString() == "1";
                bool needGp = drFider["needGp"].ToString() == "1";

                if (needAu || needGp)
                {
                    string serial = drFider["serial"].ToString();

                    // The serial goes into the next query unquoted as cnt.Name, so only non-empty
                    // all-digit serials are read.
                    if (serial != "" && serial.All(char.IsDigit))
                    {
                        int idSlave = int.Parse(drFider["idSlave"].ToString());

                        // Rows are requested from the date of the last stored billing value for
                        // this meter on this port.
                        DateTime dt1 = GetLastDataBilling(int.Parse(drFider["idSchet"].ToString()), PortID);

                        query = string.Format("select gr.* from Grafic_E gr, Tabl_C cnt where cnt.Name = {0} and gr.Kod = cnt.Kod and gr.DateTime >= {1} order by Tip_Znach, DateTime",
                          serial, MainVar.DateToDateFormat(dt1, MainVar.UsedDB[dbIdx].dbType));

                        if (showSqls) WWErrors.ToConsole(query);

                        IDataReader myRead1 = SQLQuery.Select(query, DBCon, dbType, true);

                        // Whole days from the start date to today. For example, a start two days
                        // ago gives 2, so 3 day rows.
                        TimeSpan tsTM = DateTime.Today.Subtract(dt1.Date);

                        // Рассчитываем количество интервалов в запросе: 4 energy x 49 points * (DaysTo - DaysFrom + 1)
                        int DataCount = 4 * (tsTM.Days + 1) * (48 + 1);

                        // Column 48 holds each day's totals; the loops below also set up columns 0
                        // to 47, which this reader does not fill.
                        SCollector[,] AccmData = new SCollector[tsTM.Days + 1, 48 + 1];

                        for (int i = 0; i < tsTM.Days + 1; i++)
                        {
                            for (int j = 0; j <= 48; j++)
                            {
                                AccmData[i, j].Dt = DateTime.MinValue;
                                AccmData[i, j].Ap = -1;
                                AccmData[i, j].Am = -1;
                                AccmData[i, j].Rp = -1;
                                AccmData[i, j].Rm = -1;
                            }
                        }

                        // For example, with 3 day rows DataCount is 4 × 3 × 49 = 588, which leaves
                        // room for up to four records per day.
                        queryResult = new string[DataCount];

                        int iDT = 0;
                        int ncnt = 0;

                        while (myRead1.Read())
                        {
                            DateTime curDT;
                            int Tip_Znach;

                            try
                            {
                                curDT = DateTime.Parse(myRead1["datetime"].ToString());
                                TimeSpan tsLow = curDT.Subtract(dt1.Date);
                                int curDayIx = tsLow.Days;

                                Tip_Znach = int.Parse(myRead1["tip_znach"].ToString());

                                // Only rows stamped exactly at midnight are kept, and only when
                                // needAu is set. A meter that passed the filter on needGp alone
                                // collects nothing here.
                                if (curDT.TimeOfDay.Duration().TotalMinutes == 0 && needAu)
                                {
                                    // The first midnight row of a day fixes that cell's time;
                                    // later rows for the same day only add values.
                                    if (AccmData[curDayIx, 48].Dt == DateTime.MinValue) AccmData[curDayIx, 48].Dt = curDT;
                                    SCollectorProcessing(ref AccmData[curDayIx, 48], Tip_Znach, myRead1["Znach"].ToString());
                                    ncnt++;
                                }
                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + ex.Message);
                                // A row that fails to parse stops reading this meter. Cells
                                // already filled are still written below.
                                break;
                            }
                        }

                        myRead1.Close();

                        // Обрабатываем cумматоры АУ

                        if (ncnt > 0)
                        {
                            int iq = 100;

                            for (int it = 0; it < tsTM.Days + 1; it++)
                            {
                                // A day is written only if its Ap total exists. Am is written only
                                // after Ap, Rp only after Am and Rm only after Rp, so a missing
                                // value drops every later one for that day.
                                if (AccmData[it, 48].Dt != DateTime.MinValue && AccmData[it, 48].Ap >= 0)
                                {
                                    queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, 48].Dt.ToString(MainVar.cDTime) + "', " +
                                        AccmData[it, 48].Ap.ToString() + ", 1, 1, 1, 8, 0, 255, " + iq.ToString() + " , 0");
                                    if (AccmData[it, 48].Am >= 0)
                                    {
                                        queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, 48].Dt.ToString(MainVar.cDTime) + "', " +
                                        AccmData[it, 48].Am.ToString() + ", 1, 1, 2, 8, 0, 255, " + iq.ToString() + " , 0");
                                        if (AccmData[it, 48].Rp >= 0)
                                        {
                                            queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, 48].Dt.ToString(MainVar.cDTime) + "', " +
                                            AccmData[it, 48].Rp.ToString() + ", 1, 1, 3, 8, 0, 255, " + iq.ToString() + " , 0");
                                            if (AccmData[it, 48].Rm >= 0)
                                            {
                                                queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, 48].Dt.ToString(MainVar.cDTime) + "', " +
                                                AccmData[it, 48].Rm.ToString() + ", 1, 1, 4, 8, 0, 255, " + iq.ToString() + " , 0");
                                            }
                                        }
                                    }
                                }
                            }

                            WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, ncnt);
                        }
                        else
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                        }

                        // Errors from ExecSqls are ignored, so the loop goes on to the next meter.
                        try
                        {
                            ExecSqls();
                        }
                        catch (Exception) { }

                        // GetAuOK is set only when at least one record was built for this meter.
                        if (iDT > 0) GetAuOK = true;

                    }
                }
            }

            drFider.Close();
        }

        /// <summary>
        /// Stores one row's value into a cell by its Tip_Znach. Types 0 and 1 replace Ap and Am,
        /// types 2 and 3 add into Rp, and types 4 and 5 add into Rm. Any other type is ignored.
        /// </summary>
        public void SCollectorProcessing(ref SCollector outCollectorElement, int inTipZnach, string inStrVal)
        {
            double val1;

            switch (inTipZnach)
            {
                case 0:
                    // A value that does not parse sets the field back to -1, the "not received"
                    // marker.
                    if (!double.TryParse(inStrVal, out outCollectorElement.Ap)) outCollectorElement.Ap = -1;
                    break;
                case 1:
                    if (!double.TryParse(inStrVal, out outCollectorElement.Am)) outCollectorElement.Am = -1;
                    break;
                case 2:
                case 3:
                    // The first value replaces the -1 marker and later ones add to it. For
                    // example, 1.5 from type 2 and then 2.0 from type 3 give Rp = 3.5.
                    if (!double.TryParse(inStrVal, out val1)) val1 = -1;
                    if (outCollectorElement.Rp < 0)
                        outCollectorElement.Rp = val1;
                    else
                        outCollectorElement.Rp += val1;
                    break;
                case 4:
                case 5:
                    if (!double.TryParse(inStrVal, out val1)) val1 = -1;
                    if (outCollectorElement.Rm < 0)
                        outCollectorElement.Rm = val1;
                    else
                        outCollectorElement.Rm += val1;
                    break;
            }

        }

        // Чтение данных профиля
        private void GetProfileData()
        {
            // Builds half-hour profile records for each linked meter and returns if the handshake
            // leaves the connection closed.
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            // Установление времени, с которого запрашивать архивные значения
            string query = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m " +
                " left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2" +
                    " and p.idport= " + PortID.ToString() +
                " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider.ToString();

            if (SubDevices != null && SubDevices.Count > 0)
            {
                query = query + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDbConnection masterCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            IDataReader drFider = SQLQuery.Select(query, masterCon, true);

            while (drFider.Read())
            {
                // Meters whose parameter row for this port turns reading off are skipped; with no
                // row, coalesce makes them read.
                if (drFider["needRead"].ToString() != "1") continue;

                string serial = drFider["serial"].ToString();

                if (serial != "" && serial.All(char.IsDigit))
                {
                    int idSlave = int.Parse(drFider["idSlave"].ToString());

                    // Reading starts one half hour after the last stored profile point for this
                    // meter.
                    DateTime lastPnt = GetLastPointProfil(int.Parse(drFider["idSchet"].ToString()), PortID);
                    lastPnt = lastPnt.AddMinutes(30);
                    WWErrors.ToConsole(Capt + string.Format(ARM.Properties.CommonResource.logReadProfileDbFrom, serial, lastPnt.ToString(MainVar.cDTime)));

                    // This query uses a date-time literal, not the date-only form the archive
                    // query uses, so rows before lastPnt on the same day are not requested.
                    query = string.Format("select gr.* from Grafic_P gr, Tabl_C cnt where cnt.Name = {0} and gr.Kod = cnt.Kod and gr.DateTime >= {1} order by Tip_Znach, DateTime",
                        serial, MainVar.DateToDateTimeFormat(lastPnt, MainVar.UsedDB[dbIdx].dbType));

                    if (useDump) WWErrors.ToConsole(Capt + ": " + query);

                    IDataReader myRead1 = SQLQuery.Select(query, DBCon, dbType, true);

                    // The array covers whole days from lastPnt's date to today.
                    TimeSpan tsTM = DateTime.Today.Subtract(lastPnt.Date);

                    // Рассчитываем количество интервалов в запросе: 4 energy x 48 points * (DaysTo - DaysFrom + 1)
                    int DataCount = 4 * (tsTM.Days + 1) * (48);

                    // Each day has 48 half-hour slots; DataCount allows four records per slot.
                    SCollector[,] AccmData = new SCollector[tsTM.Days + 1, 48];

                    for (int i = 0; i < tsTM.Days + 1; i++)
                    {
                        for (int j = 0; j < 48; j++)
                        {
                            AccmData[i, j].Dt = DateTime.MinValue;
                            AccmData[i, j].Ap = -1;
                            AccmData[i, j].Am = -1;
                            AccmData[i, j].Rp = -1;
                            AccmData[i, j].Rm = -1;
                        }
                    }

                    queryResult = new string[DataCount];

                    int iDT = 0;
                    int ncnt = 0;

                    while (myRead1.Read())
                    {
                        DateTime curDT;
                        int iTm, Tip_Znach;


                        try
                        {
                            curDT = DateTime.Parse(myRead1["datetime"].ToString());
                            // Each row's time is moved 30 minutes earlier before placing it, so a
                            // row stamped 00:30 fills slot 0 and one stamped 00:00 fills slot 47
                            // of the day before.
                            curDT = curDT.AddMinutes(-30);
                            // Shifted times that fall before the first day of the array are
                            // skipped.
                            if (curDT < lastPnt.Date) continue;

                            TimeSpan tsLow = curDT.Subtract(lastPnt.Date);
                            int curDayIx = tsLow.Days;

                            Tip_Znach = int.Parse(myRead1["tip_znach"].ToString());

                            // Slot index is minutes since midnight divided by 30. For example,
                            // 13:00 shifted to 12:30 gives 750 / 30 = 25.
                            iTm = (int)curDT.TimeOfDay.Duration().TotalMinutes / 30;
                            if (AccmData[curDayIx, iTm].Dt == DateTime.MinValue) AccmData[curDayIx, iTm].Dt = curDT;
                            SCollectorProcessing(ref AccmData[curDayIx, iTm], Tip_Znach, myRead1["Znach"].ToString());


                        }
                        catch (Exception ex)
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError, ex);
                            break;
                        }

                        if (iDT >= DataCount) break;
                        // ncnt counts rows read; when it is zero, nothing is written for this
                        // meter.
                        ncnt++;
                    }

                    myRead1.Close();

                    // Обрабатываем cумматоры профиля

                    if (ncnt > 0)
                    {
                        int iq;
                        for (int it = 0; it < tsTM.Days + 1; it++)
                            for (int ipp = 0; ipp < 48; ipp++)
                            {
                                // Slots that received no row are skipped, while every filled slot
                                // writes all four values.
                                if (AccmData[it, ipp].Dt != DateTime.MinValue)
                                {
                                    // A value still at -1 is written as 0 with iq 202 instead of
                                    // 100.
                                    if (AccmData[it, ipp].Ap < 0)
                                    {
                                        AccmData[it, ipp].Ap = 0;
                                        iq = 202;
                                    }
                                    else iq = 100;
                                    // The last argument is the 1-based slot number, so slot index
                                    // 25 is written as 26.
                                    queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, ipp].Dt.ToString(MainVar.cDTime) + "', " +
                                    AccmData[it, ipp].Ap.ToString() + ", 1, 1, 1, 29, 0, 255, " + iq.ToString() + " , " + (ipp + 1).ToString());
                                    if (AccmData[it, ipp].Am < 0)
                                    {
                                        AccmData[it, ipp].Am = 0;
                                        iq = 202;
                                    }
                                    else iq = 100;
                                    queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, ipp].Dt.ToString(MainVar.cDTime) + "', " +
                                    AccmData[it, ipp].Am.ToString() + ", 1, 1, 2, 29, 0, 255, " + iq.ToString() + " , " + (ipp + 1).ToString());
                                    if (AccmData[it, ipp].Rp < 0)
                                    {
                                        AccmData[it, ipp].Rp = 0;
                                        iq = 202;
                                    }
                                    else iq = 100;
                                    queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, ipp].Dt.ToString(MainVar.cDTime) + "', " +
                                    AccmData[it, ipp].Rp.ToString() + ", 1, 1, 3, 29, 0, 255, " + iq.ToString() + " , " + (ipp + 1).ToString());
                                    if (AccmData[it, ipp].Rm < 0)
                                    {
                                        AccmData[it, ipp].Rm = 0;
                                        iq = 202;
                                    }
                                    else iq = 100;
                                    queryResult[iDT++] = MainVar.MakeExecSQL("AddToData", idSlave + ", '" + AccmData[it, ipp].Dt.ToString(MainVar.cDTime) + "', " +
                                    AccmData[it, ipp].Rm.ToString() + ", 1, 1, 4, 29, 0, 255, " + iq.ToString() + " , " + (ipp + 1).ToString());
                                }
                            }
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, ncnt);
                    }
                    else
                    {
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                    }

                    try
                    {
                        ExecSqls();

                    }
                    catch { }

                    // GetGrOK is set only when at least one record was built for this meter.
                    if (iDT > 0)
                        if (GetGrOK == false) GetGrOK = true;
                }
            }


            drFider.Close();
        }

        private void GetLogEventData()
        {

        }

        /// <summary>
        /// Загрузка данных профиля
        /// </summary>
        public override void LoadProfileData()
        {
            // Profile loading opens the database itself through GetProfileData if the handshake
            // has not yet done so.
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataDb, this);
            GetProfileData();
        }

        /// <summary>
        /// Загрузка данных архива.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveDataDb, this);
            // Archive loading likewise opens the database inside GetArhiveData when needed.
            GetArhiveData();
        }

        /// <summary>
        /// Загрузка текущих данных
        /// </summary>
        public override void LoadEnergyParam()
        {
            // Any error here is swallowed, so loading current values never throws.
            try
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParamDb, this);
                GetMeashurement();
            }
            catch { }
        }


        /// <summary>
        /// Загрузка информации о последних действиях
        /// </summary>
        public override void LoadLogEventData()
        {
            // The event-log reader has no body, so nothing is loaded.
            GetLogEventData();
        }

        #endregion DBLocal

    }
}
