using System.Collections.Generic;

namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// The nodes and connectors a graph view request answers with.
    /// </summary>
    internal class Graph
    {
        public string Name { get; set; }
        public string GraphViewDefinitionId { get; set; }
        public IList<GraphNode> Nodes { get; } = new List<GraphNode>();
        public IList<GraphConnector> Connectors { get; } = new List<GraphConnector>();
    }
}
