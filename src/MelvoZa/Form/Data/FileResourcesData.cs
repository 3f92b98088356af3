using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A resource folder; ParentId is the parent folder, or the group for a top-level folder (then FormGroupId equals it). IsSystem is "1" for the system folder.
    /// </summary>
    public class FileResourcesData
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string FolderName { get; set; }

        public string FormGroupId { get; set; }

        public string IsSystem { get; set; }

        public string CreateId { get; set; }

        public DateTime CreateTime { get; set; }

        public string ModifyId { get; set; }

        public DateTime ModifyTime { get; set; }
    }
}
