/*
 * Reads and writes form rows and keeps each row's FormGroup in step with its GroupId. Queries are
 * built from clause strings, where If leaves out a filter whose value is not given. InGroup
 * reaches a group's descendants and, when asked, the groups shared to it. Load fills the groups of
 * all rows of a read with one query, and Prepare sets GroupId from FormGroup before a write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Data
{
    public interface IFormDao : IBaseServiceDao<FormTable, FormData>
    {
        IEnumerable<FormData> GetForms(string formGroupId, bool containShared);

        IEnumerable<FormData> GetForms(string formGroupId, string pageType, bool containShared);

        IEnumerable<FormData> GetForms(string tableName, string pageType, string dataSourceType);

        IEnumerable<FormData> GetForms(string groupId, string formName, string status, string sort, string order, PagingContext pagingContext, string pageType);

        IEnumerable<FormData> GetAllFormsByGroupId(string formGroupId, bool containShared);

        IEnumerable<FormData> GetFormsByGroupId(string groupId, PagingContext pagingContext, string pageType);

        FormData GetFormBySettingId(string formSettingId, PageType pageType);

        string GetFormIdBySettingId(string formSettingId, PageType pageType);
    }

    /// <summary>
    /// Forms (c_form). Every read loads FormGroup from the row of GroupId; writes store FormGroup.Id as GroupId
    /// when FormGroup is set.
    /// </summary>
    public class FormDao : BaseServiceDao<FormTable, FormData>, IFormDao
    {
        private const string Shared = "SELECT `GroupId` FROM `c_formgroupshare` WHERE `ShareGroupId` = @groupId";

        public IEnumerable<FormData> GetForms(string formGroupId, bool containShared)
        {
            // Passing null for pageType leaves out the page-type filter.
            return GetForms(formGroupId, null, containShared);
        }

        public IEnumerable<FormData> GetForms(string formGroupId, string pageType, bool containShared)
        {
            // The group id is bound as groupId because that is the name InGroup's SQL uses.
            return Query(Where(InGroup(containShared), If(pageType, "`PageType` = @pageType")), new { groupId = formGroupId, pageType });
        }

        public IEnumerable<FormData> GetForms(string tableName, string pageType, string dataSourceType)
        {
            // The table name is always matched; page type and data source type narrow the result
            // only when given.
            return Query(Where("`TableName` = @tableName", If(pageType, "`PageType` = @pageType"), If(dataSourceType, "`DataSourceType` = @dataSourceType")),
                new { tableName, pageType, dataSourceType });
        }

        public IEnumerable<FormData> GetForms(string groupId, string formName, string status, string sort, string order, PagingContext pagingContext, string pageType)
        {
            PublishStatus publishStatus;
            // Parses case-insensitively, so published gives PublishStatus.Published. Null, empty
            // or an unknown name gives false and no status filter, while numeric strings also
            // parse, as Enum.TryParse allows.
            bool byStatus = Enum.TryParse(status, true, out publishStatus);
            string where = Where("`GroupId` = @groupId", If(formName, Contains("FormName", "formName")),
                byStatus ? "`PublishStatus` = @publishStatus" : null, If(pageType, "`PageType` = @pageType"));
            // publishStatus is bound even when its clause is absent. The group match here is
            // exact, with no descendants or shares.
            return Query(where, new { groupId, formName, publishStatus, pageType }, OrderBy(sort, order), pagingContext);
        }

        public IEnumerable<FormData> GetAllFormsByGroupId(string formGroupId, bool containShared)
        {
            // Only Computer page-type forms, unpaged, from the group, its descendants and, when
            // asked, the shared groups.
            return Query(Where(InGroup(containShared), "`PageType` = @pageType"), new { groupId = formGroupId, pageType = PageType.Computer });
        }

        public IEnumerable<FormData> GetFormsByGroupId(string groupId, PagingContext pagingContext, string pageType)
        {
            // No name, status or sort is given, so only the group and page type filter the page.
            return GetForms(groupId, null, null, null, null, pagingContext, pageType);
        }

        public FormData GetFormBySettingId(string formSettingId, PageType pageType)
        {
            // First matching row; the page type picks one form of the pair that shares the setting
            // id.
            return Query("`FormSettingId` = @formSettingId AND `PageType` = @pageType", new { formSettingId, pageType }).FirstOrDefault();
        }

        public string GetFormIdBySettingId(string formSettingId, PageType pageType)
        {
            // The join keeps only forms whose setting row exists. ORDER BY with LIMIT 1 returns
            // the lowest id when several match.
            return Scalar<string>("SELECT f.`Id` FROM " + Table + " f JOIN `c_formsetting` s ON s.`Id` = f.`FormSettingId`"
                + " WHERE f.`FormSettingId` = @formSettingId AND f.`PageType` = @pageType ORDER BY f.`Id` LIMIT 1", new { formSettingId, pageType });
        }

        protected override FormData Prepare(FormData data)
        {
            // When FormGroup is set, its Id replaces GroupId even if that Id is null. Without
            // FormGroup, GroupId is written as it is.
            if (data.FormGroup != null)
            {
                data.GroupId = data.FormGroup.Id;
            }
            return data;
        }

        protected override List<FormData> Load(List<FormData> rows)
        {
            // Collects the distinct non-null group ids; when there are none, no query runs and
            // FormGroup is left untouched.
            string[] ids = rows.Select(f => f.GroupId).Where(id => id != null).Distinct().ToArray();
            if (ids.Length > 0)
            {
                // One IN query fetches all the groups, and the map ignores case, so ids that
                // differ only in case still match.
                Dictionary<string, FormGroupData> groups = Rows<FormGroupData>("SELECT * FROM `c_formgroup` WHERE `Id` IN @ids", new { ids })
                    .ToDictionary(g => g.Id, StringComparer.OrdinalIgnoreCase);
                foreach (FormData form in rows)
                {
                    FormGroupData group;
                    // A group id with no matching row sets FormGroup to null, replacing any
                    // earlier value.
                    form.FormGroup = form.GroupId != null && groups.TryGetValue(form.GroupId, out group) ? group : null;
                }
            }
            return rows;
        }

        /// <summary>
        /// The form's group is the given group or one of its descendants (RootId), or, when shared forms count,
        /// a group shared to it or one of that group's descendants.
        /// </summary>
        private static string InGroup(bool containShared)
        {
            string groups = "`Id` = @groupId OR `RootId` = @groupId";
            if (containShared)
            {
                groups += " OR `Id` IN (" + Shared + ") OR `RootId` IN (" + Shared + ")";
            }
            // With containShared false the result is GroupId IN (SELECT Id FROM c_formgroup WHERE
            // Id = @groupId OR RootId = @groupId); with true, the two IN clauses on Shared are
            // appended inside that WHERE.
            return "`GroupId` IN (SELECT `Id` FROM `c_formgroup` WHERE " + groups + ")";
        }
    }
}
