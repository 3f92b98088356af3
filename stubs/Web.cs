// Stand-in for the platform's web utilities (MelvoZa.Web) and its current-request accessor (Code_Expand.HttpContext).
using Microsoft.AspNetCore.Http;

namespace MelvoZa.Web
{
    public static class EDoc2Utility
    {
        /// <summary>
        /// The client address of the current request, or "" outside a request.
        /// </summary>
        public static string UserHostAddress()
        {
            try
            {
                var context = Code_Expand.HttpContext.Current;
                var address = context == null ? null : context.Connection.RemoteIpAddress;
                return address == null ? "" : address.ToString();
            }
            catch
            {
                return "";
            }
        }
    }

    public enum IsAutoLogin
    {
        No = 0,
        Yes = 1
    }

    public class AutoLoginInfo
    {
        public string UserAccount { get; set; }

        public string Sign { get; set; }

        public IsAutoLogin IsAutoLogin { get; set; }
    }
}

namespace Code_Expand
{
    /// <summary>
    /// The current request's context, from the accessor the host hands in at start-up.
    /// </summary>
    public static class HttpContext
    {
        private static IHttpContextAccessor _accessor;

        public static Microsoft.AspNetCore.Http.HttpContext Current
        {
            get { return _accessor == null ? null : _accessor.HttpContext; }
        }

        public static void Configure(IHttpContextAccessor accessor)
        {
            _accessor = accessor;
        }
    }
}
