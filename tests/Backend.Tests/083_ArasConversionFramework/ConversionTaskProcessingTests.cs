/*
 * Tests for conversion task processing that run against a SoapServer, which records every request
 * and answers each one through a callback built by Answer. Handler and Task build task AML whose
 * timestamps are set relative to now. LoadTask and the processor, manager and cycle classes then
 * talk to that server. Each test checks what was counted, fetched, run, locked and saved by
 * filtering the recorded requests by item type and action with SentItems. The areas covered are
 * the processor's Start, a task's completion and its Process branches, task creation by the
 * manager, processing cycles, and the locks they share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Management;
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Processing;
using Aras.ConversionFramework.Settings;
using Aras.I18NUtils;
using Aras.IOM;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ConversionFrameworkCore
{
    /// <summary>
    /// Every test opens its own SoapServer with using, so the recorded requests belong to that test
    /// only and the server is disposed at its end.
    /// </summary>
    public class ConversionTaskProcessingTests
    {
        /// <summary>
        /// The reply to ValidateUser gives the session user U1 and the time zone UTC, which is the
        /// same zone Ago writes timestamps in.
        /// </summary>
        private const string Session = "<Result><id>U1</id><i18nsessioncontext><time_zone>UTC</time_zone></i18nsessioncontext></Result>";
        /// <summary>
        /// Fault details carry this full type name in their type attribute to make a handler's
        /// fault count as a discard; the theory sets it against System.Exception.
        /// </summary>
        private const string DiscardType = "Aras.ConversionFramework.Exceptions.DiscardConversionTaskException";

        /// <summary>
        /// The defaults match the credentials every HttpServerConnection here uses. Leaving
        /// ConversionRuleName null makes the default cycle, which the tests use both for the
        /// processor and as a lock key.
        /// </summary>
        internal sealed class Cycle : IProcessingCycleSettings
        {
            public string DB { get; set; } = "db";
            public string User { get; set; } = "admin";
            public int Interval { get; set; } = 10;
            public int MaxBatch { get; set; } = 5;
            public string ConversionRuleName { get; set; }
        }

        /// <summary>
        /// Tests set only ProcessingCycles; both concurrency counts stay at zero.
        /// </summary>
        private sealed class Settings : IConversionSettings
        {
            public int ForceModeMaxConcurrentTasksCount { get; set; }
            public int ForceModeMaxConcurrentCyclesCount { get; set; }
            public IEnumerable<IProcessingCycleSettings> ProcessingCycles { get; set; }
        }

        /// <summary>
        /// Gives the current UTC time minus the given minutes, written for the UTC zone. For
        /// example, Ago(60) is one hour ago and Ago(0) is now.
        /// </summary>
        private static string Ago(double minutes) => DateTimeConverter.ToLocalString("UTC", DateTime.UtcNow.AddMinutes(-minutes));

        /// <summary>
        /// Builds one ConversionTaskEventHandler whose related Method has id "M" plus the handler
        /// id, with sort_order 128 and lock_dependencies 0. For example, Handler("H1", "OnConvert",
        /// "CT_Convert", "InProgress", 1, 60, 1) started an hour ago and finished a minute ago.
        /// </summary>
        private static string Handler(string id, string eventType, string method, string status = "NotStarted", int attempts = 0, double startedAgo = 0, double finishedAgo = 0) =>
            $"<Item type='ConversionTaskEventHandler' id='{id}'><event_type>{eventType}</event_type><status>{status}</status><sort_order>128</sort_order>"
            + $"<execution_attempt>{attempts}</execution_attempt><lock_dependencies>0</lock_dependencies><started_on>{Ago(startedAgo)}</started_on><finished_on>{Ago(finishedAgo)}</finished_on>"
            + $"<related_id><Item type='Method' id='M{id}'><name>{method}</name></Item></related_id></Item>";

        /// <summary>
        /// Task T1 is InProgress and started 60 minutes ago, and its rule R1 has cutoff 24, delay
        /// 10 and timeout 10. In the theory, finishedAgo values of 1 and 30 minutes fall on either
        /// side of the delay and timeout. A startedAgo of 48 * 60 minutes is the value that leads
        /// to a discard against the cutoff of 24.
        /// </summary>
        private static string Task(params string[] handlers) =>
            "<Item type='ConversionTask' id='T1'><status>InProgress</status><user_data>in</user_data><started_on>" + Ago(60) + "</started_on>"
            + "<rule_id><Item type='ConversionRule' id='R1'><cutoff>24</cutoff><delay>10</delay><timeout>10</timeout></Item></rule_id>"
            + "<Relationships>" + string.Concat(handlers) + "</Relationships></Item>";

        /// <summary>
        /// Picks the first Item under the SOAP Body, whether it sits directly under the action
        /// element or is wrapped in AML. Matching on local-name() makes namespace prefixes
        /// irrelevant. The result is null when the body has no Item.
        /// </summary>
        private static XmlElement Sent(XmlDocument body) => (XmlElement)body.SelectSingleNode("//*[local-name()='Body']/*/Item | //*[local-name()='Body']/*/AML/Item");

        /// <summary>
        /// Keeps the recorded requests in send order. Requests without an Item are dropped, and
        /// only items whose type and action attributes both match are kept.
        /// </summary>
        private static IEnumerable<XmlElement> SentItems(SoapServer server, string type, string action) =>
            server.Requests.Select(request => Sent(request.Body))
                .Where(item => item != null && item.GetAttribute("type") == type && item.GetAttribute("action") == action);

        /// <summary>
        /// Answers the session and what the test names; else a task sent by itself (a method, a
        /// lock) comes back as it went, and anything else gets an empty result.
        /// </summary>
        private static Func<string, XmlDocument, string> Answer(Func<XmlElement, string> methods) => (action, body) =>
        {
            // A login carries no Item to inspect, so the session is answered by action name alone.
            if (action == "ValidateUser")
            {
                return Session;
            }
            // When no Item was sent, the test's callback is never called and the default reply
            // decides.
            var item = Sent(body);
            // The test's answer wins, and returning null falls through. An unfiltered
            // ConversionTask (a lock, unlock or method call) is then echoed back. A query carrying
            // a where attribute, such as a count or a fetch, gets an empty Result and so finds no
            // tasks.
            return (item == null ? null : methods(item))
                ?? (item?.GetAttribute("type") == "ConversionTask" && !item.HasAttribute("where") ? $"<Result>{item.OuterXml}</Result>" : "<Result/>");
        };

        /// <summary>
        /// The AML is loaded into a local Item, so no request is sent until the task itself calls
        /// the server.
        /// </summary>
        private static ConversionTask LoadTask(SoapServer server, string aml)
        {
            var item = new Innovator(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null)).newItem();
            item.loadAML(aml);
            return new ConversionTask { Item = item };
        }

        [Fact]
        public void Start_TakesTaskOfItsRuleFromServer_RunsHandlerMethod_AndSavesTaskSucceeded()
        {
            // Only the fetch carries pagesize, and it gets one task with one OnBeforeConvert
            // handler. The CT_Prepare call returns the task with user_data changed, so the saved
            // update shows that the method's result was taken into the task.
            using var server = new SoapServer(Answer(item =>
            {
                if (item.HasAttribute("pagesize"))
                {
                    return $"<Result>{Task(Handler("H1", "OnBeforeConvert", "CT_Prepare"))}</Result>";
                }
                if (item.GetAttribute("action") == "CT_Prepare")
                {
                    item["user_data"].InnerText = "prepared";
                    return $"<Result>{item.OuterXml}</Result>";
                }
                return null;
            }));
            // With no settings and the rule name Pdf, this processor handles only tasks of that
            // rule.
            var processor = new InnovatorConversionTaskProcessor(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null), null, new Cycle { ConversionRuleName = "Pdf" });

            // The free slot count of 5 is expected to become the fetch's pagesize.
            processor.Start(5);

            var fetch = server.Requests.Select(request => Sent(request.Body)).First(item => item?.HasAttribute("pagesize") == true);
            Assert.Equal("5", fetch.GetAttribute("pagesize"));
            Assert.Contains("crule.[NAME] = 'Pdf'", fetch.GetAttribute("where"));
            Assert.Single(SentItems(server, "ConversionTask", "CT_Prepare"));
            var saved = SentItems(server, "ConversionTask", "update").Single();
            Assert.Equal("Succeeded", saved["status"].InnerText);
            Assert.Equal("prepared", saved["user_data"].InnerText);
            var handler = (XmlElement)saved.SelectSingleNode("Relationships/Item[@id='H1']");
            Assert.Equal("Succeeded", handler["status"].InnerText);
            // One run raises execution_attempt from 0 to 1.
            Assert.Equal("1", handler["execution_attempt"].InnerText);
            // Concat puts the locks before the unlocks whatever their order, so this line checks
            // for exactly one lock and one unlock, not for their order.
            Assert.Equal(new[] { "lock", "unlock" }, SentItems(server, "ConversionTask", "lock").Concat(SentItems(server, "ConversionTask", "unlock")).Select(item => item.GetAttribute("action")));
        }

        [Fact]
        public void Start_DefaultCycleSkipsRulesOfNamedCycles_AndFetchesNothingWithoutFreeSlot()
        {
            // Every query, the count included, gets two tasks back.
            using var server = new SoapServer(Answer(item => "<Result><Item type='ConversionTask' id='A'/><Item type='ConversionTask' id='B'/></Result>"));
            var settings = new Settings { ProcessingCycles = new[] { new Cycle { ConversionRuleName = "Pdf" }, new Cycle { ConversionRuleName = "O'Brien" } } };
            // This is a cycle without a rule name, given settings that name two other cycles.
            var processor = new InnovatorConversionTaskProcessor(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null), settings, new Cycle());

            processor.Start(2);

            // Only one request is sent, the count: its two tasks fill both slots given to
            // Start(2), so no fetch follows.
            var count = Sent(Assert.Single(server.Requests).Body);
            // The excluded names keep their settings order, and the quote in O'Brien is doubled to
            // O''Brien inside the SQL literal.
            Assert.Contains("NOT crule.[NAME] IN ('Pdf','O''Brien')", count.GetAttribute("where"));
        }

        [Fact]
        public void OnConvertCompleted_SavesResultFilesAndTaskSucceeded()
        {
            using var server = new SoapServer(Answer(item => null));
            // The handler is an OnConvert already in progress after one attempt, started 60
            // minutes and finished 1 minute ago.
            var task = LoadTask(server, Task(Handler("H1", "OnConvert", "CT_Convert", "InProgress", 1, 60, 1)));

            task.OnConvertCompleted(new ConversionResult(new[] { new FileConversionResult("F1", "pdf"), new FileConversionResult("F2", "thumbnail") }));

            var saved = SentItems(server, "ConversionTask", "update").Single();
            Assert.Equal("Succeeded", saved["status"].InnerText);
            var results = saved.SelectNodes("Relationships/Item[@type='ConversionTaskResult']").OfType<XmlElement>()
                .Select(result => (result["file_id"].InnerText, result["kind"].InnerText, result["sort_order"].InnerText));
            // Results take sort_order by position, in steps of 128: 0 for the first file and 128
            // for the second.
            Assert.Equal(new[] { ("F1", "pdf", "0"), ("F2", "thumbnail", "128") }, results);
            // Completing the task saves its results without running the OnConvert method again.
            Assert.Empty(SentItems(server, "ConversionTask", "CT_Convert"));
        }

        /// <summary>
        /// Each handler state takes its own branch: a retry inside the delay saves nothing, an
        /// OnConvert still inside its timeout waits, one past it fails, a handler past its cutoff
        /// or whose method faults with the discard exception discards the task (running the
        /// discarding handlers), any other fault fails it.
        /// </summary>
        [Theory]
        [InlineData("OnBeforeConvert", "Failed", 1, 30, 1, null, null)]
        [InlineData("OnConvert", "InProgress", 1, 30, 1, null, "InProgress")]
        [InlineData("OnConvert", "InProgress", 1, 60, 30, null, "Failed")]
        [InlineData("OnBeforeConvert", "Failed", 1, 48 * 60, 30, null, "Discarded")]
        [InlineData("OnBeforeConvert", "NotStarted", 0, 0, 0, DiscardType, "Discarded")]
        [InlineData("OnBeforeConvert", "NotStarted", 0, 0, 0, "System.Exception", "Failed")]
        public void Process_SavesTheStatusEachHandlerStateLeadsTo(string eventType, string status, int attempts, double startedAgo, double finishedAgo, string faultType, string expected)
        {
            // Only CT_Run is made to fault, and only in rows that give a fault type. The
            // af:exception type attribute decides which exception the task sees.
            using var server = new SoapServer(Answer(item => item.GetAttribute("action") == "CT_Run" && faultType != null
                ? $"<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>stop</faultstring><detail><af:exception xmlns:af='http://www.aras.com/InnovatorFault' type='{faultType}' message='stop'/></detail></SOAP-ENV:Fault>"
                : null));
            // H2 is the OnTaskDiscarding handler, and its CT_Cleanup call shows whether the
            // discard path ran.
            var task = LoadTask(server, Task(Handler("H1", eventType, "CT_Run", status, attempts, startedAgo, finishedAgo), Handler("H2", "OnTaskDiscarding", "CT_Cleanup")));

            task.Process();

            // An expected value of null means no update was sent at all. For example, the first
            // row's handler failed 1 minute ago, which is inside the delay of 10.
            Assert.Equal(expected, SentItems(server, "ConversionTask", "update").SingleOrDefault()?["status"].InnerText);
            // CT_Cleanup runs only on a discard.
            Assert.Equal(expected == "Discarded", SentItems(server, "ConversionTask", "CT_Cleanup").Any());
            // An error item is added on both failing and discarding outcomes, never on waiting or
            // skipped ones.
            Assert.Equal(expected == "Failed" || expected == "Discarded", SentItems(server, "ConversionTaskHandlerError", "add").Any());
            // The task is unlocked exactly once in every row, including rows that save nothing.
            Assert.Single(SentItems(server, "ConversionTask", "unlock"));
        }

        [Fact]
        public void Process_HandlerInsideItsDelay_RunsNoLaterStage()
        {
            using var server = new SoapServer(Answer(item => null));
            // H1 failed 1 minute ago, inside the delay, and H2 has not started. Process must stop
            // at H1.
            var task = LoadTask(server, Task(Handler("H1", "OnBeforeConvert", "CT_Prepare", "Failed", 1, 30, 1), Handler("H2", "OnConvert", "CT_Convert")));

            task.Process();

            Assert.Empty(SentItems(server, "ConversionTask", "CT_Convert"));
            Assert.Empty(SentItems(server, "ConversionTask", "update"));
        }

        [Fact]
        public void Process_OnConvertWaitingInsideItsTimeout_KeepsItsFinishedOn()
        {
            using var server = new SoapServer(Answer(item => null));
            // The handler started 30 minutes ago and finished 5 ago, which is inside the timeout
            // of 10.
            var handler = Handler("H1", "OnConvert", "CT_Convert", "InProgress", 1, 30, 5);
            // The handler is parsed separately because Ago depends on the moment it runs, so the
            // exact finished_on text written into the task must be read back from this copy.
            var loaded = new XmlDocument();
            loaded.LoadXml(handler);
            var task = LoadTask(server, Task(handler));

            task.Process();

            var saved = (XmlElement)SentItems(server, "ConversionTask", "update").Single().SelectSingleNode("Relationships/Item[@id='H1']");
            Assert.Equal("InProgress", saved["status"].InnerText);
            Assert.Equal(loaded.DocumentElement["finished_on"].InnerText, saved["finished_on"].InnerText);
        }

        /// <summary>
        /// The reply to any Method query. The added OnConvert handler is expected to point at this
        /// id.
        /// </summary>
        private const string DefaultMethod = "<Result><Item type='Method' id='9F6ABD00E4AC4A62A0ACE212EC152B68'><name>CT_Convert</name></Item></Result>";

        [Fact]
        public void CreateConversionTask_AddsTaskWithTemplateHandlersAndTheDefaultOnConvert()
        {
            // Only the Method lookup gets an answer. The add request is echoed back by Answer's
            // default.
            using var server = new SoapServer(Answer(item => item.GetAttribute("type") == "Method" ? DefaultMethod : null));
            var connection = new HttpServerConnection(server.Url, "db", "admin", "pw", null, null);
            var ruleItem = new Innovator(connection).newItem();
            // The rule has a single template: OnBeforeConvert at sort_order 128 with
            // lock_dependencies 1, calling M1.
            ruleItem.loadAML("<Item type='ConversionRule' id='R1'><Relationships><Item type='ConversionRuleEventTemplate' id='E1'><event_type>OnBeforeConvert</event_type>"
                + "<sort_order>128</sort_order><lock_dependencies>1</lock_dependencies><related_id><Item type='Method' id='M1'><name>CT_Prepare</name></Item></related_id></Item></Relationships></Item>");

            // The callback sets UserData before the add is sent, so "init" shows up in the saved
            // task.
            string id = new InnovatorConversionManager(connection).CreateConversionTask(new ConversionRule { Item = ruleItem }, task => task.UserData = "init");

            var added = SentItems(server, "ConversionTask", "add").Single();
            Assert.Equal(id, added.GetAttribute("id"));
            Assert.Equal(("NotStarted", "init", "R1"), (added["status"].InnerText, added["user_data"].InnerText, added["rule_id"]["Item"].GetAttribute("id")));
            var handlers = added.SelectNodes("Relationships/Item").OfType<XmlElement>()
                .Select(handler => (handler["event_type"].InnerText, handler["sort_order"].InnerText, handler["lock_dependencies"].InnerText, handler["related_id"]["Item"].GetAttribute("id")));
            // The template handler comes first, and the default OnConvert follows it at 256 with
            // lock_dependencies 0.
            Assert.Equal(new[] { ("OnBeforeConvert", "128", "1", "M1"), ("OnConvert", "256", "0", "9F6ABD00E4AC4A62A0ACE212EC152B68") }, handlers);
        }

        [Theory]
        [InlineData("1", 1)]
        [InlineData("0", 0)]
        public void ProcessRequest_ForFileEvent_CreatesTaskOnlyWhenTheRuleHandlerApproves(string approval, int tasks)
        {
            // Getting the file yields file type FT1. Any other File action, here the approval
            // method, returns the approval text. The rule query returns a rule with one
            // OnTaskCreating handler calling CT_Approve.
            using var server = new SoapServer(Answer(item => item.GetAttribute("type") switch
            {
                "File" when item.GetAttribute("action") == "get" => "<Result><Item type='File' id='F1'><file_type>FT1</file_type></Item></Result>",
                "File" => $"<Result>{approval}</Result>",
                "ConversionRule" => "<Result><Item type='ConversionRule' id='R1'><Relationships><Item type='ConversionRuleEventHandler' id='RH1'><event_type>OnTaskCreating</event_type>"
                    + "<sort_order>1</sort_order><related_id><Item type='Method' id='MA'><name>CT_Approve</name></Item></related_id></Item></Relationships></Item></Result>",
                "Method" => DefaultMethod,
                _ => null,
            }));
            var eventArg = new XmlDocument();
            // The event arguments describe an onAfterAdd of file F1.
            eventArg.LoadXml("<Item type='File' id='F1' action='onAfterAdd'/>");

            new InnovatorConversionManager(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null)).ProcessRequest("F1", eventArg);

            // Rules are looked up by the file's type, FT1.
            Assert.Contains("<related_id>FT1</related_id>", SentItems(server, "ConversionRule", "get").Single().OuterXml);
            Assert.Single(SentItems(server, "File", "CT_Approve"));
            var added = SentItems(server, "ConversionTask", "add").ToList();
            // The approval "1" creates one task, and "0" creates none.
            Assert.Equal(tasks, added.Count);
            Assert.All(added, task => Assert.Equal(("F1", "FT1"), (task["file_id"].InnerText, task["file_type"].InnerText)));
        }

        [Fact]
        public void ProcessRequest_RefusesTaskPayloadWithoutFile()
        {
            using var server = new SoapServer(Answer(item => null));
            var eventArg = new XmlDocument();
            // This add payload has a file_type and a rule_id but no file_id.
            eventArg.LoadXml("<Item type='ConversionTask' action='add'><file_type>FT1</file_type><rule_id>R1</rule_id></Item>");

            Assert.Throws<InvalidOperationException>(() => new InnovatorConversionManager(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null)).ProcessRequest(null, eventArg));
            // The payload is refused before any request reaches the server.
            Assert.Empty(server.Requests);
        }

        [Fact]
        public void ProcessingCycle_RunsTheProcessorUntilStopped()
        {
            using var server = new SoapServer(Answer(item => null));
            // This is a default cycle with no settings.
            var cycle = new ConversionTaskProcessingCycle(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null), null, new Cycle());

            cycle.Start();
            // The wait goes on until at least two requests arrive, showing more than one pass ran,
            // and gives up after 10 seconds.
            SpinWait.SpinUntil(() => server.Requests.Count >= 2, TimeSpan.FromSeconds(10));
            cycle.Stop();

            Assert.True(cycle.IsStopped);
            Assert.True(server.Requests.Count >= 2);
            // Starting a cycle that is already running throws, so a second Stop is needed to end
            // the first Start.
            Assert.Throws<InvalidOperationException>(() => { cycle.Start(); cycle.Start(); });
            cycle.Stop();
        }

        /// <summary>
        /// Two cycles of one database and rule take turns: each counts its free slots and fetches
        /// its tasks before the other counts, so they never claim the same tasks at once.
        /// </summary>
        [Fact]
        public void ProcessingCycles_OfOneDbAndRuleNeverCountAndFetchAtOnce()
        {
            // The 20 ms pause on every answer widens the window in which the two cycles could
            // overlap.
            using var server = new SoapServer(Answer(item =>
            {
                Thread.Sleep(20);
                return null;
            }));
            // Both cycles share the db and the rule Pdf, each on its own connection.
            var cycles = Enumerable.Range(0, 2).Select(_ => new ConversionTaskProcessingCycle(new HttpServerConnection(server.Url, "db", "admin", "pw", null, null), null, new Cycle { ConversionRuleName = "Pdf" })).ToList();

            cycles.ForEach(cycle => cycle.Start());
            Thread.Sleep(1500);
            cycles.ForEach(cycle => cycle.Stop());

            // Each task query becomes one letter: f for a fetch, which carries pagesize, and c for
            // a count.
            var steps = string.Concat(SentItems(server, "ConversionTask", "get").Select(item => item.HasAttribute("pagesize") ? "f" : "c"));
            Assert.True(steps.Length > 10, steps);
            // An empty count leaves slots free, so each count should be followed by its fetch. Two
            // c letters in a row would mean that one cycle counted while the other still had a
            // fetch to make.
            Assert.DoesNotContain("cc", steps);
        }

        [Fact]
        public void ProcessingCyclesLocks_CyclesOfOneDbAndRuleShareALock_OthersTheDefault()
        {
            // Two Pdf cycles and one default cycle are given.
            var locks = new ProcessingCyclesLocks(new[] { new Cycle { ConversionRuleName = "Pdf" }, new Cycle { ConversionRuleName = "Pdf" }, new Cycle() });

            // Separate Cycle instances with the same database and rule map to the same lock
            // object.
            Assert.Same(locks[new Cycle { ConversionRuleName = "Pdf" }], locks[new Cycle { ConversionRuleName = "Pdf" }]);
            Assert.NotSame(locks[new Cycle { ConversionRuleName = "Pdf" }], locks[new Cycle()]);
            // A null key and a cycle for a database not among those given both get the same
            // default lock.
            Assert.Same(locks[null], locks[new Cycle { DB = "other" }]);
        }
    }
}
