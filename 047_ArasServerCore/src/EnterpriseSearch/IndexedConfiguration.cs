using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// Indexed configuration
    /// </summary>
    internal class IndexedConfiguration
    {
        private readonly string _name;

        /// <summary>
        /// Id of the indexed configuration
        /// </summary>
        public string Id { get; }

        public ItemTypeInfo RootType { get; }

        /// <summary>
        /// Item types, that are indexed by this configuration
        /// </summary>
        public List<ItemTypeConfiguration> IndexedItemTypes { get; }

        /// <summary>
        /// Files, that are indexed by this configuration
        /// </summary>
        public List<FileConfiguration> IndexedFiles { get; }


        /// <summary>
        /// Indexed configuration of the root item
        /// </summary>
        public ItemTypeConfiguration RootConfiguration => IndexedItemTypes.FirstOrDefault(c => c.IsRoot);

        /// <summary>
        /// Gets all the indexed configuratins as a single collection.
        /// </summary>
        public ICollection<ItemTypeConfiguration> AllIndexedConfigurations
        {
            // Built fresh on each call; the read-only copy does not follow later changes to the
            // two lists.
            get
            {
                var indexedTypeConfiguration = new List<ItemTypeConfiguration>();
                indexedTypeConfiguration.AddRange(IndexedItemTypes);
                indexedTypeConfiguration.AddRange(IndexedFiles);
                return indexedTypeConfiguration.AsReadOnly();
            }
        }


        internal IndexedConfiguration(string id, string name, ItemTypeInfo rootType)
        {
            Id = id;
            this._name = name;
            RootType = rootType;
            IndexedItemTypes = new List<ItemTypeConfiguration>();
            IndexedFiles = new List<FileConfiguration>();
        }

        /// <summary>
        /// String representation for logging
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ES Indexed Configuration \"{0}\" of item type \"{1}\"", this._name, this.RootType.Name);
        }

        /// <summary>
        /// Counts the indexing type entries.
        /// </summary>
        public int CountIndexingTypeEntries(string indexedTypeId)
        {
            // Files count too, so the "File" type is matched once per file configuration.
            return this.AllIndexedConfigurations.Count(it => it.IndexedType.Id == indexedTypeId);
        }

        /// <summary>
        /// Counts the tracking relationship entries.
        /// </summary>
        public int CountTrackingRelationshipEntries(string indexedTypeId)
        {
            // Counts only tracking-relationship members of the given type across all discovery
            // paths, including those of files.
            return this.AllIndexedConfigurations.Sum(indexedType =>
                indexedType.DiscoveryPath.Members.Count(m => m.ItemType.Id == indexedTypeId && m.IsTrackingRelationship));
        }

        /// <summary>
        /// Gets all the types with configured Versionable property
        /// </summary>
        public Dictionary<ItemTypeConfiguration, List<ItemTypeInfo>> GetVersionedItemTypes()
        {
            var obj = new Dictionary<ItemTypeConfiguration, List<ItemTypeInfo>>();
            foreach (ItemTypeConfiguration current in AllIndexedConfigurations)
            {
                // Keys are configuration instances; each appears once because the source
                // collection has no duplicates.
                obj[current] = current.DiscoveryPath.GetVersionedItemTypes();
            }
            return obj;
        }
    }
}
