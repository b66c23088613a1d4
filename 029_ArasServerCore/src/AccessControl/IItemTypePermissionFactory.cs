/*
 * Supplies item type permissions, either all of them or one looked up by item type id.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal interface IItemTypePermissionFactory
    {
        IReadOnlyCollection<IItemTypePermission> GetAllPermissions();
        IItemTypePermission GetPermissionById(string itemTypeId);
    }
}
