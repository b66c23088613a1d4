using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Aras.Server.Core;
using Backend.Tests.QueryBuilder;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.DerivedRelationships
{
    /// <summary>A persistent family of derived relationships, kept by the server as the items it is derived from change.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class DerivedRelationshipsTests
    {
        private const string Family = "F0000000000000000000000000000001";
        private const string Definition = "D0000000000000000000000000000001";
        private const string Relationship = "E0000000000000000000000000000001";
        private const string Bolt = "A0000000000000000000000000000004";

        private static async Task<XmlElement> Apply(InnovatorServerHost server, string aml)
        {
            var reply = await server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            return (XmlElement)reply.SelectSingleNode("//Result/Item");
        }

        /// <summary>
        /// The persistent family "Part uses Part", made through AML in the given state (Active is the
        /// shipped one): from a part (P) through its BOM lines (B) to the parts they point at (C); the
        /// wheel's BOM holds the axle and the hub.
        /// </summary>
        private static async Task<InnovatorServerHost> ServerWithFamily(string state = "Active")
        {
            var server = QueryBuilderTests.ServerWithParts();
            await Apply(server, $"<Item type='Part' action='add' id='{Bolt}'><item_number>P-400</item_number><name>Bolt</name></Item>"
                + $"<Item type='qry_QueryDefinition' action='add' id='{Definition}'><name>Part uses Part</name><Relationships>{QueryBuilderTests.AddedBomDefinition()}</Relationships></Item>"
                + $"<Item type='DR_Relationship' action='add' id='{Relationship}'><name>Part uses Part</name><departure_itemtype_id>{QueryBuilderTests.Part}</departure_itemtype_id><destination_itemtype_id>{QueryBuilderTests.Part}</destination_itemtype_id></Item>");
            if (state != "Active")
            {
                await Apply(server, $"<Item type='Life Cycle Map' action='add'><name>Families</name><Relationships><Item type='Life Cycle State' action='add'><name>{state}</name></Item></Relationships></Item>");
            }

            var lifeCycleState = await Apply(server, $"<Item type='Life Cycle State' action='get' select='id'><name>{state}</name></Item>");
            var child = await Apply(server, $"<Item type='qry_QueryItem' action='get' select='id'><source_id>{Definition}</source_id><ref_id>C</ref_id></Item>");
            await Apply(server, $"<Item type='DR_RelationshipFamily' action='add' id='{Family}'><name>Part uses Part</name><query_definition_id>{Definition}</query_definition_id><drs_persistent_type>Persistent</drs_persistent_type>"
                + $"<current_state>{lifeCycleState.GetAttribute("id")}</current_state><Relationships><Item type='DR_FamilyElement' action='add'><dr_relationship_id>{Relationship}</dr_relationship_id><Relationships>"
                + $"<Item type='dr_FamilyElement qry_QueryItem' action='add'><related_id>{child.GetAttribute("id")}</related_id><parent_query_reference_ref_id>R2</parent_query_reference_ref_id></Item></Relationships></Item></Relationships></Item>");
            return server;
        }

        private static List<string> Destinations(InnovatorServerHost server, string departureId)
        {
            var parameters = new InnovatorDBCommandParameterCollection { { "@departure", InnovatorDataType.Id, departureId }, { "@relationship", InnovatorDataType.Id, Relationship } };
            var rows = server.Database.ExecuteSelectCommand("SELECT DESTINATION_ID FROM innovator.UNIDR_RELATIONSHIP WHERE DEPARTURE_ID = @departure AND DR_RELATIONSHIP_ID = @relationship", parameters);
            var destinations = new List<string>();
            for (; !rows.Eof; rows.MoveNext())
            {
                destinations.Add(((string)rows["DESTINATION_ID"]).Trim());
            }

            destinations.Sort();
            return destinations;
        }

        [Fact]
        public async Task AnActiveFamily_KeepsItsDerivedRelationships_AsTheItemsTheyAreDerivedFromChange()
        {
            using var server = await ServerWithFamily();

            await Apply(server, $"<Item type='Part BOM' action='add' id='B0000000000000000000000000000003'><source_id>{QueryBuilderTests.Wheel}</source_id><related_id>{Bolt}</related_id><quantity>8</quantity></Item>");
            var added = Destinations(server, QueryBuilderTests.Wheel);
            await Apply(server, "<Item type='Part BOM' action='delete' id='B0000000000000000000000000000003'/>");

            Assert.Equal(new[] { Bolt }, added);
            Assert.Empty(Destinations(server, QueryBuilderTests.Wheel));
        }

        [Fact]
        public async Task APersistingFamily_RefusesChangesToTheItemsItIsDerivedFrom()
        {
            using var server = await ServerWithFamily("Persisting");

            var reply = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='Part BOM' action='add'><source_id>{QueryBuilderTests.Wheel}</source_id><related_id>{Bolt}</related_id></Item></AML>");

            Assert.Contains("Persisting state", reply.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Empty(Destinations(server, QueryBuilderTests.Wheel));
        }
    }
}
