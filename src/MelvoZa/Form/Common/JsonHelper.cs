using System.Web;

namespace MelvoZa.Form.Common
{
    public static class JsonHelper
    {
        /// <summary>
        /// Escapes text for use inside a JavaScript string literal, without quotes; null gives "".
        /// </summary>
        public static string JsStringEncode(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }
    }
}
