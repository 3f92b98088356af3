/*
 * Tests FormService and FormGroupService reads on the database shared by the "start" collection.
 * It covers paging, sorting and filtering of plain form lists, and reading one form with its group
 * and root group. It also covers gathering the forms of a group tree together with the groups
 * shared to it. The helpers create groups as admin and create forms through FormApi.CreateForm,
 * each with a page type.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class DaoTests
    {
        private static FormGroupInfo Group(string parentId = null)
        {
            return ServiceHelper.FormGroupService.Create(Startup.SignIn("admin"), new FormGroupInfo { GroupName = Make.Unique("g"), ParentId = parentId });
        }

        private static string Form(FormGroupInfo group, string name = "form", PageType pageType = PageType.Computer)
        {
            var dto = Make.Dto(group.Id, "{}");
            dto.FormName = name;
            dto.PageType = pageType;
            return FormApi.CreateForm(dto).Id;
        }

        /// <summary>
        /// Returns only the FormName of each row. pageType defaults to "0", which leaves out the
        /// Mobile form in the checks below.
        /// </summary>
        private static string[] Names(string groupId, string sort, string order, int pageIndex, int pageSize, out int total, string name = null, string status = null, string pageType = "0")
        {
            return ServiceHelper.FormService.GetPlainFormDatas(new FormSearchInfo
            {
                GroupId = groupId, Sort = sort, Order = order, PageIndex = pageIndex, PageSize = pageSize, FormName = name, Status = status, PageType = pageType
            }, out total).Select(x => x.FormName).ToArray();
        }

        [Fact]
        public void FormsArePagedSortedFilteredAndCounted()
        {
            var group = Group();
            Form(group, "c-x");
            Form(group, "a-x");
            Form(group, "b");
            Form(group, "m", PageType.Mobile);
            int total;

            // Descending order is c-x, b, a-x, so page 2 of size 2 is a-x alone; total counts all
            // three Computer forms.
            Assert.Equal(new[] { "a-x" }, Names(group.Id, "FormName", "DESC", 2, 2, out total));
            Assert.Equal(3, total);
            // The sort column is matched ignoring case, an unknown order such as "up" sorts
            // ascending, and page index 0 returns the first page.
            Assert.Equal(new[] { "a-x", "b" }, Names(group.Id, "formname", "up", 0, 2, out total));
            // A sort that is not a plain column name still returns the rows that match the name
            // filter "-x". The test sorts them itself, since their order is not relied on.
            Assert.Equal(new[] { "a-x", "c-x" }, Names(group.Id, "FormName` desc, (select 1)", null, 1, 10, out total, "-x").OrderBy(x => x));
            Assert.Equal(2, total);
            Assert.Equal(new[] { "m" }, Names(group.Id, null, null, 1, 10, out total, pageType: "1"));
            // New forms match status "Origin" and "0" alike, and none match "1".
            Assert.Equal(3, Names(group.Id, null, null, 1, 10, out total, status: "Origin").Length);
            Assert.Equal(3, Names(group.Id, null, null, 1, 10, out total, status: "0").Length);
            Assert.Empty(Names(group.Id, null, null, 1, 10, out total, status: "1"));
            Assert.Equal(0, total);
        }

        [Fact]
        public void AFormIsReadWithItsGroupAndAMissingRowIsNull()
        {
            var root = Group();
            var child = Group(root.Id);
            var id = Form(child);

            var info = ServiceHelper.FormService.GetFormInfo(id);
            // The form's group is child and its root group is root, both in FormInfo and on the
            // loaded FormGroup.
            Assert.Equal((child.Id, root.Id), (info.GroupId, info.RootGroupId));
            Assert.Equal(root.Id, ServiceHelper.Service<FormDao>().GetById(id).FormGroup.RootId);

            var none = Make.Unique("none");
            Assert.Null(ServiceHelper.FormService.Get(none));
            Assert.Null(ServiceHelper.FormService.GetFormInfo(none));
            Assert.Null(ServiceHelper.FormGroupService.GetDataById(""));
            // Updating the resources of a missing form does not throw; on an existing form it
            // stores the value.
            ServiceHelper.FormService.UpdateResources(new FormDTO { Id = none, Resources = "r" });
            ServiceHelper.FormService.UpdateResources(new FormDTO { Id = id, Resources = "r" });
            Assert.Equal("r", ServiceHelper.Service<FormDao>().GetById(id).Resources);
        }

        [Fact]
        public void FormsOfAGroupIncludeItsTreeAndWhatIsSharedToIt()
        {
            var root = Group();
            var child = Group(root.Id);
            var grandChild = Group(child.Id);
            var other = Group();
            var otherChild = Group(other.Id);
            var inRoot = Form(root);
            var inChild = Form(child);
            var inGrandChild = Form(grandChild);
            var mobile = Form(grandChild, pageType: PageType.Mobile);
            var inOther = Form(other);
            var inOtherChild = Form(otherChild);
            ServiceHelper.FormGroupService.ShareGroup(other.Id, root.Id);
            var forms = ServiceHelper.FormService;
            // Both helpers sort ids ordinally, so the order the services return does not matter.
            Func<IEnumerable<FormData>, IEnumerable<string>> ids = x => x.Select(f => f.Id).OrderBy(f => f, StringComparer.Ordinal);
            Func<string[], IEnumerable<string>> sorted = x => x.OrderBy(f => f, StringComparer.Ordinal);

            // The root id yields the forms of its whole tree, of every page type, but not those of
            // the shared group.
            Assert.Equal(sorted(new[] { inRoot, inChild, inGrandChild, mobile }), ids(forms.GetForms(root.Id)));
            // A child group's id yields only its own forms, not the grandchild's.
            Assert.Equal(new[] { inChild }, ids(forms.GetForms(child.Id)));
            // true adds the forms of the groups shared to root, together with their child groups.
            Assert.Equal(sorted(new[] { inRoot, inChild, inGrandChild, mobile, inOther, inOtherChild }), ids(forms.GetForms(root.Id, true)));
            // Page type "0" also drops the Mobile form from that wider set.
            Assert.Equal(sorted(new[] { inRoot, inChild, inGrandChild, inOther, inOtherChild }), ids(forms.GetForms(root.Id, "0", true)));
            Assert.Equal(sorted(new[] { inRoot, inChild, inGrandChild, inOther, inOtherChild }), forms.GetFormsByGroupId(root.Id, true).Select(x => x.Id).OrderBy(f => f, StringComparer.Ordinal));
            // Each returned form has its FormGroup loaded, matching its GroupId.
            Assert.All(forms.GetForms(root.Id, true), f => Assert.Equal(f.GroupId, f.FormGroup.Id));
            // Sharing is one-way: the shared view of other does not include root's forms.
            Assert.Empty(forms.GetForms(other.Id, true).Where(f => f.Id == inRoot));
        }
    }
}
