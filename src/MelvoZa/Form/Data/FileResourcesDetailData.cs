using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A file in a resource folder; GroupId is the group its top-level folder sits under.
    /// </summary>
    public class FileResourcesDetailData
    {
        public string Id { get; set; }

        public string FolderId { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string FileType { get; set; }

        public string GroupId { get; set; }

        public string CreateId { get; set; }

        public DateTime CreateTime { get; set; }

        public string ModifyId { get; set; }

        public DateTime ModifyTime { get; set; }

        public string StoragePath { get; set; }

        public string FilePath { get; set; }
    }
}
