/*
 * Gathers, for the users in the World identity, three kinds of data: is-classified-by results,
 * is-property-defined results and X property values. Each kind comes from its own injected query
 * against the "User" item type. The three results are merged into one MacCurrentUser for each user
 * ID. Classifications are fetched first and seed the map. The other two results either fill in
 * existing entries or add new ones.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XClassifications;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XDefined;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.XProperty;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XCurrentUser
{
    internal class XCurrentUserDataQuery : IQuery<XCurrentUserQueryContext, IDictionary<string, MacCurrentUser>>
    {
        private readonly IQuery<XClassClassificationsByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> _fetchXClassClassifications;
        private readonly IQuery<XPropertyDefinedByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> _fetchXPropertyDefined;
        private readonly IQuery<XPropertiesByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, object>>> _fetchXPropertiesByItemId;
        private readonly ICacheItemType _cacheItemType;
        private readonly IUserIdentityCache _userIdentityCache;

        public XCurrentUserDataQuery(
            IQuery<XClassClassificationsByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> fetchXClassClassifications,
            IQuery<XPropertyDefinedByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, bool>>> fetchXPropertyDefined,
            IQuery<XPropertiesByItemIdQueryContext, IDictionary<string, IReadOnlyDictionary<string, object>>> fetchXPropertiesByItemId,
            ICacheItemType cacheItemType,
            IUserIdentityCache userIdentityCache)
        {
            _fetchXClassClassifications = fetchXClassClassifications;
            _fetchXPropertyDefined = fetchXPropertyDefined;
            _cacheItemType = cacheItemType;
            _userIdentityCache = userIdentityCache;
            _fetchXPropertiesByItemId = fetchXPropertiesByItemId;
        }

        public IDictionary<string, MacCurrentUser> Ask(XCurrentUserQueryContext queryContext)
        {
            // Users unable to log on are still included, and the same ID list is passed to all
            // three queries.
            var userIdentityIds = _userIdentityCache.GetUserIdsByIdentityId(SysIdentities.World, excludeUsersUnableToLogon: false);
            var userItemType = _cacheItemType.GetItemType(CriteriaType.Name, "User");

            // Only users returned by this query get an entry at this step. Users returned only by
            // the later queries are added below.
            var macClassClassifications = _fetchXClassClassifications.Ask(new XClassClassificationsByItemIdQueryContext(userIdentityIds, queryContext.IsClassifiedByXClassConditions, userItemType));
            var r = new Dictionary<string, MacCurrentUser>();
            foreach (var macClassClassification in macClassClassifications)
            {
                var userId = macClassClassification.Key;
                r[userId] = new MacCurrentUser()
                {
                    XClassClassifications = macClassClassification.Value
                };
            }

            var macPropDefined = _fetchXPropertyDefined.Ask(new XPropertyDefinedByItemIdQueryContext(userIdentityIds, queryContext.IsPropertyDefinedConditions, userItemType));
            foreach (var macPropertyDefined in macPropDefined)
            {
                var userId = macPropertyDefined.Key;

                // A user missing from the classification result gets a new entry here, so the
                // order of the three steps does not drop anyone.
                if (!r.TryGetValue(userId, out var macCurrentUser))
                {
                    macCurrentUser = new MacCurrentUser();
                    r[userId] = macCurrentUser;
                }

                // This assigns the whole map for the user, replacing whatever the section held.
                macCurrentUser.XPropertyDefinitions = macPropertyDefined.Value;
            }

            // This reuses the same user ID list and user item type as the two queries above.
            var xPropertiesQueryContext = new XPropertiesByItemIdQueryContext(userIdentityIds, queryContext.XProperties, userItemType);
            var xPropertyValues = _fetchXPropertiesByItemId.Ask(xPropertiesQueryContext);

            foreach (var xPropertyValue in xPropertyValues)
            {
                var userId = xPropertyValue.Key;

                if (!r.TryGetValue(userId, out var macCurrentUser))
                {
                    macCurrentUser = new MacCurrentUser();
                    r[userId] = macCurrentUser;
                }

                macCurrentUser.XProperties = xPropertyValue.Value;
            }

            // A user has an entry only if at least one of the three queries returned that user.
            // Sections with no data for a user keep MacCurrentUser's defaults.
            return r;
        }
    }
}
