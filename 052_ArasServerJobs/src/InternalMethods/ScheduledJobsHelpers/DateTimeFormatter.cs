/*
 * Date helpers for scheduled jobs: packing a DateTime into an integer by format, rebuilding one
 * from date and time digit strings, and converting between UTC and a system timezone id.
 */
using System.Globalization;

namespace Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;

internal static class DateTimeFormatter
{
    public static int GetFormattedDateTimeInteger(DateTime dateTime, string format)
    {
        // E.g. format "yyyyMMdd" turns 5 March 2024 into 20240305.
        return int.Parse(dateTime.ToString(format, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    public static DateTime GetDateTimeFromIntegerDateTime(string dateIntFormat, string timeIntFormat)
    {
        // Expects 8 date digits plus 6 zero-padded time digits, e.g. "20240305" + "093000"; on
        // failure the result is default(DateTime).
        DateTime.TryParseExact(
            dateIntFormat + timeIntFormat,
            "yyyyMMddHHmmss",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out DateTime dateTime);

        return dateTime;
    }

    public static DateTime ConvertDateTimeToUtcWithTimezone(DateTime scheduleOnDateTime, string timezone)
    {
        // An unknown id throws TimeZoneNotFoundException.
        TimeZoneInfo selectedTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
        return TimeZoneInfo.ConvertTimeToUtc(scheduleOnDateTime, selectedTimeZone);
    }

    public static DateTime ConvertDateTimeFromUtcWithTimezone(DateTime scheduleOnDateTime, string timezone)
    {
        TimeZoneInfo selectedTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
        return TimeZoneInfo.ConvertTimeFromUtc(scheduleOnDateTime, selectedTimeZone);
    }
}
