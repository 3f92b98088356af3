/*
 * Runs the whole stack once from a console, with each step using the id the step before it
 * returned. Startup.Run wires up identity and services first. The run then creates a group under
 * the published group, creates a form with two text boxes on a new table and adds its fields. It
 * inserts one record and reads it back, then prints the log entries for the form.
 */
using MelvoZa.Form.Core;
using MelvoZa.Form.Core.Api;
using MelvoZa.Form.Core.Helper;
using MelvoZa.Form.IApi.Domain;

namespace Example
{
    /// <summary>
    /// The start, then one short run: a form group, a form with two text fields and its table,
    /// a record saved and read back, and the operation-log entry of the save.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Must come first: it signs in the admin account and sets the Utility identity
            // delegates that the lines below use.
            Startup.Run();
            var user = Utility.CurrentUser;
            Console.WriteLine($"Signed in as {user.Account} ({user.Name})");
            foreach (var system in ServiceHelper.FormGroupService.GetSystemFormGroup())
                Console.WriteLine($"System group: {system.GroupName} {system.Id}");

            var group = ServiceHelper.FormGroupService.Create(user, new FormGroupInfo
            {
                GroupName = "Example group",
                ParentId = ServiceHelper.FormGroupService.GetPublishedGroutId(),
                PublishStatus = PublishStatus.Published
            });
            Console.WriteLine($"Form group: {group.GroupName} {group.Id} under {group.ParentId}");

            // The name ends in a fourteen-digit yyyyMMddHHmmss stamp of local time, so runs a
            // second or more apart get different tables.
            var table = "example_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            var form = ExampleForm(group.Id, table, user.ID);
            var formInfo = FormApi.CreateForm(form);
            // The fields are added from the form as read back by its id, not from the DTO, so they
            // come from the stored row.
            FormHelper.AddFormFields(ServiceHelper.FormService.Get(formInfo.Id));
            Console.WriteLine($"Form: {formInfo.FormName} {formInfo.Id}, table {table}");

            // The record is pipe-separated name=value pairs, and Uri.EscapeDataString turns the
            // remark's space into %20. The returned id is what the read below uses.
            var recordId = FormApi.SaveFormRecordData("title=Hello|remark=" + Uri.EscapeDataString("first record"), formInfo.Id, saveType: "insert");
            Console.WriteLine($"Saved record {recordId}");
            foreach (var field in FormApi.GetFormRecordData(formInfo.Id, recordId))
                Console.WriteLine($"  {field.Key} = {field.Value}");

            long total;
            // The search filters on the form id only, so every logged operation on the new form is
            // listed.
            var logs = ServiceHelper.OperationLogService.Search(new OptLogEsSearchModel { FormId = formInfo.Id }, out total);
            foreach (var log in logs)
                Console.WriteLine($"Log: type {log.OptType} by {log.OptUserName} on record {log.RecordId}: {log.OptAfter}");
        }

        /// <summary>A form on the built-in database with the text fields title and remark.</summary>
        public static FormDTO ExampleForm(string groupId, string table, string creatorId)
        {
            // Contents is a JSON layout with one block b1 holding one column c1, whose controls
            // are the two text boxes. Each box's fieldName is the column name given to TextBox.
            return new FormDTO
            {
                GroupId = groupId,
                FormName = "Example form",
                TableName = table,
                DataSourceType = DataSourceType.BuildIn,
                ConnStringKey = "edoc2v5",
                PrimaryKey = "Id",
                CreatorId = creatorId,
                Contents = "{\"Container\":{\"Blocks\":[{\"Id\":\"b1\",\"Columns\":[{\"Id\":\"c1\",\"Controls\":["
                    + TextBox("title") + "," + TextBox("remark") + "]}]}]}}"
            };
        }

        private static string TextBox(string field)
        {
            // Builds one control's JSON by concatenation: the field becomes Name and fieldName,
            // and with the suffix Box it becomes Id and controlId, so title gives titleBox. The
            // name is inserted unescaped, so it must not contain a quote or backslash.
            return "{\"Id\":\"" + field + "Box\",\"ControlType\":\"edoc2TextBox\",\"Name\":\"" + field
                + "\",\"Setting\":[{\"id\":\"controlId\",\"value\":\"" + field + "Box\"},{\"id\":\"fieldName\",\"value\":\"" + field + "\"}]}";
        }
    }
}
