/*
 * A GetItem whose events handler is the aggregate variant. It keeps that handler, so after
 * ExecuteJoinQuery has run, LastQueryDataInfo exposes the SQL query data the handler captured.
 */
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class GetItemAggregateProperty : GetItem,ILastQueryDataInfoContainer
    {
        /// <summary>
        /// Replaced on every ExecuteJoinQuery, so it always refers to the most recent call.
        /// </summary>
        private GetItemEventsHandlerAggregateProperty _getItemEventsHandlerAggregateProperty;
        internal GetItemAggregateProperty(Innovator innovator, GetItemInternal getItemProxy, CacheProperties cacheProperties, ServerCoreObjects serverCoreObjects, VariableStorage variableStorage, IInnovatorVariables variables, ILoggerFactory loggerFactory, bool doGetWithoutOrderBy = false) : base(innovator, getItemProxy, cacheProperties, serverCoreObjects, variableStorage, variables, loggerFactory, doGetWithoutOrderBy)
        {
        }

        /// <summary>
        /// Dereferences the handler, so it can only be read after ExecuteJoinQuery has created one.
        /// </summary>
        public QueryDataInfo LastQueryDataInfo => _getItemEventsHandlerAggregateProperty.LastQueryDataInfo;

        protected override GetItemEventsHandler CreateEventsHandler(Item query, QueryItem queryItem, Item externalItemFilter, QueryDataInfo externalQueryDataInfo)
        {
            _getItemEventsHandlerAggregateProperty = new GetItemEventsHandlerAggregateProperty(query, queryItem, externalItemFilter, externalQueryDataInfo, _serverCoreObjects);
            return _getItemEventsHandlerAggregateProperty;
        }
    }
}
