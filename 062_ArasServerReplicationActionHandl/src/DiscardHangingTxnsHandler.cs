/*
 * Scans all Pending replication transactions and marks as Failed each one that the IsTxnHanging
 * action reports as past its rule's max_wait. The query expands replication_rule so that max_wait
 * can be read from each transaction without a further call. An error code of "0" from the query is
 * not treated as a failure, while any other error throws a ReplicationException.
 */
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class DiscardHangingTxnsHandler : IActionHandler<DiscardHangingTxns>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;

    public DiscardHangingTxnsHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
    }
    public void Invoke(DiscardHangingTxns action)
    {
        Item query = _innovator.newItem();
        query.loadAML("<Item type='ReplicationTxn' action='get' select='file_id, start_time, replication_rule, locked_by_id, replication_status' expand='1'><replication_status>Pending</replication_status></Item>");
        Item waitingTxns = query.apply();
        if (waitingTxns.isError() && !string.Equals(waitingTxns.getErrorCode(), "0", StringComparison.Ordinal))
        {
            throw new ReplicationException(string.Format(CultureInfo.InvariantCulture,
                                                  "QueueProcessingCycle: Failed to execute the following AML: '{0}'",
                                                  query));
        }

        for (int i = 0; i < waitingTxns.getItemCount(); i++)
        {
            Item txn = waitingTxns.getItemByIndex(i);
            string timeout = txn.getPropertyItem("replication_rule").getProperty("max_wait");
            // max_wait is read as four digits in HHMM form, and an empty value defaults to "0100",
            // which is one hour. For "0230", the reason reads "Exceeded allowed pending timeout of
            // '02h30min'".
            if (string.IsNullOrEmpty(timeout))
                timeout = "0100";
            if (_actionProcessor.Process(new IsTxnHanging(txn, timeout)))
            {
                string detailingReason = string.Format(CultureInfo.InvariantCulture,
                                                             "Exceeded allowed pending timeout of '{0}h{1}min'",
                                                             timeout.Substring(0, 2),
                                                             timeout.Substring(2, 2));
                _actionProcessor.Process(new UpdateTxn(txn, "Failed", detailingReason));
            }
        }
    }
}
