/*
 * Resolves a list of identity ids from a cached identity and alias identity ids, in the direction
 * the flag selects.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal interface ISecurityPermissionsWrapper
    {
        List<string> GetIdentitiesCollectionImplementation(
            ICacheIdentity cacheIdentity,
            IList<string> aliasIdentityIds,
            bool fromRelatedToSourceDirection);
    }
}
