/*
 * Companion request carrying the same single ReminderInfo, including RemindersSent and
 * RemindersCount, with no declared result.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders
{
    public sealed class CheckAndSendReminderIfRequired : IAction
    {
        public ReminderInfo Reminder {
            get;
        }

        public CheckAndSendReminderIfRequired(ReminderInfo reminder)
        {
            this.Reminder = reminder;
        }
    }
}
