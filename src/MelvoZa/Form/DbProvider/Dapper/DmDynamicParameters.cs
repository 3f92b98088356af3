/*
 * Adds Dm parameters with a native DmDbType, cursors included, passing each to Keep with its value
 * and direction.
 */
using Dm;

namespace MelvoZa.Form.DbProvider.Dapper
{
    /// <summary>
    /// Dm parameters (cursor included).
    /// </summary>
    public class DmDynamicParameters : ProviderDynamicParameters
    {
        public void Add(string name, object value, DmDbType dbType, System.Data.ParameterDirection direction)
        {
            Keep(new DmParameter(name, dbType), value, direction);
        }
    }
}
