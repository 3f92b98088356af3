/*
 * Seeds two default form groups, published and unpublished, when the group DAO reports no system
 * group. Otherwise it does nothing, so repeated calls add no rows.
 */
using MelvoZa.ESProvider.Log;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi;
using MelvoZa.Form.IApi.Domain;
using System;
using System.Linq;
using MelvoZa.Dto.Org;


namespace MelvoZa.Form.Core.Service
{
    /// <summary>
    /// Service for <see cref="InitializerService" />
    /// </summary>
    public class InitializerService : IInitializerService
    {
        private IFormGroupDao GroupFormDao { get; set; }
        /// <summary>
        /// Initialize Service
        /// </summary>
        public InitializerService()
        {
            GroupFormDao = ServiceHelper.Service<FormGroupDao>();
        }


        /// <summary>
        /// 初始化表单分类 已发布和未发布
        /// </summary>
        public void InitDefaultGroup()
        {
            // The check looks only at whether any system group exists, not for these two Ids.
            var hasSystemGroup = GroupFormDao.GetSystemFormGroup().ToList().Any();

            if (!hasSystemGroup)
            {
                // Both groups are credited to the account named admin, which is looked up through
                // the org user service.
                var user = OrgServiceManager.UserService.GetUserByAccount("admin");

                // The Ids are fixed literals rather than new Guids, so the seeded groups get the
                // same keys each time this runs on a store with no system group.
                var publishedFormGroupInfo = new FormGroupData
                {
                    Id = "ef8c4c74-0133-4027-ba6d-6c9c645e41b1",
                    CreateTime = DateTime.Now,
                    ModifiedTime = DateTime.Now,
                    CreatorId = user.ID,
                    GroupName = "Published",
                    PublishStatus = PublishStatus.PUBLISHED,
                    GroupType = GroupType.Form
                };
                var unPublishedFormGroupInfo = new FormGroupData
                {
                    Id = "f456fb87-93f6-47ba-bbfa-177bbaa11ea5",
                    CreateTime = DateTime.Now,
                    ModifiedTime = DateTime.Now,
                    CreatorId = user.ID,
                    GroupName = "UnPublished",
                    PublishStatus = PublishStatus.UNPUBLISHED,
                    GroupType = GroupType.Form
                };

                // The two inserts are separate calls, and the published group is written first.
                GroupFormDao.Insert(publishedFormGroupInfo);
                GroupFormDao.Insert(unPublishedFormGroupInfo);
            }
        }
    }
}
