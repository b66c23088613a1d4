/*
 * Holds in-memory types for feed processing: groups of items to aggregate, a single item
 * reference, feed type names and a cache of feed templates. FeedTemplateCache keeps two private
 * dictionaries. One holds feed node lists keyed by classification and item type id. The other
 * holds yes/no answers keyed by item type name. Its lookups return null instead of throwing when
 * nothing is cached, and entries are only ever added, never replaced or removed.
 */
#region Using libraries

using System.Collections.Generic;
using System.Linq;
using System.Xml;

#endregion

namespace Aras.Server.LORRELIN
{
    class AggregationItemsGroup
    {
        internal AggregationItemsGroup()
        {
            // The dictionary is created here and the property has no setter, so itemsList is never
            // null, though callers can still add or remove entries.
            itemsList = new Dictionary<string, XmlNode>();
        }
        internal string ItemTypeId { get; set; }
        internal string Classification { get; set; }
        internal Dictionary<string, XmlNode> itemsList { get; }
        internal XmlNodeList groupFeeds { get; set; }
        internal bool IsIndividual { get; set; }
        internal int? ItemSelDepth { get; set; }
        internal int? FileSelDepth { get; set; }
    }

    class SingleItem
    {
        internal string ConfigId { get; set; }
        internal string ItemTypeId { get; set; }
        internal System.Xml.XmlNode Item { get; set; }
        internal string ItemTypeName { get; set; }
    }

    class FeedTemplateCache
    {
        private readonly IDictionary<Key, XmlNodeList> _feedCache;
        private readonly IDictionary<string, bool> _existingFeedCache;

        internal FeedTemplateCache()
        {
            _feedCache = new Dictionary<Key, XmlNodeList>();
            _existingFeedCache = new Dictionary<string, bool>();
        }
        internal XmlNodeList GetFeeds(string classification, string itemTypeId)
        {
            Key key = new Key(classification, itemTypeId);
            if (_feedCache.ContainsKey(key))
            {
                return _feedCache[key];
            }
            return null;
        }

        internal void AddFeeds(XmlNodeList feeds, string classification, string itemTypeId)
        {
            Key key = new Key(classification, itemTypeId);
            // Dictionary.Add throws ArgumentException if feeds were already stored for the same
            // classification and item type id, so each pair can be added only once per cache.
            _feedCache.Add(key, feeds);
        }

        internal void AddItemTypeWhichHaveDiscussionTemplate(string typeName, bool isExistence)
        {
            _existingFeedCache.Add(typeName, isExistence);
        }

        /// <summary>
        /// Returns true when any cached feed key has this item type id. That check scans all keys
        /// and is skipped for a null or empty id. Otherwise it returns the answer recorded for
        /// typeName, or null to mean nothing is known yet.
        /// </summary>
        internal bool? DoesItemTypeHaveDiscussionTemplate(string typeName, string itemTypeId)
        {
            if (!string.IsNullOrEmpty(itemTypeId) &&
                _feedCache.Any(val => val.Key.ItemTypeId == itemTypeId))
            {
                return true;
            }
            if (_existingFeedCache.ContainsKey(typeName))
            {
                return _existingFeedCache[typeName];
            }
            return null;
        }

        internal class Key
        {
            internal string Classification { get; }
            internal string ItemTypeId { get; }

            internal Key(string classification, string itemTypeId)
            {
                Classification = classification;
                ItemTypeId = itemTypeId;
            }

            private static int GetHashCode(string parameter)
            {
                return parameter?.GetHashCode() ?? 0;
            }

            /// <summary>
            /// Null parts hash as 0 and the two hashes are XORed, so Key(null, "A") and Key("A",
            /// null) get the same hash, but Equals still tells them apart by comparing each part
            /// ordinally.
            /// </summary>
            public override int GetHashCode()
            {
                return GetHashCode(Classification) ^ GetHashCode(ItemTypeId);
            }

            public override bool Equals(object obj)
            {
                Key other = obj as Key;
                if (other == null)
                {
                    return false;
                }

                return other.Classification == Classification
                    && other.ItemTypeId == ItemTypeId;
            }
        }
    }

    class FeedType
    {
        internal const string Discussion = "DISCUSSION";
        internal const string Board = "BOARD"; 
    }
}
