/*
 * Round-trips tables through ExcelUtility. Each export writes a workbook to a stream or file, and
 * RenderDataTableFromExcel reads it back by sheet index or name, taking the first row as the
 * header. Every assertion therefore shows what an exporter did to the cell text.
 */
using System.Data;
using MelvoZa.Form.Core.Api.Model;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class ExcelTests
    {
        /// <summary>
        /// Each entry gives a header title, a source field and a formatter. Going by the
        /// assertions, 'tag' strips markup, 'member' joins the text of array items, and 'date10'
        /// turns 2020-01-05 into 05/01/2020 and turns text that is not a date into an empty cell.
        /// </summary>
        private const string Fields = "[{title:'Name',field:'name',formatter:''},{title:'Html',field:'html',formatter:'tag'},"
            + "{title:'Who',field:'who',formatter:'member'},{title:'Day',field:'day',formatter:'date10'}]";

        /// <summary>
        /// The columns are untyped and named name, html, who and day. Each row array must follow
        /// that order.
        /// </summary>
        private static DataTable Table(params object[][] rows)
        {
            var table = new DataTable();
            foreach (var name in new[] { "name", "html", "who", "day" })
                table.Columns.Add(name);
            foreach (var row in rows)
                table.Rows.Add(row);
            return table;
        }

        /// <summary>
        /// Takes the text of every cell, so DBNull becomes "".
        /// </summary>
        private static string[][] Cells(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();
        }

        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
        }

        /// <summary>
        /// Only properties carrying ExcelExport are written, under their HeaderName, so Secret
        /// never appears.
        /// </summary>
        public class Person
        {
            [ExcelExport(HeaderName = "Full name")]
            public string Name { get; set; }

            public string Secret { get; set; }

            [ExcelExport(HeaderName = "Born")]
            public DateTime Born { get; set; }

            [ExcelExport(HeaderName = "Note")]
            public string Note { get; set; }
        }

        [Fact]
        public void FormattedExportReadsBackByIndex()
        {
            var table = Table(
                new object[] { "Ann", "<b>a&amp;b</b>&#65;&copy;<script>x</script>", "[{\"text\":\"A\"},{\"text\":\"B\"}]", "2020-01-05" },
                new object[] { " Bob ", "&iexcl;x", "{\"id\":1}", "not a date" });
            var back = ExcelUtility.RenderDataTableFromExcel(ExcelUtility.ExportDataTableToExcel(Fields, table), 0, 0);

            Assert.Equal(new[] { "Name", "Html", "Who", "Day" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // " Bob " comes back trimmed. An object in the member column is left as it was, and
            // the bad date gives "".
            Assert.Equal(new[] { new[] { "Ann", "a&amp;b&#169;", "A,B", "05/01/2020" }, new[] { "Bob", "&#161;x", "{\"id\":1}", "" } }, Cells(back));

            // An empty table still writes the header row, so all four columns come back.
            var empty = ExcelUtility.RenderDataTableFromExcel(ExcelUtility.ExportDataTableToExcel(Fields, Table()), 0, 0);
            Assert.Equal(4, empty.Columns.Count);
            Assert.Empty(empty.Rows);
        }

        [Fact]
        public void PlainExportsReadBackBySheetNameAndFromFiles()
        {
            var table = Table(new object[] { "Ann", "x", null, "2020-01-05" }, new object[] { "Bob", "y", "z", "d" });
            // ExportDataTableToExcel1 writes the raw values onto "sheet1", and they read back
            // unchanged.
            Assert.Equal(Cells(table), Cells(ExcelUtility.RenderDataTableFromExcel(ExcelUtility.ExportDataTableToExcel1(table), "sheet1", 0)));

            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var orders = book.CreateSheet("Orders");
            // The null entry leaves sheet row 2 absent, and Bob's missing "When" cell reads back
            // as DBNull. The reader skips the absent row and returns three data rows.
            var rows = new[] { new[] { "Customer", "When", "Qty" }, new[] { "Ann", "2020-01-05", "1" }, null, new[] { "Bob", null, "2" }, new[] { "Cy", "2020-01-07", "3" } };
            for (var r = 0; r < rows.Length; r++)
            {
                if (rows[r] == null) continue;
                var row = orders.CreateRow(r);
                for (var c = 0; c < 3; c++)
                    if (rows[r][c] != null) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            var stream = new MemoryStream();
            book.Write(stream);
            var read = ExcelUtility.RenderDataTableFromExcel(new MemoryStream(stream.ToArray()), "Orders", 0);
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, read.Rows.Cast<DataRow>().Select(r => r["Customer"]));
            Assert.Equal(DBNull.Value, read.Rows[1]["When"]);
            var blankRow = TempFile();
            File.WriteAllBytes(blankRow, stream.ToArray());
            try
            {
                Assert.Equal(3, ExcelUtility.RenderDataTableFromExcel(blankRow).Rows.Count);
                // With no controls, the form reader keeps the same three rows.
                Assert.Equal(3, ExcelUtility.RenderDataTableFromFormExcel(new List<ControlModel>(), blankRow).Rows.Count);
            }
            finally
            {
                File.Delete(blankRow);
            }

            var dated = new DataTable();
            dated.Columns.Add("when", typeof(DateTime));
            dated.Columns.Add("n", typeof(int));
            dated.Rows.Add(new DateTime(2021, 3, 4, 5, 6, 7), 1);
            dated.Rows.Add(DBNull.Value, 2);
            var expected = new[] { new[] { "2021-03-04", "1" }, new[] { "", "2" } };
            // RenderDataTableToExcel writes "Sheet0" and puts dates as yyyy-MM-dd without the
            // time. A DBNull date is written empty.
            Assert.Equal(expected, Cells(ExcelUtility.RenderDataTableFromExcel(ExcelUtility.RenderDataTableToExcel(dated), "Sheet0", 0)));

            var file = TempFile();
            try
            {
                ExcelUtility.RenderDataTableToExcel(dated, file);
                var back = ExcelUtility.RenderDataTableFromExcel(file);
                Assert.Equal(new[] { "when", "n" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(expected, Cells(back));

                // The control named "WHEN" matches the "when" header despite case, so that column
                // takes the control's FiledName. The header "n" has no control and becomes
                // "Column1".
                var controls = new List<ControlModel> { new ControlModel { Name = "WHEN", FiledName = "f_when" } };
                var form = ExcelUtility.RenderDataTableFromFormExcel(controls, file);
                Assert.Equal(new[] { "f_when", "Column1" }, form.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(expected, Cells(form));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void JsonRowsAndObjectListsExport()
        {
            // Properties missing from a JSON row, and the empty "[]" member list, export as "".
            // The markup around "i" is stripped.
            var json = "{\"rows\":[{\"name\":\"Ann\",\"html\":\"<i>i</i>\",\"day\":\"2020-01-05\"},{\"name\":\"Bob\",\"who\":\"[]\"}]}";
            Assert.Equal(new[] { new[] { "Ann", "i", "", "05/01/2020" }, new[] { "Bob", "", "", "" } },
                Cells(ExcelUtility.RenderDataTableFromExcel(ExcelUtility.RenderDataTableJsonToExcel(Fields, json), "Sheet1", 0)));

            var people = new List<Person> { new Person { Name = "Ann", Secret = "s", Born = new DateTime(1990, 2, 3, 4, 5, 6) }, new Person { Name = "Bob" } };
            var back = ExcelUtility.RenderDataTableFromExcel(ExcelUtility.RenderObjectListToExcel(people), 0, 0);
            Assert.Equal(new[] { "Full name", "Born", "Note" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // A Born left unset exports as 0001-01-01, and a null Note exports as an empty cell.
            Assert.Equal(new[] { new[] { "Ann", "1990-02-03", "" }, new[] { "Bob", "0001-01-01", "" } }, Cells(back));
        }
    }
}
