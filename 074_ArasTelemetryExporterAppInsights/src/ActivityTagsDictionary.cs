using System.Collections.Generic;
using System.Linq;

namespace Aras.Telemetry.Exporter.AppInsights

{
    /// <summary>
    /// Read-only view of an Activity's tags keyed by name, with values stored as strings so lookups
    /// can be concatenated or parsed directly.
    /// </summary>
    internal class ActivityTagsDictionary
    {
        /// <summary>
        /// The tags dictionary to the Activity.
        /// </summary>
        private readonly Dictionary<string, string> _tagsDictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityTagsDictionary"/> class.
        /// </summary>
        /// <param name="tags">The <see cref="KeyValuePair{TKey, TValue}"/> representing the tags of an Activity.</param>
        public ActivityTagsDictionary(IEnumerable<KeyValuePair<string, object>> tags)
        {
            // ToDictionary throws on a repeated tag key, and a null tag value is kept as a null
            // entry rather than skipped.
            this._tagsDictionary = tags.ToDictionary(x => x.Key, y => y.Value?.ToString());
        }

        public string this[string key]
        {
            get
            {
                // A missing key yields an empty string instead of throwing, so callers test with
                // IsNullOrEmpty and never see KeyNotFoundException.
                return this._tagsDictionary.TryGetValue(key, out var value)
                    ? value
                    : string.Empty;
            }
        }
    }
}
