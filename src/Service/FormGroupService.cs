/*
 * Manages form groups through FormGroupDao. Groups are stored as FormGroupData, and callers get
 * FormGroupInfo copies made by AutoMapper. Groups link into a tree by ParentId and RootId, and a
 * group can be shared to other groups. Listing children or shares walks the tree depth-first with
 * one DAO query per group. Deleting a group first strips it from every share list. Publishing acts
 * on a group, or, when no group has that id, on the form with that id through FormService. Both
 * DAOs are fetched from ServiceHelper once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Core.Engine;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;

namespace MelvoZa.Form.Core.Service
{
    /// <summary>
    /// Form groups: a tree (ParentId, RootId) with shares between groups. Writes no operation log.
    /// </summary>
    public class FormGroupService : IFormGroupService
    {
        public IFormGroupDao FormGroupDao { get; private set; }

        private IFormDao formDao { get; set; }

        public FormGroupService()
        {
            FormGroupDao = ServiceHelper.Service<FormGroupDao>();
            formDao = ServiceHelper.Service<FormDao>();
        }

        public FormGroupInfo Create(UserInfo user, FormGroupInfo createInfo, bool isGenId = true)
        {
            // This is null when no group has createInfo.ParentId; the group then gets an empty
            // RootId even though its ParentId is copied as given.
            var parent = FormGroupDao.GetById(createInfo.ParentId);
            // With isGenId true a new Guid is always used. With false, createInfo.Id is kept
            // unless it is null or empty. The two DateTime.Now reads are separate and can differ
            // by a few ticks.
            var data = new FormGroupData
            {
                Id = isGenId || string.IsNullOrEmpty(createInfo.Id) ? Guid.NewGuid().ToString() : createInfo.Id,
                GroupType = GroupType.Folder,
                CreatorId = user.ID,
                CreateTime = DateTime.Now,
                ModifiedTime = DateTime.Now
            };
            // CopyTo also copies createInfo.RootId, but the next line always replaces it. For a
            // top parent P, the group's RootId becomes P.Id, and a group created under that one
            // gets P.Id again.
            CopyTo(createInfo, data);
            // A child of a root group takes the parent's Id as its root; deeper groups keep the parent's root.
            data.RootId = parent == null ? string.Empty : (string.IsNullOrEmpty(parent.RootId) ? parent.Id : parent.RootId);
            FormGroupDao.Insert(data);
            // The row is read back so the caller receives it as stored.
            return Get(data.Id);
        }

        /// <summary>
        /// Inserts the caller's Id, creator and both times unchanged. No parent lookup is made, so
        /// RootId comes from createInfo as given.
        /// </summary>
        public FormGroupInfo CreateExistsModel(FormGroupInfo createInfo)
        {
            var data = new FormGroupData
            {
                Id = createInfo.Id,
                GroupType = GroupType.Folder,
                CreatorId = createInfo.CreatorID,
                CreateTime = createInfo.CreateTime,
                ModifiedTime = createInfo.ModifiedTime
            };
            CopyTo(createInfo, data);
            FormGroupDao.Insert(data);
            return Get(data.Id);
        }

        public bool Delete(UserInfo user, string formGroupId)
        {
            // A group that is missing, is a system group, has child groups or holds forms is left
            // untouched, and the method returns false.
            if (!IsCanDeleteGroup(formGroupId)) return false;
            // Each group sharing to this one gets its target list rewritten without this id.
            // ToList takes a snapshot before the rewrites start.
            foreach (var from in FormGroupDao.GetShareFromGroups(formGroupId).ToList())
            {
                FormGroupDao.SetShareToGroups(from.Id, FormGroupDao.GetShareToGroupIds(from.Id).Where(id => id != formGroupId).ToList());
            }
            // This group's own share targets are cleared before its row is deleted.
            FormGroupDao.SetShareToGroups(formGroupId, new List<string>());
            FormGroupDao.Delete(formGroupId);
            return true;
        }

        public FormGroupInfo Get(string groupId)
        {
            // Returns null when no group has that id.
            return ToInfo(FormGroupDao.GetById(groupId));
        }

        public FormGroupData GetDataById(string groupId)
        {
            return FormGroupDao.GetById(groupId);
        }

        public IList<FormGroupInfo> GetAll()
        {
            return ToInfos(FormGroupDao.Select());
        }

        /// <summary>
        /// With recursive, the result is in depth-first pre-order: each child comes right before its own descendants.
        /// </summary>
        public IList<FormGroupData> GetChildrenFormGroupData(string parentGroupId, bool recursive)
        {
            // Example: a parent with children A and B, where A has child A1, gives [A, A1, B] with
            // recursive true and [A, B] with it false.
            return Expand(FormGroupDao.Select(x => x.ParentId == parentGroupId), recursive);
        }

        public IList<FormGroupData> GetChildrenFormGroups(FormGroupData parent, bool recursive)
        {
            return GetChildrenFormGroupData(parent.Id, recursive);
        }

        public IList<FormGroupInfo> GetChildrenFormGroups(string parentGroupId)
        {
            // Returns only the direct children; Children is left as the mapper sets it.
            return ToInfos(GetChildrenFormGroupData(parentGroupId, false));
        }

        /// <summary>
        /// The direct children; with recursive, each child's Children holds its own subtree.
        /// </summary>
        public IList<FormGroupInfo> GetChildrenFormGroups(string parentGroupId, bool recursive)
        {
            // Each group on the way costs one more query for its children. A subtree of n groups
            // below parentGroupId therefore takes n + 1 queries.
            var result = GetChildrenFormGroups(parentGroupId);
            if (recursive)
            {
                foreach (var item in result)
                {
                    item.Children = GetChildrenFormGroups(item.Id, true);
                }
            }
            return result;
        }

        public IList<FormGroupInfo> GetFilterTopGroups(string userId)
        {
            return FilterTopGroups(userId, x => true);
        }

        public IList<FormGroupInfo> GetFilterTopGroups(string userId, string appid)
        {
            // The app ids are compared with ==, so a null appid matches only groups whose AppId is
            // null.
            return FilterTopGroups(userId, x => x.AppId == appid);
        }

        public bool isMetaDataGroupManager(string userId)
        {
            var group = Get(Utility.MetaDataGroupId);
            // Returns false when the meta-data group does not exist. Otherwise the user's
            // permission value on that group must pass PermHasAdmin.
            return group != null && PermFilter.PermHasAdmin(new PermFilter().GetPermissionValue(group, null, userId));
        }

        public List<FormGroupInfo> GetShareFormGroupInfos(string formGroupId, bool recursive = true)
        {
            // By default each shared group is followed by its whole subtree. No duplicates are
            // removed, so a shared group that also lies under another shared group is listed
            // twice.
            return ToInfos(GetShareFormGroups(formGroupId, recursive));
        }

        /// <summary>
        /// The groups shared to rootGroupId; with recursive, each followed by its descendants.
        /// </summary>
        public IList<FormGroupData> GetShareFormGroups(string rootGroupId, bool recursive)
        {
            return Expand(FormGroupDao.GetShareFromGroups(rootGroupId), recursive);
        }

        public List<FormGroupShareInfo> GetShareToGroup(string groupId)
        {
            // Returns one entry per target, with GroupId always set to the group asked about.
            return FormGroupDao.GetShareToGroupIds(groupId).Select(id => new FormGroupShareInfo { GroupId = groupId, ShareGroupId = id }).ToList();
        }

        public IList<FormGroupInfo> GetSystemFormGroup()
        {
            return ToInfos(FormGroupDao.GetSystemFormGroup());
        }

        public FormGroupInfo GetSystemFormGroup(PublishStatus status)
        {
            // Returns the first system group with that status, or null when none has it.
            return ToInfo(FormGroupDao.GetSystemFormGroup().FirstOrDefault(x => x.PublishStatus == status));
        }

        public bool IsAdmin(string userId)
        {
            return PermFilter.IsAdmin(userId);
        }

        public bool IsCanDeleteGroup(string groupId)
        {
            // A group can be deleted only if it exists, is not a system group, has no child groups
            // and GetForms(groupId, false) returns nothing.
            return IsEmptyFolder(groupId) && !formDao.GetForms(groupId, false).Any();
        }

        public bool IsCanDeleteGroup(string groupId, string pageType)
        {
            // Same as the overload above, except that the form check goes through GetForms with
            // pageType.
            return IsEmptyFolder(groupId) && !formDao.GetForms(groupId, pageType, false).Any();
        }

        /// <summary>
        /// Throws KeyNotFoundException when the property has no mapped column.
        /// </summary>
        public string MapColumn(string propertyName)
        {
            return FormGroupDao.ColumnValues[propertyName];
        }

        /// <summary>
        /// Replaces the share targets of fromGroupId with the comma-separated toGroupIds.
        /// </summary>
        public bool ShareGroup(string fromGroupId, string toGroupIds)
        {
            // Returns false when the source group is missing. The target ids are not checked for
            // existence.
            if (FormGroupDao.GetById(fromGroupId) == null) return false;
            // Entries are trimmed, empty ones are dropped, the group itself is removed and repeats
            // are kept once. For fromGroupId "x", " b, a ,,b,x" gives [b, a]. An empty string
            // clears all targets. toGroupIds must not be null, since Split is called on it
            // directly.
            var ids = toGroupIds.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0 && x != fromGroupId).Distinct().ToList();
            FormGroupDao.SetShareToGroups(fromGroupId, ids);
            return true;
        }

        /// <summary>
        /// Sets the status of the group with that id, or else of the form with that id (with its mobile form and setting row).
        /// </summary>
        public bool TogglePublish(UserInfo user, string groupId, PublishStatus status)
        {
            var group = FormGroupDao.GetById(groupId);
            if (group != null)
            {
                // The status and time are written even when the status already equals the one
                // asked for.
                group.PublishStatus = status;
                group.ModifiedTime = DateTime.Now;
                FormGroupDao.Update(group);
                return true;
            }
            var form = formDao.GetById(groupId);
            if (form == null) return false;
            // FormService.TogglePublish gets only the id, so it runs only when the form's status
            // differs from the one asked for. An equal status changes nothing and still returns
            // true.
            if (form.PublishStatus != status) ServiceHelper.FormService.TogglePublish(groupId);
            return true;
        }

        public FormGroupInfo Update(UserInfo user, FormGroupInfo updateInfo)
        {
            var data = FormGroupDao.GetById(updateInfo.Id);
            // Returns null when no group has that id.
            if (data == null) return null;
            // CopyTo writes every editable field from updateInfo, nulls included. RootId is taken
            // from updateInfo as sent, not derived again from the parent as Create does.
            CopyTo(updateInfo, data);
            data.ModifiedTime = DateTime.Now;
            FormGroupDao.Update(data);
            return Get(data.Id);
        }

        public FormGroupData GetDataByAppId(string appId)
        {
            return FormGroupDao.GetDataByAppId(appId);
        }

        public bool ExistsByGroupNo(string groupNo)
        {
            return FormGroupDao.Select(x => x.GroupNo == groupNo).Any();
        }

        public string GetPublishedGroutId()
        {
            // Returns null when no system group is published.
            return GetSystemFormGroup(PublishStatus.Published)?.Id;
        }

        /// <summary>
        /// Only the editable fields are copied. Id, GroupType, the creator and both times are left
        /// to the caller.
        /// </summary>
        private static void CopyTo(FormGroupInfo info, FormGroupData data)
        {
            data.GroupName = info.GroupName;
            data.ParentId = info.ParentId;
            data.RootId = info.RootId;
            data.GroupNo = info.GroupNo;
            data.AppId = info.AppId;
            data.PublishStatus = info.PublishStatus;
        }

        /// <summary>
        /// Each group is added and, when recursive, followed at once by its subtree.
        /// GetChildrenFormGroupData builds that subtree by calling back into Expand, so the
        /// recursion goes as deep as the tree. ToList reads the source in full before anything is
        /// added.
        /// </summary>
        private List<FormGroupData> Expand(IEnumerable<FormGroupData> groups, bool recursive)
        {
            var result = new List<FormGroupData>();
            foreach (var item in groups.ToList())
            {
                result.Add(item);
                if (recursive) result.AddRange(GetChildrenFormGroupData(item.Id, true));
            }
            return result;
        }

        /// <summary>
        /// Top groups (no parent, not a system group) that the user may see, with their permission set.
        /// </summary>
        private IList<FormGroupInfo> FilterTopGroups(string userId, Func<FormGroupData, bool> predicate)
        {
            // The system ids are read once per call, and each candidate is then tested with
            // List.Contains.
            var systemIds = FormGroupDao.GetSystemFormGroup().Select(x => x.Id).ToList();
            var list = ToInfos(FormGroupDao.Select(x => string.IsNullOrEmpty(x.ParentId) && !systemIds.Contains(x.Id) && predicate(x)));
            // FilterFormGroup's return is not used, so any filtering shows only through changes to
            // this same list.
            new PermFilter().FilterFormGroup(list, null, userId);
            return list;
        }

        private bool IsEmptyFolder(string groupId)
        {
            return FormGroupDao.GetById(groupId) != null
                && !FormGroupDao.GetSystemFormGroup().Any(x => x.Id == groupId)
                && !FormGroupDao.Select(x => x.ParentId == groupId).Any();
        }

        private static FormGroupInfo ToInfo(FormGroupData data)
        {
            // A null input gives null, which is why Get returns null for a missing id.
            return data == null ? null : AutoMapper.Mapper.Map<FormGroupData, FormGroupInfo>(data);
        }

        private static List<FormGroupInfo> ToInfos(IEnumerable<FormGroupData> datas)
        {
            // A null item in the sequence gives a null entry in the result.
            return datas.Select(x => ToInfo(x)).ToList();
        }
    }
}
