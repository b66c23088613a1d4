/*
 * Mediator request for an IInnovatorDataSet of identity names, built from the workflow event
 * arguments and one email.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess
{
    public sealed record GetIdentityNamesDataSet(IWorkflowEventArgsImplementation EventArgs, WorkflowEmailInfo Email) : IAction<IInnovatorDataSet>;
}
