/*
 * Serves file type information through the shared cache, building it from the raw
 * InnovatorDatabase through FileTypesInfo under that type's own key.
 */
using Aras.IOM;

namespace Aras.Server.Core
{
    [CacheDependency(
    CacheSegmentType.Extension,
    typeof(FileTypesInfo),
    nameof(FileTypesInfo.GetItemTypeDependencies))]
    internal class CacheFileType : ICacheFileType
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        public CacheFileType(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be reached through an
        /// ICacheFileType reference.
        /// </summary>
        FileTypesInfo ICacheFileType.GetFileTypes()
        {
            return _cache.CacheDriver(FileTypesInfo.GetKey(), key => FileTypesInfo.GetInstance(_database.InnDatabase));
        }
    }
}
