/*
 * Tests the folder and file records behind a group's resources. Reading a group's folders the
 * first time creates its single system folder. Files in that system folder ending .css or .js
 * become link and script tags stamped with their modify time, and .js files in any of the group's
 * folders are listed as scripts.
 */
using Example;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class FileResourcesTests
    {
        private static FileResourcesService Folders => ServiceHelper.Service<FileResourcesService>();

        private static FileResourcesDetailService Files => ServiceHelper.Service<FileResourcesDetailService>();

        [Fact]
        public void AGroupGetsOneSystemFolderAndFoldersNest()
        {
            var group = Make.Group();
            var userId = Startup.SignIn("admin").ID;
            bool isRoot;
            string parentFolderId;
            string msg;

            // The first read creates the system folder (IsSystem "1"). The second read returns the
            // same id, so it is never duplicated. Reading by group id gives isRoot true and an
            // empty parent.
            var system = Assert.Single(Folders.GetFileResourcesBuGroupId(group.Id, out isRoot, out parentFolderId));
            Assert.True(isRoot);
            Assert.Equal("", parentFolderId);
            Assert.Equal("1", system.IsSystem);
            Assert.Equal(system.Id, Assert.Single(Folders.GetFileResourcesBuGroupId(group.Id, out isRoot, out parentFolderId)).Id);

            var cssId = Guid.NewGuid().ToString();
            // A second "css" folder in the same group is refused, and msg names it. Passing "" as
            // the id still lets a folder be created.
            Assert.True(Folders.CreateFolder(group.Id, "css", userId, cssId, out msg));
            Assert.False(Folders.CreateFolder(group.Id, "css", userId, "", out msg));
            Assert.Contains("css", msg);
            Assert.True(Folders.CreateFolder(cssId, "sub", userId, "", out msg));

            // Reading by a folder id gives isRoot false and the group as parent. The nested folder
            // carries no FormGroupId, and the group-level list counts only the system and css
            // folders.
            var sub = Assert.Single(Folders.GetFileResourcesBuGroupId(cssId, out isRoot, out parentFolderId));
            Assert.False(isRoot);
            Assert.Equal(group.Id, parentFolderId);
            Assert.Null(sub.FormGroupId);
            Assert.Equal(2, Folders.GetFileResourcesBuGroupId(group.Id, out isRoot, out parentFolderId).Count);

            Assert.True(Folders.UpdateById(sub.Id, "renamed", userId, out msg));
            Assert.Equal("renamed", Assert.Single(Folders.GetFoldersByParentId(cssId)).FolderName);
            // An unknown id and a second delete of the same folder both return false.
            Assert.False(Folders.UpdateById("unknown", "x", userId, out msg));
            Assert.True(Folders.DeleteById(sub.Id, out msg));
            Assert.Empty(Folders.GetFoldersByParentId(cssId));
            Assert.False(Folders.DeleteById(sub.Id, out msg));
        }

        [Fact]
        public void FilesGiveIncludeTagsScriptPathsAndAreRemoved()
        {
            var group = Make.Group();
            var userId = Startup.SignIn("admin").ID;
            bool isRoot;
            string parentFolderId, msg;
            var system = Folders.GetFileResourcesBuGroupId(group.Id, out isRoot, out parentFolderId).Single();
            var jsId = Guid.NewGuid().ToString();
            Assert.True(Folders.CreateFolder(group.Id, "js", userId, jsId, out msg));
            Assert.Equal("", Files.GetSystemFileResources(group.Id));
            Assert.Empty(Files.GetFileSourceByAppId(group.Id));

            var cssFile = Guid.NewGuid().ToString();
            // The stored path is prefixed with "/" and suffixed with "?t=" plus the modify time in
            // yyyyMMddHHmmss. The .txt file, and d.js in the other folder, get no tag.
            Assert.True(Files.CreateFile(system.Id, cssFile, "a.css", 10, userId, "files/a.CSS", out msg));
            var jsFile = Guid.NewGuid().ToString();
            Assert.True(Files.CreateFile(system.Id, jsFile, "b.js", 10, userId, "files/b.js", out msg));
            Assert.True(Files.CreateFile(system.Id, Guid.NewGuid().ToString(), "c.txt", 10, userId, "files/c.txt", out msg));
            Assert.True(Files.CreateFile(jsId, Guid.NewGuid().ToString(), "d.js", 10, userId, "files/d.js", out msg));

            var tags = Files.GetSystemFileResources(group.Id);
            var stamp = Files.GetFileResourcesDetailById(cssFile).ModifyTime.ToString("yyyyMMddHHmmss");
            Assert.Contains("<link rel=\"stylesheet\" href=\"/files/a.CSS?t=" + stamp + "\" />", tags);
            Assert.Contains("<script src=\"/files/b.js?t=", tags);
            Assert.DoesNotContain("c.txt", tags);
            Assert.DoesNotContain("d.js", tags);

            // Script paths here begin with "//". FilePath joins the folder and file names with
            // "//".
            var scripts = Files.GetFileSourceByAppId(group.Id);
            Assert.Equal(new[] { "//files/b.js", "//files/d.js" }, scripts.Select(s => s.StoragePath).OrderBy(s => s));
            Assert.Contains("//" + Path.Combine("js", "d.js").Replace("\\", "//"), scripts.Select(s => s.FilePath));

            Assert.True(Files.UpdateById(cssFile, "a2.css", 20, userId, "files/a2.css", out msg));
            Assert.Equal("a2.css", Files.GetFileResourcesDetailById(cssFile).FileName);
            Assert.Contains("href=\"/files/a2.css?t=", Files.GetSystemFileResources(group.Id));
            // CreateHistoryFile on the existing js id moves its tag to b2.js.
            Assert.True(Files.CreateHistoryFile(system.Id, jsFile, "b2.js", 10, userId, "files/b2.js", out msg));
            Assert.Contains("<script src=\"/files/b2.js?t=", Files.GetSystemFileResources(group.Id));
            Assert.True(Files.DeleteById(cssFile, out msg));
            Assert.DoesNotContain("a2.css", Files.GetSystemFileResources(group.Id));
            Assert.Null(Files.GetFileResourcesDetailById(cssFile));
            Assert.False(Files.DeleteById(cssFile, out msg));

            // Emptying the system folder clears every tag, but d.js in the js folder is still
            // listed.
            Assert.True(Files.DeleteByFolderId(system.Id, out msg));
            Assert.Empty(Files.GetFileResourcesDetailByFolderId(system.Id));
            Assert.Equal("", Files.GetSystemFileResources(group.Id));
            Assert.Equal("//files/d.js", Assert.Single(Files.GetFileSourceByAppId(group.Id)).StoragePath);
        }
    }
}
