using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.DataAccess;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;

/// <summary>
/// Obtains user Assigned Activities Info using data returned by <see cref="GetAssignedActivitiesDataSet"/>
/// </summary>
/// <param name="UserId">Current User Alias Identity Id</param>
/// <param name="InBasketViewMode">InBasket view mode (default value, all, delegated or task)</param>
/// <param name="Optimized">Optimization flag</param>
public sealed record GetAssignedActivitiesInfo(
    string UserId,
    string InBasketViewMode,
    bool Optimized
) : IAction<IEnumerable<AssignedActivityInfo>>;
