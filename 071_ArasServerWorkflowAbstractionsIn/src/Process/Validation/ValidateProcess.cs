/*
 * Request with no declared result that pairs a WorkflowProcess with the state it is expected to be
 * in; both are stored as given and never compared here.
 */
using Aras.Mediator; // Required for IAction

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Validation
{
    public sealed class ValidateProcess : IAction
    {
        public WorkflowProcess Process {
            get;
        }

        public string ExpectedState {
            get;
        }

        public ValidateProcess(WorkflowProcess process, string expectedState)
        {
            this.Process = process;
            this.ExpectedState = expectedState;
        }
    }
}
