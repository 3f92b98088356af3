/*
 * A contract for initialisation; its one operation sets up the default form group.
 */
namespace MelvoZa.Form.Core.Service
{
    public interface IInitializerService
    {
        /// <summary>
        /// 初始化表单分组
        /// </summary>
        void InitDefaultGroup();
    }
}
