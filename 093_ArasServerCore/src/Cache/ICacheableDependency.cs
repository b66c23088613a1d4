using System;

namespace Aras.Server.Core
{
    /// <summary>A cached type, its segment and the item types whose changes invalidate it.</summary>
    public interface ICacheableDependency
    {
        Type Cacheable { get; }

        CacheSegmentType CacheSegmentType { get; }

        CacheItemTypeRegion ItemTypeRegion { get; }
    }
}
