/*
 * Reads form templates as a tree stored in c_formtemplate. Children are matched on ParentId, and
 * the top level is every row whose ParentId is null or empty.
 */
using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    public interface IFormTemplateDao : IBaseServiceDao<FormTemplateTable, FormTemplateData>
    {
        IEnumerable<FormTemplateData> GetChildrenFormTemplate(string parentId);

        IEnumerable<FormTemplateData> GetTopChildrenTemplate();
    }

    public class FormTemplateDao : BaseServiceDao<FormTemplateTable, FormTemplateData>, IFormTemplateDao
    {
        public IEnumerable<FormTemplateData> GetChildrenFormTemplate(string parentId)
        {
            return Query("`ParentId` = @parentId", new { parentId });
        }

        public IEnumerable<FormTemplateData> GetTopChildrenTemplate()
        {
            // COALESCE turns a null ParentId into '', so one test matches both null and empty
            // parents.
            return Query("COALESCE(`ParentId`, '') = ''", null);
        }
    }
}
