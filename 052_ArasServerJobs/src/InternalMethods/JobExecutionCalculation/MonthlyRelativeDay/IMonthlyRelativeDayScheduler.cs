/*
 * Computes a job's next monthly run on a relative day from its previous scheduled run.
 */
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyRelativeDay;

internal interface IMonthlyRelativeDayScheduler
{
	DateTime GetNextMonthlyRelativeDayDate(RecurringMonthlyRelativeDayJobItem jobItem, DateTime? previousScheduledExecution);
}
