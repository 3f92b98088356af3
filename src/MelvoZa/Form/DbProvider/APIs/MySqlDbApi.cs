/*
 * Implements IDbApi for MySQL. It reads rows, lists tables, views and procedures with their
 * columns and parameters, and creates, alters and renames tables. Every database call goes through
 * Run, which opens a fresh connection from the stored settings, runs one command and closes the
 * connection, so calls share no connection state. Catalogue lookups query information_schema
 * limited to database(), the connection's current schema. DDL is built as text, with names quoted
 * by the MySQL dialect's EscapeColumnName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.DbContext;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.Models;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.DbProvider.APIs
{
    /// <summary>
    /// IDbApi for MySQL / MariaDB; catalogue reads through information_schema of the current database.
    /// </summary>
    internal class MySqlDbApi : IDbApi
    {
        private const string TablesSql = "select TABLE_NAME from information_schema.TABLES where TABLE_SCHEMA = database() and TABLE_TYPE = @type";
        private const string ProceduresSql = "select ROUTINE_NAME from information_schema.ROUTINES where ROUTINE_SCHEMA = database() and ROUTINE_TYPE = 'PROCEDURE'";
        /// <summary>
        /// Control types that become longtext, instead of varchar(500), in
        /// ControlFieldTypeConvertToDbType when not initializing.
        /// </summary>
        private static readonly string[] LongTextControls = { "edoc2RichText", "edoc2ListGrid", "edoc2SelectMember", "edoc2SelectFolder", "edoc2SelectFile", "edoc2Upload" };

        private readonly ConStringInfo _conStringInfo;
        /// <summary>
        /// The MySQL dialect, used here only to quote table, column and index names.
        /// </summary>
        private readonly IDbProvider _dialect = MySqlDbProvider.Instance;

        public MySqlDbApi(ConStringInfo conStringInfo)
        {
            _conStringInfo = conStringInfo;
        }

        public DataTable QueryDataTable(string tableName, string selectFields, ParamWhere paramWhere)
        {
            string table = _dialect.EscapeColumnName(tableName);
            // MySQL rejects a bare * after other select items, so any * that follows a comma is
            // qualified with the table. For example, "id, *" becomes "id," plus the escaped table
            // plus ".*". A leading * is left as it is.
            string sql = "select " + Regex.Replace(selectFields, @"(?<=,)\s*\*", table + ".*") + " from " + table;
            // WhereSql must not be null. When it is empty, no where clause is added, and
            // paramWhere.Parameters are bound either way.
            if (paramWhere.WhereSql.Length > 0)
            {
                sql += " where " + paramWhere.WhereSql;
            }
            return Run(connection =>
            {
                var dataTable = new DataTable();
                using (IDataReader reader = connection.ExecuteReader(sql, paramWhere.Parameters))
                {
                    // Load reads the whole result while the connection is still open; the filled
                    // table is returned after Run closes it.
                    dataTable.Load(reader);
                }
                return dataTable;
            });
        }

        public IList<DataFieldInfo> GetTableFields(string tableName)
        {
            // CHARACTER_MAXIMUM_LENGTH is null for non-text types and is read as 0. It is capped
            // at int.MaxValue because longtext reports 4294967295. COLUMN_KEY "PRI" marks key
            // columns, and only date, datetime and timestamp give the "date" control type.
            return Run(connection => connection.Query<ColumnRow>(
                "select COLUMN_NAME as Name, DATA_TYPE as Type, ifnull(CHARACTER_MAXIMUM_LENGTH, 0) as Length, COLUMN_KEY as Kind, IS_NULLABLE as Nullable"
                + " from information_schema.COLUMNS where TABLE_SCHEMA = database() and TABLE_NAME = @name order by ORDINAL_POSITION",
                new { name = tableName })).Select(c => new DataFieldInfo
                {
                    Name = c.Name,
                    Type = c.Type,
                    Length = (int)Math.Min(c.Length, int.MaxValue),
                    IsPrimaryKey = c.Kind == "PRI",
                    NotNull = c.Nullable == "NO",
                    Exist = true,
                    ControlDbType = c.Type == "date" || c.Type == "datetime" || c.Type == "timestamp" ? "date" : "string"
                }).ToList();
        }

        public IList<DataFieldInfo> GetViewFields(string viewName)
        {
            return GetTableFields(viewName);
        }

        public bool CheckTableExist(string tableName)
        {
            return HasTable("BASE TABLE", tableName);
        }

        public bool CheckViewExist(string viewName)
        {
            return HasTable("VIEW", viewName);
        }

        public bool CheckProcedureExist(string procedureName)
        {
            // binary makes the name comparison exact, case included.
            return Names(ProceduresSql + " and ROUTINE_NAME = binary @name", new { name = procedureName }).Any();
        }

        public void CreateTable(string tableName, IList<DataFieldInfo> fields)
        {
            // Nullability here follows each field's NotNull, unlike AddFields, which always adds
            // nullable columns.
            var columns = fields.Select(f => ColumnDefinition(f, f.NotNull)).ToList();
            // All key columns go into one composite key clause at the end: keyed fields a and b
            // give primary key (a, b).
            var keys = fields.Where(f => f.IsPrimaryKey).Select(f => _dialect.EscapeColumnName(f.Name)).ToList();
            if (keys.Count > 0)
            {
                columns.Add("primary key (" + string.Join(", ", keys) + ")");
            }
            Execute("create table " + _dialect.EscapeColumnName(tableName) + " (" + string.Join(", ", columns) + ") default charset=utf8mb4");
        }

        public void AddFields(string tableName, IList<DataFieldInfo> fields)
        {
            // New columns are always created nullable, whatever NotNull says.
            AlterTable(tableName, fields.Select(f => "add column " + ColumnDefinition(f, false)));
        }

        public void AlterFields(string tableName, IList<DataFieldInfo> fields)
        {
            // modify column replaces the whole column definition, so type, length and nullability
            // all come from the field.
            AlterTable(tableName, fields.Select(f => "modify column " + ColumnDefinition(f, f.NotNull)));
        }

        public void AddIndex(string tableName, IList<DataFieldInfo> fields)
        {
            // Only fields with IsCreateIndex get an index. It is named ix_ plus the column name,
            // cut to MySQL's 64-character identifier limit. When no field is flagged, AlterTable
            // runs nothing.
            AlterTable(tableName, fields.Where(f => f.IsCreateIndex).Select(f => "add index "
                + _dialect.EscapeColumnName(Cut("ix_" + f.Name, 64)) + " (" + _dialect.EscapeColumnName(f.Name) + ")"));
        }

        public void DeleteField(string tableName, string fieldName)
        {
            AlterTable(tableName, new[] { "drop column " + _dialect.EscapeColumnName(fieldName) });
        }

        public void RenameTables(IList<string> tableNames)
        {
            if (tableNames.Count > 0)
            {
                // The suffix is "_" plus local time to the second, 15 characters. Each name is cut
                // so that name plus suffix fits in 64 characters: a 60-character name keeps 49.
                // All tables are renamed in one statement.
                string suffix = "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                Execute("rename table " + string.Join(", ", tableNames.Select(t => _dialect.EscapeColumnName(t)
                    + " to " + _dialect.EscapeColumnName(Cut(t, 64 - suffix.Length) + suffix))));
            }
        }

        public string ControlFieldTypeConvertToDbType(DataFieldInfo field, bool isInitialize)
        {
            // Date controls map to datetime in any letter case. When initializing, every other
            // control gets varchar(500); otherwise the LongTextControls types get longtext.
            if (string.Equals(field.ControlType, "edoc2Date", StringComparison.OrdinalIgnoreCase))
            {
                return "datetime";
            }
            if (!isInitialize && LongTextControls.Contains(field.ControlType, StringComparer.OrdinalIgnoreCase))
            {
                return "longtext";
            }
            return "varchar(500)";
        }

        public IEnumerable<string> GetDbTables()
        {
            return Names(TablesSql, new { type = "BASE TABLE" });
        }

        public IEnumerable<string> GetDbViews()
        {
            return Names(TablesSql, new { type = "VIEW" });
        }

        public IEnumerable<string> GetDbProcedures()
        {
            return Names(ProceduresSql, null);
        }

        public IList<ParameterInfo> GetProcedureParams(string procedureName)
        {
            // PARAMETER_MODE OUT and INOUT map to Output and InputOutput, and anything else counts
            // as Input. Length and Nullable of ColumnRow stay unset here.
            return Run(connection => connection.Query<ColumnRow>(
                "select PARAMETER_NAME as Name, DATA_TYPE as Type, PARAMETER_MODE as Kind from information_schema.PARAMETERS"
                + " where SPECIFIC_SCHEMA = database() and SPECIFIC_NAME = @name and ROUTINE_TYPE = 'PROCEDURE' order by ORDINAL_POSITION",
                new { name = procedureName })).Select(p => new ParameterInfo
                {
                    Name = p.Name,
                    Type = ParameterType(p.Type),
                    ParamDirection = p.Kind == "OUT" ? System.Data.ParameterDirection.Output
                        : p.Kind == "INOUT" ? System.Data.ParameterDirection.InputOutput : System.Data.ParameterDirection.Input
                }).ToList();
        }

        private static DataTypes ParameterType(string type)
        {
            // Takes information_schema DATA_TYPE names. Unlisted types such as varchar, text or
            // blob fall back to String, and time and year count as DateTime.
            switch (type)
            {
                case "int":
                case "mediumint":
                    return DataTypes.Int32;
                case "bigint":
                    return DataTypes.Int64;
                case "smallint":
                case "tinyint":
                    return DataTypes.Int16;
                case "decimal":
                    return DataTypes.Decimal;
                case "double":
                case "float":
                    return DataTypes.Double;
                case "date":
                case "datetime":
                case "timestamp":
                case "time":
                case "year":
                    return DataTypes.DateTime;
                default:
                    return DataTypes.String;
            }
        }

        private string ColumnDefinition(DataFieldInfo field, bool notNull)
        {
            // notNull is passed apart from the field, so AddFields can force nullable columns
            // whatever the field's own flag says.
            return _dialect.EscapeColumnName(field.Name) + " " + ColumnType(field) + (notNull ? " not null" : " null");
        }

        /// <summary>
        /// "string" is varchar(Length, 500 when 0), "datetime" is datetime, anything else a column type as given.
        /// </summary>
        private static string ColumnType(DataFieldInfo field)
        {
            // A string field with Length 0 becomes varchar(500), and one with Length 50 becomes
            // varchar(50). Any other Type goes into the DDL as written.
            if (string.Equals(field.Type, "string", StringComparison.OrdinalIgnoreCase))
            {
                return "varchar(" + (field.Length > 0 ? field.Length : 500) + ")";
            }
            return string.Equals(field.Type, "datetime", StringComparison.OrdinalIgnoreCase) ? "datetime" : field.Type;
        }

        private static string Cut(string name, int length)
        {
            return name.Length > length ? name.Substring(0, length) : name;
        }

        private void AlterTable(string tableName, IEnumerable<string> changes)
        {
            // All changes go into one alter table statement. An empty sequence gives an empty
            // list, and then no statement is run.
            string list = string.Join(", ", changes);
            if (list.Length > 0)
            {
                Execute("alter table " + _dialect.EscapeColumnName(tableName) + " " + list);
            }
        }

        private bool HasTable(string type, string name)
        {
            return Names(TablesSql + " and TABLE_NAME = binary @name", new { type, name }).Any();
        }

        private List<string> Names(string sql, object param)
        {
            // ToList reads every row before Run disposes the connection.
            return Run(connection => connection.Query<string>(sql, param).ToList());
        }

        private void Execute(string sql)
        {
            Run(connection => connection.Execute(sql));
        }

        private T Run<T>(Func<IDbConnection, T> command)
        {
            // The connection is disposed when the command returns or throws.
            using (IDbConnection connection = DapperDbContext.Open(_conStringInfo))
            {
                return command(connection);
            }
        }

        /// <summary>
        /// One row shape serves both column and parameter queries; properties a query does not
        /// select keep their default values.
        /// </summary>
        private class ColumnRow
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public long Length { get; set; }
            public string Kind { get; set; }
            public string Nullable { get; set; }
        }
    }
}
