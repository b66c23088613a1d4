using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Lorrelin
{
    /// <summary>
    /// The discussions' jobs behind their feature licence (Aras.SecureSocial), which the test's own
    /// answer of the licence service passes: the aggregation of an item's discussions through its
    /// shipped Method, a user's forums and a file selector, as a client sends them.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class LorrelinLicensedTests
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string Creator = "8FE5430B42014D94AE83246F299D9CC4";
        private const string AdminAlias = "DEF00162B4EE45A3121CC1711EC3C692";
        private const string Part = "A6500000000000000000000000000001";

        private static InnovatorServerHost Server()
        {
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.SecureSocial");
            });
            GetItemTests.Insert(server, "PART", ("ID", Part), ("CONFIG_ID", Part), ("ITEM_NUMBER", "P-65"), ("KEYED_NAME", "P-65"), ("PERMISSION_ID", SystemPermission),
                ("IS_CURRENT", "1"), ("GENERATION", "1"), ("ITEMTYPE", "0F6DEEDFCD199E4935060C92FE7AE12C"));
            return server;
        }

        private static string Fault(XmlDocument answer) => answer.SelectSingleNode("//faultstring")?.InnerText;

        [Fact]
        public async Task TheAggregationOfAnItemsDiscussion_AnswersTheItemWithItsFeedsAndFileSelectors()
        {
            using var server = Server();
            GetItemTests.Insert(server, "DISCUSSIONDEFINITION", ("ID", "A6500000000000000000000000000002"), ("CONFIG_ID", "A6500000000000000000000000000002"), ("ITEM_CONFIG_ID", Part),
                ("ITEM_TYPE_NAME", "Part"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            GetItemTests.Insert(server, "FEED", ("ID", "A6500000000000000000000000000003"), ("SOURCE_ID", "A6500000000000000000000000000002"), ("REFERENCE", "this"),
                ("FEED_TYPE", "Board"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            GetItemTests.Insert(server, "FILESELECTOR", ("ID", "A6500000000000000000000000000004"), ("SOURCE_ID", "A6500000000000000000000000000003"), ("REFERENCE", "native_file"),
                ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));

            var answer = await server.SendSoapAsync("ApplyItem", $"<Item type='Method' action='VC_GetItemsForAggregation'><Relationships><Item type='Part' id='{Part}'/></Relationships></Item>");

            Assert.Null(Fault(answer));
            var item = (XmlElement)Assert.Single(answer.SelectNodes("//Result/Item").Cast<XmlNode>());
            Assert.Equal(Part, item.GetAttribute("id"));
            Assert.Contains("'FeedId':'A6500000000000000000000000000003'", item.GetAttribute("aggregation_data"));
            Assert.Contains("'FileSelectorId':'A6500000000000000000000000000004'", item.GetAttribute("aggregation_data"));
        }

        [Fact]
        public async Task TheForumsOfAUser_AreTheActiveBookmarksOfItsIdentitiesAndTheForumsSharedWithThem_NotThoseOfOthers()
        {
            using var server = Server();
            foreach (var (id, type, owner) in new[] { ("A6500000000000000000000000000011", "MyBookmarks", AdminAlias), ("A6500000000000000000000000000012", "Regular", AdminAlias),
                ("A6500000000000000000000000000013", "MyBookmarks", World), ("A6500000000000000000000000000015", "MyBookmarks", Creator) })
            {
                GetItemTests.Insert(server, "FORUM", ("ID", id), ("CONFIG_ID", id), ("KEYED_NAME", id), ("FORUM_TYPE", type), ("OWNED_BY_ID", owner), ("STATE", "Active"),
                    ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
            }
            GetItemTests.Insert(server, "FORUMSHAREDWITH", ("ID", "A6500000000000000000000000000014"), ("SOURCE_ID", "A6500000000000000000000000000012"), ("SHARED_WITH_ID", World),
                ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));

            var answer = await server.SendSoapAsync("ApplyItem", "<Item type='User' action='GetForumsForUser'/>");

            Assert.Null(Fault(answer));
            Assert.Equal(new[] { "A6500000000000000000000000000011", "A6500000000000000000000000000012", "A6500000000000000000000000000013" },
                answer.SelectNodes("//Result/Item[@type='Forum']").Cast<XmlElement>().Select(forum => forum.GetAttribute("id")).OrderBy(id => id));
        }

        [Fact]
        public async Task SelectViewFile_AnswersTheItemsNativeFileWithItsScsRepresentation()
        {
            using var server = Server();
            // The administrator's property native_file of parts.
            server.Database.ExecuteSQL("ALTER TABLE [innovator].[PART] ADD [NATIVE_FILE] CHAR(32)");
            GetItemTests.Insert(server, "PROPERTY", ("ID", "A6500000000000000000000000000021"), ("CONFIG_ID", "A6500000000000000000000000000021"), ("SOURCE_ID", "0F6DEEDFCD199E4935060C92FE7AE12C"),
                ("NAME", "native_file"), ("KEYED_NAME", "native_file"), ("DATA_TYPE", "item"), ("DATA_SOURCE", "8052A558B9084D41B9F11805E464F443"), ("STORED_LENGTH", "32"), ("IS_CURRENT", "1"));
            const string File = "A6500000000000000000000000000022";
            GetItemTests.Insert(server, "FILE", ("ID", File), ("CONFIG_ID", File), ("FILENAME", "part.step"), ("KEYED_NAME", "part.step"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
            server.Database.ExecuteSQL($"UPDATE [innovator].[PART] SET [NATIVE_FILE] = '{File}' WHERE [ID] = '{Part}'");
            await server.SendSoapAsync("ApplyAML", "<AML><Item type='fr_RepresentationType' action='add' id='A6500000000000000000000000000023'><name>SCS Representation</name></Item>"
                + $"<Item type='File' action='edit' id='{File}'><Relationships><Item type='fr_Representation' action='add' id='A6500000000000000000000000000024'>"
                + "<representation_type>A6500000000000000000000000000023</representation_type><Relationships>"
                + $"<Item type='fr_RepresentationFile' action='add'><kind>scs</kind><related_id>{File}</related_id></Item></Relationships></Item></Relationships></Item></AML>");

            var answer = await server.SendSoapAsync("ApplyItem", $"<Item type='Part' action='SelectViewFile' id='{Part}' select='native_file'/>");

            Assert.Null(Fault(answer));
            var file = (XmlElement)answer.SelectSingleNode("//Item[@type='File']");
            Assert.Equal(File, file?.GetAttribute("id"));
            Assert.Equal("1", file.GetAttribute("file_selector_has_frep"));
            Assert.Equal("A6500000000000000000000000000024", file.SelectSingleNode("Relationships/Item[@type='fr_Representation']")?.Attributes["id"].Value);
        }
    }
}
