/*
 * Manages resource folders beneath form groups and other folders, mostly by delegating to
 * FileResourcesDao. FormGroupDao decides whether an id names a form group. That check drives two
 * things: listing a group auto-creates its system folder, and new folders get a FormGroupId only
 * when their parent is a group. Delete, rename, existence and plain listing calls pass straight to
 * the DAO.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using MelvoZa.Form.Data;
using MelvoZa.Dto.Org;
using System.Collections.Generic;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    public class FileResourcesService : IFileResourcesService
    {
        public IFileResourcesDao FileResourcesDao { get; private set; }

        public IFormGroupDao FormGroupDao { get; private set; }
        public FileResourcesService()
        {
            this.FileResourcesDao = Helper.ServiceHelper.Service<FileResourcesDao>();
            this.FormGroupDao = Helper.ServiceHelper.Service<FormGroupDao>();
        }
        /// <summary>
        /// 获取文件组
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="isRootPath"></param>
        /// <param name="parentFolderId"></param>
        /// <returns></returns>
        public List<FileResourcesData> GetFileResourcesBuGroupId(string parentId, out bool isRootPath, out string parentFolderId)
        {
            // True when parentId names a form group rather than a folder.
            isRootPath = FormGroupDao.IsExtis(parentId);
            //获取上级Id
            var parentData = FileResourcesDao.GetDbDataById(parentId);
            // The folder's own parent is returned for navigation, or "" when parentId is not a
            // folder, for example a group id.
            parentFolderId = parentData == null ? "" : parentData.ParentId;
            var fileData = FileResourcesDao.GetFileSourceByGroupId(parentId).ToList();
            //如果等于rootpath，就去数据库查，判断是不否有系统文件夹，如果没有自动创建，并且返回数据
            if (isRootPath)
            {
                // Runs when the group has no children, or none flagged IsSystem "1". The list is
                // reloaded only if the DAO reports that creation succeeded; otherwise the earlier
                // list is returned.
                if (fileData.Count == 0 || fileData.Where(a => a.IsSystem == "1").ToList().Count <= 0)
                {
                    if (FileResourcesDao.CreateSystemFolder(parentId, ""))
                    {
                        fileData = FileResourcesDao.GetFileSourceByGroupId(parentId).ToList();
                    }
                }
            }
            return fileData;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="folderName"></param>
        /// <param name="userId"></param>
        /// <param name="folderId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CreateFolder( string parentId, string folderName, string userId,string folderId, out string msg)
        {
            // A folder created directly under a group gets that group's id; a folder nested under
            // another folder gets null.
            string formGroupId =  FormGroupDao.GetDbDataById(parentId) != null ? parentId : null;
            return FileResourcesDao.CreateFolder(formGroupId, parentId, folderName, userId, folderId, out msg);

        }
        /// <summary>
        /// 创建历史版本文件夹
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="folderName"></param>
        /// <param name="userId"></param>
        /// <param name="isSystem"></param>
        /// <param name="oldFolderId"></param>
        /// <returns></returns>
        public bool CreateHistoryFolder(string parentId, string folderName, string userId, bool isSystem, out string oldFolderId)
        {         
            // Uses the same group rule as CreateFolder; oldFolderId is whatever the DAO sets.
            string formGroupId = FormGroupDao.GetDbDataById(parentId) != null ? parentId : null;
            return FileResourcesDao.CreateHistoryFolder(formGroupId, parentId, folderName, userId, isSystem, out oldFolderId);
        
        }

        /// <summary>
        /// 创建系统文件夹
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public bool CreateSystemFolder(string groupId,string folderId)
        {
            // Passes the ids to the DAO without checking them here.
            return FileResourcesDao.CreateSystemFolder(groupId, folderId);
        }
        /// <summary>
        /// 修改目录
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="folderName"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool UpdateById(string folderId,string folderName, string userId,  out string msg)
        {
            // Renames through the DAO; msg comes from the DAO.
            return FileResourcesDao.UpdateById(folderId, folderName, userId, out msg);
        }
        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool DeleteById(string folderId, out string msg)
        {
            // Deletes through the DAO; msg comes from the DAO.
            return FileResourcesDao.DeleteById(folderId, out msg);
        }
        /// <summary>
        /// 获目录
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public List<FileResourcesData> GetFoldersByParentId(string parentId)
        {
            // Uses the same DAO query as the group listing, but without the system-folder check.
            return FileResourcesDao.GetFileSourceByGroupId(parentId);
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public bool Extis(string folderId)
        {

            // Passes straight through to the folder DAO.
            return FileResourcesDao.Extis(folderId);
        }
    }
}
