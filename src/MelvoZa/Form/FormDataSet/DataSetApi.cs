/*
 * Runs a stored data set. ExecDataSet finds the record by key (optionally narrowed by group),
 * fills in the table prefix token, screens the text with SafeHelper.checkSqlDanger, then picks a
 * provider class from the connection string's ProviderType. Each provider class derives from
 * DataSetApiBase, whose BuilderParameters rewrites the shared SqlExecuteData.Sql and builds Dapper
 * parameters before Query, Execute or ExecProcedure reads that rewritten text. Failures while
 * running are turned into result codes instead of escaping, so callers inspect
 * DataSetResult.ResultCode and Msg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Dm;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.DbProvider;
using MelvoZa.Form.DbProvider.APIs;
using MelvoZa.Form.DbProvider.Dapper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.Exceptions;
using MelvoZa.Form.DbProvider.Models;
using MelvoZa.Form.FormDataSet.Exceptions;
using MelvoZa.Form.FormDataSet.Models;
using MelvoZa.Package.Log;
using Oracle.ManagedDataAccess.Client;
using MelvoZa.Form.Common;
using MelvoZa.Form.IApi.Domain;
using ParameterDirection = MelvoZa.Form.DbProvider.DapperExtensions.Data.ParameterDirection;

namespace MelvoZa.Form.FormDataSet
{
    /// <summary>
    /// Entry point with two static overloads that differ only in how the data set record is found;
    /// both share the same checks, provider choice and error mapping.
    /// </summary>
    public class DataSetApi
    {
        /// <summary>
        /// 执行数据集
        /// </summary>
        /// <returns></returns>
        public static DataSetResult ExecDataSet(string key, IList<ParameterInfo> parameterInfos,
            string userAccount)
        {
            // ResultCode is assigned only on failure paths, so a successful run leaves it at the
            // enum's default value, with Data or EffectOfRow filled in.
            var result = new DataSetResult();
            //查找数据集
            var sqlExecuteData = ServiceHelper.Service<ExtendSqlExecuteDao>()
                .GetExtendSqlExecuteDataByKey(key);
            // A missing key returns DataSetNotExist at once, before any SQL or connection work.
            if (sqlExecuteData == null)
            {
                result.ResultCode = DataSetApiResultCode.DataSetNotExist;
                result.Msg = "未找到数据集" + key;
                return result;
            }


            // Null Sql is treated as empty. The trimmed text is written back to the record only
            // when the group is found; otherwise the record keeps its stored text while only this
            // local copy is trimmed.
            var sql = (sqlExecuteData.Sql ?? "").Trim();
            if (!string.IsNullOrEmpty(sql))
            {
                var formGroupData = ServiceHelper.FormGroupService.GetDataById(sqlExecuteData.GroupId);
                if (formGroupData != null)
                {
                    // Expands the table prefix token from the owning group's number: for GroupNo
                    // "hr", "$system_var_prefix$user" becomes "eform_hr_user". If the group lookup
                    // returns null, the token stays in the text.
                    sql = sql.Replace("$system_var_prefix$", "eform_" + formGroupData.GroupNo + "_");
                    // The provider classes read SqlExecuteData.Sql, not this local, so the
                    // expanded text must be stored back for it to take effect.
                    sqlExecuteData.Sql = sql;
                }
            }

            // Checked after expansion; a record whose Sql is null, empty or only whitespace ends
            // here with SqlIsEmpty.
            if (string.IsNullOrEmpty(sql))
            {
                result.ResultCode = DataSetApiResultCode.SqlIsEmpty;
                result.Msg = "Sql语句为空";
                return result;
            }

            // First danger check, on the text before placeholders are replaced; BuilderParameters
            // checks again after substitution. A rejected statement is logged with the user
            // account and reported as SqlError.
            if (!string.IsNullOrEmpty(sql) && SafeHelper.checkSqlDanger(sql))
            {
                LogManager.Info($"DataSetApi.ExecDataSet,dangerous sql,userAccount={userAccount},sql={sql}");
                result.ResultCode = DataSetApiResultCode.SqlError;
                result.Msg = "SqlError,DANG SQL";
                return result;
            }

            //查找连接字符串
            var conString = ConStringApi.GetConStringInfo(sqlExecuteData.ConString);

            // Chooses the provider class by database type. The constructors run outside the try
            // below, so anything thrown while creating the DbContext reaches the caller instead of
            // becoming a result code.
            IDataSetApi iDataSetApi = null;
            switch (conString.ProviderType)
            {
                case ProviderType.SqlServer:
                    iDataSetApi = new DataSetApi_SqlServer(sqlExecuteData, parameterInfos);
                    break;
                case ProviderType.Oracle:
                    iDataSetApi = new DataSetApi_Oracle(sqlExecuteData, parameterInfos);
                    break;
                case ProviderType.MySql:
                    iDataSetApi = new DataSetApi_MySql(sqlExecuteData, parameterInfos);
                    break;
                case ProviderType.Dm:
                    iDataSetApi = new DataSetApi_Dm(sqlExecuteData, parameterInfos);
                    break;
                // Any other ProviderType returns DbNotSupport with the type's name in Msg.
                default:
                    result.ResultCode = DataSetApiResultCode.DbNotSupport;
                    result.Msg = "暂不支持数据库类型[" + conString.ProviderType.ToString() + "]";
                    return result;
            }

            try
            {
                // ExeuteType selects the operation: SqlQuery returns result sets, SqlProcedure
                // returns result sets plus output values and a row count, and every other value
                // runs a non-query inside a transaction and reports affected rows.
                switch (sqlExecuteData.ExeuteType)
                {
                    case ExeuteType.SqlQuery:
                        result.Data = iDataSetApi.Query();
                        break;
                    case ExeuteType.SqlProcedure:
                        var recordsAffected = 0;
                        // The count filled in here is the number of rows read across result sets,
                        // as summed by ExecProcedure, not a count reported by the database.
                        result.Data = iDataSetApi.ExecProcedure(out recordsAffected);
                        result.EffectOfRow = recordsAffected;
                        break;
                    default:
                        result.EffectOfRow = iDataSetApi.Execute();
                        break;
                }
            }
            catch (ConStrException e)
            {
                // ConStrException is caught before the general handler; it maps to
                // ConnectionStringError with a fixed message, and the details go only to the log.
                result.ResultCode = DataSetApiResultCode.ConnectionStringError;
                result.Msg = "连接自符串配置有误";
                LogManager.Error("DataSetApi.DataSetResult",
                    "Exception.Message=>" + e.Message
                                          + "Exception.StackTrace=>" + e.StackTrace);
            }
            catch (Exception ex)
            {
                // Every other failure, including the DataSetException from the second danger check
                // and date conversion errors during parameter building, becomes SqlError with the
                // exception message passed back to the caller.
                result.ResultCode = DataSetApiResultCode.SqlError;
                result.Msg = ex.Message;
                LogManager.Error("DataSetApi.DataSetResult",
                    "Exception.Message=>" + ex.Message
                                          + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// 执行数据集
        /// </summary>
        /// <returns></returns>
        public static DataSetResult ExecDataSet(string key, string groupId, IList<ParameterInfo> parameterInfos,
            string userAccount)
        {
            var result = new DataSetResult();
            //查找数据集
            var sqlExecuteData = ServiceHelper.Service<ExtendSqlExecuteDao>()
                .GetExtendSqlExecuteDataByKeyAndGroupId(key, groupId);
            // Prefers the record matching both key and groupId and falls back to the key alone, so
            // a group-specific data set takes precedence over a general one with the same key.
            if (sqlExecuteData == null)
            {
                sqlExecuteData = ServiceHelper.Service<ExtendSqlExecuteDao>()
                    .GetExtendSqlExecuteDataByKey(key);
            }

            if (sqlExecuteData == null)
            {
                result.ResultCode = DataSetApiResultCode.DataSetNotExist;
                result.Msg = "未找到数据集" + key;
                return result;
            }


            // From here the steps match the first overload: prefix expansion, emptiness and danger
            // checks, provider choice and error mapping.
            var sql = (sqlExecuteData.Sql ?? "").Trim();
            if (!string.IsNullOrEmpty(sql))
            {
                var formGroupData = ServiceHelper.FormGroupService.GetDataById(sqlExecuteData.GroupId);
                if (formGroupData != null)
                {
                    sql = sql.Replace("$system_var_prefix$", "eform_" + formGroupData.GroupNo + "_");
                    sqlExecuteData.Sql = sql;
                }
            }

            if (string.IsNullOrEmpty(sql))
            {
                result.ResultCode = DataSetApiResultCode.SqlIsEmpty;
                result.Msg = "Sql语句为空";
                return result;
            }

            if (!string.IsNullOrEmpty(sql) && SafeHelper.checkSqlDanger(sql))
            {
                LogManager.Info($"DataSetApi.ExecDataSet,dangerous sql,userAccount={userAccount},sql={sql}");
                result.ResultCode = DataSetApiResultCode.SqlError;
                result.Msg = "SqlError,DANG SQL";
                return result;
            }

            //查找连接字符串
            var conString = ConStringApi.GetConStringInfo(sqlExecuteData.ConString);

            IDataSetApi iDataSetApi = null;
            switch (conString.ProviderType)
            {
                case ProviderType.SqlServer:
                    iDataSetApi = new DataSetApi_SqlServer(sqlExecuteData, parameterInfos);
                    break;
                case ProviderType.Oracle:
                    iDataSetApi = new DataSetApi_Oracle(sqlExecuteData, parameterInfos);
                    break;
                case ProviderType.MySql:
                    iDataSetApi = new DataSetApi_MySql(sqlExecuteData, parameterInfos);
                    break;
                case ProviderType.Dm:
                    iDataSetApi = new DataSetApi_Dm(sqlExecuteData, parameterInfos);
                    break;
                default:
                    result.ResultCode = DataSetApiResultCode.DbNotSupport;
                    result.Msg = "暂不支持数据库类型[" + conString.ProviderType.ToString() + "]";
                    return result;
            }

            try
            {
                // Same dispatch as the first overload; the choice of operation comes from the
                // stored record, not from the caller.
                switch (sqlExecuteData.ExeuteType)
                {
                    case ExeuteType.SqlQuery:
                        result.Data = iDataSetApi.Query();
                        break;
                    case ExeuteType.SqlProcedure:
                        var recordsAffected = 0;
                        result.Data = iDataSetApi.ExecProcedure(out recordsAffected);
                        result.EffectOfRow = recordsAffected;
                        break;
                    default:
                        result.EffectOfRow = iDataSetApi.Execute();
                        break;
                }
            }
            catch (ConStrException e)
            {
                result.ResultCode = DataSetApiResultCode.ConnectionStringError;
                result.Msg = "连接自符串配置有误";
                LogManager.Error("DataSetApi.DataSetResult",
                    "Exception.Message=>" + e.Message
                                          + "Exception.StackTrace=>" + e.StackTrace);
            }
            catch (Exception ex)
            {
                result.ResultCode = DataSetApiResultCode.SqlError;
                result.Msg = ex.Message;
                LogManager.Error("DataSetApi.DataSetResult",
                    "Exception.Message=>" + ex.Message
                                          + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return result;
        }
    }

    /// <summary>
    /// Shared behaviour for all providers. BuilderParameters mutates SqlExecuteData.Sql, so one
    /// instance serves one execution, and each run method calls it before reading the text.
    /// </summary>
    public class DataSetApiBase
    {
        protected ExtendSqlExecuteData SqlExecuteData { get; set; }
        protected IList<ParameterInfo> ParameterInfos { get; set; }
        /// <summary>
        /// Resolved from the record's connection string name in the constructor; each run method
        /// opens its own connection from it.
        /// </summary>
        protected MelvoZa.Form.DbProvider.DapperExtensions.DbContext.IDbContext DbContext { get; set; }

        public DataSetApiBase(ExtendSqlExecuteData sqlExecuteData,
            IList<ParameterInfo> parameterInfos)
        {
            SqlExecuteData = sqlExecuteData;
            ParameterInfos = parameterInfos;
            DbContext = DbHelper.Context(sqlExecuteData.ConString);
        }

        /// <summary>
        /// Turns the placeholder #name, quoted or not, into the parameter @name, so the value is
        /// passed as a parameter and never becomes SQL text.
        /// </summary>
        protected static string ToParameter(string sql, string paramName)
        {
            // Escaping the name keeps characters such as dots from acting as regex syntax. The
            // trailing \b stops a prefix match: with paramName "id", "#id, #idx, '#id'" becomes
            // "@id, #idx, @id", the quoted form losing its quotes.
            var name = Regex.Escape(paramName);
            return Regex.Replace(sql, "'#" + name + "'|#" + name + "\\b", "@" + paramName);
        }

        public virtual SqlMapper.IDynamicParameters BuilderParameters()
        {
            // Works on a local copy and stores it back only after the danger check passes, so a
            // rejected statement leaves SqlExecuteData.Sql as it was.
            var sql = SqlExecuteData.Sql;
            // Stays null when the list is null or empty, and Dapper is then called with no
            // parameter object.
            DynamicParameters dynamicParameters = null;
            if (ParameterInfos != null && ParameterInfos.Count > 0)
            {
                dynamicParameters = new DynamicParameters();
                foreach (var parameterInfo in ParameterInfos)
                {
                    if (parameterInfo.Value != null)
                    {
                        var paramName = parameterInfo.Name;
                        // Every value is sent as its ToString text, so numbers and dates arrive as
                        // strings and depend on the database to convert them.
                        var paramValue = parameterInfo.Value.ToString();
                        sql = ToParameter(sql, paramName);
                        dynamicParameters.Add(paramName, paramValue);
                    }
                    else
                    {
                        var paramName = parameterInfo.Name;
                        // A null value becomes the SQL literal NULL instead of a parameter: with
                        // name "b", "where b = #b" turns into "where b = NULL". Any @b already
                        // written in the text is replaced as well.
                        sql = Regex.Replace(ToParameter(sql, paramName), "@" + Regex.Escape(paramName) + "\\b", "NULL");
                    }
                }
            }

            // Second danger check, on the text after placeholders are rewritten; it throws
            // DataSetException, which ExecDataSet reports as SqlError.
            if (SafeHelper.checkSqlDanger(sql))
            {
                throw new DataSetException("SqlError,DANG SQL");
            }

            // The run methods read SqlExecuteData.Sql right after this call, so this write is how
            // the rewritten text reaches them.
            SqlExecuteData.Sql = sql;
            return dynamicParameters;
        }

        /// <summary>
        /// Runs the rewritten text as an ordinary command, not CommandType.StoredProcedure, so for
        /// a provider that keeps this version the stored Sql must itself be a complete call. Each
        /// result set becomes one List&lt;object&gt; in the returned list.
        /// </summary>
        public virtual List<object> ExecProcedure(out int recordsAffected)
        {
            var param = BuilderParameters();
            var sql = SqlExecuteData.Sql;
            List<object> ret = new List<object>();
            IDbConnection conn = null;
            recordsAffected = 0;
            try
            {
                using (conn = DbContext.OpenConnection())
                {
                    var queryMultiple = SqlMapper.QueryMultiple(conn, sql, param);
                    while (!queryMultiple.IsConsumed)
                    {
                        var items = queryMultiple.Read<object>(true).ToList();
                        ret.Add(items);
                        // Rows read are summed over result sets: sets of 3 and 5 rows give
                        // recordsAffected 8.
                        recordsAffected += items.Count;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The statement runs inside one transaction that commits only if the whole call succeeds,
        /// so a batch of several statements is undone together on any error.
        /// </summary>
        public virtual int Execute()
        {
            int recordsAffected = 0;

            var param = BuilderParameters();
            var sql = SqlExecuteData.Sql;
            using (var conn = DbContext.OpenConnection())
            {
                var transaction = conn.BeginTransaction();
                try
                {
                    // Dapper's Execute returns the affected row count reported by the driver,
                    // which becomes DataSetResult.EffectOfRow.
                    recordsAffected = SqlMapper.Execute(conn, sql, param, transaction);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rollback runs before the exception is rethrown, so changes made by earlier
                    // statements in the batch are not kept.
                    transaction.Rollback();
                    throw e;
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                }
            }

            return recordsAffected;
        }

        /// <summary>
        /// Text query that may return several result sets; each is read buffered into a list and
        /// appended in order, so Data is a list of row lists.
        /// </summary>
        public virtual List<object> Query()
        {
            List<object> resultSets = new List<object>();
            IDbConnection conn = null;
            var param = BuilderParameters();
            var sql = SqlExecuteData.Sql;
            try
            {
                using (conn = DbContext.OpenConnection())
                {
                    var queryMultiple = SqlMapper.QueryMultiple(conn, sql, param);
                    while (!queryMultiple.IsConsumed)
                    {
                        var items = queryMultiple.Read<object>(true).ToList();
                        resultSets.Add(items);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }

            return resultSets;
        }
    }

    /// <summary>
    /// DataSetApi_Dm
    /// </summary>
    public class DataSetApi_Dm : DataSetApiBase, IDataSetApi
    {
        public DataSetApi_Dm(ExtendSqlExecuteData sqlExecuteData,
            IList<ParameterInfo> parameterInfos) : base(sqlExecuteData, parameterInfos)
        {
        }

        public override SqlMapper.IDynamicParameters BuilderParameters()
        {
            if (SqlExecuteData.ExeuteType != ExeuteType.SqlProcedure)
            {
                return base.BuilderParameters();
            }

            var sql = SqlExecuteData.Sql;
            var dynamicParameters = new DmDynamicParameters();
            // This loop does not check ParameterInfos for null, so a procedure data set is
            // expected to supply a list, possibly empty.
            foreach (var parameterInfo in ParameterInfos)
            {
                var paramName = parameterInfo.Name;
                var paramValue = parameterInfo.Value;
                if (paramValue != null)
                {
                    // Plain string replacement: every #name occurrence becomes the value's text,
                    // and this runs before the danger check. The same value is also bound as a
                    // typed parameter below.
                    sql = sql.Replace("#" + paramName, paramValue.ToString());
                }

                var paramDbType = DmDbType.VarChar;
                var paramDirection = parameterInfo.ParamDirection;
                // Cursor parameters are bound with a null value and the Cursor type; the rows they
                // yield come back through the reader as result sets.
                if (parameterInfo.Type == DataTypes.DmCursor)
                {
                    paramDbType = DmDbType.Cursor;
                    dynamicParameters.Add(paramName, null, paramDbType, paramDirection);
                }
                else
                {
                    // Maps the form's data type to a Dm type; String and every unlisted type bind
                    // as VarChar.
                    switch (parameterInfo.Type)
                    {
                        case DataTypes.Int16:
                            paramDbType = DmDbType.Int16;
                            break;
                        case DataTypes.Int32:
                            paramDbType = DmDbType.Int32;
                            break;
                        case DataTypes.Int64:
                            paramDbType = DmDbType.Int64;
                            break;
                        case DataTypes.Decimal:
                            paramDbType = DmDbType.Decimal;
                            break;
                        case DataTypes.Double:
                            paramDbType = DmDbType.Double;
                            break;
                        case DataTypes.DateTime:
                            paramDbType = DmDbType.DateTime;
                            if (paramValue != null)
                            {
                                // Dates are converted first, so a string that Convert.ToDateTime
                                // cannot parse throws here and ends as SqlError in ExecDataSet.
                                paramValue = Convert.ToDateTime(paramValue);
                            }

                            break;
                        case DataTypes.String:
                            paramDbType = DmDbType.VarChar;
                            break;
                        default:
                            paramDbType = DmDbType.VarChar;
                            break;
                    }

                    dynamicParameters.Add(paramName, paramValue, paramDbType, paramDirection);
                }
            }

            if (SafeHelper.checkSqlDanger(sql))
            {
                throw new DataSetException("SqlError,DANG SQL");
            }

            SqlExecuteData.Sql = sql;
            return dynamicParameters;
        }

        /// <summary>
        /// Calls the procedure by name with CommandType.StoredProcedure, reads every result set,
        /// then appends the output values.
        /// </summary>
        public override List<object> ExecProcedure(out int recordsAffected)
        {
            // The cast yields the DmDynamicParameters built on the procedure path; ExecDataSet
            // calls this method only for SqlProcedure, which is the case where BuilderParameters
            // returns that type.
            var param = BuilderParameters() as DmDynamicParameters;
            var sql = SqlExecuteData.Sql;
            List<object> ret = new List<object>();
            recordsAffected = 0;
            IDbConnection conn = null;
            try
            {
                using (conn = DbContext.OpenConnection())
                {
                    var queryMultiple = SqlMapper.QueryMultiple(conn, sql, param,
                        commandType: CommandType.StoredProcedure);
                    while (!queryMultiple.IsConsumed)
                    {
                        var items = queryMultiple.Read<object>(true).ToList();
                        ret.Add(items);
                        recordsAffected += items.Count;
                    }
                }

                List<object> outputInfos = new List<object>();
                Dictionary<string, object> argDic = new Dictionary<string, object>();
                // Output values are read after the reader block has finished. Cursors are skipped
                // because their rows are already in ret.
                foreach (var parameterInfo in ParameterInfos ?? new List<ParameterInfo>())
                {
                    if (parameterInfo.ParamDirection == ParameterDirection.InputOutput ||
                        parameterInfo.ParamDirection == ParameterDirection.Output)
                    {
                        if (parameterInfo.Type != DataTypes.DmCursor)
                        {
                            var paramName = parameterInfo.Name;
                            object value = param.Get<object>(parameterInfo.Name);
                            // Dictionary.Add throws on a repeated parameter name, which surfaces
                            // as SqlError.
                            argDic.Add(paramName, value);
                        }
                    }
                }

                // When output values exist, ret gains one last element after all result sets: a
                // list holding a single name-to-value dictionary. It is not counted in
                // recordsAffected.
                if (argDic.Count > 0)
                {
                    outputInfos.Add(argDic);
                }

                if (outputInfos.Count > 0)
                {
                    ret.Add(outputInfos);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// DataSetApi_MySql
    /// </summary>
    public class DataSetApi_MySql : DataSetApiBase, IDataSetApi
    {
        public DataSetApi_MySql(ExtendSqlExecuteData sqlExecuteData,
            IList<ParameterInfo> parameterInfos) : base(sqlExecuteData, parameterInfos)
        {
        }

        public override SqlMapper.IDynamicParameters BuilderParameters()
        {
            var sql = SqlExecuteData.Sql;
            DynamicParameters dynamicParameters = null;
            if (ParameterInfos != null && ParameterInfos.Count > 0)
            {
                dynamicParameters = new DynamicParameters();
                foreach (var parameterInfo in ParameterInfos)
                {
                    if (parameterInfo.Value != null)
                    {
                        var paramName = parameterInfo.Name;
                        var paramValue = parameterInfo.Value.ToString();
                        sql = ToParameter(sql, paramName);
                        var paramDirection = parameterInfo.ParamDirection;
                        var paramType = parameterInfo.Type;
                        dynamicParameters.Add(paramName, paramValue
                            , dbType: paramType
                            , direction: paramDirection
                            , size: null, precision: null, scale: null);
                    }
                    else
                    {
                        // A null value stays a bound parameter with a null value instead of the
                        // literal NULL, so an output-only parameter still has a slot to return
                        // into.
                        var paramName = parameterInfo.Name;
                        sql = ToParameter(sql, paramName);
                        var paramDirection = parameterInfo.ParamDirection;
                        var paramType = parameterInfo.Type;
                        dynamicParameters.Add(paramName, null, dbType: paramType, direction: paramDirection,
                            size: null, precision: null, scale: null);
                    }
                }
            }

            if (SafeHelper.checkSqlDanger(sql))
            {
                throw new DataSetException("SqlError,DANG SQL");
            }

            SqlExecuteData.Sql = sql;
            return dynamicParameters;
        }

        public override List<object> ExecProcedure(out int recordsAffected)
        {
            // The same DynamicParameters object built above is kept so output values can be read
            // from it after the call.
            var param = BuilderParameters() as DynamicParameters;
            var sql = SqlExecuteData.Sql;
            List<object> ret = new List<object>();
            recordsAffected = 0;
            IDbConnection conn = null;
            try
            {
                using (conn = DbContext.OpenConnection())
                {
                    var queryMultiple = SqlMapper.QueryMultiple(conn, sql, param,
                        commandType: CommandType.StoredProcedure);
                    while (!queryMultiple.IsConsumed)
                    {
                        var items = queryMultiple.Read<object>(true).ToList();
                        ret.Add(items);
                        recordsAffected += items.Count;
                    }
                }

                List<object> outputInfos = new List<object>();
                Dictionary<string, object> argDic = new Dictionary<string, object>();
                // Every Output or InputOutput parameter is collected; no type is skipped here,
                // unlike the Dm and Oracle versions.
                foreach (var parameterInfo in ParameterInfos ?? new List<ParameterInfo>())
                {
                    if (parameterInfo.ParamDirection == ParameterDirection.InputOutput ||
                        parameterInfo.ParamDirection == ParameterDirection.Output)
                    {
                        var paramName = parameterInfo.Name;
                        object value = param.Get<object>(paramName);
                        argDic.Add(paramName, value);
                    }
                }

                if (argDic.Count > 0)
                {
                    outputInfos.Add(argDic);
                }

                if (outputInfos.Count > 0)
                {
                    ret.Add(outputInfos);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// DataSetApi_Oracle
    /// </summary>
    public class DataSetApi_Oracle : DataSetApiBase, IDataSetApi
    {
        public DataSetApi_Oracle(ExtendSqlExecuteData sqlExecuteData,
            IList<ParameterInfo> parameterInfos) : base(sqlExecuteData, parameterInfos)
        {
        }

        /// <summary>
        /// Same structure as the Dm class, using Oracle types: cursors bind as RefCursor, dates as
        /// TimeStamp, and text or unlisted types as Varchar2.
        /// </summary>
        public override SqlMapper.IDynamicParameters BuilderParameters()
        {
            if (SqlExecuteData.ExeuteType != ExeuteType.SqlProcedure)
            {
                return base.BuilderParameters();
            }

            var sql = SqlExecuteData.Sql;
            var dynamicParameters = new OracleDynamicParameters();
            foreach (var parameterInfo in ParameterInfos)
            {
                var paramName = parameterInfo.Name;
                var paramValue = parameterInfo.Value;
                if (paramValue != null)
                {
                    // Plain string replacement of every #name with the value's text, done before
                    // the danger check; the value is bound as a typed parameter too.
                    sql = sql.Replace("#" + paramName, paramValue.ToString());
                }

                var paramDbType = OracleDbType.Varchar2;
                var paramDirection = parameterInfo.ParamDirection;
                // RefCursor parameters carry no input value; their rows come back as result sets
                // of the reader.
                if (parameterInfo.Type == DataTypes.Cursor)
                {
                    paramDbType = OracleDbType.RefCursor;
                    dynamicParameters.Add(paramName, null, paramDbType, paramDirection);
                }
                else
                {
                    switch (parameterInfo.Type)
                    {
                        case DataTypes.Int16:
                            paramDbType = OracleDbType.Int16;
                            break;
                        case DataTypes.Int32:
                            paramDbType = OracleDbType.Int32;
                            break;
                        case DataTypes.Int64:
                            paramDbType = OracleDbType.Int64;
                            break;
                        case DataTypes.Decimal:
                            paramDbType = OracleDbType.Decimal;
                            break;
                        case DataTypes.Double:
                            paramDbType = OracleDbType.Double;
                            break;
                        case DataTypes.DateTime:
                            paramDbType = OracleDbType.TimeStamp;
                            if (paramValue != null)
                            {
                                paramValue = Convert.ToDateTime(paramValue);
                            }

                            break;
                        case DataTypes.String:
                            paramDbType = OracleDbType.Varchar2;
                            break;
                        default:
                            paramDbType = OracleDbType.Varchar2;
                            break;
                    }

                    dynamicParameters.Add(paramName, paramValue, paramDbType, paramDirection);
                }
            }

            if (SafeHelper.checkSqlDanger(sql))
            {
                throw new DataSetException("SqlError,DANG SQL");
            }

            SqlExecuteData.Sql = sql;
            return dynamicParameters;
        }

        public override List<object> ExecProcedure(out int recordsAffected)
        {
            // The cast yields the OracleDynamicParameters from the procedure path, which is the
            // only path ExecDataSet uses for this method.
            var param = BuilderParameters() as OracleDynamicParameters;
            var sql = SqlExecuteData.Sql;
            List<object> ret = new List<object>();
            recordsAffected = 0;
            IDbConnection conn = null;
            try
            {
                using (conn = DbContext.OpenConnection())
                {
                    var queryMultiple = SqlMapper.QueryMultiple(conn, sql, param,
                        commandType: CommandType.StoredProcedure);
                    while (!queryMultiple.IsConsumed)
                    {
                        var items = queryMultiple.Read<object>(true).ToList();
                        ret.Add(items);
                        recordsAffected += items.Count;
                    }
                }

                List<object> outputInfos = new List<object>();
                Dictionary<string, object> argDic = new Dictionary<string, object>();
                foreach (var parameterInfo in ParameterInfos ?? new List<ParameterInfo>())
                {
                    if (parameterInfo.ParamDirection == ParameterDirection.InputOutput ||
                        parameterInfo.ParamDirection == ParameterDirection.Output)
                    {
                        // Cursors are left out of the output dictionary since their rows are
                        // already in ret.
                        if (parameterInfo.Type != DataTypes.Cursor)
                        {
                            var paramName = parameterInfo.Name;
                            object value = param.Get<object>(parameterInfo.Name);
                            argDic.Add(paramName, value);
                        }
                    }
                }

                if (argDic.Count > 0)
                {
                    outputInfos.Add(argDic);
                }

                if (outputInfos.Count > 0)
                {
                    // Output values form the final element of ret, after every result set, just as
                    // in the Dm version.
                    ret.Add(outputInfos);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// DataSetApi_SqlServer
    /// </summary>
    public class DataSetApi_SqlServer : DataSetApiBase, IDataSetApi
    {
        public DataSetApi_SqlServer(ExtendSqlExecuteData sqlExecuteData,
            IList<ParameterInfo> parameterInfos) : base(sqlExecuteData, parameterInfos)
        {
        }
    }
}
