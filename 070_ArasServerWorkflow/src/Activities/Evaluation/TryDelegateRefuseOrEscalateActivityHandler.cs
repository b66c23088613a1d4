/*
 * Routes a vote on a special path to its own action instead of a normal vote. Delegate, Refuse and
 * Escalation are tested in that order, so the first flag set on the path wins. Any other path
 * returns false with nothing done.
 */
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Refusal;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>A vote along the Delegate, Refuse or Escalate path does that instead of voting; true when it did.</summary>
  internal sealed class TryDelegateRefuseOrEscalateActivityHandler(IActionProcessor actionProcessor) : IActionHandler<TryDelegateRefuseOrEscalateActivity, bool>
  {
    public bool Invoke(TryDelegateRefuseOrEscalateActivity action)
    {
      var path = action.PathContext;
      var comments = action.EvaluateActivityArgs.Comments;
      if (path.IsDelegate)
      {
        // Only delegation uses the assignee id and the DelegateTo identity from the vote's
        // arguments.
        actionProcessor.Process(new DelegateActivity(action.Activity, action.Process, action.Assignment, path.Name, action.AssigneeId, action.EvaluateActivityArgs.DelegateTo, comments));
      }
      else if (path.IsRefuse)
      {
        actionProcessor.Process(new RefuseActivity(action.Activity, action.Process, action.Assignment, path.Name, comments));
      }
      else if (path.IsEscalation)
      {
        // Escalation first closes the assignment and then escalates.
        actionProcessor.Process(new CloseAssignmentAndEscalateActivity(action.Activity, action.Process, action.Assignment, path.Name, comments));
      }
      else
      {
        return false;
      }

      return true;
    }
  }
}
