/*
 * Immutable action record that carries one transaction Item through the mediator.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed record LogTxn(Item Txn) : IAction;
