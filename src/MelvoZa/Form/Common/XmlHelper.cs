/*
 * Reads values out of XML nodes with a fallback: either an attribute by name or a direct child
 * element's text, with the given default when it is missing.
 */
using System.Xml;

namespace MelvoZa.Form.Common
{
    public static class XmlHelper
    {
        public static string GetAttributeValue(XmlNode node, string attributeName, string defaultValue)
        {
            // Attributes is null on nodes that are not elements, so ?. yields the default there.
            // An attribute that is present but empty returns empty, not the default.
            XmlAttribute attribute = node.Attributes?[attributeName];
            return attribute == null ? defaultValue : attribute.Value;
        }

        /// <summary>
        /// InnerText of the first child element with the given local name, whatever its namespace.
        /// </summary>
        public static string GetChildNodeValue(XmlNode node, string childNodeName, string defaultValue)
        {
            // Only direct children are searched, and InnerText joins the text of all of that
            // child's descendants.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == childNodeName)
                {
                    return child.InnerText;
                }
            }
            return defaultValue;
        }
    }
}
