/*
 * Answers user lookups by id from one cached dictionary of every User row, each holding the id,
 * the login name and whether logon is enabled. GetUser asks the cache for the entry under
 * InnovatorUsersInfo.GetKey(). On a miss the cache runs GetInstance, which reads the whole User
 * table in one query. The CacheDependency attribute ties the entry to the User item type through
 * GetItemTypeDependencies, and both the key and that region carry UsersCacheId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>The cached user list is dropped when a User item changes.</summary>
    [CacheDependency(CacheSegmentType.Item, typeof(InnovatorUsersInfo), nameof(InnovatorUsersInfo.GetItemTypeDependencies))]
    internal class CacheInnovatorUser : ICacheInnovatorUser
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheInnovatorUser(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        public InnovatorUserInfo GetUser(string userId)
        {
            // The key is the same for every user, so one load of the table serves all lookups. The
            // database is only touched inside the factory.
            var users = _cache.CacheDriver(InnovatorUsersInfo.GetKey(), key => InnovatorUsersInfo.GetInstance(_database.InnDatabase));
            // A null id returns null before the dictionary is touched, because
            // Dictionary.TryGetValue throws on a null key. An unknown id also returns null.
            // Matching ignores case, so "abc" and "ABC" find the same user.
            return userId != null && users.ById.TryGetValue(userId, out var user) ? user : null;
        }
    }

    /// <summary>One user as access control reads it.</summary>
    [Serializable]
    internal class InnovatorUserInfo
    {
        public string Id { get; set; }
        public string LoginName { get; set; }
        /// <summary>Whether the user may log on.</summary>
        public bool LogOnEnabled { get; set; }
    }

    /// <summary>Every user, by id.</summary>
    [Serializable]
    internal class InnovatorUsersInfo : ICacheable
    {
        private const string UsersCacheId = "5A0F3E6B2C8D4E7F9A1B3C5D7E9F1A2B";

        public IDictionary<string, InnovatorUserInfo> ById { get; } = new Dictionary<string, InnovatorUserInfo>(StringComparer.OrdinalIgnoreCase);

        public string[] GetGuidsItemDependsOn() => ById.Keys.ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "User" }, UsersCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList { "GetInnovatorUsersFromCache", UsersCacheId };
        }

        internal static InnovatorUsersInfo GetInstance(InnovatorDatabase database)
        {
            var users = new InnovatorUsersInfo();
            // There is no WHERE clause, so every user row is read. The isolation hint comes from
            // the database's setting for cache queries.
            using (InnovatorDataSet rs = database.ExecuteSelectCommand("SELECT [ID],[LOGIN_NAME],[LOGON_ENABLED] FROM " + database.GetTableName("User")
                + database.GetIsolationLevelSqlHintsForCacheQueries(true)))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    var id = rs.GetValue<string>("ID");
                    // Assigning through the indexer means a repeated ID overwrites the earlier
                    // user instead of throwing. LOGON_ENABLED counts as enabled only when its text
                    // is exactly "1".
                    users.ById[id] = new InnovatorUserInfo
                    {
                        Id = id,
                        LoginName = rs.GetValue<string>("LOGIN_NAME"),
                        LogOnEnabled = rs.GetValue<string>("LOGON_ENABLED") == "1",
                    };
                }
            }

            return users;
        }
    }
}
