/*
 * Lets callers give Dapper's DynamicParameters a DataTypes value instead of a DbType. Add converts
 * it with ToDbType and passes every other argument to Dapper unchanged.
 */
using System.Data;
using Dapper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;

namespace MelvoZa.Form.DbProvider.Dapper
{
    /// <summary>
    /// Dapper's Add with a DataTypes parameter type.
    /// </summary>
    public static class DynamicParametersExtensions
    {
        public static void Add(this DynamicParameters parameters, string name, object value = null, DataTypes? dbType = null,
            System.Data.ParameterDirection? direction = null, int? size = null, byte? precision = null, byte? scale = null)
        {
            // A null dbType stays null, which leaves Dapper to infer the type from the value.
            parameters.Add(name, value, dbType.HasValue ? ToDbType(dbType.Value) : (DbType?)null, direction, size, precision, scale);
        }

        internal static DbType ToDbType(DataTypes type)
        {
            // Date and DateTime both map to DbType.DateTime, and both cursor kinds map to
            // DbType.Object. Any value not listed, String included, becomes DbType.String.
            switch (type)
            {
                case DataTypes.Date:
                case DataTypes.DateTime:
                    return DbType.DateTime;
                case DataTypes.Int16:
                    return DbType.Int16;
                case DataTypes.Int32:
                    return DbType.Int32;
                case DataTypes.Int64:
                    return DbType.Int64;
                case DataTypes.Decimal:
                    return DbType.Decimal;
                case DataTypes.Double:
                    return DbType.Double;
                case DataTypes.Cursor:
                case DataTypes.DmCursor:
                    return DbType.Object;
                default:
                    return DbType.String;
            }
        }
    }
}
