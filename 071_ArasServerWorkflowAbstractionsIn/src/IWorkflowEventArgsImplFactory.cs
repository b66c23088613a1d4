/*
 * Declares a factory with one creation method per workflow event, from OnActivate through OnVote.
 * Each method takes the activity the event concerns and returns that event's own internal
 * event-args type; all but OnActivate and OnAssign also take the assignment or assignments
 * involved.
 */
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    public interface IWorkflowEventArgsImplFactory
    {
        OnActivateEventArgsInternal CreateForOnActivate(WorkflowProcessActivity activity);

        OnAssignEventArgsInternal CreateForOnAssign(WorkflowProcessActivity activity);

        OnCloseEventArgsInternal CreateForOnClose(WorkflowProcessActivity activity, ActivityAssignment assignment);

        /// <summary>
        /// Needs the assignment being delegated, the assignment it moves to, and the delegateTo
        /// string.
        /// </summary>
        OnDelegateEventArgsInternal CreateForOnDelegate(
            WorkflowProcessActivity activity,
            ActivityAssignment assignment,
            ActivityAssignment toAssignment,
            string delegateTo);

        OnDueEventArgsInternal CreateForOnDue(WorkflowProcessActivity activity, ActivityAssignment assignment);

        /// <summary>
        /// Takes both the current assignment and the new assignment that replaces it.
        /// </summary>
        OnEscalateEventArgsInternal CreateForOnEscalate(
            WorkflowProcessActivity activity,
            ActivityAssignment currentAssignment,
            ActivityAssignment newAssignment);

        OnRefuseEventArgsInternal CreateForOnRefuse(
            WorkflowProcessActivity activity,
            ActivityAssignment currentAssignment,
            ActivityAssignment newAssignment);

        OnRemindEventArgsInternal CreateForOnRemind(WorkflowProcessActivity activity, ActivityAssignment assignment);

        /// <summary>
        /// Takes the array of paths that can be voted on.
        /// </summary>
        OnVoteEventArgsInternal CreateForOnVote(
            WorkflowProcessActivity currentActivity,
            ActivityAssignment currentAssignment,
            WorkflowProcessPath[] pathsToVote);
    }
}
