using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>Locks the item, as Administrators when asked; answers 0 when it is locked, else 1.</summary>
internal sealed class LockItemHandler : IActionHandler<LockItem, int>
{
    private readonly ISecurityPermissions _secPermissions;

    public LockItemHandler(ISecurityPermissions secPermissions)
    {
        _secPermissions = secPermissions;
    }

    public int Invoke(LockItem action)
    {
        using (action.IgnorePermissions ? _secPermissions.GrantIdentity(SysIdentities.Administrators) : null)
        {
            return action.Item.lockItem().isError() ? 1 : 0;
        }
    }
}

/// <summary>
/// Unlocks the item; a LockStatus of -1 releases the lock whoever holds it. Answers true when
/// the item is unlocked.
/// </summary>
internal sealed class UnlockItemHandler : IActionHandler<UnlockItem, bool>
{
    private readonly ISecurityPermissions _secPermissions;

    public UnlockItemHandler(ISecurityPermissions secPermissions)
    {
        _secPermissions = secPermissions;
    }

    public bool Invoke(UnlockItem action)
    {
        using (action.LockStatus == -1 ? _secPermissions.GrantIdentity(SysIdentities.Administrators) : null)
        {
            return !action.Item.unlockItem().isError();
        }
    }
}
