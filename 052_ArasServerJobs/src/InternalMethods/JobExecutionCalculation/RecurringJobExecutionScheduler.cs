/*
 * Front for next-run calculation across schedule kinds. Each recurring method gets a local-time
 * date from its sub-scheduler, returns null when that date is past the end date, and otherwise
 * converts it from the job's timezone to UTC. A one-time job yields its start, converted to UTC,
 * only while there is no previous execution. The end date string is parsed by sending a
 * ParseScheduledJobDate action through the action processor.
 */
using Aras.Mediator;
using Aras.Server.Jobs.InternalMethods.Models;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Daily;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Weekly;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyNumberedDay;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyRelativeDay;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;
using Aras.Server.Jobs.InternalMethods.Validation.DateParser;

namespace Aras.Server.Jobs.InternalMethods.JobExecutionCalculation;

internal class RecurringJobExecutionScheduler: IRecurringJobExecutionScheduler
{
    /// <summary>
    /// Each sub-scheduler returns time in the job's local zone, not UTC; conversion happens here.
    /// </summary>
    private readonly IDailyScheduler _dailyScheduler;
    private readonly IWeeklyScheduler _weeklyScheduler;
    private readonly IMonthlyNumberedDayScheduler _monthlyNumberedDayScheduler;
    private readonly IMonthlyRelativeDayScheduler _monthlyRelativeDayScheduler;
    private readonly IActionProcessor _actionProcessor;

    public RecurringJobExecutionScheduler(
        IDailyScheduler dailyScheduler,
        IWeeklyScheduler weeklyScheduler,
        IMonthlyNumberedDayScheduler monthlyNumberedDayScheduler,
        IMonthlyRelativeDayScheduler monthlyRelativeDayScheduler, 
        IActionProcessor actionProcessor)
    {
        _dailyScheduler = dailyScheduler;
        _weeklyScheduler = weeklyScheduler;
        _monthlyNumberedDayScheduler = monthlyNumberedDayScheduler;
        _monthlyRelativeDayScheduler = monthlyRelativeDayScheduler;
        _actionProcessor = actionProcessor;
    }

    public DateTime? CalculateNextOneTimeExecution(ScheduledJobItem jobItem, DateTime? previousScheduledExecution)
    {
        // A previous execution means the one-time job already ran, so null signals no further run.
        if (previousScheduledExecution is not null)
        {
            return null;
        }
        
        return DateTimeFormatter.ConvertDateTimeToUtcWithTimezone(jobItem.StartScheduleOnDateTime, jobItem.Timezone);
    }

    public DateTime? CalculateNextDailyExecution(ScheduledJobItem jobItem, DateTime? previousScheduledExecution)
    {
        DateTime nextExecution = _dailyScheduler.GetNextDailyExecutionDate(jobItem, previousScheduledExecution);

        // The end check compares the local-time result before UTC conversion; null tells the
        // caller the schedule is finished.
        if (!IsExecutionDateLessThanEndDate(nextExecution, jobItem.EndScheduleOnString))
        {
            return null;
        }     
        
        // An unknown Timezone id makes FindSystemTimeZoneById throw TimeZoneNotFoundException.
        nextExecution = DateTimeFormatter.ConvertDateTimeToUtcWithTimezone(nextExecution, jobItem.Timezone);

        return nextExecution;
    }

    public DateTime? CalculateNextWeeklyExecution(RecurringWeeklyJobItem jobItem, DateTime? previousScheduledExecution)
    {
        DateTime nextExecution = _weeklyScheduler.GetNextWeeklyExecutionDate(jobItem, previousScheduledExecution);

        if (!IsExecutionDateLessThanEndDate(nextExecution, jobItem.EndScheduleOnString))
        {
            return null;
        }    
        
        nextExecution = DateTimeFormatter.ConvertDateTimeToUtcWithTimezone(nextExecution, jobItem.Timezone);

        return nextExecution;
    }

    public DateTime? CalculateNextMonthlyNumberedDayExecution(RecurringMonthlyNumberedOnDayJobItem jobItem, DateTime? previousScheduledExecution)
    {
        DateTime nextExecution = _monthlyNumberedDayScheduler.GetNextMonthlyNumberedDayDate(jobItem, previousScheduledExecution);

        if (!IsExecutionDateLessThanEndDate(nextExecution, jobItem.EndScheduleOnString))
        {
            return null;
        } 
        
        nextExecution = DateTimeFormatter.ConvertDateTimeToUtcWithTimezone(nextExecution, jobItem.Timezone);
        
        return nextExecution;
    }

    public DateTime? CalculateNextMonthlyRelativeDayExecution(RecurringMonthlyRelativeDayJobItem jobItem, DateTime? previousScheduledExecution)
    {
        DateTime nextExecution = _monthlyRelativeDayScheduler.GetNextMonthlyRelativeDayDate(jobItem, previousScheduledExecution);

        if (!IsExecutionDateLessThanEndDate(nextExecution, jobItem.EndScheduleOnString))
        {
            return null;
        }
        
        nextExecution = DateTimeFormatter.ConvertDateTimeToUtcWithTimezone(nextExecution, jobItem.Timezone);

        return nextExecution;
    }

    private bool IsExecutionDateLessThanEndDate(DateTime executionDate, string? endScheduleOnString)
    {
        // No end date means an unbounded schedule.
        if (string.IsNullOrEmpty(endScheduleOnString))
        {
            return true;
        }
        
        DateTime endScheduleDateTime = _actionProcessor.Process(new ParseScheduledJobDate(endScheduleOnString));
        // Only a strictly later execution is rejected; one exactly at the end date still runs.
        if (executionDate > endScheduleDateTime)
        {
            return false;
        }

        return true;
    }
}
