using System;
using System.Xml;

namespace Aras.Server.Core.QueryBuilder.Utils
{
    /// <summary>
    /// Reads a property, or an attribute of a property, of the item with the given query alias: the
    /// element itself when its alias matches (or no alias is given), else the first nested item
    /// with that alias. Gives null when there is no such item or property.
    /// </summary>
    internal static class GetPropertyAttributeUtil
    {
        internal static string GetProperty(string alias, XmlElement itemElement, string propertyName)
        {
            return GetPropertyElement(alias, itemElement, propertyName)?.InnerText;
        }

        internal static string GetPropertyAttribute(string alias, XmlElement itemElement, string propertyName, string attributeName)
        {
            return GetPropertyElement(alias, itemElement, propertyName)?.GetAttributeNode(attributeName)?.Value;
        }

        private static XmlElement GetPropertyElement(string alias, XmlElement itemElement, string propertyName)
        {
            XmlElement aliasItem = string.IsNullOrEmpty(alias) || string.Equals(itemElement.GetAttribute("alias"), alias, StringComparison.Ordinal)
                ? itemElement
                : itemElement.SelectSingleNode(".//Item[@alias='" + alias.Replace("'", string.Empty) + "']") as XmlElement;
            return aliasItem?[propertyName];
        }
    }
}
