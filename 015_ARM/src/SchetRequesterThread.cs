/*
 * Runs one polling pass for a request point on its own thread and then the database calculations
 * that follow it. ThreadFunc finds the RPoint from the port id at index 0 of an ArrayList
 * parameter, opens a session, and calls SMSCycle for mode 7 points or MeterCycle for all others.
 * MeterCycle gets its device objects from InitMeters, which reads v_Meters rows. It runs connect,
 * handshake, clock and read steps per device over one shared Connect, retrying up to con.RepeatCnt
 * times. It then runs a chain of calculations per device: Gr from Pakaz, fills, Gr30 copies,
 * autoread rebuilds, prognoses, saldo and script tasks, most of them also walking slave fiders
 * through t_FiderLink. State lives in static members such as DBToolKit.sqlConn, MainVar.localDM,
 * FuncClass.rPointList and the Lists tables, which InitXml fills from Data/ListFiles.xml.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// Each instance only owns the thread it starts; every other member is static, so all state of
    /// a pass lives in local variables or in the shared static objects of other classes.
    /// </summary>
    public class SchetRequesterThread
    {
        
        /// <summary>
        /// Forwards to ecLogger.SendMessage; here it is used once, in ThreadFunc's finally block,
        /// to tell MainForm.Tmpp that a pass has ended.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) { return ecLogger.SendMessage(hWnd, Msg, wParam, lParam); }
        /// <summary>
        /// Message code posted with zero wParam and lParam when a pass ends.
        /// </summary>
        public static int WM_METERS_DONE = 2003;

        /// <summary>
        /// Name used in two places: as a t_nodeparam paramdenom on the fider node in MeterCycle's
        /// supply check, and as a FiderParam key in ExecuteScripts' filter for journal scripts.
        /// </summary>
        private static string cSupplyMonitoring = "SupplyMonitoring";

        /// <summary>
        /// Thread created and started in the constructor. ThreadFunc and MeterCycle both catch
        /// ThreadAbortException, so an abort ends the pass through their abort branches.
        /// </summary>
        public Thread thread;

        /// <summary>
        /// param must be an ArrayList whose element 0 parses as an int port id that exists in
        /// FuncClass.rPointList, because ThreadFunc reads these before its try block. Later
        /// elements select devices and their option lists for InitMeters.
        /// </summary>
        public SchetRequesterThread(Object param)
        {
            thread = new Thread(new ParameterizedThreadStart(ThreadFunc));
            thread.Start(param);
        }
        /// <summary>
        /// Passes the current thread's Name to the Object overload as its parameter.
        /// </summary>
        public static void ThreadFunc()
        {
           ThreadFunc(Thread.CurrentThread.Name);
        }

        /// <summary>
        /// Thread body for one request point. It takes a session id, encodes it into the thread
        /// name, and for remote runs attaches a SpecLog watcher to the current log file. It then
        /// polls. The finally block writes the end-of-port DB log and, for automatic or reserve
        /// runs, a ReqPointFinished event with the duration. It stops the watcher, posts
        /// WM_METERS_DONE and clears point.Connect.
        /// </summary>
        public static void ThreadFunc(Object param)
        {
            // Applies the configured language before any Properties.CommonResource text is built
            // in this pass.
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            // res is the pass result written to the end-of-port log; subres lets MeterCycle report
            // NoMetersFound so the finished event can be left out.
            ecErrors res = ecErrors.NO_ERRORS;
            ecErrors subres = ecErrors.NO_ERRORS;
            // -1 marks "no session yet"; if GetSessionId throws, the finally block writes neither
            // the end log nor the work event.
            int id_session = -1;
            int port = int.Parse(((ArrayList)param)[0].ToString());
            // Find returns null for an unknown port, and point is dereferenced on the next line
            // outside the try block.
            RPoint point = FuncClass.rPointList.Find(x => x.ID == port);
            Common.SpecLog meterSpecLog = null;
            // Run type and start time are captured before the pass, so the finally block uses the
            // type the pass began with and can report the elapsed seconds.
            RPoint.PointRunType startRunType = point.RunType;
            DateTime startTime = DateTime.Now;
            try
            {
                // The session id is taken inside the try, so the exit handling below can tell from
                // id_session whether it was obtained.
                id_session = FuncClass.GetSessionId();
                string name = point.Name;
                // The four fields are, in order, session id, port id, point name and sort number.
                Thread.CurrentThread.Name = id_session.ToString() + "\u0002" + port.ToString() + "\u0002" + name + "\u0002" + point.SortNum; //разделили специальным символом для анализа в главном потоке

                // Only remote runs get a SpecLog, bound to the file GetLogName(0) in the logger's
                // path and tagged as a Requester task for this session.
                if (point.RunType == RPoint.PointRunType.Remote)
                {
                    string logPath = WWErrors.Logger.GetLogPath();
                    string filePath = logPath+Path.DirectorySeparatorChar+WWErrors.Logger.GetLogName(0);
                    DM specdm = null;
                    // With PG a separate DM is created and connected for the watcher; if that
                    // throws, SpecLog gets null instead of the pass being aborted. Other database
                    // types hand it MainVar.localDM.
                    if (Config.Instance.DB_TYPE == "PG")
                    {
                        try
                        {
                            specdm = new DM();
                            specdm.Connect(null);
                        }
                        catch
                        {
                            specdm = null;
                        }
                    }
                    else
                    {
                        specdm = MainVar.localDM;
                    }
                    meterSpecLog = new Common.SpecLog(Common.TaskType.Requester, id_session, filePath, specdm);
                    string spexc;
                    // A failed StartWatching is only reported with its exception text; the pass
                    // continues without watching.
                    if (!meterSpecLog.StartWatching(out spexc))
                    {
                        WWErrors.ToConsole("SpecLog.StartWatching exception: " + spexc);
                    }
                }
                
                // Two separator lines, the product version with the HASP info, and the sector and
                // host name open each pass in the console log.
                WWErrors.ToConsole("----------------------------------------------------------------------------------------------------");
                WWErrors.ToConsole("----------------------------------------------------------------------------------------------------");
                WWErrors.ToConsole(Properties.CommonResource.logVersion + " " + Application.ProductVersion + ". " + Properties.CommonResource.cHaspInfo + " " + MainVar.HaspInfo);
                WWErrors.ToConsole(Properties.CommonResource.cSector + " " + ModuleDB.GetSectorName(Config.Instance.sector) + ". " + Properties.CommonResource.cServer + " " + Dns.GetHostName() + ".");
                
                FuncClass.SetDecSeparator(".");
                // Start-of-port DB log entry; the finally block writes the matching EndRequestPort
                // entry with the numeric result.
                WWErrors.ToDbLog("", id_session, port, MainVar.DbLogMessageType.StartRequestPort, 0);
                // Mode 7 sends an SMS command instead of polling meters. For other modes,
                // IsPingMode selects readMode 3, which MeterCycle turns into InitMeters mode 0 and
                // uses to clear every read flag.
                if (point.Mode == 7)
                {
                    SMSCycle(id_session, point, out res);
                }
                else
                {
                    MeterCycle((ArrayList)param, id_session, port, point.IsPingMode ? (byte)3 : (byte)0, out res, out subres);
                }
            }
            catch (ThreadAbortException)
            {
                // An abort leaves quietly, without RequestFail or a log entry; the finally block
                // still runs.
                return;
            }
            catch (Exception exp)
            {
                // Any other failure is logged with the current res, and FuncClass.RequestFail is
                // told with the current time before the finally block runs.
                WWErrors.ToConsole(Properties.CommonResource.logRequestCriticalError, exp, res);
                FuncClass.RequestFail(port, DateTime.Now);
                return;
            }
            finally
            {
                // The end log and the work event need a session id, so nothing is written when
                // GetSessionId never succeeded.
                if (id_session != -1)
                {
                    WWErrors.ToDbLog("", id_session, port, MainVar.DbLogMessageType.EndRequestPort, (int)res);
                    if (startRunType == RPoint.PointRunType.Automatic || startRunType == RPoint.PointRunType.Reserv)
                    {
                        // Connection types 5 and 6, and passes that found no meters, write no
                        // ReqPointFinished event. The duration is written with a point as decimal
                        // separator, so 12,5 seconds under a comma culture becomes "12.5".
                        if (point.ConnectionType != 5 && point.ConnectionType != 6 && subres != ecErrors.NoMetersFound)
                        {
                            MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                    MainVar.WorkEventType.ReqPointFinished, port, 0, (DateTime.Now - startTime).TotalSeconds.ToString().Replace(",", "."), ((int)res).ToString());
                        }
                    }
                }

                // The watcher exists only for remote runs, so it is stopped only when it was
                // created.
                if (meterSpecLog != null)
                {
                    meterSpecLog.StopWatching();
                }

        	    // Posted after both the normal and the failure paths of the try block, so the main
        	    // form learns that this thread is done.
        	    SendMessage(MainForm.Tmpp, WM_METERS_DONE, new IntPtr(0), new IntPtr(0));
                // Clears the connection kept on the point. MeterCycle reuses an existing
                // point.Connect only for a single NetworkPortUdp with a UdpModem.
                point.Connect = null;
            }
        }
        /// <summary>
        /// Reloads one of three Lists tables from a parameter XML file. type 0 fills
        /// HTXmlParamAlphaClass, 1 fills HTXmlParamEAlpha1_1Class and 2 fills
        /// HTXmlParamEAlpha1_0Class. Any other value clears nothing and adds nothing, though the
        /// file is still read. Each Param element is deserialized as ABBXmlParamClass and keyed by
        /// its IdParameter attribute.
        /// </summary>
        private static void SerializeParamABB(string filename, int type)
        {
            // The target table is cleared first, so a reload replaces its content instead of
            // adding to it.
            if (type == 0)
                Lists.HTXmlParamAlphaClass.Clear();
            if (type == 1)
                Lists.HTXmlParamEAlpha1_1Class.Clear();
            if (type == 2)
                Lists.HTXmlParamEAlpha1_0Class.Clear();

            // One serializer is built per call and reused for every Param element of the file.
            System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(ABBXmlParamClass));
            XmlReader str = null;
            try
            {
                // A null XmlResolver stops the reader from fetching external entities or DTDs
                // named in the file.
                str = new XmlTextReader(filename) { XmlResolver = null };
                while (str.Read())
                {
                    // C# evaluates arguments left to right, so the IdParameter attribute is read
                    // while the reader is still on the Param start tag, before Deserialize
                    // consumes the element.
                    if (str.NodeType == XmlNodeType.Element && str.Name == ("Param"))
                    {
                        if (type == 0)
                            Lists.HTXmlParamAlphaClass.Add(str.GetAttribute("IdParameter"), reader.Deserialize(str));
                        if (type == 1)
                            Lists.HTXmlParamEAlpha1_1Class.Add(str.GetAttribute("IdParameter"), reader.Deserialize(str));
                        if (type == 2)
                            Lists.HTXmlParamEAlpha1_0Class.Add(str.GetAttribute("IdParameter"), reader.Deserialize(str));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing file, is wrapped with a message that names the
                // meter family and rethrown; InitXml catches it, logs it and returns false.
                string msg = Properties.CommonResource.cInitMeterError + " АВВ";
                throw WWErrors.CatchException(e, false, true, msg);
            }
            finally
            {
                // The reader is closed on both success and failure.
                if (str != null)
                    str.Close();
            }
        }
        
        /// <summary>
        /// Same scheme as SerializeParamABB for one table: HTXmlParamKitSL1Class is cleared and
        /// refilled with KitSL1XmlParamClass objects keyed by IdParameter.
        /// </summary>
        private static void SerializeParamKitSL1(string filename)
        {
            Lists.HTXmlParamKitSL1Class.Clear();
            XmlSerializer reader = new XmlSerializer(typeof(KitSL1XmlParamClass));
            XmlReader str = null;
            try
            {
                str = new XmlTextReader(filename) { XmlResolver = null };
                while (str.Read())
                {
                    if (str.NodeType == XmlNodeType.Element && str.Name == ("Param"))
                    {
                        Lists.HTXmlParamKitSL1Class.Add(str.GetAttribute("IdParameter"), reader.Deserialize(str));
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are rethrown with the KitSL1 label, which stops InitXml at this file.
                string msg = Properties.CommonResource.cInitMeterError + " KitSL1";
                throw WWErrors.CatchException(e, false, true, msg);
            }
            finally
            {
                if (str != null)
                    str.Close();
            }
        }
        
        /// <summary>
        /// Hands the file to IndAddr.Init and swallows any exception, so a bad Indigo file is
        /// silent and does not stop InitXml from loading the files listed after it.
        /// </summary>
        private static void SerializeParamIndigo(string filename)
        {
            try
            {
                IndAddr.Init(filename);
            }
            catch { }
        }
        /// <summary>
        /// Refills HTXmlABBEA1_1Class with ABBXmlClass objects read from Class elements and keyed
        /// by their IdName attribute. Errors are wrapped and rethrown as in SerializeParamABB.
        /// </summary>
        private static void SerializeEA1_1(string filename)
        {
            Lists.HTXmlABBEA1_1Class.Clear();
            XmlSerializer reader = new XmlSerializer(typeof(ABBXmlClass));
            try
            {
                XmlReader str = new XmlTextReader(filename) { XmlResolver = null };
                while (str.Read())
                {
                    if (str.NodeType == XmlNodeType.Element && str.Name == ("Class"))
                    {
                        // IdName is read before Deserialize moves the reader past the element,
                        // since arguments are evaluated left to right.
                        Lists.HTXmlABBEA1_1Class.Add(str.GetAttribute("IdName"), reader.Deserialize(str));
                    }
                }
            }
            catch (Exception e)
            {
                string msg = Properties.CommonResource.cInitMeterError + " АВВ EAlpha1_1";
                throw WWErrors.CatchException(e, false, true, msg);
            }
        }
        /// <summary>
        /// Same as SerializeEA1_1, but for HTXmlABBEA1_0Class.
        /// </summary>
        private static void SerializeEA1_0(string filename)
        {
            Lists.HTXmlABBEA1_0Class.Clear();
            XmlSerializer reader = new XmlSerializer(typeof(ABBXmlClass));
            try
            {
                XmlReader str = new XmlTextReader(filename) { XmlResolver = null };
                while (str.Read())
                {
                    if (str.NodeType == XmlNodeType.Element && str.Name == ("Class"))
                    {
                        Lists.HTXmlABBEA1_0Class.Add(str.GetAttribute("IdName"), reader.Deserialize(str));
                    }
                }
            }
            catch (Exception e)
            {
                string msg = Properties.CommonResource.cInitMeterError + " АВВ EAlpha1_0";
                throw WWErrors.CatchException(e, false, true, msg);
            }
        }
        /// <summary>
        /// Same as SerializeEA1_1, but for HTXmlABBAClass, with the Alpha label on errors.
        /// </summary>
        private static void SerializeA(string filename)
        {
            Lists.HTXmlABBAClass.Clear();
            XmlSerializer reader = new XmlSerializer(typeof(ABBXmlClass));
            try
            {
                XmlReader str = new XmlTextReader(filename) { XmlResolver = null };
                while (str.Read())
                {
                    if (str.NodeType == XmlNodeType.Element && str.Name == ("Class"))
                    {
                        Lists.HTXmlABBAClass.Add(str.GetAttribute("IdName"), reader.Deserialize(str));
                    }
                }
            }
            catch (Exception e)
            {
                string msg = Properties.CommonResource.cInitMeterError + " АВВ Alpha";
                throw WWErrors.CatchException(e, false, true, msg);
            }
        }
        /// <summary>
        /// Reads Data/ListFiles.xml beside the executable. For each File element, the file named by
        /// its Name attribute in the same folder is passed to the loader chosen by its type
        /// attribute. Returns true when the whole list was processed. Returns false after logging
        /// the first loader or parse error, and the files listed after that point are not loaded.
        /// </summary>
        public static bool InitXml()
        {
            XmlReader str = null;
            // Data folder path with a trailing separator, so a Name attribute is simply appended
            // to it.
            string path = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar;

            try
            {
                str = new XmlTextReader(path + "ListFiles.xml") { XmlResolver = null };
                while (str.Read())
                {
                    if (str.NodeType == XmlNodeType.Element && str.Name == ("File"))
                    {
                        string type = str.GetAttribute("type");
                        // File elements without a type attribute are skipped.
                        if (type != null)
                            switch (type.Length)
                            {
                                // The switch on length and on one character only narrows the
                                // candidates; the inner switch on the full string decides. A
                                // same-length unknown type such as "ParamsEAlpha1_2" passes the
                                // outer tests and is then ignored.
                                case 15:
                                    switch (type[0])
                                    {
                                        case 'S' :
                                            switch (type)
                                            {
                                                case "StructEAlpha1_1":
                                                    SerializeEA1_1(path + str.GetAttribute("Name"));
                                                    break;
                                                case "StructEAlpha1_0":
                                                    SerializeEA1_0(path + str.GetAttribute("Name"));
                                                    break;
                                            }
                                            break;
                                        case 'P':
                                            switch (type)
                                            {
                                                case "ParamsEAlpha1_1":
                                                    SerializeParamABB(path + str.GetAttribute("Name"), 1);
                                                    break;
                                                case "ParamsEAlpha1_0":
                                                    SerializeParamABB(path + str.GetAttribute("Name"), 2);
                                                    break;
                                            }
                                            break;

                                    }
                                    break;
                                // Eleven-character types: "StructAlpha" and "ParamsAlpha", told
                                // apart by their first letter.
                                case 11:
                                    switch (type[0])
                                    {
                                        case 'S':
                                            switch (type)
                                            {
                                                case "StructAlpha":
                                                    SerializeA(path + str.GetAttribute("Name"));
                                                    break;
                                            }
                                            break;
                                        case 'P':
                                            switch (type)
                                            {
                                                case "ParamsAlpha":
                                                    SerializeParamABB(path + str.GetAttribute("Name"), 0);
                                                    break;
                                            }
                                            break;

                                    }
                                    break;
                                case 12:
                                    // For twelve-character types the seventh character separates
                                    // them: index 6 is 'K' in "ParamsKitSL1" and 'I' in
                                    // "ParamsIndigo".
                                    switch (type[6])
                                    {
                                        case 'K':
                                            switch (type)
                                            {
                                                case "ParamsKitSL1":
                                                    SerializeParamKitSL1(path + str.GetAttribute("Name"));
                                                    break;
                                            }
                                            break;
                                        case 'I':
                                            switch (type)
                                            {
                                                case "ParamsIndigo":
                                                    SerializeParamIndigo(path + str.GetAttribute("Name"));
                                                    break;
                                            }
                                            break;

                                    }
                                    break;

                                // Types of any other length are ignored.
                                default:
                                    break;
                            }
                    }
                }
                // Reached only when every listed file loaded without throwing; Indigo errors never
                // count, because SerializeParamIndigo swallows them.
                return true;
            }
            catch (Exception e)
            {
                // A loader's rethrown exception or a parse error in the list file ends the loop
                // here.
                WWErrors.ToConsole(Properties.CommonResource.logErrorInitListFiles, e);
                return false;
            }
            finally
            {
                // The list reader is closed here only when its ReadState is EndOfFile or
                // Interactive.
                if (str != null)
                    if (str.ReadState == ReadState.EndOfFile | str.ReadState == ReadState.Interactive)
                        str.Close();
            }
        }
        /// <summary>
        /// Builds the MeterDevice objects for one port from v_Meters and returns them, or null
        /// after logging any exception. param[0] is the port id and is removed from the caller's
        /// list. What remains is either empty, for a full run of active devices, or holds device
        /// ids, each followed by an ArrayList of options. connect is built from the first accepted
        /// row and shared by every returned device; it stays null when no row is accepted.
        /// </summary>
        public static ArrayList InitMeters(ArrayList param, byte readMode, out Connect connect)
        {
            IDataReader schetReader = null;
            String port_id = param[0].ToString();
            // RemoveAt changes the caller's ArrayList, so from here on param holds only the
            // selection part.
            param.RemoveAt (0); //1-й параметр, всегда - порт
            String sqltxt;
            ArrayList list = new System.Collections.ArrayList();

            connect = null;

            // Opens or reuses the static DBToolKit.sqlConn, which the calculation helpers in this
            // class also use.
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            try
            {
                // Placeholders: {0} port, {1} current time, {2} the end date used for open dt_end,
                // {3} an optional iddevice filter placed before idPorts, {4} the read-mode filter,
                // {5} the order clause. A row qualifies when it started at or before now and its
                // end, or the default, lies after now.
                sqltxt = "select * from v_Meters " +
                    "where {3}idPorts={0}" +
                    " and dt_start<={1} and coalesce(dt_end,{2})>{1}{4}{5}";

                var sqlOrder = "";
                // Databases newer than version 5.0.0 sort by sortnum first. Otherwise rows come by
                // idTypeSchet descending, then iddevice.
                if (MainVar.CompareVersionDB("5.0.0") > 0)
                {
                    sqlOrder = " order by sortnum, idTypeSchet desc, iddevice";
                }
                else
                {
                    sqlOrder = " order by idTypeSchet desc, iddevice";
                }
                var readModeWhere = "";
                // readMode 1 keeps only types whose schetmode is 3 or 5, and readMode 2 only the
                // other types. Mode 0 and any other value add no filter; MeterCycle passes 0 for
                // ping mode 3.
                switch (readMode)
                {
                    case 1: //amr
                        readModeWhere = " and exists (select schetmode from sp_typeschet t where t.idtypeschet=v_Meters.idTypeSchet and schetmode in (3,5))";
                        break;
                    case 2: //manual
                        readModeWhere = " and exists (select schetmode from sp_typeschet t where t.idtypeschet=v_Meters.idTypeSchet and schetmode not in (3,5))";
                        break;
                }
                var meterWhere = "";
                // A single int in param pushes the device filter into the SQL. With several ids,
                // or ids followed by option lists, filtering happens row by row below instead.
                if (param.Count == 1 && param[0] is int)
                {
                    meterWhere = string.Format("iddevice={0} and ", param[0]);
                }
                // MainVar.SqlNow and StrToDateFormat produce database-specific SQL text, so the
                // same template works for each supported database type.
                sqltxt = String.Format(sqltxt, port_id, MainVar.SqlNow(), MainVar.StrToDateFormat("31.12.2099"), meterWhere, readModeWhere, sqlOrder);

                schetReader = SQLQuery.Select(sqltxt, DBToolKit.sqlConn);
                // count includes rows skipped below, so the "not found" message appears only when
                // the query returned no rows at all.
                int count = 0;
                while (schetReader.Read())
                {
                    count++;
                    String IdMet = schetReader["IdDevice"].ToString();
                    // IndexOf compares boxed values with Equals, so selected ids must be stored in
                    // param as int; an id stored as a string never matches.
                    if (param.Count != 0 && param.IndexOf(int.Parse(IdMet)) == -1) //если указаны конкретные счетчики - работаем только с указанными
                    {
                        continue;
                    }
                    // With no selection, a device is kept only when t_schet.isactive and the
                    // view's active column are both "1". Selected devices bypass both checks, so a
                    // selection can poll inactive devices.
                    if (param.Count == 0 && ModuleDB.SelectScalar("select isactive from t_schet where idschet= " + IdMet).ToString() != "1")
                    {
                        continue;
                    }
                    if (param.Count == 0 && schetReader["active"].ToString() != "1")
                    {
                        continue;
                    }
                    // The Connect comes from the first accepted row, so every device of the port
                    // shares that row's connection settings.
                    if (connect == null)
                        connect = new Connect(schetReader);

                    string TypeSchet = schetReader["NameTypeSchet"].ToString();
                    // Maps the type name to a MeterDevice subclass. Several names share one class:
                    // "LinkA" and "ABBAlpha" both create ABBAlpha, and "HXF300" and "HXE110" both
                    // create Hexing_Meters.
                    switch (TypeSchet)
                    {
                        case "TechInno":
                            list.Add(new TechInno(schetReader, connect));
                            break;
                        case "LinkA":
                        case "ABBAlpha":
                            list.Add(new ABBAlpha(schetReader, connect));
                            break;
                        case "ABBEAlpha1_0":
                            list.Add(new ABBEAlpha1_0(schetReader, connect));
                            break;
                        case "LinkEA":
                        case "ABBEAlpha1_1":
                            list.Add(new ABBEAlpha1_1(schetReader, connect));
                            break;
                        case "EPQS":
                            list.Add(new EPQS(schetReader, connect));
                            break;
                        case "RMaus":
                            list.Add(new RMaus(schetReader, connect));
                            break;
                        case "ZB":
                            list.Add(new ZB(schetReader, connect));
                            break;
                        case "RNDC":
                            list.Add(new RNDC(schetReader, connect));
                            break;
                        case "DB_AC":
                            list.Add(new DB_AC(schetReader, connect));
                            break;
                        case "DB_Energoinvest":
                            list.Add(new DB_Energoinvest(schetReader, connect));
                            break;
                        case "LZQM":
                            list.Add(new LZQM(schetReader, connect));
                            break;
                        case "EMS":
                            list.Add(new EMS(schetReader, connect));
                            break;
                        case "DB_RalroLor":
                            list.Add(new DB_RalroLor(schetReader, connect));
                            break;
                        case "P2LPC":
                            list.Add(new P2LPC(schetReader, connect));
                            break;
                        case "P2LPC-K587":
                            list.Add(new P2LPC(schetReader, connect));
                            break;
                        case "PROMETER":
                            list.Add(new ProMeter(schetReader, connect));
                            break;
                        case "Embee":
                            list.Add(new Embee(schetReader, connect));
                            break;
                        case "Indigo":
                            list.Add(new Indigo(schetReader, connect));
                            break;
                        case "DB_Intera":
                            list.Add(new DB_Intera(schetReader, connect));
                            break;
                        case "IRKA":
                            // The same Irka class is created with eTYPE Water for "IRKA" and with
                            // Pressure for "IRKA_P".
                            list.Add(new Irka(schetReader, connect, MainVar.eTYPE.Water));
                            break;
                        case "IRKA_P":
                            list.Add(new Irka(schetReader, connect, MainVar.eTYPE.Pressure));
                            break;
                        case "ADDAX":
                            list.Add(new ADDAX(schetReader, connect));
                            break;
                        case "OE_VT":
                            list.Add(new OE_VT(schetReader, connect));
                            break;
                        case "Svtu10M5MX":
                            list.Add(new Svtu10M5MX(schetReader, connect));
                            break;
                        case "SpiraxSarcoTVA":
                            list.Add(new SpiraxSarcoTVA(schetReader, connect));
                            break;
                        case "DB_Altair":
                            list.Add(new DB_Altair(schetReader, connect));
                            break;
                        case "Multical_66":
                            list.Add(new Multical_66(schetReader, connect));
                            break;
                        case "Multical_401":
                            list.Add(new Multical_401(schetReader, connect));
                            break;
                        case "SA9x":
                            list.Add(new Sa9x(schetReader, connect));
                            break;
                        case "Conext":
                            list.Add(new ConextCL(schetReader, connect));
                            break;
                        case "Svtu10M5MXRP":
                            list.Add(new Svtu10M5MXRP(schetReader, connect));
                            break;
                        case "EmbeeUNIVERSAL":
                            list.Add(new EmbeeUniversal(schetReader, connect));
                            break;
                        case "LEB":
                        case "Torgrids":
                            list.Add(new MinoTix(schetReader, connect));
                            break;
                        case "EC_DC":
                            list.Add(new EC_DC(schetReader, connect));
                            break;
                        case "DB_RealNet":
                            list.Add(new DB_RealNet(schetReader, connect));
                            break;
                        case "APATOR_CORAX1":
                        case "APATOR_CORAX3":
                            list.Add(new Apator(schetReader, connect));
                            break;
                        case "RCU01":
                            list.Add(new RCU01(schetReader, connect));
                            break;
                        case "DB_RMDM":
                            list.Add(new DB_RMDM(schetReader, connect));
                            break;
                        case "Tandem":
                            list.Add(new Tandem(schetReader, connect));
                            break;
                        case "B25":
                            list.Add(new B25(schetReader, connect));
                            break;
                        case "Svtu10MMXRP":
                            list.Add(new Svtu10MMXRP(schetReader, connect));
                            break;
                        case "SEA_ASOE":
                            list.Add(new Sea_Asoe(schetReader, connect));
                            break;
                        case "MTX_RT6L":
                            list.Add(new MTX_RT6L(schetReader, connect));
                            break;
                        case "UVR011":
                            list.Add(new UVR011(schetReader, connect));
                            break;
                        case "RegMik":
                            list.Add(new RegMik(schetReader, connect));
                            break;
                        case "SPE542":
                            list.Add(new SPE542(schetReader, connect));
                            break;
                        case "DirisA40":
                            list.Add(new DirisA40(schetReader, connect));
                            break;
                        case "M2M":
                            list.Add(new ABB_M2M(schetReader, connect));
                            break;
                        case "Svtu11TRP":
                            list.Add(new Svtu11TRP(schetReader, connect));
                            break;
                        case "QUALETO":
                            list.Add(new QUALETO(schetReader, connect));
                            break;
                        case "WELBERO_DC24":
                            list.Add(new WELBERO_DC24(schetReader, connect));
                            break;
                        case "MTX_RT2":
                            list.Add(new MTX_RT2(schetReader, connect));
                            break;
                        case "ADDRTR":
                            list.Add(new ADDAX_DCU(schetReader, connect));
                            break;
                        case "DB_INTEP":
                            list.Add(new DB_Intep(schetReader, connect));
                            break;
                        case "Mercury_DCU":
                            list.Add(new Mercury_DCU(schetReader, connect));
                            break;
                        case "MERIDIAN_DC":
                            list.Add(new MeridianDCU(schetReader, connect));
                            break;
                        case "LE03MQ":
                            list.Add(new LE03MQ(schetReader, connect));
                            break;
                        case "KCM_DCU05":
                            list.Add(new KCM_DCU_05(schetReader, connect));
                            break;
                        case "DB_Palne":
                            list.Add(new DB_Palne(schetReader, connect));
                            break;
                        case "GWX_DCU":
                            list.Add(new GWX_DCU(schetReader, connect));
                            break;
                        case "QALCOSONIC":
                            list.Add(new Qalcosonic(schetReader, connect));
                            break;
                        case "SM_200":
                            list.Add(new SM_200(schetReader, connect));
                            break;
                        case "GAMA_G1M":
                        case "GAMA_G3M":
                            list.Add(new Gama_M(schetReader, connect));
                            break;
                        case "STK_10X":
                            list.Add(new STK_10X(schetReader, connect));
                            break;
                        case "DB_Weather":
                            list.Add(new DB_Weather(schetReader, connect));
                            break;
                        case "IoT_DCU":
                            list.Add(new IoT_DCU(schetReader, connect));
                            break;
                        case "MCL_5_10":
                            list.Add(new MCL_5_10(schetReader, connect));
                            break;
                        case "Satec_PM_EM":
                            list.Add(new Satec_PM_EM(schetReader, connect));
                            break;
                        case "Pulse16":
                            list.Add(new Pulse16(schetReader, connect));
                            break;
                        case "T550":
                        case "UltraHeat_UH50":
                            list.Add(new UltraHeat_UH50(schetReader, connect));
                            break;
                        case "Ergomera125V":
                        case "Ergomera125":
                            list.Add(new Ergomera125(schetReader, connect));
                            break;
                        case "Ergomera126G":
                            list.Add(new Ergomera126G(schetReader, connect));
                            break;
                        case "Ergomera126_09":
                            list.Add(new Ergomera126G(schetReader, connect));
                            break;
                        case "Ergomera126P":
                            list.Add(new Ergomera126G(schetReader, connect));
                            break;
                        case "Ergomera126":
                            list.Add(new Ergomera126(schetReader, connect));
                            break;
                        case "Ergomera126T":
                            list.Add(new Ergomera126T(schetReader, connect));
                            break;
                        case "Koda_2":
                            list.Add(new Koda_2(schetReader, connect));
                            break;
                        case "Nemo96HD":
                            list.Add(new Nemo96HD(schetReader, connect));
                            break;
                        case "Svtu10":
                            list.Add(new Svtu10(schetReader, connect));
                            break;
                        case "ModbusDev":
                            list.Add(new ModbusDev(schetReader, connect));
                            break;
                        case "BidDCU":
                            list.Add(new BID_DCU(schetReader, connect));
                            break;
                        case "Zlit_V":
                            list.Add(new Zlit_V(schetReader, connect));
                            break;
                        case "X12_V":
                            list.Add(new X12_V(schetReader, connect));
                            break;
                        case "MicontP":
                            list.Add(new Micont(schetReader, connect));
                            break;
                        case "Esya_HES_DCU":
                            list.Add(new Esya_HES_DCU(schetReader, connect));
                            break;
                        case "FRER_NANO5H":
                            list.Add(new FRER_NANO5H(schetReader, connect));
                            break;
                        case "Eastron_SDM72DM":
                            list.Add(new Eastron_SDM72DM(schetReader, connect));
                            break;
                        case "Eastron_SDM120":
                            list.Add(new Eastron_SDM120(schetReader, connect));
                            break;
                        case "CHINT_CHS320":
                            list.Add(new Chint_CHS320(schetReader, connect));
                            break;
                        case "E.NEXT":
                            list.Add(new E_NEXT(schetReader, connect));
                            break;
                        case "Hiconics":
                            list.Add(new Hiconics(schetReader, connect));
                            break;
                        case "API_Lora_KTE":
                            list.Add(new API_Lora_KTE(schetReader, connect));
                            break;
                        case "IRKA_MB":
                            list.Add(new Irka_MB(schetReader, connect));
                            break;
                        case "LE03M":
                            list.Add(new LE03M(schetReader, connect));
                            break;
                        case "DB_NovaSysHeat":
                            list.Add(new DB_NovaSys_Heat(schetReader, connect));
                            break;
                        case "DB_NovaSys":
                            list.Add(new DB_NovaSys(schetReader, connect));
                            break;
                        case "We826T216":
                            list.Add(new We826T216(schetReader, connect));
                            break;
                        case "OMNIA1":
                        case "OMNIA3":
                            list.Add(new OMNIA_DLMS(schetReader, connect));
                            break;
                        case "IRKA_ASCII":
                            list.Add(new Irka_ASCII(schetReader, connect));
                            break;
                        case "HXF300":
                        case "HXE110":
                            list.Add(new Hexing_Meters(schetReader, connect));
                            break;
                        case "Acrel_ADL400":
                            list.Add(new Acrel_ADL400(schetReader, connect));
                            break;
                        case "Sharky":
                            list.Add(new Sharky(schetReader, connect));
                            break;
                        case "ModbusMeter":
                            list.Add(new ModbusMeter(schetReader, connect));
                            break;
                        case "API_OREE":
                            list.Add(new API_OREE(schetReader, connect));
                            break;
                        case "4S4_TD12_DCU":
                            list.Add(new DCU_4S4_TD12(schetReader, connect));
                            break;
                        case "EDE1000":
                        case "EDE3000":
                            list.Add(new Powergas_EDE(schetReader, connect));
                            break;
                        // Names not listed are tried by reflection as class ARM.<name> with a
                        // (reader, connect) constructor. A missing type, or one that is not a
                        // MeterDevice, is skipped with a warning. A type without that constructor
                        // makes Activator throw, and the outer catch then returns null for the
                        // whole port.
                        default:
                            Type t = Type.GetType("ARM." + TypeSchet);
                            MeterDevice md = t != null ? Activator.CreateInstance(t, new object[]{schetReader, connect}) as MeterDevice : null;
                            if (md != null)
                            {
                                list.Add(md);
                            }
                            else
                            {
                                WWErrors.ToConsole("Warning! Type '" + TypeSchet + "' is not defined!");
                                // continue is needed here so the cast below does not pick up the
                                // previously added device.
                                continue;
                            }
                            break;
                    }

                    // Every case adds exactly one object, so the device just created is the last
                    // element.
                    MeterDevice cmd = (MeterDevice)list[list.Count - 1];

                    // настройки для удаленной команды
                    ArrayList cmdParam = null;
                    // Options for a device follow its id in param, so IndexOf + 1 reads them. If
                    // the next item is not an ArrayList, or the id is the last item, the exception
                    // is swallowed and cmdParam stays null. An id that is absent gives index 0,
                    // whose value is not an ArrayList either.
                    if (param.Count != 0)
                    {
                        try
                        {
                            cmdParam = (ArrayList)param[param.IndexOf(cmd.IdDevice) + 1];
                        }
                        catch { }
                    }
                    if (cmdParam != null && cmdParam.Count > 0)
                    {
                        // The first option containing '#' lists remote commands: items split by
                        // '#', each a numeric ecRemote.RequestType with an optional '@' and
                        // parameter. "3@abc#7" adds commands 3 and 7, with parameter "abc" for 3;
                        // non-numeric items are skipped. Cast<string> throws if an option is not a
                        // string.
                        var remoteCommandArg = cmdParam.Cast<string>().FirstOrDefault(
                            (string s) => { return s.Contains('#'); });
                        if (!String.IsNullOrEmpty(remoteCommandArg))
                        {
                            cmd.UseRemoteCommand = true;
                            foreach (string commandArg in remoteCommandArg.Split('#'))
                            {
                                int index;
                                string[] command = commandArg.Split('@');
                                if (Int32.TryParse(command[0], out index))
                                {
                                    cmd.RemoteCommands.Add((ecRemote.RequestType)index);
                                    if (command.Length > 1)
                                    {
                                        cmd.RemoteCommandsParams.Add((ecRemote.RequestType)index, command[1]);
                                    }
                                }
                            }
                            // The consumed option is removed, so it is neither parsed as a period
                            // nor passed to GetRequestSlaves.
                            cmdParam.Remove(remoteCommandArg);
                        }
                    }
                    else
                    {
                        // Reached only for a null or empty option list. A non-empty list without a
                        // '#' item leaves the remote-command state as the constructor set it.
                        cmd.UseRemoteCommand = false;
                        cmd.RemoteCommands.Clear();
                    }

                    if (cmdParam != null && cmdParam.Count > 0)
                    {
                        // The first option starting with '$' holds '$'-separated items. Only items
                        // beginning with "PERIOD" and at least 27 characters long are used, and
                        // the first two dates after the prefix are read.
                        var periodArg = cmdParam.Cast<string>().FirstOrDefault(
                            (string s) => { return s.StartsWith("$"); });
                        if (!String.IsNullOrEmpty(periodArg))
                        {
                            string[] periodList = periodArg.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string periodElem in periodList)
                            {
                                // 27 is the minimum length of the date-only form: 6 for "PERIOD"
                                // plus 10 + 1 + 10.
                                if (periodElem.StartsWith("PERIOD") && periodElem.Length >= 27)
                                {
                                    string periodParam = periodElem.Substring(6);
                                    try
                                    {
                                        // 39 characters after the prefix (19 + 1 + 19) select two
                                        // date-times in MainVar.cDTime, with spaces written as
                                        // '_'. Shorter text reads two 10-character cDT dates at
                                        // offsets 0 and 11, e.g. "PERIOD" followed by 21
                                        // characters.
                                        if (periodParam.Length >= 19 + 1 + 19)
                                        {
                                            DateTime date;
                                            // Start and end are set independently, so a malformed
                                            // end leaves StopPeriodDate unset while
                                            // StartPeriodDate is taken. The calculations use the
                                            // period only when both are set.
                                            if (DateTime.TryParseExact(periodParam.Substring(0, 19), MainVar.cDTime.Replace(' ', '_'), null, System.Globalization.DateTimeStyles.None, out date))
                                            {
                                                cmd.StartPeriodDate = date;
                                            }
                                            if (DateTime.TryParseExact(periodParam.Substring(19 + 1, 19), MainVar.cDTime.Replace(' ', '_'), null, System.Globalization.DateTimeStyles.None, out date))
                                            {
                                                cmd.StopPeriodDate = date;
                                            }
                                        }
                                        else
                                        {
                                            DateTime date;
                                            if (DateTime.TryParseExact(periodParam.Substring(0, 10), MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out date))
                                            {
                                                cmd.StartPeriodDate = date;
                                            }
                                            if (DateTime.TryParseExact(periodParam.Substring(10 + 1, 10), MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out date))
                                            {
                                                cmd.StopPeriodDate = date;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                            // The period option is removed before the rest goes to
                            // GetRequestSlaves.
                            cmdParam.Remove(periodArg);
                        }
                    }
                    // cmdParam may be null here when the device had no options; the remaining
                    // strings, if any, choose among the slaves available on this port.
                    var subDevs = FuncClass.GetAvailableSlaves(cmd.IdDevice,int.Parse(port_id));
                    cmd.SubDevices = FuncClass.GetRequestSlaves(cmdParam, subDevs);

                    // AUTO_METER_LIST counts only when it is "1" and no sub-devices were selected.
                    // Such a device is never dropped by the freshness check below.
                    var autoMeterList = cmd.MeterParam.ContainsKey("AUTO_METER_LIST") && cmd.MeterParam["AUTO_METER_LIST"].ToString() == "1";
                    autoMeterList = autoMeterList && cmd.SubDevices.Count == 0;
                    // если инициализация без параметров - проверим, не нужно ли читать ПБЗ
                    if (param.Count == 0 && !autoMeterList && !FuncClass.GetMeterExtParam(int.Parse(IdMet), 5, int.Parse(port_id), true))
                    {
                        // A device is treated as up to date in two cases. It reads profiles
                        // (readGr or readGrP) and its latest GetLastPointProfil30WithSlave time is
                        // today or later. Or it reads only autoread (readAu without either profile
                        // flag) and GetLastDataBillingWithSlave is today or later.
                        if (((cmd.readGr||cmd.readGrP) && 
                                    (MeterDevice.GetLastPointProfil30WithSlave(cmd.IdDevice, cmd.deviceType, cmd.SubDevices, cmd.PortID) >= DateTime.Today)) ||
                            (cmd.readAu && !cmd.readGr && !cmd.readGrP && 
                                    (MeterDevice.GetLastDataBillingWithSlave(cmd.IdDevice, cmd.deviceType, cmd.SubDevices, cmd.PortID) >= DateTime.Today)))
                        {
                            // An up-to-date device with MultimMonitor stays in the list in
                            // MultimMonitorOnly mode, which skips most reads in MeterCycle.
                            // Otherwise it is removed, so list.Count can end below the number of
                            // rows read.
                            if (cmd.MultimMonitor)
                            {
                                cmd.MultimMonitorOnly = true;
                                WWErrors.ToConsole(Properties.CommonResource.logMultimMonitorOnly, cmd);
                            }
                            else
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logRequestNotNeed, cmd);
                                list.RemoveAt(list.Count - 1);
                            }
                        }
                    }
                }
                // Closed here on the normal path; the finally block closes it only if it is still
                // open.
                schetReader.Close();
                if (count == 0)
                {
                    // The generated SQL is logged so the filters can be checked when a port
                    // returns no rows.
                    WWErrors.ToConsole(Properties.CommonResource.logMeterNotFoundOnPoint + " (" + sqltxt + ")");
                }
            }
            catch (Exception e)
            {
                // Any failure, including a bad cast or a reflection error, returns null, which
                // MeterCycle treats as an init error.
                WWErrors.ToConsole(Properties.CommonResource.logInitMetersError, e);
                return null;
            }
            finally
            {
                if (schetReader != null && !schetReader.IsClosed)
                    schetReader.Close();
            }
            // May be empty when rows were found but all were filtered or judged up to date;
            // MeterCycle handles that apart from null.
            return list;
        }
      
        
        /// <summary>
        /// Reads the device clock and stores TimeDiff as PC time minus device time in seconds,
        /// after MeterDateToDate. It writes TimeDiff and the read time as AP_ meter params and logs
        /// the value. A DateTime.MinValue reply counts as a failed read and throws. Example: PC at
        /// 12:00:30 and device at 12:00:00 give TimeDiff 30, and the DB log shows -30 seconds.
        /// </summary>
        private static void GetTime(MeterDevice Meter, int id_session, int port)
        {
            DateTime MeterDate = Meter.GetTime();
            if (MeterDate == DateTime.MinValue)
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            DateTime MeterTime = Meter.MeterDateToDate(MeterDate);
            Meter.TimeDiff = ((DateTime.Now - MeterTime).TotalSeconds);
            // TimeDiff is written rounded to whole seconds by "F0", e.g. 29.6 becomes "30".
            Meter.SetMeterParam("AP_TimeDiff", Meter.TimeDiff.ToString("F0"), DateTime.Now, true);
            Meter.SetMeterParam("AP_TimeReadTime", DateTime.Now.ToString(MainVar.cDTime), DateTime.Now, true);
            // deviceType 1 and 2 use their own log texts. Every other type also prints
            // GetTimeSmart when MeterDateToDate changed the value.
            switch (Meter.deviceType)
            {
                case 1:
                    WWErrors.ToConsole(Properties.CommonResource.logTimeOnDevice + MeterDate.ToString(MainVar.cDTime), Meter);
                    break;
                case 2:
                    WWErrors.ToConsole(Properties.CommonResource.logTimeOnUspd + MeterDate.ToString(MainVar.cDTime), Meter);
                    break;
                default:
                    WWErrors.ToConsole(Properties.CommonResource.logTimeOnMeter + MeterDate.ToString(MainVar.cDTime), Meter);
                    if (MeterDate != MeterTime)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logTimeOnMeterZone + " " + Meter.GetTimeSmart().ToString(MainVar.cDTime), Meter);
                    }
                    break;
            }
            WWErrors.ToDbLog(Meter.Capt + ": " + Properties.CommonResource.logTimeDiff + " " + (-(int)Meter.TimeDiff) + " " + Properties.CommonResource.cSec, id_session, port, MainVar.DbLogMessageType.MeterTimeDiff, Meter.IdDevice);
        }
        /// <summary>
        /// Decides whether, and by how much, to correct the device clock from DoSynchroTry on the
        /// device time. 0 with UseSync corrects the clock; a positive value only logs that the gap
        /// is too large; -2 with UseSync logs that syncing is not possible now. Returns true only
        /// when SetTime was sent to the device.
        /// </summary>
        private static bool SetTime(MeterDevice Meter)
        {
            DateTime DatePC1;
            DatePC1 = DateTime.Now;
	        int EdenSynchro=Meter.DoSynchroTry(Meter.GetTimeSmart());
            if (EdenSynchro == 0 && Meter.UseSync)
            {
                // The step is TimeDiff capped at maxTimeDx, keeping its sign. With maxTimeDx 20,
                // TimeDiff 50 gives 20, -50 gives -20, and 7 gives 7, so a large gap is closed a
                // bit per pass.
                double td = Meter.maxTimeDx;
                //если больше maxTimeDx - синхронизируем только до maxTimeDx
                if (Math.Abs(Meter.TimeDiff) > Meter.maxTimeDx)
                {
                    if (Meter.TimeDiff < 0)
                        td = -Meter.maxTimeDx;
                }
                else td = Meter.TimeDiff;
                // A zero step writes nothing and returns false.
                if (Math.Abs(td) > 0)
                {
                    // dt2 is the device's current time, PC time minus TimeDiff. dt3 moves it td
                    // seconds toward PC time: a device 50 s behind with step 20 is set 20 s ahead
                    // of its reading.
                    DateTime dt2 = DatePC1.AddSeconds(-Meter.TimeDiff);
                    DateTime dt3 = dt2.AddSeconds(td);
                    // The target is converted to device time, so the DST check and the write both
                    // use the device's own time basis.
                    DateTime dt3_m = Meter.DateToMeterDate(dt3);
                    // If the target's DST state differs from the device's IsDaylightSavingTime
                    // flag, the write is refused with a message saying which side each is on, and
                    // false is returned.
                    if (dt3_m.IsDaylightSavingTime() != Meter.IsDaylightSavingTime)
                    {
                        if (Meter.IsDaylightSavingTime)
                        {
                            WWErrors.ToConsole("Встановлення часу не можливе! На лічильнику літній час, а на сервері зимовий!");
                        }
                        else
                        {
                            WWErrors.ToConsole("Встановлення часу не можливе! На лічильнику зимовий час, а на сервері літній!");
                        }
                        return false;
                    }
                
                    WWErrors.ToConsole(String.Format(Properties.CommonResource.logRequestSyncInfo, Meter.maxTimeDx, dt2.ToString(MainVar.cDTime), dt3.ToString(MainVar.cDTime)), Meter);
                    // The extra zone message appears only when DateToMeterDate changed the target.
                    if (dt3 != dt3_m)
                    {
                        WWErrors.ToConsole(String.Format(Properties.CommonResource.logRequestSyncInfoZone, Meter.maxTimeDx, dt2.ToString(MainVar.cDTime), dt3.ToString(MainVar.cDTime)), Meter);
                    }
                    
                    Meter.SetTime(dt3_m);
                    return true;
                }
            }
            else if (EdenSynchro > 0)
            {
                WWErrors.ToConsole(Properties.CommonResource.logTimeDiffGreater2, Meter);
            }
            else if (EdenSynchro == -2 && Meter.UseSync)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCannotSync + "(SyncIntervalCheck=" + Config.Instance.SyncIntervalCheck + ")", Meter);
            }
            return false;
        }


        /// <summary>
        /// Polls every device of a port over one shared Connect, then runs the post-poll
        /// calculations. Each device gets a do-while that retries connect, handshake and reads
        /// while the device keeps isRequestErrors set, at most con.RepeatCnt tries. The finally
        /// block closes the connection, reports failures, sets outResult and, unless isRunCalc was
        /// cleared, runs the calculations. outResult ends as NO_ERRORS only when countAllOK equals
        /// list.Count.
        /// </summary>
        private static void MeterCycle(ArrayList param, int id_session, int port, byte readMode, out ecErrors outResult, out ecErrors outSubResult)
        {
            // Start values before any device work; the early returns and the finally block
            // overwrite outResult.
            outResult = ecErrors.Exception;
            outSubResult = ecErrors.NO_ERRORS;

            // Ids of devices that failed the handshake or a serial check. They are joined with
            // commas for ConnectMeterFail when the last error code is HandShakeError.
            List<string> meterHandshakeFail = new List<string>();

            int i;
            RPoint point = FuncClass.rPointList.Find(x => x.ID == port);
            string name = point.Name;
            WWErrors.ToConsole(Properties.CommonResource.logPointStart + " :" + point);
            Connect con = null;
            // Ping mode 3 asks InitMeters for every device type (mode 0) and later clears every
            // read flag.
            ArrayList list = InitMeters(param, readMode == 3 ? (byte)0 : readMode, out con);
            // A connection left on the point is reused only for a single NetworkPortUdp with a
            // UdpModem, and then only the first device's comPort is pointed at it. In every other
            // case the new Connect replaces it.
            if (point.Connect == null)
            {
                point.Connect = con;
            }
            else // если соединение уже есть - проверим, не поменялось ли в нем что-то важное
                if (point.Connect.ALUnits != null && point.Connect.ALUnits.Count == 1 &&
                    point.Connect.ALUnits[0] is NetworkPortUdp && ((NetworkPortUdp)point.Connect.ALUnits[0]).UdpModem != null)
                {
                    // если udp-модем - не меняем ничего, так как коннект уже открыт и используется. если что-то поменялось - лучше перезапустить опрос
                    con = point.Connect;
                    ((MeterDevice)list[0]).comPort = (Port)point.Connect.ALUnits[0];
                }
                else
                {
                    point.Connect = con;
                }
            if (list != null)
            {
                // An empty list that is not null means rows existed but none was kept, or the port
                // has none.
                if (list.Count <= 0)
                {
                    // The count of idtypeschet -1 rows on the port chooses between the
                    // analysis-start and no-meters messages, and is reported to UpdatePort as both
                    // the total and the OK count.
                    int cntAllSch = int.Parse(SQLQuery.SelectScalar("select count(*) from v_Meters where idPorts=" + port.ToString() + " and idtypeschet=-1", DBToolKit.sqlConn).ToString());
                    if (cntAllSch > 0)
                    {
                        WWErrors.ToConsole(name + ": " + Properties.CommonResource.logAnalyzeStart);
                    }
                    else
                    {
                        WWErrors.ToConsole(name + ": " + Properties.CommonResource.logNoMetersFound);
                    }
                    FuncClass.UpdatePort(port, DateTime.Now, cntAllSch, cntAllSch);
                    // Remote tasks are marked done with value 1 and the no-meters text.
                    if (point.RunType == RPoint.PointRunType.Remote)
                    {
                        ModuleDB.SetTaskDoneVal(point.IdTask, 1, Properties.CommonResource.logNoMetersFound);
                    }
                    // Reported as success with sub-result NoMetersFound; ThreadFunc uses the
                    // sub-result to leave out the ReqPointFinished event.
                    outResult = ecErrors.NO_ERRORS;
                    outSubResult = ecErrors.NoMetersFound;
                    return;
                }
                else
                {
                    WWErrors.ToConsole(name + ": " + Properties.CommonResource.logInitSucces, list.Count);
                }
            }
            else
            {
                // A null list means InitMeters failed. RequestFail gets DateTime.MinValue, as for
                // a closed serial port, rather than the current time.
                WWErrors.ToConsole(name + ": " + Properties.CommonResource.logInitError);
                WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestEnd);
                outResult = ecErrors.InitError;
                FuncClass.RequestFail(port, DateTime.MinValue);
                return;
            }
            // The SOAP server for supply messages is read from ASDU_GE only while the static field
            // is null. A null or empty value disables the supply check after each handshake.
            if (MCL_5_10.SoapServer == null)
            {
                MCL_5_10.SoapServer = MainVar.GetParamStr("ASDU_GE", false);
            }
            // countAllOK counts devices that finished their reads or were handled by Remote.
            // isRunCalc is cleared on aborts and failed network scans to skip the calculation
            // phase. errCode holds the result of the last device tried.
            int countAllOK = 0;
            ecErrors errCode = ecErrors.NO_ERRORS;
            bool isRunCalc = true;

            // founded and searchMeter drive search mode; endPoint stays true until the first
            // connect attempt has finished.
            bool founded = false;
            bool endPoint = true;
            MeterDevice searchMeter = null;

            try
            {
                if (readMode == 3)
                {
                    WWErrors.ToConsole("*** " + Properties.CommonResource.btPing.Replace('\n', ' ').Replace("\r", "") + " ***");
                }

                // при ситуации нескольких однотипных счетчиков, не определяется серийник онлайн, поэтому работаем, как будто ищем только один
                var IsNeedScan = (con != null && con.ALUnits != null && con.ALUnits.Count == 1 && con.ALUnits[0] is NetworkPort && 
                           !(con.ALUnits[0] as NetworkPort).Active);
                // Devices are handled in the order InitMeters returned them, i.e. the SQL order
                // minus dropped devices.
                foreach (MeterDevice Meter in list)
                {
                    // In search mode every device is skipped until the first whose nMeter parses
                    // to the serial searched for. Once founded is set, all later devices are
                    // skipped as well, so only one match is polled.
                    if (searchMeter != null)
                    {
                        ulong ser;
                        if (founded || !(ulong.TryParse(Meter.nMeter, out ser)) || ser != searchMeter.MeterSerial)
                        {
                            continue;
                        }
                        else
                        {
                            founded = true;
                            WWErrors.ToConsole(String.Format(MainVar.ToLang(Config.Instance.activeLanguage, "Лічильник {0} знайдено, опитуємо...", "Meter {0} founded, try to poll", "Счетчика {0} найден, опрашиваем..."), searchMeter.MeterSerial));
                        }
                    }
                    // Tags the device's log output with this session.
                    Meter.logSession = id_session;
                    if (!founded)
                    {
                        WWErrors.ToConsole("----------------------------------------------------------------------------------------------------");
                    }
                    // The type name shows Type in parentheses only when it differs from NameType.
                    string Name_Type = Meter.NameType;
                    if (Meter.NameType != Meter.Type)
                        Name_Type += " (" + Meter.Type + ")";
                    switch (Meter.deviceType)
                    {
                        case 0:
                            WWErrors.ToConsole(Properties.CommonResource.logRequestMeter.TrimEnd() + " " + Name_Type, Meter);
                            break;
                        case 1:
                            WWErrors.ToConsole(Properties.CommonResource.logRequestCollectDev.TrimEnd() + " " + Name_Type, Meter);
                            break;
                        case 2:
                            WWErrors.ToConsole(Properties.CommonResource.logRequestUspd.TrimEnd() + " " + Name_Type, Meter);
                            break;
                        case 3:
                            WWErrors.ToConsole(Properties.CommonResource.logRequestDB.TrimEnd() + " " + Name_Type, Meter);
                            break;
                        default:
                            WWErrors.ToConsole(Properties.CommonResource.logRequestDevice.TrimEnd() + " " + Name_Type, Meter);
                            break;
                    }
                    // In scan mode the start-of-device DB log is written only for the device that
                    // was found, not for every candidate.
                    if (!IsNeedScan || (IsNeedScan && founded))
                    {
                        WWErrors.ToDbLog(Meter.Capt, id_session, port, MainVar.DbLogMessageType.StartRequestMeter, Meter.IdDevice);
                    }
                    errCode = ecErrors.NO_ERRORS;
                    // i counts tries and is tested in the loop condition. isRandomEui becomes
                    // false after a forced clock set, so clock handling is not repeated on the
                    // retry that follows.
                    i = 1;
                    bool isRandomEui = true;
                    do
                    {
                        // A device found in search mode reuses the already open connection, so the
                        // whole connect block is skipped for it.
                        if (!founded) {
                            try
                            {
                                if (con.ALUnits.Count == 1 && con.ALUnits[0] is NetworkPort)// если одиночное соединение сетевое
                                {
                                    if (readMode == 3 || ((NetworkPort)con.ALUnits[0]).UsePing) // если стоит флаг ping, то только ping, даже без флага на точке - работает везде
                                    {
                                        // если в протоколе ping отключен, то ping не выполняется, считается, что соединение есть, дальше только Handshake
                                        ((NetworkPort)con.ALUnits[0]).UsePing = true;
                                    }
                                }
                                // Ping mode clears every read flag, so after the handshake only
                                // clock handling and the device update step still run.
                                if (readMode == 3)
                                {
                                    Meter.readCurDay = false;
                                    Meter.readAu = false;
                                    Meter.readGr = false;
                                    Meter.readGrP = false;
                                    Meter.readJr = false;
                                    Meter.readMu = false;
                                    Meter.readQualityParams = false;
                                    Meter.readCurrent = false;
                                }
                                // Device-specific settings are applied before the port opens, and
                                // con.Open is called only when the device reports that it needs
                                // the port connected.
                                Meter.SetConnectParameters();
                                if (Meter.isNeedPortConnect)
                                {
                                    con.Open();
                                }
                                // еще раз проверим, как в случае сбоя модема открывается непонятно что и непонятно как
                                if (con.ALUnits.Count == 2 && con.ALUnits[1] is DeviceModem2 && ((DeviceModem2)con.ALUnits[1]).isTerminated())
                                {
                                    WWErrors.ToConsole(name + ": " + Properties.CommonResource.logModemBroken);
                                    con.Close();
                                    con.Open();
                                    // continue in a do-while jumps to the loop condition, so a
                                    // modem that stays closed counts as a try.
                                    if (!con.IsOpened) continue;
                                }
                                // PIK and Variomod switching commands go out after the port opens
                                // and before the handshake. Either one throws on failure, and the
                                // catch below treats that as a connection failure.
                                CheckPikParams(Meter, name, con);
                                CheckVariomodParams(Meter, name, con);

                                if (endPoint && point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                                {
                                    MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                        MainVar.WorkEventType.ReqPointConect, Meter.PortID, 0);
                                }
                                // Cleared after the first connect attempt, so the connect work
                                // event depends on endPoint only for the first device.
                                endPoint = false;
                            }
                            catch (Exception e)
                            {
                                // True for any port that is not a SerialPort2, and for an open
                                // one. Only a closed SerialPort2 gives false, which makes
                                // RequestFail get DateTime.MinValue instead of the current time.
                                bool toDispatcher = !(Meter.comPort is SerialPort2) || (Meter.comPort is SerialPort2 && (Meter.comPort as SerialPort2).IsOpen);
                                if (con != null) con.Close();
                                // A busy connection gives CreateConnectionFail_Busy. Plain
                                // CreateConnectionFail also makes the finally block call
                                // ConnectPortFail and skip ExecuteScripts in the fixed-fider path.
                                errCode = ecErrors.CreateConnectionFail;
                                if (con.IsBusy)
                                    errCode = ecErrors.CreateConnectionFail_Busy;
                                outResult = errCode;
                                WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestAborted, e, outResult);

                                if (endPoint && point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                                {
                                    MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                        MainVar.WorkEventType.ReqPointConectError, Meter.PortID, 0);
                                }

                                if (toDispatcher) //ошибка соединения - проблема с юсб, свисток и т.п., нет смысла дальше пытаться работать
                                {
                                    FuncClass.RequestFail(port, DateTime.Now);
                                }
                                else
                                {
                                    FuncClass.RequestFail(port, DateTime.MinValue);
                                }
                                // Only an abort suppresses the calculation phase; for any other
                                // connect error the finally block still calculates.
                                if (e is ThreadAbortException)
                                {
                                    isRunCalc = false;
                                }
                                endPoint = false;
                                // A connect error ends the whole pass at once, including devices
                                // not yet polled, and the outer finally block runs.
                                return;
                            }
                        }
                        try
                        {
                            // Manual and remote runs first delete the device's AP_ node parameters
                            // in the database and drop AP_ keys from MeterParam, so AP_ values
                            // come only from this pass. Errors in this cleanup are ignored.
                            if (point.RunType == RPoint.PointRunType.Manual || point.RunType == RPoint.PointRunType.Remote)
                            {
                                try
                                {
                                    SQLQuery.ExecNonQuery(String.Format(@"delete from t_nodeparam
                                        where idnode=(select idnode from t_conftree where typedenom='METER' and objref={0})
                                        and paramdenom like 'AP_%'", Meter.IdDevice), DBToolKit.sqlConn);
                                    // A new Hashtable is built from the filtered entries rather
                                    // than removing keys while enumerating MeterParam.
                                    Meter.MeterParam = new Hashtable(Meter.MeterParam.Cast<DictionaryEntry>().Where(x => !x.Key.ToString().StartsWith("AP_")).ToDictionary(u => u.Key, u => u.Value));
                                }
                                catch { }
                                // Also reset for manual and remote runs.
                                Meter.ReadJrOneTimeInDay = false;
                            }
                            // Candidates skipped in search mode log no connect line.
                            if (!founded) WWErrors.ToConsole(Properties.CommonResource.logConnect + "(" + Meter.GetRepeat((byte)0).ToString() + ")...", Meter);
                            try
                            {
                                // A device found in search mode is marked as handshaken, takes its
                                // serial from Nmeter and copies state from the device that did the
                                // real handshake.
                                if (founded)
                                {
                                    Meter.handshake = true;
                                    ulong.TryParse(Meter.Nmeter, out Meter.MeterSerial);
                                    Meter.CopyFrom(searchMeter);
                                }
                                else
                                {
                                    // HandShake takes the repeat count from GetRepeat(0) and
                                    // reports success through Meter.handshake, not through a
                                    // return value.
                                    Meter.HandShake(Meter.GetRepeat((byte)0));
                                    ulong ser;
                                    // Search mode starts when a handshake on a scan connection
                                    // reports a non-zero serial that differs from this device's
                                    // nMeter. break leaves this device's retry loop, and the
                                    // foreach then looks for the entry whose nMeter matches the
                                    // reported serial.
                                    if (Meter.handshake && IsNeedScan &&
                                        Meter.MeterSerial > 0 && UInt64.TryParse(Meter.nMeter, out ser) && ser != Meter.MeterSerial)
                                    {
                                        searchMeter = Meter;
                                        WWErrors.ToConsole(String.Format(MainVar.ToLang(Config.Instance.activeLanguage, "Режим пошуку лічильника {0} на порту", "Searching meter {0} on port", "Режим поиска счетчика {0} на порту"), Meter.MeterSerial));
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // An exception during the handshake is logged and treated as a
                                // failed handshake.
                                WWErrors.Logger.ToLog(Properties.CommonResource.logHandshakeErrorNum, e);
                                Meter.handshake = false;
                            }
                            // Supply check, run only without a test key, after a successful
                            // handshake and with a SOAP server set. It acts only when the fider
                            // node has SupplyMonitoring "1".
                            if (!MeterDevice.IsTestKey && Meter.handshake && !string.IsNullOrEmpty(MCL_5_10.SoapServer))
                            {
                                try
                                {
                                    var useSupply = SQLQuery.SelectScalar(string.Format(@"select count(*) from t_conftree t, t_nodeparam p 
                                            where t.objref={0} and typedenom='FIDER' and p.idnode=t.idnode and p.paramdenom='{1}' and p.paramval='1'",
                                            Meter.IdFider, cSupplyMonitoring), DBToolKit.sqlConn); 
                                    if (useSupply.ToString() != "0")
                                    {
                                        // Reads the latest journal entry of idsob -100 or -200 for
                                        // the fider.
                                        var rLog = SQLQuery.Select(string.Format(@"select dt,idsob from d_jurnal where idfiders={0} and idsob in (-100,-200) and dt=(select max(dt) from d_jurnal where idfiders={0} and idsob in (-100,-200))", 
                                            Meter.IdFider), DBToolKit.sqlConn);
                                        if (rLog != null)
                                        {
                                            if (rLog.Read())
                                            {
                                                // When that entry is -100 and more than 3 minutes
                                                // old, a -200 entry with the current time is logged
                                                // and a SOAP message is sent; e.g. -100 at 10:00
                                                // checked at 10:04 gives 4 minutes. Any error only
                                                // logs.
                                                if (rLog[1].ToString() == "-100")
                                                {
                                                    DateTime dt = DateTime.Now;
                                                    TimeSpan span = dt - (DateTime)rLog[0];
                                                    if (span.TotalMinutes > 3)
                                                    {
                                                        SQLQuery.ExecNonQuery(MainVar.MakeExecSQL("AddToLog", Meter.IdFider + ",'" + dt.ToString(MainVar.cDTimeMiSec) + "',-200"), DBToolKit.sqlConn);
                                                        MCL_5_10.SendSoapMessage(Meter.IdFider, dt, true, Meter.useDump);
                                                    }
                                                }
                                            }
                                            rLog.Close();
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    WWErrors.ToConsole("Check Soap exception: " + e.Message);
                                }    
                            }
                            // When Remote(id_session) returns true, the device counts as a success
                            // and every check and read below is skipped; continue goes to the loop
                            // condition.
                            if (Meter.Remote(id_session))
                            {
                                countAllOK++;
                                continue;
                            }
                            // A failed handshake records the device id and sets HandShakeError,
                            // which the loop condition also tests, so there is no retry. break
                            // then leaves at once.
                            if (!Meter.handshake)
                            {
                                meterHandshakeFail.Add(Meter.IdDevice.ToString());
                                errCode = ecErrors.HandShakeError;
                                WWErrors.ToConsole(Properties.CommonResource.logConnectError, Meter);
                                WWErrors.ToDbLog(Meter.Capt + ": " + Properties.CommonResource.logConnectError, id_session, port, MainVar.DbLogMessageType.Error, (int)errCode);

                                if (i == 1 && point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                                {
                                    MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                        MainVar.WorkEventType.MeterHandShakeError, Meter.PortID, Meter.IdFider);
                                }
                                break;
                            }

                            // From here the device is connected; the checks below can still end it
                            // with errCode Exception.
                            WWErrors.ToConsole(Properties.CommonResource.logConnectSuccess, Meter);
                            if (i == 1 && point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                            {
                                MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                    MainVar.WorkEventType.MeterHandShake, Meter.PortID, Meter.IdFider);
                            }

                            // With a file licence that is not slave, temporary or test, the
                            // handshake serial must equal the configured nMeter. A mismatch, or an
                            // nMeter that is zero or not a number, ends the device like a failed
                            // handshake but with errCode Exception.
                            if (CheckHasp.useFileLic && !CheckHasp.useFileLicSlave && !CheckHasp.useFileLicTmp && !CheckHasp.useFileLicTest)
                            {
                                ulong rNmeter;
                                if (!ulong.TryParse(Meter.nMeter, out rNmeter) || rNmeter == 0 || (Meter.MeterSerial != rNmeter))
                                {
                                    meterHandshakeFail.Add(Meter.IdDevice.ToString());
                                    errCode = ecErrors.Exception;
                                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logSerialMismatch, Meter.nMeter, Meter.MeterSerial), Meter);
                                    WWErrors.ToDbLog(Meter.Capt + " " + string.Format(Properties.CommonResource.logSerialMismatch, Meter.nMeter, Meter.MeterSerial), id_session, port, MainVar.DbLogMessageType.Error, (int)errCode);
                                    break;
                                }
                            }
                            // Any reported serial that CheckSerial rejects is recorded as a
                            // MeterSerialError work event. It stops the device only when
                            // MainVar.NeedCheckSerial is set.
                            if (Meter.MeterSerial > 0 && !Meter.CheckSerial())
                            {
                                MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now, MainVar.WorkEventType.MeterSerialError, Meter.PortID, Meter.IdFider, Meter.MeterSerial.ToString(), "");
                            }
                            if (MainVar.NeedCheckSerial && Meter.MeterSerial > 0 && !Meter.CheckSerial())
                            {
                                meterHandshakeFail.Add(Meter.IdDevice.ToString());
                                errCode = ecErrors.Exception;
                                WWErrors.ToConsole(string.Format(Properties.CommonResource.logSerialMismatch, Meter.nMeter, Meter.MeterSerial), Meter);
                                WWErrors.ToDbLog(Meter.Capt + " " + string.Format(Properties.CommonResource.logSerialMismatch, Meter.nMeter, Meter.MeterSerial), id_session, port, MainVar.DbLogMessageType.Error, (int)errCode);
                                break;
                            }

                            // Clock handling runs for devices with useTimeRequest, except
                            // deviceType 3 and monitor-only devices. GetTime throws when the clock
                            // cannot be read, which the generic catch handles as a failed try.
                            if (Meter.useTimeRequest && Meter.deviceType != 3 && !Meter.MultimMonitorOnly)
                            {
                                GetTime(Meter, id_session, port);
                                // SET_TIME_INTERVAL, in seconds, forces a full set to PC time when
                                // the gap reaches it; values below 600 are ignored. A non-numeric
                                // value makes long.Parse throw into the generic catch.
                                if (isRandomEui && Meter.useTimeRequest && Meter.UseSync && !Meter.OnlyCurrent && 
                                    Meter.MeterParam.ContainsKey("SET_TIME_INTERVAL") && !Meter.MultimMonitorOnly)
                                {
                                    string setTimeInterval = Meter.MeterParam["SET_TIME_INTERVAL"].ToString().Trim();
                                    if (setTimeInterval != "" && long.Parse(setTimeInterval) >= 60 * 10)
                                    {
                                        var setIntVal = long.Parse(setTimeInterval);
                                        DateTime meterTime = Meter.GetTimeSmart();
                                        var dtDiff = meterTime.Subtract(DateTime.Now);
                                        // E.g. an interval of 900 with a 1000 s gap sets the
                                        // clock. The device is then closed and the pass restarts
                                        // with isRandomEui false. i-- cancels the i++ of the loop
                                        // condition, so that retry does not use up a try.
                                        if (Math.Abs(dtDiff.TotalSeconds) >= setIntVal)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.logSetMeterTime, Meter);
                                            Meter.SetTime(Meter.DateToMeterDate(DateTime.Now));
                                            WWErrors.ToConsole(Properties.CommonResource.logSetMeterTimeOK, Meter);
                                            Meter.Close();
                                            isRandomEui = false;
                                            i--;
                                            continue;
                                        }
                                    }
                                }

                                // With DayTransitionCheck, a device whose date is not today ends
                                // with an error unless it reads from a FilePort. i is set to
                                // RepeatCnt so the loop condition allows no retry after the catch.
                                if (Config.Instance.DayTransitionCheck)
                                {
                                    DateTime meterTime = Meter.GetTimeSmart();
                                    if (!(meterTime.Date == DateTime.Today || Meter.comPort is FilePort))
                                    {
                                        i = con.RepeatCnt;
                                        string msgDayTransition = string.Format(Properties.CommonResource.logTimeDayDiff,
                                            Meter.GetTimeSmart(),
                                            DateTime.Now);
                                        WWErrors.ToConsole(msgDayTransition, Meter);
                                        throw WWErrors.CatchException(new Exception(msgDayTransition), true, true, Meter.Capt + ": " + Properties.CommonResource.logRequestAbort);
                                    }
                                }

                                // A positive DoSynchroTry result means the gap exceeds MaxSync.
                                // The device is abandoned the same way: i is set to RepeatCnt, an
                                // error with value 100 goes to the DB log, and NoMessageException
                                // sends control to the generic catch.
                                int EdenSynchro = Meter.DoSynchroTry(Meter.GetTimeSmart());
                                if (EdenSynchro > 0)
                                {
                                    i = con.RepeatCnt;
                                    string msgSync = string.Format(Properties.CommonResource.logTimeDiffGreater, Meter.MaxSync);
                                    WWErrors.ToDbLog(msgSync, id_session, port, MainVar.DbLogMessageType.Error, 100);
                                    WWErrors.ToConsole(msgSync, Meter);
                                    WWErrors.ToConsole(Properties.CommonResource.logRequestAbort, Meter);
                                    if (point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                                    {
                                        MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                            MainVar.WorkEventType.MeterTimeError, Meter.PortID, Meter.IdFider);
                                    }
                                    throw new NoMessageException();
                                }
                                // Only reports the planned sync amount here; the correction itself
                                // happens later in SetTime.
                                if (isRandomEui)
                                {
                                    if (Meter.useTimeRequest)
                                    {
                                        if (EdenSynchro == 0 || EdenSynchro == -2)
                                        {
                                            if (Meter.UseSync)
                                                WWErrors.ToConsole(String.Format(Properties.CommonResource.logRequestSync, (int)Meter.TimeDiff), Meter);
                                        }
                                    }
                                }
                            }
                            // Each read step runs only when its flag is set and its OK flag is
                            // still false, so a retry repeats only the steps that have not
                            // finished. Monitor-only devices skip every step except
                            // LoadEnergyParam.
                            if (Meter.readAu && !Meter.ReadAuOK && !Meter.MultimMonitorOnly)
                            {
                                Meter.LoadArchiveData();
                                Meter.ReadAuOK = true;
                            }
                            if (Meter.readCurrent || Meter.OnlyCurrent)
                            {
                                if (!Meter.ReadCurOK && !Meter.MultimMonitorOnly)
                                {
                                    Meter.LoadCurrent();
                                    Meter.ReadCurOK = true;
                                }
                            }
                            // With CheckHasp.IsDomestic, both profile reads are turned off and
                            // their OK flags cleared, so neither LoadProfileData nor
                            // LoadAutoreadProfile runs.
                            if (CheckHasp.IsDomestic)
                            {
                                Meter.readGr = false;
                                Meter.readGrP = false;
                                Meter.ReadGrOK = false;
                                Meter.ReadGrPOK = false;
                            }
                            if (Meter.readGr && !Meter.ReadGrOK && !Meter.MultimMonitorOnly)
                            {
                                Meter.LoadProfileData();
                                Meter.ReadGrOK = true;
                            }
                            if (Meter.readGrP && !Meter.ReadGrPOK && !Meter.MultimMonitorOnly)
                            {
                                Meter.LoadAutoreadProfile();
                                Meter.ReadGrPOK = true;
                            }
                            // MeterReadBaseDataOK is written once each requested one of readAu,
                            // readGr and readGrP has its OK flag set.
                            if (point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                            {
                                if ((!Meter.readAu || (Meter.readAu && Meter.ReadAuOK)) &&
                                    (!Meter.readGr || (Meter.readGr && Meter.ReadGrOK)) &&
                                    (!Meter.readGrP || (Meter.readGrP && Meter.ReadGrPOK)))
                                {
                                    MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                        MainVar.WorkEventType.MeterReadBaseDataOK, Meter.PortID, Meter.IdFider);
                                }
                            }
                            // MainVar.SetTimeNewPosition chooses where the clock correction runs.
                            // Here, after the base reads, errors are ignored. At the later spot,
                            // after the journal and quality reads, errors go to the generic catch
                            // and cost a try.
                            if (isRandomEui && Meter.useTimeRequest && Meter.deviceType != 3 && !Meter.MultimMonitorOnly && MainVar.SetTimeNewPosition)
                            {
                                try
                                {
                                    if (SetTime(Meter) && Config.Instance.UseGetTimeAfterSetTime)
                                    {
                                        GetTime(Meter, id_session, port);
                                    }
                                }
                                catch { }
                            }
                            if (Meter.readMu && !Meter.ReadMuOK)
                            {
                                Meter.LoadEnergyParam();
                                Meter.ReadMuOK = true;
                            }
                            if (Meter.readJr && !Meter.ReadJrOK && !Meter.MultimMonitorOnly)
                            {

                                Meter.LoadLogEventDataSmart();
                                Meter.ReadJrOK = true;
                            }
                            if (Meter.readQualityParams && !Meter.ReadQualityParamsOK && !Meter.MultimMonitorOnly)
                            {
                                Meter.LoadQualityParams();
                                Meter.ReadQualityParamsOK = true;
                            }
                            // Reaching this line means every requested step ran. Clearing
                            // isRequestErrors makes the loop condition stop after this try.
                            Meter.isRequestErrors = false;

                            if (isRandomEui && Meter.useTimeRequest && Meter.deviceType != 3 && !Meter.MultimMonitorOnly && !MainVar.SetTimeNewPosition)
                            {
                                if (SetTime(Meter) && Config.Instance.UseGetTimeAfterSetTime)
                                {
                                    GetTime(Meter, id_session, port);
                                }
                            }

                            // DoDeviceUpdate is skipped under a test key.
                            if (!MeterDevice.IsTestKey)
                                Meter.DoDeviceUpdate();

                            // The device is closed and counted. continue goes to the loop
                            // condition, which ends the loop because isRequestErrors is now false.
                            Meter.Close();
                            countAllOK++;
                            continue;
                        }
                        catch (ThreadAbortException e)
                        {
                            // An abort while polling sets Cancel and logs no data or partial data
                            // depending on countAllOK. It tells FuncClass.RequestAbort and
                            // disables the calculation phase before leaving; the outer finally
                            // block still runs.
                            outResult = ecErrors.Cancel;
                            if (countAllOK == 0)
                                WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestNoData, e, outResult);
                            else
                                WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestNotFullData, e, outResult);
                            FuncClass.RequestAbort(port);
                            isRunCalc = false;
                            return;
                        }
                        catch (Exception e)
                        {
                            // Other errors are logged, the device is closed with errors ignored,
                            // and after one second the loop condition decides whether to retry. It
                            // retries while isRequestErrors is still set and tries remain.
                            WWErrors.ToConsole(name+": "+Meter.Capt + ": " + Properties.CommonResource.logRequestErrors, e, ecErrors.Exception);
                            try
                            {
                                Meter.Close();
                            }
                            catch { }
                            System.Threading.Thread.Sleep(1000);
                            continue;
                        }
                        finally
                        {
                            // Every try, successful or not, writes an end-of-device DB log.
                            WWErrors.ToDbLog(Meter.Capt, id_session, port, MainVar.DbLogMessageType.EndrequestMeter, Meter.IdDevice);
                        }
                    } while (errCode != ecErrors.HandShakeError && Meter.isRequestErrors && i++ < con.RepeatCnt);
                    // After the retries, automatic and reserve runs write MeterReadDataOK when the
                    // last try had no errors. Otherwise they write MeterReadDataError, except when
                    // the device failed its handshake on the first try.
                    if (point.RunType == RPoint.PointRunType.Automatic || 
                                        point.RunType == RPoint.PointRunType.Reserv)
                    {
                        if (!Meter.isRequestErrors)
                        {
                            // выполнен запрос без ошибок
                            MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                    MainVar.WorkEventType.MeterReadDataOK, Meter.PortID, Meter.IdFider);
                        }
                        else if (errCode != ecErrors.HandShakeError || i > 1)
                        {
                            // выполнен запрос с ошибками
                            MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                                    MainVar.WorkEventType.MeterReadDataError, Meter.PortID, Meter.IdFider);
                        }
                    }

                    // The rest of the list is not polled, and isRunCalc skips the calculation
                    // phase as well.
                    if (IsNeedScan && errCode == ecErrors.HandShakeError && list.Count > 1)
                    {
                        // анализ по сети - упал коннект - переходим к следующему
                        isRunCalc = false;
                        break;
                    }

                    // Waits SleepBetweenMeters between devices, but not after the last one and not
                    // while a search is in progress.
                    if (list.IndexOf(Meter) < list.Count - 1 && searchMeter == null)
                        System.Threading.Thread.Sleep(Config.Instance.SleepBetweenMeters);
                }
                // The search ended without a list entry matching the reported serial.
                if (IsNeedScan && !founded && searchMeter != null)
                {
                    WWErrors.ToConsole(String.Format(MainVar.ToLang(Config.Instance.activeLanguage, "Лічильник {0} не знайдено на порту", "Meter {0} not found on port", "Счетчик {0} не найден на порту"), searchMeter.MeterSerial));
                }
            }
            finally
            {
                // A UDP modem port that served exactly one successful device is flagged
                // DataSuccess before the connection is closed.
                if (con != null && con.IsOpened)
                {
                    if (countAllOK == 1 && con.ALUnits != null && con.ALUnits.Count == 1 &&
                        con.ALUnits[0] is NetworkPortUdp)
                    {
                        NetworkPortUdp np = con.ALUnits[0] as NetworkPortUdp;
                        if (np.UdpModem != null)
                        {
                            np.DataSuccess = true;
                        }
                    }
                    con.Close();
                }

                // These failure reports depend only on errCode, i.e. on the last device that was
                // tried.
                if (errCode == ecErrors.HandShakeError)
                {
                    string msgHandshakeFail = "";
                    foreach (string s in meterHandshakeFail)
                    {
                        msgHandshakeFail += s + ",";
                    }
                    FuncClass.ConnectMeterFail(port, msgHandshakeFail.Trim(new char[] { ',' }));
                }
                if (errCode == ecErrors.CreateConnectionFail)
                {
                    FuncClass.ConnectPortFail(port);
                }

                // Success needs every listed device counted. With 3 devices and 2 successes the
                // result is NotFullData and the partial-data message is logged.
                if (countAllOK > 0 && countAllOK == list.Count)
                {
                    outResult = ecErrors.NO_ERRORS;
                    WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestSuccess);
                }
                else
                {
                    outResult = ecErrors.NotFullData;
                    if (countAllOK == 0)
                        WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestNoData);
                    else
                        WWErrors.ToConsole(name + ": " + Properties.CommonResource.logRequestNotFullData);
                }

                if (con != null)
                {
                    // Traffic and duration are saved with the final result. For a two-unit
                    // connection whose second unit is a DeviceModem2, the closed event reports the
                    // modem's CsdDuration instead of the connection duration.
                    REQUEST.SaveStat(con.Duration, con.InTrafic, con.OutTrafic, name, outResult, id_session, port);

                    var csdDur = con.ALUnits.Count == 2 && con.ALUnits[1] is DeviceModem2 ? ((DeviceModem2)con.ALUnits[1]).CsdDuration : con.Duration;
                    if (point.RunType == RPoint.PointRunType.Automatic || point.RunType == RPoint.PointRunType.Reserv)
                    {
                        MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now,
                            MainVar.WorkEventType.ReqPointConectClosed, port, 0, csdDur.TotalSeconds.ToString().Replace(",", "."), "");
                    }
                }

                // Calculation phase, skipped under a test key or when isRunCalc was cleared.
                // Devices are processed in list order. FuncClass.IsRequestInterrupted is checked
                // before most steps, and a true result breaks out of the device loop, skipping the
                // rest, including the RECALC_DAY delete of the current device.
                if (!MeterDevice.IsTestKey && isRunCalc)
                {
                    if (errCode != ecErrors.CreateConnectionFail)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logCalculatingData);
                    }
                    foreach (MeterDevice meter in list)
                    {
                        if (FuncClass.IsRequestInterrupted())
                        {
                            break;
                        }

                        // Devices in remote-command mode get no calculations at all.
                        if (!meter.UseRemoteCommand)
                        {
                            if (searchMeter != null && founded && meter.MeterSerial != searchMeter.MeterSerial)
                            {
                                // если нашли и находили, и опрашивали эти - то расчеты только для этого, остальные - опрос только, чтобы не отвалилась точка
                                continue;
                            }
                            // The state flags are dumped only for devices whose type is not 1, 2
                            // or 3.
                            if (meter.deviceType != 1 && meter.deviceType != 2 && meter.deviceType != 3)
                            {
                                WWErrors.ToConsole(meter.Capt + " isRequestErrors=" + meter.isRequestErrors, meter.useDump);
                                WWErrors.ToConsole(meter.Capt + " OnlyCurrent=" + meter.OnlyCurrent, meter.useDump);
                                WWErrors.ToConsole(meter.Capt + " ReadAuOK=" + meter.ReadAuOK, meter.useDump);
                                WWErrors.ToConsole(meter.Capt + " GetAuOK=" + meter.GetAuOK, meter.useDump);
                                WWErrors.ToConsole(meter.Capt + " GetGrOK=" + meter.GetGrOK, meter.useDump);
                                WWErrors.ToConsole(meter.Capt + " GetGrPOK=" + meter.GetGrPOK, meter.useDump);
                            }

                            // CALC_AUTOREAD "0" turns off only the autoread rebuild steps; every
                            // other step still runs.
                            bool runCalcAutoread = true;
                            if (meter.MeterParam.ContainsKey("CALC_AUTOREAD"))
                            {
                                if (meter.MeterParam["CALC_AUTOREAD"].ToString() == "0")
                                {
                                    runCalcAutoread = false;
                                } 
                            }
                            // это добавлено, чтобы можно было не считать объекты, которые были зафиксированы до даты (дата фиксации может быть любой)
                            Object isFiksObj = SQLQuery.SelectScalar(string.Format("select val from t_fidersparam where paramname ='IS_FIXED' and idFiders={0}", meter.IdFider), DBToolKit.sqlConn);
                            // Fixed fiders (IS_FIXED "1") take this branch, which uses the
                            // database-side Recalc functions with FIXED_DAY as the Gr30 lower
                            // date. Others, and monitor-only devices, take the local branch with
                            // slave handling.
                            if (isFiksObj != null && isFiksObj.ToString() == "1" && !meter.MultimMonitorOnly)
                            {
                                DateTime fDay = DateTime.MinValue;
                                isFiksObj = SQLQuery.SelectScalar(string.Format("select val from t_fidersParam where idFiders={0} and paramName='FIXED_DAY'", meter.IdFider), DBToolKit.sqlConn);
                                if (isFiksObj != null && isFiksObj.ToString() != "")
                                {
                                    // An empty or unparsable FIXED_DAY leaves fDay at MinValue.
                                    DateTime.TryParse(isFiksObj.ToString(), out fDay);
                                }
                                // localDM is created on first use, because the Recalc calls below
                                // need it.
                                if (MainVar.localDM == null)
                                {
                                    MainVar.localDM = new DM();
                                    MainVar.localDM.Connect(null);
                                }
                                // CanCalculate gates each step: deviceType 3 only with
                                // Config.UseDBDataCalculate.
                                if (CanCalculate(meter.deviceType))
                                {
                                    // Gr is rebuilt from Pakaz when the device asks for it or when
                                    // only the second profile arrived.
                                    if (meter.NeedCalcGR || (meter.GetGrPOK && !meter.GetGrOK))
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " RecalcGrFromPakaz", meter.useDump);
                                        RecalcGrFromPakaz(meter.IdDevice, meter.IdFider, meter.OnlyCurrent, meter.useDump, meter);
                                    }

                                }
                                if (CanCalculate(meter.deviceType))
                                {
                                    if (meter.readGr || meter.readGrP)
                                    {
                                        if (!meter.MultimMonitorOnly)
                                        {
                                            if (FuncClass.IsRequestInterrupted())
                                            {
                                                break;
                                            }
                                            // Counts active fills with typefill other than 4,
                                            // FILL_TYPE "3" or unset, and FILL_RUN_TYPE "1", "2"
                                            // or unset. The fider itself is checked first, then
                                            // its slaves; any match runs FillMeterDataWithSlaves.
                                            string sqlFillExists = @"
                                            select count(*)
                                            from t_Fillfider ff join t_fill f on ff.idfill=f.idfill
                                            left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                            left join t_fillparams fp1 on f.idfill=fp1.idfill and fp1.paramname='FILL_RUN_TYPE'
                                            where isactive=1 and typefill<>4 and coalesce(fp.val, '3')='3' and coalesce(fp1.val, '1') in ('1','2')
                                            and idFiders=" + meter.IdFider;
                                            int fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                            if (fillCount <= 0)
                                            {
                                                sqlFillExists = @"
                                            select count(*)
                                            from t_Fillfider ff join t_fill f on ff.idfill=f.idfill
                                            left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                            left join t_fillparams fp1 on f.idfill=fp1.idfill and fp1.paramname='FILL_RUN_TYPE'
                                            where isactive=1 and typefill<>4 and coalesce(fp.val, '3')='3' and coalesce(fp1.val, '1') in ('1','2')
                                            and idFiders in (select idSlave from t_FiderLink where idMaster=" + meter.IdFider + ")";
                                                fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                            }
                                            if (fillCount > 0)
                                            {
                                                WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.FillMeterDataWithSlaves", meter.useDump);
                                                FillMeterDataWithSlaves(meter);
                                            }
                                        }
                                    }
                                }
                                // Gr30 is rebuilt from fDay whenever this pass got Gr or GrP data.
                                if (meter.GetGrOK || meter.GetGrPOK)
                                {
                                    if (FuncClass.IsRequestInterrupted())
                                    {
                                        break;
                                    }
                                    WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.CopyGrToGr30", meter.useDump);
                                    Recalc.CopyGrToGr30(false, MainVar.localDM, meter.IdFider, fDay, DateTime.MinValue);
                                    WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.CopyGrToGr30 Done", meter.useDump);
                                }
                                if (runCalcAutoread && CanCalculate(meter.deviceType) && meter.readAu)
                                {
                                    if (meter.GetGrOK || meter.GetGrPOK)
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.RecalcArchiveData - 1", meter.useDump);
                                        // Recalc.RecalcArchiveData returns either an error string,
                                        // which is logged, or an ArrayList of SQL strings that the
                                        // device runs through queryResult and ExecSqls. It is
                                        // called twice, with last argument 1 and then 2.
                                        Object omas = Recalc.RecalcArchiveData(MainVar.localDM, meter.IdDevice, meter.IdFider, 0, DateTime.MinValue, 109, 1);
                                        if (omas is string)
                                        {
                                            WWErrors.ToConsole(omas.ToString());
                                        }
                                        else if (omas != null && ((ArrayList)omas).Count > 0)
                                        {
                                            meter.queryResult = (string[])((ArrayList)omas).ToArray(typeof(string));
                                            meter.ExecSqls();
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.RecalcArchiveData - 2", meter.useDump);
                                        omas = Recalc.RecalcArchiveData(MainVar.localDM, meter.IdDevice, meter.IdFider, 0, DateTime.MinValue, 109, 2);
                                        if (omas is string)
                                        {
                                            WWErrors.ToConsole(omas.ToString());
                                        }
                                        else if (omas != null && ((ArrayList)omas).Count > 0)
                                        {
                                            meter.queryResult = (string[])((ArrayList)omas).ToArray(typeof(string));
                                            meter.ExecSqls();
                                        }
                                    }
                                }
                                // Pakaz is recomputed in the first step when the device asks for
                                // it or when only Gr arrived, and in the second step also whenever
                                // GrP arrived.
                                if (CanCalculate(meter.deviceType))
                                {
                                    if (meter.NeedCalcGRP || (meter.GetGrOK && !meter.GetGrPOK))
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.RecalcPakazGr - 1", meter.useDump);
                                        // Recalc.RecalcPakazGr returns SQL text, and a non-empty
                                        // result runs on the shared connection.
                                        string echo_str= Recalc.RecalcPakazGr(MainVar.localDM, meter.IdDevice, meter.IdFider, DateTime.MinValue, 1);
                                        if (!String.IsNullOrEmpty(echo_str))
                                        {
                                            if (meter.showSqls) WWErrors.ToConsole("SQL: {0}", echo_str);
                                            SQLQuery.ExecNonQuery(echo_str, DBToolKit.sqlConn);
                                        }
                                    }
                                }
                                if (CanCalculate(meter.deviceType))
                                {
                                    if (meter.NeedCalcGRP || meter.GetGrOK || meter.GetGrPOK)
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.RecalcPakazGr - 2", meter.useDump);
                                        string echo_str= Recalc.RecalcPakazGr(MainVar.localDM, meter.IdDevice, meter.IdFider, DateTime.MinValue, 2);
                                        if (!String.IsNullOrEmpty(echo_str))
                                        {
                                            if (meter.showSqls) WWErrors.ToConsole("SQL: {0}", echo_str);
                                            SQLQuery.ExecNonQuery(echo_str, DBToolKit.sqlConn);
                                        }
                                    }
                                }
                                // Errors in the compensation analysis are logged and do not stop
                                // the script step that follows.
                                if (CanCalculate(meter.deviceType))
                                {
                                    try
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        WWErrors.Logger.ToLog(String.Format(Properties.CommonResource.cAnalysisCompensationMeterData,"", meter.nMeter), MsgType.MSG);
                                        Recalc.CompensationMeterData(MainVar.localDM, meter.IdFider, WWErrors.Logger, false);
                                    }
                                    catch (Exception e)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.cErrorAnalysisCompensationMeterData + ": " + e.Message);
                                    }
                                }
                                try
                                {
                                    if (FuncClass.IsRequestInterrupted())
                                    {
                                        break;
                                    }
                                    // ExecuteScripts still runs after a handshake failure; only
                                    // CreateConnectionFail prevents it.
                                    if (errCode != ecErrors.CreateConnectionFail) //если ошибка создания соединения, скрипты работать не будут, при этом подавляются ошибки по сети
                                    {
                                        Recalc.ExecuteScripts(MainVar.localDM, WWErrors.Logger, meter.IdFider, Config.Instance.CalcScriptEnable);
                                    }
                                }
                                catch (Exception e)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.logScriptCalcError + e.Message);
                                }
                            }
                            else
                            {
                                // Local branch: the same stages done by this class's helpers, most
                                // of which also process the master's linked slave fiders.
                                if (CanCalculate(meter.deviceType))
                                {
                                    // Monitor-only devices skip almost every stage here, except
                                    // saldo's gate, which also checks MultimMonitorOnly, and the
                                    // script step.
                                    if (meter.NeedCalcGR || (meter.GetGrPOK && !meter.GetGrOK))
                                    {
                                        if (!meter.MultimMonitorOnly)
                                        {
                                            if (FuncClass.IsRequestInterrupted())
                                            {
                                                break;
                                            }
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " RecalcGrFromPakazWithSlaves", meter.useDump);
                                            RecalcGrFromPakazWithSlaves(meter.IdDevice, meter.IdFider, meter.OnlyCurrent, meter.useDump, meter);
                                        }
                                    }
                                }
                                if (CanCalculate(meter.deviceType))
                                {
                                    if (meter.readGr || meter.readGrP)
                                    {
                                        if (!meter.MultimMonitorOnly)
                                        {
                                            if (FuncClass.IsRequestInterrupted())
                                            {
                                                break;
                                            }
                                            // Same fill check as in the fixed branch: the fider
                                            // first, then its slaves.
                                            string sqlFillExists = @"
                                            select count(*)
                                            from t_Fillfider ff join t_fill f on ff.idfill=f.idfill
                                            left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                            left join t_fillparams fp1 on f.idfill=fp1.idfill and fp1.paramname='FILL_RUN_TYPE'
                                            where isactive=1 and typefill<>4 and coalesce(fp.val, '3')='3' and coalesce(fp1.val, '1') in ('1','2')
                                            and idFiders=" + meter.IdFider;
                                            int fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                            if (fillCount <= 0)
                                            {
                                                sqlFillExists = @"
                                            select count(*)
                                            from t_Fillfider ff join t_fill f on ff.idfill=f.idfill
                                            left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                            left join t_fillparams fp1 on f.idfill=fp1.idfill and fp1.paramname='FILL_RUN_TYPE'
                                            where isactive=1 and typefill<>4 and coalesce(fp.val, '3')='3' and coalesce(fp1.val, '1') in ('1','2')
                                            and idFiders in (select idSlave from t_FiderLink where idMaster=" + meter.IdFider + ")";
                                                fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                            }
                                            if (fillCount > 0)
                                            {
                                                WWErrors.ToConsole(Properties.CommonResource.logRun + " FillMeterDataWithSlaves", meter.useDump);
                                                FillMeterDataWithSlaves(meter);
                                            }
                                        }
                                    }
                                }
                                if (meter.GetGrOK || meter.GetGrPOK)
                                {
                                    if (!meter.MultimMonitorOnly)
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        // Active fills of typefill 4 on the fider or its slaves
                                        // trigger FillMeterTechPrognosisWithSlaves.
                                        string sqlFillExists = "select count(*) from t_Fillfider ff join t_fill f on ff.idfill=f.idfill where isactive=1 and typefill=4 and idFiders=" + meter.IdFider;
                                        int fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                        if (fillCount <= 0)
                                        {
                                            sqlFillExists = "select count(*) from t_Fillfider ff join t_fill f on ff.idfill=f.idfill where isactive=1 and typefill=4 and idFiders in (select idSlave from t_FiderLink where idMaster=" + meter.IdFider + ")";
                                            fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                        }
                                        if (fillCount > 0)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " FillMeterPrognosisWithSlaves", meter.useDump);
                                            FillMeterTechPrognosisWithSlaves(meter);
                                        }
                                    }
                                }
                                // Autoread rebuilds, for the master and then for its slaves, need
                                // Gr or GrP from this pass and CALC_AUTOREAD not "0".
                                if (runCalcAutoread && CanCalculate(meter.deviceType))
                                {
                                    if (meter.GetGrOK || meter.GetGrPOK)
                                    {
                                        if (!meter.MultimMonitorOnly)
                                        {
                                            if (FuncClass.IsRequestInterrupted())
                                            {
                                                break;
                                            }
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " RecalcArchiveData", meter.useDump);
                                            RecalcArchiveData(meter.IdDevice, meter.IdFider, meter.Capt, meter.useDump, meter);
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " RecalcAllSlaveMeters", meter.useDump);
                                            RecalcAllSlaveMeters(meter.IdFider, meter.useDump);
                                        }
                                    }

                                }
                                // Stays MaxValue unless RecalcPakazGr runs; MaxValue makes
                                // CopyGrToGr30 skip its val_pokaz copy.
                                DateTime copyGrPokazDt = DateTime.MaxValue;
                                if (CanCalculate(meter.deviceType))
                                {
                                    if (meter.NeedCalcGRP || (meter.GetGrOK && !meter.GetGrPOK))
                                    {
                                        if (!meter.MultimMonitorOnly)
                                        {
                                            if (FuncClass.IsRequestInterrupted())
                                            {
                                                break;
                                            }
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " RecalcPakazGr", meter.useDump);
                                            // The returned start date later limits the val_pokaz
                                            // copy to d_gr30. Slaves are recomputed only when
                                            // listed in SlavesReadGr, or all of them when that
                                            // list is null.
                                            copyGrPokazDt = RecalcPakazGr(meter.IdDevice, meter.IdFider, meter.Capt, false, meter.useDump, meter);
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " RecalcPakazGrAllSlaveMeters", meter.useDump);
                                            RecalcPakazGrAllSlaveMeters(meter.IdFider, meter.useDump, meter.OnlyCurrent, meter.SlavesReadGr);
                                        }
                                    }
                                }
                                // Saldo runs only for deviceType 0 with a non-zero integer
                                // SALDO_SOURCE in FiderParam; a missing or unparsable value counts
                                // as 0.
                                if (meter.deviceType == 0)
                                {
                                    if (meter.GetGrOK || meter.GetGrPOK)
                                    {
                                        if (!meter.MultimMonitorOnly)
                                        {
                                            int calcSource = 0;
                                            if (meter.FiderParam.ContainsKey("SALDO_SOURCE"))
                                            {
                                                int.TryParse(meter.FiderParam["SALDO_SOURCE"].ToString(), out calcSource);
                                            }
                                            if (calcSource != 0)
                                            {
                                                WWErrors.ToConsole(Properties.CommonResource.logRun + " Recalc.CalcSaldo", meter.useDump);
                                                CalcMeterSaldo(meter, calcSource);
                                            }
                                        }
                                    }
                                }
                                if (meter.GetGrOK || meter.GetGrPOK)
                                {
                                    if (!meter.MultimMonitorOnly)
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " CopyGrToGr30WithSlaves", meter.useDump);
                                        // Runs after saldo, so a DataMinDate lowered by
                                        // CalcMeterSaldo widens the Gr30 copy.
                                        CopyGrToGr30WithSlaves(meter.IdFider, meter.IdDevice, copyGrPokazDt, meter.SlavesReadGr, meter);
                                    }
                                }
                                if (meter.readGr || meter.readGrP)
                                {
                                    if (!meter.MultimMonitorOnly)
                                    {
                                        if (FuncClass.IsRequestInterrupted())
                                        {
                                            break;
                                        }
                                        // Fills with FILL_TYPE "1" on the fider or its slaves
                                        // trigger FillMeterCommPrognosisWithSlaves. An unset
                                        // FILL_TYPE counts as "3" and does not.
                                        string sqlFillExists = @"
                                            select count(*) from t_Fillfider ff join t_fill f on ff.idfill=f.idfill left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                                where isactive=1 and coalesce(fp.val, '3')='1' and idFiders=" + meter.IdFider;
                                        int fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                        if (fillCount <= 0)
                                        {
                                            sqlFillExists = @"
                                            select count(*) from t_Fillfider ff join t_fill f on ff.idfill=f.idfill left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                                where isactive=1 and coalesce(fp.val, '3')='1' and idFiders in (select idSlave from t_FiderLink where idMaster=" + meter.IdFider + ")";
                                            fillCount = int.Parse(SQLQuery.SelectScalar(sqlFillExists, DBToolKit.sqlConn).ToString());
                                        }
                                        if (fillCount > 0)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.logRun + " FillMeterCommPrognosisWithSlaves", meter.useDump);
                                            FillMeterCommPrognosisWithSlaves(meter);
                                        }
                                    }
                                }
                                try
                                {
                                    string counter;
                                    // On PG the query returns 0 or 1 through exists; elsewhere it
                                    // counts rows. Either way only "0" means there is no active
                                    // script.
                                    if (Config.Instance.DB_TYPE == "PG")
                                    {
                                        counter = ModuleDB.SelectString("select cast(exists(select 1 from t_script where s_active<>0) as int)");
                                    }
                                    else
                                    {
                                        counter = ModuleDB.SelectString("select count(*) from t_script where s_active<>0");
                                    }
                                    if (counter != "0")
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.logRun + " ExecuteScripts", meter.useDump);
                                        bool useSector = MainVar.UseScriptAndRPSector;
                                        ExecuteScripts(meter.IdFider, meter, useSector);
                                        // Slaves get script tasks only when the last device's
                                        // error was neither a handshake failure nor a connection
                                        // failure.
                                        if (errCode != ecErrors.HandShakeError && errCode != ecErrors.CreateConnectionFail)
                                        {
                                            ExecuteScriptsSlaves(meter.IdFider, useSector);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.logScriptCalcError + e.Message);
                                }
                            }
                            // RECALC_DAY is deleted for every device processed here, whichever
                            // branch it took.
                            WWErrors.ToConsole(Properties.CommonResource.logRun + " DelRecalcDay", meter.useDump);
                            SQLQuery.ExecNonQuery(String.Format("DELETE FROM t_fidersparam WHERE idfiders={0} AND paramname = 'RECALC_DAY'", meter.IdFider), DBToolKit.sqlConn);
                        }
                    }
                    WWErrors.ToConsole(Properties.CommonResource.logCalcEnd);
                }
            }
            // When not every device succeeded, a connection with a reserve configured starts the
            // reserve ports.
            if (countAllOK != list.Count)
            {
                if (con != null && con.UseReserve)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logUseReserve2);
                    FuncClass.StartReserv(con.ReservePortList);
                }
            }
            // UpdatePort receives the device count and the number of successes, e.g. 3 and 2 for a
            // partial pass.
            FuncClass.UpdatePort(port, DateTime.Now, list.Count, countAllOK);
            WWErrors.ToConsole(Properties.CommonResource.logRequestThreadEnd);
            return;
        }

        /// <summary>
        /// deviceType 3 is calculated only when Config.UseDBDataCalculate is set; every other type
        /// is always calculated.
        /// </summary>
        private static bool CanCalculate(int devType)
        {
            if (devType != 3)
            {
                return true;
            }
            return Config.Instance.UseDBDataCalculate;
        }

        /// <summary>
        /// Sends one SMS on the point's port. RemoteTaskName has its tags filled from ScriptVals. A
        /// failure is reported as CreateConnectionFail, or as CreateConnectionFail_Busy when the
        /// connection is busy, in which case ConnectPortFail is not called. The connection is
        /// closed and statistics saved in all cases.
        /// </summary>
        private static void SMSCycle(int id_session, RPoint point, out ecErrors outResult)
        {
            int port = point.ID;
            Connect con = new Connect(port);
            outResult = ecErrors.NO_ERRORS;
            try
            {
                string cmd = ScriptFunc.ReplaceTags(point.RemoteTaskName, point.ScriptVals);
                WWErrors.ToConsole("----------------------------------------------------------------------------------------------------");
                WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Відправка СМС '{0}'", "Send SMS '{0}'", "Отправка СМС '{0}'"), cmd);
                con.SendSms(cmd);
                WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Відправку завершено", "Send done", "Отправка закончена"));
            }
            catch (Exception e)
            {
                // RequestFail gets the current time unless the first unit is a SerialPort2 that is
                // closed, as in MeterCycle.
                SerialPort2 sp2 = con.ALUnits[0] as SerialPort2;
                bool toDispatcher = sp2 == null || (sp2 != null && sp2.IsOpen);
                outResult = ecErrors.CreateConnectionFail;
                if (con.IsBusy)
                    outResult = ecErrors.CreateConnectionFail_Busy;
                else
                    FuncClass.ConnectPortFail(port);
                FuncClass.RequestFail(port, toDispatcher ? DateTime.Now : DateTime.MinValue);
                WWErrors.ToConsole(Properties.CommonResource.logRequestAborted, e, outResult);
            }
            finally
            {
                con.Close();
                REQUEST.SaveStat(con.Duration, con.InTrafic, con.OutTrafic, point.Name, outResult, id_session, port);
            }

            // Runs after a failure too, so the port is always reported as one device with one
            // success.
            FuncClass.UpdatePort(port, DateTime.Now, 1, 1);
            WWErrors.ToConsole(Properties.CommonResource.logRequestThreadEnd);
            return;
        }

        /// <summary>
        /// Queues a t_calc task for each active script attached to the fider's node tree, via
        /// InternalAddScriptTask. When sqls is given, the task SQL is appended to that list instead
        /// of being run. With a meter, scripts whose type needs data this pass did not read are
        /// skipped. Without sectors the loop stops at the first script that queued a task. With
        /// sectors only the first script of each sector is tried.
        /// </summary>
        public static void ExecuteScripts(int fiderId, MeterDevice meter, bool useSector = false, List<string> sqls = null)
        {
            if (FuncClass.IsRequestInterrupted())
            {
                return;
            }
            IDataReader scriptReader = null;
            int id = -1;
            try
            {
                // Logging happens only when tasks are run directly, not when SQL is being
                // collected.
                if (sqls == null) WWErrors.ToConsole(Properties.CommonResource.logRun + " ExecuteScripts idfiders=" + fiderId.ToString(), Config.Instance.useDump_);
                string script_sql;
                if (MainVar.cDB_TYPE == "PG")
                {
                    if (useSector)
                    {
                        // On PG the node set comes from nodetree on the node of the FIDER or
                        // CALCDATA object. The subtype column is selected only with
                        // UseScriptSubtype, which is also the only case in which it is read below.
                        script_sql = String.Format("SELECT s_id,s_type,s_text,idSector{1} FROM t_script WHERE s_active=1 AND s_id in (SELECT s_ref FROM t_script_nodes WHERE isactive=1 AND idnode in (select * from nodetree((select idnode from t_conftree where objref={0} and (typedenom='FIDER' or typedenom='CALCDATA')), 2))) order by idSector,s_id", fiderId,
                            MainVar.UseScriptSubtype ? ",subtype" : "");
                    }
                    else
                    {
                        script_sql = String.Format("SELECT s_id,s_type,s_text{1} FROM t_script WHERE s_active=1 AND s_id in (SELECT s_ref FROM t_script_nodes WHERE isactive=1 AND idnode in (select * from nodetree((select idnode from t_conftree where objref={0} and (typedenom='FIDER' or typedenom='CALCDATA')), 2)))", fiderId,
                            MainVar.UseScriptSubtype ? ",subtype" : "");
                    }
                }
                else
                {
                    // Other databases filter nodes through fgetnodefidersid; Oracle wraps the call
                    // in TABLE(...), others use the MainVar.FuncPrefix prefix.
                    script_sql = String.Format("SELECT * FROM t_script WHERE s_active=1 AND s_id in (SELECT s_ref FROM t_script_nodes WHERE isactive=1 AND {0} in (SELECT * FROM {1}fgetnodefidersid(idnode){2}))", 
                        fiderId, (MainVar.cDB_TYPE == "ORA" ? "TABLE(" : MainVar.FuncPrefix), (MainVar.cDB_TYPE == "ORA" ? ")" : String.Empty));
                    if (useSector)
                    {
                        script_sql += " order by idSector,s_id";
                    }
                }
                scriptReader = ModuleDB.Select(script_sql);
                if (scriptReader != null)
                {
                    int curSector = -1;
                    while (scriptReader.Read())
                    {
                        id = int.Parse(scriptReader["s_Id"].ToString());
                        short type = short.Parse(scriptReader["s_type"].ToString());
                        int sectorId = 0;
                        if (useSector)
                        {
                            // An empty or non-numeric idSector reads as sector 0.
                            int.TryParse(scriptReader["idSector"].ToString(), out sectorId);
                        }
                        Nullable<int> subtype = null;
                        if (MainVar.UseScriptSubtype)
                        {
                            object st_obj = scriptReader["subtype"];
                            if (!(st_obj is DBNull))
                            {
                                subtype = Convert.ToInt32(st_obj);
                            }
                        }
                        if (meter != null)
                        {
                            // Type 1 needs Mu or quality data, types 2 and 3 need any of Gr, GrP
                            // or Au, and type 4 needs journal data or SupplyMonitoring "1" on the
                            // fider. Other types always pass.
                            switch (type)
                            {
                                case 1: //запросы ПКЭ
                                    if (!(meter.ReadMuOK || meter.ReadQualityParamsOK)) continue;
                                    break;
                                case 2://запросы ГРП
                                    if (!(meter.ReadGrOK || meter.ReadGrPOK || meter.ReadAuOK)) continue;
                                    break;
                                case 3://запросы АЧ
                                    if (!(meter.ReadAuOK || meter.ReadGrPOK || meter.ReadGrOK)) continue;
                                    break;
                                case 4://запросы жур событий
                                    if (!meter.ReadJrOK && (!(meter.FiderParam.ContainsKey(cSupplyMonitoring) && meter.FiderParam[cSupplyMonitoring].ToString() == "1"))) continue;
                                    break;
                                default: break;
                            }
                        }
                        // With sectors 1, 1, 2 in row order, only the first and third rows are
                        // tried. Without sectors, rows A, B, C stop after the first that finds new
                        // data.
                        bool breakCheck = false;
                        if (!useSector || (useSector && sectorId != curSector))
                        {
                            breakCheck = InternalAddScriptTask(fiderId, id, type, null, sectorId, sqls, subtype);
                        }
                        if (breakCheck && !useSector)
                        {
                            break;
                        }
                        curSector = sectorId;
                    }
                    scriptReader.Close();
                }
            }
            catch (Exception exp)
            {
                // The message names the last script id read; the remaining scripts are not
                // processed after an error.
                WWErrors.ToConsole(string.Format("Помилка виконання скрипта s_id={0} {1}!", id, exp));
                if (scriptReader != null)
                {
                    scriptReader.Close();
                }
            }
        }

        /// <summary>
        /// Inserts a t_calc row, starting now with calcmode 1, for each slave fider of idMaster
        /// that lies under a node with an active script. All rows go in a single multi-row insert;
        /// with useSector each row also carries the script's sector. An interruption while reading
        /// returns without inserting anything.
        /// </summary>
        public static void ExecuteScriptsSlaves(int idMaster, bool useSector = false)
        {
            if (FuncClass.IsRequestInterrupted())
            {
                return;
            }
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            IDataReader dr;
            string sqltxt;
            if (MainVar.cDB_TYPE == "PG")
            {
                if (useSector)
                {
                    // The recursive query starts at nodes with active scripts and descends through
                    // parentref to all child nodes, carrying the sector. It returns slaves whose
                    // node type is FIDER, CALCDATA or LINK.
                    sqltxt = String.Format(@"WITH RECURSIVE tree(objref, idnode, typedenom, idsector) as 
    (
 SELECT t.objref, t.idnode, t.typedenom, n.idsector FROM t_conftree t,
	(SELECT distinct n.idnode,s.idsector FROM t_script s,t_script_nodes n where s.s_active=1 and n.s_ref=s.s_id and n.isactive=1) n 
	WHERE t.idnode=n.idnode
 UNION 
 SELECT t.objref, t.idnode, t.typedenom, tree.idsector FROM t_conftree t
 INNER JOIN tree ON tree.idnode = t.parentref
    )
 SELECT t.objref as id,t.idsector FROM t_FiderLink l, tree t 
   WHERE l.idMaster={0} and t.objref=l.idslave and t.typedenom in ('FIDER','CALCDATA','LINK')", idMaster);
                }
                else
                {
                    sqltxt = String.Format(@"WITH RECURSIVE tree(objref, idnode, typedenom) as 
    (
 SELECT objref, idnode, typedenom FROM t_conftree WHERE idnode in (SELECT distinct n.idnode FROM t_script s,t_script_nodes n where s.s_active=1 and n.s_ref=s.s_id and n.isactive=1)
 UNION 
 SELECT t_conftree.objref, t_conftree.idnode, t_conftree.typedenom FROM t_conftree 
 INNER JOIN tree ON tree.idnode = t_conftree.parentref
    )
 SELECT t.objref FROM t_FiderLink l, tree t 
   WHERE l.idMaster={0} and t.objref=l.idslave and t.typedenom in ('FIDER','CALCDATA','LINK')", idMaster);
                }
            }
            else if (useSector)
            {
                sqltxt = String.Format(@"SELECT l.idslave,i.idsector from t_FiderLink l, 
(select s.idsector,n.idnode as idnode from t_script s JOIN t_script_nodes n on n.isactive=1 and n.s_ref=s.s_id and s.s_active=1) i
WHERE l.idMaster={0} and l.idslave in (select id from {1}fgetnodefidersid(i.idnode))", idMaster, MainVar.FuncPrefix);
            }
            else
            {
                sqltxt = String.Format(@"SELECT l.idslave from t_FiderLink l, 
(select n.idnode as idnode from t_script s JOIN t_script_nodes n on n.isactive=1 and n.s_ref=s.s_id and s.s_active=1) i
WHERE l.idMaster={0} and l.idslave in (select id from {1}fgetnodefidersid(i.idnode))", idMaster, MainVar.FuncPrefix);
            }

            dr = SQLQuery.Select(sqltxt, DBToolKit.sqlConn);
            StringBuilder sqlString = new StringBuilder();
            int cnt = 0;
            string sectorStr = useSector ? ",idSector" : "";
            while (dr.Read())
            {
                if (FuncClass.IsRequestInterrupted())
                {
                    dr.Close();
                    return;
                }
                string sectorVal = useSector ? string.Format(",{0}", dr[1]) : "";
                // The first row opens the insert and later rows append value tuples. Slaves 5 and
                // 8 give "insert ... values (5,now,null,1), (8,now,null,1);".
                if (sqlString.Length <= 0)
                {
                    sqlString.Append(String.Format("insert into t_calc (idfiders, dtbegin, dtend, calcmode{2}) values ({0},{1},null,1{3})", 
                        dr[0], MainVar.DateToDateTimeFormat(DateTime.Now), sectorStr, sectorVal));
                }
                else
                {
                    sqlString.Append(String.Format(", ({0},{1},null,1{2})", 
                        dr[0], MainVar.DateToDateTimeFormat(DateTime.Now), sectorVal));
                }
                cnt++;
            }
            dr.Close();
            if (sqlString.Length > 0)
            {
                sqlString.Append(';');
                SQLQuery.ExecNonQuery(sqlString.ToString(), DBToolKit.sqlConn);
                // The logged count is the number of value tuples inserted.
                WWErrors.ToConsole(String.Format(Properties.CommonResource.cAddLinkedScript, cnt));
            }
        }

        /// <summary>
        /// Appends one t_calc insert for the fider starting at firstDt and returns the same list.
        /// The idSector column is added only for a positive sectorId with
        /// MainVar.UseScriptAndRPSector on.
        /// </summary>
        public static List<string> MakeAddScriptTaskSQL(int fiderId, DateTime firstDt, int sectorId, List<string> sqls)
        {
            if (sectorId > 0 && MainVar.UseScriptAndRPSector)
            {
                sqls.Add(String.Format("insert into t_calc (idfiders,dtbegin,dtend,calcmode,idSector) values ({0},{1},null,1,{2})", 
                    fiderId, MainVar.DateToDateTimeFormat(firstDt), sectorId));
            }
            else
            {
                sqls.Add(String.Format("insert into t_calc (idfiders,dtbegin,dtend,calcmode) values ({0},{1},null,1)", 
                    fiderId, MainVar.DateToDateTimeFormat(firstDt)));
            }
            return sqls;
        }

        /// <summary>
        /// Finds the earliest data time after the script's last-run date in the table that matches
        /// the script type, and queues a t_calc task from that time. Type 0 always uses the current
        /// time. Returns true when a task was queued or appended to extSqls. Returns false when
        /// there is no newer data or on any error.
        /// </summary>
        private static bool InternalAddScriptTask(int fiderId, int scriptId, short sType, string script_txt, int sectorId, List<string> extSqls = null, Nullable<int> subtype = null)
        {
            bool res=false;
            try
            {
                // The last-run date is clamped to at most 30 days ago by getLastScriptDate.
                DateTime lastScriptDate = getLastScriptDate(fiderId, scriptId);
                String table_name = string.Empty;
                String filter_col = string.Empty;
                String subtype_flt = string.Empty;
                String sql;

                if (sType == 0)
                {
                    // Type 0 selects the current time, so such a script always gets a task.
                    sql = String.Format("select {0} as dt{1}", MainVar.DateToDateTimeFormatMiSec(DateTime.Now, false), MainVar.OraDual);
                }
                else
                {
                    // Если выбрана вкладка Журнал событий - table=d_jurnal и Dr=0
                    if (sType == 1)
                    {
                        table_name = "d_Quality";
                        if (subtype != null)
                        {
                            // -1 limits d_Quality to idparam below 100; 0 to 5 limit it to the
                            // sp_quality params with that typeparam. Other subtypes add no filter.
                            switch (subtype)
                            {
                                case -1: // Глобальные параметры, подстановка пользовательского вида пока не используется
                                    subtype_flt = " and idparam<100";
                                    break;
                                case 0:  // 1 - Информация о качестве напряжения электроэнергии (класс точности измерений ...)
                                case 1:  // 2 - Частота электросети
                                case 2:  // 3 - Прямая последовательность напряжений
                                case 3:  // 4 - Обратная последовательность напряжений
                                case 4:  // 5 - Нулевая последовательность напряжений
                                case 5:  // 6 - Искажения напряжения
                                    subtype_flt = string.Format(" and idparam in (select idparam from sp_quality where typeparam={0})", subtype);
                                    break;
                                default: break;
                            }
                        }
                    }
                    else if (sType == 2)
                    {
                        table_name = "d_Gr30";
                        // For fiders of idtypefider -2, d_Gr30 rows are limited to rcode 109.
                        if (ModuleDB.SelectStringNE(string.Format("select idtypefider from t_fiders where idfiders={0}", fiderId)) == "-2")
                        {
                            filter_col = string.Format(" and rcode={0}", 109);
                        }
                    }
                    else if (sType == 3)
                    {
                        table_name = "d_Autoread";
                    }
                    else if (sType == 4)
                    {
                        table_name = "d_jurnal";
                    } else if (sType == 5)
                    {
                        table_name = "d_gr";
                        if (ModuleDB.SelectStringNE(string.Format("select idtypefider from t_fiders where idfiders={0}", fiderId)) == "-2")
                        {
                            filter_col = string.Format(" and rcode={0}", 109);
                        }
                    }

                    if (sType == 2)
                    {
                        // Rows are grouped by dt and ordered, so the first row read is the
                        // earliest new timestamp, and only that row is used. Type 2 also leaves
                        // out rcode 113.
                        sql = String.Format("select dt{0} from {1} where idfiders={2} and dt>{3}{4} and rcode<>{5} group by dt{0} order by dt", 
                            String.Empty, table_name, fiderId, MainVar.DateToDateTimeFormat(lastScriptDate), filter_col + subtype_flt, 113);
                    }
                    else
                    {
                        sql = String.Format("select dt{0} from {1} where idfiders={2} and dt>{3}{4} group by dt{0} order by dt", 
                            String.Empty, table_name, fiderId, MainVar.DateToDateTimeFormat(lastScriptDate), filter_col + subtype_flt);
                    }
                }
                IDataReader dr = ModuleDB.Select(sql);
                if (dr == null)
                {
                    return false;
                }
                List<String> sqlArr = new List<string>();
                if (dr.Read())
                {
                    // With extSqls the insert is appended to the caller's list and true is
                    // returned at once. Otherwise it is run right away below.
                    if (extSqls == null)
                    {
                        sqlArr = MakeAddScriptTaskSQL(fiderId, (DateTime)dr["dt"], sectorId, sqlArr);
                    }
                    else
                    {
                        extSqls = MakeAddScriptTaskSQL(fiderId, (DateTime)dr["dt"], sectorId, extSqls);
                        dr.Close();
                        return true;
                    }
                    res = true;
                }
                dr.Close();

                ModuleDB.ExecNonQuery(string.Join(";", sqlArr.ToArray()));
                // With showSqls the executed statements are echoed to the console.
                if (Config.Instance.showSqls)
                { 
                    sqlArr.ForEach(x => WWErrors.ToConsole(" SQLS << " + x));
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Помилка виконання скрипту!", "Script execution error!", "Ошибка выполнения скрипта!"), e);
                return false;
            }
            return res;
        }

        /// <summary>
        /// Reads fider parameter SCR_&lt;scriptId&gt; as the script's last-run time in
        /// MainVar.cDTimeMiSec. The result is never earlier than today minus 30 days: an older,
        /// missing, unparsable or non-string value gives that default.
        /// </summary>
        private static DateTime getLastScriptDate(int fiderId, int scriptId)
        {
            DateTime defDate = DateTime.Today.AddDays(-30);
            object res = ModuleDB.SelectScalar("select val from t_fidersparam where idfiders={0} and paramname='SCR_{1}'", fiderId, scriptId);
            DateTime resDate;
            if (res is string && DateTime.TryParseExact(res.ToString(), MainVar.cDTimeMiSec, null, System.Globalization.DateTimeStyles.None, out resDate))
            {
                if (resDate > defDate)
                {
                    return resDate;
                }
                else return defDate;
            }
            return defDate;
        }

        /// <summary>
        /// Uses the device's Nmeter as the serial shown in the log.
        /// </summary>
        public static void CopyGrToGr30(int idFider, DateTime copyGrPokazDt, MeterDevice meterDevice)
        {
            CopyGrToGr30(idFider, copyGrPokazDt, meterDevice, meterDevice.Nmeter);
        }
        /// <summary>
        /// Calls fUpdate_Gr30 for the fider with a start and an end date. Both come from the
        /// device's explicit period when both ends are set. Otherwise the start is DataMinDate or
        /// null and the end is null. Errors are logged, not thrown.
        /// </summary>
        public static void CopyGrToGr30(int idFider, DateTime copyGrPokazDt, MeterDevice meterDevice, string serial)
        {
            if (FuncClass.IsRequestInterrupted())
            {
                return;
            }
            try
            {
                string startPeriodStr, stopPeriodStr;
                if (meterDevice != null && meterDevice.StartPeriodDate.HasValue && meterDevice.StopPeriodDate.HasValue)
                {
                    startPeriodStr = string.Format("'{0}'", meterDevice.StartPeriodDate.Value.ToString(MainVar.cDTime));
                    stopPeriodStr = string.Format("'{0}'", meterDevice.StopPeriodDate.Value.ToString(MainVar.cDTime));
                }
                else
                {
                    stopPeriodStr = "null";
                    if (meterDevice != null && meterDevice.DataMinDate.HasValue)
                    {
                        startPeriodStr = string.Format("'{0}'", meterDevice.DataMinDate.Value.ToString(MainVar.cDTime));    
                    }
                    else
                    {
                        startPeriodStr = "null";
                    }
                }
                WWErrors.ToConsole(Properties.CommonResource.logRun + " CopyGrToGr30 idFiders=" + idFider.ToString() + " serial=" + serial + " dtStart=" + startPeriodStr, Config.Instance.useDump_);
                ModuleDB.ExecNonQuery(MainVar.MakeExecSQL("fUpdate_Gr30", String.Format("{0},{1},{2}", idFider, startPeriodStr, stopPeriodStr)));
                // With CopyGrPokaz30 and a real copyGrPokazDt, val_pokaz is copied from the d_gr
                // row with the same fider, dr, dt and h25 for every d_gr30 row from that date on.
                // Rows without a match get null from the subquery.
                if (Config.Instance.CopyGrPokaz30 && copyGrPokazDt != DateTime.MaxValue)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logRun + " CopyGrToGr30WithSlaves CopyGrPokaz30 idfiders=" + idFider.ToString(), Config.Instance.useDump_);
                    ModuleDB.ExecNonQuery(String.Format(@"update d_gr30 set val_pokaz = (select val_pokaz from d_gr g where g.idfiders = d_gr30.idfiders and g.dr = d_gr30.dr and g.dt = d_gr30.dt and g.h25 = d_gr30.h25)
where idfiders = {0} and dt >= {1}", idFider, MainVar.DateToDateTimeFormat(copyGrPokazDt)));
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcGr30Error, e);
            }
        }

        public static void CopyGrToGr30WithSlaves(int idFider, int idMeter, DateTime copyGrPokazDt)
        {
            CopyGrToGr30WithSlaves(idFider, idMeter, copyGrPokazDt, null, null);
        }

        /// <summary>
        /// Decides by the meter's SchetMode: 3, 5 and 2 update the current linked slaves (dt_end
        /// null), and 2 and 1 update the master fider, so mode 2 does both. slavesList null means
        /// all slaves; an empty list means none.
        /// </summary>
        public static void CopyGrToGr30WithSlaves(int idFider, int idMeter, DateTime copyGrPokazDt, List<int> slavesList, MeterDevice meterDevice)
        {
            if (FuncClass.IsRequestInterrupted())
            {
                return;
            }
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + idMeter.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            if (schetMode == 3 || schetMode == 5 || schetMode == 2)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCopy30Linked + " ");
                if (slavesList != null && Config.Instance.useDump_)
                {
                    WWErrors.ToConsole("Slaves: " + string.Join(",", slavesList.Select(x => x.ToString()).ToArray()));
                }
                // With Copy30SlavesByOneSql on a non-MS database, all slaves are updated by one
                // statement. Otherwise each slave goes through CopyGrToGr30.
                if (Config.Instance.Copy30SlavesByOneSql && Config.Instance.DB_TYPE != "MS")
                {
                    string slavesFilter = string.Empty;
                    if (slavesList != null)
                    {
                        if (slavesList.Count > 0)
                        {
                            slavesFilter = " and l.idSlave in ( " + string.Join(",", slavesList.Select(x => x.ToString()).ToArray()) + ")";
                        }
                        else
                        {
                            // " and false" makes the statement match no rows when an empty slave
                            // list was given.
                            slavesFilter = " and false";
                        }
                    }
                    switch (Config.Instance.DB_TYPE)
                    {
                        case "PG":
                            string startPeriodStr;
                            if (meterDevice != null && meterDevice.DataMinDate.HasValue)
                            {
                                startPeriodStr = string.Format("'{0}'", meterDevice.DataMinDate.Value.ToString(MainVar.cDTime));
                            }
                            else
                            {
                                startPeriodStr = "null";
                            }
                            // On PG each slave gets DataMinDate or null as start and null as end.
                            // The device's explicit period is not passed, and on Oracle both dates
                            // are null.
                            sqltxt = string.Format("select fupdate_gr30(l.idSlave,{0},null) from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster={1}{2}",
                                startPeriodStr, idFider, slavesFilter);
                            break;
                        case "ORA":
                        case "ORAOLD":
                            sqltxt = "BEGIN FOR c IN (select l.idSlave from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + idFider.ToString() +
                                          slavesFilter + ") LOOP" +
                                         " fupdate_gr30(c.idSlave,null,null); END LOOP; END;";
                            break;
                        case "MS":
                        default:
                            break;
                    }
                    ModuleDB.ExecNonQuery(sqltxt);
                }
                else
                {
                    // Row-by-row path: every current slave of the master, filtered by slavesList,
                    // through CopyGrToGr30 with the master's device and copy date.
                    sqltxt = "select l.*, s.idSchet, s.serial from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + idFider.ToString();
                    IDataReader drLink = ModuleDB.Select(sqltxt, true);
                    int i = 1;
                    while (drLink.Read())
                    {
                        if (FuncClass.IsRequestInterrupted())
                        {
                            return;
                        }
                        // Writes a progress marker every 20 linked rows, i.e. at rows 20, 40 and
                        // so on.
                        if (i++ % 20 == 0)
                        {
                            WWErrors.ToConsole("###progress_message");
                        }
                        int fider = int.Parse(drLink["idSlave"].ToString());
                        if (slavesList == null || slavesList.Contains(fider))
                        {
                            CopyGrToGr30(fider, copyGrPokazDt, meterDevice);
                        }
                    }
                    drLink.Close();
                }
            }
            if (schetMode == 2 || schetMode == 1)
            {
                CopyGrToGr30(idFider, copyGrPokazDt, meterDevice);
            }
        }
        public static void CopyGrPToAutoread(int idFider)
        {
        }
        public static void CopyGrPToAutoreadWithSlaves(int idFider, int idMeter)
        {
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + idMeter.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            if (schetMode == 3 || schetMode == 5 || schetMode == 2)
            {
                IDataReader drLink = ModuleDB.Select("select l.*, s.idSchet from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + idFider.ToString(), true);
                while (drLink.Read())
                {
                    CopyGrPToAutoread(int.Parse(drLink["idSlave"].ToString()));
                }
                drLink.Close();
            }
            if (schetMode == 2 || schetMode == 1)
            {
                CopyGrPToAutoread(idFider);
            }
        }

        /// <summary>
        /// XOR of len bytes starting at start; 0x02, 0x30 and 0x31 give 0x03. A zero length returns
        /// 0.
        /// </summary>
        public static byte GetPIKCRC(byte[] data, int start, int len)
        {
            byte crc = 0;
            for (int i = start; i < (start + len); i++)
            {
                crc ^= data[i];
            }
            return crc;
        }

        /// <summary>
        /// Returns a new array of the same length. For each byte, the entries of tabl at its low
        /// and high nibble are compared; when they differ the byte gets bit 0x80 set, otherwise it
        /// is copied unchanged.
        /// </summary>
        private static byte[] Convert7to8(params byte[] buf)
        {
            byte[] tabl = { 0X01, 0X00, 0X00, 0X01, 0X00, 0X01, 0X01, 0X00, 0X00, 0X01, 0X01, 0X00, 0X01, 0X00, 0X00, 0X01 };
            byte[] msg = new byte[buf.Length];

            for (int i = 0; i < buf.Length; i++)
            {
                if ((tabl[buf[i] & 0x0f] ^ tabl[buf[i] >> 4]) == 1)
                    msg[i] = (byte)(buf[i] | 0x80);
                else
                    msg[i] = buf[i];
            }
            return msg;
        }

        /// <summary>
        /// When MeterParam has PIK_PARAM as "in,out,phase[,#]", sends a switching frame on the
        /// connection's first unit and expects "OK" back. Fewer than three fields only logs and
        /// returns. A parse error is logged, and the frame is still sent with the values parsed so
        /// far, the rest 0. On failure it throws, which MeterCycle handles as a connection failure.
        /// </summary>
        public static void CheckPikParams(MeterDevice Meter, string portname, Connect con)
        {
            if (Meter.MeterParam.ContainsKey("PIK_PARAM"))
            {
                string sParam = Meter.MeterParam["PIK_PARAM"].ToString();
                if (sParam != "")
                {
                    string[] fParam = sParam.Split(',');
                    if (fParam.Length < 3)
                    {
                        WWErrors.ToConsole(portname + Properties.CommonResource.logPikParamError + sParam);
                        return;
                    }
                    byte ZoneIn = 0;
                    byte ZoneOut = 0;
                    byte Fase = 0;
                    byte tarif7bit = 0;
                    try
                    {
                        ZoneIn = byte.Parse(fParam[0].Trim());
                        ZoneOut = byte.Parse(fParam[1].Trim());
                        Fase = byte.Parse(fParam[2].Trim());
                        // A fourth field equal to "#" chooses the Convert7to8 frame form.
                        if (fParam.Length > 3 && fParam[3].Trim() == "#")
                            tarif7bit = 1;
                    }
                    catch
                    {
                        WWErrors.ToConsole(portname + Properties.CommonResource.logPikParamError2 + sParam);
                    }
                    if (con.ALUnits.Count > 0)
                    {
                        Port myPort = (Port)con.ALUnits[0];

                        byte[] mes;
                        if (tarif7bit == 1)
                        {
                            // Each number is sent as two ASCII digits padded with a leading zero,
                            // e.g. 5 becomes '0','5'.
                            string zi = ZoneIn.ToString().PadLeft(2, '0');
                            string zo = ZoneOut.ToString().PadLeft(2, '0');
                            string f = Fase.ToString().PadLeft(2, '0');
                            // This form has three 0x23 lead bytes, no 0x03 and no check byte, and
                            // every byte passes through Convert7to8.
                            mes = Convert7to8(0x23, 0x23, 0x23, 0x02, (byte)zi[0], (byte)zi[1], 0x43, (byte)zo[0], (byte)zo[1], (byte)f[0], (byte)f[1]);
                        }
                        else
                        {
                            string zi = ZoneIn.ToString().PadLeft(2, '0');
                            string zo = ZoneOut.ToString().PadLeft(2, '0');
                            string f = Fase.ToString().PadLeft(2, '0');
                            mes = new byte[]{ 
                            0x23,0x23,0x23,0x23,
                            0x02,
                            (byte)zi[0],(byte)zi[1],
                            0x43,
                            (byte)zo[0],(byte)zo[1],
                            (byte)f[0],(byte)f[1],
                            0x03,
                            0x00};
                            // The check byte is the XOR of the 9 bytes from index 4, i.e. from
                            // 0x02 through the 0x03 at index 12, written into the last slot.
                            mes[13] = GetPIKCRC(mes, 4, 9);
                        }
                        string rez = "";
                        try
                        {
                            // Waits 5 s before writing and 0.8 s after an "OK" reply. Any other
                            // reply or exception is logged with the reply text and rethrown with
                            // it.
                            System.Threading.Thread.Sleep(5000);
                            myPort.Write(myPort.writeTm, 0, mes);
                            rez = myPort.Read(myPort.readTm);
                            if (rez == "OK")
                            {
                                WWErrors.ToConsole(portname + Properties.CommonResource.logCommuutationPik + ZoneIn.ToString() + Properties.CommonResource.logCommuutationPik2 + ZoneOut.ToString());
                                System.Threading.Thread.Sleep(800);
                            }
                            else throw new Exception("");
                        }
                        catch
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.logPikError, portname, ZoneIn, ZoneOut, rez));
                            throw new Exception(Properties.CommonResource.logPikError2 + rez);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// VARIOMOD starting with '-' sends "/?" + Nmeter + value + "!\r\n" in ASCII, so "-3" with
        /// Nmeter 1234 sends "/?1234-3!\r\n". A value ending with '#' is sent as it is. Any other
        /// value only logs. After sending it waits 2 s; a write error becomes an exception with the
        /// Variomod error text.
        /// </summary>
        private static void CheckVariomodParams(MeterDevice Meter, string portname, Connect con)
        {
            if (Meter.MeterParam.ContainsKey("VARIOMOD"))
            {
                string VarioParam = Meter.MeterParam["VARIOMOD"].ToString();
                if (VarioParam != "")
                {
                    if (VarioParam[0] == '-' || VarioParam[VarioParam.Length - 1] == '#')
                    {
                        if (con.ALUnits.Count > 0)
                        {
                            Port myPort = (Port)con.ALUnits[0];

                            try
                            {
                                string mes;
                                if (VarioParam[0] == '-')
                                    mes = "/?" + Meter.Nmeter + VarioParam + "!\r\n";
                                else
                                    mes = VarioParam;
                                WWErrors.ToConsole(portname + Properties.CommonResource.logVariomodSelect + mes);
                                myPort.Write(myPort.writeTm, 0, Encoding.ASCII.GetBytes(mes));
                                System.Threading.Thread.Sleep(2000);
                            }
                            catch
                            {
                                throw new Exception(Properties.CommonResource.logVariomodCommutationError);
                            }
                        }
                    }
                    else
                    {
                        WWErrors.ToConsole(portname + Properties.CommonResource.logVariomodError + VarioParam);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same SchetMode split as CopyGrToGr30WithSlaves. Modes 3, 5 and 2 recompute every current
        /// linked slave, with dump off and no device. Modes 2 and 1 recompute the master with its
        /// device.
        /// </summary>
        public static void RecalcGrFromPakazWithSlaves(int idMeter, int idFider, bool removeHoles, bool useDump, MeterDevice dev = null)
        {
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + idMeter.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            if (schetMode == 3 || schetMode == 5 || schetMode == 2)
            {
                IDataReader drLink = ModuleDB.Select("select l.*, s.idSchet from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + idFider.ToString(), true);
                // The first Read decides whether the linked-meters message is printed at all.
                bool isDb = drLink.Read();
                if (isDb) WWErrors.ToConsole(Properties.CommonResource.logCalcGrLinkedMeters, useDump);
                while (isDb)
                {
                    int idFiderSlave = int.Parse(drLink["idSlave"].ToString());
                    RecalcGrFromPakaz(int.Parse(drLink["idSchet"].ToString()), idFiderSlave, removeHoles, false, null);
                    isDb = drLink.Read();
                }
                drLink.Close();
            }
            if (schetMode == 2 || schetMode == 1)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcGr, useDump);
                RecalcGrFromPakaz(idMeter, idFider, removeHoles, useDump, dev);
            }
        }

        /// <summary>
        /// Fills the interval value val of d_gr rows from cumulative readings. Each row's val
        /// becomes the next row's val_pokaz (same fider and dr, later dt) minus its own, and stays
        /// as it was when there is no later row. Rows with rcode 108 are left out, and SchetMode 3
        /// and 5 are skipped. Readings of 100.0 and 100.4 give val 0.4 for the earlier row.
        /// </summary>
        public static void RecalcGrFromPakaz(int idMeter, int idFider, bool removeHoles, bool useDump, MeterDevice dev = null)
        {
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + idMeter.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            if (schetMode == 3 || schetMode == 5) return;

            // Hole removal runs only when the caller asks and Config.removeGrPokazHoles is on.
            // Otherwise PG fills gaps with FixGrPokazHoles before the update.
            removeHoles = removeHoles && Config.Instance.removeGrPokazHoles;
            if (removeHoles)
            {
                RemoveGrPokazHoles(idFider, idMeter);
            }
            DateTime setDate;
            // The start is the device's period start when both ends are set. Otherwise it is
            // SetDate or t_schet.dt_start, limited to the last 90 days.
            if (dev != null && dev.StartPeriodDate.HasValue && dev.StopPeriodDate.HasValue)
            {
                setDate = dev.StartPeriodDate.Value;
            }
            else
            {
                if (dev != null)
                    setDate = dev.SetDate;
                else
                    setDate = DateTime.Parse(ModuleDB.SelectScalar("select dt_start from t_schet where idSchet=" + idMeter.ToString()).ToString());
                if ((DateTime.Now - setDate).Days > 90)
                    setDate = DateTime.Today.AddDays(-90);
            }
            // The start moves forward to the earliest row that has val_pokaz but no val, so rows
            // already computed before it are not rewritten. An empty result keeps setDate.
            string sd = ModuleDB.SelectScalar("select min(dt) from d_gr where val is null and val_pokaz is not null and idFiders=" + idFider.ToString() + " and dt >= " + MainVar.DateToDateTimeFormat(setDate)).ToString();
            DateTime minDt = sd == "" ? new DateTime(0) : DateTime.Parse(sd);
            DateTime useStartDate = setDate;
            if (minDt > setDate)
            {
                useStartDate = minDt;
            }
            if (!removeHoles && MainVar.cDB_TYPE == "PG")
            {
                WWErrors.ToConsole(Properties.CommonResource.logRun + " FixGrPokazHoles", useDump);
                FixGrPokazHoles(idFider, idMeter, useStartDate);
                WWErrors.ToConsole(Properties.CommonResource.logStop + " FixGrPokazHoles", useDump);
            }
            try
            {
                // PG rounds the difference to 6 decimals; the other form uses top 1 and a style
                // 104 date conversion.
                string sql = MainVar.cDB_TYPE == "PG" ?
                @"update d_gr ugr set val = coalesce(round(((select val_pokaz from d_gr where idfiders = ugr.idfiders and dr = ugr.dr and dt > ugr.dt order by dt asc limit 1 ) 
 - ugr.val_pokaz) :: numeric, 6), val) where val_pokaz is not null and idfiders = {1} and dt >= to_timestamp('{0}','dd.mm.yyyy HH24:mi:ss') and rcode<>108"
                : "update d_gr set val = coalesce(((select top 1 gr1.val_pokaz from d_gr gr1 where gr1.idfiders = d_gr.idfiders and gr1.dr = d_gr.dr and gr1.dt > d_gr.dt order by gr1.dt asc ) - d_gr.val_pokaz), val) where val_pokaz is not null and idfiders = {1} and dt >= convert(datetime,'{0}',104) and rcode<>108";
                sql = String.Format(sql, useStartDate.ToString(MainVar.cDTime), idFider);
                if (Config.Instance.showSqls) { WWErrors.ToConsole("SQL: {0}", sql); }
                ModuleDB.ExecNonQuery(sql);

                // запись недостающих значений на зимнее время
                DateTime sw = GetSummerToWinterDay(useStartDate);
                // When the day found by GetSummerToWinterDay lies between the start day and now,
                // stored query 61 for this database type is run with that day, the fider and the
                // next day.
                if (sw >= useStartDate.Date && sw < DateTime.Now)
                {
                    sql = ModuleDB.SelectScalar("select sql_str from sqlqry where sql_id=61 and sql_type='" + MainVar.cDB_TYPE + "'").ToString();
                    sql = String.Format(sql, sw.ToString(MainVar.cDTime), idFider, sw.AddDays(1).ToString(MainVar.cDTime));
                    if (Config.Instance.showSqls) { WWErrors.ToConsole("SQL: {0}", sql); }
                    ModuleDB.ExecNonQuery(sql);
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcGrError, e);
            }
        }

        /// <summary>
        /// Returns the first Sunday on or after day 25 of October in dt's year. Days 25 to 31 are
        /// the month's last seven, so this is its last Sunday; if day 25 is a Thursday, i = 3 gives
        /// day 28.
        /// </summary>
        public static DateTime GetSummerToWinterDay(DateTime dt)
        {
            DateTime res = new DateTime(dt.Year, 10, 25);
            for (int i = 0; i < 7; i++)
            {
                if (res.AddDays(i).DayOfWeek == DayOfWeek.Sunday)
                {
                    return res.AddDays(i);
                }
            }
            return res;
        }

        /// <summary>
        /// Collects interpolated AddToData calls for every channel with dr above 0, starting
        /// GetDeepGrPokaz days before now, and runs them as one batch.
        /// </summary>
        public static void RemoveGrPokazHoles(int idFider, int idMeter)
        {
            List<string> resultSQLs = new List<string>();
            int interval = ModuleDB.GetMeterInterval(idMeter);
            DateTime maxDt = DateTime.Now.AddDays(-MeterDevice.GetDeepGrPokaz(idMeter));
            
            bool useChn = false;
            try
            {
                // USE_CHANNELS "1" lets LoadChannels use the channel rows; a missing or failing
                // parameter counts as off.
                useChn = SQLQuery.SelectScalar("select val from t_sysparam where paramname = 'USE_CHANNELS'", DBToolKit.sqlConn).ToString() == "1";
            }
            catch { }
            IDataReader chnReader = SQLQuery.Select(string.Format("select * from {0}channels_get({1})", MainVar.FuncPrefix, idFider), DBToolKit.sqlConn);
            int serialMode = int.Parse(SQLQuery.SelectScalar(string.Format("select drMeter from t_schet where idschet={0}", idMeter), DBToolKit.sqlConn).ToString());
            List<MeterChannel> chnList = MeterChannel.LoadChannels(useChn, chnReader, serialMode);
            foreach (MeterChannel chn in chnList)
            {
                if (chn.dr > 0)
                {
                    RemoveGrPokazHoles(idFider, maxDt, chn.dr, interval, resultSQLs);
                }
            }
            ModuleDB.ExecNonQuery(resultSQLs.ToArray());
        }

        /// <summary>
        /// Walks one dr's val_pokaz readings in time order. For each gap longer than interval
        /// minutes, it queues readings at the missing slots by straight-line interpolation. With
        /// interval 30, readings 100 at 10:00 and 103 at 11:30 give a gap of 90, relayNum 2 and a
        /// step of 1.0, so 101 at 10:30 and 102 at 11:00 are queued.
        /// </summary>
        public static void RemoveGrPokazHoles(int idFider, DateTime dtStart, int dr, int interval, List<string> queryResult)
        {
            // AddToData argument template: fider, time, value, dr and slot index are filled in,
            // the others are fixed, and rcode is 109.
            string execSQL_temp = " {0}, '{1}', {2}, 1, 1, {3}, 30, 0, 255, ";
            int rcode = 109;
            string execSQL = execSQL_temp + rcode.ToString() + " , {4}"; 
            IDataReader reader = ModuleDB.Select(string.Format("select dt, val_pokaz from d_gr where idfiders = {0} and dt > {1} and dr = {2} and val_pokaz is not null order by dt", 
                idFider, MainVar.DateToDateTimeFormat(dtStart), dr), true);
            DateTime lastDt = new DateTime();
            double lastPokaz = 0;
            // The first row only sets the base; readings start at the second row.
            if (reader.Read())
            {
                lastDt = (DateTime)reader["dt"];
                lastPokaz = double.Parse(reader["val_pokaz"].ToString());
            }

            while (reader.Read())
            {
                DateTime currentDt = (DateTime)reader["dt"];
                double currentPokaz = double.Parse(reader["val_pokaz"].ToString());
                double minutes = (currentDt - lastDt).TotalMinutes;
                // When lastDt is outside DST and currentDt inside it, 60 minutes are taken off the
                // gap before counting missing slots.
                bool summerToWinter = !lastDt.IsDaylightSavingTime() && currentDt.IsDaylightSavingTime();
                if (summerToWinter)
                {
                    minutes -= 60;
                }
                if (minutes > interval)
                {
                    lastDt = lastDt.AddMinutes(interval);
                    int relayNum = (int)minutes / interval - 1;
                    double relayLPValue = (currentPokaz - lastPokaz) / (relayNum + 1);
                    for (int i = 0; i < relayNum; i++)
                    {
                        DateTime relayDt = lastDt.AddMinutes(i * interval);
                        if (summerToWinter) //корректируем дату зимного времени
                        {
                            if (relayDt.AddHours(1).IsDaylightSavingTime()) //в момент запроса анализатор должен поймать летнее время, если в это время прошел интервал
                            {
                                relayDt = relayDt.AddHours(1);
                            }
                        }
                        // The slot index counts intervals from midnight, starting at 1; 10:30 with
                        // interval 30 gives 630 / 30 + 1 = 22.
                        int relayInd = (int)(relayDt.TimeOfDay.TotalMinutes / interval) + 1;
                        // Formatted text with ',' replaced by '.', so the value reads the same
                        // under a comma culture.
                        string relayValue = (lastPokaz + relayLPValue * (i+1)).ToString().Replace(',', '.');
                        string sql = String.Format(execSQL, idFider, relayDt.ToString(MainVar.cDTime), relayValue, dr, relayInd);
                        
                        queryResult.Add(MainVar.MakeExecSQL("AddToData", sql));
                    }
                }
                // Every row becomes the new base, whether or not a gap was filled.
                lastDt = currentDt;
                lastPokaz = currentPokaz;
            }
        }

        /// <summary>
        /// Uses PG syntax (lag, interval, ::timestamptz). It inserts one row just before each
        /// reading whose predecessor in the same dr is more than interval minutes earlier. The new
        /// row sits at dt minus interval with val null and the predecessor's rcode and val_pokaz.
        /// With interval 30 and readings at 10:00 and 11:30, a row at 11:00 gets the 10:00 reading.
        /// Nothing is added across a change of offset or where a row exists.
        /// </summary>
        public static void FixGrPokazHoles(int idFider, int idMeter, DateTime dtStart, int? _interval = null)
        {
            // Without _interval, the meter's configured interval is used.
            int interval = !_interval.HasValue ? ModuleDB.GetMeterInterval(idMeter) : _interval.Value;
            // Meter type 23 also limits inserts to hours before 15 and skips midnight.
            string filterTime = ModuleDB.GetMeterType(idMeter) == 23 ? "and cast(to_char(dt, 'HH24') as int) < 15 and to_char(dt, 'HH24:mi:ss')<>'00:00:00'" : "";
            string sql = String.Format(@"
with t as (
    select idfiders,
           dr,
		   dt,
	       val_pokaz,
           lag(dt) over (partition by dr order by dt) prev_dt,
	       lag(val_pokaz) over (partition by dr order by dt) prev_val_pokaz,
	       lag(rcode) over (partition by dr order by dt) prev_rcode
    from d_gr
    where val_pokaz is not null and idfiders = {0} and dt >= {1}
    order by dr, dt
)
insert into d_gr (idfiders, dt, ind, val, rcode, val_pokaz, dr, h25, rounded)
select idfiders, dt - interval '{2} minutes', ind(idfiders, dt - interval '{2} minutes'),
       null, prev_rcode, prev_val_pokaz, dr, 0, null
from t
where dt - prev_dt > interval '{2} minutes' and prev_val_pokaz is not null {3}
      and extract(timezone from dt::timestamptz) = extract(timezone from prev_dt::timestamptz)
	  and not exists (select 1 from d_gr g where g.idfiders = t.idfiders and g.dt = t.dt - interval '{2} minutes' and g.ind = ind(t.idfiders, t.dt - interval '{2} minutes') and g.dr = t.dr and g.h25 = 0) 
                ", idFider, MainVar.DateToDateTimeFormat(dtStart), interval, filterTime);
            try
            {
                ModuleDB.ExecNonQuery(sql);
            }
            catch (Exception e)
            {
                WWErrors.ToConsole("FixGrPokazHoles error:" ,e);
            }
        }

        /// <summary>
        /// Recomputes cumulative profile readings from autoread base values through stored query 58
        /// and returns the start date it used. It returns DateTime.MaxValue when nothing was done:
        /// SchetMode 3 or 5, RECALC_POKAZ_GR "0", or no autoread or VAL_POKAZ_START base. If the
        /// query fails, the error is logged and the start date is still returned.
        /// </summary>
        public static DateTime RecalcPakazGr(int idMeter, int idFider, string MeterName, bool isSlave, bool useDump, MeterDevice dev = null)
        {
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + idMeter.ToString();
            int schetMode = int.Parse(SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString());
            if (schetMode == 3 || schetMode == 5) return DateTime.MaxValue;
            object calcpokaz = SQLQuery.SelectScalar("select val from t_sysparam where paramname = 'RECALC_POKAZ_GR'", DBToolKit.sqlConn);
            if (calcpokaz != null && calcpokaz.ToString() == "0")
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcGrPDisabled, useDump);
                return DateTime.MaxValue;
            }
            if (!isSlave)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcGrP, useDump);
            }
            DateTime setDate;
            string stopPeriodStr = "";
            // With an explicit period, the end limits the max(dt) search; otherwise the start is
            // SetDate or dt_start, limited to the last 90 days.
            if (dev != null && dev.StartPeriodDate.HasValue && dev.StopPeriodDate.HasValue)
            {
                setDate = dev.StartPeriodDate.Value;
                stopPeriodStr = " and dt < " + MainVar.DateToDateTimeFormat(dev.StopPeriodDate.Value) + " ";
            }
            else
            {
                if (dev != null)
                    setDate = dev.SetDate;
                else
                    setDate = DateTime.Parse(SQLQuery.SelectScalar("select dt_start from t_schet where idSchet=" + idMeter.ToString(), DBToolKit.sqlConn).ToString());
                if ((DateTime.Now - setDate).Days > 90)
                    setDate = DateTime.Today.AddDays(-90);
            }
            // The start is the later of setDate and the last row that already has val_pokaz, so
            // only newer rows are recomputed.
            string sd = SQLQuery.SelectScalar(String.Format("select max(dt) from d_gr where idFiders={0} and dt >= {1}{2} and val_pokaz is not null"
                , idFider
                , MainVar.DateToDateTimeFormat(setDate)
                , stopPeriodStr
                ), DBToolKit.sqlConn).ToString();
            DateTime maxDt = sd == "" ? new DateTime(0) : DateTime.Parse(sd);
            DateTime useStartDate = maxDt > setDate ? maxDt : setDate;

            // 1. если в приборе уже было, то данные по архиву есть и пересчитывать пока не надо. объект может быть добавлен и давно
            // 2. если гр уже есть --- по таймауту должна начатся обработка
            // данные получаем с помощью заранее корректно добавленных начальных значений по авточасам в MakeRequest
            if (int.Parse(SQLQuery.SelectScalar(String.Format(@"select 
    CASE WHEN EXISTS(select 1 from d_autoread where idFiders={1} and dt >= {2} and zn1 is not null) THEN 1 ELSE 0 END 
    + (select CASE WHEN EXISTS(select 1 from t_schetparam where idschet = {0} and paramName LIKE 'VAL_POKAZ_START%')THEN 1 ELSE 0 END)"
                    , idMeter
                    , idFider
                    , MainVar.DateToDateFormat(useStartDate.Date)), DBToolKit.sqlConn).ToString()) == 0)
            {
                // The sum of the two exists checks is 0 only when there is neither an autoread row
                // with zn1 since the start day nor any VAL_POKAZ_START parameter for the meter.
                return DateTime.MaxValue;
            }

            // AUTOREAD_KOEF "1" uses fGetfiderKoef at the current time; any other value or no
            // parameter gives 1.
            object koef = ModuleDB.SelectScalar("select coalesce ( (select case when val = '1' then {3}fGetfiderKoef({0},{2}) else 1 end from t_schetparam where paramname='AUTOREAD_KOEF' and idSchet={1}) , 1)"
                , idFider, idMeter, MainVar.SqlNowWithoutTimeZone(), MainVar.FuncPrefix);
            try
            {
                string sql = SQLQuery.SelectScalar("select sql_str from sqlqry where sql_id=58 and sql_type='" + MainVar.cDB_TYPE + "'", DBToolKit.sqlConn).ToString();
                // Query 58 takes the start day, fider, meter and factor as placeholders 0 to 3.
                sql = String.Format(sql, useStartDate.Date.ToString(MainVar.cDT), idFider, idMeter, koef);
                if (useDump)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logCalcGrPFider, idFider, useStartDate);
                }
                if (Config.Instance.showSqls && Config.Instance.showCalcSqls) { WWErrors.ToConsole("SQL: {0}", sql); }
                SQLQuery.ExecNonQuery(sql, DBToolKit.sqlConn);
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcGrPError, e);
            }
            return useStartDate;
        }

        //Делает перерасчет Гр Проф для подчиненных 
        private static void RecalcPakazGrAllSlaveMeters(int idMaster, bool useDump, bool OnlyCurrent, List<int> slaves)
        {
            // With OnlyCurrent nothing is done. Otherwise each current slave of the master,
            // filtered by slaves when given, runs RecalcPakazGr as a slave with no device. This
            // happens only while RECALC_POKAZ_GR is missing or "1".
            if (OnlyCurrent) return;
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader dr = SQLQuery.Select("select l.idslave, s.idschet" +
                     " from t_FiderLink l, t_schet s  where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + idMaster.ToString() +
                     " group by l.idslave, s.idschet ", DBToolKit.sqlConn);
            bool isDB = dr.Read();
            if (isDB)
            {
                object calcpokaz = SQLQuery.SelectScalar("select val from t_sysparam where paramname = 'RECALC_POKAZ_GR'", DBToolKit.sqlConn);
                if (calcpokaz == null || calcpokaz.ToString() == "1")
                {
                    WWErrors.ToConsole(Properties.CommonResource.logCalcGrPLinked);
                    while (isDB)
                    {
                        int idFiderSlave = int.Parse(dr["idSlave"].ToString());
                        int idSchetSlave = int.Parse(dr["idschet"].ToString());
                        if (slaves == null || slaves.Contains(idFiderSlave))
                        {
                            RecalcPakazGr(idSchetSlave, idFiderSlave, "", true, useDump);
                        }
                        isDB = dr.Read();
                    }
                }
                else
                {
                    WWErrors.ToConsole(Properties.CommonResource.logCalcGrPDisabled);
                }
            }
            dr.Close();
        }
        
        /// <summary>
        /// Rebuilds daily autoread rows for every channel from profile data through
        /// RecalcArchiveDataDr, but only when days are missing. It counts midnight autoread dates
        /// with zn1 and every season zone filled, between the start and the day after the last
        /// profile slot. With a 10-day span, 10 complete dates return early and 9 go on.
        /// </summary>
        public static void RecalcArchiveData(int idMeter, int idFider, string MeterName, bool useDump, MeterDevice dev = null)
        {
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + idMeter.ToString();
            int schetMode = int.Parse(SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString());
            // SchetMode 3 and 5 have no autoread rebuild.
            if (schetMode == 3 || schetMode == 5) return;
            
            WWErrors.ToConsole(MeterName + " " + Properties.CommonResource.logCalcAutoread, useDump);

            DateTime setDate;
            if (dev == null)
            {
	            sqltxt = "select dt_start from t_schet where idSchet=" + idMeter.ToString();
                setDate = DateTime.Parse(SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString());
            }
            else
            {
                setDate = dev.SetDate;
            }
            // The start is limited to the last 90 days.
            if ((DateTime.Now - setDate).Days > 90)
                setDate = DateTime.Today.AddDays(-90);
            int interval = int.Parse(SQLQuery.SelectScalar(string.Format("select value from t_schet s left join sp_grcom g on s.idgrcom=g.idgrcom where idschet={0}", idMeter), DBToolKit.sqlConn).ToString());
            DateTime min_dt, max_dt;
            object tmp_obj;
            // With an explicit period the end is its stop date. Otherwise it is the day of the
            // last valued profile slot plus one interval, and an empty d_gr ends the method.
            if (dev != null && dev.StartPeriodDate.HasValue && dev.StopPeriodDate.HasValue)
            {
                setDate = dev.StartPeriodDate.Value;
                max_dt = dev.StopPeriodDate.Value;
            }
            else
            {
	            sqltxt = String.Format("select max(dt) from d_gr where val is not null and idFiders={0}", idFider);
	            tmp_obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
	            if (tmp_obj != null && tmp_obj.ToString() != "")
	            {
		            max_dt = DateTime.Parse(tmp_obj.ToString());
		            max_dt = max_dt.AddMinutes(interval).Date;
	            }
	            else
	            {
		            WWErrors.ToConsole("RecalcArchiveData: d_gr is empty ", Config.Instance.UseDebug);
		            return;
	            }
            }

            // 1001 is used when the fider has no ZONE_SUT; -1 turns the per-zone completeness
            // check off.
            int zone_sut = 1001;
            
            try
            {
                sqltxt = String.Format("select val from t_fidersparam where paramname ='ZONE_SUT' and idFiders={0}", idFider);
                tmp_obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                if (tmp_obj != null)
                {
                    zone_sut = int.Parse(tmp_obj.ToString());
                }
            }
            catch { }

            string sezon = "";
            if (zone_sut != -1)
            {
                sqltxt = String.Format(
                        @"select distinct numzone from t_seasons ss join t_zoneswork zw on ss.idseason = zw.idseason join sp_ZoneNames zn on zw.idzone = zn.idzone where idstree = {0} order by numzone",
                        zone_sut);
                IDataReader seasonDr = SQLQuery.Select(sqltxt, DBToolKit.sqlConn);
                while (seasonDr.Read())
                {
                    int tmpz;
                    if (int.TryParse(seasonDr["numzone"].ToString(), out tmpz))
                    {
                        // One condition per zone number of the scheme; zones 1 and 2 give "and zn1
                        // is not null and zn2 is not null ".
                        sezon += String.Format("and zn{0} is not null ", tmpz);
                    }
                }
                seasonDr.Close();
            }

            // Dates with rcode 111 do not count as present.
            sqltxt = String.Format("select count(*) from (select dt from d_autoread where idfiders = {0} and {1}='00:00:00' and dt > {2} and dt <= {3} and zn1 is not null {5} and rcode<>{4} group by dt) dates",
                idFider, MainVar.DbDateToDbTimeStr("dt"), MainVar.DateToDateFormat(setDate), MainVar.DateToDateFormat(max_dt), 111, sezon);
            sqltxt = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString();
            int dayCountWithData = int.Parse(string.IsNullOrEmpty(sqltxt) ? "0" : sqltxt);
            if ((max_dt - setDate.Date).TotalDays <= dayCountWithData)
            {
                WWErrors.ToConsole("RecalcArchiveData: all data present", Config.Instance.UseDebug);
                return;
            }

            // min_dt is the last computed (rcode 109) autoread after the start, or the start
            // itself. It moves to the first profile day when that is later, and start_day is the
            // later of it and setDate.
            sqltxt = "select max(dt) from d_autoread where rcode={0} and idFiders={1} and dt>{2} and zn1 is not null";
            sqltxt = String.Format(sqltxt, 109, idFider, MainVar.DateToDateFormat(setDate));
            sqltxt = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString();
            min_dt = setDate;
            if (sqltxt != "")
                min_dt = DateTime.Parse(sqltxt);
            sqltxt = "select min(dt) from d_gr where idFiders=" + idFider.ToString();
            sqltxt = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString();
            DateTime dt_grmin = setDate;
            if (sqltxt != "")
                dt_grmin = DateTime.Parse(sqltxt);
            if (dt_grmin > min_dt)
                min_dt = dt_grmin.Date;
            DateTime start_day = setDate;
            if (min_dt > setDate)
            {
                start_day = min_dt;
            }

            // No work when the computed start is not before the end.
            if (start_day >= max_dt)
            {
                WWErrors.ToConsole("RecalcArchiveData: no data for calc", Config.Instance.UseDebug);
                return;
            }
            bool useChn = false;
            try
            {
                useChn = SQLQuery.SelectScalar("select val from t_sysparam where paramname = 'USE_CHANNELS'", DBToolKit.sqlConn).ToString() == "1";
            }
            catch { }
            IDataReader chnReader = SQLQuery.Select(string.Format("select * from {0}channels_get({1})", MainVar.FuncPrefix, idFider), DBToolKit.sqlConn);
            int serialMode = int.Parse(SQLQuery.SelectScalar(string.Format("select drMeter from t_schet where idschet={0}", idMeter), DBToolKit.sqlConn).ToString());
            List<MeterChannel> chnList = MeterChannel.LoadChannels(useChn, chnReader, serialMode);
            foreach(MeterChannel chn in chnList)
            {
                WWErrors.ToConsole("RecalcArchiveData: start recalc for dr=" + chn.dr, Config.Instance.UseDebug);
                RecalcArchiveDataDr(idFider, idMeter, chn.dr, interval, setDate, start_day, useDump);
            }
        }

        /// <summary>
        /// For one channel Dr, walks day by day from the day after Dt up to the last profile slot
        /// and writes autoread values. zn1 is the previous zn1 plus the day's profile sum times the
        /// factor. zn2 to zn4 add only the profile values inside that zone's windows for the
        /// season. A stored autoread value for a day replaces the running base. All AddToData calls
        /// are collected and run together.
        /// </summary>
        private static void RecalcArchiveDataDr(int idFider, int idMeter, int Dr, int meterInterval, DateTime DTSet, DateTime Dt,  bool useDump)
        {
            TimeSpan ts;
            DateTime max_dt;
            DateTime dt_first;
            // -1 marks an unknown base; days are skipped while zn1's base is unknown.
            double start_Zn1 = -1, start_Zn2 = -1, start_Zn3 = -1, start_Zn4 = -1;
            int cnt_arr;
            object obj = null;
            try
            {
                max_dt = Dt;
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                string sqltxt;
                // When DTSet differs from Dt, stored query 56 gives the day to start from.
                // Otherwise, or when it returns nothing, the VAL_POKAZ_START parameters are tried,
                // then stored query 57.
                if (DTSet != Dt)
                {
                    obj = SQLQuery.SelectScalar("select sql_str from sqlqry where sql_id=56", DBToolKit.sqlConn);
                    if (obj != null) sqltxt = obj.ToString();
                    else throw new Exception(Properties.CommonResource.logNotFound + " SQL=56 в sql_str");
                    obj = SQLQuery.SelectScalar(String.Format(sqltxt, idFider, Dr, MainVar.DateToDateTimeFormat(max_dt), MainVar.DateToDateTimeFormat(DTSet)), DBToolKit.sqlConn);
                }
                if (obj != null && obj.ToString() != "")
                {
                    dt_first = DateTime.Parse(obj.ToString());
                }
                else
                {
                    sqltxt = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}'",
                        idMeter, Dr);
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    double d;
                    // VAL_POKAZ_START<Dr> gives the zn1 base and the _T1 to _T3 parameters the
                    // zone bases, 0 when missing; the walk then starts from DTSet. A value "-"
                    // counts as missing.
                    if (obj != null && obj.ToString() != "-" && obj.ToString() != "" && double.TryParse(obj.ToString().Replace(',', '.'), out d))
                    {
                        start_Zn1 = double.Parse(obj.ToString().Replace(',', '.'));
                        sqltxt = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}_T1'",
                            idMeter, Dr);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        if (obj != null && obj.ToString() != "-" && obj.ToString() != "" && double.TryParse(obj.ToString().Replace(',', '.'), out d))
                        {
                            start_Zn2 = double.Parse(obj.ToString().Replace(',', '.'));
                        }
                        else
                        {
                            start_Zn2 = 0;
                        }
                        sqltxt = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}_T2'",
                            idMeter, Dr);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        if (obj != null && obj.ToString() != "-" && obj.ToString() != "" && double.TryParse(obj.ToString().Replace(',', '.'), out d))
                        {
                            start_Zn3 = double.Parse(obj.ToString().Replace(',', '.'));
                        }
                        else
                        {
                            start_Zn3 = 0;
                        }
                        sqltxt = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}_T3'",
                            idMeter, Dr);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        if (obj != null && obj.ToString() != "-" && obj.ToString() != "" && double.TryParse(obj.ToString().Replace(',', '.'), out d))
                        {
                            start_Zn4 = double.Parse(obj.ToString().Replace(',', '.'));
                        }
                        else
                        {
                            start_Zn4 = 0;
                        }
                        dt_first = DTSet;
                    }
                    else
                    {
                        // Stored query 57 gives the first day with usable autoread, which also
                        // becomes the start of the walk; without it the channel is skipped.
                        obj = SQLQuery.SelectScalar("select sql_str from sqlqry where sql_id=57", DBToolKit.sqlConn);
                        if (obj != null) sqltxt = obj.ToString();
                        else throw new Exception(Properties.CommonResource.logNotFound + " SQL=57 в sql_str");
                        obj = SQLQuery.SelectScalar(String.Format(sqltxt, idFider, Dr, MainVar.DateToDateTimeFormat(max_dt)), DBToolKit.sqlConn);
                        if (obj != null && obj.ToString() != "")
                        {
                            dt_first = DateTime.Parse(obj.ToString());
                            Dt = dt_first;
                        }
                        else
                        {
                            WWErrors.ToConsole("RecalcArchiveDataDr: base values not found", Config.Instance.UseDebug);
                            return;
                        }
                    }
                }
                // When no start parameters were used, zn1 to zn4 come from the autoread row on
                // dt_first, and missing ones stay -1.
                if (start_Zn1 == -1)
                {
                    sqltxt = string.Format("select zn1 from d_autoread where idFiders={0} and dr={1} and dt={2}",
                        idFider, Dr, MainVar.DateToDateFormat(dt_first));
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null && obj.ToString() != "")
                    {
                        start_Zn1 = double.Parse(obj.ToString());
                    }
                    sqltxt = string.Format("select zn2 from d_autoread where idFiders={0} and dr={1} and dt={2}",
                        idFider, Dr, MainVar.DateToDateFormat(dt_first));
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null && obj.ToString() != "")
                    {
                        start_Zn2 = double.Parse(obj.ToString());
                    }
                    sqltxt = string.Format("select zn3 from d_autoread where idFiders={0} and dr={1} and dt={2}",
                        idFider, Dr, MainVar.DateToDateFormat(dt_first));
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null && obj.ToString() != "")
                    {
                        start_Zn3 = double.Parse(obj.ToString());
                    }
                    sqltxt = string.Format("select zn4 from d_autoread where idFiders={0} and dr={1} and dt={2}",
                        idFider, Dr, MainVar.DateToDateFormat(dt_first));
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null && obj.ToString() != "")
                    {
                        start_Zn4 = double.Parse(obj.ToString());
                    }
                }

                if (start_Zn1 == -1 && start_Zn2 == -1 && start_Zn3 == -1 && start_Zn4 == 1)
                {
                    WWErrors.ToConsole("RecalcArchiveDataDr: start values not found", Config.Instance.UseDebug);
                    return;
                }

                // The end is this channel's last valued profile slot plus one interval.
                sqltxt = "select max(dt) from d_gr where val is not null and Dr=" + Dr.ToString() + " and idFiders=" + idFider.ToString();
                sqltxt = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn).ToString();
                if (sqltxt != "")
                {
                    max_dt = DateTime.Parse(sqltxt);
                    int grInterval = int.Parse(SQLQuery.SelectScalar("select value from t_schet s, sp_grcom sp where s.idGrcom=sp.idGrcom and idSchet=" + idMeter.ToString(), DBToolKit.sqlConn).ToString());
                    max_dt = max_dt.AddMinutes(grInterval);
                }
                else
                {
                    WWErrors.ToConsole("RecalcArchiveDataDr: no data in d_gr", Config.Instance.UseDebug);
                    return;
                }

                if (max_dt < Dt)
                {
                    WWErrors.ToConsole("RecalcArchiveDataDr: no data for calc", Config.Instance.UseDebug);
                    return;
                }

                if (useDump)
                    WWErrors.ToConsole(Properties.CommonResource.logCalcAutoreadFider, idFider, Dr, Dt, dt_first);
                ts = max_dt - Dt;
                // Room for 4 statements per day: a span of 2.5 days gives (2 + 1) * 4 = 12.
                cnt_arr = (int)ts.TotalDays + 1;
                cnt_arr *= 4; // 4 зоны
                string[] execSQL_all = new string[cnt_arr];
                cnt_arr = 0;
                // The walk starts at midnight of the day after Dt, since Dt itself holds the base
                // values.
                Dt = Dt.AddDays(1).Date;

                int zone_sut = 1001;
                try
                {
                    sqltxt = String.Format("select val from t_fidersparam where paramname ='ZONE_SUT' and idFiders={0}", idFider);
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null)
                    {
                        zone_sut = int.Parse(obj.ToString());
                    }
                }
                catch { }

                // Scales the zone window indexes startw and endw to profile slot indexes: 15 gives
                // 2, so window 3 covers slots (3 - 1) * 2 + 1 = 5 to 6.
                double pokazParts = 30d / meterInterval;
                while (Dt <= max_dt)
                {
                    // The factor is read again each day because fGetfiderKoef depends on the date.
                    object koef = ModuleDB.SelectScalar("select coalesce ( (select case when val = '1' then {3}fGetfiderKoef({0},{2}) else 1 end from t_schetparam where paramname='AUTOREAD_KOEF' and idSchet={1}), 1)"
                        , idFider, idMeter, MainVar.StrToDateTimeFormatNoZone(Dt.ToString(MainVar.cDTime)), MainVar.FuncPrefix);
                    // When the day's profile holds any rcode 111 value, the day is either computed
                    // and written with rcode 111, under MainVar.CalcUseFillData, or skipped.
                    // Skipping resets every base to -1, so the walk continues only from a stored
                    // autoread value.
                    sqltxt = string.Format("SELECT CASE WHEN EXISTS (select 1 from d_gr where idFiders={0} and dr={1} and dt>={2} and dt<{3} and rcode={4}) THEN 1 ELSE 0 END", idFider, Dr,
                        MainVar.DateToDateTimeFormat(dt_first), MainVar.DateToDateFormat(Dt), 111);
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    int rcode = 109;
                    if (obj != null && obj.ToString() != "" && obj.ToString() != "0")
                    {
                        if (MainVar.CalcUseFillData)
                        {
                            rcode = 111;
                        }
                        else
                        {
                            // есть плохие значения - авточасы не считаем
                            dt_first = Dt;
                            Dt = Dt.AddDays(1);
                            start_Zn4 = start_Zn3 = start_Zn2 = start_Zn1 = -1;
                            continue;
                        }
                    }

                    //zn уже должно быть обработано анализатором - добавятся ошибки tarif и zones
                    //zn1
                    sqltxt = string.Format("select zn1 from d_autoread where zn1 is not null and idFiders={0} and dr={1} and dt={2} and rcode<>{3}",
                        idFider, Dr, MainVar.DateToDateFormat(Dt), 111);
                    // An existing zn1 for the day becomes the new base and nothing is written for
                    // it; with no base the day is skipped.
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null)
                    {
                        start_Zn1 = double.Parse(obj.ToString());
                    }
                    else
                    {
                        if (start_Zn1 == -1)
                        {
                            dt_first = Dt;
                            Dt = Dt.AddDays(1);
                            continue;
                        }
                        // With base zn1 1000.0 and a day sum of 12.5, the written value is
                        // "1012.50000" with rcode 109, or 111 from the check above.
                        sqltxt = string.Format("select sum(val*{4}) from d_gr where idFiders={0} and dr={1} and dt>={2} and dt<{3}",
                            idFider, Dr, MainVar.DateToDateTimeFormat(dt_first), MainVar.DateToDateFormat(Dt), koef);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        // A day without profile values is skipped with the bases reset, unless
                        // CalcAutoreadWithoutGr, which treats the sum as 0 and writes the previous
                        // value again.
                        if (obj == null || obj.ToString() == "")
                        {
                            if (!MainVar.CalcAutoreadWithoutGr)
                            {
                                dt_first = Dt;
                                Dt = Dt.AddDays(1);
                                start_Zn4 = start_Zn3 = start_Zn2 = start_Zn1 = -1;
                                continue;
                            }
                            else
                            {
                                obj = 0;
                            }
                        }
                        start_Zn1 += double.Parse(obj.ToString());
                        execSQL_all[cnt_arr] = MainVar.MakeExecSQL("AddToData",
                            idFider + ", '" + Dt.ToString(MainVar.cDTime) + "', " + start_Zn1.ToString("F5") + ", 1, 1, " + Dr.ToString() + ", 8, 0, 255," + rcode.ToString() + ",0");
                        if (Config.Instance.showSqls) { WWErrors.ToConsole("SQL: {0}", execSQL_all[cnt_arr]); }
                        cnt_arr++;
                    }
                    // The season comes from dt_first's month; when there is none, zn2 to zn4 are
                    // neither read nor written for that day.
                    sqltxt = string.Format("select s.idseason from t_seasonsmonth m join t_seasons s on m.idseason=s.idseason where idstree={0} and idmonth={1}", zone_sut, dt_first.Month);
                    obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                    if (obj != null && obj.ToString() != "")
                    {
                        int idseason = int.Parse(obj.ToString());
                        //zn2
                        sqltxt = string.Format("select zn2 from d_autoread where zn2 is not null and idFiders={0} and dr={1} and dt={2} and rcode<>{3}",
                    idFider, Dr, MainVar.DateToDateFormat(Dt), 111);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        if (obj != null)
                        {
                            start_Zn2 = double.Parse(obj.ToString());
                        } else if (start_Zn2 != -1) // в момент опроса всех авточасов зон будет или всё NULL или всё NOT NULL по причине сдвига авточасов на час и пересчета все авточасов в Recalc после опроса
                        {
                            // Zone 1 windows feed zn2; a missing sum leaves the base unchanged but
                            // the value is still written.
                            sqltxt = string.Format("select sum(val*{5}) from d_gr, t_zoneswork zw, sp_ZoneNames zn where idfiders={0} and dr={1} and dt>={2} and dt<{3} and zw.idseason={4} and zw.idzone=zn.idzone and zn.numzone=1 and ind>=(startw-1)*{6}+1 and ind<=endw*{6} group by zw.idzone", 
                                idFider, Dr, MainVar.DateToDateTimeFormat(dt_first), MainVar.DateToDateFormat(Dt), idseason, koef, pokazParts);
                            
                            obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                            if (obj != null && obj.ToString() != "")
                            {
                                start_Zn2 += double.Parse(obj.ToString());
                            }
                            execSQL_all[cnt_arr] = MainVar.MakeExecSQL("AddToData",
                            idFider + ", '" + Dt.ToString(MainVar.cDTime) + "', " + start_Zn2.ToString("F5") + ", 1, 1, " + Dr.ToString() + ", 8, 1, 255," + rcode.ToString() + ",0");
                            if (Config.Instance.showSqls) { WWErrors.ToConsole("SQL: {0}", execSQL_all[cnt_arr]); }
                            cnt_arr++;
                        }
                        //zn3
                        sqltxt = string.Format("select zn3 from d_autoread where zn3 is not null and idFiders={0} and dr={1} and dt={2} and rcode<>{3}",
                            idFider, Dr, MainVar.DateToDateFormat(Dt), 111);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        if (obj != null)
                        {
                            start_Zn3 = double.Parse(obj.ToString());
                        }
                        else if (start_Zn3 != -1)
                        {
                            // Zone 2 windows feed zn3, in the same way as zn2.
                            sqltxt = string.Format("select sum(val*{5}) from d_gr, t_zoneswork zw, sp_ZoneNames zn where idfiders={0} and dr={1} and dt>={2} and dt<{3} and zw.idseason={4} and zw.idzone=zn.idzone and zn.numzone=2 and ind>=(startw-1)*{6}+1 and ind<=endw*{6} group by zw.idzone", 
                                idFider, Dr, MainVar.DateToDateTimeFormat(dt_first), MainVar.DateToDateFormat(Dt), idseason, koef, pokazParts);
                            obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                            if (obj != null && obj.ToString() != "")
                            {
                                start_Zn3 += double.Parse(obj.ToString());
                            }
                            execSQL_all[cnt_arr] = MainVar.MakeExecSQL("AddToData",
                            idFider + ", '" + Dt.ToString(MainVar.cDTime) + "', " + start_Zn3.ToString("F5") + ", 1, 1, " + Dr.ToString() + ", 8, 2, 255," + rcode.ToString() + ",0");
                            if (Config.Instance.showSqls) { WWErrors.ToConsole("SQL: {0}", execSQL_all[cnt_arr]); }
                            cnt_arr++;
                        }
                        //zn4
                        sqltxt = string.Format("select zn4 from d_autoread where zn4 is not null and idFiders={0} and dr={1} and dt={2} and rcode<>{3}",
                            idFider, Dr, MainVar.DateToDateFormat(Dt), 111);
                        obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                        if (obj != null)
                        {
                            start_Zn4 = double.Parse(obj.ToString());
                        }
                        else if (start_Zn4 != -1)
                        {
                            // Zone 3 windows feed zn4, in the same way as zn2.
                            sqltxt = string.Format("select sum(val*{5}) from d_gr, t_zoneswork zw, sp_ZoneNames zn where idfiders={0} and dr={1} and dt>={2} and dt<{3} and zw.idseason={4} and zw.idzone=zn.idzone and zn.numzone=3 and ind>=(startw-1)*{6}+1 and ind<=endw*{6} group by zw.idzone",
                                idFider, Dr, MainVar.DateToDateTimeFormat(dt_first), MainVar.DateToDateFormat(Dt), idseason, koef, pokazParts);
                            obj = SQLQuery.SelectScalar(sqltxt, DBToolKit.sqlConn);
                            if (obj != null && obj.ToString() != "")
                            {
                                start_Zn4 += double.Parse(obj.ToString());
                            }
                            execSQL_all[cnt_arr] = MainVar.MakeExecSQL("AddToData",
                            idFider + ", '" + Dt.ToString(MainVar.cDTime) + "', " + start_Zn4.ToString("F5") + ", 1, 1, " + Dr.ToString() + ", 8, 3, 255," + rcode.ToString() + ",0");
                            if (Config.Instance.showSqls) { WWErrors.ToConsole("SQL: {0}", execSQL_all[cnt_arr]); }
                            cnt_arr++;
                        }
                    }

                    // The finished day becomes the start of the next day's profile range.
                    dt_first = Dt;
                    Dt = Dt.AddDays(1);
                }
                try
                {
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    SQLQuery.ExecNonQuery(DBToolKit.sqlConn, execSQL_all);
                }
                catch (Exception exp)
                {
                    string msg = Properties.CommonResource.cBdWriteError;
                    throw WWErrors.CatchException(exp, false, true, msg);
                }
            }
            catch (Exception exp)
            {
                string msg = Properties.CommonResource.cCalcAutoreadError;
                // Any failure, the batch write included, is rethrown through CatchException with
                // the autoread calculation message.
                throw WWErrors.CatchException(exp, true, true, msg);
            }
        }
        /// <summary>
        /// Same as the overload below with no slave filter.
        /// </summary>
        private static void RecalcAllSlaveMeters(int idMaster, bool useDump)
        {
            RecalcAllSlaveMeters(idMaster, useDump, null);
        }
        //Делает перерасчет Авточасов для подчиненных 
        private static void RecalcAllSlaveMeters(int idMaster, bool useDump, List<int> slaves)
        {
            // Each current slave (dt_end null) of the master, filtered by slaves when given, runs
            // RecalcArchiveData with no device. Each slave therefore uses its own dt_start,
            // limited to the last 90 days, and the log names it by its serial.
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader dr = SQLQuery.Select("select l.idslave, g.Value, s.idSchet, s.serial" +
                     " from t_FiderLink l, t_schet s, sp_grcom g where l.idSlave=s.idFiders and s.dt_end is null and s.idGRCOM=g.idgRCOM and l.idMaster=" + idMaster.ToString() +
                     " group by l.idslave, g.Value, s.idSchet, s.serial ", DBToolKit.sqlConn);
            bool isDB = dr.Read();
            if (isDB) WWErrors.ToConsole(Properties.CommonResource.logCalcAutoreadLinked);
            while (isDB)
            {
                int idFiderSlave = int.Parse(dr["idSlave"].ToString());
                int idSchetSlave = int.Parse(dr["idSchet"].ToString());
                string sn = dr["serial"].ToString();
                if (slaves == null || slaves.Contains(idFiderSlave))
                {
                    RecalcArchiveData(idSchetSlave, idFiderSlave, Properties.CommonResource.cCounter + " " + sn, useDump);
                }
                isDB = dr.Read();
            }
            dr.Close();
        }

        //Заполняет данные по счетчику из подчиненной схемы
        private static void FillMeterDataWithSlaves(MeterDevice Meter)
        {
            /*
             Объяснения: Метод зпаолняет данные, как в главной схеме - так и в подчиненных.
             Для заполнения данных для главной схемы передаетс Мастер, а 
             для подчиненных -  подчиненная схема + Мастер только для свойтва Nmeter, чтобы знать номер счетчика
             и для логирования
             */
            WWErrors.ToConsole(Properties.CommonResource.logCalcFillScheme);
            // localDM is created on first use, because FillMeterData loads channels and runs the
            // fill through it.
            if (MainVar.localDM == null)
            {
                MainVar.localDM = new DM();
                MainVar.localDM.Connect(null);
            }
            // Заполнение Гр для счетчиков типа Меркурий 
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + Meter.IdDevice.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            // Modes 3, 5 and 2 fill linked slaves that appear in t_fillfider; modes 2 and 1 fill
            // the master.
            if (schetMode == 3 || schetMode == 5 || schetMode == 2)
            {
                
                IDataReader drLink = ModuleDB.Select("select l.*, s.idSchet, s.serial from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + Meter.IdFider.ToString()
                    + " and l.idSlave in (select idfiders from t_fillfider)"
                    , true);
                while (drLink.Read())
                {
                    int idFiderSlave = int.Parse(drLink["idSlave"].ToString());
                    int idSchetSlave = int.Parse(drLink["idSchet"].ToString());
                    FillMeterData(Meter, idFiderSlave, idSchetSlave, drLink["serial"].ToString());
                }
                drLink.Close();
            }
            if (schetMode == 2 || schetMode == 1)
            {
                FillMeterData(Meter, Meter.IdFider, Meter.IdDevice, Meter.nMeter);
            }
            // требуем перерасчета авточасов, если выполнен запрос гр (для 6-ки) даже при ошибках при запросе 
            Meter.ReadAuOK = Meter.ReadAuOK || Meter.GetGrOK;
            Meter.isRequestErrors = Meter.isRequestErrors && !Meter.GetGrOK; // если получили гр - значит получилось запросить все без ошибок - авточасы заполнили расчетом
        }

        /// <summary>
        /// For channels 1 to 4 of the fider, runs Recalc.FillMeterData. An error string is logged.
        /// A non-empty SQL list runs through the master device and sets GetGrOK and GetGrPOK, which
        /// then enable the Gr30 copy and the recalculations in MeterCycle.
        /// </summary>
        private static void FillMeterData(MeterDevice Meter, int idFider, int idMeter, string serial)
        {
            foreach (MeterChannel chn in MeterChannel.LoadChannels(MainVar.localDM, idFider))
            {
                if (chn.dr >= 1 && chn.dr <= 4)
                {
                    object owr = Recalc.FillMeterData(MainVar.localDM, idFider, idMeter, chn.dr, null, null, true, 0);
                    if (owr is string)
                    {
                        WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterData, serial, chn.dr));
                        WWErrors.ToConsole((string)owr);
                    }
                    else
                    {
                        ArrayList list1 = null;
                        if (owr is ArrayList) list1 = (ArrayList)owr;
                        if (list1 != null && list1.Count > 0)
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterData, serial, chn.dr), Meter.useDump);
                            Meter.queryResult = (string[])list1.ToArray(typeof(string));
                            Meter.ExecSqls();
                            Meter.GetGrOK = true;
                            Meter.GetGrPOK = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs Recalc.FillMeterTechPrognosis for m = 1 to 4, for linked slaves in t_fillfider
        /// (modes 3, 5 and 2) and for the master (modes 2 and 1). Returned SQL runs through the
        /// master device's ExecSqls.
        /// </summary>
        private static void FillMeterTechPrognosisWithSlaves(MeterDevice Meter)
        {
            WWErrors.ToConsole(Properties.CommonResource.logCalcTechPrognosisScheme);
            DM dm = MainVar.localDM;
            
            // Заполнение Гр для счетчиков типа Меркурий 
            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + Meter.IdDevice.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            if (schetMode == 3 || schetMode == 5 || schetMode == 2)
            {

                IDataReader drLink = ModuleDB.Select("select l.*, s.idSchet, s.serial from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + Meter.IdFider.ToString()
                    + " and l.idSlave in (select idfiders from t_fillfider)"
                    , true);
                while (drLink.Read())
                {
                    int idFiderSlave = int.Parse(drLink["idSlave"].ToString());
                    int idSchetSlave = int.Parse(drLink["idSchet"].ToString());
                    // Each slave gets four calls, so a slave with two channels still gets all
                    // four.
                    for (int m = 1; m < 5; m++)
                    {
                        object owr = Recalc.FillMeterTechPrognosis(dm, idFiderSlave, idSchetSlave, m, false);
                        if (owr is string)
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterTechPrognosis, drLink["serial"], m));
                            WWErrors.ToConsole((string)owr);
                        }
                        else
                        {
                            ArrayList list1 = null;
                            if (owr is ArrayList) list1 = (ArrayList)owr;
                            if (list1 != null && list1.Count > 0)
                            {
                                WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterTechPrognosis, drLink["serial"], m), Meter.useDump);
                                Meter.queryResult = (string[])list1.ToArray(typeof(string));
                                Meter.ExecSqls();
                            }
                        }
                    }
                }
                drLink.Close();
            }
            if (schetMode == 2 || schetMode == 1)
            {
                // для счетчиков прогнозы считаем всегда
                for (int m = 1; m < 5; m++)
                {
                    ArrayList list1 = null;
                    object owr = Recalc.FillMeterTechPrognosis(dm, Meter.IdFider, Meter.IdDevice, m, false);
                    if (owr is string)
                    {
                        WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterTechPrognosis, Meter.nMeter, m), true);
                        WWErrors.ToConsole(owr.ToString(), null, Meter);
                    }
                    else
                    {
                        if (owr is ArrayList) list1 = (ArrayList)owr;
                        if (list1 != null && list1.Count > 0)
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterTechPrognosis, Meter.nMeter, m), Meter.useDump);
                            Meter.queryResult = (string[])list1.ToArray(typeof(string));
                            Meter.ExecSqls();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs Recalc.FillMeterCommPrognosis once per linked slave in t_fillfider (modes 3, 5 and
        /// 2) and once for the master (modes 2 and 1). An error string is logged; SQL runs through
        /// the master device.
        /// </summary>
        private static void FillMeterCommPrognosisWithSlaves(MeterDevice Meter)
        {
            DM dm = MainVar.localDM;

            string sqltxt = "select SchetMode from t_Schet s, sp_TypeSchet t where s.idTypeSchet=t.idTypeSchet and s.idSchet=" + Meter.IdDevice.ToString();
            int schetMode = int.Parse(ModuleDB.SelectScalar(sqltxt).ToString());
            if (schetMode == 3 || schetMode == 5 || schetMode == 2)
            {
                WWErrors.ToConsole(Properties.CommonResource.logCalcCommPrognosisScheme);
                IDataReader drLink = ModuleDB.Select("select l.*, s.idSchet, s.serial from t_FiderLink l, t_schet s where l.idSlave=s.idFiders and s.dt_end is null and l.idMaster=" + Meter.IdFider.ToString()
                    + " and l.idSlave in (select idfiders from t_fillfider)"
                    , true);
                while (drLink.Read())
                {
                    int idFiderSlave = int.Parse(drLink["idSlave"].ToString());
                    int idSchetSlave = int.Parse(drLink["idSchet"].ToString());
                    {
                        object owr = Recalc.FillMeterCommPrognosis(dm, idFiderSlave, idSchetSlave, false, false, 0, default(DateTime));
                        if (owr is string)
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterCommPrognosis, drLink["serial"]));
                            WWErrors.ToConsole((string)owr);
                        }
                        else
                        {
                            ArrayList list1 = null;
                            if (owr is ArrayList) list1 = (ArrayList)owr;
                            if (list1 != null && list1.Count > 0)
                            {
                                WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterCommPrognosis, drLink["serial"]), Meter.useDump);
                                Meter.queryResult = (string[])list1.ToArray(typeof(string));
                                Meter.ExecSqls();
                            }
                        }
                    }
                }
                drLink.Close();
            }
            if (schetMode == 2 || schetMode == 1)
            {
                // для счетчиков прогнозы считаем всегда
                {
                    object owr = Recalc.FillMeterCommPrognosis(dm, Meter.IdFider, Meter.IdDevice, false, false, 0, default(DateTime));
                        
                    if (owr is string)
                    {
                        WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterCommPrognosis, Meter.nMeter), true);
                        WWErrors.ToConsole(owr.ToString(), null, Meter);
                    }
                    else
                    {
                        ArrayList list1 = null;
                        if (owr is ArrayList) list1 = (ArrayList)owr;
                        if (list1 != null && list1.Count > 0)
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.logFillMeterCommPrognosis, Meter.nMeter), Meter.useDump);
                            Meter.queryResult = (string[])list1.ToArray(typeof(string));
                            Meter.ExecSqls();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// добавление (или удаление, если calcSource==0) записей в d_gr или d_autoread для сальдированных значений
        /// </summary>
        private static void CalcMeterSaldo(MeterDevice Meter, int calcSource)
        {
            // для главной схемы
            try
            {
                // startCalcDt begins at MaxValue and is passed by ref to CalcSaldo; after the SQL
                // runs, DataMinDate is lowered to it when that is earlier.
                DateTime startCalcDt = DateTime.MaxValue;
                object owr = Recalc.CalcSaldo(MainVar.localDM, Meter.IdFider, calcSource, 0, DateTime.MinValue, DateTime.MinValue, ref startCalcDt, 1);
                
                if (owr is string)
                {
                    WWErrors.ToConsole(String.Format("Розрахунок сальдованих значень для лічильника {0}", Meter.nMeter), true);
                    WWErrors.ToConsole(owr.ToString(), null, Meter);
                }
                else
                {
                    ArrayList list1 = null;
                    if (owr is ArrayList) list1 = (ArrayList)owr;
                    if (list1 != null && list1.Count > 0)
                    {
                        WWErrors.ToConsole(String.Format("Розрахунок сальдованих значень для лічильника {0}", Meter.nMeter), Meter.useDump);
                        Meter.queryResult = (string[])list1.ToArray(typeof(string));
                        // DataMinDate is updated only when CalcSaldo returned SQL to run.
                        Meter.ExecSqls();

                        // Without DataMinDate, the latest d_gr30 dt with val and rcode 100 in dr
                        // range dr1 - 4 to dr1 + 4 is used. dr1 is 10000 when the fider's latest
                        // MAINSOURCE is non-zero and 0 otherwise, so dr1 0 covers dr -4 to 4.
                        if (!Meter.DataMinDate.HasValue)
                        {
                            int mainsource = MainVar.localDM.GetNumberNE(
                                "select coalesce(paramval, '0')::integer from t_conftree t left join t_nodeparam p on t.idnode = p.idnode and t.typedenom = 'FIDER' " +
				                "where p.paramdenom = 'MAINSOURCE' and t.objref = {0} and dateval<= now() order by dateval desc limit 1", 
				                Meter.IdFider);
                            int dr1 = 0;
                            // int.MinValue from GetNumberNE counts as no MAINSOURCE value.
                            if (mainsource != 0 && mainsource != int.MinValue)
                            {
                                dr1 = 10000;
                            }
                            DateTime min_dt = MainVar.localDM.GetDateTimeNE(
                                "select coalesce(max(dt), {0}) from d_gr30 where idfiders={1} and val is not null and rcode=100 and dr>={2}-4 and dr<={2}+4",
                                MainVar.DateToDateFormat(DateTime.MinValue), Meter.IdFider, dr1);
                            // MinValue from the coalesce means no such row, and DataMinDate stays
                            // unset.
                            if (min_dt != DateTime.MinValue)
                            {
                                Meter.DataMinDate = min_dt;
                            }
                        }

                        if (Meter.DataMinDate.HasValue)
                        {
                            // Keeping the earlier date makes CopyGrToGr30WithSlaves, which runs
                            // after saldo in MeterCycle, start from the earliest saldo change.
                            if (Meter.DataMinDate > startCalcDt)
                            {
                                Meter.DataMinDate = startCalcDt;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged only, so the Gr30 copy and the scripts still run.
                WWErrors.ToConsole("Помилка розрахунку сальдо", e);
            }
        }
    }
}
