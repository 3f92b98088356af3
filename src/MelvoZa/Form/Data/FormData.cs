/*
 * A form row as FormDao reads and writes it: layout contents, script and style hooks, table and
 * connection settings, status, page type, version and creator. A write takes GroupId from
 * FormGroup whenever FormGroup is set.
 */
using System;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A form: one row per PC form and one per mobile form; the pair shares FormSettingId.
    /// </summary>
    public class FormData
    {
        public string Id { get; set; }

        public string FormName { get; set; }

        public string Description { get; set; }

        public string Remark { get; set; }

        public string Contents { get; set; }

        public string TableName { get; set; }

        public string Theme { get; set; }

        public string Style { get; set; }

        public string Assembly { get; set; }

        public string JsExtend { get; set; }

        public int Readonly { get; set; }

        public int RequiredMark { get; set; }

        public string ChartTheme { get; set; }

        public DataSourceType DataSourceType { get; set; }

        public PublishStatus PublishStatus { get; set; }

        /// <summary>
        /// The group of GroupId; not a column, loaded by every FormDao read.
        /// </summary>
        public FormGroupData FormGroup { get; set; }

        public string GroupId { get; set; }

        public string OnLoadBefore { get; set; }

        public string OnLoaded { get; set; }

        public string PublicExtend { get; set; }

        public string PublicCss { get; set; }

        public string FormSettingId { get; set; }

        public int FormVer { get; set; }

        public string VerRemark { get; set; }

        /// <summary>
        /// Together with FormSettingId, this picks one row of a pair; GetAllFormsByGroupId keeps
        /// only Computer.
        /// </summary>
        public PageType PageType { get; set; }

        public string PrimaryKey { get; set; }

        public string ConnStringKey { get; set; }

        public string Resources { get; set; }

        public string CreatorId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Nullable, unlike CreateTime, so a form can have no modification time.
        /// </summary>
        public DateTime? ModifiedTime { get; set; }

        public FormType FormType { get; set; }
    }
}
