/*
 * Typed counterpart of GetTransitionsDataSet that returns TransitionInfo items; it carries the
 * same process id and activity-id array and keeps the array reference instead of a copy.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading
{
    public sealed class GetTransitions : IAction<IEnumerable<TransitionInfo>>
    {
        public GetTransitions(string processId, string[] activityIds)
        {
            this.ProcessId = processId;
            this.ActivityIds = activityIds;
        }

        public string ProcessId {
            get;
        }

        public string[] ActivityIds {
            get; 
        }
    }
}
