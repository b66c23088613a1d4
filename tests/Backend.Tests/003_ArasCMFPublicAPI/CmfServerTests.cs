using System.Linq;
using System.Threading.Tasks;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.CmfPublicApi
{
    /// <summary>
    /// The content framework's element event as the server runs it: a Method of type Internal naming
    /// 003's CmfElementBeforeAdd is the onBeforeAdd server event of an element type that a content
    /// type generated; adding an element fills its modes from the element binding and the document's
    /// lifecycle state (shipped cmf_* item types).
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

        [Fact]
        public async Task AddingAnElement_TakesTheModesOfItsBindingAndOfTheDocumentsState()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            AddSectionType(server);
            GetItemTests.Insert(server, "CMF_CONTENTTYPE", ("ID", ContentType), ("NAME", "Spec"), ("LINKED_ITEM_TYPE", PartType));
            GetItemTests.Insert(server, "CMF_ELEMENTTYPE", ("ID", ElementType), ("SOURCE_ID", ContentType), ("NAME", "Spec Section"), ("GENERATED_TYPE", SectionType));
            GetItemTests.Insert(server, "CMF_ELEMENTBINDING", ("ID", "C0000000000000000000000000000006"), ("SOURCE_ID", ElementType),
                ("TRACKING_MODE", "Hard Fixed"), ("RESOLUTION_MODE", "Fixed"));
            GetItemTests.Insert(server, "CMF_DOCUMENTLIFECYCLESTATE", ("ID", "C0000000000000000000000000000007"), ("SOURCE_ID", ContentType),
                ("LIFE_CYCLE_STATE_ID", State), ("TRACKING_MODE", "Latest"), ("RESOLUTION_MODE", "ForceLatest"));
            GetItemTests.Insert(server, "PART", ("ID", Document), ("CONFIG_ID", Document), ("ITEM_NUMBER", "SPEC-1"), ("KEYED_NAME", "SPEC-1"),
                ("CURRENT_STATE", State), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"), ("IS_CURRENT", "1"));
            ServerMethodTests.AddMethod(server, "C0000000000000000000000000000008", "cmf_ElementBeforeAdd", "Aras.CMF.PublicAPI.InternalMethods.CmfElementBeforeAdd,Aras.CMF.PublicAPI", "Internal");
            GetItemTests.Insert(server, "SERVER_EVENT", ("ID", "C0000000000000000000000000000009"), ("SOURCE_ID", SectionType),
                ("RELATED_ID", "C0000000000000000000000000000008"), ("SERVER_EVENT", "onBeforeAdd"), ("SORT_ORDER", "1"));

            var added = await server.SendSoapAsync("ApplyAML", "<AML><Item type='Spec Section' action='add' id='C000000000000000000000000000000A'>"
                + $"<source_id>{Document}</source_id><bound_item_id>{Document}</bound_item_id></Item></AML>");

            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            using var row = server.Database.ExecuteSelectCommand("SELECT [TRACKING_MODE], [RESOLUTION_MODE] FROM [innovator].[SPEC_SECTION]");
            Assert.Equal(("Hard Fixed", "Latest"), (row.GetValue<string>("tracking_mode"), row.GetValue<string>("resolution_mode")));
        }
    }
}
