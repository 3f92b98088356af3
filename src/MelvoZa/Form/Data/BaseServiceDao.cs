using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using MelvoZa.Form.DbProvider.DBHelper;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Runs the base DAO members with Dapper on the built-in database (key "edoc2v5"). The table is named by
    /// TTable; the key column is Id; every public string or value-type property of TData is a column of the
    /// same name. Reads return materialised lists.
    /// </summary>
    public abstract class BaseServiceDao<TTable, TData> : IBaseServiceDao<TTable, TData>
        where TTable : DaoTable, new()
        where TData : class
    {
        private static readonly string[] Columns = typeof(TData).GetProperties()
            .Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType.IsValueType))
            .Select(p => p.Name).ToArray();

        private static readonly IDictionary<string, string> columnValues =
            Columns.ToDictionary(c => c, c => c, StringComparer.OrdinalIgnoreCase);

        protected static readonly string Table = Escape(new TTable().Name);

        private static readonly string InsertSql = "INSERT INTO " + Table + " (" + string.Join(", ", Columns.Select(Escape))
            + ") VALUES (" + string.Join(", ", Columns.Select(c => "@" + c)) + ")";

        private static readonly string UpdateSql = "UPDATE " + Table + " SET "
            + string.Join(", ", Columns.Where(c => c != "Id").Select(c => Escape(c) + " = @" + c)) + " WHERE `Id` = @Id";

        private static readonly string DeleteSql = "DELETE FROM " + Table + " WHERE `Id` = @Id";

        public IDictionary<string, string> ColumnValues
        {
            get { return columnValues; }
        }

        public TData GetById(string id)
        {
            return string.IsNullOrEmpty(id) ? null : Query("`Id` = @id", new { id }).FirstOrDefault();
        }

        public int Insert(TData data)
        {
            return Execute(InsertSql, Prepare(data));
        }

        public int Insert(List<TData> datas, bool useTransaction)
        {
            Execute(InsertSql, datas.Select(Prepare).ToList(), useTransaction);
            return datas.Count == 0 ? 0 : 1;
        }

        public int Update(TData data)
        {
            return data == null ? 0 : Execute(UpdateSql, Prepare(data));
        }

        public int Delete(TData data)
        {
            return data == null ? 0 : Execute(DeleteSql, data);
        }

        public int Delete(string id)
        {
            return Execute(DeleteSql, new { Id = id });
        }

        public int Delete(IEnumerable<TData> datas, bool useTransaction)
        {
            return Execute(DeleteSql, datas.ToList(), useTransaction);
        }

        public IEnumerable<TData> Select()
        {
            return Query(null, null);
        }

        public IEnumerable<TData> Select(Func<TData, bool> predicate)
        {
            return Query(null, null).Where(predicate).ToList();
        }

        public IEnumerable<TData> Select(ParamWhere where, string orderBy, PagingContext pagingContext)
        {
            return Query(where == null ? null : where.WhereSql, where == null ? null : where.Parameters, OrderBy(orderBy, null), pagingContext);
        }

        public int Count(ParamWhere where)
        {
            return Scalar<int>("SELECT COUNT(*)" + From(where == null ? null : where.WhereSql), where == null ? null : where.Parameters);
        }

        /// <summary>
        /// Adjusts an entity before it is written; returns it.
        /// </summary>
        protected virtual TData Prepare(TData data)
        {
            return data;
        }

        /// <summary>
        /// Completes the rows of a read (e.g. loads related objects); returns them.
        /// </summary>
        protected virtual List<TData> Load(List<TData> rows)
        {
            return rows;
        }

        /// <summary>
        /// Rows of the table matching <paramref name="where"/> (all when empty), in the given order (by Id when
        /// null), one page of them when <paramref name="paging"/> is given, whose TotalCount is then set.
        /// </summary>
        protected List<TData> Query(string where, object param, string orderBy = null, PagingContext paging = null, string select = "*")
        {
            string from = From(where);
            DynamicParameters args = new DynamicParameters(param);
            string sql = "SELECT " + select + from + " ORDER BY " + (orderBy ?? "`Id`");
            if (paging != null)
            {
                paging.TotalCount = Scalar<int>("SELECT COUNT(*)" + from, param);
                args.Add("pageOffset", (Math.Max(paging.PageIndex, 1) - 1L) * paging.PageSize);
                args.Add("pageSize", paging.PageSize);
                sql += " LIMIT @pageOffset, @pageSize";
            }
            return Load(Rows<TData>(sql, args));
        }

        /// <summary>
        /// The ORDER BY text for a sort property (translated through ColumnValues, ignored when unknown) and an
        /// order ("desc" descending, anything else ascending), ending with Id.
        /// </summary>
        protected string OrderBy(string sort, string order)
        {
            string direction = "desc".Equals(order, StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC";
            string column;
            return (sort != null && columnValues.TryGetValue(sort, out column) ? Escape(column) + direction + ", " : "")
                + "`Id`" + direction;
        }

        protected static string From(string where)
        {
            return " FROM " + Table + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where);
        }

        /// <summary>
        /// Joins the given conditions with AND, leaving out nulls.
        /// </summary>
        protected static string Where(params string[] conditions)
        {
            return string.Join(" AND ", conditions.Where(c => c != null));
        }

        /// <summary>
        /// The condition when the value is not empty, else null.
        /// </summary>
        protected static string If(string value, string condition)
        {
            return string.IsNullOrEmpty(value) ? null : condition;
        }

        /// <summary>
        /// The column contains the parameter's text.
        /// </summary>
        protected static string Contains(string column, string parameter)
        {
            return "INSTR(" + Escape(column) + ", @" + parameter + ") > 0";
        }

        protected static string Escape(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        protected static List<T> Rows<T>(string sql, object param)
        {
            return Run(false, (conn, tx) => conn.Query<T>(sql, param).ToList());
        }

        protected static T Scalar<T>(string sql, object param)
        {
            return Run(false, (conn, tx) => conn.ExecuteScalar<T>(sql, param));
        }

        protected static int Execute(string sql, object param, bool useTransaction = false)
        {
            return Run(useTransaction, (conn, tx) => conn.Execute(sql, param, tx));
        }

        /// <summary>
        /// Runs the work on a new connection to the built-in database, inside one transaction when asked.
        /// </summary>
        protected static T Run<T>(bool useTransaction, Func<IDbConnection, IDbTransaction, T> work)
        {
            using (IDbConnection conn = DbHelper.Context("edoc2v5").OpenConnection())
            using (IDbTransaction tx = useTransaction ? conn.BeginTransaction() : null)
            {
                T result = work(conn, tx);
                if (tx != null)
                {
                    tx.Commit();
                }
                return result;
            }
        }

        /// <summary>
        /// Reports success of a write and puts the reason of a failure into msg.
        /// </summary>
        protected static bool Try(Func<bool> work, out string msg)
        {
            try
            {
                bool done = work();
                msg = done ? string.Empty : "No matching record.";
                return done;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }
    }
}
