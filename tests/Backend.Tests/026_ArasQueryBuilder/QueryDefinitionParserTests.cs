/*
 * Probes how the server reads query definitions by running small variations of the BOM definition
 * against ServerWithParts. Each test then reads names or faults from the reply. Run wraps
 * relationships in a qry_ExecuteQueryDefinition request, while Names also requires a reply without
 * a fault. Names returns only the root items' names, since nested lines sit under Relationships.
 * The tests cover conditions, select and sort properties, the start reference's filter,
 * parameters, reference aggregates and definitions the server refuses.
 */
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;
using static Backend.Tests.QueryBuilder.QueryBuilderTests;

namespace Backend.Tests.QueryBuilder
{
    /// <summary>
    /// Query definitions as the server reads them (qry_ExecuteQueryDefinition): their conditions,
    /// select and sort properties, start filter, parameters and aggregates, on the parts P-100 Wheel,
    /// P-200 Axle and P-300 Hub, the wheel's BOM holding 4 axles and 2 hubs.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class QueryDefinitionParserTests
    {
        private static string Escape(string xml) => SecurityElement.Escape(xml);

        private static Task<XmlDocument> Run(InnovatorServerHost server, string relationships) =>
            server.SendSoapAsync("ApplyAML", "<AML><Item type='qry_QueryDefinition' action='qry_ExecuteQueryDefinition'><Relationships>" + relationships + "</Relationships></Item></AML>");

        /// <summary>The names of the parts whose filter is given, with the BOM reference R1 under them.</summary>
        private static async Task<string[]> Names(InnovatorServerHost server, string partFilter, string more = "")
        {
            var reply = await Run(server, BomDefinition(partFilter) + more);
            // Checking the fault text first makes a refused definition fail with its message
            // instead of showing up as a wrong name list.
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            return reply.SelectNodes("//Result/Item/name").Cast<XmlElement>().Select(n => n.InnerText).ToArray();
        }

        private static string Parameter(string name, string value) => $"<Item type='qry_QueryParameter'><name>{name}</name><value>{value}</value></Item>";

        [Fact]
        public async Task Definition_ReadsConditionsAndTheSelectAndSortProperties()
        {
            using var server = ServerWithParts();
            // Matches all three numbers, drops Axle, and keeps parts with a null description,
            // which all inserted parts have since the insert never sets it: Wheel and Hub remain.
            const string filter = "<condition><and><like><property name='item_number'/><constant>P-%</constant></like>"
                + "<not><eq><property name='name'/><constant>Axle</constant></eq></not><null><property name='description'/></null></and></condition>";
            // Sort properties go into the part's own relationships: name at order 1 descending,
            // then item_number at 2, so Wheel precedes Hub; item_number sorts but is not selected,
            // so it is absent from the reply.
            var part = QueryItem("P", "Part", Part, filter, "name").Replace("</Relationships>",
                "<Item type='qry_QueryItemSortProperty'><property_name>item_number</property_name><sort_order>2</sort_order></Item>"
                + "<Item type='qry_QueryItemSortProperty'><property_name>name</property_name><sort_order>1</sort_order><sort_order_direction>descending</sort_order_direction></Item></Relationships>");

            var reply = await Run(server, part + QueryReference("S", "", "P", ""));

            var items = reply.SelectNodes("//Result/Item").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "Wheel", "Hub" }, items.Select(i => i.SelectSingleNode("name").InnerText));
            Assert.Null(items[0].SelectSingleNode("item_number"));
        }

        [Fact]
        public async Task Definition_StartFilterAndParameters_RestrictTheRoot()
        {
            using var server = ServerWithParts();
            // The in condition on the start reference narrows the roots to the wheel and hub,
            // while the part item's own filter stays empty.
            var start = "<condition><in><property name='id'/><constant>" + Wheel + "</constant><constant>" + Hub + "</constant></in></condition>";
            var byParameter = "<condition><like><property name='name'/><constant>$Name</constant></like></condition>";

            // The search text is exactly what QueryReference writes for S, so only the start
            // reference's empty filter is replaced.
            var started = await Run(server, BomDefinition("").Replace("<ref_id>S</ref_id><parent_ref_id></parent_ref_id><child_ref_id>P</child_ref_id><filter_xml></filter_xml>",
                "<ref_id>S</ref_id><parent_ref_id></parent_ref_id><child_ref_id>P</child_ref_id><filter_xml>" + Escape(start) + "</filter_xml>"));
            // The parameter named name fills $Name, and H% then matches only Hub.
            var named = await Names(server, byParameter, Parameter("name", "H%"));
            // No parameter is given for $UserCountry, so it is compared as plain text and ne
            // matches all three parts.
            var literal = await Names(server, "<condition><ne><property name='name'/><constant>$UserCountry</constant></ne></condition>");
            // A parameter whose name matches nothing in the filter, leaving $Name unfilled, gets a
            // fault.
            var unknown = await Run(server, BomDefinition(byParameter) + Parameter("other", "H%"));

            // Sorted descending so that Wheel precedes Hub whatever order the server returns them
            // in.
            Assert.Equal(new[] { "Wheel", "Hub" }, started.SelectNodes("//Result/Item/name").Cast<XmlElement>().Select(n => n.InnerText).OrderByDescending(n => n));
            Assert.Equal(new[] { "Hub" }, named);
            Assert.Equal(3, literal.Length);
            Assert.NotNull(unknown.SelectSingleNode("//faultstring"));
        }

        [Fact]
        public async Task Definition_ComparesAggregatesOfAReference()
        {
            using var server = ServerWithParts();
            static string Compare(string op, string aggregate, string value) =>
                $"<condition><{op}>{aggregate}<constant>{value}</constant></{op}></condition>";
            const string path = "<query_reference_path>R1</query_reference_path>";

            // Along R1 the wheel has two lines and the axle and hub none, so count > 0 and count
            // >= 2 take the wheel and count = 0 the other two; the wheel's largest quantity, 4,
            // exceeds 3 but its smallest, 2, does not, so min > 3 takes nothing.
            Assert.Equal(new[] { "Wheel" }, await Names(server, Compare("gt", "<count>" + path + "</count>", "0")));
            Assert.Equal(new[] { "Axle", "Hub" }, (await Names(server, Compare("eq", "<count>" + path + "</count>", "0"))).OrderBy(n => n));
            Assert.Equal(new[] { "Wheel" }, await Names(server, Compare("ge", "<count>" + path + "</count>", "2")));
            Assert.Equal(new[] { "Wheel" }, await Names(server, Compare("gt", "<max name='quantity'>" + path + "</max>", "3")));
            Assert.Empty(await Names(server, Compare("gt", "<min name='quantity'>" + path + "</min>", "3")));
            Assert.Equal(new[] { "Wheel" }, await Names(server, "<condition><exists>" + path + "</exists></condition>"));
        }

        [Theory]
        [InlineData("<condition><eq><property name='weight'/><constant>1</constant></eq></condition>")]
        [InlineData("<condition><between><property name='id'/></between></condition>")]
        [InlineData("<condition><eq><property name='id'/></eq></condition>")]
        [InlineData("<condition><eq><property name='id'/><property name='source_id' query_items_xpath=\"../Item[ref_id='B']\"/></eq></condition>")]
        public async Task Definition_WithAConditionItCannotRead_IsRefused(string filter)
        {
            using var server = ServerWithParts();

            var refused = await Run(server, BomDefinition(filter));
            // Only R2 writes child C, so this points it at X, a ref_id no query item has, which is
            // refused as well.
            var unknownQueryItem = await Run(server, BomDefinition("").Replace("<child_ref_id>C</child_ref_id>", "<child_ref_id>X</child_ref_id>"));

            Assert.NotNull(refused.SelectSingleNode("//faultstring"));
            Assert.NotNull(unknownQueryItem.SelectSingleNode("//faultstring"));
        }
    }
}
