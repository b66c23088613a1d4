/*
 * Computes a job's next daily run date from its previous scheduled run, which may be null.
 */
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Daily;

internal interface IDailyScheduler
{
	DateTime GetNextDailyExecutionDate(ScheduledJobItem jobItem, DateTime? previousScheduledExecution);
}
