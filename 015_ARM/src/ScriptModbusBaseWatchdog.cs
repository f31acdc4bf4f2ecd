/*
 * Polls the database on its own thread for a condition expressed as an SQL scalar query and raises
 * a callback whenever it holds. The query receives the time of the last hit and the first optional
 * parameter; on a truthy result the handler is called with the previous start time and StartTime
 * moves to the database's current time. Start launches the loop, and clearing Active stops it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// Passes the beginning of the time window in which the condition was found.
    /// </summary>
    public class WatchDogEventArgs : EventArgs
    {
        public WatchDogEventArgs(DateTime startDt)
        {
            StartTime = startDt;
        }

        public DateTime StartTime { get; private set; }
    }

    public class BaseWatchdog
    {
        /// <summary>
        /// A foreground thread by default, so it keeps the process alive until Active is cleared.
        /// </summary>
        private Thread _workThread;
        public EventHandler Handler;

        public bool Active { get; set; }

        public string SqlToCheck { get; set; }

        public List<object> ParamsList { get; set; }
       
        public DateTime StartTime { get; set; }
        /// <summary>
        ///Интервал между проверками на наличие новой заявки
        /// </summary>
        public TimeSpan CheckInterval = new TimeSpan(0, 0, 30);

        

        public BaseWatchdog(string sqlToCheck, EventHandler handler, List<object> paramList)
        {
            SqlToCheck = sqlToCheck;
            if (paramList == null) ParamsList = new List<object>();
            else ParamsList = paramList;
            // Taken from the database clock so that comparisons in the query use the server's own
            // time.
            StartTime = ModuleDB.GetDataBaseDateTime();
            Handler = handler;
        }
        public void Start()
        {
            Active = true;
            _workThread = new Thread(Do_Static);
            _workThread.Start(this);
        }

        /// <summary>
        /// Entry point for the thread; receives the watchdog instance passed to Start.
        /// </summary>
        protected void Do_Static(object self)
        {
            if (self is BaseWatchdog) (self as BaseWatchdog).Do();
        }

        protected void Do()
        {
            try
            {
                while (Active)
                {
                    try
                    {
                    if (!string.IsNullOrEmpty(SqlToCheck))
                    {
                        object nsp = ModuleDB.SelectScalarNE(SqlToCheck, MainVar.DateToDateTimeFormat(StartTime), (ParamsList.Count>0?ParamsList[0]:null));
                        // A result counts as a hit unless it is null, DBNull, "0" or "false" in
                        // any case.
                        if (nsp != null && nsp != DBNull.Value && nsp.ToString() != "0" && nsp.ToString().ToLower() != "false")
                        {
                            var ea = new WatchDogEventArgs(StartTime);
                            // The next window starts now, so each change is reported once.
                            StartTime = ModuleDB.GetDataBaseDateTime();
                            Handler.Invoke(this, ea);
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        WWErrors.ToConsole("BaseWatchdog exception: " + ex.Message);
                    }
                    var dt = DateTime.Now + CheckInterval;
                    // Sleeping in 500 ms slices lets a cleared Active stop the loop within about
                    // half a second instead of a full CheckInterval.
                    while (dt > DateTime.Now && Active)
                        Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from a single check, including one from Handler, are logged inside
                // the loop and polling continues; anything reaching here ends the thread.
                WWErrors.ToConsole("BaseWatchdog exception: " + ex.Message);
            }
        }
    }
}
