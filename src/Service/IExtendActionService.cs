/*
 * A service contract whose one member exposes the extend action data access object.
 */
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service
{
  public  interface IExtendActionService
    {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IExtendActionDao ExtendActionDao { get; }

    }
}
