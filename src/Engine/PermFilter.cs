/*
 * Applies access-control results to forms, form categories and tree rows, removing what a user may
 * not see and recording the permission value on what remains. Values are bit masks: 0 means not
 * set and 1 means none, while the helpers test bits 2, 4, 8, 16 and 32; admins get 60, which is
 * 4+8+16+32. Every calculation goes through the module held by the static Permission class, so it
 * has to be assigned before any filter runs. Forms are walked block, then column, then control,
 * and a control without its own value inherits its block's. Each entry point except the tree
 * filters recomputes the isAdmin field, which deeper steps then read.
 */
using MelvoZa.Form.IApi.Domain;
using System;
using System.Collections.Generic;
using System.Data;
using MelvoZa.Package.Log;
using MelvoZa.Form.Common;
using MelvoZa.Services;
using MelvoZa.Dto.Org;

namespace MelvoZa.Form.Core.Engine
{
    public static class Permission
    {
        /// <summary>
        /// Only the setter fills this; until it is assigned, every CalculatePermission call below
        /// throws a NullReferenceException.
        /// </summary>
        private static IAccessControlModule _accessControlModule;
        public static IAccessControlModule AccessControl
        {
            get { return _accessControlModule; }
            set { _accessControlModule = value; }
        }
    }

    /// <summary>
    /// 用户权限过滤器
    /// </summary>
    public class PermFilter
    {
        /// <summary>
        /// Set by FilterBlock, both FilterFormGroup overloads and GetPermissionValue, and read by
        /// FilterControl during the same walk, so an instance keeps the last computed result
        /// between calls.
        /// </summary>
        private bool isAdmin = false;

        /// <summary>
        /// 判断用户是否管理员
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static bool IsAdmin(string userId)
        {
            // 根据自定义组权限判断
            GroupInfo groupInfo = OrgServiceManager.GroupService.GetGroupByCode("SysAdmin");
            // Group membership is checked first; the first user whose ID equals userId returns
            // true without the role lookup below.
            if (groupInfo != null)
            {
                // Members are fetched by the group's ID and compared with userId by exact string
                // equality.
                IList<UserInfo> users = OrgServiceManager.UserService.GetUsersInGroup(groupInfo.ID);
                if (users.Count > 0)
                {
                    foreach (UserInfo user in users)
                    {
                        if (user.ID == userId)
                        {
                            return true;
                        }
                    }
                }
            }

            // 根据组织架构角色判断
            if (OrgServiceManager.UserService.GetUserBasicInfoById(userId).Role == UserRole.管理员)
            {
                return true;
            }

            // Reached only when the user is neither in the group nor has the administrator role.
            return false;
        }

        /// <summary>
        /// 过滤区域权限
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="userId"></param>
        private void FilterBlock(FormInfo formInfo, string userId)
        {
            // With no blocks nothing is filtered, and isAdmin keeps whatever value it had before.
            if (formInfo.Container.Blocks == null || formInfo.Container.Blocks.Count == 0) return;

            // Computed once per form before the loop and reused by FilterControl for every control
            // of every block.
            isAdmin = PermFilter.IsAdmin(userId);
            for (int blockIndex = 0; blockIndex < formInfo.Container.Blocks.Count; blockIndex++)
            {
                MelvoZa.PermCtrl.ObjectInfo objectInfo = new MelvoZa.PermCtrl.ObjectInfo();
                objectInfo.ObjectId = formInfo.Container.Blocks[blockIndex].Id;
                objectInfo.ObjectType = "melvoza.form.block";
                objectInfo.CreatorId = formInfo.CreatorId;
                objectInfo.Parents = new List<MelvoZa.PermCtrl.ObjectInfo>();
                // Each block is checked on its own with no parent objects, using the form's
                // creator id.
                long perm = Permission.AccessControl.CalculatePermission(userId, objectInfo);
                // Only a value of exactly 1 hides a block; 0 keeps it, and admins keep every block
                // whatever the value.
                if (PermFilter.PermIsNone(perm) && !isAdmin)
                {
                    formInfo.Container.Blocks.RemoveAt(blockIndex);
                    // Stepping back makes the next pass look at the block that slid into this
                    // slot; e.g. with blocks A, B, C and A removed at 0, the index goes to -1 then
                    // 0, which is now B.
                    blockIndex--;
                }
                else
                {
                    // The block's value goes down as the fallback for controls that have no
                    // permission of their own.
                    this.FilterColumn(formInfo.Container.Blocks[blockIndex], userId, perm, formInfo);
                }
            }
        }

