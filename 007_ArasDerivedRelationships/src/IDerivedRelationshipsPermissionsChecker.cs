/*
 * Permission checks by item type and derived relationship family, plus a set of ids the checks
 * skip, which callers extend through AddToSkipCheckPermissionIds.
 */
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.DerivedRelationships
{
    internal interface IDerivedRelationshipsPermissionsChecker
    {
        void CheckPermissions(string itemTypeId, string derivedRelationshipFamilyId, string[] idList, PermissionType permissionType);
        ISet<string> GetSkipCheckPermissionIds();
        void AddToSkipCheckPermissionIds(IEnumerable<string> ids);
    }
}
