/*
 * Exercises Item behaviour entirely in memory. NoServer supplies a user and a database, and throws
 * on any call that would reach a server, so every assertion here rests on local AML handling.
 * Result wraps a body in a SOAP envelope and loads it, imitating a server reply. The tests cover
 * language-aware properties, property items and conditions, relationship filtering and removal,
 * collection indexing and XPath, how faults are classified, and the names and header values for
 * the protocol types.
 */
using System.Xml;
using Aras.IOM;
using Aras.IOM.OAuth;
using Xunit;

namespace Backend.Tests.ArasIOM
{
    public class ItemTests
    {
        /// <summary>
        /// CallAction and getFileUrl throw NotSupportedException, so a test that accidentally
        /// contacts a server fails immediately.
        /// </summary>
        private sealed class NoServer : IServerConnection
        {
            public void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom) => throw new System.NotSupportedException();
            public string getUserID() => "U1";
            public string GetDatabaseName() => "Main";
            public string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType) => throw new System.NotSupportedException();
        }

        /// <summary>
        /// One shared Innovator is used throughout. Each test still creates its own items, so no
        /// state carries over between tests.
        /// </summary>
        private static readonly Innovator Inn = new Innovator(new NoServer());

        private static Item Result(string body)
        {
            var item = Inn.newItem();
            // The whole envelope is loaded, the same shape a server reply has.
            item.loadAML("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>" + body + "</SOAP-ENV:Body></SOAP-ENV:Envelope>");
            return item;
        }

        [Fact]
        public void Properties_DefaultLanguageAndItemValues()
        {
            var part = Inn.newItem("Part", "add");
            // The second argument is returned because the property is not set yet.
            Assert.Equal("none", part.getProperty("name", "none"));
            part.setProperty("name", "Bolt");
            part.setProperty("name", "Bolzen", "de");
            // Setting the property again without a language replaces only the default-language
            // value. The "de" value set before it survives.
            part.setProperty("name", "Screw");
            Assert.Equal("Screw", part.getProperty("name", "none"));
            // A null default with language "de" reads back the German value.
            Assert.Equal("Bolzen", part.getProperty("name", null, "de"));
            var owner = Inn.newItem("Identity", "get");
            owner.setID("I1");
            // getProperty then yields the linked item's id I1, while getPropertyItem returns the
            // item itself with its type.
            part.setPropertyItem("owned_by_id", owner);
            Assert.Equal("I1", part.getProperty("owned_by_id"));
            Assert.Equal("Identity", part.getPropertyItem("owned_by_id").getType());
            part.setPropertyCondition("name", "like");
            // The condition is kept as a "condition" attribute on the property, not as its value.
            Assert.Equal("like", part.getPropertyAttribute("name", "condition"));
        }

        [Fact]
        public void Relationships_AddFilterRemoveAndRelatedItem()
        {
            var part = Inn.newItem("Part", "edit");
            var bom = Inn.newItem("Part BOM", "add");
            bom.setID("R1");
            var child = Inn.newItem("Part", "get");
            child.setID("C1");
            bom.setPropertyItem("related_id", child);
            part.addRelationship(bom);
            // The second relationship has a different type, which is why the filtered count below
            // is 1 while the total is 2.
            part.addRelationship(Inn.newItem("Part Document", "add"));

            var boms = part.getRelationships("Part BOM");
            Assert.Equal(1, boms.getItemCount());
            // getRelatedItem follows the related_id item set on the BOM row, so it reaches C1.
            Assert.Equal("C1", boms.getItemByIndex(0).getRelatedItem().getID());
            Assert.Equal(2, part.getRelationships().getItemCount());
            // Removal takes an item obtained from getRelationships, and the filtered count drops
            // from 1 to 0.
            part.removeRelationship(boms.getItemByIndex(0));
            Assert.Equal(0, part.getRelationships("Part BOM").getItemCount());
        }

        [Fact]
        public void Collection_CountIndexXPathAppendRemove()
        {
            var result = Result("<Result><Item type=\"Part\" id=\"A\"/><Item type=\"Part\" id=\"B\"/><Item type=\"Doc\" id=\"C\"/></Result>");
            Assert.Equal(3, result.getItemCount());
            Assert.Equal("B", result.getItemByIndex(1).getID());
            // The predicate on XPathResultItem keeps the two Part items A and B and leaves out the
            // Doc item C.
            Assert.Equal(2, result.getItemsByXPath(Item.XPathResultItem + "[@type='Part']").getItemCount());
            // Indexes run from 0 to count - 1, so index 3 of 3 items throws.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => result.getItemByIndex(3));

            result.removeItem(result.getItemByIndex(0));
            // Removing A and appending D gives 3 - 1 + 1 = 3 items, with D at the last index, 2.
            result.appendItem(Result("<Result><Item type=\"Part\" id=\"D\"/></Result>"));
            Assert.Equal(3, result.getItemCount());
            Assert.Equal("D", result.getItemByIndex(2).getID());
            // A result holding a single item still counts as 1.
            Assert.Equal(1, Result("<Result><Item type=\"Part\" id=\"A\"/></Result>").getItemCount());
        }

        [Fact]
        public void Errors_NoItemsFoundIsEmptyOtherFaultsAreNot()
        {
            // A fault with code 0 and a "No items ... found" message is the one fault that is both
            // an error and empty.
            var noItems = Result("<SOAP-ENV:Fault><faultcode>0</faultcode><faultstring>No items of type Part found.</faultstring></SOAP-ENV:Fault>");
            Assert.True(noItems.isError());
            Assert.True(noItems.isEmpty());
            // An error result reports -1 items rather than 0.
            Assert.Equal(-1, noItems.getItemCount());
            Assert.Equal("0", noItems.getErrorCode());
            // An empty Result element is empty but not an error.
            Assert.True(Result("<Result/>").isEmpty());
            Assert.False(Result("<Result/>").isError());
        }

        [Fact]
        public void ProtocolType_NamesStayStandardAndCustom()
        {
            // ToString returns the names Standard and Custom, not the member names WebService and
            // Rest.
            Assert.Equal("Standard", ProtocolType.WebService.ToString());
            Assert.Equal("Custom", ProtocolType.Rest.ToString());
            // protocol_type Custom in the discovery JSON makes ProtocolInfo report status 498 and
            // the custom authorization header checked below.
            var disco = new DiscoveryDocument("{\"token_endpoint\":\"http://127.0.0.1/token\",\"protocol_info\":{\"protocol_type\":\"Custom\"}}");
            Assert.Equal(498, disco.ProtocolInfo.UnauthorizedStatusCode);
            Assert.Equal("X-Aras-Authorization", disco.ProtocolInfo.AuthorizationHeader);
        }
    }
}
