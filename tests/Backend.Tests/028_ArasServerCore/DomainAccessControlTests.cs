using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.DerivedRelationships;
using Backend.Tests.QueryBuilder;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    /// <summary>Domain access control: the permissions a domain definition gives the destinations of its family's derived relationships.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class DomainAccessControlTests
    {
        private const string Administrators = "735ABAD9FCA8F0EACF031C4FA2B3E9C5";
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string Document = "A1644B3F07333D70E6B91A2101AC3C61";
        private const string Private = "C0000000000000000000000000000028";
        private const string Readable = "C0000000000000000000000000000029";
        private const string Definition = "C0000000000000000000000000000030";
        private const string Relationship = "C0000000000000000000000000000031";
        private const string Family = "C0000000000000000000000000000032";
        private const string Domain = "C0000000000000000000000000000033";

        private static string[] Numbers(XmlDocument reply) => reply.SelectNodes("//Result/Item/item_number").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(n => n).ToArray();

        private static Task<XmlElement> Apply(InnovatorServerHost server, string aml) => DerivedRelationshipsTests.Apply(server, aml);

        /// <summary>A server where jane (no administrator) signs in, with the permissions Private (the administrators') and Readable (World may get).</summary>
        private static async Task<InnovatorServerHost> Server()
        {
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.ConcurrentUser");
            });
            await SignInTests.AddJane(server);
            await Apply(server, $"<Item type='Permission' action='add' id='{Private}'><name>Private</name><Relationships><Item type='Access' action='add'><related_id>{Administrators}</related_id><can_get>1</can_get><can_update>1</can_update></Item></Relationships></Item>"
                + $"<Item type='Permission' action='add' id='{Readable}'><name>Readable</name><Relationships><Item type='Access' action='add'><related_id>{World}</related_id><can_get>1</can_get></Item></Relationships></Item>");
            return server;
        }

        /// <summary>A domain definition of the family whose relationship gives the destinations of a departure of the permission Private the permission Readable.</summary>
        private static Task AddDomain(InnovatorServerHost server, string family, string relationship)
        {
            string condition = SecurityElement.Escape($"<condition><eq><property name='permission_id'/><constant>{Private}</constant></eq></condition>");
            return Apply(server, $"<Item type='dac_DomainDefinition' action='add' id='{Domain}'><name>Described parts</name><dr_relationshipfamily_id>{family}</dr_relationshipfamily_id><Relationships>"
                + $"<Item type='dac_SubdomainPolicy' action='add'><name>Described</name><dr_relationship_id>{relationship}</dr_relationship_id><Relationships>"
                + $"<Item type='dac_SubdomainPermission' action='add'><condition_xml>{condition}</condition_xml><subdomain_permission_id>{Readable}</subdomain_permission_id><sort_order>128</sort_order></Item>"
                + "</Relationships></Item></Relationships></Item>");
        }

        private static async Task<string[]> PartsJaneGets(InnovatorServerHost server) =>
            Numbers(await server.SendSoapAsync("ApplyAML", "<AML><Item type='Part' action='get' select='item_number'/></AML>", "jane"));

        /// <summary>
        /// Documents and parts are the administrators' only; the active, non-persistent family "Document describes Part"
        /// leads from a document to the parts of its number. A domain definition of the family gives the parts a document
        /// of the administrators' permission describes the permission World may read. Promoted to Active it compiles that
        /// subdomain permission, and jane (no administrator) gets the part the document describes, where before she got no part.
        /// </summary>
        [Fact]
        public async Task ADomainDefinitionPromotedToActive_CompilesItsSubdomainPermissions_AndANonAdministratorsGetAnswersByThem()
        {
            using var server = await Server();
            await Apply(server, $"<Item type='Document' action='add'><item_number>P-200</item_number><permission_id>{Private}</permission_id></Item>"
                + $"<Item type='Part' action='add'><item_number>P-200</item_number><permission_id>{Private}</permission_id></Item>"
                + $"<Item type='Part' action='add'><item_number>P-400</item_number><permission_id>{Private}</permission_id></Item>");
            await Apply(server, $"<Item type='qry_QueryDefinition' action='add' id='{Definition}'><name>Document describes Part</name><Relationships>"
                + (QueryBuilderTests.QueryItem("D", "Document", Document, "", "item_number") + QueryBuilderTests.QueryItem("P", "Part", QueryBuilderTests.Part, "", "item_number")
                    + QueryBuilderTests.QueryReference("S", "", "D", "")
                    + QueryBuilderTests.QueryReference("R", "D", "P", "<condition><eq><property name='item_number' query_items_xpath=\"../Item[ref_id='D']\"/><property name='item_number'/></eq></condition>"))
                    .Replace("<Item type=", "<Item action='add' type=")
                + $"</Relationships></Item><Item type='dr_Relationship' action='add' id='{Relationship}'><name>Document describes Part</name><departure_itemtype_id>{Document}</departure_itemtype_id>"
                + $"<destination_itemtype_id>{QueryBuilderTests.Part}</destination_itemtype_id></Item>");
            var part = await Apply(server, $"<Item type='qry_QueryItem' action='get' select='id'><source_id>{Definition}</source_id><ref_id>P</ref_id></Item>");
            await Apply(server, $"<Item type='dr_RelationshipFamily' action='add' id='{Family}'><name>Document describes Part</name><query_definition_id>{Definition}</query_definition_id>"
                + $"<drs_persistent_type>Non-Persistent</drs_persistent_type><Relationships><Item type='dr_FamilyElement' action='add'><dr_relationship_id>{Relationship}</dr_relationship_id><Relationships>"
                + $"<Item type='dr_FamilyElement qry_QueryItem' action='add'><related_id>{part.GetAttribute("id")}</related_id><parent_query_reference_ref_id>R</parent_query_reference_ref_id></Item></Relationships></Item></Relationships></Item>");
            await DerivedRelationshipsTests.Promote(server, "dr_RelationshipFamily", Family, "Persisting");
            await AddDomain(server, Family, Relationship);
            var before = await PartsJaneGets(server);

            var promoted = await DerivedRelationshipsTests.Promote(server, "dac_DomainDefinition", Domain, "Active");
            var compiled = await Apply(server, "<Item type='dac_SubdomainPermCompiled' action='get' select='departure_permission_id,subdomain_permission_id'/>");
            var after = await PartsJaneGets(server);

            Assert.Equal("Active", await DerivedRelationshipsTests.State(server, "dr_RelationshipFamily", Family));
            Assert.Null(promoted.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal((Private, Readable), (compiled.SelectSingleNode("departure_permission_id")?.InnerText, compiled.SelectSingleNode("subdomain_permission_id")?.InnerText));
            Assert.Empty(before);
            Assert.Equal(new[] { "P-200" }, after);
        }

        /// <summary>
        /// Over the persistent family "Part uses Part", whose derived relationships are kept in rows joined to the
        /// departures of unidr_Departure (the view of its sources' rows), jane gets the part that a part of the
        /// permission Private uses once the domain definition is Active, and not the part that none uses.
        /// </summary>
        [Fact]
        public async Task OverAPersistentFamily_ANonAdministratorGetsTheDestinationsOfItsStoredRelationships()
        {
            using var server = await Server();
            await DerivedRelationshipsTests.AddFamily(server);
            await DerivedRelationshipsTests.Promote(server, "dr_RelationshipFamily", DerivedRelationshipsTests.Family, "Persisting");
            await Apply(server, $"<Item type='Part' action='add'><item_number>P-100</item_number><permission_id>{Private}</permission_id><Relationships><Item type='Part BOM' action='add'>"
                + $"<related_id><Item type='Part' action='add'><item_number>P-200</item_number><permission_id>{Private}</permission_id></Item></related_id></Item></Relationships></Item>"
                + $"<Item type='Part' action='add'><item_number>P-300</item_number><permission_id>{Private}</permission_id></Item>");
            await AddDomain(server, DerivedRelationshipsTests.Family, DerivedRelationshipsTests.Relationship);
            var before = await PartsJaneGets(server);

            var promoted = await DerivedRelationshipsTests.Promote(server, "dac_DomainDefinition", Domain, "Active");
            var after = await PartsJaneGets(server);

            Assert.Null(promoted.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Empty(before);
            Assert.Equal(new[] { "P-200" }, after);
        }
    }
}
