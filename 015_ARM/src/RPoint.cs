/*
 * Decides when one polling point runs, then tracks that run through to its end. A remote task
 * found in the database takes first place, then a pending reserve run, then the periodic automatic
 * schedule. NeedToRun leaves the chosen mode in RunType. BeforeStart and AfterStart bracket the
 * worker thread kept in RThread. OnSuccess, OnFail and OnAbort record the outcome, write task
 * state back and reset RunType, ParamList, RepeatLeft and IdTask. The nested PointEvent reacts to
 * connection errors and to finished runs by scanning recent readings for limit breaches or
 * power-off records, then plays a sound, starts a process or sends an SMS through a modem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading;
using ARM.Properties;
using Common;

namespace ARM
{
    /// <summary>
    /// Holds the configuration read from the ports table together with the mutable run state.
    /// StopAndWait polls RunType while other code changes it, so these fields are shared between
    /// the scheduler and the run.
    /// </summary>
    public class RPoint
    {
        /// <summary>
        /// Static, so all instances share one flag. Each constructor call overwrites it from
        /// Config, so the most recently built point sets it for every point.
        /// </summary>
        private static bool _remoteRequestEnable = true;

        #region const

        /// <summary>
        /// Tolerance in seconds used by TimeToRun: a run counts as due only while now lies at most
        /// this far past a period boundary. It is 60 for periods of five minutes or less, otherwise
        /// Config MaxTimeDiff times 60.
        /// </summary>
        public int MaxTimeDiff;
        public int ID;
        public string Name;
        public int ConnectionType;
        public int Period;
        public bool RunOnceNow;
        /// <summary>
        /// Only the values -1, -2, 1001 or 1002 parsed from rsport are kept; anything else becomes
        /// 0.
        /// </summary>
        public long poolNum;

        #endregion const

        #region var
        private DateTime _lastConnection;
        /// <summary>
        /// The getter returns the later of the last connection and the last request, so a recorded
        /// failed request also pushes back the next scheduled attempt. The setter shifts the value
        /// back by Offset seconds, floors it to the period grid with GetLastConnection and resets
        /// _lastRequest to match.
        /// </summary>
        public DateTime LastConnection
        {
            get
            {
                if (_lastRequest > _lastConnection)
                    return _lastRequest;
                return _lastConnection;
            }
            set
            {
                // Example: with Period 15 and Offset 120, the value 10:47:30 becomes 10:45:30
                // after the shift and 10:45:00 on the grid.
                _lastConnection = GetLastConnection(value.AddSeconds(-Offset), Period);
                // Setting _lastRequest equal makes the getter return the new value even when it is
                // earlier than a previously stored request time.
                _lastRequest = _lastConnection;
            }
        }
        /// <summary>
        /// Written only by the LastConnection setter and by OnFail. OnFail uses it to record a
        /// failed attempt's slot without touching _lastConnection.
        /// </summary>
        private DateTime _lastRequest;
        /// <summary>
        /// This class never assigns a thread here; it only aborts and clears it in RThreadClean and
        /// reads its Name in AfterStart.
        /// </summary>
        public Thread RThread;
        public Connect Connect { get; set; }
        
        /// <summary>
        /// Filled from the portmode column only by the IDataReader constructor.
        /// </summary>
        public int Mode;
        public bool Uspds;
        public int Offset;
        /// <summary>
        /// Gates automatic runs only. Reserve points are forced to false in the constructor and run
        /// through ReservRequest instead.
        /// </summary>
        public bool Active;
        /// <summary>
        /// Attempts left in the current period. BeforeStart decrements it; at zero it reassigns
        /// LastConnection one Period later and refills the counter from Repeat.
        /// </summary>
        public int RepeatLeft;
        public bool IsReserv;
        /// <summary>
        /// Filled by RemoteRequest with alternating entries: an int device id, then an ArrayList of
        /// that device's remaining space-separated tokens. Cleared by every On* handler.
        /// </summary>
        public ArrayList ParamList;
        public string DevList;
        public PointRunType RunType;
        public int Repeat = 3;
        /// <summary>
        /// -1 means no reserve run is pending. A RESERV_SECTOR task sets it to 0, OnFail and
        /// OnAbort count it up, and ReservRequest allows a run only while it is below Repeat. A
        /// successful reserve run puts it back to -1.
        /// </summary>
        public int ReservExecution = -1;
        public int IdTask = -1; // id из t_task связанный с данной задачей
        /// <summary>
        /// Task state written through ref by ModuleDB.ExistRemoteTask and compared with TaskState
        /// values; NeedToRun sets IsPingMode when it equals 3.
        /// </summary>
        public int IsDone;
        /// <summary>
        /// Refreshed for every point by BeforeGlobalCheck. When false, RemoteRequest returns at
        /// once without a per-point query.
        /// </summary>
        public bool RemoteTaskExist;
        public string RemoteTaskName;
        public bool UseEvents;
        public List<PointEvent> Events;
        /// <summary>
        /// Set by Stop and StopAndWait and cleared by BeforeStart; nothing in this class reads it.
        /// </summary>
        public bool Aborted;
        public bool IsPingMode;
        public string ScriptVals;
        public string SortNum { get; private set; }
        /// <summary>
        /// Display text for ConnectionType, used only by ToString; any code outside the listed ones
        /// gets a fixed fallback text.
        /// </summary>
        private string ConType
        {
            get
            {
                switch (ConnectionType)
                {
                    case (int)ConnectionTypes.Ethernet: return "Ethernet";
                    case (int)ConnectionTypes.Rs: return "RS";
                    case (int)ConnectionTypes.Modem: return "Modem";
                    case (int) ConnectionTypes.TcpServer:
                        return "Ethernet server";
                    case (int)ConnectionTypes.UdpServer:
                        return "UDP server";
                    case (int)ConnectionTypes.File:
                        return "File";
                    case (int) ConnectionTypes.Udp:
                        return "UDP";
                    default: return "Unknoun";
                }
            }
        }
        public bool NeedUpdateLaterMsg = true;
        #endregion var

        #region schedule
        /// <summary>
        /// The schedule fields below are loaded by the first IsBlackZone call and then cached for
        /// the life of the object, so later database changes are not seen.
        /// </summary>
        private bool _scheduleWasRead;
        private bool _allTime;
        private DateTime _allTimeBegin;
        private DateTime _allTimeEnd;
        private bool _allWeek;
        /// <summary>
        /// Consulted only when _allWeek is false.
        /// </summary>
        private int _allWeekDays;
        private bool _allMonth;
        /// <summary>
        /// Bit n-1 allows day n of the month: day 1 is bit 0 and day 31 is bit 30. Consulted only
        /// when _allMonth is false.
        /// </summary>
        private int _allMonthDays;
        #endregion
        #region constructor

        /// <summary>
        /// The object parameters carry raw database values. offset and repeat are parsed only when
        /// their text is non-empty, and int.Parse throws on other non-numeric text. When portmode
        /// or sortnum is null, the value is fetched from ModuleDB by ID, which costs one query per
        /// point.
        /// </summary>
        public RPoint(bool uspds, string nameports, int idtypeport, int period, int idPorts,
                      object offset, object repeat, object active, object useEvents, object rsPort, object portmode = null, object sortnum = null)
        {
            _remoteRequestEnable = Config.Instance.useRemoteRequest;
            ID = idPorts;
            // Default only; it is replaced below once the period is known.
            MaxTimeDiff = 60;
            Name = nameports;
            ConnectionType = idtypeport;
            Period = period;
            Uspds = uspds;
            // Offset stays 0 when the column is empty.
            if (offset.ToString() != "")
                Offset = int.Parse(offset.ToString());
            if (repeat.ToString() != "")
                Repeat = int.Parse(repeat.ToString());
            // Repeat is clamped to at least 1, so RepeatLeft always starts positive.
            if (Repeat <= 0)
                Repeat = 1;
            RepeatLeft = Repeat;
            Active = (active.ToString() == "1");
            if (portmode == null)
            {
                IsReserv = ModuleDB.IsReserv(ID);
            }
            else
            {
                // The text "4" is the only portmode value treated as a reserve point.
                IsReserv = portmode.ToString() == "4";
            }
            // Reserve points never run automatically; they run only after a RESERV_SECTOR task
            // arms ReservExecution.
            if (IsReserv)
                Active = false;
            ParamList = new ArrayList();
            RunType = PointRunType.Unknown;
            UseEvents = useEvents.ToString() == "1";
            // Events is loaded only when UseEvents is true and otherwise stays null. Every event
            // method checks UseEvents before iterating it.
            if (UseEvents)
                Events = ModuleDB.GetEvents(ID);
            // Example: with Period 30 and Config MaxTimeDiff 2, MaxTimeDiff becomes 120 seconds.
            // The int cast truncates fractional results.
            if (period <= 5)
                MaxTimeDiff = 60;
            else MaxTimeDiff = (int) (Config.Instance.MaxTimeDiff*60);
            SortNum = sortnum == null ? ModuleDB.GetPortSortNum(ID) : sortnum.ToString();
            long val;
            // Both a TryParse failure and any value outside the four accepted ones give 0.
            if (long.TryParse(rsPort.ToString(), out val) && (val == -1 || val == -2 || val == 1001 || val == 1002))
            {
                poolNum = val;
            }
            else poolNum = 0;
        }

        /// <summary>
        /// Builds a point from a row with columns nameports, idtypeport, period, idPorts,
        /// timeOffset, repeatcnt, rsport, LastConn and portmode. active and useEvents are passed as
        /// false, so the point has no events and is not automatically active. portmode is left
        /// null, so IsReserv comes from ModuleDB.
        /// </summary>
        public RPoint(IDataReader reader)
            : this(
                false,
                reader["nameports"].ToString(),
                Convert.ToInt32(reader["idtypeport"]),
                Convert.ToInt32(reader["period"]),
                int.Parse(reader["idPorts"].ToString()),
                reader["timeOffset"],
                reader["repeatcnt"],
                false,
                false,
                reader["rsport"]
            )
        {
            // GetLastConnection is applied here and again inside the setter, which also subtracts
            // Offset. The stored value is therefore the row's time minus Offset seconds, floored
            // to the grid.
            LastConnection = GetLastConnection(reader["LastConn"], Period);
            Mode = Convert.ToInt32(reader["portmode"]);
        }
        #endregion constructor

        #region service func

        /// <summary>
        /// This text is the log line for every start, stop and black-zone message. The schedule
        /// part appears only after IsBlackZone has loaded a restricted time window, and the running
        /// state comes from IsRunning.
        /// </summary>
        public override string ToString()
        {
            return String.Format(
                " #{0} <{1}> (RT[{2}] LC[{3}] LR[{11}] PE[{4}] OF[{5}] {13}ConType[{12}] IsRun[{6}] RepeatLeft[{7}] Active[{8}] LOG[ file://{9} ] PRM[{10}])",
                SortNum,
                Name,
                RunType, 
                _lastConnection, 
                Period, 
                Offset, 
                IsRunning(), 
                RepeatLeft, 
                Active, 
                ID, 
                DevList,
                _lastRequest,
                ConType,
                _scheduleWasRead ? (_allTime ? "" : string.Format("Schedule[{0}] ", _allTimeBegin.ToString(MainVar.cTime)+"-"+_allTimeEnd.ToString(MainVar.cTime))) : ""
                );
        }

        /// <summary>
        /// Turns a database value into a DateTime floored to the period grid. Empty text gives
        /// DateTime(0); any other value must be a boxed DateTime or the cast throws. Future times
        /// are clamped to now. A period of 0 or less returns the value without flooring.
        /// </summary>
        public static DateTime GetLastConnection(object date, int period)
        {
            var lastConnection = new DateTime(0);
            if (date.ToString() != "")
                lastConnection = (DateTime)date;
            if (lastConnection >= DateTime.Now)
                lastConnection = DateTime.Now;
            if (period > 0)
            {
                if (period < 60)
                {
                    // Example: period 15 at 10:37:42.500 gives n = 2, so the minute becomes 30 and
                    // the result is 10:30:00.000.
                    int n = lastConnection.Minute / period;
                    lastConnection = lastConnection.AddMinutes(-lastConnection.Minute + (n* period));
                    lastConnection = lastConnection.AddSeconds(-lastConnection.Second);
                    lastConnection = lastConnection.AddMilliseconds(-lastConnection.Millisecond);
                }
                else
                {
                    // Floors to whole hours in steps of period/60, using integer division.
                    // Example: period 180 at 14:20 gives a 3-hour step; 14 % 3 = 2, so the result
                    // is 12:00. A period of 90 acts as a 1-hour step.
                    lastConnection = lastConnection.Date.AddHours(lastConnection.Hour - (lastConnection.Hour % (period / 60)));
                }
            }
            return lastConnection;
        }

        /// <summary>
        /// Called before a run begins. It consumes one attempt; when the period's last attempt is
        /// used, it reassigns LastConnection one Period later through the setter, which also
        /// applies Offset and the grid. It then kills any leftover thread. Example: with Repeat 3,
        /// the third call brings RepeatLeft to 0 and refills it to 3.
        /// </summary>
        public void BeforeStart()
        {
            Aborted = false;
            RepeatLeft--;
            if (RepeatLeft == 0)
            {
                LastConnection = LastConnection.AddMinutes(Period);
                RepeatLeft = Repeat;
            }
            RThreadClean();
        }

        /// <summary>
        /// Returns 0 when a run is allowed now. It returns 1 when now falls outside the configured
        /// time window, weekdays or month days. It returns 2 when FuncClass.DstBlackZone reports a
        /// blocked time. The schedule is read from the database on first use only.
        /// </summary>
        private int IsBlackZone(DateTime now)
        {
            if (!_scheduleWasRead)
            {
                FuncClass.GetSchedule(ID,ref _allTime, ref  _allTimeBegin, ref  _allTimeEnd, ref  _allWeek, ref  _allWeekDays, ref  _allMonth, ref  _allMonthDays);
                _scheduleWasRead = true;
            }
            if (!_allTime)
            {
                // Ordinary window such as 08:00-18:00: blocked before begin or after end, with
                // both bounds allowed.
                if (_allTimeBegin.TimeOfDay < _allTimeEnd.TimeOfDay)
                {
                    if (now.TimeOfDay < _allTimeBegin.TimeOfDay || now.TimeOfDay > _allTimeEnd.TimeOfDay)
                        return 1;
                }
                else
                {
                    // Window wrapping midnight, such as 22:00-06:00: blocked only between end and
                    // begin, so 23:00 and 03:00 pass and 12:00 is blocked. Equal begin and end
                    // block no time.
                    if(now.TimeOfDay < _allTimeBegin.TimeOfDay && now.TimeOfDay > _allTimeEnd.TimeOfDay)
                        return 1;
                }
            }
            // Weekday bits count from Monday, so Monday is bit 0 and Sunday is bit 6.
            if(!_allWeek && ((_allWeekDays & (byte)Math.Pow(2,(((int)now.DayOfWeek + 6) % 7))) == 0))
                return 1;
            // Example: on the 5th, the month mask is tested against 2^4 = 16.
            if (!_allMonth && ((_allMonthDays & (int)Math.Pow(2, ((byte)now.Day - 1))) == 0))
                return 1;
            // The DST check comes last, so a schedule block is reported as 1 even inside a DST
            // zone.
            if (FuncClass.DstBlackZone(now))
                return 2;
            return 0;
        }

        /// <summary>
        /// Reports only a live worker thread. A point whose RunType is set but whose RThread is
        /// null counts as idle.
        /// </summary>
        public bool IsRunning()
        {
            if (RThread != null && RThread.IsAlive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves the chosen mode in RunType: Remote when a remote task is found, else Reserv when
        /// a reserve run is due, else Automatic when the schedule is due and not blacked out. types
        /// limits which modes may be chosen. While a thread runs, only a remote task can preempt
        /// it. A running remote run returns false, stopping first if the task is Created. A running
        /// automatic run is stopped for a Reading or Created task and the checks continue.
        /// </summary>
        public bool NeedToRun(DateTime now, params PointRunType[] types)
        {
            IsPingMode = false;
            if (IsRunning())
            {
                // RemoteRequest also refreshes IdTask, IsDone, RemoteTaskName, ScriptVals, DevList
                // and ParamList, which the branches below read.
                bool remoteReqRes = RemoteRequest();
                if (RunType == PointRunType.Remote && remoteReqRes)
                {
                    if(IsDone == (int)TaskState.Created)
                        StopAndWait();
                    return false;                    
                }
                else if (RunType == PointRunType.Automatic && remoteReqRes)
                {
                    // A Closed task is moved to Set and the running automatic run is left alone; a
                    // task already Set also waits.
                    if (IsDone == (int)TaskState.Closed || IsDone == (int)TaskState.Set)
                    {
                        if(IsDone == (int)TaskState.Closed)
                            ModuleDB.SetTaskDoneVal(IdTask, (int)TaskState.Set, null);
                        return false;
                    }   
                    if (IsDone == (int)TaskState.Reading || IsDone == (int)TaskState.Created )
                    {
                        // Aborts the thread and waits up to one minute for RunType to return to
                        // Unknown before the remote task is considered below.
                        StopAndWait();
                    }
                }
                else
                {
                    return false;
                }
            }
            // RunType is set before each OneOfThisTypes check because that helper compares the
            // current RunType with types. It keeps the chosen mode when true is returned.
            RunType = PointRunType.Remote;
            if (OneOfThisTypes(types) && RemoteRequest())
            {
                // IsDone here comes from the RemoteRequest call in the condition above.
                IsPingMode = IsDone == 3;
                // A task not in ToExecute is marked Read in the database before the run starts.
                if(IsDone != (int)TaskState.ToExecute)
                    ModuleDB.SetTaskDoneVal(IdTask, (int)TaskState.Read, null);
                return true;
            }
            RunType = PointRunType.Reserv;
            if (OneOfThisTypes(types) && ReservRequest(now))
                return true;
            RunType = PointRunType.Automatic;
            // TimeToRun is reached only when the earlier conditions hold, and it clears RunOnceNow
            // whenever it is called.
            if (OneOfThisTypes(types) && Active && RepeatLeft > 0 && TimeToRun(now))
            {
                int blackZone = IsBlackZone(now);
                if (blackZone == 0)
                    return true;
                if (blackZone == 1)
                    WWErrors.ToConsole(CommonResource.logRequestBlackZone, ToString());
                else if (blackZone == 2)
                    WWErrors.ToConsole(CommonResource.logRequestBlackZone2, ToString(),
                                       Config.Instance.DstBlackZoneInterval);
                // A blacked-out slot is skipped by moving LastConnection to now, floored to the
                // grid. The next attempt then waits for a later period instead of matching again
                // on every check.
                LastConnection = DateTime.Now;
            }
            // Reset so that a false result never leaves a mode set.
            RunType = PointRunType.Unknown;
            return false;
        }

        /// <summary>
        /// Due when a full Period plus Offset has passed since LastConnection and now lies within
        /// MaxTimeDiff seconds after a period boundary. It is also due when Period is 0 or
        /// RunOnceNow was set; RunOnceNow is cleared on every call.
        /// </summary>
        private bool TimeToRun(DateTime now)
        {
            DateTime elapsedTime = LastConnection;
            elapsedTime = elapsedTime.AddMinutes(Period);
            // Example: Period 15, Offset 0, LastConnection 10:00, MaxTimeDiff 60. At 10:15:40 the
            // remainder is 940 % 900 = 40, so it runs. At 10:17:00 the remainder is 120, so it
            // does not.
            if ((elapsedTime.AddSeconds(Offset) <= now && (now - LastConnection.AddSeconds(Offset)).
                     TotalSeconds%(Period*60) <= MaxTimeDiff) || (Period == 0) || RunOnceNow)
            {
                if (RunOnceNow)
                    RunOnceNow = false;
                return true;
            }
            if(RunOnceNow)
                RunOnceNow = false;
            return false;
        }

        /// <summary>
        /// Allows a reserve run only while ReservExecution is armed (0 or more) and below Repeat.
        /// It uses the same timing and black-zone rules as automatic runs but ignores Active and
        /// RepeatLeft.
        /// </summary>
        private bool ReservRequest(DateTime now)
        {
            if (ReservExecution >= 0 && ReservExecution < Repeat)
            {
                if (TimeToRun(now))
                {
                    int blackZone = IsBlackZone(now);
                    if (blackZone == 0)
                        return true;
                    if (blackZone == 1)
                        WWErrors.ToConsole(CommonResource.logRequestBlackZone, ToString());
                    else if (blackZone == 2)
                        WWErrors.ToConsole(CommonResource.logRequestBlackZone2, ToString(),
                                           Config.Instance.DstBlackZoneInterval);
                    LastConnection = DateTime.Now;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up a pending remote task for this point and stores its id, state, name and script
        /// values through ref. Returns true only when the task carries a device list. Returns false
        /// when remote requests are disabled or BeforeGlobalCheck found no task. An exception marks
        /// the task Error with its message, or done if that write fails, and yields false.
        /// </summary>
        private bool RemoteRequest()
        {
            try
            {
                if (!_remoteRequestEnable || !RemoteTaskExist)
                    return false;
                string stringParam = ModuleDB.ExistRemoteTask(ID, ref IdTask, ref IsDone, ref RemoteTaskName, ref ScriptVals);

                // A RESERV_SECTOR task on a reserve point is not run as a remote task. It is
                // closed, arming ReservExecution, only while FuncClass.RequestRunning is true;
                // otherwise it stays pending for a later check.
                if (IsReserv && RemoteTaskName == "RESERV_SECTOR")
                {
                    if (FuncClass.RequestRunning)
                    {
                        ModuleDB.SetTaskDone(IdTask);
                        ReservExecution = 0;
                    }
                    return false;
                }

                DevList = stringParam?.Trim(new Char[] { ' ', ',' }); // Типа, очистка предыдущей инфы
                // Example: " 12 a b, 15 ," trims to "12 a b, 15" and gives ParamList [12, [a, b],
                // 15, []]. Repeated spaces between tokens produce empty string entries.
                if (DevList != null)
                {
                    ParamList.Clear();
                    string[] dv;
                    dv = DevList.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string t in dv)
                    {
                        string[] dvp;
                        dvp = t.Trim().Split(new Char[] { ' ' });
                        // A non-numeric device id throws here, and the catch below marks the task
                        // Error.
                        ParamList.Add(int.Parse(dvp[0].Trim()));
                        ArrayList daParam = new ArrayList(dvp);
                        daParam.RemoveAt(0);
                        ParamList.Add(daParam);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                // IdTask may still be -1 from an earlier reset, in which case nothing is written.
                if (IdTask > 0)
                {
                    try
                    {
                        ModuleDB.SetTaskDoneVal(IdTask, (int)TaskState.Error, e.Message);
                    }
                    catch
                    {
                        ModuleDB.SetTaskDone(IdTask);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Logs the start. For remote runs it polls every 50 ms until the worker thread has a Name,
        /// then stores the text before the first \x2 character as the task's session. RThread must
        /// be set before this call, and the method waits for as long as the Name stays null.
        /// </summary>
        public void AfterStart()
        {
            WWErrors.ToConsole(CommonResource.logPointStart + " :" + this);
            if (RunType == PointRunType.Remote)
            {
                while (RThread.Name == null)
                {
                    Thread.Sleep(50);
                }
                ModuleDB.SetTaskSession(IdTask, RThread.Name.Split('\x2')[0]);
            }
        }

        /// <summary>
        /// True when the current RunType is among types; null or empty types match nothing.
        /// </summary>
        private bool OneOfThisTypes(params PointRunType[] types)
        {
            if (types != null)
            {
                foreach (PointRunType type in types)
                {
                    if (RunType == type)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fires each ConnectError event with only the point ID, which DoAction's SMS branch
        /// reports as a point-level error.
        /// </summary>
        public void OnConnectPortFail()
        {
            if (UseEvents)
                foreach (PointEvent p in Events)
                    if (p.Type == EventType.ConnectError)
                        p.DoAction(ID);
        }

        /// <summary>
        /// The meter id becomes DoAction's second argument; the value "0" is reported the same way
        /// as a port-level failure.
        /// </summary>
        public void OnConnectMetersFail(string meterId)
        {
            if (UseEvents)
                foreach (PointEvent p in Events)
                    if (p.Type == EventType.ConnectError)
                        p.DoAction(ID, meterId);
        }

        /// <summary>
        /// Ends a failed run. It closes a remote task unless the task is ToExecute and counts a
        /// reserve failure. With a real dt, a non-remote run stores dt as LastConnection. With
        /// DateTime.MinValue only _lastRequest moves to the current slot, which delays the next
        /// automatic attempt through the getter while the success time stays unchanged. Finally
        /// RunType, ParamList, RepeatLeft and IdTask are reset.
        /// </summary>
        public void OnFail(DateTime dt)
        {
            WWErrors.ToConsole(CommonResource.logPointStopErrors + ": {0}", true, ToString());
            if(RunType == PointRunType.Remote && IsDone != (int)TaskState.ToExecute) 
                ModuleDB.SetTaskDone(IdTask);
            if (RunType == PointRunType.Reserv)
            {
                ReservExecution++;
            }
            if (dt != DateTime.MinValue && RunType != PointRunType.Remote)
                LastConnection = dt;
            else if(RunType != PointRunType.Remote)
                _lastRequest = GetLastConnection(DateTime.Now.AddSeconds(-Offset),Period);
            RunType = PointRunType.Unknown;
            ParamList.Clear();
            RepeatLeft = Repeat;
            IdTask = -1;
        }

        /// <summary>
        /// Same clean-up as OnFail, but both connection times are left unchanged.
        /// </summary>
        public void OnAbort()
        {
            WWErrors.ToConsole(CommonResource.logPointStopErrors + ": {0}", true, ToString());
            if(RunType == PointRunType.Remote && IsDone != (int)TaskState.ToExecute) 
                ModuleDB.SetTaskDone(IdTask);
            if (RunType == PointRunType.Reserv)
            {
                ReservExecution++;
            }
            RepeatLeft = Repeat;
            RunType = PointRunType.Unknown;
            ParamList.Clear();
            IdTask = -1;
        }

        /// <summary>
        /// allDevs 0 logs that nothing needed polling; -1 or equal counts log full success;
        /// anything else logs okDevs out of allDevs. Only automatic runs persist LastConnection
        /// through SetPortLastConn, and remote runs never change it. Finally Limit and PowerOff
        /// events are checked against the new data.
        /// </summary>
        public void OnSuccess(DateTime dt, int allDevs, int okDevs)
        {
            if (allDevs == 0)
            {
                WWErrors.ToConsole(CommonResource.logPoitStopNotNeed + ": {0}", true, ToString());
            }
            else if (allDevs == -1 || allDevs == okDevs)
            {
                WWErrors.ToConsole(CommonResource.logPointStopNoErrors + ": {0}", true, ToString());
            }
            else
            {
                WWErrors.ToConsole(CommonResource.logPointStopNotAll, true, ToString(), okDevs, allDevs);
            }
            if (dt != DateTime.MinValue && RunType != PointRunType.Remote)
                LastConnection = dt;
            if (RunType == PointRunType.Automatic)
                ModuleDB.SetPortLastConn(ID, LastConnection);
            if (RunType == PointRunType.Remote && IsDone != (int)TaskState.ToExecute)
            {
                ModuleDB.SetTaskDone(IdTask);
            }
            if (RunType == PointRunType.Reserv)
            {
                // A successful reserve run disarms ReservExecution, so no further reserve run
                // happens until a new RESERV_SECTOR task arrives.
                ReservExecution = -1;
            }
            RepeatLeft = Repeat;
            RunType = PointRunType.Unknown;
            ParamList.Clear();
            IdTask = -1;
            if (UseEvents)
                foreach (PointEvent p in Events)
                {
                    if(p.Type == EventType.Limit ||p.Type == EventType.PowerOff)
                        p.DoAction(ID);
                }
        }

        /// <summary>
        /// Fires all three event kinds in test mode. The third argument true makes DoAction start a
        /// "Test" message, so the action runs even when the checks find nothing.
        /// </summary>
        public void TestEvents()
        {
            if (UseEvents)
                foreach (PointEvent p in Events)
                    if (p.Type == EventType.Limit || p.Type == EventType.PowerOff || p.Type == EventType.ConnectError)
                        p.DoAction(ID, "0", true);
        }

        /// <summary>
        /// Marks the point aborted, kills its thread and optionally pauses. Unlike StopAndWait, it
        /// does not wait for RunType to reset.
        /// </summary>
        public void Stop(int sleep = 100)
        {
            Aborted = true;
            RThreadClean();
            if(sleep > 0)
                Thread.Sleep(sleep);
        }

        /// <summary>
        /// Polls every 200 ms for at most one minute and returns even if RunType is still set.
        /// Exceptions are swallowed.
        /// </summary>
        private void StopAndWait()
        {
            Aborted = true;
            try
            {
               RThreadClean();
               DateTime timeout = DateTime.Now.AddMinutes(1);
               while (RunType != PointRunType.Unknown && timeout > DateTime.Now)
               {
                    Thread.Sleep(200);
               }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses one query for all points: each point's RemoteTaskExist becomes true exactly when
        /// its ID is in the returned list.
        /// </summary>
        public static void BeforeGlobalCheck(List<RPoint> rPointList)
        {
            List<int> remoteTasks = ModuleDB.ExistRemoteTasks();
            rPointList.ForEach(x => x.RemoteTaskExist = remoteTasks.Contains(x.ID));
        }


        /// <summary>
        /// The PointEvent constructor casts stored codes straight to this enum. An unlisted code
        /// matches no branch in DoAction, which then only logs and blinks.
        /// </summary>
        public enum Action
        {
            Signal = 109,
            Exec = 134,
            Sms = 110
        };

        /// <summary>
        /// Stored codes are cast directly; DoAction and the On* handlers compare against these
        /// three members.
        /// </summary>
        public enum EventType
        {
            ConnectError = 108,
            Limit = 185,
            PowerOff = 192
        }

        /// <summary>
        /// One configured reaction of a point: Type decides when it fires and Action decides what
        /// is done. sendedSmsAboutLimits keeps the readings already reported for the life of the
        /// object, so each reading raises at most one alarm.
        /// </summary>
        public class PointEvent
        {
            public bool Active { get; set; }
            public EventType Type { get; set; }
            public Action Action { get; set; }
            public string Param { get; set; }
            /// <summary>
            /// Keys join a serial or feeder id, a timestamp and a direction or a fixed suffix.
            /// Entries are only ever added.
            /// </summary>
            private List<string> sendedSmsAboutLimits = new List<string>();
            /// <summary>
            /// Built by CheckLimit or CheckPowerOff, or started in test mode; null means there is
            /// nothing new to report.
            /// </summary>
            private StringBuilder _lastMessage;
           

            /// <summary>
            /// Expects at least four values in order: active flag ("1" for true), type code, action
            /// code and parameter text.
            /// </summary>
            public PointEvent(params object[] p)
            {
                Active = p[0].ToString() == "1";
                int type = int.Parse(p[1].ToString());
                int action = int.Parse(p[2].ToString());
                Param = p[3].ToString();
                Type = (EventType)type;
                Action = (Action)action;
           }

            /// <summary>
            /// p[0] is the point ID, p[1] an optional meter id and p[2] an optional bool test flag.
            /// Errors, including SMS failures rethrown below, end in the outer catch and are only
            /// logged.
            /// </summary>
            public void DoAction(params object[] p)
            {
                try
                {
                    if (!Active)
                        return;
                    _lastMessage = null;
                    // p[2] must be a boxed bool; any other type throws and is logged by the outer
                    // catch.
                    if (p.Length > 2 && (bool)p[2])
                        _lastMessage = new StringBuilder("Test" + Environment.NewLine);
                    // CheckLimit and CheckPowerOff always return true. The action therefore
                    // proceeds only when a check put something into _lastMessage or test mode
                    // created it.
                    if (Type == EventType.Limit && CheckLimit(p) && _lastMessage == null)
                        return;
                    if (Type == EventType.PowerOff && CheckPowerOff(p) && _lastMessage == null)
                        return;
                    WWErrors.ToConsole(CommonResource.logEventsNew, Type, _lastMessage ?? new StringBuilder());
                    if (Action == Action.Signal)
                    {
                        SoundPlayer player = new SoundPlayer();
                        WWErrors.ToConsole(CommonResource.logEventsPlay, Param);
                        player.SoundLocation = Param;
                        player.Play();
                    }
                    if (Action == Action.Exec)
                    {
                        // CR LF pairs become spaces so the whole message travels as one quoted -m
                        // argument.
                        string args = ("-m \"" + (_lastMessage == null ? string.Empty : _lastMessage.ToString().Replace("\r\n", " ")) + "\"");
                        WWErrors.ToConsole(CommonResource.logEventsFileStart, Param);
                        Process.Start(Param, args);
                    }
                    if (Action == Action.Sms)
                    {
                        // Param has the form port|phone or port|phone|text, and a fixed text
                        // replaces the generated message. A Param with no | throws and is logged
                        // by the outer catch.
                        string port = Param.Split('|')[0];
                        string phone = Param.Split('|')[1];
                        string msg = Param.Split('|').Length > 2?Param.Split('|')[2]:null;
                        string pname;
                        string idport = ModuleDB.GetPortName(int.Parse(p[0].ToString()));
                        // The message is chosen in this order: an alarm or test text first, then a
                        // point error when no meter id or "0" was given, else a no-answer text
                        // with the meter's serial.
                        if (_lastMessage != null)
                            pname = _lastMessage.ToString();
                        else if (p.Length == 1 || p[1].ToString() == "0")
                            pname = string.Format(CommonResource.cRequestPointError, idport);
                        else
                            pname = string.Format(CommonResource.cMeterNoAnswer, ModuleDB.GetMeterSn(p[1].ToString()), idport);
                        WWErrors.ToConsole(CommonResource.logEventsSMS, phone);
                        ModemConnection modemConnection = null;
                        try
                        {
                            // The chosen text is transliterated before sending.
                            string msgText = Translit.ToTranslit(msg ?? pname);
                            WWErrors.ToConsole("[Events] SMS:" + msgText);
                            modemConnection = new ModemConnection(phone, port.Trim(), 9600, true) { ConnectTryMax = 0 };
                            if (modemConnection.SendSms(msgText) != ecErrors.NO_ERRORS)
                                throw new Exception("Send error");
                            modemConnection.Close();
                            WWErrors.ToConsole("[Events] Send OK");
                        }
                        catch (Exception)
                        {
                            WWErrors.ToConsole("[Events] Send error");
                            if (modemConnection != null)
                            {
                                try
                                {
                                    modemConnection.Close();
                                }
                                catch
                                {
                                }
                            }
                            // Rethrown after closing the modem, so Blink is skipped and the outer
                            // catch logs the error.
                            throw;
                        }
                    }
                    MainForm.Blink();
                }
                catch (Exception exception)
                {
                    WWErrors.ToConsole(CommonResource.logEventsError + Action + ")", exception);
                }
            }

            /// <summary>
            /// Scans the latest readings of the port's meters in two passes. The first compares
            /// power per direction with a configured limit; the second compares currents and
            /// voltages with min/max parameters. Each unseen breach is appended to _lastMessage and
            /// remembered. The return value is always true; the result is carried in _lastMessage.
            /// </summary>
            private bool CheckLimit(object[] p)
            {
                if (Type != EventType.Limit)
                    return false;
                // проверка отгруженных данных
                WWErrors.ToConsole(CommonResource.logEventsLimit);
                IDataReader r = GetPortLastPowers(p[0].ToString());
                if (r != null)
                    while (r.Read())
                    {
                        // A NULL value skips the row. A non-null value must be stored as a double
                        // or the cast throws.
                        double val = r["val"] is DBNull ? double.NaN : (double)r["val"];
                        int idfiders = (int)r["idfiders"];
                        short dr = (short)r["dr"];
                        DateTime dt = (DateTime)r["maxdt"];
                        string sn = r["sn"].ToString();
                        // Rows with serial "0" are identified by feeder id and get a CalcData key
                        // prefix.
                        if (sn == "0")
                            sn = r["idfiders"].ToString();
                        if (!double.IsNaN(val))
                        {
                            string key = sn + "|" + dt.ToString() + "|" + dr.ToString();
                            if (r["sn"].ToString() == "0")
                               key = "CalcData|" + sn + "|" + dt.ToString() + "|" + dr.ToString();
                            if (!sendedSmsAboutLimits.Contains(key))
                            {
                                double limit = double.NaN;
                                string directPowers = string.Empty;
                                // dr 1 to 4 map to AP, AM, RP and RM, which become part of
                                // parameter names. Other codes leave the tag empty and skip the
                                // limit check.
                                if (dr == 1)
                                    directPowers = "AP";
                                else if (dr == 2)
                                    directPowers = "AM";
                                else if (dr == 3)
                                    directPowers = "RP";
                                else if (dr == 4)
                                    directPowers = "RM";
                                WWErrors.ToConsole(string.Format(CommonResource.logEventsLimitValue, key, val));
                                if (!string.IsNullOrEmpty(directPowers))
                                    limit = CheckLastGrValue(val, idfiders, directPowers, dt, r["sn"].ToString());
                                if (!double.IsNaN(limit))
                                {
                                    if (_lastMessage == null || _lastMessage.Length == 0)
                                        _lastMessage = new StringBuilder().AppendLine("Limit alarm!");
                                    // The reported time is 30 minutes after dt.
                                    _lastMessage.AppendLine(string.Format("SN={0}\r\npower/limit={1}/{2}\r\ndt={3}\r\ndr={4}", sn, val, limit, dt.AddMinutes(30).ToString("dd-MM-yy HH:mm"), directPowers));
                                    sendedSmsAboutLimits.Add(key);
                                }
                            }
                        }
                    }
                r = GetPortLastValuesMultim(p[0].ToString());
                if (r != null)
                    while (r.Read())
                    {
                        int idfiders = (int)r["idfiders"];
                        DateTime dt = (DateTime)r["maxdt"];
                        string sn = r["sn"].ToString();
                        // One key per meter and timestamp covers all six values. Every value
                        // breaching at that time is added in this call, and later calls skip the
                        // timestamp entirely.
                        string key = sn + "|" + dt.ToString()+"|multim";
                        if (!sendedSmsAboutLimits.Contains(key))
                        {
                                string[] values = new string[6] { "ia", "ib", "ic", "ua", "ub", "uc" };
                                foreach (string valname in values)
                                {
                                    double val = r[valname] is DBNull ? double.NaN : (double)r[valname];
                                    // CheckLimitValue returns false on a breach.
                                    if (!double.IsNaN(val) && !CheckLimitValue(val, valname, idfiders))
                                    {
                                        if (_lastMessage == null || _lastMessage.Length == 0)
                                            _lastMessage = new StringBuilder().AppendLine("Limit alarm!");
                                        _lastMessage.AppendLine(string.Format("SN={0}\r\n{1}={2}\rdt={3}", sn, valname,val, dt.ToString("dd-MM-yy HH:mm")));
                                        if(!sendedSmsAboutLimits.Contains(key))
                                            sendedSmsAboutLimits.Add(key);
                                    }
                                }
                        }
                    }
                return true;
            }

            /// <summary>
            /// Appends every journal record from GetPortPowerOffValues whose serial and time are
            /// not yet remembered to a power-off message. It always returns true.
            /// </summary>
            private bool CheckPowerOff(object[] p)
            {
                IDataReader r = GetPortPowerOffValues(p[0].ToString());
                if (r != null)
                    while (r.Read())
                    {
                        DateTime dt = (DateTime)r["dt"];
                        string sn = r["sn"].ToString();
                        string key = sn + "|" + dt.ToString() + "|jurnal";
                        if (!sendedSmsAboutLimits.Contains(key))
                        {
                            if (_lastMessage == null || _lastMessage.Length == 0)
                                _lastMessage = new StringBuilder().AppendLine("Power off alarm!");
                            _lastMessage.AppendLine(string.Format("SN={0}\r\ndt={1}", sn, dt.ToString("dd-MM-yy HH:mm")));
                            if (!sendedSmsAboutLimits.Contains(key))
                                sendedSmsAboutLimits.Add(key);
                        }
                    }
                return true;
            }

            /// <summary>
            /// Returns false only when the feeder's enabling parameter is "1" and val lies on or
            /// outside the stored bounds, which are exclusive. Missing or unparsable bounds land in
            /// the catch and count as within limits. Example: with MIN 0 and MAX 100, 100 is a
            /// breach and 99.9 is not.
            /// </summary>
            private bool CheckLimitValue(double val, string valname, int fider)
            {
                string valMin = valname.ToUpper() + "_MIN";
                string valMax = valname.ToUpper() + "_MAX";
                // The enabling parameter is the one t_sysparam pairs with the value 'IA_MAX', and
                // it gates all six values alike.
                if (ModuleDB.SelectString("select val from t_fidersparam where idfiders = " + fider.ToString() + " and paramname = (select paramname from t_sysparam where val = 'IA_MAX') ") == "1")
                {
                    string valminStr = ModuleDB.SelectString("select val from t_fidersparam where idfiders = " + fider.ToString() + " and paramname = '" + valMin + "'");
                    string valmaxStr = ModuleDB.SelectString("select val from t_fidersparam where idfiders = " + fider.ToString() + " and paramname = '" + valMax + "'");
                    try
                    {
                        return val < double.Parse(valmaxStr) && val > double.Parse(valminStr);
                    }
                    catch
                    {
                    }
                }
                return true;
            }

            /// <summary>
            /// Latest quality snapshot per feeder on the port. Parameters 8 to 13 are pivoted into
            /// columns ia to uc through LEFT JOINs, so a missing parameter yields NULL. sn is the
            /// serial of the meter with no end date.
            /// </summary>
            private IDataReader GetPortLastValuesMultim(string idPort)
            {
                return ModuleDB.Select(string.Format(
@"select 
  a.idfiders, 
  a.dt as maxDt,   
  f8.val as ia,
  f9.val as ib,
  f10.val as ic,
  f11.val as ua,
  f12.val as ub,
  f13.val as uc,
  (select serial from t_schet s where s.idfiders = a.idfiders and dt_end is null) as sn
 from 
  (select idfiders, max(dt) as dt from d_quality where idfiders in (select idfiders from t_portdescr where idports={0}) group by idfiders) a
  LEFT JOIN d_quality f8 on f8.idfiders=a.idfiders and f8.dt=a.dt and f8.idparam=8 
  LEFT JOIN d_quality f9 on f9.idfiders=a.idfiders and f9.dt=a.dt and f9.idparam=9
  LEFT JOIN d_quality f10 on f10.idfiders=a.idfiders and f10.dt=a.dt and f10.idparam=10
  LEFT JOIN d_quality f11 on f11.idfiders=a.idfiders and f11.dt=a.dt and f11.idparam=11
  LEFT JOIN d_quality f12 on f12.idfiders=a.idfiders and f12.dt=a.dt and f12.idparam=12
  LEFT JOIN d_quality f13 on f13.idfiders=a.idfiders and f13.dt=a.dt and f13.idparam=13"
                    , idPort), true);
            }

            /// <summary>
            /// Joins the port's meters with journal records dated after now, keeping events whose
            /// type has gostcode 1 for that meter type.
            /// </summary>
            private IDataReader GetPortPowerOffValues(string idPort)
            {
                return ModuleDB.Select(string.Format(
                    "select serial as sn, j.dt as dt from (select * from v_meters  where idports = {0}) as m " +
                    " left join (select * from d_jurnal where dt > {1}) as j on m.idfiders = j.idfiders" +
                    " where exists (select * from sp_sob where idtypeschet = m.idtypeschet and idsob = j.idsob and gostcode = 1) ",idPort,MainVar.DateToDateFormat(DateTime.Now)), true);
            }
            
            /// <summary>
            /// Returns the effective limit when val exceeds it, else NaN. The base is
            /// GetPowerLimit: the node-function overload for DB versions above 3.0.6, the table
            /// query otherwise. That base is scaled by the direction's ALARM_LIMIT percent, which
            /// defaults to 100. Example: base 200 at 90 percent gives 180, so val 185 returns 180
            /// and val 170 returns NaN.
            /// </summary>
            private double CheckLastGrValue(double val,int fider, string direct, DateTime lastDt, string sn)
            {
                double maxWithPeriod = MainVar.CompareVersion(MainVar.DB_VERS,"3.0.6") > 0 ? GetPowerLimit(fider, lastDt) : GetPowerLimit("idfiders=" + fider, lastDt);
                WWErrors.ToConsole(CommonResource.logEventsLimitValue2 + maxWithPeriod);
                if (double.IsNaN(maxWithPeriod))
                    return double.NaN;
                string usePower30;
                usePower30 = ModuleDB.SelectString("select val from t_fidersparam where idfiders = " + fider + " and paramname = 'POWER30" + direct + "'");
                // Serial "0" rows are always checked, whatever POWER30 says.
                if (sn == "0")
                    usePower30 = "1";
                WWErrors.ToConsole(CommonResource.logEventUseCkeck + usePower30);
                if (usePower30 == "1")
                {
                    double percent = 100;
                    try
                    {
                        percent =
                        double.Parse(ModuleDB.SelectString("select val from t_fidersparam where idfiders = " + fider + " and paramname = '"+direct+"_ALARM_LIMIT'"));
                    }
                    catch
                    {
                        // A missing or unparsable percent is rethrown for real meters, ending in
                        // DoAction's catch, but stays 100 for serial "0" rows.
                        if (sn != "0")
                        {
                            throw;
                        }
                    }
                    WWErrors.ToConsole(CommonResource.logEventsPercent + percent);
                    if (val > maxWithPeriod * percent / 100)
                    {
                        return maxWithPeriod * percent / 100;
                    }
                }
                return double.NaN;
            }

            /// <summary>
            /// For each feeder and direction, finds the latest d_gr time with a value and an rcode
            /// other than two excluded codes. val is the reading times fgetfiderkoef times 60
            /// divided by the meter group's value; a group value of 30 gives a factor of 2.
            /// </summary>
            private IDataReader GetPortLastPowers(string idPort)
            {
                return ModuleDB.Select(string.Format(@"select t.* , (select val*fgetfiderkoef(idfiders,dt)*(select 60.0/value from sp_grcom g, t_schet ss where g.idgrcom=ss.idgrcom  and ss.idfiders = gg.idfiders and dt_end is null) from d_gr gg where gg.idfiders = t.idfiders and gg.dt = t.maxdt and gg.dr = t.dr) as val, (select serial from t_schet s where s.idfiders = t.idfiders and dt_end is null) as sn from ( select idfiders, dr, max(dt) as maxDt from d_gr where idfiders in (select idfiders from v_meters where idports = {0}) and val is not null and rcode <> {1} and rcode <> {2} group by idfiders, dr ) as t ", idPort, (byte)110,(byte)201), true);
            }

            /// <summary>
            /// Лимит
            /// </summary>
            /// <param name="whereStr">Условие для фидера/обеъекта</param>
            /// <param name="lastDt">Время на которое проверяется лимит</param>
            /// <returns></returns>
            private double GetPowerLimit(string whereStr, DateTime lastDt)
            {
                int year = lastDt.Year;
                int month = lastDt.Month;
                int day = lastDt.Day;
                // 1-based half-hour index that keeps its fraction: 00:00 gives 1 and 10:15 gives
                // 21.5. It is compared with startw and endw.
                double halfhourOn = lastDt.TimeOfDay.TotalMinutes/30 + 1;
                var limit =
                    ModuleDB.SelectScalar(
                        "select val from t_limits l, t_seasonsmonth sm, t_zoneswork z  where l.idseason = sm.idseason and l.idseason = z.idseason and l.idzone = z.idzone " + 
                        " and {0} and idmonth = {1} and dayofmonth = {2} and {3} >= startw " +
                        " and {3} <= endw and year = {5}"+
                        "and z.idseason in (select idseason from t_seasons where idstree in ({4}))",
                        whereStr, month, day, halfhourOn,Config.Instance.ZoneCheck,year
                        );
                // No row, NULL or an empty value means no limit and gives NaN. A scalar that is
                // not a double makes the cast throw.
                if (limit == null || limit is DBNull || string.IsNullOrEmpty(limit.ToString()))
                    return double.NaN;
                return (double) limit;
            }

            /// <summary>
            /// Лимит
            /// </summary>
            /// <param name="fiderId">Фидер/объект, по которому проверяется лимит</param>
            /// <param name="lastDt">Время на которое проверяется лимит</param>
            /// <returns></returns>
            private double GetPowerLimit(int fiderId, DateTime lastDt)
            {
                // Resolves the feeder's tree node and asks fgetlimit for the limit at lastDt.
                // MainVar supplies the function prefix and query suffix for the database in use.
                object limit =
                    ModuleDB.SelectScalar(
                        "SELECT " + MainVar.FuncPrefix + "fgetlimit((SELECT idnode FROM v_view_tree WHERE objref = {0} AND typedenom = 'FIDER'), " + Config.Instance.ZoneCheck + ", 1, {1})" + MainVar.OraDual,
                        fiderId, MainVar.StrToDateTimeFormatNoZone(lastDt.ToString("dd.MM.yyyy HH:mm:ss")));
                if (limit == null || limit is DBNull || string.IsNullOrEmpty(limit.ToString()))
                    return double.NaN;
                return (double) limit;
            }
        }

        
 
        /// <summary>
        /// Manual is never assigned in this class. Unknown marks an idle point, and every On*
        /// handler resets to it.
        /// </summary>
        public enum PointRunType
        {
            Unknown,
            Automatic,
            Manual,
            Remote,
            Reserv
        }

        #endregion
        #region cleanup
        /// <summary>
        /// Aborts and drops the worker thread; exceptions from Abort are ignored, and the 10 ms
        /// sleep gives the abort time to start. Afterwards IsRunning is false because RThread is
        /// null, even if the old thread is still unwinding.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
        private void RThreadClean()
        {
            if(RThread == null)
                return;
            try
            {
                RThread.Abort();
                Thread.Sleep(10);
            }
            catch
            {
            }
            RThread = null;
        }

        #endregion cleanup
    }
}
