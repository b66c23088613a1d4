/*
 * Computes the next run of a job set to an Nth or last weekday of the month, such as the second
 * Tuesday. The base is the previous run or, for the first run, the start date. First to Fourth go
 * through ScheduleOn, Last through ScheduleOnLast, and any other DayOn throws. The time of day is
 * carried over from the base date.
 */
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyRelativeDay;

internal class MonthlyRelativeDayScheduler : IMonthlyRelativeDayScheduler
{
    public DateTime GetNextMonthlyRelativeDayDate(RecurringMonthlyRelativeDayJobItem jobItem, DateTime? previousScheduledExecution)
    {    
        DateTime baseDate = previousScheduledExecution ?? jobItem.StartScheduleOnDateTime;

        // DayOn is matched as an exact, case-sensitive string.
        return jobItem.DayOn switch
        {
            "First" => ScheduleOn(baseDate, jobItem.DayOfWeek, 1, jobItem.ScheduleEvery),
            "Second" => ScheduleOn(baseDate, jobItem.DayOfWeek, 2, jobItem.ScheduleEvery),
            "Third" => ScheduleOn(baseDate, jobItem.DayOfWeek, 3, jobItem.ScheduleEvery),
            "Fourth" => ScheduleOn(baseDate, jobItem.DayOfWeek, 4, jobItem.ScheduleEvery),
            "Last" => ScheduleOnLast(jobItem.StartScheduleOnDateTime, previousScheduledExecution, jobItem.DayOfWeek,
                jobItem.ScheduleEvery),
            _ => throw new ArgumentOutOfRangeException(nameof(jobItem), "Not expected 'DayOn' value: " + jobItem.DayOn)
        };
    }

    private static DateTime ScheduleOn(DateTime baseDate, DayOfWeek day, int scheduleOn, int scheduleFrequency)
    {
        DateTime result = GetScheduledOnDate(baseDate, day, scheduleOn);

        // If the base month's target is not after the base, search again from the 1st of the base
        // month plus scheduleFrequency months; starting from day 1 avoids AddMonths clamping. E.g.
        // base Tue 9 Jan 2024 (second Tuesday) equals the result, so February is searched, giving
        // 13 Feb 2024.
        if (baseDate >= result)
        {
            var withFirstMonthDayDate = new DateTime(baseDate.Year, baseDate.Month, 1, baseDate.Hour, baseDate.Minute,
                baseDate.Second);
            result = GetScheduledOnDate(withFirstMonthDayDate.AddMonths(scheduleFrequency), day, scheduleOn);
        }

        return result;
    }

    private static DateTime GetScheduledOnDate(DateTime currentDate, DayOfWeek day, int scheduleOn)
    {
        int daysInMonth = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
        var repetitions = 0;
        DateTime dateTime = default;
        // Counts matching weekdays from day 1 and stops at the scheduleOn-th; every month has at
        // least four of each weekday, so values 1 to 4 are always found.
        for (var number = 1; number <= daysInMonth; number++)
        {
            var date = new DateTime(currentDate.Year, currentDate.Month, number, currentDate.Hour, currentDate.Minute, currentDate.Second);
            if (date.DayOfWeek == day)
            {
                repetitions++;
                dateTime = date;
            }

            if (repetitions == scheduleOn)
            {
                break;
            }
        }

        return dateTime;
    }

    private static DateTime ScheduleOnLast(DateTime currentDate, DateTime? previousSchedutedExecution,
        DayOfWeek day, int scheduleFrequency)
    {
        DateTime result;
        if (previousSchedutedExecution is null)
        {
            result = GetScheduledOnLastDate(currentDate,day);

            // Strict comparison: a start falling exactly on the last such weekday is kept.
            if (currentDate > result)
            {
                result = GetScheduledOnLastDate(currentDate.AddMonths(scheduleFrequency), day);
            }
        }
        else
        {
            // AddMonths may clamp the day, but the helper uses only the year and month, so
            // clamping does not change the result.
            result = GetScheduledOnLastDate(previousSchedutedExecution.Value.AddMonths(scheduleFrequency), day);
        }

        return result;
    }

    private static DateTime GetScheduledOnLastDate(DateTime currentDate, DayOfWeek day)
    {
        int daysInMonth = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
        var monthLastDate = new DateTime(currentDate.Year, currentDate.Month, daysInMonth, currentDate.Hour, currentDate.Minute, currentDate.Second);
        DateTime dateTime = default;
        // Walks back from the month's last day; the first hit is the last such weekday and always
        // occurs within seven days.
        for (int number = monthLastDate.Day; number > 0; number--)
        {
            var date = new DateTime(currentDate.Year, currentDate.Month, number, currentDate.Hour, currentDate.Minute, currentDate.Second);
            if (date.DayOfWeek == day)
            {
                dateTime = date;
                break;
            }
        }
        
        return dateTime;
    }
}
