/*
 * Checks how a stored form layout is read back, walked, searched and filtered. Each test writes
 * layout JSON built with the Make helpers into a new form and reads its FormInfo through the form
 * service. Tabbed gives the first two tests a control that sits inside a tab's nested container.
 */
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
        /// <summary>A title box, a tab control whose own container holds the inner box and dupBox, and a member box.</summary>
        private static string Tabbed(string inner)
        {
            // Only the Container of a two-box layout is kept, in compact form, so it can become
            // the tab box's single nested container.
            var tab = JObject.Parse(Make.Layout(Make.Box(inner, "inner"), Make.Box("dupBox", "TITLE")))["Container"].ToString(Formatting.None);
            // Trimming the closing brace reopens the tab box's object so a Containers array can be
            // appended and the brace put back.
            return Make.Layout(Make.Box("titleBox", "title"), Make.Box("tabs", "", "edoc2Tabs").TrimEnd('}') + ",\"Containers\":[" + tab + "]}",
                Make.Box("remarkBox", "remark", "edoc2SelectMember"));
        }

        [Fact]
        public void ALayoutReadFromJsonIsSearchedAcrossNestedContainers()
        {
            var contents = Tabbed("innerBox");
            var info = ServiceHelper.FormService.GetFormInfo(Make.Form(Make.Group().Id, contents, false).Id);

            // The walk is depth-first: the tab's nested controls come right after the tab and
            // before the next top-level box.
            var order = new[] { "titleBox", "tabs", "innerBox", "dupBox", "remarkBox" };
            Assert.Equal(order, info.GetControls().Select(x => x.Id));
            var byContainer = new List<ControlInfo>();
            FormHelper.GetControlsByContainer(info.Container, byContainer);
            Assert.Equal(order, byContainer.Select(x => x.Id));
            Assert.Equal("innerBox", FormHelper.GetControl(info, "innerBox").Id);
            Assert.Null(FormHelper.GetControl(info, "nothing"));
            Assert.Equal(new[] { "titleBox", "innerBox", "dupBox" }, FormHelper.GetControl(info, "edoc2TextBox", "").Select(x => x.Id));
            Assert.Equal("remarkBox", Assert.Single(FormHelper.GetControl(info, ControlType.Edoc2SelectMember)).Id);
            Assert.Equal("remarkBox", FormHelper.GetControl(info, ControlType.Edoc2SelectMember, "remarkBox").Id);
            // The field lookup ignores case. The field list leaves out dupBox, because its TITLE
            // repeats title in a different case.
            Assert.Equal("innerBox", FormHelper.GetControlByField(info, "INNER").Id);
            Assert.Equal(new[] { "title", "inner", "remark" }, TableHelper.GetControlFields(info).Select(x => x.Name));

            // Writing the container back with nulls left out must match the JSON it was read from,
            // so reading neither drops nor adds properties. The written text serves as the failure
            // message.
            var written = JsonConvert.SerializeObject(info.Container, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            Assert.True(JToken.DeepEquals(JObject.Parse(contents)["Container"], JObject.Parse(written)), written);
        }

        [Fact]
        public void AControlWithoutRightsIsRemovedWhereverItSits()
        {
            // Grants are keyed by control id, so a unique id keeps this grant from reaching the
            // boxes of other tests' forms.
            var inner = Make.Unique("inner");
            var info = ServiceHelper.FormService.GetFormInfo(Make.Form(Make.Group().Id, Tabbed(inner), false).Id);
            var lilei = Startup.Directory.GetUserByAccount("lilei").ID;
            Startup.Access.Grant(lilei, "melvoza.form.control", inner, 1);

            new PermFilter().FilterPerm(info, lilei);

            // A level-1 control grant makes the filter drop the box even though it sits inside the
            // tab's nested container.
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

            // A layout that starts at Blocks, with no Container wrapper, is read into a container
            // that gets a generated id.
            var old = ServiceHelper.FormService.GetFormInfo(Make.Form(group, "{\"Blocks\":[{\"Id\":\"b1\",\"Columns\":[{\"Id\":\"c1\",\"Controls\":[" + Make.Box("oldBox", "old") + "]}]}]}", false).Id);
            Assert.False(string.IsNullOrEmpty(old.Container.Id));
            Assert.Equal("oldBox", FormHelper.GetControl(old, "oldBox").Id);
        }
    }
}
