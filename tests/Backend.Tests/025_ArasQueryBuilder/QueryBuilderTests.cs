/*
 * Sets up the parts and BOM lines the query-builder tests share, and builds query definition XML
 * from small helpers. ServerWithParts inserts three parts and two BOM rows under the wheel
 * straight into the tables. QueryItem and QueryReference write item and reference elements, and
 * BomDefinition chains parts to BOM lines to child parts. The test here runs that definition
 * through qry_ExecuteQueryDefinition and reads the nested reply.
 */
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.QueryBuilder
{
    /// <summary>Query definitions run by the server (qry_ExecuteQueryDefinition), on the shipped database with a few parts added.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class QueryBuilderTests
    {
        /// <summary>
        /// Written as a query item's item_type: BomDefinition uses Part for both the root and child
        /// items and PartBom for the lines.
        /// </summary>
        internal const string Part = "0F6DEEDFCD199E4935060C92FE7AE12C";
        internal const string PartBom = "BA75B56A4946CDF1076E67D9F2639DF3";
        /// <summary>
        /// Ids of the inserted parts, also used directly in filters by the parser tests.
        /// </summary>
        internal const string Wheel = "A0000000000000000000000000000001";
        internal const string Axle = "A0000000000000000000000000000002";
        internal const string Hub = "A0000000000000000000000000000003";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";

        /// <summary>The parts P-100 Wheel, P-200 Axle and P-300 Hub; the wheel's BOM holds 4 axles and 2 hubs.</summary>
        internal static InnovatorServerHost ServerWithParts()
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            foreach (var (id, number, name) in new[] { (Wheel, "P-100", "Wheel"), (Axle, "P-200", "Axle"), (Hub, "P-300", "Hub") })
            {
                // CONFIG_ID equals ID and IS_CURRENT is 1, so each row is the current one of its
                // own item; every row gets the same permission id.
                GetItemTests.Insert(server, "PART", ("ID", id), ("CONFIG_ID", id), ("ITEM_NUMBER", number), ("NAME", name), ("KEYED_NAME", number), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            }

            // Both lines have the wheel as SOURCE_ID, so only the wheel has BOM lines: 4 axles and
            // 2 hubs.
            GetItemTests.Insert(server, "PART_BOM", ("ID", "B0000000000000000000000000000001"), ("SOURCE_ID", Wheel), ("RELATED_ID", Axle), ("QUANTITY", "4"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(server, "PART_BOM", ("ID", "B0000000000000000000000000000002"), ("SOURCE_ID", Wheel), ("RELATED_ID", Hub), ("QUANTITY", "2"), ("PERMISSION_ID", SystemPermission));
            return server;
        }

        /// <summary>
        /// The filter is XML carried as text, so it is escaped into filter_xml; each selected
        /// property becomes a select-property relationship.
        /// </summary>
        internal static string QueryItem(string refId, string alias, string itemType, string filter, params string[] select) =>
            $"<Item type='qry_QueryItem'><alias>{alias}</alias><item_type>{itemType}</item_type><ref_id>{refId}</ref_id><filter_xml>{SecurityElement.Escape(filter)}</filter_xml><Relationships>"
            + string.Concat(select.Select(p => $"<Item type='qry_QueryItemSelectProperty'><property_name>{p}</property_name></Item>")) + "</Relationships></Item>";

        /// <summary>
        /// Links query items by ref_id; the filter is escaped the same way as a query item's.
        /// </summary>
        internal static string QueryReference(string refId, string parent, string child, string filter) =>
            $"<Item type='qry_QueryReference'><ref_id>{refId}</ref_id><parent_ref_id>{parent}</parent_ref_id><child_ref_id>{child}</child_ref_id><filter_xml>{SecurityElement.Escape(filter)}</filter_xml></Item>";

        /// <summary>Parts (P) whose number the filter takes, their BOM lines (B) and the parts these point at (C).</summary>
        internal static string BomDefinition(string partFilter) =>
            QueryItem("P", "Part", Part, partFilter, "item_number", "name")
            + QueryItem("B", "BOM", PartBom, "", "quantity")
            + QueryItem("C", "Child", Part, "", "name")
            + QueryReference("S", "", "P", "")
            + QueryReference("R1", "P", "B", "<condition><eq><property name='id' query_items_xpath=\"../Item[ref_id='P']\"/><property name='source_id'/></eq></condition>")
            + QueryReference("R2", "B", "C", "<condition><eq><property name='related_id' query_items_xpath=\"../Item[ref_id='B']\"/><property name='id'/></eq></condition>");

        /// <summary>The definition's items as a user adds them with their query definition.</summary>
        internal static string AddedBomDefinition(string partFilter = "") => BomDefinition(partFilter).Replace("<Item type=", "<Item action='add' type=");

        [Fact]
        public async Task QueryDefinition_AnswersItsItems_WithTheirNestedRelationships()
        {
            using var server = ServerWithParts();

            var reply = await server.SendSoapAsync("ApplyAML", "<AML><Item type='qry_QueryDefinition' action='qry_ExecuteQueryDefinition'><Relationships>"
                + BomDefinition("<condition><like><property name='item_number'/><constant>P-1%</constant></like></condition>") + "</Relationships></Item></AML>");

            // The like filter P-1% takes only P-100, so the single root item is the wheel.
            var wheel = Assert.Single(reply.SelectNodes("//Result/Item").Cast<XmlElement>());
            Assert.Equal(("P-100", "Wheel"), (wheel.SelectSingleNode("item_number")?.InnerText, wheel.SelectSingleNode("name")?.InnerText));
            // Ordering by quantity text is a string sort, which is correct here only because both
            // values are single digits: 2 (hubs) before 4 (axles).
            var lines = wheel.SelectNodes("Relationships/Item").Cast<XmlElement>().OrderBy(l => l.SelectSingleNode("quantity").InnerText).ToArray();
            Assert.Equal(new[] { "2", "4" }, lines.Select(l => l.SelectSingleNode("quantity").InnerText));
            // Each line nests its child part under its own Relationships, so the child names
            // follow the same order.
            Assert.Equal(new[] { "Hub", "Axle" }, lines.Select(l => l.SelectSingleNode("Relationships/Item/name")?.InnerText));
        }
    }
}
