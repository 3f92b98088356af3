/*
 * A service contract whose one member exposes the database source data access object.
 */
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
    public interface IDataBaseSourceService {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IDatabaseSourceDao DataBaseSourceDao { get; }

    }
}
