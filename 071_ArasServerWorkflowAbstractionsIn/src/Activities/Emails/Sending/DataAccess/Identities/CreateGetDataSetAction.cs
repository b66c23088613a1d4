/*
 * Mediator request whose answer is itself another request, so the caller must send that returned
 * action to get the data set.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities
{
    public sealed record CreateGetDataSetAction(IWorkflowEventArgsImplementation EventArgs, WorkflowEmailInfo Email) : IAction<IAction<IInnovatorDataSet>>;
}
