/*
 * Mediator action carrying an activity id and an identity id; it returns no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed class ReassignActivityById(string activityId, string identityId) : IAction
{
    public string ActivityId => activityId;

    public string IdentityId => identityId;
}
