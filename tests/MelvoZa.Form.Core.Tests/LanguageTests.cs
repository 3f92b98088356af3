/*
 * Covers custom language texts and built-in resource strings. LanguageHelper adds, edits, deletes
 * and translates custom keys and caches them, while LanguageService reads the stored rows by key,
 * id, group, page and form. Key builds unique keys from the clock and a counter, Entry fills all
 * four languages from one text plus a language suffix, and InLanguage switches Startup.Language
 * for a single read. Each test uses its own group, so its searches count only its own entries.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class LanguageTests
    {
        private static LanguageHelper Helper => ServiceHelper.Service<LanguageHelper>();
        private static LanguageService Service => ServiceHelper.Service<LanguageService>();

        private static int _n;

        /// <summary>
        /// Ticks alone can repeat when calls come quickly, so the interlocked counter keeps keys
        /// distinct, even across threads.
        /// </summary>
        private static string Key() => "CUSTOM_T_1" + DateTime.Now.Ticks + Interlocked.Increment(ref _n);

        private static CustomLanguageInfo Entry(string key, string groupId, string text) => new CustomLanguageInfo
        {
            Key = key, GroupId = groupId, Cn = text + "-cn", Tw = text + "-tw", En = text + "-en", Ja = text + "-ja", CreateTime = DateTime.Now
        };

        private static T InLanguage<T>(string lang, Func<T> read)
        {
            // Restoring zh-cn in the finally block means a failing read cannot leave another
            // language set for later tests.
            Startup.Language = lang;
            try { return read(); }
            finally { Startup.Language = "zh-cn"; }
        }

        [Fact]
        public void CustomTextsAreAddedTranslatedEditedAndDeleted()
        {
            Startup.SignIn("admin");
            // The built-in Global_Fail text is the same from the shared helper and from a new
            // instance.
            Assert.Equal("Operation failed", Helper.AllLangDict["Global_Fail"].en);
            Assert.Equal("Operation failed", new LanguageHelper().AllLangDict["Global_Fail"].en);
            var group = Make.Group().Id;
            var key = Key();
            var added = Helper.AddCustomResource(Entry(key, group, "hello"));
            Assert.Equal(ResultCode.Success, added.Code);
            Assert.Equal(key, added.Key);

            // The current language picks the column: zh-cn by default, then zh-tw, ja and en-us. A
            // missing key comes back unchanged.
            Assert.Equal("hello-cn", Helper.GetCultureLangValue(key));
            Assert.Equal("hello-tw", InLanguage("zh-tw", () => Helper.GetCultureLangValue(key)));
            Assert.Equal("hello-ja", InLanguage("ja", () => Helper.GetCultureLangValue(key)));
            Assert.Equal("hello-en", InLanguage("en-us", () => Helper.GetCultureLangValue(key)));
            Assert.Equal("Operation failed", InLanguage("en", () => Helper.GetCultureLangValue("Global_Fail")));
            Assert.Equal("操作失败", Helper.GetCultureLangValue("Global_Fail"));
            // The second argument overrides the current language.
            Assert.Equal("操作失敗", Helper.GetCultureLangValue("Global_Fail", "zh-tw"));
            Assert.Equal("NO_SUCH_KEY", Helper.GetCultureLangValue("NO_SUCH_KEY"));

            // Adding a key that already exists returns KeyExisted, with the message in the current
            // language, English here.
            var again = InLanguage("en", () => Helper.AddCustomResource(Entry(key, group, "other")));
            Assert.Equal(ResultCode.KeyExisted, again.Code);
            Assert.Equal("The language key already exists", again.Msg);

            var stored = Service.GetByKey(key);
            var edit = Entry(key, group, "bye");
            // An edit must carry the stored Id; the edit at the end of the test, which has only a
            // key, fails.
            edit.Id = stored.Id;
            Assert.Equal(ResultCode.Success, Helper.EditCustomResource(edit).Code);
            Assert.Equal("bye-ja", Helper.GetCultureLangValue(key, "ja"));
            Assert.Equal("bye-en", Service.GetByKey(key).En);

            // The group dictionary holds the group's custom keys in the current language, together
            // with the built-in keys.
            var dict = Helper.GetAllLangDictByGroupId(group);
            Assert.Equal("bye-cn", dict[key]);
            Assert.Equal("操作失败", dict["Global_Fail"]);

            Assert.True(Helper.DeleteCustomResource(new[] { key }));
            Assert.Null(Service.GetByKey(key));
            // After deletion, the key translates to itself.
            Assert.Equal(key, Helper.GetCultureLangValue(key));
            Assert.Equal(ResultCode.Failure, Helper.EditCustomResource(new CustomLanguageInfo { Key = key }).Code);
        }

        [Fact]
        public void BatchAddStoresTheIdItCachesAndDeleteByIdsRemovesIt()
        {
            Startup.SignIn("admin");
            var group = Make.Group().Id;
            var source = Key();
            Helper.AddCustomResource(Entry(source, group, "src"));
            var copy = Key();

            // Copies the source entry to the new key in the group. The cached id must match the
            // stored row, so edits made through it reach the database.
            Assert.True(Helper.BatchAddCustomResource(new[] { source }, new[] { copy }, group));
            var stored = Service.GetByKey(copy);
            Assert.Equal("src-ja", stored.Ja);
            Assert.Equal(stored.Id, Helper.GetModelByKey(copy).id);

            var edit = Entry(copy, group, "edited");
            edit.Id = Helper.GetModelByKey(copy).id;
            Helper.EditCustomResource(edit);
            Assert.Equal("edited-cn", Service.GetByKey(copy).Cn);

            // A source key that does not exist makes the batch return false.
            Assert.False(Helper.BatchAddCustomResource(new[] { "NO_SUCH_KEY" }, new[] { Key() }, group));
            Assert.True(Helper.DeleteCustomResourceByIds(new[] { stored.Id, Service.GetByKey(source).Id }));
            Assert.Null(Service.GetByKey(copy));
            Assert.Null(Service.GetByKey(source));
            // Deleting ids that do not exist still returns true.
            Assert.True(Helper.DeleteCustomResourceByIds(new[] { "no-such-id" }));
        }

        [Fact]
        public void ServicePagesAndSearchesEntries()
        {
            Startup.SignIn("admin");
            var group = Make.Group().Id;
            var word = Make.Unique("w");
            var keys = Enumerable.Range(0, 3).Select(i => Key()).ToArray();
            foreach (var key in keys)
                Helper.AddCustomResource(Entry(key, group, word + key));

            int total;
            // The three keys sort in creation order, so page 2 of size 2, sorted by LangKey
            // descending, holds only keys[0].
            var page = Service.GetByPage(word, "LangKey", "desc", out total, 2, 2, group);
            Assert.Equal(3, total);
            Assert.Equal(keys[0], Assert.Single(page).Key);
            Assert.Equal(3, Service.GetByPage(null, null, null, out total, 1, 10, group).Count);

            // GetByLang matches text only in the given language's column.
            Assert.Equal(keys[1], Assert.Single(Service.GetByLang(word + keys[1] + "-ja", "ja")).Key);
            Assert.Empty(Service.GetByLang(word + keys[1] + "-ja", "en"));
            Assert.Equal(3, Service.GetLanguagesByGroupId(group).Count);
            // Results follow the order of the ids passed in.
            Assert.Equal(new[] { keys[2], keys[0] }, Service.GetLanguagesByIds(new[] { Service.GetByKey(keys[2]).Id, Service.GetByKey(keys[0]).Id }).Select(l => l.Key));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", Service.GetLastUpdateTime());

            var dto = Program.ExampleForm(group, Make.Unique("t_"), Startup.Directory.GetUserByAccount("admin").ID);
            // One field is renamed to keys[1] and the other to keys[1] plus CUSTOM_0. The page by
            // form finds only the one custom entry that exists.
            dto.Contents = dto.Contents.Replace("\"Name\":\"title\"", "\"Name\":\"" + keys[1] + "\"").Replace("\"Name\":\"remark\"", "\"Name\":\"" + keys[1] + " CUSTOM_0\"");
            dto.Id = Make.Unique("f");
            var form = FormApi.CreateForm(dto);
            var byForm = Service.GetByPageByFormId(null, null, null, out total, 1, 10, form.Id);
            Assert.Equal(1, total);
            Assert.Equal(word + keys[1] + "-tw", Assert.Single(byForm).Tw);
            Assert.Empty(Service.GetByPageByFormId("nothing-like-this", null, null, out total, 1, 10, form.Id));

            Helper.DeleteCustomResource(keys);
        }

        [Fact]
        public void BuiltInTextsFollowTheUsersLanguage()
        {
            // zh-cn is the default, jp is read as Japanese, the unknown code fr falls back to
            // Chinese, and a missing name comes back unchanged.
            Assert.Equal("操作失败", Utility.CurrentUserSR.GetString("Global_Fail"));
            Assert.Equal("該語言鍵已存在", InLanguage("zh-tw", () => Utility.CurrentUserSR.GetString("Sys_Lan_ExistsKey")));
            Assert.Equal("操作に失敗しました", InLanguage("jp", () => Utility.CurrentUserSR.GetString("Global_Fail")));
            Assert.Equal("Operation failed", Utility.getUserSR("en-us").GetString("Global_Fail"));
            Assert.Equal("操作失败", Utility.getUserSR("fr").GetString("Global_Fail"));
            Assert.Equal("No_Such_Name", Utility.getUserSR("ja").GetString("No_Such_Name"));
            // zh_tw with an underscore is accepted, and both languages hold the same resource
            // names.
            Assert.Equal(Utility.getUserSR("zh-cn").GetResources().Keys, Utility.getUserSR("zh_tw").GetResources().Keys);
        }
    }
}
