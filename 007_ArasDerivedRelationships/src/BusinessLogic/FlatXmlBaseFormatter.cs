/*
 * Turns a graph of flat XML items into departure and destination pairs, and short-cuts
 * unconditioned root queries. CompleteFlush visits each graph node the subclass does not skip. It
 * gathers the root ancestors reachable through parent edges and passes each root-to-node pair to
 * the abstract CompleteFlush overload. FillDepartureIds reads a per-call cache, keyed by
 * destination flat id, that CompleteFlush fills. Execute answers a root query on id alone from the
 * supplied root ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using Aras.Server.DirectedGraph;

namespace Aras.DerivedRelationships.BusinessLogic
{
    internal abstract class FlatXmlBaseFormatter : FlatXml
    {
        /// <summary>
        /// Filled once from the qualifier and read by indexer, so a query item ref id that is not
        /// in the map throws.
        /// </summary>
        protected readonly Dictionary<string, string> QueryItemIdByQueryItemRefId;
        private readonly QueryBuilderQualifier _queryBuilderQualifier;
        /// <summary>
        /// Ids that Execute returns as root items when it resolves the root query without running
        /// it.
        /// </summary>
        private readonly IEnumerable<string> _rootIds;

        internal FlatXmlBaseFormatter(
            QueryBuilderQualifier queryBuilderQualifier,
            IGraph<int, FlatXmlItem, FlatXmlEdge> graph,
            IFlatXmlIdCreator idCreator,
            IGetItem getItem,
            IEnumerable<string> rootIds)
            : base(CreateResultElement(), graph, idCreator, getItem)
        {
            _queryBuilderQualifier = queryBuilderQualifier;
            QueryItemIdByQueryItemRefId = queryBuilderQualifier.GetQueryItemIdByQueryItemRefId();
            _rootIds = rootIds;
        }

        protected abstract bool IsRoot(string queryItemId, FlatXmlItem flatXmlItem);

        protected abstract bool SkipInCompleteFlush(string queryItemId, FlatXmlItem flatXmlItem);

        protected abstract void CompleteFlush(string departureId, string destinationId, string derivedRelationshipId, string queryItemId);

        internal override void CompleteFlush()
        {
            // Cache shared with FillDepartureIds, mapping a destination flat id to the root flat
            // ids reached from it; it lives only for this call.
            var departureFlatIdsByDestinationFlatId = new Dictionary<int, HashSet<int>>();
            foreach (var leaf in _graph.Nodes)
            {
                var queryItemId = QueryItemIdByQueryItemRefId[leaf.QueryItemRefId];
                var derivedRelationshipId = _queryBuilderQualifier.GetDerivedRelationshipId(queryItemId);
                if (SkipInCompleteFlush(queryItemId, leaf))
                {
                    continue;
                }

                var departureFlatIds = new HashSet<int>();
                FillDepartureIds(leaf, departureFlatIds, departureFlatIdsByDestinationFlatId);
                // Add throws if the same flat id comes up twice among the nodes.
                departureFlatIdsByDestinationFlatId.Add(leaf.FlatId, departureFlatIds);
                var destinationId = _idCreator.GetId(leaf.FlatId);
                // A node with no root ancestor gets an empty set and no calls. Example: roots R1
                // and R2 above leaf L give two calls, each with L's id as destination.
                foreach (var departureFlatId in departureFlatIds)
                {
                    var departureId = _idCreator.GetId(departureFlatId);
                    CompleteFlush(departureId, destinationId, derivedRelationshipId, queryItemId);
                }
            }
        }

        /// <summary>
        /// Walks parent edges upward. A root parent adds its own flat id, a parent already in the
        /// cache adds its cached set, and any other parent is searched recursively. Example: R
        /// (root) -&gt; A -&gt; B, with A not cached, gives B the set {R} by recursing into A.
        /// Nodes reached only by recursion are not added to the cache.
        /// </summary>
        protected virtual void FillDepartureIds(
            FlatXmlItem flatXmlItem,
            HashSet<int> departureFlatIds,
            IReadOnlyDictionary<int, HashSet<int>> departureFlatIdsByDestinationFlatId)
        {
            foreach (var parentKey in _graph.GetEdgesByChildKey(flatXmlItem.FlatId)
                .Select(x => x.ParentKey))
            {
                var parentNode = _graph.GetNode(parentKey);
                var parentQueryItemId = QueryItemIdByQueryItemRefId[parentNode.QueryItemRefId];
                if (IsRoot(parentQueryItemId, parentNode))
                {
                    if (!departureFlatIds.Contains(parentNode.FlatId))
                    {
                        departureFlatIds.Add(parentNode.FlatId);
                    }
                }
                else if (departureFlatIdsByDestinationFlatId.ContainsKey(parentNode.FlatId))
                {
                    departureFlatIds.UnionWith(departureFlatIdsByDestinationFlatId[parentNode.FlatId]);
                }
                else
                {
                    FillDepartureIds(parentNode, departureFlatIds, departureFlatIdsByDestinationFlatId);
                }
            }
        }

        internal override IEnumerable<QueryResultItem> Execute(
            QueryItem queryItem, 
            Expression condition, 
            GetItemFetchConfiguration fetchConfiguration, 
            QueryItem originalQueryItem, 
            ExecutionPathVariable executionPath, 
            List<QueryItemProperty> keyProperties, 
            bool isRoot, 
            IEnumerable<string> itemIds)
        {
            if (keyProperties == null)
            {
                throw new ArgumentNullException(nameof(keyProperties));
            }

            if (queryItem == null)
            {
                throw new ArgumentNullException(nameof(queryItem));
            }

            var resolvingRootItems = true;
            // Root ids are returned only when this is the root, the key is exactly the single
            // property "id", and the original query has no condition. Keys [id, name] or any
            // condition fall through to the base query.
            if (isRoot)
            {
                if (keyProperties.Count == 1 && keyProperties[0].Name == "id")
                {
                    resolvingRootItems = originalQueryItem.Condition == null;
                }
                else
                {
                    resolvingRootItems = false;
                }
            }
            else
            {
                resolvingRootItems = false;
            }
            
            if (resolvingRootItems)
            {
                // All results share one empty Item element and carry only their id in the property
                // map. The Select is lazy, so _rootIds is read when the results are enumerated.
                var emptyItem = _resultElement.OwnerDocument.CreateElement("Item");
                return _rootIds
                    .Select(rootId =>
                    {
                        var singlePropertyItem = new Dictionary<string, string>
                        {
                            { "id", rootId }
                        };
                        return new QueryResultItem(emptyItem, originalQueryItem, executionPath, new ReadOnlyDictionary<string, string>(singlePropertyItem));
                    });
            }

            return base.Execute(queryItem, condition, fetchConfiguration, originalQueryItem, executionPath, keyProperties, isRoot, itemIds);
        }
    }
}
