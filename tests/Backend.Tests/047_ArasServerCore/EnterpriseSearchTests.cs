using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.EnterpriseSearch;
using Aras.Server.EnterpriseSearch.DependencyInjection;
using Aras.Server.Security;
using Autofac;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.EnterpriseSearch
{
    public sealed class EnterpriseSearchTests : IDisposable
    {
        private readonly TestDatabase _db = new TestDatabase();
        private readonly Dictionary<string, ItemTypeInfo> _itemTypes = new Dictionary<string, ItemTypeInfo>();
        private readonly List<string> _granted = new List<string>();
        private readonly List<string> _sentAml = new List<string>();
        private readonly Dictionary<object, object> _requestState = new Dictionary<object, object>();
        private readonly IContainer _container;

        public EnterpriseSearchTests()
        {
            foreach (var sql in new[]
            {
                "INSERT INTO innovator.ES_INDEXEDCONFIGURATION (ID, ROOT_TYPE, NAME) VALUES ('C1', 'T_PART', 'Parts')",
                "INSERT INTO innovator.ES_INDEXEDCONFIGURATIONTYPE (ID, SOURCE_ID, RELATED_ID, DISCOVERY_PATH) VALUES ('R1', 'C1', 'I1', '@root')",
                "INSERT INTO innovator.ES_INDEXEDTYPE (ID, INDEXED_TYPE) VALUES ('I1', 'T_PART')",
                "INSERT INTO innovator.PART (ID) VALUES ('P1'), ('P2'), ('P3')",
            })
            {
                _db.ExecuteSQL(sql);
            }
            foreach (var name in new[] { "Part", "File", "User", "Identity" })
                _itemTypes[name] = new ItemTypeInfo { Id = "T_" + name.ToUpperInvariant(), Name = name, InstanceData = name };

            var builder = new ContainerBuilder();
            builder.RegisterModule(new ArasServerEnterpriseSearchModule());
            builder.RegisterInstance(Fake.Of<IDatabase>(("get_InnDatabase", a => _db))).ExternallyOwned();
            builder.RegisterInstance<IErrorLookup>(Fake.Of<IErrorLookup>(("Lookup", a => string.Join(" ", a))));
            builder.RegisterInstance(Fake.Of<ICache>(("CacheDriver", a => ((Delegate)a[1]).DynamicInvoke(a[0]))));
            builder.RegisterInstance(Fake.Of<ICacheItemType>(("GetItemType", a => _itemTypes.Values.Single(t => t.Name == (string)a[1] || t.Id == (string)a[1]))));
            builder.RegisterInstance(Fake.Of<ICacheProperties>());
            builder.RegisterInstance(Fake.Of<IContextState>(
                ("Contains", a => _requestState.ContainsKey(a[0])),
                ("get_Item", a => _requestState[a[0]]),
                ("Remove", a => _requestState.Remove(a[0]))));
            builder.RegisterInstance(Fake.Of<ISecurityPermissions>(("GrantIdentity", a =>
            {
                _granted.Add(((Identity)a[0]).Name);
                return new Releaser();
            })));
            builder.RegisterInstance(Fake.Of<IServerConnection>(("CallAction", a =>
            {
                _sentAml.Add(((XmlDocument)a[1]).OuterXml);
                ((XmlDocument)a[2]).LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result><Item type='ES_UserMapping'/></Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
                return null;
            })));
            builder.RegisterType<EnterpriseSearchGetIndexedsHandler>();
            builder.RegisterType<EnterpriseSearchGetRootsHandler>();
            builder.RegisterType<EnterpriseSearchSetIndexedHandler>();
            builder.RegisterType<EnterpriseSearchSynchronizeUserMappingHandler>();
            builder.RegisterType<EnterpriseSearchAfterDelete>();
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        private XmlDocument Run<T>(string item) where T : IInternalMethod
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(item);
            var outDom = new XmlDocument();
            outDom.MakeBordersImplementation();
            using (var scope = _container.BeginLifetimeScope())
                scope.Resolve<T>().Main(inDom, outDom, null);
            return outDom;
        }

        [Fact]
        public void GetIndexeds_ListsEachRequestedRootWithItsIndexedItem()
        {
            var outDom = Run<EnterpriseSearchGetIndexedsHandler>(
                "<Item><rootType>Part</rootType><indexedType>Part</indexedType><idlist>P2,P1</idlist></Item>");

            var items = outDom.SelectNodes("//Result/Item").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "P1", "P2" }, items.Select(i => i.GetAttribute("id")));
            Assert.Equal(new[] { "P1", "P2" }, items.Select(i => i.SelectSingleNode("indexed").InnerText));
            Assert.False(((XmlElement)items[0].SelectSingleNode("indexed")).HasAttribute("indexed_on"));
        }

        [Fact]
        public void GetRoots_ThrowsWhenNoConfigurationJoinsTheTypes()
        {
            var e = Assert.Throws<InconsistentEsConfigException>(() => Run<EnterpriseSearchGetRootsHandler>(
                "<Item><rootType>Part</rootType><indexedType>File</indexedType><idlist>P1</idlist></Item>"));
            Assert.Contains("\"File\" indexed type", e.Message);
        }

        [Theory]
        [InlineData("<Item idlist='P1'><is_indexed>1</is_indexed></Item>", "Attribute 'type' is not set!")]
        [InlineData("<Item type='Part'><is_indexed>1</is_indexed></Item>", "Attribute 'idlist' is not set!")]
        [InlineData("<Item type='Part' idlist='P1'/>", "Property 'is_indexed' is not set!")]
        [InlineData("<Item type='Part' idlist='P1'><is_indexed>true</is_indexed></Item>", "Property 'is_indexed' has invalid value!")]
        public void SetIndexed_RefusesIncompleteRequests(string item, string message)
        {
            var e = Assert.Throws<InnovatorServerException>(() => Run<EnterpriseSearchSetIndexedHandler>(item));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void SynchronizeUserMapping_AddsOnlyUnmappedUsersAsEsAdministrator()
        {
            _db.ExecuteSQL("INSERT INTO innovator.[USER] (ID) VALUES ('U1'), ('U2'), ('U3')");
            _db.ExecuteSQL("INSERT INTO innovator.ES_USERMAPPING (ID, USER_ID) VALUES ('M1', 'U2')");

            Run<EnterpriseSearchSynchronizeUserMappingHandler>("<Item/>");

            var aml = Assert.Single(_sentAml);
            Assert.Contains("<user_id>U1</user_id>", aml);
            Assert.Contains("<user_id>U3</user_id>", aml);
            Assert.DoesNotContain("U2", aml);
            Assert.Equal(new[] { "ES Administrator" }, _granted);
        }

        [Fact]
        public void SynchronizeUserMapping_SendsNothingWhenEveryUserIsMapped()
        {
            _db.ExecuteSQL("INSERT INTO innovator.[USER] (ID) VALUES ('U1')");
            _db.ExecuteSQL("INSERT INTO innovator.ES_USERMAPPING (ID, USER_ID) SELECT 'M' + LEFT(ID, 31), ID FROM innovator.[USER]");

            Run<EnterpriseSearchSynchronizeUserMappingHandler>("<Item/>");

            Assert.Empty(_sentAml);
            Assert.Empty(_granted);
        }

        [Fact]
        public void AfterDelete_AppliesTheQueueItemsBeforeDeleteStoredForTheSameItem()
        {
            var itemNd = new XmlDocument();
            itemNd.LoadXml("<Item type='Part' id='P1' action='delete'/>");
            var stored = new ItemCriteria(null, _db.GetTableName(_itemTypes["Part"]) + ".[ID]", itemNd.DocumentElement);
            var queued = new Innovator(_container.Resolve<IServerConnection>()).newItem("ES_IndexQueue", "add");
            _requestState[stored.SqlClause] = new List<Item> { queued };

            Run<EnterpriseSearchAfterDelete>("<Item type='Part' id='P1' action='delete'/>");
            Run<EnterpriseSearchAfterDelete>("<Item type='Part' id='P1' action='delete'/>");

            Assert.Contains("ES_IndexQueue", Assert.Single(_sentAml));
            Assert.Empty(_requestState);
            Assert.Equal(new[] { "ES Administrator" }, _granted);
        }

        private sealed class Releaser : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>An interface whose named members answer through the given functions.</summary>
        private class Fake : DispatchProxy
        {
            private Dictionary<string, Func<object[], object>> _members;

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                _members.TryGetValue(targetMethod.Name, out var member) ? member(args) : throw new NotSupportedException(targetMethod.Name);

            public static T Of<T>(params (string Name, Func<object[], object> Member)[] members)
            {
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._members = members.ToDictionary(m => m.Name, m => m.Member);
                return proxy;
            }
        }
    }
}
