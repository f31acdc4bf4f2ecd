/*
 * Keeps a shared connection and connection string, and offers helpers that open a connection only
 * when it is unusable and close one unless it is the shared one. OpenConnection uses sqlConn when
 * the argument is null. When that is null too, it opens whatever DM.getNewDbConnection returns for
 * strCon. BrokenConnection decides what counts as unusable and closes a Broken connection as a
 * side effect, and both other methods rely on that check.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;


namespace ARM
{
    /// <summary>
    /// The class defines functions helping to work with DataBase.
    /// </summary>
    public class DBToolKit
    {
        public static string strCon = "";
        /// <summary>
        /// New connection
        /// </summary>
        public static DbConnection sqlConn = null;

        /// <summary>
        /// Close connection
        /// </summary>
        public static void CloseConnection(DbConnection _DbConnection)
        {
            // The shared sqlConn is never closed here, and a connection that is null, Closed or
            // Broken is skipped; a Broken one has already been closed inside BrokenConnection.
            if (!BrokenConnection(_DbConnection) && _DbConnection != sqlConn) _DbConnection.Close();
        }

        /// <summary>
        /// Open conection
        /// </summary>
        public static IDbConnection OpenConnection(IDbConnection _DbConnection)
        {
            try
            {
                if (_DbConnection == null)
                {
                    // A null argument is replaced by the shared connection, so the returned object
                    // can differ from the argument and callers should use the return value.
                    _DbConnection = sqlConn;
                }
                if (BrokenConnection(_DbConnection))
                {
                    if (_DbConnection == null)
                    {
                        _DbConnection = DM.getNewDbConnection(strCon);
                        _DbConnection.Open();
                    }
                    else _DbConnection.Open();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _DbConnection;
        }


        /// <summary>
        /// Возвращает true если драйвер отконектился
        /// </summary>
        public static bool BrokenConnection(IDbConnection con)
        {
            bool ReturnValue = false;
            // Only null, Closed and Broken count as broken. Open, Connecting, Executing and
            // Fetching all return false, so such connections are left as they are.
            if (con == null) ReturnValue = true;
            else
                switch (con.State)
                {
                    case ConnectionState.Closed:
                        ReturnValue = true; break;
                    case ConnectionState.Broken:
                        // Closing a Broken connection first puts it back into the Closed state, so
                        // OpenConnection can call Open on it again.
                        con.Close();
                        ReturnValue = true; break;
                }

            return ReturnValue;
        }
    }
}
