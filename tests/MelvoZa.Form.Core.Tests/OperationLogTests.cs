/*
 * Tests the operation log kept for form records. Record saves and deletes made through FormApi
 * write entries. The tests find those entries through the log service's search, then read, update
 * and delete single entries by id. Search only forwards to the service and hands back its total.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class OperationLogTests
    {
        private static List<OperationLogInfo> Search(OptLogEsSearchModel model, out long total)
        {
            return ServiceHelper.OperationLogService.Search(model, out total);
        }

        [Fact]
        public void RecordOperationsAreLoggedSearchedEditedAndDeleted()
        {
            var admin = Startup.SignIn("admin");
            var form = Make.Form();
            // The window starts a second early and ends a second late, so all three operations
            // fall inside it.
            var start = DateTime.Now.AddSeconds(-1);
            var id = FormApi.SaveFormRecordData("title=one", form.Id, saveType: "insert");
            // oldValues carries the record's previous values as escaped JSON, and the log keeps
            // them as the entry's before-state.
            FormApi.SaveFormRecordData("title=two|oldValues=" + Uri.EscapeDataString("{\"title\":\"one\"}"), form.Id, recordId: id, saveType: "update");
            FormApi.DeleteFormRecordData(form.Id, id);

            long total;
            // The operator filter is only part of the admin's name, yet it still matches that
            // user's entries.
            var model = new OptLogEsSearchModel
            {
                FormId = form.Id, RecorldId = id, StartTime = start, EndTime = DateTime.Now.AddSeconds(1), OperateUser = "dministrat",
                OrderBy = "opttype", Descending = true
            };
            // Insert, update and delete are logged with types 1, 2 and 4, and sorting by type in
            // descending order lists them in reverse.
            Assert.Equal(new[] { 4, 2, 1 }, Search(model, out total).Select(l => l.OptType));
            Assert.Equal(3, total);
            // Page 2 of size 1 holds the middle entry, the update, while total still counts all
            // three matches.
            model.PageIndex = 2;
            model.PageSize = 1;
            var update = Assert.Single(Search(model, out total));
            Assert.Equal(3, total);
            Assert.Equal("{\"title\":\"one\"}", update.OptBefore);
            Assert.Equal("{\"title\":\"two\"}", update.OptAfter);
            Assert.Single(Search(new OptLogEsSearchModel { RecorldId = id, OptType = "4", OperateUserId = admin.ID }, out total));

            var entry = ServiceHelper.OperationLogService.Get(update.Id);
            Assert.Equal(new[] { form.Id, "Example form", admin.ID }, new[] { entry.FormId, entry.FormName, entry.OptUserId });
            Assert.Contains(ServiceHelper.OperationLogService.GetLogs(), l => l.Id == update.Id);
            Assert.True(ServiceHelper.OperationLogService.Delete(update.Id));
            Assert.Null(ServiceHelper.OperationLogService.Get(update.Id));
        }

        [Fact]
        public void UpdatedEntryKeepsItsTimeForRangeSearches()
        {
            var form = Make.Form();
            var id = FormApi.SaveFormRecordData("title=one", form.Id, saveType: "insert");
            long total;
            var entry = Assert.Single(Search(new OptLogEsSearchModel { RecorldId = id }, out total));
            entry.OptContent = "checked";

            // Update changes the content but keeps OptTime, so a range that starts and ends at
            // that time still finds the entry.
            Assert.True(ServiceHelper.OperationLogService.Update(entry));

            Assert.Equal("checked", ServiceHelper.OperationLogService.Get(entry.Id).OptContent);
            var found = Assert.Single(Search(new OptLogEsSearchModel { RecorldId = id, StartTime = entry.OptTime, EndTime = entry.OptTime }, out total));
            Assert.Equal(entry.OptTime, found.OptTime);
        }

        [Fact]
        public void UnknownOrEmptyInputFindsAndChangesNothing()
        {
            var service = ServiceHelper.OperationLogService;
            Assert.Null(service.Get(Make.Unique("nolog")));
            Assert.False(service.Update(null));
            Assert.False(service.Delete(""));
            long total;
            // Quotes and a wildcard in the operator name do not widen the match, and a start time
            // a day ahead finds nothing.
            Assert.Empty(Search(new OptLogEsSearchModel { OperateUser = "no one: \"*\"" }, out total));
            Assert.Equal(0, total);
            Assert.Empty(Search(new OptLogEsSearchModel { StartTime = DateTime.Now.AddDays(1) }, out total));
        }
    }
}
