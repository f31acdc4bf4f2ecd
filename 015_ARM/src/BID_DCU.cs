/*
 * Polls a data concentrator over HTTP GET and writes its meter readings to the database. The
 * constructor builds a base address from the port record. HandShake loads the meters linked to
 * this feeder into Channels. On the first successful handshake with automatic listing on, it also
 * fetches the concentrator's deployed meters, inserts unknown ones through AddMeter and reloads
 * the list. LoadProfileData and LoadLogEventData each fetch one table for all meters, match rows
 * to channels by serial number and filter them by time. Profile rows become AddToData calls that
 * ExecSqls runs after each channel.
 */
using System;
using System.Data;
using System.Net;
using System.Globalization;
using System.Collections;
using ARM.Properties;
using Newtonsoft.Json;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ARM
{
  /// <summary>
  /// REST-протокол концентратора
  /// </summary>
  public class BID_DCU : MeterDevice
  {
    /// <summary>
    /// Timestamps must match this format exactly, six fractional digits included; a row whose time
    /// differs, for example without the fraction, fails TryParseExact and is skipped.
    /// </summary>
    private const string cDtFormat = "yyyy-MM-dd HH:mm:ss.ffffff";
    private readonly string IPAddr;
    /// <summary>
    /// True only when AUTO_METER_LIST is "1"; it lets HandShake continue with no configured meters
    /// and enables the device list import.
    /// </summary>
    private readonly bool AutoAddMeters;
    /// <summary>
    /// Rebuilt by every LoadChannels call and filled in channel order, so the polling loops see
    /// meters in that order.
    /// </summary>
    private ArrayList Channels;

    /// <summary>
    /// Gives max+1 of column {0} in table {1}, or 1 when the table is empty.
    /// </summary>
    private const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";
    private const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
    private const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set, etype) values(0,10, {0},'{1}',{2}, 1)";
    /// <summary>
    /// Placeholder {2} fills both the type and the subtype column, {8} the group; drmeter is always
    /// 15.
    /// </summary>
    private const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2})";
    private const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";
    /// <summary>
    /// Stays true until a handshake ends with at least one channel, so the import is retried on
    /// later handshakes until then.
    /// </summary>
    private bool first = true;
    private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

    /// <summary>
    /// Опрос через POST-сообщения REST-протокола
    /// </summary>
    /// <param name="myRead">Конфигурация опроса счетчика</param>
    /// <param name="con">Конфигурация соединения</param>
    public BID_DCU(IDataReader myRead, Connect con)
      : base(myRead, con)
    {
      isNeedPortConnect = false;
      deviceType = 1;
      useTimeRequest = false;

      capt = "BID_DCU " + myRead["serial"]?.ToString();

      IPAddr = myRead["ipadres"].ToString();
      // A stored port of "0" means the default 8080; any other value is appended as it stands.
      if (myRead["ipport"].ToString() == "0")
        IPAddr += ":8080";
      else
        IPAddr = IPAddr + ":" + myRead["ipport"];
      if (!IPAddr.ToLower().StartsWith("http"))
        IPAddr = @"http://" + IPAddr;

      if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
        AutoAddMeters = true;
      serializer.MaxJsonLength = Int32.MaxValue;

      if (IPAddr.ToLower().StartsWith(@"https://"))
      {
        // These ServicePointManager settings are process-wide, so they apply to every HTTP request
        // in the process, not only this device.
        System.Net.ServicePointManager.Expect100Continue = true;
        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      }
    }

    /// <summary>
    /// Считываем список счетчиков
    /// </summary>
    private void LoadChannels()
    {
      // The list is replaced before querying, so a failed query leaves it empty rather than
      // holding the previous meters.
      Channels = new ArrayList();
      try
      {
        // Selects active meters (dt_end null) linked as slaves to this feeder. Each outer join
        // reads one per-port option table 1..6, and a missing row defaults its flag to 1, meaning
        // enabled.
        string sqlMeter = "select l.*, m.serial,  coalesce(m.callnum,0) as callnum,  m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, " +
          "coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p6.active, 1) as needGRPok, coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam, coalesce(p5.active, 1) as needCur "+
          "from t_FiderLink l, sp_grcom gr, t_schet m "+
          "left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport=" + PortID.ToString() + " " +
          "left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport=" + PortID.ToString() + " " +
          "left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport=" + PortID.ToString() + " " +
          "left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport=" + PortID.ToString() + " " +
          "left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport=" + PortID.ToString() + " " +
          "left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport=" + PortID.ToString() + " " +
          "where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider.ToString();

        // When sub-devices are given, only their feeders are polled.
        if (SubDevices != null && SubDevices.Count > 0)
          sqlMeter += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";

        sqlMeter += " order by channel";

        if (useDump)
          WWErrors.ToConsole(CommonResource.logCreateMeterList, this);
        IDataReader myRead = null;
        try
        {
          DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
          myRead = SQLQuery.Select(sqlMeter, DBToolKit.sqlConn, true);
          while (myRead.Read())
          {
            // A drmeter of 0 is replaced by 15.
            Channel ch = new Channel
            {
              idSlaveFider = Convert.ToInt32(myRead["idSlave"]),
              idSlaveMeter = Convert.ToInt32(myRead["idSchet"]),
              serial = Convert.ToUInt64(myRead["serial"]),
              type = Convert.ToInt16(myRead["idTypeSchet"]),
              drMeter = ("0" == myRead["drmeter"].ToString()) ? 15 : Convert.ToInt32(myRead["drmeter"]),
              period = Convert.ToInt32(myRead["periodgr"]),
              needAU = (myRead["needAU"].ToString() == "1"),
              needGR = (myRead["needGR"].ToString() == "1"),
              needGRPok = (myRead["needGRPok"].ToString() == "1"),
              needSOB = (myRead["needSOB"].ToString() == "1"),
              needParam = (myRead["needParam"].ToString() == "1"),
              needCur = (myRead["needCur"].ToString() == "1"),
            };
            Channels.Add(ch);
          }
          myRead.Close();
        }

        finally
        {
          // Closes the reader if an exception left it open.
          if (myRead != null && !myRead.IsClosed) myRead.Close();
        }
        if (Config.Instance.useDump_)
          WWErrors.ToConsole(string.Format(CommonResource.logMeterSelected, Channels.Count), this);
      }
      catch (Exception exc)
      {
        // Errors are logged, not rethrown; Channels keeps whatever rows were read before the
        // failure.
        WWErrors.ToConsole(CommonResource.logErrorMeterListCreate, exc);
      }
    }

    /// <summary>
    /// Builds the URL from function and parameters: GetTableData with "param1=eventData" gives
    /// "&lt;base&gt;/mdm/v1/generic/api/data?function=GetTableData&amp;param1=eventData". Returns
    /// false on any exception, with result set to the exception message.
    /// </summary>
    private bool SendRequest(string ipAddr, string func, string param, out string result)
    {
      string cmd;
      if (String.IsNullOrEmpty(param))
        cmd = string.Format("{0}/mdm/v1/generic/api/data?function={1}", ipAddr, func);
      else
        cmd = string.Format("{0}/mdm/v1/generic/api/data?function={1}&{2}", ipAddr, func, param);

      try
      {
        if (useDump)
          WWErrors.ToConsole("S-> " + cmd);

        HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(cmd);
        // ReadTimeout covers both waiting for the response and reading the body.
        myHttpWebRequest.Timeout = (int)ReadTimeout;
        myHttpWebRequest.ReadWriteTimeout = (int)ReadTimeout;
        myHttpWebRequest.Method = "GET";
        using (HttpWebResponse response = (HttpWebResponse)myHttpWebRequest.GetResponse())
        {
          var streamReader = new StreamReader(response.GetResponseStream());
          result = streamReader.ReadToEnd();
        }
        return true;
      }
      catch (Exception exc)
      {
        WWErrors.ToConsole(Capt + CommonResource.cReadError, exc);
        result = exc.Message;
        return false;
      }
    }

    public override void HandShake(int repeat)
    {
      handshake = false;
      try
      {
        // The meter list is reread from the database on every handshake, so database changes take
        // effect on the next connect.
        LoadChannels();
        // Without automatic listing an empty list ends the handshake at once; with it, the import
        // below gets a chance to add meters.
        if (Channels.Count == 0 && !AutoAddMeters)
        {
          WWErrors.ToConsole(CommonResource.logNoMeterForReq);
          handshake = false;
          return;
        }
        handshake = true;
        if (first && handshake)
        {
          try
          {
            // The response must be an object with a "rows" array. Any error in the import is
            // swallowed, so the handshake goes on with the list already loaded.
            if (AutoAddMeters)
            {
              WWErrors.ToConsole(CommonResource.logAutoMeterListUpdate);
              if (SendRequest(IPAddr, @"getDeployedMeterAll", "", out string result))
              {
                dynamic root = JsonConvert.DeserializeObject(result);
                dynamic mList = root.rows;
                HandleMeterList(mList);
                LoadChannels();
              }
            }
          }
          catch { }
        }
        // An empty list after the import fails the handshake and leaves first set, so the import
        // runs again next time.
        if (Channels.Count == 0)
        {
          WWErrors.ToConsole(CommonResource.logNoMeterForReq);
          handshake = false;
        }
        else
          first = false;
      }
      catch (Exception exc)
      {
        WWErrors.ToConsole(Capt + CommonResource.cConnectionError, exc);
      }
    }

    /// <summary>
    /// Logs the close and always clears the handshake flag, even if logging throws.
    /// </summary>
    public override void Close()
    {
      try
      {
        WWErrors.ToConsole(CommonResource.logMeterClose.Trim() + " ", this);
        if (handshake)
          handshake = false;
      }
      catch { }
      finally
      {
        handshake = false;
      }
    }

    public override DateTime GetTime()
    {
      try
      {
        // Without a handshake, an exception is raised and wrapped with the date-time read error.
        // Otherwise the local computer clock is returned, not the device clock.
        if (!handshake)
          throw new Exception("");
        DateTime currentTime = DateTime.Now;

        return currentTime;
      }
      catch (Exception exc)
      {
        throw WWErrors.CatchException(exc, true, true, Capt + ": " + CommonResource.cReadDateTimeError);
      }
    }

    public override void SetTime(DateTime newTime)
    {
      
    }

    public override void LoadArchiveData()
    {
    }

    /// <summary>
    /// One request returns rows for all meters, and each channel scans the whole row list for its
    /// serial.
    /// </summary>
    public override void LoadProfileData()
    {
      try
      {
        string result = null;
        dynamic rowList = null;
        if (SendRequest(IPAddr, @"GetTableData", "param1=InstantaneousNik", out result))
        {
          dynamic InstantaneousNik = JsonConvert.DeserializeObject(result);
          rowList = InstantaneousNik.rows;
          // A missing or empty "rows" array ends the load silently.
          if (rowList == null || (!(rowList is JArray)) || ((JArray)rowList).Count < 1)
            return;
          List<string> mesures = new List<string>();
          foreach (Channel ch in Channels)
          {
            // Rows older than the meter's last stored profile time are skipped, so repeated polls
            // do not resend old data.
            DateTime minData = GetLastDataGrPokazV2(ch.idSlaveMeter, 0);

            foreach (dynamic rowItem in rowList)
            {
              JObject row = rowItem;
              ulong serial = Convert.ToUInt64(row["meterNumber"]);
              if (serial != ch.serial)
                continue;
              string sDtRq = row["RTC"].ToString();
              if (!(DateTime.TryParseExact(sDtRq, cDtFormat, null, DateTimeStyles.None, out DateTime dtRq)))
                continue;
              if (dtRq < minData)
                continue;
              // Rows dated after the start of tomorrow are dropped, for instance when the device
              // clock runs ahead.
              if (dtRq > DateTime.Today.AddDays(1))
                continue;
              // Slot number within the day of the stored time, counted from 1: with period 30, a
              // reading at 01:15 is stored at 00:45 and gives 45/30+1 = 2. A period of 0 throws
              // here and aborts the whole profile load.
              DateTime dtSlot = dtRq.AddMinutes(-ch.period);
              int nums = (dtSlot.Hour * 60 + dtSlot.Minute) / ch.period + 1;
              JToken totalEnergy = row["apparentEnergy"];
              // The apparentEnergy value is turned into invariant text and parsed, so "12.5" gives
              // 12.5; a missing or non-numeric value skips the row.
              if (!decimal.TryParse(Convert.ToString((totalEnergy as JValue)?.Value, CultureInfo.InvariantCulture),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out decimal energy))
                continue;
              // The feeder id, the time moved back one period, the energy and the slot number are
              // the variable arguments; the rest are fixed per call.
              mesures.Add(
                  MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,1,30,0,255,100,{3}",
                    ch.idSlaveFider, (dtRq.AddMinutes(-ch.period)).ToString(MainVar.cDTime), energy.ToString(CultureInfo.InvariantCulture), nums)));
            }
            // Statements pass to ExecSqls through queryResult after each channel, and the list is
            // cleared so the next channel starts empty.
            if (mesures.Count > 0)
            {
              queryResult = mesures.ToArray();
              ExecSqls();
              mesures.Clear();
            }
          }
        }
      }
      catch (Exception exc)
      {
        string msg = Capt + CommonResource.logReadDataError;
        throw WWErrors.CatchException(exc, true, true, msg);
      }

    }

    public override void LoadEnergyParam()
    {
      
    }

    /// <summary>
    /// Uses the same request shape and row filters as the profile load, with the meter's last
    /// journal time as the lower bound.
    /// </summary>
    public override void LoadLogEventData()
    {
      try
      {
        string result = null;
        dynamic rowList = null;
        if (SendRequest(IPAddr, @"GetTableData", "param1=eventData", out result))
        {
          dynamic root = JsonConvert.DeserializeObject(result);
          rowList = root.rows;
          if (rowList == null || (!(rowList is JArray)) || ((JArray)rowList).Count < 1)
            return;
          List<string> mesures = new List<string>();
          foreach (Channel ch in Channels)
          {
            DateTime minData = GetLastDataJurnal(ch.idSlaveMeter, 0);


            // Each element is cast to JObject; an element of any other kind throws and ends the
            // whole load through the catch below.
            foreach (JObject row in rowList)
            {
              ulong serial = Convert.ToUInt64(row["meterNumber"]);
              if (serial != ch.serial)
                continue;
              string sDtRq = row["RTC"].ToString();
              if (!(DateTime.TryParseExact(sDtRq, cDtFormat, null, DateTimeStyles.None, out DateTime dtRq)))
                continue;
              if (dtRq < minData)
                continue;
              if (dtRq > DateTime.Today.AddDays(1))
                continue;
            }
            if (mesures.Count > 0)
            {
              queryResult = mesures.ToArray();
              ExecSqls();
              mesures.Clear();
            }
          }
        }
      }
      catch (Exception exc)
      {
        string msg = Capt + CommonResource.cReadEventsError;
        throw WWErrors.CatchException(exc, true, true, msg);
      }
    }

    /// <summary>
    /// New meters go under the node from GetRootNodeForDCUMeters. "Single Phase" maps to type 124
    /// and anything else to 125. An active meter with the same serial and type is left as is. A
    /// failing row is logged and the loop moves to the next one.
    /// </summary>
    private void HandleMeterList(dynamic mList)
    {
      if (mList == null || (!(mList is JArray)))
        return;
      int parent = GetRootNodeForDCUMeters();
      foreach (JObject row in mList)
      {
        try
        {
          int idtype = (row["meterType"].ToString() == "Single Phase") ? 124 : 125;
          object existCh = ModuleDB.SelectScalar("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null", Convert.ToUInt64(row["meterNumber"]), idtype);
          if (existCh == null)
            AddMeter(row, IdFider, idtype, parent);

        }
        catch (Exception exc)
        {
          WWErrors.ToConsole(CommonResource.cError + " " + CommonResource.cbAutoRefresh + " " +
            row["meterNumber"]?.ToString() + " :" + exc.Message);
        }
      }
    }

    /// <summary>
    /// Добавление счетчика в БД
    /// </summary>
    /// <param name="meter">Словарь свойств</param>
    /// <param name="masterId">Родительский Id</param>
    /// <param name="idTypeSchet">Тип счетчика</param>
    /// <param name="confTreeNodeId">Узел дерева конфигурации</param>
    static public int AddMeter(JObject meter, int masterId, int idTypeSchet, int confTreeNodeId)
    {
      // Returns -1 for a null object or a non-numeric serial; otherwise the id of the new meter.
      if (meter == null)
        return -1;
      string mtype = meter["meterType"].ToString();
      string serNum = meter["meterNumber"].ToString();
      if (!ulong.TryParse(serNum, out ulong serValue))
        return -1;
      WWErrors.ToConsole(CommonResource.mnAddMeter + " '" + mtype + "' " + serNum);
      // Both ids are max+1 values read before any insert, and the tree and link rows below reuse
      // them.
      object idFider = ModuleDB.SelectScalar(sqlSelMaxId, "idfiders", "t_fiders");
      object idSchet = ModuleDB.SelectScalar(sqlSelMaxId, "idschet", "t_schet");

      // With no customerAddress the feeder is named "AUTO_<serial>"; single quotes are doubled to
      // fit inside the SQL literal.
      string addr = @"AUTO_" + serNum;
      if (meter["customerAddress"] != null && meter["customerAddress"].ToString() != "")
        addr = meter["customerAddress"].ToString();
      string sqlAddr = addr.Replace("'", "''");

      string meterStartDate;
      // Without a parsable start date, the first day of the current month is used: on the 17th,
      // AddDays(-16) gives the 1st.
      if (meter["meterStartDate"] != null && DateTime.TryParseExact(meter["meterStartDate"].ToString(), cDtFormat, null, DateTimeStyles.None, out DateTime dtMStart))
        meterStartDate = MainVar.DateToDateTimeFormat(dtMStart);
      else
        meterStartDate = MainVar.DateToDateTimeFormat(DateTime.Today.AddDays(-DateTime.Today.Day + 1));
      string sqlFider = string.Format(sqlInsertFider, idFider, sqlAddr, meterStartDate);
      // The new meter is active with an empty description, a null call number and group 30.
      string sqlMeter = string.Format(sqlInsertMeter, idSchet, idFider, idTypeSchet, serNum, meterStartDate, 1, "", "null", 30);
      ModuleDB.ExecNonQuery(sqlFider);
      ModuleDB.ExecNonQuery(sqlMeter);

      object idnode = ModuleDB.SelectScalar(sqlSelMaxId, "idnode", "t_conftree");
      // The feeder node goes under confTreeNodeId with sort number equal to its own id.
      string sqlConf = string.Format(sqlInsertConfTree, idnode, confTreeNodeId,
        "FIDER", sqlAddr, idFider, idnode);
      ModuleDB.ExecNonQuery(sqlConf);

      // The meter node's id is computed inside the SQL as max+1, its parent is the feeder node and
      // its sort number is that node id plus one.
      sqlConf = string.Format(sqlInsertConfTree, "(select max(idnode) + 1 from t_conftree)", idnode,
      "METER", serNum, idSchet, ((int)idnode + 1));
      ModuleDB.ExecNonQuery(sqlConf);

      // This link makes the new feeder a slave of masterId, which is the join LoadChannels uses to
      // find it.
      string sqlLink = string.Format(sqlInsertPortLink, masterId, (int)idFider);
      ModuleDB.ExecNonQuery(sqlLink);

      InsertMeterExtParam((int)idSchet);

      return (int)idSchet;
    }

    public static void InsertMeterExtParam(int meterId)
    {
    }


    /// <summary>
    /// Счетчик DCU
    /// </summary>
    private class Channel
    {
      /// <summary>
      /// Feeder id written with each reading by AddToData.
      /// </summary>
      public int idSlaveFider;
      public int idSlaveMeter;
      /// <summary>
      /// Compared with the meterNumber field of each response row.
      /// </summary>
      public ulong serial;
      public Int16 type;
      public int drMeter;
      /// <summary>
      /// Group period in minutes, used both as slot length and as the shift applied to reading
      /// times.
      /// </summary>
      public int period;
      public bool needCur;
      public bool needAU;
      public bool needGR;
      public bool needGRPok;
      public bool needSOB;
      public bool needParam;
    }
  }
}
