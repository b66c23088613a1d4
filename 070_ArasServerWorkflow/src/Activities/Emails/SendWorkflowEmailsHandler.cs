/*
 * Sends the notification emails configured for a workflow activity event by chaining mediator
 * actions. It fetches the email definitions and builds one shared email item. Then, for each
 * definition, it transforms the email and hands it on once per recipient identity name.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

namespace Aras.Server.Workflow.Activities.Emails
{
  internal sealed class SendWorkflowEmailsHandler : IActionHandler<SendWorkflowEmails>
  {
    private readonly IActionProcessor _actionProcessor;

    public SendWorkflowEmailsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(SendWorkflowEmails action)
    {
      SendWorkflowEmails(action.WorkflowProcess, action.EventArgs);
    }

    private void SendWorkflowEmails(WorkflowProcess workflowProcess, IWorkflowEventArgsImplementation eventArgs)
    {
      // A null result means the activity has no email definitions for this event type, so no
      // documents or email item are built.
      var emails = _actionProcessor.Process(new GetEmails(eventArgs.Activity.Id, eventArgs.EventType));
      if (emails == null)
        return;
      // Both documents and the email item are created once and reused by every definition in the
      // loop below.
      var document = BaseXml.CreateNewXMLDocument();
      var transformDocument = BaseXml.CreateNewXMLDocument();
      var emailItem = _actionProcessor.Process(new PrepareEmailItem(document, workflowProcess, eventArgs));
      foreach (var email in emails)
      {
        var transformedEmail = _actionProcessor.Process(new TransformEmail(email, emailItem, document, transformDocument));
        foreach (var identityName in _actionProcessor.Process(new GetIdentitiesNames(eventArgs, transformedEmail)))
          _actionProcessor.Process(new ProcessEmailForIdentity(transformedEmail, identityName, emailItem));
      }
    }
  }
}
