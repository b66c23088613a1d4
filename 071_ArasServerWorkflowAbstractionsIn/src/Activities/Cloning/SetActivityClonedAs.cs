/*
 * Result-less action message linking an original activity id to a cloned activity id as two
 * immutable strings, stored without validation.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

using Aras.Mediator;

public sealed class SetActivityClonedAs : IAction
{
    public SetActivityClonedAs(string originalActivityId, string clonedActivityId)
    {
        OriginalActivityId = originalActivityId;
        ClonedActivityId = clonedActivityId;
    }
    public string OriginalActivityId { get; }

    public string ClonedActivityId { get; }
}
