using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Activation;
/// <summary>
/// Activate specified activities.
/// </summary>
/// <param name="activityList">An activities to activate.</param>
/// <param name="isAutoFlag">Automatic mode or manual.</param>
/// <returns><see langword="true" /> if <paramref name="isAutoFlag"/> equals <see langword="false" />.
/// <see langword="null" /> if <paramref name="isAutoFlag"/> equals <see langword="true" />.</returns>
/// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="isAutoFlag"/> is not as expected.</exception>
public sealed class ActivateActivities(List<WorkflowProcessActivity> activityList,
                                       bool isAutoFlag) : IAction
{
    /// <summary>
    /// An activities to activate.
    /// </summary>
    public List<WorkflowProcessActivity> ActivityList { get; } = activityList;

    /// <summary>
    /// Automatic mode or manual.
    /// </summary>
    public bool IsAutoFlag { get; } = isAutoFlag;
}
