/*
 * Collects the parts of a select (columns, table, where, order, paging and parameters) into one
 * BuilderData. SQL is built from it only when QueryFirst runs, through the context's dialect. Each
 * setter overwrites its part and returns the builder for chaining, so the last call to a setter
 * wins.
 */
using System;
using Dapper;
using MelvoZa.Form.DbProvider.Dapper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.DbContext;

namespace MelvoZa.Form.DbProvider.DapperExtensions.Builder
{
    internal class SelectBuilder : ISelectBuilder
    {
        private readonly DapperDbContext _context;
        private readonly BuilderData _data = new BuilderData();

        public SelectBuilder(DapperDbContext context, string sql)
        {
            _context = context;
            _data.Select = sql;
        }

        public ISelectBuilder From(string sql)
        {
            _data.TableName = sql;
            return this;
        }

        public ISelectBuilder Where(string sql)
        {
            _data.WhereSql = sql;
            return this;
        }

        public ISelectBuilder OrderBy(string sql)
        {
            _data.OrderBy = sql;
            return this;
        }

        public ISelectBuilder Paging(int currentPage, int itemsPerPage)
        {
            _data.CurrentPage = currentPage;
            _data.ItemsPerPage = itemsPerPage;
            return this;
        }

        public ISelectBuilder Parameter(string name, object value, DataTypes parameterType, System.Data.ParameterDirection direction, int size)
        {
            _data.Parameters.Add(name, value, parameterType, direction, size);
            return this;
        }

        public T QueryFirst<T>()
        {
            string sql = _context.Data.DbProvider.GetSqlForSelectBuilder(_data);
            // ExecuteScalar gives the first column of the first row; Run supplies the context's
            // transaction when one is in use.
            object value = _context.Run((connection, transaction) => connection.ExecuteScalar(sql, _data.Parameters, transaction));
            // No row or a database null gives default(T). Any other value goes through
            // Convert.ChangeType, so a long 5 read as int gives 5, and a value that cannot convert
            // throws.
            return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
