/*
 * Serves user-to-identity and identity-to-user id mappings, each in an all-users and a
 * logon-enabled variant, from four dictionaries loaded lazily from IUserIdentityProvider. Each
 * dictionary is shared through IAccessControlCache under its own key and also held in an instance
 * field. A lookup first uses the field, then the shared cache, and only then loads from the
 * provider. Loading runs under a static lock per dictionary and re-checks the shared cache inside
 * it, so a caller that finds the entry already added skips the provider call. Unknown ids yield a
 * new empty set rather than null.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.Cache;

namespace Aras.Server.Core.AccessControl
{
    internal class UserIdentityCache : IUserIdentityCache
    {
        /// <summary>
        /// Keys for the four dictionaries in the shared access-control cache; each direction and
        /// variant has a distinct key, so they never overwrite each other.
        /// </summary>
        private const string IdentityUsersCollectionKey = "IdentityUsersCollectionKey";
        private const string IdentityUsersLogonEnabledCollectionKey = "IdentityUsersLogonEnabledCollectionKey";

        private const string UserIdentitiesCollectionKey = "UserIdentitiesCollectionKey";
        private const string UserIdentitiesLogonEnabledCollectionKey = "UserIdentitiesLogonEnabledCollectionKey";

        private readonly IUserIdentityProvider _userIdentityProvider;
        private readonly IAccessControlCache _accessControlCache;
        /// <summary>
        /// These locks are static, so each one serializes loading of its dictionary across every
        /// instance of this class, not just within one instance.
        /// </summary>
        private static readonly object SyncUserIdentities = new object();
        private static readonly object SyncUserIdentitiesLogonEnabled = new object();
        private static readonly object SyncIdentityUsers = new object();
        private static readonly object SyncIdentityUsersLogonEnabled = new object();

        /// <summary>
        /// Per-instance copies of the shared dictionaries; once a field is set, this instance keeps
        /// using it and never re-reads the shared cache.
        /// </summary>
        private IReadOnlyDictionary<string, ISet<string>> _identityUserIdCollection;
        private IReadOnlyDictionary<string, ISet<string>> _identityUserIdLogonEnabledCollection;

        private IReadOnlyDictionary<string, ISet<string>> _userIdentitiesIdCollection;
        private IReadOnlyDictionary<string, ISet<string>> _userIdentitiesIdLogonEnabledCollection;

        public UserIdentityCache(IUserIdentityProvider userIdentityProvider, IAccessControlCache accessControlCache)
        {
            _userIdentityProvider = userIdentityProvider;
            _accessControlCache = accessControlCache;
        }

        /// <summary>
        /// excludeUsersUnableToLogon selects the logon-enabled dictionary. An unknown userId
        /// returns a new empty set, so callers never receive null.
        /// </summary>
        public ISet<string> GetIdentityIdsByUserId(string userId, bool excludeUsersUnableToLogon = false)
        {
            var result = excludeUsersUnableToLogon
                ? GetUserIdentitiesLogonEnabled(userId)
                : GetUserIdentities(userId);

            return result ?? new HashSet<string>();
        }

        public ISet<string> GetUserIdsByIdentityId(string identityId, bool excludeUsersUnableToLogon = false)
        {
            var result = excludeUsersUnableToLogon
                ? GetIdentityUsersLogonEnabled(identityId)
                : GetIdentityUsers(identityId);

            return result ?? new HashSet<string>();
        }

        /// <summary>
        /// Three-step lookup: the field, then the shared cache, then a guarded load. If the load
        /// found the entry already added by another caller, the field stays null and is read back
        /// from the shared cache. For an unknown id, TryGetValue leaves result null.
        /// </summary>
        private ISet<string> GetUserIdentities(string userId)
        {
            if (_userIdentitiesIdCollection == null)
            {
                _userIdentitiesIdCollection =
                    (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(UserIdentitiesCollectionKey);
                if (_userIdentitiesIdCollection == null)
                {
                    CacheUserIdentitiesCollection();
                    if (_userIdentitiesIdCollection == null)
                    {
                        _userIdentitiesIdCollection =
                            (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(
                                UserIdentitiesCollectionKey);
                    }
                }
            }

            _userIdentitiesIdCollection.TryGetValue(userId, out var result);
            return result;
        }

        private ISet<string> GetUserIdentitiesLogonEnabled(string userId)
        {
            if (_userIdentitiesIdLogonEnabledCollection == null)
            {
                _userIdentitiesIdLogonEnabledCollection =
                    (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(
                        UserIdentitiesLogonEnabledCollectionKey);
                if (_userIdentitiesIdLogonEnabledCollection == null)
                {
                    CacheUserIdentitiesLogonEnabledCollection();
                    if (_userIdentitiesIdLogonEnabledCollection == null)
                    {
                        _userIdentitiesIdLogonEnabledCollection =
                            (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(
                                UserIdentitiesLogonEnabledCollectionKey);
                    }
                }
            }

            _userIdentitiesIdLogonEnabledCollection.TryGetValue(userId, out var result);
            return result;
        }

        /// <summary>
        /// Re-checks the shared cache inside the lock, so that of several callers racing past the
        /// first check, only the first one calls the provider. The rest leave the field null for
        /// the caller to fill. The false argument gives the variant stored under the all-users key.
        /// </summary>
        private void CacheUserIdentitiesCollection()
        {
            lock (SyncUserIdentities)
            {
                if (_accessControlCache.Get(UserIdentitiesCollectionKey) == null)
                {
                    _userIdentitiesIdCollection =
                        _userIdentityProvider.GetUserIdWithRelatedIdentityIds(false);
                    _accessControlCache.Add(UserIdentitiesCollectionKey,
                        _userIdentitiesIdCollection);
                }
            }
        }

        /// <summary>
        /// Same guarded load as above; the true argument gives the variant stored under the
        /// logon-enabled key.
        /// </summary>
        private void CacheUserIdentitiesLogonEnabledCollection()
        {
            lock (SyncUserIdentitiesLogonEnabled)
            {
                if (_accessControlCache.Get(UserIdentitiesLogonEnabledCollectionKey) == null)
                {
                    _userIdentitiesIdLogonEnabledCollection =
                        _userIdentityProvider.GetUserIdWithRelatedIdentityIds(true);
                    _accessControlCache.Add(UserIdentitiesLogonEnabledCollectionKey,
                        _userIdentitiesIdLogonEnabledCollection);
                }
            }
        }

        /// <summary>
        /// Same three-step pattern as GetUserIdentities, applied to the identity-to-users
        /// dictionary and keyed by identity id.
        /// </summary>
        private ISet<string> GetIdentityUsers(string identityId)
        {
            if (_identityUserIdCollection == null)
            {
                _identityUserIdCollection =
                    (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(IdentityUsersCollectionKey);
                if (_identityUserIdCollection == null)
                {
                    CacheIdentityUsersCollection();
                    if (_identityUserIdCollection == null)
                    {
                        _identityUserIdCollection =
                            (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(
                                IdentityUsersCollectionKey);
                    }
                }
            }

            _identityUserIdCollection.TryGetValue(identityId, out var result);
            return result;
        }

        private ISet<string> GetIdentityUsersLogonEnabled(string identityId)
        {
            if (_identityUserIdLogonEnabledCollection == null)
            {
                _identityUserIdLogonEnabledCollection =
                    (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(
                        IdentityUsersLogonEnabledCollectionKey);
                if (_identityUserIdLogonEnabledCollection == null)
                {
                    CacheIdentityUsersLogonEnabledCollection();
                    if (_identityUserIdLogonEnabledCollection == null)
                    {
                        _identityUserIdLogonEnabledCollection =
                            (IReadOnlyDictionary<string, ISet<string>>) _accessControlCache.Get(
                                IdentityUsersLogonEnabledCollectionKey);
                    }
                }
            }

            _identityUserIdLogonEnabledCollection.TryGetValue(identityId, out var result);
            return result;
        }

        private void CacheIdentityUsersCollection()
        {
            lock (SyncIdentityUsers)
            {
                if (_accessControlCache.Get(IdentityUsersCollectionKey) == null)
                {
                    _identityUserIdCollection = _userIdentityProvider.GetIdentityIdWithRelatedUserIds(false);
                    _accessControlCache.Add(IdentityUsersCollectionKey, _identityUserIdCollection);
                }
            }
        }

        /// <summary>
        /// Same guarded load as the other three; the true argument fills the logon-enabled
        /// identity-to-users dictionary.
        /// </summary>
        private void CacheIdentityUsersLogonEnabledCollection()
        {
            lock (SyncIdentityUsersLogonEnabled)
            {
                if (_accessControlCache.Get(IdentityUsersLogonEnabledCollectionKey) == null)
                {
                    _identityUserIdLogonEnabledCollection =
                        _userIdentityProvider.GetIdentityIdWithRelatedUserIds(true);
                    _accessControlCache.Add(IdentityUsersLogonEnabledCollectionKey, _identityUserIdLogonEnabledCollection);
                }
            }
        }
    }
}
