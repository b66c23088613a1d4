/*
 * Computes the next run of a job that fires on a fixed day number each month, in the job's
 * timezone. The day number is clamped to the month's length, so day 31 lands on 30 April or the
 * last day of February. A previous run advances by ScheduleEvery months and is re-clamped. On the
 * first run it picks this month's target day, or the one ScheduleEvery months later when the start
 * has already passed it.
 */
using Aras.Server.Jobs.InternalMethods.Models;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyNumberedDay;

internal class MonthlyNumberedDayScheduler: IMonthlyNumberedDayScheduler
{
    public DateTime GetNextMonthlyNumberedDayDate(RecurringMonthlyNumberedOnDayJobItem jobItem, DateTime? previousScheduledExecution)
    {
        return GetNextMonthlyNumberedDayDate(jobItem, previousScheduledExecution, DateTime.UtcNow);
    }

    internal static DateTime GetNextMonthlyNumberedDayDate(RecurringMonthlyNumberedOnDayJobItem jobItem, DateTime? previousScheduledExecution, DateTime utcNow)
    {
        DateTime scheduledExecutionDate;
        if (previousScheduledExecution is null)
        {
            DateTime executionDate = jobItem.StartScheduleOnDateTime;
            int executionNumberedDay = GetJobDayNumberForGivenDate(executionDate, jobItem);
            // Start is past the target day: e.g. start 20 March, target 10, every 1 month builds
            // 10 March, then moves to 10 April.
            if (executionDate.Day > executionNumberedDay)
            {
                executionDate = GetExecutionDateTimeWithMonthDaysCount(executionDate, jobItem);
                
                scheduledExecutionDate = GetExecutionDateTimeWithMonthDaysCount(executionDate.AddMonths(jobItem.ScheduleEvery), jobItem);
            }
            else if (executionDate.Day == executionNumberedDay)
            {
                // Start sits exactly on the target day: it is kept only while still ahead of local
                // now, otherwise the next interval's target day is used.
                DateTime utcDateTime = DateTimeFormatter.ConvertDateTimeFromUtcWithTimezone(utcNow, jobItem.Timezone);
                if (executionDate > utcDateTime)
                {
                    scheduledExecutionDate = executionDate;
                }
                else
                {
                    scheduledExecutionDate = GetExecutionDateTimeWithMonthDaysCount(GetExecutionDateTimeWithMonthDaysCount(executionDate, jobItem).AddMonths(jobItem.ScheduleEvery), jobItem);
                }
            }
            else
            {
                // Start is before the target day, e.g. start 5 March with target 10 gives 10
                // March; no comparison with now is made here.
                scheduledExecutionDate = GetExecutionDateTimeWithMonthDaysCount(executionDate, jobItem);
            }
        }
        else
        {
            DateTime executionDate = previousScheduledExecution.Value;
            // AddMonths clamps first and the helper restores the target: a clamped 28 Feb plus one
            // month is 28 Mar, then min(31, 31) gives 31 Mar.
            scheduledExecutionDate = GetExecutionDateTimeWithMonthDaysCount(executionDate.AddMonths(jobItem.ScheduleEvery), jobItem);
        }

        return scheduledExecutionDate;
    }

    private static DateTime GetExecutionDateTimeWithMonthDaysCount(DateTime date, RecurringMonthlyNumberedOnDayJobItem jobItem)
    {
        int executionDay = GetJobDayNumberForGivenDate(date, jobItem);
        // Keeps hour, minute and second; milliseconds become zero and Kind becomes Unspecified.
        return new DateTime(date.Year, date.Month, executionDay, date.Hour, date.Minute, date.Second);
    }

    private static int GetJobDayNumberForGivenDate(DateTime date, RecurringMonthlyNumberedOnDayJobItem jobItem)
    {
        var daysCountOfGivenDateMonth = DateTime.DaysInMonth(date.Year, date.Month);
        
        return Math.Min(jobItem.MonthlyNumberedOnDayNumber, daysCountOfGivenDateMonth);
    }
}
