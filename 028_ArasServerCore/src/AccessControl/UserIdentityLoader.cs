/*
 * Builds a map from identity id to the ids of the active alias sources that reach it, either
 * directly or through the identities that GetIdentitiesCollectionImplementation returns for each
 * alias target. Direct alias targets are collected first. Each target's sources are then merged
 * into every identity in that target's expanded set.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl
{
    internal class UserIdentityLoader : IUserIdentityLoader
    {
        private readonly ICacheIdentity _cacheIdentity;
        private readonly ISecurityPermissionsWrapper _securityPermissionsWrapper;

        public UserIdentityLoader(ICacheIdentity cacheIdentity, ISecurityPermissionsWrapper securityPermissionsWrapper)
        {
            _cacheIdentity = cacheIdentity;
            _securityPermissionsWrapper = securityPermissionsWrapper;
        }

        public IReadOnlyDictionary<string, ISet<string>> GetIdentityIdUserIds()
        {
            var aliasesByRelatedId = _cacheIdentity.GetAliases().ByRelatedId;
            var userIdentityIdsByUserIdDict = aliasesByRelatedId.ToDictionary(
                x => x.Key,
                x => (ISet<string>)x.Value.Where(info => info.IsActive)
                            .Select(info => info.SourceId)
                            .ToHashSet());

            var identityWithTheirGroup = userIdentityIdsByUserIdDict.ToDictionary(
                x => x.Key,
                x => _securityPermissionsWrapper.GetIdentitiesCollectionImplementation(_cacheIdentity, new[] { x.Key }, true).ToHashSet());

            // This is the same dictionary instance, not a copy: the loop below extends its sets in
            // place and adds keys for identities with no direct alias.
            var userIdentityIdsByIdentityIdDict = userIdentityIdsByUserIdDict;

            foreach (var identityWithTheirGroupItem in identityWithTheirGroup)
            {
                foreach (var identityItem in identityWithTheirGroupItem.Value)
                {
                    if (!userIdentityIdsByIdentityIdDict.ContainsKey(identityItem))
                    {
                        userIdentityIdsByIdentityIdDict[identityItem] = new HashSet<string>();
                    }

                    userIdentityIdsByIdentityIdDict[identityItem].UnionWith(userIdentityIdsByIdentityIdDict[identityWithTheirGroupItem.Key]);
                }
            }

            return userIdentityIdsByIdentityIdDict;
        }
    }
}
