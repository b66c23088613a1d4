/*
 * Request with no declared result that wraps one ReminderInfo; every input, such as DueDate and
 * IsOverdue, travels inside that object.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders
{
    public sealed class CheckAndOverdueReminderIfRequired : IAction
    {
        public ReminderInfo Reminder {
            get;
        }

        public CheckAndOverdueReminderIfRequired(ReminderInfo reminder)
        {
            this.Reminder = reminder;
        }
    }
}
