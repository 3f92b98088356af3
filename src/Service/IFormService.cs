using MelvoZa.Dto.Org;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using System.Collections;
using System.Collections.Generic;

namespace MelvoZa.Form.Core.Service {
    /// <summary>
    /// Forms and their versions, plus the data sources and resources tied to them; the DAOs and
    /// setting service are exposed for direct use.
    /// </summary>
    public interface IFormService {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        IFormDao formDao { get; }

        /// <summary>
        /// 数据源服务
        /// </summary>
        IDatabaseSourceDao databaseSourceDao { get; }

        /// <summary>
        /// 表单设定服务
        /// </summary>
        IFormSettingService formSettingService { get; }

        /// <summary>
        /// 创建表单
        /// </summary>
        /// <param name="createInfo">表单信息</param>
        /// <returns>创建好的表单信息</returns>
        FormInfo Create(FormDTO createInfo);

        /// <summary>
        /// 根据createInfo信息拼出报表SQL，读取对应的报表，然后将报表字段创建为表单字段
        /// </summary>
        /// <param name="createInfo">表单信息</param>
        /// <returns>创建好的表单信息</returns>
        FormInfo CreateByMaster_EDRMS(FormDTO createInfo, out string devFormSettingId);

        /// <summary>
        /// 根据注册文件，创建表单记录，并创建表
        /// </summary>
        /// <param name="name">表单名称</param>
        /// <param name="tableName">注册文件表名</param>
        /// <param name="appId">应用ID</param>
        /// <returns>创建好的表单信息</returns>
        FormInfo CreateByInBiz(string name, string tableName, string appId);

        /// <summary>
        /// 删除表单
        /// </summary>
        /// <param name="userInfo">登录用户信息</param>
        /// <param name="formId">表单Id</param>
        /// <param name="deleteTable">是否删除表</param>
        /// <returns>是否删除成功</returns>
        bool Delete(UserInfo userInfo, string formId, bool deleteTable = false);

        /// <summary>
        /// 批量删除表单
        /// </summary>
        /// <param name="userInfo">登录用户信息</param>
        /// <param name="formIds">表单id列表</param>
        /// <param name="deleteTable">是否删除表</param>
        /// <returns>是否删除成功</returns>
        bool DeleteList(UserInfo userInfo, string[] formIds, bool deleteTable = false);

        /// <summary>
        /// 创建表单的列表页
        /// </summary>
        /// <param name="userInfo">登录用户信息</param>
        /// <param name="createInfo">表单信息</param>
        /// <returns>创建的列表页信息</returns>
        FormInfo GenerateList(UserInfo userInfo, FormDTO createInfo);

        /// <summary>
        /// 获取表单详情
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <returns>表单信息</returns>
        FormDTO Get(string formId);

        /// <summary>
        /// 获取表单详情
        /// </summary>
        /// <param name="userInfo">登录用户信息</param>
        /// <param name="formId">表单Id</param>
        /// <returns>表单信息</returns>
        FormDTO Get(UserInfo userInfo, string formId);

        /// <summary>
        /// 根据版本获取表单信息
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">版本号</param>        
        /// <returns>表单信息</returns>
        FormDTO GetByVer(string formId, string formVer);

        /// <summary>
        /// 根据版本获取表单信息
        /// </summary>
        /// <param name="userInfo">登录用户信息</param>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">版本号</param>        
        /// <returns>表单信息</returns>
        FormDTO GetByVer(UserInfo userInfo, string formId, string formVer);

        /// <summary>
        /// 获取表单详情
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <returns>表单信息</returns>
        FormData GetData(string formId);

        /// <summary>
        /// 获取表单详情
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">版本</param>
        /// <returns>表单信息</returns>
        FormData GetDataByVer(string formId, string formVer);

        /// <summary>
        /// 获取所有表单
        /// </summary>
        /// <returns>所有表单</returns>
        IList<FormData> GetAll();

        /// <summary>
        /// 获取表单详情
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="userId">用户Id</param>
        /// <returns>结果</returns>
        bool GetDesignerPerm(string formId, string userId);

        /// <summary>
        /// 获取表单详情
        /// </summary>
        /// <param name="formDto">表单Dto</param>
        /// <param name="userId">用户Id</param>
        /// <returns>结果</returns>
        bool GetDesignerPerm(FormDTO formDto, string userId);

        /// <summary>
        /// 根据表单设定Id获取表单信息
        /// </summary>
        /// <param name="formSettingId">当前表单设置Id</param>
        /// <param name="pageType">页面类型</param>
        /// <returns>表单信息</returns>
        FormData GetFormDataBySettingId(string formSettingId, PageType pageType);

