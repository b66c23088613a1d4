/*
 * Holds one loaded graph view: its id, name and description, the item types with their optional
 * entry nodes, the node and connector definitions, and an optional parsed query definition. The
 * constructor wraps the given lists in ReadOnlyCollection views rather than copying them, so
 * changes made later to those lists still show through. GetConnectorDefinition first resolves a
 * node definition for each item type name, then looks for the connector joining the two nodes, and
 * falls back to defaults when a lookup finds nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;
using Aras.Server.Core.MethodInvocation.Compilers;

#nullable enable

namespace Aras.Server.GraphNavigation; 

internal class GraphViewDefinition
{
    public string Id { get; }
    public string Name { get; }
    public string Description { get; }

    public IReadOnlyList<GraphViewItemType> ItemTypes { get; }
    public IReadOnlyList<GraphNodeDefinition> Nodes { get; }
    public IReadOnlyList<GraphConnectorDefinition> Connectors { get; }
    public ParsedQueryDefinition? QueryDefinition { get; }

    internal GraphViewDefinition(
        string id, string name, string description,
        IList<GraphViewItemType> itemTypes, IList<GraphNodeDefinition> nodes,
        IList<GraphConnectorDefinition> connectors, ParsedQueryDefinition? queryDefinition)
    {
        Id = id; Name = name; Description = description;
        ItemTypes = new ReadOnlyCollection<GraphViewItemType>(itemTypes);
        Nodes = new ReadOnlyCollection<GraphNodeDefinition>(nodes);
        Connectors = new ReadOnlyCollection<GraphConnectorDefinition>(connectors);
        QueryDefinition = queryDefinition;
    }

    /// <summary>
    /// Used by the loader when the id is null or empty. It has an empty id and description, no item
    /// types, nodes or connectors, and no query definition.
    /// </summary>
    public static GraphViewDefinition CreateDefault() =>
        new GraphViewDefinition(string.Empty, "Default", string.Empty,
            System.Array.Empty<GraphViewItemType>(), System.Array.Empty<GraphNodeDefinition>(),
            System.Array.Empty<GraphConnectorDefinition>(), null);

    /// <summary>
    /// The result is never null. A missing node or a missing connector is replaced by a freshly
    /// built default, so callers need no null check.
    /// </summary>
    public GraphConnectorDefinition GetConnectorDefinition(string sourceItemType, string targetItemType,
        IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod)
    {
        // Names are compared exactly, and the first node whose type name matches wins. Later nodes
        // with the same item type name are never chosen.
        GraphNodeDefinition sourceNode = Nodes.FirstOrDefault(definition =>
                                             definition.TypeDefinition.ItemType.Name == sourceItemType)
                                         ?? GraphNodeDefinition.CreateDefault(methodTypeCompiler, cacheMethod);
        GraphNodeDefinition targetNode = Nodes.FirstOrDefault(definition =>
                                             definition.TypeDefinition.ItemType.Name == targetItemType)
                                         ?? GraphNodeDefinition.CreateDefault(methodTypeCompiler, cacheMethod);

        // Connectors are matched with == against both resolved endpoint nodes. When none matches,
        // a default connector is built around those two nodes.
        return Connectors.FirstOrDefault(definition =>
                   definition.SourceNode == sourceNode && definition.TargetNode == targetNode)
               ?? GraphConnectorDefinition.CreateDefault(methodTypeCompiler, cacheMethod, sourceNode, targetNode);
    }
}
