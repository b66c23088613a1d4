/*
 * Immutable action message holding one workflow process activity, stored exactly as passed with no
 * null check.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

using Aras.Mediator;

public sealed class ActivateAutoActivity : IAction
{
    public WorkflowProcessActivity Activity { get; }

    public ActivateAutoActivity(WorkflowProcessActivity activity)
    {
        Activity = activity;
    }
}
