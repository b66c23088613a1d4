/*
 * Mediator request with the same two keys as GetPathToCompleteDataSet, but declared to yield a
 * PathToCompleteInfo.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting;

public sealed class GetPathToComplete(string activityId, string pathToComplete)
    : IAction<PathToCompleteInfo>
{
    public string ActivityId { get; } = activityId;
    public string PathToComplete { get; } = pathToComplete;
}
