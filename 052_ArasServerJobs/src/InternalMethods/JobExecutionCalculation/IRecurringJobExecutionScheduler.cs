/*
 * Declares one calculation per recurrence kind, each taking the job item and its previous
 * scheduled run, which may be null. Unlike the per-kind scheduler interfaces, these results are
 * nullable, so callers must handle a missing next run.
 */
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation;

internal interface IRecurringJobExecutionScheduler
{
	DateTime? CalculateNextOneTimeExecution(ScheduledJobItem jobItem, DateTime? previousScheduledExecution);
	DateTime? CalculateNextDailyExecution(ScheduledJobItem jobItem, DateTime? previousScheduledExecution);
	DateTime? CalculateNextWeeklyExecution(RecurringWeeklyJobItem jobItem, DateTime? previousScheduledExecution);

	DateTime? CalculateNextMonthlyNumberedDayExecution(RecurringMonthlyNumberedOnDayJobItem jobItem,
		DateTime? previousScheduledExecution);

	DateTime? CalculateNextMonthlyRelativeDayExecution(RecurringMonthlyRelativeDayJobItem jobItem,
		DateTime? previousScheduledExecution);
}
