/*
 * Runs a query definition from the given start item ids with the ref id map and returns the
 * resulting leaf items.
 */
using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships.Persistence
{
    internal interface IQbExecutor
    {
        IEnumerable<LeafItem> Execute(
            QueryDefinition queryDefinition,
            Dictionary<string, string> queryItemIdByQueryItemRefId,
            IEnumerable<string> startItemIds);
    }
}
