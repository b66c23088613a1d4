/*
 * Integration tests that send AML to an in-process server host and check that a persistent
 * derived-relationship family moves through its life cycle and that the server keeps its derived
 * rows in step with the source items. Each test builds its own host, creates the family with
 * AddFamily, promotes it with Promote, and then checks the state from State, the faults in the
 * replies, and the rows that Destinations reads straight from the database. The xUnit collection
 * attribute keeps these tests from running in parallel with other tests in that collection. Apply,
 * AddFamily, Promote and State are internal static, so other test classes can reuse them.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Aras.Server.Core;
using Backend.Tests.AgentService;
using Backend.Tests.QueryBuilder;
using Backend.Tests.Support;
using Backend.Tests.Watermarking;
using Xunit;

namespace Backend.Tests.DerivedRelationships
{
    /// <summary>A persistent family of derived relationships, activated through its life cycle and kept by the server as the items it is derived from change.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class DerivedRelationshipsTests
    {
        /// <summary>
        /// Fixed ids give the added items known keys, so later AML and the database query can refer
        /// to them without reading them back from a reply.
        /// </summary>
        internal const string Family = "F0000000000000000000000000000001";
        private const string Definition = "D0000000000000000000000000000001";
        internal const string Relationship = "E0000000000000000000000000000001";
        private const string Bolt = "A0000000000000000000000000000004";
        /// <summary>
        /// Used as the item type id of Document in the implementation query, and expected back as
        /// the relationship's departure item type.
        /// </summary>
        private const string Document = "A1644B3F07333D70E6B91A2101AC3C61";

        /// <summary>
        /// Wraps the fragments in one AML envelope, so several Items go in a single call. It fails
        /// the test at once on any SOAP fault and returns only the first Item of the Result, or
        /// null when there is none.
        /// </summary>
        internal static async Task<XmlElement> Apply(InnovatorServerHost server, string aml)
        {
            var reply = await server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            return (XmlElement)reply.SelectSingleNode("//Result/Item");
        }

        /// <summary>
        /// The persistent family "Part uses Part", made through AML (it starts Preliminary): from a part (P) through its BOM
        /// lines (B) to the parts they point at (C).
        /// </summary>
        internal static async Task AddFamily(InnovatorServerHost server, string partFilter = "")
        {
            // The query definition and the derived relationship go in one request. The
            // relationship runs from Part to Part, and the definition's BOM relationships create
            // the query items that the next lookup needs.
            await Apply(server, $"<Item type='qry_QueryDefinition' action='add' id='{Definition}'><name>Part uses Part</name><Relationships>{QueryBuilderTests.AddedBomDefinition(partFilter)}</Relationships></Item>"
                + $"<Item type='dr_Relationship' action='add' id='{Relationship}'><name>Part uses Part</name><departure_itemtype_id>{QueryBuilderTests.Part}</departure_itemtype_id><destination_itemtype_id>{QueryBuilderTests.Part}</destination_itemtype_id></Item>");
            // The family element must point at query item C by its generated id, so that id is
            // read back here.
            var child = await Apply(server, $"<Item type='qry_QueryItem' action='get' select='id'><source_id>{Definition}</source_id><ref_id>C</ref_id></Item>");
            // The family points at the definition, and its element links the dr_Relationship to
            // query item C, with R2 as its parent query reference.
            await Apply(server, $"<Item type='dr_RelationshipFamily' action='add' id='{Family}'><name>Part uses Part</name><query_definition_id>{Definition}</query_definition_id><drs_persistent_type>Persistent</drs_persistent_type>"
                + $"<Relationships><Item type='dr_FamilyElement' action='add'><dr_relationship_id>{Relationship}</dr_relationship_id><Relationships>"
                + $"<Item type='dr_FamilyElement qry_QueryItem' action='add'><related_id>{child.GetAttribute("id")}</related_id><parent_query_reference_ref_id>R2</parent_query_reference_ref_id></Item></Relationships></Item></Relationships></Item>");
        }

        /// <summary>
        /// Returns the raw reply without asserting, so tests can inspect the fault of a refused
        /// promotion.
        /// </summary>
        internal static Task<XmlDocument> Promote(InnovatorServerHost server, string type, string id, string state) =>
            server.SendSoapAsync("ApplyAML", $"<AML><Item type='{type}' action='promoteItem' id='{id}'><state>{state}</state></Item></AML>");

        /// <summary>
        /// Yields null when the reply has no state element.
        /// </summary>
        internal static async Task<string> State(InnovatorServerHost server, string type, string id) =>
            (await Apply(server, $"<Item type='{type}' action='get' id='{id}' select='state'/>")).SelectSingleNode("state")?.InnerText;

        /// <summary>
        /// Reads the derived rows for one departure item and this test's relationship from the
        /// UNIDR_RELATIONSHIP table, bypassing AML so the check sees exactly what was stored.
        /// </summary>
        private static List<string> Destinations(InnovatorServerHost server, string departureId)
        {
            var parameters = new InnovatorDBCommandParameterCollection { { "@departure", InnovatorDataType.Id, departureId }, { "@relationship", InnovatorDataType.Id, Relationship } };
            var rows = server.Database.ExecuteSelectCommand("SELECT DESTINATION_ID FROM innovator.UNIDR_RELATIONSHIP WHERE DEPARTURE_ID = @departure AND DR_RELATIONSHIP_ID = @relationship", parameters);
            var destinations = new List<string>();
            // The record set is walked until Eof, and an empty set gives an empty list.
            for (; !rows.Eof; rows.MoveNext())
            {
                // Trim strips any padding from the stored id, so it compares equal to the
                // 32-character constants.
                destinations.Add(((string)rows["DESTINATION_ID"]).Trim());
            }

            // Sorting makes the comparison with expected arrays independent of row order. The Axle
            // and Hub expectation is written in sorted order.
            destinations.Sort();
            return destinations;
        }

        /// <summary>
        /// Promoted to Persisting through its life cycle, the family queues a conversion task of its departure items,
        /// which the agent service runs at the server: the derived relationships of the parts that were there before
        /// are generated and the family goes Active; from Active, an administrator's promotion to Persisting is refused.
        /// </summary>
        [Fact]
        public async Task AFamilyPromotedToPersisting_IsActivatedThroughTheAgentsConversionTask_WithTheRelationshipsOfTheItemsBefore()
        {
            // The same free loopback URL goes to the converter server's configuration and to the
            // agent, so the conversion task and the agent meet.
            string agentUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var converterServer = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agentUrl });
            var server = converterServer.Server;
            await Apply(server, $"<Item type='Part' action='add' id='{QueryBuilderTests.Wheel}'><item_number>P-100</item_number><name>Wheel</name><Relationships>"
                + $"<Item type='Part BOM' action='add'><quantity>4</quantity><related_id><Item type='Part' action='add' id='{QueryBuilderTests.Axle}'><item_number>P-200</item_number><name>Axle</name></Item></related_id></Item>"
                + $"<Item type='Part BOM' action='add'><quantity>2</quantity><related_id><Item type='Part' action='add' id='{QueryBuilderTests.Hub}'><item_number>P-300</item_number><name>Hub</name></Item></related_id></Item>"
                + "</Relationships></Item>");
            await AddFamily(server);
            using var agent = AgentServiceTests.BuildAgent(server.Client.BaseAddress + "InnovatorServer.aspx", conversionCycles: "<cycle DB='Backend' User='admin' Interval='600000' MaxBatch='1'/>",
                agentUrl: agentUrl, certificate: server.SigningCertificate);
            await agent.StartAsync();

            // Parts already exist, so the promotion queues a conversion task instead of going
            // Active at once. Its reply is kept to assert that there is no fault.
            var persisting = await Promote(server, "dr_RelationshipFamily", Family, "Persisting");
            string state = null;
            // Polls up to 300 times at 200 ms, about 60 seconds, and stops as soon as the family
            // reads Active.
            for (int i = 0; i < 300 && state != "Active"; i++)
            {
                await Task.Delay(200);
                state = await State(server, "dr_RelationshipFamily", Family);
            }
            // A second promotion from Active is expected to be refused, with the state left Active
            // as the final assertion checks.
            var refused = await Promote(server, "dr_RelationshipFamily", Family, "Persisting");
            // The agent is stopped before the assertions, so it is not left running if one of them
            // fails.
            await agent.StopAsync();

            Assert.Null(persisting.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("Active", state);
            // Wheel's two BOM lines, to Axle and Hub, must have produced exactly two derived rows.
            Assert.Equal(new[] { QueryBuilderTests.Axle, QueryBuilderTests.Hub }, Destinations(server, QueryBuilderTests.Wheel));
            Assert.Contains("can be promoted only to the state Active or Persisting", refused.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("Active", await State(server, "dr_RelationshipFamily", Family));
        }

        /// <summary>A family without departure items goes Active at once, and then keeps the derived relationships of the items as they change.</summary>
        [Fact]
        public async Task AnActiveFamily_KeepsItsDerivedRelationships_AsTheItemsTheyAreDerivedFromChange()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddFamily(server);
            // No parts exist yet, so there are no departure items to convert and the family goes
            // Active without an agent.
            await Promote(server, "dr_RelationshipFamily", Family, "Persisting");
            string state = await State(server, "dr_RelationshipFamily", Family);

            await Apply(server, $"<Item type='Part' action='add' id='{QueryBuilderTests.Wheel}'><item_number>P-100</item_number><name>Wheel</name></Item>"
                + $"<Item type='Part' action='add' id='{Bolt}'><item_number>P-400</item_number><name>Bolt</name></Item>");
            // With the family Active, adding this BOM line must make the server write a
            // Wheel-to-Bolt derived row.
            await Apply(server, $"<Item type='Part BOM' action='add' id='B0000000000000000000000000000003'><source_id>{QueryBuilderTests.Wheel}</source_id><related_id>{Bolt}</related_id><quantity>8</quantity></Item>");
            var added = Destinations(server, QueryBuilderTests.Wheel);
            // Deleting the same BOM line must remove that row again, which the final assertion
            // checks.
            await Apply(server, "<Item type='Part BOM' action='delete' id='B0000000000000000000000000000003'/>");

            Assert.Equal("Active", state);
            Assert.Equal(new[] { Bolt }, added);
            Assert.Empty(Destinations(server, QueryBuilderTests.Wheel));
        }

        /// <summary>A derived relationship saved with only its implementation query (documents to the parts of their number) takes its departure and destination item types from it.</summary>
        [Fact]
        public async Task ADerivedRelationshipSavedWithAnImplementationQuery_GetsItsDepartureAndDestinationTypes()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // D selects documents and P selects parts. S joins the root to D, and R joins D to the
            // parts whose item_number equals the document's.
            string query = "<Item type='qry_QueryDefinition'><Relationships>" + QueryBuilderTests.QueryItem("D", "Document", Document, "", "item_number")
                + QueryBuilderTests.QueryItem("P", "Part", QueryBuilderTests.Part, "", "item_number") + QueryBuilderTests.QueryReference("S", "", "D", "")
                + QueryBuilderTests.QueryReference("R", "D", "P", "<condition><eq><property name='item_number' query_items_xpath=\"../Item[ref_id='D']\"/><property name='item_number'/></eq></condition>") + "</Relationships></Item>";

            // The query is stored as escaped text, and no departure or destination type is given.
            // The server must derive both from the query's items.
            await Apply(server, $"<Item type='dr_Relationship' action='add' id='{Relationship}'><name>Document describes Part</name><implementation_query>{SecurityElement.Escape(query)}</implementation_query></Item>");
            var saved = await Apply(server, $"<Item type='dr_Relationship' action='get' id='{Relationship}' select='departure_itemtype_id,destination_itemtype_id'/>");

            Assert.Equal(Document, saved.SelectSingleNode("departure_itemtype_id")?.InnerText);
            Assert.Equal(QueryBuilderTests.Part, saved.SelectSingleNode("destination_itemtype_id")?.InnerText);
        }

        /// <summary>A family whose query definition counts the parts' BOM lines is refused at its promotion and stays Preliminary.</summary>
        [Fact]
        public async Task AFamilyWithAnUnsupportedCondition_IsRefusedAtItsPromotion()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The filter counts the R1 BOM lines and compares the count with zero, and a condition
            // of this kind is expected to be rejected at promotion.
            await AddFamily(server, "<condition><gt><count><query_reference_path>R1</query_reference_path></count><constant>0</constant></gt></condition>");

            var refused = await Promote(server, "dr_RelationshipFamily", Family, "Persisting");

            Assert.Contains("holds a condition that is not supported", refused.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("Preliminary", await State(server, "dr_RelationshipFamily", Family));
        }

        /// <summary>A conversion task whose user data names no family: its generation fails, and the task's method answers that fault, not an empty result.</summary>
        [Fact]
        public async Task AConversionTaskWhoseGenerationFails_AnswersTheFault()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The task is added directly rather than queued by a promotion, so its user data can
            // be chosen freely.
            var task = await Apply(server, "<Item type='ConversionTask' action='add'><rule_id>56FBFE9272D34D50BD8811AEB7F5B76C</rule_id><status>NotStarted</status></Item>");
            // The user data lists a departure id but gives the family Item no id, which makes the
            // generation fail.
            string userData = SecurityElement.Escape($"<AML><Item type='dr_RelationshipFamily'><departure_ids>{QueryBuilderTests.Wheel}</departure_ids></Item></AML>");

            // Calls the conversion method as an action on the task, as the agent would, and keeps
            // the raw reply to read its fault.
            var reply = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='ConversionTask' action='dr_ConversionTaskOnConvert' id='{task.GetAttribute("id")}'><user_data>{userData}</user_data></Item></AML>");

            Assert.Equal("The item has no id.", reply.SelectSingleNode("//faultstring")?.InnerText);
        }

        /// <summary>
        /// Parts exist and no agent runs, so after promotion the family stays Persisting. While it
        /// is in that state, an edit to a source item must be refused and must leave no derived
        /// row.
        /// </summary>
        [Fact]
        public async Task APersistingFamily_RefusesChangesToTheItemsItIsDerivedFrom()
        {
            using var server = QueryBuilderTests.ServerWithParts();
            await Apply(server, $"<Item type='Part' action='add' id='{Bolt}'><item_number>P-400</item_number><name>Bolt</name></Item>");
            await AddFamily(server);
            await Promote(server, "dr_RelationshipFamily", Family, "Persisting");

            // SendSoapAsync is used instead of Apply because a fault is expected and Apply would
            // fail the test on it.
            var reply = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='Part BOM' action='add'><source_id>{QueryBuilderTests.Wheel}</source_id><related_id>{Bolt}</related_id></Item></AML>");

            Assert.Equal("Persisting", await State(server, "dr_RelationshipFamily", Family));
            Assert.Contains("Persisting state", reply.SelectSingleNode("//faultstring")?.InnerText);
            // The refused BOM line must not have produced a derived row for Wheel.
            Assert.Empty(Destinations(server, QueryBuilderTests.Wheel));
        }
    }
}
