/*
 * Builds a MacPolicy from an IOM Item that already carries its relationships, rather than from a
 * data set and queries. Conditions come from mp_MacCondition relationships and are indexed by
 * RefId, and the five permission properties are resolved against that index. Controlled item types
 * and exempt identities are read from their relationship items and resolved through the item type
 * and identity caches.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class MacPolicyMapper
{
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheIdentity _cacheIdentity;

    public MacPolicyMapper(
        ICacheItemType cacheItemType,
        ICacheIdentity cacheIdentity)
    {
        _cacheItemType = cacheItemType;
        _cacheIdentity = cacheIdentity;
    }

    public MacPolicy Map(Item macPolicyItem)
    {
        // Duplicate RefIds under GuidModuleInternal.EqualityComparer make ToDictionary throw
        // ArgumentException.
        var conditions = macPolicyItem.getRelationships("mp_MacCondition")
                .Enumerate()
                .Select(MacConditionMapper.Map)
                .ToDictionary(c => c.RefId, GuidModuleInternal.EqualityComparer);

        var refGetCondition = macPolicyItem.getProperty("can_get", string.Empty);
        // An empty or missing can_get gives MacCondition.Empty, and a reference to a condition not
        // among the relationships throws KeyNotFoundException; the four properties below follow
        // the same rule.
        var getCondition = string.IsNullOrEmpty(refGetCondition) ? MacCondition.Empty : conditions[refGetCondition];

        var refUpdateCondition = macPolicyItem.getProperty("can_update", string.Empty);
        var updateCondition = string.IsNullOrEmpty(refUpdateCondition) ? MacCondition.Empty : conditions[refUpdateCondition];

        var refDeleteCondition = macPolicyItem.getProperty("can_delete", string.Empty);
        var deleteCondition = string.IsNullOrEmpty(refDeleteCondition) ? MacCondition.Empty : conditions[refDeleteCondition];

        var refDiscoverCondition = macPolicyItem.getProperty("can_discover", string.Empty);
        var discoverCondition = string.IsNullOrEmpty(refDiscoverCondition) ? MacCondition.Empty : conditions[refDiscoverCondition];

        var refPermissionsWarningCondition = macPolicyItem.getProperty("show_permissions_warning", string.Empty);
        var permissionsWarningCondition = string.IsNullOrEmpty(refPermissionsWarningCondition) ? MacCondition.Empty : conditions[refPermissionsWarningCondition];

        // Related ids that TryGetItemType cannot resolve yield null and are dropped, so the result
        // may be shorter than the relationship list; for example, three relationships with one
        // unknown id give two types.
        var controlledItemTypes = macPolicyItem.getRelationships("mp_MacPolicyControlledType")
                .Enumerate()
                .Select(ct => ct.getRelatedItemID())
                .Select(i => _cacheItemType.TryGetItemType(CriteriaType.Id, i))
                .Where(t => t is { })
                .ToList();

        // The identity lookup is called with safeCheck: false, and any null results are dropped,
        // as for item types.
        var exemptIdentities = macPolicyItem.getRelationships("mp_MacPolicyExemptIdentity")
                .Enumerate()
                .Select(ct => ct.getRelatedItemID())
                .Select(i => _cacheIdentity.GetIdentityInfo(CriteriaType.Id, i, safeCheck: false))
                .Where(t => t is { })
                .ToList();

        // Name and description are read with the one-argument getProperty, unlike the condition
        // references, which pass string.Empty.
        return new MacPolicy(
            macPolicyItem.getID(),
            macPolicyItem.getProperty("name"),
            macPolicyItem.getProperty("description"),
            getCondition,
            updateCondition,
            deleteCondition,
            discoverCondition,
            permissionsWarningCondition,
            controlledItemTypes,
            exemptIdentities);
    }
}
