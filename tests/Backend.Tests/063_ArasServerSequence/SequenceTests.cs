/*
 * Checks the GetNextSequence SOAP action against a sequence added through ApplyAML. Two calls, one
 * naming the sequence and one giving its id, must each step the stored value and answer it padded
 * between prefix and suffix. Three requests that cannot resolve a sequence must answer their exact
 * fault sentence and no Result.
 */
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Sequence
{
    /// <summary>The next value of a sequence as a user asks it: the SOAP action GetNextSequence to the server.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class SequenceTests
    {
        private static Task<XmlDocument> GetNextSequence(InnovatorServerHost server, string item) => server.SendSoapAsync("GetNextSequence", item);

        [Fact]
        public async Task GetNextSequence_StepsTheValueAndWritesItPaddedBetweenPrefixAndSuffix_AndWritesAFaultSentenceWhenTheSequenceCannotBeHad()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The sequence starts at 7 with step 2 and is padded to 5 places with 0.
            await server.SendSoapAsync("ApplyAML", "<AML><Item type='Sequence' action='add' id='F0000000000000000000000000000001'><name>Part Number</name>"
                + "<prefix>P-</prefix><suffix>-A</suffix><pad_to>5</pad_to><pad_with>0</pad_with><step>2</step><current_value>7</current_value></Item></AML>");

            var byName = await GetNextSequence(server, "<Item><name>Part Number</name></Item>");
            // This call runs after the call by name, so it sees the value that call stored.
            var byId = await GetNextSequence(server, "<Item id='F0000000000000000000000000000001'/>");

            // 7 + 2 = 9, padded to 00009 and set between P- and -A; the call by id then steps 9 to
            // 11.
            Assert.Equal("P-00009-A", byName.SelectSingleNode("//Result").InnerText);
            Assert.Equal("P-00011-A", byId.SelectSingleNode("//Result").InnerText);
            // Three cases: an unknown name, an id no sequence has, and an item with neither, each
            // paired with the exact fault sentence expected.
            foreach (var (item, message) in new[] { ("<Item><name>Document</name></Item>", "The sequence Document is not found."),
                ("<Item id='F0000000000000000000000000000009'/>", "The sequence is corrupted."), ("<Item/>", "The sequence's name or id is not given.") })
            {
                var fault = await GetNextSequence(server, item);
                Assert.Equal(message, fault.SelectSingleNode("//faultstring")?.InnerText);
                Assert.Null(fault.SelectSingleNode("//Result"));
            }
        }
    }
}
