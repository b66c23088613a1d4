using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Refusal;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Identities;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Refusal
{
  internal sealed class RefuseActivityHandler : IActionHandler<RefuseActivity>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;
    private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;

    public RefuseActivityHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor,
      IWorkflowEventArgsImplFactory eventArgsImplFactory)
    {
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
      _eventArgsImplFactory = eventArgsImplFactory;
    }

    public void Invoke(RefuseActivity action)
    {
      RefuseActivity(action.WorkflowProcessActivity,
        action.WorkflowProcess,
        action.ActivityAssignment,
        action.PathName,
        action.Comments);
    }

    /// <summary>
    /// Closes the refusing user's assignment and gives the same voting weight to an escalation
    /// target.
    /// </summary>
    private void RefuseActivity(WorkflowProcessActivity activity, WorkflowProcess workflowProcess,
      ActivityAssignment activityAssignment, string pathName, string comments)
    {
      var responseDom = BaseXml.CreateNewXMLDocument();
      if (!activity.CanRefuse)
      {
        var errorMessage = _errorLookup.Lookup("EvaluateActivity_CanRefuseDisabled");
        Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
          "Workflow: EvaluateActivity: " + errorMessage);
        throw new InnovatorServerException(responseDom);
      }

      // The current assignment is closed before the new one is added, and the CanRefuse check
      // comes first, so a refusal that is not allowed changes nothing.
      _actionProcessor.Process(new CloseActivityAssignment(activityAssignment, pathName, comments, true));

      // Target fallback order: the activity's escalation target, then the process owner, then the
      // alias identity of the process creator.
      var escalateTo = activity.EscalateTo;
      if (String.IsNullOrEmpty(escalateTo))
      {
        escalateTo = workflowProcess.ProcessOwner;
        if (String.IsNullOrEmpty(escalateTo))
        {
          escalateTo = _actionProcessor.Process(new GetAliasRelatedId(workflowProcess.CreatedById));
        }
      }

      // The new assignment keeps the refused assignment's voting weight, so the vote totals of the
      // activity stay balanced.
      var newActivityAssignment = _actionProcessor.Process(
        new AddActivityAssignment(activity.Id, escalateTo, null, activityAssignment.VotingWeight, true, "0"));

      // Refuse events and emails run only after the new assignment exists, because the event
      // arguments carry both the old and the new assignment.
      _actionProcessor.Process(new ExecuteActivityMethodsPromotionsAndSendEmail(
        workflowProcess, _eventArgsImplFactory.CreateForOnRefuse(activity, activityAssignment, newActivityAssignment),
        false));
    }
  }
}
