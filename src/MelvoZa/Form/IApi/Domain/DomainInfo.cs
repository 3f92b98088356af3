/*
 * Plain data classes for the forms API: data pairs, table columns, language texts, form groups and
 * their shares, templates and template files, log entries, clipboard items, attachments, layouts,
 * add-ons and the control palette. They hold no logic. The only code is in the two control
 * classes' constructors, which start their lists empty. FormGroupInfo and FormTemplateInfo hold
 * their own type in Children, so each can carry a tree.
 */
using System;
using System.Collections.Generic;

namespace MelvoZa.Form.IApi.Domain
{
    /// <summary>
    /// One data element id and its value.
    /// </summary>
    public class DataPairInfo
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// A column of a form's data table.
    /// </summary>
    public class DataFieldInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool NotNull { get; set; }
        public bool IsCreateIndex { get; set; }
        public bool Exist { get; set; }
        public string ControlType { get; set; }
        public string ControlDbType { get; set; }
    }

    public class CustomLanguageInfo
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Cn { get; set; }
        public string Tw { get; set; }
        public string En { get; set; }
        public string Ja { get; set; }
        public string GroupId { get; set; }
        public DateTime CreateTime { get; set; }
        public string CreatorId { get; set; }
        public string ModifierId { get; set; }
        public DateTime ModifiedTime { get; set; }
    }

    public class FormGroupInfo
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        /// <summary>
        /// FormGroupService.Create derives this value from the parent. It is empty for a top group,
        /// the parent's Id for a child of a top group, and the parent's RootId below that.
        /// </summary>
        public string RootId { get; set; }
        public string GroupName { get; set; }
        public string GroupNo { get; set; }
        public string AppId { get; set; }
        public string CreatorID { get; set; }
        /// <summary>
        /// FormGroupService.TogglePublish writes this value when it finds a group with the given
        /// id.
        /// </summary>
        public PublishStatus PublishStatus { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public long Perm { get; set; }
        /// <summary>
        /// FormGroupService.GetChildrenFormGroups(parentGroupId, true) fills this at every level. A
        /// group with no children gets an empty list there.
        /// </summary>
        public IList<FormGroupInfo> Children { get; set; }
    }

    /// <summary>
    /// GroupId is shared to ShareGroupId.
    /// </summary>
    public class FormGroupShareInfo
    {
        public string GroupId { get; set; }
        public string ShareGroupId { get; set; }
    }

    public class FormTemplateInfo
    {
        public string Id { get; set; }
        public string TemplateName { get; set; }
        public string TemplateCode { get; set; }
        public string ParentId { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string CreatorId { get; set; }
        public string ModifiedID { get; set; }
        public string CreatorOperatorName { get; set; }
        public string ModifiedfyOperatorName { get; set; }
        public long TemplateSize { get; set; }
        public string IsSystem { get; set; }
        public IList<FormTemplateInfo> Children { get; set; }
    }

    public class TemplateFileInfo
    {
        public string Id { get; set; }
        public string FileId { get; set; }
        public long FileSize { get; set; }
        public int CreatorID { get; set; }
        public int ModifiedID { get; set; }
        public string FileName { get; set; }
        public string FolderId { get; set; }
        public string Template_Name { get; set; }
        public string Template_Code { get; set; }
    }

    public class OperationLogInfo
    {
        public string Id { get; set; }
        public string FormId { get; set; }
        public string FormName { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string RootGroupId { get; set; }
        public string TableName { get; set; }
        public string RecordId { get; set; }
        public string OptBefore { get; set; }
        public string OptAfter { get; set; }
        public string OptContent { get; set; }
        public string OptUserId { get; set; }
        public string OptUserName { get; set; }
        public int OptType { get; set; }
        public DateTime OptTime { get; set; }
    }

    public class ClipboardInfo
    {
        public string Id { get; set; }
        public string Contents { get; set; }
        public string CreateId { get; set; }
        public string FormGroupId { get; set; }
        public string Platform { get; set; }
    }

    /// <summary>
    /// A file attached to a record; the Escape* members carry URL-encoded name, remark and type.
    /// </summary>
    public class AttachmentInfo
    {
        public string Id { get; set; }
        public string RefId { get; set; }
        public string ControlId { get; set; }
        public int FileId { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string FileType { get; set; }
        public string EscapeName { get; set; }
        public string EscapeRemark { get; set; }
        public string EscapeFileType { get; set; }
        public AttachmentOperateType OperateType { get; set; }
    }

    public class CustormFormDTO
    {
        public string Id { get; set; }
        public string CreatorId { get; set; }
        public string ModifierId { get; set; }
        public string LayoutName { get; set; }
        public string LayoutCode { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// A server-side page-load handler add-on.
    /// </summary>
    public class ExtendInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public DateTime ModifyTime { get; set; }
    }

    /// <summary>
    /// A client-side script add-on.
    /// </summary>
    public class JSExtendInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ScriptsPath { get; set; }
        public DateTime ModifyTime { get; set; }
    }

    public class CommonControlCategoryInfo
    {
        public CommonControlCategoryInfo()
        {
            // The list starts empty so controls can be added at once; the setter can still replace
            // it, including with null.
            Controls = new List<CommonControlInfo>();
        }

        public string Name { get; set; }
        public int Sort { get; set; }
        public IList<CommonControlInfo> Controls { get; set; }
    }

    public class CommonControlInfo
    {
        public CommonControlInfo()
        {
            // Both lists start empty for the same reason, and either can be replaced through its
            // setter.
            Scripts = new List<string>();
            Links = new List<string>();
        }

        public string Name { get; set; }
        public int Sort { get; set; }
        public string Icon { get; set; }
        public string Type { get; set; }
        public bool IsCompress { get; set; }
        public IList<string> Scripts { get; set; }
        public IList<string> Links { get; set; }
    }
}
