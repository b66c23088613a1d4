/*
 * Decides whether a transaction has waited longer than its timeout. It adds the HHMM timeout to
 * the transaction's start_time and compares the result with the current UTC time. Any failure
 * along the way, such as a malformed time string, is swallowed and reported as not hanging.
 */
namespace Aras.Server.Replication.ActionHandlers;

using System;
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

internal sealed class IsTxnHangingHandler : IActionHandler<IsTxnHanging, bool>
{
    private readonly Innovator _innovator;
    private readonly ISessionI18nProvider _sessionI18NProvider;

    public IsTxnHangingHandler(IServerConnection serverConnection, ISessionI18nProvider sessionI18NProvider)
    {
        _innovator = new Innovator(serverConnection);
        _sessionI18NProvider = sessionI18NProvider;
    }

    public bool Invoke(IsTxnHanging action)
    {
        try
        {
            string startTime = action.Txn.getProperty("start_time");

            // When the session has a time zone, start_time is first converted from neutral time to
            // UTC, so both sides of the comparison are in UTC.
            if (_sessionI18NProvider.GetSessionI18nContext().GetTimeZone() is not null)
            {
                startTime = _innovator.getI18NSessionContext()
                    .ConvertNeutralToUtcDateTime(startTime, "yyyy-MM-ddTHH:mm:ss");
            }

            // The parsing uses fixed positions and expects "yyyy-MM-ddTHH:mm:ss": the year sits at
            // 0-3, then month, day, hour, minute and second start at offsets 5, 8, 11, 14 and 17.
            int year = int.Parse(startTime[..4], NumberStyles.Integer, CultureInfo.InvariantCulture);
            int month = int.Parse(startTime.AsSpan(5, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            int day = int.Parse(startTime.AsSpan(8, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            int hour = int.Parse(startTime.AsSpan(11, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            int minutes = int.Parse(startTime.AsSpan(14, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            int seconds= int.Parse(startTime.AsSpan(17, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            DateTime inclusionTime = new(year, month, day, hour, minutes, seconds, DateTimeKind.Utc);

            double hours = double.Parse(action.Timeout[..2], NumberStyles.Integer, CultureInfo.InvariantCulture);
            double minutesTimeout = double.Parse(action.Timeout.AsSpan(2, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            inclusionTime = inclusionTime.AddHours(hours);
            inclusionTime = inclusionTime.AddMinutes(minutesTimeout);

            // A start of 10:15:00 with timeout "0130" gives a limit of 11:45:00, and only a
            // current time strictly later than that returns true.
            TimeSpan whatIsThis = DateTime.UtcNow - inclusionTime;
            return whatIsThis.TotalSeconds > 0;
        }
        catch
        {
            return false;
        }
    }
}
