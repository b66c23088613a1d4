/*
 * Chooses, among a file's Located relationships, the one with the highest file_version and returns
 * its related item id, or null if none qualifies. A Located list carried by the action is reused;
 * otherwise it is fetched with GetAllLocated.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class GetFirstNotStaleVaultHandler : IActionHandler<GetFirstNotStaleVault, string>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;

    public GetFirstNotStaleVaultHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
    }

    public string Invoke(GetFirstNotStaleVault action)
    {
        Item allLocated = action.AllLocated ?? _actionProcessor.Process(new GetAllLocated(action.FileId));
        long bestVersion = 0;
        Item bestLocated = null;
        int itemCount = allLocated.getItemCount();

        for (int i = 0; i < itemCount; i++)
        {
            Item located = allLocated.getItemByIndex(i);
            if (!long.TryParse(located.getProperty("file_version"), out long version))
            {
                // A version that cannot be parsed counts as the largest possible value, so it
                // beats every parsed version. With versions 3, 5 and an unreadable one, the
                // unreadable one wins.
                version = long.MaxValue;
            }

            // The strict comparison keeps the first of equal versions. Because bestVersion starts
            // at 0, entries with version 0 or below are never chosen.
            if (version > bestVersion)
            {
                bestVersion = version;
                bestLocated = located;
            }
        }

        return bestLocated?.getRelatedItemID();
    }
}
