using System;
using System.Collections.Generic;
using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
	/// <summary>
	/// Resource folders; the bool methods report success and put any reason text into msg.
	/// </summary>
	public interface IFileResourcesService {
		/// <summary>
		/// 数据访问实例
		/// </summary>
		IFileResourcesDao FileResourcesDao { get; }

		#region 目录

		/// <summary>
		/// 获取分组下Id获取自定义资源
		/// </summary>
		/// <param name="parentId">父级Id</param>
		/// <returns>自定义资源</returns>
		List<FileResourcesData> GetFileResourcesBuGroupId(string parentId, out bool isRootPath, out string parentFolderId);

		/// <summary>
		/// 创建历史目录
		/// </summary>
		/// <param name="parentId">父级Id</param>
		/// <param name="folderName">目录名</param>
		/// <param name="userId">创建人</param>
		/// <param name="isSystem">是否系统目录</param>
		/// <param name="oldFolderId">旧的目录Id</param>
		/// <returns>是否成功</returns>
		bool CreateHistoryFolder(string parentId, string folderName, string userId, bool isSystem, out string oldFolderId);

		/// <summary>
		/// 新建目录
		/// </summary>
		/// <param name="parentId">父级Id</param>
		/// <param name="folderName">目录名</param>
		/// <param name="userId">创建人</param>
		/// <param name="folderId">目录Id</param>
		/// <param name="msg">返回消息</param>
		/// <returns>是否成功</returns>
		bool CreateFolder(string parentId, string folderName, string userId, string folderId, out String msg);

		/// <summary>
		/// 创建系统目录
		/// </summary>
		/// <param name="groupId">分组id</param>
		/// <param name="folderId">目录名</param>
		/// <returns>是否成功</returns>
		bool CreateSystemFolder(string groupId, string folderId);

		/// <summary>
		/// 更新自定义资源
		/// </summary>
		/// <param name="folderId">目录Id</param>
		/// <param name="folderName">目录名</param>
		/// <param name="userId">修改人</param>
		/// <param name="msg">返回消息</param>
		/// <returns>是否成功</returns>
		bool UpdateById(string folderId, string folderName, string userId, out string msg);

		/// <summary>
		/// 根据文件夹id删除文件夹
		/// </summary>
		/// <param name="folderId">文件夹id</param>
		/// <param name="msg">返回消息</param>
		/// <returns>是否成功</returns>
		bool DeleteById(string folderId, out string msg);

		/// <summary>
		/// 根据父级ID查询文件夹
		/// </summary>
		/// <param name="parentId">父级Id</param>
		/// <returns>文件夹列表</returns>
		List<FileResourcesData> GetFoldersByParentId(string parentId);

		/// <summary>
		/// 目录是否存在
		/// </summary>
		/// <param name="folderId">目录Id</param>
		/// <returns>是否存在</returns>
		bool Extis(string folderId);
		#endregion
	}
}
