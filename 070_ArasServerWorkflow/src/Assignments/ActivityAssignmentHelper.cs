/*
 * Maps one data set record to an ActivityAssignment; voting weight and closed date become strings,
 * or null when absent, and the required and disabled flags default to false.
 */
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;
using Aras.Workflow;

namespace Aras.Server.Workflow.Assignments;

internal static class ActivityAssignmentHelper
{
  internal static ActivityAssignment ParseFromDataSetRecord(IInnovatorDataSet rs)
  {
    return new ActivityAssignment(rs.GetValue<string>("id"),
      rs.GetValue<string>("path"),
      rs.GetValue<string>("related_id"),
      rs.GetValue<string>("locked_by_id"),
      rs["voting_weight", null]?.ToString(),
      rs["closed_on", null]?.ToString(),
      Conversions.ToBoolean(rs["is_required", false]),
      Conversions.ToBoolean(rs["is_disabled", false]));
  }
}
