/*
 * Totals voting weight per path across a set of assignments; assignments with no path are skipped.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Assignments;

internal sealed class CalculateVoteTallyHandler : IActionHandler<CalculateVoteTally, Dictionary<string, short>>
{
  public Dictionary<string, short> Invoke(CalculateVoteTally action)
  {
    var result = new Dictionary<string, short>();

    foreach (var assignment in action.ActivityAssignments)
    {
      // A missing weight counts as 100. For example, two assignments on path P with weights null
      // and "50" give P a tally of 150.
      short votingWeight = assignment.VotingWeight != null ? Conversions.ToShort(assignment.VotingWeight) : (short)100;
      if (assignment.Path != null)
      {
        string pathId = assignment.Path;
        if (!result.ContainsKey(pathId))
        {
          result[pathId] = votingWeight;
        }
        else
        {
          result[pathId] = Conversions.ToShort((object)(result[pathId] + votingWeight));
        }
      }
    }

    return result;
  }
}
