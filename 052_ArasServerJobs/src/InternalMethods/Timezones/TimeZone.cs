/*
 * Pairs a timezone's standard name with a display label that appends the UTC offset unless the
 * name already contains "UTC".
 */
namespace Aras.Server.Jobs.InternalMethods.Timezones;

internal class TimeZone
{
    public string StandardName { get; }
    public string DisplayName { get; }

    public TimeZone(string standardName, int offsetSeconds)
    {
        StandardName = standardName;
        if (!StandardName.Contains("UTC", StringComparison.Ordinal))
        {
            string offsetString = OffsetToString(offsetSeconds);
            DisplayName = $"{standardName} (UTC{offsetString})";
        }
        else
            DisplayName = standardName;
    }

    private static string OffsetToString(int offsetSeconds)
    {
        TimeSpan offset = TimeSpan.FromSeconds(offsetSeconds);
        string sign = offsetSeconds >= 0 ? "+" : "-";
        // The custom hh format drops the sign, so it is added separately: -12600 seconds gives
        // "-03:30".
        return $"{sign}{offset:hh\\:mm}";
    }
}
