/*
 * Serves identity-to-user and user-to-identity maps, each in a full form and in a form limited to
 * users whose cached record allows logon. The first call to either getter loads the loader's map
 * once and derives all four dictionaries together. They are then kept for the life of the instance
 * with no refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl
{
    internal class UserIdentityProvider : IUserIdentityProvider
    {
        private readonly IUserIdentityLoader _userIdentityLoader;
        private readonly ICacheInnovatorUser _cacheInnovatorUser;

        private IReadOnlyDictionary<string, ISet<string>> _identityIdUserIds;
        private IReadOnlyDictionary<string, ISet<string>> _identityIdUserIdsLogonEnabled;

        private IReadOnlyDictionary<string, ISet<string>> _userIdIdentityIds;
        private IReadOnlyDictionary<string, ISet<string>> _userIdIdentityIdsLogonEnabled;

        public UserIdentityProvider(IUserIdentityLoader userIdentityLoader, ICacheInnovatorUser cacheInnovatorUser)
        {
            _userIdentityLoader = userIdentityLoader;
            _cacheInnovatorUser = cacheInnovatorUser;
        }

        public IReadOnlyDictionary<string, ISet<string>> GetIdentityIdWithRelatedUserIds(bool excludeUsersUnableToLogin = false)
        {
            if (_identityIdUserIds == null)
            {
                FillUserIdentitiesCollections();
            }

            // Both getters share one load, since FillUserIdentitiesCollections sets all four
            // fields at once.
            return excludeUsersUnableToLogin
                ? _identityIdUserIdsLogonEnabled
                : _identityIdUserIds;
        }

        public IReadOnlyDictionary<string, ISet<string>> GetUserIdWithRelatedIdentityIds(bool excludeUsersUnableToLogin = false)
        {
            if (_userIdIdentityIds == null)
            {
                FillUserIdentitiesCollections();
            }

            return excludeUsersUnableToLogin
                ? _userIdIdentityIdsLogonEnabled
                : _userIdIdentityIds;
        }

        private void FillUserIdentitiesCollections()
        {
            var mapping = _userIdentityLoader.GetIdentityIdUserIds();

            // The loader's dictionary is kept as it is; the logon-enabled version is a new
            // dictionary with new sets.
            _identityIdUserIds = mapping;
            _identityIdUserIdsLogonEnabled = RemoveUsersUnableToLogin(mapping);

            _userIdIdentityIds = ReverseDictionary(_identityIdUserIds);
            _userIdIdentityIdsLogonEnabled = ReverseDictionary(_identityIdUserIdsLogonEnabled);
        }

        /// <summary>
        /// Inverts a key-to-set map. Example: {I1: {U1, U2}, I2: {U2}} becomes {U1: {I1}, U2: {I1,
        /// I2}}. A key with an empty set produces no entry, so users filtered out of every identity
        /// are absent from the logon-enabled reverse map.
        /// </summary>
        private static IReadOnlyDictionary<string, ISet<string>> ReverseDictionary(IReadOnlyDictionary<string, ISet<string>> source)
        {
            var reversedDict = new Dictionary<string, ISet<string>>();

            foreach ((string key, ISet<string> values) in source)
            {
                foreach (var value in values)
                {
                    if (!reversedDict.ContainsKey(value))
                    {
                        reversedDict.Add(value, new HashSet<string>());
                    }

                    reversedDict[value].Add(key);
                }
            }

            return reversedDict;
        }

        private IReadOnlyDictionary<string, ISet<string>> RemoveUsersUnableToLogin(
            IReadOnlyDictionary<string, ISet<string>> identityIdUserIds)
        {
            // Every identity keeps its key even when no user remains, which leaves an empty set.
            var identityIdUserIdsLogonEnabled = new Dictionary<string, ISet<string>>();

            foreach ((string identityId, ISet<string> userIds) in identityIdUserIds)
            {
                // A user missing from the cache counts as unable to log on.
                HashSet<string> logonEnabledUsersIds = userIds.Where(id => _cacheInnovatorUser.GetUser(id)?.LogOnEnabled ?? false).ToHashSet();
                identityIdUserIdsLogonEnabled.Add(identityId, logonEnabledUsersIds);
            }

            return identityIdUserIdsLogonEnabled;
        }
    }
}
