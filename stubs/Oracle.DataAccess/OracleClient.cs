// Stand-in for the Oracle client (ODP.NET, Oracle.DataAccess), which no registry serves and which
// these machines cannot reach: the suite's Oracle branches compile against it, and opening a
// connection reports that no Oracle client is installed.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType { Blob, Clob, Int32, Varchar2 }

    public sealed class OracleConnection : DbConnection
    {
        public OracleConnection() { }
        public OracleConnection(string connectionString) { ConnectionString = connectionString; }
        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return ""; } }
        public override string ServerVersion { get { return ""; } }
        public override ConnectionState State { get { return ConnectionState.Closed; } }
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { }
        public override void Open() { throw new NotSupportedException("No Oracle client is installed on this machine."); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new InvalidOperationException("The connection is not open."); }
        protected override DbCommand CreateDbCommand() { return new OracleCommand(null, this); }
    }

    public sealed class OracleCommand : DbCommand
    {
        readonly OracleParameterCollection parameters = new OracleParameterCollection();
        public OracleCommand() { }
        public OracleCommand(string commandText, OracleConnection connection) { CommandText = commandText; DbConnection = connection; }
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override int ExecuteNonQuery() { throw NotOpen(); }
        public override object ExecuteScalar() { throw NotOpen(); }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { throw NotOpen(); }
        static Exception NotOpen() { return new InvalidOperationException("The connection is not open."); }
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter() { }
        /// <summary>
        /// The type argument is dropped, so no Oracle type is kept on the parameter, whereas
        /// ODP.NET sets the parameter's OracleDbType from it.
        /// </summary>
        public OracleParameter(string name, OracleDbType type) { ParameterName = name; }
        public OracleParameter(string name, OracleDbType type, int size) : this(name, type) { Size = size; }
        /// <summary>
        /// Only the name, size, direction and value are kept; isNullable, precision, scale,
        /// srcColumn and srcVersion are ignored here, where ODP.NET stores each of them on the
        /// parameter.
        /// </summary>
        public OracleParameter(string name, OracleDbType type, int size, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string srcColumn, DataRowVersion srcVersion, object value) : this(name, type, size)
        {
            Direction = direction;
            Value = value;
        }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        readonly System.Collections.Generic.List<DbParameter> list = new System.Collections.Generic.List<DbParameter>();
        public override int Count { get { return list.Count; } }
        public override object SyncRoot { get { return list; } }
        public override int Add(object value) { list.Add((DbParameter)value); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { list.Clear(); }
        public override bool Contains(object value) { return list.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((System.Collections.ICollection)list).CopyTo(array, index); }
        public override System.Collections.IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public override int IndexOf(object value) { return list.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return list.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { list.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { list.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { list.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return list[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { list[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { list[IndexOf(parameterName)] = value; }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
    }

    public sealed class OracleGlobalization : IDisposable
    {
        public string NumericCharacters { get; set; }
        public string DateFormat { get; set; }
        /// <summary>
        /// Gives a fresh object whose properties are all null, unlike ODP.NET, which returns the
        /// current thread's globalization settings.
        /// </summary>
        public static OracleGlobalization GetThreadInfo() { return new OracleGlobalization(); }
        /// <summary>
        /// Ignores its argument, where ODP.NET applies the given settings to the thread.
        /// </summary>
        public static void SetThreadInfo(OracleGlobalization info) { }
        public void Dispose() { }
    }
}
