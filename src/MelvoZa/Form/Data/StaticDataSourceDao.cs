/*
 * Static data sources in c_staticdatasource get only the inherited BaseServiceDao operations and
 * add no queries of their own.
 */
namespace MelvoZa.Form.Data
{
    public interface IStaticDataSourceDao : IBaseServiceDao<StaticDataSourceTable, StaticDataSourceData>
    {
    }

    public class StaticDataSourceDao : BaseServiceDao<StaticDataSourceTable, StaticDataSourceData>, IStaticDataSourceDao
    {
    }
}
