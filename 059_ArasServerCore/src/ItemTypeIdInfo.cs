/*
 * Caches an item type's id under its name. The entry is in the ItemType region and also depends on
 * the found id.
 */
using System;
using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>The id of an item type, cached by its name.</summary>
    [Serializable]
    internal class ItemTypeIdInfo : ICacheable
    {
        public string Value { get; set; }

        public static ArrayList GetKey(string name) => new ArrayList(2) { "GetItemTypeIdFromCache", name };

        public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["ItemType"]);

        /// <summary>Null when no item type has the name.</summary>
        public static ItemTypeIdInfo GetInstance(string name, IInnovatorDatabase database)
        {
            using var rs = database.ExecuteSelectCommand("SELECT [id] FROM " + database.GetTableName("ItemType") + " WHERE [name]=@name",
                new InnovatorDBCommandParameterCollection { { "@name", InnovatorDataType.String, name } });
            // When names are not unique only the first row is used; no row gives null, so nothing
            // depends on an id.
            return rs.Eof ? null : new ItemTypeIdInfo { Value = rs.GetValue<string>("id") };
        }

        /// <summary>
        /// Value is the only dependency.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => [Value];
    }
}
