/*
 * Static helpers that run SQL text on a connection passed first through DBToolKit.OpenConnection,
 * using commands from DM.getNewDbCommand with CommandTimeout 0, which in ADO.NET means no time
 * limit. Select returns a reader and SelectScalar returns the first value. The ExecNonQuery
 * overloads run a list of statements one after another and return the summed affected-row counts.
 * Both list-based ExecNonQuery methods lock on the SQLQuery type, so at most one batch runs at a
 * time in the process; Select and SelectScalar take no lock.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Data;
using System.Threading;

namespace ARM
{
    public class SQLQuery
    {
        /// <summary>
        /// Select with DataReader return
        /// </summary>
        public static IDataReader Select(string query, IDbConnection tcon)
        {

            // The command is bound to the connection returned by OpenConnection, not necessarily
            // to the object the caller passed.
            tcon = DBToolKit.OpenConnection(tcon);
            IDbCommand command = DM.getNewDbCommand(query, tcon);
            command.CommandTimeout = 0;

            try
            {
                // The reader is returned open; the caller owns it and must close it before the
                // connection is used for other work.
                return command.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public static object SelectScalar(string query, IDbConnection tcon)
        {

            tcon = DBToolKit.OpenConnection(tcon);
            IDbCommand command = DM.getNewDbCommand(query, tcon);
            command.CommandTimeout = 0;

            try
            {
                // Returns the first column of the first row, as ExecuteScalar defines it.
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// ExecNonQuery
        /// </summary>
        public static int ExecNonQuery(IDbConnection tcon, params string[] query)
        {
            //lock this method
            lock (typeof(SQLQuery))
            {

                // Held inside the lock, so opening the connection is serialized with the other
                // batch method too.
                tcon = DBToolKit.OpenConnection(tcon);
                IDbCommand command = DM.getNewDbCommand();
                command.CommandType = CommandType.Text;
                command.Connection = tcon;
                command.CommandTimeout = 0;
                int numrows = 0;
                try
                {
                    for (int i = 0; i <= query.Length - 1; i++)
                    {
                        command.CommandText = query[i];
                        // Empty strings in the list are skipped and add nothing to the total.
                        if (command.CommandText == "")
                        {
                            continue;
                        }
                        // Polls every 100 ms while the connection reports Executing, so a
                        // statement is not started while another one still runs on it.
                        while (command.Connection.State == ConnectionState.Executing)
                        {
                            Thread.Sleep(100);
                        }
                        int rows = command.ExecuteNonQuery();
                        // Example: three statements affecting 1, 0 and 3 rows return 4.
                        numrows = numrows + rows;
                        if (rows != 1) Console.Write("1");
                    }
                    return numrows;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Wraps a single statement in a list so that it goes through the locked transactional
        /// batch below.
        /// </summary>
        public static int ExecNonQuery(string sql, IDbConnection tcon, IDbTransaction tran)
        {
            ArrayList list = new ArrayList();
            list.Add(sql);
            return ExecNonQuery(tcon, list, tran);
        }

        /// <summary>
        /// Exec query per Transaction
        /// </summary>
        public static int ExecNonQuery(IDbConnection tcon, ArrayList query, IDbTransaction tran)
        {
            //lock this method
            lock (typeof(SQLQuery))
            {

                // The caller owns the transaction; this method neither commits nor rolls it back,
                // even when a statement throws.
                tcon = DBToolKit.OpenConnection(tcon);
                IDbCommand command = DM.getNewDbCommand();
                command.CommandType = CommandType.Text;
                command.Connection = tcon;
                command.CommandTimeout = 0;
                int numrows = 0;
                try
                {
                    for (int i = 0; i <= query.Count - 1; i++)
                    {
                        // Each list element is cast to string, so an element of another type
                        // throws InvalidCastException and stops the batch.
                        command.CommandText = (string)query[i];
                        if (command.CommandText == "")
                        {
                            continue;
                        }
                        while (command.Connection.State == ConnectionState.Executing)
                        {
                            Thread.Sleep(100);
                        }
                        // Set for every statement so that all of them run inside the caller's
                        // transaction.
                        command.Transaction = tran;
                        numrows = numrows + command.ExecuteNonQuery();
                    }
                    return numrows;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
