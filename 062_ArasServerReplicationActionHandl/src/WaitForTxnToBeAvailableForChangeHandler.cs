using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// A vault may report on a job before the queue pass that sent it has committed its Pending
/// status; this waits (up to ten seconds) until the stored job is no longer NotStarted.
/// </summary>
internal sealed class WaitForTxnToBeAvailableForChangeHandler : IActionHandler<WaitForTxnToBeAvailableForChange>
{
    private const int Attempts = 20;
    private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(500);
    private readonly Innovator _innovator;

    public WaitForTxnToBeAvailableForChangeHandler(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }

    public void Invoke(WaitForTxnToBeAvailableForChange action)
    {
        for (int i = 1; i < Attempts; i++)
        {
            Item txn = _innovator.newItem("ReplicationTxn", "get");
            txn.setID(action.Request.getID());
            txn.setAttribute("select", "replication_status");
            txn = txn.apply();
            if (txn.isError() || !string.Equals(txn.getProperty("replication_status"), "NotStarted", StringComparison.Ordinal))
            {
                return;
            }
            Thread.Sleep(Pause);
        }
    }
}
