/*
 * Lists an activity's assignments that point to special identities, pairing each assignment id
 * (a_id) with its identity name (i_name).
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities.DataAccess;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Activation.Identities
{
  [ActionHandler]
  internal sealed class GetAssignmentsForSpecialIdentitiesHandler
    : IActionHandler<GetAssignmentsForSpecialIdentities, IEnumerable<AssignmentInfo>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetAssignmentsForSpecialIdentitiesHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<AssignmentInfo> Invoke(GetAssignmentsForSpecialIdentities action)
    {
      var rs = _actionProcessor.Process(new GetAssignmentsForSpecialIdentitiesDataSet(action.ActivityId));
      // Null rather than an empty sequence signals that there are no such assignments, and
      // UpdateActivitySpecialAssignments skips all its work on null; otherwise the projection is
      // lazy.
      if (rs.Eof)
        return null;
      return rs.Enumerate()
        .Select(rs =>
          new AssignmentInfo(
            rs.GetValue<string>("a_id"),
            rs.GetValue<string>("i_name")));
    }
  }
}
