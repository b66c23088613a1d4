/*
 * Finds the scheduled jobs that are due and returns their IDs joined by commas. Main reads the
 * current UTC time once and turns it into a day integer and a time-of-day integer.
 * GetJobsToExecuteIds then selects every JOB_ID whose stored day and time are not later than those
 * values.
 */
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Jobs.InternalMethods;

internal class GetScheduledJobsToExecute : IInternalMethod
{
  private readonly IDatabase _database;

  public GetScheduledJobsToExecute(IDatabase database)
  {
    _database = database;
  }

  public void Main(
    System.Xml.XmlDocument inDom,
    System.Xml.XmlDocument outDom,
    object? eventData)
  {
    // Both integers come from this single reading, so the day and the time cannot fall on either
    // side of midnight.
    var currentTime = DateTime.UtcNow;
    var executeDataOnDay = ScheduledJobsHelpers.DateTimeFormatter.GetFormattedDateTimeInteger(currentTime, "yyyyMMdd");
    var executeDataOnTimeSeconds = ScheduledJobsHelpers.DateTimeFormatter.GetFormattedDateTimeInteger(currentTime, "HHmmss");

    var jobIds = GetJobsToExecuteIds(executeDataOnDay, executeDataOnTimeSeconds);

    Soap.SetResult(outDom, string.Join(",", jobIds));
  }

  private List<string> GetJobsToExecuteIds(int executeOnDay, int executeOnTime)
  {
    // A job from an earlier day is due at any time; a job from today is due only once its time has
    // been reached.
    var sql = @"
				SELECT JOB_ID
				FROM application.SCHEDULED_JOBS
				WHERE ((EXECUTE_ON_DAY < @executeOnDay) OR (EXECUTE_ON_DAY = @executeOnDay AND EXECUTE_ON_TIME <= @executeOnTime))";

    var parameters = new InnovatorDBCommandParameterCollection
    {
        { "@executeOnDay", InnovatorDataType.Integer, executeOnDay },
        { "@executeOnTime", InnovatorDataType.Integer, executeOnTime }
    };

    var dataSet = _database.InnDatabase.ExecuteSelectCommand(sql, parameters);

    return dataSet
        .Enumerate()
        .Select(dataset => (string)dataset["JOB_ID"])
        .ToList();
  }
}
