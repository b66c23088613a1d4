/*
 * Returns a replacement for a closed activity so that it can be activated again, and null when the
 * activity is not closed. What it returns depends on whether the parent process is mapped.
 */
using System.Runtime.CompilerServices;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;
using Aras.Mediator;

namespace Aras.Server.Workflow.Activities.Activation
{
  [ActionHandler]
  internal sealed class CloneActivityIfClosedHandler
    : IActionHandler<CloneActivityIfClosed, WorkflowProcessActivity>
  {
    private readonly IActionProcessor _actionProcessor;

    public CloneActivityIfClosedHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public WorkflowProcessActivity Invoke(CloneActivityIfClosed action)
    {
      WorkflowProcessActivity activity = action.Activity;
      WorkflowProcess parentProcess = action.ParentProcess;
      if (activity.IsClosed)
      {
        // If the parent process is mapped, the activity may be restored and the clone of its
        // mapped counterpart is returned; a mapped activity with no clone falls through to the
        // final return of null.
        var wfpValidation = _actionProcessor.Process<WorkflowProcessValidation>(
          new InitializeWorkflowProcessValidation(parentProcess));
        if (wfpValidation.IsMapped)
        {
          _actionProcessor.Process(
            new RestoreActivityIfRequires(activity, wfpValidation));
          WorkflowProcessActivity mappedActivity = wfpValidation.FindMappedActivity(activity.Id);
          if (mappedActivity.ClonedAs is not null)
            return mappedActivity.ClonedAs;
        }
        else
          return _actionProcessor.Process<WorkflowProcessActivity>(new Workflow.Abstractions.Internal.Activities.CloneActivity(activity, parentProcess.Id));
      }
      return null;
    }
  }
}
