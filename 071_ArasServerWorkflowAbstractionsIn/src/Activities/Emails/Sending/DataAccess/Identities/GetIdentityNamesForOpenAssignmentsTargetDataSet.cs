/*
 * Mediator request for an IInnovatorDataSet of identity names covering the open assignments of one
 * activity.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities
{
    public sealed record GetIdentityNamesForOpenAssignmentsTargetDataSet(string ActivityId) : IAction<IInnovatorDataSet>;
}
