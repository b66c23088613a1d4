/*
 * Runs file-representation AML against a shared licensed server and checks the rows it leaves in
 * the innovator tables. The constructor seeds a File, a representation type and two extended
 * property definitions. It checks first whether the File row exists, because xUnit builds a new
 * instance for every test while the fixture server and its database stay the same. Apply wraps AML
 * in an AML root and sends it as ApplyAML. Fault reads the answer's faultstring, which is null on
 * success. Count runs a parameterized COUNT(*) so each test can check the database after its
 * requests.
 */
using System.Threading.Tasks;
using System.Xml;
using Aras.Server.Core;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Vault
{
    /// <summary>
    /// The file representations sent to the running server: a representation added to a File and a
    /// representation type's characteristics run 067's handlers as their shipped server events.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class FileRepresentationServerTests : IClassFixture<LicensedServer>
    {
        /// <summary>
        /// Ids of rows this class inserts or finds in the database; the File, type and property ids
        /// are fixed so the AML strings and SQL checks can name them directly.
        /// </summary>
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string File = "F5000000000000000000000000000001";
        private const string ScsType = "F5000000000000000000000000000002";
        private const string Color = "F5000000000000000000000000000003";
        private const string Page = "F5000000000000000000000000000004";
        /// <summary>
        /// Id of the fr_Representation item type as it appears in
        /// ITEMTYPE_XPROPERTYDEFINITION.SOURCE_ID; the characteristic test counts links under this
        /// id.
        /// </summary>
        private const string RepresentationItemType = "84DA330CA8AAC35D8070047EA5654F68";
        private readonly InnovatorServerHost _server;

        public FileRepresentationServerTests(LicensedServer server)
        {
            _server = server.Server;
            // Seeding happens only when the File row is missing, so a second test on the same
            // fixture server does not insert duplicate ids.
            if (Count("FILE", "[ID] = @id", File) == 0)
            {
                GetItemTests.Insert(_server, "FILE", ("ID", File), ("CONFIG_ID", File), ("KEYED_NAME", "part.step"), ("FILENAME", "part.step"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
                GetItemTests.Insert(_server, "FR_REPRESENTATIONTYPE", ("ID", ScsType), ("CONFIG_ID", ScsType), ("NAME", "SCS Representation"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
                // Two string extended properties with stored length 32, which the tests use as
                // representation values and characteristic targets.
                foreach (var (id, name) in new[] { (Color, "xp-color"), (Page, "xp-page") })
                {
                    GetItemTests.Insert(_server, "XPROPERTYDEFINITION", ("ID", id), ("CONFIG_ID", id), ("NAME", name), ("DATA_TYPE", "string"), ("STORED_LENGTH", "32"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
                }
            }
        }

        private Task<XmlDocument> Apply(string aml) => _server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        private static string Fault(XmlDocument answer) => answer.SelectSingleNode("//faultstring")?.InnerText;

        private int Count(string table, string where, string id, string other = null)
        {
            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@id", InnovatorDataType.String, id);
            parameters.Add("@other", InnovatorDataType.String, other ?? string.Empty);
            // The using disposes the result set once the single N value has been read.
            using var rows = _server.Database.ExecuteSelectCommand("SELECT COUNT(*) AS [N] FROM [innovator].[" + table + "] WHERE " + where, parameters);
            return System.Convert.ToInt32(rows.GetValue<object>("N"));
        }

        [Fact]
        public async Task AddingARepresentationOfAFile_StoresItWithItsType_AndOneWithoutItsTypeIsRefused()
        {
            // The representation is added as a relationship of a File edit, so its source_id comes
            // from the parent File and is not written in the AML.
            var added = await Apply($"<Item type='File' action='edit' id='{File}'><Relationships>"
                + $"<Item type='fr_Representation' action='add' id='F5000000000000000000000000000010'><representation_type>{ScsType}</representation_type><xp-color>red</xp-color></Item>"
                + "</Relationships></Item>");
            // This add gives a source_id but no representation_type and sends the item on its own,
            // to show that the type is required.
            var untyped = await Apply($"<Item type='fr_Representation' action='add' id='F5000000000000000000000000000011'><source_id>{File}</source_id></Item>");

            Assert.Null(Fault(added));
            // The single row must carry both the parent File as SOURCE_ID and the given type,
            // which proves the relationship add filled SOURCE_ID.
            Assert.Equal(1, Count("FR_REPRESENTATION", "[ID] = 'F5000000000000000000000000000010' AND [SOURCE_ID] = @id AND [REPRESENTATION_TYPE] = @other", File, ScsType));
            Assert.Equal("The property representation_type of fr_Representation is required.", Fault(untyped));
            // A refused add leaves no row behind.
            Assert.Equal(0, Count("FR_REPRESENTATION", "[ID] = @id", "F5000000000000000000000000000011"));
        }

        [Fact]
        public async Task ACharacteristicOfARepresentationType_DefinesItsExtendedPropertyForTheRepresentations_UntilItIsDeleted_AndKeepsIt()
        {
            const string characteristic = "F5000000000000000000000000000020";
            // Matches the link rows that give the fr_Representation item type the property passed
            // as @id.
            string allowed = "[SOURCE_ID] = '" + RepresentationItemType + "' AND [RELATED_ID] = @id";

            var added = await Apply($"<Item type='fr_RepresentationTypeCharacteristic' action='add' id='{characteristic}'><source_id>{ScsType}</source_id><related_id>{Page}</related_id></Item>");
            // The count is taken straight after the add, because the later edit and delete would
            // change the link.
            int definedAfterAdd = Count("ITEMTYPE_XPROPERTYDEFINITION", allowed, Page);
            // Tries to point the characteristic at the other property; the server is expected to
            // refuse this with a fault.
            var changed = await Apply($"<Item type='fr_RepresentationTypeCharacteristic' action='edit' id='{characteristic}'><related_id>{Color}</related_id></Item>");
            var deleted = await Apply($"<Item type='fr_RepresentationTypeCharacteristic' action='delete' id='{characteristic}'/>");

            Assert.Null(Fault(added));
            Assert.Equal(1, definedAfterAdd);
            Assert.Equal("A characteristic of a file representation type keeps its extended property: changing it is not supported.", Fault(changed));
            Assert.Null(Fault(deleted));
            // After the delete, no link to the Page property remains for the representation item
            // type.
            Assert.Equal(0, Count("ITEMTYPE_XPROPERTYDEFINITION", allowed, Page));
        }
    }
}
