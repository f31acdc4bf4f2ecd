/*
 * Polls a data concentrator through a P32Client connection and writes what it reads into the
 * database. HandShake must run first: it loads the meters linked to this port as Channel rows and
 * fills MeterList, either from the concentrator's meter directory (when auto-listing is on) or
 * from the database serials. LoadArchiveData and LoadProfileData then walk Channels, match each
 * one to a MeterList entry by serial, request daily or interval profile rows, and turn every value
 * into an "AddToData" call run through ExecSqls. When the directory is read, HandleMeterList adds
 * missing meters, relinks known ones and drops port links to meters no longer listed. GetTime
 * returns the local clock and SetTime does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml;
using System.Data;
using Newtonsoft.Json;
using P32Client;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Concentrator driver built on MeterDevice; the base class supplies the shared members used
    /// here, such as PortID, idFider, MeterParam, handshake, queryResult and ExecSqls.
    /// </summary>
    public class ADDAX_DCU : MeterDevice
    {
        /// <summary> Обновлять список приборов в DCU автоматически </summary>
        private readonly bool AutoAddMeters;
        /// <summary>
        /// Concentrator-side meter records. Their MeterID carries the serial after a
        /// three-character prefix. Both load methods look meters up here by serial, so it must be
        /// filled by HandShake before either of them runs.
        /// </summary>
        private readonly List<cAddaxMeter> MeterList = new List<cAddaxMeter>();

        /// <summary>
        /// Channel rows rebuilt by each loadChannels call. The field is null until the first call,
        /// and it is reassigned to an empty list before the query runs, so a failed query leaves it
        /// empty rather than null.
        /// </summary>
        private ArrayList Channels;
        /// <summary>
        /// Assigned only when the constructor reads "ipadres" and creates the client without an
        /// exception. Otherwise it stays null and later concentrator calls throw inside the
        /// callers' try blocks.
        /// </summary>
        private P32Client.P32Client p32 = null;


        /// <summary>
        /// {0} is the column and {1} the table. It returns max+1, or 1 when the table is empty,
        /// because coalesce replaces the null max. Example: highest idfiders 41 gives 42.
        /// </summary>
        const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";
        /// <summary>
        /// Placeholders in order: node id, parent node id, node kind text, node name, referenced
        /// object id, sort number; etype is always 1.
        /// </summary>
        const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) " +
                     "values ({0},{1},'{2}','{3}',{4},{5},1)";
        /// <summary>
        /// Fixed idobjects 0 and idtypefider 10; placeholder {2} fills data_set, and AddMeter
        /// passes the meter's start date there.
        /// </summary>
        const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set) " +
            "values(0,10, {0},'{1}',{2})";
        /// <summary>
        /// Placeholder order differs from column order. {8} fills idgrcom, {2} fills both
        /// idtypeschet and idsubtypeschet, {7} fills callnum, and drmeter is always 15.
        /// </summary>
        const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) " +
            "values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2})";
        /// <summary>
        /// Links a master fider to a slave fider with channel, dr and koef all set to 1.
        /// </summary>
        const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";
        const string sqlInsertParam = "insert into t_schetparam (idschet, paramname, val) values ({0},'{1}','{2}')";
        const string sqlDeleteParam = "delete from t_schetparam where idschet={0} and paramname='{1}'";


        /// <summary>
        /// Builds one query that joins this fider's links as master to active meters (dt_end is
        /// null) and their group polling period. The left joins default each need flag to 1 when
        /// this port has no t_schetextparam row, and default profiles to an empty string. Rows are
        /// ordered by channel.
        /// </summary>
        private void loadChannels()
        {
            Channels = new ArrayList();
            try
            {
                string sql = "select l.*, m.serial, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr," +
                 " coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p3.active, 1) as needSOB," +
                 " coalesce(p4.active, 1) as needParam, coalesce(sp.val, '') as profiles " +
                 " from t_FiderLink l, sp_grcom gr, t_schet m " +
                 " left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + this.PortID.ToString() +
                 " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + this.PortID.ToString() +
                 " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + this.PortID.ToString() +
                 " left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + this.PortID.ToString() +
                 " left join t_schetparam sp on m.idschet=sp.idschet and sp.paramname='PROFILES' " +
                 " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + this.idFider.ToString();

                 // With sub-devices configured, only meters whose idschet appears in
                 // SubDevicesString are kept.
                 if (SubDevices != null && SubDevices.Count > 0)
                 {
                     sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                 }

                  sql += " order by channel";


                if (this.useDump)
                    WWErrors.ToConsole(CommonResource.logCreateMeterList, this);

                IDataReader myRead = null;
                // Opens or reuses the shared DBToolKit.sqlConn connection before the select.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    myRead = SQLQuery.Select(sql, DBToolKit.sqlConn, true);
                    while (myRead.Read())
                    {
                        // A value that does not parse throws and ends the loop, so Channels keeps
                        // the rows read so far and the outer catch logs the error. A drmeter of
                        // "0" becomes 15. Each flag is true only when its text is exactly "1".
                        Channel ch = new Channel
                        {
                            idSlaveFider = Int32.Parse(myRead["idSlave"].ToString()),
                            idSlaveMeter = Int32.Parse(myRead["idSchet"].ToString()),
                            serial = ulong.Parse(myRead["serial"].ToString()),
                            type = Byte.Parse(myRead["idTypeSchet"].ToString()),
                            drMeter = myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString()),
                            mInterval = int.Parse(myRead["periodgr"].ToString()),
                            needAU = myRead["needAU"].ToString() == "1",
                            needGR = myRead["needGR"].ToString() == "1",
                            needSOB = myRead["needSOB"].ToString() == "1",
                            needParam = myRead["needParam"].ToString() == "1",
                            profiles = myRead["profiles"].ToString()
                        };

                        Channels.Add(ch);
                    }
                    myRead.Close();
                }
                finally
                {
                    // Closes the reader when an exception skipped the Close call above.
                    if (myRead != null && !myRead.IsClosed)
                        myRead.Close();
                }

                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(string.Format(CommonResource.logMeterSelected, Channels.Count), this);
            }
            catch (Exception er)
            {
                WWErrors.ToConsole(CommonResource.logErrorMeterListCreate, er);
            }
        }

        /// <summary>
        /// Stays true until a handshake ends with at least one channel. The meter-list sync runs
        /// only while it is true, so a failed handshake repeats the sync on the next attempt.
        /// </summary>
        private bool first = true;

        /// <summary>
        /// Rebuilds MeterList from the database serials as "ADD" plus the serial left-padded to 8
        /// digits. Example: serial 12345 becomes "ADD00012345", and Serial reads it back as 12345
        /// because it parses from index 3. Type stays Unknown and MeterInterval stays 0.
        /// </summary>
        private void UpdateMeterListFromChannels()
        {
            MeterList.Clear();
            foreach (Channel ch in Channels)
            {
                var m = new cAddaxMeter();
                m.MeterID = "ADD" + ch.serial.ToString().PadLeft(8, '0');
                MeterList.Add(m);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="myRead">Строка запроса для создания прибора</param>
        public ADDAX_DCU(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            useTimeRequest = false;
            try
            {
                // The concentrator address comes from the same row that built the base device.
                var ip = myRead["ipadres"].ToString();
                p32 = new P32Client.P32Client(ip);
            }
            catch { }

            // Auto-listing is on only when the AUTO_METER_LIST parameter text is exactly "1".
            if (this.MeterParam.ContainsKey("AUTO_METER_LIST") &&
                MeterParam["AUTO_METER_LIST"].ToString() == "1")
                AutoAddMeters = true;

            P32Client.AppConfig.Change("P32Client.config");
        }


        /// <summary>
        /// Перед опросом: обновление списка приборов, проверки и т.п. 
        /// </summary>
        public override void HandShake(int repeat)
        {
            // Does nothing once handshake is set. With no database channels and auto-listing off
            // it logs and gives up. With auto-listing on it carries on, so the concentrator
            // directory can create the missing meters.
            try
            {
                if (this.handshake)
                    return;

                loadChannels();

                if (Channels.Count == 0)
                {
                    if (!AutoAddMeters)
                    {
                        WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                        handshake = false;
                        return;
                    }
                }

                if (first)
                {
                    try
                    {
                        if (AutoAddMeters)
                        {
                            WWErrors.ToConsole(CommonResource.logAutoMeterListUpdate);
                            // On a successful directory read the database is updated and the
                            // channels are reloaded, so newly added meters become channels. If the
                            // read fails, MeterList is rebuilt from the database channels instead.
                            // HandleMeterList gets MeterList itself.
                            if (GetMetersList())
                            {
                                HandleMeterList(MeterList);
                                loadChannels();
                            }
                            else
                            {
                                UpdateMeterListFromChannels();
                            }
                        }
                        else
                        {
                            UpdateMeterListFromChannels();
                        }
                    }
                    catch (Exception e1)
                    {
                        WWErrors.ToConsole(e1.Message);
                    }
                }


                // Checked again after the sync. If there are still no channels, first stays true
                // and handshake stays false.
                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }

                // Any exception in the steps above is swallowed by the catch below, leaving first
                // and handshake as they were.
                first = false;
                handshake = true;
            }
            catch
            { }
        }

		
        /// <summary>
        /// Получение списка зарегистрированных приборов
        /// </summary>
        private bool GetMetersList()
        {
            // Reads the whole directory and re-parses each result element as an XmlDocument. A
            // missing Result/MetersDirectory/RegisteredMetersList element throws and returns
            // false. MeterList is cleared before parsing, so a failure partway through leaves it
            // partly filled; HandShake then rebuilds it from the channels.
            try
            {
                List<XElement> xml = p32.GetData().Body.Result;
                MeterList.Clear();
                foreach (XElement xe in xml)
                {
                    XmlDocument Xdoc = new XmlDocument();
                    Xdoc.LoadXml(xe.ToString());
                    foreach (XmlNode x in Xdoc["Result"]["MetersDirectory"]["RegisteredMetersList"].ChildNodes)
                    {
                        var attr = x.Attributes["MeterID"];
                        if (attr != null)
                        {
                            // The attribute is split on ';' and each piece on ':'. Only the first
                            // piece is used, and only when it has no ':'. Example:
                            // "ADD00012345;X:1" gives MeterID "ADD00012345", while "A:1;B" leaves
                            // it empty. Entries with an empty ID are still added.
                            var l = attr.InnerText.Split(';');
                            bool firstElem = true;
                            // DtStart is startDate when that date is no more than 31 days old,
                            // otherwise the first day of the current month. Example: on the 20th
                            // with a startDate 60 days back, Today.AddDays(-19) gives the 1st.
                            cAddaxMeter m = new cAddaxMeter { MeterID = "", Type = eAddaxMeterType.NP, DtStart = ((DateTime.Today - startDate.Date).TotalDays <= 31) ? startDate : DateTime.Today.AddDays(-(DateTime.Today.Day - 1)) };
                            foreach (string s in l)
                            {
                                var f = s.Split(':');
                                if (firstElem && f.Length == 1)
                                    m.MeterID = f[0];

                                firstElem = false;
                            }
                            MeterList.Add(m);
                        }
                    }
                }
                // Reached only when the whole directory parsed, so a failed read skips this
                // Delete.
                p32.Delete();

                return true;
            }
            catch (Exception er)
            {
                if (useDump)
                    WWErrors.ToConsole("GetMeterList exception: ", er);
                return false;
            }
        }

        /// <summary>
        /// No request goes to the device; the local clock is returned.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Accepted register codes. The first entry is the clock column, which every capture list
        /// is expected to start with.
        /// </summary>
        private readonly string[] okObis = new string[]{
            "0.0.1.0.0.255",
            "1.8.0.255", "1.8.1.255", "1.8.2.255", "1.8.3.255", "1.8.4.255",
            "2.8.0.255", "2.8.1.255", "2.8.2.255", "2.8.3.255", "2.8.4.255",
            "3.8.0.255", "3.8.1.255", "3.8.2.255", "3.8.3.255", "3.8.4.255",
            "4.8.0.255", "4.8.1.255", "4.8.2.255", "4.8.3.255", "4.8.4.255"
        };



        private bool checkObis(string obis)
        {
            return okObis.Any(obis.Contains);
        }

        /// <summary>
        /// Reads the first 12 hex characters as six bytes and joins their decimal values with dots.
        /// Example: "0100010800FF" becomes "1.0.1.8.0.255". Fewer than 12 characters, or a non-hex
        /// pair, throws.
        /// </summary>
        private string hex2obis(string h)
        {
            return Byte.Parse(h.Substring(0, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "." +
                Byte.Parse(h.Substring(2, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "." +
                Byte.Parse(h.Substring(4, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "." +
                Byte.Parse(h.Substring(6, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "." +
                Byte.Parse(h.Substring(8, 2), System.Globalization.NumberStyles.HexNumber).ToString() + "." +
                Byte.Parse(h.Substring(10, 2), System.Globalization.NumberStyles.HexNumber).ToString();
        }

        /// <summary>
        /// numInlist is a 1-based position. An empty list returns numInlist itself, so profile 1 is
        /// used for archives and profile 2 for load profiles. Separators are ',', '.' and ';'.
        /// Example: "2,0" gives 2 at position 1 and 0 at position 2. A missing position or a
        /// non-number gives 0, which disables reading.
        /// </summary>
        private int getProfileNum(string plist, int numInlist)
        {
            if (string.IsNullOrEmpty(plist))
                return numInlist;

            var ls = plist.Split(new char[] { ',', '.', ';' });
            int intprofile;
            if ((ls.Length >= numInlist) && Int32.TryParse(ls[numInlist - 1].Trim(), out intprofile))
                return intprofile;
            else
                return 0;
        }

        /// <summary>
        /// Runs for channels with needGR set and a nonzero second profile number. The default
        /// parameter list below is replaced by the capture list the meter reports through
        /// GetProfileInfo.
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    int profile = getProfileNum(ch.profiles, 2);
                    if (ch.needGR && profile != 0)
                    {
                        string[] pars = new string[] { "8,0.0.1.0.0.255,2", "3,1.0.1.8.0.255,2", "3,1.0.2.8.0.255,2", "3,1.0.3.8.0.255,2", "3,1.0.4.8.0.255,2" };

                        try
                        {
                            // The concentrator meter is matched by the serial parsed from its
                            // MeterID, which must equal the database serial.
                            var mt = MeterList.FirstOrDefault(t => t.MeterID.Length >= 3 && t.Serial == ch.serial);
                            if (mt == null || String.IsNullOrEmpty(mt.MeterID))
                            {
                                WWErrors.ToConsole(CommonResource.cMeterNotFoundIntera.Replace("БД", "DCU"), this.MeterSerial);
                                continue;
                            }

                            string name;
                            name = mt.MeterID;
                            // With an empty name, getRespData returns the whole <Data>…</Data>
                            // fragment. An empty result skips this channel without logging.
                            var resp = getRespData(p32.GetProfileInfo(name, profile, 3), "");
                            if (string.IsNullOrEmpty(resp))
                                continue;
                            var xe = new XmlDocument();
                            xe.LoadXml(resp);

                            List<string> s = new List<string>();
                            // Each capture entry becomes "LU,dotted code,I", and reading stops at
                            // I. Only entries that pass checkObis are kept. Their order sets which
                            // column each value in a returned row belongs to.
                            foreach (XmlNode xn in xe["Data"]["A"].ChildNodes)
                            {
                                string q = "";
                                foreach (XmlNode xn2 in xn.ChildNodes)
                                {
                                    if (xn2.Name == "LU")
                                        q += xn2.InnerText;
                                    else if (xn2.Name == "OS")
                                        q += "," + hex2obis(xn2.InnerText);
                                    else if (xn2.Name == "I")
                                    {
                                        q += "," + xn2.InnerText;
                                        break;
                                    }
                                }
                                if (checkObis(q))
                                    s.Add(q);
                            }
                            pars = s.ToArray();
                            if (Config.Instance.useDump)
                                WWErrors.ToConsole("Obis list:" + string.Join(" ", pars));
                            // Starts from the last stored profile point and sends one request per
                            // calendar day until now. The first request covers startTime to
                            // 23:59:59 of that day; later ones start at midnight.
                            DateTime startTime = GetLastPointProfilV2(ch.idSlaveMeter, PortID);
                            List<string> queries = new List<string>();
                            while (startTime < DateTime.Now)
                            {
                                queries.Clear();
                                GetResponse res;
                                try
                                {
                                    WWErrors.ToConsole(String.Format(CommonResource.logReadProfileDbFrom, mt.MeterID, startTime.ToString(MainVar.cDTime)));
                                    // Requests only the filtered capture list built above.
                                    res = p32.GetProfile(name, profile, startTime, startTime.Date.AddDays(1).AddSeconds(-1), pars);
                                    if (res != null && res.Body.Result != null)
                                    {
                                        try
                                        {
                                            foreach (XElement xe1 in res.Body.Result)
                                            {
                                                XmlDocument Xdoc = new XmlDocument();
                                                Xdoc.LoadXml(xe1.ToString());

                                                // The capture list is rebuilt from each response's
                                                // AccessParameters, replacing s. Index 0 is taken as
                                                // the clock column, so value columns start at n = 1.
                                                // If the node is missing, the exception is caught
                                                // below and the rest of that day's response is
                                                // dropped.
                                                XmlNode acc = P32Client.P32Client.FindNode(Xdoc.ChildNodes, "AccessParameters");
                                                s.Clear();
                                                foreach (XmlNode xn in acc["S"]["A"].ChildNodes)
                                                {
                                                    string q = "";
                                                    foreach (XmlNode xn2 in xn.ChildNodes)
                                                    {
                                                        if (xn2.Name == "LU")
                                                            q += xn2.InnerText;
                                                        else if (xn2.Name == "OS")
                                                            q += "," + hex2obis(xn2.InnerText);
                                                        else if (xn2.Name == "I")
                                                        {
                                                            q += "," + xn2.InnerText;
                                                            break;
                                                        }
                                                    }
                                                    if (checkObis(q))
                                                        s.Add(q);
                                                }

                                                var res_xml = P32Client.P32Client.FindNode(Xdoc.ChildNodes, "GetAccessResult");
                                                if (res_xml != null)
                                                {
                                                    // Each row holds a DT timestamp followed by values.
                                                    // Only L64U values are read, scaled down by 1000. A
                                                    // row that throws, for example from a short capture
                                                    // list or a zero interval, is skipped alone.
                                                    foreach (XmlNode xn in res_xml["Data"]["A"].ChildNodes)
                                                    {
                                                        try
                                                        {
                                                        int n = 1;
                                                        DateTime dt = DateTime.MinValue;
                                                        double val = Double.NaN;
                                                        foreach (XmlNode xn2 in xn.ChildNodes)
                                                        {
                                                            if (xn2.Name == "DT")
                                                                dt = P32Client.P32Client.HexStrint2Date(xn2.InnerText);
                                                            else
                                                            {
                                                                if (xn2.Name == "L64U")
                                                                    val = UInt64.Parse(xn2.InnerText) / 1000.0;

                                                                if ((dt != DateTime.MinValue) && !Double.IsNaN(val))
                                                                {
                                                                    // Slot number within the day, counted from 1.
                                                                    // Example: with a 30-minute interval, 13:45 gives
                                                                    // (13*60+45)/30+1 = 28.
                                                                    int sp = (dt.Hour * 60 + dt.Minute) / ch.mInterval + 1;
                                                                    byte prefix_sub = 0;
                                                                    // Splits the code of column n. For
                                                                    // "3,1.0.1.8.0.255,2" the fields are 1,0,1,8,0,255:
                                                                    // the fourth is "8", so idarc becomes 30 and pre is
                                                                    // "1". Other codes keep idarc 29. A fourth field of
                                                                    // "5" divides the value by 60/mInterval using
                                                                    // integer division, so a 15-minute interval divides
                                                                    // by 4.
                                                                    var ss = s[n].Split(new char[] { ',' })[1].Split(new char[] { '.' });
                                                                    int idarc = 29;
                                                                    if (ss[3] == "8")
                                                                        idarc = 30;
                                                                    else if (ss[3] == "5")
                                                                        val /= 60 / ch.mInterval;
                                                                    string pre = ss[2];

                                                                    // Arguments in order: slave fider, timestamp, value,
                                                                    // 1, 1, pre, idarc, prefix_sub (always 0), 255, 100
                                                                    // and the slot number.
                                                                    queries.Add(MainVar.MakeExecSQL("AddToData",
                                                                        string.Format("{0},'{1}',{2},1,1,{3},{4},{5},255,100,{6}", ch.idSlaveFider,
                                                                        dt.ToString(MainVar.cDTime), val.ToString(), pre, idarc, prefix_sub, sp)));
                                                                    // Sets the success flag that matches the archive
                                                                    // kind of the stored value.
                                                                    if (idarc == 30)
                                                                        GetGrPOK = true;
                                                                    else
                                                                        GetGrOK = true;
                                                                    // Moves to the next capture column and stops once
                                                                    // the columns run out. val is reset so the next
                                                                    // column waits for its own L64U node.
                                                                    n++;
                                                                    if (s.Count <= n)
                                                                        break;
                                                                    val = double.NaN;
                                                                }
                                                            }
                                                        }
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                finally
                                {
                                    // Runs after every daily request, including failed ones,
                                    // before any error reaches the per-channel catch.
                                    p32.Delete();
                                }
                                // Each day's values are written right away through queryResult and
                                // ExecSqls, so days already stored stay stored if a later day
                                // fails.
                                if (queries.Count > 0)
                                {
                                    queryResult = queries.ToArray();
                                    ExecSqls();
                                }
                                // Moves to the next midnight. An exception from GetProfile leaves
                                // this loop, so the channel's remaining days wait for the next
                                // poll.
                                startTime = startTime.Date.AddDays(1);
                            }
                        }
                        catch (Exception exp)
                        {
                            // Logs the failure for this channel and moves on to the next one.
                            WWErrors.ToConsole(CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exp.Message);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Reached only for failures outside the per-channel try, for example when Channels
                // is null because HandShake never ran. The error is wrapped and rethrown.
                string msg = this.Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(error, true, true, msg);
            }
        }

        /// <summary>
        /// Maps dr 1–4 to bits 1, 2, 4 and 8 of drMeter; any other dr gives true. Example: drMeter
        /// 5 allows dr 1 and 3 and refuses dr 2 and 4. The default 15 from loadChannels allows all
        /// four.
        /// </summary>
        private static bool needDr(Channel ch, int dr)
        {
            if ((dr == 1) && ((ch.drMeter & 1) == 0)) return false;
            if ((dr == 2) && ((ch.drMeter & 2) == 0)) return false;
            if ((dr == 3) && ((ch.drMeter & 4) == 0)) return false;
            if ((dr == 4) && ((ch.drMeter & 8) == 0)) return false;
            return true;
        }

        /// <summary> Загружает данные архива </summary>
        public override void LoadArchiveData()
        {
            // Runs for channels with needAU set and a nonzero first profile number. It reads from
            // the day after the last stored billing date through today in one request, and skips
            // channels already filled up to today.
            try
            {

                foreach (Channel ch in Channels)
                {
                    int profile = getProfileNum(ch.profiles, 1);
                    if (ch.needAU && profile != 0)
                    {
                        string[] pars = new string[] { "8,0.0.1.0.0.255,2", 
                            "3,1.0.1.8.0.255,2", 
                        };
                        try
                        {
                            // Matching by serial as in LoadProfileData. The Length check keeps
                            // Serial's Substring(3) from throwing on short IDs.
                            var mt = MeterList.FirstOrDefault(t => t.MeterID.Length >= 3 && t.Serial == ch.serial);
                            if (mt == null || String.IsNullOrEmpty(mt.MeterID))
                            {
                                WWErrors.ToConsole(CommonResource.cMeterNotFoundIntera.Replace("БД", "DCU"), this.MeterSerial);
                                continue;
                            }

                            DateTime startTime = GetLastDataBillingV2(ch.idSlaveMeter, PortID);
                            if (startTime.Date >= DateTime.Today)
                                continue;

                            startTime = startTime.AddDays(1);
                            List<string> queries = new List<string>();

                            WWErrors.ToConsole(String.Format(CommonResource.logReadAutoreadFrom, mt.MeterID, startTime.ToString(MainVar.cDT)));
                            string name = mt.MeterID;
                            {
                                try
                                {
                                    var res = p32.GetProfile(name, profile, startTime.Date, DateTime.Today, pars);
                                    if (res != null && res.Body.Result != null)
                                    {
                                        try
                                        {
                                            foreach (XElement xe1 in res.Body.Result)
                                            {
                                                XmlDocument Xdoc = new XmlDocument();
                                                Xdoc.LoadXml(xe1.ToString());
                                                var res_xml = P32Client.P32Client.FindNode(Xdoc.ChildNodes, "GetAccessResult");
                                                if (res_xml != null)
                                                {
                                                    foreach (XmlNode xn in res_xml["Data"]["A"].ChildNodes)
                                                    {
                                                        int n = 1;
                                                        DateTime dt = DateTime.MinValue;
                                                        double val = Double.NaN;
                                                        foreach (XmlNode xn2 in xn.ChildNodes)
                                                        {
                                                            if (xn2.Name == "DT")
                                                                dt = P32Client.P32Client.HexStrint2Date(xn2.InnerText);
                                                            else
                                                            {
                                                                // Takes values tagged L64U or DLU, scaled down by
                                                                // 1000. The column code comes from the fixed pars
                                                                // list, not from the response.
                                                                if (xn2.Name == "L64U" || xn2.Name == "DLU")
                                                                    val = UInt64.Parse(xn2.InnerText) / 1000.0;

                                                                if ((dt != DateTime.MinValue) && !Double.IsNaN(val))
                                                                {
                                                                    // For "3,1.0.1.8.0.255,2" the fields passed are "1",
                                                                    // "8", "0" and "255". pars has two entries, so n
                                                                    // reaches 2 after one value and only one value per
                                                                    // row is stored.
                                                                    var ss = pars[n].Split(new char[] { ',' })[1].Split(new char[] { '.' });
                                                                    queries.Add(MainVar.MakeExecSQL("AddToData",
                                                                        string.Format("{0},'{1}',{2},1,1,{3},{4},{5},{6},100,0", ch.idSlaveFider,
                                                                        dt.ToString(MainVar.cDTime), val.ToString(), ss[2], ss[3], ss[4], ss[5])));
                                                                    n++;
                                                                    if (pars.Length <= n)
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                finally
                                {
                                    // Always releases the request, even when parsing failed.
                                    p32.Delete();
                                }


                                // GetAuOK is set only when at least one value row was produced.
                                if (queries.Count > 0)
                                {
                                    queryResult = queries.ToArray();
                                    ExecSqls();
                                    GetAuOK = true;
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            WWErrors.ToConsole(CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exp.Message);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                string msg = this.Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(error, true, true, msg);
            }
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }


        /// <summary>
        /// Joins the first six bytes as decimal numbers with commas. Example: {1,0,1,8,0,255}
        /// becomes "1,0,1,8,0,255". Fewer than six bytes throws.
        /// </summary>
        private static string BytesToLogName(byte[] bytes)
        {
            string res = "";
            for (int i = 0; i < 5; i++)
                res += bytes[i].ToString() + ",";
            res += bytes[5].ToString();
            return res;
        }

        /// <summary>
        /// An empty or null list returns before any database change, so an empty directory never
        /// removes links. Each meter is added or relinked by serial and type. Stale links are
        /// deleted only when every meter went through without an exception.
        /// </summary>
        private void HandleMeterList(List<cAddaxMeter> mList)
        {
            if (mList == null || mList.Count == 0)
                return;

            var confTreeNodeId = GetRootNodeForDCUMeters();

            bool hasErrors = false;
            foreach (cAddaxMeter m in mList)
            {
                try
                {
                    // Meters with no type are stored as NP, so the type used in the lookup matches
                    // the one AddMeter inserts.
                    if (m.Type == eAddaxMeterType.Unknown)
                        m.Type = eAddaxMeterType.NP;
                    // Matches only active meter rows. Serial is parsed from MeterID, so an ID that
                    // does not parse looks up serial 0.
                    var id = ModuleDB.SelectScalar("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null",
                        m.Serial.ToString(), (int)m.Type);
                    if (id == null)
                        AddMeter(m, IdFider, confTreeNodeId);
                    else
                    {
                        m.Id = (int)id;
                        UpdateMeter(m, IdFider, confTreeNodeId);
                    }
                }
                catch (Exception er)
                {
                    WWErrors.ToConsole(CommonResource.eMeterUpdateEx, m.MeterID, er.Message);
                    hasErrors = true;
                }
            }

            if (!hasErrors)
                DeleteMeters(mList, idFider, confTreeNodeId);
        }

        /// <summary>
        /// Maps an interval in minutes to the value stored as idgrcom; unlisted intervals give 40.
        /// Examples: 15 gives 30, 30 gives 40, 45 gives 40.
        /// </summary>
        private static int MeterIntervalToSp(int mInterval)
        {
            switch (mInterval)
            {
                case 1:
                    return 5;
                case 3:
                    return 10;
                case 5:
                    return 20;
                case 10:
                    return 25;
                case 15:
                    return 30;
                case 30:
                    return 40;
                case 60:
                    return 50;
                default:
                    return 40;
            }
        }

        /// <summary>
        /// Uses only the first result element's text and cuts out the first
        /// "&lt;Data&gt;…&lt;/Data&gt;" span, tags included. A text that begins with "&lt;Data&gt;"
        /// at index 0 gives "". With a name, it returns the trimmed inner text of the first plain
        /// &lt;name&gt; tag. Example: "&lt;Data&gt;&lt;DLU&gt;1800&lt;/DLU&gt;&lt;/Data&gt;" with
        /// "DLU" gives "1800". Any exception gives "".
        /// </summary>
        private string getRespData(GetResponse resp, string ParamName)
        {
            try
            {
                if (resp != null && resp.Body.Result != null)
                {
                    var respText = resp.Body.Result.Count > 0 ? resp.Body.Result[0].ToString() : "";
                    int iStart = respText.IndexOf("<Data>");
                    if (iStart > 0)
                    {
                        int iEnd = respText.IndexOf("</Data>", iStart + 7);
                        if (iEnd > iStart)
                        {
                            string resultString = respText.Substring(iStart, iEnd - iStart + 7);
                            if (string.IsNullOrEmpty(ParamName))
                                return resultString;

                            iStart = resultString.IndexOf("<" + ParamName + ">");
                            if (iStart >= 0)
                            {
                                iEnd = resultString.IndexOf("</" + ParamName + ">", iStart + ParamName.Length + 3);
                                if (iEnd > iStart)
                                    return resultString.Substring(iStart + ParamName.Length + 2, iEnd - iStart - ParamName.Length - 2).Trim();
                            }
                        }
                    }
                }
            }
            catch { }
            return "";
        }


        /// <summary>
        /// When no interval is known, it reads DLU from profile 2, attribute 4 and divides it by
        /// 60. Example: 1800 gives 30. A value of 86400 sets 30 and stores PROFILES "2,0", so
        /// getProfileNum gives 0 at position 2 and LoadProfileData skips the meter. A missing value
        /// throws, and HandleMeterList counts that as an error.
        /// </summary>
        public int AddMeter(cAddaxMeter meter, int masterId, int confTreeNodeId)
        {
            WWErrors.ToConsole(CommonResource.mnAddMeter + " " + meter.MeterID);
            bool needProfileSetting = false;
            if (meter.MeterInterval == 0)
            {
                int mi;
                if (!Int32.TryParse(getRespData(p32.GetProfileInfo(meter.MeterID, 2, 4), "DLU"), out mi))
                    throw new Exception("Meter interval not received");
                if (mi == 86400)
                {
                    meter.MeterInterval = 30;
                    needProfileSetting = true;
                }
                else
                    meter.MeterInterval = mi / 60;
            }

            // Single quotes are doubled because the name is placed inside SQL string literals.
            string sqlMeterName = (meter.MeterID ?? "").Replace("'", "''");

            // Ids are taken as max+1 just before the inserts. The order is fider row, meter row,
            // tree node for the fider under confTreeNodeId, tree node for the meter under the
            // fider node, then the port link.
            var fidId = ModuleDB.SelectScalar(sqlSelMaxId, "idfiders", "t_fiders");
            var mId = ModuleDB.SelectScalar(sqlSelMaxId, "idschet", "t_schet");

            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, fidId, sqlMeterName, MainVar.DateToDateTimeFormat(meter.DtStart)));
            ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, mId, fidId, (int)meter.Type, meter.Serial,
                MainVar.DateToDateTimeFormat(meter.DtStart), meter.Active ? 1 : 0, sqlMeterName, "null", MeterIntervalToSp(meter.MeterInterval)));
            var confNodeFId = ModuleDB.SelectScalar(sqlSelMaxId, "idnode", "t_conftree");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, confNodeFId, confTreeNodeId, "FIDER", sqlMeterName, fidId, confNodeFId));
            // The meter node id is computed inside the insert as max+1 at that moment, and its
            // sort number is the fider node id plus one.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, "(select max(idnode) + 1 from t_conftree)", confNodeFId, "METER", sqlMeterName, mId, (int)confNodeFId + 1));
            ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)fidId));
            if (needProfileSetting)
                ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, mId, "PROFILES", "2,0"));

            // Storing the new id keeps this meter's link from being removed by DeleteMeters.
            meter.Id = (int)mId;
            UpdateMeterExtParam(meter);

            return meter.Id;
        }

        public static void UpdateMeterExtParam(cAddaxMeter meter)
        {
        }

        /// <summary>
        /// Adds a port link only when the meter's fider is not yet linked to masterId. The meter
        /// row itself is left unchanged.
        /// </summary>
        public static int UpdateMeter(cAddaxMeter meter, int masterId, int confTreeNodeId)
        {
            var fiderId = ModuleDB.SelectScalar("select idfiders from t_schet where idschet={0}", meter.Id);
            if (ModuleDB.SelectScalar("select count(*) from t_fiderlink where idmaster={0} and idslave={1}", masterId, fiderId).ToString() == "0")
            {
                WWErrors.ToConsole(string.Format(CommonResource.cMeterLinkTo, meter.MeterID));
                ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)fiderId));
            }

            UpdateMeterExtParam(meter);

            return meter.Id;
        }

        /// <summary>
        /// Удаляет связи порта с приборами, которых нет в списке
        /// </summary>
        public static bool DeleteMeters(List<cAddaxMeter> mList, int idMaster, int confTreeNodeId)
        {
            try
            {
                string mStr = string.Join(",", mList.Select(x => x.Id.ToString()).ToArray());
                ModuleDB.ExecNonQuery(string.Format("delete from t_fiderlink where idmaster={0} and idslave not in (select idfiders from t_schet where idschet in ({1}))", idMaster, mStr));
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("DeleteMeters exeption: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// One database row per linked meter, filled by loadChannels. profiles holds the raw
        /// PROFILES parameter text that getProfileNum reads.
        /// </summary>
        private class Channel
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public UInt64 serial;
            public byte type;
            public int drMeter;
            public int mInterval;
            public bool needAU;
            public bool needGR;
            public bool needSOB;
            public bool needParam;
            public string profiles;
        }

        /// <summary>
        /// The numeric value is what goes into idtypeschet and into the lookup in HandleMeterList.
        /// </summary>
        public enum eAddaxMeterType
        {
            Unknown = 0,
            NP = 54,
        }

        /// <summary>
        /// Concentrator meter record. Id is -1 until HandleMeterList matches the meter or AddMeter
        /// inserts it.
        /// </summary>
        public class cAddaxMeter
        {
            public string MeterID;
            public eAddaxMeterType Type;
            public int MeterInterval;
            public UInt64 Serial
            {
                // Parses everything after the first three characters; an empty ID or text that
                // does not parse gives 0. A non-empty ID shorter than three characters throws,
                // which is why callers check Length >= 3 first.
                get
                {
                    if (string.IsNullOrEmpty(MeterID))
                        return 0;
                    UInt64 res;
                    if (UInt64.TryParse(MeterID.Substring(3), out res))
                        return res;
                    else
                        return 0;
                }
            }

            public int Id = -1; //idschet
            public DateTime DtStart = DateTime.Today;
            public bool Active = true;
        }
    }
}
