/*
 * Drives the content framework through the server's ApplyAML SOAP call, with everything set up in
 * AML. AddSpecContentType saves a Spec content type of parts plus the part SPEC-1, and
 * AddSpecElements adds a section with two steps to it. The tests then use the cmf_ actions to
 * read, update, delete and fetch elements by id list. They also promote a document through a
 * lifecycle, read as a user denied one value, and check the errors the API returns. Each test
 * starts its own InnovatorServerHost, so no state carries over between them.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.CmfPublicApi
{
    /// <summary>
    /// The content framework as its users run it, everything made through AML: a content type of parts saved
    /// generates its document's item types (with their tables), whose elements the public API's Methods add, read,
    /// update and delete; the shipped events set the elements' modes.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class CmfServerTests
    {
        /// <summary>
        /// Used as the content type's linked_item_type, the binding's reference_type and the
        /// source_id when searching relationship types.
        /// </summary>
        internal const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string Draft = "C000000000000000000000000000000C";
        private const string Approved = "C0000000000000000000000000000005";
        /// <summary>
        /// The id given to the part SPEC-1, and to MEMO-1 in the permission test; it serves as the
        /// document_id of every element added to it.
        /// </summary>
        internal const string Document = "C4000000000000000000000000000020";

        /// <summary>
        /// Wraps the given items in one AML element, so several items can go in a single call.
        /// </summary>
        internal static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>
        /// Null when the reply has no faultstring, which is how success is detected.
        /// </summary>
        internal static string Fault(XmlDocument reply) => reply.SelectSingleNode("//faultstring")?.InnerText;

        /// <summary>
        /// Fails the test with the server's fault text as the message, so a setup step that goes
        /// wrong shows why.
        /// </summary>
        internal static async Task<XmlDocument> Applied(InnovatorServerHost server, string aml)
        {
            var reply = await Apply(server, aml);
            Assert.True(Fault(reply) == null, Fault(reply));
            return reply;
        }

        /// <summary>
        /// The content type Spec of parts, saved through AML: sections (bound to parts, tracking and resolving
        /// "Fixed") with a title, each with steps holding a text; in the parts' state Approved elements track
        /// "Latest" and resolve "ForceLatest". The part SPEC-1 is its document.
        /// </summary>
        internal static async Task AddSpecContentType(InnovatorServerHost server)
        {
            // The content type and its element and property types get fixed ids so that later AML
            // can refer to them; Spec Step names the Spec Section id as its parent.
            await Applied(server, $"<Item type='cmf_ContentType' action='add' id='C4000000000000000000000000000011'><name>Spec</name><linked_item_type>{PartType}</linked_item_type><Relationships>"
                + $"<Item type='cmf_ElementType' action='add' id='C4000000000000000000000000000012'><name>Spec Section</name><default_permission>{SystemPermission}</default_permission><Relationships>"
                + "<Item type='cmf_PropertyType' action='add' id='C4000000000000000000000000000013'><name>Spec Title</name><data_type>string</data_type><data_length>64</data_length></Item>"
                + $"<Item type='cmf_ElementBinding' action='add'><reference_type>{PartType}</reference_type><reference_required>0</reference_required><tracking_mode>Fixed</tracking_mode><resolution_mode>Fixed</resolution_mode></Item>"
                + "</Relationships></Item>"
                + $"<Item type='cmf_ElementType' action='add' id='C4000000000000000000000000000015'><name>Spec Step</name><parent>C4000000000000000000000000000012</parent><default_permission>{SystemPermission}</default_permission><Relationships>"
                + "<Item type='cmf_PropertyType' action='add' id='C4000000000000000000000000000014'><name>Spec Text</name><data_type>string</data_type><data_length>128</data_length></Item>"
                + "</Relationships></Item>"
                + $"<Item type='cmf_DocumentLifeCycleState' action='add'><life_cycle_state_id>{Approved}</life_cycle_state_id><tracking_mode>Latest</tracking_mode><resolution_mode>ForceLatest</resolution_mode></Item>"
                + "</Relationships></Item>");
            await Applied(server, $"<Item type='Part' action='add' id='{Document}'><item_number>SPEC-1</item_number><name>Spec</name></Item>");
        }

        [Fact]
        public async Task SavingAContentType_GeneratesTheItemTypesOfItsDocuments_WithTables()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddSpecContentType(server);

            // Fetches each relationship type whose source is the part type, together with the
            // instance_data of the item type it relates to.
            var types = await Applied(server, $"<Item type='RelationshipType' action='get' select='name,relationship_id(instance_data)'><source_id>{PartType}</source_id></Item>");

            // Each element and property type yields a relationship type whose table name is the
            // upper-cased name with an underscore for the space, e.g. "Spec Title" → SPEC_TITLE.
            // Filtering on "Spec" and sorting keeps the check independent of any other types and
            // of result order.
            Assert.Equal(new[] { "Spec Section|SPEC_SECTION", "Spec Step|SPEC_STEP", "Spec Text|SPEC_TEXT", "Spec Title|SPEC_TITLE" }, types.SelectNodes("//Result/Item")
                .Cast<XmlElement>().Select(t => t["name"].InnerText + "|" + t.SelectSingleNode("relationship_id/Item/instance_data")?.InnerText).Where(n => n.StartsWith("Spec")).OrderBy(n => n));
        }

        /// <summary>
        /// Returns the id attribute of the first Result item, which is the element that was just
        /// added.
        /// </summary>
        private static async Task<string> AddElement(InnovatorServerHost server, string aml) =>
            ((XmlElement)(await Applied(server, aml)).SelectSingleNode("//Result/Item")).GetAttribute("id");

        /// <summary>The section Intro of the document with the steps First and Second (in that order); answers their ids.</summary>
        internal static async Task<string[]> AddSpecElements(InnovatorServerHost server)
        {
            // Properties are sent with underscores for spaces, so "Spec Title" is written as
            // Spec_Title. The section is bound to its own document.
            string section = await AddElement(server, $"<Item type='Spec Section' action='cmf_AddElement'><document_id>{Document}</document_id><bound_item_id>{Document}</bound_item_id><Spec_Title>Intro</Spec_Title></Item>");
            string first = await AddElement(server, $"<Item type='Spec Step' action='cmf_AddElement'><document_id>{Document}</document_id><parent_element_id>{section}</parent_element_id><Spec_Text>First</Spec_Text></Item>");
            string second = await AddElement(server, $"<Item type='Spec Step' action='cmf_AddElement'><document_id>{Document}</document_id><parent_element_id>{section}</parent_element_id><Spec_Text>Second</Spec_Text></Item>");
            return new[] { section, first, second };
        }

        /// <summary>
        /// Returns the text of every node the XPath selects, in document order.
        /// </summary>
        private static string[] Texts(XmlNode item, string path) => item.SelectNodes(path).Cast<XmlNode>().Select(n => n.InnerText).ToArray();

        [Fact]
        public async Task ThePublicApi_AddsReadsUpdatesAndDeletesTheElementsOfADocument()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddSpecContentType(server);
            string[] ids = await AddSpecElements(server);
            string section = ids[0], first = ids[1], second = ids[2];

            // The document is read before the update and the delete, so it still lists First and
            // Second. The element read at the end shows what those changes did.
            var document = await Applied(server, $"<Item type='Part' action='cmf_GetDocument' id='{Document}'/>");
            await Applied(server, $"<Item type='Spec Step' action='cmf_UpdateElement' id='{first}'><document_id>{Document}</document_id><Spec_Text>Changed</Spec_Text></Item>");
            await Applied(server, $"<Item type='Spec Step' action='cmf_DeleteElement' id='{second}'/>");
            var element = await Applied(server, $"<Item type='Spec Section' action='cmf_GetElement' id='{section}' levels='1'/>");

            Assert.Equal(new[] { "Intro" }, Texts(document, "//Result/Item[@id='" + Document + "']/Relationships/Item[@type='Spec Section']/Spec_Title"));
            Assert.Equal(new[] { "First", "Second" }, Texts(document, "//Item[@type='Spec Section']/Relationships/Item[@type='Spec Step']/Spec_Text"));
            Assert.Equal(new[] { "Intro" }, Texts(element, "//Result/Item[@id='" + section + "']/Spec_Title"));
            // Only the first step is left, with its new text; the second was deleted.
            Assert.Equal(new[] { first + "|Changed" }, element.SelectNodes("//Item[@type='Spec Step']").Cast<XmlElement>().Select(s => s.GetAttribute("id") + "|" + s["Spec_Text"].InnerText));
        }

        [Fact]
        public async Task AnElementIdListWithATrailingComma_AnswersOnlyTheListedElement()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddSpecContentType(server);
            string[] ids = await AddSpecElements(server);

            // The trailing comma leaves an empty entry in the id list; only the listed step must
            // come back.
            var element = await Applied(server, $"<Item type='Spec Step' action='cmf_GetElement' idlist='{ids[1]},'/>");

            Assert.Equal(new[] { ids[1] + "|First" }, element.SelectNodes("//Result/Item[@type='Spec Step']").Cast<XmlElement>().Select(s => s.GetAttribute("id") + "|" + s["Spec_Text"].InnerText));
        }

        /// <summary>The parts' lifecycle, from Draft to Approved, comes after the content type; SPEC-2 is added in it.</summary>
        [Fact]
        public async Task PromotingADocument_SetsTheTrackingModeOfItsElements_ToTheNewStatesSetting()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddSpecContentType(server);
            // The lifecycle map is added and then edited to set its start state in the same call,
            // and then attached to parts. SPEC-2 is added last, so it starts in Draft.
            await Applied(server, "<Item type='Life Cycle Map' action='add' id='C000000000000000000000000000000B'><name>Specs</name><Relationships>"
                + $"<Item type='Life Cycle State' action='add' id='{Draft}'><name>Draft</name></Item>"
                + $"<Item type='Life Cycle State' action='add' id='{Approved}'><name>Approved</name></Item>"
                + $"<Item type='Life Cycle Transition' action='add'><from_state>{Draft}</from_state><to_state>{Approved}</to_state><role>A73B655731924CD0B027E4F4D5FCC0A9</role></Item>"
                + "</Relationships></Item>"
                + $"<Item type='Life Cycle Map' action='edit' id='C000000000000000000000000000000B'><start_state>{Draft}</start_state></Item>"
                + $"<Item type='ItemType Life Cycle' action='add'><source_id>{PartType}</source_id><related_id>C000000000000000000000000000000B</related_id></Item>"
                + "<Item type='Part' action='add' id='C4000000000000000000000000000022'><item_number>SPEC-2</item_number></Item>");
            await AddElement(server, "<Item type='Spec Section' action='cmf_AddElement'><document_id>C4000000000000000000000000000022</document_id><bound_item_id>C4000000000000000000000000000022</bound_item_id></Item>");
            // The section starts with the binding's tracking mode, Fixed. After promotion, the
            // content type's entry for Approved sets it to Latest.
            var added = await Applied(server, "<Item type='Spec Section' action='get' select='tracking_mode'/>");

            await Applied(server, "<Item type='Part' action='promoteItem' id='C4000000000000000000000000000022'><state>Approved</state></Item>");
            var promoted = await Applied(server, "<Item type='Spec Section' action='get' select='tracking_mode'/>");

            Assert.Equal(new[] { "Fixed" }, Texts(added, "//Result/Item/tracking_mode"));
            Assert.Equal(new[] { "Latest" }, Texts(promoted, "//Result/Item/tracking_mode"));
        }

        /// <summary>
        /// jane reads an element of the content type Memo, whose Memo Secret values have a permission only the
        /// identity Nobody may get: that value is answered as denied, the Memo Title as it is.
        /// </summary>
        [Fact]
        public async Task AnElementRead_ByAUserWhoMayNotGetOneOfItsValues_AnswersThatValueDenied_AndTheOthers()
        {
            // Registers the concurrent-user licence so that jane can be signed in.
            using var server = new InnovatorServerHost(builder => { InnovatorServerHost.PassFrameworkLicence(builder); PassingLicences.Register(builder, "Aras.ConcurrentUser"); });
            await SignInTests.AddJane(server);
            // The Secret permission grants get access only to the new identity Nobody, so jane may
            // not read values that carry it.
            await Applied(server, "<Item type='Permission' action='add' id='C4000000000000000000000000000099'><name>Secret</name><Relationships><Item type='Access' action='add'>"
                + "<related_id><Item type='Identity' action='add'><name>Nobody</name></Item></related_id><can_get>1</can_get></Item></Relationships></Item>");
            await Applied(server, $"<Item type='cmf_ContentType' action='add'><name>Memo</name><linked_item_type>{PartType}</linked_item_type><Relationships>"
                + $"<Item type='cmf_ElementType' action='add'><name>Memo Section</name><default_permission>{SystemPermission}</default_permission><Relationships>"
                + "<Item type='cmf_PropertyType' action='add'><name>Memo Title</name><data_type>string</data_type><data_length>64</data_length></Item>"
                + "<Item type='cmf_PropertyType' action='add'><name>Memo Secret</name><data_type>string</data_type><data_length>64</data_length><default_permission>C4000000000000000000000000000099</default_permission></Item>"
                + $"</Relationships></Item></Relationships></Item><Item type='Part' action='add' id='{Document}'><item_number>MEMO-1</item_number></Item>");
            string section = await AddElement(server, $"<Item type='Memo Section' action='cmf_AddElement'><document_id>{Document}</document_id><Memo_Title>Intro</Memo_Title><Memo_Secret>Hidden</Memo_Secret></Item>");

            // The third argument sends the request as jane instead of the default user.
            var element = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='Memo Section' action='cmf_GetElement' id='{section}'/></AML>", "jane");

            Assert.True(Fault(element) == null, Fault(element));
            var secret = (XmlElement)element.SelectSingleNode("//Result/Item/Memo_Secret");
            // Memo_Title comes back as stored. Memo_Secret carries access_denied="1" and an empty
            // value instead of "Hidden".
            Assert.Equal(("Intro", "1", ""), (element.SelectSingleNode("//Result/Item/Memo_Title").InnerText, secret.GetAttribute("access_denied"), secret.InnerText));
        }

        [Theory]
        [InlineData("<Item type='Spec Section' action='cmf_AddElement'><Spec_Title>Intro</Spec_Title></Item>", "\"document_id\" property is required")]
        [InlineData("<Item type='Spec Step' action='cmf_AddElement'><document_id>" + Document + "</document_id></Item>", "\"parent_element_id\" property is required")]
        [InlineData("<Item type='Document' action='cmf_GetDocument'/>", "Current action cannot be executed with type \"Document\"")]
        [InlineData("<Item type='Part' action='cmf_GetDocument' id='" + Document + "' idlist='" + Document + "'/>", "Only one criterion is possible \"id\" or \"idlist\", not both.")]
        public async Task ARequestThePublicApiRefuses_AnswersItsError(string aml, string error)
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddSpecContentType(server);

            Assert.Equal(error, Fault(await Apply(server, aml)));
        }
    }
}
