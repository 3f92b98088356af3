using System;

namespace MelvoZa.Form.Core.Helper
{
    /// <summary>
    /// Reads request parameters and settings, falling back to a default instead of throwing.
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// The current request's parameter: query string first, then form fields.
        /// </summary>
        public static string GetFormValue(string name, string defaultValue)
        {
            try
            {
                var context = Code_Expand.HttpContext.Current;
                if (context == null) return defaultValue;
                string value = context.Request.Query[name];
                if (string.IsNullOrEmpty(value) && context.Request.HasFormContentType)
                {
                    value = context.Request.Form[name];
                }
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The setting from eform/setting.config.
        /// </summary>
        public static string GetConfigurationSettingsValue(string key, string defaultValue)
        {
            try
            {
                string value;
                return FormAppConfig.AppSettings.TryGetValue(key, out value) ? value : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
