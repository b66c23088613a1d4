/*
 * Turns a transformed email and one recipient identity name into a WorkflowEmail. It adds that
 * email to the current transaction rather than sending it here.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

namespace Aras.Server.Workflow.Activities.Emails.Sending
{
  internal sealed class ProcessEmailForIdentityHandler : IActionHandler<ProcessEmailForIdentity>
  {
    private readonly IIdentityModule _identity;
    private readonly ITransaction _transaction;

    public ProcessEmailForIdentityHandler(IIdentityModule identity, ITransaction transaction)
    {
      _identity = identity;
      _transaction = transaction;
    }

    public void Invoke(ProcessEmailForIdentity action)
    {
      var email = action.Email;
      // The stored identity is what the identity module returns for the name and email item, not
      // the raw name.
      var systemIdentity = _identity.GetSystemIdentity(action.IdentityName, action.EmailItem);
      var workflowEmail = new WorkflowEmail {
        IdentityName = systemIdentity,
        Subject = email.Subject,
        PlainBody = email.PlainBody,
        HtmlBody = email.HtmlBody,
        FromUser = email.FromUser
      };
      _transaction.AddWorkflowEmail(workflowEmail);
    }
  }
}
