using System.Collections.Generic;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core
{
    /// <summary>
    /// The access control definitions through the server cache: permissions with their access
    /// rows, the permissions each item type allows, item attributes, environment attributes and the
    /// item types under active mandatory policies.
    /// </summary>
    internal interface ICachePermissions
    {
        /// <summary>The permission with that id; null when there is none.</summary>
        PermissionInfo GetPermissionById(string permissionId);

        /// <summary>The permissions the item type allows (its Allowed Permission relationships).</summary>
        AllowedPermissionsList GetAllowedPermissionsList(string itemTypeId);

        IReadOnlyCollection<ItemAttributeInfo> GetItemAttributes();

        /// <summary>The item attribute of that name, in any case; null when there is none.</summary>
        ItemAttributeInfo GetItemAttributeByName(string name);

        IReadOnlyCollection<EnvironmentAttributeInfo> GetEnvironmentAttributes();

        /// <summary>The ids of the item types an active mandatory access policy controls.</summary>
        ISet<string> GetMandatoryControlledItemTypeIds();
    }
}
