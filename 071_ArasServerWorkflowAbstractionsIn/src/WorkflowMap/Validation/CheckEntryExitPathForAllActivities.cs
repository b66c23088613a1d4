/*
 * Another bool-returning map-validation request with the same single WorkflowMapId field, stored
 * without checks.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation
{
    public sealed class CheckEntryExitPathForAllActivities : IAction<bool>
    {
        public string WorkflowMapId { get; }

        public CheckEntryExitPathForAllActivities(string workflowMapId)
        {
            this.WorkflowMapId = workflowMapId;
        }
    }
}
