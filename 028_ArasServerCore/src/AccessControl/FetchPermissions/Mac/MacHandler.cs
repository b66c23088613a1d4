/*
 * Filters a fetch-permissions result with mandatory access control policies, removing from each
 * item every user id that some policy denies, and returns nothing because the result is changed in
 * place. It takes the active policies for the item type from a cache and gathers the conditions
 * they carry. It then asks which item data those conditions reference and loads each kind of data
 * once for all result items. Each policy is compiled once into a lambda paired with its exempt
 * users. Every item then has its data assembled and is checked against each compiled policy once
 * for each of its users.
 */
using Aras.QueryBuilder;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemProperties;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XClassifications;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XDefined;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XProperty;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac
{
    internal class MacHandler : IMacHandler
    {
        /// <summary>
        /// Supplies both the policies for an item type and, through GetMacCurrentUserById, the
        /// per-user data the lambdas evaluate.
        /// </summary>
        private readonly IActiveMacPoliciesWithUsersCache _activeMacPoliciesWithUsersCache;
        /// <summary>
        /// Used only to expand a policy's exempt identity ids into the user ids they contain.
        /// </summary>
        private readonly IUserIdentityCache _userIdentityCache;

        private readonly IMacPolicyPropertiesCollector _macPolicyPropertiesCollector;
        private readonly IMacPolicyLambdasCollector _macPolicyLambdasCollector;

        /// <summary>
        /// Each query below is asked at most once per HandleResultWithMacLogic call, over all
        /// result item ids at once, and answers keyed by item id.
        /// </summary>
        private readonly IQuery<MacCurrentItemPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>> _macCurrentItemPropertiesQuery;
        private readonly IQuery<MacCurrentItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>> _macCurrentItemAttributesQuery;
        private readonly IQuery<XClassClassificationsByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> _fetchXClassClassifications;
        private readonly IQuery<XPropertyDefinedByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> _fetchXPropertyDefined;
        private readonly IQuery<XPropertiesByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, object>>> _fetchXPropertiesByItemId;
        private readonly IQuery<HasUserVisibilityPolicyAccessContext, IDictionary<string, ISet<string>>> _hasUserVisibilityQuery;

        public MacHandler(
            IActiveMacPoliciesWithUsersCache activeMacPoliciesWithUsersCache,
            IUserIdentityCache userIdentityCache,

            IMacPolicyPropertiesCollector macPolicyPropertiesCollector,
            IMacPolicyLambdasCollector macPolicyLambdasCollector,

            IQuery<MacCurrentItemPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>> macCurrentItemPropertiesQuery,
            IQuery<MacCurrentItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>> macCurrentItemAttributesQuery,
            IQuery<XClassClassificationsByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> fetchXClassClassifications,
            IQuery<XPropertyDefinedByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> fetchXPropertyDefined,
            IQuery<XPropertiesByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, object>>> fetchXPropertiesByItemId,
            IQuery<HasUserVisibilityPolicyAccessContext, IDictionary<string, ISet<string>>> hasUserVisibilityQuery)
        {
            _activeMacPoliciesWithUsersCache = activeMacPoliciesWithUsersCache;
            _userIdentityCache = userIdentityCache;

            _macPolicyPropertiesCollector = macPolicyPropertiesCollector;
            _macPolicyLambdasCollector = macPolicyLambdasCollector;

            _macCurrentItemPropertiesQuery = macCurrentItemPropertiesQuery;
            _macCurrentItemAttributesQuery = macCurrentItemAttributesQuery;
            _fetchXClassClassifications = fetchXClassClassifications;
            _fetchXPropertyDefined = fetchXPropertyDefined;
            _fetchXPropertiesByItemId = fetchXPropertiesByItemId;
            _hasUserVisibilityQuery = hasUserVisibilityQuery;
        }

        /// <summary>
        /// Works on the result in place: an item keeps a user only if every compiled policy grants
        /// access or exempts that user.
        /// </summary>
        public void HandleResultWithMacLogic(ItemTypeInfo itemType, FetchPermissionsResult result)
        {
            // An empty result returns before any cache lookup or database query.
            if (!result.Any())
            {
                return;
            }

            var activeMacPolicies = _activeMacPoliciesWithUsersCache.GetActiveMacPoliciesHavingCanGetAndCanDiscover(itemType.Id);

            var conditions = activeMacPolicies.GetDistinctCanDiscoverAndCanGetConditions();

            // When the policies carry no conditions, the method returns here, so every user is
            // kept and no item data is loaded.
            if (!conditions.Any())
            {
                return;
            }

            // The container lists only what the conditions reference, so the loaders below fetch
            // just those properties, attributes, classifications and xProperties.
            var macPropertiesContainer = _macPolicyPropertiesCollector.CollectItemProperties(conditions, itemType);

            // Each loader returns null when the container has nothing of its kind, and
            // CreateCurrentItem accepts those nulls.
            var itemPropertiesByItemId = LoadItemProperties(macPropertiesContainer, itemType, result.ItemIds);
            var itemAttributesByItemId = LoadItemAttributes(macPropertiesContainer, itemType, result.ItemIds);
            var xClassClassificationsByItemId = LoadXClassClassifications(macPropertiesContainer, itemType, result.ItemIds);
            var xPropertyDefinedByItemId = LoadXPropertyDefinitions(macPropertiesContainer, itemType, result.ItemIds);
            var xPropertiesByItemId = LoadXProperties(macPropertiesContainer, itemType, result.ItemIds);
            var userIdsInVisibilityQueryByItemId = LoadUserVisibilityIdentities(macPropertiesContainer, result.ItemIds);

            // Compiling here, outside the item loop, builds each policy's lambda and exempt-user
            // set once per call rather than once per item.
            var compiledMacPolicies = GetCompiledMacPolicies(itemType, activeMacPolicies);

            foreach (var resultItem in result)
            {
                var currentItem = CreateCurrentItem(resultItem.ItemId,
                                                  itemPropertiesByItemId,
                                                  itemAttributesByItemId,
                                                  xClassClassificationsByItemId,
                                                  xPropertyDefinedByItemId,
                                                  xPropertiesByItemId,
                                                  userIdsInVisibilityQueryByItemId);

                // ToList takes a snapshot because Remove below changes UserIds, which would break
                // an enumeration running over that same collection.
                foreach (var userId in resultItem.UserIds.ToList())
                {
                    // The user's data is rebuilt from the cache for every item-user pair, not once
                    // per distinct user.
                    var currentUser = CreateCurrentUser(userId);

                    // All stops at the first policy that denies, so later policies are not
                    // evaluated for that user.
                    var hasAccess = compiledMacPolicies.All(mpc =>
                        mpc.HasAccess(userId, currentItem, currentUser));

                    if (!hasAccess)
                    {
                        resultItem.UserIds.Remove(userId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns item id to property name to value for the properties the conditions use, or null
        /// when none are needed.
        /// </summary>
        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> LoadItemProperties(
            MacPropertiesContainer propertiesContainer, ItemTypeInfo itemType, IEnumerable<string> itemIds)
        {
            if (propertiesContainer?.Properties != null && propertiesContainer.Properties.Any())
            {
                var queryContext = new MacCurrentItemPropertiesQueryContext(
                    propertiesContainer.Properties,
                    itemType,
                    itemIds);

                return _macCurrentItemPropertiesQuery.Ask(queryContext);
            }

            return null;
        }

        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> LoadItemAttributes(
            MacPropertiesContainer propertiesContainer, ItemTypeInfo itemType, IEnumerable<string> itemIds)
        {
            // Unlike the other loaders, the attributes query context takes the item type's name
            // rather than the ItemTypeInfo.
            if (propertiesContainer?.Attributes != null && propertiesContainer.Attributes.Any())
            {
                var queryContext = new MacCurrentItemAttributesQueryContext(
                    propertiesContainer.Attributes,
                    itemIds,
                    itemType.Name);

                return _macCurrentItemAttributesQuery.Ask(queryContext);
            }

            return null;
        }

        private IDictionary<string, IReadOnlyDictionary<string, bool>> LoadXClassClassifications(
            MacPropertiesContainer propertiesContainer, ItemTypeInfo itemType, IEnumerable<string> itemIds)
        {
            // Returns, per item id, a name-to-bool map from the classification query, or null when
            // no condition needs it.
            if (propertiesContainer?.IsClassifiedByXClassConditions != null &&
                propertiesContainer.IsClassifiedByXClassConditions.Any())
            {
                var queryContext = new XClassClassificationsByItemIdQueryContext(
                    itemIds,
                    propertiesContainer.IsClassifiedByXClassConditions,
                    itemType);

                return _fetchXClassClassifications.Ask(queryContext);
            }

            return null;
        }

        private IDictionary<string, IReadOnlyDictionary<string, bool>> LoadXPropertyDefinitions(
            MacPropertiesContainer propertiesContainer, ItemTypeInfo itemType, IEnumerable<string> itemIds)
        {
            if (propertiesContainer?.IsXPropertyDefinedConditions != null &&
                propertiesContainer.IsXPropertyDefinedConditions.Any())
            {
                var queryContext = new XPropertyDefinedByItemIdQueryContext(
                    itemIds,
                    propertiesContainer.IsXPropertyDefinedConditions,
                    itemType);

                return _fetchXPropertyDefined.Ask(queryContext);
            }

            return null;
        }

        private IDictionary<string, IReadOnlyDictionary<string, object>> LoadXProperties(
            MacPropertiesContainer propertiesContainer, ItemTypeInfo itemType, IEnumerable<string> itemIds)
        {
            if (propertiesContainer?.XProperties != null && propertiesContainer.XProperties.Any())
            {
                var queryContext = new XPropertiesByItemIdQueryContext(
                    itemIds,
                    propertiesContainer.XProperties,
                    itemType);

                return _fetchXPropertiesByItemId.Ask(queryContext);
            }

            return null;
        }

        private IDictionary<string, ISet<string>> LoadUserVisibilityIdentities(
            MacPropertiesContainer propertiesContainer, IEnumerable<string> itemIds)
        {
            // Loaded only when the collector produced non-empty visibility SQL; the answer maps
            // item ids to sets of id strings.
            if (!string.IsNullOrEmpty(propertiesContainer?.UserVisibilityPolicySql))
            {
                var queryContext = new HasUserVisibilityPolicyAccessContext(
                    itemIds,
                    propertiesContainer.UserVisibilityPolicySql);

                return _hasUserVisibilityQuery.Ask(queryContext);
            }

            return null;
        }

        /// <summary>
        /// Pairs each policy's lambda, built against this item type, with the set of users exempt
        /// from that policy.
        /// </summary>
        private List<MacPolicyCompiled> GetCompiledMacPolicies(ItemTypeInfo itemType,
            IReadOnlyCollection<MacPolicy> macPolicies)
        {
            return macPolicies.Select(m => new MacPolicyCompiled(
                _macPolicyLambdasCollector.CreateLambdaByMacPolicy(m, itemType),
                GetExemptUsersIds(m))).ToList();
        }

        private static ItemWithProperties CreateCurrentItem(string itemId,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> itemPropertiesByItemId,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> itemAttributesByItemId,
            IDictionary<string, IReadOnlyDictionary<string, bool>> xClassClassificationsByItemId,
            IDictionary<string, IReadOnlyDictionary<string, bool>> xPropertyDefinedByItemId,
            IDictionary<string, IReadOnlyDictionary<string, object>> xPropertiesByItemId,
            IDictionary<string, ISet<string>> userVisibilityIdentityIdsByItemId)
        {
            // An item id missing from a map, or a map that is null because its loader skipped the
            // query, leaves the value null.
            IReadOnlyDictionary<string, object> itemProperties = null;
            itemPropertiesByItemId?.TryGetValue(itemId, out itemProperties);

            IReadOnlyDictionary<string, object> itemAttributes = null;
            itemAttributesByItemId?.TryGetValue(itemId, out itemAttributes);

            // Properties and attributes reach the lambdas as one dictionary.
            var itemProps = MergeItemPropertiesWithAttributes(itemProperties, itemAttributes);

            IReadOnlyDictionary<string, bool> xClassClassifications = null;
            xClassClassificationsByItemId?.TryGetValue(itemId, out xClassClassifications);

            IReadOnlyDictionary<string, bool> xPropertyDefined = null;
            xPropertyDefinedByItemId?.TryGetValue(itemId, out xPropertyDefined);

            IReadOnlyDictionary<string, object> xProperties = null;
            xPropertiesByItemId?.TryGetValue(itemId, out xProperties);

            ISet<string> userVisibilityIdentityIds = null;
            userVisibilityIdentityIdsByItemId?.TryGetValue(itemId, out userVisibilityIdentityIds);
            // Only the visibility set is defaulted to empty; the other parts of the item may stay
            // null.
            userVisibilityIdentityIds ??= new HashSet<string>();

            var currentItem = new ItemWithProperties(
                itemProps,
                xClassClassifications,
                xPropertyDefined,
                xProperties,
                userVisibilityIdentityIds);

            return currentItem;
        }

        private ItemWithProperties CreateCurrentUser(string userId)
        {
            var currentUser = _activeMacPoliciesWithUsersCache.GetMacCurrentUserById(userId);

            // The user is built from four parts with no visibility set, unlike the item.
            return new ItemWithProperties(
                currentUser.UserData,
                currentUser.XClassClassifications,
                currentUser.XPropertyDefinitions,
                currentUser.XProperties);
        }

        private static IReadOnlyDictionary<string, object> MergeItemPropertiesWithAttributes(
            IReadOnlyDictionary<string, object> itemProperties, IReadOnlyDictionary<string, object> itemAttributes)
        {
            // If either side is null, the other is returned, which may itself be null. Otherwise
            // both are joined, so {a:1} with {b:2} gives {a:1, b:2}. The two must not share a key,
            // because ToDictionary throws on a duplicate key.
            return itemProperties == null || itemAttributes == null
                ? itemProperties ?? itemAttributes
                : itemProperties.Concat(itemAttributes)
                    .ToDictionary(p => p.Key, p => p.Value);
        }

        private HashSet<string> GetExemptUsersIds(MacPolicy macPolicy)
        {
            // Identity ids are de-duplicated, then each is expanded through the identity cache
            // with false as the second argument. The user ids are de-duplicated again, so a user
            // reached through two identities appears once.
            return macPolicy.ExemptIdentities
                .Select(x => x.Id)
                .ToHashSet()
                .SelectMany(exemptIdent => _userIdentityCache.GetUserIdsByIdentityId(exemptIdent, false))
                .ToHashSet();
        }

        /// <summary>
        /// A policy reduced to what the access check needs: its compiled condition and the users
        /// exempt from it.
        /// </summary>
        private readonly struct MacPolicyCompiled
        {
            private readonly HashSet<string> _exemptUsersIds;
            private readonly System.Func<ItemWithProperties,
                ItemWithProperties, bool> _lambda;

            public MacPolicyCompiled(
                System.Func<ItemWithProperties, ItemWithProperties, bool> lambda,
                HashSet<string> exemptUsersIds)
            {
                _lambda = lambda;
                _exemptUsersIds = exemptUsersIds;
            }

            public bool HasAccess(string currentUserId,
                ItemWithProperties currentItem,
                ItemWithProperties currentUser)
            {
                // Exemption is checked first, so the lambda never runs for an exempt user.
                return _exemptUsersIds.Contains(currentUserId) ||
                       _lambda(currentItem, currentUser);
            }
        }
    }
}
