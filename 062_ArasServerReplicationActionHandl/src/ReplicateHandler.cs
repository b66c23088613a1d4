using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Queues the copy jobs of the files a vault reports on, as its File event item carries them: the
/// ids in idlist, the event (OnDemand, or a change) and the reporting vault in a Located
/// relationship. Each file is copied from its source vault by every matching rule of that vault.
/// </summary>
internal sealed class ReplicateHandler : IActionHandler<Replicate>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IErrorLookup _errorLookup;

    public ReplicateHandler(IActionProcessor actionProcessor, IErrorLookup errorLookup)
    {
        _actionProcessor = actionProcessor;
        _errorLookup = errorLookup;
    }

    public void Invoke(Replicate action)
    {
        XmlElement item = action.InDom.GetNotNullRequestItem(_errorLookup);
        // The rules' initiator types: a file read on demand, or any other file event.
        bool onDemand = string.Equals(item.GetAttribute("event"), "OnDemand", StringComparison.OrdinalIgnoreCase);
        string initiatingEvent = onDemand ? "onDemand" : "onEvent";
        string readVaultId = null;
        foreach (string fileId in item.GetAttribute("idlist").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string sourceVaultId = _actionProcessor.Process(new FindSourceVault(item, fileId, initiatingEvent));
            if (sourceVaultId == null)
            {
                continue;
            }
            foreach (Item rule in _actionProcessor.Process(new FindMatchingReplicationRules(fileId, sourceVaultId, initiatingEvent)).Values)
            {
                // On-demand rules copy to the user's preferred read vault, looked up once.
                if (onDemand)
                {
                    readVaultId ??= _actionProcessor.Process(new GetVaultWithHighestReadPriority());
                }
                _actionProcessor.Process(new CreateReplicationTxns(fileId, rule, sourceVaultId, readVaultId));
            }
        }
        action.OutDom.MakeBordersImplementation();
    }
}
