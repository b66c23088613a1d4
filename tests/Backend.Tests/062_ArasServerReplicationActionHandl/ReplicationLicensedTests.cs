using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Replication
{
    /// <summary>
    /// Vault replication behind its feature licence (Aras.Replication), which the test's own answer
    /// of the licence service passes: the agent service's queue pass sends the due copy to the
    /// target vault (the test's stand-in of its endpoint), whose report of the copy the server records.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ReplicationLicensedTests
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string FileId = "F6200000000000000000000000000001";
        private const string Source = "B6200000000000000000000000000001";
        private const string Target = "B6200000000000000000000000000002";

        [Fact]
        public async Task TheAgentsQueuePass_SendsTheDueCopyToItsTargetVault_AndTheVaultsReportCompletesIt()
        {
            using var vault = new SoapServer((action, body) => "<Result/>");
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.Replication");
            });
            foreach (var (id, url) in new[] { (Source, "http://127.0.0.1:1/Source"), (Target, vault.Url + "Target/VaultServer.aspx") })
            {
                GetItemTests.Insert(server, "VAULT", ("ID", id), ("CONFIG_ID", id), ("NAME", id), ("KEYED_NAME", id), ("VAULT_URL", url), ("PERMISSION_ID", SystemPermission));
            }
            // The file as the vault server (077) adds an uploaded one.
            await server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='add' id='{FileId}'><filename>a.txt</filename><Relationships><Item type='Located' action='add'><related_id>{Source}</related_id></Item></Relationships></Item></AML>");
            GetItemTests.Insert(server, "REPLICATIONRULE", ("ID", "A6200000000000000000000000000001"), ("CONFIG_ID", "A6200000000000000000000000000001"), ("SOURCE_ID", Source),
                ("RELATED_ID", "A73B655731924CD0B027E4F4D5FCC0A9"), ("INITIATOR_TYPE", "onEvent"), ("REPLICATION_MODE", "Immediate"), ("IS_ACTIVE", "1"), ("REPLICATION_TYPE", "Copy"),
                ("MAX_WAIT", "0100"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(server, "REPLICATIONRULETARGETVAULT", ("ID", "A6200000000000000000000000000002"), ("SOURCE_ID", "A6200000000000000000000000000001"), ("RELATED_ID", Target),
                ("PERMISSION_ID", SystemPermission));
            await server.SendSoapAsync("ApplyItem", $"<Item type='File' action='VaultServerEvent' idlist='{FileId}' event='OnChange'><Relationships>"
                + $"<Item type='Located'><related_id><Item type='Vault' id='{Source}'/></related_id></Item></Relationships></Item>");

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
    }
}
