/*
 * Reads and writes custom multilingual entries through a language DAO. Each entry holds a key,
 * simplified Chinese, traditional Chinese, English and Japanese texts, and a group id. Stored
 * LanguageData rows become CustomLanguageInfo objects, mostly through AutoMapper and in places by
 * hand. Reads look entries up by key, language, group, modified time, ids, text, page, or by the
 * keys found in a form template. Create, Update, Delete and the batch writes go to the DAO and
 * then call RemoveInbizLangCache, which drops the cached language text of each affected group. The
 * DAO is resolved once in the constructor and shared by every method.
 */
using AutoMapper;
using Dapper;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace MelvoZa.Form.Core.Service
{
    using Mapper = AutoMapper.Mapper;
    /// <summary>
    /// 语言处理类
    /// </summary>
    public class LanguageService : ILanguageService
    {
        /// <summary>
        /// Set only in the constructor; every read and write in this service goes through this DAO.
        /// </summary>
        public ILanguageDao LanguageDao { get; private set; }
        public IFormDao FormDao { get; private set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public LanguageService()
        {
            // Resolved from ServiceHelper when the service is built, so the DAO is available
            // before any other method runs.
            LanguageDao = ServiceHelper.Service<LanguageDao>();
        }

        public string MapColumn(string propertyName)
        {
            // Looks up propertyName in the DAO's ColumnValues and returns the value stored there,
            // with no further mapping.
            return this.LanguageDao.ColumnValues[propertyName];
        }

        /// <summary>
        /// 是否存在Key.
        /// </summary>
        public bool IsExistCustomLangKey(string key)
        {
            // Reuses GetByKey, so this is true when the DAO finds a row for the key, whatever its
            // group.
            return GetByKey(key) != null;
        }

        /// <summary>
        /// 是否存在Key.
        /// </summary>
        public bool IsExistCustomLangKey(string key, string groupid)
        {
            // Same existence check narrowed to one group; it asks the DAO directly and skips the
            // mapping step.
            return LanguageDao.GetDataByKey(key, groupid) != null;
        }

        /// <summary>
        /// GetByKey.
        /// </summary>
        public CustomLanguageInfo GetByKey(string key)
        {
            // Lookup by key alone, with no group filter.
            LanguageData data = LanguageDao.GetDataByKey(key);
            // No row for the key gives null; otherwise an AutoMapper copy of the row is returned.
            if (data != null)
            {
                return Mapper.Map<LanguageData, CustomLanguageInfo>(data);
            }
            return null;
        }
        /// <summary>
        ///  GetByLang
        /// </summary> 
        public IList<CustomLanguageInfo> GetByLang(string condition, string lang)
        {
            // The DAO takes the language first and the condition second, the reverse of this
            // method's parameter order.
            return LanguageDao.GetDatasByLang(lang, condition).ToList().Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }

        /// <summary>
        ///  GetByPage
        /// </summary> 
        public IList<CustomLanguageInfo> GetByPage(string condition, string sort, string order,
                                  out int total, int pageIndex = 1,
                                  int pageSize = 10, string sysGroupId = null)
        {
            // Assigned up front so the out parameter is always set; it is overwritten below from
            // the paging context.
            total = 0;
            PagingContext pagingContext = new PagingContext()
            {
                PageIndex = pageIndex,
                PageSize = pageSize
            };
            // The DAO fills pagingContext while it runs the query; the result is materialized
            // before TotalCount is read on the next line.
            var datas = LanguageDao.GetDatas(sysGroupId, condition, sort, order, pagingContext).ToList();
            total = pagingContext.TotalCount;
            return datas.Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }
        /// <summary>
        ///  GetByPage
        /// </summary> 
        public IList<CustomLanguageInfo> GetByPageByFormId(string condition, string sort, string order,
                                  out int total, int pageIndex = 1,
                                  int pageSize = 10, string formId = null)
        {
            //获取模板对象
            var formInfo = ServiceHelper.Service<FormService>().GetByVer(formId, "0");
            // customLangInfos collects the raw rows, matchedInfos the hand-built copies that are
            // paged and returned.
            List<LanguageData> customLangInfos = new List<LanguageData>();
            List<CustomLanguageInfo> matchedInfos = new List<CustomLanguageInfo>();

            // Matches two key shapes: CUSTOM_ followed by letters, an underscore and a number with
            // no leading zero, such as "CUSTOM_Title_12", or CUSTOM_ directly followed by such a
            // number, such as "CUSTOM_7". "CUSTOM_07" matches neither.
            var reg = new System.Text.RegularExpressions.Regex(@"CUSTOM_[a-zA-Z]*_[1-9]\d*|CUSTOM_[1-9]\d*");
            // Scans the whole contents of version "0" of the form, loaded just above through
            // FormService.
            var match = reg.Matches(formInfo.Contents);
            List<string> multiLanguageKeys = new List<string>();
            foreach (var m in match)
            {
                multiLanguageKeys.Add(m.ToString());
            }
            // Duplicates are removed so each key is queried once; contents holding CUSTOM_3 twice
            // and CUSTOM_Name_1 once yield two keys.
            var langKeysFromTemplate = multiLanguageKeys.Distinct().ToList();
            for (int i = 0; i < langKeysFromTemplate.Count; i++)
            {
                // One DAO call per key, filtered by condition; keys with no row are skipped and
                // are not counted in total.
                var languageInfosFromTemplate = LanguageDao.GetDatas(langKeysFromTemplate[i], condition);
                CustomLanguageInfo customLanguageInfo = new CustomLanguageInfo();
                if (languageInfosFromTemplate != null)
                {
                    // Ten fields are copied by hand rather than through the mapper, with the row's
                    // LangKey going to Key.
                    customLanguageInfo.Cn = languageInfosFromTemplate.Cn;
                    customLanguageInfo.CreateTime = languageInfosFromTemplate.CreateTime;
                    customLanguageInfo.CreatorId = languageInfosFromTemplate.CreatorId;
                    customLanguageInfo.En = languageInfosFromTemplate.En;
                    customLanguageInfo.Ja = languageInfosFromTemplate.Ja;
                    customLanguageInfo.Tw = languageInfosFromTemplate.Tw;
                    customLanguageInfo.GroupId = languageInfosFromTemplate.GroupId;
                    customLanguageInfo.Id = languageInfosFromTemplate.Id;
                    customLanguageInfo.Key = languageInfosFromTemplate.LangKey;
                    customLanguageInfo.ModifiedTime = languageInfosFromTemplate.ModifiedTime;
                    matchedInfos.Add(customLanguageInfo);
                    customLangInfos.Add(languageInfosFromTemplate);
                }
            }

            total = 0;
            // total is the number of matched entries before paging, so callers can size their
            // pager.
            total = matchedInfos.Count;
            // Paging happens in memory: pageIndex 2 with pageSize 10 skips 10 entries and returns
            // the next 10 at most.
            if (matchedInfos != null && matchedInfos.Count > 0)
            {
                //跳过前面记录，然后取当前页数据
                return matchedInfos.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
            }
            // This line is reached only when no entry matched. Every matched row is also added to
            // matchedInfos, so customLangInfos is empty here and an empty list comes back.
            return customLangInfos.Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }


        /// <summary>
        /// 获取所有自定义资源.
        /// </summary>
        public IList<CustomLanguageInfo> GetAllLanguages()
        {
            // Loads every row with no filter before mapping.
            var datas = this.LanguageDao.Select().ToList();
            if (datas == null)
            {
                return null;
            }
            return datas.Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }
        /// <summary>
        /// 获取指定分组自定义资源.
        /// </summary>
        public IList<CustomLanguageInfo> GetLanguagesByGroupId(string strGroupId)
        {
            // The group id is passed to the DAO unchanged.
            return LanguageDao.QueryByGroupId(strGroupId).ToList().Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }

        /// <summary>
        /// 获取指定编辑时间自定义资源.
        /// </summary>
        public IList<CustomLanguageInfo> GetLanguagesByModifiedTime(string modifiedTime)
        {
            // The time is passed to the DAO as a string; how it is parsed and compared is up to
            // the DAO.
            return LanguageDao.QueryByModifiedTime(modifiedTime).ToList().Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }

        /// <summary>
        /// 获取所有未被分组的自定义资源.
        /// </summary>
        public IList<CustomLanguageInfo> GetLanguagesByGroupIdIsNull()
        {
            // The same DAO call as GetLanguagesByGroupId, with null as the group to select entries
            // that have no group.
            return LanguageDao.QueryByGroupId(null).ToList().Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }

        /// <summary>
        /// Language suffixes for cache keys; each group has two cached keys per language, so
        /// clearing a group removes eight keys.
        /// </summary>
        private static readonly string[] Langs = new string[] { "zh-cn", "en", "ja", "zh-tw" };

        /// <summary>
        /// CreateCustomLangInfo.
        /// </summary>
        public void Create(CustomLanguageInfo customLanguageInfo)
        {
            // A group is required, since cache invalidation and group queries rely on it.
            if (string.IsNullOrWhiteSpace(customLanguageInfo.GroupId))
            {
                throw new Exception("Create CustomLanguageInfo.GroupId can not be null.");
            }
            // A blank id is replaced by a new GUID on the caller's object, so the caller can read
            // the id that was stored.
            if (string.IsNullOrWhiteSpace(customLanguageInfo.Id))
            {
                customLanguageInfo.Id = Guid.NewGuid().ToString();
            }
            // ModifiedTime and ModifierId are seeded from the creation values, so a new row starts
            // as last modified at its creation.
            var languageData = new LanguageData()
            {
                Id = customLanguageInfo.Id,
                LangKey = customLanguageInfo.Key,
                Cn = customLanguageInfo.Cn,
                Tw = customLanguageInfo.Tw,
                En = customLanguageInfo.En,
                Ja = customLanguageInfo.Ja,
                GroupId = customLanguageInfo.GroupId,
                CreateTime = customLanguageInfo.CreateTime,
                CreatorId = customLanguageInfo.CreatorId,
                ModifiedTime = customLanguageInfo.CreateTime,
                ModifierId = customLanguageInfo.CreatorId
            };
            LanguageDao.Insert(languageData);
            // Runs after the insert so the group's cached text is rebuilt with the new entry.
            RemoveInbizLangCache(languageData.GroupId);
        }

        /// <summary>
        /// UpdateCustomLangInfo.
        /// </summary>
        public void Update(CustomLanguageInfo customLanguageInfo)
        {
            // Same group requirement as Create.
            if (string.IsNullOrWhiteSpace(customLanguageInfo.GroupId))
            {
                throw new Exception("Update CustomLanguageInfo.GroupId can not be null.");
            }
            // An unknown id updates nothing, throws nothing and clears no cache.
            var customLanguageData = LanguageDao.GetById(customLanguageInfo.Id);
            if (customLanguageData != null)
            {
                // Kept before the group is overwritten, so the old group's cache can still be
                // cleared below.
                var oldGroupId = customLanguageData.GroupId;
                customLanguageData.LangKey = customLanguageInfo.Key;
                customLanguageData.Cn = customLanguageInfo.Cn;
                customLanguageData.Tw = customLanguageInfo.Tw;
                customLanguageData.En = customLanguageInfo.En;
                customLanguageData.Ja = customLanguageInfo.Ja;
                customLanguageData.GroupId = customLanguageInfo.GroupId;
                // Stamped with local time; the modifier id is an empty string when there is no
                // current user.
                customLanguageData.ModifiedTime = DateTime.Now;
                // Falls back to an empty string when there is no current user or it has no ID.
                customLanguageData.ModifierId = Utility.CurrentUser?.ID ?? "";
                LanguageDao.Update(customLanguageData);
                // The cache is cleared for the new group and, if the update moved the entry, for the
                // old group too.
                RemoveInbizLangCache(customLanguageData.GroupId);
                if (oldGroupId != customLanguageData.GroupId)
                {
                    RemoveInbizLangCache(oldGroupId);
                }
            }
        }

        /// <summary>
        /// For group "g1" and language "en" this removes "inbizLang-g1-en" and
        /// "inbizLang-g1-en-window".
        /// </summary>
        private static void RemoveInbizLangCache(string groupId)
        {
            foreach (var it in Langs)
            {
                Utility.FormCacheManager.Remove("inbizLang-" + groupId + "-" + it);
                Utility.FormCacheManager.Remove("inbizLang-" + groupId + "-" + it + "-window");
            }
        }

        /// <summary>
        /// DeleteCustomLangInfo.
        /// </summary>
        public void Delete(string id)
        {
            // A missing id makes this a no-op.
            var customLanguageData = LanguageDao.GetById(id);
            if (customLanguageData != null)
            {
                LanguageDao.Delete(customLanguageData);
                RemoveInbizLangCache(customLanguageData.GroupId);
            }
        }

        /// <summary>
        /// 通过主资源的key批量删除相同分组的自定义资源
        /// </summary>
        public void DeleteByKeys(IList<string> keys)
        {
            var customLanguageData = new List<LanguageData>();
            foreach (var key in keys)
            {
                // Each key is looked up without a group filter; keys with no row are skipped.
                var languageData = LanguageDao.GetDataByKey(key);
                if (languageData != null)
                {
                    customLanguageData.Add(languageData);
                    // The cache is cleared once per found entry, so a group holding several of the
                    // keys is cleared several times.
                    RemoveInbizLangCache(languageData.GroupId);
                }

            }
            // All found rows are handed to the DAO in a single delete call.
            LanguageDao.Delete(customLanguageData, true);
        }

        /// <summary>
        /// 通过分组Id批量删除
        /// </summary>
        public void DeleteByGroupId(string groupId)
        {
            // Loads the group's rows and deletes them in one call; the cache is cleared even when
            // the group had no rows.
            var customLanguageData = LanguageDao.QueryByGroupId(groupId).ToList();
            LanguageDao.Delete(customLanguageData, true);
            RemoveInbizLangCache(groupId);
        }

        /// <summary>
        ///批量添加自定义资源
        /// </summary>
        public IList<CustomLanguageInfo> BatchAddCustomResource(string[] orgArray, string[] distArray, string groupId)
        {
            if (string.IsNullOrWhiteSpace(groupId))
            {
                throw new Exception("BatchAddCustomResource groupId can not be null.");
            }
            List<CustomLanguageInfo> listCust = new List<CustomLanguageInfo>();
            List<LanguageData> customLanguageData = new List<LanguageData>();
            // Pairs orgArray and distArray by index: orgArray ["A"] with distArray ["B"] creates
            // entry B carrying A's texts in groupId.
            for (int i = 0; i < orgArray.Length; i++)
            {
                //添加key值 

                CustomLanguageInfo newInfo = this.GetByKey(orgArray[i]);

                // A fresh id keeps the copy separate from the source row; CreateTime is carried
                // over from the source.
                newInfo.Id = Guid.NewGuid().ToString();
                newInfo.Key = distArray[i];
                newInfo.GroupId = groupId;
                // Reads the current user's ID directly, with no null fallback as in Update.
                newInfo.CreatorId = Utility.CurrentUser.ID;

                var languageData = new LanguageData()
                {
                    Id = newInfo.Id,
                    LangKey = newInfo.Key,
                    Cn = newInfo.Cn,
                    Tw = newInfo.Tw,
                    En = newInfo.En,
                    Ja = newInfo.Ja,
                    GroupId = newInfo.GroupId,
                    CreateTime = newInfo.CreateTime,
                    CreatorId = newInfo.CreatorId,
                    ModifiedTime = newInfo.CreateTime,
                };
                listCust.Add(newInfo);
                customLanguageData.Add(languageData);
                // Every entry here uses the same groupId, so the same cache keys are cleared on
                // each pass.
                RemoveInbizLangCache(languageData.GroupId);
            }
            // Only an insert result of exactly 1 returns the new entries; any other result gives
            // null.
            int insertResult = LanguageDao.Insert(customLanguageData, false);
            if (insertResult != 1)
                return null;
            return listCust;
        }
        /// <summary>
        ///获取c_language总条数
        /// </summary>
        public int GetCount()
        {
            // The count is delegated to the DAO.
            return LanguageDao.GetCount();
        }

        /// <summary>
        ///获取所有未被分组的自定义资源
        /// </summary>
        public IList<CustomLanguageInfo> GetLanguagesByText()
        {
            // Returns whatever QueryByNoneGroupId yields, mapped to CustomLanguageInfo.
            var datas = this.LanguageDao.QueryByNoneGroupId().ToList();
            return datas.Select(p => Mapper.Map<LanguageData, CustomLanguageInfo>(p)).ToList();
        }
        /// <summary>
        ///通过ID数组获取成员并排序
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public IList<CustomLanguageInfo> GetLanguagesByIds(string[] ids)
        {
            // The whole list is mapped in one call, keeping the order in which the DAO returns
            // rows.
            var languages = LanguageDao.GetLanguagesByIds(ids).ToList();
            return Mapper.Map<IList<LanguageData>, IList<CustomLanguageInfo>>(languages);
        }
        /// <summary>
        /// 查询语言项
        /// </summary>
        /// <param name="cHLangText"></param>
        /// <param name="enLangText"></param>
        /// <param name="jaLangText"></param>
        /// <returns></returns>
        public CustomLanguageInfo GetLanguageInfoByLangText(string groupId, string cHLangText, string twLangText, string enLangText,
            string jaLangText)
        {
            // The current UI language is passed along with the group and the four texts; only the
            // first matching row is used.
            var curLanguage = Utility.CurrentLanguage;
            var data = this.LanguageDao.GetDatasByLang(curLanguage, groupId, cHLangText, twLangText, enLangText, jaLangText).FirstOrDefault();
            return Mapper.Map<LanguageData, CustomLanguageInfo>(data);
        }

        /// <summary>
        /// 获取最后修改时间
        /// </summary>
        /// <returns></returns>
        public string GetLastUpdateTime()
        {
            try
            {
                // Any exception from the DAO is caught and turned into an empty string, as is the
                // case of no row.
                var data = this.LanguageDao.GetDataForModifiedTime();
                if(data!=null)                
                {
                    // Formatted as year-month-day with a 24-hour time and seconds.
                    return data.ModifiedTime.ToString("yyyy-MM-dd HH:mm:ss");
                }             
                return string.Empty;
            }
            catch
            {

                return string.Empty;
            }
        }
    }
}
