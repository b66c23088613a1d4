/*
 * Activates a workflow process activity by sending a sequence of actions through the shared action
 * processor, in an order that depends on the kind of activity. An inactive activity that has all
 * its inputs is cloned if closed and gets its on-activate methods, promotions and emails run. It
 * then takes one of four routes: an end activity is promoted and closes its process, a subflow
 * activity hands off to subflow activation, an automatic activity is activated at once, and any
 * other activity gets assignments and on-assign handling before being promoted to Active.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Activities;

internal sealed class ActivateActivityHandler : IActionHandler<ActivateActivity>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;
  public ActivateActivityHandler(IActionProcessor actionProcessor,
    IWorkflowEventArgsImplFactory eventArgsImplFactory)
  {
    _actionProcessor = actionProcessor;
    _eventArgsImplFactory = eventArgsImplFactory;
  }

  public void Invoke(ActivateActivity action)
  {
    Activate(action.Activity);
  }

  private void Activate(WorkflowProcessActivity activity)
  {
    // An activity that is already active is left untouched, so a repeated activation does nothing.
    if (activity.IsActive)
    {
      return;
    }

    // clone if closed
    var resultActivity = activity;
    WorkflowProcess currentProcess = _actionProcessor.Process<WorkflowProcess>(new GetProcessByActivityId(activity.Id));
    // An activity still missing inputs stays inactive; the process lookup above has run, but
    // nothing has been changed yet.
    if (_actionProcessor.Process<bool>(new CheckActivityMissesInputs(activity)))
      return;
    // A null result keeps the original activity; otherwise every later step works on the returned
    // activity rather than the one passed in.
    resultActivity = _actionProcessor.Process<WorkflowProcessActivity>(new CloneActivityIfClosed(activity, currentProcess)) ?? resultActivity;

    _actionProcessor.Process(new ExecuteActivityMethodsPromotionsAndSendEmail(currentProcess, _eventArgsImplFactory.CreateForOnActivate(resultActivity), false));
    if(resultActivity.IsEnd)
    {
      _actionProcessor.Process(new PromoteActivity(resultActivity, "Active"));
      _actionProcessor.Process(new CloseOrCancelProcess(currentProcess, "Closed"));
      return;
    }

    ProcessSourceInfo processSourceProperty = _actionProcessor.Process<ProcessSourceInfo>(new GetProcessSourceInfo(currentProcess.Id));
    // Subflow activities skip the special-assignment update and the assignment creation below.
    if (!string.IsNullOrEmpty(resultActivity.Subflow))
    {
      _actionProcessor.Process(new ActivateSubflowActivity(resultActivity, currentProcess, processSourceProperty));
      return;
    }
    _actionProcessor.Process(new UpdateActivitySpecialAssignments(resultActivity.Id, processSourceProperty));

    if (resultActivity.IsAuto)
    {
      // activate autoassign activity assignments immediately
      _actionProcessor.Process(new ActivateAutoActivity(resultActivity));
      return;
    }
    // create assignments and perform the "sendEmailsAndExecuteMethods" methods before promoting the activity
    _actionProcessor.Process(new GetAndCreateAssignments(resultActivity, currentProcess));
    _actionProcessor.Process(new ExecuteActivityMethodsPromotionsAndSendEmail(currentProcess, _eventArgsImplFactory.CreateForOnAssign(resultActivity), false));
    _actionProcessor.Process(new PromoteActivity(resultActivity, "Active"));
  }
}
