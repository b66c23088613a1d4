/*
 * Turns each row of the escalation data set into an EscalationInfo, loading the owning process and
 * choosing whom to escalate to. Iteration is lazy, so rows are read and processes fetched only as
 * the caller enumerates.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation.DataAccess;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Activities.Escalation
{
  internal sealed class GetEscalationsHandler : IActionHandler<GetEscalations, IEnumerable<EscalationInfo>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetEscalationsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<EscalationInfo> Invoke(GetEscalations action)
    {
      var rs = _actionProcessor.Process(new GetEscalationsDataSet());
      while (!rs.Eof)
      {
        yield return CreateEscalationInfo(rs);
        // MoveNext runs after the yield, so the caller receives the current row before the cursor
        // advances.
        rs.MoveNext();
      }
    }

    private EscalationInfo CreateEscalationInfo(Aras.Server.Core.Abstractions.Internal.IInnovatorDataSet rs)
    {
      var activityId = rs.GetValue<string>("aid");
      var assignmentId = rs.GetValue<string>("aaid");
      // Voting weight is read through the indexer with an empty-string fallback and then converted
      // with ToString.
      var votingWeight = rs["AssignmentVotingWeight", string.Empty]?.ToString();
      var processId = rs.GetValue<string>("processId");
      var process = _actionProcessor.Process(new GetProcessByProcessId(processId));
      var createdById = rs.GetValue<string>("processCreatedById");
      string escalateTo;
      // Targets are taken in this order: the assignment's escalate_to, the activity's escalate_to,
      // the process owner, then the alias identity of the process creator. For example, a row with
      // no assignment target but an activity target uses the activity's.
      if (!rs.IsNull("AssignmentEscalate"))
        escalateTo = rs.GetValue<string>("AssignmentEscalate");
      else if (!rs.IsNull("ActivityEscalate"))
        escalateTo = rs.GetValue<string>("ActivityEscalate");
      else if (!rs.IsNull("processOwner"))
        escalateTo = rs.GetValue<string>("processOwner");
      else
        escalateTo = _actionProcessor.Process(new Server.Workflow.Abstractions.Internal.Identities.GetAliasRelatedId(createdById));

      return new EscalationInfo(activityId, assignmentId, votingWeight, processId, process, createdById, escalateTo);
    }
  }
}
