/*
 * Covers a form design's life: creation, deletion, publish toggling, PC-to-mobile sync, import,
 * and developer forms taken from a master form. A form has setting rows at versions 0 and 1. The
 * row its FormSettingId points at keeps the published content, while the develop row (version 0)
 * holds edits. A mobile form shares its PC form's FormSettingId, and its layout is also kept in
 * MbContents.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.Data;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class FormDesignTests
    {
        internal static FormService Forms => ServiceHelper.FormService;
        internal static FormSettingDao Settings => ServiceHelper.Service<FormSettingDao>();

        /// <summary>The mobile form of a PC form, imported onto its setting row.</summary>
        internal static FormDTO ImportMobile(FormInfo form)
        {
            var mobile = Make.Dto(form.GroupId);
            mobile.PageType = PageType.Mobile;
            // Sharing the setting id is what binds the mobile form to the PC form. CreateForImport
            // returns null for a mobile form whose setting row does not exist.
            mobile.FormSettingId = form.FormSettingId;
            mobile.ModifiedTime = DateTime.Now;
            Forms.CreateForImport(null, mobile);
            return mobile;
        }

        /// <summary>
        /// The returned id is compared with the clock in yyMMddHHmmss form. Waiting for a fresh
        /// second before the call, and for the next second after it, keeps any later time-based id
        /// from equalling this one.
        /// </summary>
        private static string InASecondOfItsOwn(Func<string> createWithTimeId)
        {
            var second = DateTime.Now.ToString("yyMMddHHmmss");
            SpinWait.SpinUntil(() => DateTime.Now.ToString("yyMMddHHmmss") != second);
            var id = createWithTimeId();
            SpinWait.SpinUntil(() => DateTime.Now.ToString("yyMMddHHmmss") != id);
            return id;
        }

        /// <summary>
        /// Lower-cased and sorted, so neither the creation order nor the column casing affects
        /// comparisons.
        /// </summary>
        private static string[] Columns(string table)
        {
            return DbHelper.DbApi("edoc2v5").GetTableFields(table).Select(f => f.Name.ToLower()).OrderBy(n => n).ToArray();
        }

        private static FormSettingData Develop(string formId)
        {
            return Settings.GetDevelopVerDataByFormId(formId);
        }

        [Fact]
        public void CreateFormStoresTheFormAndItsTableAndDeleteRenamesTheTable()
        {
            var dto = Make.Dto();
            var info = FormApi.CreateForm(dto);
            FormHelper.AddFormFields(Forms.Get(info.Id));

            Assert.Equal(dto.Id, info.Id);
            // Columns are title and remark from the example layout plus the five standard columns.
            Assert.Equal(new[] { "createid", "createtime", "id", "modifiedtime", "remark", "title", "updateid" }, Columns(dto.TableName));
            Assert.Equal(new[] { 0, 1 }, Settings.GetDataByFormId(info.Id, "", null, null, null, null).Select(s => s.FormVer).OrderBy(v => v));
            Assert.Equal(info.FormSettingId, Forms.Get(info.Id).FormSettingId);
            // The name check ignores case, so "example FORM" matches "Example form".
            Assert.True(Forms.IsExist(dto.GroupId, "example FORM"));
            Assert.False(Forms.IsExist(dto.GroupId, "another form"));
            Assert.True(Forms.IsExistTable("edoc2v5", dto.TableName));

            // Deleting with "true" removes the form and its setting rows, and renames the table
            // with a "_" suffix instead of dropping it. Two log entries are written, with types 16
            // and 64.
            Assert.True(FormApi.DeleteForm(info.Id, "true"));
            Assert.Null(Forms.Get(info.Id));
            Assert.Empty(Settings.GetDataByFormId(info.Id, "", null, null, null, null));
            Assert.False(Forms.IsExistTable("edoc2v5", dto.TableName));
            Assert.Contains(DbHelper.DbApi("edoc2v5").GetDbTables(), t => t.StartsWith(dto.TableName + "_"));
            long total;
            var logs = ServiceHelper.OperationLogService.Search(new OptLogEsSearchModel { FormId = info.Id }, out total);
            Assert.Equal(new[] { 16, 64 }, logs.Select(l => l.OptType).OrderBy(t => t));
        }

        [Fact]
        public void CreateDeleteAndToggleRefuseWhatTheyCannotDo()
        {
            var dto = Make.Dto();
            // An empty name makes creation return null. Note that IsExist reports true for an
            // unknown group.
            dto.FormName = "";
            Assert.Null(FormApi.CreateForm(dto));
            Assert.True(Forms.IsExist(Make.Unique("nogroup"), "Example form"));
            Assert.False(Forms.Delete(null, Make.Unique("noform")));
            Assert.False(Forms.TogglePublish(Make.Unique("noform")));

            var info = Make.Form();
            // DeleteList succeeds even when one id is unknown, and this call leaves the table in
            // place.
            Assert.True(Forms.DeleteList(null, new[] { info.Id, Make.Unique("noform") }));
            Assert.Null(Forms.Get(info.Id));
            Assert.True(Forms.IsExistTable("edoc2v5", info.TableName));
        }

        [Fact]
        public void TogglePublishFlipsTheFormAndItsMobileForm()
        {
            var form = Make.Form();
            var mobile = ImportMobile(form);

            // The first toggle moves the PC form, its mobile form and the setting row to Origin,
            // and the second toggle moves the form back to Published.
            Assert.True(Forms.TogglePublish(form.Id));
            Assert.Equal(PublishStatus.Origin, Forms.formDao.GetById(form.Id).PublishStatus);
            Assert.Equal(PublishStatus.Origin, Forms.formDao.GetById(mobile.Id).PublishStatus);
            Assert.Equal(PublishStatus.Origin, Settings.GetById(form.FormSettingId).PublishStatus);
            Assert.True(Forms.TogglePublish(form.Id));
            Assert.Equal(PublishStatus.Published, Forms.formDao.GetById(form.Id).PublishStatus);
        }

        [Fact]
        public void SyncCreatesTheMobileFormFromTheDevelopVersion()
        {
            var dto = Make.Dto();
            // The created form carries "published". Only its develop version is then changed to
            // "developed" with a new layout.
            dto.ChartTheme = "published";
            var form = Forms.Create(dto);
            var develop = Forms.GetByVer(form.Id, "0");
            develop.ChartTheme = "developed";
            develop.Contents = Make.Layout(Make.Box("titleBox", "title"), Make.Box("codeBox", "code"));
            develop.FormInfo = null;
            Forms.Update(develop);

            // The mobile form is built from the develop version's controls. Only the develop row's
            // MbContents takes the new theme, while the published setting row keeps "published".
            var mobileId = InASecondOfItsOwn(() => Forms.SyncOtherTerminalForm(form.Id));
            var mobile = Forms.GetByVer(mobileId, "0");
            Assert.Equal(PageType.Mobile, mobile.PageType);
            Assert.Equal(form.Id, Forms.GetPcFormIdBySettingId(Forms.formDao.GetById(mobileId).FormSettingId));
            Assert.Equal(new[] { "codeBox", "titleBox" }, mobile.FormInfo.GetControls().Select(c => c.Id).OrderBy(i => i));
            Assert.Equal("developed", (string)JObject.Parse(Develop(form.Id).MbContents)["ChartTheme"]);
            Assert.Equal("published", (string)JObject.Parse(Settings.GetById(form.FormSettingId).MbContents)["ChartTheme"]);
            // With false, a form that has no mobile form yields "".
            Assert.Equal(string.Empty, Forms.SyncOtherTerminalForm(Make.Form().Id, false));

            var pcDevelop = Forms.GetByVer(form.Id, "0");
            pcDevelop.Contents = Make.Layout(Make.Box("titleBox", "title"), Make.Box("noteBox", "note"));
            pcDevelop.FormInfo = null;
            Forms.Update(pcDevelop);
            // A later sync reuses the same mobile form and copies the new develop controls onto
            // it.
            Assert.Equal(mobileId, Forms.SyncOtherTerminalForm(form.Id));
            Assert.Equal(new[] { "noteBox", "titleBox" }, Forms.GetByVer(mobileId, "0").FormInfo.GetControls().Select(c => c.Id).OrderBy(i => i));
        }

        [Fact]
        public void AMissingSettingRowIsWrittenWhenTheFormIsRead()
        {
            var form = FormApi.CreateForm(Make.Dto());
            // Deleting every setting row shows that reading the form rewrites the rows, including
            // the develop version with its two controls.
            Settings.Delete(Settings.GetDataByFormId(form.Id, "", null, null, null, null), false);

            Assert.Equal("Example form", Forms.Get(form.Id).FormName);
            Assert.NotNull(Settings.GetById(form.FormSettingId));
            Assert.Equal(2, Forms.GetByVer(form.Id, "0").FormInfo.GetControls().Count);
            Assert.NotNull(Develop(form.Id));
        }

        [Fact]
        public void ImportWritesThePcFormThenItsMobileForm()
        {
            // "old42" is passed as the old id, so the "old42/list" source becomes the new id +
            // "/list". Connection key "1" is stored as "edoc2v5", an empty primary key as "Id",
            // and the version as 1.
            var dto = Make.Dto(contents: Make.Layout(Make.Box("titleBox", "title", extra: ",{\"id\":\"source\",\"value\":\"old42/list\"}")));
            dto.ConnStringKey = "1";
            dto.PrimaryKey = "";
            dto.CreateTime = DateTime.Now;
            dto.ModifiedTime = DateTime.Now;
            var pc = Forms.CreateForImport(null, dto, "old42");

            var stored = Forms.Get(pc.Id);
            Assert.Equal("edoc2v5", stored.ConnStringKey);
            Assert.Equal("Id", stored.PrimaryKey);
            Assert.Equal(1, stored.FormVer);
            Assert.Equal(dto.Id + "/list", stored.FormInfo.GetControls()[0].GetPropertyInfo("source").value);

            var mobile = Make.Dto(dto.GroupId, Make.Layout(Make.Box("titleBox", "title")));
            mobile.PageType = PageType.Mobile;
            mobile.FormSettingId = Make.Unique("nosetting");
            Assert.Null(Forms.CreateForImport(null, mobile));
            mobile.FormSettingId = dto.FormSettingId;
            Assert.NotNull(Forms.CreateForImport(null, mobile));
            Assert.Contains("titleBox", Settings.GetById(dto.FormSettingId).MbContents);

            // Re-importing replaces the name and the layout of the stored PC form.
            dto.FormName = "Imported again";
            dto.FormInfo = null;
            dto.Contents = Make.Layout(Make.Box("titleBox", "title"), Make.Box("codeBox", "code"));
            Forms.UpdateForImport(null, dto);
            stored = Forms.Get(pc.Id);
            Assert.Equal("Imported again", stored.FormName);
            Assert.Equal(2, stored.FormInfo.GetControls().Count);
        }

        [Fact]
        public void DeveloperFormsTakeTheMasterControlsTheyAskFor()
        {
            // The grid's config maps keys a, b and c to the fields x, y and ID.
            var grid = Make.Box("gridBox", "", "edoc2ListGrid", ",{\"id\":\"config\",\"value\":\"{\\\"Fields\\\":[{\\\"Key\\\":\\\"a\\\",\\\"Value\\\":{\\\"field\\\":\\\"x\\\"}},"
                + "{\\\"Key\\\":\\\"b\\\",\\\"Value\\\":{\\\"field\\\":\\\"y\\\"}},{\\\"Key\\\":\\\"c\\\",\\\"Value\\\":{\\\"field\\\":\\\"ID\\\"}}]}\"}");
            var master = Forms.Get(Forms.Create(Make.Dto(contents: Make.Layout(Make.Box("titleBox", "title", extra: ",{\"id\":\"width\",\"value\":\"9\"}"), Make.Box("remarkBox", "remark"), grid))).Id);
            string devSettingId;
            // The out value is the id of the new form's develop setting row.
            var dev = Forms.CreateByMaster_EDRMS(Make.Dto(master.GroupId), out devSettingId);
            Assert.Equal(Develop(dev.Id).Id, devSettingId);

            var devDto = Forms.GetByVer(dev.Id, "0");
            // Of the master's controls, only titleBox, which "title" names, and the grid survive.
            // Of the grid fields, x and ID survive and y is dropped.
            Forms.UpdateByMaster_EDRMS(master, devDto, "title,,code", "x");
            var controls = JObject.Parse(Develop(dev.Id).Controls);
            Assert.Equal(new[] { "gridBox", "titleBox" }, controls.Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("[\"x\",\"ID\"]", JArray.FromObject(JObject.Parse((string)controls.SelectToken("gridBox.Setting[1].value"))["Fields"].Select(f => f["Value"]["field"])).ToString(Newtonsoft.Json.Formatting.None));

            devDto = Forms.GetByVer(dev.Id, "0");
            devDto.PublicCss = ".x{}";
            devDto.FormName = "Not copied";
            // Only the extension code moves across: PublicCss is copied, FormName is not.
            Forms.UpdateByExtendCode_EDRMS(devDto);
            Assert.Equal(".x{}", Develop(dev.Id).PublicCss);
            Assert.Equal("Example form", Develop(dev.Id).FormName);

            var other = Forms.Get(Forms.Create(Make.Dto(master.GroupId, Make.Layout(Make.Box("titleBox", "title"), Make.Box("codeBox", "code")))).Id);
            var otherDev = Forms.GetByVer(other.Id, "0");
            // Comparing keeps the other form's two controls but takes the master's width of 9 for
            // titleBox. A dto whose form was never stored makes the call throw.
            Forms.UpdateByCompare_EDRMS(master, otherDev);
            var compared = Forms.GetByVer(other.Id, "0").FormInfo.GetControls();
            Assert.Equal("9", compared.First(c => c.Id == "titleBox").GetPropertyInfo("width").value);
            Assert.Equal(2, compared.Count);
            Assert.Throws<Exception>(() => Forms.UpdateByCompare_EDRMS(master, Make.Dto()));
        }
    }
}
