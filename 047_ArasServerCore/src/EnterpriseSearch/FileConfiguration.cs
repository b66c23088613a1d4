/*
 * Describes a file entry of an indexed configuration; its type is always the File item type and it
 * carries upper-cased extensions.
 */
namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// Indexing configuration of files
    /// </summary>
    internal class FileConfiguration : ItemTypeConfiguration
    {
        private static ItemTypeInfo _fileItemType;

        /// <summary>
        /// The id serves as both Id and RelationshipId, and InitializeFileItemType must have set
        /// the shared File type beforehand.
        /// </summary>
        internal FileConfiguration(IndexedConfiguration indexedConfiguration, string id, string discoveryPath, ICacheItemType cacheItemType, ICacheProperties cacheProperties, string extensions)
            : base(indexedConfiguration, id, id, _fileItemType, discoveryPath, cacheItemType, cacheProperties)
        {
            // For example, "pdf,docx" becomes "PDF,DOCX", and null stays null.
            Extensions = extensions?.ToUpperInvariant();
        }

        /// <summary>
        /// Upper-cased file extensions
        /// </summary>
        public string Extensions { get; }

        internal static void InitializeFileItemType(ICacheItemType cacheItemType)
        {
            _fileItemType = cacheItemType.GetItemType(CriteriaType.Name, "File");
        }
    }
}
