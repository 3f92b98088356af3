namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A named SQL data set; ConString is a connection-string key.
    /// </summary>
    public class ExtendSqlExecuteData
    {
        public string Id { get; set; }

        public string Key { get; set; }

        public string GroupId { get; set; }

        public string Sql { get; set; }

        public string ConString { get; set; }

        public ExeuteType ExeuteType { get; set; }
    }
}
