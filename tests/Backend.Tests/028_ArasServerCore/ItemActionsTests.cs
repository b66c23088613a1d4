/*
 * Exercises the write actions against a hosted server: add, edit, lock, version, purge, delete,
 * skip and merge. It also covers form cloning and the object model's HTTP path. Each test builds
 * its own server through Server(), which seeds ana through GetItemTests.Insert, and requests run
 * as admin unless a user is named. Item asserts that no fault came back and answers the first
 * result item, Fault answers only the fault text, and AddWheel creates the two-part structure most
 * tests start from. The last two tests go through the object model, over a connection whose sender
 * hands each request to the test server's client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Server.Core;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    /// <summary>The AML engine's writes as a user sends them: ApplyAML to the server, on the shipped database.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ItemActionsTests
    {
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        private const string AdminIdentity = "DEF00162B4EE45A3121CC1711EC3C692";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";

        /// <summary>The server, and ana, a second user who is one of the Administrators.</summary>
        private static InnovatorServerHost Server()
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Four rows make a login: the user, an alias identity, the ALIAS link between them,
            // and a MEMBER row putting that identity under the one with the source id.
            GetItemTests.Insert(server, "USER", ("ID", "D0000000000000000000000000000001"), ("LOGIN_NAME", "ana"), ("KEYED_NAME", "Ana"), ("LOGON_ENABLED", "1"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(server, "IDENTITY", ("ID", "D0000000000000000000000000000002"), ("NAME", "Ana"), ("KEYED_NAME", "Ana"), ("IS_ALIAS", "1"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(server, "ALIAS", ("ID", "D0000000000000000000000000000003"), ("SOURCE_ID", "D0000000000000000000000000000001"), ("RELATED_ID", "D0000000000000000000000000000002"));
            GetItemTests.Insert(server, "MEMBER", ("ID", "D0000000000000000000000000000004"), ("SOURCE_ID", "735ABAD9FCA8F0EACF031C4FA2B3E9C5"), ("RELATED_ID", "D0000000000000000000000000000002"));
            return server;
        }

        /// <summary>
        /// Every action goes through ApplyAML wrapped in an &lt;AML&gt; root, as a user would send
        /// it.
        /// </summary>
        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml, string user = "admin") => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", user);

        private static async Task<XmlElement> Item(InnovatorServerHost server, string aml, string user = "admin")
        {
            var answer = await Apply(server, aml, user);
            // Asserting no fault first stops a test at the failed action, with the fault text
            // shown in the failure.
            Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);
            return (XmlElement)answer.SelectSingleNode("//Result/Item");
        }

        /// <summary>
        /// Answers null when the reply holds no fault.
        /// </summary>
        private static async Task<string> Fault(InnovatorServerHost server, string aml, string user = "admin") =>
            (await Apply(server, aml, user)).SelectSingleNode("//faultstring")?.InnerText;

        /// <summary>
        /// Null when the path finds nothing, so assertions can expect null for an absent or cleared
        /// property.
        /// </summary>
        private static string Property(XmlElement item, string path) => item.SelectSingleNode(path)?.InnerText;

        /// <summary>The wheel P-100 with a BOM of 4 axles P-200, added in one request; answers the wheel.</summary>
        private static Task<XmlElement> AddWheel(InnovatorServerHost server) => Item(server, "<Item type='Part' action='add'><item_number>P-100</item_number><name>Wheel</name>"
            + "<Relationships><Item type='Part BOM' action='add'><quantity>4</quantity><related_id><Item type='Part' action='add'><item_number>P-200</item_number>"
            + "<name>Axle</name></Item></related_id></Item></Relationships></Item>");

        [Fact]
        public async Task Add_WithARelationship_KeepsTheSystemProperties_AndTheGetAnswersItWithSelectAndLevels()
        {
            using var server = Server();

            var wheel = await AddWheel(server);
            string id = wheel.GetAttribute("id");
            var read = await Item(server, "<Item type='Part' action='get' id='" + id + "' select='item_number' levels='1'/>");

            // The add answers the system properties it set: keyed_name taken from the item number,
            // generation 1, current, revision A, config_id equal to the new id, the admin as
            // creator and the default permission.
            Assert.Equal(("P-100", "1", "1", "A"), (Property(wheel, "keyed_name"), Property(wheel, "generation"), Property(wheel, "is_current"), Property(wheel, "major_rev")));
            Assert.Equal((Admin, id, SystemPermission), (Property(wheel, "created_by_id"), Property(wheel, "config_id"), Property(wheel, "permission_id")));
            // select limits the wheel to item_number, yet levels='1' still answers the BOM with
            // its related part, whose keyed name also sits on related_id.
            Assert.Null(read.SelectSingleNode("name"));
            var bom = (XmlElement)read.SelectSingleNode("Relationships/Item[@type='Part BOM']");
            Assert.Equal(("4", "P-200", "P-200"), (Property(bom, "quantity"), Property(bom, "related_id/Item/item_number"), Property(bom, "related_id/@keyed_name")));
        }

        [Fact]
        public async Task AnItemTypeAddedThroughAml_GetsItsTable_AndAPropertyAddedLater_ItsColumn()
        {
            using var server = Server();
            // The new ItemType gets a Property, a default Allowed Permission, and a Can Add row
            // for the identity ana belongs to. The add must create the ROAD_SIGN table with a
            // shape column, as the assertions below check.
            var sign = await Item(server, "<Item type='ItemType' action='add'><name>Road Sign</name><Relationships>"
                + "<Item type='Property' action='add'><name>shape</name><data_type>string</data_type><stored_length>32</stored_length></Item>"
                + $"<Item type='Allowed Permission' action='add'><related_id>{SystemPermission}</related_id><is_default>1</is_default></Item>"
                + "<Item type='Can Add' action='add'><related_id>735ABAD9FCA8F0EACF031C4FA2B3E9C5</related_id><can_add>1</can_add></Item></Relationships></Item>");
            // A Property added on its own later, by source_id, must also reach the table as a
            // column, or the sign add that writes height would fail.
            await Item(server, $"<Item type='Property' action='add'><source_id>{sign.GetAttribute("id")}</source_id><name>height</name><data_type>integer</data_type></Item>");
            // ana adds a part before zt_extra exists and another after it, so the column must
            // appear on a table that already holds rows.
            await Item(server, "<Item type='Part' action='add'><item_number>P-0</item_number></Item>", "ana");
            await Item(server, "<Item type='Property' action='add'><source_id>0F6DEEDFCD199E4935060C92FE7AE12C</source_id><name>zt_extra</name><data_type>string</data_type></Item>");

            await Item(server, "<Item type='Road Sign' action='add'><shape>round</shape><height>3</height></Item>", "ana");
            await Item(server, "<Item type='Part' action='add'><item_number>P-1</item_number><zt_extra>x</zt_extra></Item>", "ana");
            var read = await Item(server, "<Item type='Road Sign' action='get' select='shape,height,created_by_id'/>", "ana");
            var part = await Item(server, "<Item type='Part' action='get' select='zt_extra'><item_number>P-1</item_number></Item>", "ana");

            Assert.Equal(("ROAD_SIGN", "table"), (Property(sign, "instance_data"), Property(sign, "implementation_type")));
            // created_by_id is ana's user id, because she added the sign.
            Assert.Equal(("round", "3", "D0000000000000000000000000000001"), (Property(read, "shape"), Property(read, "height"), Property(read, "created_by_id")));
            Assert.Equal("x", Property(part, "zt_extra"));
        }

        [Fact]
        public async Task Edit_WritesTheValuesAndTheKeyedName_AndAMissingItemIsTheNoItemsFault()
        {
            using var server = Server();
            string id = (await AddWheel(server)).GetAttribute("id");

            // keyed_name follows the new item number, and modified_by_id records the admin who
            // edited.
            var edited = await Item(server, "<Item type='Part' action='edit' id='" + id + "'><item_number>P-101</item_number><name>Big wheel</name></Item>");
            var missing = await Apply(server, "<Item type='Part' action='edit' id='00000000000000000000000000000000'><name>None</name></Item>");

            Assert.Equal(("P-101", "Big wheel", "P-101", Admin), (Property(edited, "item_number"), Property(edited, "name"), Property(edited, "keyed_name"), Property(edited, "modified_by_id")));
            // Editing an id that matches no part answers the same fault code 0 and text as a get
            // that finds nothing.
            Assert.Equal(("0", "No items of type Part found."), (missing.SelectSingleNode("//faultcode")?.InnerText, missing.SelectSingleNode("//faultstring")?.InnerText));
        }

        [Fact]
        public async Task Lock_KeepsOthersFromEditingAndLocking_UntilTheEditOfItsHolderUnlocksIt()
        {
            using var server = Server();
            string id = (await AddWheel(server)).GetAttribute("id");

            // The lock answers locked_by_id as admin, after which ana can neither edit nor lock,
            // each refused with its own fault. Admin's own edit is allowed and its answer has
            // locked_by_id cleared; the lock and unlock that follow show unlock clearing it too.
            var locked = await Item(server, "<Item type='Part' action='lock' id='" + id + "' select='locked_by_id'/>");
            string editByAna = await Fault(server, "<Item type='Part' action='edit' id='" + id + "'><name>Ana's</name></Item>", "ana");
            string lockByAna = await Fault(server, "<Item type='Part' action='lock' id='" + id + "'/>", "ana");
            var editedByAdmin = await Item(server, "<Item type='Part' action='edit' id='" + id + "'><name>Admin's</name></Item>");
            await Item(server, "<Item type='Part' action='lock' id='" + id + "'/>");
            var unlocked = await Item(server, "<Item type='Part' action='unlock' id='" + id + "'/>");

            Assert.Equal(Admin, Property(locked, "locked_by_id"));
            Assert.Equal("The Part item " + id + " is locked by another user.", editByAna);
            Assert.Equal("The Part item " + id + " is already locked.", lockByAna);
            Assert.Equal(("Admin's", null), (Property(editedByAdmin, "name"), Property(editedByAdmin, "locked_by_id")));
            Assert.Null(Property(unlocked, "locked_by_id"));
        }

        [Fact]
        public async Task Version_MakesTheNextGenerationCurrent_WithTheNextRevisionAndTheRelationships_AsDoesTheEditOfAReleasedVersion()
        {
            using var server = Server();
            string id = (await AddWheel(server)).GetAttribute("id");

            // version answers a new item: generation 2, revision B and the same config_id, current
            // while the first generation no longer is. The BOM line is copied onto it, which the
            // get filtered on SOURCE_ID reads.
            var second = await Item(server, "<Item type='Part' action='version' id='" + id + "'/>");
            var first = await Item(server, "<Item type='Part' action='get' id='" + id + "' select='is_current'/>");
            var bom = await Item(server, "<Item type='Part BOM' action='get' select='quantity' where=\"[PART_BOM].[SOURCE_ID]='" + second.GetAttribute("id") + "'\"/>");
            // Once NEW_VERSION is set to 0 directly in the table, the edit that follows versions
            // the item instead of changing it: generation 3, revision C, answered with new_version
            // 1.
            server.Database.ExecuteSQL("UPDATE [innovator].[PART] SET [NEW_VERSION]='0' WHERE [ID]='" + second.GetAttribute("id") + "'");
            var third = await Item(server, "<Item type='Part' action='edit' id='" + second.GetAttribute("id") + "'><name>Wheel C</name></Item>");

            Assert.NotEqual(id, second.GetAttribute("id"));
            Assert.Equal(("2", "1", "B", id), (Property(second, "generation"), Property(second, "is_current"), Property(second, "major_rev"), Property(second, "config_id")));
            Assert.Equal("0", Property(first, "is_current"));
            Assert.Equal("4", Property(bom, "quantity"));
            Assert.Equal(("3", "C", "Wheel C", "1"), (Property(third, "generation"), Property(third, "major_rev"), Property(third, "name"), Property(third, "new_version")));
        }

        [Fact]
        public async Task Purge_RemovesOneGeneration_AndDelete_EveryGenerationWithItsRelationships()
        {
            using var server = Server();
            string id = (await AddWheel(server)).GetAttribute("id");
            string second = (await Item(server, "<Item type='Part' action='version' id='" + id + "'/>")).GetAttribute("id");

            // purge removes only the second generation, after which the first answers is_current 1
            // again.
            await Item(server, "<Item type='Part' action='purge' id='" + second + "'/>");
            var first = await Item(server, "<Item type='Part' action='get' id='" + id + "' select='is_current'/>");
            // delete removes every generation of the config with its BOM lines, so both gets below
            // answer their no-items fault.
            await Item(server, "<Item type='Part' action='delete' id='" + id + "'/>");
            string deleted = await Fault(server, "<Item type='Part' action='get' id='" + id + "'/>");
            // A get of Part BOM with no criteria shows that no line is left for any part.
            string boms = await Fault(server, "<Item type='Part BOM' action='get'/>");

            Assert.Equal("1", Property(first, "is_current"));
            Assert.Equal("No items of type Part found.", deleted);
            Assert.Equal("No items of type Part BOM found.", boms);
        }

        [Fact]
        public async Task Skip_AppliesOnlyTheRelationships_AndMerge_AddsTheItemItDoesNotFind_ThenEditsIt()
        {
            using var server = Server();
            var wheel = await AddWheel(server);
            // The BOM's related_id expands to the axle item, whose id attribute is kept for the
            // relationship added below.
            string axle = Property(await Item(server, "<Item type='Part BOM' action='get' select='related_id'/>"), "related_id/Item/@id");

            // skip leaves the wheel's own properties unchanged, so name stays Wheel, but still
            // applies the added BOM line. The wheel ends with quantities 1 and 4 to the same axle.
            await Item(server, "<Item type='Part' action='skip' id='" + wheel.GetAttribute("id") + "'><name>Skipped</name><Relationships>"
                + "<Item type='Part BOM' action='add'><quantity>1</quantity><related_id>" + axle + "</related_id></Item></Relationships></Item>");
            // related_expand='0' answers related_id as the plain id, which the line list below
            // pairs with its quantity.
            var read = await Item(server, "<Item type='Part' action='get' id='" + wheel.GetAttribute("id") + "' select='name'><Relationships><Item type='Part BOM' action='get' select='quantity,related_id' related_expand='0'/></Relationships></Item>");
            const string Hub = "A0000000000000000000000000000003";
            // A merge on an id no part has adds the part with that id; the second merge finds it
            // and edits only name, leaving P-300 in place.
            var added = await Item(server, "<Item type='Part' action='merge' id='" + Hub + "'><item_number>P-300</item_number><name>Hub</name></Item>");
            var merged = await Item(server, "<Item type='Part' action='merge' id='" + Hub + "'><name>Small hub</name></Item>");

            Assert.Equal("Wheel", Property(read, "name"));
            Assert.Equal(new[] { "1 " + axle, "4 " + axle }, read.SelectNodes("Relationships/Item").Cast<XmlElement>()
                .Select(bom => Property(bom, "quantity") + " " + Property(bom, "related_id")).OrderBy(q => q));
            Assert.Equal(("Hub", "Small hub", "P-300"), (Property(added, "name"), Property(merged, "name"), Property(merged, "item_number")));
        }

        [Fact]
        public async Task CloneForm_CopiesTheFormWithItsBodiesAndFieldsAsNew_UnderTheNewName()
        {
            using var server = Server();
            // A form holding one body, which holds one field, all added in one request.
            string form = (await Item(server, "<Item type='Form' action='add'><name>Part form</name><Relationships><Item type='Body' action='add'><name>Main</name>"
                + "<Relationships><Item type='Field' action='add'><name>item_number</name></Item></Relationships></Item></Relationships></Item>")).GetAttribute("id");

            // CloneForm is a SOAP action of its own rather than ApplyAML; its reply answers the
            // copy.
            var clone = (XmlElement)(await server.SendSoapAsync("CloneForm", "<Item type='Form' id='" + form + "' newFormName='Part form 2'/>")).SelectSingleNode("//Result/Item");
            // levels='2' reaches from the form through the body to its field.
            var read = await Item(server, "<Item type='Form' action='get' id='" + clone.GetAttribute("id") + "' select='name' levels='2'/>");

            Assert.NotEqual(form, clone.GetAttribute("id"));
            Assert.Equal(("Part form 2", "Main", "item_number"), (Property(read, "name"), Property(read, "Relationships/Item[@type='Body']/name"),
                Property(read, "Relationships/Item/Relationships/Item[@type='Field']/name")));
            // The original keeps its name after the clone.
            Assert.Equal("Part form", Property(await Item(server, "<Item type='Form' action='get' id='" + form + "' select='name'/>"), "name"));
        }

        /// <summary>
        /// The object model's Innovator over HTTP with the OAuth server's bearer token: the request
        /// passes the certificate expiration filter, which adds the admin's notice of the signing
        /// certificate that expires within days.
        /// </summary>
        [Fact]
        public void ObjectModel_AddsAndLocksAnItem_ThroughTheBearerRequestsTheCertificateFilterPasses()
        {
            using var server = Server();
            // The token comes from the test server's own issuer, and TestServerSender hands each
            // request to that server's client instead of using the connection's own send action.
            using var connection = new HttpServerConnection("http://localhost/InnovatorServer.aspx", new Token(server.CreateToken("Backend")), ProtocolType.Standard, null, null)
            {
                RequestSender = new TestServerSender(server),
            };
            // newItem followed by apply sends one add through the connection; lockItem then sends
            // a second request on the answered item.
            var innovator = new Innovator(connection);

            var part = innovator.newItem("Part", "add");
            part.setProperty("item_number", "P-500");
            var added = part.apply();
            var locked = added.lockItem();
            // The filter's notice is a MESSAGE row targeted at the admin's identity, read after
            // both requests have gone through.
            using var notices = server.Database.ExecuteSelectCommand("SELECT [TITLE] FROM [innovator].[MESSAGE] WHERE [TARGET]='" + AdminIdentity + "'");

            // The error text is passed as the assertion's message only when the add failed.
            Assert.False(added.isError(), added.isError() ? added.getErrorString() : null);
            // The lock is held by the admin user, so requests with this token run as that user.
            Assert.Equal(("P-500", Admin), (added.getProperty("keyed_name"), locked.getProperty("locked_by_id")));
            Assert.Equal("The signing certificate expires soon.", notices.GetValue<string>("TITLE"));
        }

        /// <summary>A part as 003's public API wraps an item.</summary>
        private sealed class PartContext : Aras.CMF.PublicAPI.ItemContext
        {
            public PartContext() : base("Part")
            {
            }

            /// <summary>
            /// Wraps an existing Item, leaving the first argument to Initialize null.
            /// </summary>
            public PartContext(Item item) : this() => Initialize(null, item);
        }

        [Fact]
        public async Task CopyAsNew_ThroughThePublicApi_AddsANewPartOfThePropertiesAndBomLines_AndLeavesTheOriginal()
        {
            using var server = Server();
            string id = (await AddWheel(server)).GetAttribute("id");
            // The same connection setup as the object-model test: a bearer token from the test
            // server, with requests sent to its client.
            using var connection = new HttpServerConnection("http://localhost/InnovatorServer.aspx", new Token(server.CreateToken("Backend")), ProtocolType.Standard, null, null)
            {
                RequestSender = new TestServerSender(server),
            };
            var innovator = new Innovator(connection);
            // ItemObjectContext.New wraps the fetched wheel in a PartContext for the group
            // operation below.
            var part = new Aras.CMF.PublicAPI.ItemObjectContext(innovator).New<PartContext>(innovator.getItemById("Part", id));

            // Copy answers one copy per context given, so a list of one part must answer exactly
            // one.
            var copy = Assert.Single(Aras.CMF.PublicAPI.ItemContextGroupOperations.Copy(new List<PartContext> { part }));
            // Reads a part's number, name and config, and its BOM lines with related_id as a plain
            // id, so the two parts' lines can be compared.
            Task<XmlElement> Read(string partId) => Item(server, "<Item type='Part' action='get' select='item_number,name,config_id' id='" + partId
                + "'><Relationships><Item type='Part BOM' action='get' select='quantity,related_id' related_expand='0'/></Relationships></Item>");
            var original = await Read(id);
            var copied = await Read(copy.ID);

            // The copy is its own config, since its config_id equals its id. It holds one BOM line
            // of quantity 4 to the same axle, but under a new relationship id, while the original
            // keeps its single line and its config.
            Assert.NotEqual(id, copy.ID);
            Assert.Equal(("P-100", "Wheel", copy.ID), (Property(copied, "item_number"), Property(copied, "name"), Property(copied, "config_id")));
            Assert.Equal(("4", Property(original, "Relationships/Item/related_id")), (Property(copied, "Relationships/Item/quantity"), Property(copied, "Relationships/Item/related_id")));
            Assert.NotEqual(((XmlElement)original.SelectSingleNode("Relationships/Item")).GetAttribute("id"), ((XmlElement)copied.SelectSingleNode("Relationships/Item")).GetAttribute("id"));
            Assert.Equal((1, 1, id), (original.SelectNodes("Relationships/Item").Count, copied.SelectNodes("Relationships/Item").Count, Property(original, "config_id")));
        }

        /// <summary>
        /// Hands the object model the same fixed token string on every request.
        /// </summary>
        private sealed class Token(string token) : ITokenProvider
        {
            public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default) => Task.FromResult(token);
        }

        /// <summary>Sends the object model's requests to the test server.</summary>
        private sealed class TestServerSender(InnovatorServerHost server) : IRequestSender
        {
            /// <summary>
            /// The HttpWebRequest path throws, so only the HttpRequestMessage paths below can carry
            /// requests.
            /// </summary>
            public HttpWebResponse GetResponse(Func<HttpWebRequest> createRequest, Action<Stream> requestStreamCallback) => throw new NotSupportedException();

            /// <summary>
            /// Ignores the given send action and passes the built request to the test server's
            /// client, blocking on the asynchronous send.
            /// </summary>
            public HttpResponseMessage GetResponse(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, HttpResponseMessage> sendAction) =>
                server.Client.SendAsync(createHttpRequestMessage()).GetAwaiter().GetResult();

            public Task<HttpResponseMessage> GetResponseAsync(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, Task<HttpResponseMessage>> sendAction) =>
                server.Client.SendAsync(createHttpRequestMessage());
        }
    }
}
