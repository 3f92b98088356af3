/*
 * Data carriers for forms and for the searches over forms, template files, custom layouts and
 * operation logs. FormDTO pairs a form's stored settings with its layout, which it holds both as
 * JSON text and as the read FormInfo. The search classes carry filter values with a page index, a
 * page size and sort text.
 */
using System;

namespace MelvoZa.Form.IApi.Domain
{
    /// <summary>
    /// A form record with its settings and its layout; Contents is the layout JSON, FormInfo the
    /// layout read from it.
    /// </summary>
    public class FormDTO
    {
        public string Id { get; set; }
        public string FormName { get; set; }
        public string Description { get; set; }
        public string TableName { get; set; }
        public DataSourceType DataSourceType { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// This is nullable, unlike CreateTime, so a form can carry no modification time at all.
        /// </summary>
        public DateTime? ModifiedTime { get; set; }
        public string CreatorId { get; set; }
        public PublishStatus Status { get; set; }
        public string Theme { get; set; }
        public string Style { get; set; }
        public string Assembly { get; set; }
        public string JsExtend { get; set; }
        public bool Readonly { get; set; }
        public bool RequiredMark { get; set; }
        public string ChartTheme { get; set; }
        public string PrimaryKey { get; set; }
        public string ConnStringKey { get; set; }
        public string FormSettingId { get; set; }
        public int FormVer { get; set; }
        public string VerRemark { get; set; }
        public string GroupId { get; set; }
        public string RootId { get; set; }
        public PageType PageType { get; set; }
        public string Contents { get; set; }
        public string Remark { get; set; }
        public string OnLoadBefore { get; set; }
        public string OnLoaded { get; set; }
        public string PublicExtend { get; set; }
        public string PublicCss { get; set; }
        public string Resources { get; set; }
        public FormInfo FormInfo { get; set; }
    }

    public class FormSearchInfo
    {
        public string GroupId { get; set; }
        public string FormName { get; set; }
        public string Status { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string Sort { get; set; }
        public string Order { get; set; }
        public string PageType { get; set; }
    }

    public class TemplateFileSearchInfo
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string Template_Name { get; set; }
        public string Template_Code { get; set; }
        public string Sort { get; set; }
        public string Order { get; set; }
    }

    public class CustomFormLayoutSearchInfo
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string LayoutName { get; set; }
        public string Sort { get; set; }
        public string Order { get; set; }
    }

    /// <summary>
    /// Operation log filters; empty members do not filter.
    /// </summary>
    public class OptLogEsSearchModel
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string OperateUser { get; set; }
        public string OperateUserId { get; set; }
        public string OptType { get; set; }
        public string FormName { get; set; }
        public string FormId { get; set; }
        public string TableName { get; set; }
        public string RecorldId { get; set; }
        public string OrderBy { get; set; }
        public bool Descending { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
