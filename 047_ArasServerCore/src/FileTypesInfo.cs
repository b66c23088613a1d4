/*
 * Loads each FileType row's id and extension into an id-keyed dictionary that the server cache
 * holds. GetKey and GetItemTypeDependencies give the cache key and the FileType region, both tied
 * to the same cache id. GetGuidsItemDependsOn lists every loaded id, so a change to any of them
 * drops the entry.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// One FileType: the comma-separated extensions it stands for.
    /// </summary>
    internal class FileTypeInfo
    {
        public FileTypeInfo(string extension)
        {
            Extension = extension;
        }

        public string Extension { get; }
    }

    /// <summary>
    /// The FileType items by id, cached so that a change to any FileType drops the entry.
    /// </summary>
    internal class FileTypesInfo : ICacheable
    {
        /// <summary>
        /// Shared by the cache key and the item type region so both point at the same entry.
        /// </summary>
        private const string FileTypesCacheId = "0D6E4B1F9C2A4F3B8E5D7A6C1B2F3E4D";
        private readonly Dictionary<string, FileTypeInfo> _byId = new Dictionary<string, FileTypeInfo>();

        public IDictionary<string, FileTypeInfo> ById => _byId;

        /// <summary>
        /// Returns a copy of the current keys; an empty table gives an empty array.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => new List<string>(_byId.Keys).ToArray();

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "FileType" }, FileTypesCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList { "GetFileTypesFromCache", FileTypesCacheId };
        }

        internal static FileTypesInfo GetInstance(InnovatorDatabase connection)
        {
            var fileTypes = new FileTypesInfo();
            // Adds the isolation-level hints the database uses for cache queries.
            using (InnovatorDataSet rs = connection.ExecuteSelectCommand("SELECT [ID],[EXTENSION] FROM " + connection.GetTableName("FileType") + connection.GetIsolationLevelSqlHintsForCacheQueries(true)))
            {
                // A repeated id overwrites the earlier entry, so the last row read wins.
                for (; !rs.Eof; rs.MoveNext())
                    fileTypes._byId[rs.GetValue<string>("ID")] = new FileTypeInfo(rs.GetValue<string>("EXTENSION"));
            }
            return fileTypes;
        }
    }
}
