/*
 * Map-validation request keyed by one workflow map id and declared to return a bool; the request
 * holds no checking logic.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation
{
    public sealed class CheckAllPathesConnectActivitiesInSameWorkflow : IAction<bool>
    {
        public string WorkflowMapId { get; }

        public CheckAllPathesConnectActivitiesInSameWorkflow(string workflowMapId)
        {
            this.WorkflowMapId = workflowMapId;
        }
    }
}
