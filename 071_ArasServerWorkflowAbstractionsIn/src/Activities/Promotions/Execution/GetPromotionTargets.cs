/*
 * Action record typed as IAction over PromotionTarget sequences; record equality compares the Ids
 * array by reference, not by its contents.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;

public sealed record GetPromotionTargets(
    ItemTypeInfo ItemType,
    string[] Ids,
    string ActivityId,
    string TypeId,
    string EventName) : IAction<IEnumerable<PromotionTarget>>;
