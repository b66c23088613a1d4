/*
 * Computes a job's next weekly run date from its previous scheduled run, if any.
 */
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Weekly;

internal interface IWeeklyScheduler
{
	DateTime GetNextWeeklyExecutionDate(RecurringWeeklyJobItem jobItem, DateTime? previousScheduledExecution);
}
