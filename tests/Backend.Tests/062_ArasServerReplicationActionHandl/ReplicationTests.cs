/*
 * Tests vault replication at the server over SOAP, each test on a new server that holds three
 * VAULT rows and one File located in Source. AddRule writes replication rules for Source, with
 * their target vaults, straight into the tables. VaultServerEvent then sends the file event that
 * queues ReplicationTxn jobs, and Jobs reads those jobs back ordered by to_vault. The last test
 * checks that the agent's queue pass and the vault's copy report are refused on the
 * PassFrameworkLicence host.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Replication
{
    /// <summary>
    /// Vault replication as its users reach it at the server: the vault server's file events
    /// (VaultServerEvent, which the item action replicate runs), the agent service's queue pass
    /// and the vault's report of a copy, which stop at the replication licence.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class ReplicationTests : IDisposable
    {
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string FileId = "F0000000000000000000000000000001";
        private const string Source = "B0000000000000000000000000000001";
        private const string Target = "B0000000000000000000000000000002";
        private const string NightTarget = "B0000000000000000000000000000003";

        /// <summary>
        /// A new server per test, since xUnit builds one instance of the class per test and
        /// disposes it afterwards.
        /// </summary>
        private readonly InnovatorServerHost _server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

        public ReplicationTests()
        {
            // The constructor cannot await, so it blocks on the file add below; the vaults and the
            // file exist before any test sends its event.
            foreach (var (id, name) in new[] { (Source, "Source"), (Target, "Target"), (NightTarget, "Night") })
            {
                GetItemTests.Insert(_server, "VAULT", ("ID", id), ("CONFIG_ID", id), ("NAME", name), ("KEYED_NAME", name), ("VAULT_URL", "http://127.0.0.1:1/" + name), ("PERMISSION_ID", SystemPermission));
            }
            // The file as the vault server (077) adds an uploaded one.
            _server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='add' id='{FileId}'><filename>a.txt</filename><Relationships><Item type='Located' action='add'><related_id>{Source}</related_id></Item></Relationships></Item></AML>").GetAwaiter().GetResult();
        }

        public void Dispose() => _server.Dispose();

        private void AddRule(string id, string initiator, string mode, string time, params string[] targets)
        {
            // Every rule replicates from Source, is active, copies, and has MAX_WAIT 0100;
            // REPLICATION_TIME stays null for immediate rules.
            GetItemTests.Insert(_server, "REPLICATIONRULE", ("ID", id), ("CONFIG_ID", id), ("SOURCE_ID", Source), ("RELATED_ID", World), ("INITIATOR_TYPE", initiator),
                ("REPLICATION_MODE", mode), ("REPLICATION_TIME", time), ("IS_ACTIVE", "1"), ("REPLICATION_TYPE", "Copy"), ("MAX_WAIT", "0100"), ("PERMISSION_ID", SystemPermission));
            // One target row per target; a rule given no targets gets none.
            foreach (var target in targets)
            {
                // Each target row needs a fresh id, made as upper-case hex without hyphens.
                GetItemTests.Insert(_server, "REPLICATIONRULETARGETVAULT", ("ID", Guid.NewGuid().ToString("N").ToUpperInvariant()), ("SOURCE_ID", id), ("RELATED_ID", target), ("PERMISSION_ID", SystemPermission));
            }
        }

        /// <summary>The event as the vault server (077) reports its files to the server.</summary>
        private Task<XmlDocument> VaultServerEvent(string eventName) => _server.SendSoapAsync("ApplyItem",
            $"<Item type='File' action='VaultServerEvent' idlist='{FileId}' event='{eventName}'><Relationships><Item type='Located'><related_id><Item type='Vault' id='{Source}'/></related_id></Item></Relationships></Item>");

        /// <summary>
        /// Target sorts ahead of NightTarget here, which is the order the assertions read the jobs
        /// in.
        /// </summary>
        private async Task<XmlElement[]> Jobs() =>
            (await _server.SendSoapAsync("ApplyAML", "<AML><Item type='ReplicationTxn' action='get' select='file_id,from_vault,to_vault,replication_status,not_before' orderBy='to_vault'/></AML>"))
            .SelectNodes("//Result/Item").Cast<XmlElement>().ToArray();

        [Fact]
        public async Task TheVaultsFileEvent_QueuesAJobPerTargetVaultOfTheSourceVaultsMatchingRules_DueAsTheRuleSchedulesIt()
        {
            // One hour ahead in UTC, written as HHmm for the scheduled rule; at 13:20 UTC that
            // gives 1420.
            DateTime later = DateTime.UtcNow.AddHours(1);
            // Source is one of this rule's targets, yet the expected jobs hold none for it, since
            // it is the vault the file is already in.
            AddRule("A0000000000000000000000000000001", "onEvent", "Immediate", null, Target, Source);
            AddRule("A0000000000000000000000000000002", "onEvent", "Scheduled", $"{later:HHmm}", NightTarget);
            // An onDemand rule with no targets, which the OnChange event must not use.
            AddRule("A0000000000000000000000000000003", "onDemand", "Immediate", null);

            var answer = await VaultServerEvent("OnChange");
            var jobs = await Jobs();

            Assert.Null(answer.SelectSingleNode("//faultstring"));
            Assert.Equal(new[] { (Target, "NotStarted"), (NightTarget, "NotStarted") },
                jobs.Select(job => (job.SelectSingleNode("to_vault").InnerText, job.SelectSingleNode("replication_status").InnerText)));
            Assert.All(jobs, job => Assert.Equal((FileId, Source), (job.SelectSingleNode("file_id").InnerText, job.SelectSingleNode("from_vault").InnerText)));
            // The immediate job is due now, checked within a minute either side in local time.
            Assert.InRange(DateTime.Parse(jobs[0].SelectSingleNode("not_before").InnerText), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The scheduled job is due at the rule's time, read as UTC and given back in local
            // time with seconds 00.
            Assert.Equal($"{later.ToLocalTime():yyyy-MM-ddTHH:mm}:00", jobs[1].SelectSingleNode("not_before").InnerText);
        }

        [Fact]
        public async Task AReadOnDemand_QueuesTheCopyToTheUsersFirstReadVault_ByTheOnDemandRulesOnly()
        {
            AddRule("A0000000000000000000000000000001", "onDemand", "Immediate", null);
            AddRule("A0000000000000000000000000000002", "onEvent", "Immediate", null, Target);
            // Two read priorities for the same source id: Target at 2, NightTarget at 1.
            GetItemTests.Insert(_server, "READPRIORITY", ("ID", "C0000000000000000000000000000002"), ("SOURCE_ID", "D68C7DF86C60B72BC4B739644881A3B6"), ("RELATED_ID", Target), ("PRIORITY", "2"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(_server, "READPRIORITY", ("ID", "C0000000000000000000000000000003"), ("SOURCE_ID", "D68C7DF86C60B72BC4B739644881A3B6"), ("RELATED_ID", NightTarget), ("PRIORITY", "1"), ("PERMISSION_ID", SystemPermission));

            await VaultServerEvent("OnDemand");

            // Only the onDemand rule counts and it names no target, so the single job goes to
            // NightTarget, whose priority number is lower.
            Assert.Equal(NightTarget, Assert.Single(await Jobs()).SelectSingleNode("to_vault").InnerText);
        }

        [Fact]
        public async Task TheAgentsQueuePass_AndTheVaultsReportOfACopy_AreRefusedWithoutAReplicationLicence()
        {
            AddRule("A0000000000000000000000000000001", "onEvent", "Immediate", null, Target);
            await VaultServerEvent("OnChange");

            // The agent's pass over the queue, with batch, pending and timeout limits.
            var pass = await _server.SendSoapAsync("ProcessReplicationQueue", "<Item max_batch='25' max_pending='50' vault_timeout='5000'/>");
            var report = await _server.SendSoapAsync("ReplicationExecutionResult", "<Item type='ReplicationTxn'><replication_status>Completed</replication_status></Item>");

            Assert.Equal("Vault replication is supported only with a valid subscription", pass.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("Vault replication is supported only with a valid subscription", report.SelectSingleNode("//faultstring")?.InnerText);
            // Neither refused call changed the job, which stays NotStarted.
            Assert.Equal("NotStarted", Assert.Single(await Jobs()).SelectSingleNode("replication_status").InnerText);
        }
    }
}
