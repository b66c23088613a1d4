using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.OData;
using Xunit;

namespace Backend.Tests.OData
{
    public class ODataTests
    {
        private const string Root = "http://localhost/server/odata/";

        // Item types Part (name, cost, owned_by_id -> Identity, a translation column of name) and
        // Identity, with Part BOM as Part's relationship.
        private sealed class Caches : Aras.Server.Core.Abstractions.Internal.IErrorLookup, ICacheItemType, ICacheProperties, ICacheRelationshipType, IXProperties
        {
            private readonly List<ItemTypeInfo> _types = new()
            {
                new ItemTypeInfo { Id = "P1", Name = "Part", IsVersionable = true },
                new ItemTypeInfo { Id = "I1", Name = "Identity" },
                new ItemTypeInfo { Id = "B1", Name = "Part BOM" },
            };

            private readonly Dictionary<string, PropertiesList> _properties = new()
            {
                ["P1"] = new PropertiesList(new[]
                {
                    new PropertyInfo { Name = "id", DataType = InnovatorDataType.Item, DataSource = "P1" },
                    new PropertyInfo { Name = "name", DataType = InnovatorDataType.String },
                    new PropertyInfo { Name = "name_de", DataType = InnovatorDataType.String, LangCode = "de" },
                    new PropertyInfo { Name = "cost", DataType = InnovatorDataType.Float },
                    new PropertyInfo { Name = "owned_by_id", DataType = InnovatorDataType.Item, DataSource = "I1" },
                }),
                ["I1"] = new PropertiesList(new[] { new PropertyInfo { Name = "name", DataType = InnovatorDataType.String } }),
                ["B1"] = new PropertiesList(new[] { new PropertyInfo { Name = "quantity", DataType = InnovatorDataType.Integer } }),
            };

            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name;
            public string Lookup(string name, string par1, string par2) => name;
            public string Lookup(string name, object par1, string par2, string par3) => name;
            public string Lookup(string name, params object[] parameters) => name;
            public ItemTypeInfo GetItemType(XmlElement item) => GetItemType(CriteriaType.Name, item.GetAttribute("type"));
            public ItemTypeInfo GetItemType(CriteriaType criteriaType, string criteria) => TryGetItemType(criteriaType, criteria) ?? throw ItemTypeNotFoundException.Create(this, criteriaType, criteria, null);
            public ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria) => _types.FirstOrDefault(x => (criteriaType == CriteriaType.Id ? x.Id : x.Name) == criteria);
            public ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria, bool doCacheNullValue) => TryGetItemType(criteriaType, criteria);
            public string GetItemTypeId(string name) => TryGetItemType(CriteriaType.Name, name)?.Id;
            public PropertiesList GetPropertiesList(string sourceId) => _properties[sourceId];
            public PropertyInfo GetPropertyInfoById(string sourceId, string propId) => null;
            public PropertyInfo GetPropertyInfo(string sourceId, string propName) => _properties[sourceId].FirstOrDefault(x => x.Name == propName) ?? throw new ItemNotFoundException(propName);
            public PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName, string languageCode) => GetPropertyInfo(itemTypeId, propertyName);
            public List<RelationshipTypeInfo> GetRelTypesList(string sourceId, bool includeForAlls) =>
                sourceId == "P1" ? new List<RelationshipTypeInfo> { new RelationshipTypeInfo { ItemTypeName = "Part BOM" } } : new List<RelationshipTypeInfo>();
            public RelationshipTypeInfo GetRelTypeInfo(CriteriaForRelationshipType criteriaType, string criteriaValue) => null;
            public RelationshipTypeInfo TryGetRelTypeInfo(CriteriaForRelationshipType criteriaType, string criteriaValue) => null;
            public List<RelationshipTypeInfo> GetUsedasRelTypesList(string relatedId) => new();
            public bool IsXPropertiesSupported => true;
            public IList<PropertyInfo> GetAllowedXProperties(string itemTypeId, bool includeInherited = false) => new List<PropertyInfo>();
            public PropertyInfo GetPropertyInfoForItemType(string itemTypeId, string propertyName) => null;
            public string ExtendGetItemTypeForClientByXProperties() => null;
            public void RebuildSecuredFunction(string xPropertyDefinitionId) => throw new NotSupportedException();
        }

        private static IODataMetadata Metadata()
        {
            var caches = new Caches();
            return new ODataInnovatorMetadata(caches, caches, caches, caches);
        }

        private static ODataRules Rules(string pathAndQuery, string method = "GET", NameValueCollection headers = null)
        {
            var url = new Uri(Root + pathAndQuery);
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(url.Query)
                .Aggregate(new NameValueCollection(), (c, x) => { c.Add(x.Key, x.Value); return c; });
            return new ODataRules(url, new Uri(Root), method, headers ?? new NameValueCollection(), query, Metadata());
        }

        private static XmlDocument Aml(ODataRules rules, string body = null) =>
            new AMLBuilder(rules, Metadata(), new Guids()).Parse(body);

        private sealed class Guids : Aras.Server.Core.Abstractions.Internal.IGuidModule
        {
            public string NewId() => "0123456789ABCDEF0123456789ABCDEF";
            public string CalculateDeterministicId(IEnumerable<string> parts, string salt = "") => NewId();
        }

        private static XmlDocument Soap(string result)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Result>" + result + "</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            return doc;
        }

        [Fact]
        public void QueryOptionsOfAnODataUrlBecomeTheAmlRequest()
        {
            var aml = Aml(Rules("Part?$select=name,cost&$filter=name eq 'Bolt' and cost gt 5&$top=10&$orderby=name"));

            var item = aml.DocumentElement;
            Assert.Equal("Part", item.GetAttribute("type"));
            Assert.Equal("get", item.GetAttribute("action"));
            Assert.Equal("name,cost", item.GetAttribute("select"));
            Assert.Equal("name", item.GetAttribute("orderBy"));
            Assert.Equal("10", item.GetAttribute("fetch"));
            var name = (XmlElement)item.SelectSingleNode(".//name");
            Assert.Equal("eq", name.GetAttribute("condition"));
            Assert.Equal("Bolt", name.InnerText);
            var cost = (XmlElement)item.SelectSingleNode(".//cost");
            Assert.Equal("gt", cost.GetAttribute("condition"));
            Assert.Equal("5", cost.InnerText);
        }

        [Fact]
        public void AnAmlResultBecomesODataJson()
        {
            var rules = Rules("Part('ABC')?$select=name,cost");

            var response = new JSONBuilder(rules, Metadata()).Parse(Soap("<Item type=\"Part\" id=\"ABC\"><name>Bolt</name><cost>2.5</cost></Item>"));

            Assert.Equal(200, response.StatusCode);
            Assert.StartsWith("application/json", response.ContentType);
            var json = Newtonsoft.Json.Linq.JObject.Parse(response.ResponseContent);
            Assert.Equal(Root + "$metadata#Part(name,cost)/$entity", (string)json["@odata.context"]);
            Assert.Equal("Bolt", (string)json["name"]);
            Assert.Equal(2.5, (double)json["cost"]);
        }

        [Fact]
        public void MetadataOfAnItemTypeListsItsPropertiesAndRelationships()
        {
            var metadata = Metadata();

            var properties = metadata.GetPropertiesForItemType("Part");

            Assert.Equal(new[] { "id", "name", "cost", "owned_by_id" }, properties.Keys);
            Assert.Equal(InnovatorDataType.String, properties["id"].Type);
            Assert.Equal("Identity", properties["owned_by_id"].DataSourceItemTypeName);
            Assert.Equal(new[] { "Part BOM" }, metadata.GetRelationshipsNamesForItemType("Part"));
            Assert.Equal("Identity", metadata.GetTypeOfRelatedItem("Part", "owned_by_id"));
            Assert.Throws<ItemNotFoundException>(() => metadata.GetPropertiesForItemType("Nothing"));
        }

        [Fact]
        public void ResourcePathWalksKeysNavigationAndRelationships()
        {
            var rules = Rules("Part('ABC')/owned_by_id/name");

            Assert.Equal(new[] { SegmentType.ItemType, SegmentType.Property, SegmentType.Property }, rules.ResourceSegments.Select(x => x.SegmentType));
            Assert.Equal("ABC", rules.ResourceSegments[0].KeyValue);
            Assert.Equal("Identity", rules.ResourceSegments[1].RelatedItemType);
            Assert.Equal("//Result/Item/owned_by_id/Item[1]/name", rules.ResultXPath);
            Assert.Equal("//Result/Item/Relationships/Item", Rules("Part('ABC')/Part BOM").ResultXPath);
        }

        [Fact]
        public void FilterRulesGiveAmlConditions()
        {
            var aml = Aml(Rules("Part?$filter=not (name eq null or contains(name,'O''Brien'))"));

            var not = aml.DocumentElement.SelectSingleNode("NOT/OR");
            Assert.NotNull(not);
            var names = not.SelectNodes("name").Cast<XmlElement>().ToList();
            Assert.Equal("is null", names[0].GetAttribute("condition"));
            Assert.Equal("", names[0].InnerText);
            Assert.Equal("like", names[1].GetAttribute("condition"));
            Assert.Equal("%O'Brien%", names[1].InnerText);
        }

        [Fact]
        public void BadQueryOptionsAreRejected()
        {
            Assert.Throws<NotImplementedException>(() => Rules("Part?$search=x"));
            Assert.Throws<ArgumentException>(() => Rules("Part?$top=-1"));
            Assert.Throws<ArgumentException>(() => Rules("Part?$skiptoken=garbage"));
            Assert.Throws<ArgumentException>(() => Rules("Part?$filter=name eq 'open"));
        }

        [Fact]
        public void MaxPageSizeFetchesOneMoreAndLinksTheNextPage()
        {
            var headers = new NameValueCollection { { "Prefer", "odata.maxpagesize=2" } };
            var rules = Rules("Part?$select=name", headers: headers);

            Assert.Equal("3", Aml(rules).DocumentElement.GetAttribute("fetch"));
            var response = new JSONBuilder(rules, Metadata()).Parse(Soap(
                "<Item type=\"Part\" id=\"A\"><name>a</name></Item><Item type=\"Part\" id=\"B\"><name>b</name></Item><Item type=\"Part\" id=\"C\"><name>c</name></Item>"));
            var json = Newtonsoft.Json.Linq.JObject.Parse(response.ResponseContent);
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)json["value"]).Count);
            Assert.Equal(Root + "Part?$select=name&$skiptoken=Page(2,2)", (string)json["@odata.nextLink"]);

            var next = Rules("Part?$select=name&$skiptoken=Page(2,2)");
            var item = Aml(next).DocumentElement;
            Assert.Equal("3", item.GetAttribute("fetch"));
            Assert.Equal("2", item.GetAttribute("offset"));
        }

        [Fact]
        public void PatchOfAKeyedItemIsAnUpsertUnlessIfMatchAsksForAnUpdate()
        {
            var body = "{\"name\":\"Bolt\"}";
            Assert.Equal("merge", Aml(Rules("Part('ABC')", "PATCH"), body).DocumentElement.GetAttribute("action"));
            var ifMatch = new NameValueCollection { { "If-Match", "*" } };
            Assert.Equal("edit", Aml(Rules("Part('ABC')", "PATCH", ifMatch), body).DocumentElement.GetAttribute("action"));
            Assert.Equal("add", Aml(Rules("Part", "POST"), body).DocumentElement.GetAttribute("action"));
        }

        [Fact]
        public void BodyOfAnotherMediaTypeIsRefused()
        {
            var rules = Rules("Part", "POST", new NameValueCollection { { "Content-Type", "text/xml" } });

            Assert.Throws<FormatException>(() => rules.ValidateContentType(ContentType.JSON));
            var response = ODataRequestController.ProcessException(new FormatException("no"), null);
            Assert.Equal(415, response.StatusCode);
        }

        [Fact]
        public void BatchBodyIsSplitIntoPartsAndAnsweredWithTheSameBoundary()
        {
            const string body = "--b1\r\nContent-Type: application/http\r\nContent-Transfer-Encoding: binary\r\n\r\n" +
                                "GET /server/odata/Part('A') HTTP/1.1\r\nHost: localhost\r\nAccept: application/json\r\n\r\n\r\n--b1--\r\n";

            var batch = BatchRequest.Parse(body, "multipart/mixed; boundary=b1");

            var part = Assert.Single(batch.RequestParts);
            Assert.Equal("GET", part.RequestData.Method);
            Assert.Equal("/server/odata/Part('A')", part.RequestData.RequestUri.AbsolutePath);
            part.ResponseData.StatusCode = 200;
            part.ResponseData.Headers = new NameValueCollection();
            part.ResponseData.ResponseContent = "{}";
            var response = batch.GetODataResponse(false);
            Assert.Equal("multipart/mixed;boundary=b1", response.ContentType);
            Assert.StartsWith("--b1\r\nContent-Type: application/http\r\n\r\nHTTP/1.1 200 OK\r\n", response.ResponseContent);
            Assert.EndsWith("--b1--", response.ResponseContent);
        }
    }
}
