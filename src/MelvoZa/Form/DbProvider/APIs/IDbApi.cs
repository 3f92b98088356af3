using System.Collections.Generic;
using System.Data;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.Models;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.DbProvider.APIs
{
    /// <summary>
    /// Schema and query API of one connection; holds no open connection between calls.
    /// </summary>
    public interface IDbApi
    {
        DataTable QueryDataTable(string tableName, string selectFields, ParamWhere paramWhere);

        IList<DataFieldInfo> GetTableFields(string tableName);

        IList<DataFieldInfo> GetViewFields(string viewName);

        bool CheckTableExist(string tableName);

        bool CheckViewExist(string viewName);

        bool CheckProcedureExist(string procedureName);

        void CreateTable(string tableName, IList<DataFieldInfo> fields);

        void AddFields(string tableName, IList<DataFieldInfo> fields);

        void AlterFields(string tableName, IList<DataFieldInfo> fields);

        /// <summary>
        /// One index per field whose IsCreateIndex is true.
        /// </summary>
        void AddIndex(string tableName, IList<DataFieldInfo> fields);

        void DeleteField(string tableName, string fieldName);

        /// <summary>
        /// Renames each table to name_yyyyMMddHHmmss instead of dropping it.
        /// </summary>
        void RenameTables(IList<string> tableNames);

        /// <summary>
        /// 根据控件类型自动转换数据库字段类型
        /// </summary>
        string ControlFieldTypeConvertToDbType(DataFieldInfo field, bool isInitialize);

        IEnumerable<string> GetDbTables();

        IEnumerable<string> GetDbViews();

        IEnumerable<string> GetDbProcedures();

        IList<ParameterInfo> GetProcedureParams(string procedureName);
    }
}
