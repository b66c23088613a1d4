using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aras.Server.Core;
using Backend.Tests.ArasServerCore;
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
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";

        /// <summary>The persistent family "Part uses Part" in the given state: from a part (P) through its BOM lines (B) to the parts they point at (C); the wheel uses the axle and the hub.</summary>
        private static InnovatorServerHost ServerWithFamily(string state = "Active")
        {
            var server = QueryBuilderTests.ServerWithParts();
            GetItemTests.Insert(server, "PART", ("ID", Bolt), ("CONFIG_ID", Bolt), ("ITEM_NUMBER", "P-400"), ("NAME", "Bolt"), ("KEYED_NAME", "P-400"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            GetItemTests.Insert(server, "QRY_QUERYDEFINITION", ("ID", Definition), ("CONFIG_ID", Definition), ("NAME", "Part uses Part"), ("IS_CURRENT", "1"), ("PERMISSION_ID", SystemPermission));
            foreach (var (id, refId, itemType) in new[] { ("1", "P", QueryBuilderTests.Part), ("2", "B", QueryBuilderTests.PartBom), ("3", "C", QueryBuilderTests.Part) })
            {
                GetItemTests.Insert(server, "QRY_QUERYITEM", ("ID", "C000000000000000000000000000000" + id), ("SOURCE_ID", Definition), ("REF_ID", refId), ("ALIAS", refId), ("ITEM_TYPE", itemType), ("PERMISSION_ID", SystemPermission));
            }

            foreach (var (id, refId, parent, child, filter) in new[]
            {
                ("9", "S", "", "P", ""),
                ("4", "R1", "P", "B", "<condition><eq><property name='id' query_items_xpath=\"../Item[ref_id='P']\"/><property name='source_id'/></eq></condition>"),
                ("5", "R2", "B", "C", "<condition><eq><property name='related_id' query_items_xpath=\"../Item[ref_id='B']\"/><property name='id'/></eq></condition>"),
            })
            {
                GetItemTests.Insert(server, "QRY_QUERYREFERENCE", ("ID", "C000000000000000000000000000000" + id), ("SOURCE_ID", Definition), ("REF_ID", refId), ("PARENT_REF_ID", parent), ("CHILD_REF_ID", child), ("FILTER_XML", filter), ("PERMISSION_ID", SystemPermission));
            }

            GetItemTests.Insert(server, "LIFE_CYCLE_STATE", ("ID", "C0000000000000000000000000000006"), ("NAME", state), ("KEYED_NAME", state));
            GetItemTests.Insert(server, "DR_RELATIONSHIP", ("ID", Relationship), ("NAME", "Part uses Part"), ("DEPARTURE_ITEMTYPE_ID", QueryBuilderTests.Part), ("DESTINATION_ITEMTYPE_ID", QueryBuilderTests.Part));
            GetItemTests.Insert(server, "DR_RELATIONSHIPFAMILY", ("ID", Family), ("NAME", "Part uses Part"), ("QUERY_DEFINITION_ID", Definition), ("DRS_PERSISTENT_TYPE", "Persistent"), ("CURRENT_STATE", "C0000000000000000000000000000006"), ("STATE", state), ("MODIFIED_ON", "2026-01-01 00:00:00"));
            GetItemTests.Insert(server, "DR_FAMILYELEMENT", ("ID", "C0000000000000000000000000000007"), ("SOURCE_ID", Family), ("DR_RELATIONSHIP_ID", Relationship));
            GetItemTests.Insert(server, "DR_FAMILYELEMENT_QRY_QUERYITEM", ("ID", "C0000000000000000000000000000008"), ("SOURCE_ID", "C0000000000000000000000000000007"), ("RELATED_ID", "C0000000000000000000000000000003"), ("PARENT_QUERY_REFERENCE_REF_ID", "R2"));

            // What the family's activation derived from the wheel's BOM.
            foreach (var (id, destination) in new[] { ("1", QueryBuilderTests.Axle), ("2", QueryBuilderTests.Hub) })
            {
                GetItemTests.Insert(server, "UNIDR_RELATIONSHIP", ("ID", "E000000000000000000000000000001" + id), ("DR_RELATIONSHIP_ID", Relationship), ("DEPARTURE_ID", QueryBuilderTests.Wheel), ("DESTINATION_ID", destination));
            }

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
            using var server = ServerWithFamily();

            var added = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='Part BOM' action='add' id='B0000000000000000000000000000003'><source_id>{QueryBuilderTests.Wheel}</source_id><related_id>{Bolt}</related_id><quantity>8</quantity></Item></AML>");
            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { QueryBuilderTests.Axle, QueryBuilderTests.Hub, Bolt }.OrderBy(id => id), Destinations(server, QueryBuilderTests.Wheel));

            var deleted = await server.SendSoapAsync("ApplyAML", "<AML><Item type='Part BOM' action='delete' id='B0000000000000000000000000000001'/></AML>");
            Assert.Null(deleted.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { QueryBuilderTests.Hub, Bolt }.OrderBy(id => id), Destinations(server, QueryBuilderTests.Wheel));
        }

        [Fact]
        public async Task APersistingFamily_RefusesChangesToTheItemsItIsDerivedFrom()
        {
            using var server = ServerWithFamily("Persisting");

            var reply = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='Part BOM' action='add'><source_id>{QueryBuilderTests.Wheel}</source_id><related_id>{Bolt}</related_id></Item></AML>");

            Assert.Contains("Persisting state", reply.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { QueryBuilderTests.Axle, QueryBuilderTests.Hub }, Destinations(server, QueryBuilderTests.Wheel));
        }
    }
}
