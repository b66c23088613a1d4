/*
 * Tells whether a Pending replication transaction already exists for the same file and target
 * vault as the given transaction. Only ids are selected, and any returned item makes the answer
 * true.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class HasPendingTxnHandler : IActionHandler<HasPendingTxn, bool>
{
    private readonly Innovator _innovator;

    public HasPendingTxnHandler(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }

    public bool Invoke(HasPendingTxn action)
    {
        Item query = _innovator.newItem("ReplicationTxn", "get");
        query.setAttribute("select", "id");
        query.setProperty("file_id", action.Txn.getProperty("file_id"));
        query.setProperty("to_vault", action.Txn.getProperty("to_vault"));
        query.setProperty("replication_status", "Pending");
        Item pendingTxns = query.apply();
        return pendingTxns.getItemCount() > 0;
    }
}
