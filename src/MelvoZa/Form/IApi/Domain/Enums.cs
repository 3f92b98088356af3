namespace MelvoZa.Form.IApi.Domain
{
    /// <summary>
    /// Where a form's data lives. TableInfo, BuildIn and InnerTable are one value: a table owned
    /// by the form.
    /// </summary>
    public enum DataSourceType
    {
        TableInfo = 0,
        BuildIn = 0,
        InnerTable = 0,
        ViewInfo = 1,
        ProcedureInfo = 2,
        SQLServer = 3,
        Oracle = 4
    }

    public enum PageType
    {
        Computer = 0,
        NormalPC = 0,
        Form = 0,
        Mobile = 1
    }

    public enum PublishStatus
    {
        Origin = 0,
        UNPUBLISHED = 0,
        Published = 1,
        PUBLISHED = 1
    }

    /// <summary>
    /// Only the names matter: they are compared with ControlInfo.ControlType.
    /// </summary>
    public enum ControlType
    {
        Date,
        Edoc2DropDownList,
        Edoc2SelectFolder,
        Edoc2SelectFile,
        Edoc2Upload,
        Edoc2SelectMember,
        MasterSlave
    }

    /// <summary>
    /// Operation log codes, stored as numbers.
    /// </summary>
    public enum OperationType
    {
        InsertRecord = 1,
        UpdateRecord = 2,
        DeleteRecord = 4,
        DropTable = 8,
        UpdateRecordSql = 128
    }

    public enum AttachmentOperateType
    {
        None = 0,
        Add = 1,
        Modify = 2,
        Del = 3
    }
}
