/*
 * Handles an escalation vote in two steps: the assignment is first closed along the chosen path
 * with its comments, and only then is the activity escalated. The target is picked by falling back
 * from the activity's escalate_to to the process owner, and then to the alias identity found for
 * the process creator. The assignment's voting weight is passed on to the escalation.
 */
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Identities;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>
  /// Closes the assignment along the path and hands the activity to its escalation identity: the
  /// activity's escalate_to, else the process owner, else its creator's alias.
  /// </summary>
  internal sealed class CloseAssignmentAndEscalateActivityHandler(IActionProcessor actionProcessor) : IActionHandler<CloseAssignmentAndEscalateActivity>
  {
    public void Invoke(CloseAssignmentAndEscalateActivity action)
    {
      var activity = action.Activity;
      var process = action.WorkflowProcess;
      actionProcessor.Process(new CloseActivityAssignment(action.ActivityAssignment, action.PathName, action.Comments, true));
      var escalateTo = activity.EscalateTo;
      if (string.IsNullOrEmpty(escalateTo))
      {
        // The creator's alias is only fetched when both escalate_to and the process owner are null
        // or empty.
        escalateTo = string.IsNullOrEmpty(process.ProcessOwner) ? actionProcessor.Process(new GetAliasRelatedId(process.CreatedById)) : process.ProcessOwner;
      }

      actionProcessor.Process(new EscalateActivity(activity, process, action.ActivityAssignment, false, escalateTo, true, action.ActivityAssignment.VotingWeight));
    }
  }
}
