namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A static option list: DataSourceItems is a JSON array of { "text", "value" }.
    /// </summary>
    public class StaticDataSourceData
    {
        public string Id { get; set; }

        public string DataSourceItems { get; set; }
    }
}
