/*
 * Sends one reminder for an assignment when its reminder date has been reached and fewer reminders
 * have been sent than allowed. The activity's on-remind methods, promotions and email run through
 * the action processor. After that the assignment's sent counter is raised by one.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Reminders;
using Aras.Server.Workflow.Abstractions.Internal.Reminders.Counters;

using System;

namespace Aras.Server.Workflow.Reminders
{
    internal sealed class CheckAndSendReminderIfRequiredHandler : IActionHandler<CheckAndSendReminderIfRequired>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;

        public CheckAndSendReminderIfRequiredHandler(
            IActionProcessor actionProcessor,
            IWorkflowEventArgsImplFactory eventArgsImplFactory)
        {
            _actionProcessor = actionProcessor;
            _eventArgsImplFactory = eventArgsImplFactory;
        }

        public void Invoke(CheckAndSendReminderIfRequired action)
        {
            ReminderInfo reminder = action.Reminder;

            // Using <= 0 means a reminder date of today also qualifies. The counter check bounds
            // the sends: with RemindersCount 3 and RemindersSent 2, one more is sent, the counter
            // reaches 3, and later checks skip.
            if ((DateTimeHelper.DateDiffInDays(DateTime.UtcNow.Date, reminder.ReminderDate) <= 0)
                && (reminder.RemindersSent < reminder.RemindersCount))
            {
                // Only InnovatorServerException is swallowed, so the counter still moves on. Any
                // other exception escapes and leaves the counter unchanged.
                try
                {
                    _actionProcessor.Process(
                        new ExecuteActivityMethodsPromotionsAndSendEmail(
                            reminder.CurrentProcess,
                            _eventArgsImplFactory.CreateForOnRemind(reminder.Activity, reminder.Assignment),
                            ignoreActivityState: false));
                }
                catch (InnovatorServerException)
                {
                    /*reminder hasn't sent because of exception 
                    and can't be send (for example it's "user not found" exception)*/
                }
                // The counter goes up whether or not the send succeeded, so a reminder that keeps
                // failing is still limited by RemindersCount.
                _actionProcessor.Process(
                    new IncrementRemindersSentCounter(reminder.AssignmentId));
            }
        }
    }
}
