/*
 * Reads one XML string-resource file when constructed into a name-to-value dictionary and serves
 * lookups from memory afterwards. A missing name falls back to the key itself. The file's item
 * elements are expected to share the root element's namespace.
 */
using System.Collections.Generic;
using System.Xml;
using MelvoZa.Form.Common;

namespace MelvoZa.Form.Core
{
    public class XmlStringResouceProvider : IStringResouceProvider
    {
        Dictionary<string, string> _resourceDict = null;
        public XmlStringResouceProvider(string xmlPath)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(xmlPath);
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xml.NameTable);
            // Binds the prefix sr to the root's namespace because XPath needs a prefix to match
            // namespaced elements. The query then selects every item element at any depth.
            namespaceManager.AddNamespace("sr", xml.DocumentElement.NamespaceURI);
            XmlNodeList itemNodes = xml.DocumentElement.SelectNodes("//sr:item", namespaceManager);

            _resourceDict = new Dictionary<string, string>();
            string name = string.Empty;
            string value = string.Empty;
            foreach (XmlNode item in itemNodes)
            {
                name = XmlHelper.GetAttributeValue(item, "name", string.Empty);
                value = XmlHelper.GetChildNodeValue(item, "value", string.Empty);
                // Indexer assignment lets a later duplicate name overwrite an earlier one instead
                // of throwing. An item without a name attribute is stored under the empty-string
                // key.
                _resourceDict[name] = value;
            }
        }
        #region IStringResouceProvider 成员

        public string GetString(string name)
        {
            if (_resourceDict.ContainsKey(name))
            {
                return _resourceDict[name];
            }

            // An unknown name comes back unchanged; for example, GetString("Save") returns "Save"
            // when the file has no such entry.
            return name;
        }

        public Dictionary<string, string> GetResources()
        {
            // Returns the live dictionary, so changes made by a caller affect later GetString
            // results.
            return _resourceDict;
        }

        #endregion
    }
}
