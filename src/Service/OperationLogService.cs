/*
 * Reads, writes, updates, deletes and searches form operation log entries through
 * ESProvider.Log.EFormOperationLogProvider, using AutoMapper to convert between OperationLogInfo
 * and EFormOperationLogData. Each Create overload loads the form's data through FormService and
 * maps it into a fresh entry. It then sets the operation type, content, record id and a
 * "yyyy-MM-dd HH:mm:ss" timestamp before writing. The insert, update and delete overloads also
 * turn field/value maps into JSON keyed by display names with display text as values. Exceptions
 * from the store write are swallowed or logged rather than rethrown. Search builds a Lucene-style
 * query string from OptLogEsSearchModel, with user text passed through EscapeQueryValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelvoZa.Form.IApi;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Package.Log;

namespace MelvoZa.Form.Core.Service
{
    public class OperationLogService : IOperationLogService
    {
        public OperationLogService()
        {
        }

        /// <summary>
        /// 查詢一筆操作日誌資料。
        /// </summary>
        /// <param name="logId"></param>
        /// <returns></returns>
        public OperationLogInfo Get(string logId)
        {
            // When the store has no entry for logId, the method returns null instead of mapping.
            var result = ESProvider.Log.EFormOperationLogProvider.GetById(logId);
            if (result == null)
            {
                return null;
            }

            return AutoMapper.Mapper.Map<ESProvider.Dto.EFormOperationLogData, OperationLogInfo>(result);
        }

        /// <summary>
        /// Every entry: the search with no filter set, unpaged (PageSize 0).
        /// </summary>
        public IList<OperationLogInfo> GetLogs()
        {
            long totalCount;
            // Search returns null when the provider gives no result, so that case becomes an empty
            // list here. With no filter set, Search falls back to a match-all time range.
            return Search(new OptLogEsSearchModel(), out totalCount) ?? new List<OperationLogInfo>();
        }

        public void Create(OperationLogInfo createInfo)
        {
            if (createInfo == null)
            {
                return;
            }

            var entity = AutoMapper.Mapper.Map<OperationLogInfo, ESProvider.Dto.EFormOperationLogData>(createInfo);
            // OptTime is stored as text. This year-first, zero-padded, 24-hour format sorts in the
            // same order as the times themselves, which lets Search's quoted opttime ranges
            // compare correctly.
            entity.OptTime = createInfo.OptTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Any write failure is discarded, and the caller gets no signal of it.
            try
            {
                ESProvider.Log.EFormOperationLogProvider.WriteLog(entity);
            }
            catch
            { }
        }


        /// <summary>
        /// 创建表单记录SQL更新日志
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="recordId"></param>
        /// <param name="sqlScript"></param>
        public void Create(FormInfo formInfo, string recordId, string sqlScript)
        {
            // The FormService lookup sits outside the try, so exceptions thrown here reach the
            // caller. An unknown form id returns without writing anything.
            var formService = Helper.ServiceHelper.Service<FormService>();
            var entity = formService.GetData(formInfo.Id);
            if (entity == null)
            {
                return;
            }
            var opLogEntity = AutoMapper.Mapper.Map<Data.FormData, ESProvider.Dto.EFormOperationLogData>(entity);

            opLogEntity.OptType = (int) IApi.Domain.OperationType.UpdateRecordSql;
            opLogEntity.OptContent = sqlScript;
            opLogEntity.RecordId = recordId;
            // DateTime.Now records local time, with no time zone in the text.
            opLogEntity.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            try
            {
                ESProvider.Log.EFormOperationLogProvider.WriteLog(opLogEntity);
            }
            catch
            { }
        }

        /// <summary>
        /// OptBefore holds the raw incId, and OptAfter holds a description of the deletion. For
        /// example, incId "42" gives "delete process incident Id:42". OptContent is empty unless
        /// sqlScript is passed.
        /// </summary>
        public void Create(string formId, string recordId, string incId, OperationType type,string sqlScript="")
        {
            var formService = Helper.ServiceHelper.Service<FormService>();
            var entity = formService.GetData(formId);
            if (entity == null)
            {
                return;
            }
            var opLogEntity = AutoMapper.Mapper.Map<MelvoZa.Form.Data.FormData,ESProvider.Dto.EFormOperationLogData>(entity);
            opLogEntity.OptAfter = string.Format("delete process incident Id:{0}", incId);
            opLogEntity.OptBefore = incId;
            opLogEntity.OptType = (int)type;
            opLogEntity.OptContent = sqlScript;
            opLogEntity.RecordId = recordId;
            opLogEntity.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            try
            {
                ESProvider.Log.EFormOperationLogProvider.WriteLog(opLogEntity);
            }
            catch
            { }
        }

        /// <summary>
        /// 记录添加表单的日志
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="recordId"></param>
        /// <param name="insertValueDic"></param>
        public void Create(string formId, string recordId, Dictionary<string, string> insertValueDic)
        {
            // The whole body, lookups included, is inside the try, so any failure is logged with
            // its message and stack trace and no entry is written.
            try
            {
                var formService = Helper.ServiceHelper.Service<FormService>();
                var entity = formService.GetData(formId);
                if (entity == null)
                {
                    return;
                }
                // The second lookup is needed because display names and control definitions come
                // from FormInfo, not from the raw form data. A null result throws, and that
                // exception is caught and logged below.
                var formInfo = formService.Get(entity.Id).FormInfo;
                var opLogEntity = AutoMapper.Mapper.Map<Data.FormData, ESProvider.Dto.EFormOperationLogData>(entity);

                // A null or empty dictionary leaves OptAfter as AutoMapper set it.
                if (insertValueDic != null && insertValueDic.Count > 0)
                {
                    var insertValuesDic = new Dictionary<string, string>();
                    foreach (var item in insertValueDic)
                    {
                        // 添加表单操作日志时，将选型控件的 值 替换为 显示的文本
                        string showValueStr = Helper.FormHelper.GetControlShowValueByValue(Helper.FormHelper.GetControlByField(formInfo, item.Key), item.Value);
                        // Keys become display names. If two fields share a display name, only the
                        // first one enumerated is kept.
                        string fieldName = Helper.FormHelper.GetNameByField(formInfo, item.Key);
                        if (!insertValuesDic.ContainsKey(fieldName))
                        {
                            insertValuesDic.Add(fieldName, showValueStr);
                        }

                    }
                    // The result is a JSON object of display name to display text, for example
                    // {"Status":"Approved"}.
                    opLogEntity.OptAfter = Newtonsoft.Json.JsonConvert.SerializeObject(insertValuesDic);
                }

                opLogEntity.OptType = (int)IApi.Domain.OperationType.InsertRecord;
                opLogEntity.OptContent = "";
                opLogEntity.RecordId = recordId;
                opLogEntity.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                ESProvider.Log.EFormOperationLogProvider.WriteLog(opLogEntity);
            }
            catch (Exception ex)
            {
                Package.Log.LogManager.Error("operationLogDao.InsertModel-AddRecord", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 记录修改表单的日志
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="recordId"></param>
        /// <param name="beforeValue"></param>
        /// <param name="updateValueDic"></param>
        public void Create(string formId, string recordId, string beforeValue, Dictionary<string, string> updateValueDic)
        {
            try
            {
                var formService = Helper.ServiceHelper.Service<FormService>();
                var entity = formService.GetData(formId);
                if (entity == null)
                {
                    return;
                }
                var formInfo = formService.Get(entity.Id).FormInfo;

                var opLogEntity = AutoMapper.Mapper.Map<Data.FormData, ESProvider.Dto.EFormOperationLogData>(entity);

                Dictionary<string, string> beforeValueDic = null;
                if (!string.IsNullOrEmpty(beforeValue))
                {
                    // beforeValue must be JSON for a string-to-string map. Malformed JSON throws,
                    // which is logged below, and the update entry is then not written.
                    beforeValueDic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(beforeValue);
                }
                if (beforeValueDic != null && beforeValueDic.Count > 0)
                {
                    var beforeValuesDic = new Dictionary<string, string>();
                    foreach (var item in beforeValueDic)
                    {
                        // 修改表单操作日志前的值时，将选型控件的 值 替换为 显示的文本
                        string showValueStr = Helper.FormHelper.GetControlShowValueByValue(Helper.FormHelper.GetControlByField(formInfo, item.Key), item.Value);
                        string fieldName = Helper.FormHelper.GetNameByField(formInfo, item.Key);
                        if (!beforeValuesDic.ContainsKey(fieldName))
                        {
                            beforeValuesDic.Add(fieldName, showValueStr);
                        }
                    }
                    opLogEntity.OptBefore = Newtonsoft.Json.JsonConvert.SerializeObject(beforeValuesDic);
                }
                // Before and after values are converted independently, so either one can be
                // missing from the entry.
                if (updateValueDic != null && updateValueDic.Count > 0)
                {
                    var updateValuesDic = new Dictionary<string, string>();
                    foreach (var item in updateValueDic)
                    {
                        // 修改表单操作日志后的值时，将选型控件的 值 替换为 显示的文本
                        string showValueStr = Helper.FormHelper.GetControlShowValueByValue(Helper.FormHelper.GetControlByField(formInfo, item.Key), item.Value);
                        string fieldName = Helper.FormHelper.GetNameByField(formInfo, item.Key);
                        if (!updateValuesDic.ContainsKey(fieldName))
                        {
                            updateValuesDic.Add(fieldName, showValueStr);
                        }
                    }

                    opLogEntity.OptAfter = Newtonsoft.Json.JsonConvert.SerializeObject(updateValuesDic);
                }

                opLogEntity.OptType = (int)IApi.Domain.OperationType.UpdateRecord;
                opLogEntity.OptContent = "";
                opLogEntity.RecordId = recordId;
                opLogEntity.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                ESProvider.Log.EFormOperationLogProvider.WriteLog(opLogEntity);
            }
            catch (Exception ex)
            {
                Package.Log.LogManager.Error("operationLogDao.InsertModel", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
        }

        public void Create(string formId, string[] recordIds, List<Dictionary<string, string>> waitDeleteValueDicList)
        {
            try
            {
                // An empty array returns before any lookup. A null recordIds throws here, and that
                // is caught and logged.
                if (recordIds.Length == 0)
                {
                    return;
                }

                var formService = Helper.ServiceHelper.Service<FormService>();
                var entity = formService.GetData(formId);
                if (entity == null)
                {
                    return;
                }
                var formInfo = formService.Get(entity.Id).FormInfo;

                foreach (var dic in waitDeleteValueDicList)
                {
                    // i pairs each dictionary with the record id at the same position, so
                    // recordIds must be at least as long as waitDeleteValueDicList. A shorter
                    // array throws at recordIds[i]; entries already written stay, and the
                    // remaining ones are skipped.
                    var i = waitDeleteValueDicList.IndexOf(dic);
                    // A new entry per record: its own Id, and OptBefore stays empty when the
                    // dictionary is null or empty.
                    var opLogEntity = AutoMapper.Mapper.Map<Data.FormData, ESProvider.Dto.EFormOperationLogData>(entity);

                    if (dic != null && dic.Count > 0)
                    {
                        var deletedValuesDic = new Dictionary<string, string>();
                        foreach (var item in dic)
                        {
                            //删除表单操作日志前的值时，将选型控件的 值 替换为 显示的文本
                            string showValueStr = Helper.FormHelper.GetControlShowValueByValue(Helper.FormHelper.GetControlByField(formInfo, item.Key), item.Value);
                            string fieldName = Helper.FormHelper.GetNameByField(formInfo, item.Key);
                            if (!deletedValuesDic.ContainsKey(fieldName))
                            {
                                deletedValuesDic.Add(fieldName, showValueStr);
                            }
                        }

                        opLogEntity.OptBefore = Newtonsoft.Json.JsonConvert.SerializeObject(deletedValuesDic);
                    }

                    opLogEntity.OptAfter = "";
                    opLogEntity.OptType = (int)IApi.Domain.OperationType.DeleteRecord;
                    opLogEntity.OptContent = "";
                    opLogEntity.RecordId = recordIds[i];
                    opLogEntity.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // One entry is written per deleted record, so a failure part-way through the
                    // loop leaves a partial set of entries.
                    ESProvider.Log.EFormOperationLogProvider.WriteLog(opLogEntity);
                }

            }
            catch (Exception ex)
            {
                Package.Log.LogManager.Error("operationLogDao.InsertModel-DeleteRecord", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 创建删除表单数据表的日志
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="tableName"></param>
        public void Create(FormInfo formInfo, string tableName)
        {
            var formService = Helper.ServiceHelper.Service<FormService>();
            var entity = formService.GetData(formInfo.Id);
            if (entity == null)
            {
                return;
            }
            var opLogEntity = AutoMapper.Mapper.Map<Data.FormData, ESProvider.Dto.EFormOperationLogData>(entity);

            // RecordId is not set here, so it keeps whatever the mapping from the form data gave
            // it.
            opLogEntity.OptType = (int)IApi.Domain.OperationType.DropTable;
            // For example, tableName "t_form1" gives OptContent "drop table t_form1".
            opLogEntity.OptContent = "drop table " + tableName;
            opLogEntity.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            try
            {
                ESProvider.Log.EFormOperationLogProvider.WriteLog(opLogEntity);
            }
            catch
            { }
        }


        public bool Update(OperationLogInfo updateInfo)
        {
            // A null input returns false without calling the store.
            if (updateInfo == null)
            {
                return false;
            }

            var entity = AutoMapper.Mapper.Map<OperationLogInfo, ESProvider.Dto.EFormOperationLogData>(updateInfo);
            // The same text form as Create, so Search's time ranges still match.
            entity.OptTime = updateInfo.OptTime.ToString("yyyy-MM-dd HH:mm:ss");

            try
            {
                ESProvider.Log.EFormOperationLogProvider.Update(entity);
            }
            catch
            {
                return false;
            }

            // Returns true whenever updateInfo is non-null and the store update did not throw.
            return true;
        }

        public bool Delete(string logId)
        {
            // A null or empty id returns false without calling the store.
            if (string.IsNullOrEmpty(logId))
            {
                return false;
            }

            try
            {
                ESProvider.Log.EFormOperationLogProvider.Delete(logId);
            }
            catch
            {
                return false;
            }

            // Returns true for any non-empty id whose delete did not throw.
            return true;
        }

        /// <summary>
        /// Each set filter adds one clause, and the clauses are joined with AND, so every given
        /// filter must match.
        /// </summary>
        public List<OperationLogInfo> Search(OptLogEsSearchModel searchModel, out long totalCount)
        {
            var queryArr = new List<string>();
            if (searchModel.StartTime != null)
            {
                queryArr.Add(@"opttime: [""" + searchModel.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + @""" TO *]");
            }
            if (searchModel.EndTime != null)
            {
                queryArr.Add(@"opttime: [* TO """ + searchModel.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + @"""]");
            }
            if (!string.IsNullOrEmpty(searchModel.OperateUser))
            {
                // User name, form name, form id, table name and record id are matched as
                // substrings by wrapping the escaped value in *. For example, "li" gives
                // "optusername: *li*". User id and operation type must match exactly.
                queryArr.Add(@"optusername: *" + EscapeQueryValue(searchModel.OperateUser) + "*");
            }
            if (!string.IsNullOrEmpty(searchModel.OperateUserId))
            {
                queryArr.Add(@"optuserid: " + EscapeQueryValue(searchModel.OperateUserId));
            }
            if (!string.IsNullOrEmpty(searchModel.OptType))
            {
                queryArr.Add(@"opttype: " + EscapeQueryValue(searchModel.OptType));
            }
            if (!string.IsNullOrEmpty(searchModel.FormName))
            {
                queryArr.Add(@"formname: *" + EscapeQueryValue(searchModel.FormName) + "*");
            }
            if (!string.IsNullOrEmpty(searchModel.FormId))
            {
                queryArr.Add(@"formid: *" + EscapeQueryValue(searchModel.FormId) + "*");
            }
            if (!string.IsNullOrEmpty(searchModel.TableName))
            {
                queryArr.Add(@"tablename: *" + EscapeQueryValue(searchModel.TableName) + "*");
            }
            if (!string.IsNullOrEmpty(searchModel.RecorldId))
            {
                queryArr.Add(@"recordid: *" + EscapeQueryValue(searchModel.RecorldId) + "*");
            }

            // With no filters, a range starting at DateTime.MinValue is used, so the query string
            // is never empty and matches every entry.
            if (queryArr.Count == 0)
            {
                queryArr.Add(@"opttime: [""" + DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss") + @""" TO *]");
            }

            var queryString = string.Join(" AND ", queryArr);

            var sortDirection = searchModel.Descending ? "desc" : "asc";

            var queryOrderList = new List<Object>();
            // Any OrderBy value other than these three leaves the sort list empty, so the store's
            // default order applies. Descending false means ascending.
            if (searchModel.OrderBy == "opttime")
            {
                queryOrderList.Add(new { opttime = sortDirection });
            }
            else if (searchModel.OrderBy == "optusername")
            {
                queryOrderList.Add(new { optusername = sortDirection });
            }
            else if (searchModel.OrderBy == "opttype")
            {
                queryOrderList.Add(new { opttype = sortDirection });
            }

            var result = ESProvider.Log.EFormOperationLogProvider.Search(queryString, searchModel.PageIndex, searchModel.PageSize, queryOrderList, out totalCount);

            if (result != null)
            {

                return result.Select(m =>
                {
                    return AutoMapper.Mapper.Map<OperationLogInfo>(m);
                }).ToList();
            }

            // Callers other than GetLogs must handle a null result.
            return null;
        }

        /// <summary>
        /// The query is passed through unchanged, without escaping, so the caller must supply valid
        /// query syntax.
        /// </summary>
        public List<OperationLogInfo> Search(string query, out long totalCount)
        {
            var result = ESProvider.Log.EFormOperationLogProvider.Search(query, out totalCount);

            if (result != null)
            {

                return result.Select(m =>
                {
                    return AutoMapper.Mapper.Map<OperationLogInfo>(m);
                }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Removes &lt; and &gt; and puts a backslash before every query-syntax character and
        /// before spaces. For example, "a-b c" becomes "a\-b\ c". User-typed * and ? are escaped
        /// too, so only the wildcards that Search adds stay active. A null value throws, but every
        /// caller checks IsNullOrEmpty first.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            var builder = new StringBuilder();
            foreach (var c in value)
            {
                if (c == '<' || c == '>')
                {
                    continue;
                }
                if ("+-=&|!(){}[]^\"~*?:\\/ ".IndexOf(c) >= 0)
                {
                    builder.Append('\\');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// These three delegates match the signatures of the add, delete and update Create
        /// overloads, so those methods can be bound to them.
        /// </summary>
        public delegate void CreateLogForAddRecordHander(string formId, string recordId, Dictionary<string, string> insertValueDic);
        public delegate void CreateLogForDeleteRecordHander(string formId, string[] recordIds, List<Dictionary<string, string>> waitDeleteValueDicList);
        public delegate void CreateLogForUpdateRecordHander(string formId, string recordId,string beforeValue, Dictionary<string, string> updateValueDic);
    }
}
