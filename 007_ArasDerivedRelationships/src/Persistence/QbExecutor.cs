/*
 * Runs a query definition with permissions ignored and turns its result into leaf items. Each
 * Execute call builds a fresh variable storage, get-item, graph and id creator and hands them to a
 * QbExecutorResultFormatter. After execution it reads back either the formatter's root ids or its
 * collected departure–destination pairs.
 */
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.DirectedGraph;
using IGetItem = Aras.QueryBuilder.IGetItem;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Persistence
{
    internal class QbExecutor : IQbExecutor
    {
        private readonly QueryBuilderExecuteMethod _queryBuilderExecuteMethod;
        private readonly QueryBuilderQualifier _queryBuilderQualifier;
        private readonly IInnovatorVariables _variables;

        internal QbExecutor(
            QueryBuilderExecuteMethod queryBuilderExecuteMethod,
            QueryBuilderQualifier queryBuilderQualifier,
            IInnovatorVariables variables)
        {
            _queryBuilderExecuteMethod = queryBuilderExecuteMethod;
            _queryBuilderQualifier = queryBuilderQualifier;
            _variables = variables;
        }

        public IEnumerable<LeafItem> Execute(QueryDefinition queryDefinition, Dictionary<string, string> queryItemIdByQueryItemRefId, IEnumerable<string> startItemIds)
        {
            // The Dictionary indexer throws KeyNotFoundException if the root's ref id has no entry
            // in the map.
            var rootQueryItemId = queryItemIdByQueryItemRefId[queryDefinition.QueryItem.RefId];
            // A root with no outgoing references produces no departure–destination pairs, so the
            // roots themselves must serve as the leaves.
            var isRootOnlyQuery = !queryDefinition.QueryItem.OutgoingReferences.Any();

            var variableStorage = new VariableStorage();
            IGetItem getItem = _queryBuilderExecuteMethod.CreateGetItem(variableStorage, out var _, true);
            var graph = new Graph<int, FlatXmlItem, FlatXmlEdge>();
            var idCreator = new FlatXmlIdCreator(FlatXmlKeyProperties.Id);
            var queryFormatter = new QbExecutorResultFormatter(
                _queryBuilderQualifier,
                graph,
                idCreator,
                getItem,
                startItemIds);

            _queryBuilderExecuteMethod.ExecuteAndIgnorePermissions(queryDefinition, queryFormatter, variableStorage, _variables);

            IEnumerable<LeafItem> leafItems = null;
            if (isRootOnlyQuery)
            {
                // Each root becomes a leaf qualified by itself: for root id A this gives
                // LeafItem(A, rootQueryItemId, QualifiedItem(A, rootQueryItemId)).
                leafItems = queryFormatter.RootIds.Select(id =>
                    new LeafItem(id, rootQueryItemId, new QualifiedItem(id, rootQueryItemId))).ToArray();
            }
            else
            {
                // ToArray forces the formatter's lazy projection now, so the returned sequence no
                // longer depends on the formatter.
                leafItems = queryFormatter.GetLeafItems(rootQueryItemId).ToArray();
            }

            return leafItems;
        }
    }
}
