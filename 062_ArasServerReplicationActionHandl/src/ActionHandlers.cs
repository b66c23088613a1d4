using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Xml;

namespace Aras.Server.Replication.ActionHandlers
{
  /// <summary>Soap server handler for the ProcessReplicationQueue action.</summary>
  [SoapAction("ProcessReplicationQueue")]
  internal sealed record ProcessReplicationQueue(XmlDocument InDom, XmlDocument OutDom) : IAction;

  /// <summary>Item server handler for the Replicate action.</summary>
  [ItemAction("replicate")]
  internal sealed record Replicate(XmlDocument InDom, XmlDocument OutDom) : IAction;

  /// <summary>Action to calculate replication Not Before Time depending on the Replication Rule found.</summary>
  /// <remarks>Internal use only.</remarks>
  /// <param name="ReplicationRule">File replication rule.</param>
  /// <returns>Date presented in a string format.</returns>
  internal sealed record CalcNotBeforeTime(Item ReplicationRule) : IAction<string>;

  /// <summary>Action to replicate file for a particular destination vault.</summary>
  /// <remarks>Internal use only.</remarks>
  /// <param name="FileId">Id of the file.</param>
  /// <param name="ReplicationRule">Rule, which duplicate file.</param>
  /// <param name="SourceVaultId">Replication source vault Id.</param>
  /// <param name="TargetVaultId">Replication target vault Id.</param>
  internal sealed record CreateReplicationTxnForTargetVault(string FileId, Item ReplicationRule, string SourceVaultId, string TargetVaultId) : IAction;
}
