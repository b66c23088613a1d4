/*
 * Computes the next weekly run from a set of chosen day names, on a Monday-first week. From a base
 * day (the previous run's day or the start day) it looks for a later chosen day in the same week.
 * If none remains it wraps to the first chosen day of the week ScheduleEvery weeks on. _days gives
 * each name its Monday-based index and _linkedDays gives the order to walk.
 */
using Aras.Server.Jobs.InternalMethods.Models;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;
namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Weekly;

internal class WeeklyScheduler: IWeeklyScheduler
{
    /// <summary>
    /// Monday-based indices, unlike DayOfWeek where Sunday is 0; chosen names must match
    /// DayOfWeek.ToString exactly, e.g. "Monday".
    /// </summary>
    private static readonly Dictionary<string, int> _days = new Dictionary<string, int>
    {
        { nameof(DayOfWeek.Monday), 0 },
        { nameof(DayOfWeek.Tuesday), 1 },
        { nameof(DayOfWeek.Wednesday), 2 },
        { nameof(DayOfWeek.Thursday), 3 },
        { nameof(DayOfWeek.Friday), 4 },
        { nameof(DayOfWeek.Saturday), 5 },
        { nameof(DayOfWeek.Sunday), 6 }
    };

    private static readonly LinkedList<string> _linkedDays = new LinkedList<string>(GetWeekDays());

    public DateTime GetNextWeeklyExecutionDate(RecurringWeeklyJobItem jobItem, DateTime? previousScheduledExecution)
    {
        return GetNextWeeklyExecutionDate(jobItem, previousScheduledExecution, DateTime.UtcNow);
    }

    internal static DateTime GetNextWeeklyExecutionDate(RecurringWeeklyJobItem jobItem, DateTime? previousScheduledExecution, DateTime utcNow)
    {
        DateTime executionDate;
        string? nextRecurringDayOfThisWeek;
        
        if (previousScheduledExecution is null)
        {
            string startScheduledDayOfWeek = jobItem.StartScheduleOnDateTime.DayOfWeek.ToString();
            // The start day itself is used only if its date and time are still ahead of the current
            // local time.
            if (jobItem.DaysToBeRecurred.Contains(startScheduledDayOfWeek))
            {
                DateTime utcDateTime = DateTimeFormatter.ConvertDateTimeFromUtcWithTimezone(utcNow, jobItem.Timezone);
                if (jobItem.StartScheduleOnDateTime > utcDateTime)
                {
                    nextRecurringDayOfThisWeek = startScheduledDayOfWeek;
                }
                else
                {
                    nextRecurringDayOfThisWeek = GetNextRecurringDayOnThisWeek(jobItem, startScheduledDayOfWeek);
                }
            }
            else
            {
                nextRecurringDayOfThisWeek = GetNextRecurringDayOnThisWeek(jobItem, startScheduledDayOfWeek);               
            }
            
            executionDate = CalculateNextExecutionDate(jobItem, null, nextRecurringDayOfThisWeek, startScheduledDayOfWeek);
        }
        else
        {
            string previousScheduledDayOfWeek = previousScheduledExecution.Value.DayOfWeek.ToString();
            nextRecurringDayOfThisWeek = GetNextRecurringDayOnThisWeek(jobItem, previousScheduledDayOfWeek);
            
            executionDate = CalculateNextExecutionDate(jobItem, previousScheduledExecution, nextRecurringDayOfThisWeek, previousScheduledDayOfWeek);
        }
        
        return executionDate;
    }
    
    private static DateTime CalculateNextExecutionDate(RecurringWeeklyJobItem jobItem, DateTime? previousScheduledExecution, string nextRecurringDayOfThisWeek, string baseDayInThisWeek)
    {
        DateTime nextExecutionDate = previousScheduledExecution ?? jobItem.StartScheduleOnDateTime;
        int daysToAdd;

        // Null means no chosen day remains later in the base week.
        if (nextRecurringDayOfThisWeek == null)
        {
            // First throws InvalidOperationException when no chosen name matches a week day.
            string firstRecurringDayNextWeek = _linkedDays.First(x => jobItem.DaysToBeRecurred.Contains(x));
            int weekDay = _days[firstRecurringDayNextWeek];
            // E.g. base Friday (4), first chosen day Tuesday (1), ScheduleEvery 2: |4 - 8| = 4,
            // plus 7 gives 11 days, Tuesday of the week after next.
            daysToAdd = Math.Abs(_days[baseDayInThisWeek] - (7 + weekDay)) + ((jobItem.ScheduleEvery - 1) * 7);
            return nextExecutionDate.AddDays(daysToAdd);
        }
        
        int recurringWeekDay = _days[nextRecurringDayOfThisWeek];
        int baseWeekDay = _days[baseDayInThisWeek];
        // Always positive, since the chosen day follows the base day; Monday to Thursday adds 3.
        daysToAdd = recurringWeekDay - baseWeekDay;
        return nextExecutionDate.AddDays(daysToAdd);
    }
    
    private static string[] GetWeekDays()
    {
        return [nameof(DayOfWeek.Monday), nameof(DayOfWeek.Tuesday), nameof(DayOfWeek.Wednesday), nameof(DayOfWeek.Thursday), nameof(DayOfWeek.Friday), nameof(DayOfWeek.Saturday), nameof(DayOfWeek.Sunday)];
    }
    
    
    private static string? GetNextRecurringDayOnThisWeek(RecurringWeeklyJobItem jobItem, string currentDayNode)
    {
        // Starts at the node after the base day, so the base day itself is never returned; Sunday
        // or an unknown name yields null.
        LinkedListNode<string>? result = _linkedDays.Find(currentDayNode)?.Next;

        while (result is not null)
        {
            if (jobItem.DaysToBeRecurred.Contains(result.Value))
            {
                return result.Value;
            }
            result = result.Next;
        }
        
        return null;
    }
}
