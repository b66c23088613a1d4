using System;
using System.Collections;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Xml;
using Aras.CMF.PublicAPI;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Autofac;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.CmfPublicApi
{
    /// <summary>
    /// Content elements of a "Spec" document read and written through the public API: the content type
    /// comes from the cmf_ tables (SQLite) through the content type cache, the items from the server
    /// played on 127.0.0.1.
    /// </summary>
    public class CmfPublicApiTests : IDisposable
    {
        private const string DocumentId = "D0000000000000000000000000000001";
        private readonly TestDatabase _db = new TestDatabase();
        private readonly SoapServer _server;
        private readonly IContainer _container;
        private Func<XmlElement, string> _answer = item => "<Result/>";

        public CmfPublicApiTests()
        {
            _db.ExecuteSQL("INSERT INTO innovator.CMF_CONTENTTYPE (ID, LINKED_ITEM_TYPE) VALUES ('CT1', 'IT_SPEC')");
            _db.ExecuteSQL("INSERT INTO innovator.CMF_ELEMENTTYPE (ID, NAME, PARENT, SOURCE_ID, SORT_ORDER) VALUES ('E1', 'Spec Section', NULL, 'CT1', 1), ('E2', 'Spec Para', 'E1', 'CT1', 2)");
            _db.ExecuteSQL("INSERT INTO innovator.CMF_PROPERTYTYPE (ID, NAME, SOURCE_ID, SORT_ORDER) VALUES ('P1', 'Spec Title', 'E1', 1)");

            _server = new SoapServer((action, body) => _answer((XmlElement)body.SelectSingleNode("//*[local-name()='Item']")));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IErrorLookup>((m, a) => a[0]));
            builder.RegisterInstance(Fake<IGuidModule>((m, a) => "R0000000000000000000000000000001"));
            builder.RegisterInstance(Fake<IDatabase>((m, a) => _db));
            builder.RegisterInstance(Fake<ICache>((m, a) => ((Delegate)a[1]).DynamicInvoke(a[0])));
            builder.RegisterInstance(Fake<ICacheItemType>((m, a) => new ItemTypeInfo { Id = "IT_SPEC", Name = "Spec" }));
            builder.RegisterInstance(Fake<ICacheProperties>((m, a) => null));
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _server.Dispose();
            _db.Dispose();
        }

        private Item Process(string aml)
        {
            var innovator = new Innovator(new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null));
            using var callContext = new CallContext(_container);
            var item = innovator.newItem();
            item.loadAML(aml);
            return new CMFPublicAPIController(innovator, callContext).ProcessAction(item);
        }

        [Fact]
        public void GetDocument_AttachesRootElementsOfTheDocument()
        {
            _answer = item => item.GetAttribute("action") == "cmf_getElement"
                ? "<Result><Item type=\"Spec Section\" id=\"S1\"><Spec_Title>Intro</Spec_Title></Item></Result>"
                : $"<Result><Item type=\"Spec\" id=\"{DocumentId}\"/></Result>";

            Item result = Process($"<Item type=\"Spec\" action=\"cmf_GetDocument\" id=\"{DocumentId}\"/>");

            var requests = _server.Requests.Select(r => (XmlElement)r.Body.SelectSingleNode("//*[local-name()='Item']")).ToList();
            Assert.Equal("Spec Section", requests[0].GetAttribute("type"));
            Assert.Equal(DocumentId, requests[0].SelectSingleNode("document_id").InnerText);
            Assert.Equal(DocumentId, result.getID());
            Assert.Equal("Intro", result.getRelationships("Spec Section").getItemByIndex(0).getProperty("Spec_Title"));
        }

        [Fact]
        public void AddElement_SendsTheElementWithItsPropertiesAsOneAml()
        {
            _answer = item => "<Result><Item type=\"Spec Section\" id=\"S9\"/><Item type=\"Spec Title\" id=\"T9\"/></Result>";

            Item result = Process($"<Item type=\"Spec Section\" action=\"cmf_AddElement\"><document_id>{DocumentId}</document_id><Spec_Title>Intro</Spec_Title></Item>");

            var aml = _server.Requests.Single().Body;
            var element = (XmlElement)aml.SelectSingleNode("//Item[@type='Spec Section']");
            var property = (XmlElement)aml.SelectSingleNode("//Item[@type='Spec Title']");
            Assert.Equal(DocumentId, element.SelectSingleNode("source_id").InnerText);
            Assert.Equal("R0000000000000000000000000000001", element.SelectSingleNode("reference_id").InnerText);
            Assert.Equal("R0000000000000000000000000000001", property.SelectSingleNode("element_reference_id").InnerText);
            Assert.Equal("Intro", property.SelectSingleNode("value").InnerText);
            Assert.Equal("S9", result.getID());
        }

        [Fact]
        public void DeleteElement_DeletesByIdAndEchoesIt()
        {
            _answer = item => "<Result/>";

            Item result = Process("<Item type=\"Spec Para\" action=\"cmf_DeleteElement\" id=\"S2\"/>");

            var request = (XmlElement)_server.Requests.Single().Body.SelectSingleNode("//*[local-name()='Item']");
            Assert.Equal(("delete", "S2"), (request.GetAttribute("action"), request.GetAttribute("id")));
            Assert.Equal(("Spec Para", "S2"), (result.getType(), result.getID()));
        }

        [Theory]
        [InlineData("<Item type=\"Spec Para\" action=\"cmf_AddElement\"><document_id>" + DocumentId + "</document_id></Item>", "\"parent_element_id\" property is required")]
        [InlineData("<Item type=\"Spec Section\" action=\"cmf_AddElement\"><document_id>d1</document_id></Item>", "\"document_id\" property has invalid value")]
        [InlineData("<Item type=\"Spec\" action=\"cmf_GetDocument\" id=\"A\" idlist=\"B\"/>", "Only one criterion is possible")]
        [InlineData("<Item type=\"Memo\" action=\"cmf_GetDocument\"/>", "Current action cannot be executed with type \"Memo\"")]
        public void Requests_BreakingTheContentTypeRules_AreRefusedBeforeAnyCall(string aml, string message)
        {
            var error = Assert.ThrowsAny<ArgumentException>(() => Process(aml));

            Assert.StartsWith(message, error.Message);
            Assert.Empty(_server.Requests);
        }

        private static T Fake<T>(Func<MethodInfo, object[], object> answer)
        {
            var fake = DispatchProxy.Create<T, FakeProxy>();
            ((FakeProxy)(object)fake).Answer = answer;
            return fake;
        }

        public class FakeProxy : DispatchProxy
        {
            public Func<MethodInfo, object[], object> Answer { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args) => Answer(targetMethod, args);
        }
    }
}
