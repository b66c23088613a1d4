/*
 * Builds the internal event-argument objects handed to workflow event handlers, one factory method
 * per workflow event. Each method wraps an implementation object, tagged with the matching
 * WorkflowEvent value, in the event's own Internal type. The class keeps no fields, so one shared
 * instance can serve every caller.
 */
using Aras.Workflow;

#nullable enable

namespace Aras.Server.Workflow.Abstractions.Internal
{
  internal sealed class WorkflowEventArgsImplFactory : IWorkflowEventArgsImplFactory
  {
    public OnActivateEventArgsInternal CreateForOnActivate(WorkflowProcessActivity activity)
    {
      return new OnActivateEventArgsInternal(new WorkflowEventArgsImpl(activity, WorkflowEvent.OnActivate));
    }

    public OnAssignEventArgsInternal CreateForOnAssign(WorkflowProcessActivity activity)
    {
      return new OnAssignEventArgsInternal(new WorkflowEventArgsImpl(activity, WorkflowEvent.OnAssign));
    }

    public OnCloseEventArgsInternal CreateForOnClose(WorkflowProcessActivity activity, ActivityAssignment assignment)
    {
      return new OnCloseEventArgsInternal(new OnCloseEventArgsImpl(activity, WorkflowEvent.OnClose, assignment));
    }

    /// <summary>
    /// Only the delegate event carries a delegateTo value; the escalate and refuse methods below
    /// reuse the same implementation type without it.
    /// </summary>
    public OnDelegateEventArgsInternal CreateForOnDelegate(
      WorkflowProcessActivity activity, 
      ActivityAssignment assignment, ActivityAssignment toAssignment,
      string? delegateTo)
    {
      return new OnDelegateEventArgsInternal(new OnDelegateEventArgsImpl(activity, WorkflowEvent.OnDelegate, assignment, toAssignment, delegateTo));
    }

    /// <summary>
    /// Due and remind share one implementation type for an activity plus a single assignment; only
    /// the event tag differs.
    /// </summary>
    public OnDueEventArgsInternal CreateForOnDue(WorkflowProcessActivity activity, ActivityAssignment assignment)
    {
      return new OnDueEventArgsInternal(
        new EventWithPublicAssignementWithNoValidationImpl(activity, WorkflowEvent.OnDue, assignment));
    }

    /// <summary>
    /// Escalation reuses the delegate implementation, passing the current assignment and the new
    /// assignment as the source and target of the hand-over.
    /// </summary>
    public OnEscalateEventArgsInternal CreateForOnEscalate(WorkflowProcessActivity activity, ActivityAssignment currentAssignment,
      ActivityAssignment newAssignment)
    {
      return new OnEscalateEventArgsInternal(
        new OnDelegateEventArgsImpl(activity, WorkflowEvent.OnEscalate, currentAssignment, newAssignment));
    }

    public OnRefuseEventArgsInternal CreateForOnRefuse(WorkflowProcessActivity activity, ActivityAssignment currentAssignment,
      ActivityAssignment newAssignment)
    {
      return new OnRefuseEventArgsInternal(
        new OnDelegateEventArgsImpl(activity, WorkflowEvent.OnRefuse, currentAssignment, newAssignment));
    }

    public OnRemindEventArgsInternal CreateForOnRemind(WorkflowProcessActivity activity, ActivityAssignment assignment)
    {
      return new OnRemindEventArgsInternal(
        new EventWithPublicAssignementWithNoValidationImpl(activity, WorkflowEvent.OnRemind, assignment));
    }

    /// <summary>
    /// The vote implementation gets null for its two middle arguments; only the activity, the
    /// assignment and the candidate paths are supplied.
    /// </summary>
    public OnVoteEventArgsInternal CreateForOnVote(
      WorkflowProcessActivity currentActivity,
      ActivityAssignment currentAssignment,
      WorkflowProcessPath[] pathsToVote)
    {
      return new OnVoteEventArgsInternal(
        new EventWithPathToVoteImpl(currentActivity, WorkflowEvent.OnVote, currentAssignment, null, null, pathsToVote));
    }
  }
}
