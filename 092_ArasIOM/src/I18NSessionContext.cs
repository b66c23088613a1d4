using System;
using System.Globalization;
using System.Xml;

namespace Aras.IOM
{
    /// <summary>
    /// The session's locale and time zone, as the server's ValidateUser reply gives them
    /// (Result/i18nsessioncontext), and conversions between the neutral form that values are
    /// stored in and the session's. A neutral date is "yyyy-MM-ddTHH:mm:ss" in corporate time;
    /// the session's local time is corporate time plus corporate_to_local_offset minutes, in the
    /// session's time zone.
    /// </summary>
    public class I18NSessionContext
    {
        private const string NeutralDateFormat = "yyyy-MM-ddTHH:mm:ss";
        private readonly XmlElement _context;

        internal I18NSessionContext(XmlElement context)
        {
            _context = context;
        }

        public string GetTimeZone()
        {
            return Value("time_zone");
        }

        public string GetLocale()
        {
            return Value("locale");
        }

        /// <summary>
        /// The .NET pattern of a property's date pattern in the session's locale: empty or a named
        /// pattern (short_date, long_date, short_date_time, long_date_time) maps to the locale's,
        /// any other pattern is kept as it is.
        /// </summary>
        public string GetUIDatePattern(string pattern)
        {
            var format = Culture().DateTimeFormat;
            switch (pattern ?? string.Empty)
            {
                case "":
                case "short_date":
                    return format.ShortDatePattern;
                case "long_date":
                    return format.LongDatePattern;
                case "short_date_time":
                    return format.ShortDatePattern + " " + format.ShortTimePattern;
                case "long_date_time":
                    return format.LongDatePattern + " " + format.LongTimePattern;
                default:
                    return pattern;
            }
        }

        /// <summary>
        /// A neutral date (shown in local time) or number as the session's locale writes it, with
        /// the pattern when one is given; other types and values that do not parse stay as they are.
        /// </summary>
        public string ConvertFromNeutral(string value, string dataType, string pattern)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            switch (dataType)
            {
                case "date":
                    return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        ? date.AddMinutes(CorporateToLocalMinutes()).ToString(GetUIDatePattern(pattern), Culture())
                        : value;
                case "integer":
                case "decimal":
                case "float":
                    if (!decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    {
                        return value;
                    }
                    return string.IsNullOrEmpty(pattern) ? number.ToString(Culture()) : number.ToString(pattern, Culture());
                default:
                    return value;
            }
        }

        /// <summary>The neutral date as UTC, written in the format.</summary>
        public string ConvertNeutralToUtcDateTime(string neutralDateTime, string format)
        {
            var local = DateTime.SpecifyKind(DateTime.Parse(neutralDateTime, CultureInfo.InvariantCulture).AddMinutes(CorporateToLocalMinutes()), DateTimeKind.Unspecified);
            var utc = TimeZone() is TimeZoneInfo zone ? TimeZoneInfo.ConvertTimeToUtc(local, zone) : local;
            return utc.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>The UTC date, written in the format, as a neutral date.</summary>
        public string ConvertUtcDateTimeToNeutral(string utcDateTime, string format)
        {
            var utc = DateTime.SpecifyKind(DateTime.ParseExact(utcDateTime, format, CultureInfo.InvariantCulture), DateTimeKind.Utc);
            var local = TimeZone() is TimeZoneInfo zone ? TimeZoneInfo.ConvertTimeFromUtc(utc, zone) : utc;
            return local.AddMinutes(-CorporateToLocalMinutes()).ToString(NeutralDateFormat, CultureInfo.InvariantCulture);
        }

        private string Value(string name)
        {
            string value = _context?[name]?.InnerText;
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private CultureInfo Culture()
        {
            try
            {
                return CultureInfo.GetCultureInfo(GetLocale() ?? string.Empty);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        private TimeZoneInfo TimeZone()
        {
            return GetTimeZone() != null && TimeZoneInfo.TryFindSystemTimeZoneById(GetTimeZone(), out var zone) ? zone : null;
        }

        private double CorporateToLocalMinutes()
        {
            return double.TryParse(Value("corporate_to_local_offset"), NumberStyles.Float, CultureInfo.InvariantCulture, out var minutes) ? minutes : 0;
        }
    }
}
