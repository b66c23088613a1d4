/*
 * Fetches the NotStarted replication transactions that are due, oldest created first, with related
 * items expanded. Manual runs only take transactions that have no not_before value. Scheduled runs
 * take those whose not_before is at or before the current UTC time, which is formatted for AML
 * through a GetDateTimeStringForAml action.
 */
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class GetTransactionsForProcessingHandler : IActionHandler<GetTransactionsForProcessing, Item>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;
    private readonly ILogger<GetTransactionsForProcessingHandler> _logger;

    public GetTransactionsForProcessingHandler(IServerConnection serverConnection, IActionProcessor actionProcessor, ILoggerFactory loggerFactory)
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
        _logger = loggerFactory.CreateLogger<GetTransactionsForProcessingHandler>();
    }

    public Item Invoke(GetTransactionsForProcessing action)
    {
        Item query = _innovator.newItem();
        query.loadAML("<Item type='ReplicationTxn' orderBy='created_on' action='get' expand='1'/>");
        query.setProperty("replication_status", "NotStarted");

        if (action.IsManual)
        {
            query.setPropertyCondition("not_before", "is null");
        }
        else
        {
            query.setProperty("not_before", _actionProcessor.Process(new GetDateTimeStringForAml(DateTime.UtcNow)));
            // The "le" condition turns the value set on the line above into the test not_before <=
            // now.
            query.setPropertyCondition("not_before", "le");
        }
        _logger.LogInformation("Query the replication queue for 'NotStarted' txns: {@request}", query.dom);

        Item txns = query.apply();
        if (txns.isError())
        {
            // Error code "0" is accepted as an empty result and returns null, so callers must
            // treat null as nothing to process. Any other error throws.
            if (string.Equals(txns.getErrorCode(), "0", StringComparison.Ordinal))
                return null;

            throw new ReplicationException(string.Format(CultureInfo.InvariantCulture,
                                                  "QueueProcessingCycle: Failed to execute the following AML: '{0}'",
                                                  query));
        }
        return txns;
    }
}
