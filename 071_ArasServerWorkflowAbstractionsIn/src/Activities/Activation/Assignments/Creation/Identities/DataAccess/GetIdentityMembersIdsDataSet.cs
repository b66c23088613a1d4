/*
 * Data-access request that takes one identity id and yields a raw IInnovatorDataSet as its result.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation.Identities.DataAccess;

public sealed record GetIdentityMembersIdsDataSet(string IdentityId) : IAction<IInnovatorDataSet>;
