using System.Linq;

namespace MelvoZa.Form.Data
{
    public interface IExtendSqlExecuteDao : IBaseServiceDao<ExtendSqlExecuteTable, ExtendSqlExecuteData>
    {
        ExtendSqlExecuteData GetExtendSqlExecuteDataByKey(string key);

        ExtendSqlExecuteData GetExtendSqlExecuteDataByKeyAndGroupId(string key, string groupId);
    }

    /// <summary>
    /// Named SQL data sets; each call returns a new instance, the first by Id when several match.
    /// </summary>
    public class ExtendSqlExecuteDao : BaseServiceDao<ExtendSqlExecuteTable, ExtendSqlExecuteData>, IExtendSqlExecuteDao
    {
        public ExtendSqlExecuteData GetExtendSqlExecuteDataByKey(string key)
        {
            return Query("`Key` = @key", new { key }).FirstOrDefault();
        }

        public ExtendSqlExecuteData GetExtendSqlExecuteDataByKeyAndGroupId(string key, string groupId)
        {
            return Query("`Key` = @key AND `GroupId` = @groupId", new { key, groupId }).FirstOrDefault();
        }
    }
}
