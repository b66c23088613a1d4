using System;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl;

namespace Aras.Server.FileRepresentations;

/// <summary>
/// Who may add file representations: the members of the file representation identities, and
/// whoever may update the File the representation belongs to.
/// </summary>
internal sealed class FileRepresentationPermissions : IFileRepresentationPermissions
{
    private readonly IPermissions _permissions;
    private readonly ICacheItemType _cacheItemType;

    public FileRepresentationPermissions(IPermissions permissions, ICacheItemType cacheItemType)
    {
        _permissions = permissions;
        _cacheItemType = cacheItemType;
    }

    public bool IsUserMemberOfAnyFileRepresentationIdentity()
    {
        var identities = _permissions.CurrentSecurityPermissions.CurrentUserIdentitiesList;
        return identities.Contains(SysIdentities.FileRepresentationAdmin, StringComparer.OrdinalIgnoreCase)
            || identities.Contains(SysIdentities.FileRepresentationManager, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Throws the insufficient permissions fault unless the user may update the representation's File (its source).</summary>
    public void CheckCanAddPermission(Item item)
    {
        _permissions.CheckPermissions(_cacheItemType.GetItemType(CriteriaType.Name, "File"), new[] { item.getProperty("source_id") }, PermissionType.Update);
    }
}
