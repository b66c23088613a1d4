using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Replication
{
    /// <summary>
    /// Vault replication behind its feature licence (Aras.Replication), which the test's own answer
    /// of the licence service passes: the agent service's queue pass sends the due copy to the
    /// target vault (the test's stand-in of its endpoint), whose report of the copy the server records;
    /// a copy that no vault answers fails its job in the same pass.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ReplicationLicensedTests
    {
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string FileId = "F6200000000000000000000000000001";
        private const string Source = "B6200000000000000000000000000001";
        private const string Target = "B6200000000000000000000000000002";

        /// <summary>
        /// Through AML: the source vault (which nobody serves) and the target vault, a File Located in
        /// the source, the source's rule to copy its files to the target at once; then the vault's event
        /// of the file, which queues the copy.
        /// </summary>
        private static async Task QueueACopy(InnovatorServerHost server, string targetUrl)
        {
            var made = await server.SendSoapAsync("ApplyAML", "<AML>"
                + $"<Item type='Vault' action='add' id='{Target}'><name>Target</name><vault_url>{targetUrl}</vault_url></Item>"
                + $"<Item type='Vault' action='add' id='{Source}'><name>Source</name><vault_url>http://127.0.0.1:1/Source</vault_url><Relationships>"
                + $"<Item type='ReplicationRule' action='add'><related_id>{World}</related_id><initiator_type>onEvent</initiator_type><replication_mode>Immediate</replication_mode>"
                + $"<is_active>1</is_active><replication_type>Copy</replication_type><max_wait>0100</max_wait><Relationships>"
                + $"<Item type='ReplicationRuleTargetVault' action='add'><related_id>{Target}</related_id></Item></Relationships></Item></Relationships></Item>"
                + $"<Item type='File' action='add' id='{FileId}'><filename>a.txt</filename><Relationships>"
                + $"<Item type='Located' action='add'><related_id>{Source}</related_id></Item></Relationships></Item></AML>");
            Assert.Null(made.SelectSingleNode("//faultstring")?.InnerText);
            await server.SendSoapAsync("ApplyItem", $"<Item type='File' action='VaultServerEvent' idlist='{FileId}' event='OnChange'><Relationships>"
                + $"<Item type='Located'><related_id><Item type='Vault' id='{Source}'/></related_id></Item></Relationships></Item>");
        }

        [Fact]
        public async Task TheAgentsQueuePass_SendsTheDueCopyToItsTargetVault_AndTheVaultsReportCompletesIt()
        {
            using var vault = new SoapServer((action, body) => "<Result/>");
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.Replication");
            });
            await QueueACopy(server, vault.Url + "Target/VaultServer.aspx");

            var pass = await server.SendSoapAsync("ProcessReplicationQueue", "<Item max_batch='25' max_pending='50' vault_timeout='5000' />");

            Assert.Null(pass.SelectSingleNode("//faultstring")?.InnerText);
            var (action, sent) = Assert.Single(vault.Requests);
            Assert.Equal("PostReplicationTxn", action);
            var copy = (XmlElement)sent.SelectSingleNode("/Item[@action='replicate']");
            Assert.Equal(FileId, copy?.GetAttribute("id"));
            Assert.Equal("http://127.0.0.1:1/Source", copy.SelectSingleNode("from_vault").InnerText);
            string txn = copy.SelectSingleNode("txn_id").InnerText;
            Assert.Equal(new[] { "Pending" }, Jobs.JobsServerTests.Rows(server, $"SELECT REPLICATION_STATUS FROM innovator.REPLICATIONTXN WHERE ID = '{txn}'", "REPLICATION_STATUS"));

            // The vault's report once it has copied the file, as 077 sends it.
            var report = await server.SendSoapAsync("ReplicationExecutionResult", $"<Item type='ReplicationTxn' id='{txn}'>\t<replication_status>Completed</replication_status>\t<error_msg></error_msg></Item>");

            Assert.Null(report.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { "Completed" }, Jobs.JobsServerTests.Rows(server, $"SELECT REPLICATION_STATUS FROM innovator.REPLICATIONTXN WHERE ID = '{txn}'", "REPLICATION_STATUS"));
            Assert.Equal(new[] { Source, Target }, Jobs.JobsServerTests.Rows(server, $"SELECT RELATED_ID FROM innovator.LOCATED WHERE SOURCE_ID = '{FileId}' ORDER BY RELATED_ID", "RELATED_ID"));
        }

        [Fact]
        public async Task AQueuePassWhoseCopyFails_AnswersAtOnce_WithTheJobFailedByTheCopysError()
        {
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.Replication");
            });
            await QueueACopy(server, "http://127.0.0.1:1/Target");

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
