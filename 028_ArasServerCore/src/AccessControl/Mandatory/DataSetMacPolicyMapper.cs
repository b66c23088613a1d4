/*
 * Builds a MacPolicy from one data-set row plus three queries, each keyed by the policy id. Map
 * reads the policy's scalar columns and asks one query for the policy's conditions, indexing them
 * by RefId. It then resolves each of the five permission columns to a condition from that index.
 * Finally it asks the other two queries for the controlled item types and the exempt identities.
 * The three queries are supplied at construction and kept for the mapper's lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory.Queries;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class DataSetMacPolicyMapper
{
    private readonly IQuery<FindMacConditionsByMacPolicyContext, IReadOnlyCollection<MacCondition>> _macConditionsQuery;
    private readonly IQuery<FindMacControlledItemsByMacPolicyContext, IReadOnlyCollection<ItemTypeInfo>> _macControlledItemTypesQuery;
    private readonly IQuery<FindMacExemptIdentitiesByMacPolicyContext, IReadOnlyCollection<IdentityInfo>> _macExemptIdentitiesQuery;

    public DataSetMacPolicyMapper(
        IQuery<FindMacConditionsByMacPolicyContext, IReadOnlyCollection<MacCondition>> macConditionsQuery, 
        IQuery<FindMacControlledItemsByMacPolicyContext, IReadOnlyCollection<ItemTypeInfo>> macControlledItemTypesQuery,
        IQuery<FindMacExemptIdentitiesByMacPolicyContext, IReadOnlyCollection<IdentityInfo>> macExemptIdentitiesQuery)
    {
        _macConditionsQuery = macConditionsQuery;
        _macControlledItemTypesQuery = macControlledItemTypesQuery;
        _macExemptIdentitiesQuery = macExemptIdentitiesQuery;
    }

    public MacPolicy Map(IInnovatorDataSet macPolicyDataSet)
    {
        // The id read here is the key for all three queries below, so it must be the policy's own
        // id.
        var id = (string)macPolicyDataSet["ID"];
        var name = (string)macPolicyDataSet["NAME"];
        var description = (string)macPolicyDataSet["DESCRIPTION", string.Empty];
        var refGetCondition = (string)macPolicyDataSet["CAN_GET", string.Empty];
        var refUpdateCondition = (string)macPolicyDataSet["CAN_UPDATE", string.Empty];
        var refDeleteCondition = (string)macPolicyDataSet["CAN_DELETE", string.Empty];
        var refDiscoverCondition = (string)macPolicyDataSet["CAN_DISCOVER", string.Empty];
        var refPermissionsWarningCondition = (string)macPolicyDataSet["SHOW_PERMISSIONS_WARNING", string.Empty];

        // Conditions are indexed by RefId using GuidModuleInternal.EqualityComparer; ToDictionary
        // throws ArgumentException if two returned conditions share a RefId under that comparer.
        var conditions = _macConditionsQuery
            .Ask(new FindMacConditionsByMacPolicyContext(id))
            .ToDictionary(c => c.RefId, GuidModuleInternal.EqualityComparer);

        // A null or empty reference column maps to MacCondition.Empty. A non-empty reference that
        // is not a key of the dictionary makes the indexer throw KeyNotFoundException, so every
        // referenced condition must come back from the conditions query. For example, an empty
        // CAN_GET gives MacCondition.Empty, while a CAN_GET holding the RefId of a returned
        // condition gives that condition.
        var getCondition = string.IsNullOrEmpty(refGetCondition) ? MacCondition.Empty : conditions[refGetCondition];
        var updateCondition = string.IsNullOrEmpty(refUpdateCondition) ? MacCondition.Empty : conditions[refUpdateCondition];
        var deleteCondition = string.IsNullOrEmpty(refDeleteCondition) ? MacCondition.Empty : conditions[refDeleteCondition];
        var discoverCondition = string.IsNullOrEmpty(refDiscoverCondition) ? MacCondition.Empty : conditions[refDiscoverCondition];
        var permissionsWarningCondition = string.IsNullOrEmpty(refPermissionsWarningCondition) ? MacCondition.Empty : conditions[refPermissionsWarningCondition];

        // Controlled item types and exempt identities are passed on exactly as the queries return
        // them, with no filtering.
        var controlledItemTypes = _macControlledItemTypesQuery.Ask(new FindMacControlledItemsByMacPolicyContext(id));
        var exemptIdentities = _macExemptIdentitiesQuery.Ask(new FindMacExemptIdentitiesByMacPolicyContext(id));

        return new MacPolicy(
            id,
            name,
            description,
            getCondition,
            updateCondition,
            deleteCondition,
            discoverCondition,
            permissionsWarningCondition,
            controlledItemTypes,
            exemptIdentities);
    }
}
