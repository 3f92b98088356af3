/*
 * Follows a form through its versions. Edits are made to the develop copy, version "0", and then
 * published, listed, put online, checked out and deleted through Forms, while Settings holds the
 * per-version rows. Design replaces the develop layout with the given controls and clears FormInfo
 * before saving, and ControlIds sorts control ids so layouts compare regardless of order. A mobile
 * form imported from the PC form follows the same version numbers, so actions on either one show
 * up on the other.
 */
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json.Linq;
using Xunit;
using static MelvoZa.Form.Core.Tests.FormDesignTests;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class FormVersionTests
    {
        private static void Design(string formId, params string[] controls)
        {
            var develop = Forms.GetByVer(formId, "0");
            develop.Contents = Make.Layout(controls);
            develop.FormInfo = null;
            Forms.Update(develop);
        }

        private static string[] ControlIds(FormDTO dto)
        {
            return dto.FormInfo.GetControls().Select(c => c.Id).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void VersionsArePublishedListedCheckedOutPutOnlineAndDeleted()
        {
            var form = Make.Form();
            var mobile = ImportMobile(form);
            Design(form.Id, Make.Box("titleBox", "title"), Make.Box("codeBox", "code"));

            // Publishing with an empty remark raises FormVer from 1 to 2 with the remark v2. It
            // copies the develop layout into the current form and moves the mobile form to version
            // 2 as well.
            Forms.PublishFormVersion(form.Id, "");
            var current = Forms.Get(form.Id);
            Assert.Equal(2, current.FormVer);
            Assert.Equal("v2", current.VerRemark);
            Assert.Equal(new[] { "codeBox", "titleBox" }, ControlIds(current));
            Assert.Equal(2, Forms.formDao.GetById(mobile.Id).FormVer);
            // Publishing the mobile form with the remark third creates version 3, which is listed
            // below as publishonline.
            Forms.PublishFormVersion(mobile.Id, "third");
            Assert.Equal(3, Forms.GetMaxSettingVer(form.Id));

            // The list starts with the develop row, then has one row per published version; the
            // order of the published rows is not relied on.
            var list = JArray.FromObject(Forms.GetFormVersionList(form.Id, "", "", "", null));
            Assert.Equal("develop", (string)list[0]["formVerType"]);
            Assert.Equal(new[] { "1 publish v1", "2 publish v2", "3 publishonline third" },
                list.Skip(1).Select(i => i["formVer"] + " " + i["formVerType"] + " " + i["verRemark"]).OrderBy(s => s));
            Assert.All(list, i => Assert.Equal("Administrator", (string)i["userName"]));

            // Putting version 1 online restores its controls, remarkBox and titleBox, and sets the
            // mobile form back to version 1.
            Forms.OnlineFormVersion(form.Id, 1);
            Assert.Equal(new[] { "remarkBox", "titleBox" }, ControlIds(Forms.Get(form.Id)));
            Assert.Equal(1, Forms.formDao.GetById(mobile.Id).FormVer);

            Design(form.Id, Make.Box("noteBox", "note"));
            // Checkout copies version 2 into the develop row, replacing the noteBox design, and
            // leaves the online version at 1.
            Forms.CheckoutFormVersion(form.Id, 2);
            Assert.Equal(new[] { "codeBox", "titleBox" }, ControlIds(Forms.GetByVer(form.Id, "0")));
            Assert.Equal(1, Forms.Get(form.Id).FormVer);

            Forms.DeleteFormVersion(form.Id, 3);
            Assert.False(Settings.IsExistFormVersion(form.Id, 3));
        }

        [Fact]
        public void VersionJobsRefuseAnUnknownForm()
        {
            var unknown = Make.Unique("noform");
            // Each version operation throws for an unknown form instead of returning.
            Assert.Throws<Exception>(() => Forms.PublishFormVersion(unknown, ""));
            Assert.Throws<Exception>(() => Forms.GetFormVersionList(unknown, "", "", "", null));
            Assert.Throws<Exception>(() => Forms.CheckoutFormVersion(unknown, 1));
            Assert.Throws<Exception>(() => Forms.OnlineFormVersion(unknown, 1));
            Assert.Throws<Exception>(() => Forms.DeleteFormVersion(unknown, 1));
        }

        [Fact]
        public void TheVersionListShowsTheTimeOnA24HourClock()
        {
            var form = Make.Form();
            var first = Settings.GetDataByFormIdAndFormVer(form.Id, 1);
            // An afternoon hour checks that the list formats times on a 24-hour clock.
            first.CreateTime = new DateTime(2024, 1, 2, 13, 5, 6);
            Settings.Update(first);
            var item = JArray.FromObject(Forms.GetFormVersionList(form.Id, "", "", "", null)).First(i => (int)i["formVer"] == 1);
            Assert.Equal("2024-01-02 13:05:06", (string)item["updateTime"]);
        }

        [Fact]
        public void ResourcesGoToTheFormTheDevelopRowAndTheCurrentVersion()
        {
            var form = Make.Form();
            Forms.PublishFormVersion(form.Id, "");
            // Resources are written to the form and to the develop row, while the published
            // version 1 keeps null.
            Forms.UpdateResourcesById(form.Id, "{\"k\":\"v\"}");
            Assert.Equal("{\"k\":\"v\"}", Forms.Get(form.Id).Resources);
            Assert.Equal("{\"k\":\"v\"}", Settings.GetDevelopVerDataByFormId(form.Id).Resources);
            Assert.Null(Settings.GetDataByFormIdAndFormVer(form.Id, 1).Resources);
        }
    }
}
