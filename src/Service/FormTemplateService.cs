/*
 * Manages form templates, which form a tree linked by ParentId, and separately the template file
 * records, through two DAOs resolved in the constructor. Create, update and delete of templates
 * build or load FormTemplateData and write it through the template DAO. They then record an
 * operation log entry via the private Created, Updated and Deleted helpers, and return AutoMapper
 * copies as FormTemplateInfo. Deleting walks the tree so that descendants go before the chosen
 * template. The file methods insert, rename, delete and page TemplateFileData, mostly turning DAO
 * exceptions into false. TempalteDataTrans and GetFileSize shape file rows into dictionaries for
 * display.
 */
using AutoMapper;
using MelvoZa.Dto.Org;
using MelvoZa.ESProvider.Dto;
using MelvoZa.ESProvider.Log;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi;
using MelvoZa.Form.IApi.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvoZa.Form.Core.Service
{
    using Mapper = AutoMapper.Mapper;
    /// <summary>
    /// Form <see cref="FormTemplateData" /> Service
    /// </summary>
    public class FormTemplateService : IFormTemplateService
    {
        /// <summary>
        /// Form <see cref="IFormTemplateDao" /> Dao
        /// </summary>
        public IFormTemplateDao FormTemplateDao { get; private set; }

        /// <summary>
        /// Form <see cref="ITemplateFileDao"/> Dao
        /// </summary>
        public ITemplateFileDao TemplateFileDao { get; private set; }

        /// <summary>
        /// Initialize
        /// </summary>
        public FormTemplateService()
        {
            // Both DAOs are set only here, since their setters are private, and every method below
            // reads them.
            FormTemplateDao = ServiceHelper.Service<FormTemplateDao>();
            TemplateFileDao = ServiceHelper.Service<TemplateFileDao>();
        }

        /// <summary>
        /// create form template
        /// </summary>
        public FormTemplateInfo Create(UserInfo user, FormTemplateInfo createInfo)
        {
            // A new Guid becomes the Id. Creator and modifier Ids come from Utility.CurrentUser,
            // while both operator names come from the user argument; the size starts at 0 and
            // IsSystem at "0".
            var data = new FormTemplateData
            {
                Id = Guid.NewGuid().ToString(),
                TemplateName = createInfo.TemplateName,
                TemplateCode = createInfo.TemplateCode,
                CreateTime = DateTime.Now,
                ModifiedTime = DateTime.Now,
                CreatorId = Utility.CurrentUser.ID,
                ModifiedId = Utility.CurrentUser.ID,
                ParentId = createInfo.ParentId,
                TemplateSize = 0,
                IsSystem = "0",
                CreatorOperatorName = user.Name,
                ModifiedfyOperatorName = user.Name
            };
            // The log is written only after the insert returns, so a throwing insert leaves no
            // create entry. The returned info is mapped from the stored data, not from createInfo.
            FormTemplateDao.Insert(data);
            Created(data);

            return Mapper.Map<FormTemplateData, FormTemplateInfo>(data);
        }

        /// <summary>
        /// Inserts the given template as it is, keeping its Id, creator and modifier; unset times
        /// become now.
        /// </summary>
        public FormTemplateInfo CreateExistsModel(FormTemplateInfo createInfo)
        {
            // Unlike Create, every field including Id comes from createInfo. Only a CreateTime or
            // ModifiedTime still at DateTime.MinValue, the default of an unset DateTime, is
            // replaced by the current time.
            var data = new FormTemplateData
            {
                Id = createInfo.Id,
                TemplateName = createInfo.TemplateName,
                TemplateCode = createInfo.TemplateCode,
                CreateTime = createInfo.CreateTime == DateTime.MinValue ? DateTime.Now : createInfo.CreateTime,
                ModifiedTime = createInfo.ModifiedTime == DateTime.MinValue ? DateTime.Now : createInfo.ModifiedTime,
                CreatorId = createInfo.CreatorId,
                ModifiedId = createInfo.ModifiedID,
                ParentId = createInfo.ParentId,
                TemplateSize = createInfo.TemplateSize,
                IsSystem = createInfo.IsSystem,
                CreatorOperatorName = createInfo.CreatorOperatorName,
                ModifiedfyOperatorName = createInfo.ModifiedfyOperatorName
            };
            FormTemplateDao.Insert(data);
            Created(data);
            return Mapper.Map<FormTemplateData, FormTemplateInfo>(data);
        }

        /// <summary>
        /// 创建表单模板文件
        /// </summary>
        /// <param name="templateFileInfos">文件信息</param>
        public bool CreateTempalteFile(TemplateFileInfo templateFileInfos)
        {
            // A null argument inserts nothing yet still returns true; false comes only from an
            // exception during the insert.
            if (templateFileInfos != null)
            {
                // A null or empty Id gets a new Guid. Template_Id is the current local time as a
                // 17-digit string from year down to milliseconds, and Configure is left empty.
                // Both times pass through a seconds-precision string and back, which drops the
                // fractional seconds.
                var data = new TemplateFileData()
                {
                    Id = string.IsNullOrEmpty(templateFileInfos.Id) ? Guid.NewGuid().ToString() : templateFileInfos.Id,
                    Template_Id = DateTime.Now.ToString("yyyyMMddHHmmssfff"),
                    FileId = templateFileInfos.FileId,
                    FileSize = templateFileInfos.FileSize,
                    Configure = "", //单据json数据留空
                    CreateTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                    CreatorID = templateFileInfos.CreatorID,
                    ModifiedTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                    ModifiedID = templateFileInfos.ModifiedID,
                    FileName = templateFileInfos.FileName,
                    Template_Name = templateFileInfos.Template_Name,
                    FolderId = templateFileInfos.FolderId,
                    Template_Code = templateFileInfos.Template_Code
                };
                // Any exception from the insert is swallowed and reported as false, so callers get
                // no error detail.
                try
                {
                    TemplateFileDao.Insert(data);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 更新表单模板文件
        /// </summary>
        public bool UpdateTempalteFile(string Id, string Template_Name)
        {
            // Only an empty Id or name skips the work, and that case still returns true. A record
            // the DAO cannot find returns false.
            if (Id != "" && Template_Name != "")
            {
                var data = TemplateFileDao.GetDbDataById(Id);
                if (data == null)
                {
                    return false;
                }
                data.Template_Name = Template_Name;
                // Only the name and modified time change, and the time is cut to whole seconds the
                // same way as in the create path.
                data.ModifiedTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                try
                {
                    TemplateFileDao.Update(data);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 删除单据模板
        /// </summary>
        /// <param name="Id">模板Id</param>
        public bool DeleteFileTempalte(string[] Id)
        {
            // An empty array returns false without calling the DAO.
            if (Id.Length > 0)
            {
                int result = 0;
                for (int i = 0; i < Id.Length; i++)
                {
                    // The counts of all deletes add up, so the result is true when any id was
                    // deleted.
                    result += TemplateFileDao.Delete(Id[i]);

                }
                if (result > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 查询解析
        /// </summary>
        /// <param name="templateFileSearchInfo">查询条件</param>
        public List<TemplateFileData> QueryTempalteFileList(TemplateFileSearchInfo templateFileSearchInfo, out int total)
        {

            // Paging applies only when both PageIndex and PageSize are non-zero. Otherwise a null
            // context is passed and the DAO query runs without paging.
            PagingContext page = null;
            if (templateFileSearchInfo.PageIndex != 0 && templateFileSearchInfo.PageSize != 0)
            {
                page = new PagingContext { PageIndex = templateFileSearchInfo.PageIndex, PageSize = templateFileSearchInfo.PageSize };
            }
            List<TemplateFileData> templateFileDatas = TemplateFileDao.QueryTempalteFileList(templateFileSearchInfo.Template_Name, templateFileSearchInfo.Template_Code, templateFileSearchInfo.Sort, templateFileSearchInfo.Order, page).ToList();

            if (templateFileDatas.Any())
            {
                // With paging, total is the context's TotalCount read after the query; without it,
                // total is the number of rows returned, so seven unpaged rows give a total of 7.
                total = page != null ? page.TotalCount : templateFileDatas.Count;
                return templateFileDatas;
            }
            // No rows yields a total of 0 and a new empty list rather than null.
            total = 0;
            return new List<TemplateFileData>();

        }

        /// <summary>
        /// 获取模板详情
        /// </summary>
        /// <param name="Id">模板Id</param>
        public List<TemplateFileData> SelectoneFileInfo(string Id)
        {
            return TemplateFileDao.SelectoneFileInfo(Id).ToList();
        }

        /// <summary>
        /// delete form template
        /// </summary>
        public bool Delete(UserInfo user, string formTemplateId)
        {
            // A missing template, a failed lookup and a failed delete all come back as false, so
            // callers cannot tell them apart.
            try
            {
                var data = FormTemplateDao.GetById(formTemplateId);
                if (data == null)
                {
                    return false;
                }
                return DeleteById(data);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// delete by id
        /// </summary>
        private bool DeleteById(FormTemplateData data)
        {
            try
            {
                // The recursive walk lists each child followed by its own subtree, so descendants
                // are deleted parent before child, and the template passed in is removed last.
                var resultFormGroup = GetChildrenFormGroups(data, true);
                if (resultFormGroup.Count > 0)
                {
                    foreach (var item in resultFormGroup)
                    {
                        FormTemplateDao.Delete(item);
                        // Each removed descendant gets a delete log entry, as the template passed
                        // in does.
                        Deleted(Mapper.Map<FormTemplateData, FormTemplateInfo>(item));
                    }
                }

                FormTemplateDao.Delete(data);
                Deleted(Mapper.Map<FormTemplateData, FormTemplateInfo>(data));
                return true;
            }
            catch
            {
                // An exception at any step ends the walk and returns false.
                return false;
            }
        }

        /// <summary>
        /// get children form template
        /// </summary>
        private IList<FormTemplateData> GetChildrenFormGroups(FormTemplateData parent, bool recursive)
        {
            var result = new List<FormTemplateData>();

            // With recursive set to true this descends depth-first. For a tree where A has
            // children B and D, and B has child C, the list for A is B, C, D.
            var directChildren = FormTemplateDao.GetChildrenFormTemplate(parent.Id).ToList();
            if (directChildren.Any())
            {
                foreach (var item in directChildren)
                {
                    result.Add(item);

                    if (recursive)
                    {
                        var children = GetChildrenFormGroups(item, true);
                        if (children.Count > 0)
                        {
                            result.AddRange(children);
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// get top children form template
        /// </summary>
        public IList<FormTemplateInfo> GetTopChildrenTemplate()
        {
            // Only one level of children is attached. Each top template's Children is filled from
            // the DAO before mapping, so grandchildren are not loaded.
            var result = FormTemplateDao.GetTopChildrenTemplate().ToList();
            foreach (var item in result)
            {
                item.Children = FormTemplateDao.GetChildrenFormTemplate(item.Id).ToList();

            }
            return result.Select(Mapper.Map<FormTemplateData, FormTemplateInfo>).ToList();
        }

        /// <summary>
        /// get children form template
        /// </summary>
        public IList<FormTemplateInfo> GetChildrenFormTemplate(string parentId)
        {
            var result = FormTemplateDao.GetChildrenFormTemplate(parentId).ToList();
            return result.Select(Mapper.Map<FormTemplateData, FormTemplateInfo>).ToList();
        }

        /// <summary>
        /// 获取单据文件列表
        /// </summary>
        public TemplateFileData GetFormTemplateFileById(string Id)
        {
            return TemplateFileDao.GetDbDataById(Id);
        }

        /// <summary>
        /// update form template
        /// </summary>
        public FormTemplateInfo Update(UserInfo user, FormTemplateInfo updateInfo)
        {
            // A missing template returns null instead of throwing. ModifiedId comes from
            // updateInfo but the operator name comes from user, and the creation fields stay as
            // loaded.
            var data = FormTemplateDao.GetById(updateInfo.Id);
            if (data == null)
            {
                return null;
            }
            data.TemplateName = updateInfo.TemplateName;
            data.TemplateCode = updateInfo.TemplateCode;
            data.ModifiedTime = DateTime.Now;
            data.ModifiedId = updateInfo.ModifiedID;
            data.ModifiedfyOperatorName = user.Name;
            FormTemplateDao.Update(data);
            // The log is written from the updated data, so it carries the new name and modified
            // time.
            Updated(data);

            return Mapper.Map<FormTemplateData, FormTemplateInfo>(data);
        }

        /// <summary>
        /// 解析模板数据以供界面输出
        /// </summary>
        /// <param name="templateData">查询到的模板集合</param>
        /// <param name="origin">用以访问模板的路径</param>
        /// <returns>Dictionary集合</returns>
        public List<Dictionary<string, Object>> TempalteDataTrans(List<TemplateFileData> templateData, string origin, string moduleType)
        {
            List<Dictionary<string, Object>> result = new List<Dictionary<string, Object>>();
            // A null list yields a single row whose seven keys all hold empty strings, which keeps
            // the output shape; an empty list yields no rows.
            if (templateData == null)
            {
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                dic["ID"] = "";
                dic["TemplateName"] = "";
                dic["FileName"] = "";
                dic["Creator"] = "";
                dic["CreateTime"] = "";
                dic["FileSize"] = "";
                dic["TemplateUrl"] = "";
                result.Add(dic);
                return result;
            }
            foreach (TemplateFileData tfd in templateData)
            {
                // The creator's name is looked up once per row through the org user service.
                var user = OrgServiceManager.UserService.GetUserBasicInfoByIdentityId(tfd.CreatorID);
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                dic["ID"] = tfd.Id;
                dic["TemplateName"] = tfd.Template_Name;
                dic["FileName"] = tfd.FileName;
                dic["Creator"] = user.Name;
                dic["CreateTime"] = tfd.CreateTime.ToString();
                dic["FileSize"] = GetFileSize(tfd.FileSize);
                // The URL is plain concatenation: origin, then FileId, then "&" and moduleType.
                // This means origin is expected to end at the point where the file id belongs.
                dic["TemplateUrl"] = origin + tfd.FileId.ToString() + "&" + moduleType;
                result.Add(dic);
            }
            return result;
        }

        /// <summary>
        /// 文件单位转换
        /// </summary>
        public string GetFileSize(long fileSize)
        {
            // Sizes under 102.4 bytes stay in bytes, sizes under 102.4 KB (104857.6 bytes) show as
            // KB, and larger ones show as MB, each rounded to two places. For example, 500 gives
            // 0.49KB and 2048 gives 2KB.
            string result = "";
            if (Convert.ToDouble(fileSize) < 102.4)
            {
                double size = Convert.ToDouble(fileSize);
                result = Convert.ToString(Math.Round(size, 2)) + "B";
            }
            else if (Convert.ToDouble(fileSize) < 1024 * 102.4)
            {
                double size = Convert.ToDouble(fileSize);
                result = Convert.ToString(Math.Round(size / 1024, 2)) + "KB";
            }
            else
            {
                double size = Convert.ToDouble(fileSize);
                result = Convert.ToString(Math.Round(size / (1024 * 1024), 2)) + "MB";
            }
            string left = result + "";
            // If the text after the dot starts with 00, that fraction is cut and the two unit
            // characters after it are kept, so 3.00KB becomes 3KB. Without a dot IndexOf returns
            // -1, and the check then reads the first two characters, which for these strings are
            // never "00".
            int index = left.IndexOf(".");

            if (left.Substring(index + 1, 2) == "00")
            {
                return left.Substring(0, index) + left.Substring(index + 3, 2) + "";
            }
            return result;
        }

        /// <summary>
        /// The create entry reuses the template's Id and takes its time and user from the stored
        /// data. Each of the three log helpers passes its own OptType value.
        /// </summary>
        private void Created(FormTemplateData snapshotInfo)
        {
            EFormOperationLogProvider.WriteLog(new EFormOperationLogData
            {
                Id = snapshotInfo.Id,
                OptTime = snapshotInfo.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                OptUserId = snapshotInfo.CreatorId,
                OptUserName = snapshotInfo.ModifiedfyOperatorName,
                OptType = 0x1000000,
                OptContent = $"add form Template {snapshotInfo.TemplateName}"
            });
        }

        /// <summary>
        /// Unlike Created, this entry gets a fresh Guid Id, so repeated updates of one template
        /// each log separately.
        /// </summary>
        private void Updated(FormTemplateData snapshotInfo)
        {
            EFormOperationLogProvider.WriteLog(new EFormOperationLogData
            {
                Id = Guid.NewGuid().ToString(),
                OptUserName = snapshotInfo.ModifiedfyOperatorName,
                OptTime = snapshotInfo.ModifiedTime.ToString("yyyy-MM-dd HH:mm:ss"),
                OptUserId = snapshotInfo.ModifiedId,
                OptType = 0x2000000,
                OptContent = "modify form template " + snapshotInfo.TemplateName
            });
        }

        private void Deleted(FormTemplateInfo snapshotInfo)
        {
            // The base fields come from an AutoMapper map of the info; the content, type and
            // current time are then set over whatever the map produced.
            EFormOperationLogData eData = Mapper.Map<FormTemplateInfo, EFormOperationLogData>(snapshotInfo);

            eData.OptContent = "delete form template " + snapshotInfo.TemplateName;
            eData.OptType = 0x4000000;
            eData.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            EFormOperationLogProvider.WriteLog(eData);
        }
    }
}
