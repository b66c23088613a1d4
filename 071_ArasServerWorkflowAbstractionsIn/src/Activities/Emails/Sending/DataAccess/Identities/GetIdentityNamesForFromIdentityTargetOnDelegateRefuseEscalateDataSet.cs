/*
 * Mediator request for an IInnovatorDataSet of identity names, keyed by one activity assignment id
 * rather than an activity id.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities
{
    public sealed record GetIdentityNamesForFromIdentityTargetOnDelegateRefuseEscalateDataSet(string ActivityAssignmentId) : IAction<IInnovatorDataSet>;
}
