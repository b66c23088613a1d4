/*
 * Bundles two XML documents, the source and relationship item type info and the apply instructions
 * into one immutable record that serves as an action.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.DataSynchronizationServices.ActionHandling;

/// <summary>
/// The purge, add and update relationship actions all map to this same record, so each receives the
/// same five inputs.
/// </summary>
[ItemRelationshipAction("dss_syncPurge")]
[ItemRelationshipAction("dss_syncAdd")]
[ItemRelationshipAction("dss_syncUpdate")]
internal sealed record ApplyMethodItemRels(
  XmlDocument RelDom,
  XmlDocument OutDom,
  ItemTypeInfo SourceItInfo,
  ItemTypeInfo RelItInfo,
  ApplyItemRelationshipsInstructions ApplyItemRelsInstructions
  ) :
  IAction;
