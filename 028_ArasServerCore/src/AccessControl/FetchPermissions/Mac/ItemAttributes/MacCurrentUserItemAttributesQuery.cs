/*
 * Runs each requested attribute's SQL and groups the returned values by the user id in each row's
 * $userId$ column, giving each user a set of values per attribute name. Values go into HashSets
 * using ItemAttributeHashSetComparer, so values that comparer treats as equal collapse into one.
 * After each attribute, World users with no value for it receive an empty set, so every World user
 * carries every attribute key. Users outside the World set appear only if some query returned
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes
{
    /// <summary>
    /// Provides derived attributes for users. The result is a dictionary where a key is a user id and a value is
    /// a dictionary of attribute names and attribute values.
    /// </summary>
    internal class MacCurrentUserItemAttributesQuery : IQuery<MacCurrentUserItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>
    {
        private readonly IDatabase _database;
        private readonly IUserIdentityCache _userIdentityCache;

        public MacCurrentUserItemAttributesQuery(IDatabase database, IUserIdentityCache userIdentityCache)
        {
            _database = database;
            _userIdentityCache = userIdentityCache;
        }

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> Ask(MacCurrentUserItemAttributesQueryContext queryContext)
        {
            if (queryContext == null)
            {
                throw new ArgumentNullException(nameof(queryContext));
            }
            var itemIdAttributes = new Dictionary<string, IReadOnlyDictionary<string, object>>();
            IReadOnlyDictionary<string, MacDerivedAttributeInfo> attributesToCollect = queryContext.AttributesToCollect;
            // An empty attribute dictionary returns an empty result without running any SQL or
            // reading the identity cache.
            if (!attributesToCollect.Any())
            {
                return itemIdAttributes;
            }
            // Users of the "World" identity get an entry for every attribute, even if no rows were returned for them.
            ISet<string> worldUserIdSetOfAttributes = _userIdentityCache.GetUserIdsByIdentityId(SysIdentities.World, excludeUsersUnableToLogon: false);
            foreach (KeyValuePair<string, MacDerivedAttributeInfo> attributeInfoKeyValuePair in attributesToCollect)
            {
                // One query runs per attribute, and each row must carry the $userId$ column and
                // the column named by SelectedProperty.
                IInnovatorDataSet dataSet = _database.InnDatabase.ExecuteSelectCommand(attributeInfoKeyValuePair.Value.Sql);
                foreach (IInnovatorDataSet row in dataSet.Enumerate())
                {
                    string itemId = (string)(object)row["$userId$"];
                    object attribute = row.GetValueOfType(
                        attributeInfoKeyValuePair.Value.SelectedProperty,
                        attributeInfoKeyValuePair.Value.PropertyType);

                    if (itemIdAttributes.TryGetValue(itemId, out IReadOnlyDictionary<string, object> existingAttributes))
                    {
                        // The user already has a set for this attribute, so the value is added to
                        // that HashSet in place.
                        if (existingAttributes.TryGetValue(attributeInfoKeyValuePair.Key, out object existingValue))
                        {
                            (existingValue as HashSet<object>).Add(attribute);
                        }
                        else
                        {
                            // Stored dictionaries are typed read-only, so adding a key means
                            // copying the user's existing attributes into a new dictionary and
                            // replacing the entry.
                            itemIdAttributes[itemId] = new Dictionary<string, object>(existingAttributes)
                            {
                                {attributeInfoKeyValuePair.Key, new HashSet<object>(new ItemAttributeHashSetComparer()) {attribute}}
                            };
                        }
                    }
                    else
                    {
                        itemIdAttributes.Add(itemId, new Dictionary<string, object>
                        {
                            {attributeInfoKeyValuePair.Key, new HashSet<object>(new ItemAttributeHashSetComparer()) {attribute}}
                        });
                    }
                }

                // Add the attribute with an empty value for World users that have no value for it yet.
                foreach (string worldUserId in worldUserIdSetOfAttributes)
                {
                    if (itemIdAttributes.TryGetValue(worldUserId, out IReadOnlyDictionary<string, object> existingAttributes))
                    {
                        // Value of a given attribute is kept empty => not found.
                        if (!existingAttributes.ContainsKey(attributeInfoKeyValuePair.Key))
                        {
                            itemIdAttributes[worldUserId] = new Dictionary<string, object>(existingAttributes)
                            {                            
                                { attributeInfoKeyValuePair.Key, new HashSet<object>() }
                            };
                        }
                    }
                    else
                    {
                        // Nothing has been written yet for the given user id.
                        itemIdAttributes.Add(worldUserId, new Dictionary<string, object>
                        {                            
                            { attributeInfoKeyValuePair.Key, new HashSet<object>() }
                        });
                    }
                }
            }
            // Example: attributes A and B, World users u1 and u2. A returns (u1,x) and (u3,y), and
            // B returns nothing. The result is u1 {A:{x}, B:{}}, u2 {A:{}, B:{}} and u3 {A:{y}}.
            return itemIdAttributes;
        }
    }
}
