using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace MelvoZa.Form.DbProvider.Dapper
{
    /// <summary>
    /// Parameters kept as provider parameter objects, so output values can be read after the
    /// connection is gone.
    /// </summary>
    public abstract class ProviderDynamicParameters : SqlMapper.IDynamicParameters
    {
        private readonly List<IDbDataParameter> _parameters = new List<IDbDataParameter>();

        protected void Keep(IDbDataParameter parameter, object value, System.Data.ParameterDirection direction)
        {
            parameter.Value = value ?? DBNull.Value;
            parameter.Direction = direction;
            _parameters.Add(parameter);
        }

        public virtual void AddParameters(IDbCommand command, SqlMapper.Identity identity)
        {
            foreach (IDbDataParameter parameter in _parameters)
            {
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// The value of a parameter after execution, as a plain .NET value or null.
        /// </summary>
        public T Get<T>(string name)
        {
            object value = PlainValue(_parameters.First(p => p.ParameterName == name).Value);
            return value == null ? default(T) : (T)value;
        }

        protected virtual object PlainValue(object value)
        {
            return value is DBNull ? null : value;
        }
    }
}
