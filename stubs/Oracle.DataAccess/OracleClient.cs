// Stand-in for ODP.NET (Oracle.DataAccess), which can't be had here: the members that RPTMailer and
// callers of operation use, handing the work to PostgreSQL through Npgsql. DATA SOURCE names the
// database and USER ID / PASSWORD the login on localhost; a stored procedure is the PostgreSQL
// function of that name, whose result rows an output RefCursor parameter receives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType { Varchar2, Int32, RefCursor }

    public enum OracleCollectionType { None, PLSQLAssociativeArray }

    public enum OracleParameterStatus { Success }

    public sealed class OracleConnection : DbConnection
    {
        private string connectionString;
        internal NpgsqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = value };
                NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder
                {
                    Host = "localhost",
                    Database = ((string)oracle["DATA SOURCE"]).ToLowerInvariant(),
                    Username = ((string)oracle["USER ID"]).ToLowerInvariant(),
                    Password = (string)oracle["PASSWORD"]
                };
                Inner = new NpgsqlConnection(postgres.ConnectionString);
                connectionString = value;
            }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new OracleTransaction(this, Inner.BeginTransaction(isolationLevel));
        protected override DbCommand CreateDbCommand() => new OracleCommand(null, this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection connection;
        private readonly NpgsqlTransaction inner;

        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        public override IsolationLevel IsolationLevel => inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;
        public override void Commit() => inner.Commit();
        public override void Rollback() => inner.Rollback();
    }

    public sealed class OracleCommand : DbCommand
    {
        // In a comma-separated FROM list, "X.col(+) = Y.col" makes X the outer side of a join.
        private static readonly Regex OuterJoin = new Regex(@"\s+AND\s+((\w+)\.\w+\(\+\)\s*=\s*[\w.]+|[\w.]+\s*=\s*(\w+)\.\w+\(\+\))", RegexOptions.IgnoreCase);
        private static readonly Regex FromList = new Regex(@"FROM\s+(\w+\s+\w+(\s*,\s*\w+\s+\w+)+)\s+WHERE", RegexOptions.IgnoreCase);

        private OracleConnection connection;
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// This stub stores CommandTimeout but never hands it to Npgsql, so it has no effect here.
        /// ODP.NET applies it to the running command.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (OracleConnection)value; } }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }
        public new OracleParameterCollection Parameters => parameters;
        /// <summary>
        /// Empty in this stub, whereas ODP.NET's Cancel tries to stop a command that is running.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter(null, OracleDbType.Varchar2);
        public override object ExecuteScalar() => Build().ExecuteScalar();
        public new OracleDataReader ExecuteReader() => (OracleDataReader)ExecuteDbDataReader(CommandBehavior.Default);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new OracleDataReader(Build().ExecuteReader(behavior));

        /// <summary>
        /// An output RefCursor parameter receives the rows of the procedure's function.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            NpgsqlCommand command = Build();
            OracleParameter cursor = parameters.Items.Find(p => p.OracleDbType == OracleDbType.RefCursor && p.Direction != ParameterDirection.Input);
            if (cursor == null)
                return command.ExecuteNonQuery();
            DataTable rows = new DataTable();
            new NpgsqlDataAdapter(command).Fill(rows);
            cursor.Value = new OracleRefCursor(rows);
            return -1;
        }

        private NpgsqlCommand Build()
        {
            NpgsqlCommand command = new NpgsqlCommand(null, connection.Inner);
            List<string> names = new List<string>();
            // This stub binds only Input parameters, and fills no Output, InputOutput or
            // ReturnValue parameter except a RefCursor. ODP.NET binds them all and returns their
            // values.
            foreach (OracleParameter parameter in parameters.Items.Where(p => p.Direction == ParameterDirection.Input))
            {
                // Text commands bind each parameter by its name without the colon, while ODP.NET
                // binds by position unless BindByName is set. For procedures, names are dropped
                // and values go in order as p0, p1 and so on.
                string name = CommandType == CommandType.StoredProcedure ? "p" + names.Count : parameter.ParameterName.TrimStart(':');
                NpgsqlParameter value = command.Parameters.AddWithValue(name, parameter.Value ?? DBNull.Value);
                if (parameter.OracleDbType == OracleDbType.Varchar2)
                    value.NpgsqlDbType = parameter.CollectionType == OracleCollectionType.PLSQLAssociativeArray ? NpgsqlDbType.Array | NpgsqlDbType.Varchar : NpgsqlDbType.Varchar;
                names.Add("@" + name);
            }
            command.CommandText = CommandType == CommandType.StoredProcedure ? "SELECT * FROM " + CommandText + "(" + string.Join(", ", names) + ")" : Translate(CommandText);
            return command;
        }

        /// <summary>
        /// Rewrites the Oracle SQL that PostgreSQL lacks: (+) outer joins, SYSDATE and the RRRR year.
        /// </summary>
        internal static string Translate(string sql)
        {
            Dictionary<string, string> on = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // ODP.NET hands SQL to Oracle unchanged; this stub rewrites it. Example: "FROM T1 a,
            // T2 b WHERE a.X = 1 AND b.ID(+) = a.ID" loses its AND clause, which is stored under
            // alias b as "b.ID = a.ID". The first FROM list then becomes "FROM T1 a LEFT JOIN T2 b
            // ON b.ID = a.ID WHERE". Only conditions after AND and the first FROM list of "table
            // alias" items are rewritten.
            sql = OuterJoin.Replace(sql, m =>
            {
                string alias = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                string condition = m.Groups[1].Value.Replace("(+)", "");
                on[alias] = on.ContainsKey(alias) ? on[alias] + " AND " + condition : condition;
                return "";
            });
            if (on.Count > 0)
                sql = FromList.Replace(sql, m =>
                {
                    string inner = "", outer = "";
                    foreach (string item in m.Groups[1].Value.Split(',').Select(t => t.Trim()))
                    {
                        string alias = item.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[1];
                        if (on.ContainsKey(alias))
                            outer += " LEFT JOIN " + item + " ON " + on[alias];
                        else
                            inner += (inner.Length == 0 ? "" : " CROSS JOIN ") + item;
                    }
                    return "FROM " + inner + outer + " WHERE";
                }, 1);
            return Regex.Replace(sql, @"\bSYSDATE\b", "LOCALTIMESTAMP", RegexOptions.IgnoreCase).Replace("RRRR", "YYYY");
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleDbType OracleDbType { get; set; }
        public OracleCollectionType CollectionType { get; set; }
        public int[] ArrayBindSize { get; set; }
        public OracleParameterStatus[] ArrayBindStatus { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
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
        internal readonly List<OracleParameter> Items = new List<OracleParameter>();

        public OracleParameter Add(string parameterName, OracleDbType type)
        {
            OracleParameter parameter = new OracleParameter(parameterName, type);
            Items.Add(parameter);
            return parameter;
        }

        public override int Count => Items.Count;
        public override object SyncRoot => Items;
        public override int Add(object value) { Items.Add((OracleParameter)value); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() => Items.Clear();
        public override bool Contains(object value) => Items.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => Items.GetEnumerator();
        protected override DbParameter GetParameter(int index) => Items[index];
        protected override DbParameter GetParameter(string parameterName) => Items[IndexOf(parameterName)];
        public override int IndexOf(object value) => Items.IndexOf((OracleParameter)value);
        public override int IndexOf(string parameterName) => Items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => Items.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => Items.Remove((OracleParameter)value);
        public override void RemoveAt(int index) => Items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOf(parameterName));
        protected override void SetParameter(int index, DbParameter value) => Items[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOf(parameterName)] = (OracleParameter)value;
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
            : this(new OracleCommand(selectCommandText, selectConnection))
        {
        }

        public new OracleCommand SelectCommand
        {
            get { return (OracleCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public int Fill(DataSet dataSet, OracleRefCursor refCursor) => Fill(dataSet, "Table", refCursor.Rows.CreateDataReader(), 0, 0);
    }

    /// <summary>
    /// A reader over Npgsql's; it keeps the connection busy until it is closed.
    /// </summary>
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly DbDataReader reader;

        internal OracleDataReader(DbDataReader reader)
        {
            this.reader = reader;
        }

        public override int Depth => reader.Depth;
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override object this[int ordinal] => reader[ordinal];
        public override object this[string name] => reader[name];
        public override void Close() => reader.Close();
        public override bool GetBoolean(int ordinal) => reader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => reader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => reader.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => reader.GetEnumerator();
        public override Type GetFieldType(int ordinal) => reader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => reader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => reader.GetInt64(ordinal);
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int GetOrdinal(string name) => reader.GetOrdinal(name);
        public override string GetString(int ordinal) => reader.GetString(ordinal);
        public override object GetValue(int ordinal) => reader.GetValue(ordinal);
        public override int GetValues(object[] values) => reader.GetValues(values);
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override bool NextResult() => reader.NextResult();
        public override bool Read() => reader.Read();
    }
}

namespace Oracle.DataAccess.Types
{
    /// <summary>
    /// The value of an output RefCursor parameter: the rows that the procedure returned.
    /// </summary>
    public sealed class OracleRefCursor
    {
        internal readonly DataTable Rows;

        internal OracleRefCursor(DataTable rows)
        {
            Rows = rows;
        }
    }
}
