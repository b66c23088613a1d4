/*
 * Request returning a string for a process creator id, the same kind of value that the Report
 * WorkflowProcess holds in CreatedById.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class GetProcessCreatorAlias : IAction<string>
    {
        public GetProcessCreatorAlias(string processCreatorId)
        {
            this.ProcessCreatorId = processCreatorId;
        }

        public string ProcessCreatorId {
            get;
        }
    }
}
