/*
 * Helpers for reading values from XML item nodes, including turning a style node into a CmfStyle.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Aras.Cmf.Publishing.Core
{
    internal static class QmsUtils
    {
        /// <summary>
        /// Returns null for a null node. Otherwise every field except borderColor is set, and a
        /// missing child element gives an empty string; for example, a node with only font_size
        /// gives empty strings everywhere but fontSize.
        /// </summary>
        public static CmfStyle GetCmfStyleFromAmlNode(XmlNode styleAmlNode)
        {
            if (styleAmlNode == null)
            {
                return null;
            }

            return new CmfStyle()
            {
                backgroundColor = getItemProperty(styleAmlNode, "background_color"),
                textColor = getItemProperty(styleAmlNode, "text_color"),
                fontFamily = getItemProperty(styleAmlNode, "font_family"),
                fontStyle = getItemProperty(styleAmlNode, "font_style"),
                fontSize = getItemProperty(styleAmlNode, "font_size"),
                fontWeight = getItemProperty(styleAmlNode, "font_weight"),
                textDecoration = getItemProperty(styleAmlNode, "text_decoration"),
                textAlign = getItemProperty(styleAmlNode, "text_align")
            };
        }

        /// <summary>
        /// SelectSingleNode evaluates property as an XPath relative to node, so a plain name
        /// matches a direct child. A null node or no match gives an empty string, never null.
        /// </summary>
        public static string getItemProperty(XmlNode node, string property)
        {
            XmlNode el = node?.SelectSingleNode(property);
            return el == null ? string.Empty : el.InnerText;
        }
    }
}
