namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A user's designer clipboard; Platform is "poos" for the app, empty for the web.
    /// </summary>
    public class ClipboardData
    {
        public string Id { get; set; }

        public string Contents { get; set; }

        public string CreateId { get; set; }

        public string FormGroupId { get; set; }

        public string Platform { get; set; }
    }
}
