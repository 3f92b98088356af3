/*
 * One stored version of a form: the form's own settings copied alongside the version number and
 * remark, the PcContents and MbContents strings, Controls, and create and update audit fields.
 * FormSettingDao reads these rows by form id and version, or as a list for one form.
 */
using System;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// One version of a form's definition, stored under the PC form id; version 0 is the develop version.
    /// </summary>
    public class FormSettingData
    {
        public string Id { get; set; }

        public string FormId { get; set; }

        /// <summary>
        /// 0 marks the develop version, and GetMaxSettingVer returns the largest value over a
        /// form's rows.
        /// </summary>
        public int FormVer { get; set; }

        public string VerRemark { get; set; }

        public string PcContents { get; set; }

        public string MbContents { get; set; }

        public string Controls { get; set; }

        public string CreateId { get; set; }

        public DateTime CreateTime { get; set; }

        public string UpdateId { get; set; }

        /// <summary>
        /// Not nullable, unlike the form's ModifiedTime.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        public string FormName { get; set; }

        public string Description { get; set; }

        public string TableName { get; set; }

        public string Theme { get; set; }

        public string Style { get; set; }

        public string Assembly { get; set; }

        public string JsExtend { get; set; }

        public string ChartTheme { get; set; }

        public string OnLoadBefore { get; set; }

        public string OnLoaded { get; set; }

        public string PublicExtend { get; set; }

        public string PublicCss { get; set; }

        public string PrimaryKey { get; set; }

        public string ConnStringKey { get; set; }

        public string Resources { get; set; }

        public int Readonly { get; set; }

        public int RequiredMark { get; set; }

        public DataSourceType DataSourceType { get; set; }

        public PublishStatus PublishStatus { get; set; }

        /// <summary>
        /// A plain id; unlike FormData, no group object is loaded for it.
        /// </summary>
        public string GroupId { get; set; }

        public FormType FormType { get; set; }
    }
}
