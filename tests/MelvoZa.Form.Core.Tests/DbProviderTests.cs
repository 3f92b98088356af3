/*
 * Exercises the table-level database API on the edoc2v5 connection. It covers creating a form's
 * table with its standard columns, adding fields from the form layout, and writing rows through a
 * context whose transaction is committed, rolled back or disposed. Fields indexes a table's column
 * list by name.
 */
using System.Data;
using Example;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.DbProvider.DapperExtensions.Data;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class DbProviderTests
    {
        private static Dictionary<string, DataFieldInfo> Fields(string table)
        {
            return DbHelper.DbApi("edoc2v5").GetTableFields(table).ToDictionary(x => x.Name);
        }

        [Fact]
        public void AFormTableIsCreatedAndItsFieldsAddedAndDeleted()
        {
            var form = Make.Form(Make.Group().Id, Make.Layout(Make.Box("titleBox", "title"), Make.Box("dayBox", "day", "edoc2Date"),
                Make.Box("bodyBox", "body", "edoc2RichText"), Make.Box("CreateTimeBox", "CreateTime")), false);
            var dto = ServiceHelper.FormService.Get(form.Id);
            var db = DbHelper.DbApi("edoc2v5");

            // Both create calls and both add-field calls run twice, to show that repeating them
            // leaves the schema unchanged. The table check is case sensitive, so the upper-cased
            // name is not found.
            FormHelper.CreateTableIfNotExist(dto);
            FormHelper.CreateTableIfNotExist(dto);
            Assert.True(db.CheckTableExist(dto.TableName));
            Assert.False(db.CheckTableExist(dto.TableName.ToUpper()));
            Assert.Contains(dto.TableName, db.GetDbTables());
            var standard = db.GetTableFields(dto.TableName);
            // These are the five standard columns in order. Id is a not-null primary key of length
            // 50.
            Assert.Equal(new[] { "Id", "createTime", "modifiedTime", "createId", "updateId" }, standard.Select(x => x.Name));
            Assert.True(standard[0].IsPrimaryKey && standard[0].NotNull && standard[0].Length == 50);
            Assert.Equal(new[] { "string", "date", "date", "string", "string" }, standard.Select(x => x.ControlDbType));

            FormHelper.AddFormFields(dto);
            // The expected 9 columns are the 5 standard ones plus title, day, body and extra.
            // CreateTimeBox and "UPDATEID" match existing columns despite their case, so they add
            // nothing.
            FormHelper.AddFormFields(dto);
            FormHelper.AddFormField(form.Id, "extra", "", "edoc2TextBox");
            FormHelper.AddFormField(form.Id, "UPDATEID", "", "edoc2TextBox");
            var fields = Fields(dto.TableName);
            Assert.Equal(9, fields.Count);
            // A text box becomes a nullable varchar(500), a date control becomes datetime, and
            // rich text becomes longtext.
            Assert.Equal(("varchar", 500, false), (fields["title"].Type, fields["title"].Length, fields["title"].NotNull));
            Assert.Equal(("datetime", "date"), (fields["day"].Type, fields["day"].ControlDbType));
            Assert.Equal("longtext", fields["body"].Type);
            Assert.Equal("varchar", fields["extra"].Type);

            FormHelper.DeleteFormField(dto, "extra");
            Assert.False(Fields(dto.TableName).ContainsKey("extra"));
        }

        [Fact]
        public void RowsWrittenInATransactionAreSeenOnlyAfterCommit()
        {
            // The default fields include title and remark, which the inserts below write.
            var dto = ServiceHelper.FormService.Get(Make.Form(Make.Group().Id, null, false).Id);
            FormHelper.AddFormFields(dto);
            var table = dto.TableName;
            // The time is cut to whole seconds so that it equals the value read back from the
            // datetime column.
            var now = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            var db = DbHelper.DbApi("edoc2v5");
            // The reader matches only ids a and b, joined with OR, and aliases Id to ID.
            Func<DataTable> read = () => db.QueryDataTable(table, "`Id` as ID,*", new ParamWhere("edoc2v5").OrWhere("Id", "a", CompareType.Equal).OrWhere("Id", "b", CompareType.Equal));

            // The reader uses a separate connection, so the three inserts stay invisible to it
            // until the commit.
            var context = DbHelper.Context("edoc2v5").UseTransaction(true);
            foreach (var id in new[] { "a", "b", "c" })
            {
                Assert.Equal(1, context.Insert(table).Column("Id", id, DataTypes.Char).Column("createTime", now, DataTypes.Date).Column("modifiedTime", now, DataTypes.Date)
                    .Column("createId", "u", DataTypes.Char).Column("updateId", "u", DataTypes.Char).Column("title", "标题 " + id, DataTypes.Char).Column("remark", null, DataTypes.Char).Execute());
            }
            // This update matches b on both conditions and hits one row. An update with no columns
            // reports 0.
            Assert.Equal(1, context.Update(table).Column("remark", "r", DataTypes.Char).Where("Id", "b", DataTypes.Char).Where("createId", "u", DataTypes.Char).Execute());
            Assert.Equal(0, context.Update(table).Where("Id", "b", DataTypes.Char).Execute());
            Assert.Equal(0, read().Rows.Count);
            context.Commit().UseTransaction(false);

            var rows = read();
            Assert.Equal(new[] { "a", "b" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["ID"]).OrderBy(x => x));
            Assert.Equal(now, (DateTime)rows.Rows[0]["createTime"]);
            // A null value with Equal matches NULL remarks, so rows a and c come back, because b
            // now holds "r".
            var noRemark = db.QueryDataTable(table, "*", new ParamWhere("edoc2v5").AndWhere("remark", null, CompareType.Equal));
            Assert.Equal(new[] { "a", "c" }, noRemark.Rows.Cast<DataRow>().Select(r => (string)r["Id"]).OrderBy(x => x));
            Assert.Equal("标题 a", noRemark.Rows.Cast<DataRow>().Single(r => (string)r["Id"] == "a")["title"]);

            context.UseTransaction(true);
            Assert.Equal(1, context.Delete(table).Where("Id", "a", DataTypes.Char).Execute());
            // The delete is rolled back, so a and b are still found.
            context.Rollback().UseTransaction(false);
            Assert.Equal(2, read().Rows.Count);
            // The context is disposed without a commit, so its deletes are discarded and both rows
            // remain. Deleting a missing id reports 0.
            using (var deleting = DbHelper.Context("edoc2v5").UseTransaction(true))
            {
                Assert.Equal(0, deleting.Delete(table).Where("Id", "none", DataTypes.Char).Execute());
                deleting.Delete(table).Where("Id", "a", DataTypes.Char).Execute();
                deleting.Delete(table).Where("Id", "b", DataTypes.Char).Execute();
            }
            Assert.Equal(2, read().Rows.Count);
        }
    }
}
