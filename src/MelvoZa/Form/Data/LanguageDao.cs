using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvoZa.Form.Data
{
    public interface ILanguageDao : IBaseServiceDao<LanguageTable, LanguageData>
    {
        LanguageData GetDataByKey(string key);

        LanguageData GetDataByKey(string key, string groupId);

        IEnumerable<LanguageData> GetDatasByLang(string lang, string condition);

        IEnumerable<LanguageData> GetDatasByLang(string lang, string groupId, string cn, string tw, string en, string ja);

        IEnumerable<LanguageData> GetDatas(string groupId, string condition, string sort, string order, PagingContext pagingContext);

        LanguageData GetDatas(string langKey, string condition);

        IEnumerable<LanguageData> QueryByGroupId(string groupId);

        IEnumerable<LanguageData> QueryByModifiedTime(string modifiedTime);

        IEnumerable<LanguageData> QueryByNoneGroupId();

        IEnumerable<LanguageData> GetLanguagesByIds(string[] ids);

        int GetCount();

        LanguageData GetDataForModifiedTime();
    }

    /// <summary>
    /// Custom language entries (c_language). A language code (zh-cn, zh-tw, en, ja) selects the text column
    /// Cn, Tw, En or Ja; an unknown code selects Cn.
    /// </summary>
    public class LanguageDao : BaseServiceDao<LanguageTable, LanguageData>, ILanguageDao
    {
        private static readonly string[] Languages = { "zh-cn", "zh-tw", "en", "ja" };

        private static readonly string[] Texts = { "Cn", "Tw", "En", "Ja" };

        private const string NoGroup = "COALESCE(`GroupId`, '') = ''";

        private static readonly string Matches = "(" + string.Join(" OR ", Texts.Prepend("LangKey").Select(c => Contains(c, "condition"))) + ")";

        public LanguageData GetDataByKey(string key)
        {
            return Query("`LangKey` = @key", new { key }).FirstOrDefault();
        }

        public LanguageData GetDataByKey(string key, string groupId)
        {
            return Query("`LangKey` = @key AND `GroupId` <=> @groupId", new { key, groupId }).FirstOrDefault();
        }

        public IEnumerable<LanguageData> GetDatasByLang(string lang, string condition)
        {
            return Query(If(condition, Contains(Texts[Language(lang)], "condition")), new { condition });
        }

        public IEnumerable<LanguageData> GetDatasByLang(string lang, string groupId, string cn, string tw, string en, string ja)
        {
            int i = Language(lang);
            return Query("`GroupId` <=> @groupId AND " + Escape(Texts[i]) + " = @text", new { groupId, text = new[] { cn, tw, en, ja }[i] });
        }

        /// <summary>
        /// Entries of the group (all when null), whose key or a text contains the condition when one is given.
        /// </summary>
        public IEnumerable<LanguageData> GetDatas(string groupId, string condition, string sort, string order, PagingContext pagingContext)
        {
            return Query(Where(If(groupId, "`GroupId` = @groupId"), If(condition, Matches)), new { groupId, condition }, OrderBy(sort, order), pagingContext);
        }

        public LanguageData GetDatas(string langKey, string condition)
        {
            return Query(Where("`LangKey` = @langKey", If(condition, Matches)), new { langKey, condition }).FirstOrDefault();
        }

        /// <summary>
        /// Entries of the group; a null or empty id selects the entries without a group.
        /// </summary>
        public IEnumerable<LanguageData> QueryByGroupId(string groupId)
        {
            return Query(string.IsNullOrEmpty(groupId) ? NoGroup : "`GroupId` = @groupId", new { groupId });
        }

        /// <summary>
        /// Entries modified after the given "yyyy-MM-dd HH:mm:ss" time; all when it is empty.
        /// </summary>
        public IEnumerable<LanguageData> QueryByModifiedTime(string modifiedTime)
        {
            return Query(If(modifiedTime, "`ModifiedTime` > @modifiedTime"), new { modifiedTime });
        }

        public IEnumerable<LanguageData> QueryByNoneGroupId()
        {
            return Query(NoGroup, null, "`LangKey`, `Id`");
        }

        /// <summary>
        /// The entries with those ids, in the order of the ids.
        /// </summary>
        public IEnumerable<LanguageData> GetLanguagesByIds(string[] ids)
        {
            return Query("`Id` IN @ids", new { ids }).OrderBy(d => Array.IndexOf(ids, d.Id)).ToList();
        }

        public int GetCount()
        {
            return Count(null);
        }

        public LanguageData GetDataForModifiedTime()
        {
            return Query("`ModifiedTime` = (SELECT MAX(`ModifiedTime`)" + From(null) + ")", null).FirstOrDefault();
        }

        private static int Language(string lang)
        {
            return Math.Max(0, Array.IndexOf(Languages, (lang ?? string.Empty).ToLower()));
        }
    }
}
