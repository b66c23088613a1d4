/*
 * Immutable bundle describing one reminder candidate: its dates, activity and assignment, owning
 * process, overdue flag and two counters. It is built in a single ten-argument constructor call.
 * GetReminders is declared to yield these, and both CheckAnd…IfRequired requests carry one.
 */
using System;

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders
{

    public sealed class ReminderInfo
    {
        public ReminderInfo(DateTime activeDate, DateTime reminderDate, WorkflowProcessActivity activity, string assignmentId, Aras.Workflow.ActivityAssignment assignment, WorkflowProcess currentProcess, bool isOverdue, DateTime dueDate, int remindersSent, int remindersCount)
        {
            this.ActiveDate = activeDate;
            this.ReminderDate = reminderDate;
            this.Activity = activity;
            this.AssignmentId = assignmentId;
            this.Assignment = assignment;
            this.CurrentProcess = currentProcess;
            this.IsOverdue = isOverdue;
            this.DueDate = dueDate;
            this.RemindersSent = remindersSent;
            this.RemindersCount = remindersCount;
        }

        public DateTime ActiveDate { get; }

        public DateTime ReminderDate { get; }

        public WorkflowProcessActivity Activity { get; }

        /// <summary>
        /// Stored separately from Assignment, so the id is still available when the assignment
        /// object is null.
        /// </summary>
        public string AssignmentId { get; }

        public Aras.Workflow.ActivityAssignment Assignment { get; }

        public WorkflowProcess CurrentProcess { get; }

        public bool IsOverdue { get; }

        public DateTime DueDate { get; }

        public int RemindersSent { get; }

        public int RemindersCount { get; }
    }
}
