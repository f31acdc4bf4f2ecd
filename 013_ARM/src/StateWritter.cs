using System;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// Writes the application's state to t_sysparam from a background thread, once per
    /// WriteInterval.
    /// </summary>
    public class StateWritter
    {
        private DM _dm;

        /// <summary>
        /// Возможные состояния приложения
        /// </summary>
        public enum EnumAppState
        {
            Running,            // работает
            AutoRequest,        // требует автоматического старта
            ManualRequest       // требует старта вручную
        }

        /// <summary>
        /// Тип приложения
        /// </summary>
        public enum EnumAppType
        {
            Exe,
            Service
        }

        /// <summary>
        /// Делегат для метода запроса состояния приложения
        /// </summary>
        /// <returns>Состояние приложения</returns>
        public delegate EnumAppState GetAppStateDelegate();

        /// <summary>
        /// Версия приложения
        /// </summary>
        public string AppVersion { get; private set; }

        /// <summary>
        /// Тип приложения (Service or Exe)
        /// </summary>
        public EnumAppType AppType { get; private set; }

        /// <summary>
        /// Является ли апп автостарта
        /// </summary>
        public bool Autostart { get; private set; }

        /// <summary>
        /// Имя параметра в базе
        /// </summary>
        public string DbParamName { get; private set; }

        /// <summary>
        /// Время записи состояния в базу
        /// </summary>
        public readonly TimeSpan WriteInterval = new TimeSpan(0, 1, 0); // 1 минута

        /// <summary>
        /// Рабочий 
        /// </summary>
        protected Thread WorkThread { get; private set; }

        /// <summary>
        /// Делегат для метода запроса состояния приложения
        /// </summary>
        public GetAppStateDelegate GetState { get; private set; }


        /// <summary>
        /// Признак для остановки записи статуса
        /// </summary>
        public bool TimeToStop { get; set; }

        /// <summary>
        /// Ид приложения (tbladr приложений, выгружаемых в файл)
        /// </summary>
        public int AppId { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="dbParamName"></param>
        /// <param name="appVersion"></param>
        /// <param name="appType"></param>
        /// <param name="autostart"></param>
        /// <param name="getState"></param>
        /// <param name="appId"></param>
        public StateWritter(DM dm, string dbParamName, string appVersion, EnumAppType appType, bool autostart, GetAppStateDelegate getState, int interval, int appId)
        {
            _dm = dm;
            DbParamName = dbParamName;
            Autostart = autostart;
            AppVersion = appVersion;
            GetState = getState;
            AppType = appType;
            AppId = appId;
            // This replaces the one-minute default, and interval is in seconds, so 10 gives ten
            // seconds. Zero or a negative value means no wait between writes.
            WriteInterval = new TimeSpan(0, 0, interval);
        }

        /// <summary>
        /// Запуск потока записи
        /// </summary>
        public void Start()
        {
            // Each call starts another thread. TimeToStop belongs to this object, so setting it
            // stops all of them together.
            TimeToStop = false;
            WorkThread = new Thread(Do_Static);
            WorkThread.Start(this);
        }

        protected void Do_Static(object self)
        {
            (self as StateWritter).Do();
        }

        /// <summary>
        /// Основной метод = запись в БД. Выполняется в отдельном потоке
        /// </summary>
        protected void Do()
        {
            // Runs on the worker thread, before the first write.
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            try
            {
                while (!TimeToStop)
                {
                    // GetState runs on this worker thread each round. An exception from it ends
                    // the thread silently. Database errors are caught inside UpdateAppState and
                    // only skip that round's write.
                    UpdateAppState(DbParamName, AppVersion, AppType, Autostart, GetState(), AppId);

                    // Затем спим заданный интервал, чтобы рабочее приложение могло увидеть изменения,
                    // сделанные таймером на текущий момент.
                    // На абсолютную точность записи не рассчитываем.
                    DateTime now = DateTime.Now + WriteInterval;
                    // Sleeping in one-second steps lets TimeToStop end the thread within about a
                    // second.
                    while (now > DateTime.Now && !TimeToStop)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Собственно метод, который пишет состояние приложения в таблицу t_sysparam в базе
        /// </summary>
        /// <param name="dbParamName"></param>
        /// <param name="appVersion"></param>
        /// <param name="type"></param>
        /// <param name="autostart"></param>
        /// <param name="state"></param>
        /// <param name="appId"></param>
        public void UpdateAppState(string dbParamName, string appVersion, EnumAppType type, bool autostart, EnumAppState state, int appId)
        {
            try
            {
                // Layout is database time|autostart|state|version|type, e.g. "<time>|1|0|2.1|1"
                // for an autostart Service that is Running. The time comes from the database, not
                // the local clock.
                string val = _dm.GetDBDateTime().ToString(ARM.MainVar.cDTime) + "|" + (autostart ? "1" : "0") + "|" + ((int)state).ToString() + "|" + appVersion + "|" + ((int)type).ToString();
                // Single quotes are doubled because both values go inside SQL string literals. A
                // null name becomes empty.
                string safeParamName = (dbParamName ?? "").Replace("'", "''");
                string safeVal = val.Replace("'", "''");

                // The insert relies on the column order of t_sysparam: appId, 15, name, value,
                // empty text.
                string sql;
                //если запись есть - делаем update, иначе insert
                if (_dm.GetStringNE("select count(*) from t_sysparam where paramname = '" + safeParamName + "'") != "0")
                    sql = String.Format("update t_sysparam set val = '{1}' where paramname = '{0}'", safeParamName, safeVal);
                else
                    sql = String.Format("insert into t_sysparam values ({2}, 15, '{0}', '{1}', '')", safeParamName, safeVal, appId);
                _dm.ExecCommandNE(sql);
            }
            catch { }
        }
    }
}
