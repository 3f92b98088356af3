/*
 * Serves the file entries inside resource folders and builds HTML include tags for a group's
 * system folder. Two caches sit in front of the DAOs. FormFileResourcesDetailCacheManger holds tag
 * strings under "fileresourcessystem_{group}" and single file details under
 * "eformfileresourcesdetail_{file}". FormFileResourceDataCacheManger holds ".js" path lists under
 * "fileresourcesListAppId_{group}". Writes go to FileResourcesDetailDao first and then remove
 * entries from these caches or clear them. Creating a file first resolves the folder chain through
 * the recursive GetFilePath, which finds the owning group and the relative path.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using System.Collections.Generic;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using System.IO;

namespace MelvoZa.Form.Core.Service
{
    public class FileResourcesDetailService: IFileResourcesDetailService
    {
        public IFileResourcesDetailDao FileResourcesDetailDao{ get; private set; }
         /// <summary>
         /// Used for folder lookups: finding a group's system folder, and walking parent folders in
         /// GetFilePath.
         /// </summary>
         public IFileResourcesDao fileResourcesDao { get; set; }
        public IFormGroupService formGroupService { get; set; }
        
        public FileResourcesDetailService()
        {
            this.FileResourcesDetailDao = Helper.ServiceHelper.Service<FileResourcesDetailDao>();
            this.fileResourcesDao = Helper.ServiceHelper.Service<FileResourcesDao>();
            this.formGroupService = Helper.ServiceHelper.Service<FormGroupService>();
        }   
        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public List<FileResourcesDetailData> GetFileResourcesDetailByFolderId(string folderId)
        {
            // Materializes the DAO result into a List.
            return this.FileResourcesDetailDao.GetFileSourceByFolderId(folderId).ToList();
        }
        /// <summary>
        /// 获取公共文件
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public string GetSystemFileResources(string groupId)
        {
            // Stays empty when the group has no system folder or no css/js files. The empty string
            // is still cached, so later calls skip the database until the cache entry is removed.
            string systemFileStr = string.Empty;
            string key = string.Format("fileresourcessystem_{0}", groupId);
            var cacheObj = Utility.FormFileResourcesDetailCacheManger.Get(key);
            if (cacheObj == null)
            {
                // The system folder is a direct child of the group flagged IsSystem "1"; only the
                // first match is read.
                var fileResourceList = fileResourcesDao.Select(a => a.ParentId == groupId && a.IsSystem == "1").ToList();
                if (fileResourceList != null && fileResourceList.Count > 0)
                {
                   var detailFiles = this.FileResourcesDetailDao.GetFileSourceByFolderId(fileResourceList[0].Id).ToList();
                    if (detailFiles != null && detailFiles.Count > 0)
                    {
                        foreach (var item in detailFiles)
                        {
                            // Lowercased so "site.CSS" gives ".css" and matches; files of any
                            // other extension produce no tag.
                            string extension = Path.GetExtension(item.StoragePath).ToLower();
                            if (extension == ".css")
                            {
                                // The t query value is ModifyTime in yyyyMMddHHmmss form, so the
                                // URL changes whenever the file is modified.
                                systemFileStr += string.Format("<link rel=\"stylesheet\" href=\"/{0}?t={1}\" />\r\n",
                                    item.StoragePath, item.ModifyTime.ToString("yyyyMMddHHmmss"));
                            }
                            else if (extension == ".js")
                            {
                                systemFileStr += string.Format("<script src=\"/{0}?t={1}\"></script>\r\n",
                                    item.StoragePath, item.ModifyTime.ToString("yyyyMMddHHmmss"));
                            }
                        }
                    }
                }
                Utility.FormFileResourcesDetailCacheManger.Add(key, systemFileStr);
                return systemFileStr;
            }

            // A cache hit is assumed to hold the string stored above.
            return (string)cacheObj;
        }


        /// <summary>
        /// 根据表单Id获取公共文件
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public List<EformFileResourceData> GetFileSourceByAppId(string groupid)
        {
            List<EformFileResourceData> list = new List<EformFileResourceData>();
            string key = string.Format("fileresourcesListAppId_{0}", groupid);
            // Cached lists are returned as they are; the "as" cast yields null if the entry holds
            // some other type.
            if (Utility.FormFileResourceDataCacheManger.ContainsKey(key))
            {
                
                return Utility.FormFileResourceDataCacheManger.Get(key) as List<EformFileResourceData>;
            }
            // Only ".js" files under the root group are collected.
            var result =FileResourcesDetailDao.GetFileSourceByRootGroupId(groupid, ".js");
            if (result != null && result.Any())
            {
                foreach (FileResourcesDetailData item in result)
                {
                    EformFileResourceData model = new EformFileResourceData();
                    // Each backslash becomes "//" and "//" is prepended, so "lib\a.js" becomes
                    // "//lib//a.js"; StoragePath gets the same treatment.
                    model.FilePath = "//" + item.FilePath.Replace("\\", "//"); 
                    model.StoragePath = "//" + item.StoragePath.Replace("\\", "//");
                    list.Add(model);
                }
                // Only non-empty results are cached, so a group with no scripts is queried again
                // on every call.
                Utility.FormFileResourceDataCacheManger.Add(key, list);
            }
            return list;

        }

        /// <summary>
        /// 获取表单公共文件
        /// </summary>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public List<FileResourcesDetailData> GetFilesByGroupId(string groupid)
        {
            // An empty extension filter takes files of every type; AutoMapper copies the result
            // into a new list.
            return AutoMapper.Mapper.Map<List<FileResourcesDetailData>>(FileResourcesDetailDao.GetFileSourceByRootGroupId(groupid, ""));
        }

        /// <summary>
        /// 根据文件Id获取文件详情
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public FileResourcesDetailData GetFileResourcesDetailById(string fileId)
        {
            // Shares the detail cache with the include-tag strings, so a ClearAll there drops both
            // kinds of entry.
            string key = string.Format("eformfileresourcesdetail_{0}", fileId);
            var cacheObj = Utility.FormFileResourcesDetailCacheManger.Get(key);
            if (cacheObj == null)
            {
                var detailFiles = this.FileResourcesDetailDao.GetFileSourceById(fileId).ToList();
                // A missing file returns null and is not cached.
                if (detailFiles == null || detailFiles.Count == 0) return null;
                // Copies only the first row and only the listed fields; FilePath is not among
                // them.
                FileResourcesDetailData item = new FileResourcesDetailData
                {

                    Id = detailFiles[0].Id,
                    FolderId = detailFiles[0].FolderId,
                    FileName = detailFiles[0].FileName,
                    FileSize = detailFiles[0].FileSize,
                    CreateId = detailFiles[0].CreateId,
                    CreateTime = detailFiles[0].CreateTime,
                    ModifyId = detailFiles[0].ModifyId,
                    ModifyTime = detailFiles[0].ModifyTime,
                    StoragePath = detailFiles[0].StoragePath
                };
                Utility.FormFileResourcesDetailCacheManger.Add(key, item);
                return item;
            }
            return cacheObj as FileResourcesDetailData;
        }   
        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="fileId"></param>
        /// <param name="fileName"></param>
        /// <param name="fleSize"></param>
        /// <param name="userId"></param>
        /// <param name="storagePath"></param>
        /// <returns></returns>
        public bool CreateFile(string folderId, string fileId, string fileName, long fleSize, string userId,   string storagePath, out string msg)
        {
            // Keeps the dot, so "x/app.js" gives ".js".
            var type = Path.GetExtension(storagePath);
            string folderCacheKey = string.Format("fileresourcessystem_{0}", folderId);
            // Removes the tag string cached under folderId itself, which is the right key when the
            // file goes straight under a group.
            if (Utility.FormFileResourcesDetailCacheManger.ContainsKey(folderCacheKey))
            {
                Utility.FormFileResourcesDetailCacheManger.Remove(folderCacheKey);
            }
            // Every cached ".js" list is dropped, because the owning group is not known until
            // GetFilePath runs.
            Utility.FormFileResourceDataCacheManger.ClearAll();

            string groupId;
            var filePath = GetFilePath(folderId, "", out groupId);
            filePath = Path.Combine(filePath, fileName);
            // After resolution, the tag cache of the group that actually owns the folder is
            // removed too.
            string groupCacheKey = string.Format("fileresourcessystem_{0}", groupId);
            if (Utility.FormFileResourcesDetailCacheManger.ContainsKey(groupCacheKey))
            {
                Utility.FormFileResourcesDetailCacheManger.Remove(groupCacheKey);
            }
            // Both the caller's storage path and the computed folder-relative path go to the DAO,
            // together with the resolved group.
            return FileResourcesDetailDao.CreateFile(folderId, fileId, fileName, fleSize, type, userId, filePath, storagePath, groupId, out msg);
        }

        /// <summary>
        /// 获取文件路径
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="filePath"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private string GetFilePath(string folderId, string filePath, out string groupId)
        {
            // An id that is not a folder is taken to be the group id, which ends the recursion.
            // Example: folder "css" under folder "lib", whose ParentId and FormGroupId are both G.
            // Calling with ("css", "") gives "css", then recurses to "lib" and returns "lib"
            // joined to "css" with the platform separator, with groupId G.
            if (fileResourcesDao.IsExtis(folderId))
            {
                var folder = fileResourcesDao.GetDbDataById(folderId);
                filePath =Path.Combine(folder.FolderName,filePath);
                // A folder whose ParentId equals its FormGroupId sits directly under the group, so
                // the walk stops there.
                if (folder.FormGroupId == folder.ParentId)
                {
                    groupId = folder.FormGroupId;
                    return filePath;
                }
                else
                {
                    return GetFilePath(folder.ParentId, filePath, out groupId);
                }
            }
            else
            {
                groupId = folderId;
                return filePath;
            }
          
        }

        /// <summary>
        /// 修改文件
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="fileName"></param>
        /// <param name="fleSize"></param>
        /// <param name="userId"></param>
        /// <param name="storagePath"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool UpdateById(string fileId, string fileName, long fleSize, string userId, string storagePath, out string msg)
        {
            // On failure the caches are left as they are and the DAO's msg is returned.
            bool isSuccess = FileResourcesDetailDao.UpdateById(fileId, fileName, fleSize, userId, storagePath, out msg);
            if (isSuccess)
            {
                // The file's details and its group's include tags are both in the detail cache,
                // which is cleared entirely, as DeleteById does.
                Utility.FormFileResourcesDetailCacheManger.ClearAll();
                Utility.FormFileResourceDataCacheManger.ClearAll();
            }
            return isSuccess;
        }
        /// <summary>
        /// 删除资料
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool DeleteById(string fileId, out string msg)
        {
            // The deleted file's group is not resolved here, so both caches are cleared in full.
            bool isSuccess = FileResourcesDetailDao.DeleteById(fileId, out msg);
            if (isSuccess)
            {
                Utility.FormFileResourcesDetailCacheManger.ClearAll();
                Utility.FormFileResourceDataCacheManger.ClearAll();
            }

            return isSuccess;
        }
        public bool DeleteByFolderId(string folderId, out string msg)
        {
            // Clears in full on success, for the same reason as DeleteById.
            bool isSuccess = FileResourcesDetailDao.DeleteByFolderId(folderId, out msg);
            if (isSuccess)
            {
                Utility.FormFileResourcesDetailCacheManger.ClearAll();
                Utility.FormFileResourceDataCacheManger.ClearAll();
            }
            return isSuccess;
        }

        public bool CreateHistoryFile(string folderId, string fileId, string fileName, long fleSize, string userId, string storagePath, out string msg)
        {
            // As in CreateFile, the include cache of the resolved group is removed.
            var type =Path.GetExtension(storagePath);
            string groupId;
            // Resolves the group and path the same way as CreateFile, but no cache entry keyed by
            // folderId itself is removed.
            var filePath = Path.Combine(GetFilePath(folderId, "", out groupId), fileName);
            if (Utility.FormFileResourcesDetailCacheManger.ContainsKey("fileresourcessystem_" + groupId)) {
                Utility.FormFileResourcesDetailCacheManger.Remove("fileresourcessystem_" + groupId);
            }
            Utility.FormFileResourceDataCacheManger.ClearAll();
            return FileResourcesDetailDao.CreateHistoryFile(folderId, fileId, fileName, fleSize, type, userId, filePath, storagePath, groupId, out msg);
        }
        public bool Extis(string fileId)
        {

            // Passes straight through to the detail DAO.
            return FileResourcesDetailDao.Extis(fileId);
        }
    }
}
