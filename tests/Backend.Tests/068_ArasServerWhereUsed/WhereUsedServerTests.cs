using System;
using System.Linq;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.WhereUsed
{
    /// <summary>
    /// The server with, added as a user adds them: the parts Bolt and Nut, the Nut's BOM holding the
    /// Bolt, the document Spec in the Bolt's documents; the file spec.pdf in the Spec's files.
    /// </summary>
    public sealed class WhereUsedServer : IDisposable
    {
        public const string Bolt = "E0000000000000000000000000000001", Nut = "E0000000000000000000000000000002", Bom = "E0000000000000000000000000000003";
        public const string Spec = "E0000000000000000000000000000004", PartDocument = "E0000000000000000000000000000005", SpecFile = "E0000000000000000000000000000006";

        public WhereUsedServer()
        {
            Server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            Apply("<Item type='Document' action='add' id='" + Spec + "'><item_number>Spec</item_number></Item>");
            Apply("<Item type='Part' action='add' id='" + Bolt + "'><item_number>Bolt</item_number><Relationships>"
                + "<Item type='Part Document' action='add' id='" + PartDocument + "'><related_id>" + Spec + "</related_id></Item></Relationships></Item>");
            Apply("<Item type='Part' action='add' id='" + Nut + "'><item_number>Nut</item_number><Relationships>"
                + "<Item type='Part BOM' action='add' id='" + Bom + "'><related_id>" + Bolt + "</related_id></Item></Relationships></Item>");
            GetItemTests.Insert(Server, "FILE", ("ID", SpecFile), ("KEYED_NAME", "spec.pdf"));
            GetItemTests.Insert(Server, "FILECONTAINERLOCATOR", ("FILE_ID", SpecFile), ("CONTAINER_ID", Spec));
            GetItemTests.Insert(Server, "FILECONTAINERITEMS", ("ID", Spec), ("CONFIG_ID", Spec), ("KEYED_NAME", "Spec"), ("MAJOR_REV", "A"), ("GENERATION", "1"),
                ("ITEMTYPE", ((XmlElement)Apply("<Item type='Document' action='get' id='" + Spec + "' select='id'/>").SelectSingleNode("//Result/Item")).GetAttribute("typeId")));
        }

        public InnovatorServerHost Server { get; }

        public XmlDocument Apply(string aml) => Server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>").GetAwaiter().GetResult();

        public void Dispose() => Server.Dispose();
    }

    /// <summary>Where an item is used, as a user asks it: getItemWhereUsed and getAffectedItems as item actions to the server.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class WhereUsedServerTests(WhereUsedServer server) : IClassFixture<WhereUsedServer>
    {
        private static string[] Items(XmlDocument answer, string path) => answer.SelectNodes(path).Cast<XmlElement>()
            .Select(e => e.GetAttribute("type") + ":" + e.GetAttribute("id") + ":" + e.GetAttribute("keyed_name")).ToArray();

        [Fact]
        public void GetItemWhereUsed_AnswersTheItemWithEveryItemThatReferencesIt()
        {
            var answer = server.Apply("<Item type='Document' action='getItemWhereUsed' id='" + WhereUsedServer.Spec + "'/>");

            Assert.Equal(["Document:" + WhereUsedServer.Spec + ":Document - Spec - A.1"], Items(answer, "//Result/Item"));
            Assert.Equal(["Part:" + WhereUsedServer.Bolt + ":Part - Bolt - A.1"], Items(answer, "//Result/Item/relatedItems/Item"));
        }

        [Fact]
        public void GetItemWhereUsed_OfARelationshipStarsTheSourceThatHoldsIt_AndOfAFileListsItsContainers()
        {
            var ofBom = server.Apply("<Item type='Part BOM' action='getItemWhereUsed' id='" + WhereUsedServer.Bom + "'/>");
            var ofFile = server.Apply("<Item type='File' action='getItemWhereUsed' id='" + WhereUsedServer.SpecFile + "'/>");

            Assert.Equal(["Part:" + WhereUsedServer.Nut + ":Part - * Nut - A.1"], Items(ofBom, "//Result/Item/relatedItems/Item"));
            Assert.Equal(["Document:" + WhereUsedServer.Spec + ":Document - Spec - A.1"], Items(ofFile, "//Result/Item/relatedItems/Item"));
        }

        [Fact]
        public void GetItemWhereUsed_OfAFileInNoContainer_AnswersTheFileAlone()
        {
            var added = server.Apply("<Item type='File' action='add'><filename>notes.txt</filename></Item>");
            var file = ((XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            var keyedName = added.SelectSingleNode("//Result/Item/keyed_name").InnerText;

            var answer = server.Apply("<Item type='File' action='getItemWhereUsed' id='" + file + "'/>");

            Assert.Equal(["File:" + file + ":File - " + keyedName + " - A.1"], Items(answer, "//Result/Item"));
            Assert.Empty(Items(answer, "//Result/Item/relatedItems/Item"));
        }

        [Fact]
        public void GetItemWhereUsed_OfAnItemWithoutId_IsAFault()
        {
            Assert.NotNull(server.Apply("<Item type='Part' action='getItemWhereUsed'/>").SelectSingleNode("//faultstring"));
        }

        [Fact]
        public void GetAffectedItems_AnswersEachReferencingItemOnceWithItsType()
        {
            var answer = server.Apply("<Item type='Part' action='getAffectedItems' id='" + WhereUsedServer.Bolt + "'/>");

            // The part itself through its config_id, the Nut's BOM row through related_id, its document row through source_id.
            Assert.Equal(["Part BOM:" + WhereUsedServer.Bom + ":", "Part Document:" + WhereUsedServer.PartDocument + ":", "Part:" + WhereUsedServer.Bolt + ":"],
                Items(answer, "//Result/Item").OrderBy(x => x, StringComparer.Ordinal));
        }
    }
}
