/*
 * Serializable cache entry for one identity list. It holds the same three values as
 * IdentityListInfo and supplies its cache key and dependencies.
 */
using System;
using System.Collections;
using Aras.IOME;

namespace Aras.Server.Core.Application.IdentityList
{
    [Serializable]
    internal class IdentityListInfoCacheable : ICacheable
    {
        internal const string TypeCacheId = "F685F4A562294B98A5E377E4F7F5F7B2";
        internal const string ItemTypeName = "IdentityListInfo";

        internal string IdentityListId { get; set; }

        internal DateTime LastActivityTime { get; set; }

        internal string IdentityList { get; set; }

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            var itemTypeNames = new[] { ItemTypeName };
            return new CacheItemTypeRegion(itemTypeNames);
        }

        /// <summary>
        /// The key is the fixed operation name, the list ID and TypeCacheId. For example, ID "X"
        /// gives ["GetIdentityListInfo", "X", TypeCacheId].
        /// </summary>
        internal static ArrayList GetKey(string identityListId)
        {
            return new ArrayList
            {
                "GetIdentityListInfo",
                identityListId,
                TypeCacheId,
            };
        }

        /// <summary>
        /// Reports the list's own ID as the only ID this entry depends on.
        /// </summary>
        public string[] GetGuidsItemDependsOn()
        {
            return new string [] { IdentityListId };
        }
    }
}
