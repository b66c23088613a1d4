/*
 * Fetches one File item by id and throws a ReplicationException carrying the error item when the
 * query fails.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class GetFileHandler : IActionHandler<GetFile, Item>
{
    private readonly Innovator _innovator;

    public GetFileHandler(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }

    public Item Invoke(GetFile action)
    {
        Item rfile = _innovator.newItem("File", "get");
        rfile.setID(action.Id);

        // Only these two columns come back, so callers can read no other File properties from this
        // result.
        rfile.setAttribute("select", "filename, locked_by_id");
        rfile = rfile.apply();

        // If file does not exist
        if (rfile.isError())
        {
            throw new ReplicationException(rfile);
        }

        return rfile;
    }
}
