using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Client.Core
{
    /// <summary>
    /// Maps time zone names between the Windows names the server keeps and the Olson (IANA) names
    /// browsers report, and picks the Windows time zones that match what a browser knows of its
    /// own zone.
    /// </summary>
    public class TimeZoneMapping
    {
        /// <summary>
        /// What the label passed to <see cref="GetWindowsTimeZones"/> is.
        /// </summary>
        public enum InputType
        {
            /// <summary>An Olson name, such as "Europe/Berlin".</summary>
            Olson,
            /// <summary>A zone's standard or daylight name, such as "W. Europe Standard Time".</summary>
            Label
        }

        /// <summary>
        /// Lists the Windows time zones of this machine, whatever names its system uses.
        /// </summary>
        public class TimeZoneInfoProvider
        {
            public virtual IEnumerable<TimeZoneInfo> GetWindowsTimeZones()
            {
                return TimeZoneInfo.GetSystemTimeZones()
                    .Select(zone => !zone.HasIanaId ? zone.Id : TimeZoneInfo.TryConvertIanaIdToWindowsId(zone.Id, out var windowsId) ? windowsId : null)
                    .Where(id => id != null)
                    .Distinct(StringComparer.Ordinal)
                    .Select(TimeZoneInfo.FindSystemTimeZoneById);
            }
        }

        private readonly TimeZoneInfoProvider _provider;

        public TimeZoneMapping() : this(new TimeZoneInfoProvider())
        {
        }

        public TimeZoneMapping(TimeZoneInfoProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Returns the Olson name of a Windows time zone, or an empty string for an unknown name.
        /// </summary>
        public string GetOlsonTimeZone(string windowsTimeZoneName)
        {
            return windowsTimeZoneName != null && TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsTimeZoneName, out var olson) ? olson : string.Empty;
        }

        /// <summary>
        /// Returns the Windows name of an Olson time zone, or an empty string for an unknown name.
        /// </summary>
        public string GetWindowsTimeZone(string olsonTimeZoneName)
        {
            return olsonTimeZoneName != null && TimeZoneInfo.TryConvertIanaIdToWindowsId(olsonTimeZoneName, out var windows) ? windows : string.Empty;
        }

        /// <summary>
        /// Returns the Windows time zones that are <paramref name="utcOffset"/> ahead of UTC at
        /// <paramref name="localTime"/>. Those the label names come alone when there are any;
        /// otherwise every zone with that offset is returned.
        /// </summary>
        public IEnumerable<TimeZoneInfo> GetWindowsTimeZones(string label, InputType inputType, DateTime localTime, TimeSpan utcOffset)
        {
            var zones = _provider.GetWindowsTimeZones().Where(zone => zone.GetUtcOffset(localTime) == utcOffset).ToList();
            var windowsName = inputType == InputType.Olson ? GetWindowsTimeZone(label) : null;
            var named = zones.Where(zone => inputType == InputType.Olson
                ? zone.Id == windowsName
                : zone.StandardName == label || zone.DaylightName == label || zone.Id == label).ToList();

            return named.Count > 0 ? named : zones;
        }
    }

    public class TimeZoneObject
    {
        public string Id { get; set; }

        public double Offset { get; set; }

        public string Label { get; set; }
    }
}
