/*
 * Picks the assignment being voted with from the activity's assignments that are not disabled. It
 * matches ids exactly and gives null when nothing matches.
 */
using System.Linq;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>The activity's enabled assignment with that id, or null.</summary>
  internal sealed class GetActivityAssignmentInfoHandler(IActionProcessor actionProcessor) : IActionHandler<GetActivityAssignmentInfo, ActivityAssignment>
  {
    public ActivityAssignment Invoke(GetActivityAssignmentInfo action)
    {
      // Null when the list itself is null or no id matches; the comparison is ordinal, so ids
      // differing only in case do not match.
      return actionProcessor.Process(new GetNotDisabledActivityAssignments(action.CurrentActivity.Id))
        ?.FirstOrDefault(a => string.Equals(a.Id, action.AssignmentId, System.StringComparison.Ordinal));
    }
  }
}
