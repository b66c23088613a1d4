/*
 * Holds the registered cacheable dependencies and answers which of them depend on given item type
 * names, which segment a cacheable type uses, and which segments are in use at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <inheritdoc />
    internal class CacheDependencies : ICacheDependencies
    {
        /// <summary>
        /// Filled once by the constructor; the set drops entries it considers equal.
        /// </summary>
        internal HashSet<ICacheableDependency> Cacheables { get; } = new HashSet<ICacheableDependency>();

        public CacheDependencies(IEnumerable<ICacheableDependency> dependencies)
        {
            foreach (var dependency in dependencies)
            {
                Cacheables.Add(dependency);
            }
        }

        /// <inheritdoc />
        public bool HasDependence(List<string> affectedItemTypeNames)
        {
            // Item type names are matched with ItemTypeNameComparer rather than the default string
            // comparison.
            return Cacheables.Any(x => affectedItemTypeNames.Any(name =>
                x.ItemTypeRegion.ItemTypes.Contains(name, ItemTypeNameComparer.Instance)));
        }

        /// <inheritdoc />
        public List<ICacheableDependency> GetICacheableList(List<string> affectedItemTypeNames)
        {
            var allCacheables = Cacheables.Where(x => affectedItemTypeNames.Any(name =>
                x.ItemTypeRegion.ItemTypes.Contains(name, ItemTypeNameComparer.Instance)));

            return allCacheables.ToList();
        }

        /// <inheritdoc />
        public CacheSegmentType? GetSegmentType(Type type)
        {
            // The first dependency whose Cacheable is exactly this type wins, with no base-type
            // matching. A null result makes BaseCache throw.
            return Cacheables.FirstOrDefault(x => x.Cacheable == type)?.CacheSegmentType;
        }

        /// <inheritdoc />
        public List<CacheSegmentType> GetCacheSegmentTypeList()
        {
            // Each segment appears once, however many dependencies use it.
            return Cacheables.Select(dependency => dependency.CacheSegmentType).Distinct().ToList();
        }
    }
}
