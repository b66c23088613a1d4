/*
 * Computes a job's next monthly run on a numbered day from its previous scheduled run.
 */
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyNumberedDay;

internal interface IMonthlyNumberedDayScheduler
{
	DateTime GetNextMonthlyNumberedDayDate(RecurringMonthlyNumberedOnDayJobItem jobItem, DateTime? previousScheduledExecution);
}
