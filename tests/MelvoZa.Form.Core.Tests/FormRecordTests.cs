/*
 * Drives record storage through FormApi and TableHelper: saving from pipe-separated name=value
 * text, reading one or several records, copying, deleting, operation logs, display values,
 * choosing the table by version, and cached reads. Logs reads a form's operation log, optionally
 * narrowed to one record and ordered by opttime, so tests can see which changes were recorded.
 * Tests that change FormRecordDataCacheSecond restore it in a finally block, because every test in
 * the collection shares that setting.
 */
using Example;
using MelvoZa.Form.Core;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.IApi.Domain;
using Xunit;
using DataTypes = MelvoZa.Form.DbProvider.DapperExtensions.Data.DataTypes;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class FormRecordTests
    {
        /// <summary>
        /// Searches by form and optional record id and discards the total count.
        /// </summary>
        private static List<OperationLogInfo> Logs(string formId, string recordId = null)
        {
            long total;
            return ServiceHelper.OperationLogService.Search(new OptLogEsSearchModel { FormId = formId, RecorldId = recordId, OrderBy = "opttime" }, out total);
        }

        [Fact]
        public void SavesReadsCopiesAndDeletesRecords()
        {
            var form = Make.Form();
            var lilei = Startup.Directory.GetUserByAccount("lilei");
            // lilei signs in only to capture a token, and then admin becomes the current user. As
            // a result the insert below runs with lilei's token, while the update runs as admin.
            Startup.SignIn("lilei");
            var liToken = Startup.Token;
            var admin = Startup.SignIn("admin");

            // Pairs are URL-escaped, so x%20y is stored as "x y". The Id pair is ignored, and the
            // returned id is generated.
            var id = FormApi.SaveFormRecordData("title=A|remark=x%20y|Id=ignored", form.Id, saveType: "insert", token: liToken);
            Assert.Equal(id, FormApi.SaveFormRecordData("title=B", form.Id, recordId: id, saveType: "update"));
            var record = FormApi.GetFormRecordData(form.Id, id);
            // createId comes from the token's user and updateId from the current user, so the two
            // sources of identity stay separate.
            Assert.Equal(new[] { "B", "x y", lilei.ID, admin.ID }, new[] { record["title"], record["remark"], record["createId"], record["updateId"] });
            // Times are returned as text in yyyy-MM-dd HH:mm:ss form.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", record["createTime"]);

            // The copy gets a new id but keeps the field values.
            var copy = FormApi.CopyFormRecordData(form.Id, id);
            Assert.NotEqual(id, copy);
            Assert.Equal("x y", FormApi.GetFieldData(form.Id, "", copy, "remark"));
            // Ids are passed comma-separated and the result is keyed by record id. Its order is
            // not relied on, so both sides are sorted.
            Assert.Equal(new[] { copy, id }.OrderBy(k => k), FormApi.GetFormRecordDatas(form.Id, id + "," + copy).Keys.OrderBy(k => k));
            Assert.Equal("B", FormApi.GetFormRecordDatas1(form.Id, id + "," + copy)[copy]["title"]);
            Assert.Contains(FormApi.GetFormRecordDataPair(form.Id, id), p => p.Key == "title" && p.Value == "B");
            Assert.Equal("B", FormApi.GetFormRecordDataByField(form.Id, "", "remark", "x y")["title"]);
            Assert.True(FormApi.IsExistRecordDataByField(form.Id, "", "title", "B"));
            Assert.False(FormApi.IsExistRecordDataByField(form.Id, "", "title", "none"));

            Assert.True(FormApi.DeleteFormRecordData(form.Id, id));
            // A deleted record reads back as an empty dictionary, not as null.
            Assert.Empty(FormApi.GetFormRecordData(form.Id, id));
            // Insert, update and delete each leave exactly one log entry for the record.
            Assert.Equal(new[] { (int)OperationType.InsertRecord, (int)OperationType.UpdateRecord, (int)OperationType.DeleteRecord },
                Logs(form.Id, id).Select(l => l.OptType).OrderBy(t => t));
        }

        [Fact]
        public void RejectedSavesAndDeletesChangeNothing()
        {
            var form = Make.Form();
            // Empty data, an unknown form and an unknown source record each return an empty string
            // instead of an id.
            Assert.Equal("", FormApi.SaveFormRecordData("", form.Id, saveType: "insert"));
            Assert.Equal("", FormApi.SaveFormRecordData("title=a", Make.Unique("noform"), saveType: "insert"));
            Assert.Equal("", FormApi.CopyFormRecordData(form.Id, Make.Unique("norecord")));
            // An unknown token still returns an id, yet nothing can be read back under it.
            var id = FormApi.SaveFormRecordData("title=a", form.Id, saveType: "insert", token: "unknown-token");
            Assert.Empty(FormApi.GetFormRecordData(form.Id, id));
            Assert.False(FormApi.DeleteFormRecordData(form.Id, ""));
            Assert.False(FormApi.DeleteFormRecordData(form.Id, Make.Unique("norecord")));
            Assert.Equal("", FormApi.GetFieldData(form.Id, "", id, "title"));
            // Every operation type up to DeleteRecord is treated as a record change here, and none
            // of them may have been logged.
            Assert.DoesNotContain(Logs(form.Id), l => l.OptType <= (int)OperationType.DeleteRecord);
        }

        [Fact]
        public void DeletingSeveralRecordsLogsEachOne()
        {
            var form = Make.Form();
            var a = FormApi.SaveFormRecordData("title=first", form.Id, saveType: "insert");
            var b = FormApi.SaveFormRecordData("title=second", form.Id, saveType: "insert");

            // Deletes both records in one call; the return value only has to be positive.
            Assert.True(TableHelper.DeleteData(form.Id, null, new[] { a, b }) > 0);

            var deletes = Logs(form.Id).Where(l => l.OptType == (int)OperationType.DeleteRecord).ToList();
            Assert.Equal(2, deletes.Count);
            // Each delete log keeps the removed row in OptBefore, so the row's title appears
            // there.
            Assert.Contains("first", deletes.Single(l => l.RecordId == a).OptBefore);
            Assert.Contains("second", deletes.Single(l => l.RecordId == b).OptBefore);
        }

        [Fact]
        public void LogShowsDisplayValuesOfSelectorsAndDropDowns()
        {
            var user = Startup.SignIn("admin");
            var colours = Make.Form();
            var red = FormApi.SaveFormRecordData("title=Red", colours.Id, saveType: "insert");
            var blue = FormApi.SaveFormRecordData("title=Blue", colours.Id, saveType: "insert");
            // The second form has a member selector and a drop-down bound to the colours form,
            // which shows that form's title field.
            var form = Make.Form(contents: Make.Layout(Make.Box("memberBox", "member", "edoc2SelectMember"),
                Make.Box("colourBox", "colour", "Edoc2DropDownList", ",{\"id\":\"bindtype\",\"value\":\"table\"},{\"id\":\"bindformid\",\"value\":\"" + colours.Id
                    + "\"},{\"id\":\"showfield\",\"value\":\"title\"}")));
            // The member value is a JSON array of id and text pairs. It is escaped before joining,
            // so its characters survive the pipe-separated format.
            var member = "[{\"id\":\"" + user.ID + "\",\"text\":\"Li Lei\"},{\"id\":\"x\",\"text\":\"Han Mei\"}]";

            // The colour value is the two colour record ids, separated by a comma.
            var id = FormApi.SaveFormRecordData("member=" + Uri.EscapeDataString(member) + "|colour=" + red + "," + blue, form.Id, saveType: "insert");

            // The log stores the display texts, Li Lei,Han Mei and Red,Blue, rather than the raw
            // JSON and ids. Reading several records returns the same text for the member.
            var after = Logs(form.Id, id).Single().OptAfter;
            Assert.Contains("\"member\":\"Li Lei,Han Mei\"", after);
            Assert.Contains("\"colour\":\"Red,Blue\"", after);
            Assert.Equal("Li Lei,Han Mei", FormApi.GetFormRecordDatas(form.Id, id)[id]["member"]);
        }

        [Fact]
        public void RecordsAreKeyedByThePrimaryKeyOfTheirTable()
        {
            var table = Make.Unique("t_");
            // Creates a plain table with a code primary key and two rows directly, outside the
            // form service.
            using (var conn = DbHelper.Context("edoc2v5").OpenConnection())
                Dapper.SqlMapper.Execute(conn, "create table " + table + " (code varchar(36) primary key, title varchar(50)); insert into " + table + " values ('a', 'A'), ('b', 'B')");
            var dto = Make.Dto(contents: Make.Layout(Make.Box("titleBox", "title")));
            dto.TableName = table;
            // With the form pointed at this existing table and PrimaryKey set to code, the ids a
            // and b are looked up in that column.
            dto.DataSourceType = DataSourceType.TableInfo;
            dto.PrimaryKey = "code";
            var form = FormApi.CreateForm(dto);

            Assert.Equal("B", FormApi.GetFormRecordDatas(form.Id, "a,b")["b"]["title"]);
            Assert.Equal("B", FormApi.GetFormRecordDatas1(form.Id, "a,b")["b"]["title"]);
        }

        [Fact]
        public void RequestedVersionDecidesTheTable()
        {
            var form = Make.Form();
            var other = Make.Form();
            // After Make.DevelopOn, saving to form at version "0" writes into the table that other
            // reads, as the reads below show.
            Make.DevelopOn(form.Id, other.Id);

            var id = FormApi.SaveFormRecordData("title=dev", form.Id, "0", saveType: "insert");

            Assert.Equal("dev", FormApi.GetFormRecordData(other.Id, id)["title"]);
            // Reading form without a version uses its own table, where the record does not exist.
            Assert.Empty(FormApi.GetFormRecordData(form.Id, id));
            Assert.Equal("dev", FormApi.GetFormRecordDatas1(form.Id, id, "0")[id]["title"]);
            Assert.True(FormApi.DeleteFormRecordData(form.Id, id, "0"));
            Assert.Empty(FormApi.GetFormRecordData(other.Id, id));
        }

        [Fact]
        public void ApiReadReturnsEveryColumnWhenTheCacheSettingIsMissing()
        {
            var form = Make.Form();
            var id = FormApi.SaveFormRecordData("title=t|remark=r", form.Id, saveType: "insert");
            // Keeps the current setting so the finally block can restore it for the other tests.
            var seconds = FormAppConfig.AppSettings["FormRecordDataCacheSecond"];
            FormAppConfig.AppSettings.Remove("FormRecordDataCacheSecond");
            try
            {
                // With the setting removed, the API read still returns every column, including
                // remark.
                Assert.Contains(TableHelper.GetDataForApi(form.Id, "", id), p => p.key == "remark" && p.value == "r");
            }
            finally
            {
                FormAppConfig.AppSettings["FormRecordDataCacheSecond"] = seconds;
            }
        }

        [Fact]
        public void ClearingTheRecordCacheShowsTheStoredRow()
        {
            var form = Make.Form();
            var id = FormApi.SaveFormRecordData("title=old", form.Id, saveType: "insert");
            var seconds = FormAppConfig.AppSettings["FormRecordDataCacheSecond"];
            // Turns on a 60-second record cache for this test.
            FormAppConfig.AppSettings["FormRecordDataCacheSecond"] = "60";
            try
            {
                Assert.Equal("old", FormApi.GetFormRecordData(form.Id, id)["title"]);
                // Changes the row directly in the database, outside the form API, so the next read
                // still serves the cached value.
                DbHelper.Context("edoc2v5").Update(ServiceHelper.FormService.Get(form.Id).TableName).Column("title", "new", DataTypes.Char).Where("Id", id, DataTypes.Char).Execute();
                Assert.Equal("old", FormApi.GetFormRecordData(form.Id, id)["title"]);
                // Clearing the cache for this record makes the next read go back to the table.
                new FormApi().ClearFormRecordDataCache(form.Id, id);
                Assert.Equal("new", FormApi.GetFormRecordData(form.Id, id)["title"]);
            }
            finally
            {
                FormAppConfig.AppSettings["FormRecordDataCacheSecond"] = seconds;
            }
        }
    }
}
