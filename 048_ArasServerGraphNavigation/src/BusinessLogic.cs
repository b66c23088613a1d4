/*
 * Builds graph-view results (nodes with connector keys, plus connectors) in one of two ways. When
 * the graph view definition has no query definition, it reads item type properties and
 * relationships directly from items. Otherwise it edits the shared gvd.QueryDefinition in place,
 * runs it once and walks the returned item tree. In that case it sets id conditions, re-points the
 * root reference, adds cloned query items and references with "GN_" aliases, and removes every
 * reference not needed before calling the data access layer. GetNodes loads the initial graph and
 * GetDescendantNodes expands one node; in the direct path, GetDescendantNodes calls GetNodes for
 * each group of new items. The static helpers share no state other than their arguments, and
 * clones' aliases and ref ids are mapped back on the returned nodes and items.
 */
namespace Aras.Server.GraphNavigation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.XPath;
    using Aras.IOM;
    using Aras.QueryBuilder;
    using Aras.Server.Core;
    using Aras.Server.Core.GraphNavigation;
    using Aras.Server.Core.MethodInvocation.Compilers;

    /// <summary>
    /// Business Logic layer for graph view.
    /// </summary>
    internal class BusinessLogic
    {
        /// <summary>
        /// Supplies item type property maps, relationship names and item query results for both the
        /// direct path and the query-definition path.
        /// </summary>
        private readonly IDataAccessLayer _dataAccessLayer;
        /// <summary>
        /// Passed together with _cacheMethod to GraphNodeDefinition.CreateDefault and
        /// gvd.GetConnectorDefinition; this class uses it for nothing else.
        /// </summary>
        private readonly IServerMethodTypeCompiler _serverMethodTypeCompiler;
        /// <summary>
        /// Always passed alongside _serverMethodTypeCompiler when a default node definition or a
        /// connector definition is requested.
        /// </summary>
        private readonly ICacheMethod _cacheMethod;
        /// <summary>
        /// Used only in GetDescendantNodes, to turn a related item type name into the ItemTypeId of
        /// a property connector's target node key.
        /// </summary>
        private readonly ICacheItemType _cacheItemType;

        /// <summary>
        /// Initializes a new instance of the <see cref="BusinessLogic"/> class.
        /// </summary>
        /// <param name="dataAccessLayer"><see cref="IDataAccessLayer"/> instance.</param>
        /// <param name="methodTypeCompiler"><see cref="IServerMethodTypeCompiler"/> instance.</param>
        /// <param name="cacheMethod"><see cref="ICacheMethod"/> instance.</param>
        /// <param name="cacheItemType"><see cref="ICacheItemType"/> instance.</param>
        public BusinessLogic(IDataAccessLayer dataAccessLayer, IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod, ICacheItemType cacheItemType)
        {
            // Dependencies are stored without null checks, so a null one only fails when a code
            // path that uses it runs.
            _dataAccessLayer = dataAccessLayer;
            _serverMethodTypeCompiler = methodTypeCompiler;
            _cacheMethod = cacheMethod;
            _cacheItemType = cacheItemType;
        }

        /// <summary>
        /// Gets Graph consists of nodes for requested item type found using graph view definition.
        /// If graph view definition is XQuery based - main node definition will be used;
        /// Otherwise (if graph view definition is Query Definition based) will return graph including all level descendants.
        /// </summary>
        /// <param name="gvd">Graph view definition instance.</param>
        /// <param name="itemType">Requested item type name.</param>
        /// <param name="idList">Requested item ids list separated by comma.</param>
        /// <returns>Instance of <see cref="Graph"/>.</returns>
        public Graph GetNodes(GraphViewDefinition gvd, string itemType, string idList)
        {
            // Level 0 means the query-definition path keeps no outgoing references from
            // GetReferencesByLevel and builds only the start node, without walking its connectors.
            return GetNodes(gvd, itemType, idList, 0);
        }

        /// <summary>
        /// Gets Graph consists of nodes for requested item type found using graph view definition and recursion level.
        /// If graph view definition is XQuery based - recursion will be ignored and main node definition will be used;
        /// Otherwise (if graph view definition is Query Definition based) will return graph including recursion level descendants.
        /// </summary>
        /// <param name="gvd">Graph view definition instance.</param>
        /// <param name="itemType">Requested item type name.</param>
        /// <param name="idList">Requested item ids list separated by comma.</param>
        /// <param name="level">Level of recursion.</param>
        /// <returns>Instance of <see cref="Graph"/>.</returns>
        public Graph GetNodes(GraphViewDefinition gvd, string itemType, string idList, int level)
        {
            // This empty graph is returned as is when the query-definition path gets no item back;
            // when an item is returned, it is replaced by the merged graph from GetResultGraph.
            var result = new Graph { Name = gvd.Name, GraphViewDefinitionId = gvd.Id };

            // A missing query definition selects the direct path: nodes come from items of the
            // requested type, and connector keys come from that type's properties and
            // relationships.
            if (gvd.QueryDefinition == null)
            {
                // XQuery based graph view definition.
                var mainNodeDefinition
                    = gvd.Nodes.FirstOrDefault(definition => definition.TypeDefinition.ItemType.Name == itemType)
                      ?? GraphNodeDefinition.CreateDefault(_serverMethodTypeCompiler, _cacheMethod);

                // Properties referenced by the node type definition's bound properties are added
                // to the selection so that BuildNodes finds them on the fetched items; Distinct
                // below removes names already present among the item type properties.
                var boundProperties = new List<string>();
                foreach (var property in mainNodeDefinition.TypeDefinition.Properties)
                {
                    boundProperties.AddRange(property.GetListOfBoundItemsProperties());
                }

                // The map's key is a property name and its value is the related item type name;
                // every entry becomes one outgoing property connector key on every node built
                // here.
                var itemTypeProperties = _dataAccessLayer.GetItemTypeProperties(itemType);
                // Materialised because the relationship names are enumerated once for the query
                // and again for every node built.
                var itemTypeRelationships = _dataAccessLayer.GetItemTypeRelationships(itemType).ToList();
                // idList is passed through unchanged as a comma-separated id list; the requested
                // relationships are fetched with the items so that getRelationships below can read
                // them.
                var items
                    = _dataAccessLayer.GetItems(itemType, idList, itemTypeProperties.Keys.ToList().Concat(boundProperties).Distinct(), itemTypeRelationships);

                foreach (var item in items)
                {
                    // One item can yield several nodes, and each of them receives the same full
                    // set of connector keys.
                    var graphNodes = mainNodeDefinition.BuildNodes(item, gvd);

                    foreach (var graphNode in graphNodes)
                    {
                        // Keys are added for every item type property, whether or not the item has
                        // a value in it; GetDescendantNodes later skips properties whose value is
                        // empty.
                        foreach (var itemTypeProperty in itemTypeProperties)
                        {
                            // The connector definition is looked up by the source item type and
                            // the related item type name taken from the property map.
                            var propertyConnectorDefinition = gvd.GetConnectorDefinition(itemType, itemTypeProperty.Value, _serverMethodTypeCompiler, _cacheMethod);
                            // ItemTypeId receives the item id, which is how GetDescendantNodes
                            // also fills property connector keys, so keys built in both places
                            // carry the same fields.
                            graphNode.OutgoingConnectors.Add(new ConnectorKey
                                                                 {
                                                                     ConnectorId = propertyConnectorDefinition.TypeDefinition.GetKey(),
                                                                     PropertyName = itemTypeProperty.Key,
                                                                     ItemTypeId = item.getID()
                                                                 });
                        }

                        // One key is added per relationship row, so each row can be expanded on
                        // its own. RelationshipTypeId holds the relationship item id, which
                        // GetDescendantNodes uses to filter rows.
                        foreach (var itemTypeRelationship in itemTypeRelationships)
                        {
                            var connectorDefinition = gvd.GetConnectorDefinition(itemType, itemTypeRelationship, _serverMethodTypeCompiler, _cacheMethod);
                            // Only relationships whose names were passed to GetItems above are
                            // expected to be present on the item.
                            var relationships = item.getRelationships(itemTypeRelationship);
                            for (var i = 0; i < relationships.getItemCount(); i++)
                            {
                                var relationship = relationships.getItemByIndex(i);
                                graphNode.OutgoingConnectors.Add(new ConnectorKey
                                                                     {
                                                                         ConnectorId = connectorDefinition.TypeDefinition.GetKey(relationship),
                                                                         RelationshipName = itemTypeRelationship,
                                                                         RelationshipTypeId = relationship.getID()
                                                                     });
                            }
                        }

                        result.Nodes.Add(graphNode);
                    }
                }
            }
            else
            {
                // Query Definition based
                var typeDefinition = gvd.ItemTypes.FirstOrDefault(typeDefinition => typeDefinition.ItemType.Name == itemType);
                // The query-definition path supports only item types listed in gvd.ItemTypes; any
                // other type stops the call with an InnovatorServerException naming the type and
                // the definition id and name.
                if (typeDefinition == null)
                {
                    throw new InnovatorServerException($"Itemtype {itemType} is not supported by graph view definition {gvd.Id} \"{gvd.Name}\".");
                }

                var mainNodeDefinition = typeDefinition.NodeDefinition;
                var parsedQueryDefinition = gvd.QueryDefinition;
                // This must run before the root reference is re-pointed and the id condition is
                // set; GetDescendantNodes uses the same order.
                parsedQueryDefinition.AddMissingReferencePathProperties();
                // Re-pointing the root reference to the node definition's start query item makes
                // the whole query begin at the requested node type.
                parsedQueryDefinition.QueryReferencesMapping[parsedQueryDefinition.RootQueryReference].setProperty("child_ref_id", mainNodeDefinition.StartQueryItem.RefId);

                // Only the first id is used; for "a,b,c" the query is restricted to "a" and the
                // other ids are ignored.
                var id = idList.Split(',').First();
                // The id equality is added to the root reference item's filter_xml, combined with
                // an AND when a filter already exists.
                SetIdCondition(parsedQueryDefinition.QueryReferencesMapping[parsedQueryDefinition.RootQueryReference], id);
                // Collects every reference that must stay in the query; the loop below removes all
                // the others from the query definition item.
                var involvedQueryReferences = new List<QueryReference>();
                // Each recursion is a cycle of references leading from a query item back to
                // itself; each cycle gets a repeat-limiting filter before the references are
                // trimmed.
                var recursions = GetRecursions(parsedQueryDefinition);
                if (recursions.Count > 0)
                {
                    SetQueryReferencePathForAllRecursions(recursions, parsedQueryDefinition, involvedQueryReferences, level);
                }

                // Adds the root reference, the references reachable within the level, and the
                // references named inside their conditions.
                PopulateInvolvedQueryReferences(involvedQueryReferences, parsedQueryDefinition, level);

                // The HashSet gives fast membership checks; duplicates from the recursion step and
                // the level step collapse here.
                var queryReferencesToLeave = new HashSet<QueryReference>(involvedQueryReferences.Distinct());
                // Relationships are removed from QueryDefinitionItem, not from the mapping being
                // enumerated, so the loop can continue safely.
                foreach (var queryReferenceToItem in parsedQueryDefinition.QueryReferencesMapping)
                {
                    if (!queryReferencesToLeave.Contains(queryReferenceToItem.Key))
                    {
                        parsedQueryDefinition.QueryDefinitionItem.removeRelationship(queryReferenceToItem.Value);
                    }
                }

                // The query returns a nested item tree; only the first returned item is walked.
                var allLevelsItem = _dataAccessLayer.GetItems(parsedQueryDefinition.QueryDefinitionItem).FirstOrDefault();
                if (allLevelsItem != null)
                {
                    // The first entry of NodeDefinitionsMapping is used as the start node
                    // definition for both walks.
                    var firstPair = parsedQueryDefinition.NodeDefinitionsMapping.FirstOrDefault();
                    // The two walks cover the same item tree from the start node, one along
                    // outgoing connectors towards target nodes and one along incoming connectors
                    // towards source nodes; isRoot makes each walk match the top item itself.
                    var outTuple = GetDescendantsByLevel(level, true, firstPair.Value, allLevelsItem, parsedQueryDefinition, gvd, null, true);
                    var inTuple = GetDescendantsByLevel(level, false, firstPair.Value, allLevelsItem, parsedQueryDefinition, gvd, null, true);
                    result = GetResultGraph(outTuple, inTuple, gvd);
                }
            }

            return result;
        }

        /// <summary>
        /// For each cycle, finds the reference path from the cycle's entry item up to the root,
        /// marks both the path and the cycle as involved, and overwrites the entry item's
        /// filter_xml with a condition that bounds how often the cycle may repeat for the requested
        /// level.
        /// </summary>
        private static void SetQueryReferencePathForAllRecursions(List<List<QueryReference>> recursions, ParsedQueryDefinition queryDefinition, List<QueryReference> involvedQueryReferences, int level)
        {
            foreach (var nodeDefinitionReferences in recursions)
            {
                // GetRecursions keeps only cycles with more than one reference, so First always
                // finds an element; its child item is where the cycle is entered.
                var firstQueryReferenceForRecNodeDef = nodeDefinitionReferences.First();
                var queryItem = firstQueryReferenceForRecNodeDef.ChildQueryItem;
                // The first cycle reference is ignored so that the upward search cannot go around
                // the cycle again. A null end item means the search stops at the root; a null
                // result becomes an empty path.
                var refsPathToRootForRecNodeDef = FindQueryReferencePath(queryDefinition, queryItem.RefId, null, new List<string> { firstQueryReferenceForRecNodeDef.RefId }) ?? new List<QueryReference>();

                // Both lists are built from the entry item upwards, so they are reversed in place
                // to read root-first, as the path pattern needs. The cycle list is the same
                // instance stored in recursions.
                nodeDefinitionReferences.Reverse();
                refsPathToRootForRecNodeDef.Reverse();

                involvedQueryReferences.AddRange(refsPathToRootForRecNodeDef);
                involvedQueryReferences.AddRange(nodeDefinitionReferences);

                // Counts only references whose child query item defines a graph node, because the
                // level is measured in nodes, not references.
                var recNodeDefsCount = GetNodesCount(queryDefinition, nodeDefinitionReferences);
                // When the cycle holds exactly one node definition, one is subtracted from the
                // node count on the way to the root; for example, 3 nodes on the path and a
                // single-node cycle give 2.
                var nodeDefsFromRecNodeToRoot = GetNodesCount(queryDefinition, refsPathToRootForRecNodeDef) - (recNodeDefsCount == 1 ? 1 : 0);
                // For example, level 3 with 1 node to the root and a 2-node cycle gives
                // ceiling((3-1)/2 + 1) = 2 repeats.
                var repeatCount = GetRecursionRepeatCount(level, nodeDefsFromRecNodeToRoot, recNodeDefsCount);

                // QueryItemsMapping maps a parsed query item to its qry_QueryItem item. The
                // filter_xml set here replaces any existing filter on that item.
                var queryItem1 = queryDefinition.QueryItemsMapping[queryItem];
                var condition = GetConditionForRecursionQueryItem(refsPathToRootForRecNodeDef, nodeDefinitionReferences.Select(x => x.RefId), repeatCount);
                queryItem1.setProperty("filter_xml", condition);
            }
        }

        /// <summary>
        /// Builds a not-equal condition on QB_query_reference_path. For path refs R1, R2, cycle
        /// refs C1, C2 and repeatCount 2, the pattern is "R1/R2(/C1/C2){2}"; the tripled braces
        /// emit literal braces around the count.
        /// </summary>
        private static string GetConditionForRecursionQueryItem(List<QueryReference> qryRefPathToRoot, IEnumerable<string> refIds, decimal repeatCount)
        {
            var path = string.Join("/", qryRefPathToRoot.Select(x => x.RefId));
            var repeatedPath = $"{path}(/{string.Join("/", refIds)}){{{repeatCount}}}";
            // A pattern that starts with "/(" loses its leading slash, so the group stands at the
            // front of the pattern.
            if (repeatedPath.StartsWith("/(", StringComparison.Ordinal))
            {
                repeatedPath = repeatedPath.Remove(0, 1);
            }

            // The pattern is inserted as the constant text of the ne element without further
            // processing.
            return "<condition><ne><property name=\"QB_query_reference_path\"/><constant>" + repeatedPath + "</constant></ne></condition>";
        }

        /// <summary>
        /// Method is used to calculate count of repeats of graph nodes, that are connected in the loop.
        /// </summary>
        /// <param name="level">Recursion level requested from UI.</param>
        /// <param name="nodesToRootCount">Count of node definitions from a node, that will have recursion to root.</param>
        /// <param name="recNodesCount">Count of node definitions that are connected to each other to form a loop/cycle.</param>
        /// <returns>A number representing the value within path template, that will restrict the graph to be upper-bounded by requested recursion level.</returns>
        private static decimal GetRecursionRepeatCount(int level, int nodesToRootCount, int recNodesCount)
        {
            // The value is ceiling of (level - nodesToRootCount) / recNodesCount + 1. For example,
            // level 0, 1 node to the root and a 2-node cycle give ceiling(0.5) = 1, while level 0,
            // 3 nodes to the root and a 1-node cycle give -2. A recNodesCount of zero makes
            // decimal.Divide throw DivideByZeroException.
            var repeatCount = Math.Ceiling(decimal.Divide(level - nodesToRootCount, recNodesCount) + decimal.One);

            // A zero result is raised to one only when the level reaches at least the node count
            // to the root.
            if (repeatCount == decimal.Zero && level >= nodesToRootCount)
            {
                repeatCount = decimal.One;
            }

            return repeatCount;
        }

        private static int GetNodesCount(ParsedQueryDefinition queryDefinition, List<QueryReference> queryReferences)
        {
            // A reference counts when its child query item's alias is a key of
            // NodeDefinitionsMapping; for example, a path whose children are a node item, a plain
            // item and a node item counts 2.
            var count = 0;
            foreach (var queryReference in queryReferences)
            {
                if (queryDefinition.NodeDefinitionsMapping.ContainsKey(queryReference.ChildQueryItem.Alias))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// For query definition based graph view definition determines if there's a recursion.
        /// </summary>
        /// <param name="queryDefinition"><see cref="ParsedQueryDefinition"/>.</param>
        /// <returns>Query references path within 'graph view definition queryDefinition if any recursion is found, otherwise an empty array.</returns>
        private static List<List<QueryReference>> GetRecursions(ParsedQueryDefinition queryDefinition)
        {
            // The dictionary is keyed by reference ref id, but only each reference's child ref id
            // is kept, giving the distinct query items that are the target of some reference.
            var queryItemRefIds = queryDefinition.QueryReferenceByRefId.ToDictionary(x => x.Key, y => Tuple.Create(y.Value.ParentQueryItem?.RefId, y.Value.ChildQueryItem.RefId)).Select(x => x.Value.Item2).Distinct();
            var recursions = new List<List<QueryReference>>();

            foreach (var queryItemRefId in queryItemRefIds)
            {
                // Looks for a path that leaves the item and comes back to it; items with one
                // incoming reference or fewer are skipped by the minRefCount of 1.
                var query = FindQueryReferencePathRecursion(queryDefinition, queryItemRefId);

                // A null result or a single-reference path is not treated as a recursion.
                if (query?.Count > 1)
                {
                    recursions.Add(query);
                }
            }

            return recursions;
        }

        /// <summary>
        /// Walks upwards breadth-first through incoming references from the start item; each
        /// candidate path lists references from the start towards parents. It returns the first
        /// path whose last reference reaches the end item, or reaches the root when the end is
        /// empty. Reaching the root while an end is set yields null, and so does a start with
        /// minRefCount or fewer incoming references.
        /// </summary>
        private static List<QueryReference> FindQueryReferencePath(ParsedQueryDefinition queryDefinition, string startQueryItemRefId, string endQueryItemRefId, List<string> refToIgnore = null, int minRefCount = 0)
        {
            IEnumerable<QueryReference> incomingRefs = queryDefinition.QueryItemsByRefId[startQueryItemRefId].IncomingReferences;
            if (incomingRefs.Count() > minRefCount)
            {
                // References without a parent item, such as the root reference, are dropped from
                // the starting candidates.
                incomingRefs = incomingRefs.Where(x => x.ParentQueryItem != null);

                // A cycle search is one where start and end are the same item and at least two
                // non-root references enter it.
                var isRecursion = incomingRefs.Count() >= 2 && startQueryItemRefId.Equals(endQueryItemRefId, StringComparison.Ordinal);

                // Every remaining incoming reference starts its own one-element candidate path.
                var possibleToIncomingReferencePaths = incomingRefs.Select(reference => new List<QueryReference> { reference }).ToList();
                if (possibleToIncomingReferencePaths.Count > 0)
                {
                    // A missing ignore list becomes empty so that the Contains checks below work.
                    if (refToIgnore == null)
                    {
                        refToIgnore = new List<string>();
                    }

                    // Each pass extends every live candidate by one reference upwards; the loop
                    // ends only by a return, or by the break when no candidates are left.
                    while (true)
                    {
                        var tmpPossibleToIncomingReferencePaths = new List<List<QueryReference>>();
                        if (possibleToIncomingReferencePaths.Count == 0)
                        {
                            break;
                        }

                        foreach (var possibleToItemQueryReferencePath in possibleToIncomingReferencePaths)
                        {
                            var lastItemInPath = possibleToItemQueryReferencePath.Last();
                            var refIdIsInIgnoreList = refToIgnore.Contains(lastItemInPath.RefId);
                            if (!refIdIsInIgnoreList)
                            {
                                var queryItem = lastItemInPath.ParentQueryItem;

                                var itemIdIsNull = queryItem == null;
                                // During a cycle search, a candidate that reaches the root is
                                // skipped while others remain; if it is the only one, it is
                                // removed, the next pass sees no candidates and the method returns
                                // null.
                                if (itemIdIsNull && isRecursion)
                                {
                                    if (possibleToIncomingReferencePaths.Count != 1)
                                    {
                                        continue;
                                    }

                                    possibleToIncomingReferencePaths.Remove(possibleToItemQueryReferencePath);
                                    break;
                                }

                                // The root or the end item has been reached. For example, with a
                                // null end a root-reaching path is returned, which is what
                                // SetQueryReferencePathForAllRecursions asks for.
                                if (itemIdIsNull || queryItem.RefId == endQueryItemRefId)
                                {
                                    return itemIdIsNull && !string.IsNullOrEmpty(endQueryItemRefId) ? null : possibleToItemQueryReferencePath;
                                }

                                // Each incoming reference of the parent that is not already in the
                                // path produces a copy of the path with that reference appended,
                                // so no path uses the same reference twice.
                                tmpPossibleToIncomingReferencePaths.AddRange(queryItem.IncomingReferences.Where(reference => !possibleToItemQueryReferencePath.Contains(reference)).Select(reference => new List<QueryReference>(possibleToItemQueryReferencePath) { reference }));
                            }

                            // The new candidates replace the old set only when there are some, so
                            // a pass that adds nothing leaves the current candidates in place.
                            if (tmpPossibleToIncomingReferencePaths.Count > 0)
                            {
                                possibleToIncomingReferencePaths = tmpPossibleToIncomingReferencePaths;
                            }

                            // If refPath consists of only one item and for some reason(e.g. it's in ignore list) does not pass further, break while loop, otherwise continue while loop.
                            if (tmpPossibleToIncomingReferencePaths.Count == 0 && possibleToIncomingReferencePaths.Count == 1 && refIdIsInIgnoreList)
                            {
                                return null;
                            }
                        }
                    }
                }
            }

            // Reached when the start item has too few incoming references or when none of them has
            // a parent item.
            return null;
        }

        /// <summary>
        /// Method is used to find reference path that leads the source to the itself.
        /// </summary>
        /// <param name="queryDefinition">Query Reference path will be found from the query definition provided.</param>
        /// <param name="startQueryItemRefId">Query item ref id which will serve as start/end point.</param>
        /// <returns>A list of consecutive query references, providing the path.</returns>
        private static List<QueryReference> FindQueryReferencePathRecursion(ParsedQueryDefinition queryDefinition, string startQueryItemRefId)
        {
            // Using the same ref id as start and end turns the search into a cycle search, and a
            // minRefCount of 1 requires more than one incoming reference.
            return FindQueryReferencePath(queryDefinition, startQueryItemRefId, startQueryItemRefId, null, 1);
        }

        /// <summary>
        /// Method to populate references involved in bounding query definition by provided nodes by level constraints.
        /// </summary>
        /// <param name="involvedQueryReferences">List of references that will form a query definition.</param>
        /// <param name="parsedQueryDefinition"><see cref="ParsedQueryDefinition"/> object.</param>
        /// <param name="level">Level of recursion.</param>
        private static void PopulateInvolvedQueryReferences(List<QueryReference> involvedQueryReferences, ParsedQueryDefinition parsedQueryDefinition, int level)
        {
            // The root reference is always kept, so the query keeps its entry point whatever the
            // level.
            involvedQueryReferences.Add(parsedQueryDefinition.RootQueryReference);

            // The first entry of QueryItemsByRefId is taken as the start item whose outgoing
            // references are followed to the requested level.
            var qryItemRef = parsedQueryDefinition.QueryItemsByRefId.FirstOrDefault();
            var querytItem = qryItemRef.Value;

            var referencesByLevel = GetReferencesByLevel(parsedQueryDefinition, querytItem.OutgoingReferences, level);

            involvedQueryReferences.AddRange(referencesByLevel);
            // Adding references named inside conditions keeps the conditions valid after unneeded
            // references are removed.
            CombineConditionRefWithRefByLevel(parsedQueryDefinition, involvedQueryReferences);
        }

        private static void CombineConditionRefWithRefByLevel(ParsedQueryDefinition parsedQueryDefinition, List<QueryReference> involvedQueryReferences)
        {
            // A copy is iterated because references are appended to involvedQueryReferences while
            // it is walked, and List.ForEach does not allow the list it runs over to change.
            var copy = new List<QueryReference>(involvedQueryReferences);
            copy.ForEach(queryReference =>
            {
                var queryReferenceFromCondition = GetQueryReferencesFromCondition(parsedQueryDefinition, queryReference);
                queryReferenceFromCondition.ForEach(reference =>
                {
                    // Duplicates are detected by RefId, so a reference already present under
                    // another instance is not added twice.
                    if (!involvedQueryReferences.Exists(x => x.RefId == reference.RefId))
                    {
                        involvedQueryReferences.Add(reference);
                    }
                });
            });
        }

        private static List<QueryReference> GetQueryReferencesFromCondition(ParsedQueryDefinition parsedQueryDefinition, QueryReference queryReference)
        {
            var queryReferencesFromCondition = new List<QueryReference>();
            // The condition text belongs to the reference's child query item and is looked up by
            // that item's ref id.
            var condition = parsedQueryDefinition.QueryItemsConditionsByRefId[queryReference.ChildQueryItem.RefId];
            // Only conditions that mention query_reference_path are parsed, so plain conditions
            // cost no XML work.
            if (!string.IsNullOrEmpty(condition) && condition.Contains("query_reference_path", StringComparison.Ordinal))
            {
                var xdocCondition = System.Xml.Linq.XDocument.Parse(condition);
                // The text of each query_reference_path element is taken as a reference ref id;
                // repeated ids are merged.
                var qRefids = xdocCondition.XPathSelectElements("descendant-or-self::query_reference_path").Select(x => x.Value).Distinct().ToList();
                var refByRefId = parsedQueryDefinition.QueryReferenceByRefId.Where(x => qRefids.Contains(x.Key)).Select(x => x.Value);
                foreach (var qRef in refByRefId)
                {
                    // References named in the conditions of referenced items are collected
                    // recursively and added before the references that name them.
                    var subQueryReferencesFromCondition = GetQueryReferencesFromCondition(parsedQueryDefinition, qRef);
                    queryReferencesFromCondition.AddRange(subQueryReferencesFromCondition);
                }

                queryReferencesFromCondition.AddRange(refByRefId);
            }

            return queryReferencesFromCondition;
        }

        /// <summary>
        /// Collects outgoing references depth-first, where the level counts node boundaries rather
        /// than references. For example, at level 1 a reference to a node item and a reference to a
        /// plain item are both kept; below the node item the level drops to 0 and nothing more is
        /// added, while below the plain item the search continues at level 1. Level 0 or less
        /// returns an empty list.
        /// </summary>
        private static List<QueryReference> GetReferencesByLevel(ParsedQueryDefinition parsedQueryDefinition, IList<QueryReference> outgoingReferences, int level)
        {
            var referencesByLevel = new List<QueryReference>();
            if (level > 0)
            {
                referencesByLevel.AddRange(outgoingReferences);
                foreach (var reference in outgoingReferences)
                {
                    var itemDefinitionOnEdge = parsedQueryDefinition.NodeDefinitionsMapping.ContainsKey(reference.ChildQueryItem.Alias);
                    var newLevel = itemDefinitionOnEdge ? level - 1 : level;
                    var childQueryReferences = GetReferencesByLevel(parsedQueryDefinition, reference.ChildQueryItem.OutgoingReferences, newLevel);
                    referencesByLevel.AddRange(childQueryReferences);
                }
            }

            return referencesByLevel;
        }

        /// <summary>
        /// Walks the fetched item tree for one node definition and direction. It returns the nodes
        /// built (Item1) and the connectors between them (Item2), recursing along each connector of
        /// the chosen direction until the level is used up.
        /// </summary>
        private static Tuple<List<GraphNode>, List<GraphConnector>> GetDescendantsByLevel(
                                                                                            int level,
                                                                                            bool isDirectionOut,
                                                                                            GraphNodeDefinition nodeDefinition,
                                                                                            Item allLevelsItem,
                                                                                            ParsedQueryDefinition parsedQueryDefinition,
                                                                                            GraphViewDefinition gvd,
                                                                                            GraphConnectorDefinition connectorDef,
                                                                                            bool isRoot = false)
        {
            var newLevel = level - 1;

            var descendants = Tuple.Create(new List<GraphNode>(), new List<GraphConnector>());

            // Finds the alias under which this node definition appears in the query by matching
            // node definition ids.
            var nodeDefinitionId = parsedQueryDefinition.NodeDefinitionsMapping.FirstOrDefault(x => x.Value.Id == nodeDefinition.Id).Key;
            var xpathToCurrentNodeDefinition = "Item[@alias='" + nodeDefinitionId + "']";

            string xpath;
            // The start node is the top item itself. Deeper nodes are searched as children or
            // grandchildren under Relationships of the current item, so one intermediate item
            // between nodes is allowed.
            if (isRoot)
            {
                xpath = "self::" + xpathToCurrentNodeDefinition;
            }
            else
            {
                xpath = "self::Item/Relationships/" + xpathToCurrentNodeDefinition + " | self::Item/Relationships/Item/Relationships/" + xpathToCurrentNodeDefinition;
            }

            var searchResult = allLevelsItem.getItemsByXPath(xpath);
            var itemCount = searchResult.getItemCount();
            for (var i = 0; i < itemCount; i++)
            {
                var item = searchResult.getItemByIndex(i);

                // Each matching item can produce several nodes; each one gets its connector keys
                // and may start a deeper walk.
                var processedNodes = nodeDefinition.BuildNodes(item, gvd);
                foreach (var processedNode in processedNodes)
                {
                    // Sets both connector key lists; below the root, the connector used to reach
                    // this node is left out of the list facing back.
                    SetNodeConnectors(gvd, processedNode, nodeDefinition, connectorDef, isDirectionOut);

                    // When the level allows walking further, this direction's connectors are
                    // marked as already expanded on the node.
                    if (level > 0)
                    {
                        if (isDirectionOut)
                        {
                            processedNode.connectorsStateOutgoing = GraphNode.ConnectorsStates.AllConnectorsExpanded;
                        }
                        else
                        {
                            processedNode.connectorsStateIncoming = GraphNode.ConnectorsStates.AllConnectorsExpanded;
                        }
                    }

                    descendants.Item1.Add(processedNode);

                    if (level > 0)
                    {
                        var currentNodeDefinitionConnectors = isDirectionOut ? nodeDefinition.OutgoingConnectors : nodeDefinition.IncomingConnectors;
                        foreach (var connectorDefinition in currentNodeDefinitionConnectors)
                        {
                            // Outgoing walks move to each connector's target node and incoming
                            // walks to its source node.
                            var node = isDirectionOut ? connectorDefinition.TargetNode : connectorDefinition.SourceNode;

                            descendants.Item2.AddRange(connectorDefinition
                                                        .BuildConnectors(processedNode, gvd, node)
                                                        .Select(connector => connector));

                            // The recursion searches relative to the matched item, one level
                            // lower, and passes the connector definition so that the child leaves
                            // out that connector.
                            var nodesAndConnectors = GetDescendantsByLevel(
                                                                            newLevel,
                                                                            isDirectionOut,
                                                                            node,
                                                                            item,
                                                                            parsedQueryDefinition,
                                                                            gvd,
                                                                            connectorDefinition);
                            descendants.Item1.AddRange(nodesAndConnectors.Item1);
                            descendants.Item2.AddRange(nodesAndConnectors.Item2);
                        }
                    }
                }
            }

            return descendants;
        }

        /// <summary>
        /// With no connector definition (the start node), all outgoing and incoming keys are set.
        /// Otherwise, an outgoing walk removes the arriving connector from the incoming list and an
        /// incoming walk removes it from the outgoing list, compared by GraphViewConnectorId.
        /// </summary>
        private static void SetNodeConnectors(
                                              GraphViewDefinition gvd,
                                              GraphNode node,
                                              GraphNodeDefinition nodeDefinition,
                                              GraphConnectorDefinition connectorDefinition,
                                              bool isDirectionOut)
        {
            if (connectorDefinition == null)
            {
                node.OutgoingConnectors = GetConnectorKeys(gvd, nodeDefinition.OutgoingConnectors);
                node.IncomingConnectors = GetConnectorKeys(gvd, nodeDefinition.IncomingConnectors);
            }
            else
            {
                node.OutgoingConnectors = isDirectionOut ? GetConnectorKeys(gvd, nodeDefinition.OutgoingConnectors) : GetConnectorKeys(gvd, nodeDefinition.OutgoingConnectors).Where(c => c.GraphViewConnectorId != connectorDefinition.Id).ToList();
                node.IncomingConnectors = isDirectionOut ? GetConnectorKeys(gvd, nodeDefinition.IncomingConnectors).Where(c => c.GraphViewConnectorId != connectorDefinition.Id).ToList() : GetConnectorKeys(gvd, nodeDefinition.IncomingConnectors);
            }
        }

        /// <summary>
        /// Merges the two walks, which both begin with the same start node. The outgoing walk's
        /// copy of the start node is kept and takes the incoming walk's incoming keys, and the
        /// incoming copy is dropped. First throws InvalidOperationException if either walk built no
        /// node.
        /// </summary>
        private static Graph GetResultGraph(Tuple<List<GraphNode>, List<GraphConnector>> outDescendants, Tuple<List<GraphNode>, List<GraphConnector>> inDescendants, GraphViewDefinition gvd)
        {
            var resultGraph = new Graph { Name = gvd.Name, GraphViewDefinitionId = gvd.Id };

            var startingNode = inDescendants.Item1.First();
            var firstNodeFromOutDescendants = outDescendants.Item1.First();

            // More than one node from the incoming walk means its connectors were followed, so the
            // kept start node is marked as having its incoming side expanded.
            if (inDescendants.Item1.Count > 1)
            {
                firstNodeFromOutDescendants.connectorsStateIncoming = GraphNode.ConnectorsStates.AllConnectorsExpanded;
            }

            firstNodeFromOutDescendants.IncomingConnectors = startingNode.IncomingConnectors;
            inDescendants.Item1.Remove(startingNode);
            var concatenatedListOfNodes = outDescendants.Item1.Concat(inDescendants.Item1);

            // The result graph is new here, so this list starts empty and fills as nodes are
            // accepted.
            var existingNodeKeys = resultGraph.Nodes.Select(node => node.Key).ToList();
            foreach (var node in concatenatedListOfNodes)
            {
                // A repeated key merges the new node's connector keys into the node already stored
                // instead of adding a second node.
                if (!existingNodeKeys.Contains(node.Key))
                {
                    resultGraph.Nodes.Add(node);
                    existingNodeKeys.Add(node.Key);
                }

                // Node already exists
                else
                {
                    // The stored node is found by ItemId alone, not by the full key used in the
                    // check above.
                    var existingNode = resultGraph.Nodes.First(x => x.Key.ItemId == node.Key.ItemId);
                    MergeNodesConnectors(existingNode, node);
                }
            }

            outDescendants.Item2.ForEach(connector =>
            {
                // A connector is added only if no stored connector has the same key and the same
                // From and To node keys.
                if (resultGraph.Connectors.All(existingConnector => !existingConnector.Key.Equals(connector.Key) || !existingConnector.From.Key.Equals(connector.From.Key) || !existingConnector.To.Key.Equals(connector.To.Key)))
                {
                    resultGraph.Connectors.Add(connector);
                }
            });

            // Connectors from the incoming walk have From and To swapped in place, then pass the
            // same duplicate check as the outgoing ones.
            SwitchConnectorsDirection(inDescendants.Item2).ForEach(connector =>
            {
                if (resultGraph.Connectors.All(existingConnector => !existingConnector.Key.Equals(connector.Key) || !existingConnector.From.Key.Equals(connector.From.Key) || !existingConnector.To.Key.Equals(connector.To.Key)))
                {
                    resultGraph.Connectors.Add(connector);
                }
            });

            return resultGraph;
        }

        private static void MergeNodesConnectors(GraphNode nodeA, GraphNode nodeB)
        {
            // Union removes duplicates by ConnectorKey equality; both lists of nodeA are replaced
            // with new lists.
            nodeA.IncomingConnectors = nodeA.IncomingConnectors.Union(nodeB.IncomingConnectors).ToList();
            nodeA.OutgoingConnectors = nodeA.OutgoingConnectors.Union(nodeB.OutgoingConnectors).ToList();
        }

        private static List<GraphConnector> SwitchConnectorsDirection(List<GraphConnector> connectors)
        {
            // The connectors are changed in place, and the same list instance is returned.
            connectors.ForEach(connector =>
            {
                var from = connector.From;
                connector.From = connector.To;
                connector.To = from;
            });

            return connectors;
        }

        private static IList<ConnectorKey> GetConnectorKeys(GraphViewDefinition gvd, List<GraphConnectorDefinition> connectors)
        {
            // Each connector definition is turned into its key through BuildConnectorKey; order
            // follows the definition list.
            return connectors.ConvertAll(connectorDefinition => connectorDefinition.BuildConnectorKey(gvd));
        }

        /// <summary>
        /// Gets descendant nodes of provided node with only one level having provided node as a base node.
        /// </summary>
        /// <param name="gvd">The graph view definition.</param>
        /// <param name="expandingNodeKey">Node for which descendants need to be found.</param>
        /// <param name="connectorsToExpand">Connectors to expand.</param>
        /// <returns>Instance of graph with top level descendant nodes.</returns>
        public Graph GetDescendantNodes(GraphViewDefinition gvd, NodeKey expandingNodeKey, IList<ConnectorKey> connectorsToExpand)
        {
            // The expanding node's definition is found by GraphViewNodeId and may be null; the
            // direct path then falls back to a default definition.
            var nodeDefinition = gvd.Nodes.FirstOrDefault(definition => definition.Id == expandingNodeKey.GraphViewNodeId);
            var result = new Graph { Name = gvd.Name, GraphViewDefinitionId = gvd.Id };

            if (gvd.QueryDefinition == null)
            {
                if (nodeDefinition == null)
                {
                    nodeDefinition = GraphNodeDefinition.CreateDefault(_serverMethodTypeCompiler, _cacheMethod);
                }

                // The direct path expects exactly one NodeId entry, whose key is the item type
                // name; Single throws on zero or several entries.
                var itemType = expandingNodeKey.NodeId.Keys.Single();

                var itemTypeProperties = _dataAccessLayer.GetItemTypeProperties(itemType);
                IDictionary<string, string> selectedConnectorProperties; // key: property name; value: item type
                IDictionary<string, HashSet<string>> selectedRelationshipToRelationshipTypeIds; // key: relationship; value: allowed relationship type ids, if null - all allowed

                // No selection means expand everything: all properties and all relationships, with
                // a null id set meaning every relationship row is allowed.
                if (connectorsToExpand == null)
                {
                    selectedConnectorProperties = itemTypeProperties;
                    selectedRelationshipToRelationshipTypeIds
                        = _dataAccessLayer
                            .GetItemTypeRelationships(itemType)
                            .ToDictionary(relationship => relationship, _ => (HashSet<string>)null);
                }
                else if (connectorsToExpand.Count > 0)
                {
                    // Builds the selection from the given keys. Relationship keys are grouped by
                    // relationship name into allowed row ids, and property keys are mapped to
                    // their related item type from the item type's property map.
                    selectedConnectorProperties = new Dictionary<string, string>();
                    selectedRelationshipToRelationshipTypeIds = new Dictionary<string, HashSet<string>>();
                    foreach (var connectorKey in connectorsToExpand)
                    {
                        if (!string.IsNullOrEmpty(connectorKey.RelationshipName))
                        {
                            if (!selectedRelationshipToRelationshipTypeIds.TryGetValue(connectorKey.RelationshipName, out var relationshipTypeIds))
                            {
                                selectedRelationshipToRelationshipTypeIds[connectorKey.RelationshipName] = relationshipTypeIds = new HashSet<string>();
                            }

                            // Several keys for the same row collapse into one entry of the
                            // HashSet.
                            relationshipTypeIds.Add(connectorKey.RelationshipTypeId);
                        }

                        if (!string.IsNullOrEmpty(connectorKey.PropertyName))
                        {
                            selectedConnectorProperties[connectorKey.PropertyName] = itemTypeProperties[connectorKey.PropertyName];
                        }
                    }
                }
                //If connectorsToExpand array is empty request raltionships and nodes without connectors
                else
                {
                    selectedConnectorProperties = new Dictionary<string, string>();
                    selectedRelationshipToRelationshipTypeIds = new Dictionary<string, HashSet<string>>();
                }

                // Property targets are grouped by related item type. Relationship rows are grouped
                // under the relationship name, which GetNodes then receives as the item type.
                var newNodesItemGroups = new Dictionary<string, IList<string>>(); // key: item type; value: item ids
                // Each entry holds the connector definition, the connector key, the source node
                // key, the target node key and the items the connector carries.
                var connectorsToCreate = new List<Tuple<GraphConnectorDefinition, ConnectorKey, NodeKey, NodeKey, IList<Item>>>();
                // Maps each new node's item id to the node so that connector targets can be
                // resolved after the new nodes are built.
                var newNodesMappedByItemIds = new Dictionary<string, GraphNode>();
                // Only the selected properties and relationships are fetched; no item means an
                // empty graph, and more than one item makes SingleOrDefault throw.
                var item
                    = _dataAccessLayer
                        .GetItems(itemType, expandingNodeKey.ItemId, selectedConnectorProperties.Keys, selectedRelationshipToRelationshipTypeIds.Keys)
                        .SingleOrDefault();
                if (item != null)
                {
                    var itemId = item.getID();

                    // build expanding node
                    var expandingNode = nodeDefinition.BuildNodes(item, gvd).Single();

                    // determine new connectors and new nodes
                    foreach (var propertyConnector in selectedConnectorProperties)
                    {
                        var propertyName = propertyConnector.Key;
                        var relatedItemType = propertyConnector.Value;
                        // A property's value is the related item id; an empty value creates
                        // neither a node nor a connector.
                        var propertyNodeItemId = item.getProperty(propertyName);
                        if (!string.IsNullOrEmpty(propertyNodeItemId))
                        {
                            if (!newNodesItemGroups.TryGetValue(relatedItemType, out var newNodeItemIds))
                            {
                                newNodesItemGroups[relatedItemType] = newNodeItemIds = new List<string>();
                            }

                            newNodeItemIds.Add(propertyNodeItemId);

                            var propertyConnectorDefinition = gvd.GetConnectorDefinition(itemType, relatedItemType, _serverMethodTypeCompiler, _cacheMethod);
                            // Property connectors carry no items, so an empty array is stored as
                            // their item list.
                            connectorsToCreate.Add(Tuple.Create(
                                                             propertyConnectorDefinition,
                                                             new ConnectorKey
                                                                 {
                                                                     ConnectorId = propertyConnectorDefinition.TypeDefinition.GetKey(),
                                                                     PropertyName = propertyName,
                                                                     ItemTypeId = itemId
                                                                 },
                                                             expandingNodeKey,
                                                             new NodeKey
                                                                 {
                                                                     NodeId = new Dictionary<string, string> { { relatedItemType, propertyNodeItemId } },
                                                                     GraphViewNodeId = string.Empty,
                                                                     ItemId = propertyNodeItemId,
                                                                     ItemTypeId = _cacheItemType.GetItemTypeId(relatedItemType)
                                                                 },
                                                             (IList<Item>)new Item[0]));
                        }
                    }

                    foreach (var relationshipWithRelationshipTypes in selectedRelationshipToRelationshipTypeIds)
                    {
                        var relationship = relationshipWithRelationshipTypes.Key;
                        var relationships = item.getRelationships(relationship);
                        for (var i = 0; i < relationships.getItemCount(); i++)
                        {
                            if (!newNodesItemGroups.TryGetValue(relationship, out var newNodeItemIds))
                            {
                                newNodesItemGroups[relationship] = newNodeItemIds = new List<string>();
                            }

                            var itemRelationship = relationships.getItemByIndex(i);
                            var itemRelationshipId = itemRelationship.getID();

                            // A null allowed-set accepts every row; otherwise only rows whose
                            // relationship id was requested become nodes and connectors.
                            if (relationshipWithRelationshipTypes.Value == null || relationshipWithRelationshipTypes.Value.Contains(itemRelationshipId))
                            {
                                newNodeItemIds.Add(itemRelationshipId);

                                var relationshipConnectorDefinition = gvd.GetConnectorDefinition(itemType, relationship, _serverMethodTypeCompiler, _cacheMethod);
                                connectorsToCreate.Add(Tuple.Create(
                                                                 relationshipConnectorDefinition,
                                                                 new ConnectorKey
                                                                     {
                                                                         ConnectorId = relationshipConnectorDefinition.TypeDefinition.GetKey(itemRelationship),
                                                                         RelationshipName = relationship,
                                                                         RelationshipTypeId = itemRelationshipId
                                                                     },
                                                                 expandingNodeKey,
                                                                 new NodeKey
                                                                     {
                                                                         NodeId = new Dictionary<string, string> { { relationship, itemRelationshipId } },
                                                                         GraphViewNodeId = string.Empty,
                                                                         ItemId = itemRelationshipId,
                                                                         ItemTypeId = itemRelationship.getAttribute("typeId")
                                                                     },
                                                                 (IList<Item>)new[] { itemRelationship }));
                            }
                        }
                    }

                    // query data for new nodes
                    foreach (var newNodeItemGroup in newNodesItemGroups)
                    {
                        // Calls GetNodes with the same definition; because its query definition is
                        // null here, that call also takes the direct path at level 0. Each new
                        // node must hold exactly one item, as Single below requires.
                        var newNodesOfSameItemType = GetNodes(gvd, newNodeItemGroup.Key, string.Join(",", newNodeItemGroup.Value)).Nodes;
                        foreach (var newNode in newNodesOfSameItemType)
                        {
                            result.Nodes.Add(newNode);
                            newNodesMappedByItemIds[newNode.Items.Single().getID()] = newNode;
                        }
                    }

                    foreach (var connectorToCreate in connectorsToCreate)
                    {
                        // Connectors whose target id produced no node are dropped.
                        if (newNodesMappedByItemIds.TryGetValue(connectorToCreate.Item4.ItemId, out var targetNode))
                        {
                            // The connector runs from the expanding node built above to the
                            // resolved target node and carries the stored items and definition.
                            result.Connectors.Add(new GraphConnector(connectorToCreate.Item2, expandingNode, targetNode, connectorToCreate.Item5, connectorToCreate.Item1));
                        }
                    }
                }
            }
            else
            {
                var incomingConnectorDefinitions = new List<GraphConnectorDefinition>();
                var outgoingConnectorDefinitions = new List<GraphConnectorDefinition>();

                // No selection expands every connector of the node definition. A non-empty
                // selection keeps those whose Id appears among the keys' GraphViewConnectorId
                // values. An empty selection leaves both lists empty, so no query runs and an
                // empty graph is returned.
                if (connectorsToExpand == null)
                {
                    incomingConnectorDefinitions.AddRange(nodeDefinition.IncomingConnectors);
                    outgoingConnectorDefinitions.AddRange(nodeDefinition.OutgoingConnectors);
                }
                else if (connectorsToExpand.Count > 0)
                {
                    var connectorDefinitionIds = new HashSet<string>(connectorsToExpand.Select(connectorKey => connectorKey.GraphViewConnectorId));
                    incomingConnectorDefinitions = nodeDefinition.IncomingConnectors.Where(connectorDefinition => connectorDefinitionIds.Contains(connectorDefinition.Id)).ToList();
                    outgoingConnectorDefinitions = nodeDefinition.OutgoingConnectors.Where(connectorDefinition => connectorDefinitionIds.Contains(connectorDefinition.Id)).ToList();
                }

                if (incomingConnectorDefinitions.Any() || outgoingConnectorDefinitions.Any())
                {
                    var parsedQueryDefinition = gvd.QueryDefinition;
                    // These maps link original query items and references to their clones, and
                    // link each "GN_" alias back to its original alias for restoring results
                    // later.
                    var clonedItemsByOriginalItems = new Dictionary<QueryItem, QueryItem>();
                    var aliasesToReplace = new Dictionary<string, string>();
                    // The query section that locates the starting node is cloned, with new ref ids
                    // and aliases, between the start and end items; the originals remain for
                    // reaching connector targets.
                    var clonedQueryStartItem = TryGetClonedQueryItem(nodeDefinition.StartQueryItem, clonedItemsByOriginalItems, aliasesToReplace);
                    var clonedQueryEndItem = TryGetClonedQueryItem(nodeDefinition.EndQueryItem, clonedItemsByOriginalItems, aliasesToReplace);

                    string filter;
                    var clonedRefsByOriginalRefs = new Dictionary<QueryReference, QueryReference>();
                    // With an internal reference path, each ref id in it is replaced by its
                    // clone's ref id; for example, "r1/r2" becomes "c1/c2" when those references
                    // clone to c1 and c2.
                    if (!string.IsNullOrEmpty(nodeDefinition.InternalQueryReferencePath))
                    {
                        filter = nodeDefinition.InternalQueryReferencePath;
                        var originalQueryReferences = nodeDefinition.InternalQueryReferencePath
                                                                    .Split('/')
                                                                    .Select(refId => parsedQueryDefinition.QueryReferenceByRefId[refId])
                                                                    .ToList();
                        foreach (var queryReference in originalQueryReferences)
                        {
                            var clonedQueryReference = TryGetClonedQueryReference(queryReference, clonedItemsByOriginalItems, clonedRefsByOriginalRefs, aliasesToReplace);
                            filter = filter.Replace(queryReference.RefId, clonedQueryReference.RefId, StringComparison.Ordinal);
                        }
                    }
                    else
                    {
                        filter = null;
                        // Without an internal path, every reference on every path from start to
                        // end is cloned, except on paths whose first reference's child is the last
                        // reference's parent.
                        var referencePaths = ParsedQueryDefinition.FindAllPaths(nodeDefinition.StartQueryItem, nodeDefinition.EndQueryItem);
                        foreach (var referencePath in referencePaths)
                        {
                            if (referencePath[0].ChildQueryItem != referencePath[referencePath.Count - 1].ParentQueryItem)
                            {
                                foreach (var originalQueryReference in referencePath)
                                {
                                    TryGetClonedQueryReference(originalQueryReference, clonedItemsByOriginalItems, clonedRefsByOriginalRefs, aliasesToReplace);
                                }
                            }
                        }
                    }

                    // Deploy new query apart from query part that locates starting node
                    foreach (var mapping in clonedItemsByOriginalItems)
                    {
                        // Each outgoing reference of an original item that was not cloned gets a
                        // new reference from the clone to the original child, so the cloned
                        // section connects to the rest of the query. Both ends' reference lists
                        // are updated.
                        foreach (var or in mapping.Key.OutgoingReferences)
                        {
                            if (!clonedRefsByOriginalRefs.TryGetValue(or, out var newRef))
                            {
                                newRef = new QueryReference
                                             {
                                                 RefId = Guid.NewGuid().ToString("n"),
                                                 ParentQueryItem = mapping.Value,
                                                 ChildQueryItem = or.ChildQueryItem
                                             };
                                newRef.ParentQueryItem.OutgoingReferences.Add(newRef);
                                newRef.ChildQueryItem.IncomingReferences.Add(newRef);

                                clonedRefsByOriginalRefs[or] = newRef;
                            }
                        }
                    }

                    // Populate in-memory query definition
                    foreach (var mapping in clonedItemsByOriginalItems)
                    {
                        // Each cloned item becomes a new qry_QueryItem with its alias, ref id and
                        // item type, and copies the original's select properties.
                        var item = parsedQueryDefinition.QueryDefinitionItem.newItem("qry_QueryItem");
                        item.setProperty("alias", mapping.Value.Alias);
                        item.setProperty("ref_id", mapping.Value.RefId);
                        item.setProperty("item_type", mapping.Value.ItemTypeId);

                        var qryItemSelectPropertyItems = parsedQueryDefinition.QueryItemsMapping[mapping.Key].getRelationships("qry_QueryItemSelectProperty");
                        for (var i = 0; i < qryItemSelectPropertyItems.getItemCount(); i++)
                        {
                            var existingSelectPropertyItem = qryItemSelectPropertyItems.getItemByIndex(i);
                            var propertyName = existingSelectPropertyItem.getProperty("property_name");
                            var newSelectPropertyItem = parsedQueryDefinition.QueryDefinitionItem.newItem("qry_QueryItemSelectProperty");
                            newSelectPropertyItem.setProperty("property_name", propertyName);
                            item.addRelationship(newSelectPropertyItem);
                        }

                        parsedQueryDefinition.QueryDefinitionItem.addRelationship(item);
                        parsedQueryDefinition.QueryItemsMapping[mapping.Value] = item;
                        // The original condition is registered under the clone's ref id, so that
                        // condition lookups during reference collection find it for cloned
                        // references.
                        parsedQueryDefinition.QueryItemsConditionsByRefId.Add(mapping.Value.RefId, parsedQueryDefinition.QueryItemsConditionsByRefId[mapping.Key.RefId]);
                    }

                    foreach (var mapping in clonedRefsByOriginalRefs)
                    {
                        // Each cloned reference becomes a new qry_QueryReference between the
                        // clones' ref ids, with the original's filter_xml copied.
                        var item = parsedQueryDefinition.QueryDefinitionItem.newItem("qry_QueryReference");
                        item.setProperty("ref_id", mapping.Value.RefId);
                        item.setProperty("parent_ref_id", mapping.Value.ParentQueryItem.RefId);
                        item.setProperty("child_ref_id", mapping.Value.ChildQueryItem.RefId);
                        item.setProperty("filter_xml", parsedQueryDefinition.QueryReferencesMapping[mapping.Key].getProperty("filter_xml"));

                        parsedQueryDefinition.QueryDefinitionItem.addRelationship(item);
                        parsedQueryDefinition.QueryReferencesMapping[mapping.Value] = item;
                    }

                    // Create modified node definition for expanding graph
                    var nodeDefinitionForExpanding
                        = new GraphNodeDefinition(nodeDefinition.Id, nodeDefinition.TypeDefinition, nodeDefinition.ViewCardId, clonedQueryStartItem, clonedQueryEndItem, null, filter);
                    nodeDefinitionForExpanding.OutgoingConnectors.AddRange(nodeDefinition.OutgoingConnectors);
                    nodeDefinitionForExpanding.IncomingConnectors.AddRange(nodeDefinition.IncomingConnectors);

                    // Make necessary adjustments to query definition to filter initial nodes and restrict calculations to necessary scope
                    parsedQueryDefinition.AddMissingReferencePathProperties();
                    parsedQueryDefinition.QueryReferencesMapping[parsedQueryDefinition.RootQueryReference].setProperty("child_ref_id", clonedQueryStartItem.RefId);
                    // Each NodeId part maps an alias to an id; the id condition is placed on the
                    // clone of the query item with that alias, so every alias must have been
                    // cloned.
                    foreach (var kv in expandingNodeKey.NodeId)
                    {
                        var alias = kv.Key;
                        var id = kv.Value;
                        var originalQueryItem = parsedQueryDefinition.QueryItemsByAlias[alias];
                        var clonedQueryItem = clonedItemsByOriginalItems[originalQueryItem];
                        SetIdCondition(parsedQueryDefinition.QueryItemsMapping[clonedQueryItem], id);
                    }

                    // The cloned references and the root reference are always kept in the query.
                    var involvedQueryReferences = new List<QueryReference>(clonedRefsByOriginalRefs.Values)
                                                      {
                                                          parsedQueryDefinition.RootQueryReference
                                                      };

                    // Determine query reference paths involved in incoming and outgoing connectors definitions
                    FindReferencesByConnectors(involvedQueryReferences, nodeDefinitionForExpanding, nodeDefinition.OutgoingConnectors, false);
                    FindReferencesByConnectors(involvedQueryReferences, nodeDefinitionForExpanding, nodeDefinition.IncomingConnectors, true);
                    // References named in conditions are added, and then every reference outside
                    // the collected set is removed, as in GetNodes.
                    CombineConditionRefWithRefByLevel(parsedQueryDefinition, involvedQueryReferences);
                    var queryReferencesToLeave = new HashSet<QueryReference>(involvedQueryReferences.Distinct());
                    foreach (var queryReferenceToItem in parsedQueryDefinition.QueryReferencesMapping)
                    {
                        if (!queryReferencesToLeave.Contains(queryReferenceToItem.Key))
                        {
                            parsedQueryDefinition.QueryDefinitionItem.removeRelationship(queryReferenceToItem.Value);
                        }
                    }

                    // Request data and build return graph
                    var items = _dataAccessLayer.GetItems(parsedQueryDefinition.QueryDefinitionItem);

                    foreach (var item in items)
                    {
                        // Nodes built from the returned item get their original aliases back, and
                        // the one whose key equals the expanding key becomes the source; First
                        // throws if none matches.
                        var sourceNode = nodeDefinitionForExpanding.BuildNodes(item, gvd).Select(node => RestoreCorrectItemTypes(node, aliasesToReplace)).First(node => node.Key.Equals(expandingNodeKey));
                        // Reference ref ids in the source node's items are mapped back from clones
                        // to originals, including nested relationships.
                        RestoreOriginalQueryReferencesPaths(sourceNode.Items, clonedRefsByOriginalRefs);
                        foreach (var connectorDefinition in incomingConnectorDefinitions)
                        {
                            ProcessConnectorDefinition(result, gvd, connectorDefinition, sourceNode, true);
                        }

                        foreach (var connectorDefinition in outgoingConnectorDefinitions)
                        {
                            ProcessConnectorDefinition(result, gvd, connectorDefinition, sourceNode, false);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the incoming and outgoing connector keys of the node at the far end of the
        /// connector, then builds the connectors from the source node. Incoming expansion targets
        /// the connector's source node definition, while outgoing expansion passes no node
        /// definition.
        /// </summary>
        private static void ProcessConnectorDefinition(Graph resultGraph, GraphViewDefinition gvd, GraphConnectorDefinition connectorDefinition, GraphNode sourceNode, bool isIncomingExpanding)
        {
            var inConnectors = GetConnectors(gvd, connectorDefinition, isIncomingExpanding, true);
            var outConnectors = GetConnectors(gvd, connectorDefinition, isIncomingExpanding, false);

            var newConnectors = isIncomingExpanding
                                ? connectorDefinition.BuildConnectors(sourceNode, gvd, connectorDefinition.SourceNode)
                                : connectorDefinition.BuildConnectors(sourceNode, gvd, null);
            foreach (var connector in newConnectors)
            {
                ProcessConnector(resultGraph, connector, inConnectors, outConnectors, isIncomingExpanding);
            }
        }

        private static void ProcessConnector(
                                             Graph resultGraph,
                                             GraphConnector connector,
                                             List<ConnectorKey> inConnectors,
                                             List<ConnectorKey> outConnectors,
                                             bool isIncomingExpanding)
        {
            // The child is taken before any swap, so it stays the connector's original To node.
            var childNode = connector.To;
            if (isIncomingExpanding)
            {
                // Incoming expansion leaves the arriving connector out of the child's outgoing
                // keys and then reverses the connector's direction.
                childNode.IncomingConnectors = inConnectors;
                childNode.OutgoingConnectors = outConnectors.Where(c => c.GraphViewConnectorId != connector.Key.GraphViewConnectorId).ToList();
                SwapConnectorDirection(connector);
            }
            else
            {
                // Outgoing expansion leaves the arriving connector out of the child's incoming
                // keys.
                childNode.IncomingConnectors = inConnectors.Where(c => c.GraphViewConnectorId != connector.Key.GraphViewConnectorId).ToList();
                childNode.OutgoingConnectors = outConnectors;
            }

            ApplyResultToGraph(resultGraph, childNode, connector);
        }

        private static void ApplyResultToGraph(Graph resultGraph, GraphNode childNode, GraphConnector connector)
        {
            // A node is added only if no node with an equal key is present; a connector only if no
            // stored connector has the same key and the same From and To keys.
            if (resultGraph.Nodes.All(node => !node.Key.Equals(childNode.Key)))
            {
                resultGraph.Nodes.Add(childNode);
            }

            if (resultGraph.Connectors.All(existingConnector => !existingConnector.Key.Equals(connector.Key) || !existingConnector.From.Key.Equals(connector.From.Key) || !existingConnector.To.Key.Equals(connector.To.Key)))
            {
                resultGraph.Connectors.Add(connector);
            }
        }

        private static void FindReferencesByConnectors(List<QueryReference> involvedQueryReferences, GraphNodeDefinition startNodeDefinition, List<GraphConnectorDefinition> connectors, bool isIncoming)
        {
            foreach (var connector in connectors)
            {
                // Incoming connectors contribute paths to their source node's end item and
                // outgoing connectors paths to their target node's end item; every reference on
                // every path is kept.
                foreach (var referencePath in ParsedQueryDefinition.FindAllPaths(startNodeDefinition.StartQueryItem, isIncoming ? connector.SourceNode.EndQueryItem : connector.TargetNode.EndQueryItem))
                {
                    involvedQueryReferences.AddRange(referencePath);
                }
            }
        }

        private static List<ConnectorKey> GetConnectors(GraphViewDefinition gvd, GraphConnectorDefinition connectorDefinition, bool isIncomingExpanding, bool getIncomingConnectors)
        {
            // The far node definition is the connector's source when expanding incoming and its
            // target otherwise; its incoming or outgoing definitions are turned into keys.
            var nodeDefinition = isIncomingExpanding ? connectorDefinition.SourceNode : connectorDefinition.TargetNode;
            return (getIncomingConnectors ? nodeDefinition.IncomingConnectors : nodeDefinition.OutgoingConnectors).Select(parentConnectorDefinition => parentConnectorDefinition.BuildConnectorKey(gvd)).ToList();
        }

        private static void SwapConnectorDirection(GraphConnector connector)
        {
            var from = connector.From;
            connector.From = connector.To;
            connector.To = from;
        }

        private static void SetIdCondition(Item item, string id)
        {
            // The id is escaped for XML before being placed into the condition text.
            var escapedId = System.Security.SecurityElement.Escape(id);
            var filter = item.getProperty("filter_xml");
            // An empty filter becomes a single id equality condition.
            if (string.IsNullOrEmpty(filter))
            {
                filter = string.Format(
                    CultureInfo.InvariantCulture,
                    "<condition><eq><constant>{0}</constant><property name=\"id\" /></eq></condition>",
                    escapedId);
            }
            else
            {
                // An existing filter has its condition body wrapped in an AND with the id
                // equality. For example, "<condition><eq>X</eq></condition>" with id "abc" becomes
                // "<condition><and><eq>X</eq><eq><constant>abc</constant><property name="id"
                // /></eq></and></condition>". The tags are matched ignoring case, and the first
                // closing tag is used.
                var conditionStart = filter.IndexOf("<condition>", StringComparison.OrdinalIgnoreCase) + "<condition>".Length;
                var conditionEnd = filter.IndexOf("</condition>", StringComparison.OrdinalIgnoreCase);
                var start = filter.Remove(conditionStart);
                var condition = filter.Substring(conditionStart, conditionEnd - conditionStart);
                var end = filter.Substring(conditionEnd);
                filter = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}<and>{1}<eq><constant>{2}</constant><property name=\"id\" /></eq></and>{3}",
                    start,
                    condition,
                    escapedId,
                    end);
            }

            item.setProperty("filter_xml", filter);
        }

        /// <summary>
        /// Returns the cached clone if one exists. Otherwise it creates one with a "GN_" alias (for
        /// example, "Part" becomes "GN_Part"), a new 32-digit GUID ref id and the same item type,
        /// and records the alias pair.
        /// </summary>
        private static QueryItem TryGetClonedQueryItem(QueryItem queryItem, IDictionary<QueryItem, QueryItem> queryItemsCache, IDictionary<string, string> aliasesToReplace)
        {
            if (queryItemsCache.TryGetValue(queryItem, out var result))
            {
                return result;
            }

            var newAlias = "GN_" + queryItem.Alias;
            aliasesToReplace[newAlias] = queryItem.Alias;

            return queryItemsCache[queryItem] = new QueryItem
                                                    {
                                                        Alias = newAlias,
                                                        RefId = Guid.NewGuid().ToString("N"),
                                                        ItemTypeId = queryItem.ItemTypeId
                                                    };
        }

        /// <summary>
        /// Returns the cached clone if one exists. Otherwise it clones both end items (reusing
        /// cached clones) and links a new reference into the parent clone's outgoing list and the
        /// child clone's incoming list.
        /// </summary>
        private static QueryReference TryGetClonedQueryReference(QueryReference queryReference, IDictionary<QueryItem, QueryItem> queryItemsCache, IDictionary<QueryReference, QueryReference> queryReferencesCache, IDictionary<string, string> aliasesToReplace)
        {
            if (queryReferencesCache.TryGetValue(queryReference, out var result))
            {
                return result;
            }

            var parentQueryItem = TryGetClonedQueryItem(queryReference.ParentQueryItem, queryItemsCache, aliasesToReplace);
            var childQueryItem = TryGetClonedQueryItem(queryReference.ChildQueryItem, queryItemsCache, aliasesToReplace);

            result = new QueryReference
                         {
                             RefId = Guid.NewGuid().ToString("N"),
                             ParentQueryItem = parentQueryItem,
                             ChildQueryItem = childQueryItem
                         };

            parentQueryItem.OutgoingReferences.Add(result);
            childQueryItem.IncomingReferences.Add(result);

            return queryReferencesCache[queryReference] = result;
        }

        /// <summary>
        /// Replaces "GN_" aliases with their originals in the node key's NodeId and in each item's
        /// alias attribute; keys without a mapping stay as they are.
        /// </summary>
        private static GraphNode RestoreCorrectItemTypes(GraphNode node, IDictionary<string, string> aliasesToReplace)
        {
            string originalAlias;
            var normalizedNodeId = new Dictionary<string, string>();
            foreach (var nodeIdPart in node.Key.NodeId)
            {
                if (!aliasesToReplace.TryGetValue(nodeIdPart.Key, out originalAlias))
                {
                    originalAlias = nodeIdPart.Key;
                }

                normalizedNodeId[originalAlias] = nodeIdPart.Value;
            }

            // The same NodeId dictionary is cleared and refilled rather than replaced, so the node
            // key instance keeps its identity for the key comparison that follows.
            node.Key.NodeId.Clear();
            foreach (var normalizedNodeIdPart in normalizedNodeId)
            {
                node.Key.NodeId[normalizedNodeIdPart.Key] = normalizedNodeIdPart.Value;
            }

            foreach (var item in node.Items)
            {
                if (aliasesToReplace.TryGetValue(item.getAttribute("alias"), out originalAlias))
                {
                    item.setAttribute("alias", originalAlias);
                }
            }

            return node;
        }

        /// <summary>
        /// Rewrites every cloned reference ref id back to its original in the path and ref-id
        /// properties, then repeats this for all relationship items at every depth. Replacement
        /// works on substrings in the path text.
        /// </summary>
        private static void RestoreOriginalQueryReferencesPaths(IList<Item> items, IDictionary<QueryReference, QueryReference> replaceQueryReferences)
        {
            foreach (var item in items)
            {
                var qryRefPath = item.getProperty("QB_query_reference_path");
                var qryRefRefId = item.getProperty("QB_query_reference_ref_id");

                foreach (var qryRef in replaceQueryReferences)
                {
                    qryRefPath = qryRefPath.Replace(qryRef.Value.RefId, qryRef.Key.RefId, StringComparison.Ordinal);
                    qryRefRefId = qryRefRefId.Replace(qryRef.Value.RefId, qryRef.Key.RefId, StringComparison.Ordinal);
                }

                item.setProperty("QB_query_reference_path", qryRefPath);
                item.setProperty("QB_query_reference_ref_id", qryRefRefId);

                var relationships = item.getRelationships();
                // Relationship items are copied into a list so that the recursive call can take
                // them as an IList.
                var enwRelationships = new List<Item>();
                for (var i = 0; i < relationships.getItemCount(); i++)
                {
                    enwRelationships.Add(relationships.getItemByIndex(i));
                }

                RestoreOriginalQueryReferencesPaths(enwRelationships, replaceQueryReferences);
            }
        }
    }
}
