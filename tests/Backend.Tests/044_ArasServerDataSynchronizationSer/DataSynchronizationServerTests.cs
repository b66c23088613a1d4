/*
 * Runs the synchronization actions end to end against an in-process InnovatorServerHost. Items are
 * posted as ApplyAML SOAP requests and checked by reading them back with a Part get at levels 1.
 * Each test gets a fresh host with a passing framework licence, disposed through IDisposable, and
 * the xunit collection keeps these tests from running alongside others that use the host. The
 * first test adds, updates and purges a Part with a BOM; the second shows that refused requests
 * leave nothing written.
 */
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.DataSynchronization
{
    /// <summary>
    /// The data synchronization as another database sends its items: ApplyAML with the actions
    /// dss_syncAdd, dss_syncUpdate and dss_syncPurge, which run the shipped Methods of those names.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class DataSynchronizationServerTests : System.IDisposable
    {
        /// <summary>
        /// The id the server is expected to record as created_by_id for items added here.
        /// </summary>
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        /// <summary>
        /// Ids fixed by the test, as the sending database would fix them; the adds must keep them.
        /// </summary>
        private const string Wheel = "E0000000000000000000000000000001";
        private const string Axle = "E0000000000000000000000000000002";

        private readonly InnovatorServerHost _server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Wraps the given Item elements in one AML root.
        /// </summary>
        private Task<XmlDocument> Apply(string aml) => _server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>
        /// Returns null when the result holds no Item, which the tests use to show that an item is
        /// gone.
        /// </summary>
        private async Task<XmlElement> Get(string id) =>
            (XmlElement)(await Apply($"<Item type='Part' action='get' id='{id}' levels='1'/>")).SelectSingleNode("//Result/Item");

        /// <summary>The wheel as the other database sent it: its id, config id and generation, with a BOM row to an axle.</summary>
        private Task<XmlDocument> SyncAddWheel(string generation = "2") => Apply(
            $"<Item type='Part' action='dss_syncAdd' id='{Wheel}'><config_id>{Wheel}</config_id><generation>{generation}</generation><major_rev>A</major_rev>"
            + "<item_number>P-100</item_number><name>Wheel</name><permission_id>00000000000000000000000000000000</permission_id>"
            + $"<Relationships><Item type='Part BOM' action='dss_syncAdd' id='E0000000000000000000000000000003'><config_id>E0000000000000000000000000000003</config_id><generation>1</generation><quantity>4</quantity><related_id><Item type='Part' action='dss_syncAdd' id='{Axle}'>"
            + $"<config_id>{Axle}</config_id><generation>1</generation><major_rev>A</major_rev><item_number>P-200</item_number></Item></related_id></Item></Relationships></Item>");

        [Fact]
        public async Task SyncAdd_KeepsTheSentIdsAndGeneration_AndFillsTheSystemProperties_ThenSyncUpdateEditsAndSyncPurgeRemoves()
        {
            // A null faultstring means success, and a failing assert shows the fault text.
            Assert.Null((await SyncAddWheel()).SelectSingleNode("//faultstring")?.InnerText);
            var wheel = await Get(Wheel);

            // The server fills keyed_name from item_number, sets is_current to 1 and fills
            // created_by_id, while generation keeps the sent 2.
            Assert.Equal(("P-100", "2", "1", Admin), (wheel.SelectSingleNode("keyed_name")?.InnerText, wheel.SelectSingleNode("generation")?.InnerText,
                wheel.SelectSingleNode("is_current")?.InnerText, wheel.SelectSingleNode("created_by_id/Item/@id")?.Value));
            Assert.Equal("5DCBFD23621BF68173B5FCFD4D04727C", wheel.SelectSingleNode("permission_id/Item/@id")?.Value);
            // levels='1' brings the BOM row and its related axle back inside the wheel.
            Assert.Equal(("4", "P-200"), (wheel.SelectSingleNode("Relationships/Item[@type='Part BOM']/quantity")?.InnerText,
                wheel.SelectSingleNode("Relationships/Item[@type='Part BOM']/related_id/Item/item_number")?.InnerText));

            var update = await Apply($"<Item type='Part' action='dss_syncUpdate' id='{Wheel}'><major_rev>A</major_rev><name>Big wheel</name></Item>");
            Assert.Null(update.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("Big wheel", (await Get(Wheel)).SelectSingleNode("name")?.InnerText);

            var purge = await Apply($"<Item type='Part' action='dss_syncPurge' id='{Wheel}'/>");
            Assert.Null(purge.SelectSingleNode("//faultstring")?.InnerText);
            // Purging the wheel removes it, but the axle reached through its BOM remains as a
            // separate item.
            Assert.Null(await Get(Wheel));
            Assert.NotNull(await Get(Axle));
        }

        [Fact]
        public async Task UnsupportedItemTypesAndInvalidValues_AreRefusedWithTheirMessages_AndNothingIsWritten()
        {
            var unsupported = await Apply("<Item type='ItemType' action='dss_syncPurge' id='E0000000000000000000000000000009'/>");
            // Generation '0' fails validation, and the later get shows the wheel was not written.
            var badGeneration = await SyncAddWheel("0");

            // The message names the refused item type; the dss_syncPurge request does not get past
            // that check.
            Assert.Equal("The data synchronization does not support the item types ItemType.", unsupported.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("The value '0' of the property generation is not valid.", badGeneration.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Null(await Get(Wheel));
        }
    }
}
