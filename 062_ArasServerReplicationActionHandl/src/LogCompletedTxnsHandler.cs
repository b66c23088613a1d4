/*
 * Loads every ReplicationTxn whose status is Completed, Failed or Discarded, then dispatches a
 * LogTxn action for each one through the action processor.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class LogCompletedTxnsHandler : IActionHandler<LogCompletedTxns>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;

    public LogCompletedTxnsHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
    }

    public void Invoke(LogCompletedTxns action)
    {
        Item query = _innovator.applyAML("<AML><Item type='ReplicationTxn' action='get'>" +
            "\t\t<or>" +
            "\t\t\t<replication_status>Completed</replication_status>" +
            "\t\t\t<replication_status>Failed</replication_status>" +
            "\t\t\t<replication_status>Discarded</replication_status>" +
            "\t\t</or>" +
            "\t</Item></AML>");

        // Error code "0" is not raised. Any other error is thrown as a ReplicationException built
        // from the error item.
        if (query.isError() && !string.Equals(query.getErrorCode(), "0", StringComparison.Ordinal))
        {
            throw new ReplicationException(query);
        }

        // The count is read once before the loop, and each LogTxn action receives one item by
        // index.
        for (int i = 0, count = query.getItemCount(); i < count; i++)
        {
            _actionProcessor.Process(new LogTxn(query.getItemByIndex(i)));
        }
    }
}
