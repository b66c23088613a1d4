/*
 * Tests the cache through containers from CacheTestHost. Load counts a miss only when its loader
 * runs. Resolving ICache in new lifetime scopes of one container shows what is kept in the shared
 * segment and what is dropped by invalidation, rollback and clear-all. Further tests check cache
 * messages, item-type and relationship-type lookup, the message-queue invalidation broker and the
 * RabbitMQ connection factory checks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.ConfigSections;
using Aras.Server.Core.RabbitMQBroker;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.ServerCoreCache
{
    public class CacheTests
    {
        /// <summary>
        /// The key is the ArrayList {"Part", id}. The loader runs only on a miss and then calls
        /// onMiss.
        /// </summary>
        private static Part Load(ICache cache, string id, Action onMiss = null) =>
            cache.CacheDriver(new System.Collections.ArrayList { "Part", id }, _ => { onMiss?.Invoke(); return new Part { Id = id }; });

        [Fact]
        public void CacheDriver_ServesRepeatedLookupsFromTheSegment_PerLanguage()
        {
            var language = "en";
            using var container = CacheTestHost.Build(() => language);
            var misses = 0;
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P1", () => misses++);
            // The second lookup comes from another scope and still hits, so the value lives in the
            // container's segment and not in the scope.
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P1", () => misses++);
            Assert.Equal(1, misses);

            // The same key misses again after the language changes, so the entries are kept per
            // language code.
            language = "de";
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P1", () => misses++);
            Assert.Equal(2, misses);
        }

        [Fact]
        public void CacheDriverNotNull_DoesNotStoreNull_WhileCacheDriverDoes()
        {
            using var container = CacheTestHost.Build();
            var cache = container.BeginLifetimeScope().Resolve<ICache>();
            var misses = 0;
            // Over two rounds, the CacheDriverNotNull loader runs twice because null is not
            // stored, and the CacheDriver loader runs once, giving 3 misses.
            for (var i = 0; i < 2; i++)
            {
                cache.CacheDriverNotNull<Part>(new System.Collections.ArrayList { "NotNull" }, _ => { misses++; return null; });
                cache.CacheDriver<Part>(new System.Collections.ArrayList { "Null" }, _ => { misses++; return null; });
            }

            Assert.Equal(3, misses);
            // UnregisteredValue has no CacheDependency registration, so caching it throws.
            Assert.Throws<NotSupportedException>(() => cache.CacheDriver(new System.Collections.ArrayList { "x" }, _ => new UnregisteredValue()));
        }

        [Fact]
        public void ClearCachedItem_DropsValuesThatDependOnAPolymorphicTypeOfTheChangedItem()
        {
            using var container = CacheTestHost.Build();
            var cache = container.BeginLifetimeScope().Resolve<ICache>();
            // Part lists PL, the id of Poly, among its morphae sources.
            CacheTestHost.SeedItemType(cache, new ItemTypeInfo { Id = "PT", Name = "Part", MorphaeSourceIds = ["PL"] });
            CacheTestHost.SeedItemType(cache, new ItemTypeInfo { Id = "PL", Name = "Poly" });
            CacheTestHost.SeedItemType(cache, new ItemTypeInfo { Id = "DT", Name = "Document" });
            Load(cache, "P1");
            Load(cache, "P2");

            // A change to Document leaves the Part entries alone, so the reload below hits.
            cache.ClearCachedItemById("Document", "P1");
            var misses = 0;
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P1", () => misses++);
            Assert.Equal(0, misses);

            // P1 depends on its own id and is the one changed, so P1 reloads while P2 still hits,
            // giving 1 miss in total.
            cache.ClearCachedItem("Part", ["P1"]);
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P1", () => misses++);
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P2", () => misses++);
            Assert.Equal(1, misses);
        }

        [Fact]
        public void RollBackAllServerCaches_RemovesOnlyTheScopesOwnAdditions()
        {
            using var container = CacheTestHost.Build();
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "Kept");
            var failing = container.BeginLifetimeScope().Resolve<ICache>();
            Load(failing, "Added");
            // Rolls back only what this scope added.
            failing.RollBackAllServerCaches();

            var misses = new List<string>();
            var cache = container.BeginLifetimeScope().Resolve<ICache>();
            Load(cache, "Kept", () => misses.Add("Kept"));
            Load(cache, "Added", () => misses.Add("Added"));
            // "Kept", added in another scope, survives the rollback.
            Assert.Equal(["Added"], misses);
        }

        [Fact]
        public void ClearAllServerCaches_EmptiesEveryRegisteredSegment()
        {
            using var container = CacheTestHost.Build();
            var cache = container.BeginLifetimeScope().Resolve<ICache>();
            Load(cache, "P1");
            // After the clear, even a new scope misses.
            cache.ClearAllServerCaches();
            var misses = 0;
            Load(container.BeginLifetimeScope().Resolve<ICache>(), "P1", () => misses++);
            Assert.Equal(1, misses);
        }

        [Theory]
        [InlineData("true", "P9")]
        [InlineData("false", null)]
        public void AddCacheMessage_ReportsChangedIdsButNotSystemTypes(string addCacheMessages, string expected)
        {
            using var container = CacheTestHost.Build(addCacheMessages: addCacheMessages);
            var baseCache = container.BeginLifetimeScope().Resolve<IBaseCache>();
            baseCache.ClearCachedItem("Part", ["P9"], null);
            baseCache.ClearCachedItem("ActiveUser", ["U1"], null);
            var response = new XmlDocument();
            // An empty Result in a SOAP envelope, where the message is to be added.
            response.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result/></SOAP-ENV:Body></SOAP-ENV:Envelope>");

            baseCache.AddCacheMessage(response);

            Assert.Equal(expected, (response.SelectSingleNode("//Message/event[@name='ids_modified']") as XmlElement)?.GetAttribute("value"));
        }

        [Fact]
        public void GetItemType_RejectsMissingOrUnsupportedCriteriaBeforeTheDatabase()
        {
            using var container = CacheTestHost.Build();
            var itemTypes = container.BeginLifetimeScope().Resolve<ICacheItemType>();
            var item = new XmlDocument().CreateElement("Item");

            // The item has neither a type nor a typeid attribute.
            Assert.Throws<NeitherTypeNorTypeIdIsSpecifiedException>(() => itemTypes.GetItemType(item));
            // An empty name, a null id and a third argument of true are each rejected with their
            // own exception.
            Assert.Throws<ItemTypeNotFoundException>(() => itemTypes.TryGetItemType(CriteriaType.Name, ""));
            Assert.Throws<ArgumentNullException>(() => itemTypes.TryGetItemType(CriteriaType.Id, null));
            Assert.Throws<NotSupportedException>(() => itemTypes.TryGetItemType(CriteriaType.Name, "Part", true));
        }

        [Fact]
        public void RelationshipTypes_AreFoundBySourceAndCriteria()
        {
            using var container = CacheTestHost.Build();
            var scope = container.BeginLifetimeScope();
            scope.Resolve<ICache>().CacheDriverNotNull(RelationshipTypesInfo.GetKey(), _ => new RelationshipTypesInfo(
            [
                new RelationshipTypeInfo { Id = "R1", Name = "Part BOM", SourceId = "PT", RelatedId = "PT", RelationshipId = "RI1" },
                new RelationshipTypeInfo { Id = "R2", Name = "Comments", RelationshipId = "RI2" },
            ]));
            var relTypes = scope.Resolve<ICacheRelationshipType>();

            // Source PT gets R1, whose SourceId is PT, and R2, which has no source. An unknown
            // source gets only R2, and an empty source gets null.
            Assert.Equal(["R1", "R2"], relTypes.GetRelTypesList("PT", true).ConvertAll(r => r.Id));
            Assert.Equal(["R2"], relTypes.GetRelTypesList("Unknown", true).ConvertAll(r => r.Id));
            Assert.Null(relTypes.GetRelTypesList("", true));
            Assert.Equal("R1", relTypes.GetRelTypeInfo(CriteriaForRelationshipType.RelationshipId, "RI1").Id);
            // The used-as list matches on the related id PT.
            Assert.Equal("R1", relTypes.GetUsedasRelTypesList("PT")[0].Id);
            Assert.Throws<RelationshipTypeNotFoundException>(() => relTypes.GetRelTypeInfo(CriteriaForRelationshipType.Name, "Missing"));
        }

        [Fact]
        public void MessageQueueBroker_SendsInvalidationsAndAppliesThoseOfOtherNodes()
        {
            // The broker works on a standalone ItemCache, which the fake cache manager returns for
            // every call.
            var segment = new ItemCache();
            var sent = new List<string>();
            Action<string> receive = null;
            var messenger = Fake.Of<IMessenger>((name, args) =>
            {
                // Records what is sent and keeps the callback passed when listening starts, so the
                // test can deliver messages from other nodes.
                if (name == "Send") sent.Add((string)args[0]);
                if (name == "EnsureListeningStarted") receive = (Action<string>)args[0];
                return null;
            });
            var broker = new MessageQueueCacheInvalidationBroker(Fake.Of<ICacheManager>((_, _) => segment), CacheSegmentType.Generic,
                messenger, NullLogger<MessageQueueCacheInvalidationBroker>.Instance);
            foreach (var id in new[] { "A", "B", "C" })
            {
                segment.SetItem(new System.Collections.ArrayList { id }, new Part { Id = id });
            }

            // A local invalidation goes out as "Part|A". A received "Part|B" removes B from this
            // segment and leaves C in place.
            broker.Invalidate("Part", ["A"]);
            receive("Part|B");
            Assert.Equal(["Part|A"], sent);
            Assert.False(segment.ContainsKey(new System.Collections.ArrayList { "B" }));
            Assert.True(segment.ContainsKey(new System.Collections.ArrayList { "C" }));

            // INVALIDATE_ALL clears the whole segment.
            receive("INVALIDATE_ALL");
            Assert.False(segment.ContainsKey(new System.Collections.ArrayList { "C" }));
        }

        [Fact]
        public void RabbitMQConnectionFactory_RequiresACompleteConfiguration()
        {
            // Port 70000 lies above the TCP range of 0 to 65535, so the factory is refused.
            var rabbit = new RabbitMQConfig { RabbitServiceHost = "127.0.0.1", RabbitUser = "u", RabbitPassword = "p", RabbitExchange = "x", HostPort = "70000" };
            var provider = new RabbitMQConnectionFactoryProvider(CacheTestHost.Config(new CacheConfig { RabbitConfig = rabbit }),
                NullLogger<RabbitMQConnectionFactoryProvider>.Instance);
            Assert.Throws<InvalidOperationException>(() => provider.GetConnectionFactory("producer"));

            rabbit.HostPort = "5671";
            // SSL enabled without an SSL server name is refused too.
            rabbit.RabbitSslEnabled = true;
            Assert.Throws<InvalidOperationException>(() => provider.GetConnectionFactory("producer"));

            rabbit.RabbitSslServerName = "broker";
            var factory = provider.GetConnectionFactory("producer");
            Assert.Equal(5671, factory.Port);
            Assert.True(factory.Ssl.Enabled);
            // The name passed in, "producer", appears in the middle of ClientProvidedName.
            Assert.EndsWith("-producer-InnovatorServer", factory.ClientProvidedName);
        }

        private class UnregisteredValue : ICacheable
        {
            /// <summary>
            /// Has no dependencies and no CacheDependency registration.
            /// </summary>
            public string[] GetGuidsItemDependsOn() => [];
        }
    }
}
