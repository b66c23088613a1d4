using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// A vault's copy is stale when the vault has no Located of the file, or its file_version is
/// below the newest one.
/// </summary>
internal sealed class IsFileStaleInVaultHandler : IActionHandler<IsFileStaleInVault, bool>
{
    private readonly IActionProcessor _actionProcessor;

    public IsFileStaleInVaultHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public bool Invoke(IsFileStaleInVault action)
    {
        Item allLocated = action.AllLocated ?? _actionProcessor.Process(new GetAllLocated(action.FileId));
        long newest = 0;
        long? inVault = null;
        for (int i = 0; i < allLocated.getItemCount(); i++)
        {
            Item located = allLocated.getItemByIndex(i);
            long.TryParse(located.getProperty("file_version"), out long version);
            newest = Math.Max(newest, version);
            if (string.Equals(located.getRelatedItemID(), action.VaultId, StringComparison.Ordinal))
            {
                inVault = version;
            }
        }
        return inVault is null || inVault < newest;
    }
}
