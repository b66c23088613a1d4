/*
 * Mediator action carrying one workflow process activity to activate; it returns no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class ActivateActivity(WorkflowProcessActivity activity) : IAction
{
    public WorkflowProcessActivity Activity => activity;
}
