/*
 * Tests form template categories and template files through the template service. Categories are
 * created, listed as a tree, renamed and deleted along with their subtree. Every change writes an
 * operation-log entry under the category's id, which the tests read back by that id or find by
 * searching its content. Template files are stored, renamed, searched with paging, turned into
 * display rows and deleted in bulk.
 */
using Example;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class TemplateTests
    {
        private static FormTemplateInfo Category(string parentId)
        {
            // Creates a category with a unique name and code c under parentId, with admin signed
            // in as creator. An empty parentId makes a top-level category.
            return ServiceHelper.FormTemplateService.Create(Startup.SignIn("admin"), new FormTemplateInfo { TemplateName = Make.Unique("tpl"), TemplateCode = "c", ParentId = parentId });
        }

        [Fact]
        public void CategoriesFormATreeAndAreLogged()
        {
            var service = ServiceHelper.FormTemplateService;
            var admin = Startup.SignIn("admin");
            var top = Category("");
            var child = Category(top.Id);

            Assert.Equal(admin.ID, top.CreatorId);
            Assert.Equal(child.Id, Assert.Single(service.GetChildrenFormTemplate(top.Id)).Id);
            // Top-level categories are listed with their children attached.
            var listed = Assert.Single(service.GetTopChildrenTemplate(), t => t.Id == top.Id);
            Assert.Equal(child.Id, Assert.Single(listed.Children).Id);

            // The log is read by the category's id, so the creation entry is stored under that
            // same id.
            var log = ServiceHelper.OperationLogService.Get(top.Id);
            Assert.Equal(0x1000000, log.OptType);
            Assert.Equal("add form Template " + top.TemplateName, log.OptContent);
            Assert.Equal(admin.Name, log.OptUserName);

            var name = Make.Unique("renamed");
            var updated = service.Update(admin, new FormTemplateInfo { Id = child.Id, TemplateName = name, TemplateCode = "d", ModifiedID = admin.ID });
            Assert.Equal(name, Assert.Single(service.GetChildrenFormTemplate(top.Id)).TemplateName);
            long total;
            // The update entry is found by a query string on its content. The wildcard lets the
            // new name match at the end of the text.
            var updateLog = Assert.Single(ServiceHelper.OperationLogService.Search("optcontent: *" + name, out total));
            Assert.Equal(0x2000000, updateLog.OptType);
            Assert.Equal(admin.ID, updateLog.OptUserId);

            Assert.Null(service.Update(admin, new FormTemplateInfo { Id = Guid.NewGuid().ToString(), TemplateName = "x" }));
        }

        [Fact]
        public void DeletingACategoryRemovesItsSubtreeAndLogsEachDescendant()
        {
            var service = ServiceHelper.FormTemplateService;
            var admin = Startup.SignIn("admin");
            var top = Category("");
            var child = Category(top.Id);
            var second = Category(top.Id);
            var grandchild = Category(child.Id);

            // Deleting the top removes both children and the grandchild beneath one of them, and a
            // second delete of the same id returns false.
            Assert.True(service.Delete(admin, top.Id));

            Assert.DoesNotContain(service.GetTopChildrenTemplate(), t => t.Id == top.Id);
            Assert.Empty(service.GetChildrenFormTemplate(top.Id));
            Assert.Empty(service.GetChildrenFormTemplate(child.Id));
            // Each descendant gets its own delete entry under its own id, with the signed-in admin
            // as operator.
            foreach (var removed in new[] { child, second, grandchild })
            {
                var log = ServiceHelper.OperationLogService.Get(removed.Id);
                Assert.Equal(0x4000000, log.OptType);
                Assert.Equal("delete form template " + removed.TemplateName, log.OptContent);
                Assert.Equal(admin.Name, log.OptUserName);
            }
            Assert.False(service.Delete(admin, top.Id));
        }

        [Fact]
        public void AnExistingModelIsStoredAsGiven()
        {
            var user = Startup.Directory.GetUserByAccount("lilei");
            var model = new FormTemplateInfo
            {
                Id = Guid.NewGuid().ToString(),
                TemplateName = Make.Unique("copy"),
                ParentId = Category("").Id,
                CreatorId = user.ID,
                ModifiedID = user.ID,
                CreatorOperatorName = user.Name,
                ModifiedfyOperatorName = user.Name,
                CreateTime = new DateTime(2020, 1, 2, 3, 4, 5),
                IsSystem = "1"
            };

            // CreateExistsModel keeps the given id, creator, system flag and creation time instead
            // of assigning new ones.
            var stored = ServiceHelper.FormTemplateService.CreateExistsModel(model);

            var read = Assert.Single(ServiceHelper.FormTemplateService.GetChildrenFormTemplate(model.ParentId));
            Assert.Equal(model.Id, stored.Id);
            Assert.Equal(user.ID, read.CreatorId);
            Assert.Equal("1", read.IsSystem);
            Assert.Equal(model.CreateTime, read.CreateTime);
            // The modified time is not taken from the model and comes out later than the given
            // creation time.
            Assert.True(read.ModifiedTime > model.CreateTime);
            var log = ServiceHelper.OperationLogService.Get(model.Id);
            Assert.Equal(0x1000000, log.OptType);
            // The log names the model's creator as operator, not the signed-in admin.
            Assert.Equal(user.ID, log.OptUserId);
        }

        [Fact]
        public void TemplateFilesAreStoredSearchedShownAndDeleted()
        {
            var service = ServiceHelper.FormTemplateService;
            var code = Make.Unique("code");
            // Unique ids and a shared unique code keep these three files apart from other tests'
            // files.
            var ids = new[] { "a", "b", "c" }.Select(n => Make.Unique(n)).ToArray();
            for (var i = 0; i < ids.Length; i++)
            {
                Assert.True(service.CreateTempalteFile(new TemplateFileInfo
                {
                    Id = ids[i], FileId = "f" + i, FileSize = 1536, CreatorID = 1, ModifiedID = 1,
                    FileName = "n" + i + ".docx", Template_Name = "name" + i, Template_Code = code
                }));
            }
            // A file whose id is already stored is refused.
            Assert.False(service.CreateTempalteFile(new TemplateFileInfo { Id = ids[0] }));

            Assert.True(service.UpdateTempalteFile(ids[0], "name9"));
            Assert.Equal("name9", service.GetFormTemplateFileById(ids[0]).Template_Name);
            Assert.False(service.UpdateTempalteFile("unknown", "x"));

            int total;
            // Sorted by name in descending order, page 1 of size 2 holds name9 and name2, while
            // total counts all three files with the code.
            var page = service.QueryTempalteFileList(new TemplateFileSearchInfo { Template_Code = code, Sort = "Template_Name", Order = "desc", PageIndex = 1, PageSize = 2 }, out total);
            Assert.Equal(3, total);
            Assert.Equal(new[] { "name9", "name2" }, page.Select(f => f.Template_Name));
            Assert.Single(service.QueryTempalteFileList(new TemplateFileSearchInfo { Template_Code = code, Template_Name = "name1" }, out total));
            Assert.Empty(service.QueryTempalteFileList(new TemplateFileSearchInfo { Template_Code = Make.Unique("none") }, out total));
            Assert.Equal(0, total);

            var row = Assert.Single(service.TempalteDataTrans(service.SelectoneFileInfo(ids[1]), "/down?id=", "eform"));
            Assert.Equal(ids[1], row["ID"]);
            // The creator id is shown as that user's name.
            Assert.Equal("Administrator", row["Creator"]);
            // A FileSize of 1536 bytes shows as 1.5KB, since 1536 / 1024 = 1.5.
            Assert.Equal("1.5KB", row["FileSize"]);
            // The URL joins the prefix and the FileId, then adds & and the last argument.
            Assert.Equal("/down?id=f1&eform", row["TemplateUrl"]);
            // Null input still gives one row, and all its values are empty.
            Assert.Equal("", Assert.Single(service.TempalteDataTrans(null, "", "")).Values.Distinct().Single());

            Assert.True(service.DeleteFileTempalte(ids));
            Assert.Null(service.GetFormTemplateFileById(ids[2]));
            // An id that was already deleted cannot be deleted again, and an empty id list also
            // returns false.
            Assert.False(service.DeleteFileTempalte(new[] { ids[0] }));
            Assert.False(service.DeleteFileTempalte(new string[0]));
        }
    }
}
