/*
 * Runs the agent service, the server and the OAuth server together on free loopback addresses. It
 * checks that adding a ConversionTask at the server makes the server call the agent's conversion
 * start endpoint, and that the agent logs the task and accepts the call with 202. The test writes
 * the agent's OAuth client config and both certificates into a temp folder and starts the agent
 * from its shipped config files. It then sends one ApplyAML add and polls the agent's log files
 * until the response line appears or 20 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Aras.Server.Agent.Service;
using Backend.Tests.Support;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.AgentService
{
    /// <summary>
    /// The agent service (032) as its Program builds it from its shipped appsettings.json, conversion.config
    /// and replication.config, with the server (027) and the OAuth server (013), each as its own Program
    /// composes it, listening on 127.0.0.1 at the addresses their settings give one another.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class AgentProgramsTests
    {
        [Fact]
        public async Task AConversionTaskAddedAtTheServer_IsSentToTheAgentService_WhichTakesItWithTheUsersToken()
        {
            string serverUrl = InnovatorServerHost.FreeLoopbackUrl(), oauthUrl = InnovatorServerHost.FreeLoopbackUrl(), agentUrl = InnovatorServerHost.FreeLoopbackUrl();
            // AgentServiceUrl is where the server sends conversion requests, so it must be the
            // same address the agent's Kestrel endpoint is given below.
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, new Dictionary<string, string>(InnovatorServerHost.LoopbackSettings(serverUrl, oauthUrl)) { ["OperatingParameters:AgentServiceUrl"] = agentUrl }, serverUrl);
            // The OAuth host is given the server's SOAP page and the server's signing certificate,
            // so the tokens it issues can be checked against that certificate.
            using var oauth = new OAuthServerHost(serverUrl + "InnovatorServer.aspx", server.SigningCertificate, url: oauthUrl);
            string folder = Directory.CreateTempSubdirectory("agent").FullName;
            // Only the public certificate is exported, as oauth.crt; the config below names it
            // under tokenValidation, so the agent checks incoming tokens against the server's
            // signing key.
            File.WriteAllBytes(Path.Combine(folder, "oauth.crt"), server.SigningCertificate.Export(X509ContentType.Cert));
            using (var rsa = RSA.Create(2048))
            {
                // The agent's own credential is a self-signed certificate valid from a day back to
                // a day ahead, so small clock differences don't make it not yet valid. It is
                // exported with its private key as PFX, the file the config names as the client's
                // secret.
                File.WriteAllBytes(Path.Combine(folder, "agent.pfx"), new CertificateRequest("CN=AgentService", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).Export(X509ContentType.Pfx));
            }
            // Declares the client id AgentService, with agent.pfx as its
            // JwtBearerAssertionClientSecret and the server as the place it signs in.
            File.WriteAllText(Path.Combine(folder, "AgentService.config"),
                "<configuration><configSections><section name='oauth' type='Aras.OAuth.Configuration.OAuthSection, Aras.OAuth.Configuration'/></configSections>"
                + "<oauth serverId='OAuthServer'><client id='AgentService'><secret type='JwtBearerAssertionClientSecret'><certificate filePath='agent.pfx'/></secret>"
                + "<serverLocation url='" + serverUrl + "'/></client><tokenValidation><certificate filePath='oauth.crt'/></tokenValidation></oauth></configuration>");
            // The command-line args override the shipped appsettings.json: Kestrel listens on
            // agentUrl so the server's AgentServiceUrl reaches it, and InnovatorServerUrl points
            // at the server's SOAP page. Only the OAuth config and the log path are in the temp
            // folder; the other configs are the shipped files.
            using var agent = Program.CreateHostBuilder(new Aras.Server.Agent.Service.HostBuilderContext
            {
                Args = new[] { "--Kestrel:Endpoints:Http:Url=" + agentUrl, "--AgentService:InnovatorServerUrl=" + serverUrl + "InnovatorServer.aspx" },
                AppSettingsConfigPath = "appsettings.json",
                AgentServiceConfigPath = Path.Combine(folder, "AgentService.config"),
                ConversionConfigPath = "conversion.config",
                ReplicationConfigPath = "replication.config",
                AgentServiceLogPath = Path.Combine(folder, "logs/AgentService_.log"),
            }).Start();

            // A message's notification task, of the shipped rule LORRELIN.Notification.Rule.
            var added = await server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='add'><rule_id>4667C6F17B5BA0C009FC9A82D6F142E2</rule_id><status>NotStarted</status></Item></AML>");

            // If the reply holds no Item, id is null and the expected log line below gets an empty
            // id, so the assertion fails.
            string id = ((System.Xml.XmlElement)added.SelectSingleNode("//Result/Item"))?.GetAttribute("id");
            // Matches every .log file in any subfolder, so the exact file name the logger derives
            // from AgentService_.log need not be known.
            string Log() => string.Concat(Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Select(file =>
            {
                // FileShare.ReadWrite lets the file be opened while the running agent still holds
                // it open for writing; without it the open fails with a sharing error.
                using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                return reader.ReadToEnd();
            }));
            // Waits until the agent has logged its answer to the conversion start call, or for at
            // most 20 seconds. The result is ignored, so a timeout shows up only as the assertions
            // failing.
            SpinWait.SpinUntil(() => Log().Contains("POST /Conversion/Start responded"), 20000);
            // The agent is stopped before the last read and before Directory.Delete, so no log
            // file is still open for writing when the folder is removed.
            await agent.StopAsync();
            string log = Log();
            Directory.Delete(folder, true);
            // The id returned by the add and the rule name in the agent's log show that the task
            // reached the agent; the 202 shows the start was accepted.
            Assert.Contains($"Starting of force conversion with '{id}' task id and 'LORRELIN.Notification.Rule' rule name.", log);
            Assert.Contains("POST /Conversion/Start responded 202", log);
        }
    }
}
