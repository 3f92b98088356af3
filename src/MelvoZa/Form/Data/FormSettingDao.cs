/*
 * Reads form versions keyed by form id and version number. Single-version lookups share the
 * ByVersion clause. IsExistFormVersion builds on the id lookup, and GetDevelopVerDataByFormId
 * fixes the version at 0. GetDataByFormId lists all versions with an optional remark filter, a
 * chosen column set, sorting and paging.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelvoZa.Form.Data
{
    public interface IFormSettingDao : IBaseServiceDao<FormSettingTable, FormSettingData>
    {
        FormSettingData GetDataByFormIdAndFormVer(string formId, int formVer);

        string GetIdByFormIdAndFormVer(string formId, int formVer);

        int GetMaxSettingVer(string formId);

        bool IsExistFormVersion(string formId, int formVer);

        FormSettingData GetDevelopVerDataByFormId(string formId);

        IEnumerable<FormSettingData> GetDataByFormId(string formId, string columns, string verRemark, string sortField, string sortDirection, PagingContext pagingContext);
    }

    /// <summary>
    /// Form versions (c_formsetting), one row per (PC form id, version); version 0 is the develop version.
    /// </summary>
    public class FormSettingDao : BaseServiceDao<FormSettingTable, FormSettingData>, IFormSettingDao
    {
        private const string ByVersion = "`FormId` = @formId AND `FormVer` = @formVer";

        public FormSettingData GetDataByFormIdAndFormVer(string formId, int formVer)
        {
            return Query(ByVersion, new { formId, formVer }).FirstOrDefault();
        }

        public string GetIdByFormIdAndFormVer(string formId, int formVer)
        {
            // Selects only the Id; From supplies the table and the WHERE clause.
            return Scalar<string>("SELECT `Id`" + From(ByVersion), new { formId, formVer });
        }

        public int GetMaxSettingVer(string formId)
        {
            // COALESCE gives 0 when the form has no versions, the same result as when only the
            // develop version 0 exists.
            return Scalar<int>("SELECT COALESCE(MAX(`FormVer`), 0)" + From("`FormId` = @formId"), new { formId });
        }

        public bool IsExistFormVersion(string formId, int formVer)
        {
            // A version counts as existing when its id can be read.
            return GetIdByFormIdAndFormVer(formId, formVer) != null;
        }

        public FormSettingData GetDevelopVerDataByFormId(string formId)
        {
            return GetDataByFormIdAndFormVer(formId, 0);
        }

        /// <summary>
        /// Every version of the form; <paramref name="columns"/> lists the properties to read (comma-separated,
        /// Id always included), all of them when empty.
        /// </summary>
        public IEnumerable<FormSettingData> GetDataByFormId(string formId, string columns, string verRemark, string sortField, string sortDirection, PagingContext pagingContext)
        {
            // Each requested name is trimmed and mapped through ColumnValues, Id is appended, and
            // repeats are removed before escaping. For example, FormVer,FormVer selects the mapped
            // FormVer once, plus Id.
            string select = string.IsNullOrEmpty(columns) ? "*" : string.Join(", ",
                columns.Split(',').Select(c => ColumnValues[c.Trim()]).Append("Id").Distinct().Select(Escape));
            // The remark filter is added only when verRemark is given.
            return Query(Where("`FormId` = @formId", If(verRemark, Contains("VerRemark", "verRemark"))), new { formId, verRemark },
                OrderBy(sortField, sortDirection), pagingContext, select);
        }
    }
}
