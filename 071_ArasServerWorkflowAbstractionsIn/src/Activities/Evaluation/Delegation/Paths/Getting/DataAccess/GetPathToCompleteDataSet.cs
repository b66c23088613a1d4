/*
 * Mediator request keyed by activity id and path name, declared to yield a raw IInnovatorDataSet
 * rather than a mapped object.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting.DataAccess;

public sealed class GetPathToCompleteDataSet(string activityId, string pathToComplete)
    : IAction<IInnovatorDataSet>
{
    public string ActivityId {get; } = activityId;

    public string PathToComplete { get; } = pathToComplete;
}
