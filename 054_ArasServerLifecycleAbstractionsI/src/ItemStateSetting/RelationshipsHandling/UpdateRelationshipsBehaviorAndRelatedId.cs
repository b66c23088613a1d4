/*
 * Request record carrying an item type, the source item ids and a lifecycle state for updating
 * relationships.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.RelationshipsHandling;

public sealed record UpdateRelationshipsBehaviorAndRelatedId(ItemTypeInfo ItemType, IList<string> SourceIds, LifeCycleStateInfo LifeCycleState) : IAction;
