/*
 * Reads heat-meter data from an external database rather than from a port, and stores it as data
 * rows in the local database. HandShake builds a connection string from the device's parameters
 * and opens DBCon once. LoadArchiveData and LoadProfileData each call HandShake first, then walk
 * the meters linked to this feeder and find each one by serial number in the external meter table.
 * For each meter they read the daily or hourly rows newer than the last stored point, turn each
 * filled column into an AddToData statement, and run that batch. The handshake flag and DBCon are
 * the state shared by these calls.
 */
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace ARM
{
	/// <summary> 
	/// DB Nova Systems Heat System. 
	/// </summary> 
	public class DB_NovaSys_Heat : MeterDevice
	{
		/// <summary>
		/// Opened by HandShake and reused by GetMeterId and both load methods; it is closed here
		/// only when HandShake fails.
		/// </summary>
		private IDbConnection DBCon;
		/// <summary>
		/// Raw DBTYPE parameter, passed to the factory and to every SQLQuery call so they use the
		/// matching provider.
		/// </summary>
		private string dbType;
		/// <summary>
		/// Index into MainVar.UsedDB, -1 until HandShake resolves dbType; index 2 uses a connection
		/// format that takes the port as a separate argument.
		/// </summary>
		private int dbIdx = -1;
		
		public DB_NovaSys_Heat(IDataReader myRead, Connect con) :
			base(myRead, con)
		{
			capt = "DB NovaSysHeat";
			deviceType = 3; // Device type from device_types table for Channel
			isNeedPortConnect = false; // нет логического соединения к порту
			useTimeRequest = false;
		}

		/// <summary>
		/// Splits on the first colon, so "srv:1433" becomes "srv; Port=1433"; an address without a
		/// colon is returned unchanged.
		/// </summary>
		private string checkPort(string serverAddress)
		{
			int pc = serverAddress.IndexOf(':');
			if (pc < 0) return serverAddress;
			return serverAddress.Substring(0,pc)+"; Port="+serverAddress.Substring(pc+1);
		}

		/// <summary>
		/// Host part for the separate-port format: "host:5433" gives "host", and an address without
		/// a colon is returned whole.
		/// </summary>
		private string getPgServ(string serverAddress)
		{
			int pc = serverAddress.IndexOf(':');
			if (pc < 0) return serverAddress;
			return serverAddress.Substring(0, pc);
		}

		/// <summary>
		/// Port part for the separate-port format: "host:5433" gives "5433", and without a colon
		/// the default "5432" is used.
		/// </summary>
		private string getPgPort(string serverAddress)
		{
			int pc = serverAddress.IndexOf(':');
			if (pc < 0) return "5432";
			return serverAddress.Substring(pc+1).Trim();
		}

		public override void HandShake(int repeat)  // repeat - количество повторных запросов, если не отвечает обязательное поле
		{
			try
			{
				// Once a connection has opened, later calls return at once, so both load methods
				// can call this before every read.
				if (handshake) return;
				// Открываем соединение с базой данных
				DBCon = null;
				dbType = GetDBParam(idDevice, "DBTYPE");
				dbIdx = MainVar.GetDBIndex(dbType);
				// An unknown database type stops here, before any connection is created.
				if (dbIdx <= -1) throw new Exception(String.Format(Properties.CommonResource.cDbTypeNotSupported, dbType));
				string dbUser = GetDBParam(idDevice, "USRNAME");
				string dbPass = GetDBParam(idDevice, "USRPWD");
				string dbServ = GetDBParam(idDevice, "SRVNAME");
				string dbName = GetDBParam(idDevice, "DBNAME");
				string conStr;
				// Index 2 gets a sixth format argument with the port; other types receive the port
				// embedded in the server text by checkPort.
				if (dbIdx == 2)
					conStr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, dbUser, dbPass, getPgServ(dbServ), dbName, getPgPort(dbServ));
				else
					conStr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, dbUser, dbPass, checkPort(dbServ), dbName);
				DBCon = DM.getNewDbConnectionByType(dbType, conStr);
				DBCon.Open();
				// handshake is set only when the connection reports Open; the callers check it and
				// skip reading otherwise.
				if (DBCon.State == System.Data.ConnectionState.Open) handshake = true;
			}
			catch (Exception e)
			{
				// Closes a connection that was created but failed to open, then rethrows the error
				// with the device caption prefixed.
				if (DBCon != null) DBCon.Close();
				string text = Capt + Properties.CommonResource.cDbConnectionError + e.Message;
				throw WWErrors.CatchException(e, true, true, text);
			} // end of catch
		}

		public override DateTime GetTime()
		{
			// No device clock exists behind a database, so local time is returned and SetTime does
			// nothing.
			return DateTime.Now;
		}

		public override void SetTime(DateTime newTime)
		{
		}

		/// <summary>
		/// The table argument picks which t_schetextparam row, for this port, can switch a meter
		/// off: 1 for archive and 2 for profile reads. The left join with coalesce means a meter
		/// with no such row is still read. Only meters with no end date and a positive serial,
		/// linked under this feeder, are returned.
		/// </summary>
		private IDataReader GetMetersToRead(int table)
		{
			string query = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead, m.idtypeschet from " + // выбираем счетчики в состоянии "чтение архива" ....
						   "t_FiderLink l, " +
						   "t_schet m left join t_schetextparam p on m.idschet=p.idschet and p.idtable="+table+" and p.idport= "+PortID+" "+ 
						   "where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider + " and coalesce(p.active,1) = 1 and coalesce(serial,0) > 0";
			// When sub-devices are set, reading is limited to their feeders.
			if (this.SubDevices != null && this.SubDevices.Count > 0)
				query += " and l.idslave in (select idfiders from t_schet where idschet in ("+this.SubDevicesString+"))";
			return ModuleDB.Select(query, true);
		}

		private object GetMeterId(string serial, int meterType)
		{
			// Single quotes in the serial are doubled before it is embedded in the query. The
			// scalar result is the meter's id, and the callers treat null as meter not found.
			return SQLQuery.SelectScalar(string.Format("select id,name,metermodelid from meter where serialnumber='{0}'", serial.Replace("'", "''")), DBCon, dbType);
		}

		private void addSql(List<string> querys, int idSlaveFider, DateTime dti, double val, int paramId)
		{
			// NaN means no value, so it adds no statement; dates use the daily format MainVar.cDT.
			if (!double.IsNaN(val))
				querys.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider + ",'" + dti.ToString(MainVar.cDT) + "'," + MainVar.ToDot(val) + ",1,1," + paramId + ",8,0,255,1,0"));
		}

		private void addSqlGr(List<string> querys, int idSlaveFider, DateTime dti, double val, int paramId)
		{
			if (!double.IsNaN(val))
			{
				// Gives an hour slot from 1 to 24: 00:00 gives 1, and both 13:00 and 13:59 give
				// (780 or 839)/60+1 = 14.
				int edi = (dti.Hour * 60 + dti.Minute) / 60 + 1; // часовой интервал
				querys.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider + ",'" + dti.ToString(MainVar.cDTime) + "'," + MainVar.ToDot(val) + ",1,1," + paramId + ",29,0,255," + 100 + "," + edi));
			}
		}

		public override void LoadArchiveData()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataDb, this);
			HandShake(Repeat);
			if (!handshake) return;
			IDataReader idr = GetMetersToRead(1);
			List<string> query = new List<string>();
			while (idr.Read())
			{
				// Meters switched off through t_schetextparam are skipped, as are meters with an
				// empty serial below.
				if (idr["needRead"].ToString() != "1")
					continue;
				string serial = idr["serial"].ToString();
				if (serial == "")
					continue;
				int metertype = int.Parse(idr["idtypeschet"].ToString());
				object idx = null;
				try
				{
					// Any lookup error is swallowed and handled like a meter that does not exist.
					idx = GetMeterId(serial, metertype);
				}
				catch { }
				if (idx == null)
				{
					WWErrors.ToConsole("Meter {0} not found", serial);
					continue;
				}
				int idSlaveFider = int.Parse(idr["idSlave"].ToString());
				DateTime lastDate = GetLastDataBillingV2(int.Parse(idr["idSchet"].ToString()), PortID);
				query.Clear();
				WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadAutoreadFrom, serial, lastDate.ToString(MainVar.cDT)));
				// The SQL filter keeps only days after lastDate; the check on each row below also
				// drops rows at or beyond three hours past now.
				string sql = String.Format("select * from valuesdaily where meterid={0} and date>'{1}' order by 1,2", idx, lastDate.ToString("yyyy-MM-dd"));
				if (showSqls) WWErrors.ToConsole(sql);
				IDataReader idr1 = SQLQuery.Select(sql, DBCon, dbType, true);
				while (idr1.Read())
					try
					{
						DateTime dti = (DateTime)idr1["date"];
						if (dti < lastDate || dti >= DateTime.Now.AddHours(3)) continue; // интервлы которые < чем на настройке или <текущей даты игнорируем
						double qsum = double.NaN;
						double q1 = double.NaN;
						double q2 = double.NaN;
						this.isNull(idr1["delta"], out qsum);
						this.isNull(idr1["q1"], out q1);
						this.isNull(idr1["q2"], out q2);
						// When delta is empty the total is derived. For example q1=10 and q2=4
						// give 6, and q1=10 with q2 empty gives 10. If q1 is empty, the total
						// stays NaN and no statement is added for it.
						if (double.IsNaN(qsum))
						{
							if (!double.IsNaN(q1) && !double.IsNaN(q2)) qsum = q1 - q2;
							else if (!double.IsNaN(q1) && double.IsNaN(q2)) qsum = q1;
						}
						addSql(query, idSlaveFider, dti, qsum, 4745);
						addSql(query, idSlaveFider, dti, q1, 4743);
						addSql(query, idSlaveFider, dti, q2, 4744);
						double val;
						if (!this.isNull(idr1["t1"], out val)) addSql(query, idSlaveFider, dti, val, 4731);
						if (!this.isNull(idr1["t2"], out val)) addSql(query, idSlaveFider, dti, val, 4732);
						if (!this.isNull(idr1["t3"], out val)) addSql(query, idSlaveFider, dti, val, 4746);
						if (!this.isNull(idr1["mass1"], out val)) addSql(query, idSlaveFider, dti, val, 4734);
						if (!this.isNull(idr1["mass2"], out val)) addSql(query, idSlaveFider, dti, val, 4735);
						if (!this.isNull(idr1["p1"], out val)) addSql(query, idSlaveFider, dti, val, 4737);
						if (!this.isNull(idr1["p2"], out val)) addSql(query, idSlaveFider, dti, val, 4738);
						if (!this.isNull(idr1["v1"], out val)) addSql(query, idSlaveFider, dti, val, 4740);
						if (!this.isNull(idr1["v2"], out val)) addSql(query, idSlaveFider, dti, val, 4741);
					}
					catch (Exception ex)
					{
						WWErrors.ToConsole(Properties.CommonResource.logReadDataError + ex.Message);
						query.Clear();
						break;
					}
				idr1.Close();
				if (query.Count > 0) WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, query.Count); else WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
				if (query.Count > 0)
				{
					try
					{
						// ExecSqls runs the statements in queryResult; errors there are swallowed,
						// so the next meter is still processed.
						queryResult = query.ToArray();
						ExecSqls();
					} catch {}
				}
				// GetAuOK is set when at least one statement was prepared for a meter, whether or
				// not execution succeeded.
				if (query.Count > 0) GetAuOK = true;
			}
			idr.Close();
		}

		/// <summary>
		/// Returns true with NaN for null, empty or unparseable values, so database NULLs (whose
		/// text is empty) and bad text are treated alike. double.Parse follows the current culture.
		/// </summary>
		private bool isNull(object x, out double val)
		{
			try
			{
				if (x == null || x.ToString() == "") 
				{
					val = double.NaN;
					return true;
				}
				val = double.Parse(x.ToString());
				return false;
			}
			catch
			{
				val = double.NaN;
				return true;
			}
		}

		/// <summary>
		/// Same flow as LoadArchiveData, but it reads the hourly table from the last profile point
		/// and writes through addSqlGr with hour slots.
		/// </summary>
		public override void LoadProfileData()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDb, this);
			HandShake(Repeat);
			if (!handshake) return;
			IDataReader idr = GetMetersToRead(2);
			List<string> query = new List<string>();
			while (idr.Read())
			{
				if (idr["needRead"].ToString() != "1")
					continue;
				string serial = idr["serial"].ToString();
				if (serial == "")
					continue;
				int metertype = int.Parse(idr["idtypeschet"].ToString());
				object idx = null;
				try
				{
					idx = GetMeterId(serial, metertype);
				}
				catch { }
				if (idx == null)
				{
					WWErrors.ToConsole("Meter {0} not found", serial);
					continue;
				}
				int idSlaveFider = int.Parse(idr["idSlave"].ToString());
				DateTime lastDate = GetLastPointProfilV2(int.Parse(idr["idSchet"].ToString()), PortID);
				query.Clear();
				WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadProfileDbFrom, serial, lastDate.ToString(MainVar.cDTime)));
				// Unlike the daily read, the filter keeps the full timestamp, so hours later on
				// the same day as lastDate are read.
				string sql = String.Format("select * from valueshourly where meterid={0} and date>'{1}' order by 1,2", idx, lastDate.ToString("yyyy-MM-dd HH:mm:ss"));
				if (showSqls) WWErrors.ToConsole(sql);
				IDataReader idr1 = SQLQuery.Select(sql, DBCon, dbType, true);
				while (idr1.Read())
					try
					{
						DateTime dti = (DateTime)idr1["date"];
						if (dti < lastDate || dti >= DateTime.Now.AddHours(3)) continue; // интервлы которые < чем на настройке или <текущей даты игнорируем
						double qsum = double.NaN;
						double q1 = double.NaN;
						double q2 = double.NaN;
						this.isNull(idr1["delta"], out qsum);
						this.isNull(idr1["q1"], out q1);
						this.isNull(idr1["q2"], out q2);
						if (double.IsNaN(qsum))
						{
							if (!double.IsNaN(q1) && !double.IsNaN(q2)) qsum = q1 - q2;
							else if (!double.IsNaN(q1) && double.IsNaN(q2)) qsum = q1;
						}
						addSqlGr(query, idSlaveFider, dti, qsum, 4745);
						addSqlGr(query, idSlaveFider, dti, q1, 4743);
						addSqlGr(query, idSlaveFider, dti, q2, 4744);
						double val;
						if (!this.isNull(idr1["t1"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4731);
						if (!this.isNull(idr1["t2"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4732);
						if (!this.isNull(idr1["t3"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4746);
						if (!this.isNull(idr1["mass1"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4734);
						if (!this.isNull(idr1["mass2"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4735);
						if (!this.isNull(idr1["p1"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4737);
						if (!this.isNull(idr1["p2"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4738);
						if (!this.isNull(idr1["v1"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4740);
						if (!this.isNull(idr1["v2"], out val)) addSqlGr(query, idSlaveFider, dti, val, 4741);
					}
					catch (Exception ex)
					{
						WWErrors.ToConsole(Properties.CommonResource.logReadDataError + ex.Message);
						query.Clear();
						break;
					}
				idr1.Close();
				if (query.Count > 0) WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, query.Count); else WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
				if (query.Count > 0)
				{
					try
					{
						queryResult = query.ToArray();
						ExecSqls();
					} catch{}
				}
				// GetGrOK follows the same rule as GetAuOK: it is set when statements were
				// prepared.
				if (query.Count > 0) GetGrOK = true;
			}
			idr.Close();
		}

		/// <summary>
		/// This source supplies no energy parameters and no event log, so these overrides do
		/// nothing.
		/// </summary>
		public override void LoadEnergyParam()
		{
		}

		public override void LoadLogEventData()
		{
		}
	}
}
