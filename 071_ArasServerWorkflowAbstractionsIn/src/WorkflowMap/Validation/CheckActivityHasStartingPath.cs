/*
 * Map-validation request returning a bool, keyed by a single activity id rather than the workflow
 * map id its siblings use.
 */
using Aras.Mediator; // For IAction

namespace Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation
{
    public sealed class CheckActivityHasStartingPath : IAction<bool>
    {
        public string StartingActivityId { get; }

        public CheckActivityHasStartingPath(string startingActivityId)
        {
            this.StartingActivityId = startingActivityId;
        }
    }
}
