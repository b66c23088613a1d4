/*
 * Mediator request, answered with an IInnovatorDataSet, for the emails of one activity and
 * workflow event.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess
{
    public sealed record GetEmailsDataSet(string ActivityId, WorkflowEvent EventType) : IAction<IInnovatorDataSet>;
}
