/*
 * Scans every type of an assembly for CacheDependency attributes. For each attribute it calls the
 * named static method on the cacheable type to get its item type region, then registers the result
 * as an ICacheableDependency instance in the Autofac container. The method runs once at
 * registration, so a region never changes afterwards.
 */
using System;
using System.Reflection;
using Autofac;

namespace Aras.Server.Core
{
    /// <summary>
    /// Registers the <see cref="CacheDependencyAttribute"/>s of an assembly's classes as
    /// <see cref="ICacheableDependency"/> instances, which <see cref="CacheDependencies"/> collects.
    /// </summary>
    public static class CacheDependenciesExtensions
    {
        public static void RegisterCacheDependencies(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                // Only attributes declared directly on the type are read, not inherited ones.
                foreach (var attribute in type.GetCustomAttributes<CacheDependencyAttribute>(false))
                {
                    // The method must be static and take no parameters, public or not; if none
                    // matches, registration throws and names the type.
                    var method = attribute.Cacheable.GetMethod(attribute.ItemTypeDependenciesMethod,
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                        ?? throw new InvalidOperationException($"{attribute.Cacheable} has no static {attribute.ItemTypeDependenciesMethod}()");
                    // The returned value is cast to CacheItemTypeRegion, so a method returning
                    // anything else throws here.
                    var dependency = new CacheableDependency(attribute.Cacheable, attribute.CacheSegmentType,
                        (CacheItemTypeRegion)method.Invoke(null, null));
                    builder.RegisterInstance(dependency).As<ICacheableDependency>();
                }
            }
        }

        private sealed class CacheableDependency : ICacheableDependency
        {
            internal CacheableDependency(Type cacheable, CacheSegmentType cacheSegmentType, CacheItemTypeRegion itemTypeRegion)
            {
                Cacheable = cacheable;
                CacheSegmentType = cacheSegmentType;
                ItemTypeRegion = itemTypeRegion;
            }

            public Type Cacheable { get; }

            public CacheSegmentType CacheSegmentType { get; }

            public CacheItemTypeRegion ItemTypeRegion { get; }
        }
    }
}
