using System.Collections.Generic;
using Newtonsoft.Json;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// Represents a collection of QueryDefinition element paths and the number of related ContextItem's already displayed/skipped.
    /// Server and client keep their version of the object, client updates its version appends the new results to the current state of tree grid and sends it to the server, where it is updated and returned back to the client.
    /// </summary>
    public class ShowMoreOffsetInfo
    {
        //
        // Summary:
        //    Key is a concatenated QueryDefinition element id path until and including a query_item from the query definition item tree that can have a "Show more..." link.
        //    Value is the number of related ContextItem's already displayed/skipped.
        public SortedDictionary<string, int> CurrentOffsetByQbPath { get; }

        /// <summary>
        /// Number of rows which will be skipped in the next query.
        /// </summary>
        [JsonIgnore]
        internal int? SkipRowsCount
        {
            get
            {
                // Returns null when no skip count is stored, so "nothing to skip" is told apart
                // from an explicit 0.
                if (CurrentOffsetByQbPath == null || !CurrentOffsetByQbPath.ContainsKey(SkipRowsCountKey))
                {
                    return null;
                }

                return CurrentOffsetByQbPath[SkipRowsCountKey];
            }
            set
            {
                if (value == null)
                {
                    // Setting null removes the entry, so a cleared skip count is not sent back to
                    // the client as a stale offset.
                    if (CurrentOffsetByQbPath.ContainsKey(SkipRowsCountKey))
                    {
                        CurrentOffsetByQbPath.Remove(SkipRowsCountKey);
                    }
                }
                else
                {
                    // The skip count lives under a reserved key in the same dictionary as the
                    // query builder path offsets, so it travels with them during serialization
                    // even though this property is ignored.
                    CurrentOffsetByQbPath[SkipRowsCountKey] = value.Value;
                }
            }
        }

        /// <summary>
        /// Server-side only: excluded from JSON, so it is rebuilt on each request and is never sent
        /// back to the client.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<string, int> IndexByQbPathForAllContextItems { get; }

        /// <summary>
        /// This key shares the namespace of the query builder path keys, so no real path may equal
        /// this text.
        /// </summary>
        private const string SkipRowsCountKey = "SkipRowsCount";

        public ShowMoreOffsetInfo()
        {
            // Sorted by key, so the offsets keep a stable order regardless of insertion order.
            CurrentOffsetByQbPath = new SortedDictionary<string, int>();
            IndexByQbPathForAllContextItems = new Dictionary<string, int>();
        }
    }
}
