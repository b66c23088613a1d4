/*
 * Stores two conflict detection rules as C# methods and two parts in one shared server. It then
 * posts SOAP CheckForConflicts envelopes to the service with a token and a database header. Check
 * builds the envelope from AML and rule names, and Lines reduces the reply to one text per
 * conflict for comparison. The tests cover the order results come in, an unknown rule, and a body
 * with prefixed elements.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;
using static Backend.Tests.ArasServerCore.GetItemTests;

namespace Backend.Tests.ConflictDetection
{
    /// <summary>
    /// CheckForConflicts sent to the server's /ConflictDetectionService.asmx, as its own Program
    /// composes it, on the shipped database with two stored rules (C# methods in the conflict
    /// detection rule template of method-config.xml) and the parts P1 (current) and P2 (an older
    /// generation).
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ConflictDetectionTests : IClassFixture<ConflictDetectionTests.Rules>
    {
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private readonly InnovatorServerHost _server;

        /// <summary>
        /// xUnit makes one Rules per test class, so every test here shares its server and rows.
        /// </summary>
        public ConflictDetectionTests(Rules rules) => _server = rules.Server;

        public sealed class Rules : System.IDisposable
        {
            public InnovatorServerHost Server { get; } = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

            /// <summary>
            /// NOT_LATEST reports an item whose stored row is not current and skips items with no
            /// stored row. NOT_LOCKED reports an item whose lock status is 0.
            /// </summary>
            public Rules()
            {
                AddRule("F0000000000000000000000000000001", "ConflictDetection_NOT_LATEST",
                    "Item stored = new Innovator(Connection).getItemById(item.getType(), item.getID());\n" +
                    "return stored == null || stored.getProperty(\"is_current\") == \"1\" ? null : \"not the latest generation\";");
                AddRule("F0000000000000000000000000000002", "ConflictDetection_NOT_LOCKED", "return item.getLockStatus() == 0 ? \"not locked\" : null;");
                // The first part is current and the second is not, so only the second trips
                // NOT_LATEST.
                foreach (var (id, current) in new[] { ("A0000000000000000000000000000001", "1"), ("A0000000000000000000000000000002", "0") })
                {
                    Insert(Server, "PART", ("ID", id), ("CONFIG_ID", id), ("IS_CURRENT", current), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));
                }
            }

            /// <summary>
            /// The code's first line names the conflict detection rule template the method is built
            /// with.
            /// </summary>
            private void AddRule(string id, string name, string code) =>
                Insert(Server, "METHOD", ("ID", id), ("CONFIG_ID", id), ("NAME", name), ("KEYED_NAME", name), ("METHOD_TYPE", "C#"),
                    ("METHOD_CODE", "// MethodTemplateName=ConflictDetectionRule;\n" + code), ("EXECUTION_ALLOWED_TO", World), ("IS_CURRENT", "1"), ("GENERATION", "1"));

            /// <summary>
            /// Disposes the shared server once, after the last test of the class.
            /// </summary>
            public void Dispose() => Server.Dispose();
        }

        /// <summary>
        /// No prefix, so the body's elements use the default namespace.
        /// </summary>
        private Task<(int Status, XmlDocument Reply)> Check(string aml, params string[] ruleNames) => Check("", aml, ruleNames);

        /// <summary>The body's elements are written with the prefix given for their namespace ("c:"), or with none ("").</summary>
        private async Task<(int Status, XmlDocument Reply)> Check(string prefix, string aml, string[] ruleNames)
        {
            // One ServiceConflictDetectionRule element per name, kept in the order given, which is
            // the order the results come back in.
            var rules = string.Concat(ruleNames.Select(n => "<" + prefix + "ServiceConflictDetectionRule><" + prefix + "Name>" + n + "</" + prefix + "Name></" + prefix + "ServiceConflictDetectionRule>"));
            // The namespace declaration follows the prefix: "" gives xmlns=, and "c:" gives
            // xmlns:c=. The AML resets the default namespace with xmlns="", so in both forms its
            // items stay out of the service's namespace.
            var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + prefix + "CheckForConflicts xmlns" + (prefix == "" ? "" : ":" + prefix.TrimEnd(':')) + "=\"http://www.plm-vendor.example/\">" +
                "<" + prefix + "configurationElement><AML xmlns=\"\">" + aml + "</AML></" + prefix + "configurationElement><" + prefix + "rules>" + rules + "</" + prefix + "rules></" + prefix + "CheckForConflicts></s:Body></s:Envelope>";
            using var request = new HttpRequestMessage(HttpMethod.Post, "/ConflictDetectionService.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
            request.Headers.Add("SOAPAction", "\"http://www.plm-vendor.example/CheckForConflicts\"");
            // Each request carries a fresh token for the Backend database, matching the DATABASE
            // header.
            request.Headers.Add("AUTHUSERTOKEN", _server.CreateToken("Backend"));
            request.Headers.Add("DATABASE", "Backend");
            using var response = await _server.Client.SendAsync(request);
            var reply = new XmlDocument();
            // The reply is parsed whatever the status, so even a 500 reply must be XML.
            reply.LoadXml(await response.Content.ReadAsStringAsync());
            return ((int)response.StatusCode, reply);
        }

        /// <summary>
        /// local-name() matches results whatever namespace or prefix the reply uses. Each result
        /// becomes rule, type, id and message joined by spaces, and an absent element adds an empty
        /// part.
        /// </summary>
        private static string[] Lines(XmlDocument reply) => reply.SelectNodes("//*[local-name()='ConflictDetectionResult']").Cast<XmlElement>()
            .Select(r => string.Join(" ", new[] { "RuleName", "ItemType", "ItemId", "Message" }.Select(n => r.SelectSingleNode("*[local-name()='" + n + "']")?.InnerText)))
            .ToArray();

        [Fact]
        public async Task TheStoredRulesRunOverTheConfigurationTree_InTheRequestedOrder_AndEachConflictIsAnswered()
        {
            // The root part and the BOM row carry locked_by_id, so NOT_LOCKED reports only the
            // related part. B1 has no stored row and the root part is current, so NOT_LATEST also
            // reports only the related part.
            var (status, reply) = await Check(
                "<Item type=\"Part\" id=\"A0000000000000000000000000000001\"><locked_by_id>U1</locked_by_id><Relationships>" +
                "<Item type=\"Part BOM\" id=\"B1\"><locked_by_id>U1</locked_by_id><related_id><Item type=\"Part\" id=\"A0000000000000000000000000000002\"/></related_id></Item>" +
                "</Relationships></Item>",
                "ConflictDetection_NOT_LOCKED", "ConflictDetection_NOT_LATEST");

            Assert.True(status == 200, reply.OuterXml);
            // Results follow the requested rule order: NOT_LOCKED before NOT_LATEST.
            Assert.Equal(new[]
            {
                "ConflictDetection_NOT_LOCKED Part A0000000000000000000000000000002 not locked",
                "ConflictDetection_NOT_LATEST Part A0000000000000000000000000000002 not the latest generation",
            }, Lines(reply));
        }

        [Fact]
        public async Task AnUnknownRule_FailsTheWholeRequest()
        {
            // The known rule would report this part, yet the unknown name fails the request with
            // 500 and no result.
            var (status, reply) = await Check("<Item type=\"Part\" id=\"A0000000000000000000000000000002\"/>", "ConflictDetection_NOT_LATEST", "Missing rule");

            Assert.Equal(500, status);
            Assert.Empty(Lines(reply));
        }

        [Fact]
        public async Task ABodyWhoseElementsCarryANamespacePrefix_IsCheckedAlike()
        {
            // The same item and known rule as the unknown-rule test, without the unknown name,
            // written with the c: prefix.
            var (status, reply) = await Check("c:", "<Item type=\"Part\" id=\"A0000000000000000000000000000002\"/>", new[] { "ConflictDetection_NOT_LATEST" });

            Assert.True(status == 200, reply.OuterXml);
            Assert.Equal(new[] { "ConflictDetection_NOT_LATEST Part A0000000000000000000000000000002 not the latest generation" }, Lines(reply));
        }
    }
}