        /// <summary>
        /// 根据表单设定Id获取表单信息
        /// </summary>
        /// <param name="formSettingId">当前表单设置Id</param>
        /// <param name="pageType">页面类型</param>
        /// <returns>表单信息</returns>
        FormDTO GetFormDtoBySettingId(string formSettingId, PageType pageType);

        /// <summary>
        /// 根据表单设定Id获取表单信息
        /// </summary>
        /// <param name="formId">当前表单Id</param>
        /// <returns>表单信息</returns>
        FormInfo GetFormInfo(string formId);

        /// <summary>
        /// 获取表单有权限的本版
        /// </summary>
        /// <param name="formDto">表单信息</param>
        /// <param name="userId">当前登录用户ID</param>
        /// <returns>是否有权限</returns>
        bool GetFormPerm(FormDTO formDto, string userId);

        /// <summary>
        /// 查询表单分页数据
        /// </summary>
        /// <param name="searchInfo">查询参数</param>
        /// <param name="total">总共行数</param>
        /// <returns>查找到的数据</returns>
        IList<FormDTO> GetForms(FormSearchInfo searchInfo, out int total);

        /// <summary>
        /// 查询表单分页数据
        /// </summary>
        /// <param name="searchInfo">查询参数</param>
        /// <param name="total">总共行数</param>
        /// <returns>查找到的数据</returns>
        IList<FormData> GetFormDatas(FormSearchInfo searchInfo, out int total);

        /// <summary>
        /// 查询表单分页数据,兼容最老版本，请不要修改
        /// </summary>
        /// <param name="searchInfo">查询参数</param>
        /// <param name="total">总共行数</param>
        /// <returns>查找到的数据</returns>
        IList<FormData> GetPlainFormDatas(FormSearchInfo searchInfo, out int total);

        /// <summary>
        /// 查询表单分页数据
        /// </summary>
        /// <param name="searchInfo">查询参数</param>
        /// <param name="total">总共行数</param>
        /// <returns>查找到的数据</returns>
        IList<FormData> GetFormsByGroupId(FormSearchInfo searchInfo, out int total);

        /// <summary>
        /// 获取指定表单分组下的表单
        /// </summary>
        /// <param name="formGroupId">表单分组Id</param>
        /// <param name="containShared">是否包含共享的表单分组</param>
        /// <returns>表单列表</returns>
        IList<FormData> GetForms(string formGroupId, bool containShared = false);

        /// <summary>
        /// 表单起草使用：获取满足转换为条件的表单列表
        /// </summary>
        /// <param name="tableName">要转换表的表名</param>
        /// <param name="pageType">页面类型</param>
        /// <returns>查询到的数据</returns>
        IList<FormData> GetForms(string tableName, string pageType, string dataSourceType = null);

        /// <summary>
        /// 获取指定表单分组下的满足条件的表单
        /// </summary>
        /// <param name="formGroupId">表单分组Id</param>
        /// <param name="pageType">页面类型</param>
        /// <param name="containShared">是否包含共享的表单分组</param>
        /// <returns>表单列表</returns>
        IList<FormData> GetForms(string formGroupId, string pageType, bool containShared);

        /// <summary>
        /// 获取指定表单分组下的表单
        /// </summary>
        /// <param name="formGroupId">表单分组Id</param>
        /// <param name="containShared">是否包含共享的表单分组</param>
        /// <returns>表单信息列表</returns>
        IList<FormDTO> GetFormsByGroupId(string formGroupId, bool containShared = false);

        /// <summary>
        /// 获取表单版本信息（含草稿箱）
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="verRemark">版本水印</param>
        /// <param name="sortField">排序字段</param>
        /// <param name="sortDirection">排序方向</param>
        /// <param name="pagingContext">当前分页信息</param>
        /// <returns>表单版本信息</returns>
        dynamic GetFormVersionList(string formId, string verRemark, string sortField, string sortDirection, PagingContext pagingContext);

        /// <summary>
        /// 获取最大表单设定版本号
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <returns>最大版本号</returns>
        int GetMaxSettingVer(string formId);

        /// <summary>
        /// 获取Pc的FormId
        /// </summary>
        /// <param name="formSettingId">FormSettingId</param>
        /// <returns>FormId</returns>
        string GetPcFormIdBySettingId(string formSettingId);

        /// <summary>
        /// 获取移动端的FormId
        /// </summary>
        /// <param name="formSettingId">FormSettingId</param>
        /// <returns>FormId</returns>
        string GetMbFormIdBySettingId(string formSettingId);

        /// <summary>
        /// 检出指定版本(切换到指定版本)
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">版本</param>
        void CheckoutFormVersion(string formId, int formVer);

        /// <summary>
        /// 删除指定版本
        /// </summary>
        /// <param name="formId">formId</param>
        /// <param name="formVer">版本</param>
        void DeleteFormVersion(string formId, int formVer);

