/*
 * Covers metadata types: creating them, reading their attributes and lists, and inserting,
 * updating, copying, reading and deleting their records. NewType is the shared setup. It signs in
 * as admin, builds the example form in the metadata group, creates the type and adds the stored
 * form's fields. It then keeps the new id in _lastId so the next call can wait for a later one.
 */
using Example;
using MelvoZa.Form.Core;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;
using Xunit;

namespace MelvoZa.Form.Core.Tests
{
    [Collection("start")]
    public class MetaTypeTests
    {
        private static string _lastId = "";

        /// <summary>A metadata type with the text fields title and remark; CreateMetaType's id is the current second.</summary>
        private static FormInfo NewType(string name)
        {
            var admin = Startup.SignIn("admin");
            // Polls every 100 ms until the second-resolution timestamp sorts after the last id, so
            // types made in quick succession do not share an id.
            while (DateTime.Now.ToString("yyMMddHHmmss").CompareTo(_lastId) <= 0)
            {
                Thread.Sleep(100);
            }
            var dto = Program.ExampleForm(Utility.MetaDataGroupId, "unused", admin.ID);
            dto.FormName = name;
            var type = FormApi.CreateMetaType(dto);
            _lastId = type.Id;
            // Fields are added from the stored form after creation, and the tests then see title
            // and remark as attributes titleBox and remarkBox with a table named from the type id.
            FormHelper.AddFormFields(ServiceHelper.FormService.Get(type.Id));
            return type;
        }

        [Fact]
        public void CreatesTypesAndKeepsTheirRecords()
        {
            var name = Make.Unique("type");
            var type = NewType(name);

            var model = FormApi.GetMetaType(type.Id, "", true);
            Assert.Equal(name, model.TypeName);
            Assert.Equal(new[] { "titleBox", "remarkBox" }, model.MetaAttrList.Select(a => a.AttrId));
            Assert.Equal("metadata_" + type.Id, model.FormModel.TableName);
            Assert.Contains(FormApi.GetMetaTypeList(), t => t.TypeId == type.Id);
            Assert.Equal(type.Id, Assert.Single(FormApi.GetMetaTypeListByName(name, true)).TypeId);
            Assert.Empty(FormApi.GetMetaTypeListByName(Make.Unique("noname")));
            Assert.Equal("title", FormApi.GetMetaAttr(type.Id, "titleBox").AttrName);
            Assert.Equal(2, FormApi.GetMetaAttrDisplayList(type.Id).Count);

            // Record data is passed as field=value pairs separated by |. The update changes only
            // title, so the copy made afterwards still carries remark b.
            var id = FormApi.InsertMetaTypeRecordData("title=a|remark=b", type.Id);
            Assert.Equal(id, FormApi.UpdateMetaTypeRecordData("title=c", type.Id, id));
            var other = FormApi.SaveMetaTypeRecordData("title=d", type.Id, saveType: "insert");
            var copy = FormApi.CopyMetaTypeRecordData(type.Id, id);

            var record = FormApi.GetMetaTypeRecordData(type.Id, id, "", Startup.Token);
            Assert.Equal("c", record.MetaAttrList.Single(a => a.AttrId == "titleBox").AttrValue);
            Assert.Equal("b", FormApi.GetMetaAttrRecordDataList(type.Id, copy).Single(a => a.AttrId == "remarkBox").AttrValue);
            // The plural read takes comma-separated record ids and returns a map from record id to
            // attribute id to value.
            Assert.Equal("d", FormApi.GetMetaAttrRecordDataLists(type.Id, id + "," + other)[other]["titleBox"].AttrValue);
            Assert.True(FormApi.DeleteMetaTypeRecordData(type.Id, id));
            // After deletion, the plain form-record read on the type's id finds nothing.
            Assert.Empty(FormApi.GetFormRecordData(type.Id, id));
        }

        [Fact]
        public void UnknownTypesAttributesAndRecordsGiveNothing()
        {
            var type = NewType(Make.Unique("type"));
            Assert.Null(FormApi.GetMetaType(Make.Unique("notype")));
            Assert.Null(FormApi.GetMetaTypeRecordData(Make.Unique("notype"), "x"));
            Assert.Null(FormApi.GetMetaAttr(type.Id, "noBox"));
            Assert.Empty(FormApi.GetMetaAttrRecordDataList(type.Id, Make.Unique("norecord")));
            Assert.Empty(FormApi.GetMetaAttrList(Make.Unique("notype")));
        }

        [Fact]
        public void PagedListCountsOnlyWhatItLists()
        {
            var published = NewType(Make.Unique("type"));
            var draft = NewType(Make.Unique("type"));
            // TogglePublish turns the second new type into a draft, so the page must list the
            // first type and not the second.
            ServiceHelper.FormService.TogglePublish(draft.Id);

            int total;
            var page = FormApi.GetMetaTypeListPage(1, 997, "edoc2v5", out total);

            Assert.Contains(page, t => t.TypeId == published.Id);
            Assert.DoesNotContain(page, t => t.TypeId == draft.Id);
            // The total must equal the listed count, so unpublished types are left out of the
            // count as well as the list.
            Assert.Equal(page.Count, total);
        }

        [Fact]
        public void RecordOfARequestedVersionComesFromThatVersion()
        {
            var type = NewType(Make.Unique("type"));
            var other = Make.Form();
            Make.DevelopOn(type.Id, other.Id);
            // The record is saved into version 0 after development starts on the type, and it is
            // read back from that same version.
            var id = FormApi.SaveMetaTypeRecordData("title=dev", type.Id, "0", saveType: "insert");

            var record = FormApi.GetMetaTypeRecordData(type.Id, id, "0");

            Assert.Equal("dev", record.MetaAttrList.Single(a => a.AttrId == "titleBox").AttrValue);
        }
    }
}
