/*
 * Wraps one ADO.NET connection in a class that picks its provider (Npgsql, Oracle, MySQL, or OleDb
 * for any other type) from MainVar.cDB_TYPE, then runs SQL text through three shared commands and
 * a shared DataSet. Most query and scalar methods call TestConnect first, which probes the link
 * and reconnects when it has dropped. They then take a lock on the instance, set the command text
 * and execute, so one DM can serve several threads one statement at a time. Each read helper has
 * its own return value for "failed" and for "empty". Transactions, stored-procedure calls, blob
 * transfer and a few domain lookups sit on top of these helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data.OleDb;
using Npgsql;
using NpgsqlTypes;
using MySql.Data.MySqlClient;
using Oracle.DataAccess.Client;

namespace ARM
{
    public partial class DM
    {
        /// <summary>
        /// The one live connection. Connect and ConnectWithoutMessage bind every shared command to
        /// it, and Init replaces it with a new, unopened object.
        /// </summary>
        public IDbConnection DBCon;
        /// <summary>
        /// Adapter whose SelectCommand is also the command behind every scalar helper (GetString,
        /// GetNumber, Exists, GetSQL and the rest), so its CommandText is overwritten on each call.
        /// </summary>
        public IDbDataAdapter DBAdap;
        /// <summary>
        /// Set by StartTransaction. CommitTransaction and RollbackTransaction dispose it but leave
        /// the field holding the disposed object.
        /// </summary>
        public IDbTransaction Tran;
        /// <summary>
        /// Scratch DataSet that ExecQryCommon resets and refills on every query before copying the
        /// result into the caller's DataSet.
        /// </summary>
        public DataSet DBDS;

        /// <summary>
        /// Text command used only by ExecCommand. Its timeout is set again on each call.
        /// </summary>
        private IDbCommand NonQryComm;
        /// <summary>
        /// Stored-procedure command used by ExecProc. Its parameter list is cleared and rebuilt on
        /// every call.
        /// </summary>
        private IDbCommand StoredProc;
        /// <summary>
        /// Null for a DM built with the parameterless constructor. When set, ExecCommand uses it
        /// instead of the global MainVar.CommandTimeout.
        /// </summary>
        private int? customTimeout;

        public const string DbConnectionLost = "DB_CONN_LOST";

        /// <summary>
        /// Leaves customTimeout null, so ExecCommand follows whatever MainVar.CommandTimeout holds
        /// at the time of each call.
        /// </summary>
        public DM()
        {
            Init(MainVar.CommandTimeout);
        }
        /// <summary>
        /// Fixes the timeout for this instance. The select command gets it now, and ExecCommand
        /// reapplies it on every call.
        /// </summary>
        public DM(int timeout)
        {
            customTimeout = timeout;
            Init(timeout);
        }
        /// <summary>
        /// Builds a fresh set of provider objects for the current MainVar.cDB_TYPE and drops any
        /// earlier connection, adapter, DataSet and commands. "PG", "ORA" and "MYSQL" get their
        /// native providers; every other value, including "MS", falls to OleDb. Timeouts go on the
        /// select and text commands only; the stored-procedure command keeps its provider default.
        /// </summary>
        private void Init(int defaultTimeout)
        {
            if (MainVar.cDB_TYPE == "PG")
            {
                DBCon = new NpgsqlConnection();
                // Clears the Npgsql pool for this connection before first use, so a new DM does
                // not start from pooled physical connections left by earlier ones.
                NpgsqlConnection.ClearPool((Npgsql.NpgsqlConnection)DBCon);
                DBAdap = new NpgsqlDataAdapter();
                DBDS = new DataSet();
                DBAdap.SelectCommand = new NpgsqlCommand();
                DBAdap.SelectCommand.CommandTimeout = defaultTimeout;
                NonQryComm = new NpgsqlCommand();
                NonQryComm.CommandType = CommandType.Text;
                NonQryComm.CommandTimeout = defaultTimeout;
                StoredProc = new NpgsqlCommand();
                StoredProc.CommandType = CommandType.StoredProcedure;
            }
            else if (MainVar.cDB_TYPE == "ORA")
            {
                // Sets the calling thread's Oracle globalization to a point as decimal mark, a
                // space as group separator and a day.month.year 24-hour date format. Any failure
                // here is ignored and the connection is still built.
                try
                {
                    Oracle.DataAccess.Client.OracleGlobalization info = Oracle.DataAccess.Client.OracleGlobalization.GetThreadInfo();
                    info.NumericCharacters = ". ";
                    info.DateFormat = "DD.MM.YYYY HH24:MI:SS";
                    Oracle.DataAccess.Client.OracleGlobalization.SetThreadInfo(info);
                    info.Dispose();
                }
                catch { }//NOP
                DBCon = new OracleConnection();
                DBAdap = new OracleDataAdapter();
                DBDS = new DataSet();
                DBAdap.SelectCommand = new OracleCommand();
                DBAdap.SelectCommand.CommandTimeout = defaultTimeout;
                NonQryComm = new OracleCommand();
                NonQryComm.CommandType = CommandType.Text;
                NonQryComm.CommandTimeout = defaultTimeout;
                StoredProc = new OracleCommand();
                StoredProc.CommandType = CommandType.StoredProcedure;
            }
            else if (MainVar.cDB_TYPE == "MYSQL")
            {
                DBCon = new MySqlConnection();
                DBAdap = new MySqlDataAdapter();
                DBDS = new DataSet();
                DBAdap.SelectCommand = new MySqlCommand();
                DBAdap.SelectCommand.CommandTimeout = defaultTimeout;
                NonQryComm = new MySqlCommand();
                NonQryComm.CommandType = CommandType.Text;
                NonQryComm.CommandTimeout = defaultTimeout;
                StoredProc = new MySqlCommand();
                StoredProc.CommandType = CommandType.StoredProcedure;
            }
            else
            {
                DBCon = new OleDbConnection();
                DBAdap = new OleDbDataAdapter();
                DBDS = new DataSet();
                DBAdap.SelectCommand = new OleDbCommand();
                DBAdap.SelectCommand.CommandTimeout = defaultTimeout;
                NonQryComm = new OleDbCommand();
                NonQryComm.CommandType = CommandType.Text;
                NonQryComm.CommandTimeout = defaultTimeout;
                StoredProc = new OleDbCommand();
                StoredProc.CommandType = CommandType.StoredProcedure;
            }
        }

        /// <summary>
        /// Every connect path reads the string from MainVar.ConStr at connect time, so a change
        /// there takes effect on the next Connect.
        /// </summary>
        public string GetConnStr()
        {
            return MainVar.ConStr;
        }

        /// <summary>
        /// Returns true at once when already open. Otherwise it attaches all three shared commands
        /// to the connection before opening it, because the commands are created without one. On
        /// failure the exception text goes to Err.ShowError and the result is false.
        /// </summary>
        public bool Connect()
        {
            if (DBCon.State == ConnectionState.Open) return true;

            DBCon.ConnectionString = GetConnStr();

            DBAdap.SelectCommand.Connection = DBCon;
            NonQryComm.Connection = DBCon;
            StoredProc.Connection = DBCon;
            try
            {
                DBCon.Open();
                return true;
            }
            catch (Exception connException)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmCantConnect, connException.ToString());
                return false;
            }
        }

        /// <summary>Connects with MainVar.ConStr (every caller passes null).</summary>
        public bool Connect(string conStr)
        {
            return Connect();
        }

        /// <summary>
        /// Rebuilds all provider objects through Init before opening. As a result, the select
        /// command's timeout becomes MainVar.CommandTimeout even on a DM built with its own
        /// timeout, and DBDS becomes a new DataSet. Failure returns false with the exception
        /// message in exStr instead of calling Err.ShowError.
        /// </summary>
        public bool ConnectWithoutMessage(out string exStr)
        {
            Init(MainVar.CommandTimeout);

            DBCon.ConnectionString = GetConnStr();

            DBAdap.SelectCommand.Connection = DBCon;
            NonQryComm.Connection = DBCon;
            StoredProc.Connection = DBCon;
            try
            {
                DBCon.Open();
                exStr = "";
                return true;
            }
            catch (Exception connException)
            {
                exStr = connException.Message;
                return false;
            }
        }

        /// <summary>
        /// Closes the connection, empties its connection string, and releases provider pools. Any
        /// exception along the way is swallowed, so this can be called on a connection that is
        /// already broken.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                DBCon.Close();
                DBCon.ConnectionString = "";
                // For PG the Npgsql pool is cleared, and for ORA nothing is released. Every other
                // type, MYSQL included, goes to OleDbConnection.ReleaseObjectPool.
                if (MainVar.cDB_TYPE == "PG")
                    NpgsqlConnection.ClearPool((Npgsql.NpgsqlConnection)DBCon);
                else if (MainVar.cDB_TYPE == "ORA")
                { }
                else
                    OleDbConnection.ReleaseObjectPool();
            }
            catch { } // NOP
        }

        /// <summary>
        /// Binds the new transaction to the three shared commands only. Commands made through
        /// getNewDbCommand (Select, BytesToBlob, the blob helpers) are not given it.
        /// </summary>
        public void StartTransaction()
        {
            Tran = DBCon.BeginTransaction();
            DBAdap.SelectCommand.Transaction = Tran;
            NonQryComm.Transaction = Tran;
            StoredProc.Transaction = Tran;
        }

        /// <summary>
        /// Commits the transaction from StartTransaction and disposes it.
        /// </summary>
        public void CommitTransaction()
        {
            // On PG a literal COMMIT goes through ExecCommand before Tran.Commit. A failure of
            // Tran.Commit is then swallowed for PG only; every other type disposes the transaction
            // and rethrows.
            if (MainVar.cDB_TYPE == "PG")
                ExecCommand("COMMIT;");

            try
            {
                Tran.Commit();
            }
            catch
            {
                if (MainVar.cDB_TYPE != "PG")
                {
                    Tran.Dispose();
                    throw;
                }
            }
            Tran.Dispose();
        }

        /// <summary>
        /// On PG a literal ROLLBACK is sent first, even when Tran is null. An error from
        /// Tran.Rollback is ignored, and the transaction is disposed either way.
        /// </summary>
        public void RollbackTransaction()
        {
            if (MainVar.cDB_TYPE == "PG")
                ExecCommand("ROLLBACK;");
            if (Tran == null)
                return;
            try
            {
                Tran.Rollback();
            }
            catch { }
            Tran.Dispose();
        }

        /// <summary>
        /// Returns true straight away while the connection reports Open. Otherwise it runs a
        /// trivial select under the instance lock. Only when that yields nothing, including on any
        /// exception, does it disconnect and reconnect through ConnectWithoutMessage.
        /// </summary>
        private bool TestConnect() // стабилизация соединения
        {
            if (DBCon.State == ConnectionState.Open)
                return true;

            bool fl = true;
            string cnt = "";
            // The probe overwrites DBAdap.SelectCommand.CommandText, so it takes the same lock as
            // the query helpers that share that command.
            lock (this)
            {
                try
                {
                    if (MainVar.cDB_TYPE.StartsWith("ORA"))
                        DBAdap.SelectCommand.CommandText = "select 1 from dual";
                    else
                        DBAdap.SelectCommand.CommandText = "select 1";

                    cnt = DBAdap.SelectCommand.ExecuteScalar().ToString();
                }
                catch { }
            }

            // An empty cnt means the probe failed or returned nothing. A successful probe (for
            // example "1") returns true without reconnecting.
            if (cnt == "")
            {
                Disconnect();

                string exStr;
                fl = ConnectWithoutMessage(out exStr);
                if (!fl)
                {
                    Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmConnectLost, exStr);
                    // When reconnection fails, the error goes to Err.ShowError, the application is
                    // told to exit, and false is still returned to the caller.
                    System.Windows.Forms.Application.Exit();                    
                }
            }
            
            return fl;
        }

        #region Query operators

        /// <summary>
        /// Runs through ExecQry with the wait cursor and error reporting on, into a throwaway
        /// DataSet. It returns that table, or null on failure.
        /// </summary>
        public DataTable ExecQry(string SqlStr, params object[] args)
        {
            // The tick count only names the table inside the private DataSet, so it never has to
            // match anything outside this call.
            string tmpAlias = DateTime.Now.Ticks.ToString();
            DataSet tmpDs = new DataSet();
            if (ExecQry(tmpDs, tmpAlias, SqlStr, true, args))
                return tmpDs.Tables[tmpAlias];
            return null;
        }
        /// <summary>
        /// Same as ExecQry(string) but with errors ignored (FullIgnor), so a failed query just
        /// yields null.
        /// </summary>
        public DataTable ExecQryNE(string SqlStr, bool isCursor, params object[] args)
        {
            string tmpAlias = DateTime.Now.Ticks.ToString();
            DataSet tmpDs = new DataSet();
            if (ExecQryNE(tmpDs, tmpAlias, SqlStr, isCursor, args))
                return tmpDs.Tables[tmpAlias];
            return null;
        }
        public DataTable ExecQryNE(string SqlStr, params object[] args)
        {
            string tmpAlias = DateTime.Now.Ticks.ToString();
            DataSet tmpDs = new DataSet();
            if (ExecQryNE(tmpDs, tmpAlias, SqlStr, false, args))
                return tmpDs.Tables[tmpAlias];
            return null;
        }
        public bool ExecQry(DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            return ExecQry(DS, Alias, SqlStr, true, true, args);
        }
        public bool ExecQryNE(DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            return ExecQry(DS, Alias, SqlStr, true, false, args);
        }
        public bool ExecQry(DataSet DS, string Alias, string SqlStr, bool isCursor, params object[] args)
        {
            return ExecQry(DS, Alias, SqlStr, isCursor, true, args);
        }
        public bool ExecQryNE(DataSet DS, string Alias, string SqlStr, bool isCursor, params object[] args)
        {
            return ExecQry(DS, Alias, SqlStr, isCursor, false, args);
        }
        /// <summary>
        /// Maps the boolean to an ExceptionAction: true becomes ShowWindow, false becomes
        /// FullIgnor. ThrowException is reachable only by calling ExecQryCommon directly.
        /// </summary>
        public bool ExecQry(DataSet DS, string Alias, string SqlStr, bool isCursor, bool isExcept, params object[] args)
        {
            return ExecQryCommon(DS, Alias, SqlStr, isCursor, isExcept ? DM.ExceptionAction.ShowWindow : DM.ExceptionAction.FullIgnor, args);
        }
        /// <summary>
        /// What ExecQryCommon does with a DbException: FullIgnor returns false silently, ShowWindow
        /// passes the SQL and error to Err.ShowError and returns false, ThrowException rethrows.
        /// </summary>
        public enum ExceptionAction
        {
            FullIgnor, ShowWindow, ThrowException
        }

        /// <summary>
        /// Fills DBDS under the instance lock, then copies the table named Alias into the caller's
        /// DataSet, so the caller never holds DBDS itself. Only DbException is handled by isExcept;
        /// any other exception propagates, and the finally block still restores the cursor.
        /// </summary>
        public bool ExecQryCommon(DataSet DS, string Alias, string SqlStr, bool isCursor, DM.ExceptionAction isExcept, params object[] args)
        {
            if (!TestConnect()) return false;

            string exScr = SqlStr;

            // string.Format runs only when arguments are given, so SQL with literal braces (for
            // example JSON) can be passed unformatted when args is empty.
            if (args != null && args.Length > 0)
                exScr = string.Format(SqlStr, args);

            Cursor oldCursor = null;
            try
            {
                if (isCursor)
                {
                    oldCursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                }

                lock (this)
                {
                    // Reset drops the tables left by the previous query, so Fill always creates
                    // Alias fresh instead of appending rows to an old table.
                    DBDS.Reset();
                    DBAdap.SelectCommand.CommandText = exScr;
                    ((DbDataAdapter)DBAdap).Fill(DBDS, Alias);
                    // Clearing a bound table may run a query of a grid's event on this DM (DBDS anew).
                    DataTable filled = DBDS.Tables[Alias];
                    // With a null DS the rows stay only in DBDS and the method still returns true.
                    if (DS != null)
                    {
                        if (!DS.Tables.Contains(Alias))
                            DS.Tables.Add(filled.Clone());
                        else
                            DS.Tables[Alias].Clear();
                        // A new alias gets an empty clone of the filled table's schema. An
                        // existing alias is cleared and keeps its own schema. Either way, Load
                        // copies the rows in through a reader over the filled table.
                        DS.Tables[Alias].Load(filled.CreateDataReader());
                    }
                }
                return true;
            }
            catch (DbException ex)
            {
                switch (isExcept)
                {
                    case DM.ExceptionAction.ShowWindow:
                        Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmNoExecSQL, "SqlStr: " + exScr + "\r\nError: " + ex);
                        break;
                    case DM.ExceptionAction.ThrowException:
                        throw ex;
                }
                return false;
            }
            finally
            {
                if (isCursor)
                    Cursor.Current = oldCursor;
            }
        }
        /// <summary>
        /// GetSQL has already applied args to the stored text, so the result goes to ExecQry with
        /// no arguments and is not formatted a second time.
        /// </summary>
        public bool ExecQryN(DataSet DS, string Alias, int SqlNum, params object[] args)
        {
            string qst = GetSQL(SqlNum, args);
            return ExecQry(DS, Alias, qst);
        }
        /// <summary>
        /// Reads only the first row, keyed by column name without regard to case. No row gives an
        /// empty dictionary. Two columns whose names differ only in case make Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, object> GetDictionary(string SqlStr)
        {
            IDataReader dr = Select(SqlStr);
            Dictionary<string, object> dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (dr.Read())
            {
                for (int i = 0; i < dr.FieldCount; i++)
                    dict.Add(dr.GetName(i), dr.GetValue(i));
            }
            dr.Close();
            return dict;
        }
        public string GetString(string SqlStr, params object[] args)
        {
            return GetString(true, SqlStr, args);
        }
        /// <summary>
        /// The text is always passed through string.Format, even with no args, so literal braces in
        /// SqlStr must be doubled.
        /// </summary>
        public string GetString(bool showerrors, string SqlStr, params object[] args)
        {
            if (!TestConnect()) return "";
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText = string.Format(SqlStr, args);
                    // No row makes ExecuteScalar return null, and the ToString call then lands in
                    // the catch below. A DBNull value gives an empty string.
                    return DBAdap.SelectCommand.ExecuteScalar().ToString();
                }
                catch (Exception ex)
                {
                    if (showerrors)
                        Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cError + " GetString!", "SqlStr: " + DBAdap.SelectCommand.CommandText + "\r\nError: " + ex);
                    return "";
                }
            }
        }
        /// <summary>
        /// Returns an empty string for a null or DBNull result and for any failure, with no
        /// message.
        /// </summary>
        public string GetStringNE(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return "";
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText = string.Format(SqlStr, args);
                    object res = DBAdap.SelectCommand.ExecuteScalar();
                    if (res == null || res is System.DBNull)
                        return string.Empty;
                    else
                        return res.ToString();
                }
                catch
                {
                    return "";
                }
            }
        }
        public object GetObject(string SqlStr, params object[] args)
        {
            return GetObject(true, SqlStr, args);
        }
        /// <summary>
        /// Returns the provider's raw object, which can be DBNull. Null comes back both on failure
        /// and when the query yields no row.
        /// </summary>
        public object GetObject(bool showErrors, string SqlStr, params object[] args)
        {
            if (!TestConnect()) return null;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    return DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    if (showErrors)
                        Err.ShowError(Properties.CommonResource.cError,
                            Properties.CommonResource.cError + " GetObject!",
                            "SqlStr: " + DBAdap.SelectCommand.CommandText +
                            "\r\nError: " + ex.Message);
                    return null;
                }
            }
        }
        /// <summary>
        /// No catch: any database or format error propagates to the caller, and nothing goes to
        /// Err.ShowError.
        /// </summary>
        public object GetObjectEx(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return null;
            lock (this)
            {
                DBAdap.SelectCommand.CommandText =
                    string.Format(SqlStr, args);
                return DBAdap.SelectCommand.ExecuteScalar();
            }
        }
        /// <summary>
        /// Wraps the caller's query in an exists test, so the server stops at the first matching
        /// row and returns 1 or 0.
        /// </summary>
        public bool Exists(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return false;
            object rezult;
            lock (this)
            {
                try
                {
                    // PG and MS accept a select without a from clause; ORA variants and MYSQL use
                    // dual. Any other database type returns false without running a query.
                    if (MainVar.cDB_TYPE == "PG" || MainVar.cDB_TYPE == "MS")
                        DBAdap.SelectCommand.CommandText = string.Format("select count(*) where exists ({0})", string.Format(SqlStr, args));
                    else if (MainVar.cDB_TYPE.StartsWith("ORA") || MainVar.cDB_TYPE == "MYSQL")
                        DBAdap.SelectCommand.CommandText = string.Format("select count(*) from dual where exists ({0})", string.Format(SqlStr, args));
                    else
                        return false;

                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " Exists!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText + "\r\nError: " + ex);
                    return false;
                }
            }

            // A null or empty result counts as not existing.
            if (rezult == null || rezult.ToString() == "") return false;
            return int.Parse(rezult.ToString()) > 0;
        }
        /// <summary>
        /// Error or lost connection returns -1 and an empty result returns 0, so a stored -1 or 0
        /// cannot be told apart from those cases.
        /// </summary>
        public int GetNumber(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetNumber!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return -1;
                }
            }


            if (rezult == null || rezult.ToString() == "") return 0;
            // Points are turned into commas before int.Parse, which then parses with the thread's
            // current culture.
            return int.Parse(rezult.ToString().Replace('.', ','));
        }
        /// <summary>
        /// Every kind of failure, and an empty or null result, comes back as int.MinValue, with no
        /// message.
        /// </summary>
        public int GetNumberNE(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return int.MinValue;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText = string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch
                {
                    return int.MinValue;
                }
            }

            if (rezult == null || rezult.ToString() == "")
                return int.MinValue;
            else
                return int.Parse(rezult.ToString().Replace('.', ','));
        }
        /// <summary>
        /// Same contract as GetNumberNE but returns long, with long.MinValue standing for failure
        /// or an empty result.
        /// </summary>
        public long GetLongNE(string SqlStr, params object[] args)
        {
            if (!TestConnect())
                return long.MinValue;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText = string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch
                {
                    return long.MinValue;
                }
            }
            return rezult == null || rezult.ToString() == "" ? long.MinValue : long.Parse(rezult.ToString().Replace('.', ','));
        }
        /// <summary>
        /// With inIsManual true the int.MinValue marker from GetNumberNE is returned as is.
        /// Otherwise that marker becomes an exception carrying dmNoDBConnecting, so a genuine empty
        /// result is reported the same way as a lost connection.
        /// </summary>
        public int GetNumberBis(string SqlStr, bool inIsManual, params object[] args)
        {
            int rez = GetNumberNE(SqlStr, args);
            if (inIsManual) return rez;
            if (rez == int.MinValue)
                throw new Exception(Properties.CommonResource.dmNoDBConnecting);
            else
                return rez;
        }
        /// <summary>
        /// Returns -1 on error and 0 on an empty result.
        /// </summary>
        public float GetFloat(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetFloat!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return -1;
                }
            }

            if (rezult == null || rezult.ToString() == "") return 0;

            // Unlike the GetDouble family, the text is parsed with the thread's culture as is,
            // with no change to the decimal separator.
            return float.Parse(rezult.ToString());
        }
        /// <summary>
        /// Returns -1 on error and 0 on an empty result. Otherwise it parses the text with a point
        /// as decimal separator.
        /// </summary>
        public double GetDouble(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetDouble!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return -1;
                }
            }

            if (rezult == null || rezult.ToString() == "") return 0;
            // The modified culture is assigned to the current thread and stays in force after the
            // method returns. It affects later parsing and formatting on that thread, including
            // GetFloat and GetNumber.
            System.Globalization.CultureInfo ci =
                (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            return double.Parse(rezult.ToString().Replace(',', '.'));
        }
        /// <summary>
        /// Like GetDouble, but failure gives NaN and an empty result gives negative infinity, so
        /// neither can be confused with a real -1 or 0.
        /// </summary>
        public double GetDoubleV2(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetDouble!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return double.NaN;
                }
            }

            // For "12,5" the comma becomes a point and the result is 12.5. The thread culture set
            // just below guarantees that the point is read as the decimal mark.
            if (rezult == null || rezult.ToString() == "") return double.NegativeInfinity;
            System.Globalization.CultureInfo ci =
                (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            return double.Parse(rezult.ToString().Replace(',', '.'));
        }
        /// <summary>
        /// Like GetDouble without a message: -1 on any failure, 0 on an empty result. It changes
        /// the thread culture the same way.
        /// </summary>
        public double GetDoubleNE(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch
                {
                    return -1;
                }
            }

            if (rezult == null || rezult.ToString() == "")
                return 0;
            System.Globalization.CultureInfo ci =
                (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            return double.Parse(rezult.ToString().Replace(',', '.'));
        }
        /// <summary>
        /// Returns NaN for a lost connection, a query error and an empty result alike.
        /// </summary>
        public double GetDoubleNEv2(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return double.NaN;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText = string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch
                {
                    return double.NaN;
                }
            }

            if (rezult == null || rezult.ToString() == "")
                return double.NaN;
            System.Globalization.CultureInfo ci =
                (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            return double.Parse(rezult.ToString().Replace(',', '.'));
        }
        /// <summary>
        /// Returns DateTime.MinValue on error, on no row and on DBNull.
        /// </summary>
        public DateTime GetDateTime(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return DateTime.MinValue;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                    // A provider that already returns DateTime is passed through untouched. Only
                    // other types go through DateTime.Parse with the current culture.
                    if (rezult is DateTime)
                        return (DateTime)rezult;
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetDateTime!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return DateTime.MinValue;
                }
            }

            if (rezult == null || rezult.ToString() == "") return DateTime.MinValue;
            return DateTime.Parse(rezult.ToString());
        }
        /// <summary>
        /// Same as GetDateTime, but a query error returns DateTime.MinValue with no message.
        /// </summary>
        public DateTime GetDateTimeNE(string SqlStr, params object[] args)
        {
            if (!TestConnect()) return DateTime.MinValue;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        string.Format(SqlStr, args);
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                    if (rezult is DateTime)
                        return (DateTime)rezult;
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }

            if (rezult == null || rezult.ToString() == "")
                return DateTime.MinValue;
            else
                return DateTime.Parse(rezult.ToString());
        }
        /// <summary>
        /// Returns one more than the largest positive value of Field in Tab, or 1 when there is
        /// none. The field and table names are pasted into the SQL text as given.
        /// </summary>
        public int GetMaxInt(string Field, string Tab)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    // With values 3, 41 and -5 in Field, only 3 and 41 pass the filter and the
                    // result is 42. On an empty table coalesce turns null into 0, giving 1.
                    DBAdap.SelectCommand.CommandText = "select coalesce(max(" + Field + "), 0)+1 as t from " + Tab + " where " + Field + ">0";
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetMaxInt!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText + 
                        "\r\nError: " + ex);
                    return -1;
                }
            }
            // An empty text result falls back to 1, matching the empty-table case of the SQL.
            if (rezult.ToString() == "") return 1;

            return int.Parse(rezult.ToString());
        }
        /// <summary>
        /// Same as GetMaxInt but parses the result as long, for keys beyond the int range.
        /// </summary>
        public long GetMaxLong(string Field, string Tab)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        "select coalesce(max(" + Field + "), 0)+1 as t from " + Tab +
                        " where " + Field + ">0";
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetMaxInt!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return -1;
                }
            }

            if (rezult.ToString() == "") return 1;
            return long.Parse(rezult.ToString());
        }
        /// <summary>
        /// Only values strictly between 0 and Limit count. With Limit 1000 and values 5, 999 and
        /// 1500, the result is 1000.
        /// </summary>
        public int GetMaxIntLimit(string Field, string Tab, int Limit)
        {
            if (!TestConnect()) return -1;
            object rezult;
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        "select coalesce(max(" + Field + "), 0)+1 as t from " + Tab +
                        " where " + Field + ">0 and " + Field + "<" + Limit.ToString();
                    rezult = DBAdap.SelectCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetMaxInt!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return -1;
                }
            }

            if (rezult.ToString() == "") return 1;
            return int.Parse(rezult.ToString());
        }

        /// <summary>
        /// Shows errors from the procedure call through Err.ShowError.
        /// </summary>
        public string ExecProc(int SqlRef, params object[] args)
        {
            return ExecProc(true, SqlRef, args);
        }
        /// <summary>
        /// Looks up the dispatch statement stored in sqlqry as sql_id 0 for the current database
        /// type and runs it with the request number and a packed parameter string. The result is
        /// the procedure's text reply, "NO" when the connection or the call fails, or "Proc not
        /// found!" when no dispatch statement is stored.
        /// </summary>
        public string ExecProc(bool showerrors, int SqlRef, params object[] args)
        {
            if (!TestConnect()) return "NO";

            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The lookup goes through GetString, so a lookup error is passed to Err.ShowError
                // whatever showerrors says.
                string tmpStr = GetString("select sql_str from sqlqry where sql_id=0 and sql_type='{0:G}'", MainVar.cDB_TYPE);

                if (tmpStr == "")
                    return "Proc not found!";

                // Each non-null argument is wrapped in braces, and an empty string becomes {null}.
                // Null arguments are skipped. Arguments (5, "", "x") pack to "{5}{null}{x}".
                string tmpPrm = "";
                foreach (object o in args)
                {
                    if (o != null)
                    {
                        if (o.ToString() == "")
                            tmpPrm = tmpPrm + "{null}";
                        else
                            tmpPrm = tmpPrm + "{" + (o == null ? null : o.ToString()) + "}";
                    }
                }

                // When the stored text contains "select" in any case, it is treated as a format
                // string. {0} takes SqlRef and {1} takes the packed parameters with single quotes
                // doubled, and the whole statement runs as a scalar query.
                if (tmpStr.ToLower().IndexOf("select") != -1)
                {
                    return GetString(showerrors, tmpStr, SqlRef, tmpPrm.Replace("'", "''"));
                }
                else
                {
                    lock (this)
                    {
                        StoredProc.CommandText = tmpStr;
                        StoredProc.Parameters.Clear();

                        // ORA gets Oracle parameters and every other type gets OleDb parameters,
                        // all three named sql_ref, params and res. res is a 1000-character output
                        // that carries the reply.
                        if (MainVar.cDB_TYPE == "ORA")
                        {
                            StoredProc.Parameters.Add(new OracleParameter("sql_ref", OracleDbType.Int32));
                            StoredProc.Parameters.Add(new OracleParameter("params", OracleDbType.Varchar2, 1000));
                            StoredProc.Parameters.Add(new OracleParameter("res", OracleDbType.Varchar2, 1000, ParameterDirection.Output, false, 0, 0, null, DataRowVersion.Default, null));
                        }
                        else
                        {
                            StoredProc.Parameters.Add(new OleDbParameter("sql_ref", OleDbType.Integer));
                            StoredProc.Parameters.Add(new OleDbParameter("params", OleDbType.VarChar, 1000));
                            StoredProc.Parameters.Add(new OleDbParameter("res", OleDbType.VarChar, 1000, ParameterDirection.Output, false, 0, 0, null, DataRowVersion.Default, null));
                        }

                        ((DbCommand)StoredProc).Parameters["sql_ref"].Value = SqlRef;
                        ((DbCommand)StoredProc).Parameters["params"].Value = tmpPrm;
                        // UpdateRowSource.None stops the command from trying to copy output values
                        // back into a DataRow, since no row is involved.
                        StoredProc.UpdatedRowSource = UpdateRowSource.None;
                        try
                        {
                            StoredProc.ExecuteNonQuery();
                            return ((DbCommand)StoredProc).Parameters["res"].Value.ToString();
                        }
                        catch (Exception ex)
                        {
                            if (showerrors)
                                Err.ShowError(Properties.CommonResource.cError,
                                                Properties.CommonResource.cError + " ExecProc!",
                                                "SqlStr: " + tmpStr + "\r\nError: " + ex);
                            return "NO";
                        }
                    }
                }
            }
            catch (Exception f)
            {
                throw (f);
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }
        /// <summary>
        /// Casts the enum to its integer value, so each SQL member must hold the same number as the
        /// matching request in the stored procedure.
        /// </summary>
        public string ExecProc(SQL SqlRef, params object[] args)
        {
            int res = (int)SqlRef;

            return ExecProc(res, args);
        }
        /// <summary>
        /// Despite the suffix, errors are not swallowed: with showError false, ExecCommand rethrows
        /// the exception.
        /// </summary>
        public bool ExecCommandNE(string SqlStr, params object[] args)
        {
            return ExecCommand(false, SqlStr, args);
        }
        public bool ExecCommand(string SqlStr, params object[] args)
        {
            return ExecCommand(true, SqlStr, args);
        }

        /// <summary>
        /// Execute non-query command
        /// </summary>
        public bool ExecCommand(bool showError, string SqlStr, params object[] args)
        {
            // Returns false when the connection cannot be restored. On failure it either passes
            // the error to Err.ShowError and returns false (showError true) or rethrows (showError
            // false).
            if (!TestConnect()) return false;
            string tmpStr = "";
            // With no arguments the text is used verbatim, so braces in it need no escaping. With
            // arguments it goes through string.Format.
            if (args.Length == 0) tmpStr = SqlStr;
            else tmpStr = string.Format(SqlStr, args);
            FormatSql(ref tmpStr);
            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                lock (this)
                {
                    // Reapplied on every call, so a DM with its own timeout keeps it even after
                    // ConnectWithoutMessage has rebuilt the command with the global value.
                    NonQryComm.CommandTimeout = customTimeout ?? MainVar.CommandTimeout;
                    NonQryComm.CommandText = tmpStr;
                    NonQryComm.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " ExecCommand!",
                        "SqlStr: " + tmpStr + "\r\nError: " + ex);
                }
                else
                {
                    throw;
                }

                return false;
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }
        /// <summary>
        /// For ORA, carriage returns are removed so that CRLF line breaks become LF only. Other
        /// types are left unchanged.
        /// </summary>
        private void FormatSql(ref string sql)
        {
            if (MainVar.cDB_TYPE == "ORA")
                sql = sql.Replace("\r", "");
        }
        /// <summary>
        /// Turns an empty string into the SQL keyword null for building statement text. Any other
        /// value, including null, is returned unchanged.
        /// </summary>
        public string CheckNull(string dt)
        {
            if (dt == "")
                return "null";
            else
                return dt;
        }

        /// <summary>
        /// Fetches the SQL text stored in sqlqry for this id and the current database type, then
        /// applies args with string.Format. Both a missing row and an error return an empty string
        /// after a call to Err.ShowError.
        /// </summary>
        public string GetSQL(int sql_ind, params object[] args)
        {
            if (!TestConnect()) return "";
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        "select sql_str from sqlqry " +
                        "where sql_id=" + sql_ind.ToString() +
                        " and sql_type='" + MainVar.cDB_TYPE + "'";
                    object Res = DBAdap.SelectCommand.ExecuteScalar();
                    if (Res != null)
                        return string.Format(Res.ToString(), args);
                    else
                    {
                        Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmSQLNotFound + sql_ind.ToString(), "");
                        return "";
                    }
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetSQL!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return "";
                }
            }
        }
        /// <summary>
        /// Returns the stored text without formatting, so its placeholders stay in place for a
        /// later string.Format by the caller.
        /// </summary>
        public string GetSQL(int sql_ind)
        {
            if (!TestConnect()) return "";
            lock (this)
            {
                try
                {
                    DBAdap.SelectCommand.CommandText =
                        "select sql_str from sqlqry " +
                        "where sql_id=" + sql_ind.ToString() +
                        " and sql_type='" + MainVar.cDB_TYPE + "'";
                    object Res = DBAdap.SelectCommand.ExecuteScalar();
                    if (Res != null)
                        return Res.ToString();
                    else
                    {
                        Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmSQLNotFound + sql_ind.ToString(), "");
                        return "";
                    }
                }
                catch (Exception ex)
                {
                    Err.ShowError(Properties.CommonResource.cError,
                        Properties.CommonResource.cError + " GetSQL!",
                        "SqlStr: " + DBAdap.SelectCommand.CommandText +
                        "\r\nError: " + ex);
                    return "";
                }
            }
        }

        /// <summary>
        /// Goes through GetObjectEx, so database errors propagate. string does not implement
        /// IFormattable, so the S in {0:S} has no effect on the value. No row gives null; a DBNull
        /// value gives an empty string.
        /// </summary>
        public string GetParamStr(string ParamName)
        {
            object ret = GetObjectEx("select Val from t_SysParam where ParamName='{0:S}'", ParamName);
            if (ret == null)
                return null;
            else
                return ret.ToString();
        }

        #endregion

        #region NewDb funcs

        /// <summary>
        /// Creates an unopened connection of the provider for the current MainVar.cDB_TYPE,
        /// independent of this instance's DBCon. Any type other than PG, ORA and MYSQL gets OleDb.
        /// </summary>
        public static IDbConnection getNewDbConnection(string conStr)
        {
            if (MainVar.cDB_TYPE == "PG")
                return new NpgsqlConnection(conStr);
            else if (MainVar.cDB_TYPE == "ORA")
                return new OracleConnection(conStr);
            else if (MainVar.cDB_TYPE == "MYSQL")
                return new MySqlConnection(conStr);
            else
                return new OleDbConnection(conStr);
        }

        /// <summary>
        /// Same choice of provider as getNewDbConnection, but driven by the given type, so a
        /// connection to another kind of database can be made.
        /// </summary>
        public static IDbConnection getNewDbConnectionByType(string dbType, string conStr)
        {
            if (dbType == "PG")
                return new NpgsqlConnection(conStr);
            else if (dbType == "ORA")
                return new OracleConnection(conStr);
            else if (dbType == "MYSQL")
                return new MySqlConnection(conStr);
            else
                return new OleDbConnection(conStr);
        }

        /// <summary>
        /// The connection is cast to the provider chosen by MainVar.cDB_TYPE, so a connection of
        /// another provider makes the cast throw InvalidCastException.
        /// </summary>
        public static IDbCommand getNewDbCommand(string query, IDbConnection con)
        {
            if (MainVar.cDB_TYPE == "PG")
                return new NpgsqlCommand(query, (NpgsqlConnection)con);
            else if (MainVar.cDB_TYPE == "ORA")
                return new OracleCommand(query, (OracleConnection)con);
            else if (MainVar.cDB_TYPE == "MYSQL")
                return new MySqlCommand(query, (MySqlConnection)con);
            else
                return new OleDbCommand(query, (OleDbConnection)con);
        }

        public static IDbCommand getNewDbCommand(string query, IDbConnection con, string dbType)
        {
            if (dbType == "PG")
                return new NpgsqlCommand(query, (NpgsqlConnection)con);
            else if (dbType == "ORA")
                return new OracleCommand(query, (OracleConnection)con);
            else if (dbType == "MYSQL")
                return new MySqlCommand(query, (MySqlConnection)con);
            else
                return new OleDbCommand(query, (OleDbConnection)con);
        }

        /// <summary>
        /// Returns a command with no connection or text. The caller must set both before executing
        /// it.
        /// </summary>
        public static IDbCommand getNewDbCommand()
        {
            if (MainVar.cDB_TYPE == "PG")
                return new NpgsqlCommand();
            else if (MainVar.cDB_TYPE == "ORA")
                return new OracleCommand();
            else if (MainVar.cDB_TYPE == "MYSQL")
                return new MySqlCommand();
            else
                return new OleDbCommand();
        }

        public IDataReader Select(string query)
        {
            return Select(query, true);
        }

        /// <summary>
        /// Uses a new command on DBCon with a fixed 120-second timeout rather than the instance's
        /// timeout, and without the transaction from StartTransaction. With showError false the
        /// exception is rethrown, which SelectNE relies on.
        /// </summary>
        public IDataReader Select(string query, bool showError)
        {
            if (!TestConnect()) return null;
            lock (this)
            {
                IDbCommand cmd = getNewDbCommand(query, DBCon);
                cmd.CommandTimeout = 120;//2 minutes
                try
                {
                    // Read at once (as the older Npgsql's preloaded readers did), so the connection is free
                    // for the queries a caller runs while it goes through the rows.
                    DataTable rows = new DataTable();
                    using (IDataReader reader = cmd.ExecuteReader())
                        rows.Load(reader);
                    // The returned DataTableReader reads from memory. Closing it does not touch
                    // the connection, and the instance lock is released before the caller reads
                    // any rows.
                    return rows.CreateDataReader();
                }
                catch (Exception ex)
                {
                    if (showError)
                        Err.ShowError(Properties.CommonResource.cError,
                            Properties.CommonResource.cError + " Select!",
                            "SqlStr: " + query + "\r\nError: " + ex);
                    else
                        throw;

                    return null;
                }
            }
        }

        /// <summary>As Select, but a failed query comes back as null without a message.</summary>
        public IDataReader SelectNE(string query)
        {
            try
            {
                return Select(query, false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compares table and schema names without regard to case. ORA reads all_tables by owner;
        /// other types read information_schema.tables. A failed count (int.MinValue) reports the
        /// table as missing.
        /// </summary>
        public bool IsTableExists(string table, string schema)
        {
            if (MainVar.cDB_TYPE == "ORA")
                return GetNumberNE("select count(*) from all_tables where lower(table_name)=lower('{0}') and lower(owner)=lower('{1}')", table, schema) > 0;
            return GetNumberNE("select count(*) from information_schema.tables where lower(table_name)=lower('{0}') and lower(table_schema)=lower('{1}')", table, schema) > 0;
        }

        /// <summary>The next value of a sequence; where the database has no such sequence, max(field) + 1 of the table.</summary>
        public int GetNextIdFromSequence(string seqName, string tabName, string fName)
        {
            // PG looks for a sequence in pg_class by its lower-cased name, and ORA looks in
            // user_sequences by its upper-cased name. When the sequence is not found, and on every
            // other database type, GetMaxInt computes max(fName)+1 instead.
            if (MainVar.cDB_TYPE == "PG" && GetNumberNE("select count(*) from pg_class where relkind='S' and relname=lower('{0}')", seqName) > 0)
                return GetNumber("select nextval('{0}')", seqName.ToLower());
            if (MainVar.cDB_TYPE == "ORA" && GetNumberNE("select count(*) from user_sequences where sequence_name=upper('{0}')", seqName) > 0)
                return GetNumber("select {0}.nextval from dual", seqName);
            return GetMaxInt(fName, tabName);
        }

        #endregion NewDb funcs
        
        /// <summary>
        /// Builds a call of fUpdate_Gr30 through MainVar.MakeExecSQL with the feeder id and both
        /// bounds formatted by MainVar.cDTime. It shows the wait cursor while it runs. Database
        /// errors are already reported inside ExecCommand, and the catch here handles anything
        /// else.
        /// </summary>
        public void CopyGrToGr30(int idFider, DateTime dtStart, DateTime dtEnd)
        {
            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ExecCommand(MainVar.MakeExecSQL("fUpdate_Gr30", idFider.ToString() +
                    ", '" + dtStart.ToString(MainVar.cDTime) + "', '" + dtEnd.ToString(MainVar.cDTime) + "'"));
            }
            catch (Exception ex)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmDGr30Error, ex.ToString());
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }
        /// <summary>
        /// Uses the day after the latest d_gr timestamp of the feeder as the end bound, and formats
        /// both bounds with MainVar.cDT.
        /// </summary>
        public void CopyGrToGr30(int idFider, DateTime dtStart)
        {
            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // DateTime.MinValue means no rows or a failed query, and in either case nothing is
                // run.
                DateTime dtMaxClose = GetDateTime("select max(dt) from d_gr where idfiders={0}", idFider);
                if (dtMaxClose == DateTime.MinValue) return;
                // A latest reading at 14:30 on some day gives midnight at the start of the
                // following day, so that whole last day is covered.
                dtMaxClose = dtMaxClose.Date.AddDays(1);
                ExecCommand(MainVar.MakeExecSQL("fUpdate_Gr30", idFider.ToString() +
                    ", '" + dtStart.ToString(MainVar.cDT) + "', '" + dtMaxClose.ToString(MainVar.cDT) + "'"));
            }
            catch (Exception ex)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmDGr30Error, ex.ToString());
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }
        /// <summary>
        /// Builds exactly the same fUpdate_Gr30 call as the three-argument CopyGrToGr30, with both
        /// bounds in MainVar.cDTime format.
        /// </summary>
        public void CopyGrToGr30Time(int idFider, DateTime dtStart, DateTime dtEnd)
        {
            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ExecCommand(MainVar.MakeExecSQL("fUpdate_Gr30", idFider.ToString() +
                    ", '" + dtStart.ToString(MainVar.cDTime) + "', '" + dtEnd.ToString(MainVar.cDTime) + "'"));
            }
            catch (Exception ex)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.dmDGr30Error, ex.ToString());
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }
        /// <summary>
        /// Joins the first column of every row with commas. Rows 3 and 7 give "3,7". No rows, or a
        /// failed Select (null), give an empty string.
        /// </summary>
        public string GetStrObjectList(string sql, params object[] args)
        {
            string ret = "";
            IDataReader dr = Select(string.Format(sql, args));
            if (dr != null)
            {
                while (dr.Read())
                    ret += dr[0].ToString() + ",";
                dr.Close();
            }

            // Trim removes the trailing separator. It also removes commas at the very start or end
            // of the first or last value.
            return ret.Trim(',');
        }
        /// <summary>
        /// Loads a picture for each node type except METER from sp_TypeNode and stores it in the
        /// list under the TypeDenom key, replacing any image already held under that key.
        /// </summary>
        public void LoadTreeImg(ImageList il)
        {
            DataSet DS = new DataSet();
            ExecQry(DS, "img", "select * from sp_TypeNode where TypeDenom<>'METER'");
            foreach (DataRow dr in DS.Tables["img"].Rows)
            {
                string img = dr["TypePic"].ToString();
                if (img != "")
                {
                    // TypePic is read as text in steps of three characters, taking two hex digits
                    // from each step. A value of "0A 1B 2C" has 8 characters, so len is 8/3+1 = 3
                    // and the bytes come from offsets 0, 3 and 6.
                    int len = img.Length / 3 + 1;
                    byte[] pic = new byte[len];

                    for (int i = 0; i < len; i++)
                        pic[i] = byte.Parse(img.Substring(i * 3, 2), System.Globalization.NumberStyles.HexNumber);

                    // The stream is left open because Image.FromStream needs its stream for the
                    // lifetime of the image.
                    MemoryStream temp = new MemoryStream(pic);

                    string Denom = dr["TypeDenom"].ToString();
                    il.Images.RemoveByKey(Denom);
                    il.Images.Add(Denom, Image.FromStream(temp));
                }
            }
        }

        /// <summary>
        /// Picks the syntax by Config.Instance.DB_TYPE rather than MainVar.cDB_TYPE. The PG form is
        /// used for every type other than MS, ORA and MYSQL. The result goes through GetDateTime,
        /// so failure yields DateTime.MinValue.
        /// </summary>
        public DateTime GetDBDateTime()
        {
            string sql = "select now()::timestamp without time zone";
            if (Config.Instance.DB_TYPE == "MS") sql = "select GETDATE()";
            else if (Config.Instance.DB_TYPE == "ORA") sql = "select sysdate from dual";
            else if (Config.Instance.DB_TYPE == "MYSQL") sql = "select now()";

            return GetDateTime(sql);
        }
        /// <summary>
        /// Returns true only when the '#'-separated record from t_sysparam (idparam 1500) exists,
        /// has at least 11 fields, and its field 10 timestamp lies within the allowed age of the
        /// database clock, and the requested bit in field 2 is set. Any other outcome returns false
        /// with a message in error for languages uk, en and ru; for any other language error stays
        /// empty.
        /// </summary>
        public bool CheckMasterKeyMask(int maskNum, out string error, int writeStateInterval = 60)
        {
            error = "";
            string cLang = "en";
            try { cLang = Config.Instance.activeLanguage; } catch { }

            try
            {
                DateTime dbDate = GetDBDateTime();
                // Reads the stored text without a message and passes it through Cryptor_AES.Dec.
                // The fields are then taken from what that call returns.
                string MKParam = Cryptor_AES.Dec(GetStringNE("select paramdescr from t_sysparam where idparam=1500"));

                if (string.IsNullOrEmpty(MKParam))
                {
                    if (cLang == "uk")
                        error = "Інформацію про майстер ключ не знайдено в БД";
                    else if (cLang == "en")
                        error = "The Master Key information not found in the database";
                    else if (cLang == "ru")
                        error = "Информация о мастер ключе не найдена в БД";

                    return false;
                }

                // The allowed age is 2100 seconds unless the caller's interval is larger. An
                // interval of 3000 raises the limit to 3060.
                int allowedUpdateSec = 2100; // 35 min
                if (allowedUpdateSec < writeStateInterval) allowedUpdateSec = writeStateInterval + 60; // ~ 1 min

                // check actuality
                string[] resp = MKParam.Split('#');
                // Fewer than 11 fields means the timestamp at index 10 is absent.
                if (resp.Length <= 10)
                {
                    if (cLang == "uk")
                        error = "Не знайдено дату оновлення інформації про майстер ключ в БД. Чи включено ознаку WriteKeyData в основному Requester?";
                    else if (cLang == "en")
                        error = "The date of updating information about the master key was not found in the database. Is the WriteKeyData flag enabled in the main Requester?";
                    else if (cLang == "ru")
                        error = "Не найдена дата обновления информации о мастер ключе в БД. В основном опросчике не включен признак WriteKeyData?";

                    return false;
                }

                DateTime dtDat;
                // The timestamp must match MainVar.cDTime exactly; any other layout is rejected.
                if (!DateTime.TryParseExact(resp[10], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out dtDat))
                {
                    if (cLang == "uk")
                        error = "Невірна дата в інформації про майстер ключ в БД";
                    else if (cLang == "en")
                        error = "Invalid date in the master key information in the database";
                    else if (cLang == "ru")
                        error = "Неверная дата в информации о мастер ключе в БД";

                    return false;
                }

                // The check uses the absolute difference, so a timestamp ahead of the database
                // clock counts the same as one behind it.
                bool inTiming = dbDate > dtDat ? (dbDate - dtDat).TotalSeconds <= allowedUpdateSec : (dtDat - dbDate).TotalSeconds <= allowedUpdateSec;

                // maskNum counts from 1. maskNum 3 tests the bit with value 4 in the unsigned
                // number held in field 2, so a field value of 6 passes and 9 fails.
                if (inTiming)
                {
                    // check mask
                    return ((long)uint.Parse(MKParam.Split('#')[2]) & (1 << (maskNum - 1))) != 0;
                }
                else
                {
                    if (cLang == "uk")
                        error = string.Format("Інформація про майстер ключ не оновлювалася понад {0} сек. Чи запущено основний Requeter?", allowedUpdateSec);
                    else if (cLang == "en")
                        error = string.Format("The master key information has not been updated for more than {0} seconds. Is the main Requester running?", allowedUpdateSec);
                    else if (cLang == "ru")
                        error = string.Format("Информация о мастер ключе не обновлялась более {0} сек. Возможно не запущен основной опросчик?", allowedUpdateSec);
                }

            }
            catch (Exception e)
            {
                // Any exception, including a parse failure of field 2, ends with false and its
                // message in error.
                error = "Exception: " + e.Message;
            }

            return false;
        }

        /// <summary>
        /// Expects sql to hold {0} where the value goes and fills it with the provider's parameter
        /// marker. The command runs on this instance's connection without the shared transaction.
        /// For any type other than PG, MS and ORA nothing is executed.
        /// </summary>
        public void BytesToBlob(string sql, byte[] bytes)
        {
            if (MainVar.cDB_TYPE == "PG")
            {
                // PG binds the bytes as bytea under the named marker :blob.
                NpgsqlCommand cmd = new NpgsqlCommand(string.Format(sql, ":blob"), (NpgsqlConnection)this.DBCon);
                NpgsqlParameter blob_param = new NpgsqlParameter(":blob", NpgsqlDbType.Bytea);
                blob_param.Value = bytes;
                cmd.Parameters.Add(blob_param);

                cmd.ExecuteNonQuery();
            }
            else if (MainVar.cDB_TYPE == "MS")
            {
                // OleDb takes positional ? markers, so the parameter name does not have to appear
                // in the SQL.
                OleDbCommand cmd = new OleDbCommand(string.Format(sql, "?"), this.DBCon as OleDbConnection);
                OleDbParameter blob_param = new OleDbParameter("@BLOBData", OleDbType.LongVarBinary, bytes.Length, ParameterDirection.Input, false, 0, 0, null, DataRowVersion.Current, bytes);
                cmd.Parameters.Add(blob_param);

                cmd.ExecuteNonQuery();
            }
            else if (MainVar.cDB_TYPE == "ORA")
            {
                OracleCommand cmd = new OracleCommand(string.Format(sql, ":clob"), (OracleConnection)this.DBCon);
                OracleParameter blob_param = new OracleParameter(":clob", OracleDbType.Clob);
                // ORA stores the bytes as text in a CLOB, as hex pairs joined by hyphens: bytes 1
                // and 255 become "01-FF".
                blob_param.Value = BitConverter.ToString(bytes);
                cmd.Parameters.Add(blob_param);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The stream is already closed by the stream overload, so the Close here has nothing left
        /// to do.
        /// </summary>
        public void Img2Blob(string path, string sql)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            Img2Blob(fs, Path.GetFileName(path), sql);
            fs.Close();
        }
        /// <summary>
        /// Reads the whole stream from its start and closes it, then writes the bytes through
        /// MainVar.localDM's connection, while taking this instance's lock. In sql, {0} takes the
        /// :blob marker and {1} takes the name.
        /// </summary>
        public void Img2Blob(Stream s, string name, string sql)
        {
            s.Seek(0, SeekOrigin.Begin);

            byte[] bytes = new byte[s.Length];
            s.Read(bytes, 0, bytes.Length);
            s.Close();

            lock (this)
            {
                NpgsqlCommand cmd = new NpgsqlCommand(string.Format(sql, ":blob", name), (NpgsqlConnection)MainVar.localDM.DBCon);
                NpgsqlParameter blob_param = new NpgsqlParameter(":blob", NpgsqlDbType.Bytea);
                // The timeout grows with size: 2048 bytes gives 2048*10/1024 = 20, times 60 is
                // 1200, plus 60 makes 1260 seconds. Integer division means 0 to 102 bytes give
                // just 60.
                cmd.CommandTimeout = (bytes.Length * 10 / 1024) * 60 + 60; // 10 seconds per 1 KB + 1 minute;
                blob_param.Value = bytes;
                cmd.Parameters.Add(blob_param);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the bytea returned by sql to path and creates the folder if needed. Returns 0 on
        /// success or when useCache finds the file already there, and -1 for a null path, a failed
        /// query, a null result or a write error.
        /// </summary>
        public int Blob2Image(string path, string sql, bool useCache)
        {
            lock (this)
            {
                if (path == null) return -1;

                if (!Directory.Exists(Path.GetDirectoryName(path)))
                    Directory.CreateDirectory(Path.GetDirectoryName(path));

                // With useCache the query is skipped entirely, so a file already on disk is never
                // refreshed.
                if (useCache && File.Exists(path)) return 0;

                NpgsqlCommand cmd = new NpgsqlCommand(sql, (NpgsqlConnection)this.DBCon);

                byte[] bytes = null;

                try
                {
                    // A DBNull result fails this cast and is caught as a failed query, returning
                    // -1.
                    bytes = (byte[])cmd.ExecuteScalar();
                }
                #region catch
                catch
                {
                    return -1;
                }
                #endregion catch

                try
                {
                    if (bytes == null) return -1;
                    FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }
                #region catch
                catch
                {
                    return -1;
                }
                #endregion catch
            }
            return 0;
        }

        /// <summary>
        /// The file is opened read-only. The stream overload closes it, so the Close here has
        /// nothing left to do.
        /// </summary>
        public void UpdateBlobFile(string path, string sql)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            UpdateBlobFile(fs, sql);
            fs.Close();
        }

        /// <summary>
        /// Same reading and timeout as Img2Blob(Stream, ...), but sql has only the {0} placeholder
        /// for the :blob marker.
        /// </summary>
        public void UpdateBlobFile(Stream s, string sql)
        {
            s.Seek(0, SeekOrigin.Begin);

            byte[] bytes = new byte[s.Length];
            s.Read(bytes, 0, bytes.Length);
            s.Close();

            lock (this)
            {
                NpgsqlCommand cmd = new NpgsqlCommand(string.Format(sql, ":blob"), (NpgsqlConnection)MainVar.localDM.DBCon);
                NpgsqlParameter blob_param = new NpgsqlParameter(":blob", NpgsqlDbType.Bytea);
                blob_param.Value = bytes;
                cmd.CommandTimeout = (bytes.Length * 10 / 1024) * 60 + 60; // 10 seconds per 1 KB + 1 minute;
                cmd.Parameters.Add(blob_param);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds "#sortnum name", with the folder path in between when usePath is true. With
        /// sortnum 3, name P1 and path "Root \ Group \ " the result is "#3 Root \ Group \ P1". An
        /// unknown port gives an empty string.
        /// </summary>
        public string GetPortName(bool usePath, int portId)
        {
            DataTable dt = ExecQryNE("select namenode, coalesce(sortnum,0) as sortnum from t_reqtree where typenode = 'PORT' and objref = {0}", portId);
            if (dt != null && dt.Rows.Count > 0)
            {
                if (usePath)
                    return "#" + dt.Rows[0]["sortnum"] + " " + GetPortPath(portId, " \\ ") + dt.Rows[0]["namenode"];
                else
                    return "#" + dt.Rows[0]["sortnum"] + " " + dt.Rows[0]["namenode"];
            }

            return string.Empty;
        }
        /// <summary>
        /// Climbs the parentRef chain from the port's node, putting each ancestor's name and the
        /// separator in front of the path, so the result ends with the separator. Any exception
        /// stops the climb and keeps the part built so far.
        /// </summary>
        public string GetPortPath(int portId, string separator)
        {
            string path = "";
            try
            {
                string parRef = GetStrObjectList("select parentRef from t_reqTree where TypeNode='PORT' and ObjRef=" + portId);
                // The walk stops at an empty reference or at "0", which marks the top of the tree.
                while (!string.IsNullOrEmpty(parRef) && parRef != "0")
                {
                    path = GetString("select NameNode from t_reqTree where idNode=" + parRef) + separator + path;

                    parRef = GetString("select parentRef from t_reqTree where idNode=" + parRef);
                }
            }
            catch
            { }

            return path;
        }
        /// <summary>
        /// Falls back to the numeric id as text when the name is missing, empty, or the query
        /// fails.
        /// </summary>
        public string GetFiderName(int fiderId)
        {
            string fider = GetStringNE("select namefider from t_fiders where idfiders={0}", fiderId);
            if (string.IsNullOrEmpty(fider))
                return fiderId.ToString();
            else
                return fider;
        }

        /// <summary>
        /// Sends the statements in batches, each wrapped in MainVar.OraBegin and MainVar.OraEnd
        /// with a semicolon after each statement. Any failure is rethrown as a new exception
        /// prefixed with cWriteDbError, so batches already executed stay applied.
        /// </summary>
        public void ExecSQL(string[] query)
        {
            try
            {
                if (query == null || query.Length == 0)
                    return;

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(MainVar.OraBegin);
                // count includes empty entries, which add no text. So 2500 entries always make
                // batches of 1000, 1000 and 500, however many of them are blank.
                int count = 0;
                for (int i = 0; i < query.Length; i++)
                {
                    if (!string.IsNullOrEmpty(query[i]))
                        sb.AppendFormat("{0};\r\n", query[i]);

                    ++count;
                    if (count == 1000)
                    {
                        sb.Append(MainVar.OraEnd);
                        string curSql = sb.ToString();
                        ExecCommandNE(curSql);
                        sb = new System.Text.StringBuilder();
                        sb.Append(MainVar.OraBegin);
                        count = 0;
                    }
                }

                if (count > 0)
                {
                    sb.Append(MainVar.OraEnd);
                    string curSql = sb.ToString();
                    ExecCommandNE(curSql);
                }
            }
            catch (Exception ex)
            {
                // ExecCommandNE rethrows instead of reporting, so a failed batch ends up here and
                // stops the remaining batches.
                throw new Exception(Properties.CommonResource.cWriteDbError + ex);
            }
        }
    }
}
