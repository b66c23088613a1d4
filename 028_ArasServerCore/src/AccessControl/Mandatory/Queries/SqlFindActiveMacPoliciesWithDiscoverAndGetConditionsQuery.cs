using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// Loads every policy in the Active state, with its conditions (Discover and Get among them),
/// controlled types and exempt identities.
/// </summary>
internal sealed class SqlFindActiveMacPoliciesWithDiscoverAndGetConditionsQuery
    : IQuery<FindActiveMacPoliciesWithDiscoverAndGetConditionsContext, IReadOnlyCollection<MacPolicy>>
{
    private readonly SqlFindMacPoliciesByStateQuery _findMacPoliciesByStateQuery;

    public SqlFindActiveMacPoliciesWithDiscoverAndGetConditionsQuery(IDatabase database, ICacheItemType cacheItemType, ICacheIdentity cacheIdentity)
    {
        _findMacPoliciesByStateQuery = new SqlFindMacPoliciesByStateQuery(database, cacheItemType, cacheIdentity);
    }

    public IReadOnlyCollection<MacPolicy> Ask(FindActiveMacPoliciesWithDiscoverAndGetConditionsContext context)
    {
        return _findMacPoliciesByStateQuery.Ask(new FindMacPoliciesByStateContext("Active"));
    }
}
