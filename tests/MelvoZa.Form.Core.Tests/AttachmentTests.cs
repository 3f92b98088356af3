/*
 * Tests AttachmentService.Save, which applies each attachment's OperateType to the rows of one
 * record. It also tests the readers that return those rows through the service and through
 * FormApi, and the operation log entries that each change writes.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Core.Service;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class AttachmentTests
    {
        /// <summary>
        /// Builds an attachment of control "files" with file type txt. The escaped name is stored
        /// unescaped, so "a%20one" reads back as "a one".
        /// </summary>
        private static AttachmentInfo File(string id, int fileId, string escapedName, AttachmentOperateType operation)
        {
            return new AttachmentInfo { Id = id, ControlId = "files", FileId = fileId, EscapeName = escapedName, EscapeFileType = "txt", OperateType = operation };
        }

        [Fact]
        public void SaveAddsModifiesAndDeletesAttachmentsAndLogsEachChange()
        {
            var service = ServiceHelper.Service<AttachmentService>();
            var user = Startup.SignIn("admin");
            var record = Make.Unique("rec");
            string a = Make.Unique("a"), b = Make.Unique("b");
            // The third entry repeats FileId 1 and is not stored, while b is stored even though
            // its OperateType is None.
            service.Save(user, new List<AttachmentInfo>
            {
                File(a, 1, "a%20one", AttachmentOperateType.Add),
                File(b, 2, "b%20two", AttachmentOperateType.None),
                File(Make.Unique("c"), 1, "again", AttachmentOperateType.Add)
            }, record);

            var stored = service.GetAttachments(user, record, "files", "Name", true);
            Assert.Equal(new[] { "a one", "b two" }, stored.Select(x => x.Name));
            Assert.Equal(new[] { record, record }, stored.Select(x => x.RefId));
            // With the final argument true, the Name sort is ascending; without it, the same call
            // returns the reverse order.
            Assert.Equal(new[] { "b two", "a one" }, service.GetAttachments(user, record, "files", "Name").Select(x => x.Name));

            service.Save(user, new List<AttachmentInfo> { File(a, 1, "renamed", AttachmentOperateType.Modify), File(b, 2, "b%20two", AttachmentOperateType.Del) }, record);

            // Modify renames a and Del removes b, which leaves one row whose FileType is the
            // EscapeFileType given.
            var left = Assert.Single(FormApi.GetAttachmentRecordData(record, "files"));
            Assert.Equal("renamed", left.Name);
            Assert.Equal("txt", left.FileType);

            long total;
            var logs = ServiceHelper.OperationLogService.Search(new OptLogEsSearchModel { RecorldId = record }, out total);
            // Compared as sorted strings so that log order does not matter. b's None entry was
            // logged as an add, and the modify entry carries the old name.
            Assert.Equal(new[] { "131072 add attachment a one", "131072 add attachment b two", "262144 modify attachment a one", "524288 delete attachment b two" },
                logs.Select(l => l.OptType + " " + l.OptContent).OrderBy(x => x));
            Assert.All(logs, l => Assert.Equal(user.ID, l.OptUserId));
        }

        [Fact]
        public void AttachmentReadsOfAnUnknownRecordAreEmpty()
        {
            // An unknown record gives empty lists even with a null user and a null sort, and the
            // field list includes RefId.
            Assert.Empty(FormApi.GetAttachmentRecordData(Make.Unique("rec"), "files"));
            Assert.Empty(ServiceHelper.Service<AttachmentService>().GetAttachments(null, Make.Unique("rec"), "files", null));
            Assert.Contains(ServiceHelper.Service<AttachmentService>().GetAttachmentField(null), p => p.Name == "RefId");
        }
    }
}
