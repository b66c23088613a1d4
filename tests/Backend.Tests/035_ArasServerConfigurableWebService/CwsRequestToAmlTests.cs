using System.Collections.Specialized;
using System.Text.Json;
using Aras.Server.ConfigurableWebServices;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Xunit;

namespace Backend.Tests.ConfigurableWebServices
{
    public class CwsRequestToAmlTests
    {
        [Fact]
        public void PostToAConfiguredTypeBecomesAnAddOfItsItemType()
        {
            var schema = JsonSerializer.Deserialize<SchemaDefinition>(
                "{\"Types\":{\"Parts\":{\"ItemType\":\"Part\",\"Actions\":[\"get\",\"getlist\",\"add\"],\"Properties\":{\"item_number\":{\"Type\":\"String\"}}}}}",
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var edmModel = new EdmModelBuilder().BuildEdmModel(schema, "parts");
            var request = new CwsRequestData
            {
                HttpMethod = "POST",
                ServiceRoot = "http://localhost/server/odata",
                ODataPath = "Parts",
                QueryString = "",
                EncodedUrl = "http://localhost/cws/parts/Parts",
                Headers = new NameValueCollection(),
            };
            var metadata = new CwsODataMetadata(schema);
            var context = new CwsProcessingContext
            {
                Request = request,
                SchemaDefinition = schema,
                EdmModel = edmModel,
                ODataUri = new ODataQueryParser(new NotImplementedFunctionsHandler()).ParseODataQuery("Parts", edmModel, request),
                ODataMetadata = metadata,
            };

            var query = new CwsQueryMapper().ToInnovatorODataQuery(context);
            var rules = new CwsODataRulesProvider().GetODataRules(context, query);
            var aml = new AmlRequestBuilder().BuildAmlRequest(rules, metadata, "{\"item_number\":\"P-1\"}");

            Assert.Equal("/Part", query);
            var item = aml.SelectSingleNode("//Item");
            Assert.Equal("Part", item.Attributes["type"].Value);
            Assert.Equal("add", item.Attributes["action"].Value);
            Assert.Equal("P-1", item.SelectSingleNode("item_number").InnerText);
        }
    }
}
