/*
 * Request for one process's activities as ActivityInfo items, keyed only by a process id that is
 * stored without checks.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading
{
    public sealed class GetActivities : IAction<IEnumerable<ActivityInfo>>
    {
        public GetActivities(string processId)
        {
            this.ProcessId = processId;
        }

        public string ProcessId {
            get;
        }
    }
}
