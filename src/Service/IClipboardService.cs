using MelvoZa.Dto.Org;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    /// <summary>
    /// Per-user designer clipboard, keyed by page type for existence checks and by clipboard id for
    /// reads.
    /// </summary>
    public interface IClipboardService
    {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IClipboardDao ClipboardDao { get; }

        /// <summary>
        /// 创建表单剪贴板
        /// </summary>
        /// <param name="user">登录用户信息</param>
        /// <param name="clipboardInfo">表单信息</param>
        /// <returns>创建好的表单信息</returns>
        ClipboardInfo Create(UserInfo user, ClipboardInfo clipboardInfo);

        /// <summary>
        /// 剪贴板是否存在
        /// </summary>
        /// <param name="user">登录用户信息</param>
        /// <param name="pageType">页面类型</param>
        /// <returns>是否存在</returns>
        bool Exist(UserInfo user, int pageType);

        /// <summary>
        /// 获取表单剪贴板
        /// </summary>
        /// <param name="clipboardId">剪贴板Id</param>
        /// <returns>剪贴板信息</returns>
        ClipboardInfo Get(string clipboardId);

        /// <summary>
        /// 获取属性对应的字段
        /// </summary>
        /// <param name="propertyName">属性</param>
        /// <returns>属性对应的字段</returns>
        string MapColumn(string propertyName);
    }
}
