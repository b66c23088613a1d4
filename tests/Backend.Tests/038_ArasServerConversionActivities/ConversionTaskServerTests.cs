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
        private const string Permission = "5DCBFD23621BF68173B5FCFD4D04727C";

        private static string Ago(double minutes) => DateTimeConverter.ToLocalString("UTC", DateTime.UtcNow.AddMinutes(-minutes));

        private static void AddRule(InnovatorServerHost server)
        {
            GetItemTests.Insert(server, "CONVERSIONRULE", ("ID", "E0000000000000000000000000000038"), ("CONFIG_ID", "E0000000000000000000000000000038"), ("NAME", "Pdf"),
                ("ENABLED", "1"), ("DELAY", "10"), ("TIMEOUT", "10"), ("CUTOFF", "24"), ("PERMISSION_ID", Permission));
            GetItemTests.Insert(server, "METHOD", ("ID", "E1000000000000000000000000000038"), ("CONFIG_ID", "E1000000000000000000000000000038"), ("NAME", "CT_Convert"),
                ("METHOD_TYPE", "Internal"), ("IS_CURRENT", "1"), ("PERMISSION_ID", Permission));
        }

        private static void AddTask(InnovatorServerHost server)
        {
            GetItemTests.Insert(server, "CONVERSIONTASK", ("ID", "E6000000000000000000000000000038"), ("CONFIG_ID", "E6000000000000000000000000000038"), ("RULE_ID", "E0000000000000000000000000000038"),
                ("STATUS", "InProgress"), ("USER_DATA", "stored"), ("PERMISSION_ID", Permission));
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

        [Fact]
        public async Task CreateConversionTask_AsTheMessagesSendIt_AddsATaskWithTheOnConvertHandlerOfItsRulesTemplate()
        {
            using var server = new ConverterServer();
            AddRule(server.Server);
            GetItemTests.Insert(server.Server, "CONVERSIONRULEFILETYPE", ("ID", "E2000000000000000000000000000038"), ("SOURCE_ID", "E0000000000000000000000000000038"),
                ("RELATED_ID", "E3000000000000000000000000000038"), ("ENABLED", "1"), ("PERMISSION_ID", Permission));
            GetItemTests.Insert(server.Server, "CONVERSIONRULEEVENTTEMPLATE", ("ID", "E4000000000000000000000000000038"), ("SOURCE_ID", "E0000000000000000000000000000038"),
                ("RELATED_ID", "E1000000000000000000000000000038"), ("EVENT_TYPE", "OnConvert"), ("LOCK_DEPENDENCIES", "0"), ("SORT_ORDER", "1"), ("PERMISSION_ID", Permission));

            var created = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='CreateConversionTask'><rule_id>E0000000000000000000000000000038</rule_id>"
                + "<file_id>E5000000000000000000000000000038</file_id><file_type>E3000000000000000000000000000038</file_type></Item></AML>");

            Assert.Null(created.SelectSingleNode("//faultstring")?.InnerText);
            var task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' select='status,file_id'><rule_id>E0000000000000000000000000000038</rule_id>"
                + "<Relationships><Item type='ConversionTaskEventHandler' action='get' select='event_type,related_id,sort_order'/></Relationships></Item></AML>");
            Assert.Equal(("NotStarted", "E5000000000000000000000000000038"), (task.SelectSingleNode("//Result/Item/status")?.InnerText, task.SelectSingleNode("//Result/Item/file_id")?.InnerText));
            var handler = task.SelectSingleNode("//Item[@type='ConversionTaskEventHandler']");
            Assert.Equal(("OnConvert", "CT_Convert", "1"), (handler["event_type"].InnerText, handler.SelectSingleNode("related_id/Item/name")?.InnerText, handler["sort_order"].InnerText));
        }

        [Fact]
        public async Task HandleConversionResult_AsTheConversionServiceSendsIt_SavesTheTaskSucceededWithItsFiles()
        {
            using var server = new ConverterServer();
            AddRule(server.Server);
            AddTask(server.Server);

            var handled = await server.Server.SendSoapAsync("ApplyAML", TaskAml("HandleConversionResult", string.Empty));

            Assert.Null(handled.SelectSingleNode("//faultstring")?.InnerText);
            var task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' id='E6000000000000000000000000000038' select='status,user_data'>"
                + "<Relationships><Item type='ConversionTaskResult' action='get' select='file_id,kind'/></Relationships></Item></AML>");
            Assert.Equal(("Succeeded", "stored"), (task.SelectSingleNode("//Result/Item/status")?.InnerText, task.SelectSingleNode("//Result/Item/user_data")?.InnerText));
            Assert.Equal(("F9", "pdf"), (task.SelectSingleNode("//Item[@type='ConversionTaskResult']/file_id")?.InnerText, task.SelectSingleNode("//Item[@type='ConversionTaskResult']/kind")?.InnerText));
        }

        [Fact]
        public async Task InvokeMethodOnConvert_AsTheTasksOnConvertMethod_AppliesTheMethodItsHandlerNamesToTheTask_WithTheCallersToken()
        {
            using var server = new ConverterServer();
            AddRule(server.Server);
            server.Server.Database.ExecuteSQL("UPDATE [innovator].[METHOD] SET [METHOD_CODE] = 'Aras.Server.Conversion.Activities.InvokeMethodOnConvertMethod,Aras.Server.Conversion.Activities', "
                + "[EXECUTION_ALLOWED_TO] = '735ABAD9FCA8F0EACF031C4FA2B3E9C5' WHERE [ID] = 'E1000000000000000000000000000038'");
            AddTask(server.Server);

            // The handler's user data names the converter method: here the shipped HandleConversionResult, which saves the result the task carries.
            var sent = await server.Server.SendSoapAsync("ApplyAML", TaskAml("CT_Convert", "<user_data>HandleConversionResult</user_data>"),
                bearerToken: server.Server.CreateToken("Backend"));

            Assert.Null(sent.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("E6000000000000000000000000000038", ((System.Xml.XmlElement)sent.SelectSingleNode("//Result/Item")).GetAttribute("id"));
            System.Xml.XmlDocument task = null;
            for (int i = 0; i < 100 && task?.SelectSingleNode("//Result/Item/status")?.InnerText != "Succeeded"; i++)
            {
                await Task.Delay(200);
                task = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='get' id='E6000000000000000000000000000038' select='status'>"
                    + "<Relationships><Item type='ConversionTaskResult' action='get' select='file_id'/></Relationships></Item></AML>");
            }
            Assert.Equal(("Succeeded", "F9"), (task.SelectSingleNode("//Result/Item/status")?.InnerText, task.SelectSingleNode("//Item[@type='ConversionTaskResult']/file_id")?.InnerText));
        }

        [Fact]
        public async Task AnAddedConversionTask_IsSentToTheAgentWithItsRulesName_AsTheUserWhoAddedIt()
        {
            using var agent = new ConversionActivitiesTests.Listener((n, request, body) => (request.Url.AbsolutePath == "/Conversion/Start" ? 202 : 404, string.Empty, null));
            using var server = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agent.Url });
            GetItemTests.Insert(server.Server, "CONVERSIONRULE", ("ID", "E0000000000000000000000000000038"), ("CONFIG_ID", "E0000000000000000000000000000038"), ("NAME", "Pdf"),
                ("ENABLED", "1"), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));

            var added = await server.Server.SendSoapAsync("ApplyAML", "<AML><Item type='ConversionTask' action='add'><rule_id>E0000000000000000000000000000038</rule_id><status>NotStarted</status></Item></AML>");

            Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
            string id = ((System.Xml.XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            SpinWait.SpinUntil(() => !agent.Requests.IsEmpty, 10000);
            var (path, headers, body) = Assert.Single(agent.Requests);
            Assert.Equal(("/Conversion/Start", "taskId=" + id + "&ruleName=Pdf"), (path, body));
            Assert.StartsWith("Bearer ", headers["Authorization"]);
        }
    }
}
