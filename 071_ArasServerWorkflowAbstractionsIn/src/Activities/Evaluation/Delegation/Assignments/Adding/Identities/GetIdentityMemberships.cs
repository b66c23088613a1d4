using System.Collections.Generic;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Adding.Identities;

/// <summary>
/// Gets identity identifiers memberships of an identity.
/// </summary>
public sealed class GetIdentityMemberships(string identityId) : IAction<IEnumerable<string>>
{
    /// <summary>
    /// Identifier of the identity.
    /// </summary>
    public string IdentityId { get; } = identityId;
}
