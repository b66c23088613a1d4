using System.Globalization;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// A job of a Scheduled rule waits for the next time of day (UTC) its replication_time names as
/// "HHMM", today or else tomorrow; any other rule's job is due at once. The time is an AML date.
/// </summary>
internal sealed class CalcNotBeforeTimeHandler : IActionHandler<CalcNotBeforeTime, string>
{
    private readonly IActionProcessor _actionProcessor;

    public CalcNotBeforeTimeHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public string Invoke(CalcNotBeforeTime action)
    {
        DateTime now = DateTime.UtcNow;
        DateTime notBefore = now;
        if (string.Equals(action.ReplicationRule.getProperty("replication_mode"), "Scheduled", StringComparison.Ordinal))
        {
            string time = action.ReplicationRule.getProperty("replication_time");
            notBefore = now.Date
                .AddHours(int.Parse(time[..2], NumberStyles.Integer, CultureInfo.InvariantCulture))
                .AddMinutes(int.Parse(time.AsSpan(2, 2), NumberStyles.Integer, CultureInfo.InvariantCulture));
            if (notBefore < now)
            {
                notBefore = notBefore.AddDays(1);
            }
        }
        return _actionProcessor.Process(new GetDateTimeStringForAml(notBefore));
    }
}
