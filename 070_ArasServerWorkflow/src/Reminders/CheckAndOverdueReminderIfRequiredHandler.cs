/*
 * Marks a reminder's assignment overdue once its due date is past. First the activity's on-due
 * methods, promotions and email are run for the current process. Then the assignment is flagged
 * overdue, and that flag stops the block from running again for the same reminder.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Reminders;
using Aras.Server.Workflow.Abstractions.Internal.Reminders.Assignments;

using System;

namespace Aras.Server.Workflow.Reminders
{
    internal sealed class CheckAndOverdueReminderIfRequiredHandler : IActionHandler<CheckAndOverdueReminderIfRequired>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;

        public CheckAndOverdueReminderIfRequiredHandler(
            IActionProcessor actionProcessor,
            IWorkflowEventArgsImplFactory eventArgsImplFactory)
        {
            _actionProcessor = actionProcessor;
            _eventArgsImplFactory = eventArgsImplFactory;
        }

        public void Invoke(CheckAndOverdueReminderIfRequired action)
        {
            ReminderInfo reminder = action.Reminder;

            // Both conditions must hold: the day difference from today's UTC date to DueDate is
            // negative, and the reminder is not yet flagged overdue.
            if ((DateTimeHelper.DateDiffInDays(DateTime.UtcNow.Date, reminder.DueDate) < 0) && (reminder.IsOverdue == false))
            {
                _actionProcessor.Process(
                    new ExecuteActivityMethodsPromotionsAndSendEmail(
                        reminder.CurrentProcess,
                        _eventArgsImplFactory.CreateForOnDue(reminder.Activity, reminder.Assignment),
                        ignoreActivityState: false));

                // The flag is set after the on-due step. If that step throws, the flag stays unset
                // and a later check can run the step again.
                _actionProcessor.Process(new SetAssigmentIsOverdue(reminder.AssignmentId));
            }
        }
    }
}
