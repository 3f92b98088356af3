using MelvoZa.Form.DbProvider.DapperExtensions.Data;

namespace MelvoZa.Form.DbProvider.DapperExtensions.Builder
{
    /// <summary>
    /// A SELECT from raw select, from, where and order text.
    /// </summary>
    public interface ISelectBuilder
    {
        ISelectBuilder From(string sql);

        ISelectBuilder Where(string sql);

        ISelectBuilder OrderBy(string sql);

        /// <summary>
        /// 1-based page.
        /// </summary>
        ISelectBuilder Paging(int currentPage, int itemsPerPage);

        /// <summary>
        /// Binds a parameter; name without prefix.
        /// </summary>
        ISelectBuilder Parameter(string name, object value, DataTypes parameterType, System.Data.ParameterDirection direction, int size);

        /// <summary>
        /// First column of the first row converted to T; default(T) when there is no row or the value is NULL.
        /// </summary>
        T QueryFirst<T>();
    }

    public interface IInsertBuilder
    {
        BuilderData BuilderData { get; }

        IInsertBuilder Column(string columnName, object value, DataTypes parameterType);

        int Execute();
    }

    public interface IUpdateBuilder
    {
        IUpdateBuilder Column(string columnName, object value, DataTypes parameterType);

        IUpdateBuilder Where(string columnName, object value, DataTypes parameterType);

        /// <summary>
        /// Rows affected; 0 without running anything when no column is set.
        /// </summary>
        int Execute();
    }

    public interface IDeleteBuilder
    {
        BuilderData BuilderData { get; }

        IDeleteBuilder Where(string columnName, object value, DataTypes parameterType);

        int Execute();
    }
}
