using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Delegation.Assignments.Identities.DataAccess;

/// <summary>
/// Gets identity memberships query 
/// </summary>
/// <param name="identityId">Identity id</param>
public sealed class GetIdentityMembershipsDataSet(string identityId) : IAction<IInnovatorDataSet>
{
    /// <summary>
    /// Copies the constructor argument once into a get-only property.
    /// </summary>
    public string IdentityId { get; } = identityId;
}
