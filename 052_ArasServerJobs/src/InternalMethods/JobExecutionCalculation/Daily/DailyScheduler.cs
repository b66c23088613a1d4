/*
 * Computes the next daily run as a time in the job's own timezone. With a previous run it adds
 * ScheduleEvery days to it. On the first run it keeps the start if that is still ahead of the
 * current local time, otherwise start plus ScheduleEvery days; e.g. a past start of 1 Jan 09:00
 * with ScheduleEvery 2 gives 3 Jan 09:00.
 */
using Aras.Server.Jobs.InternalMethods.Models;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Daily;

internal class DailyScheduler: IDailyScheduler
{
    public DateTime GetNextDailyExecutionDate(ScheduledJobItem jobItem, DateTime? previousScheduledExecution)
    {
        // The internal overload takes utcNow as a parameter instead of reading the clock itself.
        return GetNextDailyExecutionDate(jobItem, previousScheduledExecution, DateTime.UtcNow);
    }

    internal static DateTime GetNextDailyExecutionDate(ScheduledJobItem jobItem, DateTime? previousScheduledExecution, DateTime utcNow)
    {
        DateTime scheduledExecutionDate = default;

        if (previousScheduledExecution is not null)
        {
            scheduledExecutionDate = previousScheduledExecution.Value.AddDays(jobItem.ScheduleEvery);
        }
        else
        {
            // utcNow is shifted into the job's timezone so it compares against
            // StartScheduleOnDateTime, which is held as local time in that zone.
            DateTime utcDateTime = DateTimeFormatter.ConvertDateTimeFromUtcWithTimezone(utcNow, jobItem.Timezone);
            if (jobItem.StartScheduleOnDateTime > utcDateTime)
            {
                scheduledExecutionDate = jobItem.StartScheduleOnDateTime;
            }
            else
            {
                scheduledExecutionDate = jobItem.StartScheduleOnDateTime.AddDays(jobItem.ScheduleEvery);
            }
        }

        return scheduledExecutionDate;
    }
}
