/*
 * Serves property metadata for an item type from a per-item-type cache entry built from its
 * Property rows. Get is the single path to the cache. On a miss, GetInstance reads the rows in
 * SORT_ORDER then NAME order and expands each multilingual property into one extra entry per
 * language from the I18N helper. Lookups by name search the plain properties first and then those
 * language entries; lookups by property and language search only the language entries. A null item
 * type id never reaches the cache and yields an empty list or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>
    /// The properties of each item type, read from its Property rows when first asked for and kept
    /// until a Property or ItemType item changes; a multilingual property also has a column per
    /// language, found by its column name or by property and language.
    /// </summary>
    [CacheDependency(CacheSegmentType.Item, typeof(ItemTypePropertiesInfo), nameof(ItemTypePropertiesInfo.GetItemTypeDependencies))]
    internal class CacheItemTypeProperties : ICacheProperties
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;
        private readonly ICacheI18NHelper _cacheI18NHelper;

        public CacheItemTypeProperties(ICache cache, IDatabase database, ICacheI18NHelper cacheI18NHelper)
        {
            _cache = cache;
            _database = database;
            _cacheI18NHelper = cacheI18NHelper;
        }

        /// <summary>
        /// The language list is read inside the factory, so it is the list at the time the entry is
        /// built.
        /// </summary>
        private ItemTypePropertiesInfo Get(string itemTypeId) => _cache.CacheDriver(ItemTypePropertiesInfo.GetKey(itemTypeId),
            key => ItemTypePropertiesInfo.GetInstance(itemTypeId, _database.InnDatabase, _cacheI18NHelper.GetLanguagesList()));

        public PropertiesList GetPropertiesList(string sourceId)
        {
            // A null source id gives an empty list without a cache call. The language entries in
            // Translations are never part of this list.
            return new PropertiesList(sourceId == null ? Enumerable.Empty<PropertyInfo>() : Get(sourceId).Properties);
        }

        public PropertyInfo GetPropertyInfoById(string sourceId, string propId)
        {
            // This is a linear search over the plain properties with ids compared ignoring case.
            // It returns null when nothing matches, including for a null source id.
            return GetPropertiesList(sourceId).FirstOrDefault(p => string.Equals(p.Id, propId, StringComparison.OrdinalIgnoreCase));
        }

        public PropertyInfo GetPropertyInfo(string sourceId, string propName)
        {
            if (sourceId == null)
            {
                return null;
            }

            var info = Get(sourceId);
            // A plain property wins over a language entry with the same name. For example, a
            // multilingual property "title" and a language whose Suffix is "_x" give an entry
            // named "title_x", which only the second search can find.
            return info.Properties.FirstOrDefault(p => string.Equals(p.Name, propName, StringComparison.OrdinalIgnoreCase))
                ?? info.Translations.FirstOrDefault(p => string.Equals(p.Name, propName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The column of the multilingual property in the language; without a language, the property.</summary>
        public PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName, string languageCode)
        {
            // An empty or null language code falls back to the name lookup, and a null item type
            // id does too, which then returns null. Otherwise propertyName is matched against
            // MlPropName, the base name, not the suffixed column name, together with the language
            // code.
            return string.IsNullOrEmpty(languageCode) || itemTypeId == null
                ? GetPropertyInfo(itemTypeId, propertyName)
                : Get(itemTypeId).Translations.FirstOrDefault(p => string.Equals(p.MlPropName, propertyName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(p.LangCode, languageCode, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The properties of one item type, in their sort order, and the language columns of its multilingual ones.</summary>
    [Serializable]
    internal class ItemTypePropertiesInfo : ICacheable
    {
        private const string PropertiesCacheId = "5E2A7C9B1D3F4E6A8C0B2D4F6E8A1C3B";

        /// <summary>
        /// This is kept only so that the item type's own id is listed among the entry's
        /// dependencies.
        /// </summary>
        private string _itemTypeId;

        public List<PropertyInfo> Properties { get; } = new List<PropertyInfo>();

        /// <summary>
        /// Holds one entry per multilingual property per language, in property order and then in
        /// language-list order.
        /// </summary>
        public List<PropertyInfo> Translations { get; } = new List<PropertyInfo>();

        /// <summary>
        /// The dependencies are every property id plus the item type id. Language entries reuse
        /// their property's id, so they add no new ids.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => Properties.Select(p => p.Id).Append(_itemTypeId).ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "ItemType", "Property" }, PropertiesCacheId);
        }

        internal static ArrayList GetKey(string itemTypeId)
        {
            // The key carries the item type id, so each item type gets its own entry, unlike the
            // single-entry caches in this folder.
            return new ArrayList { "GetPropertiesFromCache", itemTypeId };
        }

        internal static ItemTypePropertiesInfo GetInstance(string itemTypeId, InnovatorDatabase database, IList<LanguageInfo> languages)
        {
            var info = new ItemTypePropertiesInfo { _itemTypeId = itemTypeId };
            // The query is parameterized by the item type id. NAME breaks ties in SORT_ORDER, and
            // this order is the order callers of GetPropertiesList see.
            using var rows = database.ExecuteSelectCommand(
                "SELECT [ID],[NAME],[LABEL],[DATA_TYPE],[DATA_SOURCE],[FOREIGN_PROPERTY],[PATTERN],[DEFAULT_VALUE],[STORED_LENGTH],[PREC],[SCALE]," +
                "[IS_REQUIRED],[READONLY],[IS_HIDDEN2],[IS_FEDERATED],[COLUMN_ALIGNMENT],[COLUMN_WIDTH],[SORT_ORDER],[CLASS_PATH],[KEYED_NAME_ORDER] FROM " +
                database.GetTableName("Property") + database.GetIsolationLevelSqlHintsForCacheQueries(true) + " WHERE [SOURCE_ID]=@id ORDER BY [SORT_ORDER],[NAME]",
                new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, itemTypeId } });
            for (; !rows.Eof; rows.MoveNext())
            {
                var property = new PropertyInfo
                {
                    Id = rows.GetValue<string>("ID"),
                    SourceId = itemTypeId,
                    Name = rows.GetValue<string>("NAME"),
                    Label = rows.GetValue<string>("LABEL"),
                    DataType = DataTypesConverter.StringToInnDataTypes(rows.GetValue<string>("DATA_TYPE")),
                    DataSource = rows.GetValue<string>("DATA_SOURCE"),
                    ForeignProperty = rows.GetValue<string>("FOREIGN_PROPERTY"),
                    Pattern = rows.GetValue<string>("PATTERN"),
                    DefaultValue = rows.GetValue<string>("DEFAULT_VALUE"),
                    StoredLength = Number(rows["STORED_LENGTH", null]),
                    Prec = Number(rows["PREC", null]),
                    Scale = Number(rows["SCALE", null]),
                    IsRequired = rows.GetValue<string>("IS_REQUIRED") == "1",
                    Readonly = rows.GetValue<string>("READONLY") == "1",
                    IsHidden2 = rows.GetValue<string>("IS_HIDDEN2") == "1",
                    IsFederated = rows.GetValue<string>("IS_FEDERATED") == "1",
                    ColumnAlignment = rows.GetValue<string>("COLUMN_ALIGNMENT"),
                    ColumnWidth = Number(rows["COLUMN_WIDTH", null]),
                    SortOrder = Number(rows["SORT_ORDER", null]),
                    ClassPath = rows.GetValue<string>("CLASS_PATH"),
                    KeyedNameOrder = Number(rows["KEYED_NAME_ORDER", null]),
                };
                info.Properties.Add(property);
                // Only MultilingualString properties get language entries. Each copies the id,
                // data type and stored length, is marked as a translation, and keeps the base name
                // in MlPropName and the language code in LangCode. With three languages, one
                // multilingual property adds three entries.
                if (property.DataType == InnovatorDataType.MultilingualString)
                {
                    info.Translations.AddRange(languages.Select(language => new PropertyInfo
                    {
                        Id = property.Id,
                        SourceId = itemTypeId,
                        Name = property.Name + language.Suffix,
                        DataType = property.DataType,
                        StoredLength = property.StoredLength,
                        IsTranslation = true,
                        MlPropName = property.Name,
                        LangCode = language.Code,
                    }));
                }
            }

            return info;
        }

        /// <summary>
        /// When the indexer yields null, the result stays null. Any other value is converted with
        /// the invariant culture, so non-numeric text or a value beyond Int32 range throws.
        /// </summary>
        private static int? Number(object value) => value == null ? null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }
}
