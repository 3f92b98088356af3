namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A data-source record of a form group.
    /// </summary>
    public class DatabaseSourceData
    {
        public string Id { get; set; }

        public string GroupId { get; set; }
    }
}
