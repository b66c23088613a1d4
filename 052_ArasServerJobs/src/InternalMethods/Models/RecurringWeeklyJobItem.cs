/*
 * Job item for weekly schedules; copies the base item's fields and turns the comma-separated day
 * list into a set.
 */
namespace Aras.Server.Jobs.InternalMethods.Models;

internal class RecurringWeeklyJobItem : ScheduledJobItem
{
    public HashSet<string> DaysToBeRecurred { get; }

    public RecurringWeeklyJobItem(ScheduledJobItem baseJobItem, string daysOfExecutionString) 
        : base(
            baseJobItem.Id, 
            baseJobItem.Timezone, 
            baseJobItem.Classification,
            baseJobItem.StartScheduleOnDateTime)
    {
        ScheduleEvery = baseJobItem.ScheduleEvery;
        EndScheduleOnString = baseJobItem.EndScheduleOnString;
        // Entries are not trimmed, so names must be comma-separated without spaces; duplicates
        // collapse.
        DaysToBeRecurred = new HashSet<string>(daysOfExecutionString.Split(','));
    }
}
