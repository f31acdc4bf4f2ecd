/*
 * Imports archived volume readings for meters from an external source and stores them through
 * AddToData statements. HandShake reads the device's DB parameters and picks one of three sources:
 * a database configured as MYSQL or PG, opened into the shared DBCon, or a folder of spreadsheet
 * files (FILE). LoadArchiveData dispatches on that choice. Each loader lists the active meters
 * linked to IdFider from the main database, resumes from each meter's last stored time, and reads
 * values keyed by the meter's tankId. The collected statements are handed to the base class
 * through queryResult and ExecSqls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Globalization;

using System.Data.OleDb;

namespace ARM
{   
    public class DB_Palne : MeterDevice
    {       
        /// <summary>
        /// Internal source kind, set in HandShake from the DBTYPE string: MYSQL maps to UrovMySQL,
        /// PG to RashPG and FILE to UrovExcel.
        /// </summary>
        enum eDbType
        {
            UrovMySQL = 1,
            RashPG = 2,
            UrovExcel = 3
        }        
        /// <summary>
        /// Defaults to UrovMySQL, so a LoadArchiveData call before any HandShake takes the MySQL
        /// branch, which runs HandShake itself.
        /// </summary>
        private eDbType DbType = eDbType.UrovMySQL;

        /// <summary>
        /// Index into MainVar.UsedDB for the configured DBTYPE; stays -1 until HandShake resolves
        /// it.
        /// </summary>
        private int dbIdx = -1;
        /// <summary>
        /// Source connection shared by HandShake and the loaders; in FILE mode it is replaced by a
        /// new connection for each spreadsheet.
        /// </summary>
        IDbConnection DBCon;
        /// <summary>
        /// Raw DBTYPE string, passed unchanged to DM.getNewDbConnectionByType and SQLQuery.Select
        /// so they pick the matching provider.
        /// </summary>
        private string dbType;
        /// <summary>
        /// Folder and search pattern for spreadsheets, read from SRVNAME and DBNAME, and only set
        /// when DBTYPE is FILE.
        /// </summary>
        private string filePath;
        private string fileMask;        
        /// <summary>
        /// OLE DB provider name found by enumeration; cached after the first successful lookup so
        /// later files skip the search.
        /// </summary>
        string ExcelProvName;

        /// <summary>
        /// Turns off the base class's port-connection and time-request flags and registers the
        /// device type as DBFUEL.
        /// </summary>
        public DB_Palne(IDataReader myRead, ARM.Connect con) : base(myRead, con) {            
            capt = "DB fuel";
            deviceType = (int)eDevType.DBFUEL;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        /// <summary>
        /// Turns "host:port" into "host; Port=port" for connection string templates that take the
        /// address as one argument, e.g. "db1:3306" gives "db1; Port=3306"; an address without a
        /// colon is returned as is.
        /// </summary>
        private string checkPort(string serverAddress) {
            int p = serverAddress.IndexOf(':');
            if (p < 0) { return serverAddress; }
            return serverAddress.Substring(0, p) + "; Port="+  serverAddress.Substring(p+1);
        }

        private static object AsNumber(object value) {
            if (value == null || value == DBNull.Value) { return value; }
            double d;
            string s = Convert.ToString(MainVar.ToDot(value));
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? value : null;
        }

        /// <summary>
        /// Host part of "host:port" for the PG template, e.g. "pg1:5433" gives "pg1".
        /// </summary>
        private string getPgServ(string serverAddress) {
            int p = serverAddress.IndexOf(':');
            if (p < 0) { return serverAddress; }
            return serverAddress.Substring(0, p);
        }

        /// <summary>
        /// Port part of "host:port", e.g. "pg1:5433" gives "5433"; with no colon it falls back to
        /// 5432, the usual PostgreSQL port.
        /// </summary>
        private string getPgPort(string serverAddress) {
            int p = serverAddress.IndexOf(':');
            if (p < 0) { return "5432"; }
            return serverAddress.Substring(p+1).Trim();
        }

        /// <summary>
        /// Does nothing once handshake is set, so the loaders can call it on every run without
        /// reconnecting.
        /// </summary>
        public override void HandShake(int repeat) {
            try {
                if (handshake) { return; }

                // Cleared first so that the catch block only closes a connection opened in this
                // call.
                DBCon = null;

                dbType = this.GetDBParam(this.idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);
                // An unknown DBTYPE fails here or in the switch below. Both throws go through the
                // catch, which wraps them with the device caption.
                if (dbIdx < 0) {
                    throw new Exception(string.Format(ARM.Properties.CommonResource.cDbTypeNotSupported, dbType));
                }
                switch (dbType) {
                    case "MYSQL":
                        this.DbType = eDbType.UrovMySQL; break;
                    case "PG":
                        this.DbType = eDbType.RashPG; break;
                    case "FILE":
                        this.DbType = eDbType.UrovExcel; break;
                    default:
                        throw new Exception(String.Format(ARM.Properties.CommonResource.cDbTypeNotSupported, dbType));
                }

                // FILE mode opens nothing here: it only checks that a non-empty folder exists and
                // marks the handshake done; LoadArchiveData_UrovExcel opens each file later.
                if (this.DbType == eDbType.UrovExcel) {
                    this.filePath = GetDBParam(this.idDevice, "SRVNAME");
                    this.fileMask = GetDBParam(this.idDevice, "DBNAME");
                    if (!String.IsNullOrEmpty(this.filePath) && !Directory.Exists(this.filePath)) {
                        throw new Exception(ARM.Properties.CommonResource.logNotFound+" "+this.filePath);
                    }
                    handshake = true;
                } else {
                    string username = GetDBParam(idDevice, "USRNAME");
                    string password = GetDBParam(idDevice, "USRPWD");
                    string servname = GetDBParam(idDevice, "SRVNAME");
                    string dbname = GetDBParam(idDevice, "DBNAME");

                    string constr;
                    // For index 2 the template gets host and port as separate arguments ({3} and
                    // {5}); other templates receive the combined form from checkPort as {3}.
                    if (dbIdx == 2) {
                        constr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, username, password, getPgServ(servname), dbname, getPgPort(servname));
                    } else {
                        constr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, username, password, checkPort(servname), dbname);
                    }                    
                    
                    DBCon = DM.getNewDbConnectionByType(dbType, constr);                    
                    DBCon.Open();

                    // handshake is set only if the connection reports Open; otherwise the flag
                    // stays false and the loaders return without reading.
                    if (DBCon.State == System.Data.ConnectionState.Open)
                        handshake = true;
                }
            } catch (Exception e) {
                // Any failure closes a connection that was already created and rethrows through
                // WWErrors.CatchException with the device caption prefixed to the message.
                if (DBCon != null) { DBCon.Close(); }

                string blockError = this.Capt + ARM.Properties.CommonResource.cDbConnectionError + e.Message;
                throw WWErrors.CatchException(e, true, true, blockError);
            }
        }

        /// <summary>
        /// Returns the local clock, since there is no device clock to read; SetTime below does
        /// nothing for the same reason.
        /// </summary>
        public override DateTime GetTime() {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime) {
        }

        /// <summary>
        /// Routes to the loader for the source chosen in HandShake.
        /// </summary>
        public override void LoadArchiveData() {
            switch (DbType) {
                case eDbType.UrovMySQL:
                    LoadArchiveData_UrovMySQL(); break;
                case eDbType.RashPG:
                    LoadArchiveData_RashPG(); break;
                case eDbType.UrovExcel:
                    LoadArchiveData_UrovExcel(); break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Reads at most one volume value per day for each UROV meter, from the day of its last
        /// stored value up to today.
        /// </summary>
        private void LoadArchiveData_UrovMySQL() {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveDataDb, this);
            HandShake(this.Repeat);
            if (!handshake) { return; }            
           
            // Lists the meters linked to IdFider that have no end date. coalesce defaults needAu
            // and needTp to 1, so a meter with no ext-param row for this port counts as active.
            // tankId comes from the meter's FIDER node parameter.
            string sql = string.Format(
                @"select l.*,m.idSchet,m.serial,m.idtypeschet,t.paramval as tankId,coalesce(p1.active, 1) as needAu,coalesce(p2.active, 1) as needTp from t_FiderLink l, t_schet m
left join t_schetextparam p1 on m.idschet = p1.idschet and p1.idtable = 1 and p1.idport={1}
left join t_schetextparam p2 on m.idschet = p2.idschet and p2.idtable = 5 and p2.idport={1}
left join t_conftree c on c.typedenom = 'FIDER' and c.objref = m.idfiders
left join t_nodeparam t on t.idnode = c.idnode and t.paramdenom = 'tankId'                         
where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster={0}",
                IdFider, PortID);

            // When sub-devices are set, only their meters are read.
            if (SubDevices != null && SubDevices.Count > 0) {
                sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            // The meter list comes from the main application database on its own connection, while
            // the values are read through DBCon.
            IDbConnection SQLConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader SchetRead = SQLQuery.Select(sql, SQLConn, true);
            List<string> insertqueries = new List<string>();
            while (SchetRead.Read()) {
                // Skipped only when both flags are off; either one being "1" is enough to read the
                // meter.
                if (SchetRead["needAu"].ToString() != "1" && SchetRead["needTp"].ToString() != "1") { continue; }

                int typeSchet = int.Parse(SchetRead["idtypeschet"].ToString());
                switch (typeSchet) {
                    case (int)MainVar.TypeSchet.UROV:
                        // Only UROV meters with a tankId are handled here; any other type is
                        // logged and skipped.
                        if (SchetRead["tankId"].ToString() == String.Empty) {   WWErrors.ToConsole("Error: tankId not defined"); continue; } break;
                    default:
                        WWErrors.ToConsole("Error: incorrect meter type=" + typeSchet); continue;
                }

                string MeterNumber = SchetRead["serial"].ToString();
                if (MeterNumber == "") { continue; }

                int idSchetSlave = int.Parse(SchetRead["idSlave"].ToString());

                //Последняя дата съёма
                DateTime reqTime = GetLastDataBilling(int.Parse(SchetRead["idSchet"].ToString()), PortID);
                
                // The list is reused across meters, so it is cleared to keep each meter's
                // statements separate.
                insertqueries.Clear();
                // Steps one calendar day at a time. After the first pass reqTime is midnight of
                // the next day, so a start of 10:00 leads to midnight of the following day, then
                // the day after, until now.
                while (reqTime < DateTime.Now) {
                    WWErrors.ToConsole(Capt + String.Format(ARM.Properties.CommonResource.logReadAutoreadFrom, MeterNumber, reqTime.ToString(MainVar.cDT)));

                    // The month number without its leading zero picks the table, e.g. March gives
                    // "03" and then month_3, while October stays month_10. The query returns only
                    // the earliest row on or after the day's date, in n_rez then date_ur order.
                    sql = string.Format(
                        @"select V_LITR20,DATE_UR from month_{2}.prom_m where n_rez in (select N_rez from urov.copy_petrol where obozn='{0}') and date_ur>='{1}' and SR_TEMP!=9999 order by n_rez,date_ur limit 1",
                        SchetRead["tankId"], reqTime.ToString("yyyy-MM-dd"), reqTime.ToString("MM").TrimStart(new char[] { '0' }));
                    if (showSqls) { WWErrors.ToConsole(sql); }
                    IDataReader DataRead = SQLQuery.Select(sql, this.DBCon, this.dbType, true);
                    while (DataRead.Read()) {
                        DateTime paramTime;
                        object paramVal;
                        try {
                            // A parse failure stops reading this day's rows, but the outer loop
                            // still moves on to the next day.
                            paramTime = DateTime.Parse(DataRead["DATE_UR"].ToString());
                            paramVal = AsNumber(DataRead["V_LITR20"]);
                        }
                        catch (Exception ex) {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + ex.Message);
                            break; 
                        }
                        // The SQL filter uses only the date, so a row earlier than reqTime's time
                        // of day on the first day is rejected here. Rows more than three hours
                        // ahead of the local clock are also dropped.
                        if (paramTime >= reqTime && paramTime < DateTime.Now.AddHours(3) && paramVal != null && paramVal.ToString() != String.Empty) {
                            insertqueries.Add(MainVar.MakeExecSQL("AddToData",
                                 idSchetSlave.ToString() + ", '" + paramTime.ToString(MainVar.cDT) + "'," + MainVar.ToDot(paramVal) + ",1,1," + Cnst.PARAM_TotalVolume.ToString() + ",8,0,255,1,0"));
                        }                   
                    }
                    DataRead.Close();

                    reqTime = reqTime.Date.AddDays(1);
                }                

                if (insertqueries.Count > 0) {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, insertqueries.Count);
                } else {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                }

                // An exception from ExecSqls is caught, and GetAuOK is still set below whenever
                // statements were collected.
                if (insertqueries.Count > 0) {
                    try {
                        this.queryResult = insertqueries.ToArray();
                        ExecSqls();
                    }
                    catch (Exception) { 
                    }
                }
                if (insertqueries.Count > 0) { this.GetAuOK = true; }
            }
            SchetRead.Close();
        }

        /// <summary>
        /// Same flow as the MySQL loader, but for PSA meters, storing one daily sum per meter under
        /// PARAM_TotalVolumePSA.
        /// </summary>
        private void LoadArchiveData_RashPG() {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveDataDb, this);
            HandShake(this.Repeat);
            if (!handshake) { return; }
            
            string sql = String.Format(
                @"select l.*,m.idSchet,m.serial,m.idtypeschet,t.paramval as tankId,coalesce(p1.active, 1) as needAu,coalesce(p2.active, 1) as needTp from t_FiderLink l, t_schet m
left join t_schetextparam p1 on m.idschet = p1.idschet and p1.idtable = 1 and p1.idport={1}
left join t_schetextparam p2 on m.idschet = p2.idschet and p2.idtable = 5 and p2.idport={1}
left join t_conftree c on c.typedenom = 'FIDER' and c.objref = m.idfiders
left join t_nodeparam t on t.idnode = c.idnode and t.paramdenom = 'tankId'                         
where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster={0}",
                IdFider, PortID);

            if (SubDevices != null && SubDevices.Count > 0) {
                sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDbConnection SQLConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader SchetRead = SQLQuery.Select(sql, SQLConn, true);
            List<string> insertqueries = new List<string>();
            while (SchetRead.Read()) {
                if (SchetRead["needAu"].ToString() != "1" && SchetRead["needTp"].ToString() != "1") { continue; }

                int typeSchet = int.Parse(SchetRead["idtypeschet"].ToString());
                switch (typeSchet) {
                    case (int)MainVar.TypeSchet.PSA:                        
                        // A tankId of "0" counts as missing here as well as an empty one.
                        if (SchetRead["tankId"].ToString() == String.Empty || SchetRead["tankId"].ToString() == "0") { WWErrors.ToConsole("Error: tankId not defined"); continue; } break;
                    default:
                        WWErrors.ToConsole("Error: incorrect meter type=" + typeSchet); continue;
                }

                string MeterNumber = SchetRead["serial"].ToString();
                if (MeterNumber == "") { continue; }

                int idSchetSlave = int.Parse(SchetRead["idSlave"].ToString());

                DateTime reqTime = GetLastDataBilling(int.Parse(SchetRead["idSchet"].ToString()), PortID);
                
                insertqueries.Clear();
                while (reqTime < DateTime.Now) {
                    WWErrors.ToConsole(Capt + String.Format(ARM.Properties.CommonResource.logReadAutoreadFrom, MeterNumber, reqTime.ToString(MainVar.cDT)));

                    // Sums volume15 for the tank's post table over one day, from midnight to the
                    // next midnight. A day with no rows gives a single NULL sum, which AsNumber
                    // passes through as DBNull and the check below then skips.
                    sql = string.Format(@"select sum(volume15) from post{0} where transtime>='{1}' and transtime<'{2}'", SchetRead["tankId"], reqTime.ToString("yyyy-MM-dd"), reqTime.Date.AddDays(1).ToString("yyyy-MM-dd"));
                    if (showSqls) { WWErrors.ToConsole(sql); }
                    IDataReader DataRead = SQLQuery.Select(sql, this.DBCon, this.dbType, true);
                    while (DataRead.Read()) {
                        DateTime paramTime;
                        object paramVal;
                        try {
                            // The value is stamped at midnight of the requested day. If the stored
                            // resume time is, say, 10:00, that first day fails paramTime >=
                            // reqTime and is not written; later days start at midnight and pass.
                            paramTime = reqTime.Date;
                            paramVal = AsNumber(DataRead[0]);
                        }
                        catch (Exception ex) {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + ex.Message);
                            break;
                        }
                        if (paramTime >= reqTime && paramTime < DateTime.Now.AddHours(3) && paramVal != null && paramVal.ToString() != String.Empty) {
                            insertqueries.Add(MainVar.MakeExecSQL("AddToData",
                                 idSchetSlave.ToString() + ", '" + paramTime.ToString(MainVar.cDT) + "'," + MainVar.ToDot(paramVal) + ",1,1," + Cnst.PARAM_TotalVolumePSA.ToString() + ",8,0,255,1,0"));
                        }                        
                    }
                    DataRead.Close();

                    reqTime = reqTime.Date.AddDays(1);
                }                

                if (insertqueries.Count > 0) {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, insertqueries.Count);
                } else {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                }

                if (insertqueries.Count > 0) {
                    try {
                        this.queryResult = insertqueries.ToArray();
                        ExecSqls();
                    }
                    catch { }
                }
                if (insertqueries.Count > 0) { this.GetAuOK = true; }
            }
            SchetRead.Close();
        }

        /// <summary>
        /// Depends on HandShake having run in FILE mode to set filePath and fileMask; HandShake is
        /// not called here. Each matching file is opened, matched against every meter, and moved to
        /// a Done subfolder once it has been read.
        /// </summary>
        private void LoadArchiveData_UrovExcel() {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveDataDb, this);

            string[] files = System.IO.Directory.GetFiles(this.filePath, this.fileMask);
            foreach (string f in files) {

                // Reset per file, so a file that fails to open skips the reading and the move, and
                // stays in place for the next run.
                this.handshake = false;
                string constr = null;
                try {

                    // Searches the installed OLE DB providers once, matching the first column of
                    // each row by a case-insensitive prefix, and keeps the first match.
                    if (String.IsNullOrEmpty(this.ExcelProvName)) {

                        string provName = "MICROSOFT.ACE.OLEDB";
                        OleDbEnumerator dEnumerator = new OleDbEnumerator();
                        DataTable dTable = dEnumerator.GetElements();
                        bool found = false;
                        foreach (DataRow row in dTable.Rows) {
                            if (row[0].ToString().ToUpper().StartsWith(provName)) {
                                provName = row[0].ToString();
                                this.ExcelProvName = provName;
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            // Caught just below, so a missing provider only logs and leaves the
                            // file unread; the logged string is still null at that point.
                            throw new Exception("Не найден OLEDB провайдер: " + provName);                            
                        }
                    }

                    // HDR=YES makes the first sheet row the column names, which the date lookup
                    // below relies on; IMEX=1 makes the provider read mixed-type columns as text.
                    constr = string.Format("Provider={1}; Data Source={0}; Extended Properties='Excel 12.0;HDR=YES;IMEX=1;'", f, this.ExcelProvName);
                    this.DBCon = DM.getNewDbConnectionByType(this.dbType, constr);
                    this.DBCon.Open();

                    if (this.DBCon.State == System.Data.ConnectionState.Open)
                        this.handshake = true;
                } catch (Exception) {
                    WWErrors.ToConsole("Exception: " + constr);
                }
                                
                if (this.handshake) {

                    // The meter list is queried again for every file, because each file may hold
                    // rows for any tank.
                    string sql = String.Format(
                        @"select l.*,m.idSchet,m.serial,m.idtypeschet,t.paramval as tankId,coalesce(p1.active, 1) as needAu,coalesce(p2.active, 1) as needTp from t_FiderLink l, t_schet m
left join t_schetextparam p1 on m.idschet = p1.idschet and p1.idtable = 1 and p1.idport={1}
left join t_schetextparam p2 on m.idschet = p2.idschet and p2.idtable = 5 and p2.idport={1}
left join t_conftree c on c.typedenom = 'FIDER' and c.objref = m.idfiders
left join t_nodeparam t on t.idnode = c.idnode and t.paramdenom = 'tankId'                         
where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster={0}",
                        IdFider, PortID);

                    if (SubDevices != null && SubDevices.Count > 0) {
                        sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                    }

                    IDbConnection SQLConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    IDataReader SchetRead = SQLQuery.Select(sql, SQLConn, true);
                    List<string> insertqueries = new List<string>();
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cFileName + " : " + f);
                    while (SchetRead.Read()) {
                        if (SchetRead["needAu"].ToString() != "1" && SchetRead["needTp"].ToString() != "1") { continue; }

                        int typeSchet = int.Parse(SchetRead["idtypeschet"].ToString());
                        switch (typeSchet) {
                            case (int)MainVar.TypeSchet.UROV:
                                if (SchetRead["tankId"].ToString() == String.Empty) { WWErrors.ToConsole("Error: tankId not defined"); continue; } break;
                            default:
                                WWErrors.ToConsole("Error: incorrect meter type=" + typeSchet); continue;
                        }

                        string MeterNumber = SchetRead["serial"].ToString();
                        if (MeterNumber == "") { continue; }

                        int idSchetSlave = int.Parse(SchetRead["idSlave"].ToString());

                        //Последняя дата съёма
                        DateTime reqTime = GetLastDataBilling(int.Parse(SchetRead["idSchet"].ToString()), PortID);                        

                        // Reads the whole first sheet by its fixed name Sheet0; each row is then
                        // checked against the meter's tankId.
                        sql = string.Format(@"SELECT * FROM [Sheet0$]");
                        
                            if (showSqls) { WWErrors.ToConsole(sql); }
                            IDataReader DataRead = SQLQuery.Select(sql, this.DBCon, this.dbType, true);

                        DateTime paramTime = reqTime.Date;
                        object paramVal;
                        bool first = true;
                        // A sheet with 13 columns keeps the tank id in column 1 and the value in
                        // column 8; any other width shifts both one to the left, to 0 and 7.
                        int dataColumnIndex = 1;
                        int valueColumnIndex = 8;
                        if (DataRead.FieldCount != 13) {
                            dataColumnIndex = 0;
                            valueColumnIndex = 7;
                        }


                        while (DataRead.Read()) {
                            try {
                                // Only rows whose id column equals the meter's tankId are used.
                                if (DataRead[dataColumnIndex].ToString() != SchetRead["tankId"].ToString()) { continue; }

                                if (first) {
                                    // The header of the id column holds the sheet's date, read as
                                    // day#month#year because the provider puts '#' in place of
                                    // dots in column names. A header that does not parse ends this
                                    // meter's rows through the catch.
                                    string colName = DataRead.GetName(dataColumnIndex);
                                    if (!DateTime.TryParseExact(colName, "dd#MM#yyyy", null, DateTimeStyles.None, out paramTime)) {
                                        throw new Exception("Incorrect data");
                                    }
                                    first = false;
                                    // reqTime is overwritten with the sheet date, so the last
                                    // stored time from GetLastDataBilling has no effect. Every
                                    // matching row then passes the time check and shares that
                                    // timestamp.
                                    reqTime = paramTime;
                                }
                           
                                paramVal = AsNumber(DataRead[valueColumnIndex]);
                            }
                            catch (Exception ex) {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + ex.Message);
                                break;
                            }
                            if (paramTime >= reqTime && paramTime < DateTime.Now.AddHours(3) && paramVal != null && paramVal.ToString() != String.Empty) {
                                insertqueries.Add(MainVar.MakeExecSQL("AddToData",
                                     idSchetSlave.ToString() + ", '" + paramTime.ToString(MainVar.cDT) + "'," + MainVar.ToDot(paramVal) + ",1,1," + Cnst.PARAM_TotalVolume.ToString() + ",8,0,255,1,0"));
                            }
                            
                        }
                            // Logging, execution and GetAuOK follow the same rules as the database
                            // loaders, once per meter per file.
                            DataRead.Close();

                            if (insertqueries.Count > 0) {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, insertqueries.Count);
                            } else {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                            }

                            if (insertqueries.Count > 0) {
                                try {
                                    this.queryResult = insertqueries.ToArray();
                                    ExecSqls();
                                }
                                catch (Exception) {
                                }
                            }
                            if (insertqueries.Count > 0) { this.GetAuOK = true; }

                            insertqueries.Clear();                        
                    }
                    SchetRead.Close();
                    // Closed after all meters are read, then the file is moved. A failed move, for
                    // example when Done already holds a file with that name, is caught, and the
                    // file stays where it was.
                    this.DBCon.Close();
                    try {
                        string outFolder = Path.Combine(Path.GetDirectoryName(f), "Done");
                        if (!Directory.Exists(outFolder)) { Directory.CreateDirectory(outFolder); }
                        string destFile = Path.Combine(outFolder, Path.GetFileName(f));
                        File.Move(f, destFile);
                    } catch { }
                }

            }                    
        }

        /// <summary>
        /// This source supplies only archive values; the profile, energy-parameter and event-log
        /// loads below do nothing.
        /// </summary>
        public override void LoadProfileData() {
        }

        public override void LoadEnergyParam() {
        }

        public override void LoadLogEventData() {
        }
    }
}
