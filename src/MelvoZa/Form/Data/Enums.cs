namespace MelvoZa.Form.Data
{
    public enum FormType
    {
        Custom = 1
    }

    public enum GroupType
    {
        Folder = 0,
        Form = 1
    }

    /// <summary>
    /// How a named SQL data set runs: as a query, as a stored procedure, or as a non-query.
    /// </summary>
    public enum ExeuteType
    {
        SqlQuery = 0,
        SqlProcedure = 1,
        SqlExecute = 2
    }
}
