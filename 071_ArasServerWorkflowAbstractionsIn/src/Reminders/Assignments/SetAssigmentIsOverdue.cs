/*
 * Request with no declared result carrying a single assignment id, stored without checks.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders.Assignments
{
    public sealed class SetAssigmentIsOverdue : IAction
    {
        public string AssignmentId {
            get;
        }

        public SetAssigmentIsOverdue(string assignmentId)
        {
            this.AssignmentId = assignmentId;
        }
    }
}
