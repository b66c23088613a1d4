namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// The event a server method is run for; it picks the method's interface and event arguments.
    /// None (0) is a plain server method without event data.
    /// </summary>
    public enum EventSpecificData
    {
        None = 0,
        SuccessfulLogin,
        FailedLogin,
        Logout,
        OnAfterMainTransactionSuccess,
        OnAfterVersion,
        OnActivate,
        OnAssign,
        OnClose,
        OnDelegate,
        OnDue,
        OnEscalate,
        OnRefuse,
        OnRemind,
        OnVote,
        OnGet,
        OnAfterAdd,
        OnAfterCopy,
        OnBeforeUpdate,
        OnAfterUpdate,
        OnBeforeDelete,
        OnAfterDelete,
        OnDelete,
        OnUpdate,
        OnBeforePromote,
        OnPromote,
        OnAfterPromote,
        OnAfterResetLifecycle,
        OnAdd,
        OnAfterSyncAdd,
        OnBeforeSyncUpdate,
        OnAfterSyncUpdate,
        OnBeforeSyncPurge,
        OnAfterSyncPurge,
        OnLock,
        OnUnlock,
    }
}
