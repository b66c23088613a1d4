/*
 * Closes a workflow activity in two dispatched steps. It first runs the activity's on-close
 * methods, promotions and email through the action processor, using event args built for the
 * closing activity and its assignment. It then promotes the activity to the "Closed" state.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Closing
{
  internal sealed class CloseActivityHandler : IActionHandler<Abstractions.Internal.Activities.Evaluation.Completion.Closing.CloseActivity>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly Abstractions.Internal.IWorkflowEventArgsImplFactory _eventArgsImplFactory;

    public CloseActivityHandler(IActionProcessor actionProcessor, Abstractions.Internal.IWorkflowEventArgsImplFactory eventArgsImplFactory)
    {
      _actionProcessor = actionProcessor;
      _eventArgsImplFactory = eventArgsImplFactory;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Closing.CloseActivity action)
    {
      _actionProcessor.Process(new Abstractions.Internal.Activities.ExecuteActivityMethodsPromotionsAndSendEmail(
        action.WorkflowProcess,
        _eventArgsImplFactory.CreateForOnClose(action.Activity, action.ActivityAssignment),
        false));
      // Promotion comes after the on-close step, so an exception thrown by that step leaves the
      // activity unpromoted.
      _actionProcessor.Process(new Abstractions.Internal.Activities.PromoteActivity(action.Activity, "Closed"));
    }
  }
}
