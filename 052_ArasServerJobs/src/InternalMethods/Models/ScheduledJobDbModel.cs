/*
 * Plain record of a scheduled job id with its execution day and time as integers, all set once by
 * the constructor.
 */
namespace Aras.Server.Jobs.InternalMethods.Models;

internal class ScheduledJobDbModel
{
    public string Id { get; init; }
    public int ExecuteOnDay { get; init; }
    public int ExecuteOnTime { get; init; }

    public ScheduledJobDbModel(string id, int executeOnDay, int executeOnTime)
    {
        Id = id;
        ExecuteOnDay = executeOnDay;
        ExecuteOnTime = executeOnTime;
    }
}
