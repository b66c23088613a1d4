using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// The agent service's scheduled call: one queue pass with the limits the request carries.
/// </summary>
internal sealed class ProcessReplicationQueueHandler : IActionHandler<ProcessReplicationQueue>
{
    private readonly IActionProcessor _actionProcessor;

    public ProcessReplicationQueueHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(ProcessReplicationQueue action)
    {
        ReplicationQueueParameters parameters = _actionProcessor.Process(new GetQueueParameters(action.InDom));
        _actionProcessor.Process(new Process(false, action.OutDom, new ProcessTxnCounter(), parameters));
    }
}
