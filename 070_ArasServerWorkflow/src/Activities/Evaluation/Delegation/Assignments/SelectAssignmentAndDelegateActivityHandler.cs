using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Adding;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments
{
  /// <summary>
  /// Represents a handler for selecting assignment and deletating activity.
  /// </summary>
  internal sealed class SelectAssignmentAndDelegateActivityHandler : IActionHandler<SelectAssignmentAndDelegateActivity>
  {
    /// <summary>
    /// Represents the action processor used by the <typeparamref name="SelectAssignmentAndDelegateActivityHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;
    private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;

    public SelectAssignmentAndDelegateActivityHandler(
        IActionProcessor actionProcessor,
        IWorkflowEventArgsImplFactory eventArgsImplFactory)
    {
      _actionProcessor = actionProcessor;
      _eventArgsImplFactory = eventArgsImplFactory;
    }

    /// <summary>
    /// Selects the assignment and delegates the activity.
    /// </summary>
    public void Invoke(SelectAssignmentAndDelegateActivity action)
    {
      var newAssignment = action.DoAddNewAssignment
        ? _actionProcessor.Process(new AddNewAssignment(action.Activity, action.CurrentAssignment, action.AssigneeId, action.DelegateTo))
        : action.CurrentAssignment;

      // The delegation events run after the new assignment exists, so handlers receive its id.
      _actionProcessor.Process(new ExecuteActivityMethodsPromotionsAndSendEmail(action.WorkflowProcess, _eventArgsImplFactory.CreateForOnDelegate(action.Activity, action.CurrentAssignment, newAssignment, action.DelegateTo), false));
    }
  }
}
