/*
 * Turns one item returned by a query into one or more graph nodes, each backed by a chain of items
 * that starts with that item. BuildNodes first checks that the item's query reference path ends
 * with the external path. It then either returns the item alone, follows every descendant carrying
 * the end alias back up to it, or descends level by level along the internal reference path.
 * GraphConnectorDefinition.BuildConnectors calls BuildNodes for each target it finds. The two
 * connector lists start empty, and nothing in this class adds to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.GraphNavigation
{
    internal class GraphNodeDefinition : GraphPartDefinition<NodeType>
    {
        public QueryItem StartQueryItem { get; }
        public QueryItem EndQueryItem { get; }
        public string ExternalQueryReferencePath { get; }
        public string InternalQueryReferencePath { get; }
        public List<GraphConnectorDefinition> OutgoingConnectors { get; }
        public List<GraphConnectorDefinition> IncomingConnectors { get; }

        public GraphNodeDefinition(
            string id,
            NodeType nodeType,
            string nodeViewCardId,
            QueryItem startQueryItem,
            QueryItem endQueryItem,
            string externalQueryReferencePath,
            string internalQueryReferencePath)
            : base(id, nodeType, nodeViewCardId)
        {
            StartQueryItem = startQueryItem;
            EndQueryItem = endQueryItem;
            ExternalQueryReferencePath = externalQueryReferencePath;
            InternalQueryReferencePath = internalQueryReferencePath;
            OutgoingConnectors = new List<GraphConnectorDefinition>();
            IncomingConnectors = new List<GraphConnectorDefinition>();
        }

        /// <summary>
        /// Builds a definition with no id, query items or paths, so BuildNodes yields each item as
        /// a single node. Its "DEFAULT" type lists seven display properties, and its empty builder
        /// method ids make GraphPartType compile the default builders.
        /// </summary>
        public static GraphNodeDefinition CreateDefault(IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod)
        {
            return new GraphNodeDefinition(null,
                new NodeType("DEFAULT", "DEFAULT", null, string.Empty, string.Empty, new[]
                {
                        new TypeProperty("icon", "{@icon}", (string)null, methodTypeCompiler, cacheMethod),
                        new TypeProperty("type",  "{@type}", (string)null, methodTypeCompiler, cacheMethod),
                        new TypeProperty("name", "{name}", (string)null, methodTypeCompiler, cacheMethod),
                        new TypeProperty("keyed_name", "{keyed_name}", (string)null, methodTypeCompiler, cacheMethod),
                        new TypeProperty("generation", "{major_rev}.{generation}", (string)null, methodTypeCompiler, cacheMethod),
                        new TypeProperty("classification",  "{classification}", (string)null, methodTypeCompiler, cacheMethod),
                        new TypeProperty("state",  "{state}", (string)null, methodTypeCompiler, cacheMethod)
                }, methodTypeCompiler, cacheMethod),
                null, null, null, null, null);
        }
        public IEnumerable<GraphNode> BuildNodes(Item firstItem, GraphViewDefinition gvd)
        {
            // A non-empty external path must match the end of the item's own path, compared
            // ordinally; otherwise the item yields no node at all.
            if (!string.IsNullOrEmpty(ExternalQueryReferencePath) && !firstItem.getProperty("QB_query_reference_path").EndsWith(ExternalQueryReferencePath, StringComparison.Ordinal))
            {
                yield break;
            }
            // A single-item node is returned when no start item is set, or when start and end
            // compare equal and there is no internal path.
            if (StartQueryItem == null || (StartQueryItem == EndQueryItem && string.IsNullOrEmpty(InternalQueryReferencePath)))
            {
                yield return new GraphNode(new[] { firstItem }, this);
                yield break;
            }

            // Shared by every chain built in this call, so one XML element always maps to the same
            // Item.
            IDictionary<XmlElement, Item> itemsCache = new Dictionary<XmlElement, Item>();
            if (string.IsNullOrEmpty(InternalQueryReferencePath))
            {
                // Every Item with the end alias anywhere below a Relationships element under the
                // first item is an end point; when none is found, the item still becomes one node
                // on its own.
                var endNodes = string.Format(CultureInfo.InvariantCulture, "descendant::Relationships/Item[@alias='{0}']", EndQueryItem.Alias);
                var relationships = firstItem.node.SelectNodes(endNodes).OfType<XmlElement>().ToList();
                if (relationships.Count == 0)
                {
                    yield return new GraphNode(new[] { firstItem }, this);
                    yield break;
                }
                // Each end point gives its own node, so three matching descendants yield three
                // nodes that all start with firstItem.
                foreach (XmlElement endNode in firstItem.node.SelectNodes(endNodes))
                {
                    var itemsChain = new List<Item>();
                    var walker = endNode;
                    do
                    {
                        var currentItem = TryGetOrAdd(itemsCache, firstItem, walker);
                        itemsChain.Add(currentItem);
                        // Stepping up two levels skips the Relationships element; the loop stops
                        // on reaching firstItem's element, which the end element must lie below.
                        walker = (XmlElement)walker.ParentNode.ParentNode;
                    }
                    while (walker != firstItem.node);
                    // firstItem is added last and the list is reversed, giving a chain from
                    // firstItem down to the end item.
                    itemsChain.Add(firstItem);
                    itemsChain.Reverse();

                    yield return new GraphNode(itemsChain, this);
                }
            }
            else
            {
                // Each segment of the internal path names a query reference whose child alias
                // selects the relationship items on the next level down.
                var internalReferencePathRelations = InternalQueryReferencePath.Split('/').Select(refId => gvd.QueryDefinition.QueryReferenceByRefId[refId]).Select(queryReference => queryReference.ChildQueryItem.Alias);
                // Holds the chains found so far, starting with one chain that holds firstItem
                // alone.
                List<List<Item>> nodeItems = new List<List<Item>>() { new List<Item> { firstItem } };
                foreach (var currentRelation in internalReferencePathRelations)
                {
                    var newItemsOnCurrentLevel = new List<List<Item>>();
                    // Only direct Relationships children are matched at each level, unlike the
                    // descendant search in the branch above.
                    var relationshipXmlPath = string.Format(CultureInfo.InvariantCulture, "Relationships/Item[@alias='{0}']", currentRelation);
                    foreach (var itemsChain in nodeItems)
                    {
                        var relationships = itemsChain.Last().node.SelectNodes(relationshipXmlPath);
                        var relationshipNodes = relationships.OfType<XmlElement>().ToList();
                        if (relationshipNodes.Count > 0)
                        {
                            // Each match extends a copy of the current chain, so a chain with two
                            // matching children becomes two chains; a chain with no match is not
                            // carried to the next level.
                            newItemsOnCurrentLevel.AddRange(relationshipNodes.Select(node => new List<Item>(itemsChain) { TryGetOrAdd(itemsCache, firstItem, node) }));
                        }
                    }
                    // When no chain can be extended, the descent stops and the previous level's
                    // chains are kept: for path "r1/r2" where no r1 item has an r2 child, the
                    // result is the chains ending at each r1 item.
                    if (newItemsOnCurrentLevel.Count <= 0)
                    {
                        break;
                    }
                    nodeItems = newItemsOnCurrentLevel;
                }
                foreach (var itemsChain in nodeItems)
                {
                    yield return new GraphNode(itemsChain, this);
                }
            }
        }
    }
}
