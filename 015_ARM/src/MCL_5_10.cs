/*
 * Listens for TCP connections from devices that push power and alarm events, reads the parameters
 * IP, SN and AC from the first request lines, finds the matching feeders and meters in the
 * database, and turns each match into journal entries and remote polling tasks. HandShake runs the
 * accept loop and starts one thread per client running ClientExecute, which builds one ecEvent per
 * matching row and hands it to DoEvent. DoEvent writes the journal entry at once and appends the
 * remaining SQL to a list that ClientExecute stores in queryResult before calling ExecSqls. For
 * supply-monitoring feeders, DoEvent also starts a delayed SendSoapIn3Minutes task, tracked per
 * feeder in the static taskList under a lock, which may post a SOAP power up or down message
 * through SendSoapMessage.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using Common;
using ARM.Properties;

using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;

namespace ARM
{
    public class MCL_5_10 : MeterDevice
    {
        /// <summary>
        /// Shared by every instance and client thread and keyed by feeder id, so each feeder has at
        /// most one pending delayed SOAP task; DoEvent uses it under lock(taskList) and
        /// SendSoapIn3Minutes removes its own entry under Monitor.TryEnter.
        /// </summary>
        public static Dictionary<int, taskInfo> taskList = new Dictionary<int, taskInfo>();

        /// <summary>
        /// Holds a pending delayed task together with its cancellation source and the event that
        /// started it, so a later event for the same feeder can compare against the earlier event,
        /// then cancel and await that task.
        /// </summary>
        public class taskInfo
        {
            public int IdFid;
            public CancellationTokenSource CancelSource;
            public Task task;
            public ecEvent ev;
        }


        public static string SoapServer = null;

        TcpListener tcpListener;
        readonly IPAddress tcpAddr;
        readonly int tcpPort;
        int LastBreathMode;

        /// <summary> Конструктор </summary>
        public MCL_5_10(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // The address and port of the first ALUnits entry are used below as the local endpoint
            // to listen on, not as a remote port to open.
            isNeedPortConnect = false;

            // IP
            var a = ((NetworkPort)con.ALUnits[0]).Address;
            // An empty, loopback, "localhost" or unparseable address becomes IPAddress.Any, so the
            // listener binds on every interface; only a parseable non-loopback address restricts
            // it to that one interface.
            if (string.IsNullOrEmpty(a) || a == "127.0.0.1" || a.ToLower() == "localhost")
                tcpAddr = IPAddress.Any;
            else
            if (!IPAddress.TryParse(a, out tcpAddr))
                tcpAddr = IPAddress.Any;

            // Port
            tcpPort = (int)((NetworkPort)con.ALUnits[0]).Number;
        }

        // Обмен с прибором
        public override void HandShake(int repeat)
        {
            try
            {
                // When the handshake flag is already set, no listener is started.
                if (handshake) return;
                WWErrors.ToConsole(string.Format("{0} (port={1})", CommonResource.logWaitConnect, tcpPort), this);

                // Ожидаем подключения
                tcpListener = new TcpListener(tcpAddr, tcpPort);
                // The listener stays open until the loop ends by interruption or by exception; the
                // finally block below stops it in both cases and frees the port.
                tcpListener.Start();
                // Pending() is polled instead of blocking in AcceptTcpClient, so
                // FuncClass.IsRequestInterrupted is checked roughly every 100 ms even when no
                // client connects.
                while (!FuncClass.IsRequestInterrupted())
                {
                    #region Подключились
                    if (tcpListener.Pending())
                    {
                        var tcpClient = tcpListener.AcceptTcpClient();
                        WWErrors.ToConsole(CommonResource.cClConnect + ": " + ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address?.ToString(), this);
                        // Each client runs on its own thread, so a slow or long-lived connection
                        // does not stop the listener from accepting others.
                        var tc = new Thread(new ParameterizedThreadStart(ClientExecute));
                        tc.Name = Thread.CurrentThread.Name; // Дать поток для записи в ведомость. Если это конечно запрос от AMR
                        var nc = new NetworkConnection(tcpClient) { Rtm = (int)comPort.readTm };
                        tc.Start(nc);
                    }
                    #endregion

                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped together with the device caption before being rethrown.
                var msgErr = Capt + CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, msgErr);
            }
            finally
            {
                if (tcpListener != null)
                    tcpListener.Stop();
            }
        }

        #region ClientExecute

        /// <summary> Обработка данных от прибора, которые пришли в потоке tc </summary>
        private void ClientExecute(object param)
        {
            // Applies the configured language on this new thread before anything is logged from
            // it.
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            var nc = (NetworkConnection)param;
            // Becomes true once a request carries the "User-Agent: MCL" header; such clients get
            // an HTTP 200 reply and are served for a single request, while other clients may send
            // several requests on one connection.
            bool IsMCL = false;

            try
            {
                while (true)
                {
                    // Three lines, or four for the MCL gateway, are joined without separators, and
                    // the parameters are then searched in the joined text.
                    string rxbuff = nc.ReadLine();
                    rxbuff += nc.ReadLine();
                    rxbuff += nc.ReadLine();
                    if (rxbuff.Contains("User-Agent: MCL"))
                    {
                        IsMCL = true;
                        rxbuff += nc.ReadLine();
                    }

                    // Nothing read means the peer sent no further request, so the loop ends and
                    // the finally block closes the connection.
                    if (string.IsNullOrEmpty(rxbuff)) break;

                    WWErrors.ToConsole("R<- " + rxbuff);

                    DateTime dt = DateTime.Now;
                    string ip = "";
                    string state = "";
                    string serial = "";

                    // paramByName returns an empty string for a missing or unterminated value; any
                    // exception leaves the remaining fields as empty strings, and the checks below
                    // reject them.
                    try
                    {
                        ip = paramByName(rxbuff, "IP");
                        serial = paramByName(rxbuff, "SN");
                        state = paramByName(rxbuff, "AC");
                    }
                    catch
                    {
                    }

                    #region Ответ для шлюза МКЛ
                    // The 200 reply goes out before the IP and state are validated, so the gateway
                    // receives it even for an event that is then dropped.
                    if (IsMCL)
                    {
                        rxbuff = "HTTP/1.1 200 OK\r\nContent-Type: text; charset=utf-8\r\nContent-Length: 0\r\n\r\n";
                        nc.WriteLine(rxbuff);
                        WWErrors.ToConsole("S-> " + rxbuff);
                    }
                    #endregion                   


                    IPAddress addr;
                    // On a failed check the MCL gateway connection is closed, while other clients
                    // go on to read their next request on the same socket.
                    if (!IPAddress.TryParse(ip, out addr))
                    {
                        WWErrors.ToConsole(CommonResource.cNoIP, this);
                        if (IsMCL) break; else continue;
                    }
                    if (string.IsNullOrEmpty(state))
                    {
                        WWErrors.ToConsole(CommonResource.cNoState, this);
                        if (IsMCL) break; else continue;
                    }
                    // A serial is required only from non-MCL clients and must consist only of
                    // digits, because it goes into the query below as an unquoted number.
                    if (!IsMCL && (string.IsNullOrEmpty(serial) || !serial.All(ch => ch >= '0' && ch <= '9')))
                    {
                        WWErrors.ToConsole(CommonResource.cNoSerial, this);
                        if (IsMCL) break; else continue;
                    }

                    // Doubling single quotes lets the IP sit inside a SQL string literal.
                    var ipSql = ip.Replace("'", "''");
                    // Each row holds feeder id, SupplyMonitoring value, port id, meter id from
                    // fGetIdSchet, and master feeder id or -1. The first half matches feeders with
                    // a positive idtypefider on the port with this IP. The second half matches
                    // slave feeders linked to a master feeder with a negative idtypefider. Both
                    // halves require an active meter record whose dt_end is null.
                    var querySQL = string.Format(@"
select f.idfiders,pr.paramval,p.idports,{1}fGetIdSchet(f.idfiders,null),-1
 from t_ports p join t_portdescr d on p.idports=d.idports join t_fiders f on d.idfiders=f.idfiders
      join t_conftree t on f.idfiders=t.objref and t.typedenom='FIDER' left join t_nodeparam pr on pr.idnode=t.idnode and pr.paramdenom='SupplyMonitoring'
      join t_schet s on s.idfiders=f.idfiders and s.dt_end is null and s.isactive=1
 where ipadres = '{0}' and idtypefider>0 
union all
select f2.idfiders,pr.paramval,p.idports,{1}fGetIdSchet(f2.idfiders,null),l.idmaster from t_ports p join t_portdescr d on p.idports=d.idports join t_fiders f1 on d.idfiders=f1.idfiders
        join t_fiderlink l on f1.idfiders=l.idmaster join t_fiders f2 on l.idslave=f2.idfiders
        join t_conftree t on f2.idfiders=t.objref and t.typedenom='FIDER' left join t_nodeparam pr on pr.idnode=t.idnode and pr.paramdenom='SupplyMonitoring'
        join t_schet s on s.idfiders=f2.idfiders and s.dt_end is null and s.isactive=1
 where ipadres = '{0}' and f1.idtypefider<0
                    ", ipSql, MainVar.FuncPrefix);

                    // For non-MCL clients the same query also filters on the meter serial, so only
                    // that meter's feeder matches.
                    if (!IsMCL)
                        querySQL = string.Format(@"
select f.idfiders,pr.paramval,p.idports,{2}fGetIdSchet(f.idfiders,null),-1
 from t_ports p join t_portdescr d on p.idports=d.idports join t_fiders f on d.idfiders=f.idfiders
      join t_conftree t on f.idfiders=t.objref and t.typedenom='FIDER' left join t_nodeparam pr on pr.idnode=t.idnode and pr.paramdenom='SupplyMonitoring'
      join t_schet s on s.idfiders=f.idfiders and s.dt_end is null and s.isactive=1
 where ipadres = '{0}' and idtypefider > 0 and s.serial={1}
union all
select f2.idfiders,pr.paramval,p.idports,{2}fGetIdSchet(f2.idfiders,null),l.idmaster from t_ports p join t_portdescr d on p.idports=d.idports join t_fiders f1 on d.idfiders=f1.idfiders
              join t_fiderlink l on f1.idfiders=l.idmaster join t_fiders f2 on l.idslave=f2.idfiders
              join t_conftree t on f2.idfiders=t.objref and t.typedenom='FIDER' left join t_nodeparam pr on pr.idnode=t.idnode and pr.paramdenom='SupplyMonitoring'
              join t_schet s on s.idfiders=f2.idfiders and s.dt_end is null and s.isactive=1
 where ipadres = '{0}' and f1.idtypefider < 0 and s.serial={1}
                    ", ipSql, serial, MainVar.FuncPrefix);
                    var read = SQLQuery.Select(querySQL, DBToolKit.sqlConn, true);
                    List<string> resList = new List<string>();

                    int cnt = 0;
                    int port = 0;
                    // For an MCL "power on" (AC=1), a first pass counts the rows with
                    // SupplyMonitoring equal to "1"; port ends up holding the last row's port id.
                    // Example: three such rows with meters 5, 7 and 9 give cnt=3 and DevList "5
                    // #34,7 #34,9 #34".
                    if (IsMCL && state == "1")
                    {
                        var list = new List<int>();
                        while (read.Read())
                        {
                            port = int.Parse(read[2].ToString());
                            if (read[1].ToString() == "1")
                            {
                                cnt++;
                                list.Add(int.Parse(read[3].ToString()));
                            }
                        }

                        // When more than one supply-monitoring meter shares the event, one
                        // combined voltage-check task is queued for the port instead of polling
                        // each meter.
                        if (cnt > 1)
                        {
                            var ss = string.Join(",", list.Select(x => x.ToString()));
                            var descr = $"Check voltage (port={port} devList={ss})";
                            ss = string.Join(",", list.Select(x => x.ToString() + " #" + 34.ToString()));
                            if (useDump) WWErrors.ToConsole("Add task " + descr + " to poll port with SupplyMonitoring meters");
                            // The new task id is computed inside the insert as max(idtask)+1, or 1
                            // when the table is empty.
                            resList.Add($"Insert Into RemoteTasks (idTask, idPort, DevList, dtStart, NameTask) values ((select coalesce(max(idtask)+1,1) from remotetasks),{port},'{ss}',{MainVar.SqlNow()},'{descr}')");
                        }
                        // The first pass consumed the reader, so the query is run again for the
                        // event loop below.
                        read = SQLQuery.Select(querySQL, DBToolKit.sqlConn, true);
                    }
                    // One event per row. Polling is requested only for state "1" when no combined
                    // voltage check was queued, and scripts are requested only for the MCL
                    // gateway.
                    while (read.Read())
                    {
                        var ev = new ecEvent()
                        {
                            Body = rxbuff,
                            IdPort = int.Parse(read[2].ToString()),
                            IdFid = int.Parse(read[0].ToString()),
                            IdMeter = int.Parse(read[3].ToString()),
                            IdMasterDev = int.Parse(read[4].ToString()),
                            IpAdr = ip,
                            DtEvent = dt,
                            MSerial = serial,
                            State = state,
                            IsSupplyMonitoring = read[1].ToString() == "1",
                            NeedPollMeter = state == "1" && !(cnt > 1),
                            NeedExecScripts = IsMCL,
                            ScriptSectorId = 0
                        };

                        // Supply-monitoring rows covered by the combined check are flagged for the
                        // voltage check in the delayed task; the other rows already have polling
                        // off because cnt > 1.
                        if (cnt > 1 && ev.IsSupplyMonitoring && state == "1")
                        {
                            ev.NeedCheckVoltage = true;
                            ev.NeedPollMeter = false;
                        }
                        // DoEvent returns false only from its catch, and the message is logged
                        // only when it is non-empty.
                        if (!DoEvent(ev, resList, out string err) && !string.IsNullOrEmpty(err))
                            WWErrors.ToConsole("DoEvent error: " + err, this);
                    }
                    // All SQL gathered for this request runs in one ExecSqls call through
                    // queryResult; with nothing gathered, states "0" and "1" log that no point was
                    // found.
                    if (resList.Count > 0)
                    {
                        queryResult = resList.ToArray();
                        ExecSqls();
                    }
                    else
                    if (state == "0" || state == "1")
                        WWErrors.ToConsole(CommonResource.cPointForEventNotFound, this);

                    // The MCL gateway sends one request per connection.
                    if (IsMCL)
                        break;
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on every exit, including the silently caught exceptions above, so the
                // socket is always closed.
                WWErrors.ToConsole(CommonResource.cClDisconnect + ": " + ((IPEndPoint)nc.TcpClient.Client.RemoteEndPoint).Address?.ToString(), this);
                nc.Close();
            }
        }

        #endregion

        /// <summary>
        /// Returns true with an empty err when the event was handled, and false with the exception
        /// message otherwise. It can add to resList, which the caller executes afterwards.
        /// </summary>
        public virtual bool DoEvent(ecEvent ev, List<string> resList, out string err)
        {
            try
            {
                if (useDump) WWErrors.ToConsole($"New event: idFider={ev.IdFid}, addr={ev.IpAdr}, serial={ev.MSerial}, state={ev.State}", this);

                // States "0" and "1" are power events. Any other state is an alarm, handled in the
                // else branch.
                if (ev.State == "0" || ev.State == "1")
                {
                    // The journal event code depends on both state and monitoring: state "1" gives
                    // -200 with supply monitoring and -199 without; state "0" gives -100 and -99.
                    var sobType = ev.State == "1" ? -200 : -100;
                    if (!ev.IsSupplyMonitoring)
                        sobType = ev.State == "1" ? -199 : -99;

                    // Запишем в базу
                    var queryLstr = new string[] { MainVar.MakeExecSQL("AddToLog2", $"{ev.IdFid},'{ev.DtEvent.ToString(MainVar.cDTimeMiSec)}',{sobType},''") };
                    // The journal entry is executed right away rather than added to resList, so
                    // SendSoapIn3Minutes can see it and it is written even if later steps throw.
                    if (showSqls) WWErrors.ToConsole("SQL << " + queryLstr[0]);
                    SQLQuery.ExecNonQuery(DBToolKit.sqlConn, queryLstr);

                    #region если прибор с датчиком напряжения, то откладывает отправку события на 3 минуты
                    // The lock keeps the check, cancel, await and replace of a feeder's entry
                    // atomic across client threads.
                    if (ev.IsSupplyMonitoring)
                    {
                        lock (taskList)
                        {
                            bool NeedSendSoap = true;
                            if (taskList.ContainsKey(ev.IdFid))
                            {
                                var previos = taskList[ev.IdFid];
                                // NeedSendSoap is false only for a short outage: previous event
                                // "0", new event "1", less than 3 minutes apart. Example: off at
                                // 10:00:00 and on at 10:02:30 gives 2.5 minutes, so the restore is
                                // not sent.
                                NeedSendSoap = !(previos.ev.State == "0" && ev.State == "1" && (ev.DtEvent - previos.ev.DtEvent).TotalMinutes < 3);
                                previos.CancelSource.Cancel();
                                // Waiting while holding the lock does not deadlock, because the
                                // cancelled task's finally loop exits on its cancelled token
                                // without asking for the lock.
                                previos.task.Wait();
                                previos.task.Dispose();
                                taskList.Remove(ev.IdFid);
                                if (useDump)
                                    WWErrors.ToConsole($" Отримано нову подію (відміна попереднього чекання 3-хв) подія={ev.State} дата={ev.DtEvent} idFider={ev.IdFid}");
                            }

                            // Each task gets its own cancellation source and the caller's thread
                            // name, so its log lines carry the same thread name.
                            CancellationTokenSource cCancelS = new CancellationTokenSource();
                            string tName = Thread.CurrentThread.Name;
                            var newTask = Task.Run(() => SendSoapIn3Minutes(cCancelS.Token, ev, useDump, tName));
                            ev.NeedSendSoap = NeedSendSoap;
                            taskList.Add(ev.IdFid, new taskInfo() { IdFid = ev.IdFid, CancelSource = cCancelS, task = newTask, ev = ev });
                        }
                    }
                    #endregion

                    // A poll task needs non-negative port and meter ids. DevList is the meter id
                    // alone, or the master feeder id and the meter id separated by a space.
                    if (ev.NeedPollMeter && ev.IdPort >= 0 && ev.IdMeter >= 0)
                    {
                        #region Поставим задачу на опрос расчетчика
                        var descr = "Event " + ev.State + " from " + (ev.IpAdr ?? "").Replace("'", "''");
                        if (useDump)
                            WWErrors.ToConsole($"Add task {descr} to poll meter={ev.IdMeter}");

                        var ss = ev.IdMasterDev < 0 ? ev.IdMeter.ToString() : ev.IdMasterDev.ToString() + " " + ev.IdMeter.ToString();
                        resList.Add($"Insert Into RemoteTasks (idTask, idPort, DevList, dtStart, NameTask) values ((select coalesce(max(idtask)+1,1) from remotetasks),{ev.IdPort},'{ss}',{MainVar.SqlNow()},'{descr}')");
                        #endregion
                    }
                    // Scripts run only for gateway events with a positive feeder id, and
                    // ExecuteScripts adds its SQL to the same resList.
                    if (ev.NeedExecScripts && ev.IdFid > 0)
                    {
                        if (useDump)
                            WWErrors.ToConsole($"Add task script for fider={ev.IdFid}");

                        SchetRequesterThread.ExecuteScripts(ev.IdFid, null, MainVar.UseScriptAndRPSector, resList);
                    }
                }
                else
                {
                    // For an alarm, the state text is quoted for SQL and logged with code -300. It
                    // is also appended to DevList after "#33@". Example: state "5" with meter 12
                    // and no master gives "12 #33@5".
                    var evState = (ev.State ?? "").Replace("'", "''");
                    resList.Add(MainVar.MakeExecSQL("AddToLog2", $"{ev.IdFid},'{ev.DtEvent.ToString(MainVar.cDTimeMiSec)}',-300,'{evState}'"));
                    var descr = "ExecAlarm " + evState + " from " + (ev.IpAdr ?? "").Replace("'", "''");
                    if (useDump)
                        WWErrors.ToConsole($"Add task {descr} for meter={ev.IdMeter}");

                    // Поставим задачу на временный опрос 
                    var ss = ev.IdMasterDev < 0 ? ev.IdMeter.ToString() : ev.IdMasterDev.ToString() + " " + ev.IdMeter.ToString();
                    ss += $" #{33}@{evState}";
                    resList.Add($"Insert Into RemoteTasks (idTask, idPort, DevList, dtStart, NameTask) values ((select coalesce(max(idtask)+1,1) from remotetasks),{ev.IdPort},'{ss}',{MainVar.SqlNow()},'{descr}')");
                }
                err = "";
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Waits until 3 minutes have passed since the latest power entry of type -100 or -200.
        /// Each pass sleeps 60 seconds (240 × 250 ms) while checking for cancellation, then looks
        /// for a newer journal entry. A newer entry moves dtsob forward and so extends the wait;
        /// one of a different type turns NeedSendSoap back on.
        /// </summary>
        private void SendSoapIn3Minutes(CancellationToken ct, ecEvent ev, bool _useDump, string threadName = null)
        {
            try
            {
                if (threadName != null)
                    Thread.CurrentThread.Name = threadName;

                var dtsob = ev.DtEvent;
                var sobtype = ev.State == "1" ? -200 : -100;
                if (_useDump) WWErrors.ToConsole($"SendSoapIn3Minutes: Запуск очікування 3 хв, подія {sobtype} дата {dtsob} idFider={ev.IdFid} NeedSendSoap={ev.NeedSendSoap}");
                // Example: an event at 10:00:00 with a newer entry at 10:01:30 found at the 10:02
                // check makes the loop run until 10:04:30 has passed, at the check near 10:05.
                while ((DateTime.Now - dtsob).TotalMinutes < 3)
                {
                    if (ct.IsCancellationRequested) return;
                    for (int i = 0; i < 240; i++)
                    {
                        if (ct.IsCancellationRequested) return;
                        Thread.Sleep(250);
                    }

                    // The condition dt > dtsob skips the entry DoEvent wrote for this event, so
                    // only later power entries for the feeder count.
                    var read = SQLQuery.Select($"select dt,idsob from d_jurnal where idfiders={ev.IdFid} and idsob in (-100,-200) and dt=(select max(dt) from d_jurnal where idfiders={ev.IdFid} and dt>{MainVar.DateToDateTimeFormatMiSec(dtsob, false)} and idsob in (-100,-200))", DBToolKit.sqlConn, true);
                    if (read != null)
                    {
                        if (read.Read())
                        {
                            var ttype = int.Parse(read[1].ToString());
                            if (ttype != sobtype && !ev.NeedSendSoap) ev.NeedSendSoap = true;
                            sobtype = ttype;
                            dtsob = (DateTime)read[0];
                            if (_useDump) WWErrors.ToConsole($"Отримано нову подію {sobtype} дата {dtsob} NeedSendSoap = {ev.NeedSendSoap} idFider={ev.IdFid}");
                        }
                        read.Close();
                    }

                    // The aggregate always returns one row. VoltageChecked is true only when at
                    // least three rows with idparam 11, 12 or 13 and val above 110 share the
                    // latest matching timestamp after dtsob; with no such rows the count is 0.
                    if (ev.NeedCheckVoltage)
                    {
                        var cnt = 0;
                        var maxVoltage = 110;
                        var readVoltage = SQLQuery.Select($"select max(dt),count(*) from d_quality where idfiders={ev.IdFid} and idparam in (11,12,13) and val>{maxVoltage} and dt=(select max(dt) from d_quality where idfiders={ev.IdFid} and idparam in (11,12,13) and val>{maxVoltage} and dt>{MainVar.DateToDateTimeFormatMiSec(dtsob, false)})", DBToolKit.sqlConn, true);
                        if (readVoltage != null)
                        {
                            if (readVoltage.Read())
                            {
                                cnt = int.Parse(readVoltage[1].ToString());
                                ev.VoltageChecked = cnt >= 3;
                            }
                            readVoltage.Close();
                        }
                    }
                }

                #region Отправим сообщение на сервер

                // A cancelled task sends nothing, because a newer event for the feeder replaced
                // it. sobtype may have been updated from the journal, and -200 is sent as power
                // up.
                if (!ct.IsCancellationRequested)
                {
                    if (sobtype == -100 || sobtype == -200)
                    {
                        if (ev.NeedCheckVoltage && !ev.VoltageChecked)
                        {
                            if (_useDump)
                                WWErrors.ToConsole($"Перевірку напруги НЕ пройдено (idFider={ev.IdFid} IdMeter={ev.IdMeter})...");
                        }
                        else
                        if (ev.NeedSendSoap)
                            SendSoapMessage(ev.IdFid, dtsob, sobtype == -200, _useDump, threadName);
                        else
                        if (_useDump)
                            WWErrors.ToConsole($"Подію {sobtype} (відновлення живлення) не потрібно відправляти через SOAP, бо це короткочасне відключення (< 3хв) (idFider={ev.IdFid} IdMeter={ev.IdMeter})...");
                    }
                }
                #endregion
            }
            catch { }
            finally
            {
                // Removes this task's own entry unless it was cancelled. TryEnter with a 100 ms
                // timeout re-checks cancellation on each attempt, so the loop exits when DoEvent
                // cancels this task while holding the lock and waiting for it.
                while (!ct.IsCancellationRequested)
                    if (Monitor.TryEnter(taskList, 100))
                    {
                        try
                        {
                            if (!ct.IsCancellationRequested && taskList.ContainsKey(ev.IdFid))
                                taskList.Remove(ev.IdFid);
                        }
                        finally
                        {
                            Monitor.Exit(taskList);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the idports of the device of that kind whose addcolumn03 equals the feeder's
        /// eiccode, or -1 when there is no row or the query fails.
        /// </summary>
        private int GetPortId(int fiderId)
        {
            int res = -1; // если порта нет
            try
            {
                var read = SQLQuery.Select($@"
                                    select idports from t_fiders PF inner join t_device PD              on PF.iddevice = PD.iddevice
                                                                   inner join t_device_kind_persd PDP on PD.iddevicekind = PDP.iddevicekind
                                    where PDP.denom = 'шлюзmcl554' and PD.addcolumn03 =                 /* Индентификатор порта */
                                    ((select PF.eiccode from t_fiders PF where PF.idfiders = {fiderId}) /* Код точки присоединения */
                                    )", DBToolKit.sqlConn, true);
                if (read.Read())
                    res = Convert.ToInt32(read[0]);
                read.Close();
            }
            catch
            { }
            return res;
        }

        /// <summary>
        /// Returns the id from fGetIdSchet for the feeder, or -1 on any failure, including a null
        /// result.
        /// </summary>
        private int GetMeterId(int fiderId)
        {
            try
            {
                var tagObj = SQLQuery.SelectScalar(MainVar.MakeExecSQL("fGetIdSchet", fiderId + ",null"), DBToolKit.sqlConn);
                return int.Parse(tagObj.ToString());
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// A value ends at the next '&amp;' or, failing that, the next space. Example: in "GET
        /// /?SN=123&amp;AC=1 HTTP/1.1", "AC" yields "1". A value with neither terminator after it,
        /// or an empty value, yields an empty string.
        /// </summary>
        private string paramByName(string dataStr, string pName)
        {
            int i = dataStr.IndexOf(pName + "=");
            if (i >= 0)
            {
                i += (pName.Length + 1);
                int j = dataStr.IndexOf('&', i);
                if (j < 0) j = dataStr.IndexOf(' ', i);
                if ((j > 0) && (j > i))
                    return dataStr.Substring(i, j - i);
            }
            return string.Empty;
        }

        /// <summary>
        /// Метод отправляет SOAP - сообщение заданному серверу
        /// </summary>
        /// <param name="idFid">Идентификатор точки учета в ARM</param>
        /// <param name="dtSob"> дата и время события</param>
        /// <param name="isOn"> подача или отключение питания</param>
        public static bool SendSoapMessage(int idFid, DateTime dtSob, bool isOn, bool toLog = false, string threadName = null)
        {
            bool needReserve = false;
            string soapServer = null;
            while (true)
            {
                try
                {
                    if (threadName != null && !needReserve) Thread.CurrentThread.Name = threadName;
                    if (toLog && !needReserve) WWErrors.ToConsole($"Спроба відправити SOAP повідомлення... (idFid={idFid})");
                    else if (toLog && needReserve) WWErrors.ToConsole($"Спроба відправити SOAP повідомлення на резервний сервер... (idFid={idFid})");
                    if (!needReserve) soapServer = MainVar.GetParamStr("ASDU_GE");

                    if (!string.IsNullOrEmpty(soapServer))
                    {
                        // A power up always uses one event name; for a power down, LastBreathMode
                        // 1 selects one name and any other value the "CM" variant.
                        var ev = isOn ? "EndDevicePowerUpEvent" : (Config.Instance.LastBreathMode == 1) ? "EndDevicePowerDownEvent" : "EndDevicePowerDownEventCM";
                        // With SOAP_CODE_DENOM configured, mRID comes from fiderparam at the
                        // current time; otherwise it is the feeder's eiccode. An empty mRID
                        // throws, which moves on to the reserve server.
                        var sCode = MainVar.GetParamStrV2("SOAP_CODE_DENOM");

                        string mRID;
                        if (!string.IsNullOrEmpty(sCode))
                            mRID = (string)SQLQuery.SelectScalar(string.Format("select fiderparam({0}, '{1}', {2})", idFid, sCode, MainVar.DateToDateTimeFormatNoZone(DateTime.Now)), DBToolKit.sqlConn);
                        else
                            mRID = (string)SQLQuery.SelectScalar(string.Format("select eiccode from t_fiders where idfiders={0}", idFid), DBToolKit.sqlConn);

                        if (string.IsNullOrEmpty(mRID))
                            throw new Exception(string.Format("Не знайдено ідентифікатор точки idFid={0}", idFid));

                        if (!soapServer.StartsWith("http"))
                            soapServer = "http://" + soapServer;
                        else
                        if (soapServer.StartsWith("https"))
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        }

                        var _httpWebRequest = (HttpWebRequest)WebRequest.Create(soapServer);
                        // LastBreathMode 3 with the CM event uses a short SOAPAction prefix; every
                        // other case uses the service namespace followed by the event name.
                        if (ev == "EndDevicePowerDownEventCM" && Config.Instance.LastBreathMode == 3)
                            _httpWebRequest.Headers.Add("SOAPAction", "VELDAVO/" + ev);
                        else
                            _httpWebRequest.Headers.Add("SOAPAction", "http://grid.energy.ge.com/service/enddeviceevent/enddevicepowerupdowneventservice/" + ev);
                        _httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                        _httpWebRequest.Accept = "text/xml";
                        _httpWebRequest.Method = "POST";

                        using (var stream = _httpWebRequest.GetRequestStream())
                        {
                            // The timestamp has microsecond precision. "K" writes the offset for a
                            // local DateTime, "Z" for UTC, and nothing for an unspecified kind.
                            var dt = dtSob.ToString("yyyy-MM-ddTHH:mm:ss.ffffffK");
                            // The template's single quotes become double quotes, and every {EV},
                            // {DT} and {mRID} placeholder is replaced by plain string
                            // substitution.
                            var _xml = xml.Replace('\'', '"').Replace("{EV}", ev).Replace("{DT}", dt).Replace("{mRID}", mRID);
                            if (toLog) WWErrors.ToConsole(_xml);
                            var b = Encoding.UTF8.GetBytes(_xml);
                            stream.Write(b, 0, b.Length);
                        }

                        // A non-success HTTP status makes GetResponse throw a WebException, which
                        // leads to the reserve attempt; the body of a successful reply is only
                        // logged.
                        using (WebResponse response = _httpWebRequest.GetResponse())
                        using (var responseStream = new StreamReader(response.GetResponseStream()))
                        {
                            var answxml = responseStream.ReadToEnd();
                            if (toLog) WWErrors.ToConsole(answxml);
                        }
                        return true;
                    }
                    else
                        if (toLog) WWErrors.ToConsole($"SOAP сервер не введено");
                }
                catch (Exception e)
                {
                    if (!needReserve) WWErrors.ToConsole(MsgType.ERROR, "Exception send SOAP to " + soapServer + " : " + e.Message);
                    else WWErrors.ToConsole(MsgType.ERROR, "Exception send SOAP to reserve " + soapServer + " : " + e.Message);
                }

                if (!needReserve)
                {
                    var tmp = MainVar.GetParamStr("ASDU_GE_RESERV");
                    if (string.IsNullOrEmpty(tmp))
                        break;
                    soapServer = tmp;
                    needReserve = true;
                }
                else
                    return false;
            }
            if (toLog) WWErrors.ToConsole($"Резервний SOAP сервер не введено");
            return false;
        }

        /// <summary>
        /// {EV} fills both the namespaced operation element and the inner element of the same name.
        /// </summary>
        static string xml =
            @"<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:end='http://grid.energy.ge.com/service/enddeviceevent/enddevicepowerupdowneventservice'>
  <soapenv:Header/>
    <soapenv:Body>
       <end:{EV}>
          <{EV}>
             <createdDateTime>{DT}</createdDateTime>
               <Assets>
                 <mRID>{mRID}</mRID>
               </Assets>
             </{EV}>
       </end:{EV}>
    </soapenv:Body>
  </soapenv:Envelope>";

        /// <summary>
        /// The device only pushes events, so its time is taken from the local clock and the SetTime
        /// and Load overrides below have empty bodies.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }
        public override void SetTime(DateTime newTime)
        { }
        public override void LoadProfileData()
        { }
        public override void LoadArchiveData()
        { }
        public override void LoadEnergyParam()
        { }
        public override void LoadLogEventData()
        { }
    }
}
