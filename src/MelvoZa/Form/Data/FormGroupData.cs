using System;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A form group: a folder, or the root of an app; RootId is empty for a root.
    /// </summary>
    public class FormGroupData
    {
        public string Id { get; set; }

        public string GroupName { get; set; }

        public string GroupNo { get; set; }

        public GroupType GroupType { get; set; }

        public string RootId { get; set; }

        public string ParentId { get; set; }

        public string AppId { get; set; }

        public PublishStatus PublishStatus { get; set; }

        public string CreatorId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
