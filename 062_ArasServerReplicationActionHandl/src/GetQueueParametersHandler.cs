namespace Aras.Server.Replication.ActionHandlers;

using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

/// <summary>
/// Reads batch limits from the request attributes and replaces any value that is missing,
/// unparseable, zero or negative with its default.
/// </summary>
internal sealed class GetQueueParametersHandler : IActionHandler<GetQueueParameters, ReplicationQueueParameters>
{
    private readonly IErrorLookup _errorLookup;

    public GetQueueParametersHandler(IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public ReplicationQueueParameters Invoke(GetQueueParameters action)
    {
        XmlElement requestItem = action.InDom.GetNotNullRequestItem(_errorLookup);

        string maxBatchString = requestItem.GetAttribute("max_batch");
        string maxPendingString = requestItem.GetAttribute("max_pending");
        string vaultTimeoutString = requestItem.GetAttribute("vault_timeout");

        // Good practice to keep maxBatch and maxPending parameters positive.
        // If a negative/null/symbol is being passed to the program, just assign
        // a default value. This also applies to the disc reserve timeout value.
        if (!int.TryParse(maxBatchString, out int maxBatch) || maxBatch <= 0)
        {
            maxBatch = 25;
        }
        if (!int.TryParse(maxPendingString,
           out int maxPending)
           || maxPending <= 0)
        {
            maxPending = 50;
        }
        // vault_timeout defaults to 5000; it has the same positivity rule as the two limits above.
        if (!int.TryParse(vaultTimeoutString, out int vaultTimeout) || vaultTimeout <= 0)
        {
            vaultTimeout = 5000;
        }
        return new ReplicationQueueParameters(maxBatch, maxPending, vaultTimeout);
    }
}
