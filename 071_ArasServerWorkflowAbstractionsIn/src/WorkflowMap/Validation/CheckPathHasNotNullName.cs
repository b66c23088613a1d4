/*
 * Bool-returning map-validation request with the same shape as its siblings: one immutable
 * workflow map id.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation
{
    public sealed class CheckPathHasNotNullName : IAction<bool>
    {
        public string WorkflowMapId { get; }

        public CheckPathHasNotNullName(string workflowMapId)
        {
            this.WorkflowMapId = workflowMapId;
        }
    }
}
