using System.Collections.Generic;
using Aras.IOM;

namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// One connector of a graph between two nodes, with the items between them and the values its
    /// connector type builds from those items.
    /// </summary>
    internal class GraphConnector
    {
        public ConnectorKey Key { get; }
        public GraphNode From { get; set; }
        public GraphNode To { get; set; }
        public IList<Item> Items { get; }
        public GraphConnectorDefinition Definition { get; }
        public IDictionary<string, string> Properties { get; }

        public GraphConnector(ConnectorKey key, GraphNode from, GraphNode to, IList<Item> items, GraphConnectorDefinition definition)
        {
            Key = key;
            From = from;
            To = to;
            Items = items;
            Definition = definition;
            Properties = definition.TypeDefinition.GetValues(items, definition.TypeDefinition.ItemType);
        }
    }
}
