namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A file attached to a record (RefId) through a control.
    /// </summary>
    public class AttachmentData
    {
        public string Id { get; set; }

        public string RefId { get; set; }

        public string ControlId { get; set; }

        public int FileId { get; set; }

        public string Name { get; set; }

        public string Remark { get; set; }

        public string FileType { get; set; }
    }
}
