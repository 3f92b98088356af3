namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Server-side page-load handlers found in the handler folder.
    /// </summary>
    public class ExtendDao : BaseServiceDao<ExtendTable, ExtendData>
    {
    }

    /// <summary>
    /// Client-side script add-ons found in the script folder.
    /// </summary>
    public class JSExtendDao : BaseServiceDao<JSExtendTable, JSExtendData>
    {
    }
}
