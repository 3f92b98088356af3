/*
 * Checks the read side of forms: the model and DTO built from a stored form, control models with
 * translated names and filled drop-down items, and the lists and JSON of the forms in a group.
 * Forms come from Make.Form or FormApi.CreateForm with unique ids, and Forms and ImportMobile come
 * from FormDesignTests through the static using. A missing form is expected to yield null or an
 * empty string rather than an exception.
 */
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json.Linq;
using Xunit;
using static MelvoZa.Form.Core.Tests.FormDesignTests;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class FormReadTests
    {
        [Fact]
        public void TheFormModelCarriesTheStoredFormAndItsCreator()
        {
            var form = Make.Form();
            var model = FormApi.GetFormModel(form.Id);
            Assert.Equal(form.Id, model.Id);
            Assert.Equal("Example form", model.Name);
            Assert.Equal(Forms.Get(form.Id).TableName, model.TableName);
            // The example form keys its records by Id and starts at version 1. It reports the
            // creator by display name and the creation date as yyyy-MM-dd.
            Assert.Equal("Id", model.PrimaryKey);
            Assert.Equal(1, model.FormVer);
            Assert.Equal("Administrator", model.Creator);
            Assert.Equal(Forms.Get(form.Id).CreateTime.ToString("yyyy-MM-dd"), model.CreateTime);
            // Asking for version "0" returns the develop copy, whose FormVer is 0.
            Assert.Equal(0, FormApi.GetFormDto(form.Id, "0").FormVer);

            var unknown = Make.Unique("noform");
            Assert.Null(FormApi.GetFormModel(unknown));
            Assert.Null(FormApi.GetFormDto(unknown));
            Assert.Null(FormApi.GetControlsModel(unknown));
        }

        [Fact]
        public void ControlModelsTranslateNamesAndFillDropDownItems()
        {
            var staticId = Make.Unique("sds");
            // The second stored item has no text, which checks that a missing text falls back to
            // the item's value.
            ServiceHelper.Service<StaticDataSourceDao>().Insert(new StaticDataSourceData { Id = staticId, DataSourceItems = "[{\"value\":\"1\",\"text\":\"One\"},{\"value\":\"2\"}]" });
            var custom = ",{\"id\":\"dataSourceType\",\"value\":\"custom\"},{\"id\":\"dataSource\",\"value\":\"[{\\\"value\\\":\\\"a\\\"}]\"}";
            var fixedItems = ",{\"id\":\"dataSourceType\",\"value\":\"static\"},{\"id\":\"staticDataSource\",\"value\":\"" + staticId + "\"}";
            // The layout holds four controls: one named by a language key, one line control, one
            // select box with custom items and one with static items.
            var form = FormApi.CreateForm(Make.Dto(contents: Make.Layout(Make.Box("failBox", "Global_Fail"), Make.Box("lineBox", "", "edoc2Line"),
                Make.Box("customBox", "c", "edoc2SelectBox", custom), Make.Box("staticBox", "s", "edoc2SelectBox", fixedItems))));

            var models = FormApi.GetControlsModel(form.Id, "", "en");
            // The line control is left out of the control models, and the name Global_Fail is
            // translated to its English text.
            Assert.Equal(new[] { "failBox", "customBox", "staticBox" }, models.Select(m => m.Id));
            Assert.Equal("Operation failed", models[0].Name);
            // Custom items gain a text equal to their value. Static items keep their own text, so
            // item 2 gets the text "2".
            Assert.Equal("[{\"text\":\"a\",\"value\":\"a\"}]", models[1].Setting.First(p => p.id == "dataSource").value);
            Assert.Equal("[{\"text\":\"One\",\"value\":\"1\"},{\"text\":\"2\",\"value\":\"2\"}]", models[2].Setting.First(p => p.id == "staticDataSource").value);

            // The WithId variant keeps the three models and appends a fourth one for the ID field.
            var withId = FormApi.GetControlsModelWithId(form.Id, "", "en");
            Assert.Equal(4, withId.Count);
            Assert.Equal("ID", withId[3].FiledName);
        }

        [Fact]
        public void GroupListsHoldThePublishedPcForms()
        {
            var form = Make.Form();
            var mobile = ImportMobile(form);
            var table = Forms.Get(form.Id).TableName;

            // The group holds the PC form and its imported mobile form. Searches with PageType "0"
            // return only the PC form, while a null PageType counts both forms.
            Assert.Equal(new[] { form.Id }, FormApi.GetFormsByGroupId(form.GroupId).Select(m => m.Id));
            Assert.Equal(form.Id, Forms.GetFormsByGroupId(form.GroupId).Single().Id);
            int total;
            var search = new FormSearchInfo { GroupId = form.GroupId, PageIndex = 1, PageSize = 10, PageType = "0" };
            Assert.Equal(table, Forms.GetForms(search, out total).Single().TableName);
            Assert.Equal(1, total);
            Assert.Equal(form.Id, Forms.GetFormDatas(search, out total).Single().Id);
            search.PageType = null;
            Assert.Equal(2, Forms.GetFormsByGroupId(search, out total).Count);
            Assert.Equal(mobile.Id, Forms.GetFormDtoBySettingId(form.FormSettingId, PageType.Mobile).Id);

            // The JSON helpers list the group's forms and add the group name when searching by
            // table. They return an empty string for an unknown form id or an empty table name.
            Assert.Equal(form.Id, (string)JArray.Parse(FormHelper.GetFormsJsonByFormGroupId(form.GroupId)).Single()["Id"]);
            var byTable = JArray.Parse(FormHelper.GetFormsJsonByTableName(table, "0")).Single();
            Assert.Equal(ServiceHelper.FormGroupService.Get(form.GroupId).GroupName, (string)byTable["GroupName"]);
            Assert.Equal(string.Empty, FormHelper.GetFormsJsonByFormId(Make.Unique("noform")));
            Assert.Equal(string.Empty, FormHelper.GetFormsJsonByTableName("", "0"));
        }
    }
}
