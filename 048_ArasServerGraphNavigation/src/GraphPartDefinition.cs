/*
 * Holds the id, type and view card shared by node and connector definitions, plus a helper that
 * wraps XML elements as Items.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;

namespace Aras.Server.GraphNavigation
{
    internal abstract class GraphPartDefinition<TypeT>
        where TypeT : GraphPartType
    {
        public string Id { get; }
        public TypeT TypeDefinition { get; }
        public string ViewCardId { get; }

        protected GraphPartDefinition(string id, 
            TypeT type,
            string viewCardId)
        {
            Id = id;
            TypeDefinition = type;
            ViewCardId = viewCardId;
        }

        /// <summary>
        /// Returns the Item cached for the element, or makes a new one sharing domItem's document
        /// and pointing at the element, so repeated walks reuse one Item per element.
        /// </summary>
        protected static Item TryGetOrAdd(IDictionary<XmlElement, Item> itemsCache, Item domItem, XmlElement node)
        {
            if (!itemsCache.TryGetValue(node, out var result))
            {
                result = domItem.newItem();
                result.dom = domItem.dom;
                result.node = node;
                itemsCache[node] = result;
            }
            return result;
        }
    }
}
