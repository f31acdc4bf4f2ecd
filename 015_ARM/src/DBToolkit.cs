/*
 * Keeps a shared, round-robin list of database connections capped at maxConnectionCnt, all guarded
 * by one static lock. sqlConn hands out connections, creating one lazily in any empty slot.
 * OpenConnection reopens a connection that BrokenConnection reports as null, closed or broken.
 * CloseConnection closes a connection and empties its slot so it is recreated later, except for
 * slot 0, which is never closed here.
 */
using System;
using System.Data;

namespace ARM
{
    public class DBToolKit
    {
        /// <summary>
        /// Connection string used each time the pool creates a connection. Connections already
        /// created keep the value current at their creation.
        /// </summary>
        public static string strCon = "";
        /// <summary>
        /// Максимально допустимое количество одновременных соединений
        /// (Устанавливается в конфигурационном файле)
        /// </summary>
        public static int maxConnectionCnt = Config.Instance.MaxConnectionCnt;
        /// <summary>
        /// Guards the index and list in sqlConn and CloseConnection, so slot changes are not
        /// interleaved between threads.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// Index of current conection
        /// </summary>
        private static int connectionIdx = -1;
        /// <summary>
        /// Существующие соединения. Открыты или в пуле на повторное открытие.
        /// </summary>
        private static System.Collections.Generic.List<IDbConnection> _sqlConnList = null;

        /// <summary>
        /// Cоединение
        /// </summary>
        public static IDbConnection sqlConn
        {
            get
            {
                lock (LockObj)
                {
                    // The index advances before use and wraps at maxConnectionCnt. For example,
                    // with a cap of 3, successive calls visit slots 0, 1, 2, 0, and so on.
                    if (_sqlConnList == null)
                        _sqlConnList = new System.Collections.Generic.List<IDbConnection>();
                    int iter = 0;
                    do
                    {
                        connectionIdx++;
                        if (connectionIdx >= maxConnectionCnt)
                            connectionIdx = 0;
                        bool isAppend = true;
                        // The index moves one step per call, so the list grows by one slot per
                        // call until it reaches the cap. A newly created connection is returned
                        // immediately, without being opened.
                        if (_sqlConnList.Count <= connectionIdx)
                        {
                            _sqlConnList.Add(DM.getNewDbConnection(strCon));
                            isAppend = false;
                        }
                        if (_sqlConnList[connectionIdx] == null)
                        {
                            _sqlConnList[connectionIdx] = DM.getNewDbConnection(strCon);
                            isAppend = false;
                        }
                        if (!isAppend)
                            break;
                        // A zero timeout only probes whether another thread holds this
                        // connection's monitor. If it is free, the connection is returned.
                        if (System.Threading.Monitor.TryEnter(_sqlConnList[connectionIdx], 0))
                            try
                            {
                                return _sqlConnList[connectionIdx];
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(_sqlConnList[connectionIdx]);
                            }
                        iter++;
                    }
                    while (iter < maxConnectionCnt);
                    // If every slot was probed without success, the last slot visited is returned
                    // anyway.
                    return _sqlConnList[connectionIdx];// возвращаем соединение даже при не вхождении в лок - чтоб хоть как-то работала хандшейкинг
                }
            }
            set
            {
            }
        }

        public static void CloseConnection(IDbConnection _IDbConnection)
        {
            // Connections that are null, closed or broken are left alone. Slot 0 is skipped so the
            // first pooled connection stays open.
            if (!BrokenConnection(_IDbConnection))
                lock (LockObj)
                    if (_sqlConnList != null && _IDbConnection != _sqlConnList[0])
                    {
                        _IDbConnection.Close();
                        int idx = _sqlConnList.FindIndex(x => x == _IDbConnection);
                        // Emptying the slot makes sqlConn build a new connection the next time the
                        // round reaches that index. A connection not in the list is closed but no
                        // slot changes.
                        if (idx > 0)
                            _sqlConnList[idx] = null;
                    }
        }

        /// <summary>
        /// Открывает соединение с БД
        /// </summary>
        /// <param name="_IDbConnection">текущее соединение</param>
        /// <returns>возвращает соединение</returns>
        public static IDbConnection OpenConnection(IDbConnection _IDbConnection)
        {
            try
            {
                // With no connection supplied, one is taken from the pool. Connections in states
                // other than closed or broken, such as executing, are returned as they are.
                if (_IDbConnection == null)
                    _IDbConnection = sqlConn;
                if (BrokenConnection(_IDbConnection))
                {
                    if (_IDbConnection == null)
                    {
                        _IDbConnection = DM.getNewDbConnection(strCon);
                        reconnects = 0;
                    }
                    try
                    {
                        // The Close before Open clears any half-open state, and any error from it
                        // is ignored.
                        _IDbConnection.Close();
                    }
                    catch { }
                    _IDbConnection.Open();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _IDbConnection;
        }

        /// <summary>
        /// Проверка связи с БД
        /// </summary>
        /// <param name="con">текущее соединение</param>
        /// <returns>true - нет связи, false - есть связь</returns>
        public static bool BrokenConnection(IDbConnection con)
        {
            // Besides reporting the state, this method closes a connection found in the Broken
            // state, so callers can then simply call Open.
            bool br = false;
            if (con == null)
            {
                br = true;
            }
            else
            {
                switch (con.State)
                {
                    case ConnectionState.Open:
                        br = false;
                        break;
                    case ConnectionState.Broken:
                        con.Close();
                        br = true;
                        break;
                    case ConnectionState.Closed:
                        br = true;
                        break;
                    default:
                        br = false;
                        break;
                }
            }
            return br;
        }

        #region Обработка исключений

        /// <summary>
        /// Reset to 0 by OpenConnection when it has to build a fresh connection.
        /// </summary>
        public static int reconnects = 0;
        public static int maxReconnects = 10;

        #endregion
    }
}
