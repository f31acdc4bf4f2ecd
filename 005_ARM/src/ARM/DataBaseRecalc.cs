/*
 * Polls the t_calc recalculation queue on a background thread and works off each grouped entry.
 * Start launches a thread running Do, which connects through DM and queries the queue every
 * InspectInterval. Each grouped row is wrapped in a CalcItem, whose Execute runs either the
 * formula recalculation or the scripts and then deletes the handled queue rows. IsRunnung is the
 * flag shared by both threads: Stop clears it, waits three seconds, aborts the thread if it is
 * still alive and disconnects.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// Класс - пересчет данных в БД
    /// </summary>

    public class DataBaseRecalc
    {
        /// <summary>
        /// Объект для связи с базой данных
        /// </summary>
        public DM LocalDM { get; protected set; }

        /// <summary>
        /// Флаг работы интегратора
        /// </summary>
        public bool IsRunnung { get; protected set; }

        /// <summary>
        /// Задержка между попыткой проверки пересчета данным
        /// </summary>
        public TimeSpan InspectInterval { get; set; }

        /// <summary>
        /// Дата последней проверки пересчета данных
        /// </summary>
        public DateTime LastInspect { get; protected set; }

        /// <summary>
        /// Задержка ожидания перед остановкой потока
        /// </summary>
        private readonly TimeSpan waitStopInterval = new TimeSpan(0, 0, 0, 3);

        /// <summary>
        /// Задержка между пересчетом данных
        /// </summary>
        private readonly TimeSpan sleepInterval = new TimeSpan(0, 0, 0, 1);

        /// <summary>
        /// Поток запуска проверки интегратора
        /// </summary>
        private Thread checkThread;

        /// <summary>
        /// Логи пересчета
        /// </summary>
        private readonly ecLogger logger;
        /// <summary>
        /// Returns the private logger copy built in the constructor, not the logger that was passed
        /// in.
        /// </summary>
        public ecLogger Logger {get {return logger;}}

        /// <summary>
        /// Режим пересчета
        /// </summary>
        private int recalcMode = -1;

        /// <summary>
        /// -1 adds no calcmode filter to the queue query, while 0 or 1 restricts it to that mode.
        /// Do reads this on every poll, so a change takes effect at the next query.
        /// </summary>
        public int RecalcMode {
            get { return recalcMode; }
            set{ recalcMode = value; }
        }

        /// <summary>
        /// Режим пересчета в строковом виде
        /// </summary>
        private string TxtRecalMode {
            get
            {
                // Any value other than 0 or 1, including the default -1, yields both mode names
                // joined.
                if (recalcMode==0) return Properties.CommonResource.tabCalcPar;
                if (recalcMode==1) return Properties.CommonResource.cScripts;
                return Properties.CommonResource.tabCalcPar +", "+ Properties.CommonResource.cScripts;
            }
        
        }


        /// <summary>
        /// sleepTimeout is in seconds. LastInspect starts at MinValue, so the first loop pass
        /// queries at once.
        /// </summary>
        public DataBaseRecalc(DM dm, ecLogger l, int sleepTimeout)
        {
            LocalDM = dm; 
            InspectInterval = new TimeSpan(0, 0, sleepTimeout);
            LastInspect = DateTime.MinValue;
            logger = new ecLogger(l.LogDir, l.FileName, l.MaxType, l.WinPtr, null);
            logger.AddPort = false;
        }

        /// <summary>
        /// An empty or non-numeric RECALC_MODULE gives -1 (no filter). For example, "1" gives 1 and
        /// "abc" gives -1.
        /// </summary>
        public static int GetRecalcModule()
        {
            string mode = MainVar.GetParamStr("RECALC_MODULE", false);
            int res;
            if (!string.IsNullOrEmpty(mode) && int.TryParse(mode, out res)) return res;
            return -1;        
        }

        /// <summary>
        /// Запуск проверки пересчета
        /// </summary>
        public void Start()
        {
            // Guards against starting a second worker thread.
            if (IsRunnung) return;

            // int.Parse throws on a non-numeric SCRIPT_DEEP. This happens before IsRunnung is set,
            // so the service stays stopped.
            ScriptFunc.MAX_DEEP = int.Parse(MainVar.GetParamStrV2("SCRIPT_DEEP", ScriptFunc.MAX_DEEP.ToString()));


            logger.ToLog(string.Format("{0} ({1})", Properties.CommonResource.cStart, TxtRecalMode));
            IsRunnung = true;
            // The instance is passed as the thread parameter and cast back inside the lambda.
            checkThread = new Thread(o => (o as DataBaseRecalc).Do());
            checkThread.Start(this);
        }

        /// <summary>
        /// Остановка проверки пересчета
        /// </summary>
        public void Stop()
        {
            if (!IsRunnung) return;

            logger.ToLog(string.Format("{0} ({1})", Properties.CommonResource.logStop, TxtRecalMode));
            IsRunnung = false;
            // Gives Do time to see the cleared flag. An item that is still running after three
            // seconds is cut off by Abort.
            Thread.Sleep(waitStopInterval);
            if (checkThread.IsAlive) checkThread.Abort();
            //отключаемся от сервера
            LocalDM.Disconnect();
        }

        /// <summary>
        /// Процесс пересчета данных.
        /// </summary>
        private void Do()
        {
            // Language and a "." decimal separator are set on the worker thread before any query
            // is formatted.
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            MainVar.SetDecSeparator(".");
            if (LocalDM==null) LocalDM = new DM();
            // If Connect fails, the thread ends while IsRunnung stays true, so Start returns early
            // until Stop is called.
            if (!LocalDM.Connect()) return;
           
            while (true) {
                try {
                    while (IsRunnung) {
                        // For example, with a 30 s interval and a last inspect at 10:00:00, the
                        // next query runs after 10:00:30. Until then the loop sleeps one second
                        // per pass.
                        if (DateTime.Now > LastInspect + InspectInterval) {
                            // {0} is the function prefix, {1} is the current time used when every
                            // modify_date in a group is null, and {2} is the optional calcmode
                            // filter.
                            DataTable dt = LocalDM.ExecQryNE(SqlGetCalc, MainVar.FuncPrefix, MainVar.SqlNow(), RecalcMode == -1 ? "" : " where calcmode=" + RecalcMode.ToString());

                            if (dt != null) {
                                int ll = dt.Rows.Count;
                                // Reports the count of items still to do, lowered after each item.
                                // Three rows report 3, 2, 1, 0.
                                logger.ReportProgress(ll);
                                if (dt.Rows.Count > 0) {
                                    logger.ToLog(Properties.CommonResource.logFeedersFound + " [" + dt.Rows.Count.ToString() + "] (" + (RecalcMode == 1 ? Properties.CommonResource.logScriptCalc : (RecalcMode == 0 ? Properties.CommonResource.txtCalc : Properties.CommonResource.cAll)) + ")");
                                }
                                foreach (DataRow row in dt.Rows) {
                                    CalcItem item = new CalcItem(LocalDM, row);
                                    logger.ToLog(item + ". " + Properties.CommonResource.logRun);
                                    // A failure is only logged. Execute has already deleted the
                                    // queue rows, so the item is not retried.
                                    if (!item.Execute(logger))
                                        logger.ToLog(Properties.CommonResource.logRecalcError + " :" + item.LastError);
                                    logger.ToLog(item + ". " + Properties.CommonResource.logCalcEnd);
                                    logger.ReportProgress(ll = ll - 1);
                                }
                            }
                            // The stamp is taken after the pass, so the interval counts from the
                            // end of processing.
                            LastInspect = DateTime.Now;
                        } else {
                            Thread.Sleep(sleepInterval);
                        }
                    }
                    // Normal exit after Stop cleared the flag.
                    LocalDM.Disconnect();
                } catch (ThreadAbortException) {
                } catch(Exception ex) {
                    // Other errors are logged. While still running, the loop waits one second and
                    // re-enters on the same connection; otherwise it leaves without disconnecting,
                    // since Stop disconnects.
                    logger.ToLog(Properties.CommonResource.logErrCheckDB, ex);
                    if(IsRunnung) {
                        Thread.Sleep(sleepInterval);
                        continue;
                    }
                }
                break;
            }
        }


        /// <summary>
        /// SQL запрос выбора фидеров, требующих пересчета
        /// </summary>
        private const string SqlGetCalc =  @"
select idfiders, min(dtbegin) as dtbegin, max(dtend) as dtend, {0}fgetfiderpath(idfiders,1) as path, calcmode, coalesce(max(modify_date), {1}) as modify_date
from t_calc{2} group by idfiders, calcmode order by dtbegin";
      
    }

    /// <summary>
    /// Класс для "скрещивания" DataRow с методом пересчёта
    /// </summary>
    class CalcItem
    {
        public int IdFider;
        public DateTime DtBegin;
        public DateTime? DtEnd;
        public string FiderPath;
        public int Calcmode;

        public string LastError;
        public DateTime CommandStart;
        private readonly DM localDm;

        

        public CalcItem(DM dm, DataRow row)
        {
            // A null id leaves IdFider at 0, which Execute treats as a missing feeder.
            if (!string.IsNullOrEmpty(row["idFiders"].ToString()))
                IdFider = Convert.ToInt32(row["idFiders"]);
            // A value that is not a DateTime becomes MinValue.
            DtBegin = row["dtBegin"] as DateTime? ?? DateTime.MinValue;
            DtEnd = row["dtEnd"] is DBNull ? null : (DateTime?)row["dtEnd"];
            FiderPath = row["path"].ToString();
            Calcmode = Convert.ToInt32(row["calcmode"]);
            localDm = dm;
            // The query's coalesce supplies a value here even when every modify_date in the group
            // is null.
            CommandStart = (DateTime)row["modify_date"];

            // In formula mode on database version 3.2 or lower, the begin time is cut to midnight,
            // so 14:35 becomes 00:00 of the same day.
            if (Calcmode==0 && (MainVar.CompareVersion(MainVar.DB_VERS,"3.2")<=0)) 
                DtBegin = DtBegin.Date;

        }

        public override string ToString()
        {
            string mes = Properties.CommonResource.strMessage;
            string dd = Calcmode == 0 ? Properties.CommonResource.txtCalc : Properties.CommonResource.fScript;
            // strMessage takes the mode name, path, begin and end as arguments {0} to {3}.
            return string.Format(mes, dd, FiderPath, DtBegin, DtEnd);
        }

        public bool Execute(ecLogger logger)
        {
            // Deletes only queue rows inside the handled period and unstamped or stamped no later than the
            // grouped modify_date, so entries queued while this feeder was being processed stay
            // for the next pass.
            string delSql = @"
delete from t_calc
where idfiders = {0} and dtBegin >= {1} and (dtEnd is null or dtEnd <= {2}) and calcmode={3} and (modify_date is null or modify_date <= {4})";
            bool ok = true;

            // For a missing feeder, the rows with a null idfiders are deleted instead, and the
            // result is false.
            if (IdFider == 0)
            {
                LastError = "IdFider is NULL";
                delSql = delSql.Replace("idfiders = {0}", "idfiders is null");
                ok = false;
            }
            else
            {
                switch (Calcmode)
                {
                    case 0:
                        // An open-ended period is recalculated up to midnight after today.
                        LastError = Recalc.RecalcFider_NE(localDm, IdFider, DtBegin, DtEnd.HasValue ? DtEnd.Value : DateTime.Today.AddDays(1), Recalc.RecalcFormulaMode.Automatic, logger);
                        ok = string.IsNullOrEmpty(LastError);
                        break;
                    case 1:
                        // The script result is not checked, so ok stays true.
                        ScriptFunc.ExecuteScripts(IdFider.ToString(), null, DtEnd, null);
                        ok = true;
                        break;
                }
            }
            // Runs for every Calcmode, including values outside the switch. A null DtEnd becomes
            // DateTime.MaxValue as the upper bound.
            localDm.ExecCommandNE(delSql, IdFider, MainVar.DateToDateTimeFormat(DtBegin), MainVar.DateToDateTimeFormat(DtEnd == null ? DateTime.MaxValue : DtEnd.Value), Calcmode, MainVar.DateToDateTimeFormatMiSec(CommandStart));
            return ok;
        }
    }
}
