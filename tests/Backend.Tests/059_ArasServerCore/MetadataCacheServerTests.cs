/*
 * Checks through the running server's SOAP calls that editing an ItemType makes the next read see
 * the new label instead of a held copy, and that the edit's answer reports the changed id.
 */
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ServerCache
{
    /// <summary>The server's metadata cache, as the running server keeps it between a client's requests.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class MetadataCacheServerTests
    {
        [Fact]
        public async Task AnItemTypeChanged_IsReadAnewByTheNextRequest_AndItsIdIsReportedModified()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The ItemType is read once before the edit, so it is already held when its label
            // changes.
            var before = await server.SendSoapAsync("GetItemTypeForClient", "<Item type='ItemType' action='get'><name>Part</name></Item>");

            var edit = await server.SendSoapAsync("ApplyAML", "<AML><Item type='ItemType' action='edit' where=\"[ItemType].name='Part'\"><label>Component</label></Item></AML>");
            var after = await server.SendSoapAsync("GetItemTypeForClient", "<Item type='ItemType' action='get'><name>Part</name></Item>");

            Assert.Null(before.SelectSingleNode("//faultstring"));
            Assert.NotEqual("Component", before.SelectSingleNode("//Result/Item[@type='ItemType']/label")?.InnerText);
            // The edit's ids_modified event must list this id; the value attribute is searched as
            // text, so other ids may sit beside it.
            Assert.Contains("0F6DEEDFCD199E4935060C92FE7AE12C", (edit.SelectSingleNode("//Message/event[@name='ids_modified']") as XmlElement)?.GetAttribute("value"));
            Assert.Equal("Component", after.SelectSingleNode("//Result/Item[@type='ItemType']/label")?.InnerText);
        }
    }
}
