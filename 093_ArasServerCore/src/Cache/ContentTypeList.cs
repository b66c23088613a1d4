/*
 * Loads every row of cmf_ContentType into one cacheable list of id and linked item type pairs. It
 * is cached under a single fixed key, and its invalidation is tied to ContentTypeInfo's dependency
 * region.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Every content type, by its id and linked item type; cached under one key.</summary>
    [Serializable]
    public class ContentTypeList : ICacheable
    {
        public List<ContentTypeInfo> ContentTypeInfoList { get; } = new List<ContentTypeInfo>();

        public static ArrayList GetKey() => new ArrayList(1) { "ContentTypeList" };

        public static CacheItemTypeRegion GetItemTypeDependencies() => ContentTypeInfo.GetItemTypeDependencies();

        public static ContentTypeList GetInstance(IInnovatorDatabase database)
        {
            var list = new ContentTypeList();
            // The select has no filter, so each row becomes one entry, in the order the database
            // returns them.
            using var rs = database.ExecuteSelectCommand(
                "SELECT [id], [linked_item_type] FROM " + database.GetTableName("cmf_ContentType"));
            while (!rs.Eof)
            {
                list.ContentTypeInfoList.Add(new ContentTypeInfo
                {
                    Id = rs.GetValue<string>("id"),
                    LinkedItemTypeId = rs.GetValue<string>("linked_item_type"),
                });
                rs.MoveNext();
            }

            return list;
        }

        /// <summary>
        /// Shares ContentTypeInfo's region id, so clearing that region also drops this list.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => [ContentTypeInfo.RegionId];
    }
}
