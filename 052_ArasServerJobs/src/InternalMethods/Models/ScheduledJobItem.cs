/*
 * Schedule data shared by every schedule kind. Id, timezone, classification and start are fixed at
 * construction; ScheduleEvery and EndScheduleOnString are settable so derived items copy them
 * afterwards.
 */
namespace Aras.Server.Jobs.InternalMethods.Models;

internal class ScheduledJobItem
{
    public string Id { get; init; }
    public string Timezone { get; init; }
    public string Classification { get; init; }
    public DateTime StartScheduleOnDateTime { get; init; }
    public string EndScheduleOnString { get; set; }
    public int ScheduleEvery { get; set; }

    public ScheduledJobItem(string id, string timezone, string classification,  DateTime startScheduleOn)
    {
        Id = id;
        Timezone = timezone;
        StartScheduleOnDateTime = startScheduleOn;
        Classification = classification;
    }
}
