using MelvoZa.Dto.Org;

namespace MelvoZa.Form.IApi.Service
{
    /// <summary>
    /// What a page-load handler's OnPageLoad receives besides the form and the data pairs.
    /// </summary>
    public class ContextInfo
    {
        public UserInfo UserInfo { get; set; }
    }
}
