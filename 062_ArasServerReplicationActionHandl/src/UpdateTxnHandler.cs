using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Stores the job's new status with its error message and start time; a final status also gets
/// its end time. The status is set on the given item too, since the queue pass reads it there
/// after a failure.
/// </summary>
internal sealed class UpdateTxnHandler : IActionHandler<UpdateTxn>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;

    public UpdateTxnHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
    }

    public void Invoke(UpdateTxn action)
    {
        action.Txn.setProperty("replication_status", action.Status);
        Item edit = _innovator.newItem("ReplicationTxn", "edit");
        edit.setID(action.Txn.getID());
        edit.setAttribute("doGetItem", "0");
        edit.setProperty("replication_status", action.Status);
        if (action.ErrorMsg != null)
        {
            edit.setProperty("error_msg", action.ErrorMsg);
        }
        if (action.StartTime != null)
        {
            edit.setProperty("start_time", action.StartTime);
        }
        if (!string.Equals(action.Status, "Pending", StringComparison.Ordinal))
        {
            edit.setProperty("end_time", _actionProcessor.Process(new GetDateTimeStringForAml(DateTime.UtcNow)));
        }
        Item result = edit.apply();
        if (result.isError())
        {
            throw new ReplicationException(result);
        }
    }
}
