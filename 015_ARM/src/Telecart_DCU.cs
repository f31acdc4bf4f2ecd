/*
 * Talks to a data concentrator over a text command protocol. Each request is one line ending in
 * CRLF, and each reply is collected until it ends with "DONE;\r\n". HandShake tests the link with
 * GETDATETIME, then builds the Channels list from database rows for the meters linked under this
 * master fider. On the first successful handshake with auto-add on, it also registers serials
 * reported by the device's METERS command and reloads the list. The Load* methods walk Channels
 * and resume each meter from its last stored timestamp. They send STAT* requests, keep only reply
 * lines carrying that meter's serial, and pass the generated SQL calls to the base class through
 * queryResult and ExecSqls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;

namespace ARM
{
    /// <summary>
    /// Relies on inherited members such as comPort, handshake, useDump, queryResult, PortID,
    /// idFider and SubDevices. Channels stays null until HandShake calls LoadChannels, so the Load*
    /// and relay methods depend on a prior handshake.
    /// </summary>
    public class Telecart_DCU : MeterDevice
    {
        
        /// <summary>
        /// One record per active meter row returned by the LoadChannels query. Rows come in channel
        /// order, and every Load* method reads them in that order.
        /// </summary>
        private class Channel
        {
            /// <summary>
            /// First argument of every AddToData, AddToLog and AddToQuality call, so stored values
            /// are keyed by the slave fider, not the meter.
            /// </summary>
            public int idSlaveFider;  
            /// <summary>
            /// Meter id passed to the base-class resume lookups (GetLastDataBillingV2,
            /// GetLastPointProfilV2, GetLastDataMultim, GetLastDataJurnal,
            /// GetLastDataQualityParam).
            /// </summary>
            public int idSlaveMeter;
            /// <summary>
            /// Compared with the first field of every reply line; lines carrying another serial are
            /// skipped.
            /// </summary>
            public UInt64 serial;
            public byte type;
            /// <summary>
            /// Filled from drmeter, with a stored 0 replaced by 15.
            /// </summary>
            public int drMeter;
            /// <summary>
            /// Profile interval in minutes from sp_grcom. LoadProfileData divides 1440 by it, so 30
            /// gives 48 slots per day.
            /// </summary>
            public int period;


            /// <summary>
            /// The four flags come from t_schetextparam rows with idtable 1 to 4 for this port.
            /// When a row is missing, coalesce yields 1 and the flag is true, so a meter with no
            /// rows is polled for everything.
            /// </summary>
            public bool needAU;
            public bool needGR;
            public bool needSOB;
            public bool needParam;
        }

        /// <summary>
        /// Set only by the constructor, and only when the AUTO_METER_LIST parameter is exactly "1".
        /// </summary>
        private readonly bool AutoAddMeters = false;
        /// <summary>
        /// Replaced by a new list on each LoadChannels call, so entries never carry over between
        /// handshakes.
        /// </summary>
        private ArrayList Channels = null;


        /// <summary>
        /// {0} is a column and {1} a table. The query returns max + 1, or 1 when the table is
        /// empty, so an existing max idfiders of 41 yields 42.
        /// </summary>
        private const string sqlSelMaxId =
            "select coalesce( (select max({0}) + 1 from {1}), 1)";

        /// <summary>
        /// Placeholders are node id, parent id, node type text, display name, referenced object id
        /// and sort number; etype is fixed at 1.
        /// </summary>
        private const string sqlInsertConfTree =
            "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";

        /// <summary>
        /// Placeholders are the new fider id, its name and its data_set date; the remaining columns
        /// are fixed literals.
        /// </summary>
        private const string sqlInsertFider =
            "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set, etype) values(0,10, {0},'{1}',{2}, 1)";

        /// <summary>
        /// Ten placeholders map in order to idschet through idsubtypeschet, skipping drmeter, which
        /// is fixed at 15 in the text. AddMeter passes "null" unquoted for callnum.
        /// </summary>
        private const string sqlInsertMeter =
            "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{3},{4},{5},15,{6},'{7}',{8},{9})";

        /// <summary>
        /// Channel, dr and koef are always written as 1; only the master and slave ids vary.
        /// </summary>
        private const string sqlInsertPortLink =
            "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";

        /// <summary>
        /// Cleared at the end of HandShake whenever Channels is non-empty. From then on the
        /// device's METERS list is no longer checked for new serials.
        /// </summary>
        private bool isFirst = true;


        public Telecart_DCU(IDataReader myRead, Connect con) : base(myRead, con) 
        {
            // Anything other than the exact string "1" leaves auto-add off, including a missing
            // key.
            if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
            {
                AutoAddMeters = true;
            }
        }


        /// <summary>
        /// Rebuilds Channels from the database for this master fider. Any failure, including a
        /// parse error on one row, is logged and not rethrown. Channels then keeps the rows read
        /// before the failure, possibly none.
        /// </summary>
        private void LoadChannels()
        {
            
            Channels = new ArrayList();

            try
            {
                // The four left joins on t_schetextparam each filter on one idtable and the
                // current PortID. They feed needAU, needGR, needSOB and needParam in that order.
                // Only meters with dt_end null, linked to idFider through t_FiderLink, are
                // selected.
                string sql = "select l.*, m.serial, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, " +
                             "coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, " +
                             "coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam " +
                    "from t_FiderLink l, sp_grcom gr, t_schet m left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID.ToString() +
                    " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID.ToString() +
                    " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID.ToString() +
                    " left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + PortID.ToString() +
                    " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider.ToString();

                // When SubDevices is configured, only fiders owning one of those meter ids are
                // kept; otherwise every linked meter is loaded.
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    sql = sql + " and l.idslave in (select idfiders from t_schet where idschet in (" +
                          base.SubDevicesString + "))";
                }

                // The channel ordering makes Channels[0] the lowest channel, which is the only
                // meter GetRelayState asks about.
                sql += " order by channel";
                
                if (useDump)
                    WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);

                IDataReader reader = null;
                // The shared DBToolKit connection is reopened through OpenConnection and assigned
                // back before the select uses it.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);

                try
                {

                    reader = SQLQuery.Select(sql, DBToolKit.sqlConn, true);

                    while (reader.Read())
                    {
                        // Each Parse throws on a null or non-numeric column. This stops the loop
                        // and lands in the outer catch with a partial list. Flag columns count as
                        // true only when their text is exactly "1".
                        Channel c = new Channel()
                        {
                            idSlaveFider = Int32.Parse(reader["idSlave"].ToString()),
                            idSlaveMeter = Int32.Parse(reader["idSchet"].ToString()),
                            serial = UInt64.Parse(reader["serial"].ToString()),
                            type = Byte.Parse(reader["idTypeSchet"].ToString()),
                            drMeter = (reader["drmeter"].ToString() == "0") ? 15 : int.Parse(reader["drmeter"].ToString()),
                            period = Int32.Parse(reader["periodgr"].ToString()),
                            needAU = reader["needAU"].ToString() == "1",
                            needGR = reader["needGR"].ToString() == "1",
                            needSOB = reader["needSOB"].ToString() == "1",
                            needParam = reader["needParam"].ToString() == "1"
                        };

                        Channels.Add(c);
                    }

                    reader.Close();

                }
                finally
                {
                    // Closes the reader only when an exception skipped the normal Close above.
                    if (reader != null && !reader.IsClosed)
                        reader.Close();

                }

                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(String.Format(Properties.CommonResource.logMeterSelected, Channels.Count), this);


            }
            catch (Exception e)
            {
                // The error is only logged, so callers see whatever Channels holds and must check
                // its Count.
                WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, e);
            }

        }

        /// <summary>
        /// Sends one command and collects the reply. On success it returns true with every
        /// "DONE;\r\n" removed. On timeout or any exception it logs the error, sets result to an
        /// empty string and returns false, so callers never see partial text after a failure.
        /// </summary>
        private bool SendRequest(string func, out string result)
        {
            try
            {
                // The command is encoded with the configured CodePage and terminated with CRLF
                // before writing.
                comPort.Write(false, WriteTimeout, DelayHD, Encoding.GetEncoding(CodePage).GetBytes(func + "\r\n"));
                
                if (useDump) 
                    WWErrors.ToConsole("S-> " + func);

                DateTime startWaiting = DateTime.Now;
                
                result = "";

                // The timeout counts idle time, not total time. Each non-empty chunk resets
                // startWaiting. With ReadTimeout 3000 and a chunk arriving at 2500 ms, waiting
                // continues until 5500 ms, or longer while data keeps arriving.
                while ((DateTime.Now - startWaiting).TotalMilliseconds < ReadTimeout)
                {
                    string resp = comPort.Read(false, ReadTimeout, true);
                    if (!String.IsNullOrEmpty(resp)) startWaiting = DateTime.Now;
                    result += resp;
                    // Stops as soon as the accumulated text ends with the terminator, even if more
                    // could follow.
                    if (result.EndsWith("DONE;\r\n")) break;
                }

                if (useDump) WWErrors.ToConsole("R<- " + result);
                
                if (result.EndsWith("DONE;\r\n"))
                {
                    // Replace removes every occurrence of the terminator, not only the trailing
                    // one.
                    result = result.Replace("DONE;\r\n", "");
                    return true;
                }
                else
                {
                    // Thrown so that the catch below handles a missing terminator the same way as
                    // a port error.
                    throw new NoMessageException();
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt+Properties.CommonResource.cReadError, e);
                result = "";
                return false;
            }
        }


        /// <summary>
        /// Tries GETDATETIME up to repeat times and stops at the first success. It then loads
        /// channels whether or not the link answered. Auto-add runs only while isFirst and
        /// handshake are both true. handshake ends false if no channels remain; connection errors
        /// are logged rather than rethrown.
        /// </summary>
        public override void HandShake(int repeat)
        {
            handshake = false;

            try
            {
                string request = "", response = "";
                // With repeat of 0 or less, no request is sent and handshake stays false, but
                // channels are still loaded below.
                for (int i = 0; i < repeat; i++)
                {
                    request = "GETDATETIME";
                    if (!SendRequest(request, out response))
                    {
                        if (i == repeat - 1 && !string.IsNullOrEmpty(response))
                            throw new Exception(response);

                        if (!string.IsNullOrEmpty(response))
                            WWErrors.ToConsole(response);

                        continue;
                    }
                    handshake = true;
                    break;
                }

                // Runs even after all attempts failed, so Channels reflects the database on every
                // call.
                LoadChannels();

                // Without auto-add, an empty list ends the handshake at once. With auto-add on,
                // execution continues so the device's list can fill the database first.
                if (Channels.Count == 0 && !AutoAddMeters)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }


                if (isFirst && handshake)
                {
                    try
                    {
                        if (AutoAddMeters)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logAutoMeterListUpdate);
                            request = "METERS";
                            if (SendRequest(request, out response))
                            {
                                ArrayList mList = new ArrayList();
                                // Each METERS line is split on ";" with empty fields dropped.
                                // Field 0 is taken as serial and field 5 as version. A line with
                                // fewer than six non-empty fields throws, and the empty catch
                                // below ends the whole auto-add step without logging.
                                foreach (string meterS in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    string[] meter = meterS.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                    Dictionary<string, object> r = new Dictionary<string, object>() { { "serial", meter[0] }, { "version", meter[5] } };
                                    mList.Add(r);
                                }
                                HandleMeterList(mList);
                                // Reloads so meters just inserted by HandleMeterList become
                                // channels in this same handshake.
                                LoadChannels();
                            }
                        }
                        
                    }
                    catch { }
                }

                // Checked again after a possible auto-add. isFirst is cleared here only when at
                // least one channel exists, even if handshake is false.
                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                    handshake = false;
                }
                else isFirst = false;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cConnectionError, e);
            }
        }

        /// <summary>
        /// Only logs and clears the handshake flag; the port itself is not touched here.
        /// </summary>
        public override void Close()
        {
            WWErrors.ToConsole(Properties.CommonResource.logMeterClose.Trim() + " ", this);
            if (handshake)
            {
                handshake = false;
            }
        }

        /// <summary>
        /// Asks the device for its clock. After SendRequest strips "DONE;\r\n", a reply such as
        /// "&lt;time&gt;;\r\n" loses its ";\r\n" and the rest is parsed with MainVar.cDTime. Any
        /// failure is wrapped by WWErrors.CatchException with the date-time read caption.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                // Without a handshake the empty-message exception goes straight to the wrapping
                // catch.
                if (!handshake) throw new Exception("");

                string response;
                if (!SendRequest("GETDATETIME", out response))
                    throw new NoMessageException();

                return DateTime.ParseExact(response.Replace(";\r\n", ""), MainVar.cDTime, null);
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt+ ": " + Properties.CommonResource.cReadDateTimeError);
            }
                
        }

        /// <summary>
        /// Sends SETDATETIME with the new time formatted as MainVar.cDTime. It counts as success
        /// only when the reply is empty once the terminator is removed.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                if (!handshake) throw new Exception("");

                string request = "SETDATETIME;" + newTime.ToString(MainVar.cDTime), response;

                if (!SendRequest(request, out response))
                    throw new NoMessageException();

                // Any leftover reply text is treated as the device's error message and becomes the
                // exception text.
                if (response != "")
                    throw new Exception(response);

                WWErrors.ToConsole(Properties.CommonResource.logUspdRequestSyncSuccess);
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt+ ": " + Properties.CommonResource.cSyncTimeError);
            }
        }

        /// <summary>
        /// Loads daily energy totals for each meter with needAU, one day per request, from the day
        /// after the last stored billing date through today. Errors inside one meter are logged and
        /// the next meter is tried. The outer catch only sees failures outside that block, such as
        /// Channels being null.
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    if (!ch.needAU) continue;

                    try
                    {
                        // A last date of today or later means the meter is up to date and is
                        // skipped. Otherwise reading starts the next day, so a last date of the
                        // 10th starts at the 11th.
                        DateTime lastDateAu = GetLastDataBillingV2(ch.idSlaveMeter, 0);
                        if (lastDateAu >= DateTime.Today) continue;
                        lastDateAu = lastDateAu.AddDays(1);
                        WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + lastDateAu.ToString(), this);

                        while (lastDateAu <= DateTime.Now)
                        {

                            List<string> result = new List<string>();

                            // Start and end are both the same day, so each request covers a single
                            // day.
                            string request = String.Format("STATENERGY;{0};{1};{2}", ch.serial,
                                                                                         lastDateAu.ToString(MainVar.cDTime),
                                                                                         lastDateAu.ToString(MainVar.cDTime));

                            string response;
                            if (!SendRequest(request, out response))
                                throw new NoMessageException();

                            // An empty reply means no data for that day; the loop moves on without
                            // writing anything.
                            if (string.IsNullOrEmpty(response))
                            {
                                lastDateAu = lastDateAu.AddDays(1);
                                continue;
                            }
                            
                            // Rows are phases 1 to 4 at indexes 0 to 3. Column 0 holds the sum,
                            // and device tariff t is stored in column t + 1, so only tariffs 0 to
                            // 3 fit.
                            double?[,] dataAU = new double?[4, 5];

                            foreach (string energy in response.Split(new [] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (string.IsNullOrEmpty(energy)) continue;
                                
                                
                                string[] signs = energy.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                if (UInt64.Parse(signs[0]) != ch.serial) continue;

                                // Lines dated on any day other than the requested one are ignored.
                                if (DateTime.ParseExact(signs[4], MainVar.cDTime, null) != lastDateAu)
                                    continue;  

                                int tarif = Int32.Parse(signs[1]);
                                int ph = Int32.Parse(signs[2]);
                                // The device value is divided by 1000 before storing, so 1500
                                // becomes 1.5.
                                double val = (double.Parse(signs[3])) /1000;

                                int phase = 0;

                                // Codes 0 to 11 map to phase ph % 4 + 1, for example 6 to phase 3.
                                // Any other code leaves phase at 0, and the array index below
                                // throws, so that meter's remaining days are abandoned.
                                switch (ph)
                                {
                                    case 0:
                                    case 4:
                                    case 8:
                                        phase = 1;
                                        break;
                                    case 1:
                                    case 5:
                                    case 9:
                                        phase = 2;
                                        break;
                                    case 2:
                                    case 6:
                                    case 10:
                                        phase = 3;
                                        break;
                                    case 3:
                                    case 7:
                                    case 11:
                                        phase = 4;
                                        break;
                                }

                                // Adds rather than assigns, so several lines for the same phase
                                // and tariff are summed.
                                dataAU[phase - 1, tarif + 1] = (dataAU[phase - 1, tarif+1] ?? 0) + val;
                            }

                            // Column 0 of each phase becomes the sum of its tariff columns. For
                            // example, ph 0 tariff 0 value 1500 and ph 4 tariff 1 value 500 both
                            // land on phase 1, giving 1.5 and 0.5 and a sum of 2.0.
                            for(int i=1; i<=4; i++)
                                for (int j=1; j<=4; j++)
                                    if(dataAU[i-1, j] != null)
                                        dataAU[i - 1, 0] = (dataAU[i - 1,0] ?? 0) + dataAU[i - 1,j];

                            // The column index is passed as the tariff argument, so column 0, the
                            // sum, is stored as tariff 0. The example above writes "2.000" as
                            // tariff 0, "1.500" as tariff 1 and "0.500" as tariff 2, all for phase
                            // 1.
                            for (int phase = 1; phase <= 4; phase++)
                                for (int tarif = 0; tarif <= 3; tarif++)
                                {
                                    if (dataAU[phase - 1, tarif] != null)
                                        result.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" +
                                                                                    lastDateAu.ToString(MainVar.cDTime) + "', " +
                                                                                    ((double) dataAU[phase - 1, tarif]).ToString("F3") + ", 1, 1, " +
                                                                                    phase.ToString() + ", 8, " + tarif.ToString() + ", 255, 100, 0"));
                                }
                                
                            // Each day is written in its own batch; GetAuOK is set only when at
                            // least one row was produced.
                            if (result.Count > 0)
                            {
                                queryResult = result.ToArray();
                                ExecSqls();
                                GetAuOK = true;
                            }

                            lastDateAu = lastDateAu.AddDays(1);
                        }
                    }
                    catch (Exception e)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial + ") :" + e.Message);
                    }
                    
                }
            }
            catch (Exception e)
            {
                string errorStr = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, errorStr);
            }
        }

        /// <summary>
        /// Loads interval profile data for each meter with needGR, one day-long window per request,
        /// from the last stored point to now. This method has no per-meter catch, so one failure
        /// aborts every remaining meter and is rethrown with the profile-read caption.
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    if (!ch.needGR) continue;
                    DateTime lastDateGr = GetLastPointProfilV2(ch.idSlaveMeter, 0);


                    WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadProfileDataFromDate + lastDateGr.ToString(), this);
                    // A period of 0 throws DivideByZeroException here, which the outer catch
                    // rethrows.
                    int oneDayCnt = (24 * 60) / ch.period;

                    while (lastDateGr <= DateTime.Now)
                    {

                        List<string> result = new List<string>();

                        // The first window runs from the resume point to the next midnight; later
                        // windows start at midnight, so they cover whole days.
                        string request = String.Format("STATPOWERGRAFIC;{0};{1};{2}", ch.serial,
                                                                                     lastDateGr.ToString(MainVar.cDTime),
                                                                                     lastDateGr.Date.AddDays(1).ToString(MainVar.cDTime));

                        string response;
                        if (!SendRequest(request, out response))
                            throw new NoMessageException();

                        if (string.IsNullOrEmpty(response))
                        {
                            lastDateGr = lastDateGr.Date.AddDays(1);
                            continue;
                        }

                        // One row per interval of the day and one column per phase 1 to 4.
                        double?[,] dataGr = new double?[oneDayCnt, 4];

                        foreach (string energy in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (string.IsNullOrEmpty(energy)) continue;


                            string[] signs = energy.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (UInt64.Parse(signs[0]) != ch.serial) continue;

                            DateTime signTime = DateTime.ParseExact(signs[3], MainVar.cDTime, null); // время семпла
                            DateTime signDateTime = signTime.AddMinutes(-ch.period); // время получасовки

                            // Together with the next check, this keeps only interval starts inside
                            // the current window.
                            if (signDateTime < lastDateGr) continue;

                            if (signDateTime >= lastDateGr.Date.AddDays(1)) continue;

                            // This 1-based slot uses the inherited meterInterval, while the array
                            // size and the time written below use ch.period. With 30 minutes, a
                            // start of 10:00 gives 600 / 30 + 1 = 21. The index must not exceed
                            // oneDayCnt, or the assignment below throws.
                            int index = (signDateTime.Hour * 60 + signDateTime.Minute) / meterInterval + 1;

                            int ph = Int32.Parse(signs[1]);
                            double val = (double.Parse(signs[2])) / 1000;

                            int phase = 0;

                            // Same code-to-phase mapping as in LoadArchiveData; codes outside 0 to
                            // 11 make the index -1 and throw.
                            switch (ph)
                            {
                                case 0:
                                case 4:
                                case 8:
                                    phase = 1;
                                    break;
                                case 1:
                                case 5:
                                case 9:
                                    phase = 2;
                                    break;
                                case 2:
                                case 6:
                                case 10:
                                    phase = 3;
                                    break;
                                case 3:
                                case 7:
                                case 11:
                                    phase = 4;
                                    break;
                            }

                            dataGr[index - 1, phase - 1] = (dataGr[index - 1, phase - 1] ?? 0) + val;
                        }

                        // Only slots that received a value are written, so intervals the device
                        // did not report leave no row.
                        for (int i = 1; i <= oneDayCnt; i++)
                            for (int j = 1; j <= 4; j++)
                                if (dataGr[i - 1, j-1] != null)
                                {
                                    // Converts the slot back to its start time. Slot 21 with a
                                    // period of 30 is midnight plus 600 minutes, which is 10:00.
                                    DateTime dt = lastDateGr.Date.AddMinutes((i - 1)*ch.period);

                                    int energyClass = 0; 
                                    
                                    // Arguments are the fider, interval start, value with three
                                    // decimals, fixed flags, the phase, the fixed kind 29,
                                    // energyClass 0, fixed fields and the 1-based slot number
                                    // last.
                                    result.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" +
                                                                                dt.ToString(MainVar.cDTime) + "', " +
                                                                                ((double) dataGr[i - 1,j-1]).ToString("F3") + ", 1, 1, " +
                                                                                j.ToString() + ", 29, " + energyClass.ToString() + ", 255, 100, " +
                                                                                (i).ToString()));
                                }

                        if (result.Count > 0)
                        {
                            queryResult = result.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }

                        // Moves to the next midnight even when the window started mid-day.
                        lastDateGr = lastDateGr.Date.AddDays(1);
                    }
                }

            }
            catch (Exception e)
            {
                string errorStr = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(e, true, true, errorStr);
            }
        }

        /// <summary>
        /// Reads current measured values once per meter with needParam, asking for samples after
        /// the last stored one. The values go into an array of slots 1 to 21 and are written with
        /// AddToQuality. There is no per-meter catch, so one failure stops all remaining meters.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    if (!ch.needParam) continue;
                    
                    WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadEnergyParam, this);

                    DateTime lastDateSignal = GetLastDataMultim(ch.idSlaveMeter, 0);
                    // Adding one second keeps the already stored sample out of the reply.
                    // DateTime.MinValue is left as is, since adding to it would still mean
                    // "everything".
                    if (lastDateSignal != DateTime.MinValue) lastDateSignal = lastDateSignal.AddSeconds(1);
                    List<string> result = new List<string>();
                    string request = String.Format("STATCURRENTVALUES;{0};{1}", ch.serial,
                                                                                lastDateSignal.ToString(MainVar.cDTime));

                    string response;
                    if (!SendRequest(request, out response))
                        throw new NoMessageException();

                    if (!string.IsNullOrEmpty(response))
                        foreach (string signal in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (string.IsNullOrEmpty(signal)) continue;

                            // StringSplitOptions.None keeps empty fields, so positions stay fixed
                            // and an empty field simply means a missing value. Per the comments
                            // below, phases start at fields 2, 8 and 14, with six fields each in
                            // the order U, I, P, Q, F, cos.
                            string[] signs = signal.Split(new[] { ";" }, StringSplitOptions.None);

                            if (UInt64.Parse(signs[0]) != ch.serial) continue;
                            
                            DateTime signalTime = DateTime.ParseExact(signs[1], MainVar.cDTime, null);
                            if (signalTime < lastDateSignal) continue;
                            
                            // параметры для записи в базу
                            double?[] paramsQ = new double?[22];

                            // U
                            if (!string.IsNullOrEmpty(signs[2])) paramsQ[1] = (double.Parse(signs[2].ReplaceDecSeparator(""))) / 1000; //UA
                            // Voltage and current are divided by 1000 like the energy values
                            // elsewhere; P, Q and F below are stored unscaled.
                            if (!string.IsNullOrEmpty(signs[8])) paramsQ[2] = (double.Parse(signs[8].ReplaceDecSeparator(""))) / 1000; //UB
                            if (!string.IsNullOrEmpty(signs[14])) paramsQ[3] = (double.Parse(signs[14].ReplaceDecSeparator(""))) / 1000; //UC
                            
                            // I
                            if (!string.IsNullOrEmpty(signs[3])) paramsQ[19] = (double.Parse(signs[3].ReplaceDecSeparator(""))) / 1000;
                            if (!string.IsNullOrEmpty(signs[9])) paramsQ[20] = (double.Parse(signs[9].ReplaceDecSeparator(""))) / 1000;
                            if (!string.IsNullOrEmpty(signs[15])) paramsQ[21] = (double.Parse(signs[15].ReplaceDecSeparator(""))) / 1000;
                            
                            // Slots 4 to 6 are sqrt(a² + b²) of the phase's slot pair, with a
                            // missing one counted as 0. For values 3 and 4 this gives 5. The slot
                            // is written when either input is present.
                            if (paramsQ[1] != null || paramsQ[19] != null)
                                paramsQ[4] = Math.Sqrt(paramsQ[1].GetValueOrDefault() * paramsQ[1].GetValueOrDefault() + paramsQ[19].GetValueOrDefault() * paramsQ[19].GetValueOrDefault());

                            if (paramsQ[2] != null || paramsQ[20] != null)
                                paramsQ[5] = Math.Sqrt(paramsQ[2].GetValueOrDefault() * paramsQ[2].GetValueOrDefault() + paramsQ[20].GetValueOrDefault() * paramsQ[20].GetValueOrDefault());
                            if (paramsQ[3] != null || paramsQ[21] != null)
                                paramsQ[6] = Math.Sqrt(paramsQ[3].GetValueOrDefault() * paramsQ[3].GetValueOrDefault() + paramsQ[21].GetValueOrDefault() * paramsQ[21].GetValueOrDefault());

                            // P
                            if (!string.IsNullOrEmpty(signs[4])) paramsQ[11] = double.Parse(signs[4].ReplaceDecSeparator(""));
                            if (!string.IsNullOrEmpty(signs[10])) paramsQ[12] = double.Parse(signs[10].ReplaceDecSeparator(""));
                            if (!string.IsNullOrEmpty(signs[16])) paramsQ[13] = double.Parse(signs[16].ReplaceDecSeparator(""));
                            
                            // Q
                            if (!string.IsNullOrEmpty(signs[5])) paramsQ[8] = double.Parse(signs[5].ReplaceDecSeparator(""));
                            if (!string.IsNullOrEmpty(signs[11])) paramsQ[9] = double.Parse(signs[11].ReplaceDecSeparator(""));
                            if (!string.IsNullOrEmpty(signs[17])) paramsQ[10] = double.Parse(signs[17].ReplaceDecSeparator(""));
                            
                            // F
                            double? F1 = null, F2 = null, F3 = null;

                            if (!string.IsNullOrEmpty(signs[6])) F1 = double.Parse(signs[6].ReplaceDecSeparator(""));
                            if (!string.IsNullOrEmpty(signs[12])) F2 = double.Parse(signs[12].ReplaceDecSeparator(""));
                            if (!string.IsNullOrEmpty(signs[18])) F3 = double.Parse(signs[18].ReplaceDecSeparator(""));

                            // Frequency goes to a single slot, taking the first phase that
                            // reported one.
                            paramsQ[7] = F1 ?? F2 ?? F3;

                            // cos (F)
                            if (!string.IsNullOrEmpty(signs[7])) paramsQ[14] = Math.Acos(double.Parse(signs[7].ReplaceDecSeparator(""))) / Math.PI * 180;
                            if (!string.IsNullOrEmpty(signs[13])) paramsQ[15] = Math.Acos(double.Parse(signs[13].ReplaceDecSeparator(""))) / Math.PI * 180;
                            if (!string.IsNullOrEmpty(signs[19])) paramsQ[16] = Math.Acos(double.Parse(signs[19].ReplaceDecSeparator(""))) / Math.PI * 180;


                            // Slot 0 is never filled, and slots 17 and 18 are never set above, so
                            // at most 19 rows are written per sample.
                            for (int i = 1; i <= 21; i++)
                                if (paramsQ[i] != null)
                                {
                                    result.Add(MainVar.MakeExecSQL("AddToQuality", ch.idSlaveFider + ",'" +
                                                                                   signalTime.ToString(MainVar.cDTime) + "'," +
                                                                                   i.ToString() + "," +
                                                                                   ((double)paramsQ[i]).ToString("F5")));
                                }
                        }

                    // All samples for one meter go out as a single batch.
                    if (result.Count > 0)
                    {
                        queryResult = result.ToArray();
                        ExecSqls();
                    }
                }

            }
            catch (Exception e)
            {
                string errorStr = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(e, true, true, errorStr);
            }
        }

        /// <summary>
        /// Maps a log event number and its attribute to a stored event code, usually an odd/even
        /// pair. Events 1, 14 and 15 pick their code by comparing the attribute with 21; events 6
        /// to 8 ignore it; the others compare with 0. Unknown events return -1, which
        /// LoadLogEventData drops because it keeps only positive codes.
        /// </summary>
        private int GetSobCode(int sob, int attr)
        {
            switch (sob)
            {
                case  0: return (attr==0) ? 1 : 2;      // 1 - открытие крышки
                case  1: return (attr==21) ? 4 : 3;     // 2 - открытие клемной крышки
                case  2: return (attr==0) ? 6 : 5;      // 3 - магнитное воздействие
                case  3: return (attr==0) ? 8 : 7;      // 4 - питание основной цепи
                case  4: return (attr==0) ? 10 : 9;     // 5 - снижение напряжения
                case  5: return (attr==0) ? 12 : 11;    // 6 - превышение напряжения уровень 1
                case  6: return 13;                     // 7 -    "      "       "    "    2
                case  7: return 14;                     // 8 -    "      "       "    "    3
                case  8: return 15;                     // 9 -    "      "       "    "    4
                case  9: return (attr==0) ? 17 : 16;    // 10 - потеря фазы
                case 10: return (attr==0) ? 19 : 18;    // 11 - обрыв нейтрали
                case 11: return (attr==0) ? 21 : 20;    // 12 - обратное чередование фаз
                case 12: return (attr==0) ? 23 : 22;    // 13 - обратное направление мощности по фазам
                case 13: return (attr==0) ? 25 : 24;    // 14 - небаланс токов фаз
                case 14: return (attr==21) ? 27 : 26;   // 15 - действие внешнего поля выше допустимого
                case 15: return (attr==21) ? 29 : 28;   // 16 - счетчик выключен из сети
                default: return -1;
            }
        }

        /// <summary>
        /// Maps events 16 and 19 with phases 0 to 2 to a begin code and an end code one higher; for
        /// example event 19, phase 1 gives 38 to begin and 39 to end. Other phases or events return
        /// -1.
        /// </summary>
        private int GetSobCode2(int sob, int phase, int attr, bool isBegin)
        {
            // When the low two bits of attr are 1 or 3, the event produces no code at all.
            int t = attr & 3;

            if (t == 1 || t == 3) return -1;

            if (sob == 16)
            {
                if (phase == 0) return (!isBegin) ? 31 : 30;
                else if (phase == 1) return (!isBegin) ? 33 : 32;
                else if (phase == 2) return (!isBegin) ? 35 : 34;
            }

            if (sob == 19)
            {
                if (phase == 0) return (!isBegin) ? 37 : 36;
                else if (phase == 1) return (!isBegin) ? 39 : 38;
                else if (phase == 2) return (!isBegin) ? 41 : 40;
            }
            return -1;
        }

        /// <summary>
        /// Reads the device log for each meter with needSOB, asking for entries after the last
        /// stored journal date. Each reply line becomes up to two AddToLog rows, one for the begin
        /// time and one for the end. A parse error on any line aborts all remaining meters, because
        /// there is no per-meter catch.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    if (!ch.needSOB) continue;
                    DateTime lastDateJurnal = GetLastDataJurnal(ch.idSlaveMeter, 0);


                    WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadLogEventData, this);

                    List<string> result = new List<string>();

                    // The "*" field is sent as is, between the serial and the start date.
                    string request = String.Format("STATMETERLOG;{0};*;{1}", ch.serial, lastDateJurnal.ToString(MainVar.cDTime));


                    string response;
                    if (!SendRequest(request, out response))
                        throw new NoMessageException();

                    if (!string.IsNullOrEmpty(response))
                        foreach (string sob in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (string.IsNullOrEmpty(sob)) continue;

                            string[] signs = sob.Split(new[] { ";" }, StringSplitOptions.None);

                            if (UInt64.Parse(signs[0]) != ch.serial) continue;

                            int nsob = Int32.Parse(signs[1]);

                            DateTime signalTimeOn = DateTime.MinValue;
                            DateTime signalTimeOff = DateTime.MinValue;
                            int codeOn = 0;
                            int codeOff = 0;

                            // Event numbers not listed below leave codeOn and codeOff at 0, so
                            // their lines produce no rows.
                            switch (nsob)
                            {
                                case 0:
                                case 2:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 7:
                                case 8:
                                case 9:
                                case 10:
                                    signalTimeOn = DateTime.ParseExact(signs[2], MainVar.cDTime, null);
                                    int attr0 = Int32.Parse(signs[3]);
                                    codeOn = GetSobCode(nsob, attr0);
                                    break;
                                case 1:
                                case 11:
                                case 12:
                                case 13:
                                case 14:
                                case 15:
                                    signalTimeOn = DateTime.ParseExact(signs[2], MainVar.cDTime, null);
                                    // The conditional operator binds looser than <<, so each of
                                    // fields 3 to 5 contributes 1 when empty and the parsed value
                                    // times 4 otherwise. Fields "2", "3" and "" give 8 + 12 + 1 =
                                    // 21, which GetSobCode compares against for events 1, 14 and
                                    // 15.
                                    int attrT = (String.IsNullOrEmpty(signs[3]) ? 1 : Int32.Parse(signs[3]) << 2) + 
                                                (String.IsNullOrEmpty(signs[4]) ? 1 : Int32.Parse(signs[4]) << 2) + 
                                                (String.IsNullOrEmpty(signs[5]) ? 1 : Int32.Parse(signs[5]) << 2);
                                    codeOn = GetSobCode(nsob, attrT);
                                    break;
                                case 16: // один
                                case 19: // все
                                    // For these events, field 2 is the phase, field 3 the
                                    // attribute, field 4 the begin time and field 5 an optional
                                    // end time.
                                    signalTimeOn = DateTime.ParseExact(signs[4], MainVar.cDTime, null);
                                    int phase = Int32.Parse(signs[2]);
                                    int attr = Int32.Parse(signs[3]);
                                    codeOn = GetSobCode2(nsob, phase, attr, true);
                                    if (!string.IsNullOrEmpty(signs[5]))
                                    {
                                        signalTimeOff = DateTime.ParseExact(signs[5], MainVar.cDTime, null);
                                        codeOff = GetSobCode2(nsob, phase, attr, false);
                                    }
                                    break;
                            }

                            // Only entries newer than the last stored journal date and with a
                            // positive code are written. The time is formatted with milliseconds
                            // (cDTimeMiSec), unlike the other tables.
                            if (signalTimeOn > lastDateJurnal && codeOn > 0)
                                result.Add(MainVar.MakeExecSQL("AddToLog", ch.idSlaveFider + ", '" +
                                                                           signalTimeOn.ToString(MainVar.cDTimeMiSec) +
                                                                           "'," + codeOn.ToString()));

                            if (signalTimeOff > lastDateJurnal && codeOff > 0)
                                result.Add(MainVar.MakeExecSQL("AddToLog", ch.idSlaveFider + ", '" +
                                                                           signalTimeOff.ToString(MainVar.cDTimeMiSec) +
                                                                           "'," + codeOff.ToString()));
                        }

                    if (result.Count > 0)
                    {
                        queryResult = result.ToArray();
                        ExecSqls();

                    }
                }



            }
            catch (Exception e)
            {
                string errorStr = Capt + Properties.CommonResource.cReadEventsError;
                throw WWErrors.CatchException(e, true, true, errorStr);
            }
        }


        /// <summary>
        /// Reads quality samples for each meter with needParam, day by day, from the last stored
        /// quality point for this port up to now. Each sample's two code fields go through
        /// STK_10X.GetECCode, and only non-negative results are stored with AddToQuality.
        /// </summary>
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
            try
            {
                foreach (Channel ch in Channels)
                {
                    if (!ch.needParam) continue;
                    
                    WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadQualityParams, this);


                    // Unlike the other resume lookups, this one passes PortID rather than 0.
                    DateTime lastDateSignal = GetLastDataQualityParam(ch.idSlaveMeter, PortID);

                    // Quality data is fetched in day-long windows, from the resume point to the
                    // next midnight. The cursor then advances to that midnight, so later windows
                    // cover whole days.
                    while (lastDateSignal <= DateTime.Now)
                    {
                        List<string> result = new List<string>();
                        string request = String.Format("STATSECONDPROFILE;{0};*;{1};{2}", ch.serial,
                                                                                          lastDateSignal.ToString(MainVar.cDTime),
                                                                                          lastDateSignal.Date.AddDays(1).ToString(MainVar.cDTime));
                        string response;
                        if (!SendRequest(request, out response))
                            throw new NoMessageException();

                        // An empty reply skips to the next midnight without writing.
                        if (string.IsNullOrEmpty(response))
                        {
                            lastDateSignal = lastDateSignal.Date.AddDays(1);
                            continue;
                        }
                        
                        foreach (string signal in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (string.IsNullOrEmpty(signal)) continue;

                            string[] signs = signal.Split(new[] { ";" }, StringSplitOptions.None);

                            if (UInt64.Parse(signs[0]) != ch.serial) continue;

                            // Field 4 is the sample time; fields 2 and 3 are the code pair, and
                            // field 5 is the value.
                            DateTime signalTime = DateTime.ParseExact(signs[4], MainVar.cDTime, null);
                            if (signalTime < lastDateSignal) continue;

                            int ecode1 = Int32.Parse(signs[2]);
                            int ecode2 = Int32.Parse(signs[3]);
                            double eval = double.Parse(signs[5].ReplaceDecSeparator(""));

                            int ecode = STK_10X.GetECCode(ecode1, ecode2);

                            // A negative code from GetECCode drops the sample.
                            if (ecode >= 0)
                            {
                                result.Add(MainVar.MakeExecSQL("AddToQuality", ch.idSlaveFider +  ",'" +
                                                                                signalTime.ToString(MainVar.cDTime) + "'," +
                                                                                ecode.ToString() + "," +
                                                                                eval.ToString()));
                            }

                        }

                        if (result.Count > 0)
                        {
                            queryResult = result.ToArray();
                            ExecSqls();
                        }

                        lastDateSignal = lastDateSignal.Date.AddDays(1);

                    }
                }

            }
            catch (Exception e)
            {
                string errorStr = Capt + ": " + Properties.CommonResource.cQPReadError;
                throw WWErrors.CatchException(e, true, true, errorStr);
            }
        }

        /// <summary>
        /// Reports the relay state of the first channel only, asking METERS for its serial. It
        /// returns field 2 of the matching line when that is 0 or 1, and -1 for larger values, a
        /// failed request, no matching line or any exception, including an empty or null Channels.
        /// </summary>
        public override int GetRelayState()
        {
            try
            {
                string response;
                if (!SendRequest("METERS;" + ((Channel)Channels[0]).serial.ToString(), out response))
                    return -1;

                foreach (string meterS in response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] meter = meterS.Split(new[] { ";" }, StringSplitOptions.None);
                    if (UInt64.Parse(meter[0]) == ((Channel)Channels[0]).serial)
                    {
                        int rState = int.Parse(meter[2]);
                        // Only values above 1 map to -1; a negative parsed value is returned
                        // unchanged.
                        if (rState > 1) return -1;
                        return rState;
                    }
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Switches the relay of every loaded meter to the given state with one CONTACTORSTATE
        /// request each. It does nothing unless SubDevices is configured and state is 0 or 1. The
        /// first failed request or non-empty reply stops the loop and is rethrown with the relay
        /// error caption, so earlier meters may already have switched.
        /// </summary>
        public override void SetRelayState(int state)
        {
            WWErrors.ToConsole(Capt+": Установка состояния реле счетчиков");

            if (SubDevices == null || SubDevices.Count == 0) return;

            if (state !=1 && state != 0) return;

            try
            {
                foreach (Channel ch in Channels)
                {
                    
                    string request = String.Format("CONTACTORSTATE;{0};{1}", ch.serial, state);

                    string response;
                    if (!SendRequest(request, out response))
                        throw new NoMessageException();

                    if (response != "")
                        throw new Exception(response);
                }
                
                
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt+" "+Properties.CommonResource.cSetRelayStateError);
            }
        }

        
        #region Автоматическое добавление приборов

        /// <summary>
        /// Registers each reported meter that is not yet active in the database. Entries whose
        /// serial is empty or not an unsigned integer are logged and skipped, and errors on one
        /// entry do not stop the others.
        /// </summary>
        private void HandleMeterList(ArrayList mList)
        {
            if (mList == null || mList.Count == 0) return;

            // Looked up once, so every new meter's tree node hangs under the same parent.
            int requsterNodeId = GetRootNodeForDCUMeters();

            foreach (Dictionary<string, object> meter in mList)
            {
                try
                {
                    string serial = meter["serial"].ToString().Trim();
                    UInt64 serialLong;

                    if (serial != "" && UInt64.TryParse(serial, out serialLong))
                    {
                        // Re-serializing the parsed number drops leading zeros, so "000123" is
                        // compared and stored as "123".
                        serial = serialLong.ToString();
                    }
                    else
                    {
                        WWErrors.ToConsole("Error: incorrect serial="+meter["serial"]?.ToString() + " version=" + meter["version"]?.ToString());
                        continue;
                    }

                    int idDev = 108; //Telecart
                    int idTypeDev = 108;

                    if (meter["version"].ToString() == "100")
                    {
                        idTypeDev = 108;
                    }
                    else
                    {
                        idTypeDev = 108;
                    }

                    // AddMeter runs only when no active meter has this serial and subtype. A
                    // duplicate later in the same list finds the row just inserted and is not
                    // added twice.
                    if (ModuleDB.SelectScalar("select idschet from t_schet where serial={0} and idsubtypeschet={1} and dt_end is null",
                                                                   serial, idTypeDev) == null)
                    {
                        AddMeter(meter, IdFider, idDev, idTypeDev, requsterNodeId);
                    }
                }
                catch (Exception e)
                {
                    // The log reads the "serial" and "version" keys, which the dictionaries built
                    // in HandShake always carry.
                    WWErrors.ToConsole(Properties.CommonResource.cError + " " + Properties.CommonResource.cbAutoRefresh + " "
                                       + meter["serial"]?.ToString() + " " + meter["version"]?.ToString()+ " :" + e.Message);
                }
            }
        }



        /// <summary>
        /// Inserts a new fider, a meter under it, two configuration tree nodes and a link from
        /// masterId, then returns the new meter id. It returns -1 without touching the database
        /// when the serial is not an unsigned integer. Fider and meter ids come from max + 1
        /// queries taken before the inserts.
        /// </summary>
        public static int AddMeter(Dictionary<string, object> meter, int masterId, int idTypeSchet, int idUserTypeSchet, int confTreeNodeId)
        {
            string serial = meter["serial"].ToString();

            UInt64 serialLong;

            if (UInt64.TryParse(serial, out serialLong))
            {
                serial = serialLong.ToString();
            }
            else return -1;

            WWErrors.ToConsole(Properties.CommonResource.mnAddMeter.TrimEnd() +  " serial=" + 
                                            serial + " vers=" + meter["version"]?.ToString());

            object newIdFider = ModuleDB.SelectScalar(sqlSelMaxId, new object[] { "idfiders", "t_fiders" });
            object newIdMeter = ModuleDB.SelectScalar(sqlSelMaxId, new object[] { "idschet", "t_schet" });

            // Subtracting Day - 1 days gives the first of the current month; on the 17th it
            // subtracts 16. That date becomes the fider's data_set and the meter's dt_start.
            string dtStr = MainVar.DateToDateTimeFormat(DateTime.Today.AddDays(-DateTime.Today.Day + 1));

            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, newIdFider,
                                                                "Auto_" + serial,
                                                                dtStr));


            // idTypeSchet goes to idtypeschet and idUserTypeSchet to idsubtypeschet. The other
            // placeholders fix idgrcom at 40, isactive at 1, descr empty and callnum null.
            ModuleDB.ExecNonQuery(String.Format(sqlInsertMeter, new object[] { newIdMeter, newIdFider,
                                                                    idTypeSchet, 40, serial, dtStr, 1, "", "null", idUserTypeSchet }));

            object newIdConfTree = ModuleDB.SelectScalar(sqlSelMaxId, new object[] { "idnode", "t_conftree" });

            // The fider's node sits under confTreeNodeId and uses its own id as sort number.
            ModuleDB.ExecNonQuery(String.Format(sqlInsertConfTree, newIdConfTree,
                                                                   confTreeNodeId,
                                                                   "FIDER",
                                                                   "Auto_" + serial,
                                                                   newIdFider,
                                                                   newIdConfTree));
            // The meter's node is a child of the fider's node. Its id is computed inside the
            // insert by a subquery, and its sort number is the fider node's id plus one.
            ModuleDB.ExecNonQuery(String.Format(sqlInsertConfTree, "(select max(idnode) + 1 from t_conftree)",
                                                                   newIdConfTree,
                                                                   "METER",
                                                                   serial,
                                                                   newIdMeter,
                                                                   (int)newIdConfTree + 1));

            // Добавление прибора в опрос
            ModuleDB.ExecNonQuery(String.Format(sqlInsertPortLink,
                                                masterId,
                                                (int)newIdFider
                                     ));

            // Runs last, once the meter row exists.
            InsertMeterExtParam((int)newIdMeter);

            return (int)newIdMeter;
        }

        public static void InsertMeterExtParam(int meterId)
        {
        }


        #endregion
    }


}
