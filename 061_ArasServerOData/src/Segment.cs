/*
 * Splits one resource-path step such as "Part('ABC')" into a name and an optional key, dropping
 * one pair of single quotes around the key; the kind and related item type are kept as given, and
 * ToString writes the step back.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Aras.Server.OData
{
    /// <summary>
    /// One step of a resource path, e.g. "Part('ABC')": a name, an optional key and its kind.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// The name ends at the first '(' and the key is everything up to the final ')', so
        /// "Part('A(1)')" gives name "Part" and key "'A(1)'".
        /// </summary>
        private static readonly Regex KeyedSegment = new Regex(@"^(?<name>[^(]+)\((?<key>.*)\)$", RegexOptions.Compiled);

        public Segment(string rawSegment, SegmentType segmentType, string relatedItemType = null)
        {
            SegmentType = segmentType;
            RelatedItemType = relatedItemType;
            var match = KeyedSegment.Match(rawSegment ?? string.Empty);
            if (!match.Success)
            {
                SegmentName = rawSegment;
                return;
            }
            SegmentName = match.Groups["name"].Value;
            var key = match.Groups["key"].Value.Trim();
            // Only a matching pair of quotes is removed: "'ABC'" becomes "ABC", while "12" or a
            // lone "'" stays as it is.
            if (key.Length >= 2 && key[0] == '\'' && key[key.Length - 1] == '\'')
            {
                key = key.Substring(1, key.Length - 2);
            }
            KeyValue = key;
        }

        public string SegmentName { get; }

        public string KeyValue { get; }

        /// <summary>
        /// "Part()" leaves an empty key, so it counts as unkeyed.
        /// </summary>
        public bool HasKey => !string.IsNullOrEmpty(KeyValue);

        public SegmentType SegmentType { get; }

        public string RelatedItemType { get; }

        /// <summary>System segments start with '$': $count, $value, $ref, $batch, $metadata.</summary>
        public static bool CheckOnSystemSegment(string segment) => segment.StartsWith("$", System.StringComparison.Ordinal);

        /// <summary>A method call is written as "method.Name".</summary>
        public static bool CheckOnMethod(string segment) => segment.StartsWith("method.", System.StringComparison.Ordinal);

        /// <summary>
        /// Keys are always written quoted, so "Part(12)" comes back as "Part('12')".
        /// </summary>
        public override string ToString() => HasKey ? string.Format(CultureInfo.InvariantCulture, "{0}('{1}')", SegmentName, KeyValue) : SegmentName;
    }
}
