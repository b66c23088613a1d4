/*
 * Looks up the Located relationships whose source_id is the given file, selecting only
 * file_version and related_id, and throws a ReplicationException built from any error result
 * instead of returning it.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class GetAllLocatedHandler : IActionHandler<GetAllLocated, Item>
{
    private readonly Innovator _innovator;

    public GetAllLocatedHandler(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }

    public Item Invoke(GetAllLocated action)
    {
        Item allLocated = _innovator.newItem("Located", "get");
        allLocated.setAttribute("select", "file_version, related_id");
        allLocated.setProperty("source_id", action.FileId);
        allLocated = allLocated.apply();

        if (allLocated.isError())
        {
            throw new ReplicationException(allLocated);
        }

        return allLocated;
    }
}
