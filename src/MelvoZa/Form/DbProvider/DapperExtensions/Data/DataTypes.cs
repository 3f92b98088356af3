namespace MelvoZa.Form.DbProvider.DapperExtensions.Data
{
    /// <summary>
    /// Parameter types; Char, NVarchar and String bind as Unicode strings, Date and DateTime as date-times.
    /// </summary>
    public enum DataTypes
    {
        Char,
        NVarchar,
        Date,
        DateTime,
        String,
        Int16,
        Int32,
        Int64,
        Decimal,
        Double,
        Cursor,
        DmCursor
    }

    /// <summary>
    /// The System.Data directions under their usual names.
    /// </summary>
    public static class ParameterDirection
    {
        public const System.Data.ParameterDirection Input = System.Data.ParameterDirection.Input;
        public const System.Data.ParameterDirection Output = System.Data.ParameterDirection.Output;
        public const System.Data.ParameterDirection InputOutput = System.Data.ParameterDirection.InputOutput;
    }
}
