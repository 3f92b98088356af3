/*
 * Serves as the insert, update and delete builder alike. The context passes in a function that
 * picks the dialect's SQL for that kind of write. The explicit interface methods fill the Columns
 * and Where lists of one shared BuilderData. Execute builds the SQL only when it is called, so
 * every column and condition added before then is included.
 */
using System;
using Dapper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.DbContext;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;

namespace MelvoZa.Form.DbProvider.DapperExtensions.Builder
{
    /// <summary>
    /// Insert, update and delete: columns and conditions as parameters, SQL from the dialect.
    /// </summary>
    internal class WriteBuilder : IInsertBuilder, IUpdateBuilder, IDeleteBuilder
    {
        private readonly DapperDbContext _context;
        /// <summary>
        /// May return null when there is nothing to write; the context's update function does this
        /// when no column was set.
        /// </summary>
        private readonly Func<IDbProvider, BuilderData, string> _sql;

        public WriteBuilder(DapperDbContext context, string tableName, Func<IDbProvider, BuilderData, string> sql)
        {
            _context = context;
            _sql = sql;
            BuilderData = new BuilderData { TableName = tableName };
        }

        public BuilderData BuilderData { get; }

        public int Execute()
        {
            string sql = _sql(_context.Data.DbProvider, BuilderData);
            // Null SQL means nothing is sent and 0 is returned; otherwise the result is the
            // affected-row count from Dapper's Execute.
            return sql == null ? 0 : _context.Run((connection, transaction) => connection.Execute(sql, BuilderData.Parameters, transaction));
        }

        IInsertBuilder IInsertBuilder.Column(string columnName, object value, DataTypes parameterType)
        {
            BuilderData.Add(BuilderData.Columns, columnName, value, parameterType);
            return this;
        }

        IUpdateBuilder IUpdateBuilder.Column(string columnName, object value, DataTypes parameterType)
        {
            BuilderData.Add(BuilderData.Columns, columnName, value, parameterType);
            return this;
        }

        IUpdateBuilder IUpdateBuilder.Where(string columnName, object value, DataTypes parameterType)
        {
            BuilderData.Add(BuilderData.Where, columnName, value, parameterType);
            return this;
        }

        IDeleteBuilder IDeleteBuilder.Where(string columnName, object value, DataTypes parameterType)
        {
            BuilderData.Add(BuilderData.Where, columnName, value, parameterType);
            return this;
        }
    }
}
