using System;

namespace Aras.Server.Core
{
    /// <summary>
    /// Puts a cached type into a segment; the named static method of that type returns the
    /// <see cref="CacheItemTypeRegion"/> whose item type changes drop its entries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CacheDependencyAttribute : Attribute
    {
        public CacheDependencyAttribute(CacheSegmentType cacheSegmentType, Type cacheable, string itemTypeDependenciesMethod)
        {
            CacheSegmentType = cacheSegmentType;
            Cacheable = cacheable;
            ItemTypeDependenciesMethod = itemTypeDependenciesMethod;
        }

        /// <summary>An item-segment dependency whose type names its regions in GetItemTypeDependencies().</summary>
        public CacheDependencyAttribute(Type cacheable) : this(CacheSegmentType.Item, cacheable, "GetItemTypeDependencies")
        {
        }

        public CacheSegmentType CacheSegmentType { get; }

        public Type Cacheable { get; }

        public string ItemTypeDependenciesMethod { get; }
    }
}
