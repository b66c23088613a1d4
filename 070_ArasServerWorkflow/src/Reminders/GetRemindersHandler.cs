/*
 * Lazily yields one ReminderInfo per row of the reminders data set. Each ReminderInfo is built
 * from the row's dates and counters plus the activity, assignment and process loaded through the
 * action processor. Because Invoke is an iterator, the data set is fetched only when enumeration
 * starts. Each row's three loads run only as that row is reached.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Reminders;
using Aras.Server.Workflow.Abstractions.Internal.Reminders.DataAccess;
using Aras.Workflow;

using System;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Reminders
{
    internal sealed class GetRemindersHandler : IActionHandler<GetReminders, IEnumerable<ReminderInfo>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetRemindersHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public IEnumerable<ReminderInfo> Invoke(GetReminders action)
        {
            IInnovatorDataSet rs = _actionProcessor.Process<IInnovatorDataSet>(
                new GetRemindersDataSet());

            // The cursor moves to the next row only after the consumer asks for the next item. A
            // consumer that stops early leaves the remaining rows unread.
            while (rs.Eof == false)
            {
                yield return CreateReminderInfo(rs);
                rs.MoveNext();
            }
        }

        private ReminderInfo CreateReminderInfo(IInnovatorDataSet rs)
        {
            // Visual Basic conversions are used, so the raw column values are converted with VB
            // rules rather than cast.
            DateTime reminderDate = Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(rs["active_date"]);
            int remindersCount = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(rs["reminder_count"]);
            int remindersSent = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(rs["reminders_sent"]);
            int reminderInterval = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(rs["reminder_interval"]);
            int expectedDuration = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(rs["expected_duration"]);
            // The due date is expected_duration minus the interval times the reminders still left.
            // For example, with duration 10, count 3, sent 1 and interval 2, the offset is 10 -
            // 2*2 = 6, so dueDate is active_date plus 6 days.
            long toReminder = expectedDuration - (remindersCount - remindersSent) * reminderInterval;
            DateTime dueDate = reminderDate.AddDays(toReminder);
            string activityId = rs.GetValue<string>("aid");
            WorkflowProcessActivity activity = _actionProcessor.Process<WorkflowProcessActivity>(
                new GetActivity(activityId));
            string activityAssignmentId = rs.GetValue<string>("aaid");
            ActivityAssignment activityAssignment = _actionProcessor.Process<ActivityAssignment>(
                new GetActivityAssignmentById(activityAssignmentId));
            string processId = rs.GetValue<string>("wpid");
            WorkflowProcess process = _actionProcessor.Process<WorkflowProcess>(
                new GetProcessByProcessId(processId));
            bool isOverdue = Microsoft.VisualBasic.CompilerServices.Conversions.ToBoolean(rs["is_overdue", false]);

            // The overdue date adds the full expected_duration, 10 days in the same example,
            // unlike dueDate, which subtracts the remaining reminder intervals.
            DateTime _overdueDate = reminderDate.AddDays(expectedDuration);
            return new ReminderInfo(
                reminderDate,
                dueDate,
                activity,
                activityAssignmentId,
                activityAssignment,
                process,
                isOverdue,
                _overdueDate,
                remindersSent,
                remindersCount);
        }
    }
}
