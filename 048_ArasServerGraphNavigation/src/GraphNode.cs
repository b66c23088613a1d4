using System.Collections.Generic;
using System.Linq;
using Aras.IOM;

namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// One node of a graph: the chain of items its definition cuts out of a result, its key and
    /// values built by the node type, and the keys of the connectors the client may expand.
    /// The key names the node's first item.
    /// </summary>
    internal class GraphNode
    {
        public enum ConnectorsStates
        {
            NoState,
            AllConnectorsExpanded
        }

        public NodeKey Key { get; }
        public IList<Item> Items { get; }
        public GraphNodeDefinition Definition { get; }
        public IDictionary<string, string> Properties { get; }
        public IList<ConnectorKey> IncomingConnectors { get; set; } = new List<ConnectorKey>();
        public IList<ConnectorKey> OutgoingConnectors { get; set; } = new List<ConnectorKey>();
        public ConnectorsStates connectorsStateIncoming;
        public ConnectorsStates connectorsStateOutgoing;

        public GraphNode(IList<Item> items, GraphNodeDefinition definition)
        {
            Items = items;
            Definition = definition;
            var itemType = definition.TypeDefinition.ItemType;
            var firstItem = items.First();
            Key = new NodeKey
            {
                NodeId = definition.TypeDefinition.GetKey(items),
                GraphViewNodeId = definition.Id,
                ItemId = firstItem.getID(),
                ItemTypeId = firstItem.getAttribute("typeId") ?? itemType?.Id
            };
            Properties = definition.TypeDefinition.GetValues(items, itemType);
        }
    }
}
