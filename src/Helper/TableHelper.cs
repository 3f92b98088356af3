/*
 * Reads, writes and deletes rows of the database table behind a form: rows become lists of
 * key/value pairs for display, and "field=value" strings become insert or update statements. The
 * read, save and delete entry points that take a form id resolve the form through FormService, by
 * id alone or by id and version. They take the table name, primary key and connection key from it,
 * build a ParamWhere filter and run the query through DbHelper. GetData and GetDataForApi cache a
 * record under "FORMRECORDDATA-", the table name and the record id, and UpdateData and DeleteData
 * remove that key after writing. SaveData and SaveDataEx choose insert or update and delegate to
 * InsertData or UpdateData.
 */
using MelvoZa.Common.Cache.CacheDependency;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Common;
using MelvoZa.Form.DbProvider.DapperExtensions.DbContext;
using MelvoZa.Form.IApi.Domain;
using static MelvoZa.Form.Core.Service.OperationLogService;
using MelvoZa.Package.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.DapperExtensions.DbProvider;
using static MelvoZa.Form.DbProvider.DBHelper.DbHelper;
using DataTypes = MelvoZa.Form.DbProvider.DapperExtensions.Data.DataTypes;

namespace MelvoZa.Form.Core.Helper
{
    public partial class TableHelper
    {
        /// <summary>
        /// 获取form包含的一级字段
        /// </summary>
        /// <param name="formInfo"></param>
        /// <returns></returns>
        public static IList<DataFieldInfo> GetControlFields(FormInfo formInfo)
        {
            // Collects into a fresh list so ComboList can drop any later field whose name repeats
            // an earlier one, ignoring case.
            List<DataFieldInfo> rs = new List<DataFieldInfo>();
            // Fields with a null or empty name are filtered out before merging, so a control that
            // yields no named field adds nothing to the result.
            IList<DataFieldInfo> controlFields = formInfo.GetControls().Select(GetControlDataFields).Where(dataField => !String.IsNullOrEmpty(dataField.Name)).ToList(); //一级字段
            ComboList(rs, controlFields);

            return rs;
        }
        /// <summary>
        /// 获取block下的controlFields
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <returns></returns>
        static IEnumerable<DataFieldInfo> GetBlocksDataFields(BlockInfo blockInfo)
        {
            // Fields from every column of the block are merged into one list in column order; a
            // name seen in an earlier column wins over the same name in a later one.
            IList<DataFieldInfo> rs = new List<DataFieldInfo>();
            foreach (var columnInfo in blockInfo.Columns)
            {
                var controlFields = GetColumnsDataFields(columnInfo);
                ComboList(rs, controlFields);
            }
            return rs;
        }

