using MelvoZa.Form.DbProvider.DapperExtensions.Data;

namespace MelvoZa.Form.DbProvider.Models
{
    /// <summary>
    /// A parameter of a data set or of a stored procedure.
    /// </summary>
    public class ParameterInfo
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public DataTypes Type { get; set; }

        public System.Data.ParameterDirection ParamDirection { get; set; } = System.Data.ParameterDirection.Input;
    }
}
