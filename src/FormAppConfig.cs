/*
 * Loads application settings once, in a static constructor, from eform/setting.config under
 * Utility.FormConfigPath. The key and value of every appSettings/add element go into one shared
 * dictionary exposed by AppSettings. The built-in EformVersion entry is added first, and keys that
 * are already present are skipped, so the file cannot override EformVersion and the first of any
 * duplicate keys wins.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MelvoZa.Form.Core
{
    public static class FormAppConfig
    {
        private static Dictionary<string, string> _appSettings;

        static FormAppConfig()
        {
            _appSettings = new Dictionary<string, string>();

            _appSettings.Add("EformVersion", "2.7.1");

            string configPath = Path.Combine(Utility.FormConfigPath, "eform", "setting.config");
            XmlDocument appDoc = new XmlDocument();
            // A file that is missing or unreadable makes the static constructor throw, which
            // surfaces as a TypeInitializationException on first use of the class.
            appDoc.Load(configPath);
            XmlNodeList nodeList = appDoc.SelectNodes("//appSettings/add");

            foreach (XmlElement item in nodeList)
            {
                string key = item.Attributes["key"].Value;
                string value = item.Attributes["value"].Value;
                if (!_appSettings.ContainsKey(key))
                {
                    _appSettings.Add(key, value);
                }
            }
        }

        public static Dictionary<string, string> AppSettings
        {
            get
            {
                return _appSettings;
            }
        }
    }
}
