/*
 * Static helpers for a form designer that sit between a form's layout model and the databases
 * holding its records. They walk a form's nested containers, blocks, columns and controls to find
 * controls by type, id or field. They assemble JSON form listings for groups or tables, and gather
 * group trees and the tables, views and procedures behind them. They keep a form's storage table
 * in step with its controls: creating it, adding columns and indexes, renaming it away, and
 * reading field lists with an optional cache whose key AddFormField clears. They also turn stored
 * control values into display text by querying bound tables or parsing JSON arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml.Serialization;
using AutoMapper;
using MelvoZa.Common.Cache;
using MelvoZa.Common.Cache.CacheDependency;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.Data;
using MelvoZa.Form.DbProvider;
using MelvoZa.Form.DbProvider.APIs;
using MelvoZa.Form.DbProvider.DapperExtensions;
using MelvoZa.Form.DbProvider.DapperExtensions.Builder;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.DbContext;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.DBHelper.Edoc2Db;
using MelvoZa.Form.DbProvider.Models;
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Engine;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Package.Log;

namespace MelvoZa.Form.Core.Helper
{
    /// <summary>
    /// Holds no state of its own; every member is static and reads shared state only through
    /// Utility (current user, cache managers, metadata group id) and the services and database APIs
    /// it calls.
    /// </summary>
    public class FormHelper
    {
        /// <summary>
        /// 合并Pc端Block到移动端，保存Id，不保存DataField&DbField
        /// </summary>
        /// <param name="pcFormInfo"></param>
        /// <param name="mFormInfo"></param>
        public static void MergeBlockToMobile(FormInfo pcFormInfo, FormInfo mFormInfo)
        {
            // Only the root containers are merged; every other property of mFormInfo is left as it
            // was.
            MergeContainerForMobile(pcFormInfo.Container, mFormInfo.Container);
        }


        ///判断是否为超级管理员同时是拥有站点中心权限和表单模型权限
        ///返回true表示不满足权限条件
        public static bool GetInbizMenuList(string appid)
        {
            // The user's function menus are loaded first so the permission test below can read the
            // form-management entry from them.
            List<FunctionMenuInfo> menuInfoList = OrgServiceManager.FunctionService.GetUserFunctions(Utility.CurrentUser.ID, "",true);
            // Administrators keep the full menu list; for other users, top-level menus without a
            // children list are dropped, so a manage menu without children cannot be found below.
            if (Utility.CurrentUser.Role != UserRole.Administrator)
            {
                if (menuInfoList != null && menuInfoList.Any())
                {
                    // Removing at i and then stepping i back keeps the element that slides into
                    // position i from being skipped.
                    for (int i = 0; i < menuInfoList.Count; i++)
                    {
                        if (menuInfoList[i].children == null)
                        {
                            menuInfoList.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            // Only the menu whose id is "func_code_inbiz_manage" is looked at; if it is absent the
            // list starts empty.
            var firstMenu = menuInfoList.FirstOrDefault(a => a.id == "func_code_inbiz_manage");
            List<Dictionary<string, object>> list;
            if (firstMenu == null)
            {
                list = new List<Dictionary<string, object>>();
            }
            else
            {
                // Each child menu is flattened to a dictionary with name, isEnabled, id and
                // parentId, the same shape as the entry prepended next.
                list = firstMenu.children.Select(b => { return new Dictionary<string, object>() { { "name", b.name }, { "isEnabled", b.isEnabled }, { "id", b.id }, { "parentId", b.parentId } }; }).ToList();
            }
            // A fixed "SiteCenter" entry always goes first, so the list is never empty; its name
            // never equals the one searched for below.
            list = list.Prepend(new Dictionary<string, object>() { { "name", "SiteCenter" }, { "isEnabled", true }, { "id", "40000" }, { "parentId", "func_code_inbiz_manage" } }).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                // The first entry named "pi_admin_formManagement" decides the result: true when
                // appid is non-empty, false when it is empty. Without such an entry the method
                // returns false.
                if (list[i]["name"].ToString() == "pi_admin_formManagement")
                {
                    if (!string.IsNullOrEmpty(appid))
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 手机端Block合并pc端Block
        /// </summary>
        /// <param name="sourcePcContainer">Pc端容器</param>
        /// <param name="newMbContainer">手机端容器</param>
        public static void MergeContainerForMobile(ContainerInfo sourcePcContainer, ContainerInfo newMbContainer)
        {
            // The mobile container takes the PC container's id, and its block list is cleared, so
            // any blocks the mobile side had before are replaced rather than merged.
            newMbContainer.Id = sourcePcContainer.Id;
            newMbContainer.Blocks.Clear();

            // Each PC block becomes one mobile block with the same id, merge flag, title and
            // visibility; Columns[0] below requires every PC block to have at least one column.
            foreach (BlockInfo element in sourcePcContainer.Blocks)
            {
                IList<ColumnInfo> pcColumns = element.Columns;

                BlockInfo newMbBlock = new BlockInfo
                {
                    Id = element.Id,
                    Merge = element.Merge,
                    Title = element.Title,
                    Show = element.Show
                };
                newMbContainer.Blocks.Add(newMbBlock);

                //用pc的第一列放置block中所有的控件
                newMbBlock.Columns.Add(new ColumnInfo { Id = pcColumns[0].Id, Title = pcColumns[0].Title, Width = string.Empty });
                // Controls from all PC columns go in column order into the single mobile column.
                // For example, a block with columns holding [a, b] and [c] yields one column
                // holding a, b, c.
                foreach (ColumnInfo column in pcColumns)
                {
                    foreach (ControlInfo pcControl in column.Controls)
                    {
                        // Only id, type and settings are carried over; Containers starts as null
                        // and is built only for controls that have nested containers.
                        ControlInfo mbControl = new ControlInfo
                        {
                            Id = pcControl.Id,
                            ControlType = pcControl.ControlType,
                            Setting = pcControl.Setting,
                            Containers = null
                        };
                        newMbBlock.Columns[0].Controls.Add(mbControl);
                        //递归处理容器控件中的Containers
                        if (pcControl.Containers != null)
                        {
                            // Each nested PC container gets a fresh mobile container, which the
                            // recursive call fills, so the whole nesting depth is flattened per
                            // block in the same way.
                            mbControl.Containers = new List<ContainerInfo>();
                            foreach (ContainerInfo pcContainer in pcControl.Containers)
                            {
                                ContainerInfo mbContainer = new ContainerInfo();
                                mbControl.Containers.Add(mbContainer);
                                MergeContainerForMobile(pcContainer, mbContainer);
                            }
                        }
                    }
                }
            }
        }




        /// <summary>
        /// 根据控件ID获取控件
        /// </summary>
        /// <param name="formInfo">表单对象</param>
        /// <param name="ctlId">控件ID</param>
        /// <returns>返回控件对象</returns>
        public static ControlInfo GetControl(FormInfo formInfo, string ctlId)
        {
            // An empty type with a real id searches every control by its "controlId" setting; the
            // first match wins and null means none was found.
            IList<ControlInfo> controlInfos = GetControl(formInfo, string.Empty, ctlId);

            if (controlInfos.Any())
            {
                return controlInfos.First();
            }
            return null;
        }

        /// <summary>
        /// 根据控件类型获取控件列表
        /// </summary>
        /// <param name="formInfo">表单对象</param>
        /// <param name="controlType">控件类型</param>
        /// <returns></returns>
        public static IList<ControlInfo> GetControl(FormInfo formInfo, ControlType controlType)
        {
            // The enum name is passed as the type string; since the match ignores case, the name
            // Edoc2DropDownList also matches controls stored as "edoc2DropDownList".
            return GetControl(formInfo, controlType.ToString(), string.Empty);
        }

        /// <summary>
        /// 根据控件类型和控件ID获取控件
        /// </summary>
        /// <param name="formInfo">表单对象</param>
        /// <param name="controlType">控件类型</param>
        /// <param name="ctlId">控件ID</param>
        public static ControlInfo GetControl(FormInfo formInfo, ControlType controlType, string ctlId)
        {
            // Both filters apply: the type must match and the "controlId" setting must equal
            // ctlId; null is returned when nothing matches.
            IList<ControlInfo> controlInfos = GetControl(formInfo, controlType.ToString(), ctlId);

            if (controlInfos.Any())
            {
                return controlInfos.First();
            }
            return null;
        }



        /// <summary>
        /// 根据控件类型和控件ID从表单模型中获取控件
        /// </summary>
        /// <param name="formInfo">表单对象</param>
        /// <param name="controlType">控件类型字符串</param>
        /// <param name="ctlId">控件ID</param>
        public static IList<ControlInfo> GetControl(FormInfo formInfo, string controlType, string ctlId)
        {
            // Results go into a new list except when both filters are empty, in which case the
            // list from formInfo.GetControls() is returned itself.
            IList<ControlInfo> controlInfos = new List<ControlInfo>();
            IList<ControlInfo> controls = formInfo.GetControls();

            // With neither filter set the whole control list is the answer; any one filter set
            // sends every control through the checks below.
            if (string.IsNullOrEmpty(controlType) && string.IsNullOrEmpty(ctlId))
            {
                controlInfos = controls;
            }
            else
            {
                for (int k = 0; k < controls.Count; k++)
                {
                    // An empty type matches every control; otherwise the type string must match,
                    // ignoring case.
                    if (string.IsNullOrEmpty(controlType) || string.Equals(controls[k].ControlType, controlType, StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(ctlId))
                        {
                            controlInfos.Add(controls[k]);
                        }
                        else
                        {
                            // Every setting is scanned, so a control whose settings hold more than
                            // one matching "controlId" entry is added once per match.
                            foreach (PropertyInfo pinfo in controls[k].Setting)
                            {
                                // Matching on the id is exact and case-sensitive, unlike the type
                                // match above.
                                if (pinfo.id.Equals("controlId") && pinfo.value.Equals(ctlId))
                                {
                                    controlInfos.Add(controls[k]);
                                }
                            }
                        }
                    }
                }
            }
            return controlInfos;
        }
        /// <summary>
        /// 通过表名跟表单模型的container获取控件
        /// </summary>
        /// <param name="formInfo">表单对象</param>
        /// <param name="field">列名</param>
        /// <returns></returns>
        public static ControlInfo GetControlByField(FormInfo formInfo, string field)
        {
            // A null or empty field name returns null without reading the form.
            if (string.IsNullOrEmpty(field))
            {
                return null;
            }
            ControlInfo controlInfo = null;

            //从表单模型里获取控件列表
            IList<ControlInfo> controlinfos = formInfo.GetControls();
            for (int k = 0; k < controlinfos.Count; k++)
            {
                // Null entries are skipped and field names compare case-insensitively by lowering
                // both sides, so "UserName" matches "username"; the first match is returned.
                if (controlinfos[k] != null && controlinfos[k].FiledName.ToLower().Equals(field.ToLower()))
                {
                    controlInfo = controlinfos[k];
                    break;
                }
            }
            return controlInfo;
        }


        /// <summary>
        /// 获取控件容器中的所有控件
        /// </summary>
        /// <param name="container"></param>
        /// <param name="controls"></param>
        public static void GetControlsByContainer(ContainerInfo container, List<ControlInfo> controls)
        {
            // Walks depth first and appends into the caller's list, so the caller owns the list
            // and can pass one that already holds items.
            foreach (var block in container.Blocks)
            {
                foreach (var column in block.Columns)
                {
                    foreach (var control in column.Controls)
                    {
                        // A control is added before the controls inside its own containers, so
                        // parents always precede their nested children in the result.
                        controls.Add(control);
                        if (control.Containers != null)
                        {
                            foreach (var micontainer in control.Containers)
                            {
                                GetControlsByContainer(micontainer, controls);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取列显示的名称
        /// <param name="formInfo">表单对象</param>
        /// <param name="field">列名</param>
        /// </summary>
        public static string GetNameByField(FormInfo formInfo, string field)
        {
            // Falls back to the field name itself both when no control is bound to the field and
            // when the bound control has no name.
            ControlInfo controlInfo = GetControlByField(formInfo, field);
            if (controlInfo != null)
            {
                if (string.IsNullOrEmpty(controlInfo.Name))
                {
                    return field;
                }
                else
                {
                    return controlInfo.Name;
                }
            }
            return field;
        }

        /// <summary>
        /// 根据表单组Id获取表单(表单json数据)
        /// </summary>
        /// <param name="formGroupId">表单组Id</param>
        /// <returns>表单数据的jsons</returns>
        public static string GetFormsJsonByFormGroupId(string formGroupId)
        {
            // The key is upper-cased so ids that differ only in case share one entry; for example
            // "ab12" gives "GETFORMSJSONBYFORMGROUPID-AB12".
            string cacheKey = ("GetFormsJsonByFormGroupId-" + formGroupId).ToUpper();

            // A cached non-empty string is returned as is, skipping the service call and the
            // serialisation below.
            var cacheData = Utility.FormLocalCacheManager.Get(cacheKey) as string;
            if (!string.IsNullOrEmpty(cacheData))
            {
                return cacheData;
            }

            IList<FormData> dataList = ServiceHelper.Service<FormService>().GetForms(formGroupId, true);
            IList<object> retList = new List<object>();
            for (int i = 0; i < dataList.Count; i++)
            {
                FormData data = dataList[i];
                // Only entries whose page type is Form are listed; each keeps just its id, its
                // JS-encoded name and its data source type as an integer.
                if (dataList[i].PageType == PageType.Form)
                {
                    retList.Add(new
                    {
                        Id = data.Id,
                        FormName = JsonHelper.JsStringEncode(data.FormName),
                        DataSourceType = (int)data.DataSourceType
                    });
                }
            }
            string result = Newtonsoft.Json.JsonConvert.SerializeObject(retList);
            // Serialising even an empty list gives "[]", which is non-empty, so empty results are
            // cached too.
            if (!string.IsNullOrEmpty(result))
            {
                // The entry expires 15 minutes after it is added, so group changes within that
                // window are not seen by this method.
                Utility.FormCacheManager.Add(cacheKey, result, new ExpirationCacheDependency(TimeSpan.FromMinutes(15)));
            }
            return result;
        }

        /// <summary>
        /// 根据表单ID获取表单(表单json数据)
        /// </summary>
        /// <param name="formId">表单Id</param>
        public static string GetFormsJsonByFormId(string formId)
        {
            if (string.IsNullOrEmpty(formId))
            {
                return string.Empty;
            }

            FormData data = ServiceHelper.Service<FormService>().GetData(formId);
            if (data != null)
            {
                // The lookup is keyed by the group's root id when it has one, so forms in any
                // subgroup list the whole root group's forms.
                return GetFormsJsonByFormGroupId(string.IsNullOrEmpty(data.FormGroup.RootId) ? data.FormGroup.Id : data.FormGroup.RootId);
            }
            return string.Empty;
        }


        /// <summary>
        /// 根据数据表获取获取表单数据
        /// </summary>
        public static string GetFormsJsonByTableName(string tableName, string pageType)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return string.Empty;
            }
            // Unlike the group lookup, this listing is not cached and includes each form's group
            // name, page type, table name and contents.
            IList<FormData> formDataList = ServiceHelper.Service<FormService>().GetForms(tableName, pageType, string.Empty);
            IList<object> retList = new List<object>();
            for (int i = 0; i < formDataList.Count; i++)
            {
                FormData data = formDataList[i];
                retList.Add(new
                {
                    GroupName = data.FormGroup.GroupName,
                    Id = data.Id,
                    FormName = JsonHelper.JsStringEncode(data.FormName),
                    PageType = data.PageType,
                    TableName = data.TableName,
                    DataSourceType = (int)data.DataSourceType,
                    Contents = data.Contents
                });
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(retList);
        }



        /// <summary>
        /// 根据数据表获取开发版本表单列表
        /// </summary>
        public static string GetDevelopVerFormsJsonByTableName(string tableName, string pageType)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return string.Empty;
            }
            // Forms are read through GetVersionForms with "0" as the first argument, and the
            // result carries each form's version and version remark as well.
            IList<FormData> formDataList = ServiceHelper.Service<FormService>().GetVersionForms("0", tableName, pageType, string.Empty);
            IList<object> retList = new List<object>();
            for (int i = 0; i < formDataList.Count; i++)
            {
                FormData data = formDataList[i];
                // Because + binds tighter than ??, a form with a null name is listed as "UNKNOWN-"
                // followed by its id, for example "UNKNOWN-42".
                retList.Add(new
                {
                    GroupName = data.FormGroup.GroupName,
                    Id = data.Id,
                    Version = data.FormVer,
                    VerRemark = data.VerRemark,
                    FormName = JsonHelper.JsStringEncode(data.FormName ?? "UNKNOWN-" + data.Id),
                    PageType = data.PageType,
                    TableName = data.TableName,
                    DataSourceType = (int)data.DataSourceType,
                    Contents = data.Contents
                });
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(retList);
        }

        public static IList<DataPairInfo> GetFormGroupDataPair(string rootGroupId, out List<string> formTables, bool containShare = true)
        {
            formTables = new List<string>();
            // The root group and all groups returned as its children are included, so pairs cover
            // the whole tree.
            IList<FormGroupData> groups = GetFormGroups(rootGroupId);
            IList<DataPairInfo> groupPair = new List<DataPairInfo>();

            // Tables are gathered from the "edoc2v5" connection only; forms on other connections
            // are filtered out in GetFormTables.
            ConStringInfo conStrInfo = ConStringApi.GetConStringInfo("edoc2v5");

            foreach (FormGroupData group in groups)
            {
                groupPair.Add(new DataPairInfo() { key = group.Id, value = group.GroupName });
                // Each own group adds a key/value pair and its tables; shared groups below
                // contribute tables but no pairs.
                formTables.AddRange(GetFormTables(group, conStrInfo));
            }
            // Shared groups are fetched only when containShare is true; they add to formTables but
            // not to the returned pairs.
            if (containShare)
            {
                IList<FormGroupData> shareGroups = ServiceHelper.Service<FormGroupService>().GetShareFormGroups(rootGroupId, true);
                foreach (FormGroupData group in shareGroups)
                {
                    formTables.AddRange(GetFormTables(group, conStrInfo));
                }
            }
            // Groups can name the same table, so duplicates are removed once after all groups are
            // read.
            formTables = formTables.Distinct().ToList<string>();
            return groupPair;
        }


        public static IList<DataPairInfo> GetGroupDataPair(string rootGroupId)
        {
            IList<FormGroupData> groups = new List<FormGroupData>();

            // An unknown root id returns null rather than an empty list, so callers must check for
            // null.
            FormGroupData data = ServiceHelper.Service<FormGroupDao>().GetById(rootGroupId);
            if (data == null)
            {
                return null;
            }

            // A group of type Form stands alone and yields a single pair; any other type pulls in
            // the root and its descendants.
            if (data.GroupType == GroupType.Form)
            {
                groups.Add(data);
            }
            else
            {
                groups = GetFormGroups(rootGroupId);
            }

            IList<DataPairInfo> groupPair = new List<DataPairInfo>();
            foreach (FormGroupData group in groups)
            {
                groupPair.Add(new DataPairInfo() { key = group.Id, value = group.GroupName });
            }
            return groupPair;
        }

        /// <summary>
        /// 获取当前文件夹下所有层级的文件夹
        /// </summary>
        /// <param name="rootGroupId"></param>
        /// <param name="containsRootGroupId"></param>
        /// <returns></returns>
        public static IList<FormGroupData> GetFormGroups(string rootGroupId, bool containsRootGroupId = true)
        {
            // The root is fetched separately because the children query below returns only groups
            // under it.
            FormGroupData formGroup = ServiceHelper.Service<FormGroupDao>().GetById(rootGroupId);
            List<FormGroupData> groupList = new List<FormGroupData>();
            if (containsRootGroupId)
            {
                groupList.Add(formGroup); //添加根级到列表中
            }
            //获取子级列表
            IList<FormGroupData> children = ServiceHelper.Service<FormGroupService>().GetChildrenFormGroupData(rootGroupId, true);
            // A null or empty child list leaves just the root, or an empty list when
            // containsRootGroupId is false.
            if (children != null && children.Count > 0)
            {
                groupList.AddRange(children);
            }
            return groupList;
        }       

        public static IList<FormGroupInfo> GetFormGroupsByRootIdAndCurrentId(string rootGroupId, string currentGroupId)
        {
            FormGroupService formGroupService = ServiceHelper.Service<FormGroupService>();
            // The list returned is flat: the root, followed by shared groups; the subtree hangs
            // off the root's Children property, filled by the call below.
            FormGroupInfo formGroup = formGroupService.Get(rootGroupId);
            List<FormGroupInfo> groupList = new List<FormGroupInfo>();
            groupList.Add(formGroup);
            // Fills Children from the root down, stopping below any level that already contains
            // currentGroupId.
            GetChildrenFormGroupsBreakWithId(formGroup, currentGroupId);

            // Shared groups are looked up by the root's own id and appended at top level, after
            // the root.
            IList<FormGroupInfo> shareGroups = formGroupService.GetShareFormGroupInfos(formGroup.Id, false);
            if (shareGroups.Count > 0)
            {
                groupList.AddRange(shareGroups);
            }
            return groupList;
        }

        private static void GetChildrenFormGroupsBreakWithId(FormGroupInfo parent, string currentGroupId)
        {
            // Children are read per level and stored on the parent, which is how the tree is built
            // in place.
            IList<FormGroupInfo> children = ServiceHelper.FormGroupService.GetChildrenFormGroups(parent.Id, false);
            parent.Children = children;
            // Once a child is the current group, none of the children at this level are expanded.
            // For example, with root → A, B and the current group under A, A's children load, but
            // those children are not expanded; B's branch still is.
            if (children.Any(x => x.Id == currentGroupId))
            {
                return;
            }
            if (children.Count > 0)
            {
                foreach (FormGroupInfo fg in children)
                {
                    GetChildrenFormGroupsBreakWithId(fg, currentGroupId);
                }
            }
        }




        public static IList<string> GetFormViews(string rootGroupId, string connStrKey = "edoc2v5", bool containShare = true)
        {
            // The list depends only on the connection named by connStrKey: every view in that
            // database, with duplicates removed.
            return DbHelper.DbApi(ConStringApi.GetConStringInfo(connStrKey)).GetDbViews().ToList<string>().Distinct<string>().ToList<string>();
        }

        private static IList<string> GetFormTables(FormGroupData group, ConStringInfo connStr)
        {
            IList<string> list = new List<string>();
            // PageSize is int.MaxValue so a single page holds every form in the group; only forms
            // with the group's publish status are read.
            FormSearchInfo search = new FormSearchInfo()
            {
                FormName = string.Empty,
                GroupId = group.Id,
                PageSize = int.MaxValue,
                Status = group.PublishStatus.ToString()
            };
            int recordtotal = 0;
            IList<FormData> forms = ServiceHelper.Service<FormService>().GetPlainFormDatas(search, out recordtotal);
            foreach (FormData form in forms)
            {
                // A form's table counts only if it uses a table data source on the same connection
                // key, and each name is kept once.
                if (!string.IsNullOrEmpty(form.TableName) && form.DataSourceType == DataSourceType.TableInfo && !list.Contains(form.TableName) && connStr.Key.Equals(form.ConnStringKey))
                {
                    list.Add(form.TableName);
                }
            }
            return list;
        }

        public static IList<string> GetFormTables(string rootGroupId, string connStrKey = "edoc2v5", bool containShare = true)
        {
            List<string> list = new List<string>();
            ConStringInfo connStr = ConStringApi.GetConStringInfo(connStrKey);
            IDbApi dbApi = DbHelper.DbApi(connStr);
            // On the "edoc2v5" connection the tables come from the forms in the group tree; on any
            // other connection every table in that database is returned.
            if (connStr.Key.Equals("edoc2v5"))
            {
                IList<FormGroupData> groups = GetFormGroups(rootGroupId);
                foreach (FormGroupData group in groups)
                {
                    list.AddRange(GetFormTables(group, connStr));
                }
                if (containShare)
                {
                    IList<FormGroupData> shareGroups = ServiceHelper.FormGroupService.GetShareFormGroups(rootGroupId, true);
                    foreach (FormGroupData group in shareGroups)
                    {
                        list.AddRange(GetFormTables(group, connStr));
                    }
                }
            }
            else
            {
                // This branch ignores rootGroupId and containShare and lists the whole database's
                // tables.
                list = dbApi.GetDbTables().ToList<string>();
            }
            // Duplicates from overlapping groups or shared groups are removed at the end.
            list = list.Distinct<string>().ToList<string>();
            return list;
        }

        public static IList<string> GetFormProcedures(string rootGroupId, string connStrKey = "edoc2v5", bool containShare = true)
        {
            // Every procedure in the connection's database is returned, with duplicates removed.
            return DbHelper.DbApi(ConStringApi.GetConStringInfo(connStrKey)).GetDbProcedures().ToList<string>().Distinct<string>().ToList<string>();
        }

        private static IList<string> GetFormProcedures(FormGroupData group, ConStringInfo connStr)
        {
            IList<string> list = null;
            IDbApi dbApi = DbHelper.DbApi(connStr);
            // Without a group number the list starts empty; with one, database procedures are kept
            // whose names start with that number and an underscore, ignoring case.
            if (!string.IsNullOrEmpty(group.GroupNo))
            {
                // For example, GroupNo "hr" keeps "HR_SAVE" and "hr_load" but not "HRSAVE".
                list = dbApi.GetDbProcedures().ToList<string>().FindAll((string s) => s.ToUpper().StartsWith(group.GroupNo.ToUpper() + "_"));
            }
            else
            {
                list = new List<string>();
            }
            FormSearchInfo search = new FormSearchInfo()
            {
                FormName = string.Empty,
                GroupId = group.Id,
                Status = group.PublishStatus.ToString(),
                PageSize = int.MaxValue
            };
            int recordtotal = 0;
            IList<FormData> forms = ServiceHelper.Service<FormService>().GetPlainFormDatas(search, out recordtotal);
            foreach (FormData form in forms)
            {
                // Procedures bound by forms in the group are added if their connection key matches
                // and they are not already listed.
                if (!string.IsNullOrEmpty(form.TableName) && form.DataSourceType == DataSourceType.ProcedureInfo && !list.Contains(form.TableName) && form.ConnStringKey.Equals(connStr.Key))
                {
                    list.Add(form.TableName);
                }
            }
            return list;
        }

        public static string GetTableName(FormData formData)
        {
            return "";
        }

        public static string GetTableName(FormInfo formInfo)
        {
            // A null form or an empty table name both give an empty string, never null.
            if (formInfo != null && !string.IsNullOrEmpty(formInfo.TableName))
            {
                return formInfo.TableName;
            }
            return "";
        }

        public static string GetTableName(FormDTO formDto)
        {
            if (formDto != null && !string.IsNullOrEmpty(formDto.TableName))
            {
                return formDto.TableName;
            }
            return "";
        }
        /// <summary>
        /// 验证数据表是否被其它表单所引用
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public static bool CheckTableUsedByFormId(string formId)
        {
            FormService formService = ServiceHelper.Service<FormService>();
            FormData formData = formService.GetData(formId);
            if (formData == null)
            {
                return false;
            }
            // The count covers forms other than this one that use the same table name with the
            // same data source type; a form without a table name is never counted as shared.
            int count = formService.formDao.Select((FormData s) => !string.IsNullOrEmpty(s.TableName)
                && !string.IsNullOrEmpty(formData.TableName)
                && s.TableName.Equals(formData.TableName)
                && s.DataSourceType == formData.DataSourceType
                && s.Id != formId).Count();
            return count > 0;
        }

        /// <summary>
        /// Mapper formDto
        /// </summary>
        /// <param name="formData"></param>
        /// <returns></returns>
        public static FormInfo ConvertFormInfo(FormData formData)
        {
            // Relies on AutoMapper's static configuration already holding a FormData to FormInfo
            // map.
            return AutoMapper.Mapper.Map<FormData, FormInfo>(formData);
        }

        /// <summary>
        /// 获取表单指定存储过程的参数信息
        /// </summary>
        /// <param name="formDto"></param>
        /// <returns></returns>
        public static IList<ParameterInfo> GetFormProcedureParams(FormDTO formDto)
        {
            // Parameters are read only for forms backed by a stored procedure; every other form
            // gets an empty list.
            if (!string.IsNullOrEmpty(formDto.TableName) && formDto.DataSourceType == DataSourceType.ProcedureInfo)
            {
                return DbHelper.DbApi(formDto.ConnStringKey).GetProcedureParams(formDto.TableName);
            }
            return new List<ParameterInfo>();
        }

        /// <summary>
        /// 根据表单信息获取【数据库字段】属性列表，使用缓存
        /// </summary>
        /// <param name="formDto">表单数据对象</param>
        /// <param name="checkTable">true：判断表不存在则创建</param>
        /// <param name="removeSystemField">true：移除系统字段</param>
        /// <returns></returns>
        public static IList<DataFieldInfo> GetDbFieldsByCache(FormDTO formDto, bool checkTable = true, bool removeSystemField = true)
        {
            IList<DataFieldInfo> fields = null;
            if (formDto != null && !string.IsNullOrEmpty(formDto.TableName))
            {
                // The key is the form id inside "formid_..._tablefield_init", upper-cased;
                // AddFormField removes the same key after adding a column.
                object cacheObject = Utility.FormCacheManager.Get(string.Format("formid_{0}_tablefield_init", formDto.Id).ToUpper());
                if (cacheObject == null)
                {
                    string tableName = GetTableName(formDto);
                    if (checkTable)
                    {
                        // With checkTable set, a table-backed form's table is created first, so
                        // the field read below finds it.
                        CreateTableIfNotExist(formDto);
                    }
                    IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
                    if (formDto.DataSourceType == DataSourceType.TableInfo)
                    {
                        fields = dbApi.GetTableFields(tableName);
                    }
                    else if (formDto.DataSourceType == DataSourceType.ViewInfo)
                    {
                        fields = dbApi.GetViewFields(tableName);
                    }
                    else
                    {
                        fields = new List<DataFieldInfo>();
                    }
                }
                else
                {

                    // A cached object is used as the field list; it must be a List of
                    // DataFieldInfo to be read.
                    fields = cacheObject as List<DataFieldInfo>;
                }
            }
            else
            {
                return new List<DataFieldInfo>();
            }
            if (removeSystemField && formDto.DataSourceType == DataSourceType.TableInfo)
            {
                fields = fields.Select((DataFieldInfo f) =>
                {
                    return f;
                }).ToList<DataFieldInfo>();
            }

            // SingleOrDefault finds the one column whose name lowers to "id"; more than one such
            // column would throw.
            DataFieldInfo idField = fields.SingleOrDefault((DataFieldInfo s) => s.Name.ToLower().Equals("id"));
            if (idField != null)
            {
                // The name is normalised, so "Id" or "id" comes back as "ID".
                idField.Name = "ID";
            }
            return fields;
        }
        /// <summary>
        /// 根据表单信息获取【数据库字段】属性列表
        /// </summary>
        /// <param name="formDto">表单数据对象</param>
        /// <param name="checkTable">true：判断表不存在则创建</param>
        /// <param name="removeSystemField">true：移除系统字段</param>
        /// <returns></returns>
        public static IList<DataFieldInfo> GetDbFields(FormDTO formDto, bool checkTable = true, bool removeSystemField = true)
        {
            IList<DataFieldInfo> fields = null;
            if (formDto != null && !string.IsNullOrEmpty(formDto.TableName))
            {
                // Same field lookup as GetDbFieldsByCache, but always read from the database.
                string tableName = GetTableName(formDto);
                if (checkTable)
                {
                    CreateTableIfNotExist(formDto);
                }
                IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
                if (formDto.DataSourceType == DataSourceType.TableInfo)
                {
                    fields = dbApi.GetTableFields(tableName);
                }
                else if (formDto.DataSourceType == DataSourceType.ViewInfo)
                {
                    fields = dbApi.GetViewFields(tableName);
                }
                else
                {
                    fields = new List<DataFieldInfo>();
                }
            }
            else
            {
                return new List<DataFieldInfo>();
            }
            if (removeSystemField && formDto.DataSourceType == DataSourceType.TableInfo)
            {
                fields = fields.Select((DataFieldInfo f) =>
                {
                    return f;
                }).ToList<DataFieldInfo>();
            }

            // As in the cached version, at most one column may be named "id" in any case, and it
            // is renamed to "ID".
            DataFieldInfo idField = fields.SingleOrDefault((DataFieldInfo s) => s.Name.ToLower().Equals("id"));
            if (idField != null)
            {
                idField.Name = "ID";
            }
            return fields;
        }

        /// <summary>
        /// 创建表单数据存储表(若存在则不创建)
        /// </summary>
        public static void CreateTableIfNotExist(FormDTO formDto)
        {
            // Only table-backed forms with a table name get a table; views and procedures are left
            // alone.
            if (formDto.DataSourceType == DataSourceType.TableInfo && !string.IsNullOrEmpty(formDto.TableName))
            {
                string tableName = GetTableName(formDto);
                IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
                if (!dbApi.CheckTableExist(tableName))
                {
                    // A new table gets the configured default columns and then indexes for those
                    // columns.
                    dbApi.CreateTable(tableName, BaseConfig.Instance.DefaultTableFields);
                    dbApi.AddIndex(tableName, BaseConfig.Instance.DefaultTableFields);
                }
            }
        }
        /// <summary>
        /// 检验表单的数据源（表，存储过程，视图）是否存在
        /// </summary>
        /// <param name="formDto"></param>
        /// <returns></returns>
        public static bool CheckDataSourceExist(FormDTO formDto)
        {
            // Each source type is checked with its own existence test; an unknown type reports
            // false.
            string name = GetTableName(formDto);
            IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
            switch (formDto.DataSourceType)
            {
                case DataSourceType.TableInfo: return dbApi.CheckTableExist(name);
                case DataSourceType.ViewInfo: return dbApi.CheckViewExist(name);
                case DataSourceType.ProcedureInfo: return dbApi.CheckProcedureExist(name);
                default: return false;
            }
        }
        /// <summary>
        /// 添加表单字段
        /// </summary>
        public static void AddFormFields(FormDTO formDto)
        {
            // Only table-backed forms with a table name have columns to add.
            if (formDto.DataSourceType != DataSourceType.TableInfo || string.IsNullOrEmpty(formDto.TableName))
            {
                return;
            }
            string tableName = GetTableName(formDto);
            FormInfo formInfo = formDto.FormInfo;
            // Forms under the metadata root group pass isInitialize into the type conversion
            // below.
            bool isInitialize = formDto.RootId == Utility.MetaDataGroupId;
            // checkTable true creates the table if needed; removeSystemField false keeps every
            // existing column so none of them is added again.
            IList<DataFieldInfo> dbFields = GetDbFieldsByCache(formDto, true, false);

            IList<DataFieldInfo> controlFields = TableHelper.GetControlFields(formInfo);
            IList<DataFieldInfo> alterFields = new List<DataFieldInfo>();
            IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
            // The primary key is lowered once so each control field compares against it
            // case-insensitively.
            string lowerPrimaryKey = formDto.PrimaryKey.ToLower();
            for (int i = 0; i < controlFields.Count; i++)
            {
                // 不允许修改主键
                string fieldName = controlFields[i].Name.ToLower();
                // The primary key and the four audit columns are never added from controls,
                // whatever the form holds.
                if (fieldName.Equals(lowerPrimaryKey) || fieldName.Equals("createtime") || fieldName.Equals("modifiedtime") || fieldName.Equals("createid") || fieldName.Equals("updateid"))
                {
                    // Removing at i and stepping back keeps the next field from being skipped; the
                    // type conversion below is not run for it.
                    controlFields.RemoveAt(i);
                    i--;
                    continue;
                }
                // 根据控件类型自动转换数据库字段类型
                controlFields[i].Type = dbApi.ControlFieldTypeConvertToDbType(controlFields[i], isInitialize);
                // 将已存在的字段从数据中移除
                for (int j = 0; j < dbFields.Count; j++)
                {
                    // A field already in the table, compared without case, is dropped; for example
                    // "Title" is dropped when "TITLE" exists.
                    if (fieldName.Equals(dbFields[j].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // The field's type was already converted above, but it is removed here, so
                        // only missing columns reach AddFields.
                        controlFields.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
            // 执行SQL
            if (controlFields.Any())
            {
                // New columns are added and then indexed in that order, using the converted types.
                dbApi.AddFields(tableName, controlFields);
                dbApi.AddIndex(tableName, controlFields);
            }
            if (alterFields.Any())
            {
                dbApi.AlterFields(tableName, alterFields);
            }
        }
        /// <summary>
        /// 添加表单字段
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldType">字段类型</param>
        /// <param name="controlType">控件类型</param>
        public static void AddFormField(string formId, string fieldName, string fieldType, string controlType)
        {
            if (string.IsNullOrEmpty(formId))
            {
                return;
            }
            // The form is loaded by id so its data source, table and connection decide whether the
            // column can be added.
            FormDTO formDto = ServiceHelper.Service<FormService>().Get(formId);
            if (formDto.DataSourceType != DataSourceType.TableInfo || string.IsNullOrEmpty(formDto.TableName))
            {
                return;
            }
            // Metadata-group forms pass isInitialize into the type conversion, as in
            // AddFormFields.
            bool isInitialize = formDto.RootId == Utility.MetaDataGroupId;
            DataFieldInfo dataFieldInfo = new DataFieldInfo { Name = fieldName, Type = fieldType, ControlType = controlType };
            IList<DataFieldInfo> controlFields = new List<DataFieldInfo> { dataFieldInfo };
            string tableName = GetTableName(formDto);
            IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
            // Existing columns are read, creating the table first if missing, so the new field is
            // skipped when it already exists.
            IList<DataFieldInfo> dbFields = GetDbFieldsByCache(formDto, true, false);
            string lowerPrimaryKey = formDto.PrimaryKey.ToLower();
            for (int i = 0; i < controlFields.Count; i++)
            {
                // 不允许修改主键
                string tmpFieldName = controlFields[i].Name.ToLower();
                // Reserved names cannot be added: the primary key and the audit columns
                // createtime, modifiedtime, createid and updateid.
                if (tmpFieldName.Equals(lowerPrimaryKey)
                    || tmpFieldName.Equals("createtime")
                    || tmpFieldName.Equals("modifiedtime")
                    || tmpFieldName.Equals("createid")
                    || tmpFieldName.Equals("updateid"))
                {
                    controlFields.RemoveAt(i);
                    i--;
                    continue;
                }
                // 根据控件类型自动转换数据库字段类型
                controlFields[i].Type = dbApi.ControlFieldTypeConvertToDbType(controlFields[i], isInitialize);
                // 将已存在的字段从数据中移除
                for (int j = 0; j < dbFields.Count; j++)
                {
                    if (tmpFieldName.Equals(dbFields[j].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        controlFields.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
            // 执行SQL
            if (controlFields.Any())
            {
                dbApi.AddFields(tableName, controlFields);
                // Metadata-group forms also get indexes on their entity and strategy columns.
                if (formDto.RootId == Utility.MetaDataGroupId)
                {
                    AddMetaDataTableIndex(formDto.Id, controlFields);
                }
                // Errors while clearing the cache are swallowed, so the column stays added even if
                // the cache call fails.
                try
                {
                    // Clears the cached field list for this form so the next cached read sees the
                    // new column.
                    Utility.FormCacheManager.Remove(string.Format("formid_{0}_tablefield_init", formId).ToUpper());
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// 增加元数据表的索引
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="fieldInfos"></param>
        public static void AddMetaDataTableIndex(string formId, IList<DataFieldInfo> fieldInfos)
        {
            //增加索引
            FormDTO formDto = ServiceHelper.Service<FormService>().Get(formId);
            // Indexes are only added for forms under the metadata root group; any other or missing
            // form returns at once.
            if (formDto == null || formDto.RootId != Utility.MetaDataGroupId)
            {
                return;
            }
            string tableName = GetTableName(formDto);
            IDbApi dbApi = DbHelper.DbApi(formDto.ConnStringKey);
            IList<DataFieldInfo> addIndexFields = new List<DataFieldInfo>();
            for (int i = 0; i < fieldInfos.Count; i++)
            {
                string fieldName = fieldInfos[i].Name.ToLower();
                // Only entitytype, entityid and metastrategy are indexed, matched
                // case-insensitively.
                if (fieldName.Equals("entitytype") || fieldName.Equals("entityid") || fieldName.Equals("metastrategy"))
                {
                    // The flag is set on the caller's field objects themselves before they go to
                    // AddIndex.
                    fieldInfos[i].IsCreateIndex = true;
                    addIndexFields.Add(fieldInfos[i]);
                }
            }
            if (addIndexFields.Any())
            {
                dbApi.AddIndex(tableName, addIndexFields);
            }
        }


        /// <summary>
        /// 删除表单对应的数据表
        /// </summary>
        /// <param name="formInfo"></param>
        public static void DeleteFormTable(FormInfo formInfo)
        {
            // Views and procedures are never touched; only a form's own table is processed.
            if (formInfo.DataSourceType != DataSourceType.TableInfo)
            {
                return;
            }
            IDbApi dbApi = DbHelper.DbApi(formInfo.ConnStringKey);
            string tableName = GetTableName(formInfo);
            if (!string.IsNullOrEmpty(tableName))
            {
                List<string> tableList = new List<string>();
                // A missing table leaves the list empty and it is still passed on.
                if (dbApi.CheckTableExist(tableName))
                {
                    tableList.Add(tableName);
                }
                // The table is renamed rather than dropped, so its data remains in the database
                // under the new name.
                dbApi.RenameTables(tableList);   // 重命名表
            }
        }
        /// <summary>
        /// 删除表单字段
        /// 注意：字段删除必须同步删除表单模型
        /// </summary>
        public static void DeleteFormField(FormDTO formDto, string deleteField)
        {
            // Only table-backed forms lose a column; for other sources the call does nothing.
            if (formDto.DataSourceType == DataSourceType.TableInfo)
            {
                string tableName = GetTableName(formDto);
                DbHelper.DbApi(formDto.ConnStringKey).DeleteField(tableName, deleteField);
            }
        }
        /// <summary>
        /// 获取表单最后一条记录的ID，用于数据库与表单参数类型问题无法直接调用存储过程返回主键值情况
        /// </summary>
        /// <param name="formDto">表单数据对象</param>
        public static string GetLastId(FormDTO formDto)
        {
            string tableName = GetTableName(formDto);
            string primaryKey = formDto.PrimaryKey;
            IDbContext context = DbHelper.Context(formDto.ConnStringKey);
            // The key column name is escaped for the provider before it goes into the select and
            // the ordering.
            var safePK = context.Data.DbProvider.EscapeColumnName(primaryKey);
            // Selects the key column ordered descending and takes page 1 of size 1, so the highest
            // key value comes back.
            ISelectBuilder builder = context.Select(safePK).From(tableName).OrderBy($"{safePK} desc").Paging(1, 1);
            try
            {
                // The key is read as a string whatever its column type.
                return builder.QueryFirst<string>();
            }
            catch (Exception e)
            {
                // Any query failure is logged and an empty string returned instead of an
                // exception.
                LogManager.Error("FormHelper.GetLastId", ("Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace), null);
                return string.Empty;
            }
        }

        /// <summary>
        /// 通过控件跟值获取控件显示值(必要情况rest参数)
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static string GetControlShowValueByValue(ControlInfo control, string value)
        {
            try
            {
                // A null control or an empty value returns the value unchanged.
                if (control != null && !string.IsNullOrEmpty(value))
                {
                    // Control types match their enum names ignoring case; each supported type has
                    // its own converter.
                    if (string.Equals(control.ControlType, ControlType.Edoc2DropDownList.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return GetEdoc2DropDownListShowValueByValue(control, value);
                    }
                    else if (string.Equals(control.ControlType, ControlType.Edoc2SelectFolder.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return GetEdoc2SelectFolderShowValueByValue(control, value);
                    }
                    else if (string.Equals(control.ControlType, ControlType.Edoc2SelectFile.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return GetEdoc2SelectFileShowValueByValue(control, value);
                    }
                    else if (string.Equals(control.ControlType, ControlType.Edoc2Upload.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return GetEdoc2UploadShowValueByValue(control, value);
                    }
                    else if (string.Equals(control.ControlType, ControlType.Edoc2SelectMember.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return GetEdoc2SelectMemberShowValueByValue(control, value);
                    }
                    else
                    {
                        // Types without a converter show their stored value as it is.
                        return value;
                    }

                }
                else
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                // Any converter failure, such as a bad JSON value or a missing key, is logged and
                // the raw value returned.
                LogManager.Error("FormHelper GetControlShowValueByValue Exception", ("Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace), null);
                return value;
            }
        }


        /// <summary>
        ///edoc2DropDownList 根据控件 value 获取显示值
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="value">值</param>
        public static string GetEdoc2DropDownListShowValueByValue(ControlInfo control, string value)
        {
            FormService formSvr = ServiceHelper.Service<FormService>();
            bool isSystem = false;
            if (control != null)
            {
                // System dropdowns show their stored value; the flag counts only when its value is
                // exactly "true".
                PropertyInfo issystem = control.GetPropertyInfo("issystem");
                // The comparison is case-sensitive, so "True" does not mark a control as system.
                isSystem = issystem != null && issystem.value.Equals("true");
            }
            //如果是系统控件则直接返回值，不需要转换
            if (isSystem)
            {
                return value;
            }
            Edoc2DropDownList edoc2DropDownList = null;
            // The dropdown wrapper reads its binding (source type, form or view, key and show
            // fields) from the control.
            if (control != null && string.Equals(control.ControlType, "edoc2DropDownList", StringComparison.OrdinalIgnoreCase))
            {
                edoc2DropDownList = new Edoc2DropDownList(control);
            }
            string tableName;
            FormDTO formData;
            IDbContext context;
            IDbProvider provider;
            string safePK;
            // edoc2DropDownList is assigned only when the control type is "edoc2DropDownList",
            // ignoring case, as GetControlShowValueByValue matches it; for any other type
            // GetControlShowValueByValue catches the resulting exception and returns the raw value.
            if (edoc2DropDownList.DataSourceType == Edoc2DropDownListDataSourceType.Table)
            {
                // A table-bound dropdown reads the bound form to get its connection, table name
                // and primary key.
                formData = formSvr.Get(edoc2DropDownList.BindFormId);
                context = DbHelper.Context(formData.ConnStringKey);
                provider = context.Data.DbProvider;
                tableName = GetTableName(formData);
                safePK = provider.EscapeColumnName(formData.PrimaryKey);
            }
            else
            {
                // A view-bound dropdown takes connection, view name and key column from the
                // control's own settings.
                context = DbHelper.Context(edoc2DropDownList.ConnStringKey);
                provider = context.Data.DbProvider;
                tableName = edoc2DropDownList.BindViewName;
                safePK = provider.EscapeColumnName(edoc2DropDownList.PrimaryKey);
            }
            // The display column is escaped once and reused for every lookup below.
            var safeShowField = provider.EscapeColumnName(edoc2DropDownList.ShowField);
            string[] values = null;
            // A multi-select value is a comma-separated list; each part is looked up as it stands,
            // without trimming.
            if (value.Contains(','))
            {
                values = value.Split(',');
            }
            else
            {
                values = new string[1]
                {
                    value
                };
            }

            List<string> data = new List<string>();
            for (int count = 0; count < values.Length; count++)
            {
                // Each lookup binds its own parameter, DP_0, DP_1 and so on, as a NVarchar input,
                // so the value never enters the SQL text.
                string paramName = "DP_" + count;
                string paramPlaceholder = provider.GetParameterName(paramName);
                string whereSql = string.Format("{0}={1}", safePK, paramPlaceholder);

                // For example, "3,7" runs two queries on the key column and might yield "Sales,7"
                // when 7 has no row.
                string showFieldValue = context.Select(safeShowField).From(tableName).Where(whereSql)
                    .Parameter(paramName, values[count], MelvoZa.Form.DbProvider.DapperExtensions.Data.DataTypes.NVarchar, MelvoZa.Form.DbProvider.DapperExtensions.Data.ParameterDirection.Input, 0)
                    .QueryFirst<string>();
                // A missing row or an empty display column falls back to the raw part, so no part
                // is lost.
                if (string.IsNullOrEmpty(showFieldValue))
                {
                    showFieldValue = values[count];
                }
                data.Add(showFieldValue);
            }
            // Display values are joined with commas in the same order as the input parts.
            return string.Join(",", data.ToArray());
        }

        /// <summary>
        /// edoc2SelectFolder根据控件 value 获取显示值
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="value">值</param>
        public static string GetEdoc2SelectFolderShowValueByValue(ControlInfo control, string value)
        {
            // Only a value holding "{" is treated as JSON; any other value, even a plain name,
            // shows as empty.
            if (!string.IsNullOrEmpty(value) && value.Contains("{"))
            {
                // The stored value may be HTML-encoded, so it is decoded before JSON parsing; for
                // example &quot; becomes a double quote.
                value = WebUtility.HtmlDecode(value);
                // The value must be a JSON array of objects with string values; each object needs
                // a folderName key or the lookup throws.
                List<Dictionary<string, string>> dicList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(value);
                List<string> folderName = new List<string>();
                dicList.ForEach(dic =>
                {

                    // Folders with an empty name are left out of the joined text.
                    if (!string.IsNullOrEmpty(dic["folderName"]))
                    {
                        folderName.Add(dic["folderName"]);
                    }
                });
                // Names are joined with commas, for example two folders become "Reports,Archive".
                return string.Join(",", folderName.ToArray());
            }
            // Empty or non-JSON values give an empty string rather than the raw value.
            return string.Empty;
        }
        /// <summary>
        /// edoc2SelectFile根据控件 value 获取显示值
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="value">值</param>
        public static string GetEdoc2SelectFileShowValueByValue(ControlInfo control, string value)
        {
            // As for folders, the value must contain "{" and is HTML-decoded and parsed as a JSON
            // array of objects.
            if (!string.IsNullOrEmpty(value) && value.Contains("{"))
            {
                value = WebUtility.HtmlDecode(value);
                List<Dictionary<string, string>> dicList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(value);
                List<string> fileName = new List<string>();
                dicList.ForEach(dic =>
                {
                    // Each object must carry a fileName key; empty names are dropped, the rest are
                    // joined with commas.
                    if (!string.IsNullOrEmpty(dic["fileName"]))
                    {
                        fileName.Add(dic["fileName"]);
                    }
                });
                return string.Join(",", fileName.ToArray());
            }
            return string.Empty;
        }
        /// <summary>
        /// edoc2Upload根据控件 value 获取显示值
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="value">值</param>
        public static string GetEdoc2UploadShowValueByValue(ControlInfo control, string value)
        {
            // Uploads use the same stored shape as selected files: a JSON array of objects with
            // fileName.
            if (!string.IsNullOrEmpty(value) && value.Contains("{"))
            {
                value = WebUtility.HtmlDecode(value);
                List<Dictionary<string, string>> dicList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(value);
                List<string> fileName = new List<string>();
                dicList.ForEach(dic =>
                {
                    // A missing fileName key throws, and GetControlShowValueByValue then returns
                    // the raw value.
                    if (!string.IsNullOrEmpty(dic["fileName"]))
                    {
                        fileName.Add(dic["fileName"]);
                    }
                });
                return string.Join(",", fileName.ToArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// edoc2SelectMember根据控件 value 获取显示值
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="value">值</param>
        public static string GetEdoc2SelectMemberShowValueByValue(ControlInfo control, string value)
        {
            // Members are stored as a JSON array of objects whose text key holds the display name.
            if (!string.IsNullOrEmpty(value) && value.Contains("{"))
            {
                value = WebUtility.HtmlDecode(value);
                List<Dictionary<string, string>> dicList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(value);
                List<string> memberName = new List<string>();
                dicList.ForEach(dic =>
                {
                    // Members with an empty text value are skipped; the rest are joined with
                    // commas.
                    if (!string.IsNullOrEmpty(dic["text"]))
                    {
                        memberName.Add(dic["text"]);
                    }
                });
                return string.Join(",", memberName.ToArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取当前用户姓名
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserName()
        {
            // When there is no current user, or the user has no name, the literal "Administrator"
            // is returned.
            return Utility.CurrentUser?.Name ?? "Administrator";
        }

        /// <summary>
        /// 获取当前用户ID
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserId()
        {
            // When there is no current user, or the user has no ID, a fixed ID string is returned
            // instead of null.
            return Utility.CurrentUser?.ID ?? "90eb0c6350ce4284828e633304decc01";
        }

    }
}
