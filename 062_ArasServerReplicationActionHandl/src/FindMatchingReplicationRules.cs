/*
 * Defines a mediator action taking a file id, source vault id and initiating event, whose result
 * is a string-keyed dictionary of Items.
 */
using Aras.IOM;
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed record FindMatchingReplicationRules(
    string FileId,
    string SourceVaultId,
    string InitiatingEvent) : IAction<Dictionary<string, Item>>;
}
