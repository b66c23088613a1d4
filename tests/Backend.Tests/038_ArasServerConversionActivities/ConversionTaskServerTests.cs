using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Backend.Tests.Watermarking;
using Xunit;

namespace Backend.Tests.ConversionActivities
{
    /// <summary>
    /// A conversion task added at the server: its onAfterAdd events (the shipped Methods
    /// OnAfterAddConversionTask and SendOnCreateTaskNotification) read its rule into it and ask the
    /// agent service, played by a listener at the operating parameter AgentServiceUrl, to start it.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ConversionTaskServerTests
    {
        [Fact]
        public async Task AnAddedConversionTask_IsSentToTheAgentWithItsRulesName_AsTheUserWhoAddedIt()
        {
            using var agent = new ConversionActivitiesTests.Listener((n, request, body) => (request.Url.AbsolutePath == "/Conversion/Start" ? 202 : 404, string.Empty, null));
            using var server = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agent.Url });
            GetItemTests.Insert(server.Server, "CONVERSIONRULE", ("ID", "E0000000000000000000000000000038"), ("CONFIG_ID", "E0000000000000000000000000000038"), ("NAME", "Pdf"),
                ("ENABLED", "1"), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));

            var added = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='add'><rule_id>E0000000000000000000000000000038</rule_id><status>NotStarted</status></Item></AML>");

            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            string id = ((System.Xml.XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            SpinWait.SpinUntil(() => !agent.Requests.IsEmpty, 10000);
            var (path, headers, body) = Assert.Single(agent.Requests);
            Assert.Equal(("/Conversion/Start", "taskId=" + id + "&ruleName=Pdf"), (path, body));
            Assert.StartsWith("Bearer ", headers["Authorization"]);
        }
    }
}
