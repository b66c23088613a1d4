/*
 * Wraps one id as a read-only request whose declared result type is ActivityAssignment.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed class GetActivityAssignmentById : IAction<ActivityAssignment>
{
    public string Id { get; }

    public GetActivityAssignmentById(string id)
    {
        Id = id;
    }
}
