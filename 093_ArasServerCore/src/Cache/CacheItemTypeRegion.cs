using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// The item types whose changes invalidate one kind of cached value, and the optional region id
    /// sent along with the changed ids so entries keyed by that id are dropped too.
    /// </summary>
    public sealed class CacheItemTypeRegion
    {
        public CacheItemTypeRegion(IEnumerable<string> itemTypes, string regionId = null)
        {
            ItemTypes = new List<string>(itemTypes).AsReadOnly();
            RegionId = regionId;
        }

        public IReadOnlyList<string> ItemTypes { get; }

        public string RegionId { get; }
    }
}
