/*
 * Adds the parent ids to the query GetItemAggregateProperty generates, as a comma-joined
 * parent_ids_for_effectivity_service attribute. A null list adds no attribute, and an empty list
 * adds an empty string. doGetWithoutOrderBy keeps its default of false.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class GetItemCountProperty : GetItemAggregateProperty
    {
        private readonly IEnumerable<string> _parentIds;

        internal GetItemCountProperty(Innovator innovator, GetItemInternal getItemProxy, CacheProperties cacheProperties, ServerCoreObjects serverCoreObjects, VariableStorage variableStorage, IEnumerable<string> parentIds, IInnovatorVariables variables, ILoggerFactory loggerFactory) : base(innovator, getItemProxy, cacheProperties, serverCoreObjects, variableStorage, variables, loggerFactory)
        {
            _parentIds = parentIds;
        }

        protected override Item GenerateQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration)
        {
            Item query =  base.GenerateQuery(queryItem, condition, fetchConfiguration);
            if (_parentIds != null)
            {
                query.setAttribute("parent_ids_for_effectivity_service", string.Join(",", _parentIds));
            }
            return query;
        }
    }
}