        /// <summary>
        /// 过滤栏位权限
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <param name="userId"></param>
        /// <param name="parentPerm"></param>
        /// <param name="formInfo"></param>
        private void FilterColumn(BlockInfo blockInfo, string userId, long parentPerm, FormInfo formInfo)
        {
            if (blockInfo.Columns == null || blockInfo.Columns.Count == 0) return;
            // Columns get no check of their own; each one only passes the block value on to its
            // controls.
            for (int columnIndex = 0; columnIndex < blockInfo.Columns.Count; columnIndex++)
            {
                this.FilterControl(blockInfo.Columns[columnIndex], userId, parentPerm, formInfo);
            }
        }

        /// <summary>
        /// 过滤控件权限
        /// </summary>
        /// <param name="columnInfo"></param>
        /// <param name="userId"></param>
        /// <param name="parentPerm"></param>
        /// <param name="formInfo"></param>
        private void FilterControl(ColumnInfo columnInfo, string userId, long parentPerm, FormInfo formInfo)
        {
            // Controls are gathered into a new local list, and the loop runs over that list rather
            // than over the column itself.
            IList<ControlInfo> controls = new List<ControlInfo>();
            formInfo.GetControlsByColumn(columnInfo, controls);
            if (controls == null || controls.Count == 0) return;

            for (int ctrlIndex = 0; ctrlIndex < controls.Count; ctrlIndex++)
            {
                ControlInfo ctrl = controls[ctrlIndex];
                MelvoZa.PermCtrl.ObjectInfo objectInfo = new MelvoZa.PermCtrl.ObjectInfo();
                objectInfo.ObjectId = ctrl.Id;
                objectInfo.ObjectType = "melvoza.form.control";
                objectInfo.CreatorId = formInfo.CreatorId;
                objectInfo.Parents = new List<MelvoZa.PermCtrl.ObjectInfo>();
                long perm = Permission.AccessControl.CalculatePermission(userId, objectInfo);
                // Example: a control with 0 under a block with 6 ends up with 6; a control with 1
                // under the same block stays 1 and is removed for non-admins.
                if (PermFilter.PermIsNotSet(perm))
                {
                    perm = parentPerm;//如果没有设置权限,就使用区域权限
                }
                if (PermFilter.PermIsNone(perm) && !isAdmin)
                {
                    // Removed from the form by its id; admins never reach this branch.
                    formInfo.RemoveControl(ctrl.Id);
                }
                else
                {
                    //保存权限结果到表单对象
                    ctrl.Setting.Add(new PropertyInfo { id = "perm", name = "权限", value = perm.ToString() });
                    // Read-only is enforced only when bit 2 is set and the value is below 6, such
                    // as 2 or 3; admins are skipped here.
                    if (PermFilter.PermIsReadony(perm) && !isAdmin)
                    {
                        // Every existing readonly setting is set to true, and a new one is
                        // appended only when none was found.
                        int readonlyNum = 0;
                        for (int i = 0; i < ctrl.Setting.Count; i++)
                        {
                            if (ctrl.Setting[i].id == "readonly")
                            {
                                ctrl.Setting[i].value = "true";
                                readonlyNum++;
                            }
                        }
                        if (readonlyNum == 0)
                        {
                            // controls[ctrlIndex] is the same object as ctrl, so this appends to
                            // the settings list updated above.
                            controls[ctrlIndex].Setting.Add(new PropertyInfo { id = "readonly", name = "是否只读", value = "true" });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 过滤权限
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="userId"></param>
        public void FilterPerm(FormInfo formInfo, string userId)
        {
            try
            {
                this.FilterBlock(formInfo, userId);
            }
            catch (Exception ex)
            {
                LogManager.Error("PermFilter FilterPerm Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
                if (formInfo != null && formInfo.Container != null && formInfo.Container.Blocks != null)
                {
                    // After logging, all blocks are dropped, so a failure returns the form with no
                    // blocks instead of a partly filtered one.
                    formInfo.Container.Blocks.Clear();
                }
            }
        }

        /// <summary>
        /// 过滤表单类别权限
        /// </summary>
        /// <param name="formGroupDatas"></param>
        /// <param name="parent"></param>
        /// <param name="userId"></param>
        public void FilterFormGroup(IList<FormGroupInfo> formGroupDatas, FormGroupInfo parent, string userId)
        {
            if (formGroupDatas == null || formGroupDatas.Count == 0) return;
            isAdmin = PermFilter.IsAdmin(userId);
            //EDoc2父类实体必须要带入上级节点,不然可能无法判断继承过来的设置权限
            List<MelvoZa.PermCtrl.ObjectInfo> parentEntities = new List<MelvoZa.PermCtrl.ObjectInfo>();
            // With a parent, one single-level parent entry is built and shared by every category's
            // check; without one the list stays empty.
            if (parent != null)
            {
                parentEntities.Add(new MelvoZa.PermCtrl.ObjectInfo()
                {
                    ObjectId = parent.Id,
                    ObjectType = "melvoza.form.desingerList",
                    CreatorId = parent.CreatorID,
                    Parents = new List<MelvoZa.PermCtrl.ObjectInfo>()
                });
            }

            for (int index = 0; index < formGroupDatas.Count; index++)
            {
                if (isAdmin)
                {
                    // Admins get 60 on every category and none is removed, without calling the
                    // access-control module.
                    formGroupDatas[index].Perm = 60L;
                }
                else
                {
                    FormGroupInfo group = formGroupDatas[index];
                    MelvoZa.PermCtrl.ObjectInfo objectInfo = new MelvoZa.PermCtrl.ObjectInfo()
                    {
                        ObjectId = group.Id,
                        ObjectType = "melvoza.form.desingerList",
                        CreatorId = group.CreatorID,
                        Parents = parentEntities
                    };
                    long perm = Permission.AccessControl.CalculatePermission(userId, objectInfo);
                    //如果表单分类的权限为none的话,则不显示
                    if (PermFilter.PermIsNone(perm) || PermFilter.PermIsNotSet(perm))
                    {
                        // Both 0 and 1 remove the category here, unlike the form walk; stepping
                        // the index back keeps the next category from being skipped.
                        formGroupDatas.RemoveAt(index);
                        index--;
                    }
                    else
                    {
                        // Any other value, such as 2 or 12, is stored on the category as returned.
                        formGroupDatas[index].Perm = perm;
                    }
                }
            }
        }

        /// <summary>
        /// 过滤表单类别权限
        /// </summary>
        /// <param name="formGroupDatas"></param>
        /// <param name="parentPerm"></param>
        /// <param name="userId"></param>
        public void FilterFormGroup(IList<FormGroupInfo> formGroupDatas, long parentPerm, string userId)
        {
            if (formGroupDatas == null || formGroupDatas.Count == 0) return;
            isAdmin = PermFilter.IsAdmin(userId);
            // Left empty, so each category is checked without parent objects and inheritance comes
            // only from parentPerm.
            List<MelvoZa.PermCtrl.ObjectInfo> parentEntities = new List<MelvoZa.PermCtrl.ObjectInfo>();

            for (int index = 0; index < formGroupDatas.Count; index++)
            {
                if (isAdmin)
                {
                    formGroupDatas[index].Perm = 60L;
                }
                else
                {
                    FormGroupInfo group = formGroupDatas[index];
                    MelvoZa.PermCtrl.ObjectInfo objectInfo = new MelvoZa.PermCtrl.ObjectInfo()
                    {
                        ObjectId = group.Id,
                        ObjectType = "melvoza.form.desingerList",
                        CreatorId = group.CreatorID,
                        Parents = parentEntities
                    };
                    long perm = Permission.AccessControl.CalculatePermission(userId, objectInfo);
                    // Example: 0 with parentPerm 6 becomes 6 and the category is kept; 0 with
                    // parentPerm 0 stays 0 and the next test removes it.
                    if (PermFilter.PermIsNotSet(perm))
                    {
                        perm = parentPerm;//如果没有设置权限,就使用区域权限
                    }

                    //如果表单分类的权限为none的话,则不显示
                    if (PermFilter.PermIsNone(perm) || PermFilter.PermIsNotSet(perm))
                    {
                        // Stepping back keeps the following category from being skipped after the
                        // removal.
                        formGroupDatas.RemoveAt(index);
                        index--;
                    }
                    else
                    {
                        formGroupDatas[index].Perm = perm;
                    }
                }
            }
        }

        /// <summary>
        /// 计算和取得当前用户的权限
        /// </summary>
        /// <param name="groupInfo"></param>
        /// <param name="parent"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public long GetPermissionValue(FormGroupInfo groupInfo, FormGroupInfo parent, string userId)
        {
            // The initial 0 is always overwritten: admins get 60 and others get the module's raw
            // value, which may still be 0 or 1, since no parent fallback applies here.
            long perm = 0;
            // Also updates this instance's isAdmin field as a side effect.
            isAdmin = PermFilter.IsAdmin(userId);
            //EDoc2父类实体必须要带入上级节点,不然可能无法判断继承过来的设置权限
            List<MelvoZa.PermCtrl.ObjectInfo> parentEntities = new List<MelvoZa.PermCtrl.ObjectInfo>();
            if (parent != null)
            {
                parentEntities.Add(new MelvoZa.PermCtrl.ObjectInfo()
                {
                    ObjectId = parent.Id,
                    ObjectType = "melvoza.form.desingerList",
                    CreatorId = parent.CreatorID,
                    Parents = new List<MelvoZa.PermCtrl.ObjectInfo>()
                });
            }
            if (isAdmin)
            {
                perm = 60L;
            }
            else
            {
                MelvoZa.PermCtrl.ObjectInfo objectInfo = new MelvoZa.PermCtrl.ObjectInfo()
                {
                    ObjectId = groupInfo.Id,
                    ObjectType = "melvoza.form.desingerList",
                    CreatorId = groupInfo.CreatorID,
                    Parents = parentEntities
                };
                try
                {
                    perm = Permission.AccessControl.CalculatePermission(userId, objectInfo);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return perm;
        }

        /// <summary>
        /// 过滤表单树的权限
        /// </summary>
        /// <param name="treeData"></param>
        public void FilterTreePerm(System.Data.DataTable treeData, FormInfo formInfo, long parentPerm, bool isTreeAdmin)
        {
            if (treeData == null || treeData.Rows.Count == 0) return;
            // Any existing perm column is dropped and re-added as a long column, so values or
            // types from an earlier run do not carry over.
            if (treeData.Columns.Contains("perm"))
            {
                treeData.Columns.Remove("perm");
            }

            DataColumn colPerm = new DataColumn("perm", typeof(long));
            treeData.Columns.Add(colPerm);
            // Select with an empty filter returns every row, and the rows are handed to the
            // DataRow overload.
            this.FilterTreePerm(treeData.Select(""), formInfo, parentPerm, isTreeAdmin);
        }

        public void FilterTreePerm(System.Data.DataRow[] drs, FormInfo formInfo, long parentPerm, bool isTreeAdmin)
        {
            try
            {
                // Rows are matched by their Id column; rows whose id converts to an empty string
                // are left without a perm value.
                string columnId = "Id";
                foreach (DataRow dr in drs)
                {
                    string id = dr[columnId].ConvertToString();
                    if (!String.IsNullOrEmpty(id))
                    {
                        MelvoZa.PermCtrl.ObjectInfo objectInfo = new MelvoZa.PermCtrl.ObjectInfo()
                        {
                            ObjectId = id,
                            ObjectType = "melvoza.form.tree",
                            CreatorId = formInfo.CreatorId,
                            Parents = new List<MelvoZa.PermCtrl.ObjectInfo>()
                        };
                        long perm = 0;
                        // The current user is read here rather than passed in; without one, the
                        // module is not called and perm stays 0, so the row falls back to
                        // parentPerm.
                        if (Utility.CurrentUser != null)
                        {
                            perm = Permission.AccessControl.CalculatePermission(Utility.CurrentUser.ID, objectInfo);
                        }

                        if (PermFilter.PermIsNotSet(perm))
                        {
                            perm = parentPerm;//如果没有设置权限,就使用区域权限
                        }
                        // The tree-admin flag overrides everything above, giving 60 even when the
                        // computed or inherited value was 1.
                        if (isTreeAdmin)//是树的管理者
                        {
                            perm = 60L;
                        }
                        dr["perm"] = perm;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves earlier rows filled and later rows without a
                // perm value; the exception is only logged.
                LogManager.Error("PermFilter FilterTreePerm Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 权限未设置，无权限时，设为0
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        public static bool PermIsNotSet(long perm)
        {
            return perm == 0;
        }

        /// <summary>
        /// 无权限
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        public static bool PermIsNone(long perm)
        {
            // Compared as an exact value rather than as a bit, so 3 or 5 do not count as none.
            return perm == 1;
        }

        public static bool PermIsReadony(long perm)
        {
            // Example: 2 and 3 are read-only; 6 (2 plus create) and 10 (2 plus edit) have bit 2
            // but are 6 or more, so they are not.
            bool result = ((2 & perm) == 2);
            if (result && perm >= 6)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 判断权限是否包含预览功能（只读权限）
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        public static bool PermHasPreview(long perm)
        {
            // Any of bits 2, 4, 8, 16 or 32 is enough; 4 alone counts as preview, while 0 and 1 do
            // not.
            bool result = ((2 & perm) == 2);
            if (!result) result = PermHasCreate(perm);
            if (!result) result = PermHasEdit(perm);
            if (!result) result = PermHasDelete(perm);
            if (!result) result = PermHasAdmin(perm);
            return result;
        }

        /// <summary>
        /// 判断权限是否包含编辑功能（创建/编辑/删除/完全控制权限）
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        public static bool PermHasDesigner(long perm)
        {
            // Same as PermHasPreview without the bit 2 test, so 2 or 3 alone give false while 60
            // gives true.
            bool result = false;
            if (!result) result = PermHasCreate(perm);
            if (!result) result = PermHasEdit(perm);
            if (!result) result = PermHasDelete(perm);
            if (!result) result = PermHasAdmin(perm);
            return result;
        }

        /// <summary>
        /// Each of these four helpers tests a single bit, so a combined value like 60 satisfies all
        /// of them.
        /// </summary>
        public static bool PermHasCreate(long perm)
        {
            return ((4 & perm) == 4);
        }

        public static bool PermHasEdit(long perm)
        {
            return ((8 & perm) == 8);
        }

        public static bool PermHasDelete(long perm)
        {
            return ((16 & perm) == 16);
        }

        public static bool PermHasAdmin(long perm)
        {
            return ((32 & perm) == 32);
        }
    }
}
