using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.CmfPublicApi
{
    /// <summary>
    /// The content framework's events as the server runs them: a Method of type Internal naming 003's
    /// class is the server event of an element type that a content type generated (CmfElementBeforeAdd)
    /// or of the content type's document type (CmfTrackingModeHandler); the settings come from the
    /// shipped cmf_* item types.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class CmfServerTests
    {
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";
        private const string SectionType = "C0000000000000000000000000000001";
        private const string ContentType = "C0000000000000000000000000000002";
        private const string ElementType = "C0000000000000000000000000000003";
        private const string Document = "C0000000000000000000000000000004";
        private const string State = "C0000000000000000000000000000005";

        /// <summary>The element type "Spec Section" as a content type's generation leaves it: its table, item type and properties.</summary>
        private static void AddSectionType(InnovatorServerHost server)
        {
            server.Database.ExecuteSQL("CREATE TABLE [innovator].[SPEC_SECTION] ([ID] CHAR(32) NOT NULL PRIMARY KEY, [KEYED_NAME] NVARCHAR(128), [SOURCE_ID] CHAR(32), [BOUND_ITEM_ID] CHAR(32), [TRACKING_MODE] NVARCHAR(32), [RESOLUTION_MODE] NVARCHAR(32))");
            GetItemTests.Insert(server, "ITEMTYPE", ("ID", SectionType), ("CONFIG_ID", SectionType), ("NAME", "Spec Section"), ("KEYED_NAME", "Spec Section"),
                ("INSTANCE_DATA", "SPEC_SECTION"), ("IMPLEMENTATION_TYPE", "table"), ("IS_RELATIONSHIP", "0"), ("IS_VERSIONABLE", "0"), ("IS_CURRENT", "1"));
            var properties = new[] { ("id", "string", null), ("keyed_name", "string", null), ("source_id", "item", PartType), ("bound_item_id", "item", PartType), ("tracking_mode", "string", null), ("resolution_mode", "string", null) };
            foreach (var (name, index) in properties.Select((p, i) => (p, i)))
            {
                string id = "C10000000000000000000000000000" + index.ToString("D2");
                GetItemTests.Insert(server, "PROPERTY", ("ID", id), ("CONFIG_ID", id), ("SOURCE_ID", SectionType), ("NAME", name.Item1), ("KEYED_NAME", name.Item1),
                    ("DATA_TYPE", name.Item2), ("DATA_SOURCE", name.Item3), ("STORED_LENGTH", "32"), ("SORT_ORDER", index.ToString()), ("IS_CURRENT", "1"));
            }
        }

        /// <summary>
        /// The server with the content type "Spec" of parts: its element type "Spec Section" with one binding
        /// (tracking "Hard Fixed", resolution "Fixed") and the settings of the document state State
        /// (tracking "Latest", resolution "ForceLatest").
        /// </summary>
        private static InnovatorServerHost Server()
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            AddSectionType(server);
            GetItemTests.Insert(server, "CMF_CONTENTTYPE", ("ID", ContentType), ("NAME", "Spec"), ("LINKED_ITEM_TYPE", PartType));
            GetItemTests.Insert(server, "CMF_ELEMENTTYPE", ("ID", ElementType), ("SOURCE_ID", ContentType), ("NAME", "Spec Section"), ("GENERATED_TYPE", SectionType));
            GetItemTests.Insert(server, "CMF_ELEMENTBINDING", ("ID", "C0000000000000000000000000000006"), ("SOURCE_ID", ElementType),
                ("TRACKING_MODE", "Hard Fixed"), ("RESOLUTION_MODE", "Fixed"));
            GetItemTests.Insert(server, "CMF_DOCUMENTLIFECYCLESTATE", ("ID", "C0000000000000000000000000000007"), ("SOURCE_ID", ContentType),
                ("LIFE_CYCLE_STATE_ID", State), ("TRACKING_MODE", "Latest"), ("RESOLUTION_MODE", "ForceLatest"));
            return server;
        }

        /// <summary>The Method naming the class, as the server event of that item type.</summary>
        private static void Event(InnovatorServerHost server, string itemType, string serverEvent, string handler)
        {
            ServerMethodTests.AddMethod(server, "C0000000000000000000000000000008", "cmf_" + handler, "Aras.CMF.PublicAPI.InternalMethods." + handler + ",Aras.CMF.PublicAPI", "Internal");
            GetItemTests.Insert(server, "SERVER_EVENT", ("ID", "C0000000000000000000000000000009"), ("SOURCE_ID", itemType),
                ("RELATED_ID", "C0000000000000000000000000000008"), ("SERVER_EVENT", serverEvent), ("SORT_ORDER", "1"));
        }

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>The tracking and resolution modes of the elements, by id.</summary>
        private static string[] Modes(InnovatorServerHost server)
        {
            var modes = new System.Collections.Generic.List<string>();
            using var rows = server.Database.ExecuteSelectCommand("SELECT [TRACKING_MODE], [RESOLUTION_MODE] FROM [innovator].[SPEC_SECTION] ORDER BY [ID]");
            for (; !rows.Eof; rows.MoveNext())
            {
                modes.Add(rows.GetValue<string>("tracking_mode") + "|" + rows.GetValue<string>("resolution_mode"));
            }

            return modes.ToArray();
        }

        [Fact]
        public async Task AddingAnElement_TakesTheModesOfItsBindingAndOfTheDocumentsState()
        {
            using var server = Server();
            GetItemTests.Insert(server, "PART", ("ID", Document), ("CONFIG_ID", Document), ("ITEM_NUMBER", "SPEC-1"), ("KEYED_NAME", "SPEC-1"),
                ("CURRENT_STATE", State), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"), ("IS_CURRENT", "1"));
            Event(server, SectionType, "onBeforeAdd", "CmfElementBeforeAdd");

            var added = await Apply(server, $"<Item type='Spec Section' action='add' id='C000000000000000000000000000000A'><source_id>{Document}</source_id><bound_item_id>{Document}</bound_item_id></Item>");

            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { "Hard Fixed|Latest" }, Modes(server));
        }

        [Fact]
        public async Task PromotingADocument_SetsTheTrackingModeOfItsStatesSetting_ButKeepsAHardOne()
        {
            using var server = Server();
            await Apply(server, $"<Item type='Life Cycle Map' action='add' id='C000000000000000000000000000000B'><name>Specs</name><Relationships>"
                + "<Item type='Life Cycle State' action='add' id='C000000000000000000000000000000C'><name>Draft</name></Item>"
                + $"<Item type='Life Cycle State' action='add' id='{State}'><name>Approved</name></Item>"
                + $"<Item type='Life Cycle Transition' action='add'><from_state>C000000000000000000000000000000C</from_state><to_state>{State}</to_state><role>A73B655731924CD0B027E4F4D5FCC0A9</role></Item>"
                + "</Relationships></Item>");
            await Apply(server, "<Item type='Life Cycle Map' action='edit' id='C000000000000000000000000000000B'><start_state>C000000000000000000000000000000C</start_state></Item>");
            await Apply(server, $"<Item type='ItemType Life Cycle' action='add'><source_id>{PartType}</source_id><related_id>C000000000000000000000000000000B</related_id></Item>");
            Event(server, PartType, "onAfterPromote", "CmfTrackingModeHandler");
            await Apply(server, $"<Item type='Part' action='add' id='{Document}'><item_number>SPEC-1</item_number></Item>");
            foreach (var (id, mode) in new[] { ("C000000000000000000000000000000D", "Hard Fixed"), ("C000000000000000000000000000000E", "Fixed") })
            {
                GetItemTests.Insert(server, "SPEC_SECTION", ("ID", id), ("SOURCE_ID", Document), ("TRACKING_MODE", mode));
            }

            var promoted = await Apply(server, $"<Item type='Part' action='promoteItem' id='{Document}'><state>Approved</state></Item>");

            Assert.Null(promoted.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { "Hard Fixed|", "Latest|" }, Modes(server));
        }
    }
}
