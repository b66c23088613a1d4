/*
 * Decides from an activity's assignments whether it is still waiting on votes or can be completed.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
using Aras.Workflow;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Evaluation.Assignments
{
  internal sealed class CheckAssignmentsForCompletionHandler : IActionHandler<CheckAssignmentsForCompletion, (bool addAssignment, bool complete)>
  {
    public (bool addAssignment, bool complete) Invoke(CheckAssignmentsForCompletion action)
    {
      // Open assignments are those with no ClosedOn date. If any remain, the first flag is set
      // when the activity waits for all votes or an open assignment is required. With none open,
      // the activity is complete.
      var openAssignments = action.ActivityAssignments.Where(p => p.ClosedOn == null).ToArray();
      if (openAssignments.Any())
      {
        if (action.Activity.WaitForAllVotes || openAssignments.Any(p => p.IsRequired))
          return (true, false);
        return (false, false);
      }
      return (false, true);
    }
  }
}
