/*
 * Lazily loads one XmlStringResouceProvider per language from an XML file under the web root and
 * keeps it for the life of this instance. A missing file yields null and is not cached, so it is
 * looked up again on the next request.
 */
using System.Collections.Generic;
using System.IO;

namespace MelvoZa.Form.Core
{
    public class XmlStringResouceManagement
    {
        Dictionary<string, XmlStringResouceProvider> _providers = null;
        public XmlStringResouceManagement()
        {
            _providers = new Dictionary<string, XmlStringResouceProvider>();
        }

        public XmlStringResouceProvider GetProvider(string lang)
        {
            if (!_providers.ContainsKey(lang))
            {
                XmlStringResouceProvider provider = Create(lang);
                if (provider != null)
                {
                    _providers.Add(lang, provider);
                }
            }

            // The second check covers the case where Create returned null and nothing was added,
            // so the method returns null.
            if (_providers.ContainsKey(lang))
            {
                return _providers[lang];
            }

            return null;
        }

        private XmlStringResouceProvider Create(string lang)
        {
            // For example, "en" resolves to "<WebRootPath>/eform/lang/en.xml". The language code
            // is used verbatim as the file name.
            string xmlPath = Path.Combine(Utility.WebRootPath, "eform", "lang", string.Format("{0}.xml", lang));
            if (!File.Exists(xmlPath))
            {
                return null;
            }
            return new XmlStringResouceProvider(xmlPath);
        }
    }
}
