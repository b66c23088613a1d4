/*
 * Checks the two notification actions on one licensed server that the class shares through its
 * fixture. The first action creates a conversion task for a message; the second runs on such a
 * task and delivers its notifications. Rows queries the database and joins each row's columns with
 * single spaces, so expected strings carry spaces, even a trailing one for an empty value. Because
 * the server is shared, each test uses its own message id so that one test's rows cannot match
 * another's queries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Lorrelin
{
    /// <summary>
    /// The messages' notifications (065) through the server: the shipped Methods its classes call by
    /// name, sent as an item's action.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class LorrelinServerTests : IClassFixture<LicensedServer>
    {
        /// <summary>
        /// Expected RULE_ID of the task the create action makes.
        /// </summary>
        private const string NotificationRule = "4667C6F17B5BA0C009FC9A82D6F142E2";
        /// <summary>
        /// Shared by every test of the class, so data left by one test stays visible to the next.
        /// </summary>
        private readonly InnovatorServerHost _server;

        public LorrelinServerTests(LicensedServer fixture) => _server = fixture.Server;

        private string[] Rows(string sql, params string[] columns) => Jobs.JobsServerTests.Rows(_server, sql, columns);

        [Fact]
        public async Task CreateNotificationTask_QueuesTheMessageAsATaskOfTheNotificationRule_ThatItsNotificationsMethodConverts()
        {
            const string Message = "<Item type='SecureMessage' id='A0000000000000000000000000000065'><comments>Look at this</comments></Item>";

            // Inserts the action attribute into the message's opening tag, so the item sent is the
            // message itself carrying the action.
            var answer = await _server.SendSoapAsync("ApplyItem", Message.Replace("<Item type='SecureMessage'", "<Item type='SecureMessage' action='VCN_CreateLORRELINNotificationTask'", StringComparison.Ordinal));

            Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);
            // The Result text is the new task's id.
            string taskId = answer.SelectSingleNode("//Result")?.InnerText;
            // Single demands exactly one task row, which reads RULE_ID, a space, STATUS, a space,
            // USER_DATA.
            var task = Rows($"SELECT RULE_ID, STATUS, USER_DATA FROM innovator.CONVERSIONTASK WHERE ID = '{taskId}'", "RULE_ID", "STATUS", "USER_DATA").Single();
            Assert.StartsWith(NotificationRule + " NotStarted <Item", task);
            Assert.Contains("<comments>Look at this</comments>", task);
            // Two handlers in SORT_ORDER: OnBeforeConvert with empty user data, hence its trailing
            // space, and OnConvert naming the processing Method.
            Assert.Equal(new[] { "OnBeforeConvert ", "OnConvert VCN_ProcessLORRELINNotifications" }, Rows($"SELECT EVENT_TYPE, USER_DATA FROM innovator.CONVERSIONTASKEVENTHANDLER WHERE SOURCE_ID = '{taskId}' ORDER BY SORT_ORDER", "EVENT_TYPE", "USER_DATA"));
        }

        [Fact]
        public async Task ProcessNotifications_GivesEachTargetOfTheTaskItsInAppNotification_AndCompletesTheTask()
        {
            // The message as the task's user data holds it once its targets are resolved: the
            // administrator (his alias identity) in the application.
            const string Message = "<Item type='SecureMessage' id='B0000000000000000000000000000065'><id>B0000000000000000000000000000065</id><comments>Look at this</comments>"
                + "<target_users>[{\"NotificationUserId\":\"D68C7DF86C60B72BC4B739644881A3B6\",\"NotificationUserAliasIdentityId\":\"DEF00162B4EE45A3121CC1711EC3C692\",\"NotificationFlags\":1}]</target_users></Item>";
            // The task is made through the create action, so the processing action works on a real
            // row.
            var created = await _server.SendSoapAsync("ApplyItem", Message.Replace("<Item type='SecureMessage'", "<Item type='SecureMessage' action='VCN_CreateLORRELINNotificationTask'", StringComparison.Ordinal));
            string taskId = created.SelectSingleNode("//Result")?.InnerText;
            // The task as the conversion leaves it once it has run the OnConvert handler's method.
            _server.Database.ExecuteSQL($"UPDATE innovator.CONVERSIONTASK SET STATUS = 'InProgress' WHERE ID = '{taskId}'");
            // Handler rows are set to one attempt in progress, started and finished now.
            _server.Database.ExecuteSQL($"UPDATE innovator.CONVERSIONTASKEVENTHANDLER SET STATUS = 'InProgress', EXECUTION_ATTEMPT = 1, STARTED_ON = GETDATE(), FINISHED_ON = GETDATE() WHERE SOURCE_ID = '{taskId}'");

            // The message is escaped with SecurityElement.Escape so it travels as the text of
            // user_data, not as nested elements.
            var answer = await _server.SendSoapAsync("ApplyItem", $"<Item type='ConversionTask' id='{taskId}' action='VCN_ProcessLORRELINNotifications'><user_data>{System.Security.SecurityElement.Escape(Message)}</user_data></Item>");

            Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);
            // One notification row, whose target is the alias identity named in target_users
            // rather than the user id.
            Assert.Equal(new[] { "DEF00162B4EE45A3121CC1711EC3C692" }, Rows("SELECT TARGET FROM innovator.LORRELIN_NOTIFICATION_MESSAGE WHERE MESSAGE_ID = 'B0000000000000000000000000000065'", "TARGET"));
            // Once its notifications are given, the task must be marked Succeeded.
            Assert.Equal(new[] { "Succeeded" }, Rows($"SELECT STATUS FROM innovator.CONVERSIONTASK WHERE ID = '{taskId}'", "STATUS"));
        }
    }
}
