using System;
using System.Globalization;

namespace Aras.I18NUtils
{
    /// <summary>
    /// Converts between UTC and the neutral "yyyy-MM-ddTHH:mm:ss" text that item date properties
    /// hold in a named time zone. A null or empty zone name means this machine's time zone.
    /// </summary>
    public static class DateTimeConverter
    {
        private const string NeutralFormat = "yyyy-MM-ddTHH:mm:ss";

        public static bool HasTimeZone(string timeZoneName)
        {
            return !string.IsNullOrEmpty(timeZoneName) && TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneName, out _);
        }

        /// <summary>
        /// The neutral text, read as a time in the zone, as a UTC date.
        /// </summary>
        public static DateTime ParseFromLocal(string timeZoneName, string localDateTime)
        {
            var local = DateTime.SpecifyKind(DateTime.Parse(localDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(local, GetTimeZone(timeZoneName));
        }

        /// <summary>
        /// The date (an unspecified kind is taken as UTC) as neutral text in the zone.
        /// </summary>
        public static string ToLocalString(string timeZoneName, DateTime utcDateTime)
        {
            var date = utcDateTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc) : utcDateTime;
            return TimeZoneInfo.ConvertTime(date, GetTimeZone(timeZoneName)).ToString(NeutralFormat, CultureInfo.InvariantCulture);
        }

        private static TimeZoneInfo GetTimeZone(string timeZoneName)
        {
            return string.IsNullOrEmpty(timeZoneName) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(timeZoneName);
        }
    }
}
