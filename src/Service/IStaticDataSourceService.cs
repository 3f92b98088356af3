/*
 * A service contract whose one member exposes the static data source data access object.
 */
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
    public interface IStaticDataSourceService {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IStaticDataSourceDao StaticDataSourceDao { get; }

    }
}
