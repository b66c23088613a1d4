/*
 * Action record pairing transaction and RFile Items with counter and queue parameters, declared
 * IAction<int>, unlike the others.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed record ProcessTxn(Item Txn, Item RFile, ProcessTxnCounter TxnCounter, ReplicationQueueParameters QueueParameters) : IAction<int>;
