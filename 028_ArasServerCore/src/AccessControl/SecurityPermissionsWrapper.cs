/*
 * Builds the identity list for a set of alias identity ids. It passes the identity cache, the ids
 * and the direction flag to a new IdentityCollectionProvider and returns that provider's list
 * unchanged.
 */
using System.Collections.Generic;

using Aras.Server.Core.DBClasses;
using Aras.Server.Security;

namespace Aras.Server.Core.AccessControl
{
    internal class SecurityPermissionsWrapper : ISecurityPermissionsWrapper
    {
        public List<string> GetIdentitiesCollectionImplementation(ICacheIdentity cacheIdentity, IList<string> aliasIdentityIds, bool fromRelatedToSourceDirection)
        {
            var identityCollectionByAlias = new IdentityCollectionProvider(cacheIdentity).GetIdentitiesCollectionFromMembers(aliasIdentityIds, fromRelatedToSourceDirection);

            return identityCollectionByAlias;
        }
    }
}
