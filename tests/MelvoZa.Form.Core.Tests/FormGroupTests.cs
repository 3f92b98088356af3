/*
 * Exercises the form group service end to end: groups are created through NewGroup, then read back
 * as flat lists and trees, shared to other groups, deleted only when empty, rebuilt as system
 * groups, filtered by access grants and published. Each test builds its own groups, with unique
 * names, numbers and app ids from Make.Unique, so tests in the "start" collection can share one
 * database without colliding. Startup.SignIn returns the user that is passed to service calls and
 * also sets the current user, which is why some tests sign in again before reading.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    /// <summary>
    /// Tests in the "start" collection do not run in parallel, so they share Startup's signed-in
    /// user, language and database one test at a time.
    /// </summary>
    [Collection("start")]
    public class FormGroupTests
    {
        /// <summary>
        /// Fetches the service from ServiceHelper on every access instead of holding it in a field.
        /// </summary>
        private static IFormGroupService Groups => ServiceHelper.FormGroupService;

        /// <summary>
        /// Unique GroupName, GroupNo and AppId values let the lookups by number or app id find
        /// exactly this group. The creator account signs in and becomes CreatorID, and a null
        /// parentId makes a top-level group.
        /// </summary>
        private static FormGroupInfo NewGroup(string parentId = null, string creator = "admin")
        {
            return Groups.Create(Startup.SignIn(creator), new FormGroupInfo { GroupName = Make.Unique("g"), ParentId = parentId, GroupNo = Make.Unique("no"), AppId = Make.Unique("app") });
        }

        [Fact]
        public void GroupsAreCreatedReadAsATreeAndUpdated()
        {
            var root = NewGroup();
            var child = NewGroup(root.Id);
            var grandChild = NewGroup(child.Id);
            // Sets the current user explicitly before the reads below, whatever the creations left
            // behind.
            Startup.SignIn("admin");

            Assert.Equal(Startup.Directory.GetUserByAccount("admin").ID, root.CreatorID);
            // A top-level group stores an empty RootId, while both the child and the grandchild
            // point to the top group, not to their direct parent.
            Assert.Equal(new[] { "", root.Id, root.Id }, new[] { root.RootId, child.RootId, grandChild.RootId });
            Assert.True(Groups.ExistsByGroupNo(child.GroupNo));
            Assert.Equal(child.Id, Groups.GetDataByAppId(child.AppId).Id);

            // Without the second argument only direct children come back; passing true adds deeper
            // descendants in a flat list, with the parent before the child.
            Assert.Equal(new[] { child.Id }, Groups.GetChildrenFormGroups(root.Id).Select(x => x.Id));
            Assert.Equal(new[] { child.Id, grandChild.Id }, Groups.GetChildrenFormGroupData(root.Id, true).Select(x => x.Id));
            // Both helpers put the starting group itself ahead of its descendants.
            Assert.Equal(new[] { root.Id, child.Id, grandChild.Id }, FormHelper.GetFormGroups(root.Id).Select(x => x.Id));
            Assert.Equal(new[] { root.Id, child.Id, grandChild.Id }, FormHelper.GetGroupDataPair(root.Id).Select(x => x.key));
            // The published system group resolves to one pair whose value is its name, Published.
            // An unknown id yields null rather than an empty list.
            Assert.Equal(new[] { "Published" }, FormHelper.GetGroupDataPair(Groups.GetPublishedGroutId()).Select(x => x.value));
            Assert.Null(FormHelper.GetGroupDataPair(Make.Unique("none")));
            // With true the children come back as a tree: one direct child whose Children hold the
            // grandchild, which has no children of its own.
            var tree = Assert.Single(Groups.GetChildrenFormGroups(root.Id, true));
            Assert.Equal(grandChild.Id, Assert.Single(tree.Children).Id);
            Assert.Empty(Assert.Single(tree.Children).Children);

            child.GroupName = "renamed";
            child.PublishStatus = PublishStatus.Published;
            var updated = Groups.Update(Startup.SignIn("admin"), child);
            Assert.Equal(("renamed", PublishStatus.Published), (updated.GroupName, updated.PublishStatus));
            // Updating or getting an id that does not exist returns null instead of throwing.
            Assert.Null(Groups.Update(Startup.SignIn("admin"), new FormGroupInfo { Id = Make.Unique("none") }));
            Assert.Null(Groups.Get(Make.Unique("none")));
        }

        [Fact]
        public void AShareIsStoredAndReadFromTheTarget()
        {
            var from = NewGroup();
            var fromChild = NewGroup(from.Id);
            var to1 = NewGroup();
            var to2 = NewGroup();

            // The target list is deliberately untidy: a leading space, an empty entry, the source
            // group itself and a repeated to1. The next assertion shows that only to1 and to2 are
            // stored, in ordinal id order.
            Assert.True(Groups.ShareGroup(from.Id, " " + to1.Id + ",," + from.Id + "," + to2.Id + "," + to1.Id));
            Assert.Equal(new[] { to1.Id, to2.Id }.OrderBy(x => x, StringComparer.Ordinal), Groups.GetShareToGroup(from.Id).Select(x => x.ShareGroupId));
            // Reading from the target returns the shared group followed by its child; passing
            // false on the next line leaves the child out.
            Assert.Equal(new[] { from.Id, fromChild.Id }, Groups.GetShareFormGroupInfos(to1.Id).Select(x => x.Id));
            Assert.Equal(new[] { from.Id }, Groups.GetShareFormGroupInfos(to2.Id, false).Select(x => x.Id));
            // With to1 as both the root and the current id, the result is to1 followed by the
            // group shared into it.
            Assert.Equal(new[] { to1.Id, from.Id }, FormHelper.GetFormGroupsByRootIdAndCurrentId(to1.Id, to1.Id).Select(x => x.Id));

            // Forms go into the shared child and into the target itself, so the table lists below
            // can show whether forms reached through a share are included.
            var form = Make.Form(fromChild.Id, null, false);
            Make.Form(to1.Id, null, false);
            List<string> tables;
            // Only the target's own group appears as a key, yet tables holds two names: the
            // target's form and the form in the shared child. With false, the shared form's table
            // is dropped.
            Assert.Equal(new[] { to1.Id }, FormHelper.GetFormGroupDataPair(to1.Id, out tables).Select(x => x.key));
            Assert.Equal(2, tables.Count);
            Assert.Contains(form.TableName, tables);
            FormHelper.GetFormGroupDataPair(to1.Id, out tables, false);
            Assert.DoesNotContain(form.TableName, tables);

            // Sharing again replaces the earlier targets, so to1 no longer sees anything. A source
            // id that does not exist returns false.
            Assert.True(Groups.ShareGroup(from.Id, to2.Id));
            Assert.Empty(Groups.GetShareFormGroupInfos(to1.Id));
            Assert.False(Groups.ShareGroup(Make.Unique("none"), to1.Id));

            // Deleting a target group also removes the share rows that point at it.
            Assert.True(Groups.Delete(Startup.SignIn("admin"), to2.Id));
            Assert.Empty(Groups.GetShareToGroup(from.Id));
        }

        [Fact]
        public void OnlyAnEmptyFolderIsDeleted()
        {
            var admin = Startup.SignIn("admin");
            var parent = NewGroup();
            var child = NewGroup(parent.Id);
            var withForm = NewGroup();
            Make.Form(withForm.Id, null, false);

            // A group that holds a subgroup or a form cannot be deleted, and Delete returns false
            // instead of throwing.
            Assert.False(Groups.IsCanDeleteGroup(parent.Id));
            Assert.False(Groups.Delete(admin, parent.Id));
            Assert.False(Groups.IsCanDeleteGroup(withForm.Id));
            // With the second argument "1", the group that holds a form is reported as deletable.
            Assert.True(Groups.IsCanDeleteGroup(withForm.Id, "1"));
            // Both system groups are refused, and so is an id that does not exist.
            Assert.False(Groups.IsCanDeleteGroup(Groups.GetPublishedGroutId()));
            Assert.False(Groups.Delete(admin, Groups.GetSystemFormGroup(PublishStatus.UNPUBLISHED).Id));
            Assert.False(Groups.Delete(admin, Make.Unique("none")));

            // Once the child is gone, the parent is empty and can be deleted.
            Assert.True(Groups.Delete(admin, child.Id));
            Assert.Null(Groups.Get(child.Id));
            Assert.True(Groups.Delete(admin, parent.Id));
        }

        [Fact]
        public void SystemGroupsAreMadeOnce()
        {
            // Removes the system groups directly through the DAO, which skips the service check
            // that refuses to delete them, so the initializer starts from nothing.
            foreach (var system in Groups.GetSystemFormGroup())
                Groups.FormGroupDao.Delete(system.Id);
            Assert.Null(Groups.GetPublishedGroutId());

            // Calling the initializer twice must still leave exactly one Published and one
            // UnPublished group, with the fixed ids asserted below.
            ServiceHelper.Service<InitializerService>().InitDefaultGroup();
            ServiceHelper.Service<InitializerService>().InitDefaultGroup();

            var systems = Groups.GetSystemFormGroup().OrderBy(x => x.GroupName).ToList();
            Assert.Equal(new[] { ("Published", "ef8c4c74-0133-4027-ba6d-6c9c645e41b1", PublishStatus.Published), ("UnPublished", "f456fb87-93f6-47ba-bbfa-177bbaa11ea5", PublishStatus.UNPUBLISHED) },
                systems.Select(x => (x.GroupName, x.Id, x.PublishStatus)));
            // After ordering by name, the first entry is Published, and its creator is the admin
            // account.
            Assert.Equal(Startup.Directory.GetUserByAccount("admin").ID, systems[0].CreatorID);
            // Asking for the Origin status returns the UnPublished group.
            Assert.Equal("UnPublished", Groups.GetSystemFormGroup(PublishStatus.Origin).GroupName);
        }

        [Fact]
        public void TopGroupsAreFilteredByRights()
        {
            var adminId = Startup.Directory.GetUserByAccount("admin").ID;
            var lileiId = Startup.Directory.GetUserByAccount("lilei").ID;
            var byAdmin = NewGroup();
            var byLilei = NewGroup(null, "lilei");
            var granted = NewGroup();
            var denied = NewGroup();
            var below = NewGroup(byAdmin.Id);
            // lilei gets right 2 on granted and right 1 on denied under melvoza.form.desingerList.
            // The assertions below show that only the first of these makes the group appear in
            // lilei's list.
            Startup.Access.Grant(lileiId, "melvoza.form.desingerList", granted.Id, 2);
            Startup.Access.Grant(lileiId, "melvoza.form.desingerList", denied.Id, 1);
            Startup.SignIn("admin");

            var forAdmin = Groups.GetFilterTopGroups(adminId);
            // Every top group listed for admin carries Perm 60, including groups that other users
            // created. Subgroups and system groups are not listed as top groups.
            Assert.All(forAdmin, x => Assert.Equal(60L, x.Perm));
            Assert.Contains(forAdmin, x => x.Id == byAdmin.Id);
            Assert.DoesNotContain(forAdmin, x => x.Id == below.Id || x.Id == Groups.GetPublishedGroutId());

            var forLilei = Groups.GetFilterTopGroups(lileiId).ToDictionary(x => x.Id, x => x.Perm);
            // A group lilei created carries 60, and a granted group carries the granted value 2.
            // Groups with no grant, or with right 1 only, are left out.
            Assert.Equal(60L, forLilei[byLilei.Id]);
            Assert.Equal(2L, forLilei[granted.Id]);
            Assert.False(forLilei.ContainsKey(byAdmin.Id) || forLilei.ContainsKey(denied.Id));
            // Passing an app id narrows the list to the group with that AppId.
            Assert.Equal(new[] { granted.Id }, Groups.GetFilterTopGroups(lileiId, granted.AppId).Select(x => x.Id));

            Assert.True(Groups.IsAdmin(adminId));
            Assert.False(Groups.IsAdmin(lileiId));
        }

        [Fact]
        public void PublishStateIsSetOnAGroupOrAForm()
        {
            var admin = Startup.SignIn("admin");
            var group = NewGroup();
            var form = Make.Form(group.Id, null, false);
            var forms = ServiceHelper.Service<FormDao>();
            // A newly made form starts at Origin.
            Assert.Equal(PublishStatus.Origin, forms.GetById(form.Id).PublishStatus);

            // TogglePublish accepts either a group id or a form id. Setting the same state twice
            // still returns true, and an unknown id returns false.
            Assert.True(Groups.TogglePublish(admin, group.Id, PublishStatus.Published));
            Assert.Equal(PublishStatus.Published, Groups.Get(group.Id).PublishStatus);
            Assert.True(Groups.TogglePublish(admin, form.Id, PublishStatus.Published));
            Assert.True(Groups.TogglePublish(admin, form.Id, PublishStatus.Published));
            Assert.Equal(PublishStatus.Published, forms.GetById(form.Id).PublishStatus);
            Assert.False(Groups.TogglePublish(admin, Make.Unique("none"), PublishStatus.Published));
        }
    }
}
