using MelvoZa.Form.IApi.Domain;
using System.Collections.Generic;

using MelvoZa.Form.Data;

namespace MelvoZa.Form.Core.Service {
    /// <summary>
    /// Custom multilingual entries, grouped and looked up by key, language text or modified time.
    /// </summary>
    public interface ILanguageService {
        /// <summary>
        /// 数据访问实例
        /// </summary>
        ILanguageDao LanguageDao { get; }

        /// <summary>
        /// 批量添加自定义词条资源
        /// </summary>
        /// <param name="orgArray">资源信息</param>
        /// <param name="distArray">要添加的资源信息</param>
        /// <param name="group">组</param>
        /// <returns>已存在的语种列表</returns>
        IList<CustomLanguageInfo> BatchAddCustomResource(string[] orgArray, string[] distArray, string group);

        /// <summary>
        /// 创建一个词条
        /// </summary>
        /// <param name="customLanguageInfo">模型信息</param>
        void Create(CustomLanguageInfo customLanguageInfo);

        /// <summary>
        /// 删除一个词条
        /// </summary>
        /// <param name="id">词条主键</param>
        void Delete(string id);

        /// <summary>
        /// 根据词条组Id进行删除
        /// </summary>
        /// <param name="groupId">词条组</param>
        void DeleteByGroupId(string groupId);

        /// <summary>
        /// 根据键集合删除
        /// </summary>
        /// <param name="keys">语言包词条标识集合</param>
        void DeleteByKeys(IList<string> keys);

        /// <summary>
        /// 获取自定义词条
        /// </summary>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetAllLanguages();

        /// <summary>
        /// 根据词条标识查询模型
        /// </summary>
        /// <param name="key">词条标识</param>
        /// <returns>自定义词条实例</returns>
        CustomLanguageInfo GetByKey(string key);

        /// <summary>
        /// 获取某种语言里的某词条以作搜索
        /// </summary>
        /// <param name="condition">搜寻词条</param>
        /// <param name="lang">语种</param>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetByLang(string condition, string lang);

        /// <summary>
        /// 分页查询词条
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <param name="sort">排序字段</param>
        /// <param name="order">asc升序 desc降序</param>
        /// <param name="total">总数</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页行数</param>
        /// <param name="sysGroupId">系统词条组Id</param>
        /// <returns>语言包集合</returns>
        IList<CustomLanguageInfo> GetByPage(string condition, string sort, string order, out int total, int pageIndex = 1, int pageSize = 10, string sysGroupId = null);

        /// <summary>
        /// 分页查询词条
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <param name="sort">排序字段</param>
        /// <param name="order">asc升序 desc降序</param>
        /// <param name="total">总数</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页行数</param>
        /// <param name="formId">表单词条组Id</param>
        /// <returns>语言包集合</returns>
        IList<CustomLanguageInfo> GetByPageByFormId(string condition, string sort, string order, out int total, int pageIndex = 1, int pageSize = 10, string formId = null);

        /// <summary>
        /// 通过语言文本获取词条
        /// </summary>
        /// <param name="groupId">groupId</param>
        /// <param name="cHLangText"> chinese.</param>
        /// <param name="twLangText"> traditional Chinese.</param>
        /// <param name="enLangText"> english.</param>
        /// <param name="jaLangText"> japanese.</param>
        /// <returns>自定义词条实例</returns>
        CustomLanguageInfo GetLanguageInfoByLangText(string groupId, string cHLangText, string twLangText, string enLangText, string jaLangText);

        /// <summary>
        /// 获取词条组下词条
        /// </summary>
        /// <param name="strGroupId">词条组Id</param>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetLanguagesByGroupId(string strGroupId);

        /// <summary>
        /// 根据修改时间获取词条
        /// </summary>
        /// <param name="modifiedTime">修改时间</param>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetLanguagesByModifiedTime(string modifiedTime);

        /// <summary>
        /// 获取词条组未空词条
        /// </summary>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetLanguagesByGroupIdIsNull();

        /// <summary>
        /// 获取词条组下的可排序词条(去除组后的.SORT_TEXT词条)
        /// </summary>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetLanguagesByText();

        /// <summary>
        /// 根据Id集合批量查询
        /// </summary>
        /// <param name="ids">词条Id集合</param>
        /// <returns>自定义词条集合</returns>
        IList<CustomLanguageInfo> GetLanguagesByIds(string[] ids);

        /// <summary>
        /// 获取个数
        /// </summary>
        /// <returns>总数</returns>
        int GetCount();

        /// <summary>
        /// 获取最新更新词条的时间
        /// </summary>
        /// <returns>时间</returns>
        string GetLastUpdateTime();

        /// <summary>
        /// 判断某词条标识是否存在
        /// </summary>
        /// <param name="key">词条键</param>
        /// <returns>是否存在</returns>
        bool IsExistCustomLangKey(string key);

        /// <summary>
        /// 判断某词条标识是否存在
        /// </summary>
        /// <param name="key">词条标识</param>
        /// <param name="groupid">词条组Id</param>
        /// <returns>是否存在</returns>
        bool IsExistCustomLangKey(string key, string groupid);

        /// <summary>
        /// 获取属性对应的字段
        /// </summary>
        /// <param name="propertyName">属性</param>
        /// <returns>属性对应的字段</returns>
        string MapColumn(string propertyName);

        /// <summary>
        /// 修改一个词条
        /// </summary>
        /// <param name="info">语言信息</param>
        void Update(CustomLanguageInfo info);
    }
}
