/*
 * Queries saved custom layouts through the base DAO: a filtered, sorted and paged list, and a
 * lookup by id.
 */
using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    public interface ICustomFormLayoutDao : IBaseServiceDao<CustomFormLayoutTable, CustomFormLayoutData>
    {
        IEnumerable<CustomFormLayoutData> GetCustomFormLayoutList(string layoutName, string sort, string order, PagingContext pagingContext);

        CustomFormLayoutData GetDataById(string id);
    }

    public class CustomFormLayoutDao : BaseServiceDao<CustomFormLayoutTable, CustomFormLayoutData>, ICustomFormLayoutDao
    {
        public IEnumerable<CustomFormLayoutData> GetCustomFormLayoutList(string layoutName, string sort, string order, PagingContext pagingContext)
        {
            // The name filter is added only when layoutName is given. Sort and order go to
            // OrderBy, and the page size to the paging context.
            return Query(If(layoutName, Contains("LayoutName", "layoutName")), new { layoutName }, OrderBy(sort, order), pagingContext);
        }

        public CustomFormLayoutData GetDataById(string id)
        {
            return GetById(id);
        }
    }
}
