/*
 * Builds in-memory indexes over a set of relationship types in one pass, for lookups by id,
 * relationship id, name, source or related item type. The whole object is cached under one key. A
 * change to RelationshipType or ItemType items invalidates it through RegionId.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// Every relationship type, indexed by id, relationship item type id, name, source and related
    /// item type; cached under one key.
    /// </summary>
    [Serializable]
    public class RelationshipTypesInfo : ICacheable
    {
        internal const string RegionId = "RelationshipTypesInfo";

        public RelationshipTypesInfo(IEnumerable<RelationshipTypeInfo> relationshipTypes)
        {
            foreach (var relType in relationshipTypes)
            {
                // Ids are expected to be unique. If an id repeats, the later type replaces the
                // earlier one.
                ById[relType.Id] = relType;
                if (relType.RelationshipId != null)
                {
                    ByRelationshipId[relType.RelationshipId] = relType;
                }

                if (relType.Name != null)
                {
                    // Name lookups ignore case, so "Part BOM" and "part bom" share one slot, and
                    // the last type read wins.
                    ByName[relType.Name] = relType;
                }

                // A type without a source is never put in BySourceId, so a lookup by source must
                // also consult ByNullValuedSourceId.
                if (relType.SourceId == null)
                {
                    ByNullValuedSourceId.Add(relType);
                }
                else
                {
                    Add(BySourceId, relType.SourceId, relType);
                }

                // Types without a related item type are left out of ByRelatedId.
                if (relType.RelatedId != null)
                {
                    Add(ByRelatedId, relType.RelatedId, relType);
                }
            }
        }

        public Dictionary<string, RelationshipTypeInfo> ById { get; } = new Dictionary<string, RelationshipTypeInfo>();
        public Dictionary<string, RelationshipTypeInfo> ByRelationshipId { get; } = new Dictionary<string, RelationshipTypeInfo>();
        public Dictionary<string, RelationshipTypeInfo> ByName { get; } = new Dictionary<string, RelationshipTypeInfo>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<RelationshipTypeInfo>> BySourceId { get; } = new Dictionary<string, List<RelationshipTypeInfo>>();
        public Dictionary<string, List<RelationshipTypeInfo>> ByRelatedId { get; } = new Dictionary<string, List<RelationshipTypeInfo>>();
        /// <summary>The types with no source, which apply to every item type.</summary>
        public List<RelationshipTypeInfo> ByNullValuedSourceId { get; } = new List<RelationshipTypeInfo>();

        /// <summary>
        /// A single fixed key, so only one instance is cached at a time.
        /// </summary>
        public static ArrayList GetKey() => new ArrayList(1) { "RelationshipTypesInfo" };

        /// <summary>A change to any relationship or item type drops the whole index, through its region id.</summary>
        public static CacheItemTypeRegion GetItemTypeDependencies() =>
            new CacheItemTypeRegion(["RelationshipType", "ItemType"], RegionId);

        public string[] GetGuidsItemDependsOn() => [RegionId];

        /// <summary>
        /// Creates the list the first time a key is seen, then appends. For example, two types with
        /// source "A" give BySourceId["A"] holding both, in input order.
        /// </summary>
        private static void Add(Dictionary<string, List<RelationshipTypeInfo>> index, string key, RelationshipTypeInfo relType)
        {
            if (!index.TryGetValue(key, out var list))
            {
                index[key] = list = new List<RelationshipTypeInfo>();
            }

            list.Add(relType);
        }
    }
}
