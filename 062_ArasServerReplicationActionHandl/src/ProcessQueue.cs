/*
 * Immutable action record holding a manual-run flag, an output XML element, a transaction counter
 * and queue parameters.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed record ProcessQueue(bool IsManual, XmlElement OutResultElement, ProcessTxnCounter TxnCounter, ReplicationQueueParameters QueueParameters) : IAction;
