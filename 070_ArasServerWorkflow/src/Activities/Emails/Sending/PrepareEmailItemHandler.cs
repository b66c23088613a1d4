/*
 * Builds the XML item that email templates are rendered against for a workflow event. It loads the
 * attached item into the given document and takes the response item from it. It then stamps that
 * item with the activity, event and assignment ids. Finally it populates the item with the
 * activity and with the workflow process found through the process-activity relationship.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;
using System.Xml;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation;

namespace Aras.Server.Workflow.Activities.Emails.Sending
{
  internal sealed class PrepareEmailItemHandler : IActionHandler<PrepareEmailItem, XmlElement>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly IErrorLookup _errorLookup;

    public PrepareEmailItemHandler(
      IActionProcessor actionProcessor,
      IErrorLookup errorLookup)
    {
      _actionProcessor = actionProcessor;
      _errorLookup = errorLookup;
    }

    public XmlElement Invoke(PrepareEmailItem action)
    {
      var eventArgs = action.EventArgs;
      var emailDom = action.EmailDom;
      // Must run before GetNotNullResponseItem, which reads the item that this step loads into the
      // same document.
      _actionProcessor.Process(new LoadAttachedItemToEmailDom(action.WorkflowProcess.Id, emailDom));
      var id = eventArgs.Activity.Id;
      var eventType = eventArgs.EventType;
      var emailItem = Soap.GetNotNullResponseItem(emailDom, _errorLookup);
      XmlItem.SetItemProperty(emailItem, "ActivityId", id);
      XmlItem.SetItemProperty(emailItem, "WorkflowEvent", eventType.WorkflowEventToString());
      // Start and Complete events get no AssignmentId, and it is also skipped when there is no
      // current assignment.
      if (eventType != WorkflowEvent.WorkflowStart && eventType != WorkflowEvent.Complete && eventArgs.CurrentAssignment != null)
        XmlItem.SetItemProperty(emailItem, "AssignmentId", eventArgs.CurrentAssignment.Id);
      // Only delegate, escalate and reassign events write the new assignment's id as
      // ToAssignmentId.
      if (eventType == WorkflowEvent.OnDelegate || eventType == WorkflowEvent.OnEscalate || eventType == WorkflowEvent.Reassign)
        XmlItem.SetItemProperty(emailItem, "ToAssignmentId", eventArgs.NewAssignment.Id);

      var activityQuery = "<Item type='Activity' id='" + id + "' levels='0' />";
      _actionProcessor.Process(new PopulateEmailItem(activityQuery, "Activity", emailItem));
      // Selects the process whose Workflow Process Activity relationship has this activity id as
      // related_id, fetching only the relationship's id.
      var workflowQuery = "<Item type='Workflow Process' levels='0'><Relationships><Item type='Workflow Process Activity' action='get' select='id'><related_id condition='eq'>" + id + "</related_id></Item></Relationships></Item>";
      _actionProcessor.Process(new PopulateEmailItem(workflowQuery, "Workflow", emailItem));
      return emailItem;
    }
  }
}
