using MelvoZa.Dto.Org;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using System.Collections.Generic;

namespace MelvoZa.Form.Core.Service {
    /// <summary>
    /// Form groups: a tree with sharing between groups, publish status and admin checks.
    /// </summary>
    public interface IFormGroupService {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IFormGroupDao FormGroupDao { get; }

        /// <summary>
        /// 创建表单分组
        /// </summary>
        /// <param name="user">登录用户信息</param>
        /// <param name="createInfo">分组信息</param>
        /// <param name="isGenId">是否生成Id</param>
        /// <returns>分组信息</returns>
        FormGroupInfo Create(UserInfo user, FormGroupInfo createInfo, bool isGenId = true);

        /// <summary>
        /// 根据已存在的表单分组参数新创建一个模型
        /// </summary>
        /// <param name="createInfo">表单信息</param>
        /// <returns>创建的表单Info</returns>
        FormGroupInfo CreateExistsModel(FormGroupInfo createInfo);

        /// <summary>
        /// 删除表单分组
        /// </summary>
        /// <param name="user">登录用户信息</param>
        /// <param name="formGroupId">表单分组Id</param>
        /// <returns>是否删除成功</returns>
        bool Delete(UserInfo user, string formGroupId);

        /// <summary>
        /// 根据分组Id获取一个分组模型
        /// </summary>
        /// <param name="groupId">分组Id</param>
        /// <returns>分组模型</returns>
        FormGroupInfo Get(string groupId);

        /// <summary>
        /// 根据分组Id获取一个分组模型
        /// </summary>
        /// <param name="groupId">分组Id</param>
        /// <returns>分组模型</returns>
        FormGroupData GetDataById(string groupId);

        /// <summary>
        /// 获取所有表单分组
        /// </summary>
        /// <returns>所有表单分组</returns>
        IList<FormGroupInfo> GetAll();

        /// <summary>
        /// 获取指定表单分组的子表单分组
        /// </summary>
        /// <param name="parentGroupId">父表单分组Id</param>
        /// <param name="recursive">是否递归</param>
        /// <returns>子表单分组列表</returns>
        IList<FormGroupData> GetChildrenFormGroupData(string parentGroupId, bool recursive);

        /// <summary>
        /// 获取指定表单分组的子表单分组
        /// </summary>
        /// <param name="parent">父表单分组</param>
        /// <param name="recursive">是否递归</param>
        /// <returns>子表单分组列表</returns>
        IList<FormGroupData> GetChildrenFormGroups(FormGroupData parent, bool recursive);

        /// <summary>
        /// 获取指定表单分组的子表单分组
        /// </summary>
        /// <param name="parentGroupId">父表单分组Id</param>
        /// <returns>子表单分组列表</returns>
        IList<FormGroupInfo> GetChildrenFormGroups(string parentGroupId);

        /// <summary>
        /// 获取指定表单分组的子表单分组
        /// </summary>
        /// <param name="parentGroupId">父表单分组Id</param>
        /// <param name="recursive">是否递归</param>
        /// <returns>子表单分组列表</returns>
        IList<FormGroupInfo> GetChildrenFormGroups(string parentGroupId, bool recursive);

        /// <summary>
        /// 筛选顶级表单分组(具备管理权限的分组)
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns>最终结果</returns>
        IList<FormGroupInfo> GetFilterTopGroups(string userId);

        /// <summary>
        /// 筛选顶级表单分组(具备管理权限的分组)
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="appid">应用id</param>
        /// <returns>最终结果</returns>
        IList<FormGroupInfo> GetFilterTopGroups(string userId, string appid);

        /// <summary>
        /// 是否数据服务中心管理员
        /// </summary>
        /// <param name="userId">用户id</param>
        bool isMetaDataGroupManager(string userId);

        /// <summary>
        /// 获取表单分组对应的共享表单分组
        /// </summary>
        /// <param name="formGroupId">表单分组Id</param>
        /// <param name="recursive">是否包含子分组</param>
        /// <returns>共享表单分组列表</returns>
        List<FormGroupInfo> GetShareFormGroupInfos(string formGroupId, bool recursive = true);

        /// <summary>
        /// 获取分组共享到的表单分组列表
        /// </summary>
        /// <param name="groupId">表单分组Id</param>
        /// <returns>共享到的表单分组列表</returns>
        List<FormGroupShareInfo> GetShareToGroup(string groupId);

        /// <summary>
        /// 获取系统分组
        /// </summary>
        /// <returns>系统分组</returns>
        IList<FormGroupInfo> GetSystemFormGroup();

        /// <summary>
        /// 获取系统分组
        /// </summary>
        /// <param name="status">状态</param>
        /// <returns>系统分组</returns>
        FormGroupInfo GetSystemFormGroup(PublishStatus status);

        /// <summary>
        /// 当前登录用户是否管理员
        /// </summary>
        /// <param name="userId">当前登录用户Id</param>
        /// <returns>是否管理员成功</returns>
        bool IsAdmin(string userId);

        /// <summary>
        /// 表单分组是否可以删除
        /// </summary>
        /// <param name="groupId">表单分组Id</param>
        /// <returns>是否可以删除</returns>
        bool IsCanDeleteGroup(string groupId);

        /// <summary>
        /// 指定页面类型下表单分组是否可以删除
        /// </summary>
        /// <param name="groupId">表单分组Id</param>
        /// <param name="pageType">页面类型</param>
        /// <returns>是否可以删除</returns>
        bool IsCanDeleteGroup(string groupId, string pageType);

        /// <summary>
        /// 获取属性对应的字段
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性对应的字段</returns>
        string MapColumn(string propertyName);

        /// <summary>
        /// 分享分组
        /// </summary>
        /// <param name="fromGroupId">当前分组Id</param>
        /// <param name="toGroupIds">共享到的分组Ids,英文逗号分隔</param>
        /// <returns>是否分享成功</returns>
        bool ShareGroup(string fromGroupId, string toGroupIds);

        /// <summary>
        /// 发布分组/表单
        /// </summary>
        /// <param name="user">当前用户</param>
        /// <param name="groupId">组Id/表单Id</param>
        /// <param name="status">发布状态</param>
        /// <returns>结果</returns>
        bool TogglePublish(UserInfo user, string groupId, PublishStatus status);

        /// <summary>
        /// 修改表单分组
        /// </summary>
        /// <param name="user">登录用户信息</param>
        /// <param name="updateInfo">修改信息</param>
        /// <returns>分组信息</returns>
        FormGroupInfo Update(UserInfo user, FormGroupInfo updateInfo);

        /// <summary>
        /// 根据应用ID获取分组信息
        /// </summary>
        /// <param name="appId">应用ID</param>
        /// <returns>分组信息</returns>
        FormGroupData GetDataByAppId(string appId);

        /// <summary>
        /// 判断编码是否存在
        /// </summary>
        /// <param name="groupNo">编码</param>
        /// <returns>存在返回 True</returns>
        bool ExistsByGroupNo(string groupNo);

        /// <summary>
        /// 获取已发布的分组Id
        /// </summary>
        /// <returns>分组Id</returns>
        string GetPublishedGroutId();
    }
}
