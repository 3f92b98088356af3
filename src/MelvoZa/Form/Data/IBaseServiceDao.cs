using System;
using System.Collections.Generic;
using MelvoZa.Form.DbProvider.DBHelper;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// The members every DAO offers on its table: reads by key, writes by key, and queries.
    /// </summary>
    public interface IBaseServiceDao<TTable, TData>
    {
        /// <summary>
        /// Column name of each persisted property, keyed by property name.
        /// </summary>
        IDictionary<string, string> ColumnValues { get; }

        TData GetById(string id);

        int Insert(TData data);

        /// <summary>
        /// Inserts every row; 1 on success, 0 for an empty list.
        /// </summary>
        int Insert(List<TData> datas, bool useTransaction);

        int Update(TData data);

        int Delete(TData data);

        int Delete(string id);

        int Delete(IEnumerable<TData> datas, bool useTransaction);

        IEnumerable<TData> Select();

        IEnumerable<TData> Select(Func<TData, bool> predicate);

        IEnumerable<TData> Select(ParamWhere where, string orderBy, PagingContext pagingContext);

        int Count(ParamWhere where);
    }
}
