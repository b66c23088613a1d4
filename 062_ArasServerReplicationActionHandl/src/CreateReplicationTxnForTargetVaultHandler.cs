using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Adds the NotStarted job that copies the file from the source vault to the target vault for the
/// rule, on behalf of the current user, due at the rule's not-before time. No job is made without a
/// target vault, or to the vault the file comes from.
/// </summary>
internal sealed class CreateReplicationTxnForTargetVaultHandler : IActionHandler<CreateReplicationTxnForTargetVault>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;

    public CreateReplicationTxnForTargetVaultHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
    }

    public void Invoke(CreateReplicationTxnForTargetVault action)
    {
        if (string.IsNullOrEmpty(action.TargetVaultId) || string.Equals(action.TargetVaultId, action.SourceVaultId, StringComparison.Ordinal))
        {
            return;
        }
        Item txn = _innovator.newItem("ReplicationTxn", "add");
        txn.setAttribute("doGetItem", "0");
        txn.setProperty("file_id", action.FileId);
        txn.setProperty("from_vault", action.SourceVaultId);
        txn.setProperty("to_vault", action.TargetVaultId);
        txn.setProperty("replication_rule", action.ReplicationRule.getID());
        txn.setProperty("user_id", _innovator.getUserID());
        txn.setProperty("replication_status", "NotStarted");
        txn.setProperty("not_before", _actionProcessor.Process(new CalcNotBeforeTime(action.ReplicationRule)));
        Item result = txn.apply();
        if (result.isError())
        {
            throw new ReplicationException(result);
        }
    }
}
