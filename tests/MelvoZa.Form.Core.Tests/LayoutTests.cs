using Example;
using MelvoZa.Form.Core.Engine;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class LayoutTests
    {
        private static string Box(string id, string field = null)
        {
            return "{\"Id\":\"" + id + "\",\"ControlType\":\"edoc2TextBox\",\"Name\":\"" + id + "\",\"Setting\":[{\"id\":\"controlId\",\"value\":\"" + id + "\"}"
                + (field == null ? "" : ",{\"id\":\"fieldName\",\"value\":\"" + field + "\"}") + "]}";
        }

        private static string Layout(string inner)
        {
            return "{\"Container\":{\"Blocks\":[{\"Id\":\"b1\",\"Title\":\"Main\",\"Merge\":true,\"Columns\":[{\"Id\":\"c1\",\"Width\":\"50%\",\"Controls\":["
                + Box("titleBox", "title") + ",{\"Id\":\"tabs\",\"ControlType\":\"edoc2Tabs\",\"Name\":\"tabs\",\"Setting\":[{\"id\":\"controlId\",\"value\":\"tabs\"}],"
                + "\"Containers\":[{\"Id\":\"k1\",\"Blocks\":[{\"Id\":\"b2\",\"Columns\":[{\"Id\":\"c2\",\"Controls\":[" + Box(inner, "inner") + "," + Box("dupBox", "TITLE")
                + "]}]}]}]}]},{\"Id\":\"c3\",\"Controls\":[" + Box("remarkBox", "remark") + "]}]}]}}";
        }

        [Fact]
        public void ALayoutReadFromJsonIsSearchedAcrossNestedContainers()
        {
            var contents = Layout("innerBox");
            var info = ServiceHelper.FormService.GetFormInfo(Make.Form(Make.Group().Id, contents, false).Id);

            var order = new[] { "titleBox", "tabs", "innerBox", "dupBox", "remarkBox" };
            Assert.Equal(order, info.GetControls().Select(x => x.Id));
            var byContainer = new List<ControlInfo>();
            FormHelper.GetControlsByContainer(info.Container, byContainer);
            Assert.Equal(order, byContainer.Select(x => x.Id));
            Assert.Equal("innerBox", FormHelper.GetControl(info, "innerBox").Id);
            Assert.Null(FormHelper.GetControl(info, "nothing"));
            Assert.Equal(new[] { "titleBox", "innerBox", "dupBox", "remarkBox" }, FormHelper.GetControl(info, "edoc2TextBox", "").Select(x => x.Id));
            Assert.Equal("innerBox", FormHelper.GetControlByField(info, "INNER").Id);
            Assert.Equal(new[] { "title", "inner", "remark" }, TableHelper.GetControlFields(info).Select(x => x.Name));

            var written = JsonConvert.SerializeObject(info.Container, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            Assert.True(JToken.DeepEquals(JObject.Parse(contents)["Container"], JObject.Parse(written)), written);
        }

        [Fact]
        public void AControlWithoutRightsIsRemovedWhereverItSits()
        {
            var inner = Make.Unique("inner");
            var info = ServiceHelper.FormService.GetFormInfo(Make.Form(Make.Group().Id, Layout(inner), false).Id);
            var lilei = Startup.Directory.GetUserByAccount("lilei").ID;
            Startup.Access.Grant(lilei, "melvoza.form.control", inner, 1);

            new PermFilter().FilterPerm(info, lilei);

            Assert.Null(FormHelper.GetControl(info, inner));
            Assert.Equal(new[] { "titleBox", "tabs", "dupBox", "remarkBox" }, info.GetControls().Select(x => x.Id));
            Assert.All(info.GetControls(), x => Assert.Equal("0", x.GetPropertyInfo("perm").value));
        }

        [Fact]
        public void AnEmptyOrOldLayoutReadsAsAContainer()
        {
            var group = Make.Group().Id;
            var empty = ServiceHelper.FormService.GetFormInfo(Make.Form(group, "{}", false).Id);
            Assert.NotNull(empty.Container);
            Assert.Empty(empty.Container.Blocks);
            Assert.Empty(empty.GetControls());
            Assert.Empty(TableHelper.GetControlFields(empty));

            var old = ServiceHelper.FormService.GetFormInfo(Make.Form(group, "{\"Blocks\":[{\"Id\":\"b1\",\"Columns\":[{\"Id\":\"c1\",\"Controls\":[" + Box("oldBox", "old") + "]}]}]}", false).Id);
            Assert.False(string.IsNullOrEmpty(old.Container.Id));
            Assert.Equal("oldBox", FormHelper.GetControl(old, "oldBox").Id);
        }
    }
}
