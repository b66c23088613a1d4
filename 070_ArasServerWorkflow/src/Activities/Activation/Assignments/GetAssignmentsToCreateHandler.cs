/*
 * Reads the assignments to be created for an activity from a data set and maps each row to a
 * CreateAssignmentInfo. It returns null when the data set has no rows.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.DataAccess;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.Activities.Activation.Assignments
{
  [ActionHandler]
  internal sealed class GetAssignmentsToCreateHandler
    : IActionHandler<GetAssignmentsToCreate, IEnumerable<CreateAssignmentInfo>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetAssignmentsToCreateHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<CreateAssignmentInfo> Invoke(GetAssignmentsToCreate action)
    {
      var rs = _actionProcessor.Process(new GetCreateActivityAssigmentsDataSet(action.ActivityId));
      if (rs.Eof)
        return null;
      // The Select is lazy: each row is read only when the caller enumerates, and
      // CreateAssignmentsHandler enumerates this result twice.
      return rs.Enumerate().Select(ReadAssignmentInfo);
    }

    private static CreateAssignmentInfo ReadAssignmentInfo(IInnovatorDataSet irs)
    {
      // This flag decides whether CreateAssignmentsHandler later sends the assignment to
      // DivideAssignmentByMembers to be split per member.
      bool forAllMembers = Conversions.ToBoolean(irs["FOR_ALL_MEMBERS", false]);
      string assignmentId = irs.GetValue<string>("id");
      var votingWeight = Conversions.ToInteger(irs["voting_weight"]);
      // A missing escalate_to becomes an empty string, so the field is never null.
      string escalateTo = irs.GetValue<string>("escalate_to") ?? string.Empty;
      string relatedId = irs.GetValue<string>("related_id");
      return new CreateAssignmentInfo(assignmentId, escalateTo, relatedId, forAllMembers, votingWeight);
    }
  }
}
