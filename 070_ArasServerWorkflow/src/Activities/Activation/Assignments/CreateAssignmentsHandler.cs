using System.Collections.Generic;
using System.Linq;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;
using Aras.Mediator;

namespace Aras.Server.Workflow.Activities.Activation.Assignments
{
  [ActionHandler]
  internal sealed class CreateAssignmentsHandler
    : IActionHandler<CreateAssignments>
  {
    private readonly IActionProcessor _actionProcessor;

    public CreateAssignmentsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(CreateAssignments action)
    {
      CreateAssignments(action.WorkflowProcess, action.Activity, action.AssignmentsToCreate);
    }

    private void CreateAssignments(WorkflowProcess workflowProcess, WorkflowProcessActivity activityThatWeWantToActivate, IEnumerable<CreateAssignmentInfo> assignmentsToCreate)
    {
      // Null means the activity has no assignments at all, so it is escalated to a fallback
      // identity instead.
      if (assignmentsToCreate == null)
      {
        string defaultEscalateToId = _actionProcessor
          .Process(new GetEscalateToIdentityId(activityThatWeWantToActivate, workflowProcess));
        _actionProcessor
          .Process(new EscalateActivity(activityThatWeWantToActivate, workflowProcess, null, true, defaultEscalateToId, false, "100"));
      }
      else
      {
        // Only assignments flagged for all members are split; all other assignments are left as
        // they are.
        foreach (var assignToSplit in assignmentsToCreate.Where(p => p.ForAllMembers))
        {
          _actionProcessor.Process(
            new DivideAssignmentByMembers(activityThatWeWantToActivate.Id, assignToSplit));
        }
      }
    }
  }
}
