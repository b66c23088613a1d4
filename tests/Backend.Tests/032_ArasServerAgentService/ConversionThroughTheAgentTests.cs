using System.Collections.Generic;
using System.Threading.Tasks;
using Aras.IOM;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Backend.Tests.Watermarking;
using Xunit;

namespace Backend.Tests.AgentService
{
    /// <summary>
    /// A conversion end to end, as the programs join it: the server and the OAuth server on
    /// 127.0.0.1, and the agent service as its Program composes it, pointed at them and at the
    /// database Backend by its settings, holding the conversion server whose settings name the
    /// test's converter. The rule's OnConvert handler is a shipped converter Method, its
    /// conversion server the agent's.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ConversionThroughTheAgentTests
    {
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        private const string Permission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string InvokeStandardConverter = "32FA380638654F8BA846135EC17718F9";
        private const string InvokeLegacyConverterAsCreator = "82852631B83D48AC9284E53C28E3ED10";
        private const string Rule = "E0000000000000000000000000000032";

        /// <summary>
        /// The administrator's data: a rule of a converter type whose OnConvert method is the given one; the agent the
        /// conversion server of that type for the files of the vault V1, where the file's latest version is, another
        /// server for the vault V0 of its first version.
        /// </summary>
        private static void AddRule(InnovatorServerHost server, string agentUrl, string onConvert, string converter)
        {
            GetItemTests.Insert(server, "CONVERTERTYPE", ("ID", "E2000000000000000000000000000032"), ("CONFIG_ID", "E2000000000000000000000000000032"), ("NAME", converter), ("PERMISSION_ID", Permission));
            foreach (var (id, url, vault, version) in new[] { ("E1000000000000000000000000000032", agentUrl + "ConversionService", "V1", "2"), ("E1100000000000000000000000000032", "http://127.0.0.1:1/", "V0", "1") })
            {
                GetItemTests.Insert(server, "CONVERSIONSERVER", ("ID", id), ("CONFIG_ID", id), ("NAME", vault), ("URL", url), ("IMPERSONATION_USER_ID", Admin), ("PERMISSION_ID", Permission));
                GetItemTests.Insert(server, "CONVERSIONSERVERCONVERTERTYPE", ("ID", "C" + id.Substring(1)), ("SOURCE_ID", id), ("RELATED_ID", "E2000000000000000000000000000032"), ("PERMISSION_ID", Permission));
                GetItemTests.Insert(server, "CONVERSIONSERVERPRIORITY", ("ID", "D" + id.Substring(1)), ("SOURCE_ID", vault), ("RELATED_ID", id), ("SORT_ORDER", version), ("PERMISSION_ID", Permission));
                GetItemTests.Insert(server, "LOCATED", ("ID", "A" + id.Substring(1)), ("SOURCE_ID", "F1000000000000000000000000000032"), ("RELATED_ID", vault), ("FILE_VERSION", version), ("PERMISSION_ID", Permission));
            }
            GetItemTests.Insert(server, "CONVERSIONRULE", ("ID", Rule), ("CONFIG_ID", Rule), ("NAME", "Pdf"), ("CONVERTER_TYPE", "E2000000000000000000000000000032"),
                ("ENABLED", "1"), ("DELAY", "10"), ("TIMEOUT", "10"), ("CUTOFF", "24"), ("PERMISSION_ID", Permission));
            GetItemTests.Insert(server, "CONVERSIONRULEFILETYPE", ("ID", "E7000000000000000000000000000032"), ("SOURCE_ID", Rule), ("RELATED_ID", "E8000000000000000000000000000032"), ("ENABLED", "1"), ("PERMISSION_ID", Permission));
            GetItemTests.Insert(server, "CONVERSIONRULEEVENTTEMPLATE", ("ID", "E9000000000000000000000000000032"), ("SOURCE_ID", Rule), ("RELATED_ID", onConvert),
                ("EVENT_TYPE", "OnConvert"), ("LOCK_DEPENDENCIES", "0"), ("SORT_ORDER", "1"), ("PERMISSION_ID", Permission));
        }

        /// <summary>
        /// The standard converter waits for the files, the legacy one is answered at once and the conversion server
        /// posts the result back (HandleConversionResult); a converter the conversion server does not have fails the
        /// task with its error.
        /// </summary>
        [Theory]
        [InlineData(InvokeStandardConverter, "Test", "Succeeded", "F1000000000000000000000000000032 pdf")]
        [InlineData(InvokeLegacyConverterAsCreator, "Test", "Succeeded", "F1000000000000000000000000000032 pdf")]
        [InlineData(InvokeStandardConverter, "Missing", "Failed", "Missing converter is not specified in config file")]
        public async Task ATaskAddedAtTheServer_IsTakenByTheAgent_AndConvertedByTheConverterOfItsRule(string onConvert, string converter, string status, string saved)
        {
            string agentUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var server = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agentUrl });
            string serverUrl = server.Server.Client.BaseAddress.ToString();
            ConversionServerConfig.Write("<configuration><configSections><section name='ConversionServer' type='Aras.ConversionFramework.ConversionServer.Configuration.ConversionServerConfigurationSection, Aras.ConversionFramework'/>"
                + "</configSections><ConversionServer><InnovatorServer url='" + serverUrl + "InnovatorServer.aspx'/><Converters><Converter name='Test' type='Backend.Tests.ConversionServer.TestConverter, Backend.Tests'/></Converters></ConversionServer></configuration>",
                section => section.InnovatorServer.Url.AbsoluteUri == serverUrl + "InnovatorServer.aspx");
            AddRule(server.Server, agentUrl, onConvert, converter);
            using var agent = AgentServiceTests.BuildAgent(serverUrl + "InnovatorServer.aspx", conversionCycles: "<cycle DB='Backend' User='admin' Interval='600000' MaxBatch='1'/>",
                agentUrl: agentUrl, certificate: server.Server.SigningCertificate);
            await agent.StartAsync();

