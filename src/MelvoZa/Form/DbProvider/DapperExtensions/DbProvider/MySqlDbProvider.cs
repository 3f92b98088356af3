/*
 * Builds MySQL-dialect SQL text from a BuilderData by string concatenation. Identifiers go in
 * backticks and parameter names get an @ prefix. The insert, update and delete builders escape the
 * table name and every column key. The select builder takes data.Select and data.TableName exactly
 * as given. Update and delete share the Where and Pairs helpers, which turn key/value pairs into
 * "column = @param" text, where each pair's value is the parameter name used in the SQL.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;

namespace MelvoZa.Form.DbProvider.DapperExtensions.DbProvider
{
    /// <summary>
    /// MySQL / MariaDB dialect.
    /// </summary>
    internal class MySqlDbProvider : IDbProvider
    {
        /// <summary>
        /// One shared instance; the class keeps no fields, so every caller can use it.
        /// </summary>
        internal static readonly MySqlDbProvider Instance = new MySqlDbProvider();

        public string EscapeColumnName(string name)
        {
            // Doubling each backtick inside the name keeps it within the quoted identifier: a`b
            // becomes `a``b`.
            return "`" + name.Replace("`", "``") + "`";
        }

        public string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        public string GetSelectBuilderAlias(string name, string alias)
        {
            // Only the name is escaped; the alias is appended exactly as given.
            return EscapeColumnName(name) + " as " + alias;
        }

        public string GetSqlForSelectBuilder(BuilderData data)
        {
            string sql = "select " + data.Select + " from " + data.TableName;
            if (!string.IsNullOrEmpty(data.WhereSql))
            {
                sql += " where " + data.WhereSql;
            }
            if (!string.IsNullOrEmpty(data.OrderBy))
            {
                sql += " order by " + data.OrderBy;
            }
            if (data.ItemsPerPage > 0)
            {
                // CurrentPage counts from 1, so page 3 with 20 per page gives " limit 40, 20".
                // ItemsPerPage of 0 or less adds no limit and returns every match.
                sql += " limit " + (data.CurrentPage - 1) * data.ItemsPerPage + ", " + data.ItemsPerPage;
            }
            return sql;
        }

        public string GetSqlForInsertBuilder(BuilderData data)
        {
            // Both lists enumerate Columns in the same order, so the n-th column pairs with the
            // n-th parameter.
            return "insert into " + EscapeColumnName(data.TableName)
                + "(" + string.Join(", ", data.Columns.Select(c => EscapeColumnName(c.Key)))
                + ") values(" + string.Join(", ", data.Columns.Select(c => GetParameterName(c.Value))) + ")";
        }

        public string GetSqlForUpdateBuilder(BuilderData data)
        {
            return "update " + EscapeColumnName(data.TableName) + " set " + Pairs(data.Columns, ", ") + Where(data);
        }

        public string GetSqlForDeleteBuilder(BuilderData data)
        {
            return "delete from " + EscapeColumnName(data.TableName) + Where(data);
        }

        private string Where(BuilderData data)
        {
            // An empty Where adds no where clause, so the update or delete then applies to every
            // row of the table.
            return data.Where.Count == 0 ? "" : " where " + Pairs(data.Where, " and ");
        }

        private string Pairs(IEnumerable<KeyValuePair<string, string>> pairs, string separator)
        {
            return string.Join(separator, pairs.Select(c => EscapeColumnName(c.Key) + " = " + GetParameterName(c.Value)));
        }
    }
}