        /// <summary>
        /// Appends each field of target to source unless source already holds one with the same
        /// name, compared without regard to case. The first occurrence wins, and duplicates inside
        /// target collapse too, because each item added is checked against by the items after it.
        /// Each check scans the whole source list, so the cost grows with the product of both
        /// sizes.
        /// </summary>
        private static void ComboList(IList<DataFieldInfo> source, IEnumerable<DataFieldInfo> target)
        {
            foreach (DataFieldInfo t in target)
            {
                // For example, with source holding "Amount", a target field "AMOUNT" is skipped
                // while "Price" is appended.
                if (!source.Any(t1 => String.Equals(t.Name, t1.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    source.Add(t);
                }
            }
        }

        /// <summary>
        /// 获取Column下的controlFields
        /// </summary>
        /// <param name="columnInfo"></param>
        /// <returns></returns>
        static IEnumerable<DataFieldInfo> GetColumnsDataFields(ColumnInfo columnInfo)
        {
            // Same name filter as GetControlFields, over the controls of one column; ToList builds
            // the sequence once so it isn't re-evaluated on each enumeration.
            return columnInfo.Controls.Select(GetControlDataFields).Where(dataField => !String.IsNullOrEmpty(dataField.Name)).ToList();
        }
        /// <summary>
        /// 获取Table中数据
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="recordIds"></param>
        /// <returns></returns>
        public static Dictionary<string, List<DataPairInfo>> GetDatas(string formId, string formVer, string recordIds)
        {
            // Maps each row's primary key value to that row's pairs. Every early exit and every
            // caught exception returns the dictionary as it stands, which may be empty or partly
            // filled.
            Dictionary<string, List<DataPairInfo>> result = new Dictionary<string, List<DataPairInfo>>();
            try
            {
                //是否为空Id
                if (string.IsNullOrEmpty(recordIds) || recordIds == int.MaxValue.ToString(CultureInfo.InvariantCulture))
                {
                    return result;
                }

                FormDTO formDto = null;
                // A blank version loads the form's current definition; otherwise that exact
                // version is loaded, so the table, key and control lookups below follow it.
                if (string.IsNullOrEmpty(formVer))
                {
                    formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
                }
                else
                {
                    formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
                }
                if (formDto == null)
                {
                    return result;
                }
                var formInfo = formDto.FormInfo;

                string tableName = FormHelper.GetTableName(formInfo);
                string primaryKey = formDto.PrimaryKey;

                // This ParamWhere is built from the connection key, which ties the filter to that
                // database's dialect.
                var paramWhere = new ParamWhere(formDto.ConnStringKey);
                // Each comma-separated id becomes one OR'ed equality on the primary key, compared
                // as character data, so "a,b" selects rows whose key is a or b. Pieces are not
                // trimmed, so ids must come without spaces around the commas.
                foreach (string id in recordIds.Split(','))
                {
                    paramWhere.OrWhere(primaryKey, id, CompareType.Equal, DataTypes.Char);
                }
                DataTable dataTable = null;
                // With no table name the query is skipped, dataTable stays null and the empty
                // result is returned.
                if (!string.IsNullOrEmpty(tableName))
                {
                    dataTable = DbHelper.DbApi(formDto.ConnStringKey).QueryDataTable(tableName, "*", paramWhere);
                }

                if (dataTable == null || dataTable.Rows.Count == 0)
                    return result; //返回Datas空

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // pkvalue becomes the dictionary key under which this row's pairs are stored.
                    string pkvalue = "";
                    DataColumn pkCol = null;
                    // The checks run in order "id", "Id", "ID" and then the form's primary key,
                    // and a later match overwrites an earlier one. If the table has none of these
                    // columns, pkvalue stays empty.
                    if (dataTable.Columns["id"] != null)
                    {
                        pkCol = dataTable.Columns["id"];
                    }
                    if (dataTable.Columns["Id"] != null)
                    {
                        pkCol = dataTable.Columns["Id"];
                    }
                    if (dataTable.Columns["ID"] != null)
                    {
                        pkCol = dataTable.Columns["ID"];
                    }
                    if (dataTable.Columns[primaryKey] != null)
                    {
                        pkCol = dataTable.Columns[primaryKey];
                    }

                    if (pkCol != null)
                    {
                        pkvalue = dataRow[pkCol].ToString();
                    }

                    var rowPairs = new List<DataPairInfo>();

                    // Every column of the row becomes one pair, including the key and audit
                    // columns, in the table's column order.
                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        string key = dataColumn.ColumnName;
                        string value = dataRow[dataColumn].ToString();
                        var objvalue = dataRow[dataColumn];
                        // The two audit timestamps are formatted as 24-hour "yyyy-MM-dd HH:mm:ss".
                        // A value Convert.ToDateTime can't handle, such as DBNull, throws, and the
                        // raw text is kept.
                        if (key.Equals("createTime", StringComparison.OrdinalIgnoreCase) || key.Equals("modifiedTime", StringComparison.OrdinalIgnoreCase))
                        {
                            //等系统字段
                            try
                            {
                                DateTime time = Convert.ToDateTime(objvalue);
                                value = time.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            catch { }
                        }
                        else
                        {
                            // 根据mtadata类型进行处理后会成文本 ，等：下拉列表，多选框，单选框等
                            // 根据mtadata进行处理  
                            var control = FormHelper.GetControlByField(formDto.FormInfo, key);
                            // MetaAttrValue returns an empty string when no control is bound to
                            // the column, so in this method such a column ends up with an empty
                            // value. Any exception thrown during the conversion is swallowed and
                            // the raw text stays.
                            try
                            {
                                value = MetaAttrValue(control, objvalue.ToString());
                            }
                            catch { }
                        }

                        if (!string.IsNullOrEmpty(value))
                        {
                            // Stored values may be HTML-encoded; they are decoded before display.
                            // For example, "&amp;" becomes "&".
                            value = WebUtility.HtmlDecode(value);
                        }
                        if (!string.IsNullOrEmpty(value))
                        {
                            //转换日期值
                            if (value.Length < 30 && (value.IndexOf("/") > -1 || value.IndexOf("-") > -1))
                            {
                                if (key.Equals("createTime", StringComparison.OrdinalIgnoreCase) || key.Equals("modifiedTime", StringComparison.OrdinalIgnoreCase))
                                {
                                    try
                                    {
                                        DateTime time = Convert.ToDateTime(objvalue);
                                        value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    catch { }
                                }
                            }
                        }
                        rowPairs.Add(new DataPairInfo
                        {
                            key = key,
                            value = value
                        });


                    }
                    // Rows that share a primary key value, or several rows that all fall back to
                    // an empty pkvalue, make Add throw. The outer catch logs the error, and the
                    // rows gathered so far are returned.
                    result.Add(pkvalue, rowPairs);
                }
                if (result.Count > 0)
                {
                    int cacheSeconds = 0;

                    if (Utility.MetaDataGroupId == formDto.RootId)
                    {
                        if (!string.IsNullOrEmpty(FormAppConfig.AppSettings["MetaFormRecordDataCacheSecond"]))
                        {
                            int.TryParse(FormAppConfig.AppSettings["MetaFormRecordDataCacheSecond"], out cacheSeconds);
                        }
                    }
                    else if (!string.IsNullOrEmpty(FormAppConfig.AppSettings["FormRecordDataCacheSecond"]))
                    {
                        int.TryParse(FormAppConfig.AppSettings["FormRecordDataCacheSecond"], out cacheSeconds);
                    }

                }

            }
            catch (System.Exception ex)
            {
                // Errors from loading the form, the query or row conversion are logged and not
                // rethrown, so the caller receives the same kind of dictionary as for no data.
                LogManager.Error(" TableHelper.GetData Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return result;
        }
        /// <summary>
        /// 根据不同的ControlModel类型，处理AttrValue值
        /// 目前值处理了 选择器类型这些
        /// </summary>
        /// <param name="ControlModel"></param>
        /// <param name="AttrValue"></param>
        /// <returns></returns>
        static string MetaAttrValue(ControlInfo ControlModel, string AttrValue)
        {
            // Starts empty, so a null control, or a selector whose JSON list is null or empty,
            // yields an empty string rather than the input text.
            string result = string.Empty;
            if (ControlModel == null)
            {
                return result;
            }
            // Selector controls store a JSON array of objects, and each object's display field is
            // joined with commas. For example, [{"folderName":"A"},{"folderName":"B"}] gives
            // "A,B," and is trimmed to "A,B" at the end. A missing key or malformed JSON throws,
            // which GetDatas catches, keeping the raw value.
            if (ControlModel.ControlType == "edoc2SelectFolder")
            {
                var val = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(AttrValue);
                if (val != null && val.Count > 0)
                {
                    foreach (var item in val)
                    {
                        var text = item["folderName"];
                        result += text + ",";
                    }
                }

            }
            else if (ControlModel.ControlType == "edoc2SelectFile")
            {


                // Same joining as the folder case, reading each object's "fileName".
                var val = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(AttrValue);
                if (val != null && val.Count > 0)
                {
                    foreach (var item in val)
                    {
                        var text = item["fileName"];
                        result += text + ",";
                    }
                }

            }
            else if (ControlModel.ControlType == "edoc2SelectMember")
            {
                // Same joining again, reading each member object's "text".
                var val = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(AttrValue);
                if (val != null && val.Count > 0)
                {
                    foreach (var item in val)
                    {
                        var text = item["text"];
                        result += text + ",";
                    }
                }

            }
            else if (ControlModel.ControlType == "edoc2Date" && !string.IsNullOrEmpty(AttrValue))
            {
                // Date controls reformat a non-empty stored value. An empty value fails the
                // condition above, falls to the final else and is returned unchanged.
                string dateFormat = string.Empty;
                // Takes the first setting whose id is "dateFormat"; any later one is ignored.
                foreach (var itm in ControlModel.Setting)
                {
                    if (itm.id == "dateFormat")
                    {
                        dateFormat = itm.value;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(dateFormat))
                {
                    // In .NET format strings "mm" means minutes and "MM" means month, so a month
                    // written after a separator as "-mm" or "/mm" is corrected: "yyyy-mm-dd"
                    // becomes "yyyy-MM-dd". Minutes after a colon, as in "HH:mm", are left alone.
                    // Convert.ToDateTime parses with the current culture and throws on text it
                    // can't read.
                    result = Convert.ToDateTime(AttrValue).ToString(dateFormat.Replace("-mm", "-MM").Replace("/mm", "/MM"));
                }
                else
                {
                    // With no configured format only the date part is kept, and any time of day is
                    // dropped.
                    result = Convert.ToDateTime(AttrValue).ToString("yyyy-MM-dd");
                }
            }
            else if (ControlModel.ControlType == "edoc2RichText")
            {
                // If the Regex call throws, result stays empty rather than falling back to the
                // original text.
                try
                {
                    // Strips every tag and each "&nbsp;" to leave plain text. For example,
                    // "<p>Hi&nbsp;there</p>" becomes "Hithere".
                    result = System.Text.RegularExpressions.Regex.Replace(AttrValue, "<[^>]*>|&nbsp;", "");
                }
                catch
                {
                }
            }
            else
            {
                // Every other control type passes its value through unchanged.
                result = AttrValue;
            }

            // Removes the single trailing comma left by the selector joins. A pass-through value
            // that itself ends in a comma loses it too.
            if (!string.IsNullOrEmpty(result) && result.EndsWith(","))
            {
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }
        /// <summary>
        /// 获取表单主表数据
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public static IList<DataPairInfo> GetData(string formId, string formVer, string recordId)
        {
            // Returned empty on any early exit. An empty list can mean no record, no form, no
            // table or a logged error.
            List<DataPairInfo> DataPairInfos = new List<DataPairInfo>();

            try
            {
                //是否为空Id
                if (string.IsNullOrEmpty(recordId) || recordId == int.MaxValue.ToString(CultureInfo.InvariantCulture))
                {
                    return DataPairInfos;
                }


                FormDTO formDto = null;
                if (string.IsNullOrEmpty(formVer))
                {
                    formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
                }
                else
                {
                    formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
                }

                if (formDto == null)
                {
                    return DataPairInfos;
                }
                // 获取缓存
                string cacheKey = "FORMRECORDDATA-" + formDto.TableName + "-" + recordId;
                // The key is built from formDto.TableName and the raw record id. GetDataForApi
                // builds the same key, and UpdateData and DeleteData remove it, so all four must
                // keep the same format. A cached list is returned before any database work.
                var cacheData = Utility.FormCacheManager.Get(cacheKey) as List<DataPairInfo>;
                if (cacheData != null)
                {
                    return cacheData;
                }

                var formInfo = formDto.FormInfo;

                string tableName = FormHelper.GetTableName(formInfo);
                string primaryKey = formDto.PrimaryKey;

                var paramWhere = new ParamWhere(formDto.ConnStringKey);
                // A single equality on the primary key, compared as character data.
                paramWhere.AndWhere(primaryKey, recordId, CompareType.Equal, DataTypes.Char);

                DataTable dataTable = null;
                if (!string.IsNullOrEmpty(tableName))
                {
                    dataTable = DbHelper.DbApi(formDto.ConnStringKey).QueryDataTable(tableName, "*", paramWhere);
                }
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return DataPairInfos; //返回Datas空


                // Only the first row is read, so if several rows share the key the rest are
                // ignored.
                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    string key = dataColumn.ColumnName;
                    string value = dataTable.Rows[0][dataColumn].ToString();
                    var objectValue = dataTable.Rows[0][dataColumn];
                    // HTML entities in stored values are decoded before the date check, as in
                    // GetDatas.
                    if (!string.IsNullOrEmpty(value))
                    {
                        value = WebUtility.HtmlDecode(value);
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        //转换日期值
                        if (value.Length < 30 && (value.IndexOf("/") > -1 || value.IndexOf("-") > -1))
                        {
                            if (key.Equals("createTime", StringComparison.OrdinalIgnoreCase) || key.Equals("modifiedTime", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    DateTime time = Convert.ToDateTime(objectValue);
                                    value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                catch { }
                            }
                            else
                            {
                                // Other columns are reformatted only when the control bound to the
                                // column reports the Date type, compared against the enum member's
                                // name. Text like "A-1" in a plain text column is therefore left
                                // alone, and a Date value that fails to parse keeps its original
                                // text.
                                var cont = FormHelper.GetControlByField(formInfo, key);
                                if (cont != null)
                                {
                                    if (cont.ControlType == ControlType.Date.ToString())
                                    {
                                        try
                                        {
                                            DateTime time = Convert.ToDateTime(objectValue);
                                            value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        catch { }

                                    }
                                }
                            }
                        }
                    }
                    DataPairInfos.Add(new DataPairInfo
                    {
                        key = key,
                        value = value
                    });
                }

                //加入缓存
                if (DataPairInfos.Count > 0)
                {
                    // 过期时间
                    int cacheSeconds = 0;  
                    // Forms whose RootId equals Utility.MetaDataGroupId take their lifetime from
                    // MetaFormRecordDataCacheSecond, and all others from
                    // FormRecordDataCacheSecond. int.TryParse sets cacheSeconds to 0 when the
                    // setting isn't a number, so "30" caches for 30 seconds while "abc" turns
                    // caching off.
                    if (Utility.MetaDataGroupId == formDto.RootId)
                    {
                        if (!string.IsNullOrEmpty(FormAppConfig.AppSettings["MetaFormRecordDataCacheSecond"]))
                        {
                            int.TryParse(FormAppConfig.AppSettings["MetaFormRecordDataCacheSecond"], out cacheSeconds);
                        }
                    }
                    else if (!string.IsNullOrEmpty(FormAppConfig.AppSettings["FormRecordDataCacheSecond"]))
                    {
                        int.TryParse(FormAppConfig.AppSettings["FormRecordDataCacheSecond"], out cacheSeconds);
                    }
                   
                    // Nothing is cached for a zero or negative lifetime, and an existing entry
                    // under the key is not replaced. The lifetime is handed over as a TimeSpan.
                    if (cacheSeconds > 0 && !Utility.FormCacheManager.ContainsKey(cacheKey))
                    {
                        Utility.FormCacheManager.Add(cacheKey, DataPairInfos, new ExpirationCacheDependency(TimeSpan.FromSeconds(cacheSeconds)));
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed. The list comes back with whatever pairs were
                // added before the failure, and it is not cached.
                LogManager.Error(" TableHelper.GetData Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return DataPairInfos;
        }
        /// <summary>
        /// 根据表和条件 获取表单主表数据
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="fieldId"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        public static IList<DataPairInfo> GetDataByField(string formId, string formVer, string fieldId, string fieldValue)
        {
            List<DataPairInfo> DataPairInfos = new List<DataPairInfo>();

            try
            {
                //是否为空Id
                if (string.IsNullOrEmpty(formId) || string.IsNullOrEmpty(fieldId))
                {
                    return DataPairInfos;
                }

                // Only a missing form id or field name stops the lookup; there is no int.MaxValue
                // check here. Form id, field name and value are upper-cased into the key, so
                // ("f1","Code","ab") and ("F1","code","AB") share FORMRECORDDATA-F1-CODE-AB, and a
                // null value shares the empty value's key. Neither UpdateData nor DeleteData
                // removes this key, so an entry stays until it expires.
                var rowCacheKey = "FORMRECORDDATA-" + formId.ToUpper() + "-" + fieldId.ToUpper() + "-" + (fieldValue ?? string.Empty).ToUpper();
                var cacheData = Utility.FormCacheManager.Get(rowCacheKey) as List<DataPairInfo>;
                if (cacheData != null)
                {
                    return cacheData;
                }

                FormDTO formDto = null;
                if (string.IsNullOrEmpty(formVer))
                {
                    formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
                }
                else
                {
                    formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
                }
                if (formDto == null)
                {
                    return DataPairInfos;
                }
                var formInfo = formDto.FormInfo;

                string tableName = FormHelper.GetTableName(formInfo);

                // This ParamWhere overload receives the provider object instead of the connection
                // key.
                var paramWhere = new ParamWhere(DbHelper.GetDbProvider(formDto.ConnStringKey));
                // A non-empty value adds one equality. An empty or null value instead adds two
                // OR'ed alternatives, one passing null and one passing an empty string, so a blank
                // search reaches rows with either kind of blank field.
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    paramWhere.AndWhere(fieldId, fieldValue, CompareType.Equal, DataTypes.Char);
                }
                else
                {
                    paramWhere.OrWhere(fieldId, null, CompareType.Equal, DataTypes.Char);
                    paramWhere.OrWhere(fieldId, string.Empty, CompareType.Equal, DataTypes.Char);
                }
                DataTable dataTable = null;
                if (!string.IsNullOrEmpty(tableName))
                {
                    dataTable = DbHelper.DbApi(formDto.ConnStringKey).QueryDataTable(tableName, "*", paramWhere);
                }
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return DataPairInfos; //返回Datas空


                // Only the first matching row becomes pairs. No order is requested here, so when
                // several rows match, which one comes first is up to the database.
                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    string key = dataColumn.ColumnName;
                    string value = dataTable.Rows[0][dataColumn].ToString();
                    var objectValue = dataTable.Rows[0][dataColumn];
                    if (!string.IsNullOrEmpty(value))
                    {
                        value = WebUtility.HtmlDecode(value);
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        //转换日期值
                        if (value.Length < 30 && (value.IndexOf("/") > -1 || value.IndexOf("-") > -1))
                        {
                            if (key.Equals("createTime", StringComparison.OrdinalIgnoreCase) || key.Equals("modifiedTime", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    DateTime time = Convert.ToDateTime(objectValue);
                                    value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                catch { }
                            }
                            else
                            {
                                var cont = FormHelper.GetControlByField(formInfo, key);
                                if (cont != null)
                                {
                                    if (cont.ControlType == ControlType.Date.ToString())
                                    {
                                        try
                                        {
                                            DateTime time = Convert.ToDateTime(objectValue);
                                            value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        catch { }

                                    }
                                }
                            }
                        }
                    }
                    DataPairInfos.Add(new DataPairInfo
                    {
                        key = key,
                        value = value
                    });

                }
                if (DataPairInfos.Count > 0)
                {

                    // The lifetime is fixed at five seconds. The expiry is passed as a point in
                    // time five seconds after now, not as a TimeSpan.
                    var cacheSeconds = 5; //5秒缓存
                    if (cacheSeconds > 0 && !Utility.FormCacheManager.ContainsKey(rowCacheKey))
                    {
                        Utility.FormCacheManager.Add(rowCacheKey, DataPairInfos, new ExpirationCacheDependency(DateTime.Now.AddSeconds(cacheSeconds)));
                    }
                }

            }
            catch (System.Exception ex)
            {
                LogManager.Error(" TableHelper.GetData Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return DataPairInfos;
        }
        /// <summary>
        /// 根据表和条件 获取表单主表数据
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="fieldId"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        public static bool IsExistDataByField(string formId, string formVer, string fieldId, string fieldValue)
        {
            // Defaults to false. The same false is returned for a missing form id or field name, a
            // missing form or table, and any logged exception.
            var result = false;
            try
            {
                //是否为空Id
                if (string.IsNullOrEmpty(formId) || string.IsNullOrEmpty(fieldId))
                {
                    return result;
                }

                // The "FORMRECORDDATA-EXIST-" prefix keeps cached booleans apart from
                // GetDataByField's pair lists, which use the same key shape without "EXIST".
                var rowCacheKey = "FORMRECORDDATA-EXIST-" + formId.ToUpper() + "-" + fieldId.ToUpper() + "-" + (fieldValue ?? string.Empty).ToUpper();
                var cacheData = Utility.FormCacheManager.Get(rowCacheKey);
                if (cacheData != null)
                {
                    // The boxed bool is stored for both outcomes. A cached "not found" is
                    // therefore returned for up to five seconds, just like a cached "found".
                    return (bool)cacheData;
                }

                FormDTO formDto = null;
                if (string.IsNullOrEmpty(formVer))
                {
                    formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
                }
                else
                {
                    formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
                }
                if (formDto == null)
                {
                    return result;
                }
                var formInfo = formDto.FormInfo;

                string tableName = FormHelper.GetTableName(formInfo);
                var dbProvider = DbHelper.GetDbProvider(formDto.ConnStringKey);
                var paramWhere = new ParamWhere(dbProvider);
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    paramWhere.AndWhere(fieldId, fieldValue, CompareType.Equal, DataTypes.Char);
                }
                else
                {
                    paramWhere.OrWhere(fieldId, null, CompareType.Equal, DataTypes.Char);
                    paramWhere.OrWhere(fieldId, string.Empty, CompareType.Equal, DataTypes.Char);
                }


                DataTable dataTable = null;
                if (!string.IsNullOrEmpty(tableName))
                {
                    // Only the searched column is selected, escaped by the provider so the name is
                    // quoted as its dialect requires. Any returned row means the value exists.
                    dataTable = DbHelper.DbApi(formDto.ConnStringKey).QueryDataTable(tableName, dbProvider.EscapeColumnName(fieldId), paramWhere);
                }
                if (dataTable == null || dataTable.Rows.Count == 0)
                    result = false; //返回Datas空
                else
                {
                    result = true;
                }
                // Both outcomes are cached for five seconds from now. A row added or removed
                // within that window is not reflected until the entry expires.
                var cacheSeconds = 5; //5秒缓存
                if (cacheSeconds > 0 && !Utility.FormCacheManager.ContainsKey(rowCacheKey))
                {
                    Utility.FormCacheManager.Add(rowCacheKey, result, new ExpirationCacheDependency(DateTime.Now.AddSeconds(cacheSeconds)));
                }

            }
            catch (System.Exception ex)
            {
                LogManager.Error(" TableHelper.IsExistDataByField Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// 获取表单主表数据，提供WebApi使用
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public static IList<DataPairInfo> GetDataForApi(string formId, string formVer, string recordId)
        {
            // Follows GetData step for step, including the cache key and the lifetime settings, so
            // a list cached by either method is returned by the other.
            List<DataPairInfo> DataPairInfos = new List<DataPairInfo>();

            try
            {
                //是否为空Id
                if (string.IsNullOrEmpty(recordId) || recordId == int.MaxValue.ToString(CultureInfo.InvariantCulture))
                {
                    return DataPairInfos;
                }


                FormDTO formDto = null;
                if (string.IsNullOrEmpty(formVer))
                {
                    formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
                }
                else
                {
                    formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
                }
                if (formDto == null)
                {
                    return DataPairInfos;
                }

                //获取缓存
                string cacheKey = "FORMRECORDDATA-" + formDto.TableName + "-" + recordId;
                var cacheData = Utility.FormCacheManager.Get(cacheKey) as List<DataPairInfo>;
                if (cacheData != null)
                {
                    return cacheData;
                }

                var formInfo = formDto.FormInfo;

                string tableName = FormHelper.GetTableName(formInfo);
                string primaryKey = formDto.PrimaryKey;

                var paramWhere = new ParamWhere(formDto.ConnStringKey);
                paramWhere.AndWhere(primaryKey, recordId, CompareType.Equal, DataTypes.Char);

                DataTable dataTable = null;
                if (!string.IsNullOrEmpty(tableName))
                {
                    dataTable = DbHelper.DbApi(formDto.ConnStringKey).QueryDataTable(tableName, "*", paramWhere);
                }
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return DataPairInfos; //返回Datas空

                // Pairs are built as in GetData: HTML decode first, then the date rewrite for
                // audit columns and Date controls.
                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    string key = dataColumn.ColumnName;
                    string value = dataTable.Rows[0][dataColumn].ToString();
                    var objectValue = dataTable.Rows[0][dataColumn];
                    if (!string.IsNullOrEmpty(value))
                    {
                        value = WebUtility.HtmlDecode(value);
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        //转换日期值
                        if (value.Length < 30 && (value.IndexOf("/") > -1 || value.IndexOf("-") > -1))
                        {
                            if (key.Equals("createTime", StringComparison.OrdinalIgnoreCase) || key.Equals("modifiedTime", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    DateTime time = Convert.ToDateTime(objectValue);
                                    value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                catch { }
                            }
                            else
                            {
                                var cont = FormHelper.GetControlByField(formInfo, key);
                                if (cont != null)
                                {
                                    if (cont.ControlType == ControlType.Date.ToString())
                                    {
                                        try
                                        {
                                            DateTime time = Convert.ToDateTime(objectValue);
                                            value = time.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        catch { }

                                    }
                                }
                            }
                        }
                    }
                    DataPairInfos.Add(new DataPairInfo
                    {
                        key = key,
                        value = value
                    });
                }

                //加入缓存
                if (DataPairInfos.Count > 0)
                {
                    int cacheSeconds = 0;  
                    if (Utility.MetaDataGroupId == formDto.RootId)
                    {
                        if (!string.IsNullOrEmpty(FormAppConfig.AppSettings["MetaFormRecordDataCacheSecond"]))
                        {
                            int.TryParse(FormAppConfig.AppSettings["MetaFormRecordDataCacheSecond"], out cacheSeconds);
                        }
                    }
                    else if (!string.IsNullOrEmpty(FormAppConfig.AppSettings["FormRecordDataCacheSecond"]))
                    {
                        int.TryParse(FormAppConfig.AppSettings["FormRecordDataCacheSecond"], out cacheSeconds);
                    }

                    if (cacheSeconds > 0 && !Utility.FormCacheManager.ContainsKey(cacheKey))
                    {
                        Utility.FormCacheManager.Add(cacheKey, DataPairInfos, new ExpirationCacheDependency(TimeSpan.FromSeconds(cacheSeconds)));
                    }
                }

            }
            catch (System.Exception ex)
            {
                LogManager.Error(" TableHelper.GetData Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }

            return DataPairInfos;
        }






        /// <summary>
        /// 保存表单
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="dataSetArray"></param>
        /// <param name="recordId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string SaveData(string formId, string formVer, List<string> dataSetArray, string recordId = "", string token = "")
        {
            // pkValue is what the method returns: the key of the inserted or updated record.
            string pkValue = string.Empty;
            string oldValues = string.Empty;
            bool isEdit = false;

            FormDTO formDto = null;
            if ((string.IsNullOrEmpty(formVer)))
            {
                formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
            }
            else
            {
                formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
            }

            // Unlike the read methods, a missing form or table throws here instead of returning an
            // empty value.
            if (formDto == null)
            {
                throw new Exception("SaveData Exception,formDto is null,formId=" + formId);
            }

            //表单设计
            var formInfo = formDto.FormInfo;

            //表名
            string tableName = FormHelper.GetTableName(formInfo);
            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("SaveData Exception,tableName is null,formId=" + formInfo.Id);
            }
            //单据设计中的字段（递归查询所有后代）
            IList<DataFieldInfo> fieldInfos = FormHelper.GetDbFieldsByCache(formDto, true, true);

            //主键
            string primaryKey = formDto.PrimaryKey;

            // A blank recordId is replaced by a new GUID string. A call without an id then
            // inserts, because a submitted key won't match the fresh GUID and is dropped below.
            if (string.IsNullOrWhiteSpace(recordId))
            {
                recordId = Guid.NewGuid().ToString();
            }

            pkValue = recordId;
            try
            {
                //检测提交过来的数据中有没有主键,如果有，就使用该ID。如果没有，就使用参数传过来的ID
                for (int i = 0; i < dataSetArray.Count; i++)
                {
                    // Each entry must have the form "field=value" with the value URL-encoded. The
                    // split takes the text before the first '=' as the field and the text up to
                    // the next '=' as the value, so an '=' inside a value must arrive as %3D. An
                    // entry with no '=' makes ds[1] throw; the error is logged and rethrown.
                    string[] ds = dataSetArray[i].Split('=');
                    string field = ds[0];
                    string value = System.Net.WebUtility.UrlDecode(ds[1]);
                    //如果提交的数据中指定了Primary key 的值，那么更新该数据的时候应该按照该参数进行。
                    if (field.ToLower().Equals(primaryKey.ToLower()) && !string.IsNullOrWhiteSpace(value))
                    {
                        // A submitted key equal to recordId, ignoring case, turns the call into an
                        // update of that record. A different key is removed from the list, and the
                        // index steps back so the next entry isn't skipped. With key field "Id"
                        // and recordId "r1", "Id=R1" edits r1, while "Id=r2" is dropped and r1 is
                        // inserted.
                        if (value.Equals(recordId, StringComparison.OrdinalIgnoreCase))
                        {
                            pkValue = value;
                            isEdit = true;
                        }
                        else
                        {
                            dataSetArray.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                    //如果是修改，且编辑字段中包含oldValues，则说明是需要记录Log的，该参数如果不是修改是没有用的
                    if (field.Equals("oldValues", StringComparison.OrdinalIgnoreCase))
                    {
                        // The oldValues entry is taken out of the data so it is never written as a
                        // column, and its decoded text goes to UpdateData for the change log.
                        oldValues = value;
                        dataSetArray.RemoveAt(i);
                        i--;
                    }
                }

                // A blank submitted key doesn't count as a match, so such a call inserts under
                // pkValue.
                if (isEdit)
                {
                    //编辑修改数据
                    UpdateData(formInfo, dataSetArray, fieldInfos, oldValues, token);
                }
                else
                {
                    //新增数据
                    string strPkFieldValue = string.Format("{0}={1}", primaryKey, pkValue);
                    // The key goes first because InsertData's list overload keeps only the first
                    // entry for an exact field name, so it takes precedence over a later entry
                    // with exactly that name.
                    dataSetArray.Insert(0, strPkFieldValue);
                    InsertData(formInfo, dataSetArray, fieldInfos, token);
                }

                // The row counts from UpdateData and InsertData are not passed back; the caller
                // gets only the key.
                return pkValue;
            }
            catch (Exception ex)
            {
                // Errors are logged and then rethrown to the caller.
                LogManager.Error("SaveData", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
                throw ex;
            }

        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="dataSetArray"></param>
        /// <param name="dataFields"></param>
        /// <param name="token"></param>
        /// <param name="addLog">是否记录日志，改参数参用于单据设计页面测试，设计的时候不需要记录日志</param>
        /// <returns></returns>
        public static int InsertData(FormInfo formInfo, List<string> dataSetArray, IList<DataFieldInfo> dataFields, string token = "", bool addLog = true)
        {
            // The dictionary uses the default case-sensitive comparer. Names that differ only in
            // case are both kept, and for an exact repeat the first value wins.
            Dictionary<string, string> dataSetDic = new Dictionary<string, string>();

            foreach (string dataSet in dataSetArray)
            {
                // Same "field=value" split as SaveData. The list still holds encoded text, because
                // SaveData decoded only a copy for its checks, so decoding happens here.
                string[] ds = dataSet.Split('=');
                string field = ds[0];
                string value = System.Net.WebUtility.UrlDecode(ds[1]);
                //防止数据集合中有和字段相同的,而报主键不唯一的情况
                if (!dataSetDic.ContainsKey(field))
                {
                    dataSetDic.Add(field, value);
                }
            }

            return InsertData(formInfo, dataSetDic, dataFields, token, addLog);
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="dataSetDic"></param>
        /// <param name="dataFields"></param>
        /// <param name="token"></param>
        /// <param name="addLog">是否记录日志，改参数参用于单据设计页面测试，设计的时候不需要记录日志</param>
        /// <returns></returns>
        public static int InsertData(FormInfo formInfo, Dictionary<string, string> dataSetDic, IList<DataFieldInfo> dataFields, string token = "", bool addLog = true)
        {
            int effectRows;

            // A non-empty token takes precedence over the signed-in user. If no user is found, the
            // method logs and returns 0 without inserting, and SaveData still returns the key.
            var userInfo = Utility.CurrentUser;
            if (!string.IsNullOrWhiteSpace(token))
            {
                userInfo = OrgServiceManager.AuthenticationService.GetAuthenticatedUser(token);
            }
            if (userInfo == null)
            {
                LogManager.Info("TableHelper.InsertData userInfo is null");
                return 0;
            }


            //新增数据时候系统记录log需要的参数
            string pkValue = string.Empty;

            string tableName = FormHelper.GetTableName(formInfo);
            string primaryKey = formInfo.PrimaryKey;

            // The table's real columns are read first so each audit column is written only if the
            // table has it. Names are compared in lower case, so "CreateTime" and "CREATETIME"
            // both count.
            var tbfields = DbHelper.DbApi(formInfo.ConnStringKey).GetTableFields(tableName).ToList();

            var createTimeExists = tbfields.Find(s => s.Name.ToLower().Equals( "createtime")) != null;
            var modifiedTimeExists = tbfields.Find(s => s.Name.ToLower().Equals("modifiedtime")) != null;  
            var createIdExists = tbfields.Find(s => s.Name.ToLower().Equals("createid")) != null;
            var updateIdExists = tbfields.Find(s => s.Name.ToLower().Equals("updateid")) != null;

            Dictionary<string, string> columnValues = new Dictionary<string, string>();

            // One timestamp serves both createTime and modifiedTime, so a new row has them equal.
            DateTime dtNow = DateTime.Now;
            var context = DbHelper.Context(formInfo.ConnStringKey);
            var insertBuilder = context.Insert(tableName);
            if (createIdExists)
            {
                insertBuilder.Column("createId", userInfo.ID, DataTypes.Char);
            }

            if (updateIdExists)
            {
                insertBuilder.Column("updateId", userInfo.ID, DataTypes.Char);
            }

            if (createTimeExists)
            {
                insertBuilder.Column("createTime", dtNow, DataTypes.Date);
            }
            if (modifiedTimeExists)
            {
                insertBuilder.Column("modifiedTime", dtNow, DataTypes.Date);
            }


            foreach (var d in dataSetDic)
            {
                string key = d.Key;
                string value = d.Value;
                // Empty values are skipped, leaving those columns to the database. Submitted
                // values for the four audit columns are skipped so they can't override the values
                // set above. Fields with no entry in dataFields, matched ignoring case, are
                // skipped too, so the primary key is written only when dataFields has a field of
                // that name.
                if (!string.IsNullOrEmpty(value) && !"createTime".Equals(key, StringComparison.OrdinalIgnoreCase) && !"modifiedTime".Equals(key, StringComparison.OrdinalIgnoreCase)
                    && !"createId".Equals(key, StringComparison.OrdinalIgnoreCase) && !"updateId".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    var dtInfo = dataFields.FirstOrDefault(t => t.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                    if (dtInfo != null)
                    {

                        //为写log准备数据
                        if (key.ToLower().Equals(primaryKey.ToLower(), StringComparison.OrdinalIgnoreCase))
                        {
                            // The key's value is kept for the log, and the key is then written as
                            // text whatever type dataFields gives it.
                            pkValue = value;
                            dtInfo = new DataFieldInfo { Exist=true, Name = primaryKey, Type = "string", ControlDbType="string" };
                        }
                        // Date fields are parsed, formatted to whole seconds and parsed again, so
                        // any fraction of a second is dropped. The normalised text is what the log
                        // records. A value that doesn't parse throws here, before anything is
                        // written.
                        if (dtInfo.ControlDbType == "date")
                        {
                            if (string.IsNullOrEmpty(value))
                            {
                                insertBuilder.Column(key, null, DataTypes.Char);
                                columnValues.Add(key, string.Empty);
                            }
                            else
                            {
                                string timeValue = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                                insertBuilder.Column(key, Convert.ToDateTime(timeValue), DataTypes.Date);
                                columnValues.Add(key, timeValue);
                            }
                        }
                        else
                        {
                            insertBuilder.Column(key, value, DataTypes.Char);
                            columnValues.Add(key, value);
                        }
                    }
                }
            }

            try
            {
                // Execute returns the number of rows inserted.
                effectRows = insertBuilder.Execute();
                if (addLog)
                {

                    var sql = context.Data.DbProvider.GetSqlForInsertBuilder(insertBuilder.BuilderData);

                    // The add-record log gets the form id, the key and the column values as
                    // written. Audit columns aren't in columnValues, so they are not logged.
                    new CreateLogForAddRecordHander(ServiceHelper.OperationLogService.Create)
                        .Invoke(formInfo.Id, pkValue, columnValues);
                }
            }
            catch (Exception ex)
            {
                // Database errors propagate to the caller, and no log entry is written for a
                // failed insert.
                throw ex;
            }

            return effectRows;
        }

        /// <summary>
        /// 更新数据集合
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="dataSetArray"></param>
        /// <param name="dataFields"></param>
        /// <param name="oldValues"></param>
        /// <param name="token"></param>
        /// <param name="addLog">是否记录日志，改参数参用于单据设计页面测试，设计的时候不需要记录日志</param>
        /// <returns></returns>
        public static int UpdateData(FormInfo formInfo, List<string> dataSetArray, IList<DataFieldInfo> dataFields, string oldValues = "", string token = "", bool addLog = true)
        {

            // Same parsing and first-wins rule as the InsertData list overload.
            Dictionary<string, string> dataSetDic = new Dictionary<string, string>();

            foreach (string dataSet in dataSetArray)
            {
                string[] ds = dataSet.Split('=');
                string field = ds[0];
                string value = System.Net.WebUtility.UrlDecode(ds[1]);
                //防止数据集合中有和字段相同的,而报主键不唯一的情况
                if (!dataSetDic.ContainsKey(field))
                {
                    dataSetDic.Add(field, value);
                }
            }

            return UpdateData(formInfo, dataSetDic, dataFields, oldValues, token, addLog);
        }

        /// <summary>
        /// 更新数据字典
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="dataSetDic"></param>
        /// <param name="dataFields"></param>
        /// <param name="oldValues">更新前的数据（用于系统记录Log）</param>
        /// <param name="token"></param>
        /// <param name="addLog">是否记录日志，改参数参用于单据设计页面测试，设计的时候不需要记录日志</param>
        /// <returns></returns>
        public static int UpdateData(FormInfo formInfo, Dictionary<string, string> dataSetDic, IList<DataFieldInfo> dataFields, string oldValues = "", string token = "", bool addLog = true)
        {
            DateTime dtNow = DateTime.Now;

            string tableName = FormHelper.GetTableName(formInfo);
            string primaryKey = formInfo.PrimaryKey;

            // Only modifiedTime and updateId are stamped on update; createTime and createId are
            // left as they are.
            var tbfields = DbHelper.DbApi(formInfo.ConnStringKey).GetTableFields(tableName).ToList();
            var modifiedTimeExists = tbfields.Find(s => s.Name.ToLower().Equals("modifiedtime")) != null;
            //修改日志关键字段
            var updateIdExists = tbfields.Find(s => s.Name.ToLower().Equals("updateid")) != null;

            var context = DbHelper.Context(formInfo.ConnStringKey);
            var updateBuilder = context.Update(tableName);
            if (modifiedTimeExists)
            {
                updateBuilder.Column("modifiedTime", dtNow, DataTypes.Date);
            }
            // The token's user, or else the current user, fills updateId. Unlike insert, a missing
            // user doesn't stop the update; the row changes without updateId.
            if (!string.IsNullOrWhiteSpace(token))
            {
                UserInfo userInfo = OrgServiceManager.AuthenticationService.GetAuthenticatedUser(token);
                if (userInfo != null && updateIdExists)
                {
                    updateBuilder.Column("updateId", userInfo.ID, DataTypes.Char);
                }
            }
            else
            {
                UserInfo userInfo = Utility.CurrentUser;
                if (updateIdExists && userInfo != null)
                {
                    updateBuilder.Column("updateId", userInfo.ID, DataTypes.Char);
                }
            }

            Dictionary<string, string> columnValues = new Dictionary<string, string>();


            string recordId = "";
            foreach (var d in dataSetDic)
            {
                string key = d.Key;
                string value = d.Value;
                // A null value is skipped and leaves its column unchanged, while an empty or
                // whitespace value sets the column to null. Audit columns in the input are
                // ignored.
                if (!"createTime".Equals(key, StringComparison.OrdinalIgnoreCase) && !"modifiedTime".Equals(key, StringComparison.OrdinalIgnoreCase)
                    && !"createId".Equals(key, StringComparison.OrdinalIgnoreCase) && !"updateId".Equals(key, StringComparison.OrdinalIgnoreCase) && null != value)
                {
                    // The primary key entry is not set as a column; its value becomes the WHERE
                    // target. Without such an entry recordId stays empty, and the filter compares
                    // the key with an empty string.
                    if (key.ToLower() == primaryKey.ToLower())
                    {
                        recordId = value;
                    }
                    else
                    {
                        var dtInfo = dataFields.FirstOrDefault(t => t.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                        if (dtInfo != null)
                        {
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                updateBuilder.Column(key.Trim(), null, DataTypes.Char);
                            }
                            else
                            {
                                // Date fields are normalised as in InsertData, dropping fractions
                                // of a second.
                                if (dtInfo.ControlDbType == "date")
                                {
                                    string timeValue = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                                    updateBuilder.Column(key.Trim(), Convert.ToDateTime(timeValue), DataTypes.Date);
                                }
                                else
                                {
                                    updateBuilder.Column(key.Trim(), value, DataTypes.Char);
                                }
                            }
                            // The log records the submitted text under the trimmed key, not the
                            // normalised date.
                            columnValues.Add(key.Trim(), value);
                        }
                    }
                }
            }

            // The filter is an equality on the primary key, compared as character data.
            updateBuilder.Where(primaryKey, recordId, DataTypes.Char);

            int rt = 0;
            try
            {
                rt = updateBuilder.Execute();
                // The read cache entry used by GetData and GetDataForApi is removed after every
                // Execute that doesn't throw, even when no row changed, so the next read goes to
                // the database. formInfo.TableName here must produce the same text as
                // formDto.TableName there.
                var recordCacheKey =  "FORMRECORDDATA-" + formInfo.TableName + "-" + recordId;
                Utility.FormCacheManager.Remove(recordCacheKey);
                // The change log is written only when at least one row changed and logging is on.
                if (rt > 0 && addLog)
                {
                    new CreateLogForUpdateRecordHander(ServiceHelper.OperationLogService.Create).Invoke(formInfo.Id, recordId, oldValues, columnValues);
                }
            }
            catch (Exception ex)
            {
                // Failures propagate with no log entry and no cache removal.
                throw ex;
            }

            return rt;
        }


        /// <summary>
        /// 删除表单数据
        /// 根据表单数据Id删除
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static int DeleteData(string formId, string formVer, string[] ids)
        {
            try
            {
                // An empty id array returns 0 at once. A null array throws here, and the outer
                // catch returns 0.
                if (ids.Length < 1)
                {
                    return 0;
                }

                FormDTO formDto = null;
                if ((string.IsNullOrEmpty(formVer)))
                {
                    formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
                }
                else
                {
                    formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
                }
                // If the form isn't found, formDto is null and this line throws; the outer catch
                // turns that into 0.
                var formInfo = formDto.FormInfo;

                var deletedlist = new List<Dictionary<string, string>>();

                #region 获取删除前的数据，用于写日志
                // Each record is read through GetData before deletion so the log can show what was
                // removed. GetData may return a cached list. Ids with no row are left out, so
                // deletedlist can be shorter than ids and need not line up with it by index.
                foreach (string id in ids)
                {
                    var dpList = GetData(formDto.Id, formDto.FormVer.ToString(), id);
                    if (dpList.Count > 0)
                    {
                        var di = new Dictionary<string, string>();
                        foreach (var dp in dpList)
                        {
                            // Audit columns are left out of the snapshot, matching what the insert
                            // and update logs record.
                            if (!"createTime".Equals(dp.key, StringComparison.OrdinalIgnoreCase) && !"modifiedTime".Equals(dp.key, StringComparison.OrdinalIgnoreCase)
                                && !"createId".Equals(dp.key, StringComparison.OrdinalIgnoreCase) && !"updateId".Equals(dp.key, StringComparison.OrdinalIgnoreCase))
                            {
                                di.Add(dp.key, dp.value);
                            }
                        }
                        deletedlist.Add(di);
                    }
                }

                #endregion

                string tableName = FormHelper.GetTableName(formInfo);
                string primaryKey = formDto.PrimaryKey;
                // -1 marks failure. After a successful run it holds only the last id's count, so
                // deleting ids a and b, one row each, returns 1.
                int result = -1;
                var context = DbHelper.Context(formDto.ConnStringKey);
                string strSql = string.Empty;
                try
                {
                    // All deletes share one transaction, so either every id is removed or, on
                    // error, none are.
                    context.UseTransaction(true);
                    foreach (string id in ids)
                    {
                        var delBuilder = context.Delete(tableName)
                                .Where(primaryKey, id, DataTypes.Char);
                        result = delBuilder.Execute();
                        // The cache entry is removed right after each delete, inside the
                        // transaction. A rollback doesn't restore it, and the next GetData reads
                        // the database again.
                        var recordCacheKey = "FORMRECORDDATA-" + formInfo.TableName + "-" + id;
                        Utility.FormCacheManager.Remove(recordCacheKey);

                        strSql += "," + context.Data.DbProvider.GetSqlForDeleteBuilder(delBuilder.BuilderData);
                    }
                    context.Commit();
                    context.UseTransaction(false);

                    //记录Log
                    new CreateLogForDeleteRecordHander(ServiceHelper.OperationLogService.Create).Invoke(formInfo.Id, ids, deletedlist);
                }
                catch (Exception ex)
                {
                    // On failure the transaction is rolled back, -1 is returned and the error is
                    // logged, with no delete log. An error thrown by the log call after the commit
                    // also lands here, so a committed delete can report -1.
                    context.Rollback();
                    context.UseTransaction(false);
                    result = -1;
                    LogManager.Error("TableHelper.DeleteData", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);

                }
                finally
                {
                    // The context is disposed on every path, so it can't be used again after this
                    // method.
                    context.Dispose();
                }

                return result;
            }
            catch (Exception ex)
            {
                // Errors outside the transaction block, such as a missing form, return 0 rather
                // than -1.
                LogManager.Error("TableHelper.DeleteData", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// 删除表单数据
        /// 根据表单数据Id删除
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int DeleteData(string formId, string formVer, string id)
        {
            // Wraps the single id in an array, so it behaves exactly like the array overload.
            string[] ids = { id };
            return DeleteData(formId, formVer, ids);
        }



        #region 后台保存表单

        /// <summary>
        /// 保存表单 使用解析串保存
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="formVer"></param>
        /// <param name="dataSetArray"></param>
        /// <param name="recordId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string SaveDataEx(string formId, string formVer, List<string> dataSetArray, string recordId = "", string token = "")
        {
            // Runs the same steps as SaveData: load the form, pick or create the key, strip a
            // non-matching key and oldValues, then update or insert.
            string pkValue = string.Empty;
            string oldValues = string.Empty;
            bool isEdit = false;

            FormDTO formDto = null;
            if ((string.IsNullOrEmpty(formVer)))
            {
                formDto = ServiceHelper.Service<Service.FormService>().Get(formId);
            }
            else
            {
                formDto = ServiceHelper.Service<Service.FormService>().GetByVer(formId, formVer);
            }

            if (formDto == null)
            {
                throw new Exception("SaveData Exception,formDto is null,formId=" + formId);
            }

            //表单设计
            var formInfo = formDto.FormInfo;

            //表名
            string tableName = FormHelper.GetTableName(formInfo);
            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("SaveData Exception,tableName is null,formId=" + formInfo.Id);
            }
            //单据设计中的字段（递归查询所有后代）
            IList<DataFieldInfo> fieldInfos = FormHelper.GetDbFieldsByCache(formDto, true, true);

            //主键
            string primaryKey = formDto.PrimaryKey;

            if (string.IsNullOrWhiteSpace(recordId))
            {
                recordId = Guid.NewGuid().ToString();
            }

            pkValue = recordId;
            try
            {
                //检测提交过来的数据中有没有主键,如果有，就使用该ID。如果没有，就使用参数传过来的ID
                for (int i = 0; i < dataSetArray.Count; i++)
                {
                    string[] ds = dataSetArray[i].Split('=');
                    string field = ds[0];
                    string value = System.Net.WebUtility.UrlDecode(ds[1]);
                    //如果提交的数据中指定了Primary key 的值，那么更新该数据的时候应该按照该参数进行。
                    if (field.ToLower().Equals(primaryKey.ToLower()) && !string.IsNullOrWhiteSpace(value))
                    {
                        if (value.Equals(recordId, StringComparison.OrdinalIgnoreCase))
                        {
                            pkValue = value;
                            isEdit = true;
                        }
                        else
                        {
                            dataSetArray.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                    //如果是修改，且编辑字段中包含oldValues，则说明是需要记录Log的，该参数如果不是修改是没有用的
                    if (field.Equals("oldValues", StringComparison.OrdinalIgnoreCase))
                    {
                        oldValues = value;
                        dataSetArray.RemoveAt(i);
                        i--;
                    }
                }

                // isEdit is true only when a submitted key matched recordId, ignoring case.
                if (isEdit)
                {
                    //编辑修改数据
                    UpdateData(formInfo, dataSetArray, fieldInfos, oldValues, token);
                }
                else
                {
                    //新增数据
                    string strPkFieldValue = string.Format("{0}={1}", primaryKey, pkValue);
                    dataSetArray.Insert(0, strPkFieldValue);
                    InsertData(formInfo, dataSetArray, fieldInfos, token);
                }

                return pkValue;
            }
            catch (Exception ex)
            {
                LogManager.Error("SaveData", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
                throw ex;
            }

        }

        /// <summary>
        /// 获取所有选中记录的数据库记录,将查询到的记录  
        /// </summary>
        /// <param name="recordIds">选中的要打印的记录Id</param>
        /// <param name="primaryKey"></param>
        /// <param name="tableName"></param>
        /// <param name="connStringKey"></param>
        public static DataTable GetRecordInfo(string recordIds, string primaryKey, string tableName, string connStringKey)
        {

            // primaryKey and recordIds are used outside the try, so a null for either throws to
            // the caller instead of being logged.
            string selectFields = "*";
            // When the key column isn't named ID in any case, it is selected a second time under
            // the alias ID, ahead of all columns. Callers can then read the key as "ID" whatever
            // its real name. For key "BillNo" the select list becomes the provider's alias
            // expression followed by ",*".
            if (primaryKey.ToUpper() != "ID")
            {
                var pkstr = DbHelper.GetDbProvider(connStringKey).GetSelectBuilderAlias(primaryKey, "ID");
                selectFields = string.Format("{0},*", pkstr);
            }

            // Each comma-separated id adds an OR'ed, untrimmed equality on the key, as in
            // GetDatas.
            var paramWhere = new ParamWhere(connStringKey);
            string[] strIDArray = recordIds.Split(',');
            foreach (string id in strIDArray)
            {
                paramWhere.OrWhere(primaryKey, id, CompareType.Equal, DataTypes.Char);
            }


            DataTable dt = null;
            try
            {
                // Query errors are logged and the method returns null, so callers must check for
                // null.
                dt = DbHelper.DbApi(connStringKey).QueryDataTable(tableName, selectFields, paramWhere);
            }
            catch (Exception ex)
            {
                LogManager.Error("TableHtlper.GetRecordInfo : ", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
            return dt;
        }

        /// <summary>
        /// 获得记录信息的字符串形式
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="recordId"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string GetRecordInfoJson(FormInfo formInfo, string recordId, string tableName)
        {
            // Returns an empty string when the query fails or finds no row; otherwise it returns a
            // JSON object built from the first row only.
            string rt = string.Empty;
            Dictionary<string, string> record = new Dictionary<string, string>();

            // recordId is passed as the id list, so a comma-separated value selects several rows,
            // but only the first is used below.
            DataTable dt = TableHelper.GetRecordInfo(recordId, formInfo.PrimaryKey, tableName, formInfo.ConnStringKey);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Column names are mapped to names through FormHelper.GetNameByField, and the
                    // first column to yield a name takes that key.
                    string name = FormHelper.GetNameByField(formInfo, dt.Columns[i].ColumnName);
                    string value = MelvoZa.Form.Common.DataConvert.ConvertToString(dr[dt.Columns[i].ColumnName]);
                    // When a later column yields a name already present, its value is kept under
                    // "name-column" only if it differs, and an equal value is dropped. If columns
                    // A and B both map to "Total" with values 5 and 7, the JSON has "Total":"5"
                    // and "Total-B":"7".
                    if (record.ContainsKey(name))
                    {
                        if (value != record[name])
                        {
                            record.Add(string.Format("{0}-{1}", name, dt.Columns[i].ColumnName), value);
                        }
                    }
                    else
                    {
                        record.Add(name, value);
                    }
                }
                // Newtonsoft serialises the dictionary as a flat JSON object whose values are all
                // strings.
                rt = JsonConvert.SerializeObject(record);
            }
            return rt;
        }

        #endregion
    }
}
