using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.DataAccess;

/// <summary>
/// Request <see cref="IInnovatorDataSet"/> containing user If_Roles, Active, Pending and Override queue activities.
/// </summary>
/// <param name="UserId">Current User Alias Identity Id</param>
/// <param name="InBasketViewMode">InBasket view mode (default value, all, delegated or task)</param>
/// <param name="Optimized">Optimization flag</param>
public sealed record GetAssignedActivitiesDataSet(
    string UserId,
    string InBasketViewMode,
    bool Optimized
) : IAction<IInnovatorDataSet>;
