/*
 * Each dialect quotes names and builds parameter names and aliases. It also turns a builder's
 * BuilderData into select, insert, update or delete SQL, which the builders request only at
 * execution.
 */
using MelvoZa.Form.DbProvider.DapperExtensions.Data;

namespace MelvoZa.Form.DbProvider.DapperExtensions.DbProvider
{
    /// <summary>
    /// The SQL dialect of a connection.
    /// </summary>
    public interface IDbProvider
    {
        string EscapeColumnName(string name);

        string GetParameterName(string parameterName);

        string GetSelectBuilderAlias(string name, string alias);

        string GetSqlForSelectBuilder(BuilderData data);

        string GetSqlForInsertBuilder(BuilderData data);

        string GetSqlForUpdateBuilder(BuilderData data);

        string GetSqlForDeleteBuilder(BuilderData data);
    }
}
