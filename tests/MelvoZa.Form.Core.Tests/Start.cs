using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    /// <summary>Every test runs after the example's start, one at a time (the library keeps static state).</summary>
    [CollectionDefinition("start")]
    public class StartCollection : ICollectionFixture<StartFixture>
    {
    }

    public class StartFixture
    {
        public StartFixture()
        {
            Startup.Run();
        }
    }

    /// <summary>Data the tests make: a group under the published system group and a form in it.</summary>
    public static class Make
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static FormGroupInfo Group()
        {
            return ServiceHelper.FormGroupService.Create(Startup.SignIn("admin"), new FormGroupInfo
            {
                GroupName = Unique("group"),
                ParentId = ServiceHelper.FormGroupService.GetPublishedGroutId(),
                PublishStatus = PublishStatus.Published
            });
        }

        /// <summary>The example form with an id, a table and a setting id of its own (CreateForm's default id repeats within a second).</summary>
        public static FormDTO Dto(string groupId = null, string contents = null)
        {
            var dto = Program.ExampleForm(groupId ?? Group().Id, Unique("t_"), Startup.SignIn("admin").ID);
            dto.Id = Unique("f");
            dto.FormSettingId = Guid.NewGuid().ToString();
            dto.Contents = contents ?? dto.Contents;
            return dto;
        }

        /// <summary>A form (by default with the text fields title and remark) and, unless told not to, its table.</summary>
        public static FormInfo Form(string groupId = null, string contents = null, bool withTable = true)
        {
            var formInfo = FormApi.CreateForm(Dto(groupId, contents));
            if (withTable)
                FormHelper.AddFormFields(ServiceHelper.FormService.Get(formInfo.Id));
            return formInfo;
        }

        /// <summary>Points the develop version (0) of a form at the table of another form.</summary>
        public static void DevelopOn(string formId, string tableFormId)
        {
            var dao = ServiceHelper.Service<FormSettingDao>();
            var develop = dao.GetDataByFormIdAndFormVer(formId, 0);
            develop.TableName = ServiceHelper.FormService.Get(tableFormId).TableName;
            ((IBaseServiceDao<FormSettingTable, FormSettingData>)dao).Update(develop);
        }

        public static string Box(string id, string field, string type = "edoc2TextBox", string extra = "")
        {
            return "{\"Id\":\"" + id + "\",\"ControlType\":\"" + type + "\",\"Name\":\"" + field + "\",\"Setting\":[{\"id\":\"controlId\",\"value\":\""
                + id + "\"}" + (field == "" ? "" : ",{\"id\":\"fieldName\",\"value\":\"" + field + "\"}") + extra + "]}";
        }

        public static string Layout(params string[] controls)
        {
            return "{\"Container\":{\"Blocks\":[{\"Id\":\"b1\",\"Columns\":[{\"Id\":\"c1\",\"Controls\":[" + string.Join(",", controls) + "]}]}]}}";
        }
    }
}
