/*
 * Mediator request for an IInnovatorDataSet of identity names covering all assignments of one
 * activity.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities
{
    public sealed record GetIdentityNamesForAllAssignmentsTargetDataSet(string ActivityId) : IAction<IInnovatorDataSet>;
}
