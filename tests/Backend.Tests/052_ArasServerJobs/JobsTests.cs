/*
 * Runs the jobs assembly's internal methods directly, without a full server. An Autofac container
 * supplies their dependencies, most of them DispatchProxy objects that route every call to a
 * lambda. A local SoapServer answers the requests they send back through a logged-in
 * HttpServerConnection. Tests seed SQL into a TestDatabase, set _items to choose SOAP replies and
 * call Run with a type name. They then inspect outDom, the queue table or the recorded requests.
 * xUnit builds a new instance per test, so _items and the container never carry over between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Jobs;
using Aras.Server.Jobs.ScheduledJobQueue;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Autofac;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Jobs
{
    public sealed class JobsTests : IDisposable
    {
        /// <summary>
        /// The tables the internal methods read and write. IDatabase.InnDatabase and the
        /// transaction manager both hand out this same instance, so writes made inside a
        /// transaction are seen by later queries.
        /// </summary>
        private readonly TestDatabase _db = new TestDatabase();
        private readonly IContainer _container;
        private readonly SoapServer _server;
        private readonly HttpServerConnection _connection;
        /// <summary>
        /// Collects the first argument of every ISecurityPermissions call.
        /// </summary>
        private readonly List<object> _granted = new List<object>();
        /// <summary>
        /// Chooses the SOAP reply for every request the constructor does not handle itself. The
        /// default is an empty Result; tests replace it before calling Run.
        /// </summary>
        private Func<XmlElement, string> _items = item => "<Result/>";

        public JobsTests()
        {
            // The server's SOAP endpoint: the scheduling methods it would run itself are run here
            // through this part's own classes; the rest is answered by the test.
            _server = new SoapServer((action, body) =>
            {
                var item = (XmlElement)body.SelectSingleNode("//Item");
                // Login sends ValidateUser. Answering id U1 makes U1 the connection's user, which
                // RunJob compares with a job's USER_ID, as the refusal
                // "UserHasNoPermissionsToRunJob U1 J1" shows.
                if (action == "ValidateUser") return "<Result><id>U1</id></Result>";
                // Nested cjs_CalculateNextExecutionTime requests, such as ProcessJob's, run the
                // real internal method and answer only its Result node.
                if (item.GetAttribute("action") == "cjs_CalculateNextExecutionTime")
                    return Run("CalculateNextExecutionTime", body).GetResultNodeFromResponse().OuterXml;
                return _items(item);
            });
            _connection = new HttpServerConnection(_server.Url, "db", "U1", "pw", null, null);
            // The connection logs in once here, and every internal method resolved later shares
            // this session.
            _connection.Login();

            var builder = new ContainerBuilder();
            // Only the InnDatabase getter is answered; any other IDatabase member throws
            // NotSupportedException naming it. ExternallyOwned stops the container from disposing
            // these instances when it is disposed.
            builder.RegisterInstance(Fake<IDatabase>((m, a) => m == "get_InnDatabase" ? _db : throw new NotSupportedException(m))).ExternallyOwned();
            // Errors turns a message name and its parameters into plain text, so assertions
            // compare exact strings like "JobAlreadyStarted J1".
            builder.RegisterInstance<IErrorLookup>(new Errors());
            builder.RegisterInstance<IServerConnection>(_connection).ExternallyOwned();
            // Each call records its first argument and returns a new CancellationTokenSource to
            // the caller.
            builder.RegisterInstance(Fake<ISecurityPermissions>((m, a) => { _granted.Add(a[0]); return new CancellationTokenSource(); }));
            // Every member answers the same URL. CreateJob copies it into the queued message's
            // InnovatorServerUrl.
            builder.RegisterInstance(Fake<IServerEnvironment>((m, a) => new Uri("http://127.0.0.1/InnovatorServer/")));
            // Runs the callback at once against _db and returns null, so work done in a
            // transaction lands directly in the tables with nothing to roll back.
            builder.RegisterInstance(Fake<ITransactionManager>((m, a) => { ((Action<InnovatorDatabase>)a[0])(_db); return null; }));
            // Answers a CacheMethodInfo whose Id is the requested method id, so the evaluator
            // below can quote it, as in "ran M1 on P1".
            builder.RegisterInstance(Fake<ICacheMethod>((m, a) => new CacheMethodInfo { Id = (string)a[0] }));
            builder.RegisterInstance(Fake<IMethodEvaluator>((m, a) =>
            {
                // The job's method: it answers with the part it was given, or fails without one.
                var part = ((XmlDocument)a[1]).SelectSingleNode("//part")?.InnerText;
                var outDom = (XmlDocument)a[2];
                // Failure is signalled twice: as an error written into outDom and as a false
                // return value.
                if (part == null) outDom.SetErrorMessage("1", "no part");
                else outDom.MakeBordersImplementation().InnerText = "ran " + ((CacheMethodInfo)a[0]).Id + " on " + part;
                return part != null;
            }));
            // Every ILogger<T> resolves to NullLogger<T>, so log output is dropped.
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            builder.RegisterActionProcessor();
            builder.RegisterModule(new ArasJobsModule());
            // Registers the internal methods as their own types, so Run can resolve them by the
            // Type it loads.
            builder.RegisterAssemblyTypes(typeof(ArasJobsModule).Assembly).AssignableTo<IInternalMethod>().AsSelf();
            _container = builder.Build();
        }

        /// <summary>
        /// Disposes in reverse order of creation, so the container goes while the SOAP server and
        /// database it used are still alive.
        /// </summary>
        public void Dispose()
        {
            _container.Dispose();
            _server.Dispose();
            _db.Dispose();
        }

        /// <summary>The internal method as the server runs it: found by the type name its Method item holds.</summary>
        private XmlDocument Run(string method, XmlDocument inDom)
        {
            var outDom = new XmlDocument();
            outDom.MakeBordersImplementation();
            // throwOnError true fails at once on an unknown name. Dotted names like
            // Validation.ValidateScheduledJob resolve because the dot extends the namespace.
            var type = Type.GetType($"Aras.Server.Jobs.InternalMethods.{method},Aras.Server.Jobs", true);
            ((IInternalMethod)_container.Resolve(type)).Main(inDom, outDom, null);
            return outDom;
        }

        private XmlDocument Run(string method, string aml)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(aml);
            return Run(method, inDom);
        }

        /// <summary>
        /// Queue rows as "JOB_ID day time" text, ordered by JOB_ID so comparisons do not depend on
        /// storage order.
        /// </summary>
        private string[] ScheduleRows() => _db.ExecuteSelectCommand("SELECT JOB_ID, EXECUTE_ON_DAY, EXECUTE_ON_TIME FROM application.SCHEDULED_JOBS ORDER BY JOB_ID")
            .Enumerate().Select(r => $"{r["JOB_ID"]} {r["EXECUTE_ON_DAY"]} {r["EXECUTE_ON_TIME"]}").ToArray();

        /// <summary>
        /// Item elements of the requests the SOAP server recorded, keeping those whose action
        /// attribute matches.
        /// </summary>
        private IEnumerable<XmlElement> Sent(string action) => _server.Requests.Select(r => (XmlElement)r.Body.SelectSingleNode("//Item"))
            .Where(i => i.GetAttribute("action") == action);

        [Fact]
        public void ProcessJob_ActivatesAnInactiveScheduleAndDeactivatesItWhenNoRunIsLeft()
        {
            // A queue row already exists for SJ2. The schedule comes back Inactive and run-once,
            // so processing has to activate it and then, with no run left, deactivate it.
            _db.ExecuteSQL("INSERT INTO application.SCHEDULED_JOBS (JOB_ID, EXECUTE_ON_DAY, EXECUTE_ON_TIME) VALUES ('SJ2', 20250301, 90000)");
            // Only the schedule get is answered. CreateJob and PromoteItem requests get an empty
            // Result.
            _items = item => item.GetAttribute("type") == "cjs_Scheduled Job" && item.GetAttribute("action") == "get"
                ? "<Result><Item type='cjs_Scheduled Job' id='SJ2'><state>Inactive</state><run_as_user>U7</run_as_user><parameters>{}</parameters>" +
                  "<timezone>UTC</timezone><classification>Once</classification><start_schedule_on>01/03/2025 09:00:00</start_schedule_on></Item></Result>"
                : "<Result/>";

            Run("ProcessJob", "<Item type='Method' action='ProcessJob'><scheduled_job_id>SJ2</scheduled_job_id></Item>");

            Assert.Single(Sent("cjs_CreateJob"));
            // Two promotions, in that order, and the queue row is removed because the calculation
            // answers no next run for a run-once schedule.
            Assert.Equal(new[] { "Activated", "Deactivated" }, Sent("PromoteItem").Select(i => i.GetItemProperty("state")));
            Assert.Empty(ScheduleRows());
        }

        /// <summary>
        /// Wall-clock times in each row are Berlin's; the expected answer is the UTC day and HHmmss
        /// time. Daily every 3 from 30/03 01:30 gives 02/04 01:30 on UTC+2, which is 20250401
        /// 233000, the previous UTC day. Weekly every 2 from Thursday 06/03 skips a week to Monday
        /// 17/03 08:00 on UTC+1, so 70000. Day 31 after 28/02 is 31/03, already UTC+2, so 60000.
        /// Last Friday after 28/03 is 25/04. Second Tuesday every 2 months with no last run goes
        /// from the start 20/04 to 10/06 09:00, so 70000.
        /// </summary>
        [Theory]
        [InlineData("<classification>Daily</classification><schedule_every>3</schedule_every><last_executed_on>30/03/2025 01:30:00</last_executed_on>", "20250401 233000")]
        [InlineData("<classification>Weekly</classification><schedule_every>2</schedule_every><weekly_days_of_week>Monday,Thursday</weekly_days_of_week><last_executed_on>06/03/2025 08:00:00</last_executed_on>", "20250317 70000")]
        [InlineData("<classification>Monthly, Numbered Day</classification><schedule_every>1</schedule_every><monthly_on_day_number>31</monthly_on_day_number><last_executed_on>28/02/2025 08:00:00</last_executed_on>", "20250331 60000")]
        [InlineData("<classification>Monthly, Relative Day</classification><schedule_every>1</schedule_every><monthly_relative_day_of_month>Last</monthly_relative_day_of_month><monthly_relative_day_of_week>friday</monthly_relative_day_of_week><last_executed_on>28/03/2025 08:00:00</last_executed_on>", "20250425 60000")]
        [InlineData("<classification>Monthly, Relative Day</classification><schedule_every>2</schedule_every><monthly_relative_day_of_month>Second</monthly_relative_day_of_month><monthly_relative_day_of_week>Tuesday</monthly_relative_day_of_week>", "20250610 70000")]
        [InlineData("<classification>Daily</classification><schedule_every>1</schedule_every><last_executed_on>05/03/2025 08:00:00</last_executed_on><end_schedule_on>06/03/2025 07:59:59</end_schedule_on>", null)]
        [InlineData("<classification>Once</classification><last_executed_on>05/03/2025 08:00:00</last_executed_on>", null)]
        public void CalculateNextExecutionTime_AnswersTheNextRunInUtcOrNoneAfterTheEnd(string schedule, string expected)
        {
            // Berlin is UTC+1 until 30 March 2025 and UTC+2 from then on.
            var outDom = Run("CalculateNextExecutionTime",
                $"<Item type='cjs_Scheduled Job' action='cjs_CalculateNextExecutionTime'><id>SJ</id><timezone>Europe/Berlin</timezone><start_schedule_on>20/04/2025 09:00:00</start_schedule_on>{schedule}</Item>");

            var item = outDom.SelectSingleNode("//Result/Item");
            // No Result Item means no further run. Daily's next run at 06/03 08:00 falls one
            // second after end_schedule_on, and a Once schedule that has run has nothing left. The
            // expected null matches both.
            Assert.Equal(expected, item == null ? null : item.GetItemProperty("executeOnDayInt") + " " + item.GetItemProperty("executeOnTimeInt"));
        }

        [Fact]
        public void WeeklyFirstRun_OnAStartDayLaterThisWeekAtAnEarlierClockTime_IsTheStartItself()
        {
            // Monday 10 March 2025 10:00; the job starts on Wednesday 12 March at 09:00, its only day.
            var start = new DateTime(2025, 3, 12, 9, 0, 0);
            var job = new Aras.Server.Jobs.InternalMethods.Models.RecurringWeeklyJobItem(
                new Aras.Server.Jobs.InternalMethods.Models.ScheduledJobItem("SJ", "UTC", "Weekly", start) { ScheduleEvery = 1 }, "Wednesday");

            // With no last run and now Monday 10:00 UTC, the Wednesday start two days ahead is
            // still the first run, even though its 09:00 is earlier in the day than now.
            var next = Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Weekly.WeeklyScheduler.GetNextWeeklyExecutionDate(
                job, null, new DateTime(2025, 3, 10, 10, 0, 0, DateTimeKind.Utc));

            // DateTime equality compares ticks only, so the Unspecified start equals an answer of
            // any Kind at the same time.
            Assert.Equal(start, next);
        }

        [Fact]
        public void CreateJob_StoresTheJobAndQueuesItForItsUsersLogin()
        {
            // User requests answer a login name. Every other request, including the job add,
            // answers a cjs_Job with id J9, the id the queued message must carry.
            _items = item => item.GetAttribute("type") == "User"
                ? "<Result><Item type='User'><login_name>alice</login_name></Item></Result>"
                : "<Result><Item type='cjs_Job' id='J9'/></Result>";
            var received = new TaskCompletionSource<QueueMessage<JobMessage>>();
            // The subscription exists before Run, so the message CreateJob publishes is caught.
            // Consumption is started without awaiting it, and the using disposes the subscription
            // at the end.
            using var consumer = _container.Resolve<IMessageBus<QueueMessage<JobMessage>, JobMessage>>()
                .Subscribe((message, token) => { received.TrySetResult(message); return Task.CompletedTask; });
            _ = consumer.StartConsumption();

            Run("CreateJob", "<Item type='Method' action='cjs_CreateJob'><user_id>U7</user_id><template>SJ1</template><parameters><part>P1</part></parameters></Item>");

            var added = Assert.Single(Sent("add"));
            // Parameters pass through as their inner XML text, unchanged.
            Assert.Equal(new[] { "U7", "SJ1", "<part>P1</part>" }, new[] { "user_id", "template", "parameters" }.Select(p => added.GetItemProperty(p)));
            // Waits up to 5 seconds, since consumption runs asynchronously.
            Assert.True(received.Task.Wait(5000));
            // The message pairs the new job's id with its user's login rather than the user id. It
            // also carries the connection's database name and the URL from IServerEnvironment.
            Assert.Equal(new JobMessage("J9", "alice"), received.Task.Result.PayloadItem);
            Assert.Equal(("db", "http://127.0.0.1/InnovatorServer/"), (received.Task.Result.DatabaseName, received.Task.Result.InnovatorServerUrl));
        }

        [Theory]
        [InlineData("{\"part\":\"P1\"}", "success", "ran M1 on P1")]
        [InlineData("{}", "failed", "no part")]
        public void RunJob_RunsTheMethodOfTheJobsScheduleAndRecordsTheOutcome(string parameters, string status, string message)
        {
            // The job points to schedule SJ1, whose METHOD M1 the evaluator receives. A part in
            // the parameters JSON makes the evaluator succeed; an empty object makes it fail.
            _db.ExecuteSQL($"INSERT INTO innovator.CJS_JOB (ID, USER_ID, PARAMETERS, STATUS, TEMPLATE) VALUES ('J1', 'u1', '{parameters}', 'awaiting', 'SJ1'); INSERT INTO innovator.CJS_SCHEDULED_JOB (ID, METHOD) VALUES ('SJ1', 'M1')");

            Run("RunJob", "<Item type='Method' action='cjs_RunJob'><job_id>J1</job_id></Item>");

            var edits = Sent("edit").ToArray();
            // Two edits, in order: in_progress with started_on, then the outcome. finished_on is
            // set only on success. result_message contains the evaluator's text or its error.
            Assert.Equal(new[] { "in_progress", status }, edits.Select(e => e.GetItemProperty("status")));
            Assert.Equal("__now()", edits[0].GetItemProperty("started_on"));
            Assert.Equal(status == "success" ? "__now()" : null, edits[1].GetItemProperty("finished_on"));
            Assert.Contains(message, edits[1].GetItemProperty("result_message"));
        }

        [Theory]
        [InlineData("in_progress", "U1", "JobAlreadyStarted J1")]
        [InlineData("awaiting", "U2", "UserHasNoPermissionsToRunJob U1 J1")]
        public void RunJob_RefusesAStartedJobOrAnotherUsersJob(string jobStatus, string owner, string error)
        {
            // The doubled braces in the interpolated string write a literal {} as the parameters.
            _db.ExecuteSQL($"INSERT INTO innovator.CJS_JOB (ID, USER_ID, PARAMETERS, STATUS, TEMPLATE) VALUES ('J1', '{owner}', '{{}}', '{jobStatus}', 'SJ1')");

            var e = Assert.Throws<InnovatorServerException>(() => Run("RunJob", "<Item type='Method' action='cjs_RunJob'><job_id>J1</job_id></Item>"));

            Assert.Equal(error, e.Message);
            // Either refusal throws before any edit is sent, so the job row is untouched.
            Assert.Empty(Sent("edit"));
        }

        /// <summary>
        /// Each row breaks one rule and expects that rule's message name, with parameters appended
        /// by Errors. The rules: a past start, an end equal to the start, schedule_every 0, day
        /// number 32, and Weekly without its days (reported as the On field). For ACT, changing the
        /// timezone of an activated schedule is refused, while resending its stored fields passes
        /// even with a past start.
        /// </summary>
        [Theory]
        [InlineData("NEW", "<timezone>UTC</timezone><start_schedule_on>01/01/2020 10:00:00</start_schedule_on><classification>Once</classification>", "StartScheduleOnMustBeGreaterCurrentTime")]
        [InlineData("NEW", "<timezone>UTC</timezone><start_schedule_on>01/01/2099 10:00:00</start_schedule_on><classification>Once</classification><end_schedule_on>01/01/2099 10:00:00</end_schedule_on>", "EndScheduleOnMustBeGreaterStartScheduleOn")]
        [InlineData("NEW", "<timezone>UTC</timezone><start_schedule_on>01/01/2099 10:00:00</start_schedule_on><classification>Daily</classification><schedule_every>0</schedule_every>", "InvalidEveryValue")]
        [InlineData("NEW", "<timezone>UTC</timezone><start_schedule_on>01/01/2099 10:00:00</start_schedule_on><classification>Monthly, Numbered Day</classification><schedule_every>1</schedule_every><monthly_on_day_number>32</monthly_on_day_number>", "InvalidOnDayNumberValue")]
        [InlineData("NEW", "<timezone>UTC</timezone><start_schedule_on>01/01/2099 10:00:00</start_schedule_on><classification>Weekly</classification><schedule_every>1</schedule_every>", "ScheduledJobFieldIsRequired On")]
        [InlineData("ACT", "<start_schedule_on>01/01/2020 10:00:00</start_schedule_on><classification>Once</classification><name>Nightly</name><timezone>Europe/Berlin</timezone>", "ActivatedScheduledJobUpdate timezone")]
        [InlineData("ACT", "<start_schedule_on>01/01/2020 10:00:00</start_schedule_on><classification>Once</classification><name>Nightly</name><timezone>UTC</timezone>", null)]
        public void ValidateScheduledJob_RefusesTheFirstWrongSetting(string id, string fields, string error)
        {
            // ACT is answered as an Activated schedule with stored UTC settings. Any other id gets
            // a not-found Fault, so NEW is validated as a new schedule.
            _items = item => item.GetAttribute("id") == "ACT"
                ? "<Result><Item type='cjs_Scheduled Job' id='ACT'><state>Activated</state><name>Nightly</name><classification>Once</classification><timezone>UTC</timezone><start_schedule_on>01/01/2020 10:00:00</start_schedule_on></Item></Result>"
                : "<SOAP-ENV:Fault><faultcode>0</faultcode><faultstring>No items of type cjs_Scheduled Job found.</faultstring></SOAP-ENV:Fault>";

            // Record.Exception answers null when validation passes, so the null row compares
            // equal.
            var e = Record.Exception(() => Run("Validation.ValidateScheduledJob", $"<Item type='cjs_Scheduled Job' action='edit'><id>{id}</id>{fields}</Item>"));

            Assert.Equal(error, e?.Message);
        }

        /// <summary>
        /// Creates a DispatchProxy implementing T and routes every call, property getters such as
        /// get_InnDatabase included, to answer with the member name and arguments.
        /// </summary>
        private static T Fake<T>(Func<string, object[], object> answer)
        {
            var proxy = DispatchProxy.Create<T, Proxy>();
            ((Proxy)(object)proxy).Answer = answer;
            return proxy;
        }

        /// <summary>
        /// Left unsealed and with a default constructor, as DispatchProxy.Create requires of its
        /// proxy type.
        /// </summary>
        public class Proxy : DispatchProxy
        {
            public Func<string, object[], object> Answer;

            protected override object Invoke(MethodInfo targetMethod, object[] args) => Answer(targetMethod.Name, args);
        }

        /// <summary>
        /// Echoes the message name and up to two parameters separated by spaces. The other
        /// overloads throw, so any call to them fails the test.
        /// </summary>
        private sealed class Errors : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name + " " + par1;
            public string Lookup(string name, string par1, string par2) => name + " " + par1 + " " + par2;
            public string Lookup(string name, object par1, string par2, string par3) => throw new NotSupportedException();
            public string Lookup(string name, params object[] parameters) => throw new NotSupportedException();
        }
    }
}
