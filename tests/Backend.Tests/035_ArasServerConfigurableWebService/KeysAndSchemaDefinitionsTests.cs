/*
 * Exercises the shipped server events through SOAP ApplyAML. A web service is added by AML, then
 * schema definitions, parts and a key are added on it, and each add's reply is checked. Fault
 * returns null for a successful reply, so asserting null asserts success. The key test then logs
 * off and uses the key alone over HTTP.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ConfigurableWebServices
{
    /// <summary>
    /// The events the shipped data registers for the web services' keys and schema definitions,
    /// through the server as its own Program composes it, with data made through AML: the web
    /// service parts (version 1 serves the parts as Parts) and a part.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class KeysAndSchemaDefinitionsTests
    {
        private const string Parts = "B0000000000000000000000000000001";
        private const string PartsSchema = "{\"Types\":{\"Parts\":{\"ItemType\":\"Part\",\"Actions\":[\"get\",\"getlist\"],\"Properties\":{\"id\":{\"Type\":\"String\"},\"item_number\":{\"Type\":\"String\"}}}}}";

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>
        /// Returns null when the reply carries no faultstring, which the tests treat as success;
        /// otherwise returns the fault's text.
        /// </summary>
        private static string Fault(XmlDocument reply) => reply.SelectSingleNode("//faultstring")?.InnerText;

        /// <summary>
        /// Escape turns the JSON's quotes into XML entities, so a quote becomes &amp;quot; and the
        /// definition reaches the server as element text.
        /// </summary>
        private static Task<XmlDocument> AddSchemaDefinition(InnovatorServerHost server, string schemaDefinition) =>
            Apply(server, "<Item type='cws_EndpointConfiguration' action='add'><source_id>" + Parts + "</source_id><version>1</version><is_active>1</is_active><schema_definition>"
                + System.Security.SecurityElement.Escape(schemaDefinition) + "</schema_definition></Item>");

        private static async Task<InnovatorServerHost> WebServiceParts()
        {
            // Besides the framework licence, the host also passes the Aras.ConcurrentUser licence
            // check, so the users signed in here are served.
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.ConcurrentUser");
            });
            // The fixed id lets schema definitions and keys name this web service through Parts.
            Assert.Null(Fault(await Apply(server, "<Item type='cws_WebService' action='add' id='" + Parts + "'><endpoint_name>parts</endpoint_name></Item>")));
            return server;
        }

        [Fact]
        public async Task AKeyAddedWithItsSourceAndName_ShowsItsKeyInItsSession_AndOpensItsWebService_AsTheUserMadeForIt()
        {
            using var server = await WebServiceParts();
            Assert.Null(Fault(await AddSchemaDefinition(server, PartsSchema)));
            Assert.Null(Fault(await Apply(server, "<Item type='Part' action='add'><item_number>P-1</item_number></Item>")));

            // Only source and name are given. The reply carries the generated key in
            // apikey_federated and the user made for it in key_user.
            var added = (XmlElement)(await Apply(server, "<Item type='cws_ApiKey' action='add'><source_id>" + Parts + "</source_id><name>k1</name></Item>")).SelectSingleNode("//Result/Item");
            string key = added?.SelectSingleNode("apikey_federated")?.InnerText;
            // The session that added the key ends; the key alone signs its web service's request in.
            await server.SendSoapAsync("Logoff", "<logoff skip_unlock=\"1\"/>");
            var response = await server.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "/ws/parts/v1/Parts") { Headers = { { "Authorization", "apikey " + key } } });
            // Read back by id after the logoff, to see how a stored key is shown.
            var got = await Apply(server, "<Item type='cws_ApiKey' action='get' id='" + added?.GetAttribute("id") + "'/>");

            Assert.StartsWith("APIKEY_", key);
            Assert.False(string.IsNullOrEmpty(added.SelectSingleNode("key_user")?.InnerText));
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Equal(new[] { "P-1" }, JsonDocument.Parse(body).RootElement.GetProperty("value").EnumerateArray().Select(p => p.GetProperty("item_number").GetString()));
            // A later get shows the key masked, so the add's reply is the only place the key text
            // is returned.
            Assert.Equal("*****************", got.SelectSingleNode("//Result/Item/apikey_federated")?.InnerText);
        }

        [Fact]
        public async Task AnEmptySchemaDefinition_IsRefused_AndAValidOneSaved()
        {
            using var server = await WebServiceParts();

            // Both definitions are added to the same web service and version.
            var empty = await AddSchemaDefinition(server, "{ }");
            var valid = await AddSchemaDefinition(server, PartsSchema);

            Assert.Equal("The schema definition must not be empty.", Fault(empty));
            Assert.True(Fault(valid) == null, Fault(valid));
            // Only one cws_EndpointConfiguration row remains, so the refused empty definition was
            // not stored.
            Assert.Single((await Apply(server, "<Item type='cws_EndpointConfiguration' action='get' select='version'/>")).SelectNodes("//Result/Item"));
        }
    }
}
