using System;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
    /// <summary>
    /// Static SQL helpers of the Requester over DBToolKit's connections. A statement holds the
    /// monitor of its connection while it runs, so DBToolKit.sqlConn hands a busy connection to
    /// another thread only when every one is busy; then the caller waits for it here.
    /// </summary>
    public class SQLQuery
    {
        /// <summary>
        /// A reader of the result. Preread (the default of the callers) loads the rows first and
        /// frees the connection at once; otherwise the reader stays open on the connection.
        /// </summary>
        public static IDataReader Select(string query, IDbConnection tcon, bool preread = true)
        {
            return Select(query, tcon, MainVar.cDB_TYPE, preread);
        }

        public static IDataReader Select(string query, IDbConnection tcon, string dbType, bool preread)
        {
            lock (tcon)
            {
                DBToolKit.OpenConnection(tcon);
                IDbCommand command = DM.getNewDbCommand(query, tcon, dbType);
                command.CommandTimeout = 0;
                if (!preread)
                    return command.ExecuteReader();
                using (IDataReader reader = command.ExecuteReader())
                {
                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    return dt.CreateDataReader();
                }
            }
        }

        public static object SelectScalar(string query, IDbConnection tcon)
        {
            return SelectScalar(query, tcon, MainVar.cDB_TYPE);
        }

        public static object SelectScalar(string query, IDbConnection tcon, string dbType)
        {
            lock (tcon)
            {
                DBToolKit.OpenConnection(tcon);
                IDbCommand command = DM.getNewDbCommand(query, tcon, dbType);
                command.CommandTimeout = 0;
                return command.ExecuteScalar();
            }
        }

        /// <summary>Runs the statements in order (empty ones skipped); the sum of the rows they touched.</summary>
        public static int ExecNonQuery(IDbConnection tcon, params string[] query)
        {
            return ExecNonQuery(tcon, 0, false, query);
        }

        public static int ExecNonQuery(string sql, IDbConnection tcon)
        {
            return ExecNonQuery(tcon, 0, false, sql);
        }

        /// <summary>With a time limit in seconds (0: none); inTransaction runs them all or none.</summary>
        public static int ExecNonQuery(IDbConnection tcon, int timeout, bool inTransaction, params string[] query)
        {
            lock (tcon)
            {
                DBToolKit.OpenConnection(tcon);
                IDbTransaction tran = inTransaction ? tcon.BeginTransaction() : null;
                int numrows = 0;
                try
                {
                    foreach (string q in query)
                    {
                        if (string.IsNullOrEmpty(q))
                            continue;
                        IDbCommand command = DM.getNewDbCommand(q, tcon);
                        command.CommandTimeout = timeout;
                        command.Transaction = tran;
                        numrows += command.ExecuteNonQuery();
                    }
                    if (tran != null)
                        tran.Commit();
                }
                catch
                {
                    if (tran != null)
                        tran.Rollback();
                    throw;
                }
                return numrows;
            }
        }

        /// <summary>The same, also on a key in demo mode (the callers write data only there).</summary>
        public static int ExecNonQueryNoDEMO(IDbConnection tcon, params string[] query)
        {
            return ExecNonQuery(tcon, query);
        }

        /// <summary>The statements query[idx] down to query[0] (empty ones skipped).</summary>
        public static int ExecNonQueryDesc(IDbConnection tcon, bool inTransaction, int idx, string[] query)
        {
            List<string> list = new List<string>();
            for (int i = Math.Min(idx, query.Length - 1); i >= 0; i--)
                list.Add(query[i]);
            return ExecNonQuery(tcon, 0, inTransaction, list.ToArray());
        }

        /// <summary>A script of several statements sent in one command.</summary>
        public static int ExecAllQuerysAtOnce(IDbConnection tcon, string script)
        {
            return ExecNonQuery(tcon, 0, false, script);
        }
    }
}
