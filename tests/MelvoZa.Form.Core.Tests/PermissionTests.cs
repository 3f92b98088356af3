/*
 * Tests how form permissions are applied. Parser.Parse and PermFilter trim a FormInfo for one user
 * from grants made through Startup.Access. Parse then runs a page-load handler registered from a
 * folder config. The form service and FormApi answer the form, designer and control permission
 * checks. Grants are keyed by id, so helpers use unique block and control ids. Tests that sign in
 * another user or grant on shared ids undo that in finally blocks.
 */
using System.Data;
using Example;
using MelvoZa.Form.Core;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Engine;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.IApi.Service;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    /// <summary>
    /// Parse loads this class from a registered handler folder. It writes the account, the number
    /// of blocks left after filtering and the first pair's value into Description, so the test can
    /// see what it was given. It expects at least one pair.
    /// </summary>
    public class PageLoadHandler
    {
        public void OnPageLoad(FormInfo formInfo, ContextInfo context, IList<DataPairInfo> pairs)
        {
            formInfo.Description = context.UserInfo.Account + ":" + formInfo.Container.Blocks.Count + ":" + pairs[0].value;
        }
    }

    [Collection("start")]
    public class PermissionTests
    {
        private static string Id(string account)
        {
            return Startup.Directory.GetUserByAccount(account).ID;
        }

        private static string RegisterHandler(DirectoryInfo folder)
        {
            var root = folder.Parent.FullName;
            var file = Path.GetFileName(typeof(PageLoadHandler).Assembly.Location);
            // The test assembly itself is copied into the folder, so the class named in the config
            // is PageLoadHandler above, and the parent folder is where handler folders are
            // searched.
            File.Copy(typeof(PageLoadHandler).Assembly.Location, Path.Combine(folder.FullName, file));
            var id = Make.Unique("ext");
            File.WriteAllText(Path.Combine(folder.FullName, "config.xml"), "<Extend><ID>" + id + "</ID><Name>handler</Name><Assembly><File>"
                + file + "</File><Class>" + typeof(PageLoadHandler).FullName + "</Class></Assembly></Extend>");
            Assert.Contains(Extendhelper.GetExtends(new DirectoryInfo(root)), e => e.Id == id);
            return id;
        }

        private static FormInfo TwoBlockForm(out string block, out string hidden, out string readOnly)
        {
            var formInfo = ServiceHelper.FormService.Get(Make.Form().Id).FormInfo;
            // Unique block and control ids keep this test's grants off forms that other tests
            // build from the same layout.
            formInfo.Container.Blocks[0].Id = Make.Unique("blk");
            block = Make.Unique("blk");
            hidden = Make.Unique("ctl");
            readOnly = Make.Unique("ctl");
            formInfo.Container.Blocks[0].Columns[0].Controls[0].Id = hidden;
            formInfo.Container.Blocks[0].Columns[0].Controls[1].Id = readOnly;
            formInfo.Container.Blocks.Add(new BlockInfo { Id = block, Columns = { new ColumnInfo { Controls = { new ControlInfo { Id = Make.Unique("ctl") } } } } });
            return formInfo;
        }

        [Fact]
        public void ParseFiltersTheFormForAPlainUserThenRunsItsPageLoadHandler()
        {
            string block, hidden, readOnly;
            var formInfo = TwoBlockForm(out block, out hidden, out readOnly);
            var folder = Directory.CreateDirectory(Path.Combine(Utility.WebRootPath, "eform", "formhandler", Make.Unique("h")));
            formInfo.Assembly = RegisterHandler(folder);
            // The new block and the first control get level 1, which removes them. The first block
            // gets level 2, which keeps it as read-only.
            Startup.Access.Grant(Id("lilei"), "melvoza.form.block", block, 1);
            Startup.Access.Grant(Id("lilei"), "melvoza.form.control", hidden, 1);
            Startup.Access.Grant(Id("lilei"), "melvoza.form.block", formInfo.Container.Blocks[0].Id, 2);
            // The plain user is signed in only while Parse runs. Admin sign-in is restored and the
            // handler folder removed whatever happens.
            Startup.SignIn("lilei");
            try
            {
                Parser.Parse(formInfo, Id("lilei"), new List<DataPairInfo> { new DataPairInfo { key = "k", value = "v" } });
            }
            finally
            {
                Startup.SignIn("admin");
                folder.Delete(true);
            }

            Assert.Equal("lilei:1:v", formInfo.Description);
            var control = Assert.Single(formInfo.GetControls());
            Assert.Equal(readOnly, control.Id);
            Assert.Equal("2", control.GetPropertyInfo("perm").value);
            Assert.Equal("true", control.GetPropertyInfo("readonly").value);
        }

        [Fact]
        public void ParseKeepsEverythingWritableForAnAdminSkipsAnUnknownHandlerAndClearsTheFormOnFailure()
        {
            string block, hidden, readOnly;
            var formInfo = TwoBlockForm(out block, out hidden, out readOnly);
            Startup.Access.Grant(Id("admin"), "melvoza.form.block", block, 1);
            Startup.Access.Grant(Id("admin"), "melvoza.form.control", hidden, 1);
            // The same grants leave admin's form whole, with no readonly mark on the level-2
            // control.
            Startup.Access.Grant(Id("admin"), "melvoza.form.control", readOnly, 2);
            // An id that no handler folder carries is skipped without error.
            formInfo.Assembly = Make.Unique("ext");
            Parser.Parse(formInfo, Id("admin"), null);

            Assert.Equal(2, formInfo.Container.Blocks.Count);
            Assert.Equal(3, formInfo.GetControls().Count);
            Assert.Null(formInfo.GetControls().Single(c => c.Id == readOnly).GetPropertyInfo("readonly"));

            // A null block makes filtering fail, and the form is then left with no blocks at all.
            formInfo.Container.Blocks.Add(null);
            new PermFilter().FilterPerm(formInfo, Id("admin"));
            Assert.Empty(formInfo.Container.Blocks);
        }

        [Fact]
        public void FilterTreePermInheritsUnsetRowsAndGivesTreeAdminsSixty()
        {
            var row = Make.Unique("node");
            var tree = new DataTable();
            tree.Columns.Add("Id");
            tree.Columns.Add("perm");
            // Every row starts with the text perm x, which the filter replaces after turning the
            // column into long.
            tree.Rows.Add(row, "x");
            tree.Rows.Add(Make.Unique("node"), "x");
            tree.Rows.Add("", "x");
            Startup.Access.Grant(Id("lilei"), "melvoza.form.tree", row, 8);
            Startup.SignIn("lilei");
            try
            {
                // The granted row takes its grant of 8 and the unset row takes the passed 2. The
                // row with an empty id is left with no value.
                new PermFilter().FilterTreePerm(tree, new FormInfo(), 2, false);
            }
            finally
            {
                Startup.SignIn("admin");
            }

            Assert.Equal(typeof(long), tree.Columns["perm"].DataType);
            Assert.Equal(new object[] { 8L, 2L, DBNull.Value }, tree.Rows.Cast<DataRow>().Select(r => r["perm"]));
            // With the last argument true, the granted row reads 60.
            new PermFilter().FilterTreePerm(tree, new FormInfo(), 2, true);
            Assert.Equal(60L, tree.Rows[0]["perm"]);
        }

        [Fact]
        public void FormAndDesignerPermissionsFallBackFromFormToRootGroupToSystemGroup()
        {
            var form = Make.Form();
            var dto = ServiceHelper.FormService.Get(form.Id);
            var service = ServiceHelper.FormService;
            // Designer grants are looked up on the system group that matches the form's status.
            var unpublished = ServiceHelper.FormGroupService.GetSystemFormGroup(dto.Status).Id;

            Assert.True(service.GetDesignerPerm(form.Id, Id("admin")));
            // With no form given, admin passes and the plain user does not.
            Assert.True(service.GetFormPerm(null, Id("admin")));
            Assert.False(service.GetFormPerm(null, Id("lilei")));
            Assert.True(service.IsHaveAccessPerm(dto, Id("lilei")));
            Assert.False(service.GetDesignerPerm(form.Id, Id("lilei")));
            Assert.False(service.GetFormPerm(dto, Id("hanmei")));
            Assert.False(service.GetDesignerPerm(dto, Id("hanmei")));

            // A level-4 designer-list grant on that group opens both form and designer permission
            // for the third user. Setting it to 0 in finally takes it back.
            Startup.Access.Grant(Id("hanmei"), "melvoza.form.desingerList", unpublished, 4);
            try
            {
                Assert.True(service.GetFormPerm(dto, Id("hanmei")));
                Assert.True(service.GetDesignerPerm(form.Id, Id("hanmei")));
                Assert.True(service.GetDesignerPerm(dto, Id("hanmei")));
            }
            finally
            {
                Startup.Access.Grant(Id("hanmei"), "melvoza.form.desingerList", unpublished, 0);
            }

            // A level-1 grant on the form itself is not enough for form permission.
            Startup.Access.Grant(Id("lilei"), "melvoza.form", form.Id, 1);
            Assert.False(service.GetFormPerm(dto, Id("lilei")));
        }

        [Fact]
        public void TokenChecksListOnlyTheControlsTheUserMaySee()
        {
            var form = Make.Form();
            var lilei = OrganizationHelper.GetToken("lilei");
            // Level 1 on remarkBox hides that box from the token's user. The grant is undone
            // afterwards because forms from Make.Form share that id.
            Startup.Access.Grant(Id("lilei"), "melvoza.form.control", "remarkBox", 1);
            try
            {
                Assert.Equal(new[] { "titleBox" }, FormApi.GetHasPermControlGuids(form.Id, "", lilei));
                Assert.False(FormApi.CheckUserMetaAttrPerm(lilei, form.Id, "remarkBox", ""));
                Assert.True(FormApi.CheckUserMetaAttrPerm(lilei, form.Id, "titleBox", ""));
                Assert.Equal(new[] { "titleBox", "remarkBox" }, FormApi.GetHasPermControlGuids(form.Id, "", OrganizationHelper.GetToken("admin")));
            }
            finally
            {
                Startup.Access.Grant(Id("lilei"), "melvoza.form.control", "remarkBox", 0);
            }

            // An unknown token or form gives null, and an unknown token or an empty form id gives
            // false.
            Assert.Null(FormApi.GetHasPermControlGuids(form.Id, "", "unknown"));
            Assert.Null(FormApi.GetHasPermControlGuids(Make.Unique("form"), "", lilei));
            Assert.False(FormApi.CheckUserMetaAttrPerm("unknown", form.Id, "titleBox", ""));
            Assert.False(FormApi.CheckUserMetaAttrPerm(lilei, "", "titleBox", ""));
        }
    }
}
