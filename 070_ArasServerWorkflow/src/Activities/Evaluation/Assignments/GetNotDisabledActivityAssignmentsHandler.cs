/*
 * Streams the assignments that the not-disabled data set returns for an activity, parsing each
 * record into an ActivityAssignment.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments.DataAccess;
using Aras.Server.Workflow.Assignments;
using Aras.Workflow;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Activities.Evaluation.Assignments
{
  internal sealed class GetNotDisabledActivityAssignmentsHandler : IActionHandler<GetNotDisabledActivityAssignments, IEnumerable<ActivityAssignment>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetNotDisabledActivityAssignmentsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<ActivityAssignment> Invoke(GetNotDisabledActivityAssignments action)
    {
      // Because the method is an iterator, the query runs on first enumeration, not when Invoke is
      // called.
      var rs = _actionProcessor.Process(new GetNotDisabledActivityAssignmentsDataSet(action.ActivityId));
      while (!rs.Eof)
      {
        // Each record is parsed before MoveNext, so the parser sees the current row.
        yield return ActivityAssignmentHelper.ParseFromDataSetRecord(rs);
        rs.MoveNext();
      }
    }
  }
}
