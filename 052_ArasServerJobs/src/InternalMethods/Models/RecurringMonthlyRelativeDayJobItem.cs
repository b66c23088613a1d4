/*
 * Job item for monthly schedules on a relative weekday, copying the base item's fields and adding
 * the DayOn word and the weekday.
 */
namespace Aras.Server.Jobs.InternalMethods.Models;

internal class RecurringMonthlyRelativeDayJobItem : ScheduledJobItem
{
    public string DayOn { get; init; }
    public DayOfWeek DayOfWeek { get; init; }

    public RecurringMonthlyRelativeDayJobItem(ScheduledJobItem baseJobItem, string dayOn, string dayOfWeek)
        : base(
            baseJobItem.Id,
            baseJobItem.Timezone,
            baseJobItem.Classification,
            baseJobItem.StartScheduleOnDateTime)
    {
        ScheduleEvery = baseJobItem.ScheduleEvery;
        EndScheduleOnString = baseJobItem.EndScheduleOnString;
        DayOn = dayOn;
        // Parsing ignores case; an unrecognised name throws ArgumentException.
        DayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayOfWeek, true);
    }
}
