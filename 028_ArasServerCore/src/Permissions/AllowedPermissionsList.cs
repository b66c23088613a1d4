using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>The permissions an item type allows its items to have.</summary>
    [Serializable]
    internal class AllowedPermissionsList
    {
        public AllowedPermissionsList(IReadOnlyCollection<PermissionInfo> permissions)
        {
            Permissions = permissions;
        }

        public IReadOnlyCollection<PermissionInfo> Permissions { get; }

        /// <summary>
        /// The ids of the allowed permissions that grant the permission type to one of the current
        /// user's identities, whatever the item; access given to the item's creator, owner, manager or
        /// team depends on the item and is left to the item's own check.
        /// </summary>
        public IList<string> GetAllowingPermissions(PermissionType permissionType, ISecurityPermissions securityPermissions)
        {
            var identities = securityPermissions.CurrentUserIdentitiesList;
            return Permissions
                .Where(p => p.Accesses.Values.SelectMany(a => a)
                    .Any(a => a.Allows(permissionType) && identities.Contains(a.RelatedId, GuidModuleInternal.EqualityComparer)))
                .Select(p => p.Id)
                .ToList();
        }
    }
}
