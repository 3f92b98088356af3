using System.Collections.Generic;
using Dapper;
using MelvoZa.Form.DbProvider.Dapper;

namespace MelvoZa.Form.DbProvider.DapperExtensions.Data
{
    /// <summary>
    /// What a builder collected: table, columns, conditions, select parts and the parameters.
    /// </summary>
    public class BuilderData
    {
        internal string TableName { get; set; }
        internal List<KeyValuePair<string, string>> Columns { get; } = new List<KeyValuePair<string, string>>();
        internal List<KeyValuePair<string, string>> Where { get; } = new List<KeyValuePair<string, string>>();
        internal DynamicParameters Parameters { get; } = new DynamicParameters();
        internal string Select { get; set; }
        internal string WhereSql { get; set; }
        internal string OrderBy { get; set; }
        internal int CurrentPage { get; set; }
        internal int ItemsPerPage { get; set; }

        /// <summary>
        /// Binds value as the next parameter and keeps (column, parameter name) in the list.
        /// </summary>
        internal void Add(List<KeyValuePair<string, string>> list, string columnName, object value, DataTypes type)
        {
            string name = "p" + (Columns.Count + Where.Count);
            Parameters.Add(name, value, dbType: type);
            list.Add(new KeyValuePair<string, string>(columnName, name));
        }
    }
}
