/*
 * Mediator request pairing an activity with a process id; its handler answers with a
 * WorkflowProcessActivity.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class CloneActivity(WorkflowProcessActivity activity, string processId) : IAction<WorkflowProcessActivity>
{
    public WorkflowProcessActivity Activity => activity;

    public string ProcessId => processId;
}
