/*
 * Serves forms, their controls and their data records through static calls, and builds a metadata
 * layer on top in which each published form in the group Utility.MetaDataGroupId is a type and its
 * controls are its attributes. Most reads follow one pattern: build an upper-cased cache key from
 * the arguments, return the cached object if one exists, otherwise load through the shared
 * services, shape the result, and cache it for five or ten seconds. The metadata methods stack the
 * lower layers: the form model, then control models with translated names and expanded select-box
 * data sources, then record values from TableHelper, then a per-token list of permitted control
 * ids. Writes, copies and deletes all end in TableHelper, with record fields passed as
 * "field=value" pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

using MelvoZa.Common.Cache.CacheDependency;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Api.Annotations;
using MelvoZa.Form.Core.Api.Model;
using MelvoZa.Form.Data;
using MelvoZa.Form.Core.Engine;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Package.Log;

using Newtonsoft.Json;

namespace MelvoZa.Form.Core.Api
{
    /// <summary>
    /// 表单运行时API
    /// </summary>
    public class FormApi
    {
        /// <summary>
        /// 扩展SQL执行服务
        /// </summary>
        public static readonly IExtendSqlExecuteService extendSqlExecuteService = null;

        /// <summary>
        /// 静态数据源执行服务
        /// </summary>
        public static readonly IStaticDataSourceService staticDataSourceService = null;



        /// <summary>
        /// 表单内部服务接口
        /// </summary>
        public static readonly IFormService formService = null;

        /// <summary>
        /// 分组内部服务接口
        /// </summary>
        public static readonly IFormGroupService formGroupService = null;

        /// <summary>
        /// 语音包服务接口
        /// </summary>
        public static readonly LanguageHelper lanHelperService = null;

        /// <summary>
        /// 静态函数
        /// </summary>
        static FormApi()
        {
            // The static fields are filled here once per process. Their null initializers run
            // first and are replaced before any static method can run. Every static method uses
            // these instances, so if ServiceHelper throws here, the first use of FormApi fails
            // with a type initialization error rather than a normal exception. GetFormRecordDatas1
            // resolves its own local FormService, which hides the field of the same name.
            formService = ServiceHelper.Service<FormService>();
            formGroupService = ServiceHelper.Service<FormGroupService>();
            extendSqlExecuteService = ServiceHelper.Service<ExtendSqlExecuteService>();
            staticDataSourceService = ServiceHelper.Service<StaticDataSourceService>();
            lanHelperService = ServiceHelper.Service<LanguageHelper>();
        }

        #region 表单

        #region GetFormModel 通过formiId和formVer获取表单基本模型
        /// <summary>
        /// 通过formiId和formVer获取表单基本模型
        /// </summary>
        /// <param name="formId">表单ID</param>
        /// <param name="formVer">指定的表单版本，空则使用当前激活的版本获取</param>
        /// <returns></returns>
        public static FormModel GetFormModel(string formId, string formVer = "")
        {
            // The key is the prefix followed by formId and formVer, then upper-cased, so ids that
            // differ only in letter case share one entry. For formId "ab" and an empty version the
            // key is "GETFORMMODEL-AB". A null result from the service is returned without
            // caching, so an unknown form is looked up again on every call.
            string cacheKey = "GetFormModel-" + formId + formVer;
            cacheKey = cacheKey.ToUpper();
            FormModel cacheObj = (FormModel)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            // Unlike GetFormDto, this method does not catch exceptions from the service lookup, so
            // they reach the caller.
            var formDTO = formService.GetByVer(formId, formVer);
            if (formDTO == null)
                return default(FormModel);

            // One user lookup per call turns the creator id into a display name. An unknown user
            // gives an empty Creator instead of an error.
            UserBasicInfo creator = OrgServiceManager.UserService.GetUserBasicInfoById(formDTO.CreatorId);

            // The form name is translated with no explicit language argument, and CreateTime
            // becomes date-only text (four-digit year, month and day joined by hyphens), so the
            // model carries no time of day.
            var formModel = new FormModel()
            {
                Id = formDTO.Id,
                Name = lanHelperService.GetCultureLangValue(formDTO.FormName),
                Description = formDTO.Description,
                FormVer = formDTO.FormVer,
                FormSettingId = formDTO.FormSettingId,
                GroupId = formDTO.GroupId,
                ConnStringKey = formDTO.ConnStringKey,
                DataSourceType = formDTO.DataSourceType,
                TableName = formDTO.TableName,
                PrimaryKey = formDTO.PrimaryKey,
                Creator = (creator == null) ? string.Empty : creator.Name,
                CreateTime = formDTO.CreateTime.ToString("yyyy-MM-dd"),

            };
            if (formModel != null)
            {
                // The entry expires ten seconds after it is added. Calls within that window are
                // answered from the cache without reading the form again, so a change to the form
                // can take up to ten seconds to show here.
                Utility.FormLocalCacheManager.Add(cacheKey, formModel, new ExpirationCacheDependency(DateTime.Now.AddSeconds(10)));
            }
            return formModel;
        }
        #endregion
        #region GetFormDto 通过formiId和formVer获取表单DTO对象
        /// <summary>
        /// 通过formiId和formVer获取表单DTO对象
        /// </summary>
        /// <param name="formId">表单ID</param>
        /// <param name="formVer">指定的表单版本，空则使用当前激活的版本获取</param>
        /// <returns></returns>
        public static FormDTO GetFormDto(string formId, string formVer = "")
        {
            // Starts as null so that both a missing form and a failed lookup give the same null
            // result.
            FormDTO formDto = null;
            try
            {
                formDto = formService.GetByVer(formId, formVer);
            }
            catch (Exception e)
            {
                // Any exception from the service is logged and swallowed. Callers therefore cannot
                // tell a missing form from a failed lookup; both show up as null.
                LogManager.Error("FormApi.GetFormDTO Exception", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
            }
            return formDto;
        }
        #endregion

        #region GetControlsModel 获取表单控件模型
        /// <summary>
        /// 获取表单控件
        /// </summary>
        /// <param name="formDto">表单DTO对象</param>
        /// <param name="langType">语音包的类型:zh-cn,en-us,jp</param>
        /// <returns></returns>
        public static IList<ControlModel> GetControlsModel(FormDTO formDto, string langType = "")
        {
            // Both formDto and formDto.FormInfo must be non-null, or the loop throws. The result
            // follows the order of the controls that FormInfo.GetControls returns.
            var ret = new List<ControlModel>();
            foreach (var controlDto in formDto.FormInfo.GetControls())
            {
                // Controls without a field name are skipped. Every returned model therefore has a
                // FiledName, which the record methods later use to look up that control's value in
                // a record.
                if (string.IsNullOrEmpty(controlDto.FiledName))
                    continue;
                var controlModel = new ControlModel();
                controlModel.Id = controlDto.Id;
                controlModel.ControlId = controlDto.ControlId;
                controlModel.ControlType = controlDto.ControlType;
                controlModel.FiledName = controlDto.FiledName;
                // The display name is translated into langType. An empty translation falls back to
                // the field name, so a control with field "Title" and no translated name is shown
                // as "Title".
                controlModel.Name = lanHelperService.GetCultureLangValue(controlDto.Name, langType);
                if (string.IsNullOrEmpty(controlModel.Name))
                    controlModel.Name = controlModel.FiledName;
                // The data-source handling below rewrites the value of entries in
                // controlDto.Setting. The metadata record methods read those same entries through
                // ControlModel.Setting and expect the rewritten JSON item lists described below,
                // not the raw stored settings.
                controlModel.Setting = controlDto.Setting;

                #region 对下拉框的自定义数据源和静态数据源进行赋值
                // A failure anywhere in the data-source handling is logged, and the control is
                // still added with its settings as they stood at that point. One broken select box
                // therefore does not drop the control or fail the whole form.
                try
                {
                    // Only select-box controls that have settings are touched. The control type is
                    // lower-cased before the comparison, so differences in letter case in the
                    // stored type do not matter.
                    if (controlDto.ControlType.ToLower() == "edoc2selectbox" && controlDto.Setting != null)
                    {
                        // dataSourceType takes the value of the last setting whose id is
                        // "datasourcetype", with the id matched ignoring case. The value itself is
                        // compared case-sensitively below, so "Custom" matches neither branch and
                        // the settings stay as stored.
                        string dataSourceType = "";
                        //获取数据源类型
                        foreach (PropertyInfo attr in controlDto.Setting)
                        {
                            if (attr.id.ToLower() == "datasourcetype")
                                dataSourceType = attr.value;
                        }
                        if (dataSourceType == "custom")//自定义数据源
                        {
                            foreach (PropertyInfo attr in controlDto.Setting)
                            {
                                if (attr.id.ToLower() == "datasource")
                                {
                                    // The custom list is parsed only when its JSON text contains
                                    // "value" somewhere. This skips empty or placeholder settings
                                    // before deserialization is attempted.
                                    if(!string.IsNullOrEmpty(attr.value) && attr.value.IndexOf("value")>-1)
                                    {
                                        List<TextValueModel> datasource = JsonConvert.DeserializeObject<List<TextValueModel>>(attr.value);

                                        if (datasource != null && datasource.Count > 0)
                                        {
                                            datasource.ForEach(item =>
                                            {
                                                // An item with empty text but a value shows its
                                                // value; only then is the text translated. For
                                                // example, {"text":"","value":"A1"} gets the text
                                                // "A1", and "A1" is what is looked up for
                                                // translation.
                                                if (string.IsNullOrEmpty(item.text)&& !string.IsNullOrEmpty(item.value))
                                                    item.text = item.value;
                                                item.text = lanHelperService.GetCultureLangValue(item.text);
                                            });

                                        }
                                        // The serialized, translated list replaces the setting
                                        // value. Later readers therefore see display-ready texts,
                                        // not the stored language keys.
                                        attr.value = JsonConvert.SerializeObject(datasource);
                                    }
                                   
                                }
                            }
                        }
                        else if (dataSourceType == "static")//静态数据源
                        {
                            foreach (PropertyInfo attr in controlDto.Setting)
                            {
                                // For a static source the setting holds the id of a stored static
                                // data source. The id is looked up only when it is non-empty, and
                                // every matching setting is processed, not just the first.
                                if (attr.id.ToLower() == "staticdatasource"&& !string.IsNullOrEmpty(attr.value))
                                {
                                    var staticDatasourceModel = staticDataSourceService.StaticDataSourceDao.GetById(attr.value);
                                    // An unknown id gives an empty data-source object, and empty
                                    // item text becomes "[]". Either way the setting ends up as an
                                    // empty JSON list, so the control shows no options instead of
                                    // failing.
                                    if (staticDatasourceModel == null)
                                        staticDatasourceModel = new StaticDataSourceData();
                                    if (string.IsNullOrEmpty(staticDatasourceModel.DataSourceItems))
                                        staticDatasourceModel.DataSourceItems = "[]";
                                    List<TextValueModel> datasource = JsonConvert.DeserializeObject<List<TextValueModel>>(staticDatasourceModel.DataSourceItems);
                                    if (datasource != null && datasource.Count > 0)
                                    {
                                        datasource.ForEach(item =>
                                        {
                                            if (string.IsNullOrEmpty(item.text) && !string.IsNullOrEmpty(item.value))
                                                item.text = item.value;
                                            item.text = lanHelperService.GetCultureLangValue(item.text);
                                        });

                                    }
                                    // After this assignment the static-source setting holds the
                                    // item list as JSON rather than the source id.
                                    // GetMetaAttrRecordDataList and GetMetaAttrRecordDataLists
                                    // deserialize it directly in that form.
                                    attr.value = JsonConvert.SerializeObject(datasource);
                                }

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Error("FormApi GetControlsModel Exception", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
                }
                #endregion
                ret.Add(controlModel);
            }
            return ret;
        }
        #endregion

        #region GetControlsModel 获取表单控件模型
        /// <summary>
        /// 获取表单控件模型
        /// </summary>
        /// <param name="formId">表单id</param>
        /// <param name="formVer">表单版本</param>
        /// <param name="langType">语音包的类型:zh-cn,en-us,jp</param>
        /// <returns></returns>
        public static IList<ControlModel> GetControlsModel(string formId,string formVer="", string langType = "")
        {
            // The key includes langType, so each language caches its own translated names. Formid
            // "F1", no version and "en-us" give "GETCONTROLSMODEL-F1EN-US".
            string cacheKey = "GetControlsModel-" + formId + formVer+ langType;
            cacheKey = cacheKey.ToUpper();

            IList<ControlModel> cacheObj = (IList<ControlModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;

            // This goes through GetFormDto, so a failing lookup is logged and treated like a
            // missing form. The method then returns null, not an empty list, and callers that call
            // ToList on the result must allow for that.
            var formDTO =  GetFormDto(formId, formVer);
            if (formDTO == null)
                return default(IList<ControlModel>);

            var result =  GetControlsModel(formDTO, langType);
            // An empty result is not cached, so a form with no named controls is read again on
            // every call.
            if (result != null && result.Count>0)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, result, new ExpirationCacheDependency(DateTime.Now.AddSeconds(10)));
            }
            return result;
        }
        #endregion

        #region GetControlsModelWithId 获取表带Id列的表单控件模型

        /// <summary>
        /// 获取表带Id列的表单控件模型
        /// </summary>
        /// <param name="formId">表单id</param>
        /// <param name="formVer">表单版本</param>
        /// <param name="langType">语音包的类型:zh-cn,en-us,jp</param>
        /// <returns></returns>
        public static IList<ControlModel> GetControlsModelWithId(string formId, string formVer = "", string langType = "")
        {
            string cacheKey = "GetControlsModelWithId-" + formId + formVer + langType;
            cacheKey = cacheKey.ToUpper();

            IList<ControlModel> cacheObj = (IList<ControlModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;

            // Goes through GetFormDto, so a missing form or a failed lookup returns null here as
            // well.
            var formDTO =  GetFormDto(formId, formVer);
            if (formDTO == null)
                return default(IList<ControlModel>);

            // This calls the DTO overload directly rather than the cached overload. The list is
            // built fresh, so the extra ID entry added below never ends up in the list cached
            // under GetControlsModel's key.
            var result =  GetControlsModel(formDTO, langType);
            if (result != null && result.Count > 0)
            {
                // The pseudo-control uses "ID" for every identifying property and has an empty
                // setting list. Its type matches none of the select-box, switch or hidden checks,
                // so it passes through those methods unchanged.
                ControlModel id = new ControlModel();
                id.Id = "ID";
                id.ControlId = "ID";
                id.ControlType = "ID";
                id.FiledName = "ID";
                id.Name = "ID";
                id.Setting = new List<PropertyInfo>();
                try
                {
                    result.Add(id);//增加ID列后不进行序列化
                }
                catch
                {

                }
                // Caching happens only inside the non-empty branch. A form with no named controls
                // gets an empty list without the ID entry, and that list is not cached.
                Utility.FormLocalCacheManager.Add(cacheKey, result, new ExpirationCacheDependency(DateTime.Now.AddSeconds(10)));
            }
            return result;
        }
        #endregion

        #region 表单相关方法

        #region GetFormsByGroupId 通过分组Id获取下面的表单

        /// <summary>
        /// 通过分组Id获取下面的表单
        /// </summary>
        /// <param name="groupId">组Id</param>
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">页面</param>
        /// <returns></returns>
        public static IList<FormModel> GetFormsByGroupId(string groupId,int PageIndex=0,int PageSize=0)
        {
            // The paging numbers are appended without separators. Group "G", page 1 and size 20
            // give the key "GETFORMSBYGROUPID-G120".
            string cacheKey = "GetFormsByGroupId-" + groupId+PageIndex.ToString()+PageSize.ToString();
            cacheKey = cacheKey.ToUpper();
            IList<FormModel> cacheObj = (IList<FormModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            var resultModel = new List<FormModel>();

            PagingContext pagingContext = null;
            // Paging applies only when both numbers are non-zero. The defaults of 0 return every
            // matching form in the group.
            if (PageIndex != 0 && PageSize != 0)
            {
                pagingContext = new PagingContext();
                pagingContext.PageIndex = PageIndex;
                pagingContext.PageSize = PageSize;
            }
            // Only published forms of the form page type are read, and the enum values are passed
            // as their integer text. Status, page type and group are the same filters that
            // GetMetaTypeListPage uses to count its total.
            var forms = formService.formDao.GetForms(groupId, string.Empty, ((int)PublishStatus.Published).ToString(), string.Empty, string.Empty, pagingContext, ((int)PageType.Form).ToString()).ToList();
            if (forms != null)
            {
                forms.ForEach(formData =>
                {
                    // One user lookup is made per form. The fetched record's CreatorId is also
                    // overwritten with the name, so after this loop formData holds the name, not
                    // the id.
                    UserBasicInfo creator = OrgServiceManager.UserService.GetUserBasicInfoById(formData.CreatorId);
                    formData.CreatorId = (creator == null) ? string.Empty : creator.Name;
                    resultModel.Add(new FormModel()
                    {
                        Id = formData.Id,
                        Name = lanHelperService.GetCultureLangValue(formData.FormName),
                        Description = formData.Description,
                        FormVer = formData.FormVer,
                        FormSettingId = formData.FormSettingId,
                        GroupId = formData.GroupId,
                        ConnStringKey = formData.ConnStringKey,
                        DataSourceType = formData.DataSourceType,
                        TableName = formData.TableName,
                        PrimaryKey = formData.PrimaryKey,
                        Creator = (creator == null) ? string.Empty : creator.Name,
                        CreateTime = formData.CreateTime.ToString("yyyy-MM-dd")

                    });
                });
            }
            // Only a non-empty list is cached, and for five seconds, half the form model's
            // lifetime.
            if (resultModel != null && resultModel.Count > 0)
            { 
                Utility.FormLocalCacheManager.Add(cacheKey, resultModel, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return resultModel;
        }
        #endregion

        #endregion

        #region 表单记录相关

        #region GetFormRecordDataPair 获取表单数据记录List<DataPairModel>
        /// <summary>
        /// 获取表单数据记录List<DataPairModel>
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <returns></returns>
        public static IList<DataPairModel> GetFormRecordDataPair(string formId, string recordId, string formVer = "")
        {
            var result = new List<DataPairModel>();
            // TableHelper.GetData yields the record's key/value items. They are copied in order
            // into DataPairModel objects, and nothing is cached here.
            var tableData =  TableHelper.GetData(formId, formVer, recordId);

            if (tableData != null && tableData.Count > 0)
            {
                tableData.ToList().ForEach(item =>
                {
                    result.Add(new DataPairModel()
                    {
                        Key = item.key,
                        Value = item.value
                    });

                });
            }
            // A record that is not found gives an empty list, never null.
            return result;

        }
        #endregion

        #region GetAttachmentRecordData 获取附件字段的附件数据
        /// <summary>
        /// 获取附件字段的附件数据
        /// </summary>
        /// <param name="refId">表单数据记录Id</param>
        /// <param name="controlId">控件Id</param>
        /// <returns></returns>
        public static IList<AttachmentInfo> GetAttachmentRecordData(string refId, string controlId)
        {
            List<AttachmentInfo> attachments = new List<AttachmentInfo>();
            try
            {
                // Each attachment row is mapped to AttachmentInfo through AutoMapper's static
                // Mapper. If the lookup or the mapping throws, the empty list created above is
                // returned after logging.
                attachments = ServiceHelper.Service<AttachmentService>().AttachmentDao.GetAttachments(refId, controlId)
                .ToList().Select(AutoMapper.Mapper.Map<AttachmentInfo>).ToList();
                return attachments;
            }
            catch (Exception e)
            {
                LogManager.Error("FormApi.GetAttachmentRecordData Exception", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
            }
            
            return attachments;
      
        }
        #endregion

        #region GetFormRecordData1 获取表单数据记录，批量获取性能优化,返回 键值对格式：Key:recordId,Value：(IDictionary<string, string>)
        /// <summary>
        /// 获取表单数据记录，批量获取性能优化,返回 键值对格式：Key:recordId,Value：(IDictionary<string, string>)
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordIds">记录Ids，多个使用分号分段的recordId</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <returns></returns>
        public static IDictionary<string, IDictionary<string, string>> GetFormRecordDatas1(string formId, string recordIds, string formVer = "")
        {
            // Reads many records with one query against the form's own table and connection and
            // returns them keyed by record id. Unlike GetFormRecordDatas it does not use
            // TableHelper and builds the filter itself.
            IDictionary<string, IDictionary<string, string>> dicRet = new Dictionary<string, IDictionary<string, string>>();
            var formService = ServiceHelper.Service<FormService>();
            var formDto = formService.GetByVer(formId, formVer);
            if (formDto != null)
            {
                string tableName = formDto.TableName;
                string id = formDto.PrimaryKey;
                // Each single quote is doubled, and each comma is turned into a closing quote,
                // comma and opening quote. "a,b" becomes "a','b", which the next line wraps as "Id
                // in ('a','b')" when the primary key is "Id"; "o'k" becomes "o''k".
                recordIds = recordIds.Replace("'", "''").Replace(",", "','");
                ParamWhere paramWhere = new ParamWhere(formDto.ConnStringKey);

                string strWhere = id + "  in ('" + recordIds + "')";
                paramWhere.AndWhereSql(strWhere);
                DataTable dt = DbHelper.DbApi(formDto.ConnStringKey).QueryDataTable(tableName, "*", paramWhere);
                // No matching rows give an empty dictionary. An unknown form also falls through to
                // the empty dictionary at the end.
                if (dt == null || dt.Rows.Count == 0)
                    return dicRet;

                foreach (DataRow row in dt.Rows)
                {
                    string dataId = "";

                    DataColumn dataColumn = null;
                    // Each later check overrides the earlier ones. The column named by the form's
                    // primary key therefore wins when the table has it; otherwise the last
                    // matching spelling of an "id" column is used. If none is found, the record id
                    // stays an empty string.
                    if (dt.Columns["id"] != null)
                    {
                        dataColumn = dt.Columns["id"];
                    }
                    if (dt.Columns["Id"] != null)
                    {
                        dataColumn = dt.Columns["Id"];
                    }
                    if (dt.Columns["ID"] != null)
                    {
                        dataColumn = dt.Columns["ID"];
                    }
                    if (dt.Columns[id] != null)
                    {
                        dataColumn = dt.Columns[id];
                    }

                    if (dataColumn != null)
                    {
                        dataId = row[dataColumn].ToString();
                    }
                    IDictionary<string, string> dicData = new Dictionary<string, string>();
                    foreach (DataColumn column in dt.Columns)
                    {
                        var key = column.ColumnName;
                        // A database null becomes an empty string through ToString and is stored
                        // as an empty value rather than being left out.
                        string value = row[column].ToString();

                        if (!string.IsNullOrEmpty(value))
                        {
                            // HTML entities in stored text are decoded, so "&lt;b&gt;" is returned
                            // as "<b>".
                            value = WebUtility.HtmlDecode(value);
                        }
                        try
                        {
                            // A column whose lower-cased name contains the date control's type
                            // marker is reduced to year-month-day text. A value that does not
                            // parse as a date throws inside the try, and the decoded text is kept
                            // unchanged.
                            if (key.ToLower().IndexOf("edoc2date") > -1)
                            {
                                if (!string.IsNullOrWhiteSpace(value))
                                {
                                    DateTime dateValue = Convert.ToDateTime(value);
                                    value = dateValue.ToString("yyyy-MM-dd");
                                }
                            }
                        }
                        catch { }
               
                        // Column names are unique within one DataTable, so this Add does not
                        // collide inside a row.
                        dicData.Add(key, value);

                    }
                    // Dictionary.Add throws on a repeated key. Two rows with the same id value, or
                    // two rows when no id column was found (both keyed ""), end the call with an
                    // exception.
                    dicRet.Add(dataId, dicData);

                }
            }
            return dicRet;

        }
        #endregion

        #region GetFormRecordDatas 获取表单数据记录，批量获取性能优化,返回 键值对格式：Key:recordId,Value：(IDictionary<string, string>)
        /// <summary>
        /// 获取表单数据记录，批量获取性能优化,返回 键值对格式：Key:recordId,Value：(IDictionary<string, string>)
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordIds">记录Ids，多个使用分号分段的recordId</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <returns></returns>
        public static IDictionary<string, IDictionary<string, string>> GetFormRecordDatas(string formId, string recordIds, string formVer = "")
        {
            var resultModel = new Dictionary<string, IDictionary<string, string>>();

            // recordIds is passed through unchanged; TableHelper.GetDatas decides how to split it
            // and how to read the records.
            var formDict =  TableHelper.GetDatas(formId, formVer, recordIds);
            if (formDict != null && formDict.Count > 0)
            {
                formDict.ToList().ForEach(item =>
                {
                    var recordId = item.Key;
                    var formAttrs = item.Value;
                    IDictionary<string, string> record = new Dictionary<string, string>();
                    formAttrs.ForEach(attr =>
                    {
                        // Items are copied in order. A field key that occurs twice within one
                        // record makes Add throw, and so does a repeated record id at the outer
                        // level.
                        record.Add(attr.key, attr.value);
                    });
                    resultModel.Add(recordId, record);
                });
            }
            return resultModel;
        }
        #endregion

        #region GetFormRecordData 获取表单数据记录IDictionary<string, string>
        /// <summary>
        /// 获取表单数据记录
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <returns></returns>
        public static IDictionary<string, string> GetFormRecordData(string formId, string recordId, string formVer = "")
        {
            var resultModel = new Dictionary<string, string>();

            // A record that is not found gives an empty dictionary, and a repeated key in the
            // returned items throws.
            var formAttrs =  TableHelper.GetData(formId, formVer, recordId);
            if (formAttrs != null && formAttrs.Count > 0)
            {
                formAttrs.ToList().ForEach(item =>
                {
                    resultModel.Add(item.key, item.value);
                });
            }
            return resultModel;
        }
        #endregion

        #region GetFormRecordDataByField 根据字段获取表单数据记录IDictionary<string, string>

        /// <summary>
        /// 根据字段获取表单数据记录IDictionary<string, string>
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <param name="fieldId">字段Id</param>
        /// <param name="fieldValue">字段值</param>
        /// <returns></returns>
        public static IDictionary<string, string> GetFormRecordDataByField(string formId, string formVer,  string fieldId, string fieldValue)
        {
            var resultModel = new Dictionary<string, string>();

            // TableHelper.GetDataByField chooses which record matches fieldId and fieldValue. No
            // match gives an empty dictionary.
            var formAttrs =  TableHelper.GetDataByField(formId, formVer, fieldId, fieldValue);
            if (formAttrs != null && formAttrs.Count > 0)
            {
                formAttrs.ToList().ForEach(item =>
                {
                    resultModel.Add(item.key, item.value);
                });
            }
            return resultModel;
        }
        #endregion

        #region IsExistRecordDataByField 获取是否记录存在
        /// <summary>
        /// 根据字段获取是否记录存在
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <param name="fieldId">字段Id</param>
        /// <param name="fieldValue">字段值</param>
        /// <returns></returns>
        public static bool IsExistRecordDataByField(string formId, string formVer, string fieldId, string fieldValue)
        {
            // Passes straight through to TableHelper, with no caching and no checks on the
            // arguments.
            return  TableHelper.IsExistDataByField(formId, formVer, fieldId, fieldValue);
        }

        #endregion

        #region GetFormRecordFieldData 表单字段数据
        /// <summary>
        /// 表单字段数据
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="fieldName">字段编码</param>
        /// <returns></returns>
        public static string GetFieldData(string formId, string formVer, string recordId, string fieldName)
        {
            string retValue = string.Empty;
            // GetFormRecordData takes recordId before formVer, which is the reverse of this
            // method's own parameters. The lookup uses the dictionary's default case-sensitive
            // comparer, so "title" is not found when the column is "Title". A missing field and an
            // empty value both return an empty string.
            var formAttrs =  GetFormRecordData(formId, recordId,formVer);
            if (formAttrs != null && formAttrs.Count > 0 && formAttrs.ContainsKey(fieldName))
            {
                retValue = formAttrs[fieldName];
            }
            return retValue;

        }

        #endregion

        #endregion

        #region SaveFormRecordData 保存表单数据记录
        /// <summary>
        /// 保存表单数据记录
        /// </summary>
        /// <param name="dataSet">表单dataset对象</param>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <param name="recordId">记录Id,插入则为空</param>
        /// <param name="saveType">插入:insert 更新:update</param>
        /// <param name="token">认证信息</param>
        /// <returns>返回recordId</returns>
        public static string SaveFormRecordData([ParameterAnnotation("新增或更新表单数据记录", "dataSet", "表单dataset对象", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("新增或更新表单数据记录", "formId", "表单Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("新增或更新表单数据记录", "formVer", "指定的表单版本", "string", "XXX=111|XXX=2222", 0),
            ParameterAnnotation("新增或更新表单数据记录", "recordId", "记录Id,插入则为空", "string", "XXX=111|XXX=2222", 0),
            ParameterAnnotation("新增或更新表单数据记录", "saveType", "saveType", "string", "insert", 0),
            ParameterAnnotation("新增或更新表单数据记录", "token", "认证信息", "string", "insert", 0)
            ] string dataSet, string formId, string formVer = "", string recordId = "", string saveType = "", string token = "")
        {
            try
            {
                // dataSet is expected as pipe-separated "field=value" pairs. An empty dataSet, an
                // empty formId or an unknown form each return an empty string, the same result as
                // a failed save.
                if (string.IsNullOrEmpty(dataSet))
                { return string.Empty; }
                if (string.IsNullOrEmpty(formId))
                { return string.Empty; }

                var formModel = formService.GetByVer(formId, formVer);
                if (formModel == null)
                { return string.Empty; }


                // The split is on '|' alone, so a value that itself contains '|' turns into extra
                // pairs.
                List<string> paramSet = dataSet.Split('|').ToList();
                var id = formModel.PrimaryKey;
                if (!string.IsNullOrEmpty(saveType))
                {
                    if (saveType == "insert")
                    {
                        // On insert, the first pair whose name (the text before the first '=')
                        // equals the primary key, ignoring case, is removed. Only that first match
                        // goes, because the loop stops there. With primary key "Id", "id=7|Name=a"
                        // becomes ["Name=a"].
                        for (int i = 0; i < paramSet.Count; i++)
                        {
                            //插入数据时主键随机生成，传入的值必须删除
                            if (paramSet[i].Split('=')[0].ToLower().Equals(id.ToLower()))
                            {
                                paramSet.RemoveAt(i);
                                break;
                            }

                        }
                    }
                    else if (saveType == "update" && !string.IsNullOrEmpty(recordId))
                    {
                        // On update with a recordId, any supplied key pair is dropped and
                        // "key=recordId" is placed first. "Name=a|Id=3" with recordId "9" becomes
                        // ["Id=9", "Name=a"]. An update without recordId, or any other saveType,
                        // leaves the pairs untouched.
                        for (int i = 0; i < paramSet.Count; i++)
                        {
                            if (paramSet[i].Split('=')[0].ToLower().Equals(id.ToLower()))
                            {
                                paramSet.RemoveAt(i);
                                break;
                            }

                        }
                        paramSet.Insert(0, $"{id}={recordId}");



                    }
                }

                // The remaining pairs and recordId go to TableHelper.SaveData. Its return value,
                // documented as the record id, is passed back unchanged.
                return TableHelper.SaveData(formId, formVer, paramSet, recordId, token);
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by TableHelper.SaveData, is logged and
                // turned into an empty string. Callers cannot tell it apart from the validation
                // failures above.
                LogManager.Error("FormApi.SaveFormRecordData Exception", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
                return string.Empty;
            }


        }
        #endregion

        #region CopyFormRecordData 复制表单数据记录
        /// <summary>
        /// 复制表单数据记录
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="sourceRecordId">源记录Id</param>
        /// <param name="descRecordId">目标记录Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static string CopyFormRecordData([ParameterAnnotation("复制表单数据记录", "formId", "表单Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("复制表单数据记录", "sourceRecordId", "源记录Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("复制表单数据记录", "descRecordId", "目标记录Id", "string", "XXX=111|XXX=2222", 0),
            ParameterAnnotation("复制表单数据记录", "formVer", "指定的表单版本", "string", "XXX=111|XXX=2222", 0),
            ParameterAnnotation("复制表单数据记录", "token", "认证信息", "string", "insert", 0)
            ] string formId, string sourceRecordId, string descRecordId = "", string formVer = "", string token = "")
        {
            try
            {

                if (string.IsNullOrEmpty(formId))
                { return string.Empty; }
                if (string.IsNullOrEmpty(sourceRecordId))
                { return string.Empty; }

                var formModel = formService.GetByVer(formId, formVer);
                if (formModel == null)
                { return string.Empty; }

                var id = formModel.PrimaryKey;
                // The source record is read through GetFormRecordData. A record that is missing or
                // empty ends the copy with an empty string before anything is written.
                var sourceData = GetFormRecordData(formId, sourceRecordId,formVer);
                if (sourceData == null || sourceData.Count == 0)
                    return string.Empty;

                var paramSet = new List<string>();
                foreach (KeyValuePair<string, string> item in sourceData)
                {
                    // The primary-key field is left out, ignoring case, so the key can come from
                    // descRecordId or from SaveData. Each value is URL-encoded by
                    // WebUtility.UrlEncode, so "a b&c" is passed as "a+b%26c". SaveFormRecordData
                    // does no such encoding.
                    if (item.Key.ToLower() != id.ToLower())
                        paramSet.Add(string.Format("{0}={1}", item.Key, WebUtility.UrlEncode(item.Value)));
                }

                // descRecordId becomes SaveData's recordId and is empty when the caller gives
                // none. The result is returned as SaveData produced it.
                return TableHelper.SaveData(formId, formVer, paramSet, descRecordId, token);

            }
            catch (Exception e)
            {
                // A failure is logged and turned into an empty string, the same result as a
                // missing source record.
                LogManager.Error("FormApi.SaveFormRecordData Exception", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
                return string.Empty;
            }

        }
        #endregion

        #region DeleteFormRecordData 删除表单数据记录

        /// <summary>
        /// 删除表单数据
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="formVer">表单版本，如为空则使用当前版本</param>
        /// <returns>成功返回true，失败返回false</returns>
        public static bool DeleteFormRecordData([ParameterAnnotation("删除表单数据记录", "formId", "表单Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("删除表单数据记录", "recordId", "记录Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("删除表单数据记录", "formVer", "指定的表单版本", "string", "XXX=111|XXX=2222", 0)] 
        string formId, string recordId, string formVer = "")
        {
            // Both ids are required. Without them, false is returned and storage is not touched.
            if (string.IsNullOrEmpty(formId) || string.IsNullOrEmpty(recordId))
            {
                return false;
            }

            // The record id is wrapped in a one-element array. The result is true only when
            // TableHelper reports at least one deleted row, so an unknown record gives false.
            return  TableHelper.DeleteData(formId, formVer, new[] { recordId }) > 0;
        }
        #endregion

        #region DeleteForm 根据表单Id删除表单
        /// <summary>
        /// 根据表单Id删除表单
        /// </summary>
        /// <param name="formIds">表单Id</param>
        /// <param name="isDeleteTable">是否删除表单表记录，传字符串false或true</param>
        /// <returns></returns>
        public static bool DeleteForm(string formIds,  string isDeleteTable="false")
        {
            try
            {
                // Ids are separated by '|' and deleted in order. Only the exact text "true" turns
                // on deleting the table, so "True" counts as false. The first exception ends the
                // loop and returns false, and forms deleted before it stay deleted. A null formIds
                // also ends in false through the catch.
                var formArray = formIds.Split("|");
                foreach (var formid in formArray)
                {
                   
                    formService.Delete(null, formid, isDeleteTable=="true");
                }
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error("FormApi.DeleteForm Exception", "Exception.Message=>" + e.Message + "Exception.StackTrace=>" + e.StackTrace);
                return false;
            }
        }
        #endregion

        #region CreateForm 根据表单类创建另外一个表单
        /// <summary>
        /// 根据表单类创建另外一个表单
        /// </summary>
        /// <param name="formDto">表单DTO对象</param>
        /// <returns></returns>
        public static FormInfo CreateForm(FormDTO formDto)
        {
            // formDto itself must be non-null. Each required field that is empty returns null
            // before anything is created.
            if (string.IsNullOrEmpty(formDto.GroupId))
                return null;
            if (string.IsNullOrEmpty(formDto.TableName))
                return null;
            if (string.IsNullOrEmpty(formDto.FormName))
                return null;
            if (string.IsNullOrEmpty(formDto.DataSourceType.ToString()))
                return null;
            if (string.IsNullOrEmpty(formDto.ConnStringKey))
                return null;
            if (string.IsNullOrEmpty(formDto.PrimaryKey))
                return null;
            if (string.IsNullOrEmpty(formDto.CreatorId))
                return null;
            // A missing Id is built from the local time to the second as twelve digits in
            // yyMMddHHmmss order.
            if (string.IsNullOrEmpty(formDto.Id))
                formDto.Id = DateTime.Now.ToString("yyMMddHHmmss");
            // A missing FormSettingId gets a new GUID.
            if (string.IsNullOrEmpty(formDto.FormSettingId))
                formDto.FormSettingId = Guid.NewGuid().ToString();

            // Theme, style and contents get fixed defaults, and assembly and script-extension
            // texts become empty strings instead of null, so the stored form never carries nulls
            // in these fields.
            if (string.IsNullOrEmpty(formDto.Theme))
                formDto.Theme = "default";
            if (string.IsNullOrEmpty(formDto.Style))
                formDto.Style = "gray";
            if (string.IsNullOrEmpty(formDto.Style))
                formDto.Style = "gray";
            if (string.IsNullOrEmpty(formDto.Contents))
                formDto.Contents = "{}";
            if (string.IsNullOrEmpty(formDto.Assembly))
                formDto.Assembly = string.Empty;
            if (string.IsNullOrEmpty(formDto.JsExtend))
                formDto.JsExtend = string.Empty;
            // The FormInfo returned by formService.Create is passed through. The defaults filled
            // in above stay on the caller's formDto.
            return formService.Create(formDto);

        }
        #endregion
        #region 元数据相关

        #region GetMetaAttr 元数据类型的属性
        /// <summary>
        /// 元数据类型的属性
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="attrId">属性Id（表单字段编码）</param>
        /// <param name="typeVer">表单版本</param>
        /// <returns></returns>
        public static MetaAttrModel GetMetaAttr(string typeId, string attrId, string typeVer = "")
        {
            MetaAttrModel metaAttr = null;
            // No token is passed, so GetMetaAttrList runs with an empty token. The permission
            // lookup then returns null and no attributes are filtered out.
            var metaModelList = GetMetaAttrList(typeId, typeVer);
            if (metaModelList != null && metaModelList.Count > 0)
            {
                // AttrId is matched exactly, so letter case matters, and the first match wins. A
                // missing attribute gives null.
                metaAttr = metaModelList.FirstOrDefault(item => item.AttrId == attrId);
            }
            if (metaAttr == null)
                return null;
            return metaAttr;

        }
        #endregion

        #region GetMetaAttrList 元数据类型属性列表
        /// <summary>
        /// 元数据类型属性列表
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="typeVer">表单版本字段</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static IList<MetaAttrModel> GetMetaAttrList(string typeId, string typeVer = "", string token = "")
        {
            // The token is part of the key, so each user token caches its own attribute list.
            string cacheKey = "GetMetaAttrList-" + typeId + typeVer + token;
            cacheKey = cacheKey.ToUpper();

            IList<MetaAttrModel> cacheObj = (IList<MetaAttrModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;


            var metaAttrModelList = new List<MetaAttrModel>();

            //获取用户有权限数据项的GUID并存入GUID List<String>
            var guidList = GetHasPermControlGuids(typeId, typeVer, token);
            // GetHasPermControlGuids returns null when the token is empty, the form is unknown or
            // the token does not authenticate, and those callers see every control. Control names
            // are always fetched in the "zh-cn" culture, whatever the caller's language.
            var controlModelList = GetControlsModel(typeId, typeVer, "zh-cn")?.ToList();
            if (controlModelList != null && controlModelList.Count > 0)
            {
                controlModelList.ForEach(controlModel =>
                {
                    //如果有值则是有权限，无值代表全部权限
                    if (guidList != null && guidList.Count > 0)
                    {
                        // Controls are matched on ControlModel.Id, the value
                        // GetHasPermControlGuids collects, not on ControlId, which becomes the
                        // AttrId.
                        if (guidList.Contains(controlModel.Id))
                        {
                            metaAttrModelList.Add(new MetaAttrModel()
                            {
                                AttrId = controlModel.ControlId,
                                AttrName = controlModel.Name,
                                ControlModel = controlModel
                            });
                        }
                    }
                    else
                    {
                        metaAttrModelList.Add(new MetaAttrModel()
                        {
                            AttrId = controlModel.ControlId,
                            AttrName = controlModel.Name,
                            ControlModel = controlModel
                        });
                    }

                });
            }
            if (metaAttrModelList != null && metaAttrModelList.Count > 0)
            {
                // A non-empty list is cached for five seconds. An empty list is rebuilt on every
                // call.
                Utility.FormLocalCacheManager.Add(cacheKey, metaAttrModelList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaAttrModelList;

        }
        #endregion

        #region GetMetaAttrRecordDataList 元数据类型的记录数据
        /// <summary>
        /// 元数据类型的记录数据
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="recordId">属性Id（表单字段编码）</param>
        /// <param name="typeVer">表单版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static IList<MetaAttrModel> GetMetaAttrRecordDataList(string typeId, string recordId, string typeVer = "", string token = "")
        {
            string cacheKey = "GetMetaAttrRecordDataList-" + typeId + recordId + typeVer + token;
            cacheKey = cacheKey.ToUpper();

            IList<MetaAttrModel> cacheObj = (IList<MetaAttrModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;


            var metaAttrModelList = new List<MetaAttrModel>();

            // A record that is missing or empty returns an empty list at once. That list is not
            // cached, and no permission or control lookups are made.
            var formDataProperties = GetFormRecordData(typeId, recordId, typeVer);//获取表单当前记录的所有属性值
            if (formDataProperties == null || formDataProperties.Count == 0)
                return metaAttrModelList;
            //获取用户有权限数据项的GUID并存入GUID List<String>
            var guidList = GetHasPermControlGuids(typeId, typeVer, token);
            // If the form cannot be read, GetControlsModel returns null and this ToList throws.
            // The metadata record methods therefore depend on the form existing.
            var controlModelList = GetControlsModel(typeId, typeVer, "zh-cn").ToList();
            if (controlModelList != null && controlModelList.Count > 0)
            {
                controlModelList.ForEach(controlModel =>
                {
                    string filedValue = string.Empty;
                    // TryGetValue leaves filedValue null when the record has no such field. A null
                    // value skips the select-box branch, and the switch branch turns it into
                    // "false".
                    formDataProperties.TryGetValue(controlModel.FiledName, out filedValue);//关联下拉框显示值处理，不需要保存值的转换
                    // Stored select-box values are turned into their display texts here, using the
                    // item lists that GetControlsModel already translated and serialized into the
                    // settings.
                    if (!string.IsNullOrEmpty(filedValue) && controlModel.ControlType.ToLower() == "edoc2selectbox" && controlModel.Setting != null)
                    {
                        string dataSourceType = "";
                        //获取数据源类型
                        foreach (PropertyInfo attr in controlModel.Setting)
                        {
                            if (attr.id.ToLower() == "datasourcetype")
                                dataSourceType = attr.value;
                        }
                        if (dataSourceType == "custom")//自定义数据源
                        {
                            foreach (PropertyInfo attr in controlModel.Setting)
                            {
                                if (attr.id.ToLower() == "datasource" && !string.IsNullOrEmpty(attr.value))
                                {
                                    if(attr.value.IndexOf("value")>-1)
                                    {
                                        var datasource = JsonConvert.DeserializeObject<List<TextValueModel>>(attr.value);
                                        if (datasource != null && datasource.Count > 0)
                                        {
                                            var displayValue = "";
                                            datasource.ForEach(item =>
                                            {
                                                // Both sides are wrapped in commas so that whole
                                                // values match. A stored "2,3" with items 1:A, 2:B,
                                                // 3:C gives ",2,3,", which contains ",2," and ",3,",
                                                // so the display value is "B,C". If nothing matches,
                                                // the raw stored value is kept.
                                                if (("," + filedValue.Trim(',') + ",").IndexOf("," + item.value + ",") > -1)
                                                {
                                                    displayValue += item.text + ",";
                                                }

                                            });
                                            if (!string.IsNullOrEmpty(displayValue))
                                            {
                                                filedValue = displayValue.Trim(',');
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                        else if (dataSourceType == "static")//静态数据源
                        {
                            foreach (PropertyInfo attr in controlModel.Setting)
                            {
                                if (attr.id.ToLower() == "staticdatasource" && !string.IsNullOrEmpty(attr.value))
                                {
                                    // The static-source setting already holds the item list as
                                    // JSON, written by GetControlsModel, so it is deserialized
                                    // directly without a lookup by id.
                                    var datasource = JsonConvert.DeserializeObject<List<TextValueModel>>(attr.value);
                                    if (datasource != null && datasource.Count > 0)
                                    {
                                        var displayValue = "";
                                        datasource.ForEach(item =>
                                        {
                                            if (("," + filedValue.Trim(',') + ",").IndexOf("," + item.value + ",") > -1)
                                            {
                                                displayValue += item.text + ",";
                                            }

                                        });
                                        if (!string.IsNullOrEmpty(displayValue))
                                        {
                                            filedValue = displayValue.Trim(',');
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (controlModel.ControlType.ToLower() == "edoc2switch")
                    {
                        // A switch stores "1" for on. Any other stored value, including empty or
                        // missing, is shown as "false".
                        if (filedValue == "1")
                        {
                            filedValue = "true";
                        }
                        else
                        {
                            filedValue = "false";
                        }
                    }

                    //如果有值则是有权限，无值代表全部权限
                    if (guidList != null && guidList.Count > 0)
                    {
                        // Permission filtering is applied after the value conversion. Both the
                        // conversion and the filter compare the same ControlModel.Id values that
                        // GetMetaAttrList uses.
                        if (guidList.Contains(controlModel.Id))
                        {
                            metaAttrModelList.Add(new MetaAttrModel()
                            {
                                AttrId = controlModel.ControlId,
                                AttrName = controlModel.Name,
                                AttrValue = filedValue,
                                ControlModel = controlModel
                            });
                        }
                    }
                    else
                    {
                        metaAttrModelList.Add(new MetaAttrModel()
                        {
                            AttrId = controlModel.ControlId,
                            AttrName = controlModel.Name,
                            AttrValue = filedValue,
                            ControlModel = controlModel
                        });
                    }
                });
            }
            if (metaAttrModelList != null && metaAttrModelList.Count > 0)
            {
                // The values of one record are cached per type, record, version and token for five
                // seconds, so a saved change can take that long to show here.
                Utility.FormLocalCacheManager.Add(cacheKey, metaAttrModelList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaAttrModelList;



        }
        #endregion

        #region GetMetaAttrRecordDataLists 元数据类型的记录数据
        /// <summary>
        /// 元数据类型的记录数据
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="recordIds">属性Id，多个以逗号分隔（表单字段编码）</param>
        /// <param name="typeVer">表单版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, MetaAttrModel>> GetMetaAttrRecordDataLists(string typeId, string recordIds, string typeVer = "", string token = "")
        {
            // Nothing is cached by this method itself; only the inner form, control and permission
            // lookups are. The outer keys are the record ids that GetFormRecordDatas returned.
            var retDic = new Dictionary<string, Dictionary<string, MetaAttrModel>>();
            var formDataList = GetFormRecordDatas(typeId, recordIds, typeVer);//获取表单当前记录的所有属性值
            if (formDataList == null || formDataList.Count == 0)
                return retDic;
            //获取用户有权限数据项的GUID并存入GUID List<String>
            var guidList = GetHasPermControlGuids(typeId, typeVer, token);
            // One control list and one permission list serve all records. The select-box and
            // switch conversions are still repeated for every record.
            var controlModelList = GetControlsModel(typeId, typeVer, "zh-cn").ToList();


            if (controlModelList != null && controlModelList.Count > 0)
            {
                foreach (var item in formDataList.Keys)
                {
                    var recordId = item;
                    var formRecord = formDataList[recordId];
                    var metaAttrModelList = new Dictionary<string, MetaAttrModel>();
                    
                    controlModelList.ForEach(controlModel =>
                    {
                        string filedValue = string.Empty;
                        // Same conversion as the single-record method: a missing field leaves
                        // null, select boxes map to display texts and switches to "true" or
                        // "false".
                        formRecord.TryGetValue(controlModel.FiledName, out filedValue);//关联下拉框显示值处理，不需要保存值的转换
                        if (!string.IsNullOrEmpty(filedValue) && controlModel.ControlType.ToLower() == "edoc2selectbox" && controlModel.Setting != null)
                        {
                            string dataSourceType = "";
                            //获取数据源类型
                            foreach (PropertyInfo attr in controlModel.Setting)
                            {
                                if (attr.id.ToLower() == "datasourcetype")
                                    dataSourceType = attr.value;
                            }
                            if (dataSourceType == "custom")//自定义数据源
                            {
                                foreach (PropertyInfo attr in controlModel.Setting)
                                {
                                    if (attr.id.ToLower() == "datasource" && !string.IsNullOrEmpty(attr.value))
                                    {
                                        if (attr.value.IndexOf("value") > -1)
                                        {
                                            var datasource = JsonConvert.DeserializeObject<List<TextValueModel>>(attr.value);
                                            if (datasource != null && datasource.Count > 0)
                                            {
                                                var displayValue = "";
                                                datasource.ForEach(itemMeta =>
                                                {
                                                    // Same comma-wrapped matching as above. A stored "1"
                                                    // with items 1:A and 11:K matches only A, because
                                                    // ",1," is not found in ",11,".
                                                    if (("," + filedValue.Trim(',') + ",").IndexOf("," + itemMeta.value + ",") > -1)
                                                    {
                                                        displayValue += itemMeta.text + ",";
                                                    }

                                                });
                                                if (!string.IsNullOrEmpty(displayValue))
                                                {
                                                    filedValue = displayValue.Trim(',');
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            else if (dataSourceType == "static")//静态数据源
                            {
                                foreach (PropertyInfo attr in controlModel.Setting)
                                {
                                    if (attr.id.ToLower() == "staticdatasource" && !string.IsNullOrEmpty(attr.value))
                                    {
                                        var datasource = JsonConvert.DeserializeObject<List<TextValueModel>>(attr.value);
                                        if (datasource != null && datasource.Count > 0)
                                        {
                                            var displayValue = "";
                                            datasource.ForEach(itemMeta =>
                                            {
                                                if (("," + filedValue.Trim(',') + ",").IndexOf("," + itemMeta.value + ",") > -1)
                                                {
                                                    displayValue += itemMeta.text + ",";
                                                }

                                            });
                                            if (!string.IsNullOrEmpty(displayValue))
                                            {
                                                filedValue = displayValue.Trim(',');
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (controlModel.ControlType.ToLower() == "edoc2switch")
                        {
                            if (filedValue == "1")
                            {
                                filedValue = "true";
                            }
                            else
                            {
                                filedValue = "false";
                            }
                        }

                        //如果有值则是有权限，无值代表全部权限
                        if (guidList != null && guidList.Count > 0)
                        {
                            if (guidList.Contains(controlModel.Id))
                            {
                                // The inner dictionary is keyed by ControlId, so two controls that
                                // share a ControlId in one form make Add throw.
                                metaAttrModelList.Add(controlModel.ControlId, new MetaAttrModel()
                                {
                                    AttrId = controlModel.ControlId,
                                    AttrName = controlModel.Name,
                                    AttrValue = filedValue,
                                    ControlModel = controlModel
                                });
                            }
                        }
                        else
                        {
                            metaAttrModelList.Add(controlModel.ControlId, new MetaAttrModel()
                            {
                                AttrId = controlModel.ControlId,
                                AttrName = controlModel.Name,
                                AttrValue = filedValue,
                                ControlModel = controlModel
                            });
                        }
                    });
                    // Every returned record gets an entry, even when permission filtering leaves
                    // its dictionary empty.
                    retDic.Add(recordId, metaAttrModelList);
                }

            }
            return retDic;


        }
        #endregion

        #region GetMetaType 获取元数据类型
        /// <summary>
        /// 获取元数据类型
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="typeVer">表单版本</param>
        /// <param name="isFillMetaAttr">是否自动填充元数据属性</param>
        /// <returns></returns>
        public static MetaTypeModel GetMetaType(string typeId, string typeVer = "", bool isFillMetaAttr = false)
        {
            // The flag's text is part of the key, so "TRUE" and "FALSE" entries are cached
            // separately.
            string cacheKey = $"GetMetaType-{typeId}{typeVer}{isFillMetaAttr}";
            cacheKey = cacheKey.ToUpper();
            MetaTypeModel cacheObj = (MetaTypeModel)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            // An unknown form returns null, and nothing is cached.
            var formModel = GetFormModel(typeId, typeVer);
            if (formModel == null)
                return null;
            // When isFillMetaAttr is set, the attributes are loaded with no token, so the list is
            // not filtered by permission.
            var metaTypeModel = new MetaTypeModel()
            {
                TypeId = formModel.Id,
                TypeName = formModel.Name,
                TypeDescription = formModel.Description,
                FormModel = formModel,
                MetaAttrList = (isFillMetaAttr) ? GetMetaAttrList(formModel.Id, typeVer) : null
            };
            if (metaTypeModel != null)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, metaTypeModel, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaTypeModel;

        }

        #endregion

        #region GetMetaTypeList 获取元数据类型列表

        /// <summary>
        /// 获取元数据类型列表
        /// </summary>
        /// <param name="pageNum"></param>
        /// <param name="pageSize"></param>
        /// <param name="connStringKey"></param>
        /// <param name="total"></param>
        /// <param name="isFillMetaAttr">是否自动填充元数据属性</param>
        /// <returns></returns>
        public static IList<MetaTypeModel> GetMetaTypeListPage(int pageNum, int pageSize, string connStringKey,out int total, bool isFillMetaAttr = false)
        {
            
            ParamWhere paramWhere = new ParamWhere(connStringKey);
            // The total counts published forms of the form page type in the metadata group, the
            // same filters that GetFormsByGroupId applies. It is recomputed on every call, even
            // when the page itself comes from the cache.
            paramWhere.AndWhere("GroupId", Utility.MetaDataGroupId, CompareType.Equal);
            paramWhere.AndWhere("PublishStatus", (int)PublishStatus.Published, CompareType.Equal);
            paramWhere.AndWhere("PageType", (int)PageType.Form, CompareType.Equal);
            total  = ServiceHelper.Service<FormDao>().Count(paramWhere);

            // The key holds only the page number, page size and flag.
            string cacheKey = $"GetMetaTypeListPage-{pageNum}-{pageSize}-{isFillMetaAttr}";
            cacheKey = cacheKey.ToUpper();
            IList<MetaTypeModel> cacheObj = (IList<MetaTypeModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            // A zero pageNum or pageSize makes GetFormsByGroupId return every form, while total
            // still reports the full count.
            var formModelList = GetFormsByGroupId(Utility.MetaDataGroupId, pageNum, pageSize).ToList();
            var metaTypeList = new List<MetaTypeModel>();
            formModelList.ForEach(formModel =>
            {
                var metaTypeModel = new MetaTypeModel()
                {
                    TypeId = formModel.Id,
                    TypeName = formModel.Name,
                    TypeDescription = formModel.Description,
                    FormModel = formModel,
                    MetaAttrList = (isFillMetaAttr) ? GetMetaAttrList(formModel.Id) : null
                };
                if (metaTypeModel != null)
                {
                    metaTypeList.Add(metaTypeModel);
                }
            });
            if (metaTypeList != null)
            {
                // The list is never null, so it is cached even when empty, unlike most other lists
                // in this class.
                Utility.FormLocalCacheManager.Add(cacheKey, metaTypeList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaTypeList;




        }

        
        /// <summary>
        /// 获取元数据类型的显示属性列表（排除隐藏控件）
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="typeVer">表单版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static IList<MetaAttrModel> GetMetaAttrDisplayList(string typeId,string typeVer="", string token = "")
        {
            // Cached per type, version and token, like GetMetaAttrList, but under its own prefix,
            // because this list leaves hidden controls out.
            string cacheKey = $"GetMetaAttrDisplayList-{typeId}{typeVer}{token}";
            cacheKey = cacheKey.ToUpper();
            IList<MetaAttrModel> cacheObj = (IList<MetaAttrModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;


            var metaAttrModelList = new List<MetaAttrModel>();

            //获取用户有权限数据项的GUID并存入GUID List<String>
            var guidList = GetHasPermControlGuids(typeId, typeVer, token);
            // The same permission rule applies as in GetMetaAttrList: a null or empty list of
            // permitted ids keeps every control.
            var controlModelList = GetControlsModel(typeId, typeVer, "zh-cn").ToList();
            if (controlModelList != null && controlModelList.Count > 0)
            {
                // The hidden-type comparison below is case-sensitive, unlike the lower-cased type
                // checks elsewhere, so a hidden control stored with different letter case stays in
                // the list.
                controlModelList.ForEach(controlModel =>
                {
                    //排除隐藏控件
                    if (controlModel.ControlType != "edoc2Hidden")
                    {
                        //如果有值则是有权限，无值代表全部权限
                        if (guidList != null && guidList.Count > 0)
                        {
                            if (guidList.Contains(controlModel.Id))
                            {
                                metaAttrModelList.Add(new MetaAttrModel()
                                {
                                    AttrId = controlModel.ControlId,
                                    AttrName = controlModel.Name,
                                    ControlModel = controlModel
                                });
                            }
                        }
                        else
                        {
                            metaAttrModelList.Add(new MetaAttrModel()
                            {
                                AttrId = controlModel.ControlId,
                                AttrName = controlModel.Name,
                                ControlModel = controlModel
                            });
                        }
                    }
                    

                });
            }
            if (metaAttrModelList != null && metaAttrModelList.Count > 0)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, metaAttrModelList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaAttrModelList;
        }

        /// <summary>
        /// 获取元数据类型列表
        /// </summary>
        /// <param name="isFillMetaAttr">是否自动填充元数据属性</param>
        /// <returns></returns>
        public static IList<MetaTypeModel> GetMetaTypeList(bool isFillMetaAttr = false)
        {
            string cacheKey = $"GetMetaTypeList-{isFillMetaAttr}";
            cacheKey = cacheKey.ToUpper();
            IList<MetaTypeModel> cacheObj = (IList<MetaTypeModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            // All metadata forms are read, with no paging.
            var formModelList = GetFormsByGroupId(Utility.MetaDataGroupId).ToList();
            var metaTypeList = new List<MetaTypeModel>();
            // The setting is a comma-separated list of type ids to hide, matched exactly with no
            // trimming. "a, b" hides "a" but not "b". It is read only on a cache miss, so a change
            // takes effect within five seconds.
            var hideMetaTypeId = PageHelper.GetConfigurationSettingsValue("HideMetaTypeId", "");
            formModelList.ForEach(formModel =>
            {
                if (!string.IsNullOrWhiteSpace(hideMetaTypeId))
                {
                    if (hideMetaTypeId.Split(',').Contains(formModel.Id))
                        return;
                }
                var metaTypeModel = new MetaTypeModel()
                {
                    TypeId = formModel.Id,
                    TypeName = formModel.Name,
                    TypeDescription = formModel.Description,
                    FormModel = formModel,
                    MetaAttrList = (isFillMetaAttr) ? GetMetaAttrList(formModel.Id) : null
                };
                if (metaTypeModel != null)
                {
                    metaTypeList.Add(metaTypeModel);
                }
            });
            if (metaTypeList != null)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, metaTypeList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaTypeList;

        }

        /// <summary>
        /// 根据元数据类型名称获取元数据类型列表
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isFillMetaAttr"></param>
        /// <returns></returns>
        public static IList<MetaTypeModel> GetMetaTypeListByName(string name, bool isFillMetaAttr = false)
        {
            string cacheKey = $"GetMetaTypeListByName-{name}-{isFillMetaAttr}";
            cacheKey = cacheKey.ToUpper();
            IList<MetaTypeModel> cacheObj = (IList<MetaTypeModel>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            var formModelList = GetFormsByGroupId(Utility.MetaDataGroupId).ToList();
            var metaTypeList = new List<MetaTypeModel>();
            formModelList.ForEach(formModel =>
            {
                // The name is compared exactly with the translated form name, so the caller must
                // pass the name as translated in the current culture.
                if (formModel.Name == name)
                {
                    // When filled, the attributes come from GetMetaAttrDisplayList with no token:
                    // hidden controls are left out, and no permission filtering applies.
                    var metaTypeModel = new MetaTypeModel()
                    {
                        TypeId = formModel.Id,
                        TypeName = formModel.Name,
                        TypeDescription = formModel.Description,
                        FormModel = formModel,
                        MetaAttrList = (isFillMetaAttr) ? GetMetaAttrDisplayList(formModel.Id) : null
                    };
                    if (metaTypeModel != null)
                    {
                        metaTypeList.Add(metaTypeModel);
                    }
                }
            });
            if (metaTypeList != null)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, metaTypeList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaTypeList;
        }

        #endregion

        #region GetMetaTypeRecordData 获取元数据类型记录数据
        /// <summary>
        /// 获取元数据类型记录数据
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="typeVer">表单版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static MetaTypeModel GetMetaTypeRecordData(string typeId, string recordId, string typeVer = "", string token = "")
        {
            // The key includes the record id and the token, so each user's view of a record is
            // cached separately for five seconds.
            string cacheKey = "GetMetaTypeRecordData-" + typeId + recordId + typeVer + token;
            cacheKey = cacheKey.ToUpper();
            MetaTypeModel cacheObj = (MetaTypeModel)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;
            // An unknown form returns null before the record is read.
            var formModel = GetFormModel(typeId, typeVer);
            if (formModel == null)
                return null;
            // The attribute list holds the record's converted values filtered by the token. It is
            // empty, not null, when the record is missing.
            var metaTypeModel = new MetaTypeModel()
            {
                TypeId = formModel.Id,
                TypeName = formModel.Name,
                TypeDescription = formModel.Description,
                FormModel = formModel,
                MetaAttrList = GetMetaAttrRecordDataList(formModel.Id, recordId, typeVer, token)
            };
            if (metaTypeModel != null)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, metaTypeModel, new ExpirationCacheDependency(DateTime.Now.AddSeconds(5)));
            }
            return metaTypeModel;
        }
        #endregion

        #region DeleteMetaTypeRecordData 删除元数据类型记录数据
        /// <summary>
        /// 删除元数据类型记录数据
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="typeVer">表单版本</param>
        /// <returns></returns>
        public static bool DeleteMetaTypeRecordData([ParameterAnnotation("删除元数据类型记录数据", "typeId", "类型Id（表单Id）", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("删除元数据类型记录数据", "recordId", "记录Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("删除元数据类型记录数据", "typeVer", "指定的表单版本", "string", "XXX=111|XXX=2222", 0)
            ] string typeId, string recordId, string typeVer = "")
        {
            // Only the parameter names differ from DeleteFormRecordData.
            return DeleteFormRecordData(typeId, recordId, typeVer);
        }
        #endregion

        #region SaveMetaTypeRecordData 保存或更新元数据类型记录数据
        /// <summary>
        /// 保存或更新元数据类型记录数据
        /// </summary>
        /// <param name="dataset">表单dataset对象</param>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="recordId">记录Id</param>
        /// <param name="typeVer">表单版本</param>
        /// <param name="saveType">插入:insert 更新:update</param>
        /// <param name="token">认证信息</param>
        /// <returns>返回recordId</returns>
        public static string SaveMetaTypeRecordData([ParameterAnnotation("保存元数据类型记录数据", "dataSet", "表单dataset对象", "string", "", 1),
            ParameterAnnotation("保存元数据类型记录数据", "typeId", "保存元数据类型记录数据", "string", "", 1),
            ParameterAnnotation("保存元数据类型记录数据", "typeVer", "指定的表单版本", "string", "", 0),
            ParameterAnnotation("保存元数据类型记录数据", "recordId", "recordId,插入则为空", "string", "", 0),
            ParameterAnnotation("保存元数据类型记录数据", "saveType", "saveType", "string", "insert", 0),
            ParameterAnnotation("保存元数据类型记录数据", "token", "token", "string", "insert", 0)] 
        string dataset, string typeId, string typeVer = "", string recordId = "", string saveType = "", string token = "")
        {
            // Passes the arguments to SaveFormRecordData in the same order.
            return SaveFormRecordData(dataset, typeId, typeVer, recordId, saveType, token);
        }
        #endregion

        #region InsertMetaTypeRecordData 插入元数据类型记录数据

        /// <summary>
        /// 插入元数据类型记录数据
        /// </summary>
        /// <param name="dataset">dataset</param>
        /// <param name="typeId">typeId</param>
        /// <param name="recordId">recordId</param>
        /// <param name="typeVer">typeVer</param>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static string InsertMetaTypeRecordData([ParameterAnnotation("保存元数据类型记录数据", "dataSet", "表单dataset对象", "string", "", 1),
            ParameterAnnotation("保存元数据类型记录数据", "typeId", "保存元数据类型记录数据", "string", "", 1),
            ParameterAnnotation("保存元数据类型记录数据", "recordId", "recordId,插入则为空", "string", "", 0),
            ParameterAnnotation("保存元数据类型记录数据", "typeVer", "指定的表单版本", "string", "", 0),
            ParameterAnnotation("保存元数据类型记录数据", "token", "token", "string", "insert", 0)
        
        ] string dataset, string typeId, string recordId = "", string typeVer = "", string token = "")
        {
            // This method takes recordId before typeVer, and the call puts them into
            // SaveMetaTypeRecordData's order. The fixed "insert" means any primary-key pair in
            // dataset is removed before saving.
            return SaveMetaTypeRecordData(dataset, typeId, typeVer, recordId, "insert", token);
        }
        #endregion

        #region CopyMetaTypeRecordData 复制元数据类型记录数据
        /// <summary>
        /// 复制元数据类型记录数据
        /// </summary>
        /// <param name="typeId">类型Id（表单Id）</param>
        /// <param name="sourceRecordId">源记录Id</param>
        /// <param name="descRecordId">目标记录Id</param>
        /// <param name="typeVer">表单版本，如为空则使用当前版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static string CopyMetaTypeRecordData(string typeId, string sourceRecordId, string descRecordId = "", string typeVer = "", string token = "")
        {
            // Only the parameter names differ from CopyFormRecordData.
            return CopyFormRecordData(typeId, sourceRecordId, descRecordId, typeVer, token);
        }
        #endregion

        #region UpdateMetaTypeRecordData 更新元数据类型记录数据


        /// <summary>
        /// 更新元数据类型记录数据
        /// </summary>
        /// <param name="dataset">dataset</param>
        /// <param name="typeId">typeId</param>
        /// <param name="recordId">recordId</param>
        /// <param name="typeVer">typeVer</param>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static string UpdateMetaTypeRecordData(string dataset, string typeId, string recordId, string typeVer = "", string token = "")
        {
            // The fixed "update" replaces the key pair with recordId. When recordId is empty,
            // SaveFormRecordData leaves the pairs as given.
            return SaveMetaTypeRecordData(dataset, typeId, typeVer, recordId, "update", token);
        }
        #endregion

        #region CreateMetaType 创建元数据类型
        /// <summary>
        /// 创建元数据类型
        /// </summary>
        /// <param name="formDto"></param>
        /// <returns></returns>
        public static FormInfo CreateMetaType(FormDTO formDto)
        {
            // Unlike CreateForm, which only fills blanks, this always overwrites Id and
            // FormSettingId. The id is twelve timestamp digits, and the table name below is
            // "metadata_" followed by that id.
            formDto.Id = DateTime.Now.ToString("yyMMddHHmmss");
            formDto.FormSettingId = Guid.NewGuid().ToString();

            // Group, root, page type, a fixed connection key, inner-table storage and the primary
            // key "Id" are all forced. FormName and CreatorId must still be set by the caller, or
            // CreateForm returns null.
            formDto.GroupId = Utility.MetaDataGroupId;
            formDto.RootId = Utility.MetaDataGroupId;
            formDto.PageType = PageType.NormalPC;
            formDto.ConnStringKey = "edoc2v5";
            formDto.DataSourceType = DataSourceType.InnerTable;
            formDto.TableName = "metadata_" + formDto.Id;
            formDto.PrimaryKey = "Id";

            return CreateForm(formDto);
        }
        #endregion


        #endregion

        #endregion

        #region 元数据和表单相关的权限控制
        #region CheckUserMetaAttrPerm 判断当前用户对元属性是否有权限
        /// <summary>
        /// 判断当前用户对元属性是否有权限
        /// </summary>
        /// <param name="token">认证信息</param>
        /// <param name="formId">表单Id</param>
        /// <param name="attrId">属性Id</param>
        /// <param name="formVer">表单版本</param>
        /// <returns></returns>
        public static bool CheckUserMetaAttrPerm([ParameterAnnotation("判断当前用户对元属性是否有权限", "token", "认证信息（格式：Ticket=XXXXXX", "string", "Ticket=XXXXXX", 1),
            ParameterAnnotation("判断当前用户对元属性是否有权限", "formId", "表单Id，如果实现为元数据Id表示为元数据", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("判断当前用户对元属性是否有权限", "attrId", "属性Id", "string", "XXX=111|XXX=2222", 1),
            ParameterAnnotation("判断当前用户对元属性是否有权限", "formVer", "指定的表单版本", "string", "XXX=111|XXX=2222", 0)] 
        string token, string formId, string attrId, string formVer)
        {

            // The key leaves out attrId. The cached list of every permitted ControlId is reused
            // for any attrId with the same form, version and token, for ten seconds. The cache is
            // checked before the arguments are validated.
            string cacheKey = "CheckUserMetaAttrPerm-" + formId + formVer + token;
            cacheKey = cacheKey.ToUpper();
            IList<string> cacheObj = (IList<string>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj.Contains(attrId);

            if (string.IsNullOrEmpty(formId) || string.IsNullOrEmpty(token))
                return false;
            var formDto = formService.GetByVer(formId, formVer);
            if (formDto == null)
                return false;
            // A token that does not authenticate returns false without caching, so it is checked
            // again on every call.
            var user = OrgServiceManager.AuthenticationService.GetAuthenticatedUser(token);

            if (user == null)
                return false;
            var permFilter = new PermFilter();

            // The controls that GetControls still returns after FilterPerm has processed FormInfo
            // for this user are taken as the user's permitted attributes.
            permFilter.FilterPerm(formDto.FormInfo, user.ID); //设置成只读权限

            // Collects ControlId values, matching MetaAttrModel.AttrId. GetHasPermControlGuids
            // collects Id values under its own key instead, so the two caches are separate.
            var controlList = formDto.FormInfo.GetControls().Select(item => item.ControlId).ToList();
            if (controlList != null)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, controlList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(10)));
            }
            return controlList.Contains(attrId);
        }
        #endregion

        #region GetHasPermControlGuids 获取有权限控件Guid并存入List<String>
        /// <summary>
        /// 获取有权限控件Guid并存入List<String>
        /// </summary>
        /// <param name="formId">表单Id</param>
        /// <param name="formVer">表单版本</param>
        /// <param name="token">认证信息</param>
        /// <returns></returns>
        public static IList<string> GetHasPermControlGuids(string formId, string formVer, string token)
        {
            //获取有权限控件Guid并存入List<String>)
            //如果没有权限，则返回Null，
            string cacheKey = "GetHasPermControlGuids-" + formId + formVer + token;
            // The key includes the token, so permitted ids are cached per user token for ten
            // seconds.
            cacheKey = cacheKey.ToUpper();
            IList<string> cacheObj = (IList<string>)Utility.FormLocalCacheManager.Get(cacheKey);
            if (cacheObj != null)
                return cacheObj;

            // Null is returned for a missing formId or token, an unknown form or a token that does
            // not authenticate. The GetMetaAttr* callers treat null as no filtering.
            if (string.IsNullOrEmpty(formId) || string.IsNullOrEmpty(token))
                return null;
            var formDto = formService.GetByVer(formId, formVer);
            if (formDto == null)
                return null;
            var user = OrgServiceManager.AuthenticationService.GetAuthenticatedUser(token);
            if (user == null)
                return null;
            var permFilter = new PermFilter();

            permFilter.FilterPerm(formDto.FormInfo, user.ID); //设置成只读权限
            // Collects each remaining control's Id, which the metadata methods compare with
            // ControlModel.Id. An empty list is still cached.
            var controlList = formDto.FormInfo.GetControls().Select(item => item.Id).ToList();
            if (controlList != null)
            {
                Utility.FormLocalCacheManager.Add(cacheKey, controlList, new ExpirationCacheDependency(DateTime.Now.AddSeconds(10)));
            }
            return controlList;
        }
        #endregion

        #endregion

        #region 清除缓存相关方法
        /// <summary>
        /// 清空表单记录值的缓存
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="recordId"></param>
        public void ClearFormRecordDataCache(string formId, string recordId)
        {
            // This is an instance method, unlike the rest of the class, so the caller needs a
            // FormApi object. Both ids are required, or nothing happens.
            if (!string.IsNullOrEmpty(formId) && !string.IsNullOrEmpty(recordId))
            {
                // The form is read with Get, with no version, only to obtain its table name for
                // the key.
                var formModel = formService.Get(formId);
                if (formModel != null)
                {
                    // The key is "FORMRECORDDATA-", then the table name, a hyphen and the record
                    // id, with no upper-casing. It lives in Utility.FormCacheManager, not the
                    // FormLocalCacheManager used by every other method here.
                    var key = "FORMRECORDDATA-" + formModel.TableName + "-" + recordId;
                    if (Utility.FormCacheManager.ContainsKey(key))
                    {
                        Utility.FormCacheManager.Remove(key);
                    }
                }
            }
        }
        #endregion


    }


}
