/*
 * Drives the OData route end to end through a test host, sending HTTP requests with a bearer token
 * and reading JSON or multipart answers. One server and three PART rows, made by the Parts
 * fixture, are shared by every test in the class, so tests that add parts delete them again,
 * leaving the rows that the query and paging tests count on. Send builds and sends each request;
 * Json wraps it, insists on a success status and parses the body. ChangeSet builds $batch bodies,
 * and the classification test runs on a server of its own.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Backend.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.ArasServerCore.GetItemTests;

namespace Backend.Tests.OData
{
    /// <summary>
    /// OData requests to the server's /odata/ route, as its own Program composes it, on the shipped
    /// database with three parts (P-0 Axle, P-1 Wheel, owned by the identity Administrators, and P-2 Bolt)
    /// that every user may read.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ODataTests : IClassFixture<ODataTests.Parts>
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string Wheel = "A0000000000000000000000000000001";
        private readonly InnovatorServerHost _server;

        /// <summary>
        /// xUnit passes the same Parts instance to every test of the class.
        /// </summary>
        public ODataTests(Parts parts) => _server = parts.Server;

        public sealed class Parts : IDisposable
        {
            /// <summary>
            /// Made once with the fixture and disposed with it after the class's last test.
            /// </summary>
            public InnovatorServerHost Server { get; } = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

            public Parts()
            {
                // Rows go straight into the PART table; only Wheel gets an owner, which the
                // key-path test reads back.
                Insert(Server, "PART", ("ID", Wheel), ("CONFIG_ID", Wheel), ("ITEM_NUMBER", "P-1"), ("NAME", "Wheel"), ("COST", "12.5"),
                    ("OWNED_BY_ID", "735ABAD9FCA8F0EACF031C4FA2B3E9C5"), ("IS_CURRENT", "1"), ("PERMISSION_ID", SystemPermission));
                Insert(Server, "PART", ("ID", "A0000000000000000000000000000002"), ("CONFIG_ID", "A0000000000000000000000000000002"), ("ITEM_NUMBER", "P-2"), ("NAME", "Bolt"), ("COST", "0.5"),
                    ("IS_CURRENT", "1"), ("PERMISSION_ID", SystemPermission));
                Insert(Server, "PART", ("ID", "A0000000000000000000000000000003"), ("CONFIG_ID", "A0000000000000000000000000000003"), ("ITEM_NUMBER", "P-0"), ("NAME", "Axle"), ("COST", "5"),
                    ("IS_CURRENT", "1"), ("PERMISSION_ID", SystemPermission));
            }

            public void Dispose() => Server.Dispose();
        }

        private async Task<(HttpStatusCode Status, string Body)> Send(HttpMethod method, string path, string body = null, string contentType = "application/json", params (string, string)[] headers)
        {
            var request = new HttpRequestMessage(method, "/odata/" + path);
            request.Headers.Add("Authorization", "Bearer " + _server.CreateToken("Backend"));
            foreach (var (name, value) in headers)
            {
                // TryAddWithoutValidation lets values such as Prefer and If-Match through as
                // written, without header parsing.
                request.Headers.TryAddWithoutValidation(name, value);
            }

            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8);
                // Replaces the text/plain type that StringContent sets, so a value such as
                // multipart/mixed; boundary=b1 reaches the server as given.
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }

            var response = await _server.Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        private async Task<JObject> Json(HttpMethod method, string path, string body = null, params (string, string)[] headers)
        {
            var (status, text) = await Send(method, path, body, "application/json", headers);
            // Any of 200, 201 or 204 passes; otherwise the status and body become the failure
            // message.
            Assert.True(status is HttpStatusCode.OK or HttpStatusCode.Created or HttpStatusCode.NoContent, status + " " + text);
            // An empty body, as a 204 answer has, gives null instead of a parse error.
            return text.Length == 0 ? null : JObject.Parse(text);
        }

        [Fact]
        public async Task QueryOptionsSelectFilterAndOrderTheItems()
        {
            // Traced on the three rows: P-2 Bolt passes on cost 0.5 lt 1; P-1 Wheel fails on cost,
            // but its name lacks xl, so not(false) holds; P-0 Axle fails both, since Axle contains
            // xl. Descending order then gives P-2, then P-1.
            var json = await Json(HttpMethod.Get, "Part?$select=item_number,cost&$filter=cost lt 1 or not (name eq null or contains(name,'xl'))&$orderby=item_number desc&$top=10");

            // The context echoes the selected properties after the entity set name.
            Assert.Equal("http://localhost/odata/$metadata#Part(item_number,cost)", (string)json["@odata.context"]);
            Assert.Equal(new[] { "P-2", "P-1" }, json["value"].Select(x => (string)x["item_number"]));
            Assert.Equal(12.5, (double)json["value"][1]["cost"]);
        }

        [Fact]
        public async Task AnItemIsReachedByItsKey_AndItsPropertiesThroughItsPath()
        {
            var part = await Json(HttpMethod.Get, $"Part('{Wheel}')?$select=name");
            // owned_by_id is followed to the owning item, and its name is answered as a single
            // property under value.
            var owner = await Json(HttpMethod.Get, $"Part('{Wheel}')/owned_by_id/name");

            Assert.Equal("Wheel", (string)part["name"]);
            Assert.Equal("Administrators", (string)owner["value"]);
        }

        [Fact]
        public async Task AFilterOnANavigationCollectionThatMatchesNoLine_AnswersNoneAndACountOf0()
        {
            // One BOM line of quantity 4 from Wheel to Bolt, so the collection is not empty and
            // only the filter can leave the answer empty.
            await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='Part BOM' action='add'><source_id>{Wheel}</source_id><related_id>A0000000000000000000000000000002</related_id><quantity>4</quantity></Item></AML>");
            var lines = await Json(HttpMethod.Get, $"Part('{Wheel}')/Part BOM?$select=quantity&$filter=quantity eq 999");
            // $count answers a bare number as text rather than JSON, so it goes through Send.
            var count = await Send(HttpMethod.Get, $"Part('{Wheel}')/Part BOM/$count?$filter=quantity eq 999");

            Assert.Empty(lines["value"]);
            Assert.Equal((HttpStatusCode.OK, "0"), count);
        }

        [Fact]
        public async Task MaxPageSizeAnswersAPage_AndLinksTheNext()
        {
            // The Prefer header caps the page at two of the three parts in item_number order.
            var first = await Json(HttpMethod.Get, "Part?$select=item_number&$orderby=item_number", null, ("Prefer", "odata.maxpagesize=2"));
            // The nextLink is absolute; stripping its base leaves a path that Send prefixes with
            // /odata/ again, and the Prefer header is not resent.
            var next = await Json(HttpMethod.Get, ((string)first["@odata.nextLink"]).Replace("http://localhost/odata/", ""));

            Assert.Equal(new[] { "P-0", "P-1" }, first["value"].Select(x => (string)x["item_number"]));
            Assert.Equal(new[] { "P-2" }, next["value"].Select(x => (string)x["item_number"]));
        }

        [Fact]
        public async Task AnItemIsAdded_Edited_AndDeleted_AndAPatchOfANewKeyAddsIt()
        {
            // return=representation makes the answer carry the new item, id included.
            var added = await Json(HttpMethod.Post, "Part", "{\"item_number\":\"P-3\",\"name\":\"Nut\"}", ("Prefer", "return=representation"));
            var id = (string)added["id"];
            // If-Match * accepts whatever version is current.
            await Json(HttpMethod.Patch, $"Part('{id}')", "{\"name\":\"Hex nut\"}", ("If-Match", "*"));
            var edited = await Json(HttpMethod.Get, $"Part('{id}')?$select=name");
            await Json(HttpMethod.Delete, $"Part('{id}')");
            var (status, _) = await Send(HttpMethod.Get, $"Part('{id}')");
            // A PATCH to a key with no item, sent without If-Match, adds an item with that key.
            await Json(HttpMethod.Patch, "Part('A0000000000000000000000000000009')", "{\"item_number\":\"P-9\"}");
            var upserted = await Json(HttpMethod.Get, "Part('A0000000000000000000000000000009')?$select=item_number");
            await Json(HttpMethod.Delete, "Part('A0000000000000000000000000000009')");

            // The checks follow the deletes, so a failing check still leaves no P-3 or P-9 behind
            // for the other tests.
            Assert.Equal("P-9", (string)upserted["item_number"]);
            Assert.Equal("Nut", (string)added["name"]);
            Assert.Equal("Hex nut", (string)edited["name"]);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public async Task ABatchAnswersEachOfItsParts()
        {
            // One request part, closed by a blank line and the final b1 boundary; the answer's
            // parts reuse b1 as their boundary.
            const string body = "--b1\r\nContent-Type: application/http\r\nContent-Transfer-Encoding: binary\r\n\r\n" +
                                "GET /odata/Part('" + Wheel + "')?$select=name HTTP/1.1\r\nHost: localhost\r\nAccept: application/json\r\n\r\n\r\n--b1--\r\n";

            var (status, text) = await Send(HttpMethod.Post, "$batch", body, "multipart/mixed; boundary=b1");

            Assert.True(status == HttpStatusCode.OK, text);
            Assert.StartsWith("--b1\r\nContent-Type: application/http\r\n\r\nHTTP/1.1 200 OK\r\n", text);
            Assert.Contains("\"name\":\"Wheel\"", text);
        }

        /// <summary>A $batch of one change set that POSTs each body to the path, its parts numbered from 1.</summary>
        internal static string ChangeSet(string path, params string[] bodies) =>
            "--b1\r\nContent-Type: multipart/mixed; boundary=c1\r\n\r\n" + string.Concat(bodies.Select((body, i) =>
                $"--c1\r\nContent-Type: application/http\r\nContent-Transfer-Encoding: binary\r\nContent-ID: {i + 1}\r\n\r\n" +
                $"POST {path} HTTP/1.1\r\nHost: localhost\r\nContent-Type: application/json\r\n\r\n{body}\r\n")) + "--c1--\r\n--b1--\r\n";

        [Fact]
        public async Task AChangeSetAddsAllItsParts_OrNoneWhenOnePartFails()
        {
            // The first change set is valid; in the second, the cost x is no value of cost, so the
            // whole set must fail.
            var (status, text) = await Send(HttpMethod.Post, "$batch", ChangeSet("/odata/Part", "{\"item_number\":\"P-5\"}", "{\"item_number\":\"P-6\"}"), "multipart/mixed; boundary=b1");
            var (_, failed) = await Send(HttpMethod.Post, "$batch", ChangeSet("/odata/Part", "{\"item_number\":\"P-7\"}", "{\"cost\":\"x\"}"), "multipart/mixed; boundary=b1");
            // The filter looks for all three numbers, so a P-7 kept from the failed set would show
            // here.
            var added = await Json(HttpMethod.Get, "Part?$select=id,item_number&$filter=item_number eq 'P-5' or item_number eq 'P-6' or item_number eq 'P-7'&$orderby=item_number");
            // Cleans up before asserting, so the parts are removed even when a check below fails.
            foreach (var part in added["value"])
            {
                await Json(HttpMethod.Delete, $"Part('{part["id"]}')");
            }

            Assert.True(status == HttpStatusCode.OK, text);
            // Splitting on the status line gives one piece more than it occurs, so 2 means both
            // parts were created.
            Assert.Equal(2, text.Split("HTTP/1.1 201 Created").Length - 1);
            Assert.Contains("\"item_number\":\"P-6\"", text);
            // The failed set answers with a single 500 part instead of one answer per request.
            Assert.StartsWith("--b1\r\nContent-Type: application/http\r\n\r\nHTTP/1.1 500 InternalServerError\r\n", failed);
            Assert.Contains("is not a value of the property \\u0027cost\\u0027", failed);
            Assert.Equal(new[] { "P-5", "P-6" }, added["value"].Select(x => (string)x["item_number"]));
        }

        /// <summary>
        /// The classification tree Drives: Motors and, under it, Pumps; the relationship type Part_xClass (to xClass)
        /// classifies M-1 as Motors, P-1 as Pumps; X-1 has no class.
        /// </summary>
        [Fact]
        public async Task IsofXClass_AnswersThePartsOfTheClass_AndIsofXClassOrDescendants_AlsoThoseOfItsSubclasses()
        {
            // A server of its own, so the new relationship type, tree and parts stay out of the
            // shared fixture.
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            const string Motors = "C0000000000000000000000000000001";
            // Builds the add of one part; with a class it also adds a Part_xClass relationship to
            // that class, and with null it adds none.
            string Classified(string number, string xClass) => $"<Item type='Part' action='add'><item_number>{number}</item_number>"
                + (xClass == null ? "" : $"<Relationships><Item type='Part_xClass' action='add'><related_id>{xClass}</related_id></Item></Relationships>") + "</Item>";
            // One AML holds every add: the relationship type Part_xClass with its ItemType,
            // allowed SystemPermission by default, the tree with Pumps under Motors, then the
            // three parts.
            var added = await server.SendSoapAsync("ApplyAML", "<AML><Item type='RelationshipType' action='add'><name>Part_xClass</name><source_id>0F6DEEDFCD199E4935060C92FE7AE12C</source_id>"
                + "<related_id>903F54E4E13D41528A561CD01BAF31F6</related_id><relationship_id><Item type='ItemType' action='add'><name>Part_xClass</name><is_relationship>1</is_relationship>"
                + $"<Relationships><Item type='Allowed Permission' action='add'><related_id>{SystemPermission}</related_id><is_default>1</is_default></Item></Relationships></Item></relationship_id></Item>"
                + $"<Item type='xClassificationTree' action='add'><name>Drives</name><Relationships><Item type='xClass' action='add' id='{Motors}'><name>Motors</name></Item>"
                + $"<Item type='xClass' action='add' id='C0000000000000000000000000000002'><name>Pumps</name><parent>{Motors}</parent></Item></Relationships></Item>"
                + Classified("M-1", Motors) + Classified("P-1", "C0000000000000000000000000000002") + Classified("X-1", null) + "</AML>");
            // Sends the filter to this test's server and returns the item numbers in ascending
            // order.
            async Task<string[]> Numbers(string filter)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "/odata/Part?$select=item_number&$orderby=item_number&$filter=" + filter);
                request.Headers.Add("Authorization", "Bearer " + server.CreateToken("Backend"));
                var text = await (await server.Client.SendAsync(request)).Content.ReadAsStringAsync();
                return JObject.Parse(text)["value"].Select(x => (string)x["item_number"]).ToArray();
            }

            // Asks the xClass action for Motors and every class under it, ordered by name.
            var descendants = await server.SendSoapAsync("ApplyAML", "<AML><Item type='xClass' action='getxClassAndAllDescendants' select='name' orderBy='name'><name>Motors</name></Item></AML>");

            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            // isof_xclass matches the class exactly: P-1 sits in Pumps, a subclass, and is left
            // out, while X-1 matches no class.
            Assert.Equal(new[] { "M-1" }, await Numbers("isof_xclass('Motors')"));
            Assert.Equal(new[] { "M-1", "P-1" }, await Numbers("isof_xclassordescendants('Motors')"));
            Assert.Equal(new[] { "P-1" }, await Numbers("isof_xclassordescendants('Pumps')"));
            Assert.Equal(new[] { "Motors", "Pumps" }, descendants.SelectNodes("//Result/Item/name").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public async Task BadQueryOptions_UnknownProperties_AndABodyOfAnotherMediaType_AreRefused()
        {
            // Each refusal maps to its own status: $search is not implemented, while a negative
            // $top and an unclosed string literal are bad requests.
            Assert.Equal(HttpStatusCode.NotImplemented, (await Send(HttpMethod.Get, "Part?$search=x")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Get, "Part?$top=-1")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Get, "Part?$filter=name eq 'open")).Status);
            // Unknown properties, in a filter or in a path, answer 404 rather than 400.
            Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, "Part?$filter=no_such_property eq 1")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, $"Part('{Wheel}')/no_such_property")).Status);
            // An XML body on an item POST is refused as an unsupported media type.
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await Send(HttpMethod.Post, "Part", "<Item/>", "text/xml")).Status);
        }
    }
}
