/*
 * A service contract whose one member exposes the extend SQL execute data access object.
 */
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service
{
    public interface IExtendSqlExecuteService
    {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IExtendSqlExecuteDao ExtendSqlExecuteDao { get; }

    }
}
