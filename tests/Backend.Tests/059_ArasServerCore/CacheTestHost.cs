/*
 * Builds an Autofac container with the server's cache module over fake services for the cache
 * tests. Fake turns any interface into a DispatchProxy whose calls go to a handler by method name.
 * Part and PartCache register a cacheable type whose entries depend on item type "Poly" through
 * the CacheDependency attribute, which RegisterCacheDependencies finds by scanning this assembly.
 * Each Build gives the fake database a new random id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.ConfigSections;
using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Backend.Tests.ServerCoreCache
{
    /// <summary>An interface whose calls go to a handler; unhandled calls return default.</summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Gets the method name (property getters arrive as "get_Id") and the arguments; when it is
        /// null, every call returns the default.
        /// </summary>
        private Func<string, object[], object> _handler;

        public static T Of<T>(Func<string, object[], object> handler = null)
        {
            // DispatchProxy.Create makes a proxy of T that derives from Fake; the cast through
            // object gives access to the handler field.
            var proxy = Create<T, Fake>();
            ((Fake)(object)proxy)._handler = handler;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var result = _handler?.Invoke(method.Name, args);
            // A null from the handler gives the default: a new instance for value types, and null
            // for reference types and void.
            return result ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
        }
    }

    /// <summary>A cached value of the test item type "Part", dropped by changes to the polymorphic type "Poly".</summary>
    public class Part : ICacheable
    {
        public string Id { get; set; }

        /// <summary>
        /// Named in the attribute on PartCache.
        /// </summary>
        public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Poly"]);

        /// <summary>
        /// Each entry depends on its own id.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => [Id];
    }

    [CacheDependency(CacheSegmentType.Generic, typeof(Part), nameof(Part.GetItemTypeDependencies))]
    public class PartCache
    {
    }

    /// <summary>The server's cache wiring (its Autofac module) over a database that has no connection.</summary>
    public static class CacheTestHost
    {
        public static IContainer Build(Func<string> languageCode = null, string addCacheMessages = "true")
        {
            // The "N" format gives 32 hex digits without dashes.
            var databaseId = Guid.NewGuid().ToString("N");
            var builder = new ContainerBuilder();
            builder.RegisterModule(new MetadataCacheModule());
            builder.RegisterCacheDependencies(typeof(CacheTestHost).Assembly);
            // Only the Id property answers; every other member returns the default.
            builder.RegisterInstance(Fake.Of<IDatabase>((name, args) => name == "get_Id" ? databaseId : null));
            builder.RegisterInstance(Config(new CacheConfig(), addCacheMessages));
            builder.RegisterInstance(Fake.Of<IInnovatorApplicationState>());
            builder.RegisterInstance(Fake.Of<IInnovatorSession>());
            // Each call gives a context whose GetLanguageCode calls languageCode again, by default
            // "en", so a test can change the language between lookups.
            builder.RegisterInstance(Fake.Of<ISessionI18nProvider>((_, _) =>
                Fake.Of<ISessionI18nContext>((name, _) => name == "GetLanguageCode" ? (languageCode ?? (() => "en"))() : null)));
            // Joins all arguments with spaces, the message name first.
            builder.RegisterInstance(Fake.Of<IErrorLookup>((_, args) => string.Join(" ", args)));
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            return builder.Build();
        }

        /// <summary>
        /// For add_cache_messages, GetOperatingParameter returns the given setting; for any other
        /// name it returns the second argument passed to it.
        /// </summary>
        public static IInnovatorServerConfig Config(CacheConfig cacheConfig, string addCacheMessages = "true") =>
            Fake.Of<IInnovatorServerConfig>((name, args) => name switch
            {
                "GetCacheSettings" => cacheConfig,
                "GetOperatingParameter" => (string)args[0] == "add_cache_messages" ? addCacheMessages : args[1],
                _ => null,
            });

        /// <summary>Puts an item type into the cache as if it had been read from the database.</summary>
        public static void SeedItemType(ICache cache, ItemTypeInfo itemType)
        {
            // Seeds both the name-to-id entry and the id-to-ItemTypeInfo entry, so lookups by name
            // and by id both hit.
            cache.CacheDriverNotNull(ItemTypeIdInfo.GetKey(itemType.Name), _ => new ItemTypeIdInfo { Value = itemType.Id });
            cache.CacheDriverNotNull(ItemTypeInfo.GetKey(itemType.Id), _ => itemType);
        }
    }
}
