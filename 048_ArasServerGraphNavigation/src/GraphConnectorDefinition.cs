/*
 * Finds the connectors that lead from one graph node to the nodes of a target definition inside
 * the item XML a query returned, and builds the key that names each connector. BuildConnectors
 * searches below the source node's first item for items with the target's start alias and keeps
 * the nearest matches. It walks each match back up to the source to collect the items in between,
 * then filters that chain by the reference path and by the start and end query items. For each
 * surviving chain it asks the target node definition for its nodes. It pairs each node with a copy
 * of the key from BuildConnectorKey, which computes that key once and caches it in this instance.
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
    internal class GraphConnectorDefinition : GraphPartDefinition<ConnectorType>
    {
        public GraphNodeDefinition SourceNode { get; }
        public GraphNodeDefinition TargetNode { get; }
        public QueryItem StartQueryItem { get; }
        public QueryItem EndQueryItem { get; }
        public string InternalQueryReferencePath { get; }
        
        /// <summary>
        /// Filled on the first BuildConnectorKey call and reused afterwards; the view definition
        /// passed in later calls is not read again.
        /// </summary>
        private ConnectorKey _cachedConnectorKey;

        public GraphConnectorDefinition(string id,
            ConnectorType connectorType,
            string connectorViewCardId, 
            GraphNodeDefinition sourceNode,
            GraphNodeDefinition targetNode, 
            QueryItem startQueryItem, 
            QueryItem endQueryItem,
            string internalQueryReferencePath)
            : base(id, connectorType, connectorViewCardId)
        {
            SourceNode = sourceNode;
            TargetNode = targetNode;
            StartQueryItem = startQueryItem;
            EndQueryItem = endQueryItem;
            InternalQueryReferencePath = internalQueryReferencePath;
        }

        /// <summary>
        /// Builds a connector with no id, view card, query items or reference path between the two
        /// given nodes; its type has empty builder method ids, so GraphPartType compiles the
        /// default builders for it.
        /// </summary>
        public static GraphConnectorDefinition CreateDefault(IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod,
            GraphNodeDefinition sourceNode,
            GraphNodeDefinition targetNode)
        {
            return new GraphConnectorDefinition(string.Empty,
                new ConnectorType(string.Empty, string.Empty, null, string.Empty,
                string.Empty,  Array.Empty<TypeProperty>(), methodTypeCompiler, cacheMethod),
                null, sourceNode, targetNode, null, null,
                null);
        }

        public ConnectorKey BuildConnectorKey(GraphViewDefinition gvd)
        {
            if (_cachedConnectorKey == null)
            {
                // The lookup uses only the first segment of the internal reference path, so
                // "r1/r2" looks up "r1"; with no path an empty id is looked up.
                string internalQueryReferenceInitId = !string.IsNullOrEmpty(InternalQueryReferencePath) ? InternalQueryReferencePath.Split('/').First() : string.Empty;
                QueryReference internalQueryReference;
                // A reference id that is not found yields null, which skips the property-pair
                // branch below.
                internalQueryReference = gvd.QueryDefinition.QueryReferenceByRefId.TryGetValue(internalQueryReferenceInitId, out internalQueryReference) ? internalQueryReference : null;

                var result = new ConnectorKey()
                {
                    GraphViewConnectorId = Id
                };

                object propertyPairsObj;

                // Property pairs are read from the conditions stored for that reference under
                // "propertyPairs"; when present they can make the connector a property link
                // instead of a relationship.
                if (internalQueryReference != null && gvd.QueryDefinition.QueryReferencesConditionsData[internalQueryReference].TryGetValue("propertyPairs", out propertyPairsObj))
                {
                    var propertyPairs = propertyPairsObj as Dictionary<string, string>;
                    // A pair mapping "id" to "related_id" or "source_id" marks an ordinary
                    // relationship, so the property name stays unset and the relationship branch
                    // below runs.
                    if (!propertyPairs.Any(currentPair => currentPair.Key == "id" && (currentPair.Value == "related_id" || currentPair.Value == "source_id")))
                    {
                        var returnPair = propertyPairs.First();
                        string[] relationshipPropName = new[] { "id", "related_id", "source_id" };
                        // Of the first pair, the side that is not id, related_id or source_id
                        // becomes the property name: {"owner": "id"} gives "owner", and {"id":
                        // "created_by_id"} gives "created_by_id".
                        result.PropertyName = relationshipPropName.Contains(returnPair.Value) ? returnPair.Key : returnPair.Value;
                        result.ItemTypeId = TargetNode.TypeDefinition.Id;
                    }
                }

                // Without a property name the connector is keyed as a relationship: the connector
                // type's name is the fallback, replaced by the name and id of an item type when
                // one is found.
                if (string.IsNullOrEmpty(result.PropertyName))
                {
                    var relationshipName = TypeDefinition.Name;
                    var relationshipTypeId = string.Empty;
                    ItemTypeInfo relationshipItemType = null;
                    if (TypeDefinition.ItemType != null)
                    {
                        relationshipItemType = TypeDefinition.ItemType;
                    }
                    else if (SourceNode != null && TargetNode != null)
                    {
                        var nodeItemType = SourceNode.TypeDefinition.ItemType;
                        // Without an item type on the connector type, the source node's item type
                        // is used if it is a relationship type; otherwise the target node's item
                        // type is used, which may itself be null.
                        relationshipItemType = nodeItemType != null && nodeItemType.IsRelationship ? nodeItemType : TargetNode.TypeDefinition.ItemType;
                    }

                    if (relationshipItemType != null)
                    {
                        relationshipName = relationshipItemType.Name;
                        relationshipTypeId = relationshipItemType.Id;
                    }

                    result.RelationshipName = relationshipName;
                    result.RelationshipTypeId = relationshipTypeId;
                }


                _cachedConnectorKey = result;
            }
            // Callers get a fresh copy each time because BuildConnectors sets ConnectorId on the
            // returned key; changing the cached instance would carry one connector's id into the
            // next.
            return new ConnectorKey()
            {
                GraphViewConnectorId = _cachedConnectorKey.GraphViewConnectorId,
                PropertyName = _cachedConnectorKey.PropertyName,
                ItemTypeId = _cachedConnectorKey.ItemTypeId,
                RelationshipName = _cachedConnectorKey.RelationshipName,
                RelationshipTypeId = _cachedConnectorKey.RelationshipTypeId,
            };
        }

        /// <summary>
        /// Runs lazily, so nothing is searched until the result is enumerated. The target
        /// definition defaults to TargetNode, and its StartQueryItem must be set because its alias
        /// drives the search.
        /// </summary>
        public IEnumerable<GraphConnector> BuildConnectors(GraphNode sourceNode, GraphViewDefinition gvd, GraphNodeDefinition targetNodeDef = null)
        {
            if (targetNodeDef == null)
            {
                targetNodeDef = TargetNode;
            }

            var targetItemAlias = targetNodeDef.StartQueryItem.Alias;

            // Only the first source item's XML is searched, while every source item's element
            // counts as a stop point when walking back up.
            var firstSourceItem = sourceNode.Items.First();
            var sourceNodes = new HashSet<XmlNode>(sourceNode.Items.Select(item => item.node));
            IDictionary<XmlElement, Item> itemsCache = new Dictionary<XmlElement, Item>();
            // Each candidate target element maps to the elements between it and the nearest
            // enclosing source element, Relationships wrappers included; the walk starts at the
            // candidate itself, which RemoveAt(0) then drops from its own list.
            var possibleDescendants = firstSourceItem.node.SelectNodes(string.Format(CultureInfo.InvariantCulture, "*//Item[@alias='{0}']", targetItemAlias))
                .OfType<XmlElement>()
                .ToDictionary(node => node, node =>
                {
                    var intermediateNodes = new List<XmlElement>();
                    for (XmlElement intermediateWalker = node; 
                        !sourceNodes.Contains(intermediateWalker); 
                        intermediateWalker = (XmlElement) intermediateWalker.ParentNode)
                    {
                        intermediateNodes.Add(intermediateWalker);
                    }
                    intermediateNodes.RemoveAt(0);
                    return intermediateNodes;
                });
            // Drops every candidate that has another remaining candidate among its ancestors, so
            // an item nested under another match of the same alias is not treated as a separate
            // target.
            foreach(var possibleDescendant in possibleDescendants.ToList())
            {
                if(possibleDescendant.Value.Any(node => possibleDescendants.ContainsKey(node)))
                {
                    possibleDescendants.Remove(possibleDescendant.Key);
                }
            }
            // Also drops any candidate that lies on the path of a remaining candidate, leaving
            // only matches that neither contain nor sit inside another remaining match.
            foreach(var possibleDescendant in possibleDescendants.ToList()) 
            {
                if(possibleDescendants.Any(existingDescendant => existingDescendant.Value.Contains(possibleDescendant.Key)))
                {
                    possibleDescendants.Remove(possibleDescendant.Key);
                }
            }
            foreach (var node in possibleDescendants.Keys)
            {
                // Items come from itemsCache, so each XML element maps to one Item across all
                // chains built in this call.
                var target = TryGetOrAdd(itemsCache, firstSourceItem, node);
                string queryReferencePath = target.getProperty("QB_query_reference_path");
                var itemsChain = new List<Item>();
                XmlElement walker = node;
                do
                {
                    // Two steps up skip the Relationships wrapper and land on the enclosing Item
                    // element.
                    walker = (XmlElement)walker.ParentNode.ParentNode;
                    var currentItem = TryGetOrAdd(itemsCache, firstSourceItem, walker);
                    // Reaching a source element ends the walk, and the source item itself is not
                    // added to the chain.
                    if (sourceNodes.Contains(walker))
                    {
                        int sourcePathLength = currentItem.getProperty("QB_query_reference_path").Length;
                        // A source path longer than one character is cut off the front of the
                        // target path: source "/r1" and target "/r1/r2/r3" give "/r2/r3". A
                        // shorter source path such as "/" leaves the target path whole.
                        if (sourcePathLength > 1)
                        {
                            queryReferencePath = queryReferencePath.Substring(sourcePathLength);
                        }
                        else
                        {
                            break;
                        }
                        break;
                    }
                    itemsChain.Add(currentItem);
                }
                while (true);
                // After Reverse, the chain runs from the item just below the source down to the
                // one just above the target; it is empty when the target sits directly under the
                // source.
                itemsChain.Reverse();

                // When an internal path is set, only targets whose remaining path equals it with a
                // leading slash are kept: internal path "r2/r3" matches "/r2/r3".
                if (!string.IsNullOrEmpty(InternalQueryReferencePath) && queryReferencePath != "/" + InternalQueryReferencePath)
                {
                    continue;
                }

                // With start and end query items, the chain is trimmed to the span from the first
                // item with the start alias to the last item with the end alias. A missing start
                // or end, or an end before the start, discards the target.
                if (StartQueryItem != null)
                {
                    var startItemIndex = itemsChain.FindIndex(item => item.getAttribute("alias") == StartQueryItem.Alias);
                    var endItemIndex = itemsChain.FindLastIndex(item => item.getAttribute("alias") == EndQueryItem.Alias);
                    if(startItemIndex < 0 || startItemIndex > endItemIndex)
                    { 
                        itemsChain = null;
                    }
                    else
                    { 
                        itemsChain = itemsChain.Skip(startItemIndex).Take(endItemIndex - startItemIndex + 1).ToList();
                        // Each segment of the internal path resolves to its child query item's
                        // alias; the last alias is dropped before comparing, since the chain never
                        // includes the target item.
                        var internalReferencePathRelations = !string.IsNullOrEmpty(InternalQueryReferencePath) ? InternalQueryReferencePath.Split('/').Select(refId => gvd.QueryDefinition.QueryReferenceByRefId[refId]).Select(queryReference => queryReference.ChildQueryItem.Alias).ToList() : new List<string>();
                        if(internalReferencePathRelations.Count > 0)
                        { 
                            internalReferencePathRelations.RemoveAt(internalReferencePathRelations.Count - 1);
                        }
                        var itemsRelations = itemsChain.Select(item => item.getAttribute("alias")).ToList();
                        // The chain is kept only if every remaining alias appears among the
                        // chain's aliases: for aliases ["a","b"] and a chain holding only "a", the
                        // count 1 is less than 2 and the target is dropped.
                        int i = internalReferencePathRelations.Intersect(itemsRelations).Count();
                        if (internalReferencePathRelations.Count > i)
                        {
                            itemsChain = null;
                        }
                    }
                }

                if (itemsChain != null)
                {
                    // The target definition may split the target item into several nodes, and each
                    // one gets its own connector over the same chain.
                    foreach (var targetNode in targetNodeDef.BuildNodes(target, gvd))
                    {
                        var connectorKey = BuildConnectorKey(gvd);
                        // The connector id comes from the connector type's key builder applied to
                        // the trimmed chain.
                        connectorKey.ConnectorId = TypeDefinition.GetKey(itemsChain);
                        yield return new GraphConnector(connectorKey, sourceNode, targetNode, itemsChain, this);
                    }
                }
            }
        }
    }
}
