/*
 * Maps the rows of the assigned-activities query into AssignedActivityInfo records for the
 * in-basket.
 */
using System.Collections.Generic;
using System.Linq;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Activities
{
  internal sealed class GetAssignedActivitiesInfoHandler : IActionHandler<GetAssignedActivitiesInfo, IEnumerable<AssignedActivityInfo>?>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetAssignedActivitiesInfoHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<AssignedActivityInfo>? Invoke(GetAssignedActivitiesInfo action)
    {
      var rs = _actionProcessor.Process(new GetAssignedActivitiesDataSet(action.UserId, action.InBasketViewMode, action.Optimized));
      // An empty result gives null, not an empty sequence, so callers must check for null.
      if (rs.Eof)
      {
        return null;
      }

      // Select is deferred, so rows are mapped only when the caller enumerates the result.
      return rs.Enumerate().Select(rs => new AssignedActivityInfo
      (
        rs.GetValue<string>("actid"),
        rs.GetValue<string>("itemtypeid"),
        rs.GetValue<string>("itemid"),
        rs.GetValue<string>("itemname"),
        action.Optimized ? null : rs.GetValue<string>("icon"),
        rs.GetValue<string>("assignee_keyed_name"),
        rs.GetValue<string>("assignmentID"),
        rs.GetValue<string>("wflid"),
        rs.GetValue<string>("wflname"),
        rs.GetValue<string>("aa_locked_by_id"),
        action.Optimized ? null : rs.GetValue<string?>("aa_locked_by_kn")
      ));
    }
  }
}
