using System.Threading.Tasks;
using Aras.Server.Core;
using Backend.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.GraphNavigation
{
    /// <summary>
    /// The graph navigation's method sent to the running server: the view without a definition builds
    /// its nodes and connectors with the shipped default builder Methods, compiled by the server.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class GraphNavigationServerTests : IClassFixture<LicensedServer>
    {
        private const string MethodId = "F4800000000000000000000000000001";
        private readonly InnovatorServerHost _server;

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
            var reply = await _server.SendSoapAsync("ApplyMethod", "<Item type='Method' action='GraphNavigation'>" + request + "</Item>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            return JObject.Parse(reply.SelectSingleNode("//Result").InnerText);
        }

        /// <summary>Adds the part Car (id P + n) whose BOM (id B + n) holds the part Wheel.</summary>
        private async Task AddPartWithBom(string n)
        {
            var reply = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='Part' action='add' id='" + Id("P", n) + "'><item_number>GN-" + n + "</item_number><name>Car</name><Relationships>"
                + "<Item type='Part BOM' action='add' id='" + Id("B", n) + "'><quantity>2</quantity><related_id><Item type='Part' action='add'><item_number>GN-" + n + "-W</item_number><name>Wheel</name></Item></related_id></Item>"
                + "</Relationships></Item></AML>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
        }

        private static string Id(string kind, string n) => kind + n.PadLeft(31, '0');

        [Fact]
        public async Task GetGraph_WithoutViewDefinition_BuildsTheDefaultNode_WithItsRelationshipConnectorKeys()
        {
            await AddPartWithBom("1");
            var (part, bom) = (Id("P", "1"), Id("B", "1"));

            var graph = await Navigate("<item_type>Part</item_type><item_ids>" + part + "</item_ids><case>GetGraph</case>");

            var node = Assert.Single(graph["nodes"]);
            Assert.Equal(part, (string)node["node_key"]["nid"]["Part"]);
            Assert.Equal("Car", (string)node["data_bindings"]["name"]);
            Assert.Equal("A.1", (string)node["data_bindings"]["generation"]);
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
            var nodeKey = "{\"nid\":{\"Part\":\"" + part + "\"},\"gvnid\":\"\",\"tiid\":\"" + part + "\",\"titid\":\"0F6DEEDFCD199E4935060C92FE7AE12C\"}";

            var graph = await Navigate("<item_type>Part</item_type><item_ids>" + nodeKey + "</item_ids><case>GetNeighbors</case>"
                + "<Relationships><Item type='outgoing_connector'><key>{\"rname\":\"Part BOM\",\"rtid\":\"" + bom + "\"}</key></Item></Relationships>");

            var node = Assert.Single(graph["nodes"]);
            Assert.Equal(bom, (string)node["node_key"]["nid"]["Part BOM"]);
            var connector = Assert.Single(graph["connectors"]);
            Assert.Equal(part, (string)connector["source_node_key"]["tiid"]);
            Assert.Equal(bom, (string)connector["target_node_key"]["tiid"]);
            Assert.Equal(bom, (string)connector["connector_key"]["rtid"]);
        }
    }
}
