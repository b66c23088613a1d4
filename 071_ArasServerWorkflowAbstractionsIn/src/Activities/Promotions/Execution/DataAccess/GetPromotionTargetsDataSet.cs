using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution.DataAccess;

/// <summary>
/// Returns promotion targets by workflow process activities ids.
/// </summary>
/// <param name="ItemType">Item type reference.</param>
/// <param name="Ids">Item type target ids.</param>
/// <param name="ActivityId">Finished workflow activity id.</param>
/// <param name="TypeId">Finished workflow type id.</param>
/// <param name="EventName">Name of the event in context of which this promotion was processed.</param>
public sealed record GetPromotionTargetsDataSet(ItemTypeInfo ItemType, string[] Ids, string ActivityId, string TypeId, string EventName) : IAction<IInnovatorDataSet>;
