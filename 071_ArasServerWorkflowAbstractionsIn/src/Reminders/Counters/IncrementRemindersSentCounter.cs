/*
 * Request with no declared result naming one assignment by id; it holds no count value, only the
 * id.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders.Counters
{
    public sealed class IncrementRemindersSentCounter : IAction
    {
        public string AssignmentId { get; }

        public IncrementRemindersSentCounter(string assignmentId)
        {
            this.AssignmentId = assignmentId;
        }
    }
}
