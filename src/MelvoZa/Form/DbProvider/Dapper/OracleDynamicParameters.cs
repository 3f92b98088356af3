/*
 * Adds Oracle parameters with a native OracleDbType such as RefCursor, and makes the command bind
 * them by name. PlainValue unwraps Oracle's own decimal, string and timestamp types into plain
 * .NET values, turning their null states into null.
 */
using System.Data;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace MelvoZa.Form.DbProvider.Dapper
{
    /// <summary>
    /// Oracle parameters (REF CURSOR included), bound by name.
    /// </summary>
    public class OracleDynamicParameters : ProviderDynamicParameters
    {
        public void Add(string name, object value, OracleDbType dbType, System.Data.ParameterDirection direction)
        {
            Keep(new OracleParameter(name, dbType), value, direction);
        }

        public override void AddParameters(IDbCommand command, SqlMapper.Identity identity)
        {
            ((OracleCommand)command).BindByName = true;
            // BindByName is set before the base adds the parameters. Without it Oracle binds by
            // position, so parameters added in an order different from the SQL would get the wrong
            // values.
            base.AddParameters(command, identity);
        }

        protected override object PlainValue(object value)
        {
            switch (value)
            {
                case OracleDecimal number:
                    return number.IsNull ? null : (object)number.Value;
                case OracleString text:
                    return text.IsNull ? null : text.Value;
                case OracleTimeStamp time:
                    return time.IsNull ? null : (object)time.Value;
                default:
                    return base.PlainValue(value);
            }
        }
    }
}
