/*
 * Defines a mediator action carrying one file id, a replication rule Item and two vault ids; it
 * declares no result type.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed record CreateReplicationTxns(
    string FileId,
    Item ReplicationRule,
    string SourceVaultId,
    string VaultWithHighestReadPriority)
    : IAction;
}
