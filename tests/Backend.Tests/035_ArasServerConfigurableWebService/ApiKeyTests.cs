/*
 * Builds a server whose database holds two configurable web services, a versioned schema for one
 * of them, an API key bound to a user, and two parts readable by different identities, then drives
 * it with HTTP requests that carry that key. WebServicesWithAKey writes the rows straight into the
 * tables with Insert, and Send turns each call into one request on the host's client. Every test
 * starts its own host from these two. The tests cover sign-in with the key, reads filtered by item
 * permission, writes and batches, metadata, a missing version, and refusal of keys that do not
 * fit.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Aras.Mediator;
using Aras.Server.ConfigurableWebServices.Authentication;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Backend.Tests.Support;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using static Backend.Tests.ArasServerCore.GetItemTests;

namespace Backend.Tests.ConfigurableWebServices
{
    /// <summary>
    /// Configurable web service requests that carry an API key, sent to the server as its own
    /// Program composes it, on the shipped database with the web services parts (version 1 serves
    /// the parts as Parts) and orders, one key of parts whose user is parts_client (one of the
    /// Administrators, who need no concurrent user licence, which the licence stand-in refuses), and
    /// two parts: P-1, which only parts_client may read, and P-2, which only the user admin may.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ApiKeyTests
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        /// <summary>
        /// Permission ids made by this class; the loop below grants get access on each of them to
        /// exactly one identity.
        /// </summary>
        private const string ClientOnly = "C0000000000000000000000000000001";
        private const string AdminOnly = "C0000000000000000000000000000002";
        private const string Parts = "B0000000000000000000000000000001";
        private const string PartsKeySecret = "0123456789abcdefghijABCDEFGHIJkl";

        /// <summary>
        /// The key text is "APIKEY_" followed by the Base64url form of "Backend." plus the secret;
        /// the stored row and the Authorization headers both use it. Any other secret in this
        /// format gives a well-formed key that matches no row.
        /// </summary>
        private static string Key(string secret) => "APIKEY_" + Base64UrlEncoder.Encode("Backend." + secret);

        private static InnovatorServerHost WebServicesWithAKey()
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The parts service's CONFIG_ID is its own id, and its endpoint configuration below
            // points back at it by SOURCE_ID. ENDPOINT_NAME is the first path segment after /ws.
            Insert(server, "CWS_WEBSERVICE", ("ID", Parts), ("CONFIG_ID", Parts), ("ENDPOINT_NAME", "parts"), ("PERMISSION_ID", SystemPermission));
            // The orders service has no endpoint configuration; it serves only as a web service
            // that the key does not belong to.
            Insert(server, "CWS_WEBSERVICE", ("ID", "B0000000000000000000000000000002"), ("ENDPOINT_NAME", "orders"), ("PERMISSION_ID", SystemPermission));
            // Active version 1 of parts. The schema's type name Parts is the last path segment and
            // maps to the Part item type. It allows the five listed actions and exposes only id
            // and item_number, so /ws/parts/v1/Parts lists parts.
            Insert(server, "CWS_ENDPOINTCONFIGURATION", ("ID", "B0000000000000000000000000000003"), ("SOURCE_ID", Parts), ("VERSION", "1"), ("IS_ACTIVE", "1"), ("PERMISSION_ID", SystemPermission),
                ("SCHEMA_DEFINITION", "{\"Types\":{\"Parts\":{\"ItemType\":\"Part\",\"Actions\":[\"get\",\"getlist\",\"add\",\"edit\",\"delete\"],\"Properties\":{\"id\":{\"Type\":\"String\"},\"item_number\":{\"Type\":\"String\"}}}}}"));
            // The key's user with the password it was made with, and its alias identity.
            Insert(server, "USER", ("ID", "D0000000000000000000000000000001"), ("LOGIN_NAME", "parts_client"), ("PASSWORD", "0fabf4db4fc9e28984e52b5d08b5f9df"), ("LOGON_ENABLED", "1"), ("PERMISSION_ID", SystemPermission));
            // The alias identity that the ALIAS row links to the user; the ClientOnly permission
            // grants read access to this identity.
            Insert(server, "IDENTITY", ("ID", "D0000000000000000000000000000002"), ("NAME", "parts_client"), ("IS_ALIAS", "1"), ("PERMISSION_ID", SystemPermission));
            Insert(server, "ALIAS", ("ID", "D0000000000000000000000000000003"), ("SOURCE_ID", "D0000000000000000000000000000001"), ("RELATED_ID", "D0000000000000000000000000000002"));
            // Puts the key's alias identity into a second identity. The host passes no concurrent
            // user licence, so the key's user is served only through this membership.
            Insert(server, "MEMBER", ("ID", "D0000000000000000000000000000004"), ("SOURCE_ID", "735ABAD9FCA8F0EACF031C4FA2B3E9C5"), ("RELATED_ID", "D0000000000000000000000000000002"));
            // The stored APIKEY equals the text the tests send after "apikey ", and SOURCE_ID ties
            // the key to parts. KEY_USER and SCOPE are what sign-in reports as the key's user and
            // scope.
            Insert(server, "CWS_APIKEY", ("ID", "E0000000000000000000000000000001"), ("SOURCE_ID", Parts), ("NAME", "client"), ("APIKEY", Key(PartsKeySecret)),
                ("KEY_USER", "D0000000000000000000000000000001"), ("SCOPE", "sysOverrides"), ("PERMISSION_ID", SystemPermission));
            // Two permissions, each granting get to one identity: ClientOnly to the key user's
            // alias identity, AdminOnly to the other listed identity.
            foreach (var (permission, identity) in new[] { (ClientOnly, "D0000000000000000000000000000002"), (AdminOnly, "DEF00162B4EE45A3121CC1711EC3C692") })
            {
                Insert(server, "PERMISSION", ("ID", permission), ("NAME", permission), ("KEYED_NAME", permission));
                // The ACCESS id is the permission id with its first character replaced by F, so
                // C000…0001 becomes F000…0001 and the two ACCESS rows never share an id.
                Insert(server, "ACCESS", ("ID", "F" + permission.Substring(1)), ("SOURCE_ID", permission), ("RELATED_ID", identity), ("CAN_GET", "1"));
            }

            // P-1 is readable only through ClientOnly and P-2 only through AdminOnly, so any read
            // with the key lists P-1 and never P-2.
            Insert(server, "PART", ("ID", "A0000000000000000000000000000001"), ("CONFIG_ID", "A0000000000000000000000000000001"), ("ITEM_NUMBER", "P-1"), ("PERMISSION_ID", ClientOnly));
            Insert(server, "PART", ("ID", "A0000000000000000000000000000002"), ("CONFIG_ID", "A0000000000000000000000000000002"), ("ITEM_NUMBER", "P-2"), ("PERMISSION_ID", AdminOnly));
            return server;
        }

        /// <summary>
        /// Sends one request through the host's client. The method defaults to GET, and a null
        /// argument leaves out the matching header or body.
        /// </summary>
        private static Task<HttpResponseMessage> Send(InnovatorServerHost server, string path, string authorization, HttpMethod method = null, string body = null, string prefer = null, string contentType = null)
        {
            var request = new HttpRequestMessage(method ?? HttpMethod.Get, path);
            if (authorization != null)
            {
                // Added without validation so that malformed values such as "apikey not-a-key"
                // reach the server unchanged.
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            }

            if (prefer != null)
            {
                request.Headers.Add("Prefer", prefer);
            }

            if (body != null)
            {
                // A body always goes out as UTF-8 JSON unless contentType replaces the media type,
                // as the batch test does to give a multipart boundary.
                request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
                if (contentType != null)
                {
                    request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
                }
            }

            return server.Client.SendAsync(request);
        }

        /// <summary>
        /// A request of parts with its key, as the server's own handlers authorize it in a request's
        /// scope.
        /// </summary>
        [Fact]
        public void AKeyOfTheWebService_SignsTheRequestIn_AsTheKeysUser_WithTheKeysScope()
        {
            using var server = WebServicesWithAKey();
            // Services resolved from this scope share the HttpContext set below. That is why the
            // accessor is filled before Authorize runs, and why ILogonUserInfo is read from the
            // same scope afterwards.
            using var scope = server.Services.GetRequiredService<IServiceScopeFactory>().CreateScope();
            var request = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            request.Request.Headers["Authorization"] = "apikey " + Key(PartsKeySecret);
            // Set by hand because no routing runs for a context built this way.
            request.Request.RouteValues["wsName"] = "parts";
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = request;

            Assert.True(scope.ServiceProvider.GetRequiredService<IActionProcessor>().Process(new Authorize(request)));
            var user = scope.ServiceProvider.GetRequiredService<ILogonUserInfo>();
            // Both values come from the CWS_APIKEY row: the login name of KEY_USER, and SCOPE.
            Assert.Equal(("parts_client", "sysOverrides"), (user.ArasUser, user.ArasApiKeyScope));
        }

        [Fact]
        public async Task AKeyOfTheWebService_ReachesIt_AsTheKeysUser()
        {
            using var server = WebServicesWithAKey();

            var response = await Send(server, "/ws/parts/v1/Parts", "apikey " + Key(PartsKeySecret));

            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // Only P-1 appears: P-2's permission grants get to another identity, so the key's user
            // cannot read it.
            var parts = JsonDocument.Parse(body).RootElement.GetProperty("value").EnumerateArray().Select(p => p.GetProperty("item_number").GetString());
            Assert.Equal(new[] { "P-1" }, parts);
        }

        /// <summary>The web service's writes answer as /odata answers them without Prefer: the added item (201, its Location naming the schema's type) and the edited one (200) in the schema's names, the delete with 204.</summary>
        [Fact]
        public async Task TheWebServicesWrites_AreDone_AndAnsweredAsOnOData()
        {
            using var server = WebServicesWithAKey();
            string key = "apikey " + Key(PartsKeySecret);

            var added = await Send(server, "/ws/parts/v1/Parts", key, HttpMethod.Post, "{\"item_number\":\"P-3\"}");
            // Location is the added item's URL and is reused for the edit, the delete and the
            // final get. When it is absent, the empty path makes the asserts below fail.
            string part = added.Headers.Location?.ToString() ?? string.Empty;
            var edited = await Send(server, part, key, new HttpMethod("PATCH"), "{\"item_number\":\"P-5\"}");
            var deleted = await Send(server, part, key, HttpMethod.Delete);

            Assert.Equal((HttpStatusCode.Created, HttpStatusCode.OK, HttpStatusCode.NoContent), (added.StatusCode, edited.StatusCode, deleted.StatusCode));
            Assert.StartsWith("http://localhost/ws/parts/v1/Parts('", part);
            Assert.Equal("P-3", JsonDocument.Parse(await added.Content.ReadAsStringAsync()).RootElement.GetProperty("item_number").GetString());
            Assert.Equal("P-5", JsonDocument.Parse(await edited.Content.ReadAsStringAsync()).RootElement.GetProperty("item_number").GetString());
            // After the delete, a get of the same URL answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Send(server, part, key)).StatusCode);
        }

        [Fact]
        public async Task AChangeSetOfTheWebService_AddsAllItsParts_OrNoneWhenOnePartFails()
        {
            using var server = WebServicesWithAKey();
            string key = "apikey " + Key(PartsKeySecret);

            // The first change set adds two valid parts; the second pairs a valid part with a
            // property the schema lacks.
            var added = await Send(server, "/ws/parts/v1/$batch", key, HttpMethod.Post, OData.ODataTests.ChangeSet("/ws/parts/v1/Parts", "{\"item_number\":\"P-5\"}", "{\"item_number\":\"P-6\"}"), contentType: "multipart/mixed; boundary=b1");
            var failed = await Send(server, "/ws/parts/v1/$batch", key, HttpMethod.Post, OData.ODataTests.ChangeSet("/ws/parts/v1/Parts", "{\"item_number\":\"P-7\"}", "{\"no_such_property\":\"x\"}"), contentType: "multipart/mixed; boundary=b1");
            // Read after both batches, so the list shows what each change set left behind.
            var parts = JsonDocument.Parse(await (await Send(server, "/ws/parts/v1/Parts", key)).Content.ReadAsStringAsync()).RootElement.GetProperty("value").EnumerateArray().Select(p => p.GetProperty("item_number").GetString());

            string text = await added.Content.ReadAsStringAsync();
            Assert.True(added.StatusCode == HttpStatusCode.OK, text);
            // Counts the per-part 201 lines: splitting on a text that occurs twice gives three
            // pieces, and three minus one is 2.
            Assert.Equal(2, text.Split("HTTP/1.1 201 Created").Length - 1);
            Assert.Contains("\"item_number\": \"P-6\"", text);
            // Inside the batch reply, the failing part answers 500.
            Assert.Contains("HTTP/1.1 500 InternalServerError", await failed.Content.ReadAsStringAsync());
            // P-7 is absent although its own part was valid, so the failed change set added
            // nothing. P-2 stays hidden by its permission.
            Assert.Equal(new[] { "P-1", "P-5", "P-6" }, parts.Order());
        }

        [Fact]
        public async Task AVersionTheWebServiceHasNot_IsNotFound()
        {
            using var server = WebServicesWithAKey();

            // The parts service has only version 1, so v2 finds no schema definition.
            var response = await Send(server, "/ws/parts/v2/Parts", "apikey " + Key(PartsKeySecret));

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains("Schema Definition either not found or disabled.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheWebServicesMetadata_DescribesTheTypesOfItsSchemaDefinition()
        {
            using var server = WebServicesWithAKey();

            var response = await Send(server, "/ws/parts/v1/$metadata", "apikey " + Key(PartsKeySecret));

            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("<EntityType Name=\"Parts\">", body);
            Assert.Contains("<Property Name=\"item_number\" Type=\"Edm.String\" />", body);
        }

        [Fact]
        public async Task NoKey_AMalformedKey_AnUnknownKey_OrAKeyOfAnotherWebService_IsRefused()
        {
            using var server = WebServicesWithAKey();

            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(server, "/ws/parts/v1/Parts", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(server, "/ws/parts/v1/Parts", "apikey not-a-key")).StatusCode);
            // Well-formed, but its secret matches no stored key.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(server, "/ws/parts/v1/Parts", "apikey " + Key("ZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZ"))).StatusCode);
            // The key belongs to parts, not orders. Orders also has no schema definition, so the
            // expected 401 rather than 404 shows that the key is checked before the schema.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(server, "/ws/orders/v1/Parts", "apikey " + Key(PartsKeySecret))).StatusCode);
        }
    }
}
