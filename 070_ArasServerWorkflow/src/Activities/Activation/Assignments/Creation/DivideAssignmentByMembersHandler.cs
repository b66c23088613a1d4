/*
 * Replaces one assignment to a group identity with one assignment for each member of that
 * identity. Each member assignment gets an equal, rounded-up share of the voting weight, and the
 * original assignment is disabled afterwards.
 */
using System.Linq;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation.Identities;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Mediator;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.Activities.Activation.Assignments.Creation
{
  [ActionHandler]
  internal sealed class DivideAssignmentByMembersHandler
    : IActionHandler<DivideAssignmentByMembers>
  {
    private readonly IActionProcessor _actionProcessor;

    public DivideAssignmentByMembersHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(DivideAssignmentByMembers action)
    {
      var assignmentToSplit = action.AssignmentToSplit;
      // A null result, which GetIdentityMembersIds returns when the identity has no member rows,
      // leaves the assignment untouched.
      var members = _actionProcessor.Process(new GetIdentityMembersIds(assignmentToSplit.RelatedId));
      if (members != null)
      {
        int votingWeight = assignmentToSplit.VotingWeight;
        var memberArray = members.ToArray();
        int membersCount = memberArray.Length;
        // This is integer ceiling division: weight 100 with 3 members gives 33 + 1 = 34 each, so
        // the shares can add up to more than the original, while weight 90 with 3 members gives
        // exactly 30.
        int csValue = votingWeight % membersCount == 0
          ? votingWeight / membersCount
          : votingWeight / membersCount + 1;
        foreach (string memberId in memberArray)
        {
          _actionProcessor
            .Process(
              new AddActivityAssignment(
                action.ActivityId,
                memberId,
                assignmentToSplit.EscalateTo,
                Conversions.ToString(csValue),
                false,
                null));
        }
        // The original is disabled only after every member assignment has been added.
        _actionProcessor.Process(
          new DisableAssignment(assignmentToSplit.Id));
      }
    }
  }
}
