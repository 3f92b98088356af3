using System.Collections.Generic;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service
{
    /// <summary>
    /// File entries inside resource folders; the bool methods report success and put any reason
    /// text into msg.
    /// </summary>
    public interface IFileResourcesDetailService
    {

        /// <summary>
        /// Direct DAO access for queries this service does not wrap.
        /// </summary>
        IFileResourcesDetailDao FileResourcesDetailDao { get; }

        /// <summary>
        /// 根据目录获取文件列表
        /// </summary>
        /// <param name="folderId">目录Id</param>
        /// <returns>文件列表</returns>
        List<FileResourcesDetailData> GetFileResourcesDetailByFolderId(string folderId);

        /// <summary>
        /// 根据文件ID获取文件对象
        /// </summary>
        /// <param name="fileId">文件ID</param>
        /// <returns>文件对象</returns>
        FileResourcesDetailData GetFileResourcesDetailById(string fileId);
        /// <summary>
        /// 获取附件补丁
        /// </summary>
        /// <param name="groupid">分组ID</param>              
        List<EformFileResourceData> GetFileSourceByAppId(string groupid);

        /// <summary>
        /// 新建文件
        /// </summary>
        /// <param name="folderId">所属目录Id</param>
        /// <param name="fileId">文件Id</param>
        /// <param name="fileName">文件名</param>
        /// <param name="fleSize">文件大小</param>
        /// <param name="userId">创建人</param>
        /// <param name="storagePath">物理路径</param>
        /// <param name="msg">返回消息</param>
        /// <returns>是否成功</returns>
        bool CreateFile(string folderId, string fileId, string fileName, long fleSize, string userId, string storagePath, out string msg);

        /// <summary>
        /// 新建历史文件
        /// </summary>
        /// <param name="folderId">所属目录</param>
        /// <param name="fileId">文件ID</param>
        /// <param name="fileName">文件名</param>
        /// <param name="fleSize">文件大小</param>
        /// <param name="userId">创建人</param>
        /// <param name="storagePath">物理路径</param>
        /// <param name="msg">返回消息</param>
        /// <returns>是否成功</returns>
        bool CreateHistoryFile(string folderId, string fileId, string fileName, long fleSize, string userId, string storagePath, out string msg);

        /// <summary>
        /// 更新文件
        /// </summary>
        /// <param name="fileId">文件Id</param>
        /// <param name="fileName">文件名</param>
        /// <param name="fleSize">文件大小</param>
        /// <param name="userId">修改人</param>
        /// <param name="msg">返回消息</param>
        /// <returns>是否成功</returns>
        bool UpdateById(string fileId, string fileName, long fleSize, string userId, string storagePath, out string msg);
        /// <summary>
        /// 根据文件id删除文件
        /// </summary>
        /// <param name="fileId">文件Id</param>
        /// <param name="msg">返回消息</param>
        /// <returns>是否成功</returns>
        bool DeleteById(string fileId, out string msg);
        /// <summary>
        /// 根据目录Id删除文件
        /// </summary>
        /// <param name="folderId">目录Id</param>
        /// <param name="msg">返回消息</param>
        /// <returns>是否成功</returns>
        bool DeleteByFolderId(string folderId, out string msg);
        /// <summary>
        /// 获得系统盘目录
        /// </summary>
        string GetSystemFileResources(string groupId);
        /// <summary>
        /// 获取分组下的所有文件
        /// </summary>
        /// <param name="groupid">分组id</param>
        /// <returns>分组下的所有文件</returns>
        List<FileResourcesDetailData> GetFilesByGroupId(string groupid);
        /// <summary>
        /// 文件是否存在
        /// </summary>
        /// <param name="fileId">文件Id</param>
        /// <returns>是否存在</returns>
        bool Extis(string fileId);

    }
}
