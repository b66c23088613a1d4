using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.Replication
{
    /// <summary>
    /// Vault replication behind its feature licence (Aras.Replication), which the test's own answer
    /// of the licence service passes: the agent service's queue pass sends the due copy to the
    /// target vault, whose report of the copy the server records; a copy that no vault answers fails
    /// its job in the same pass.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ReplicationLicensedTests
    {
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string FileId = "F6200000000000000000000000000001";
        private const string Source = "B6200000000000000000000000000001";
        private const string Target = "B6200000000000000000000000000002";

        /// <summary>Through AML: the target vault and the source vault, with the source's rule to copy its files to the target at once.</summary>
        private static async Task AddVaultsAndRule(InnovatorServerHost server, string sourceUrl, string targetUrl)
        {
            var made = await server.SendSoapAsync("ApplyAML", "<AML>"
                + $"<Item type='Vault' action='add' id='{Target}'><name>Target</name><vault_url>{targetUrl}</vault_url></Item>"
                + $"<Item type='Vault' action='add' id='{Source}'><name>Source</name><vault_url>{sourceUrl}</vault_url><Relationships>"
                + $"<Item type='ReplicationRule' action='add'><related_id>{World}</related_id><initiator_type>onEvent</initiator_type><replication_mode>Immediate</replication_mode>"
                + $"<is_active>1</is_active><replication_type>Copy</replication_type><max_wait>0100</max_wait><Relationships>"
                + $"<Item type='ReplicationRuleTargetVault' action='add'><related_id>{Target}</related_id></Item></Relationships></Item></Relationships></Item></AML>");
            Assert.Null(made.SelectSingleNode("//faultstring")?.InnerText);
        }

        /// <summary>
        /// The two vaults as 077's Program runs them, listening, and the agent service (032) with its shipped replication.config
        /// turned on (a pass each second): a file uploaded through the source vault is copied by the target vault, which the server
        /// asks with a token of the agent's user, and which reads the file from the source vault with it and reports the copy.
        /// </summary>
        [Fact]
        public async Task TheAgentsQueuePass_CopiesAFileUploadedThroughItsVault_ToTheTargetVault()
        {
            string serverUrl = InnovatorServerHost.FreeLoopbackUrl(), oauthUrl = InnovatorServerHost.FreeLoopbackUrl(), sourceUrl = InnovatorServerHost.FreeLoopbackUrl(), targetUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.Replication");
            }, InnovatorServerHost.LoopbackSettings(serverUrl, oauthUrl), serverUrl);
            using var rsa = RSA.Create(2048);
            var vaultCertificate = new CertificateRequest("CN=VaultServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using var oauth = new OAuthServerHost(serverUrl + "InnovatorServer.aspx", server.SigningCertificate, url: oauthUrl, vaultCertificate: vaultCertificate);
            string root = Directory.CreateTempSubdirectory("replication").FullName;
            File.WriteAllBytes(Path.Combine(root, "oauth.crt"), server.SigningCertificate.Export(X509ContentType.Cert));
            File.WriteAllBytes(Path.Combine(root, "vault.pfx"), vaultCertificate.Export(X509ContentType.Pfx));
            IHost StartVault(string name, string url)
            {
                var settings = VaultServerSettings.Create(serverUrl + "InnovatorServer.aspx", Path.Combine(root, name), Path.Combine(root, "oauth.crt"), Path.Combine(root, "vault.pfx"));
                settings["VaultServerName"] = name;
                return VaultServerSettings.Start(settings, url);
            }
            using var source = StartVault("Source", sourceUrl);
            using var target = StartVault("Target", targetUrl);
            await AddVaultsAndRule(server, sourceUrl + "VaultServer.aspx", targetUrl + "VaultServer.aspx");
            using var client = new HttpClient();
            var upload = VaultServer.VaultProgramsTests.Upload(server.CreateToken("Backend"), (FileId, "a.txt", "replicated file"));
            upload.RequestUri = new Uri(sourceUrl + "VaultServer.aspx");
            upload.Headers.Add("VAULTID", Source);
            Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(upload)).StatusCode);
            async Task Until(string table)
            {
                for (var until = DateTime.UtcNow.AddSeconds(60); !Jobs.JobsServerTests.Rows(server, "SELECT ID FROM innovator." + table, "ID").Any() && DateTime.UtcNow < until;)
                {
                    await Task.Delay(200);
                }
            }
            // The vault reports the upload to the server, which queues the copy.
            await Until("REPLICATIONTXN");

            string replication = File.ReadAllText(Path.Combine(InnovatorServerHost.ServerFolder, "..", "032_ArasServerAgentService", "replication.config")).Replace("\"disabled\"", "\"enabled\"").Replace("interval=\"60\"", "interval=\"1\"");
            using var agent = AgentService.AgentServiceTests.BuildAgent(serverUrl + "InnovatorServer.aspx", replication: replication, certificate: server.SigningCertificate);
            await agent.StartAsync();
            // A pass sends the copy, the target vault reports it, the next pass logs the finished job.
            await Until("REPLICATIONTXNLOG");
            await agent.StopAsync();

            var job = (await server.SendSoapAsync("ApplyAML", "<AML><Item type='ReplicationTxnLog' action='get' select='replication_status,error_msg'/></AML>")).SelectSingleNode("//Result/Item");
            Assert.Equal(("Completed", ""), (job?.SelectSingleNode("replication_status")?.InnerText, job?.SelectSingleNode("error_msg")?.InnerText ?? ""));
            Assert.Equal(new[] { Source, Target }, Jobs.JobsServerTests.Rows(server, $"SELECT RELATED_ID FROM innovator.LOCATED WHERE SOURCE_ID = '{FileId}' ORDER BY RELATED_ID", "RELATED_ID"));
            Assert.Equal("replicated file", File.ReadAllText(Directory.GetFiles(Path.Combine(root, "Target"), "a.txt", SearchOption.AllDirectories).Single()));
            using var read = new HttpRequestMessage(HttpMethod.Get, $"{targetUrl}VaultServer.aspx?dbName=Backend&fileId={FileId}&fileName=a.txt");
            read.Headers.Authorization = new AuthenticationHeaderValue("Bearer", server.CreateToken("Backend"));
            Assert.Equal("replicated file", await (await client.SendAsync(read)).Content.ReadAsStringAsync());
            Directory.Delete(root, true);
        }

        [Fact]
        public async Task AQueuePassWhoseCopyFails_AnswersAtOnce_WithTheJobFailedByTheCopysError()
        {
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.Replication");
            });
            // A File Located in the source vault (which nobody serves), and the vault's event of the file, which queues the copy.
            await AddVaultsAndRule(server, "http://127.0.0.1:1/Source", "http://127.0.0.1:1/Target");
            Assert.Null((await server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='add' id='{FileId}'><filename>a.txt</filename><Relationships>"
                + $"<Item type='Located' action='add'><related_id>{Source}</related_id></Item></Relationships></Item></AML>")).SelectSingleNode("//faultstring")?.InnerText);
            await server.SendSoapAsync("ApplyItem", $"<Item type='File' action='VaultServerEvent' idlist='{FileId}' event='OnChange'><Relationships>"
                + $"<Item type='Located'><related_id><Item type='Vault' id='{Source}'/></related_id></Item></Relationships></Item>");

            var pass = await server.SendSoapAsync("ProcessReplicationQueue", "<Item max_batch='25' max_pending='50' vault_timeout='5000' />").WaitAsync(TimeSpan.FromSeconds(60));

            Assert.Null(pass.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("1", ((XmlElement)pass.SelectSingleNode("//Result/Item"))?.GetAttribute("failed"));
            // A finished job goes to the log in the same pass.
            var job = (await server.SendSoapAsync("ApplyAML", "<AML><Item type='ReplicationTxnLog' action='get' select='replication_status,error_msg'/></AML>")).SelectSingleNode("//Result/Item");
            Assert.Equal("Failed", job?.SelectSingleNode("replication_status")?.InnerText);
            Assert.StartsWith("Error : Replication request to the vault server 'http://127.0.0.1:1/Target'", job.SelectSingleNode("error_msg")?.InnerText);
        }
    }
}
