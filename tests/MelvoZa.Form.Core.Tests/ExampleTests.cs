/*
 * Follows one record through the example form: save, read back with the signed-in admin as
 * creator, and check that exactly one insert entry is written to the operation log.
 */
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class ExampleTests
    {
        [Fact]
        public void TheExamplePathSavesReadsAndLogsARecord()
        {
            var form = Make.Form();
            // Fields are "|"-separated name=value pairs with URL-escaped values, so "a%20b" is
            // read back as "a b". The "insert" save type returns the new record's id.
            var recordId = FormApi.SaveFormRecordData("title=Hello|remark=" + Uri.EscapeDataString("a b"), form.Id, saveType: "insert");

            var record = FormApi.GetFormRecordData(form.Id, recordId);
            Assert.Equal("Hello", record["title"]);
            Assert.Equal("a b", record["remark"]);
            Assert.Equal(Startup.Directory.GetUserByAccount("admin").ID, record["createId"]);

            long total;
            var logs = ServiceHelper.OperationLogService.Search(new OptLogEsSearchModel { FormId = form.Id, RecorldId = recordId }, out total);
            var log = Assert.Single(logs);
            Assert.Equal((int)OperationType.InsertRecord, log.OptType);
            Assert.Contains("Hello", log.OptAfter);
        }
    }
}
