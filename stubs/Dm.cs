// Stand-in for the Dm (Dameng) ADO.NET client: no Dm server can run here, so opening a connection or running a command throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Dm
{
    public enum DmDbType
    {
        VarChar,
        Cursor,
        Int16,
        Int32,
        Int64,
        Decimal,
        Double,
        DateTime
    }

    public class DmConnection : DbConnection
    {
        public DmConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => "";

        public override string DataSource => "";

        public override string ServerVersion => "";

        public override ConnectionState State => ConnectionState.Closed;

        public override void Open()
        {
            throw NoServer();
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw NoServer();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw NoServer();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new DmCommand { Connection = this };
        }

        internal static InvalidOperationException NoServer()
        {
            return new InvalidOperationException("No Dm server is available: the Dm client here is a stand-in.");
        }
    }

    public class DmCommand : DbCommand
    {
        private readonly DmParameterCollection _parameters = new DmParameterCollection();

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
            throw DmConnection.NoServer();
        }

        public override int ExecuteNonQuery()
        {
            throw DmConnection.NoServer();
        }

        public override object ExecuteScalar()
        {
            throw DmConnection.NoServer();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            throw DmConnection.NoServer();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new DmParameter(null, DmDbType.VarChar);
        }
    }

    public class DmParameter : DbParameter
    {
        public DmParameter(string name, DmDbType type)
        {
            ParameterName = name;
            DmDbType = type;
        }

        public DmDbType DmDbType { get; set; }

        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; }

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public class DmParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _items = new List<DbParameter>();

        public override int Count => _items.Count;

        public override object SyncRoot => _items;

        public override int Add(object value)
        {
            _items.Add((DbParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                Add(value);
            }
        }

        public override void Clear() => _items.Clear();

        public override bool Contains(object value) => _items.Contains(value as DbParameter);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => _items.GetEnumerator();

        public override int IndexOf(object value) => _items.IndexOf(value as DbParameter);

        public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);

        public override void Insert(int index, object value) => _items.Insert(index, (DbParameter)value);

        public override void Remove(object value) => _items.Remove(value as DbParameter);

        public override void RemoveAt(int index) => _items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => _items[index] = value;

        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = value;
    }
}
