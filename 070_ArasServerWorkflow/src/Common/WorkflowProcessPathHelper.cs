/*
 * Maps a data set record of a workflow process path into either a WorkflowProcessPath or a
 * PathValidationWrap. Both readers take the same seven columns in the same order, so a column
 * change must be made in both.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;
using Aras.Workflow;

namespace Aras.Server.Workflow.Common;

internal static class WorkflowProcessPathHelper
{
  internal static WorkflowProcessPath ParseFromDataSetRecord(IInnovatorDataSet rs)
  {
    return new WorkflowProcessPath(rs.GetValue<string>("id"),
      rs.GetValue<string>("name"),
      rs.GetValue<string>("source_id"),
      rs.GetValue<string>("related_id"),
      Conversions.ToBoolean(rs["is_default", false]),
      Conversions.ToBoolean(rs["is_complete", false]),
      Conversions.ToBoolean(rs["is_override", false]));
  }

  internal static PathValidationWrap ParseFromDataSetRecordAndWrapForValidation(IInnovatorDataSet rs)
  {
    return new PathValidationWrap(rs.GetValue<string>("id"),
      rs.GetValue<string>("name"),
      rs.GetValue<string>("source_id"),
      rs.GetValue<string>("related_id"),
      Conversions.ToBoolean(rs["is_default", false]),
      Conversions.ToBoolean(rs["is_complete", false]),
      Conversions.ToBoolean(rs["is_override", false]));
  }
}
