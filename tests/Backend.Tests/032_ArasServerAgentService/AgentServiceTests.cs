/*
 * Runs the agent host from config files generated per test, against one fake HTTP listener that
 * records every request. The listener answers OAuth discovery, the OpenID configuration, an empty
 * key set, a fixed token and the SOAP endpoint. Each test uses BuildAgent to switch on one kind of
 * cycle: scheduled jobs, conversion or replication. It then lets the host run until a wanted
 * request has been recorded or about twenty seconds pass, and asserts on the recorded SOAP bodies.
 * Two tests check that a replication node without a db makes building the host throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using Aras.I18NUtils;
using Aras.Server.Agent.Service;
using Backend.Tests.ArasIOMServerExtensions;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.AgentService
{
    /// <summary>
    /// Starts the agent as Program builds it, from config files in a temporary folder, against one
    /// listener that plays the OAuth server (discovery, impersonate token) and the server's SOAP
    /// endpoint, and waits for its cycles to call the server.
    /// </summary>
    public class AgentServiceTests
    {
        /// <summary>
        /// Every SOAP reply is wrapped in this envelope; {0} takes the Result element.
        /// </summary>
        private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        /// <summary>
        /// The reply to ValidateUser: user id U1, with UTC as the session's time zone.
        /// </summary>
        private const string Session = "<Result><id>U1</id><i18nsessioncontext><time_zone>UTC</time_zone></i18nsessioncontext></Result>";

        /// <summary>
        /// Routes on the lower-cased path, so differences in case in the agent's URLs don't matter.
        /// Discovery points to /oauth on this same listener, and the OpenID document points the
        /// token endpoint and key set back here too. The key set holds no keys, and every token
        /// request gets access token T1 with expires_in 300. Any other path gets 404.
        /// </summary>
        private static OAuthListener Server(Func<XmlElement, string> answer) => new OAuthListener((request, body) =>
        {
            string root = request.Url.GetLeftPart(UriPartial.Authority);
            switch (request.Url.AbsolutePath.ToLowerInvariant())
            {
                case "/server/oauthserverdiscovery.aspx":
                    return (200, "{\"locations\":[{\"uri\":\"" + root + "/oauth\"}]}");
                case "/oauth/.well-known/openid-configuration":
                    return (200, "{\"issuer\":\"OAuthServer\",\"token_endpoint\":\"" + root + "/oauth/token\",\"jwks_uri\":\"" + root + "/oauth/jwks\"}");
                case "/oauth/jwks":
                    return (200, "{\"keys\":[]}");
                case "/oauth/token":
                    return (200, "{\"access_token\":\"T1\",\"token_type\":\"Bearer\",\"expires_in\":300}");
                case "/server/innovatorserver.aspx":
                    // ValidateUser always gets the session reply. Other calls hand the sent Item
                    // to answer; when there is no Item or answer returns null, the reply is an
                    // empty Result, so each test answers only the calls it cares about.
                    return (200, string.Format(Envelope, request.Headers["SOAPACTION"] == "ValidateUser" ? Session : (Sent(body) is XmlElement item ? answer(item) : null) ?? "<Result/>"));
            }
            return (404, string.Empty);
        });

        /// <summary>
        /// Takes the Item directly inside the SOAP action element, or inside an AML element there;
        /// local-name() ignores the envelope's namespace prefix. Returns null when neither exists,
        /// and LoadXml throws if the body is not XML.
        /// </summary>
        private static XmlElement Sent(string body)
        {
            var document = new XmlDocument();
            document.LoadXml(body);
            return (XmlElement)document.SelectSingleNode("//*[local-name()='Body']/*/Item | //*[local-name()='Body']/*/AML/Item");
        }

        /// <summary>
        /// Only requests to the SOAP path are read, matched with case here unlike the router.
        /// Requests whose body holds no Item drop out through the null-conditional check.
        /// </summary>
        private static XmlElement[] SentItems(OAuthListener server, string type, string action) =>
            server.Requests.Where(request => request.Path == "/Server/InnovatorServer.aspx")
                .Select(request => Sent(request.Body))
                .Where(item => item?.GetAttribute("type") == type && item.GetAttribute("action") == action).ToArray();

        /// <summary>
        /// Writes the five config files as shipped (with these cycles) and builds the host through
        /// Program.CreateHostBuilder. The agent signs in as the OAuth client given with its certificate
        /// (one made here unless given), else as AgentService; the certificate also checks the tokens it is sent.
        /// </summary>
        internal static IHost BuildAgent(string serverUrl, string jobsCycles = "[]", string conversionCycles = "", string replication = "<replication status='disabled'/>",
            string clientId = "AgentService", X509Certificate2 certificate = null, string agentUrl = "http://127.0.0.1:0")
        {
            string folder = Directory.CreateTempSubdirectory("agent").FullName;
            using (var rsa = RSA.Create(2048))
            {
                // ??= keeps a certificate the caller passes; only without one is a self-signed
                // certificate made, valid from a day back to a day ahead.
                certificate ??= new CertificateRequest("CN=AgentService", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                File.WriteAllBytes(Path.Combine(folder, "agent.pfx"), certificate.Export(X509ContentType.Pfx));
            }
            // jobsCycles goes in as raw JSON, so callers pass a JSON array; the default "[]" means
            // no job cycles. The default agentUrl uses port 0, so Kestrel picks a free port.
            File.WriteAllText(Path.Combine(folder, "appsettings.json"),
                "{\"AgentService\":{\"InnovatorServerUrl\":\"" + serverUrl + "\"},\"JobsProcessingCycles\":" + jobsCycles
                + ",\"Kestrel\":{\"Endpoints\":{\"Http\":{\"Url\":\"" + agentUrl + "\"}}}}");
            // agent.pfx serves as both the client's secret and the token validation certificate.
            File.WriteAllText(Path.Combine(folder, "AgentService.config"),
                "<configuration><configSections><section name='oauth' type='Aras.OAuth.Configuration.OAuthSection, Aras.OAuth.Configuration'/></configSections>"
                + "<oauth serverId='OAuthServer'><client id='" + clientId + "'><secret type='JwtBearerAssertionClientSecret'><certificate filePath='agent.pfx'/></secret>"
                + "<serverLocation url='" + serverUrl + "'/></client><tokenValidation><certificate filePath='agent.pfx'/></tokenValidation></oauth></configuration>");
            // conversionCycles is raw XML placed inside ProcessingCycles; the default empty string
            // leaves no conversion cycle.
            File.WriteAllText(Path.Combine(folder, "conversion.config"),
                "<configuration><configSections><section name='Innovator' type='Aras.Server.Configuration.InnovatorConfigurationSection, Aras.Server.Agent.Configuration'/></configSections>"
                + "<Innovator><Conversion ForceModeMaxConcurrentCyclesCount='1'><ProcessingCycles>" + conversionCycles + "</ProcessingCycles></Conversion></Innovator></configuration>");
            // Written as given; the default has status disabled.
            File.WriteAllText(Path.Combine(folder, "replication.config"), replication);

            // Build() is called without Start, so errors raised while the host is built, such as
            // the replication config errors tested below, surface from BuildAgent itself.
            return Program.CreateHostBuilder(new Aras.Server.Agent.Service.HostBuilderContext
            {
                Args = Array.Empty<string>(),
                AppSettingsConfigPath = Path.Combine(folder, "appsettings.json"),
                AgentServiceConfigPath = Path.Combine(folder, "AgentService.config"),
                ConversionConfigPath = Path.Combine(folder, "conversion.config"),
                ReplicationConfigPath = Path.Combine(folder, "replication.config"),
                AgentServiceLogPath = Path.Combine(folder, "logs/AgentService_.log"),
            }).Build();
        }

        /// <summary>
        /// Checks done up to 200 times with 100 ms sleeps, so for about 20 seconds at most. It then
        /// stops and disposes the host whether or not done came true; a timeout shows up as the
        /// caller's assertions failing.
        /// </summary>
        private static void RunUntil(IHost host, Func<bool> done)
        {
            host.Start();
            for (int i = 0; i < 200 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            host.StopAsync().GetAwaiter().GetResult();
            host.Dispose();
        }

        [Fact]
        public void JobsCycle_AsksForDueJobsAndProcessesEach()
        {
            // Only the scheduled-jobs query gets an answer, the single job id J1; every other call
            // gets an empty Result.
            using var server = Server(item => item.GetAttribute("action") == "cjs_GetScheduledJobsToExecute" ? "<Result>J1</Result>" : null);
            var host = BuildAgent(server.Url, jobsCycles: "[{\"DB\":\"db\",\"User\":\"JobAgentUser\",\"Interval\":60}]");

            RunUntil(host, () => SentItems(server, "Method", "ProcessJob").Any());

            // The due job id comes back as scheduled_job_id on a ProcessJob Method call; Single
            // also fails if more than one such call was sent before the host stopped.
            Assert.Equal("J1", SentItems(server, "Method", "ProcessJob").Single()["scheduled_job_id"].InnerText);
            // The token request body names the cycle's user, so the agent requests its token for
            // JobAgentUser.
            Assert.Contains("username=JobAgentUser", server.Requests.First(request => request.Path == "/oauth/token").Body);
        }

        [Fact]
        public void ConversionCycle_TakesTaskAndSavesItsStatus()
        {
            // Times are formatted as local strings for UTC, the time zone the session reply gives.
            string now = DateTimeConverter.ToLocalString("UTC", DateTime.UtcNow);
            // A NotStarted task whose rule R1 has cutoff 24, delay 10 and timeout 10. It has one
            // OnBeforeConvert handler, at attempt 0, that runs Method CT_Prepare.
            string task = "<Item type='ConversionTask' id='T1'><status>NotStarted</status><started_on>" + now + "</started_on>"
                + "<rule_id><Item type='ConversionRule' id='R1'><cutoff>24</cutoff><delay>10</delay><timeout>10</timeout></Item></rule_id><Relationships>"
                + "<Item type='ConversionTaskEventHandler' id='H1'><event_type>OnBeforeConvert</event_type><status>NotStarted</status><sort_order>128</sort_order>"
                + "<execution_attempt>0</execution_attempt><lock_dependencies>0</lock_dependencies><started_on>" + now + "</started_on><finished_on>" + now + "</finished_on>"
                + "<related_id><Item type='Method' id='M1'><name>CT_Prepare</name></Item></related_id></Item></Relationships></Item>";
            // The paged query for tasks (the only call with pagesize) gets the task. Any other
            // ConversionTask call without a where attribute gets its own Item echoed back, so the
            // handler call and the status update succeed; everything else gets an empty Result.
            using var server = Server(item => item.HasAttribute("pagesize") ? "<Result>" + task + "</Result>"
                : item.GetAttribute("type") == "ConversionTask" && !item.HasAttribute("where") ? "<Result>" + item.OuterXml + "</Result>" : null);
            // MaxBatch 2 is expected to come back as the pagesize of the task query.
            var host = BuildAgent(server.Url, conversionCycles: "<cycle DB='db' User='vadmin' Interval='3000' MaxBatch='2'/>");

            RunUntil(host, () => SentItems(server, "ConversionTask", "update").Any());

            Assert.Equal("2", SentItems(server, "ConversionTask", "get").First(item => item.HasAttribute("pagesize")).GetAttribute("pagesize"));
            // The handler's Method name becomes the action of a ConversionTask call, which is sent
            // exactly once.
            Assert.Single(SentItems(server, "ConversionTask", "CT_Prepare"));
            // After the handler ran, the first status update sets the task to Succeeded.
            Assert.Equal("Succeeded", SentItems(server, "ConversionTask", "update").First()["status"].InnerText);
        }

        [Fact]
        public void ReplicationCycle_AsksServerToProcessItsQueue()
        {
            using var server = Server(item => null);
            // Status is 'Enabled' here and 'enabled' in the tests below; both switch replication
            // on. The node gives only db and max_batch.
            var host = BuildAgent(server.Url, replication: "<replication status='Enabled'><rnode db='db' max_batch='7'/></replication>");

            RunUntil(host, () => server.Requests.Any(request => request.Headers["SOAPACTION"] == "ProcessReplicationQueue"));

            var call = server.Requests.Single(request => request.Headers["SOAPACTION"] == "ProcessReplicationQueue");
            // Double quotes are replaced so that attribute quoting doesn't matter. max_batch 7
            // comes from the node; max_pending 50 and vault_timeout 5000 appear although the
            // config gives neither.
            Assert.Contains("<Item max_batch='7' max_pending='50' vault_timeout='5000' />", call.Body.Replace('"', '\''));
        }

        [Fact]
        public void ReplicationNodeWithoutDb_FailsTheStart()
        {
            // Nothing listens on port 1; building fails on the node without db before any request
            // is needed.
            var error = Assert.Throws<ArgumentException>(() => BuildAgent("http://127.0.0.1:1/", replication: "<replication status='enabled'><rnode user='vadmin'/></replication>"));

            Assert.Contains("attribute 'db' is missing", error.Message);
        }

        [Fact]
        public void ReplicationConfigWithXmlDeclaration_IsRead()
        {
            // The node without a db fails the start only when the enabled settings are read past the declaration.
            var error = Assert.Throws<ArgumentException>(() => BuildAgent("http://127.0.0.1:1/", replication: "<?xml version='1.0' encoding='utf-8'?>\n<replication status='enabled'><rnode user='vadmin'/></replication>"));

            Assert.Contains("attribute 'db' is missing", error.Message);
        }
    }
}
