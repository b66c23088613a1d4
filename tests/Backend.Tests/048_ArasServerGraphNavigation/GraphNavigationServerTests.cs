/*
 * These tests drive graph navigation through SOAP requests against a licensed server shared by the
 * test collection. The constructor makes sure a Method named GraphNavigation, bound to the
 * server's graph navigation class, exists before any test. Navigate wraps a request in an
 * ApplyMethod call of that Method and parses the JSON in the reply's Result. AddPartWithBom seeds
 * a part with one BOM line using ids built by Id. Each test passes its own suffix, so items added
 * by different tests never share ids.
 */
using System.Threading.Tasks;
using Aras.Server.Core;
using Backend.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.GraphNavigation
{
    /// <summary>
    /// The graph navigation's method sent to the running server: the view without a definition builds
    /// its nodes and connectors with the shipped default builder Methods, compiled by the server; the
    /// shipped Method GnGenerateGVDFromQD makes a view definition from its query definition.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class GraphNavigationServerTests : IClassFixture<LicensedServer>
    {
        private const string MethodId = "F4800000000000000000000000000001";
        private readonly InnovatorServerHost _server;

        /// <summary>
        /// The server and database persist across tests in the collection, so the Method row is
        /// inserted only when a select by its id finds nothing. Without that check, a second
        /// instance of this class would add it again.
        /// </summary>
        public GraphNavigationServerTests(LicensedServer server)
        {
            _server = server.Server;
            // A Method of the administrator's naming that runs the server's graph navigation class.
            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@id", InnovatorDataType.String, MethodId);
            using var method = _server.Database.ExecuteSelectCommand("SELECT [ID] FROM [innovator].[METHOD] WHERE [ID] = @id", parameters);
            if (method.Eof)
            {
                ArasServerCore.ServerMethodTests.AddMethod(_server, MethodId, "GraphNavigation",
                    "Aras.Server.GraphNavigation.GnGraphNavigation,Aras.Server.GraphNavigation", "Internal");
            }
        }

        private async Task<JObject> Navigate(string request)
        {
            // Any faultstring fails the test with its text as the message, before the Result is
            // parsed as JSON.
            var reply = await _server.SendSoapAsync("ApplyMethod", "<Item type='Method' action='GraphNavigation'>" + request + "</Item>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            return JObject.Parse(reply.SelectSingleNode("//Result").InnerText);
        }

        /// <summary>Adds the part Car (id P + n) whose BOM (id B + n) holds the part Wheel.</summary>
        private async Task AddPartWithBom(string n)
        {
            // The BOM line and the part are given fixed ids, while the wheel part gets no id
            // attribute, so only the car and its BOM line can be addressed by the tests.
            var reply = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='Part' action='add' id='" + Id("P", n) + "'><item_number>GN-" + n + "</item_number><name>Car</name><Relationships>"
                + "<Item type='Part BOM' action='add' id='" + Id("B", n) + "'><quantity>2</quantity><related_id><Item type='Part' action='add'><item_number>GN-" + n + "-W</item_number><name>Wheel</name></Item></related_id></Item>"
                + "</Relationships></Item></AML>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
        }

        /// <summary>
        /// Pads the suffix to 31 characters behind the one-letter kind, giving a 32-character id;
        /// Id("P", "1") is "P" followed by thirty zeros and "1".
        /// </summary>
        private static string Id(string kind, string n) => kind + n.PadLeft(31, '0');

        /// <summary>A reference condition joining a property of the parent query item (by ref_id) to one of the child, as filter_xml holds it.</summary>
        private static string Join(string parentRefId, string parentProperty, string childProperty) => System.Security.SecurityElement.Escape(
            $"<condition><eq><property name=\"{parentProperty}\" query_items_xpath=\"../Item[ref_id='{parentRefId}']\"/><property name=\"{childProperty}\"/></eq></condition>");

        [Fact]
        public async Task GenerateGvdFromQd_MakesTheNodesAndConnectorsOfTheQueryDefinition_ABomRelationshipOneConnector()
        {
            // The query definition has three items: P, then B joined from P's id to B's source_id,
            // then C joined from B's related_id to C's id. R0 is a reference with no parent,
            // pointing at P.
            var added = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='gn_GraphViewDefinition' action='add'><name>Bom</name><query_definition_id>"
                + "<Item type='qry_QueryDefinition' action='add'><name>Bom</name><Relationships>"
                + "<Item type='qry_QueryItem' action='add'><alias>Part</alias><item_type>0F6DEEDFCD199E4935060C92FE7AE12C</item_type><ref_id>P</ref_id>"
                + "<Relationships><Item type='qry_QueryItemSelectProperty' action='add'><property_name>name</property_name></Item></Relationships></Item>"
                + "<Item type='qry_QueryItem' action='add'><alias>BOM</alias><item_type>BA75B56A4946CDF1076E67D9F2639DF3</item_type><ref_id>B</ref_id></Item>"
                + "<Item type='qry_QueryItem' action='add'><alias>Child</alias><item_type>0F6DEEDFCD199E4935060C92FE7AE12C</item_type><ref_id>C</ref_id></Item>"
                + "<Item type='qry_QueryReference' action='add'><ref_id>R0</ref_id><child_ref_id>P</child_ref_id></Item>"
                + $"<Item type='qry_QueryReference' action='add'><ref_id>R1</ref_id><parent_ref_id>P</parent_ref_id><child_ref_id>B</child_ref_id><filter_xml>{Join("P", "id", "source_id")}</filter_xml></Item>"
                + $"<Item type='qry_QueryReference' action='add'><ref_id>R2</ref_id><parent_ref_id>B</parent_ref_id><child_ref_id>C</child_ref_id><filter_xml>{Join("B", "related_id", "id")}</filter_xml></Item>"
                + "</Relationships></Item></query_definition_id></Item></AML>");
            // The id of the added view definition is read from the id attribute of the returned
            // Item.
            var gvd = ((System.Xml.XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");

            var generated = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='gn_GraphViewDefinition' action='GnGenerateGVDFromQD'><gvd_id>" + gvd + "</gvd_id></Item></AML>");
            var view = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='gn_GraphViewDefinition' action='get' id='" + gvd + "'><Relationships>"
                + "<Item type='gn_GraphViewNode' action='get'/><Item type='gn_GraphViewConnector' action='get'/><Item type='gn_GraphViewItemType' action='get'/></Relationships></Item></AML>");

            Assert.Null(generated.SelectSingleNode("//faultstring")?.InnerText);
            // Only the two part query items become nodes; the BOM item between them does not.
            Assert.Equal(2, view.SelectNodes("//Item[@type='gn_GraphViewNode']").Count);
            // The BOM relationship between the two parts becomes one connector over both references.
            Assert.Equal("R1/R2", view.SelectSingleNode("//Item[@type='gn_GraphViewConnector']/int_query_reference_path")?.InnerText);
            // The view's item type is the one given to the P and C query items.
            Assert.Equal("0F6DEEDFCD199E4935060C92FE7AE12C", view.SelectSingleNode("//Item[@type='gn_GraphViewItemType']/related_id/Item/@id")?.InnerText);
        }

        [Fact]
        public async Task GetGraph_WithoutViewDefinition_BuildsTheDefaultNode_WithItsRelationshipConnectorKeys()
        {
            await AddPartWithBom("1");
            var (part, bom) = (Id("P", "1"), Id("B", "1"));

            // Here item_ids holds a plain item id, whereas the GetNeighbors test passes a JSON
            // node key.
            var graph = await Navigate("<item_type>Part</item_type><item_ids>" + part + "</item_ids><case>GetGraph</case>");

            // Only the requested part comes back as a node; its relationships appear as connector
            // keys rather than neighbours.
            var node = Assert.Single(graph["nodes"]);
            Assert.Equal(part, (string)node["node_key"]["nid"]["Part"]);
            Assert.Equal("Car", (string)node["data_bindings"]["name"]);
            Assert.Equal("A.1", (string)node["data_bindings"]["generation"]);
            // Exactly one outgoing connector key must name the Part BOM relationship; other keys
            // are ignored by the predicate.
            var bomKey = Assert.Single(node["outgoing_connectors"]["connector_keys"], key => (string)key["rname"] == "Part BOM");
            Assert.Equal(bom, (string)bomKey["rtid"]);
            // The default key builder keys a relationship connector by its relationship item.
            Assert.Equal(bom, (string)bomKey["cid"]["Part BOM"]);
        }

        [Fact]
        public async Task GetNeighbors_WithRelationshipConnectorKey_ExpandsOnlyThatRelationship()
        {
            await AddPartWithBom("2");
            var (part, bom) = (Id("P", "2"), Id("B", "2"));
            // The node key names the item by its type name and id, with an empty view-node id
            // since there is no view definition. It repeats the id and item type id as tiid and
            // titid.
            var nodeKey = "{\"nid\":{\"Part\":\"" + part + "\"},\"gvnid\":\"\",\"tiid\":\"" + part + "\",\"titid\":\"0F6DEEDFCD199E4935060C92FE7AE12C\"}";

            // The single outgoing connector key names the relationship and its item id,
            // restricting the expansion to that one relationship.
            var graph = await Navigate("<item_type>Part</item_type><item_ids>" + nodeKey + "</item_ids><case>GetNeighbors</case>"
                + "<Relationships><Item type='outgoing_connector'><key>{\"rname\":\"Part BOM\",\"rtid\":\"" + bom + "\"}</key></Item></Relationships>");

            var node = Assert.Single(graph["nodes"]);
            // The neighbour returned is the BOM relationship item itself, keyed under the Part BOM
            // name.
            Assert.Equal(bom, (string)node["node_key"]["nid"]["Part BOM"]);
            var connector = Assert.Single(graph["connectors"]);
            // The connector runs from the part's node to the BOM item's node and carries the same
            // relationship id as its key.
            Assert.Equal(part, (string)connector["source_node_key"]["tiid"]);
            Assert.Equal(bom, (string)connector["target_node_key"]["tiid"]);
            Assert.Equal(bom, (string)connector["connector_key"]["rtid"]);
        }

        [Fact]
        public async Task GetGvdList_OfAnItemPassedAsItem_AnswersTheViewsOfItsItemType()
        {
            // Unlike GraphNavigation, this Method is added without first checking whether its row
            // exists.
            ArasServerCore.ServerMethodTests.AddMethod(_server, "F4800000000000000000000000000002", "GnGetGVDList",
                "Aras.Server.GraphNavigation.GnGetGVDList,Aras.Server.GraphNavigation", "Internal");
            await AddPartWithBom("3");
            var added = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='gn_GraphViewDefinition' action='add'><name>Parts only</name><Relationships>"
                + "<Item type='gn_GraphViewItemType' action='add'><related_id>0F6DEEDFCD199E4935060C92FE7AE12C</related_id></Item></Relationships></Item></AML>");
            var gvd = ((System.Xml.XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            // The part is fetched with only its id selected, so the Item element passed on carries
            // little beyond its type and id.
            var part = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='Part' action='get' id='" + Id("P", "3") + "' select='id'/></AML>");

            var reply = await _server.SendSoapAsync("ApplyMethod", "<Item type='Method' action='GnGetGVDList'><item>" + part.SelectSingleNode("//Result/Item").OuterXml + "</item></Item>");

            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            // The reply must list the view definition just added among those for the part's item
            // type.
            Assert.NotNull(reply.SelectSingleNode("//Item[@type='gn_GraphViewDefinition'][@id='" + gvd + "']"));
        }
    }
}
