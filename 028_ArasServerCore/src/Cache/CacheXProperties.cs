/*
 * Keeps every extended property definition and every xClassificationTree, with its allowed item
 * types and classes, in one cache entry read whole from six tables. Info is the only path to the
 * entry and builds it on a miss; the lookups below then search it in memory. GetInstance reads the
 * tables in a set order because later passes attach rows to objects made by earlier ones: trees
 * before their item type links, classes after trees, and class properties last. The entry depends
 * on the six item types and on the ids of the definitions and trees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The extended property definitions and the xClassification trees with their classes, read
    /// whole when first asked for and kept until one of their items changes.
    /// </summary>
    [CacheDependency(CacheSegmentType.Item, typeof(XPropertiesInfo), nameof(XPropertiesInfo.GetItemTypeDependencies))]
    internal class CacheXProperties : ICacheXProperties
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheXProperties(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        /// <summary>
        /// Each access asks the cache again. The methods below read it once per call and then work
        /// on that one instance.
        /// </summary>
        internal XPropertiesInfo Info => _cache.CacheDriver(XPropertiesInfo.GetKey(), key => XPropertiesInfo.GetInstance(_database.InnDatabase));

        public IDictionary<string, PropertyInfo> GetXProperties(IEnumerable<string> ids)
        {
            var definitions = Info.Definitions;
            // Ids are de-duplicated ignoring case, and ids with no definition are left out instead
            // of throwing. For example, ids {"A", "a", "B"} with only "a" defined give one entry,
            // keyed "A". A null ids sequence throws.
            return ids.Distinct(StringComparer.OrdinalIgnoreCase).Where(definitions.ContainsKey)
                .ToDictionary(id => id, id => definitions[id], StringComparer.OrdinalIgnoreCase);
        }

        public ICollection<XClassificationTreeInfo> GetXClassificationTrees() => Info.Trees;

        /// <summary>
        /// Classes are searched tree by tree, and ids are compared ignoring case. A class whose
        /// tree is missing was never attached to a tree, so it is never found here.
        /// </summary>
        public XClassInfo GetXClassInfo(string xClassId) =>
            Info.Trees.SelectMany(t => t.XClasses).FirstOrDefault(c => string.Equals(c.Id, xClassId, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns null when no tree has the id, or when the id is null.
        /// </summary>
        public XClassificationTreeInfo GetXClassificationTreeInfo(string xClassificationTreeId) =>
            Info.Trees.FirstOrDefault(t => string.Equals(t.Id, xClassificationTreeId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Every xPropertyDefinition by id, which item types allow which, and every xClassificationTree.</summary>
    internal class XPropertiesInfo : ICacheable
    {
        private const string XPropertiesCacheId = "6A8C0E2B4D6F8A1C3E5B7D9F1A3C5E7B";

        public Dictionary<string, PropertyInfo> Definitions { get; } = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The item type id, the definition id and whether the item type has it by inheritance.</summary>
        public List<(string ItemTypeId, string XPropertyId, bool IsInherited)> Allowed { get; } = new List<(string, string, bool)>();

        public List<XClassificationTreeInfo> Trees { get; } = new List<XClassificationTreeInfo>();

        /// <summary>
        /// Only definition ids and tree ids are dependencies. Ids from Allowed and from the classes
        /// are not listed.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => Definitions.Keys.Concat(Trees.Select(t => t.Id)).ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new[]
        {
            "xPropertyDefinition", "ItemType_xPropertyDefinition", "xClassificationTree", "xClassificationTree_ItemType", "xClass", "xClass_xPropertyDefinition",
        }, XPropertiesCacheId);

        internal static ArrayList GetKey() => new ArrayList { "GetXPropertiesFromCache", XPropertiesCacheId };

        internal static XPropertiesInfo GetInstance(InnovatorDatabase database)
        {
            var info = new XPropertiesInfo();
            // Definitions are keyed ignoring case, and a repeated ID overwrites the earlier
            // definition.
            foreach (var row in Read(database, "xPropertyDefinition", "[ID],[NAME],[LABEL],[DATA_TYPE],[DATA_SOURCE],[STORED_LENGTH],[PREC],[SCALE],[PATTERN],[IS_REQUIRED],[DEFAULT_VALUE]"))
            {
                string id = row.GetValue<string>("ID");
                info.Definitions[id] = new PropertyInfo
                {
                    Id = id,
                    Name = row.GetValue<string>("NAME"),
                    Label = row.GetValue<string>("LABEL"),
                    DataType = DataTypesConverter.StringToInnDataTypes(row.GetValue<string>("DATA_TYPE")),
                    DataSource = row.GetValue<string>("DATA_SOURCE"),
                    StoredLength = Number(row["STORED_LENGTH", null]),
                    Prec = Number(row["PREC", null]),
                    Scale = Number(row["SCALE", null]),
                    Pattern = row.GetValue<string>("PATTERN"),
                    IsRequired = row.GetValue<string>("IS_REQUIRED") == "1",
                    DefaultValue = row.GetValue<string>("DEFAULT_VALUE"),
                };
            }

            foreach (var row in Read(database, "ItemType_xPropertyDefinition", "[SOURCE_ID],[RELATED_ID],[IS_INHERITED]"))
            {
                // These are stored as raw triples. Nothing here checks that the ids name a known
                // item type or definition.
                info.Allowed.Add((row.GetValue<string>("SOURCE_ID"), row.GetValue<string>("RELATED_ID"), row.GetValue<string>("IS_INHERITED") == "1"));
            }

            foreach (var row in Read(database, "xClassificationTree", "[ID],[NAME],[LABEL],[CLASSIFICATION_HIERARCHY],[SELECT_ONLY_LEAF_CLASS]"))
            {
                info.Trees.Add(new XClassificationTreeInfo
                {
                    Id = row.GetValue<string>("ID"),
                    Name = row.GetValue<string>("NAME"),
                    Label = row.GetValue<string>("LABEL"),
                    ClassificationHierarchy = row.GetValue<string>("CLASSIFICATION_HIERARCHY"),
                    SelectOnlyLeafClass = row.GetValue<string>("SELECT_ONLY_LEAF_CLASS") == "1",
                });
            }

            // This lookup over the trees just read lets the later passes attach rows to them.
            // ToDictionary throws if two trees share an id ignoring case.
            var trees = info.Trees.ToDictionary(t => t.Id, StringComparer.OrdinalIgnoreCase);
            foreach (var row in Read(database, "xClassificationTree_ItemType", "[ID],[SOURCE_ID],[RELATED_ID]"))
            {
                // A link row whose tree is unknown is skipped.
                if (trees.TryGetValue(row.GetValue<string>("SOURCE_ID"), out var tree))
                {
                    tree.AllowedItemTypes.Add(new XClassificationTreeItemType { Id = row.GetValue<string>("ID"), ItemTypeId = row.GetValue<string>("RELATED_ID") });
                }
            }

            // Holds every class, whether or not its tree exists, so that the last pass can find
            // classes by id.
            var classes = new Dictionary<string, XClassInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Read(database, "xClass", "[ID],[SOURCE_ID],[NAME],[LABEL],[REF_ID]"))
            {
                var xClass = new XClassInfo
                {
                    Id = row.GetValue<string>("ID"),
                    SourceId = row.GetValue<string>("SOURCE_ID"),
                    Name = row.GetValue<string>("NAME"),
                    Label = row.GetValue<string>("LABEL"),
                    RefId = row.GetValue<string>("REF_ID"),
                };
                classes[xClass.Id] = xClass;
                // The null check is needed because TryGetValue throws on a null key. A class with
                // no SOURCE_ID, or with an unknown tree, stays only in classes.
                if (xClass.SourceId != null && trees.TryGetValue(xClass.SourceId, out var tree))
                {
                    tree.XClasses.Add(xClass);
                }
            }

            foreach (var row in Read(database, "xClass_xPropertyDefinition", "[ID],[SOURCE_ID],[RELATED_ID],[IS_INHERITED]"))
            {
                // Only rows not marked inherited are kept, as the class's own properties. Rows for
                // an unknown class are skipped.
                if (row.GetValue<string>("IS_INHERITED") != "1" && classes.TryGetValue(row.GetValue<string>("SOURCE_ID"), out var xClass))
                {
                    xClass.OwnProperties.Add(new ClassAllowedXProperty { RelationshipId = row.GetValue<string>("ID"), XPropertyId = row.GetValue<string>("RELATED_ID") });
                }
            }

            return info;
        }

        /// <summary>
        /// The query runs only when enumeration starts, and the data set is disposed when
        /// enumeration ends or is abandoned. Each loop above therefore reads its row's values
        /// inside the loop body.
        /// </summary>
        private static IEnumerable<IInnovatorDataSet> Read(InnovatorDatabase database, string itemTypeName, string columns)
        {
            using var rows = database.ExecuteSelectCommand("SELECT " + columns + " FROM " + database.GetTableName(itemTypeName)
                + database.GetIsolationLevelSqlHintsForCacheQueries(true));
            foreach (var row in rows.Enumerate())
            {
                yield return row;
            }
        }

        /// <summary>
        /// A null from the indexer stays null. Other values are converted with the invariant
        /// culture and throw when not numeric or beyond Int32 range.
        /// </summary>
        private static int? Number(object value) => value == null ? null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }
}
