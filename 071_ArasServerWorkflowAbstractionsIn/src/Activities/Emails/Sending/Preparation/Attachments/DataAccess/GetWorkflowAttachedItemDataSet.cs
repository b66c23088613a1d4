/*
 * Mediator request for an IInnovatorDataSet of the items attached to one workflow process, given
 * its id.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments.DataAccess
{
    public sealed record GetWorkflowAttachedItemDataSet(string WorkflowProcessId) : IAction<IInnovatorDataSet>;
}
