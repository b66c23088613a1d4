/*
 * Collects query results while the base flat-XML formatter walks them. Items created at execution
 * level zero have their flat ids recorded as roots. Each completed flush files its destination and
 * query item id under its departure id. Afterwards, RootIds maps root flat ids back to string ids,
 * and GetLeafItems flattens the groups into leaf items qualified by departure id. Both outputs
 * fill only as the base formatter calls these hooks, so they are read after the query runs.
 */
using Aras.DerivedRelationships.BusinessLogic;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.DirectedGraph;

namespace Aras.DerivedRelationships.Persistence
{
    internal class QbExecutorResultFormatter : FlatXmlBaseFormatter
    {
        private readonly QueryBuilderQualifier _queryBuilderQualifier;
        /// <summary>
        /// Flat ids of level-zero items: filled by CreateFlatXmlItem and read by IsRoot and
        /// RootIds.
        /// </summary>
        private readonly HashSet<int> _rootFlatIds;
        /// <summary>
        /// Each list keeps the order of flush calls and can hold repeated pairs.
        /// </summary>
        private readonly Dictionary<string, List<(string DestinationId, string QueryItemId)>> _destinationIdAndQueryItemIdListByDepartureId;

        internal QbExecutorResultFormatter(
            QueryBuilderQualifier queryBuilderQualifier,
            IGraph<int, FlatXmlItem, FlatXmlEdge> graph,
            IFlatXmlIdCreator idCreator,
            IGetItem getItem,
            IEnumerable<string> rootIds)
            : base(queryBuilderQualifier, graph, idCreator, getItem, rootIds)
        {
            _rootFlatIds = new HashSet<int>();
            _queryBuilderQualifier = queryBuilderQualifier;

            _destinationIdAndQueryItemIdListByDepartureId = new Dictionary<string, List<(string DestinationId, string QueryItemId)>>();
        }

        protected override bool IsRoot(string queryItemId, FlatXmlItem flatXmlItem)
        {
            // Root status depends on the execution level recorded when the item was created, not
            // on the query item id passed in.
            return _rootFlatIds.Contains(flatXmlItem.FlatId);
        }

        protected override bool SkipInCompleteFlush(string queryItemId, FlatXmlItem flatXmlItem)
        {
            // With no derived relationship id, only departure items are kept and all others are
            // skipped. With an id, only root items are skipped.
            if (string.IsNullOrEmpty(_queryBuilderQualifier.GetDerivedRelationshipId(queryItemId)))
            {
                return !_queryBuilderQualifier.IsDeparture(queryItemId);
            }

            return IsRoot(queryItemId, flatXmlItem);
        }

        protected override FlatXmlItem CreateFlatXmlItem(int flatId, QueryResultItem queryResultItem)
        {
            if (queryResultItem == null)
            {
                throw new ArgumentNullException(nameof(queryResultItem));
            }

            var item = base.CreateFlatXmlItem(flatId, queryResultItem);
            // Only items at level zero of the execution path are recorded as roots.
            if (queryResultItem.ExecutionPath.GetCurrentLevel() == 0 && !_rootFlatIds.Contains(item.FlatId))
            {
                _rootFlatIds.Add(item.FlatId);
            }

            return item;
        }

        protected override void CompleteFlush(string departureId, string destinationId, string derivedRelationshipId, string queryItemId)
        {
            // The first flush for a departure id creates its list.
            if (!_destinationIdAndQueryItemIdListByDepartureId.TryGetValue(departureId, out List<(string, string)> leafItemResults))
            {
                leafItemResults = new List<(string DestinationId, string QueryItemId)>();
                _destinationIdAndQueryItemIdListByDepartureId.Add(departureId, leafItemResults);
            }

            leafItemResults.Add((destinationId, queryItemId));
        }

        /// <summary>
        /// Lazy: ids are resolved through the id creator only when the sequence is enumerated.
        /// </summary>
        internal IEnumerable<string> RootIds => _rootFlatIds.Select(id => _idCreator.GetId(id));

        internal IEnumerable<LeafItem> GetLeafItems(string rootQueryItemId)
        {
            // Example: departure D with flushes (X, q1) and (Y, q2) yields LeafItem(X, q1,
            // QualifiedItem(D, root)) and LeafItem(Y, q2, QualifiedItem(D, root)).
            return _destinationIdAndQueryItemIdListByDepartureId.SelectMany(kv =>
                kv.Value.Select(tuple =>
                    new LeafItem(tuple.Item1, tuple.Item2, new QualifiedItem(kv.Key, rootQueryItemId))));
        }
    }
}
