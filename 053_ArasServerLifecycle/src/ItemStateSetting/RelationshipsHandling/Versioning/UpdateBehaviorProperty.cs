/*
 * Mediator action to update the behavior property of listed relationships for a lifecycle state.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.Versioning;

internal sealed record UpdateBehaviorProperty(RelationshipTypeInfo RelTypeInfo, LifeCycleStateInfo LifeCycleState, IList<string> RelshipIds) : IAction;
