// Stand-in for the Dm (Dameng) ADO.NET client: no Dm server can run here, so opening a connection, or anything that needs one open, throws.
using System;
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

        /// <summary>
        /// Fixed at Closed; a real connection reports Open after Open.
        /// </summary>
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

        /// <summary>
        /// Throws here even though a real ADO.NET connection creates commands while closed, so code
        /// that only builds a command fails too.
        /// </summary>
        protected override DbCommand CreateDbCommand()
        {
            throw NoServer();
        }

        private static InvalidOperationException NoServer()
        {
            return new InvalidOperationException("No Dm server is available: the Dm client here is a stand-in.");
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
}
