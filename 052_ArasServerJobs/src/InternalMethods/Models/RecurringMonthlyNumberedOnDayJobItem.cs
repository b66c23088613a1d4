/*
 * Job item for monthly schedules on a fixed day number; copies the base item's fields, including
 * ScheduleEvery and EndScheduleOnString, which the base constructor does not take.
 */
namespace Aras.Server.Jobs.InternalMethods.Models;

internal class RecurringMonthlyNumberedOnDayJobItem : ScheduledJobItem
{
    public int MonthlyNumberedOnDayNumber { get; init; }

    public RecurringMonthlyNumberedOnDayJobItem(ScheduledJobItem baseJobItem, int monthlyNumberedOnDayNumber) 
        : base(
            baseJobItem.Id, 
            baseJobItem.Timezone, 
            baseJobItem.Classification,
            baseJobItem.StartScheduleOnDateTime)
    {
        ScheduleEvery = baseJobItem.ScheduleEvery;
        EndScheduleOnString = baseJobItem.EndScheduleOnString;
        MonthlyNumberedOnDayNumber = monthlyNumberedOnDayNumber;
    }
}
