/*
 * A database-backed command queue between processes. ExecuteCommand inserts a row into t_Command
 * addressed to a module id and then polls that row until a state appears or the wait runs out. A
 * DBCommandManager instance registers itself in t_CmdModule and runs a background thread that
 * periodically selects its unanswered rows, routes each one to a Windows service operation, and
 * writes the state and result back. Parameters and results travel as SQL string literals: raw
 * quoted text, an "ERROR:" text, or base64 of a BinaryFormatter payload that is usually zipped and
 * is decoded through CommandBinder. Rows are processed only after Start is called; Stop clears the
 * running flag, waits, aborts the thread if it is still alive and removes the registration.
 * Registered modules can be listed as ecDBCommanModule objects, optionally filtered by sector.
 */
using ARM.Properties;
using ICSharpCode.SharpZipLib.Core; 
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Management;
using System.ComponentModel;

namespace ARM
{
    /// <summary>
    /// Менеджер команд из БД
    /// </summary>
    public class DBCommandManager
    {
        /// <summary>
        /// Идентификатор модуля на который есть ссылки
        /// </summary>
        public int ManagerID { get; protected set; }

        /// <summary>
        /// Тип модуля
        /// </summary>
        public eCmdModuleType ManagerType { get; protected set; }

        /// <summary>
        /// Локальный запрос/команды
        /// </summary>
        public DM LocalDM { get; protected set; }

        /// <summary>
        /// Поток опроса для обработки команд
        /// </summary>
        private Thread commandThread;

        /// <summary>
        /// Запущен ли опрос
        /// </summary>
        public bool IsRunnung { get; protected set; }

        /// <summary>
        /// Интервал опроса БД на предмет новых команд
        /// </summary>
        public TimeSpan InspectInterval { get; set; }

        /// <summary>
        /// Время последнего опроса
        /// </summary>
        public DateTime LastInspect { get; protected set; }

        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ecLogger logger;

        /// <summary>
        /// Получить логгер
        /// </summary>
        public ecLogger Logger
        {
            get { return logger; }
        }

        /// <summary>
        /// Интервал ожидания остановки системы после команды
        /// </summary>
        private readonly TimeSpan waitStopInterval = new TimeSpan(0, 0, 0, 3);

        /// <summary>
        /// Интервал ожидания до начала следующего опроса новых команд по окончании предыдущего
        /// </summary>
        private readonly TimeSpan sleepInterval = new TimeSpan(0, 0, 0, 1);

        /// <summary>
        /// Создать менеджер команд
        /// </summary>
        /// <param name="sleepTimeoutSec">Интервал опроса базы</param>
        /// <param name="dm">Соединение с БД</param>
        /// <param name="l">Логгер</param>
        /// <param name="mId">Идентификатор модуля</param>
        /// <param name="modType">Тип модуля</param>
        /// <param name="_sector">Сектор</param>
        /// <param name="_useManyDB_CM">Использование отдельной таблицы</param>
        public DBCommandManager(DM dm, ecLogger l, int sleepTimeoutSec, int mId = 0, eCmdModuleType modType = eCmdModuleType.ServicesManager, bool _useManyDB_CM = false, int? _sector = null)
        {
            // When no connection is passed, the manager creates and connects its own DM. The
            // result of this Connect is not checked here; CommandsHandle calls Connect again
            // before it touches any table.
            LocalDM = dm;
            if (LocalDM == null)
            {
                LocalDM = new DM();
                LocalDM.Connect();
            }
            // LocalDM must already be assigned at this point, because GetNextId queries through
            // it. Any id of zero or below is replaced by a fresh one from the database.
            if (mId <= 0)
                ManagerID = GetNextId();
            else
                ManagerID = mId;
            ManagerType = modType;
            useManyDB_CM = _useManyDB_CM;
            // A sector is kept only when a value is given and MainVar.UseCmdModuleSector is on.
            // CommandsHandle also clears it if the flag is off when the thread starts.
            if (_sector != null && MainVar.UseCmdModuleSector)
            {
                Sector = _sector;
            }
            // The value is in seconds; for example, 5 gives an interval of 00:00:05 between polls.
            InspectInterval = new TimeSpan(0, 0, sleepTimeoutSec);
            // A fixed past date makes the first check DateTime.Now > LastInspect + InspectInterval
            // true, so the first poll runs at once.
            LastInspect = new DateTime(2020, 1, 1);
            // The manager logs through its own copy of the given logger, with AddPort off. When l
            // is null the logger stays null, and every log call in this class checks for that.
            if (l != null)
                logger = new ecLogger(l.LogDir, l.FileName, l.MaxType, l.WinPtr, null)
                {
                    AddPort = false
                };
        }

