using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation
{
  internal sealed class DelegateActivityHandler : IActionHandler<DelegateActivity>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly ISoapActionNameTransformer _soapActionNameTransformer;
    private readonly IInnovatorContext _contextII;
    private readonly IActionProcessor _actionProcessor;

    public DelegateActivityHandler(IErrorLookup errorLookup, ISoapActionNameTransformer soapActionNameTransformer,
      IInnovatorContext contextII, IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _soapActionNameTransformer = soapActionNameTransformer;
      _contextII = contextII;
      _actionProcessor = actionProcessor;
    }

    public void Invoke(DelegateActivity action)
    {
      DelegateActivity(action.Activity, action.WorkflowProcess, action.CurrentAssignment, action.PathName,
        action.AssigneeId,
        action.DelegateTo, action.Comments);
    }

    /// <summary>
    /// Hands the assignment to delegateTo, merging it into an existing assignment where possible.
    /// </summary>
    private void DelegateActivity(WorkflowProcessActivity activity, WorkflowProcess workflowProcess,
      ActivityAssignment currentAssignment, string pathName, string assigneeId, string delegateTo, string comments)
    {
      var responseDom = BaseXml.CreateNewXMLDocument();
      if (!activity.CanDelegate)
      {
        var errorMessage = _errorLookup.Lookup("EvaluateActivity_CanDelegateDisabled");
        Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
          "Workflow: EvaluateActivity: " + errorMessage);
        throw new InnovatorServerException(responseDom);
      }

      // Consolidation runs first; its result decides whether the current assignment is closed
      // here, whether a new one is created and whether a path is completed.
      var consolidationResult =
        _actionProcessor.Process(new ConsolidateAssignment(activity.Id, currentAssignment.Id, delegateTo, comments));
      // The current assignment is closed only when consolidation reports it was not closed as part
      // of consolidation.
      if (consolidationResult.NoConsolidationOnClosedAssigment)
      {
        _actionProcessor.Process(new CloseActivityAssignment(currentAssignment, pathName, comments, true));
      }

      // A new assignment is requested only when consolidation did not succeed.
      _actionProcessor.Process(new SelectAssignmentAndDelegateActivity(workflowProcess, activity, currentAssignment,
        assigneeId, delegateTo, !consolidationResult.Succeed));
      // Path completion comes last, after the assignments have been rearranged, so the vote counts
      // the delegated state.
      if (consolidationResult.PathComplitionRequired)
      {
        _actionProcessor.Process(
          new CompletePath(activity, currentAssignment, consolidationResult.PathToComplete, comments, responseDom));
      }

      // The response goes into this method's own document and is never returned to the caller.
      Soap.MakeResponseMessage(responseDom, "Ok", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
    }
  }
}
