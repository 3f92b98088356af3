/*
 * Queries uploaded template files. It can fetch one file by id, a sorted and paged list filtered
 * by template name and code, or a sequence holding the file with a given id.
 */
using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    public interface ITemplateFileDao : IBaseServiceDao<TemplateFileTable, TemplateFileData>
    {
        TemplateFileData GetDbDataById(string id);

        IEnumerable<TemplateFileData> QueryTempalteFileList(string templateName, string templateCode, string sort, string order, PagingContext page);

        IEnumerable<TemplateFileData> SelectoneFileInfo(string id);
    }

    public class TemplateFileDao : BaseServiceDao<TemplateFileTable, TemplateFileData>, ITemplateFileDao
    {
        public TemplateFileData GetDbDataById(string id)
        {
            return GetById(id);
        }

        public IEnumerable<TemplateFileData> QueryTempalteFileList(string templateName, string templateCode, string sort, string order, PagingContext page)
        {
            // Each condition is wrapped in If with the value it filters on. The names templateName
            // and templateCode must match the properties of the anonymous object handed to Query
            // below.
            string where = Where(If(templateName, Contains("Template_Name", "templateName")), If(templateCode, Contains("Template_Code", "templateCode")));
            return Query(where, new { templateName, templateCode }, OrderBy(sort, order), page);
        }

        public IEnumerable<TemplateFileData> SelectoneFileInfo(string id)
        {
            // Returns a sequence, not one object: the rows whose Id equals the given id.
            return Query("`Id` = @id", new { id });
        }
    }
}
