/*
 * Escalates an overdue activity in three steps. It resolves the escalation target and adds a new
 * assignment for that identity while acting as the Workflow Manager identity. It then runs the
 * activity's escalate event handling with the original and the new assignment.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Identities;
using Aras.Server.Security;
using Aras.Workflow;
using System;

namespace Aras.Server.Workflow.Activities.Escalation
{
  internal sealed class EscalateActivityHandler : IActionHandler<EscalateActivity>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;
    private readonly ISecurityPermissions _secPermissions;

    public EscalateActivityHandler(
      IActionProcessor actionProcessor,
      IWorkflowEventArgsImplFactory eventArgsImplFactory,
      ISecurityPermissions secPermissions)
    {
      _actionProcessor = actionProcessor;
      _eventArgsImplFactory = eventArgsImplFactory;
      _secPermissions = secPermissions;
    }

    public void Invoke(EscalateActivity action)
    {
      EscalateActivity(action.Activity, action.WorkflowProcess, action.ActivityAssignment, action.IgnoreActivityState, action.EscalateTo, action.IsRequired, action.VotingWeight);
    }

    private void EscalateActivity(
      WorkflowProcessActivity activity,
      WorkflowProcess workflowProcess,
      ActivityAssignment activityAssignment,
      bool ignoreActivityState,
      string escalateTo,
      bool isRequired,
      string votingWeight)
    {
      // A null target throws before any lookup is made.
      if (escalateTo == null)
        throw new ArgumentNullException(nameof(escalateTo));
      // The Creator, Owner and Manager placeholders are replaced with the matching identity of the
      // process source item. Any other value passes through unchanged, and the comparison is
      // ordinal and so case-sensitive.
      var specialIdentities = _actionProcessor.Process(new GetSourceItemSpecialIdentities(workflowProcess.Id));
      if (string.Equals(escalateTo, SysIdentities.Creator, StringComparison.Ordinal))
        escalateTo = specialIdentities.Creator;
      else if (string.Equals(escalateTo, SysIdentities.Owner, StringComparison.Ordinal))
        escalateTo = specialIdentities.Owner;
      else if (string.Equals(escalateTo, SysIdentities.Manager, StringComparison.Ordinal))
        escalateTo = specialIdentities.Manager;

      ActivityAssignment escalateAssignment;
      var identity = Identity.GetByName("Workflow Manager");


      // The raised permissions apply only to the assignment insert. Disposing the grant at the end
      // of the using block drops them before events and emails run.
      using (_secPermissions.GrantIdentity(identity))
      {
        // The new assignment takes the given voting weight and required flag. The other arguments
        // are passed as null and "0" as they stand.
        escalateAssignment = _actionProcessor.Process(new AddActivityAssignment(
            activity.Id,
            escalateTo,
            null,
            votingWeight,
            isRequired,
            "0"
            ));
      }

      // The OnEscalate event arguments are built from the activity, the original assignment and
      // the new one. ignoreActivityState is forwarded unchanged.
      _actionProcessor.Process(new ExecuteActivityMethodsPromotionsAndSendEmail(
        workflowProcess,
        _eventArgsImplFactory.CreateForOnEscalate(activity, activityAssignment, escalateAssignment),
        ignoreActivityState
        ));
    }
  }
}
