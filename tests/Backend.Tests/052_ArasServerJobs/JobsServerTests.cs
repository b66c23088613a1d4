using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.AgentService;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// The scheduled jobs as the agent service (031) reaches them: the shipped Methods
    /// cjs_GetScheduledJobsToExecute and ProcessJob, which runs cjs_CreateJob and
    /// cjs_CalculateNextExecutionTime by name; cjs_RunJob, as 052's background service sends it; and
    /// a scheduled job added through AML, which its server events check and queue.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class JobsServerTests
    {
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string Schedule = "D0000000000000000000000000000001";
        private const string Method = "D0000000000000000000000000000002";
        private const string AddJobPart = "var part = innovator.newItem(\"Part\", \"add\"); part.setProperty(\"item_number\", item.getProperty(\"part\")); return part.apply();";

        internal static string[] Rows(InnovatorServerHost server, string sql, params string[] columns)
        {
            using var rows = server.Database.ExecuteSelectCommand(sql);
            var result = new System.Collections.Generic.List<string>();
            for (; !rows.Eof; rows.MoveNext())
            {
                result.Add(string.Join(" ", columns.Select(c => Convert.ToString(rows[c], CultureInfo.InvariantCulture))));
            }

            return result.ToArray();
        }

        [Fact]
        public async Task GetScheduledJobsToExecute_AnswersTheJobsWhoseTimeHasCome()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            string today = DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            server.Database.ExecuteSQL($"INSERT INTO application.SCHEDULED_JOBS (JOB_ID, EXECUTE_ON_DAY, EXECUTE_ON_TIME) VALUES ('PAST', 20240101, 235959), ('TODAY', {today}, 0), ('LATER', 99991231, 0)");

            var answer = await server.SendSoapAsync("ApplyMethod", "<Item type='Method' action='cjs_GetScheduledJobsToExecute'/>");

            Assert.Equal("PAST,TODAY", answer.SelectSingleNode("//Result")?.InnerText);
        }

        [Fact]
        public async Task ProcessJob_CreatesTheJobAndSchedulesTheNextRunFromTheLastOne()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Last run 09:00 UTC on 1 March 2025, that is 10:00 in Berlin; every 2 days.
            GetItemTests.Insert(server, "CJS_SCHEDULED_JOB", ("ID", Schedule), ("CONFIG_ID", Schedule), ("STATE", "Activated"), ("RUN_AS_USER", Admin), ("PARAMETERS", "{\"part\":\"P1\"}"),
                ("TIMEZONE", "Europe/Berlin"), ("CLASSIFICATION", "Daily"), ("SCHEDULE_EVERY", "2"), ("START_SCHEDULE_ON", "01/02/2025 10:00:00"),
                ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
            server.Database.ExecuteSQL($"INSERT INTO application.SCHEDULED_JOBS (JOB_ID, EXECUTE_ON_DAY, EXECUTE_ON_TIME) VALUES ('{Schedule}', 20250301, 90000)");

            var answer = await server.SendSoapAsync("ApplyMethod", $"<Item type='Method' action='ProcessJob'><scheduled_job_id>{Schedule}</scheduled_job_id></Item>");

            Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal(new[] { $"{Admin} {{\"part\":\"P1\"}}" }, Rows(server, $"SELECT USER_ID, PARAMETERS FROM innovator.CJS_JOB WHERE TEMPLATE = '{Schedule}'", "USER_ID", "PARAMETERS"));
            Assert.Equal(new[] { $"{Schedule} 20250303 90000" }, Rows(server, "SELECT JOB_ID, EXECUTE_ON_DAY, EXECUTE_ON_TIME FROM application.SCHEDULED_JOBS", "JOB_ID", "EXECUTE_ON_DAY", "EXECUTE_ON_TIME"));
        }

        [Fact]
        public async Task RunJob_RunsTheMethodOfTheJobsSchedule_AndRecordsItsSuccess_WhileTheServerAnswersOthers()
        {
            const string Job = "D0000000000000000000000000000003";
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            ServerMethodTests.AddMethod(server, Method, "AddJobPart", AddJobPart);
            GetItemTests.Insert(server, "CJS_SCHEDULED_JOB", ("ID", Schedule), ("CONFIG_ID", Schedule), ("METHOD", Method), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
            GetItemTests.Insert(server, "CJS_JOB", ("ID", Job), ("CONFIG_ID", Job), ("USER_ID", Admin), ("TEMPLATE", Schedule), ("PARAMETERS", "{\"part\":\"JOB-1\"}"), ("STATUS", "awaiting"),
                ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));

            // The user's identity list is stored by a first request: two first requests at once would both store it on the stand-in.
            await Apply(server, "<Item type='Part' action='get'/>");

            var run = Apply(server, $"<Item type='Method' action='cjs_RunJob'><job_id>{Job}</job_id></Item>");
            var other = Apply(server, "<Item type='Method' action='get' select='name'><name>AddJobPart</name></Item>");

            await Task.WhenAll(run, other).WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Null((await run).SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("AddJobPart", (await other).SelectSingleNode("//Result/Item/name")?.InnerText);
            Assert.Equal(new[] { "success" }, Rows(server, $"SELECT STATUS FROM innovator.CJS_JOB WHERE ID = '{Job}'", "STATUS"));
            Assert.Equal(new[] { "JOB-1" }, Rows(server, "SELECT ITEM_NUMBER FROM innovator.PART", "ITEM_NUMBER"));
        }

        [Fact]
        public async Task RunJob_SentTwiceAtOnce_RunsTheMethodOnce_AndRefusesTheOtherRun()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The method takes long enough for both runs to find the job awaiting before either request ends.
            ServerMethodTests.AddMethod(server, Method, "AddJobPart", "System.Threading.Thread.Sleep(3000); " + AddJobPart);
            string schedule = ((XmlElement)(await Apply(server, AddSchedule(DateTime.UtcNow.AddDays(1).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))).SelectSingleNode("//Result/Item")).GetAttribute("id");
            var job = (XmlElement)(await Apply(server, $"<Item type='cjs_Job' action='add'><user_id>{Admin}</user_id><template>{schedule}</template><parameters>{{\"part\":\"JOB-1\"}}</parameters></Item>")).SelectSingleNode("//Result/Item");
            string run = $"<Item type='Method' action='cjs_RunJob'><job_id>{job.GetAttribute("id")}</job_id></Item>";

            var answers = await Task.WhenAll(Apply(server, run), Apply(server, run)).WaitAsync(TimeSpan.FromSeconds(90));

            Assert.Equal(new[] { null, $"The job {job.GetAttribute("id")} has already started." }, answers.Select(a => a.SelectSingleNode("//faultstring")?.InnerText).OrderBy(f => f));
            Assert.Equal(new[] { "JOB-1" }, Rows(server, "SELECT ITEM_NUMBER FROM innovator.PART", "ITEM_NUMBER"));
        }

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        private static string AddSchedule(string start) => "<Item type='cjs_Scheduled Job' action='add'><name>Nightly</name><method>" + Method + "</method><run_as_user>" + Admin
            + "</run_as_user><parameters>{\"part\":\"AGENT-1\"}</parameters><timezone>UTC</timezone><classification>Once</classification><start_schedule_on>"
            + start + "</start_schedule_on></Item>";

        [Fact]
        public async Task AScheduledJobAddedThroughAml_IsRunWhenDue_ByTheAgentService()
        {
            string serverUrl = InnovatorServerHost.FreeLoopbackUrl(), oauthUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, InnovatorServerHost.LoopbackSettings(serverUrl, oauthUrl), serverUrl);
            using var oauth = new OAuthServerHost(serverUrl + "InnovatorServer.aspx", server.SigningCertificate, url: oauthUrl);
            ServerMethodTests.AddMethod(server, Method, "AddJobPart", AddJobPart);
            var added = await Apply(server, AddSchedule(DateTime.UtcNow.AddSeconds(5).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)));
            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            string schedule = ((XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            // The agent's jobs cycle runs as the administrator, with tokens from the test's OAuth server as the impersonating client that host registers.
            using var agent = AgentServiceTests.BuildAgent(serverUrl + "InnovatorServer.aspx", jobsCycles: "[{\"DB\":\"Backend\",\"User\":\"admin\",\"Interval\":1}]",
                clientId: "InnovatorServer", certificate: server.SigningCertificate);
            async Task<string> JobStatus() => (await Apply(server, $"<Item type='cjs_Job' action='get' select='status'><template>{schedule}</template></Item>")).SelectSingleNode("//Result/Item/status")?.InnerText;

            await agent.StartAsync();
            for (var until = DateTime.UtcNow.AddSeconds(60); await JobStatus() != "success" && DateTime.UtcNow < until;)
            {
                await Task.Delay(200);
            }
            await agent.StopAsync();

            Assert.Equal("success", await JobStatus());
            // A job run once leaves its schedule Deactivated, through the Activated state the agent promoted it to.
            Assert.Equal("Deactivated", (await Apply(server, $"<Item type='cjs_Scheduled Job' action='get' id='{schedule}' select='state'/>")).SelectSingleNode("//Result/Item/state")?.InnerText);
            Assert.NotNull((await Apply(server, "<Item type='Part' action='get' select='id'><item_number>AGENT-1</item_number></Item>")).SelectSingleNode("//Result/Item"));
        }

        [Fact]
        public async Task AScheduledJobStartingInThePast_IsRefused()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

            var answer = await Apply(server, AddSchedule("01/01/2020 10:00:00"));

            Assert.Equal("Start Schedule On must be later than now.", answer.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Empty(Rows(server, "SELECT ID FROM innovator.CJS_SCHEDULED_JOB", "ID"));
        }
    }
}
