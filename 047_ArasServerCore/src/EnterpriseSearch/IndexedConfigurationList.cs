/*
 * Loads every Enterprise Search indexed configuration from the database into a cacheable list. For
 * each configuration row, the constructor reads its indexed types through the
 * configuration-to-type relationship table, their property rows and its indexed files. From these
 * it builds IndexedConfiguration, ItemTypeConfiguration and FileConfiguration objects and records
 * each row id it read as a cache dependency. Table names and the User and Identity item type ids
 * live in static fields, which the constructor fills before the static query helpers use them, so
 * every new instance overwrites them. The public methods count entries or look up configurations
 * across the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.IOME;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// List of indexed configurations
    /// </summary>
    internal class IndexedConfigurationList : List<IndexedConfiguration>, ICacheable
    {
        /// <summary>
        /// Column aliases given to the relationship id and the indexed type id in getIndexedTypes;
        /// the constructor reads those columns back by these same names.
        /// </summary>
        private const string PropertyIid = "iId";
        private const string PropertyRid = "rId";

#pragma warning disable S2223 // Non-constant static fields should not be visible
        /// <summary>
        /// Set on each construction from the item type cache and visible to other internal code.
        /// </summary>
        internal static string ItemTypeIdUser;
        internal static string ItemTypeIdIdentity;
#pragma warning restore S2223 // Non-constant static fields should not be visible

        /// <summary>
        /// Static table names shared by all instances; the constructor must assign them before
        /// calling the query helpers, which build their SQL from them.
        /// </summary>
        private static string _tableNameIndexedConfiguration;
        private static string _tableNameIndexedType;
        private static string _tableNameIndexedConfigurationType;
        private static string _tableNameIndexedFile;
        private static string _tableNameIndexedProperty;

        /// <summary>
        /// Cache id shared by GetItemTypeDependencies and GetKey.
        /// </summary>
        private const string IndexedConfigurationCacheId = "6B7FE79A5BDF489CA2F77890CA905542";

        /// <summary>
        /// Ids of every configuration, relationship, indexed type, property and file row read
        /// during construction.
        /// </summary>
        private readonly string[] _idsToUpdate;

        /// <summary>
        /// Returns an array of guids that this cache item depends on.
        /// </summary>
        public string[] GetGuidsItemDependsOn()
        {
            // Returns the array fixed at construction as is.
            return _idsToUpdate;
        }

        /// <summary>
        /// Gets item type dependencies
        /// </summary>
        /// <returns></returns>
        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            // Pairs the five item types whose tables the constructor reads with the same cache id
            // that GetKey uses.
            return new CacheItemTypeRegion(new[]
            {
                EsConstants.ItemTypeIndexedConfiguration,
                EsConstants.ItemTypeIndexedConfigurationType,
                EsConstants.ItemTypeIndexedType,
                EsConstants.ItemTypeIndexedFile,
                EsConstants.ItemTypeIndexedProperty
            }, IndexedConfigurationCacheId);
        }

        /// <summary>
        /// Returns key
        /// </summary>
        internal static ArrayList GetKey()
        {
            // The first element matches the ES_IndexedConfiguration type name.
            return new ArrayList() { "ES_IndexedConfiguration", IndexedConfigurationCacheId };
        }

        /// <summary>
        /// Factory method that creates the instance of this type.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="cacheItemType"></param>
        /// <param name="cacheProperties"></param>
        public static IndexedConfigurationList GetInstance(IDatabase database, 
            ICacheItemType cacheItemType, 
            ICacheProperties cacheProperties)
        {
            // Each call runs the constructor, and with it the whole set of database queries.
            return new IndexedConfigurationList(database, cacheItemType, cacheProperties);
        }

        private IndexedConfigurationList(IDatabase database,
            ICacheItemType cacheItemType, ICacheProperties cacheProperties)
        {
            var idsToUpdate = new List<string>();
            ItemTypeIdUser = cacheItemType.GetItemType(CriteriaType.Name, "User").Id;
            ItemTypeIdIdentity = cacheItemType.GetItemType(CriteriaType.Name, "Identity").Id;

            var connection = database.InnDatabase;
            // Resolved before the first query, because the helper methods interpolate these names
            // into their SQL.
            _tableNameIndexedConfiguration = connection.GetTableName(EsConstants.ItemTypeIndexedConfiguration);
            _tableNameIndexedType = connection.GetTableName(EsConstants.ItemTypeIndexedType);
            _tableNameIndexedConfigurationType = connection.GetTableName(EsConstants.ItemTypeIndexedConfigurationType);
            _tableNameIndexedProperty = connection.GetTableName(EsConstants.ItemTypeIndexedProperty);
            _tableNameIndexedFile = connection.GetTableName(EsConstants.ItemTypeIndexedFile);

            // Must run before any FileConfiguration is built below, because that constructor
            // passes the static File type to its base.
            FileConfiguration.InitializeFileItemType(cacheItemType);

            var indexedConfigurationData = getIndexedConfigurations(connection);
            // Each nested reader advances with MoveNext at the end of its loop body; a loop
            // without that call would never reach Eof.
            while (!indexedConfigurationData.Eof)
            {
                string indexedConfigurationId = indexedConfigurationData.GetValue<string>(EsConstants.PropertyId);
                string rootTypeId = indexedConfigurationData.GetValue<string>(EsConstants.PropertyRootType);
                string indexedConfigurationName = indexedConfigurationData.GetValue<string>(EsConstants.PropertyName);

                var indexedConfig = new IndexedConfiguration(
                    indexedConfigurationId,
                    indexedConfigurationName,
                    cacheItemType.GetItemType(CriteriaType.Id, rootTypeId));
                // The configuration is added to the list before its types and files are filled in,
                // and those are appended to this same object.
                Add(indexedConfig);

                // Each row pairs the relationship id (rId) with the related indexed type id (iId)
                // for this configuration.
                var indexedTypeData = getIndexedTypes(connection, indexedConfigurationId);

                while (!indexedTypeData.Eof)
                {
                    string itrId = indexedTypeData.GetValue<string>(PropertyRid);
                    string itId = indexedTypeData.GetValue<string>(PropertyIid);
                    string discoveryPath = indexedTypeData.GetValue<string>(EsConstants.PropertyDiscoveryPath);
                    string indexedTypeId = indexedTypeData.GetValue<string>(EsConstants.PropertyIndexedType);

                    // The indexed_type column holds an item type id, which is resolved through the
                    // cache.
                    var indexedType = cacheItemType.GetItemType(CriteriaType.Id, indexedTypeId);

                    // Id becomes the ES_IndexedType id and RelationshipId becomes the relationship
                    // row id; these are the two keys the Find methods use.
                    indexedConfig.IndexedItemTypes.Add(
                        new ItemTypeConfiguration(indexedConfig, itId, itrId, indexedType, discoveryPath, cacheItemType, cacheProperties));

                    // Property rows are read here only to collect their ids; the other selected
                    // columns are not used in this loop.
                    var indexedPropertyData = getIndexedProperties(connection, itId);

                    while (!indexedPropertyData.Eof)
                    {
                        string indexedPropertyId = indexedPropertyData.GetValue<string>(EsConstants.PropertyId);
                        idsToUpdate.Add(indexedPropertyId);
                        indexedPropertyData.MoveNext();
                    }

                    // A configuration with one type that has properties p1 and p2, plus one file
                    // f, yields p1, p2, rId, iId, f and then the configuration id.
                    idsToUpdate.Add(itrId);
                    idsToUpdate.Add(itId);
                    indexedTypeData.MoveNext();
                }

                var indexedFileData = getIndexedFiles(connection, indexedConfigurationId);
                while (!indexedFileData.Eof)
                {
                    string indexedFileId = indexedFileData.GetValue<string>(EsConstants.PropertyId);
                    string discoveryPath = indexedFileData.GetValue<string>(EsConstants.PropertyDiscoveryPath);
                    string extensions = indexedFileData.GetValue<string>(EsConstants.PropertyExtensions);

                    // Files are kept apart from IndexedItemTypes but still appear in
                    // AllIndexedConfigurations.
                    indexedConfig.IndexedFiles.Add(
                        new FileConfiguration(indexedConfig, indexedFileId, discoveryPath, cacheItemType, cacheProperties, extensions));
                    idsToUpdate.Add(indexedFileId);
                    indexedFileData.MoveNext();
                }

                idsToUpdate.Add(indexedConfigurationId);
                indexedConfigurationData.MoveNext();
            }

            _idsToUpdate = idsToUpdate.ToArray();
        }

        private static InnovatorDataSet getIndexedConfigurations(
            InnovatorDatabase connection)
        {
            // Each helper places the hint text from GetIsolationLevelSqlHintsForCacheQueries(true)
            // after every table reference.
            string query = $@"
select [{EsConstants.PropertyId}], [{EsConstants.PropertyRootType}], [{EsConstants.PropertyName}]
from {_tableNameIndexedConfiguration} {connection.GetIsolationLevelSqlHintsForCacheQueries(true)}".ToString(CultureInfo.InvariantCulture);

            var parameters = new InnovatorDBCommandParameterCollection();
            return InnovatorDatabase.ExecuteSelectCommand(connection.CreateCommand(query, parameters));
        }

        private static InnovatorDataSet getIndexedTypes(
            InnovatorDatabase connection,
            string indexedConfigurationId)
        {
            string query = $@"select R.[{EsConstants.PropertyId}] '{PropertyRid}', I.[{EsConstants.PropertyId}] '{PropertyIid}', R.[{EsConstants.PropertyDiscoveryPath}], I.[{EsConstants.PropertyIndexedType}]
from {_tableNameIndexedConfigurationType} R {connection.GetIsolationLevelSqlHintsForCacheQueries(true)}
inner join {_tableNameIndexedType} I {connection.GetIsolationLevelSqlHintsForCacheQueries(true)} on I.[{EsConstants.PropertyId}] = R.[{EsConstants.PropertyRelatedId}]
where R.[{EsConstants.PropertySourceId}] = @sourceId".ToString(CultureInfo.InvariantCulture);

            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@sourceId", InnovatorDataType.Id, indexedConfigurationId);
            return InnovatorDatabase.ExecuteSelectCommand(connection.CreateCommand(query, parameters));
        }

        private static InnovatorDataSet getIndexedFiles(
            InnovatorDatabase connection,
            string indexedConfigurationId)
        {
            // Returns the file rows whose source_id is the given configuration.
            string query = $@"
select [{EsConstants.PropertyId}], [{EsConstants.PropertyDiscoveryPath}], [{EsConstants.PropertyExtensions}]
from {_tableNameIndexedFile} {connection.GetIsolationLevelSqlHintsForCacheQueries(true)}
where [{EsConstants.PropertySourceId}] = @sourceId".ToString(CultureInfo.InvariantCulture);

            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@sourceId", InnovatorDataType.Id, indexedConfigurationId);
            return InnovatorDatabase.ExecuteSelectCommand(connection.CreateCommand(query, parameters));
        }

        private static InnovatorDataSet getIndexedProperties(
            InnovatorDatabase connection,
            string indexedTypeId)
        {
            // source_id here is the ES_IndexedType id, which the caller holds as iId.
            string query = $@"select [{EsConstants.PropertyId}], [{EsConstants.PropertyPropertyName}], [{EsConstants.PropertyIsSearch}], [{EsConstants.PropertyIsFacet}], [{EsConstants.PropertyIsUi}]
from {_tableNameIndexedProperty} {connection.GetIsolationLevelSqlHintsForCacheQueries(true)}
where [{EsConstants.PropertySourceId}] = @sourceId".ToString(CultureInfo.InvariantCulture);

            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@sourceId", InnovatorDataType.Id, indexedTypeId);
            return InnovatorDatabase.ExecuteSelectCommand(connection.CreateCommand(query, parameters));
        }

        /// <summary>
        /// Counts the indexing type entries.
        /// Needs to be used with Versionable changes flag.
        /// </summary>
        public int CountIndexingTypeEntries(string indexedTypeId)
        {
            // Sums the count from each configuration; each one counts the entries in
            // AllIndexedConfigurations, files included, whose IndexedType id equals the argument.
            return this.Sum(ic => ic.CountIndexingTypeEntries(indexedTypeId));
        }

        /// <summary>
        /// Counts the tracking relationship entries.
        /// Needs to be used with Versionable changes flag.
        /// </summary>
        public int CountTrackingRelationshipEntries(string indexedTypeId)
        {
            // Sums, over all configurations, the discovery path members of this type that are
            // flagged as tracking relationships.
            return this.Sum(ic => ic.CountTrackingRelationshipEntries(indexedTypeId));
        }

        /// <summary>
        /// Counts the versionable type entries.
        /// </summary>
        public int CountVersionableTypeEntries(ItemTypeInfo itemType)
        {
            // Counts every occurrence of the type in each configuration's versioned type lists, so
            // a type listed by two indexed types counts twice.
            int c = 0;
            foreach (var indexedConfiguration in this)
            {
                foreach (var indexedType in indexedConfiguration.GetVersionedItemTypes().Values)
                {
                    c += indexedType.Count(it => it.Id == itemType.Id);
                }
            }
            return c;
        }

        /// <summary>
        /// Finds the indexed item type by relationship id.
        /// </summary>
        public ItemTypeConfiguration FindIndexedItemTypeByRelationshipId(string indexedConfigurationTypeId)
        {
            // Searches AllIndexedConfigurations, so file entries can match too, through a
            // RelationshipId equal to their Id.
            return FindByCriteria(_ => _.AllIndexedConfigurations, _ => _.RelationshipId, indexedConfigurationTypeId);
        }

        /// <summary>
        /// Finds the indexed item type by the its id.
        /// </summary>
        public ItemTypeConfiguration FindIndexedItemTypeById(string indexedItemTypeId)
        {
            // Searches only IndexedItemTypes, so a file entry id finds nothing and throws.
            return FindByCriteria(_ => _.IndexedItemTypes, _ => _.Id, indexedItemTypeId);
        }

        /// <summary>
        /// Finds the indexed item type by the criteria.
        /// </summary>
        private ItemTypeConfiguration FindByCriteria(
            Func<IndexedConfiguration, IEnumerable<ItemTypeConfiguration>> listSelector,
            Func<ItemTypeConfiguration, string> propertySelector,
            string criteria)
        {
            // Configurations are checked in load order, and the first match wins.
            foreach (var ic in this)
            {
                var configuration = listSelector(ic).FirstOrDefault(it => propertySelector(it) == criteria);
                if (configuration != null)
                {
                    return configuration;
                }
            }
            // When nothing matches, this throws InconsistentEsConfigException instead of returning
            // null.
            throw new InconsistentEsConfigException();
        }
    }
}
