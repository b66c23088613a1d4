/*
 * Drives the server's conversion-task actions end to end by sending SOAP ApplyAML calls to a
 * hosted server whose database is seeded with direct row inserts. AddRule and AddTask seed one
 * fixed rule, its converter method, a running task and that task's OnConvert handler. TaskAml
 * builds the task XML the way the conversion service sends it. Each test starts a fresh
 * ConverterServer, seeds it, sends one action and then reads the task back with a get to check its
 * status, results or error. Listeners stand in for the agent and conversion services and record
 * every request, and tests that start background work poll the task until it reaches a final
 * status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aras.I18NUtils;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Backend.Tests.Watermarking;
using Xunit;

namespace Backend.Tests.ConversionActivities
{
    /// <summary>
    /// A conversion task added at the server: its onAfterAdd events (the shipped Methods
    /// OnAfterAddConversionTask and SendOnCreateTaskNotification) read its rule into it and ask the
    /// agent service, played by a listener at the operating parameter AgentServiceUrl, to start it.
    /// A task asked for by name (CreateConversionTask) and the result the conversion service sends
    /// back on a task (HandleConversionResult) go as their users send them.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ConversionTaskServerTests
    {
        /// <summary>
        /// Permission id that every row these tests insert carries.
        /// </summary>
        private const string Permission = "5DCBFD23621BF68173B5FCFD4D04727C";

        /// <summary>
        /// Returns a time the given number of minutes before now, turned from UTC into the server's
        /// local string form; Ago(60) is one hour ago and serves as started_on, while Ago(1) serves
        /// as finished_on.
        /// </summary>
        private static string Ago(double minutes) => DateTimeConverter.ToLocalString("UTC", DateTime.UtcNow.AddMinutes(-minutes));

        private static void AddRule(InnovatorServerHost server)
        {
            // A rule named Pdf, enabled, with delay 10, timeout 10 and cutoff 24. Its id is fixed
            // so that tasks, handlers and TaskAml can all point at it.
            GetItemTests.Insert(server, "CONVERSIONRULE", ("ID", "E0000000000000000000000000000038"), ("CONFIG_ID", "E0000000000000000000000000000038"), ("NAME", "Pdf"),
                ("ENABLED", "1"), ("DELAY", "10"), ("TIMEOUT", "10"), ("CUTOFF", "24"), ("PERMISSION_ID", Permission));
            // CT_Convert, an internal and current method, which is the handler's related method in
            // AddTask and TaskAml.
            GetItemTests.Insert(server, "METHOD", ("ID", "E1000000000000000000000000000038"), ("CONFIG_ID", "E1000000000000000000000000000038"), ("NAME", "CT_Convert"),
                ("METHOD_TYPE", "Internal"), ("IS_CURRENT", "1"), ("PERMISSION_ID", Permission));
        }

        private static void AddTask(InnovatorServerHost server)
        {
            // The stored task keeps user_data "stored" while TaskAml sends "in", so a test can
            // tell which value the action keeps.
            GetItemTests.Insert(server, "CONVERSIONTASK", ("ID", "E6000000000000000000000000000038"), ("CONFIG_ID", "E6000000000000000000000000000038"), ("RULE_ID", "E0000000000000000000000000000038"),
                ("STATUS", "InProgress"), ("USER_DATA", "stored"), ("PERMISSION_ID", Permission));
            // One OnConvert handler at sort order 128 links the task to CT_Convert and matches the
            // handler that TaskAml carries.
            GetItemTests.Insert(server, "CONVERSIONTASKEVENTHANDLER", ("ID", "E7000000000000000000000000000038"), ("SOURCE_ID", "E6000000000000000000000000000038"),
                ("RELATED_ID", "E1000000000000000000000000000038"), ("EVENT_TYPE", "OnConvert"), ("STATUS", "InProgress"), ("SORT_ORDER", "128"), ("PERMISSION_ID", Permission));
        }

        /// <summary>A running task as the conversion service holds it, with the result of its conversion, sent with that action.</summary>
        private static string TaskAml(string action, string handlerUserData) =>
            $"<AML><Item type='ConversionTask' id='E6000000000000000000000000000038' action='{action}'>"
                + $"<status>InProgress</status><user_data>in</user_data><started_on>{Ago(60)}</started_on>"
                + "<rule_id><Item type='ConversionRule' id='E0000000000000000000000000000038'><name>Pdf</name><cutoff>24</cutoff><delay>10</delay><timeout>10</timeout></Item></rule_id>"
                + "<conversion_result>{\"Result\":[{\"FileID\":\"F9\",\"Kind\":\"pdf\"}]}</conversion_result>"
                + "<Relationships><Item type='ConversionTaskEventHandler' id='E7000000000000000000000000000038'><event_type>OnConvert</event_type><status>InProgress</status><sort_order>128</sort_order>"
                + $"<execution_attempt>1</execution_attempt><lock_dependencies>0</lock_dependencies><started_on>{Ago(60)}</started_on><finished_on>{Ago(1)}</finished_on>{handlerUserData}"
                + "<related_id><Item type='Method' id='E1000000000000000000000000000038'><name>CT_Convert</name></Item></related_id></Item></Relationships></Item></AML>";

        /// <summary>
        /// Creating a task by name should yield a NotStarted task with the given file, plus an
        /// OnConvert handler copied from the rule's event template.
        /// </summary>
        [Fact]
        public async Task CreateConversionTask_AsTheMessagesSendIt_AddsATaskWithTheOnConvertHandlerOfItsRulesTemplate()
        {
            using var server = new ConverterServer();
            AddRule(server.Server);
            // Enables file type E3… on the rule; the create call passes this same id as file_type.
            GetItemTests.Insert(server.Server, "CONVERSIONRULEFILETYPE", ("ID", "E2000000000000000000000000000038"), ("SOURCE_ID", "E0000000000000000000000000000038"),
                ("RELATED_ID", "E3000000000000000000000000000038"), ("ENABLED", "1"), ("PERMISSION_ID", Permission));
            // The template the new handler is copied from. Its sort order 1 is what the assert at
            // the end expects, not the 128 that AddTask uses.
            GetItemTests.Insert(server.Server, "CONVERSIONRULEEVENTTEMPLATE", ("ID", "E4000000000000000000000000000038"), ("SOURCE_ID", "E0000000000000000000000000000038"),
                ("RELATED_ID", "E1000000000000000000000000000038"), ("EVENT_TYPE", "OnConvert"), ("LOCK_DEPENDENCIES", "0"), ("SORT_ORDER", "1"), ("PERMISSION_ID", Permission));

            var created = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='CreateConversionTask'><rule_id>E0000000000000000000000000000038</rule_id>"
                + "<file_id>E5000000000000000000000000000038</file_id><file_type>E3000000000000000000000000000038</file_type></Item></AML>");

            // With no fault, ?.InnerText gives null and the assert passes; when a fault exists,
            // the assert fails and shows the fault text.
            Assert.Null(created.SelectSingleNode("//faultstring")?.InnerText);
            // The new task is found through its rule id, because the id in the create reply is not
            // read.
            var task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' select='status,file_id'><rule_id>E0000000000000000000000000000038</rule_id>"
                + "<Relationships><Item type='ConversionTaskEventHandler' action='get' select='event_type,related_id,sort_order'/></Relationships></Item></AML>");
            Assert.Equal(("NotStarted", "E5000000000000000000000000000038"), (task.SelectSingleNode("//Result/Item/status")?.InnerText, task.SelectSingleNode("//Result/Item/file_id")?.InnerText));
            var handler = task.SelectSingleNode("//Item[@type='ConversionTaskEventHandler']");
            Assert.Equal(("OnConvert", "CT_Convert", "1"), (handler["event_type"].InnerText, handler.SelectSingleNode("related_id/Item/name")?.InnerText, handler["sort_order"].InnerText));
        }

        /// <summary>The result of a task with its OnConvert handler, or of one that has no handlers: Succeeded with its files, or Failed with the error.</summary>
        [Theory]
        [InlineData(true, "{\"Result\":[{\"FileID\":\"F9\",\"Kind\":\"pdf\"}]}", "Succeeded", "F9 pdf")]
        [InlineData(false, "{\"Result\":[{\"FileID\":\"F9\",\"Kind\":\"pdf\"}]}", "Succeeded", "F9 pdf")]
        [InlineData(false, "{\"ErrorMessage\":\"The file is damaged.\"}", "Failed", "The file is damaged.")]
        public async Task HandleConversionResult_AsTheConversionServiceSendsIt_SavesTheResultOnTheTask(bool withHandler, string result, string status, string saved)
        {
            using var server = new ConverterServer();
            AddRule(server.Server);
            AddTask(server.Server);
            // Puts this row's JSON in place of the default result. On the first two rows the text
            // is the same, so nothing changes.
            string aml = TaskAml("HandleConversionResult", string.Empty).Replace("{\"Result\":[{\"FileID\":\"F9\",\"Kind\":\"pdf\"}]}", result);
            if (!withHandler)
            {
                // Without a handler, both the stored handler rows and the Relationships block of
                // the sent XML are removed, so neither side carries one.
                server.Server.Database.ExecuteSQL("DELETE FROM [innovator].[CONVERSIONTASKEVENTHANDLER]");
                // Remove(start, count) cuts from "<Relationships>" through the end of
                // "</Relationships>": count is the closing tag's index plus its length, minus the
                // start.
                aml = aml.Remove(aml.IndexOf("<Relationships>", StringComparison.Ordinal), aml.IndexOf("</Relationships>", StringComparison.Ordinal) + "</Relationships>".Length - aml.IndexOf("<Relationships>", StringComparison.Ordinal));
            }

            var handled = await server.Server.SendSoapAsync("ApplyAML", aml);

            Assert.Null(handled.SelectSingleNode("//faultstring")?.InnerText);
            var task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' id='E6000000000000000000000000000038' select='status,user_data,error'>"
                + "<Relationships><Item type='ConversionTaskResult' action='get' select='file_id,kind'/></Relationships></Item></AML>");
            // user_data must still read "stored" even though the XML sent "in", so the action
            // keeps the stored value.
            Assert.Equal((status, "stored"), (task.SelectSingleNode("//Result/Item/status")?.InnerText, task.SelectSingleNode("//Result/Item/user_data")?.InnerText));
            // On success the result row's file_id and kind, joined by a space, must contain "F9
            // pdf". On failure the task's error field must contain the message.
            Assert.Contains(saved, status == "Succeeded"
                ? task.SelectSingleNode("//Item[@type='ConversionTaskResult']/file_id")?.InnerText + " " + task.SelectSingleNode("//Item[@type='ConversionTaskResult']/kind")?.InnerText
                : task.SelectSingleNode("//Result/Item/error")?.InnerText);
        }

        [Fact]
        public async Task InvokeMethodOnConvert_AsTheTasksOnConvertMethod_AppliesTheMethodItsHandlerNamesToTheTask_WithTheCallersToken()
        {
            using var server = new ConverterServer();
            AddRule(server.Server);
            // Points CT_Convert's code at InvokeMethodOnConvertMethod and sets who may run it.
            // This must happen before the task is sent.
            server.Server.Database.ExecuteSQL("UPDATE [innovator].[METHOD] SET [METHOD_CODE] = 'Aras.Server.Conversion.Activities.InvokeMethodOnConvertMethod,Aras.Server.Conversion.Activities', "
                + "[EXECUTION_ALLOWED_TO] = '735ABAD9FCA8F0EACF031C4FA2B3E9C5' WHERE [ID] = 'E1000000000000000000000000000038'");
            AddTask(server.Server);

            // The handler's user data names the converter method: here the shipped HandleConversionResult, which saves the result the task carries.
            var sent = await server.Server.SendSoapAsync("ApplyAML", TaskAml("CT_Convert", "<user_data>HandleConversionResult</user_data>"),
                bearerToken: server.Server.CreateToken("Backend"));

            Assert.Null(sent.SelectSingleNode("//faultstring")?.InnerText);
            // The reply returns the task itself, identified by its id.
            Assert.Equal("E6000000000000000000000000000038", ((System.Xml.XmlElement)sent.SelectSingleNode("//Result/Item")).GetAttribute("id"));
            System.Xml.XmlDocument task = null;
            // task starts as null, so the ?. chain gives null and the loop runs at least once. It
            // stops at Succeeded or after 100 reads 200 ms apart, about 20 s; after that the last
            // read is asserted.
            for (int i = 0; i < 100 && task?.SelectSingleNode("//Result/Item/status")?.InnerText != "Succeeded"; i++)
            {
                await Task.Delay(200);
                task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' id='E6000000000000000000000000000038' select='status'>"
                    + "<Relationships><Item type='ConversionTaskResult' action='get' select='file_id'/></Relationships></Item></AML>");
            }
            // F9 comes from the conversion_result JSON in TaskAml, saved as a result row by the
            // HandleConversionResult method that the handler names.
            Assert.Equal(("Succeeded", "F9"), (task.SelectSingleNode("//Result/Item/status")?.InnerText, task.SelectSingleNode("//Item[@type='ConversionTaskResult']/file_id")?.InnerText));
        }

        /// <summary>The conversion server of the rule's converter type, at that URL, impersonating the administrator.</summary>
        private static void AddConversionServer(InnovatorServerHost server, string url)
        {
            // Gives the rule a converter type, so the lookup can go from rule to type to a server
            // that handles that type.
            server.Database.ExecuteSQL("UPDATE [innovator].[CONVERSIONRULE] SET [CONVERTER_TYPE] = 'E8000000000000000000000000000038' WHERE [ID] = 'E0000000000000000000000000000038'");
            GetItemTests.Insert(server, "CONVERTERTYPE", ("ID", "E8000000000000000000000000000038"), ("NAME", "Pdf"), ("PERMISSION_ID", Permission));
            // The conversion server at the listener's URL, with the impersonation user whose token
            // is sent along.
            GetItemTests.Insert(server, "CONVERSIONSERVER", ("ID", "E9000000000000000000000000000038"), ("NAME", "Main"), ("URL", url), ("IMPERSONATION_USER_ID", "D68C7DF86C60B72BC4B739644881A3B6"), ("PERMISSION_ID", Permission));
            GetItemTests.Insert(server, "CONVERSIONSERVERCONVERTERTYPE", ("ID", "EA000000000000000000000000000038"), ("SOURCE_ID", "E9000000000000000000000000000038"), ("RELATED_ID", "E8000000000000000000000000000038"), ("PERMISSION_ID", Permission));
            // Priority entry that ranks this server at sort order 1.
            GetItemTests.Insert(server, "CONVERSIONSERVERPRIORITY", ("ID", "EB000000000000000000000000000038"), ("SOURCE_ID", "EC000000000000000000000000000038"), ("RELATED_ID", "E9000000000000000000000000000038"), ("SORT_ORDER", "1"), ("PERMISSION_ID", Permission));
        }

        /// <summary>
        /// The SOAP reply the fake conversion server gives on success: one FileConversionResult
        /// with FileID F9 and Kind pdf.
        /// </summary>
        private const string ConvertResponse = "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body><ConvertResponse xmlns='http://schemas.example/Conversion'>"
            + "<ConvertResult xmlns:a='http://www.vendor.example/Conversion'><a:FileConversionResult><a:FileID>F9</a:FileID><a:Kind>pdf</a:Kind></a:FileConversionResult></ConvertResult></ConvertResponse></s:Body></s:Envelope>";

        /// <summary>
        /// The shipped InvokeStandardConverter, sent on a task as the agent sends it, finds the conversion server of the
        /// rule's converter type through the token protected User function (made at the first password sign-in) and sends
        /// it the task with an impersonating token, which is renewed once: on the first try only, and only when the
        /// rejection is the web service's own; any other failure, or a second rejection, is saved as the task's failure.
        /// </summary>
        [Theory]
        [InlineData(401, 1, 2, "Succeeded")]
        [InlineData(401, 2, 2, "Failed")]
        [InlineData(500, 1, 1, "Failed")]
        public async Task InvokeStandardConverter_SendsTheTaskToTheConversionServer_RenewingARejectedTokenOnce(int status, int rejections, int sent, string saved)
        {
            // Requests are numbered from 1. The first `rejections` requests get `status` with a
            // Bearer invalid_token challenge, and later ones get 200 with ConvertResponse. For
            // 401,1: one rejection, one renewal, then success, so 2 requests. For 401,2: the
            // renewed token is rejected too, so 2 requests and Failed. For 500,1: this is not a
            // token rejection, so there is no retry, 1 request and Failed.
            using var converter = new ConversionActivitiesTests.Listener((n, request, body) => n <= rejections ? (status, string.Empty, "Bearer error=\"invalid_token\"") : (200, ConvertResponse, null));
            using var server = new ConverterServer();
            AddRule(server.Server);
            AddTask(server.Server);
            AddConversionServer(server.Server, converter.Url);
            // Connects before the task is sent, so the server has been signed into when the
            // converter lookup runs.
            server.Connect();

            var sentTask = await server.Server.SendSoapAsync("ApplyAML", TaskAml("InvokeStandardConverter", string.Empty), bearerToken: server.Server.CreateToken("Backend"));

            Assert.Null(sentTask.SelectSingleNode("//faultstring")?.InnerText);
            System.Xml.XmlDocument task = null;
            // The `is not (... or ...)` pattern is also true for null, so the first pass reads the
            // task. The loop stops on either final status.
            for (int i = 0; i < 100 && task?.SelectSingleNode("//Result/Item/status")?.InnerText is not ("Succeeded" or "Failed"); i++)
            {
                await Task.Delay(200);
                task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' id='E6000000000000000000000000000038' select='status'/></AML>");
            }
            Assert.Equal(saved, task.SelectSingleNode("//Result/Item/status")?.InnerText);
            // The number of requests the converter received must equal the expected send count.
            Assert.Equal(sent, converter.Requests.Count);
            // Each request carries a different Authorization header, which shows that every retry
            // used a newly issued token rather than resending the old one.
            Assert.Equal(sent, converter.Requests.Select(request => request.Headers["Authorization"]).Distinct().Count());
        }

        [Fact]
        public async Task AnAddedConversionTask_IsSentToTheAgentWithItsRulesName_AsTheUserWhoAddedIt()
        {
            // Answers 202 only on /Conversion/Start and 404 on any other path, so a call to the
            // wrong path would not count as a start.
            using var agent = new ConversionActivitiesTests.Listener((n, request, body) => (request.Url.AbsolutePath == "/Conversion/Start" ? 202 : 404, string.Empty, null));
            // Points the operating parameter AgentServiceUrl at the listener.
            using var server = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agent.Url });
            // A bare enabled rule. Only its name has to reach the agent.
            GetItemTests.Insert(server.Server, "CONVERSIONRULE", ("ID", "E0000000000000000000000000000038"), ("CONFIG_ID", "E0000000000000000000000000000038"), ("NAME", "Pdf"),
                ("ENABLED", "1"), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));

            // A plain add, which fires the task's onAfterAdd events.
            var added = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='add'><rule_id>E0000000000000000000000000000038</rule_id><status>NotStarted</status></Item></AML>");

            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            string id = ((System.Xml.XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            // The agent call happens after the add returns, so the test waits up to 10 s for a
            // request. Assert.Single then fails on none or on more than one.
            SpinWait.SpinUntil(() => !agent.Requests.IsEmpty, 10000);
            var (path, headers, body) = Assert.Single(agent.Requests);
            // The body is form-encoded and carries the new task's id and the rule's name, for
            // example taskId=<id>&ruleName=Pdf.
            Assert.Equal(("/Conversion/Start", "taskId=" + id + "&ruleName=Pdf"), (path, body));
            // Only the Bearer scheme is checked here; the token's content is not.
            Assert.StartsWith("Bearer ", headers["Authorization"]);
        }
    }
}
