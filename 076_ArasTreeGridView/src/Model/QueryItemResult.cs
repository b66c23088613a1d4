using Aras.Server.Core.QueryBuilder.Utils;
using System;
using System.Xml;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// This holds information used to build the value of a certain source cell in the tree grid view in the format "alias.propertyName".
    /// </summary>
    public class QueryItemResult : IQueryItemResult
    {
        /// <summary>
        /// The XML of the context item that this result reads property values and attributes from.
        /// </summary>
        internal readonly XmlElement ItemXmlElement;

        /// <inheritdoc/>
        public string ItemId { get; }

        /// <summary>
        /// Only the element is required; the id, alias and reference path may be null. The alias is
        /// passed on to every property lookup below.
        /// </summary>
        internal QueryItemResult(XmlElement contextItemXmlElement, string contextItemId, string queryItemAlias, string queryReferencePath)
        {
            ItemXmlElement = contextItemXmlElement ?? throw new ArgumentNullException(nameof(contextItemXmlElement));
            ItemId = contextItemId;
            QueryAlias = queryItemAlias;
            QueryReferencePath = queryReferencePath;
        }

        /// <summary>
        /// Gets the property value of given property from this query item result (<see cref="IQueryItemResult"/>).
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <returns>The value of the property or null if there isn't such.</returns>
        public string GetProperty(string name)
        {
            // Resolves the property through the query alias, so the same name can be read per
            // alias from one result element.
            return GetPropertyAttributeUtil.GetProperty(QueryAlias, ItemXmlElement, name);
        }

        /// <summary>
        /// Gets the property attribute value of given property of this query item result (<see cref="IQueryItemResult"/>).
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <returns>The value of the attribute or null if there isn't such.</returns>
        public string GetPropertyAttribute(string propertyName, string attributeName)
        {
            // Uses the same alias-based lookup as GetProperty, but returns an attribute of the
            // property instead of its value.
            return GetPropertyAttributeUtil.GetPropertyAttribute(QueryAlias, ItemXmlElement, propertyName, attributeName);
        }

        /// <inheritdoc/>
        public string QueryAlias { get; }

        /// <inheritdoc/>
        public string QueryReferencePath { get; }
    }
}