        /// <summary>
        /// Выполнить команду сервера
        /// </summary>
        /// <param name="dm">Соединение с БД</param>
        /// <param name="modId">Id Сервера</param>
        /// <param name="cmd">Команда</param>
        /// <param name="param">Параметры</param>
        /// <param name="err">Информация о возникнувшей ошибке</param>
        /// <param name="waitTmSec">Время ожидания выполнения команды</param>
        /// <returns>Выполнена</returns>
        public static Task<object> ExecuteCommand(DM dm, int modId, eCmdManager cmd, object param, out string err, int waitTmSec = 10)
        {
            // The returned Task is always already completed. All waiting happens synchronously on
            // the calling thread before the method returns, and err is null only when a result was
            // decoded.
            try
            {
                if (modId <= 0)
                    throw new Exception(string.Format("Incorrect modId={0}", modId));
                // The poll below finds the row by modref, dt and cmdId, so this formatted
                // timestamp is part of the key that links the request to its answer.
                DateTime dt = DateTime.Now;  /// время выступает как идентификатор команды и сравнивается с БД
                // The parameter goes through ClassToDB with its defaults: null becomes the literal
                // null, a string is stored as raw quoted text, and any other object is stored as
                // zipped base64. The receiving handlers expect exactly these shapes.
                if (dm.ExecCommand("Insert into t_Command (modRef,dt,cmdId,cmdParam) values ({0},{1},{2},{3})", modId, MainVar.DateToDateTimeFormat(dt), (int)cmd, ClassToDB(param)))
                {
                    DateTime startTm = DateTime.Now;
                    IDataReader rdr;
                    // With the default waitTmSec of 10, the loop sleeps one second before each
                    // check, so it makes roughly ten checks before it gives up.
                    while ((DateTime.Now - startTm).TotalSeconds < waitTmSec)  /// Команда выполняется асинхронно. Ждём её выполнения или ошибки по истечении некоторого таймаута
                    {
                        Thread.Sleep(1000);
                        // The using statement covers only the if statement that follows, so the
                        // reader is disposed when that statement ends, including on the early
                        // returns inside it.
                        using (rdr = dm.Select(string.Format("select state,dtres,res from t_command where modref={0} and dt={1} and cmdId={2}",
                                                        modId, MainVar.DateToDateTimeFormat(dt), (int)cmd)))
                        if (rdr.Read() && !(rdr[0] is System.DBNull))
                        {
                            // A state of 1 counts as success. Any other non-null state counts as
                            // failure, and in that case res holds the text written by DoCommand,
                            // usually "ERROR: ..." from ClassToDB.
                            if (Convert.ToInt32(rdr[0]) == 1) /// Команда выполнилась успешно
                            {
                                try
                                {
                                    // DBToClass returns "OK" and "ERROR:" texts unchanged and
                                    // decodes everything else from base64. This works because
                                    // DoCommand serializes every non-bool success result, strings
                                    // included.
                                    object res = DBToClass(rdr[2].ToString());
                                    err = null;
                                    return Task.FromResult<object>(res);
                                }
                                catch (Exception ex)
                                {
                                    // If a success row cannot be decoded, the decoding error is
                                    // reported instead of a result.
                                    err = ex.Message;
                                    return Task.FromResult<object>(null);
                                }
                            }
                            else  /// Команда выполнилась с ошибкой
                            {
                                err = rdr[2].ToString();
                                return Task.FromResult<object>(null);
                            }
                        }
                        rdr.Close();
                        // DoEvents pumps the Windows message loop so that a UI caller stays
                        // responsive during the blocking wait.
                        Application.DoEvents();
                    }
                    // On timeout the inserted row is not removed here, so the receiving module can
                    // still execute it later.
                    err = string.Format("Wait timeout ({0} sec)", waitTmSec);
                }
                else
                {
                    err = string.Format("Error while add new command {0}", cmd);
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Получить стандартный список сервисов (запросов)
        /// </summary>
        public static List<ecServicesManager.ecServiceDescr> GetDefaultServiceList()
        {
            // A configured "SList" value is used only when it has the exact list type. Otherwise
            // the built-in service list is returned.
            object objServices = MainVar.GetConfigValue("SList");
            if ((objServices != null) && (objServices is List<ecServicesManager.ecServiceDescr>))
                return objServices as List<ecServicesManager.ecServiceDescr>;
            return ecServicesManager.ecServicesList.GetList();
        }

        /// <summary>
        /// Обработка команды
        /// </summary>
        /// <param name="cmdRow">Команда из БД</param>
        /// <param name="err">Информация о возникнувшей ошибке</param>
        /// <returns>Выполнена</returns>
        private bool DoCommand(DataRow cmdRow, out string err)
        {
            // This method runs one command row: it dispatches by cmdId, turns the handler's result
            // into a state and a stored value, and updates the same row. It returns true only when
            // that update executed.
            try
            {
                object res = null;
                err = null;
                // The integer cmdId is cast straight to the enum. A value with no matching case
                // falls through to the default branch.
                eCmdManager comId = (eCmdManager)Convert.ToInt32(cmdRow["cmdId"]);
                if (logger != null)
                    logger.ToLog(true, "Do command {0}...", comId);
                // A DBNull parameter becomes an empty string. Handlers that take plain text
                // (service name, "name;number") read this string directly. SetServiceConfig and
                // ServiceCommand first decode it from base64 through DBToClass.
                string strParam = cmdRow["cmdParam"].ToString();
                switch (comId) /// Обработка команды
                {
                    case eCmdManager.GetServicesList:
                        res = GetServicesList(out err);
                        break;
                    case eCmdManager.GetServiceInfo:
                        res = GetServiceInfo(strParam, out err);
                        break;
                    case eCmdManager.GetServiceConfig:
                        res = GetServiceConfig(strParam, out err);
                        break;
                    case eCmdManager.SetServiceConfig:
                        res = SetServiceConfig(strParam, out err);
                        break;
                    case eCmdManager.GetServiceLog:
                        res = GetServiceLog(strParam, out err);
                        break;
                    case eCmdManager.GetRequesterLog:
                        res = GetRequesterLog(strParam, out err);
                        break;
                    case eCmdManager.InstallService:
                    case eCmdManager.StartService:
                    case eCmdManager.StopService:
                    case eCmdManager.UninstallService:
                        // The service commands expect a serialized ecServiceDescr. An empty
                        // parameter decodes to null, so ServiceCommand reports "param is null".
                        res = ServiceCommand(comId, DBToClass(strParam), out err);
                        break;
                    case eCmdManager.SetServiceStartType:
                        res = SetServiceStartType(strParam, out err);
                        break;
                    default:
                        // For an unknown command res stays null, so the row is marked Fail and err
                        // is stored as "ERROR: Unknown command ...".
                        err = "Unknown command " + comId.ToString();
                        break;
                }
                /// Результат выполнения
                eCmdState cmdState = ((res == null) || ((res is bool) && ((bool)res == false)) ? eCmdState.Fail : eCmdState.Success);
                /// Подготовка результата
                bool resAsError = true;
                // A null or false result means Fail. A true result is stored as the raw literal
                // 'OK' (resAsError false). Any other result, even a string, is serialized and
                // zipped so that ExecuteCommand can decode it. For example, a config text from
                // GetServiceConfig is stored as base64. A false result reaches ClassToDB as a
                // non-null object, so the serialized false is stored rather than the err text.
                // Setting dtres takes the row out of the poll query, which selects only rows where
                // dtres is null.
                if ((res is bool) && (cmdState == eCmdState.Success))
                {
                    res = "OK";
                    resAsError = false;
                }
                /// Подтверждение выполнения команды
                if (LocalDM.ExecCommand("Update {0}t_command set dtres={4},state={5},res={6} where modRef={1} and dt={2} and cmdId={3}",
                              MainVar.GetDbPrefix(),
                              ManagerID,
                              MainVar.DateToDateTimeFormat(Convert.ToDateTime(cmdRow["dt"])),
                              (int)comId,
                              MainVar.SqlNow(),
                              (int)cmdState,
                              ClassToDB(res, err, true, resAsError)))
                {
                    // The row is matched by this module's id, the row's own dt reformatted with
                    // the same format used for the insert, and the command id.
                    if (logger != null)
                        logger.ToLog(true, "Result={0}{1}", cmdState, string.IsNullOrEmpty(err) ? "" : err);
                    return true;
                }
                else
                {
                    // When the update does not execute, dtres stays null, so the next poll selects
                    // this row again and runs the command once more.
                    err = "Unknow error (update sql not exec)";
                    if (logger != null)
                        logger.ToLog(true, "Fail: {0}", err);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // After an exception, the method tries to mark the row Fail with 'ERROR: message'.
                // It reads cmdId from the row again because comId may not have been assigned. A
                // failure of this update is ignored, and the method returns false.
                err = ex.Message;
                try
                {
                    LocalDM.ExecCommand("Update {0}t_command set dtres={4},state={5},res={6} where modRef={1} and dt={2} and cmdId={3}",
                                  MainVar.GetDbPrefix(),
                                  ManagerID,
                                  MainVar.DateToDateTimeFormat(Convert.ToDateTime(cmdRow["dt"])),
                                  Convert.ToInt32(cmdRow["cmdId"]),
                                  MainVar.SqlNow(),
                                  (int)eCmdState.Fail,
                                  ClassToDB(null, err)
                                  );
                }
                catch
                {
                }

                if (logger != null)
                    logger.ToLog(true, "Fail: {0}", err);
                return false;
            }
        }

        /// <summary>
        /// Получить следующий доступный ID модуля
        /// </summary>
        public int GetNextId()
        {
            // PostgreSQL takes the next id from the CmdModule_ID sequence. Other databases, and
            // any failure, fall back to the largest modId plus one; for example, if the largest
            // modId is 7, the result is 8.
            try
            {
                if (MainVar.cDB_TYPE == "PG")
                    return LocalDM.GetNumber("Select NextVal('CmdModule_ID')");
                else
                    return LocalDM.GetMaxInt("modId", "t_CmdModule") + 1;
            }
            catch
            {
                return LocalDM.GetMaxInt("modId", "t_CmdModule") + 1;
            }
        }

        /// <summary>
        /// Запустить обработчик команд
        /// </summary>
        public void Start()
        {
            // Calling Start again while the loop is running does nothing.
            if (IsRunnung)
                return;
            try
            {
                if (logger != null)
                    logger.ToLog(string.Format("{0} {1} (Id={2})", "DBCommandManager", ARM.Properties.CommonResource.cStart, ManagerID));
                // The flag must be true before the thread starts, because CommandsHandle's inner
                // loop runs only while IsRunnung is set.
                IsRunnung = true;
                commandThread = new Thread(CommandsHandle);
                commandThread.Start();
            }
            catch (Exception ex)
            {
                IsRunnung = false;
                if (logger != null)
                    logger.ToLog(string.Format("DBCommandManager (Id={0}) start exception: {1}", ManagerID, ex.Message));
            }
        }

        /// <summary>
        /// Остановить обработчик команд
        /// </summary>
        public void Stop()
        {
            if (!IsRunnung)
                return;
            try
            {
                if (logger != null)
                    logger.ToLog(string.Format("{0} {1} (Id={2})", "DBCommandManager", ARM.Properties.CommonResource.logStop, ManagerID));
                // Clearing the flag lets the loop finish the command it is running and then leave,
                // since the loop checks the flag after each DoCommand.
                IsRunnung = false;
                // The thread gets three seconds to leave on its own. After that it is aborted, and
                // CommandsHandle catches ThreadAbortException to leave its loop.
                Thread.Sleep(waitStopInterval);
                if (commandThread.IsAlive)
                    commandThread.Abort();

                /// Удаляем из списка активных модулей
                try
                {
                    // Besides its own row, this delete removes every module row whose dtStart is
                    // more than three months before today. All errors are ignored.
                    LocalDM.ExecCommandNE("Delete from t_CmdModule where modId={0} or dtStart<{1}",
                                          ManagerID,
                                          MainVar.DateToDateFormat(DateTime.Today.AddMonths(-3))
                        );
                }
                catch
                { }
            }
            catch
            { }
        }

        /// <summary>
        /// Цикл обработки команд
        /// </summary>
        private void CommandsHandle()
        {
            // The language and "." as the decimal separator are set before any database work that
            // formats values on this thread.
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            MainVar.SetDecSeparator(".");

            if (LocalDM == null)
                LocalDM = new DM();
            // If the connection fails, the thread ends before registering, and IsRunnung keeps the
            // value that Start set.
            if (!LocalDM.Connect())
                return;

            // Setup order: old commands of this module are purged, rows of modules that are no
            // longer registered are dropped, and then this module registers under the name "host
            // (IPv4 address)".
            try
            {
                /// очищаем таблицу команд от старых данных
                CleanOldData();
                /// получаем имя хоста
                string address;
                string host;
                try
                {
                    // The first IPv4 address of the host is used. If there is none, FirstOrDefault
                    // gives null and Convert.ToString turns it into an empty string, so the name
                    // ends with "()".
                    host = Dns.GetHostName();
                    IPAddress[] addrs = Dns.GetHostEntry(host).AddressList;
                    address = Convert.ToString(addrs.Where(addr => addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault());
                }
                catch
                {
                    // A DNS failure falls back to the loopback address and the host name "local".
                    address = "127.0.0.1";
                    host = "local";
                }
                string name = host + " (" + address + ")";
                /// проверяем наличие записи в таблице модулей
                if (!useManyDB_CM)
                    LocalDM.ExecCommand("Delete from t_CmdModule where modType={1} and modName='{2}'", ManagerID, (int)ManagerType, name);
                /// удаляем в таблице команд записи тех, которым мы подкинули команду, но они отключились
                LocalDM.ExecCommand("Delete from t_Command where modref not in (select modid from t_CmdModule)");

                // When the sector feature is off, any sector given to the constructor is dropped.
                if (!MainVar.UseCmdModuleSector)
                {
                    Sector = null;
                }
                // The sector column and value are added only when Sector has a value. For example,
                // Sector 3 adds ",sector" to the column list and ",3" to the values.
                LocalDM.ExecCommand("Insert into t_CmdModule (modId,modType,modName{3}) values ({0},{1},'{2}'{4})", ManagerID, (int)ManagerType, name, (Sector == null) ? "" : ",sector", (Sector == null) ? "" : string.Format(",{0}", Sector));
            }
            catch (Exception ex)
            {
                // A setup failure unregisters the module, disconnects its own DM (never the shared
                // MainVar.localDM), clears the running flag and ends the thread.
                if (logger != null)
                    logger.ToLog(ARM.Properties.CommonResource.cError, ex);
                try
                {
                    LocalDM.ExecCommandNE("Delete from t_CmdModule where modId={0}", ManagerID);
                }
                catch
                {
                }
                try
                {
                    if (LocalDM != MainVar.localDM)
                        LocalDM.Disconnect();
                }
                catch
                {
                }
                IsRunnung = false;
                return;
            }

            // The outer loop restarts polling after an unexpected exception: it logs the error,
            // sleeps one second and goes back into the inner loop while IsRunnung is still set.
            while (true)
            {
                try
                {
                    while (IsRunnung)
                    {
                        /// проверяем наступление события опроса
                        if (DateTime.Now > LastInspect + InspectInterval)
                        {
                            // Only this module's rows with no result time are selected, ordered by
                            // the first two columns of t_command. A null table is skipped, and the
                            // poll time is still updated.
                            DataTable processData = LocalDM.ExecQryNE("select * from t_command where modRef={0} and dtres is null order by 1,2", ManagerID);
                            if (processData != null)
                            {
                                int iRecords = processData.Rows.Count;
                                if ((iRecords > 0) && (logger != null))
                                    logger.ToLog(true, "Found {0} commands", iRecords);
                                string err;
                                foreach (DataRow curRow in processData.Rows)
                                {
                                    // The result and err of each row are not used here. A row
                                    // whose update failed keeps a null dtres and is picked up
                                    // again on the next poll.
                                    DoCommand(curRow, out err);
                                    if (!IsRunnung)
                                        break;
                                }
                            }
                            // The interval counts from the end of a pass. For example, with a
                            // 5-second interval and a pass that takes 2 seconds, the next pass
                            // starts about 7 seconds after the previous one started, give or take
                            // the 1-second sleep step.
                            LastInspect = DateTime.Now;
                        }
                        else
                            Thread.Sleep(sleepInterval);
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.ToLog(ARM.Properties.CommonResource.cError, ex);
                    if (IsRunnung)
                    {
                        Thread.Sleep(sleepInterval);
                        continue;
                    }
                }
                // The loop ends here when the inner loop exits because IsRunnung is false, or when
                // an exception arrives after the flag was cleared.
                break;
            }
            /// удаляем из списка активных модуль
            try
            {
                // On a normal exit the module removes its registration, so ExecuteCommand callers
                // stop finding it in t_CmdModule. It disconnects only a DM that is not the shared
                // MainVar.localDM.
                LocalDM.ExecCommandNE("Delete from t_CmdModule where modId={0}", ManagerID);
                if (LocalDM != MainVar.localDM)
                    LocalDM.Disconnect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Очистка старых данных
        /// </summary>
        /// <param name="deepHours">Глубина хранения команд в часах</param>
        private void CleanOldData(int deepHours = 4)
        {
            // This removes this module's command rows older than deepHours. With the default of 4
            // and a current time of 12:00, rows with dt before 08:00 are deleted. Any error is
            // ignored.
            try
            {
                LocalDM.ExecCommandNE("delete from {0}t_Command where modRef={1} and dt<{2}",
                                           MainVar.FuncPrefix,
                                           ManagerID,
                                           MainVar.DateToDateTimeFormat(DateTime.Now.AddHours(-deepHours)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Получить строковое представление объекта
        /// </summary>
        /// <param name="cObj">Объект</param>
        /// <param name="err">Информация о возникнувшей ошибке</param>
        /// <param name="useZip">Архивация</param>
        /// <param name="stringAsClass">Сериализовать строку (RAW - иначе)</param>
        /// <returns>Строковое представление объекта</returns>
        public static string ClassToDB(object cObj, string err = null, bool useZip = true, bool stringAsClass = false)
        {
            // The result is a ready SQL literal: the unquoted word null, or a single-quoted string
            // with embedded quotes doubled. A null object with an error gives 'ERROR: text', which
            // DBToClass later returns unchanged.
            if (cObj == null)
            {
                if (string.IsNullOrEmpty(err))
                    return "null";
                return "'ERROR: " + err.Replace("'", "''") + "'";
            }
            else if ((cObj is string) && (!stringAsClass))
            {
                // A plain string is stored as raw text unless stringAsClass is set. DoCommand sets
                // that flag for every result except "OK", so that the reader can decode result
                // strings.
                return "'" + cObj.ToString().Replace("'", "''") + "'";
            }
            else
            {
                // Base64 output contains only letters, digits, "+", "/" and "=", so it needs no
                // quote escaping.
                return "'" + Base64Encode(ClassToByteArray(cObj, useZip)) + "'";
            }
        }

        /// <summary>
        /// Десериализовать объект
        /// </summary>
        /// <param name="dbStr">Строковое представление объекта</param>
        /// <param name="useZip">Архивация</param>
        /// <returns>Объект</returns>
        public static object DBToClass(string dbStr, bool useZip = true)
        {
            // The input is the column value without its SQL quotes. Null or empty gives null,
            // "ERROR:..." and "OK" come back as text, and anything else must be valid base64, or
            // Convert throws FormatException.
            if (string.IsNullOrEmpty(dbStr))
                return null;
            else if (dbStr.StartsWith("ERROR:") || dbStr == "OK") // a command done with no answer (DoCommand)
            {
                return dbStr;
            }
            else
                return ByteArrayToClass(Base64Decode(dbStr), useZip);
        }

        /// <summary>
        /// Сериализация объекта в массив байт
        /// </summary>
        /// <param name="sObj">Объект</param>
        /// <param name="useZip">Архивация</param>
        /// <returns>Массив байт</returns>
        public static byte[] ClassToByteArray(object sObj, bool useZip = true)
        {
            // Without zip, the result is the plain BinaryFormatter bytes. With zip, the same bytes
            // are wrapped in a zip archive with a single entry named "data" at compression level
            // 5.
            if (!useZip)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(ms, sObj);
                    return ms.ToArray();
                }
            }
            else
            {
                using (MemoryStream compressIntoMs = new MemoryStream())
                {
                    using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zOut = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(compressIntoMs))
                    {
                        zOut.SetLevel(5);
                        ICSharpCode.SharpZipLib.Zip.ZipEntry ze1 = new ICSharpCode.SharpZipLib.Zip.ZipEntry("data") { DateTime = DateTime.Now };
                        zOut.PutNextEntry(ze1);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            formatter.Serialize(ms, sObj);
                            // The serialized bytes are copied into the zip entry through a
                            // 4096-byte buffer.
                            MemoryStream msInner = new MemoryStream(ms.ToArray());
                            StreamUtils.Copy(msInner, zOut, new byte[4096]);
                            msInner.Close();
                            zOut.CloseEntry();
                            // IsStreamOwner must be false before Close. Closing then finishes the
                            // archive without closing compressIntoMs, which is still read below.
                            zOut.IsStreamOwner = false;
                            zOut.Close();
                        }
                        // ToArray returns the whole buffer regardless of Position.
                        compressIntoMs.Position = 0;
                        return compressIntoMs.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Десериализация объекта из массива байт
        /// </summary>
        /// <param name="arr">Массив байт</param>
        /// <param name="useZip">Архивация</param>
        /// <returns>Объект</returns>
        public static object ByteArrayToClass(byte[] arr, bool useZip = true)
        {
            // Every path deserializes through CommandBinder, so a payload that names a type
            // outside its list fails with SerializationException.
            if (!useZip)
            {
                using (MemoryStream memStream = new MemoryStream(arr))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CommandBinder() };
                    return formatter.Deserialize(memStream);
                }
            }
            else
            {
                try
                {
                    using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zipInStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(new MemoryStream(arr)))
                    {
                        // Only the first entry of the archive is read, which matches the single
                        // "data" entry written by ClassToByteArray.
                        zipInStream.GetNextEntry();
                        byte[] buf = new byte[4096];
                        using (MemoryStream expsMs = new MemoryStream())
                        {
                            StreamUtils.Copy(zipInStream, expsMs, buf);
                            expsMs.Position = 0;
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CommandBinder() };
                            object res = formatter.Deserialize(expsMs);
                            expsMs.Close();
                            zipInStream.CloseEntry();
                            return res;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If unzipping or deserializing fails, the bytes are tried once more as plain
                    // BinaryFormatter data, as written with useZip false. If that also fails, the
                    // first exception is thrown.
                    try
                    {
                        using (MemoryStream memStream = new MemoryStream(arr))
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new CommandBinder() };
                            return formatter.Deserialize(memStream);
                        }
                    }
                    catch
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Перекодировать массив байт в строку Base64
        /// </summary>
        /// <param name="plainTextBytes">Массив байт</param>
        /// <returns>Строка в Base64</returns>
        public static string Base64Encode(byte[] plainTextBytes)
        {
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Перевести строку Base64 в массив байт
        /// </summary>
        /// <param name="base64EncodedData">Строка в Base64</param>
        /// <returns>Массив байт</returns>
        public static byte[] Base64Decode(string base64EncodedData)
        {
            return Convert.FromBase64String(base64EncodedData);
        }

        #region ==========================Работа с сервисами=============================

        /// <summary>
        /// Команда - получить список сервисов
        /// </summary>
        /// <param name="err">Информация о возникнувшей ошибке</param>
        /// <param name="defList">Исходный список сервисов</param>
        /// <returns>Список сервисов</returns>
        public static List<ecServicesManager.ecServiceDescr> GetServicesList(out string err, List < ecServicesManager.ecServiceDescr> defList = null)
        {
            try
            {
                // Each listed service is rebuilt from its name so that installed state and version
                // are current. The replacements are written into the same list, and that list is
                // returned.
                List<ecServicesManager.ecServiceDescr> servs = ((defList == null) ? GetDefaultServiceList() : defList);
                for (int i = 0; i < servs.Count; i++)
                {
                    ecServicesManager.ecServiceDescr ss = new ecServicesManager.ecServiceDescr(servs[i].ServiceName);
                    if ((ss != null) && (ss.Installed))
                    {
                        ss.Active = servs[i].Active;
                        // For an installed service, the listed description is used only when the
                        // service itself reports none. For a service that is not installed,
                        // description and file name always come from the list entry.
                        if (string.IsNullOrEmpty(ss.Description))
                            ss.Description = servs[i].Description;
                        ss.UpdateVersion();
                        servs[i] = ss;
                    }
                    else if ((ss != null) && (ss.Installed == false))
                    {
                        ss.Description = servs[i].Description;
                        ss.Active = servs[i].Active;
                        ss.FileName = servs[i].FileName;
                        ss.UpdateVersion();
                        servs[i] = ss;
                    }
                }
                err = null;
                return servs;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Команда - получить информацию о сервисе
        /// </summary>
        /// <param name="param">Параметры команды</param>
        /// <returns>Результат действия</returns>
        private ecServicesManager.ecServiceDescr GetServiceInfo(Object param, out string err)
        {
            // DoCommand always passes a string, never null. An empty or missing name is caught by
            // the second check.
            if (param == null)
            {
                err = "param is null";
                return null;
            }
            string servName = param as string;
            if (string.IsNullOrEmpty(servName))
            {
                err = "Service name is null";
                return null;
            }
            ecServicesManager.ecServiceDescr serv = new ecServicesManager.ecServiceDescr(servName);
            err = null;
            return serv;
        }

        /// <summary>
        /// Команда - получить конфигурацию сервиса
        /// </summary>
        /// <param name="param">Параметры команды</param>
        /// <returns>Конфигурационный файл сервиса</returns>
        private string GetServiceConfig(Object param, out string err)
        {
            // The parameter is the raw service or executable name. Reading the config and
            // reporting errors are left to GetConfByExeName.
            if (param == null)
            {
                err = "param is null";
                return null;
            }
            return ecServicesManager.ServicesFunc.GetConfByExeName(param as string, out err);
        }

        /// <summary>
        /// Команда - записать конфигурацию сервиса
        /// </summary>
        /// <param name="param">Параметры команды</param>
        /// <returns>Результат выполнения операции</returns>
        private bool SetServiceConfig(Object param, out string err)
        {
            // The parameter must decode to a Dictionary<string,string> with exactly one pair,
            // where the key is the file path and the value is the full content. An empty parameter
            // decodes to null and is reported as "Incorrect param".
            if (param == null)
            {
                err = "param is null";
                return false;
            }
            param = DBToClass((string)param);
            if (param is Dictionary<string, string>)
            {
                Dictionary<string, string> confPair = param as Dictionary<string, string>;
                try
                {
                    if (confPair.Count != 1)
                    {
                        err = "Incorrect param count";
                        return false;
                    }                    
                    foreach (var pair in confPair)
                    {
                        // WriteAllText creates or overwrites the file at the given path with the
                        // given text.
                        File.WriteAllText(pair.Key, pair.Value);
                        break;
                    }
                    err = null;
                    return true;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                    return false;
                }
            }
            else
            {
                err = "Incorrect param";
                return false;
            }
        }

        /// <summary>
        /// Команда - получить лог сервиса
        /// </summary>
        /// <param name="param">Параметры команды</param>
        /// <returns>Лог сервиса</returns>
        private string GetServiceLog(Object param, out string err)
        {
            // The parameter has the form "name;number", for example "svc;200". The number is
            // passed as the last argument, and -1 is used when it is missing. A non-numeric number
            // throws, and DoCommand's catch marks the row failed.
            if (param == null)
            {
                err = "param is null";
                return null;
            }

            string[] ps = (param as string).Split(';');

            return ecServicesManager.ServicesFunc.GetLogByExeName(ps[0], out err, -1, (ps.Length > 1) ? Convert.ToInt32(ps[1]) : -1);
        }

        /// <summary>
        /// Команда - получить лог запросов опроса
        /// </summary>
        /// <param name="param">Параметры команды</param>
        /// <returns>Лог запросов</returns>
        private string GetRequesterLog(Object param, out string err)
        {
            if (param == null)
            {
                err = "param is null";
                return null;
            }
            // The raw parameter string is passed on unchanged, and its meaning is left to
            // GetRequesterLog.
            return ecServicesManager.ServicesFunc.GetRequesterLog(param, out err);
        }

        /// <summary>
        /// Команда над сервисом: установить, запустить, остановить, удалить
        /// </summary>
        /// <param name="cmd">Команда</param>
        /// <param name="param">Параметры команды</param>
        /// <returns>Результат операции</returns>
        private ecServicesManager.ecServiceDescr ServiceCommand(eCmdManager cmd, object param, out string err)
        {
            // Here the parameter has already been decoded by DoCommand. It must be an
            // ecServiceDescr, whose ServiceName, FileName and Description drive the operation.
            if (param == null)
            {
                err = "param is null";
                return null;
            }

            ecServicesManager.ecServiceDescr serv = param as ecServicesManager.ecServiceDescr;
            if (serv == null)
            {
                err = "Serv is null";
                return null;
            }

            bool res = false;
            switch (cmd)
            {
                case eCmdManager.InstallService:
                    // Installation always requests the "auto" start mode.
                    res = ecServicesManager.ServicesFunc.Install(serv.ServiceName, serv.FileName, serv.Description, "auto", out err);                    
                    break;
                case eCmdManager.UninstallService:
                    res = ecServicesManager.ServicesFunc.Uninstall(serv, out err);
                    break;
                case eCmdManager.StartService:
                    res = ecServicesManager.ServicesFunc.SetServiceStatus(serv, ServiceControllerStatus.Running, out err);
                    break;
                case eCmdManager.StopService:
                    res = ecServicesManager.ServicesFunc.SetServiceStatus(serv, ServiceControllerStatus.Stopped, out err);
                    break;
                // DoCommand routes only the four service commands here, so this branch is reached
                // only if that routing changes.
                default:
                    err = "ServiceCommand: unknown command " + cmd.ToString();
                    break;
            }
            // On success a fresh descriptor is read, so the caller sees the service state after
            // the operation. A null return makes DoCommand mark the row Fail with err.
            return (res ? new ecServicesManager.ecServiceDescr(serv.ServiceName) : null);
        }

        /// <summary>
        /// Команда - установить режим пуска (вручную, авто)
        /// </summary>
        ///  <param name="param">Параметры</param>
        /// <returns>Результат операции</returns>
        private ecServicesManager.ecServiceDescr SetServiceStartType(object param, out string err)
        {
            if (param == null)
            {
                err = "param is null";
                return null;
            }

            // The parameter has the form "name;type", where type is the integer value of
            // eServiceStartType. Fewer than two parts is rejected, and a non-numeric type throws
            // into DoCommand's catch.
            string[] ps = (param as string).Split(';');

            if (ps.Length < 2)
            {
                err = "Incorrect param";
                return null;
            }

            if (ecServicesManager.ServicesFunc.SetServiceStartType(ps[0], (ecServicesManager.ServicesFunc.eServiceStartType)Convert.ToInt32(ps[1]), out err))
                return new ecServicesManager.ecServiceDescr(ps[0]);
            return null;
        }

        #endregion

        #region Установки
        /// <summary>
        /// используем отдельную таблицу
        /// </summary>
        private bool useManyDB_CM = false;

        /// <summary>
        /// Работа в секторах
        /// </summary>
        int? Sector = null;
        #endregion

        #region Запрос активных модулей
        /// <summary>
        /// This is the same text as the poll query in CommandsHandle: rows of one module with no
        /// result time, ordered by the first two columns.
        /// </summary>
        private const string SqlGetCommand = "select * from t_command where modRef={0} and dtres is null order by 1,2";

        /// <summary>
        /// Запрос списка включенного функционала
        /// </summary>
        /// <param name="dm">Подключение к БД</param>
        /// <param name="tp">Тип функционала</param>
        /// <param name="sector">Сектор</param>
        /// <returns>Список</returns>
        public static List<ecDBCommanModule> GetDBCommandManagers(DM dm, eCmdModuleType tp = eCmdModuleType.None, int? sector = null)
        {
            // Errors are swallowed, so the caller gets the modules collected up to the failure,
            // possibly none. Rows come newest dtStart first.
            List<ecDBCommanModule> res = new List<ecDBCommanModule>();
            try
            {
                string addWhere = "";
                if (tp != eCmdModuleType.None)
                    addWhere = string.Format("where m.modtype={0}", (int)tp);
                DataTable dt;
                if (MainVar.UseCmdModuleSector)
                {
                    // With sectors enabled, modules of type 2 get a sector name from the
                    // VOC_SECTOR entries in t_sysparam whose value equals their sector. Other
                    // modules get no name.
                    dt = dm.ExecQry("select m.*,s.paramdescr sectorname from t_CmdModule m\r\n"
                        + "left join t_sysparam s on paramname='VOC_SECTOR' and m.modtype=2 and m.sector=cast(val as int)\r\n"
                        + "{0} order by m.dtstart desc", addWhere);
                }
                else
                {
                    dt = dm.ExecQry("select m.* from t_CmdModule m {0} order by dtstart desc", addWhere);
                }
                foreach (DataRow row in dt.Rows)
                {
                    ecDBCommanModule m = new ecDBCommanModule(row);
                    // The sector filter runs in memory. When a sector is given, modules with no
                    // sector are skipped as well.
                    if (sector != null)
                    {
                        if (sector != m.SectorId)
                            continue;
                    }
                    res.Add(m);
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// This does nothing unless the sector feature is on and the value changes. Sector is
        /// assigned before the update, so it keeps the new value even if the update throws, and the
        /// exception is swallowed.
        /// </summary>
        public void ResetSector(int newSector)
        {
            try
            {
                if (MainVar.UseCmdModuleSector)
                {
                    if (Sector != newSector)
                    {
                        Sector = newSector;
                        LocalDM.ExecCommand("Update t_CmdModule set sector={0} where modid={1}", Sector, ManagerID);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

    }

    /// <summary>
    /// Reads only the types the command rows carry: the service classes and their state, the plain
    /// values, and the lists and dictionaries of them; any other type is refused.
    /// </summary>
    class CommandBinder : SerializationBinder
    {
        /// <summary>
        /// Allowed generic definitions. The default string equality comparer's generic type is
        /// included because a serialized Dictionary carries its comparer.
        /// </summary>
        static readonly Type[] generics = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition() };

        /// <summary>
        /// The type is resolved from the assembly and type names in the stream. A type that cannot
        /// be resolved or is not admitted throws SerializationException, which surfaces from
        /// Deserialize.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type t = Type.GetType(typeName + ", " + assemblyName);
            if (t == null || !Admits(t))
                throw new SerializationException("Type not allowed: " + typeName);
            return t;
        }

        static bool Admits(Type t)
        {
            // Generic types are checked recursively. For example, Dictionary<string,string>
            // passes. Dictionary<string,DateTime> fails, because DateTime is not primitive, not a
            // string and not in the service classes' assembly, and arrays of such types fail too.
            if (t.IsGenericType)
                return generics.Contains(t.GetGenericTypeDefinition()) && t.GetGenericArguments().All(Admits);
            return t.Assembly == typeof(ecServicesManager.ecServiceDescr).Assembly || t == typeof(ServiceControllerStatus) || t.IsPrimitive || t == typeof(string);
        }
    }

    /// <summary>
    /// A snapshot of one t_CmdModule row, as listed by GetDBCommandManagers.
    /// </summary>
    public class ecDBCommanModule
    {
        public int ModId;
        public eCmdModuleType ModType;
        public string ModName;
        public DateTime DtStart;
        public string Info;
        public int? SectorId;
        public string SectorName = "";
        public string err;
        public ecDBCommanModule()
        {
        }

        /// <summary>
        /// The sector and sectorname columns are read only when the query supplied them, and a
        /// DBNull sector leaves SectorId null.
        /// </summary>
        public ecDBCommanModule(DataRow row)
        {
            ModId = Convert.ToInt32(row["modId"]);
            ModType = (eCmdModuleType)Convert.ToInt32(row["modType"]);
            ModName = Convert.ToString(row["modName"]);
            DtStart = Convert.ToDateTime(row["dtStart"]);
            Info = Convert.ToString(row["info"]);
            if (row.Table.Columns.Contains("sector") && !(row["sector"] is DBNull))
                SectorId = Convert.ToInt32(row["sector"]);
            if (row.Table.Columns.Contains("sectorname"))
                SectorName = Convert.ToString(row["sectorname"]);
        }

        public override string ToString()
        {
            // For example, id 5, name "host (addr)", type ServicesManager and a start time give "5
            // - host (addr) (ServicesManager) <start time>", followed by Info when it is not
            // empty.
            string res = string.Format(String.Format("{0} - {1} ({2}) {3}", ModId, ModName, ModType, DtStart));
            if (!string.IsNullOrEmpty(Info))
                res += " " + Info;
            return res;
        }
    }
}
