/*
 * Runs stored data sets and data source records against the live database behind the "edoc2v5"
 * connection key. The helpers store a data set row under a fresh unique key and create, with raw
 * SQL, the tables and procedures that row refers to. They also unwrap the nested lists that
 * DataSetApi.ExecDataSet returns. Each test makes its own group, so rows and schema objects from
 * different tests never share names.
 */
using System.Data;
using Dapper;
using Example;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.Data;
using DataTypes = MelvoZa.Form.DbProvider.DapperExtensions.Data.DataTypes;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Form.DbProvider.Models;
using MelvoZa.Form.FormDataSet;
using MelvoZa.Form.FormDataSet.Models;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class DataSetTests
    {
        /// <summary>
        /// Opens a new connection for each statement and disposes it afterwards. It is used only
        /// for DDL that the code under test reads but never creates.
        /// </summary>
        private static void Sql(string sql)
        {
            using (var conn = DbHelper.Context("edoc2v5").OpenConnection())
                conn.Execute(sql);
        }

        /// <summary>
        /// Stores a data set definition in the given group under a new unique key and returns that
        /// key, which is what ExecDataSet takes. type chooses query, execute or procedure handling,
        /// and conString is the connection key the set will run on.
        /// </summary>
        private static string DataSet(string groupId, string sql, ExeuteType type = ExeuteType.SqlQuery, string conString = "edoc2v5")
        {
            var key = Make.Unique("ds");
            ServiceHelper.Service<ExtendSqlExecuteDao>().Insert(new ExtendSqlExecuteData
            {
                Id = Guid.NewGuid().ToString(), Key = key, GroupId = groupId, Sql = sql, ConString = conString, ExeuteType = type
            });
            return key;
        }

        /// <summary>
        /// Data is a list of result sets, each set is a list of rows, and each row is a
        /// name-to-value dictionary. So Row(result, 1) reads the first row of the second set.
        /// </summary>
        private static IDictionary<string, object> Row(DataSetResult result, int set = 0, int row = 0)
        {
            return (IDictionary<string, object>)((IList<object>)((IList<object>)result.Data)[set])[row];
        }

        private static ParameterInfo P(string name, object value, DataTypes type = DataTypes.String, ParameterDirection direction = ParameterDirection.Input)
        {
            return new ParameterInfo { Name = name, Value = value, Type = type, ParamDirection = direction };
        }

        /// <summary>
        /// Moving a source to another group removes it from the first group's list. After deletion,
        /// the existence check reports false and the lookup returns null.
        /// </summary>
        [Fact]
        public void DataSourceRecordsAreStoredListedEditedAndDeleted()
        {
            var service = ServiceHelper.FormService;
            var group = Make.Group().Id;
            var other = Make.Group().Id;
            var id = Guid.NewGuid().ToString();

            Assert.Equal(group, service.CreateDataSource(new DatabaseSourceData { Id = id, GroupId = group }).GroupId);
            Assert.Equal(id, Assert.Single(service.GetDataSourceList(group)).Id);
            Assert.True(service.CheckDataSourceIsExist(id));

            service.EditDataSource(new DatabaseSourceData { Id = id, GroupId = other });
            Assert.Empty(service.GetDataSourceList(group));
            Assert.Equal(other, service.GetDataSourceById(id).GroupId);

            service.DeleteDataSourceByGuid(id);
            Assert.False(service.CheckDataSourceIsExist(id));
            Assert.Null(service.GetDataSourceById(id));
        }

        [Fact]
        public void DataSetsQueryWriteAndCallProceduresOnMariaDb()
        {
            var groupNo = Make.Unique("g");
            var group = ServiceHelper.FormGroupService.Create(Startup.SignIn("admin"), new FormGroupInfo
            {
                GroupName = groupNo, GroupNo = groupNo, ParentId = ServiceHelper.FormGroupService.GetPublishedGroutId(), PublishStatus = PublishStatus.Published
            }).Id;
            // The data sets below name "$system_var_prefix$t", and the inserts only succeed if
            // that resolves to this table. So the table is named "eform_" + group number + "_t".
            var table = "eform_" + groupNo + "_t";
            Sql("create table " + table + " (name varchar(50), n int)");

            // '#name' is written inside quotes and is replaced by the value's text, while @n is a
            // bound parameter. The third insert uses O'Brien to show that a quote in a replaced
            // value still yields one row.
            var insert = DataSet(group, "insert into $system_var_prefix$t (name, n) values ('#name', @n)", ExeuteType.SqlExecute);
            Assert.Equal(1, DataSetApi.ExecDataSet(insert, new[] { P("name", "a"), P("n", 1, DataTypes.Int32) }, "admin").EffectOfRow);
            Assert.Equal(1, DataSetApi.ExecDataSet(insert, group, new[] { P("name", "b"), P("n", 2, DataTypes.Int32) }, "admin").EffectOfRow);
            Assert.Equal(1, DataSetApi.ExecDataSet(insert, group, new[] { P("name", "O'Brien"), P("n", 0, DataTypes.Int32) }, "admin").EffectOfRow);

            // The table now holds a/1, b/2 and O'Brien/0, and rows come back ordered by n
            // descending.
            var query = DataSet(group, "select name, n from $system_var_prefix$t where n > @k or name = '#name' order by n desc");
            // With k=2 no row has n > 2, so only name = 'a' matches and the single set holds one
            // row. The unused parameter x does not make the call fail.
            var result = DataSetApi.ExecDataSet(query, new[] { P("k", 2, DataTypes.Int32), P("name", "a"), P("x", null) }, "admin");
            Assert.Equal(DataSetApiResultCode.ExecSuccess, result.ResultCode);
            Assert.Equal("a", Row(result)["name"]);
            Assert.Single((IList<object>)Assert.Single((IList<object>)result.Data));
            // With k=5 nothing passes the n test, so only the O'Brien row matches, and its n is 0.
            result = DataSetApi.ExecDataSet(query, new[] { P("k", 5, DataTypes.Int32), P("name", "O'Brien") }, "admin");
            Assert.Equal(0L, Convert.ToInt64(Row(result)["n"]));

            var proc = "p_" + groupNo;
            // The procedure both selects a row and sets an out parameter. For a=5, set 0 holds
            // twice = 10 and set 1 holds b = 6.
            Sql("create procedure " + proc + "(in a int, out b int) begin select a * 2 as twice; set b = a + 1; end");
            var call = DataSet(group, proc, ExeuteType.SqlProcedure);
            result = DataSetApi.ExecDataSet(call, group, new[] { P("a", 5, DataTypes.Int32), P("b", null, DataTypes.Int32, ParameterDirection.Output) }, "admin");
            Assert.Equal(DataSetApiResultCode.ExecSuccess, result.ResultCode);
            Assert.Equal(10L, Convert.ToInt64(Row(result)["twice"]));
            Assert.Equal(6L, Convert.ToInt64(Row(result, 1)["b"]));
            // A procedure with no parameters still runs when the parameter list is null.
            Sql("create procedure " + proc + "_n() select 7 as seven");
            result = DataSetApi.ExecDataSet(DataSet(group, proc + "_n", ExeuteType.SqlProcedure), null, "admin");
            Assert.Equal(DataSetApiResultCode.ExecSuccess, result.ResultCode);
            Assert.Equal(7L, Convert.ToInt64(Row(result)["seven"]));

            // A statement that carries a second, table-dropping statement is refused with SqlError
            // and the message "SqlError,DANG SQL" instead of being run.
            var danger = DataSetApi.ExecDataSet(DataSet(group, "select 1; drop table " + table), null, "admin");
            Assert.Equal(DataSetApiResultCode.SqlError, danger.ResultCode);
            Assert.Equal("SqlError,DANG SQL", danger.Msg);
            // The value "x' or 1=1 -- " is compared as literal text. So the single result set is
            // empty rather than holding every row.
            Assert.Empty((IList<object>)Assert.Single((IList<object>)DataSetApi.ExecDataSet(query, new[] { P("k", 5), P("name", "x' or 1=1 -- ") }, "admin").Data));
            // Each failure maps to its own code: an unknown key, an unknown connection key, the
            // "noconn" key and a missing table.
            Assert.Equal(DataSetApiResultCode.DataSetNotExist, DataSetApi.ExecDataSet("no-such-key", group, null, "admin").ResultCode);
            Assert.Equal(DataSetApiResultCode.DbNotSupport, DataSetApi.ExecDataSet(DataSet(group, "select 1", conString: "no-such-connection"), null, "admin").ResultCode);
            Assert.Equal(DataSetApiResultCode.ConnectionStringError, DataSetApi.ExecDataSet(DataSet(group, "select 1", conString: "noconn"), null, "admin").ResultCode);
            Assert.Equal(DataSetApiResultCode.SqlError, DataSetApi.ExecDataSet(DataSet(group, "select * from no_such_table_x"), null, "admin").ResultCode);
        }

        [Fact]
        public void FormObjectListsNameTablesViewsAndProcedures()
        {
            var group = Make.Group().Id;
            var name = Make.Unique("o");
            Sql("create table " + name + "_t (x int)");
            Sql("create view " + name + "_v as select 1 x");
            Sql("create procedure " + name + "_p(in a varchar(10), inout b bigint) begin end");
            var dto = Program.ExampleForm(group, name + "_t", Startup.Directory.GetUserByAccount("admin").ID);
            dto.Id = Make.Unique("f");
            dto.DataSourceType = DataSourceType.TableInfo;
            FormApi.CreateForm(dto);

            Assert.Equal(new[] { name + "_t" }, FormHelper.GetFormTables(group));
            Assert.Contains(name + "_v", FormHelper.GetFormViews(group));
            Assert.Contains(name + "_p", FormHelper.GetFormProcedures(group));
            // Procedure parameters are read with mapped types: varchar becomes String, bigint
            // becomes Int64, and inout becomes InputOutput. A form whose type is TableInfo gets no
            // parameters.
            var ps = FormHelper.GetFormProcedureParams(new FormDTO { TableName = name + "_p", DataSourceType = DataSourceType.ProcedureInfo, ConnStringKey = "edoc2v5" });
            Assert.Equal(new[] { "a", "b" }, ps.Select(p => p.Name));
            Assert.Equal(new[] { DataTypes.String, DataTypes.Int64 }, ps.Select(p => p.Type));
            Assert.Equal(ParameterDirection.InputOutput, ps[1].ParamDirection);
            Assert.Empty(FormHelper.GetFormProcedureParams(new FormDTO { TableName = name + "_p", DataSourceType = DataSourceType.TableInfo, ConnStringKey = "edoc2v5" }));
        }
    }
}