            // The administrator signs in with a password, as a user does, and asks for the task as 065 does: the server
            // adds it and posts it to the agent's Conversion/Start.
            var innovator = new Innovator(await Task.Run(server.Connect));
            var created = innovator.applyAML("<AML><Item type='ConversionTask' action='CreateConversionTask'><rule_id>" + Rule + "</rule_id>"
                + "<file_id>F1000000000000000000000000000032</file_id><file_type>E8000000000000000000000000000032</file_type></Item></AML>");
            Assert.False(created.isError(), created.isError() ? created.getErrorString() : null);
            Item task = null;
            for (int i = 0; i < 300 && task?.getProperty("status") is not ("Succeeded" or "Failed"); i++)
            {
                await Task.Delay(200);
                task = innovator.applyAML("<AML><Item type='ConversionTask' action='get' select='status'><rule_id>" + Rule + "</rule_id><Relationships>"
                    + "<Item type='ConversionTaskResult' action='get' select='file_id,kind'/><Item type='ConversionTaskEventHandler' action='get' select='status'>"
                    + "<Relationships><Item type='ConversionTaskHandlerError' action='get' select='error_message'/></Relationships></Item></Relationships></Item></AML>");
            }
            await agent.StopAsync();

            Assert.Equal(status, task.getProperty("status"));
            var result = status == "Succeeded" ? task.getRelationships("ConversionTaskResult").getItemByIndex(0)
                : task.getRelationships("ConversionTaskEventHandler").getItemByIndex(0).getRelationships("ConversionTaskHandlerError").getItemByIndex(0);
            Assert.Contains(saved, status == "Succeeded" ? result.getProperty("file_id") + " " + result.getProperty("kind") : result.getProperty("error_message"));
        }

        /// <summary>
        /// A message's notification, as 065 queues it (a task of the shipped rule LORRELIN.Notification.Rule whose OnConvert
        /// handler is 038's InvokeMethodOnConvert naming VCN_ProcessLORRELINNotifications), is run by the agent at once: the
        /// method writes each target's in-app message and reports the conversion completed, which ends the task.
        /// </summary>
        [Fact]
        public async Task ANotificationTaskOfAMessage_IsRunByTheAgent_ToSucceeded_WithOneMessagePerTarget()
        {
            string agentUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var server = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agentUrl });
            string serverUrl = server.Server.Client.BaseAddress.ToString();
            using var agent = AgentServiceTests.BuildAgent(serverUrl + "InnovatorServer.aspx", conversionCycles: "<cycle DB='Backend' User='admin' Interval='600000' MaxBatch='1'/>",
                agentUrl: agentUrl, certificate: server.Server.SigningCertificate);
            await agent.StartAsync();

            var innovator = new Innovator(await Task.Run(server.Connect));
            var created = innovator.applyAML("<AML><Item type='SecureMessage' action='VCN_CreateLORRELINNotificationTask' id='C0000000000000000000000000000065'><id>C0000000000000000000000000000065</id>"
                + "<target_users>[{\"NotificationUserId\":\"" + Admin + "\",\"NotificationUserAliasIdentityId\":\"DEF00162B4EE45A3121CC1711EC3C692\",\"NotificationFlags\":1}]</target_users></Item></AML>");
            Assert.False(created.isError(), created.isError() ? created.getErrorString() : null);
            Item task = null;
            for (int i = 0; i < 300 && task?.getProperty("status") is not ("Succeeded" or "Failed"); i++)
            {
                await Task.Delay(200);
                task = innovator.applyAML("<AML><Item type='ConversionTask' action='get' select='status' id='" + created.getResult() + "'/></AML>");
            }
            await agent.StopAsync();

            Assert.Equal("Succeeded", task.getProperty("status"));
            Assert.Equal(new[] { "DEF00162B4EE45A3121CC1711EC3C692" }, Jobs.JobsServerTests.Rows(server.Server,
                "SELECT TARGET FROM innovator.LORRELIN_NOTIFICATION_MESSAGE WHERE MESSAGE_ID = 'C0000000000000000000000000000065'", "TARGET"));
        }
    }
}
