/*
 * Keeps an in-memory set of language texts that merges built-in resources with user-defined
 * entries read through the language service, and projects it onto the current user's language.
 * Load() builds the merged list and dictionary once. After that, unless the cache module is local,
 * it compares a last-update time held in the shared form cache with the one the instance last saw,
 * and reloads when they differ. The add, edit and delete methods write through the service and
 * patch the in-memory copies. They then remove that shared time key, so the next read anywhere
 * fetches a fresh time. A separate per-root-group dictionary is cached for 15 minutes on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using MelvoZa.Common.Cache.CacheDependency;
using MelvoZa.Dto.Org;
using MelvoZa.Form.Common;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Package.Log;
using MelvoZa.Utilities.Extends;

namespace MelvoZa.Form.Core.Helper
{
    /// <summary>
    /// Holds the merged built-in and user-defined texts for the four languages. The loaded flag,
    /// the lists and the dictionaries belong to the instance, and every read goes through Load()
    /// first.
    /// </summary>
    public class LanguageHelper
    {
        /// <summary>
        /// Set at the end of a successful Load(); cleared only by the refresh check when the shared
        /// last-update time has moved.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Merged built-in and user-defined entries by key, rebuilt from _allLangList on each load;
        /// the edit and delete methods patch it directly.
        /// </summary>
        private Dictionary<string, LanguageModel> _allLangDict = new Dictionary<string, LanguageModel>();
        private Dictionary<string, LanguageModel> _sysLangDict = new Dictionary<string, LanguageModel>();
        /// <summary>
        /// Built-in entries followed by user-defined ones; where a key occurs twice, the
        /// de-duplication in Load() keeps the earlier entry.
        /// </summary>
        private List<LanguageModel> _allLangList = new List<LanguageModel>();
        private List<LanguageModel> _sysLangList = new List<LanguageModel>();
        private List<LanguageModel> _customLangList = new List<LanguageModel>();
        /// <summary>
        /// Static, so every instance shares this baseline while each instance keeps its own lists.
        /// It holds the newest modified time seen, formatted as "yyyy-MM-dd HH:mm:ss", or the value
        /// returned by the service.
        /// </summary>
        private static string _lastUpdateTime = string.Empty;
        private readonly ILanguageService languageService;
        /// <summary>
        /// In local cache mode the refresh branch of Load() is skipped, so an instance never
        /// re-reads entries after its first load.
        /// </summary>
        private readonly bool isLocalCache = Utility.CacheModule == "local";

        /// <summary>
        /// The locks are static, so loads, refresh checks and the built-in list build are
        /// serialized across all instances.
        /// </summary>
        private static readonly object _loadLock = new object();
        private static readonly object _refreshLock = new object();
        private static readonly object _systemLangListLock = new object();

        public LanguageHelper()
        {
            this.languageService = ServiceHelper.Service<LanguageService>();
        }

        public List<LanguageModel> SystemLangList
        {
            get
            {
                Load();
                return _sysLangList;
            }
        }

        public List<LanguageModel> AllLangList
        {
            get
            {
                Load();
                return _allLangList;
            }
        }

        public Dictionary<string, LanguageModel> AllLangDict
        {
            get
            {
                Load();
                return _allLangDict;
            }
        }

        public Dictionary<string, LanguageModel> SysLangDict
        {
            get
            {
                Load();
                return _sysLangDict;
            }
        }

        public Dictionary<string, string> AllCultureLangResources
        {
            get
            {
                var list = CurrentCultureResourceList(AllLangDict);
                if(list != null && list.Any())
                {
                    return list.ToDictionary(srModel => srModel.key, srModel => srModel.value);
                }
                return null;
            }
        }

        public Dictionary<string, string> SysCultureLangResources
        {
            get
            {
                var list = CurrentCultureResourceList(SysLangDict);
                if(list != null && list.Any())
                {
                    return list.ToDictionary(srModel => srModel.key, srModel => srModel.value);
                }
                return null;
            }
        }

        /// <summary>
        /// Picks the language column from Utility.CurrentLanguage; any value other than "zh-tw",
        /// "ja" or "en" falls back to zh_cn. A null or empty dictionary gives an empty list, never
        /// null, whereas the two properties above turn an empty result into null.
        /// </summary>
        public IList<SRModel> CurrentCultureResourceList(Dictionary<string, LanguageModel> langModelDict)
        {
            IList<SRModel> list = null;
            if(langModelDict != null && langModelDict.Count > 0)
            {
                switch(Utility.CurrentLanguage)
                {
                    case "zh-tw":
                        list = langModelDict.Select(x => new SRModel(x.Key, x.Value.zh_tw)).ToList();
                        break;

                    case "ja":
                        list = langModelDict.Select(x => new SRModel(x.Key, x.Value.ja)).ToList();
                        break;

                    case "en":
                        list = langModelDict.Select(x => new SRModel(x.Key, x.Value.en)).ToList();
                        break;

                    default:
                        list = langModelDict.Select(x => new SRModel(x.Key, x.Value.zh_cn)).ToList();
                        break;
                }
            }

            return list ?? new List<SRModel>();
        }

        /// <summary>
        /// The first call fills the lists under _loadLock with a double check, so concurrent first
        /// readers load only once. Every later call goes to the else branch and does the
        /// shared-cache time comparison instead.
        /// </summary>
        private void Load()
        {
            if(!_loaded)
            {
                lock(_loadLock)
                {
                    if(!_loaded)
                    {
                        // The built-in list is added only while _sysLangList is empty, so a reload
                        // does not append the built-in entries a second time.
                        if(_sysLangList == null || _sysLangList.Count == 0)
                        {
                            var list = GetSystemLangList();
                            if(list != null && list.Any())
                            {
                                _allLangList.AddRange(list);
                                _sysLangList = list;
                                _sysLangDict = _sysLangList.ToDictionary(x => x.key);
                            }
                        }
                        // The first load reads every user-defined entry. Later loads read only
                        // entries changed after _lastUpdateTime and put them in the merged list in
                        // place of the older user-defined copies.
                        if(_customLangList == null || _customLangList.Count == 0)
                        {
                            var list = GetAllCustomLangList("");
                            if(list != null && list.Any())
                            {
                                _allLangList.AddRange(list);
                                _customLangList = list;
                                _lastUpdateTime = list.OrderByDescending(l => l.modifiedTime).FirstOrDefault().modifiedTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        else
                        {
                            var list = GetAllCustomLangList(_lastUpdateTime);
                            if(list != null && list.Any())
                            {
                                // An entry is dropped only when the changed set has its key and
                                // that key is not a built-in one. For a built-in key the old copy
                                // stays ahead of the new one, so the Distinct below keeps the
                                // built-in entry.
                                _allLangList.RemoveAll(l => list.Any(n => n.key == l.key) && !_sysLangDict.ContainsKey(l.key));
                                _allLangList.AddRange(list);
                                _lastUpdateTime = list.OrderByDescending(l => l.modifiedTime).FirstOrDefault().modifiedTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        // Enumerable.Distinct keeps the first of each group of items that the
                        // comparer matches, so list order decides which copy survives. Items that
                        // are null or have a null key are never matched to anything.
                        _allLangList = _allLangList.Distinct(new Comparint<LanguageModel>(new EqualsComparer<LanguageModel>((x, y) =>
                        {
                            if(null == x || null == y)
                            {
                                return false;
                            }
                            if(x.key == null || y.key == null)
                            {
                                return false;
                            }
                            return x.key.Equals(y.key);
                        }))).ToList();
                        _allLangDict = _allLangList.ToDictionary(x => x.key);
                        // Without any user-defined entries no time was derived above, so the
                        // service's own last-update time becomes the baseline for later
                        // comparisons.
                        if(string.IsNullOrWhiteSpace(_lastUpdateTime))
                        {
                            _lastUpdateTime = languageService.GetLastUpdateTime();
                        }
                        // The value is added only when the key is absent, so a time already shared
                        // by another instance is left as it is. The entry expires after 10
                        // minutes.
                        if(!Utility.FormCacheManager.ContainsKey(LastTimeUpdateKey))
                        {
                            Utility.FormCacheManager.Add(LastTimeUpdateKey, _lastUpdateTime, new ExpirationCacheDependency(TimeSpan.FromMinutes(10d)));
                        }
                        _loaded = true;
                    }
                }
            }
            else
            {
                // In shared-cache mode every read after the first load takes _refreshLock and may
                // call the service, so reads are serialized.
                if(!isLocalCache)
                {
                    lock(_refreshLock)
                    {
                        var lastUpdateTime = string.Empty;
                        var cachedTime = Utility.FormCacheManager.Get(LastTimeUpdateKey);
                        // When the key has expired or was removed by an edit, the time is fetched
                        // fresh from the service and stored again for 10 minutes.
                        if(cachedTime == null)
                        {
                            lastUpdateTime = languageService.GetLastUpdateTime();
                            Utility.FormCacheManager.Remove(LastTimeUpdateKey);
                            Utility.FormCacheManager.Add(LastTimeUpdateKey, lastUpdateTime, new ExpirationCacheDependency(TimeSpan.FromMinutes(10d)));
                        }
                        else
                        {
                            lastUpdateTime = (string)cachedTime;
                        }
                        // A changed time clears the flag and re-enters Load(), which takes
                        // _loadLock while _refreshLock is still held. Because _customLangList is
                        // already filled, the reload reads only entries changed since
                        // _lastUpdateTime.
                        if(lastUpdateTime != _lastUpdateTime && _loaded)
                        {
                            _loaded = false;
                            Load();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty groupId selects the entries that have no group. A null GroupId from the
        /// service becomes "", so the models never carry a null group.
        /// </summary>
        public List<LanguageModel> GetCustomLangListByGroudId(string groupId)
        {
            IList<CustomLanguageInfo> list = new List<CustomLanguageInfo>();
            if(!string.IsNullOrEmpty(groupId))
            {
                list = languageService.GetLanguagesByGroupId(groupId);
            }
            else
            {
                list = languageService.GetLanguagesByGroupIdIsNull();
            }
            return list.Select(p => new LanguageModel
            {
                id = p.Id,
                groupId = p.GroupId ?? "",
                zh_tw = p.Tw,
                ja = p.Ja,
                key = p.Key,
                zh_cn = p.Cn,
                en = p.En,
                modifiedTime = p.ModifiedTime,
                modifierId = p.ModifierId
            }).ToList();
        }

        /// <summary>
        /// An empty time reads every user-defined entry; otherwise the string goes to the service
        /// as the modified-time filter, in the format Load() stores.
        /// </summary>
        public List<LanguageModel> GetAllCustomLangList(string ModifiedTime = "")
        {
            IList<CustomLanguageInfo> list = new List<CustomLanguageInfo>();
            if(string.IsNullOrEmpty(ModifiedTime))
            {
                list = languageService.GetAllLanguages();
            }
            else
            {
                list = languageService.GetLanguagesByModifiedTime(ModifiedTime);
            }
            return list.Select(p => new LanguageModel
            {
                id = p.Id,
                groupId = p.GroupId ?? "",
                zh_tw = p.Tw,
                ja = p.Ja,
                key = p.Key,
                zh_cn = p.Cn,
                en = p.En,
                modifiedTime = p.ModifiedTime,
                modifierId = p.ModifierId
            }).ToList();
        }

        /// <summary>
        /// Process-wide copy of the built-in entries, built once and shared by every instance.
        /// </summary>
        private static List<LanguageModel> _systemLangList = null;

        /// <summary>
        /// Built with a double check under _systemLangListLock, so concurrent callers build it only
        /// once.
        /// </summary>
        private static List<LanguageModel> GetSystemLangList()
        {
            if(_systemLangList == null)
            {
                lock(_systemLangListLock)
                {
                    if(_systemLangList == null)
                    {
                        var systemLangList = new List<LanguageModel>();

                        var zh_cn = Utility.getUserSR("zh-cn").GetResources();
                        var zh_tw = Utility.getUserSR("zh-tw").GetResources();
                        var ja = Utility.getUserSR("ja").GetResources();
                        var en = Utility.getUserSR("en").GetResources();

                        // The zh-cn resource set decides which keys exist: keys with an empty
                        // zh-cn text are skipped. The same key is then looked up in each of the
                        // other three resource sets.
                        foreach(var kv in zh_cn)
                        {
                            var key = kv.Key;
                            var cn = kv.Value;
                            if(!string.IsNullOrEmpty(cn))
                            {
                                systemLangList.Add(new LanguageModel()
                                {
                                    key = key,
                                    groupId = "system",
                                    zh_cn = cn,
                                    zh_tw = zh_tw[key],
                                    ja = ja[key],
                                    en = en[key]
                                });
                            }
                        }
                        _systemLangList = systemLangList;
                    }
                }
            }

            return _systemLangList;
        }

        /// <summary>
        /// Name of the shared-cache entry holding the last-update time, upper-cased like the
        /// per-group keys below.
        /// </summary>
        private static readonly string LastTimeUpdateKey = "alllanglasttime_formlanginit".ToUpper();

        /// <summary>
        /// On success the cached model is changed in place. The dictionary and the merged list hold
        /// the same objects, so both show the edit. A key not yet in the dictionary is only written
        /// to the service and not added here.
        /// </summary>
        public LanResult EditCustomResource(CustomLanguageInfo dy)
        {
            LanResult lr = new LanResult();
            try
            {
                // A blank ModifierId is filled from the current user before the update, or set to
                // "" when there is none.
                if(string.IsNullOrWhiteSpace(dy.ModifierId))
                {
                    dy.ModifierId = Utility.CurrentUser?.ID ?? "";
                }
                languageService.Update(dy);
                lr.Code = ResultCode.Success;
                lr.Key = dy.Key;
                if(_allLangDict.ContainsKey(dy.Key))
                {
                    var cachedModel = _allLangDict[dy.Key];
                    cachedModel.id = dy.Id;
                    cachedModel.en = dy.En;
                    cachedModel.zh_cn = dy.Cn;
                    cachedModel.key = dy.Key;
                    cachedModel.ja = dy.Ja;
                    cachedModel.zh_tw = dy.Tw;
                    cachedModel.groupId = dy.GroupId;
                    cachedModel.modifiedTime = dy.ModifiedTime;
                    cachedModel.modifierId = dy.ModifierId;
                }
                // Removing the shared time makes the next refresh check in every instance fetch a
                // new time from the service, so the others reload.
                Utility.FormCacheManager.Remove(LastTimeUpdateKey);
            }
            catch(Exception ex)
            {
                lr.Code = ResultCode.Failure;
                lr.Msg = Utility.CurrentUserSR.GetString("Global_Fail");
                // Any failure in the service call or the patching is logged and reported as
                // Failure with the localized "Global_Fail" message; nothing is thrown.
                LogManager.Error("编辑多语言:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
            }
            return lr;
        }

        public LanResult AddCustomResource(CustomLanguageInfo dy)
        {
            LanResult lr = new LanResult();
            // A key already stored by the service is refused with KeyExisted before anything is
            // written.
            if(languageService.IsExistCustomLangKey(dy.Key))
            {
                lr.Code = ResultCode.KeyExisted;
                lr.Msg = Utility.CurrentUserSR.GetString("Sys_Lan_ExistsKey");
            }
            else
            {
                try
                {
                    if(string.IsNullOrWhiteSpace(dy.ModifierId))
                    {
                        dy.ModifierId = Utility.CurrentUser?.ID ?? "";
                    }
                    languageService.Create(dy);
                    lr.Code = ResultCode.Success;
                    lr.Key = dy.Key;
                    var langModel = new LanguageModel()
                    {
                        id = dy.Id,
                        en = dy.En,
                        zh_cn = dy.Cn,
                        key = dy.Key,
                        ja = dy.Ja,
                        zh_tw = dy.Tw,
                        groupId = dy.GroupId,
                        modifiedTime = dy.ModifiedTime,
                        modifierId = Utility.CurrentUser?.ID ?? ""
                    };
                    // A stale in-memory entry with the same key is removed from both the
                    // dictionary and the list first, so Add below cannot throw on a duplicate and
                    // the list holds one copy.
                    if(_allLangDict.ContainsKey(dy.Key))
                    {
                        var oldModel = _allLangDict[dy.Key];
                        _allLangDict.Remove(dy.Key);
                        _allLangList.Remove(oldModel);
                    }
                    _allLangDict.Add(dy.Key, langModel);
                    _allLangList.Add(langModel);
                    Utility.FormCacheManager.Remove(LastTimeUpdateKey);
                }
                catch(Exception ex)
                {
                    lr.Code = ResultCode.Failure;
                    lr.Msg = Utility.CurrentUserSR.GetString("Global_Fail");
                    LogManager.Error("新增多语言:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
                }
            }
            return lr;
        }

        /// <summary>
        /// Import variant: existing keys are skipped silently, ModifierId is not defaulted, and
        /// failures are only logged, with no result returned to the caller.
        /// </summary>
        public void AddCustomResourceForImport(CustomLanguageInfo dy)
        {
            try
            {
                if(!languageService.IsExistCustomLangKey(dy.Key))
                {
                    languageService.Create(dy);
                    var langModel = new LanguageModel()
                    {
                        id = dy.Id,
                        en = dy.En,
                        zh_cn = dy.Cn,
                        key = dy.Key,
                        ja = dy.Ja,
                        zh_tw = dy.Tw,
                        groupId = dy.GroupId,
                        modifiedTime = dy.ModifiedTime,
                        modifierId = Utility.CurrentUser?.ID ?? ""
                    };
                    // The service decides whether the key is new, but an in-memory entry with that
                    // key is left in place rather than replaced.
                    if(!_allLangDict.ContainsKey(dy.Key))
                    {
                        _allLangDict.Add(dy.Key, langModel);
                        _allLangList.Add(langModel);
                    }
                    Utility.FormCacheManager.Remove(LastTimeUpdateKey);
                }
            }
            catch(Exception ex)
            {
                LogManager.Error("新增多语言:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
            }
        }

        /// <summary>
        /// The service returns the records it created. Each one whose key is not yet in memory is
        /// added, with the creator recorded as the modifier.
        /// </summary>
        public bool BatchAddCustomResource(string[] orgArray, string[] distArray, string group)
        {
            try
            {
                var list = languageService.BatchAddCustomResource(orgArray, distArray, group);
                foreach(var info in list)
                {
                    var langModel = new LanguageModel()
                    {
                        id = info.Id,
                        en = info.En,
                        zh_cn = info.Cn,
                        key = info.Key,
                        ja = info.Ja,
                        zh_tw = info.Tw,
                        groupId = info.GroupId,
                        modifiedTime = info.ModifiedTime,
                        modifierId = info.CreatorId
                    };
                    if(!_allLangDict.ContainsKey(info.Key))
                    {
                        _allLangDict.Add(info.Key, langModel);
                        _allLangList.Add(langModel);
                    }
                }
                Utility.FormCacheManager.Remove(LastTimeUpdateKey);
                return true;
            }
            catch(Exception ex)
            {
                LogManager.Error("多语言批量添加:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
                return false;
            }
        }

        /// <summary>
        /// The keys are removed from the merged dictionary whatever their source, then the list is
        /// rebuilt from the dictionary. The list therefore follows the dictionary's order and holds
        /// exactly its entries.
        /// </summary>
        public bool DeleteCustomResource(IList<string> keys)
        {
            try
            {
                languageService.DeleteByKeys(keys);
                foreach(var key in keys)
                {
                    if(_allLangDict.ContainsKey(key))
                    {
                        _allLangDict.Remove(key);
                    }
                }
                _allLangList = _allLangDict.Select(x => x.Value).ToList();
                Utility.FormCacheManager.Remove(LastTimeUpdateKey);
                return true;
            }
            catch(Exception ex)
            {
                LogManager.Error("多语言删除:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
                return false;
            }
        }

        /// <summary>
        /// Ids are first resolved to keys through the service; when none match, true is returned
        /// without deleting or touching the cache.
        /// </summary>
        public bool DeleteCustomResourceByIds(string[] ids)
        {
            try
            {
                var languages = languageService.GetLanguagesByIds(ids);
                if(languages == null || !languages.Any()) return true;
                var list = languages.Select(l => l.Key).ToList();
                languageService.DeleteByKeys(list);
                foreach(var key in list)
                {
                    if(_allLangDict.ContainsKey(key))
                    {
                        _allLangDict.Remove(key);
                    }
                }
                _allLangList = _allLangDict.Select(x => x.Value).ToList();
                Utility.FormCacheManager.Remove(LastTimeUpdateKey);
                return true;
            }
            catch(Exception ex)
            {
                LogManager.Error("多语言删除:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
                return false;
            }
        }

        /// <summary>
        /// Looks in the in-memory dictionary without the refresh check, loading only when it is
        /// empty. A miss on a key containing "CUSTOM_" goes through AllLangDict, whose Load() can
        /// pick up entries added by other instances. Other misses return null at once.
        /// </summary>
        public LanguageModel GetModelByKey(string key)
        {
            if(string.IsNullOrEmpty(key))
            {
                return null;
            }
            if(_allLangDict == null || _allLangDict.Count == 0)
            {
                Load();
            }
            if(_allLangDict.ContainsKey(key))
            {
                return _allLangDict[key];
            }
            if(key.IndexOf("CUSTOM_") > -1)
            {
                if(AllLangDict.ContainsKey(key))
                {
                    return AllLangDict[key];
                }
            }
            return null;
        }

        /// <summary>
        /// A null model gives an empty string. An empty langType means the current language, and an
        /// unknown code falls back to zh_cn.
        /// </summary>
        public string GetLangValue(LanguageModel model, string langType = "")
        {
            if(model == null)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(langType))
            {
                langType = Utility.CurrentLanguage;
            }
            switch(langType)
            {
                case "zh-tw":
                    return model.zh_tw;

                case "ja":
                    return model.ja;

                case "en":
                    return model.en;

                default:
                    return model.zh_cn;
            }
        }

        /// <summary>
        /// An unknown key is returned as is, so callers show the key itself instead of an empty
        /// text.
        /// </summary>
        public string GetCultureLangValue(string key, string langType = "")
        {
            var model = GetModelByKey(key);
            if(model == null)
            {
                return key;
            }
            return GetLangValue(model, langType);
        }

        /// <summary>
        /// The cache stores the LanguageModel dictionary rather than texts, so one entry serves
        /// every language and the projection runs on each call. Edits clear only the last-update
        /// key, so this entry is used until its 15 minutes run out.
        /// </summary>
        public Dictionary<string, string> GetAllLangDictByGroupId(string rootGroupId)
        {
            object oAllLang = Utility.FormCacheManager.Get(string.Format("rootgroupid_{0}_formlanginit", rootGroupId).ToUpper());
            Dictionary<string, LanguageModel> allLangDict;
            if (oAllLang == null)
            {
                List<LanguageModel> allLang = new List<LanguageModel>();

                var sysLang = SystemLangList;
                var customLang = GetCustomLangListByGroudId(rootGroupId);
                var allcustomLang = GetCustomLangListByGroudId(null);

                // Shared groups' entries go in first, then built-in, then the root group's own,
                // then ungrouped ones. Distinct keeps the first per key, so an entry from a shared
                // group wins over a built-in one with the same key.
                var shareGroup = ServiceHelper.Service<FormGroupService>().GetShareFormGroupInfos(rootGroupId, false);
                foreach (var item in shareGroup)
                {
                    allLang.AddRange(GetCustomLangListByGroudId(item.Id));
                }

                allLang.AddRange(sysLang);
                allLang.AddRange(customLang);
                allLang.AddRange(allcustomLang);
                try
                {
                    allLangDict = allLang.Distinct(new Comparint<LanguageModel>(new EqualsComparer<LanguageModel>((x, y) =>
                    {
                    if (null == x || null == y)
                    {
                        return false;
                    }
                    return x.key.Equals(y.key);
                }))).ToList().ToDictionary(x => x.key);
                    // When another request has already stored an entry under this key, the
                    // dictionary built here is returned but not cached.
                    if (!Utility.FormCacheManager.ContainsKey(string.Format("rootgroupid_{0}_formlanginit", rootGroupId).ToUpper()))
                {
                        Utility.FormCacheManager.Add(string.Format("rootgroupid_{0}_formlanginit", rootGroupId).ToUpper(), allLangDict,
                            new ExpirationCacheDependency(TimeSpan.FromMinutes(15d)));
                }
                return CurrentCultureResourceList(allLangDict).ToDictionary(srModel => srModel.key, srModel => srModel.value);
            }
            catch (Exception ex)
            {
                    LogManager.Error("加载表单多语言:", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace, null);
                return new Dictionary<string, string>();
            }
            }
            else
            {
                var cachedLangDict = (Dictionary<string, LanguageModel>)oAllLang;
                return CurrentCultureResourceList(cachedLangDict).ToDictionary(srModel => srModel.key, srModel => srModel.value);
            }
        }
    }

    /// <summary>
    /// One key with its text in each of the four languages, plus its group and the last
    /// modification details.
    /// </summary>
    public class LanguageModel
    {
        public string id { get; set; }

        public string key { get; set; }

        public string zh_cn { get; set; }

        public string zh_tw { get; set; }

        public string en { get; set; }

        public string ja { get; set; }

        public string groupId { get; set; }

        public DateTime modifiedTime { get; set; }

        public string modifierId { get; set; }
    }

    /// <summary>
    /// Key and text pair for a single language, produced by CurrentCultureResourceList().
    /// </summary>
    public class SRModel
    {
        public SRModel(string _key, string _v)
        {
            key = _key;
            value = _v;
        }

        public string key { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// Outcome of a single add or edit: the code, the key on success, and a localized message on
    /// failure or on a duplicate key.
    /// </summary>
    public class LanResult
    {
        public ResultCode Code { get; set; }

        public string Key { get; set; }

        public string Msg { get; set; }
    }
}
