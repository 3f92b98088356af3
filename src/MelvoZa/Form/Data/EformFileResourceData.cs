namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Paths of a public file of a group.
    /// </summary>
    public class EformFileResourceData
    {
        public string FilePath { get; set; }

        public string StoragePath { get; set; }
    }
}
