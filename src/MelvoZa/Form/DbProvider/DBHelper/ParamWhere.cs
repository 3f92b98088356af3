using System.Text;
using Dapper;
using MelvoZa.Form.DbProvider.Dapper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;

namespace MelvoZa.Form.DbProvider.DBHelper
{
    /// <summary>
    /// A WHERE clause in the dialect of a connection: escaped fields, values as parameters.
    /// The connector of the first condition is dropped; a null value renders IS NULL.
    /// </summary>
    public class ParamWhere
    {
        private readonly IDbProvider _dbProvider;
        private readonly StringBuilder _where = new StringBuilder();
        private int _count;

        public ParamWhere(string connStringKey) : this(DbHelper.GetDbProvider(connStringKey))
        {
        }

        public ParamWhere(IDbProvider dbProvider)
        {
            _dbProvider = dbProvider;
            Parameters = new DynamicParameters();
        }

        /// <summary>
        /// The conditions in parentheses without WHERE; "" when there are none.
        /// </summary>
        public string WhereSql
        {
            get { return _where.Length == 0 ? "" : "(" + _where + ")"; }
        }

        public DynamicParameters Parameters { get; }

        public ParamWhere AndWhere(string field, object value, CompareType compareType, DataTypes dataType = DataTypes.Char)
        {
            return AndWhereSql(Condition(field, value, dataType));
        }

        public ParamWhere OrWhere(string field, object value, CompareType compareType, DataTypes dataType = DataTypes.Char)
        {
            return Append(" OR ", Condition(field, value, dataType));
        }

        public ParamWhere AndWhereSql(string sql)
        {
            return Append(" AND ", sql);
        }

        private ParamWhere Append(string connector, string condition)
        {
            if (_where.Length > 0)
            {
                _where.Append(connector);
            }
            _where.Append(condition);
            return this;
        }

        private string Condition(string field, object value, DataTypes dataType)
        {
            if (value == null)
            {
                return _dbProvider.EscapeColumnName(field) + " IS NULL";
            }
            string name = "pw" + _count++;
            Parameters.Add(name, value, dbType: dataType);
            return _dbProvider.EscapeColumnName(field) + " = " + _dbProvider.GetParameterName(name);
        }
    }

    /// <summary>
    /// Comparison of a ParamWhere condition.
    /// </summary>
    public enum CompareType
    {
        Equal
    }
}
