/*
 * Answers lookups over query items: ref id to query item id, query item to derived relationship,
 * item type and departure flag, and item type to query items. It also builds query definitions
 * from start item ids that reach departures, successors or predecessors of a query item.
 */
using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships
{
    internal interface IQueryBuilderQualifier
    {
        string GetQueryItemId(string drRelationshipId);
        Dictionary<string, string> GetQueryItemIdByQueryItemRefId();
        string GetDerivedRelationshipId(string queryItemId);
        bool IsDeparture(string queryItemId);
        string GetItemTypeId(string queryItemId);
        IEnumerable<string> GetQueryItemIds(string itemTypeId);
        QueryDefinition GetDepartureQueryDefinition(
            IEnumerable<string>
                startItemIds, string departureQueryItemId);

        QueryDefinition GetSuccessorsQueryDefinition(
            IEnumerable<string>
                startItemIds, string queryItemId);

        QueryDefinition GetPredecessorsQueryDefinition(
            IEnumerable<string>
                startItemIds, string queryItemId);

    }
}
