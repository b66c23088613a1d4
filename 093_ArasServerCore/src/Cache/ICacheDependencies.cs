using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Every registered cache dependency, looked up by type or by changed item type.</summary>
    public interface ICacheDependencies
    {
        /// <summary>True when a cached type depends on any of the item types.</summary>
        bool HasDependence(List<string> affectedItemTypeNames);

        /// <summary>The dependencies on any of the item types.</summary>
        List<ICacheableDependency> GetICacheableList(List<string> affectedItemTypeNames);

        /// <summary>The segment of the cached type, or null when it is not registered.</summary>
        CacheSegmentType? GetSegmentType(Type type);

        List<CacheSegmentType> GetCacheSegmentTypeList();
    }
}
