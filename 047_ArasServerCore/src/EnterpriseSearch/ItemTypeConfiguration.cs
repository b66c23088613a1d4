/*
 * Holds one indexed item type within an indexed configuration and parses its discovery path
 * against the configuration's root type at construction.
 */
namespace Aras.Server.Core.EnterpriseSearch
{
    internal class ItemTypeConfiguration
    {
        /// <summary>
        /// Id of the indexed type
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Id of the configuration-to-type relationship row; FindIndexedItemTypeByRelationshipId
        /// matches on this value.
        /// </summary>
        public string RelationshipId { get; }

        public ParsedDiscoveryPath DiscoveryPath { get; }

        public ItemTypeInfo IndexedType { get; }

        public IndexedConfiguration IndexedConfiguration { get; }

        /// <summary>
        /// True if this item type configuration defines the root
        /// </summary>
        public bool IsRoot => DiscoveryPath.IsRoot;
        internal ItemTypeConfiguration(IndexedConfiguration indexedConfiguration, string id, string relationshipId, ItemTypeInfo indexedType, string discoveryPath, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
        {
            Id = id;
            RelationshipId = relationshipId;
            IndexedConfiguration = indexedConfiguration;
            IndexedType = indexedType;
            // RootType is read from the configuration here, so it must already be set; IsRoot
            // depends on the result of this parse.
            DiscoveryPath = new ParsedDiscoveryPath(indexedConfiguration.RootType, indexedType, discoveryPath, cacheItemType, cacheProperties);
        }
    }
}
