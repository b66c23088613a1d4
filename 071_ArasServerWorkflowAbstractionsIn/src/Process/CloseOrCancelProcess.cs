/*
 * Immutable request declared as a plain IAction with no result type, pairing a WorkflowProcess
 * with a target state string stored unchecked.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process
{
    public sealed class CloseOrCancelProcess : IAction
    {
        public CloseOrCancelProcess(WorkflowProcess process, string toState)
        {
            this.Process = process;
            this.ToState = toState;
        }

        public WorkflowProcess Process { get; }

        public string ToState { get; }
    }
}
