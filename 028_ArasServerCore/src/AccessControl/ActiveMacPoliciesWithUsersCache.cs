/*
 * Provides cached lookups of active mandatory access control (MAC) policies and per-user MAC data,
 * built once and shared through IAccessControlCache under a fixed key. Both public methods call
 * FillMacPoliciesAndCurrentUsers first. It checks the instance field, then the shared cache, and
 * only then builds the snapshot under a static lock. The build loads the active policies and
 * reduces their can-discover/can-get conditions to the user properties, attributes and
 * X-properties they need. It then runs the three user queries and merges their results per user id
 * into one read-only snapshot, which it stores in the cache.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aras.Server.Core.AccessControl.Cache;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XCurrentUser;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;

namespace Aras.Server.Core.AccessControl
{
    internal class ActiveMacPoliciesWithUsersCache : IActiveMacPoliciesWithUsersCache
    {
        /// <summary>
        /// Key of the shared snapshot in IAccessControlCache; every instance reads and writes the
        /// same entry.
        /// </summary>
        private const string ActiveMacPoliciesWithUsersCacheKey = "ActiveMacPoliciesWithUsersCacheKey";

        private readonly IQuery<MacCurrentUserPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
            _macCurrentUserPropertiesQuery;
        private readonly IQuery<MacCurrentUserItemAttributesQueryContext,
                        IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
            _macCurrentUserItemAttributesQuery;
        private readonly IQuery<FindActiveMacPoliciesWithDiscoverAndGetConditionsContext, IReadOnlyCollection<MacPolicy>>
            _sqlFindActiveMacPoliciesQuery;
        private readonly IMacPolicyPropertiesCollector _macPolicyPropertiesCollector;
        private readonly IQuery<XCurrentUserQueryContext, System.Collections.Generic.IDictionary<string, MacCurrentUser>>
            _xCurrentUserDataQuery;
        private readonly IAccessControlCache _accessControlCache;
        /// <summary>
        /// This instance's copy of the shared snapshot, set on first use; once set it is not
        /// re-read from the cache.
        /// </summary>
        private MacPoliciesAndCurrentUsers _macPoliciesAndCurrentUsers;

        public ActiveMacPoliciesWithUsersCache(
            IQuery<MacCurrentUserPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
                    macCurrentUserPropertiesQuery,
            IQuery<MacCurrentUserItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
                    macCurrentUserItemAttributesQuery,
            IQuery<FindActiveMacPoliciesWithDiscoverAndGetConditionsContext, IReadOnlyCollection<MacPolicy>>
                    sqlFindActiveMacPoliciesQuery,
            IMacPolicyPropertiesCollector macPolicyPropertiesCollector,
            IQuery<XCurrentUserQueryContext, System.Collections.Generic.IDictionary<string, MacCurrentUser>>
                    xCurrentUserDataQuery,
            IAccessControlCache accessControlCache)
        {
            _macCurrentUserPropertiesQuery = macCurrentUserPropertiesQuery;
            _sqlFindActiveMacPoliciesQuery = sqlFindActiveMacPoliciesQuery;
            _macPolicyPropertiesCollector = macPolicyPropertiesCollector;
            _macCurrentUserItemAttributesQuery = macCurrentUserItemAttributesQuery;
            _xCurrentUserDataQuery = xCurrentUserDataQuery;
            _accessControlCache = accessControlCache;
        }

        /// <summary>
        /// An unknown user id yields a fresh, empty MacCurrentUser rather than null, so callers
        /// need no null check.
        /// </summary>
        public MacCurrentUser GetMacCurrentUserById(string userId)
        {
            FillMacPoliciesAndCurrentUsers();

            _macPoliciesAndCurrentUsers.MacCurrentUserByUserId.TryGetValue(userId, out MacCurrentUser currentUser);
            return currentUser ?? new MacCurrentUser();
        }

        private IReadOnlyCollection<MacPolicy> GetActiveMacPoliciesHavingDiscoverAndGetConditions()
        {
            var sqlQueryContext = new FindActiveMacPoliciesWithDiscoverAndGetConditionsContext();
            return _sqlFindActiveMacPoliciesQuery.Ask(sqlQueryContext);
        }

        /// <summary>
        /// Filters the cached policies to those whose AppliedTo list contains the given item type
        /// id, building a new list on each call. For example, if one of three policies applies to
        /// the id, a one-element list is returned; if none do, an empty list is returned.
        /// </summary>
        public IReadOnlyCollection<MacPolicy> GetActiveMacPoliciesHavingCanGetAndCanDiscover(string itemTypeId)
        {
            FillMacPoliciesAndCurrentUsers();

            return
                _macPoliciesAndCurrentUsers.ActiveMacPolicyHavingCanGetAndCanDiscover
                .Where(macPolicy => macPolicy.AppliedTo.Any(itemTypeInfo => itemTypeInfo.Id == itemTypeId))
                .ToList();
        }

        /// <summary>
        /// Three-step lookup: the instance field, then the shared cache, then a build. If the build
        /// finds the cache already filled by another thread, it leaves the field unset, so the
        /// cache is read again.
        /// </summary>
        private void FillMacPoliciesAndCurrentUsers()
        {
            if (_macPoliciesAndCurrentUsers == null)
            {
                _macPoliciesAndCurrentUsers = (MacPoliciesAndCurrentUsers)_accessControlCache.Get(ActiveMacPoliciesWithUsersCacheKey);
                if (_macPoliciesAndCurrentUsers == null)
                {
                    CacheMacPoliciesAndCurrentUsers();
                    if (_macPoliciesAndCurrentUsers == null)
                    {
                        _macPoliciesAndCurrentUsers = (MacPoliciesAndCurrentUsers)_accessControlCache.Get(ActiveMacPoliciesWithUsersCacheKey);
                    }
                }
            }
        }

        /// <summary>
        /// Static, so all instances share one lock and at most one snapshot build runs at a time.
        /// </summary>
        private static readonly object SyncObject = new object();

        private void CacheMacPoliciesAndCurrentUsers()
        {
            lock (SyncObject)
            {
                // Checked again inside the lock because another thread may have stored the
                // snapshot while this one waited.
                if (_accessControlCache.Get(ActiveMacPoliciesWithUsersCacheKey) == null)
                {
                    var activeMacPoliciesHavingDiscoverAndGetConditions = GetActiveMacPoliciesHavingDiscoverAndGetConditions();

                    // Only the distinct can-discover and can-get conditions matter here; they
                    // decide which user data must be fetched.
                    var canDiscoverAndCanGetConditions =
                        activeMacPoliciesHavingDiscoverAndGetConditions.GetDistinctCanDiscoverAndCanGetConditions();

                    // The collected result splits the needed data into plain properties, item
                    // attributes and X-property data, each of which feeds its own query below.
                    var properties = _macPolicyPropertiesCollector.CollectUserProperties(canDiscoverAndCanGetConditions);

                    var xCurrentUserDataQueryContext = new XCurrentUserQueryContext(
                        properties.IsClassifiedByXClassConditions,
                        properties.IsXPropertyDefinedConditions,
                        properties.XProperties
                        );

                    // The X-property query supplies the starting user dictionary; the loop below
                    // adds users that appear only in the property or attribute results.
                    IDictionary<string, MacCurrentUser> macCurrentUsers =
                     _xCurrentUserDataQuery.Ask(xCurrentUserDataQueryContext);

                    var currentUserPropertiesQueryContext = new MacCurrentUserPropertiesQueryContext(properties.Properties);
                    var userProps = _macCurrentUserPropertiesQuery.Ask(currentUserPropertiesQueryContext);

                    var currentUserAttributesQueryContext = new MacCurrentUserItemAttributesQueryContext(properties.Attributes);
                    var userAttrs = _macCurrentUserItemAttributesQuery.Ask(currentUserAttributesQueryContext);

                    // Groups property and attribute rows by user id, so each user's two result
                    // sets merge into one dictionary. Example: properties {u1:{a:1}} and
                    // attributes {u1:{b:2}, u2:{c:3}} give u1 {a:1, b:2} and u2 {c:3}. If the same
                    // key appears in both sets for one user, ToDictionary throws.
                    foreach (var usr in userProps.Concat(userAttrs).GroupBy(e => e.Key))
                    {
                        var keyValues = usr.SelectMany(keyValuePair => keyValuePair.Value)
                            .ToDictionary(valueValue => valueValue.Key, valueValue => valueValue.Value);
                        var userId = usr.Key;

                        if (!macCurrentUsers.TryGetValue(userId, out MacCurrentUser macCurrentUser))
                        {
                            macCurrentUser = new MacCurrentUser();
                            macCurrentUsers[userId] = macCurrentUser;
                        }

                        // Replaces any UserData the entry already had; users returned only by the
                        // X-property query keep theirs unchanged.
                        macCurrentUser.UserData = keyValues;
                    }

                    // The policies and the wrapped user dictionary go into the cache together, so
                    // both methods read the same snapshot.
                    var readOnlyCurrentUsers = new ReadOnlyDictionary<string, MacCurrentUser>(macCurrentUsers);
                    _macPoliciesAndCurrentUsers = new MacPoliciesAndCurrentUsers(readOnlyCurrentUsers, activeMacPoliciesHavingDiscoverAndGetConditions);
                    _accessControlCache.Add(ActiveMacPoliciesWithUsersCacheKey, _macPoliciesAndCurrentUsers);
                }
            }
        }
    }
}