        /// <summary>
        ///  上线指定版本
        /// </summary>
        /// <param name="formId">formId</param>
        /// <param name="formVer">版本</param>
        void OnlineFormVersion(string formId, int formVer);

        /// <summary>
        /// 判断表单名称是否存在
        /// </summary>
        /// <param name="groupId">分组Id</param>
        /// <param name="formName">表单名称</param>
        /// <returns>是否存在</returns>
        bool IsExist(string groupId, string formName);

        /// <summary>
        /// 判断表单名称是否存在
        /// </summary>
        /// <param name="groupId">分组Id</param>
        /// <param name="rootGroupId">表单分组的根节点Id</param>
        /// <param name="formName">表单名称</param>
        /// <returns>是否存在</returns>
        bool IsExist(string groupId, string rootGroupId, string formName);

        /// <summary>
        ///  判断表名是否存在
        /// </summary>
        /// <param name="connStringKey">数据源连接键</param>
        /// <param name="tableName">表名</param>
        /// <returns>是否存在</returns>
        bool IsExistTable(string connStringKey, string tableName);

        /// <summary>
        /// 获取表单有权访问的权限
        /// </summary>
        /// <param name="formDto">表单信息</param>
        /// <param name="userId">当前登录用户ID</param>
        /// <returns>是否有访问权限成功</returns>
        bool IsHaveAccessPerm(FormDTO formDto, string userId);

        /// <summary>
        /// 获取属性对应的字段
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性对应的字段</returns>
        string MapColumn(string propertyName);

        /// <summary>
        /// 版本切换
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <returns>结果ID</returns>
        bool TogglePublish(string formId);

        /// <summary>
        /// 发布指定版本(移动到下一个版本)
        /// </summary>
        /// <param name="formId">表单Id</param>
        void PublishFormVersion(string formId, string formVerRemark);

        /// <summary>
        /// 创作表单同步到多端使用
        /// </summary>
        string SyncOtherTerminalForm(string formId, bool createMobile = true);

        /// <summary>
        /// 从Excel导入使用
        /// </summary>
        /// <param name="createInfo">表单信息</param>
        /// <param name="oldFormId">旧表单信息id</param>
        /// <returns>创建好的表单信息</returns>
        FormInfo CreateForImport(UserInfo userInfo, FormDTO createInfo, string oldFormId = "");

        /// <summary>
        /// 修改表单
        /// </summary>
        /// <param name="userInfo">登录人信息</param>
        /// <param name="updateInfo">修改信息</param>
        /// <returns>表单信息</returns>
        FormInfo UpdateForImport(UserInfo userInfo, FormDTO updateInfo);

        /// <summary>
        /// 创作中心流程/表单更新
        /// </summary>
        void Update(FormDTO developFormDto);

        /// <summary>
        /// electronic 流程/表单更新
        /// </summary>
        void UpdateByMaster_EDRMS(FormDTO masterFormDto, FormDTO developFormDto, string fields, string listFields);

        /// <summary>
        /// electronic 流程/表单更新
        /// </summary>
        void UpdateByExtendCode_EDRMS(FormDTO developFormDto);

        /// <summary>
        /// electronic 同步 表单更新
        /// </summary>
        void UpdateByCompare_EDRMS(FormDTO masterFormDto, FormDTO developFormDto);

        #region 获取关联数据源
        /// <summary>
        /// 获取关联数据源
        /// </summary>
        List<DatabaseSourceData> GetDataSourceList(string eFormGroupGuid);
        #endregion

        #region 创建关联数据源
        /// <summary>
        /// Returns the data source as stored.
        /// </summary>
        DatabaseSourceData CreateDataSource(DatabaseSourceData data);
        #endregion

        #region 修改数据源
        void EditDataSource(DatabaseSourceData data);
        #endregion

        #region 判断创建的表名是否存在
        /// <summary>
        /// Checks by the given id whether the data source already exists.
        /// </summary>
        bool CheckDataSourceIsExist(string id);
        #endregion

        #region 根据ID查询关联数据源
        /// <summary>
        /// Looks up one data source by its id.
        /// </summary>
        DatabaseSourceData GetDataSourceById(string guid);

        #endregion

        #region 根据ID删除数据源
        void DeleteDataSourceByGuid(string id);
        #endregion

        #region 更新资源目录(单一)
        /// <summary>
        /// 更新资源目录
        /// </summary>
        void UpdateResourcesById(string formId, string resources);
        #endregion

        #region 更新多个资源目录
        /// <summary>
        /// 更新多个资源目录
        /// </summary>
        void UpdateResources(FormDTO developFormDto);
        #endregion
    }
}
