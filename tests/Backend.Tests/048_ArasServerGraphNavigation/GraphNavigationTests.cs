/*
 * Drives the graph navigation Methods in process against a fake SOAP server, so every request they
 * send is recorded and answered from fixed XML. The constructor starts SoapServer with Answer as
 * its handler and logs an HttpServerConnection in through it; Dispose stops the server. Answer
 * records each item's type, action and element in _sent. It uses a per-test reply from _answers if
 * there is one, and otherwise falls back to built-in replies: a Bom view with nodes N1 and N2 and
 * connector K1, and whatever _executeResult holds. Run calls an IInternalMethod's Main and catches
 * an InnovatorServerException as the error instead of throwing. The nested fakes supply item
 * types, properties and method compilation from fixed tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.GraphNavigation;
using Aras.Server.GraphNavigation.Builders;
using Backend.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.GraphNavigation
{
    /// <summary>
    /// xUnit makes a new instance for each test, so _sent, _answers and _executeResult start fresh
    /// for every test, and each test gets its own server.
    /// </summary>
    public class GraphNavigationTests : IDisposable
    {
        /// <summary>
        /// The default branch of Answer fills {0} through string.Format, so an unknown request
        /// comes back as a SOAP fault saying "No items of type X found."
        /// </summary>
        private const string Fault = "<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>{0}</faultstring></SOAP-ENV:Fault>";
        /// <summary>
        /// These ids (IT_PART, IT_BOM, IT_ID) are the same ones the fixed XML replies below use.
        /// Only Part BOM is marked as a relationship.
        /// </summary>
        private static readonly ItemTypeInfo Part = new() { Id = "IT_PART", Name = "Part" };
        private static readonly ItemTypeInfo PartBom = new() { Id = "IT_BOM", Name = "Part BOM", IsRelationship = true };
        private static readonly ItemTypeInfo Identity = new() { Id = "IT_ID", Name = "Identity" };

        private readonly SoapServer _server;
        private readonly HttpServerConnection _connection;
        /// <summary>
        /// A single Methods instance is passed both as the compiler and as the method cache.
        /// </summary>
        private readonly Methods _methods = new();
        private readonly ItemTypes _itemTypes = new(Part, PartBom, Identity);
        /// <summary>
        /// Every item Answer receives, in the order it arrived. Tests search this list to check
        /// what a Method sent.
        /// </summary>
        private readonly List<(string Type, string Action, XmlElement Item)> _sent = new();
        /// <summary>
        /// Per-test replies keyed by (type, action). Answer checks them before its built-in cases.
        /// </summary>
        private readonly Dictionary<(string Type, string Action), string> _answers = new();
        /// <summary>
        /// The reply to qry_ExecuteQueryDefinition. The default is an empty Result, for tests that
        /// only inspect the query that was sent.
        /// </summary>
        private string _executeResult = "<Result/>";

        public GraphNavigationTests()
        {
            _server = new SoapServer(Answer);
            _connection = new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null);
            // The login sends ValidateUser, which Answer answers with user U1 without recording
            // it.
            _connection.Login();
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void GetGraph_QueryDefinitionView_CutsNodesAndConnectorsOutOfTheQueryResult()
        {
            // A query result tree: P1 at path "/", B1 reached over R1, and P2 reached over R1/R2.
            // The paths tell the navigation which node or connector each item belongs to.
            _executeResult = "<Result><Item type='Part' typeId='IT_PART' id='P1' alias='Part'><id>P1</id><name>Car</name><QB_query_reference_path>/</QB_query_reference_path><Relationships>"
                + "<Item type='Part BOM' typeId='IT_BOM' id='B1' alias='BOM'><id>B1</id><QB_query_reference_path>/R1</QB_query_reference_path><Relationships>"
                + "<Item type='Part' typeId='IT_PART' id='P2' alias='Child'><id>P2</id><name>Wheel</name><QB_query_reference_path>/R1/R2</QB_query_reference_path></Item>"
                + "</Relationships></Item></Relationships></Item></Result>";

            // Two ids are sent, level 1 asks for one step beyond the start, and GVD1 selects the
            // Bom view built into Answer.
            var graph = Navigate("<item_type>Part</item_type><item_ids>P1,P9</item_ids><case>GetGraph</case><level>1</level><definition>GVD1</definition>");

            Assert.Equal("Bom view", (string)graph["name"]);
            var nodes = graph["nodes"].ToList();
            // P9 appears nowhere, because the query is run for the first id only. P2 comes from
            // the query result.
            Assert.Equal(new[] { "P1", "P2" }, nodes.Select(n => (string)n["node_key"]["tiid"]));
            Assert.Equal(new[] { "N1", "N2" }, nodes.Select(n => (string)n["node_key"]["gvnid"]));
            // The nid of N2 is keyed by the alias of its query item, Child.
            Assert.Equal("{\"Child\":\"P2\"}", Json(nodes[1]["node_key"]["nid"]));
            // The node type's value_template "{name} ({@type})" becomes "Car (Part)" for P1, whose
            // name is Car and whose type is Part.
            Assert.Equal("Car (Part)", (string)nodes[0]["data_bindings"]["title"]);
            // CARD1 is the view card linked through the node view template of N1.
            Assert.Equal("CARD1", (string)nodes[0]["template_id"]);
            Assert.Equal(1, (int)nodes[0]["outgoing_connectors"]["connectors_state"]);
            Assert.Equal("K1", (string)Assert.Single(nodes[0]["outgoing_connectors"]["connector_keys"])["gvcid"]);
            // The child was reached over K1, so K1 is not offered again on its incoming side.
            Assert.Empty(nodes[1]["incoming_connectors"]["connector_keys"]);
            var connector = Assert.Single(graph["connectors"]);
            // The connector is keyed by the BOM alias with B1, the item at the connector's start
            // query item B.
            Assert.Equal("{\"BOM\":\"B1\"}", Json(connector["connector_key"]["cid"]));
            Assert.Equal("Part BOM", (string)connector["connector_key"]["rname"]);
            // With a view definition, rtid holds the relationship item type id (IT_BOM). Without
            // one, in the server tests, it holds the relationship item's id.
            Assert.Equal("IT_BOM", (string)connector["connector_key"]["rtid"]);
            Assert.Equal("P2", (string)connector["target_node_key"]["tiid"]);

            // The query runs from the entry node's start item, for the first id only, and every
            // query item selects the reference path.
            var query = Assert.Single(_sent, s => s.Action == "qry_ExecuteQueryDefinition").Item;
            var rootReference = (XmlElement)query.SelectSingleNode("Relationships/Item[ref_id='R0']");
            Assert.Equal("P", rootReference["child_ref_id"].InnerText);
            // The root reference's filter compares the constant P1 with id, which is how the query
            // is limited to the first id.
            Assert.Contains("<constant>P1</constant><property name=\"id\" />", rootReference["filter_xml"].InnerText);
            // All three query items (P, B, C) received a select property for
            // QB_query_reference_path.
            Assert.Equal(3, query.SelectNodes("Relationships/Item[@type='qry_QueryItem']/Relationships/Item[property_name='QB_query_reference_path']").Count);
        }

        [Fact]
        public void GetGraph_QueryDefinitionView_AtLevelZero_DropsReferencesBeyondTheRoot()
        {
            // Level 0 asks for the start items alone.
            Navigate("<item_type>Part</item_type><item_ids>P1</item_ids><case>GetGraph</case><level>0</level><definition>GVD1</definition>");

            var query = Assert.Single(_sent, s => s.Action == "qry_ExecuteQueryDefinition").Item;
            // Only the root reference R0 is left in the query that was sent; R1 and R2 are
            // removed.
            Assert.Equal(new[] { "R0" }, query.SelectNodes("Relationships/Item[@type='qry_QueryReference']/ref_id").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void GetGraph_ItemTypeNotInQueryDefinitionView_IsRefused()
        {
            // The Bom view lists only IT_PART among its item types, so a request for Document is
            // refused with an InnovatorServerException.
            Run(new GnGraphNavigation(_itemTypes, _methods, _methods, _connection), "<item_type>Document</item_type><item_ids>D1</item_ids><case>GetGraph</case><definition>GVD1</definition>", out var error);

            Assert.Contains("Itemtype Document is not supported", error.Message);
        }

        [Fact]
        public void GetGraph_RecursiveQueryDefinition_BoundsTheLoopByTheLevel()
        {
            // In the recursive form, R2 leads from B back to P, so the query definition contains a
            // loop.
            var parsed = Parse(QueryDefinition(recursive: true));
            // The node starts and ends at the same query item P, so the path between them must go
            // once around the loop.
            var node = new GraphNodeDefinition("N1", NodeType(), "CARD1", parsed.QueryItemsByRefId["P"], parsed.QueryItemsByRefId["P"], null, null);
            parsed.NodeDefinitionsMapping["Part"] = node;
            // The view is assembled directly, with Part mapped to the node and no connectors.
            var gvd = new GraphViewDefinition("GVD1", "Loop", "", new[] { new GraphViewItemType(Part, node) }, new[] { node }, new GraphConnectorDefinition[0], parsed);
            var dataAccessLayer = new DataAccessLayer();

            // Level 2. The empty result from DataAccessLayer leaves nothing to build, but the
            // query it received stays available for inspection.
            new BusinessLogic(dataAccessLayer, _methods, _methods, _itemTypes).GetNodes(gvd, "Part", "P1", 2);

            var rootItem = (XmlElement)dataAccessLayer.Query.node.SelectSingleNode("Relationships/Item[ref_id='P']");
            // For level 2, the filter on the root item excludes the reference path (/R1/R2){4},
            // which bounds how many times the loop is followed.
            Assert.Equal("<condition><ne><property name=\"QB_query_reference_path\"/><constant>(/R1/R2){4}</constant></ne></condition>", rootItem["filter_xml"].InnerText);
        }

        [Fact]
        public void ParsedQueryDefinition_ReadsJoinsDirectionsAndPathsThroughLoops()
        {
            var parsed = Parse(QueryDefinition(recursive: true));

            // The root reference is the one without a parent_ref_id.
            Assert.Equal("R0", parsed.RootQueryReference.RefId);
            // The query items keep the order in which they appear in the query definition,
            // starting with P.
            Assert.Equal("P", parsed.QueryItemsByRefId.First().Key);
            // R1's condition is read as a pair that maps the parent property id to the child
            // property source_id.
            Assert.Equal(new Dictionary<string, string> { ["id"] = "source_id" }, parsed.QueryReferencesConditionsData[parsed.QueryReferenceByRefId["R1"]]["propertyPairs"]);
            Assert.False(parsed.QueryReferenceByRefId["R1"].IsReferencingItem);
            // The loop back to the root joins the root's id to the relationship's related_id, which
            // walks against the relationship.
            Assert.True(parsed.QueryReferenceByRefId["R2"].IsReferencingItem);
            // From P back to P there is exactly one path: R1 followed by R2.
            var path = Assert.Single(ParsedQueryDefinition.FindAllPaths(parsed.QueryItemsByRefId["P"], parsed.QueryItemsByRefId["P"]));
            Assert.Equal(new[] { "R1", "R2" }, path.Select(r => r.RefId));
        }

        [Fact]
        public void GetGvdList_DropsViewsWhoseQueryStartsAtAnotherItemType()
        {
            // GVD1's query starts at IT_PART, GVD2's at IT_DOC, and GVD3 has no query definition
            // at all.
            _answers[("gn_GraphViewDefinition", "get")] = "<Result>"
                + "<Item type='gn_GraphViewDefinition' id='GVD1'><name>Parts</name><query_definition_id><Item type='qry_QueryDefinition' id='QD1'><Relationships>"
                + "<Item type='qry_QueryItem'><alias>Part</alias><item_type>IT_PART</item_type><ref_id>P</ref_id></Item><Item type='qry_QueryReference'><ref_id>R0</ref_id><child_ref_id>P</child_ref_id></Item>"
                + "</Relationships></Item></query_definition_id></Item>"
                + "<Item type='gn_GraphViewDefinition' id='GVD2'><name>Docs</name><query_definition_id><Item type='qry_QueryDefinition' id='QD2'><Relationships>"
                + "<Item type='qry_QueryItem'><alias>Doc</alias><item_type>IT_DOC</item_type><ref_id>D</ref_id></Item><Item type='qry_QueryReference'><ref_id>R0</ref_id><child_ref_id>D</child_ref_id></Item>"
                + "</Relationships></Item></query_definition_id></Item>"
                + "<Item type='gn_GraphViewDefinition' id='GVD3'><name>Any</name></Item></Result>";

            var outDom = Run(new GnGetGVDList(_connection), "<item_type_id>IT_PART</item_type_id>", out _);

            var views = outDom.SelectNodes("//Result//Item[@type='gn_GraphViewDefinition']").Cast<XmlElement>().ToList();
            // GVD2 is dropped. GVD3 is kept because it has no query whose start item type could
            // differ.
            Assert.Equal(new[] { "GVD1", "GVD3" }, views.Select(v => v.GetAttribute("id")));
            // The query_definition_id element is stripped from the views that are returned.
            Assert.All(views, v => Assert.Null(v["query_definition_id"]));
        }

        [Fact]
        public void GetViewCard_WithoutNodeOrViewCard_FallsBackToTheItemTypesSystemCard()
        {
            // Overrides only the system default card and view card requests. Any other request
            // falls through to Answer's switch.
            _answers[("gn_SystemDefaultCard", "get")] = "<Result><Item type='gn_SystemDefaultCard' id='S1'><view_card_id>CARD7</view_card_id></Item></Result>";
            _answers[("gn_ViewCard", "get")] = "<Result><Item type='gn_ViewCard' id='CARD7'><name>Plain</name></Item></Result>";

            var outDom = Run(new GnGetViewCard(_connection), "<gvd_id>GVD1</gvd_id><item_type_id>IT_PART</item_type_id>", out _);

            Assert.Equal("Plain", outDom.SelectSingleNode("//Result//Item[@type='gn_ViewCard']/name").InnerText);
            // The last view card request asked for CARD7, the card named by the system default
            // card.
            Assert.Equal("CARD7", _sent.Last(s => s.Type == "gn_ViewCard").Item.GetAttribute("id"));
            // The system default card is looked up by the itemtype_id taken from the request.
            Assert.Equal("IT_PART", _sent.Single(s => s.Type == "gn_SystemDefaultCard").Item["itemtype_id"].InnerText);
        }

        [Fact]
        public void GetViewCard_WithNoCardAnywhere_IsRefused()
        {
            // No overrides are set, so the card requests end in the default fault, and the Method
            // raises its own message.
            Run(new GnGetViewCard(_connection), "<gvd_id>GVD1</gvd_id><item_type_id>IT_PART</item_type_id>", out var error);

            Assert.Equal("No View Card items found.", error.Message);
        }

        [Fact]
        public void GenerateGvdFromQd_FoldsARelationshipBetweenTwoItemsIntoOneConnector()
        {
            // A view with a query definition and no nodes, so generation is allowed to proceed.
            _answers[("gn_GraphViewDefinition", "get")] = "<Result><Item type='gn_GraphViewDefinition' id='GVD1'><name>Bom</name><query_definition_id>QD1</query_definition_id></Item></Result>";
            // The Method loads the query definition through the qry_SetIsReferencingItem action.
            // Here that returns the non-recursive P, B, C form.
            _answers[("qry_QueryDefinition", "qry_SetIsReferencingItem")] = "<Result>" + QueryDefinition(recursive: false) + "</Result>";
            // Declares related_id as an Item property with data source IT_PART. Properties matches
            // by name only, so this holds for every item type.
            var properties = new Properties(new PropertyInfo { Name = "related_id", DataType = InnovatorDataType.Item, DataSource = "IT_PART" });

            // Generation of default view cards is turned off by the 0.
            Run(new GnGenerateGVDFromQD(_itemTypes, properties, _connection), "<gvd_id>GVD1</gvd_id><generate_default_view_cards>0</generate_default_view_cards>", out _);

            var nodes = _sent.Where(s => s.Type == "gn_GraphViewNode").Select(s => s.Item).ToList();
            // Nodes are added for P and C only. The BOM query item between them becomes a
            // connector.
            Assert.Equal(new[] { "QI_P", "QI_C" }, nodes.Select(n => n["start_query_item_id"].InnerText));
            var connector = Assert.Single(_sent, s => s.Type == "gn_GraphViewConnector").Item;
            Assert.Equal("R1/R2", connector["int_query_reference_path"].InnerText);
            Assert.Equal("QI_B", connector["start_query_item_id"].InnerText);
            // The connector runs in the direction of the references, from the Part to the Child,
            // so it is not incoming.
            Assert.Equal("0", connector["is_incoming"].InnerText);
            Assert.Equal("Part_Child_Bom_1", connector.SelectSingleNode("connector_type_id/Item/name").InnerText);
            // Answer replies to each node add with id "N-" plus the start query item id, so N-QI_P
            // shows that the entry node is the P node.
            Assert.Equal("N-QI_P", Assert.Single(_sent, s => s.Type == "gn_GraphViewItemType").Item["entry_graph_view_node_id"].InnerText);
        }

        [Fact]
        public void GenerateGvdFromQd_OnViewThatHasNodes_IsRefused()
        {
            _answers[("gn_GraphViewDefinition", "get")] = "<Result><Item type='gn_GraphViewDefinition' id='GVD1'><name>Bom</name><query_definition_id>QD1</query_definition_id>"
                + "<Relationships><Item type='gn_GraphViewNode' id='N1'/></Relationships></Item></Result>";

            Run(new GnGenerateGVDFromQD(_itemTypes, new Properties(), _connection), "<gvd_id>GVD1</gvd_id>", out var error);

            // The refusal names the view, and no add request is sent before it.
            Assert.Equal("Graph View Definition [Bom] already has GVN(s).", error.Message);
            Assert.DoesNotContain(_sent, s => s.Action == "add");
        }

        /// <summary>
        /// Any captured error fails the test. The Result text of the output document is then parsed
        /// as JSON.
        /// </summary>
        private JObject Navigate(string request)
        {
            var outDom = Run(new GnGraphNavigation(_itemTypes, _methods, _methods, _connection), request, out var error);
            Assert.Null(error);
            return JObject.Parse(outDom.SelectSingleNode("//Result").InnerText);
        }

        /// <summary>
        /// Wraps the request in a Method item inside AML and calls Main with it. Only an
        /// InnovatorServerException is caught and returned in error; any other exception fails the
        /// test. The output document is returned even when there is an error.
        /// </summary>
        private static XmlDocument Run(IInternalMethod method, string request, out Exception error)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml($"<AML><Item type='Method' action='run'>{request}</Item></AML>");
            var outDom = new XmlDocument();
            error = null;
            try
            {
                method.Main(inDom, outDom, null);
            }
            catch (InnovatorServerException exception)
            {
                error = exception;
            }

            return outDom;
        }

        /// <summary>
        /// Creates a new Innovator over the same fake connection on each call.
        /// </summary>
        private Innovator Innovator() => new(_connection);

        /// <summary>
        /// Loads the query definition XML into an Item and parses it with ParsedQueryDefinition.
        /// </summary>
        private ParsedQueryDefinition Parse(string queryDefinition)
        {
            var item = Innovator().newItem();
            item.loadAML(queryDefinition);
            return new ParsedQueryDefinition(item);
        }

        /// <summary>
        /// Node type NT1 for Part, with an empty property list, using the fake methods for both the
        /// compiler and the cache arguments.
        /// </summary>
        private NodeType NodeType() => new("NT1", "Part node", Part, null, null, new List<Aras.Server.Core.GraphNavigation.TypeProperty>(), _methods, _methods);

        /// <summary>
        /// Compact JSON without indentation, so it can be compared as a string.
        /// </summary>
        private static string Json(JToken token) => token.ToString(Newtonsoft.Json.Formatting.None);

        private static string Escape(string text) => System.Security.SecurityElement.Escape(text);

        /// <summary>
        /// The condition is escaped because filter_xml stores it as text, not as child elements.
        /// </summary>
        private static string Join(string parentRefId, string parentProperty, string childProperty) => Escape(
            $"<condition><eq><property name=\"{parentProperty}\" query_items_xpath=\"../Item[ref_id='{parentRefId}']\"/><property name=\"{childProperty}\"/></eq></condition>");

        /// <summary>
        /// Part (P) with its BOM (B) and the BOM's child part (C); recursive, the BOM leads back to
        /// P through related_id instead.
        /// </summary>
        private static string QueryDefinition(bool recursive) =>
            "<Item type='qry_QueryDefinition' id='QD1'><Relationships>"
            + "<Item type='qry_QueryItem' id='QI_P'><alias>Part</alias><item_type>IT_PART</item_type><ref_id>P</ref_id><Relationships><Item type='qry_QueryItemSelectProperty'><property_name>name</property_name></Item></Relationships></Item>"
            + "<Item type='qry_QueryItem' id='QI_B'><alias>BOM</alias><item_type>IT_BOM</item_type><ref_id>B</ref_id></Item>"
            + (recursive ? "" : "<Item type='qry_QueryItem' id='QI_C'><alias>Child</alias><item_type>IT_PART</item_type><ref_id>C</ref_id></Item>")
            + "<Item type='qry_QueryReference' id='QR0'><ref_id>R0</ref_id><child_ref_id>P</child_ref_id></Item>"
            + $"<Item type='qry_QueryReference' id='QR1'><ref_id>R1</ref_id><parent_ref_id>P</parent_ref_id><child_ref_id>B</child_ref_id><filter_xml>{Join("P", "id", "source_id")}</filter_xml></Item>"
            + (recursive
                ? $"<Item type='qry_QueryReference' id='QR2'><ref_id>R2</ref_id><parent_ref_id>B</parent_ref_id><child_ref_id>P</child_ref_id><filter_xml>{Join("B", "id", "related_id")}</filter_xml></Item>"
                : $"<Item type='qry_QueryReference' id='QR2'><ref_id>R2</ref_id><parent_ref_id>B</parent_ref_id><child_ref_id>C</child_ref_id><filter_xml>{Join("B", "related_id", "id")}</filter_xml></Item>")
            + "</Relationships></Item>";

        /// <summary>
        /// A view node with card CARD1 and node type NT1, whose "title" property uses a value
        /// template. Its start and end query item are both QI_{refId}.
        /// </summary>
        private static string ViewNode(string id, string refId) =>
            $"<Item type='gn_GraphViewNode' id='{id}'><node_view_id><Item type='gn_NodeViewDefinition' id='NV1'><Relationships><Item type='gn_NodeViewTemplate' id='NVT1'><related_id><Item type='gn_ViewCard' id='CARD1'/></related_id></Item></Relationships></Item></node_view_id>"
            + "<node_type_id><Item type='gn_NodeType' id='NT1'><name>Part node</name><itemtype_id>IT_PART</itemtype_id><Relationships><Item type='gn_NodeTypeProperty' id='NTP1'><name>title</name><value_template>{name} ({@type})</value_template></Item></Relationships></Item></node_type_id>"
            + $"<start_query_item_id><Item type='qry_QueryItem' id='QI_{refId}'><ref_id>{refId}</ref_id></Item></start_query_item_id><end_query_item_id><Item type='qry_QueryItem' id='QI_{refId}'><ref_id>{refId}</ref_id></Item></end_query_item_id></Item>";

        /// <summary>
        /// Opens the view and its Relationships with item type GIT1, which names N1 as the entry
        /// node. Answer appends the nodes, the connector and the closing tags.
        /// </summary>
        private const string BomViewDefinition = "<Result><Item type='gn_GraphViewDefinition' id='GVD1'><name>Bom view</name><query_definition_id>QD1</query_definition_id><Relationships>"
            + "<Item type='gn_GraphViewItemType' id='GIT1'><related_id>IT_PART</related_id><entry_graph_view_node_id>N1</entry_graph_view_node_id></Item>";

        /// <summary>
        /// Builds one Item per comma-separated id, each with an id attribute and an id element,
        /// followed by the body for that id. For example, "P1,P2" gives two items.
        /// </summary>
        private static string Items(string type, string idList, Func<string, string> body) =>
            "<Result>" + string.Concat(idList.Split(',').Select(id => $"<Item type='{type}' id='{id}'><id>{id}</id>{body(id)}</Item>")) + "</Result>";

        private string Answer(string action, XmlDocument body)
        {
            // Takes the Item placed directly under the Body's action element, or under an AML
            // element inside it.
            var item = (XmlElement)body.SelectSingleNode("//*[local-name()='Body']/*/Item | //*[local-name()='Body']/*/AML/Item");
            // Checked before item is used, so the login request is answered without being
            // recorded.
            if (action == "ValidateUser")
                return "<Result><id>U1</id></Result>";
            var key = (item.GetAttribute("type"), item.GetAttribute("action"));
            _sent.Add((key.Item1, key.Item2, item));
            if (_answers.TryGetValue(key, out var answer))
                return answer;
            // The idlist attribute of the request; Items expands it into one item per id.
            var idList = item.GetAttribute("idlist");
            switch (key)
            {
                // This case has to come before the general Part case, because both match the name
                // Part. It answers requests that ask for Property relationships.
                case ("ItemType", "get") when item["name"]?.InnerText == "Part" && item.SelectSingleNode("Relationships/Item[@type='Property']") != null:
                    return "<Result><Item type='ItemType' id='IT_PART'><Relationships><Item type='Property' id='PR1'><name>owned_by_id</name><data_source keyed_name='Identity'>IT_ID</data_source></Item></Relationships></Item></Result>";
                case ("ItemType", "get") when item["name"]?.InnerText == "Part":
                    return "<Result><Item type='ItemType' id='IT_PART'><Relationships><Item type='RelationshipType' id='RT1'><id keyed_name='Part BOM'>RT1</id></Item></Relationships></Item></Result>";
                // Any other item type name gets an empty ItemType with id IT_X.
                case ("ItemType", "get"):
                    return "<Result><Item type='ItemType' id='IT_X'/></Result>";
                case ("Part", "get"):
                    // The relationship items BOM1 and BOM2 are only included when the request asks
                    // for Part BOM relationships.
                    return Items("Part", idList, id => "<name>Car</name><major_rev>A</major_rev><generation>3</generation><owned_by_id>I1</owned_by_id>"
                        + (item.SelectSingleNode("Relationships/Item[@type='Part BOM']") == null ? ""
                            : "<Relationships><Item type='Part BOM' typeId='IT_BOM' id='BOM1'><id>BOM1</id></Item><Item type='Part BOM' typeId='IT_BOM' id='BOM2'><id>BOM2</id></Item></Relationships>"));
                case ("Part BOM", "get"):
                    return Items("Part BOM", idList, _ => "<quantity>2</quantity>");
                case ("Identity", "get"):
                    return Items("Identity", idList, _ => "<name>Team</name>");
                case ("gn_GraphViewDefinition", "get"):
                    return BomViewDefinition + ViewNode("N1", "P") + ViewNode("N2", "C")
                        + "<Item type='gn_GraphViewConnector' id='K1'><connector_type_id><Item type='gn_ConnectorType' id='CT1'><name>uses</name></Item></connector_type_id>"
                        + "<start_query_item_id><Item type='qry_QueryItem' id='QI_B'><ref_id>B</ref_id></Item></start_query_item_id><end_query_item_id><Item type='qry_QueryItem' id='QI_B'><ref_id>B</ref_id></Item></end_query_item_id>"
                        + "<int_query_reference_path>R1/R2</int_query_reference_path><source_endpoint_id>N1</source_endpoint_id><target_endpoint_id>N2</target_endpoint_id></Item>"
                        + "</Relationships></Item></Result>";
                case ("qry_QueryDefinition", "get"):
                    return "<Result>" + QueryDefinition(recursive: false) + "</Result>";
                case ("qry_QueryDefinition", "qry_ExecuteQueryDefinition"):
                    return _executeResult;
                // Each added node's id encodes its start query item, so tests can tell which node
                // is which.
                case ("gn_GraphViewNode", "add"):
                    return $"<Result><Item type='gn_GraphViewNode' id='N-{item["start_query_item_id"].InnerText}'/></Result>";
                // The discard pattern catches every other add. It sits after the node case so that
                // case is matched first.
                case (_, "add"):
                    return $"<Result><Item type='{key.Item1}' id='NEW'/></Result>";
                default:
                    return string.Format(Fault, "No items of type " + key.Item1 + " found.");
            }
        }

        /// <summary>
        /// Only the overload that takes a query definition works: it records the item it was given
        /// and returns an empty list. Every other member throws.
        /// </summary>
        private sealed class DataAccessLayer : IDataAccessLayer
        {
            public Item Query { get; private set; }
            public IReadOnlyCollection<Item> GetItems(string itemType, string idList, IEnumerable<string> properties, IEnumerable<string> relationships) => throw new NotSupportedException();
            public IReadOnlyCollection<Item> GetItems(Item queryDefinitionItem)
            {
                Query = queryDefinitionItem;
                return Array.Empty<Item>();
            }

            public IReadOnlyCollection<string> GetItemTypeRelationships(string itemType) => throw new NotSupportedException();
            public Dictionary<string, string> GetItemTypeProperties(string itemType) => throw new NotSupportedException();
            public Item GetValidGraphViewDefinitions(string itemType) => throw new NotSupportedException();
            public string GetGraphViewNodeCardId(string graphViewDefinitionId, string itemTypeId) => throw new NotSupportedException();
        }

        /// <summary>
        /// Stored methods named by their names; the default graph builders compile to the
        /// program's own builder classes.
        /// </summary>
        private sealed class Methods : IServerMethodTypeCompiler, ICacheMethod
        {
            /// <summary>
            /// A method's id is its own name, so DoCompile receives the Method name.
            /// </summary>
            public string GetMethodIdByName(string methodName) => methodName;
            public CacheMethodInfo GetMethodInfo(string methodId) => throw new NotSupportedException();

            /// <summary>
            /// Only the two default builders compile, to their builder classes; any other id
            /// throws.
            /// </summary>
            public Type DoCompile(string methodId) => methodId switch
            {
                "gn_DefaultNodePropertiesBuilder" => typeof(DefaultNodePropertiesBuilder),
                "gn_DefaultNodeKeyBuilder" => typeof(DefaultNodeKeyBuilder),
                _ => throw new InvalidOperationException("No method " + methodId),
            };
        }


        /// <summary>
        /// Finds an item type by id or by name, depending on criteria. GetItemType throws with the
        /// criteria as the message when nothing matches, and doCacheNullValue is ignored.
        /// </summary>
        private sealed class ItemTypes : ICacheItemType
        {
            private readonly ItemTypeInfo[] _itemTypes;
            public ItemTypes(params ItemTypeInfo[] itemTypes) => _itemTypes = itemTypes;
            public ItemTypeInfo GetItemType(XmlElement item) => throw new NotSupportedException();
            public ItemTypeInfo GetItemType(CriteriaType criteriaType, string criteria) => TryGetItemType(criteriaType, criteria) ?? throw new InvalidOperationException(criteria);
            public ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria) =>
                _itemTypes.FirstOrDefault(t => (criteriaType == CriteriaType.Id ? t.Id : t.Name) == criteria);
            public ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria, bool doCacheNullValue) => TryGetItemType(criteriaType, criteria);
            public string GetItemTypeId(string name) => TryGetItemType(CriteriaType.Name, name)?.Id;
        }

        private sealed class Properties : ICacheProperties
        {
            private readonly PropertyInfo[] _properties;
            public Properties(params PropertyInfo[] properties) => _properties = properties;
            public PropertiesList GetPropertiesList(string sourceId) => throw new NotSupportedException();
            public PropertyInfo GetPropertyInfoById(string sourceId, string propId) => throw new NotSupportedException();
            /// <summary>
            /// Matches on the property name alone; sourceId is ignored, and an unknown name gives
            /// null.
            /// </summary>
            public PropertyInfo GetPropertyInfo(string sourceId, string propName) => _properties.FirstOrDefault(p => p.Name == propName);
            public PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName, string languageCode) => throw new NotSupportedException();
        }
    }
}
