using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServer;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Workflow
{
    /// <summary>
    /// The workflow jobs as a user reaches them, on the shipped database: the map Review (Start, an
    /// automatic activity, goes along Go to Review, assigned to the administrators, which goes along
    /// Done to End), added through the AML engine, is Part's default workflow.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class WorkflowTests
    {
        private const string Map = "A0000000000000000000000000000001";
        private const string Start = "A0000000000000000000000000000002";
        private const string Review = "A0000000000000000000000000000003";
        private const string End = "A0000000000000000000000000000004";
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";
        private const string Administrators = "735ABAD9FCA8F0EACF031C4FA2B3E9C5";
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string Ana = "D0000000000000000000000000000002";
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        private const string AdminPassword = "21232f297a57a5a743894a0e4a801fc3";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";

        private const string TaskAndVariable = "<Item type='Activity Template Task' action='add'><description>Check the drawing</description><sequence>1</sequence><is_required>1</is_required></Item>"
            + "<Item type='Activity Template Variable' action='add'><name>approved</name><label>Approved</label><data_type>Boolean</data_type><default_value>0</default_value></Item>";

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml, string user = "admin") => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", user);

        private static async Task<XmlElement> Item(InnovatorServerHost server, string aml, string user = "admin")
        {
            var answer = await Apply(server, aml, user);
            if (answer.SelectSingleNode("//faultstring") != null) Assert.Fail(answer.OuterXml);
            return (XmlElement)answer.SelectSingleNode("//Result/Item");
        }

        private static string Template(string id, string name, string properties, string relationships = "") =>
            "<Item type='Workflow Map Activity' action='add'><related_id><Item type='Activity Template' action='add' id='" + id + "'><name>" + name + "</name>"
            + properties + "<Relationships>" + relationships + "</Relationships></Item></related_id></Item>";

        private static string Path(string from, string to, string name) =>
            "<Item type='Workflow Map Path' action='add'><source_id>" + from + "</source_id><related_id>" + to + "</related_id><name>" + name + "</name><is_default>1</is_default></Item>";

        /// <summary>
        /// The server with the map Review (with the Review's further relationships given), Part's
        /// default workflow unless told otherwise, and ana, a second user who is one of the Administrators.
        /// </summary>
        private static async Task<InnovatorServerHost> Server(bool defaultWorkflow = true, string review = "")
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            GetItemTests.Insert(server, "USER", ("ID", "D0000000000000000000000000000001"), ("LOGIN_NAME", "ana"), ("KEYED_NAME", "Ana"), ("LOGON_ENABLED", "1"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(server, "IDENTITY", ("ID", Ana), ("NAME", "Ana"), ("KEYED_NAME", "Ana"), ("IS_ALIAS", "1"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(server, "ALIAS", ("ID", "D0000000000000000000000000000003"), ("SOURCE_ID", "D0000000000000000000000000000001"), ("RELATED_ID", Ana));
            GetItemTests.Insert(server, "MEMBER", ("ID", "D0000000000000000000000000000004"), ("SOURCE_ID", Administrators), ("RELATED_ID", Ana));
            GetItemTests.Insert(server, "MEMBER", ("ID", "D0000000000000000000000000000005"), ("SOURCE_ID", World), ("RELATED_ID", Ana));
            await AddMap(server, Administrators, review);
            if (defaultWorkflow)
            {
                await AllowMap(server);
            }

            return server;
        }

        /// <summary>The map Review, whose Review is assigned to the assignee.</summary>
        private static async Task AddMap(InnovatorServerHost server, string assignee, string review = "")
        {
            await Item(server, "<Item type='Workflow Map' action='add' id='" + Map + "'><name>Review</name><Relationships>"
                + Template(Start, "Start", "<is_start>1</is_start><is_auto>1</is_auto>")
                + Template(Review, "Review", "", "<Item type='Activity Template Assignment' action='add'><related_id>" + assignee + "</related_id><voting_weight>100</voting_weight><is_required>1</is_required></Item>" + review)
                + Template(End, "End", "<is_end>1</is_end>")
                + "</Relationships></Item>");
            await Item(server, Path(Start, Review, "Go") + Path(Review, End, "Done"));
        }

        private static Task<XmlElement> AllowMap(InnovatorServerHost server) => Item(server, "<Item type='ItemType' action='skip' id='" + PartType + "'><Relationships>"
            + "<Item type='Allowed Workflow' action='add'><related_id>" + Map + "</related_id><is_default>1</is_default></Item></Relationships></Item>");

        private static Task<XmlElement> AddPart(InnovatorServerHost server) => Item(server, "<Item type='Part' action='add'><item_number>P-1</item_number></Item>");

        /// <summary>The activity of that name (one process runs) with its state and its assignments.</summary>
        private static Task<XmlElement> Activity(InnovatorServerHost server, string name) =>
            Item(server, "<Item type='Activity' action='get' select='name,state'><name>" + name + "</name><Relationships><Item type='Activity Assignment' action='get' select='related_id,path,closed_by,is_disabled'/></Relationships></Item>");

        /// <summary>The process of the part, with its state.</summary>
        private static async Task<XmlElement> Process(InnovatorServerHost server, XmlElement part) =>
            (XmlElement)(await Item(server, "<Item type='Workflow' action='get' select='related_id(state)'><source_id>" + part.GetAttribute("id") + "</source_id></Item>")).SelectSingleNode("related_id/Item");

        /// <summary>
        /// A vote on the Review's assignment (of the assignee when given) along Done, or along Delegate
        /// to the identity delegateTo, as the user sends it, with the user's password when given.
        /// </summary>
        private static async Task<XmlDocument> Vote(InnovatorServerHost server, string soapAction, string user = "admin", string password = null, string assignee = null, string delegateTo = null, string tasksAndVariables = "<Tasks/><Variables/>")
        {
            var review = await Activity(server, "Review");
            string assignment = ((XmlElement)review.SelectSingleNode("Relationships/Item" + (assignee == null ? "" : "[related_id/Item/@id='" + assignee + "']"))).GetAttribute("id");
            var done = await Item(server, "<Item type='Workflow Process Path' action='get' select='name'><source_id>" + review.GetAttribute("id") + "</source_id></Item>");
            return await server.SendSoapAsync(soapAction, "<Item type='Activity' action='" + soapAction + "'><Activity>" + review.GetAttribute("id") + "</Activity>"
                + "<ActivityAssignment>" + assignment + "</ActivityAssignment><Paths>" + (delegateTo == null ? "<Path id='" + done.GetAttribute("id") + "'>Done</Path>" : "<Path>Delegate</Path>") + "</Paths>"
                + "<DelegateTo>" + (delegateTo ?? "0") + "</DelegateTo>" + tasksAndVariables + "<Authentication mode='" + (password == null ? "" : "password") + "'>" + password + "</Authentication>"
                + "<Comments>ok</Comments><Complete>1</Complete></Item>", user);
        }

        private static string Text(XmlNode node, string path) => node.SelectSingleNode(path)?.InnerText;

        [Fact]
        public async Task NewWorkflowMap_AddsAStartAndAnEnd_AndValidateWorkflowMap_RefusesTheMapUntilANamedPathJoinsThem()
        {
            using var server = await Server();

            var map = await Item(server, "<Item type='Workflow Map' action='New Workflow Map'><name>Empty</name></Item>");
            var activities = await Item(server, "<Item type='Workflow Map' action='get' id='" + map.GetAttribute("id") + "' select='name'><Relationships>"
                + "<Item type='Workflow Map Activity' action='get' select='related_id(name,is_start,is_end)'/></Relationships></Item>");
            string start = ((XmlElement)activities.SelectSingleNode("Relationships/Item/related_id/Item[name='Start']")).GetAttribute("id");
            string end = ((XmlElement)activities.SelectSingleNode("Relationships/Item/related_id/Item[name='End']")).GetAttribute("id");
            var unjoined = await server.SendSoapAsync("ValidateWorkflowMap", "<Item type='Workflow Map' id='" + map.GetAttribute("id") + "'/>");
            await Item(server, "<Item type='Workflow Map Path' action='add'><source_id>" + start + "</source_id><related_id>" + end + "</related_id></Item>");
            var unnamed = await server.SendSoapAsync("ValidateWorkflowMap", "<Item type='Workflow Map' id='" + map.GetAttribute("id") + "'/>");
            var review = await Apply(server, "<Item type='Workflow Map' action='ValidateWorkflowMap' id='" + Map + "'/>");

            Assert.Equal(("Empty", "1", "1"), (Text(map, "name"), Text(activities, "Relationships/Item/related_id/Item[name='Start']/is_start"), Text(activities, "Relationships/Item/related_id/Item[name='End']/is_end")));
            Assert.Equal("The workflow map has no start activity with a path out of it.", Text(unjoined, "//faultstring"));
            Assert.Equal("A path of the workflow map has no name.", Text(unnamed, "//faultstring"));
            Assert.Equal("Ok", Text(review, "//Result"));
        }

        [Fact]
        public async Task ValidateWorkflowMap_RefusesTheMap_WhenAnActivityAfterTheReviewHasNoPathOutOfIt()
        {
            using var server = await Server(defaultWorkflow: false);
            const string check = "A0000000000000000000000000000005";
            await Item(server, "<Item type='Workflow Map' action='skip' id='" + Map + "'><Relationships>" + Template(check, "Check", "") + "</Relationships></Item>");
            await Item(server, Path(Review, check, "Check"));

            var answer = await Apply(server, "<Item type='Workflow Map' action='ValidateWorkflowMap' id='" + Map + "'/>");

            Assert.Equal("An activity of the workflow map has no path into it or no path out of it.", Text(answer, "//faultstring"));
        }

        [Fact]
        public async Task AnAddedPart_StartsItsDefaultWorkflow_WhoseAutomaticStartGoesOnToTheReviewOfTheAdministrators()
        {
            using var server = await Server();

            var part = await AddPart(server);
            var process = await Process(server, part);
            var start = await Activity(server, "Start");
            var review = await Activity(server, "Review");

            Assert.Equal(("Active", "Closed", "Active"), (Text(process, "state"), Text(start, "state"), Text(review, "state")));
            Assert.Equal("Administrators", Text(review, "Relationships/Item/related_id/@keyed_name"));
        }

        /// <summary>
        /// The server with jane, added through AML and given Can Add on Part, and the map Review (with the
        /// Review's further relationships given) assigned to jane, Part's default workflow.
        /// </summary>
        private static async Task<InnovatorServerHost> JaneServer(string review = "")
        {
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.ConcurrentUser");
            });
            await SignInTests.AddJane(server);
            string jane = (await Item(server, "<Item type='Identity' action='get' select='id'><name>Jane</name></Item>")).GetAttribute("id");
            await Item(server, "<Item type='ItemType' action='edit' id='" + PartType + "'><Relationships><Item type='Can Add' action='add'><related_id>" + jane + "</related_id><can_add>1</can_add></Item></Relationships></Item>");
            await AddMap(server, jane, review);
            await AllowMap(server);
            return server;
        }

        [Fact]
        public async Task AUserGivenCanAddOnPart_AddsAPart_WhoseProcessStarts_AndTheReviewAssignedToTheUserShowsInTheUsersInBasket()
        {
            using var server = await JaneServer();

            var part = await Item(server, "<Item type='Part' action='add'><item_number>P-1</item_number></Item>", "jane");
            var inBasket = await server.SendSoapAsync("GetAssignedTasks", "<params><workflowTasks>1</workflowTasks><projectTasks>0</projectTasks><actionTasks>0</actionTasks><inBasketViewMode>Active</inBasketViewMode></params>", "jane");

            Assert.Equal("Active", Text(await Process(server, part), "state"));
            Assert.Contains("<td><![CDATA[P-1]]></td><td><![CDATA[Review]]></td><td><![CDATA[Active]]></td>", Text(inBasket, "//Result/Item"));
            Assert.Contains("<td><![CDATA[Jane]]></td>", Text(inBasket, "//Result/Item"));
        }

        [Fact]
        public async Task AUsersPartUnderAMapWithATaskAndAVariable_ShowsThemInTheUsersInBasket_AndTheVoteCompletingTheTaskAndSettingTheVariable_ClosesTheProcess()
        {
            using var server = await JaneServer(TaskAndVariable);
            var part = await Item(server, "<Item type='Part' action='add'><item_number>P-1</item_number></Item>", "jane");

            var inBasket = await server.SendSoapAsync("GetAssignedActivities", "<params><inBasketViewMode>Active</inBasketViewMode></params>", "jane");
            var review = (XmlElement)inBasket.SelectSingleNode("//Result/Item[@type='Activity']");
            string task = ((XmlElement)review.SelectSingleNode("Relationships/Item[@type='Activity Task']")).GetAttribute("id");
            string variable = ((XmlElement)review.SelectSingleNode("Relationships/Item[@type='Activity Variable']")).GetAttribute("id");
            var vote = await Vote(server, "EvaluateActivity", "jane", tasksAndVariables: "<Tasks><Task id='" + task + "' completed='1'/></Tasks><Variables><Variable id='" + variable + "'>1</Variable></Variables>");

            Assert.Equal(("Check the drawing", "approved", task, "0"), (Text(review, "Relationships/Item[@type='Activity Task']/description"), Text(review, "Relationships/Item[@type='Activity Variable']/name"),
                Text(review, "Relationships/Item/Relationships/Item[@type='Activity Task Value']/task"), Text(review, "Relationships/Item/Relationships/Item[@type='Activity Variable Value']/value")));
            Assert.Null(Text(vote, "//faultstring"));
            var values = await Item(server, "<Item type='Activity Assignment' action='get' select='id'><Relationships><Item type='Activity Task Value' action='get' select='completed_by'/><Item type='Activity Variable Value' action='get' select='value'/></Relationships></Item>");
            string janeUser = (await Item(server, "<Item type='User' action='get' select='id'><login_name>jane</login_name></Item>")).GetAttribute("id");
            Assert.Equal((janeUser, "1"), (Text(values, "Relationships/Item[@type='Activity Task Value']/completed_by"), Text(values, "Relationships/Item[@type='Activity Variable Value']/value")));
            Assert.Equal("Closed", Text(await Activity(server, "Review"), "state"));
            Assert.Equal("Closed", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task AVoteLeavingTheRequiredTaskOfTheReviewOpen_IsRefused_AndTheReviewStaysActive()
        {
            using var server = await Server(review: TaskAndVariable);
            await AddPart(server);

            var vote = await Vote(server, "EvaluateActivity");

            Assert.Equal("The required tasks of the activity are not complete.", Text(vote, "//faultstring"));
            Assert.Equal("Active", Text(await Activity(server, "Review"), "state"));
        }

        [Fact]
        public async Task LoadProcessInstance_AnswersTheActivitiesAsNodesAndThePathsAsTransitions()
        {
            using var server = await Server();
            var process = await Process(server, await AddPart(server));

            var answer = await server.SendSoapAsync("LoadProcessInstance", "<Item type='Workflow Process' id='" + process.GetAttribute("id") + "'/>");

            var nodes = answer.SelectNodes("//Result/Process/Node").Cast<XmlElement>().ToDictionary(n => n.GetAttribute("name"), n => n.SelectSingleNode("userdata[@key='state']/@value").Value);
            Assert.Equal(new Dictionary<string, string> { ["Start"] = "Closed", ["Review"] = "Active", ["End"] = "Pending" }, nodes);
            Assert.Equal(new[] { "Done", "Go" }, answer.SelectNodes("//Result/Process/Transition/@name").Cast<XmlNode>().Select(n => n.Value).OrderBy(n => n));
        }

        [Fact]
        public async Task StartDefaultWorkflow_StartsAProcessForAnItemAddedBeforeItsTypeHadADefaultWorkflow()
        {
            using var server = await Server(defaultWorkflow: false);
            var part = await AddPart(server);
            var before = await Apply(server, "<Item type='Workflow' action='get'><source_id>" + part.GetAttribute("id") + "</source_id></Item>");
            await AllowMap(server);

            var answer = await server.SendSoapAsync("StartDefaultWorkflow", "<Item type='Part' id='" + part.GetAttribute("id") + "'/>");

            Assert.Equal("No items of type Workflow found.", Text(before, "//faultstring"));
            Assert.Equal("Ok", Text(answer, "//Result"));
            Assert.Equal("Active", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task ValidateVote_ChecksTheUsersPassword_AndTheVoteAlongDone_ClosesTheReview_AndTheEndClosesTheProcess()
        {
            using var server = await Server();
            var part = await AddPart(server);
            await LoginTests.Authenticate(server, "admin", AdminPassword);

            var wrongPassword = await Vote(server, "ValidateVote", password: "00000000000000000000000000000000");
            var valid = await Vote(server, "ValidateVote", password: AdminPassword);
            var vote = await Vote(server, "EvaluateActivity");

            Assert.Equal("The vote's authentication failed.", Text(wrongPassword, "//faultstring"));
            Assert.Equal("Ok", Text(valid, "//Result"));
            Assert.Null(Text(vote, "//faultstring"));
            var review = await Activity(server, "Review");
            Assert.Equal(("Closed", "Done", Admin), (Text(review, "state"), Text(review, "Relationships/Item/path"), Text(review, "Relationships/Item/closed_by")));
            Assert.Equal("Closed", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task AVoteLeavingARequiredAssignmentOpen_KeepsTheReviewActive()
        {
            using var server = await Server();
            await AddPart(server);
            var review = await Activity(server, "Review");
            await Item(server, "<Item type='Activity Assignment' action='add'><source_id>" + review.GetAttribute("id") + "</source_id><related_id>" + Ana
                + "</related_id><voting_weight>100</voting_weight><is_required>1</is_required><is_disabled>0</is_disabled></Item>");

            await Vote(server, "EvaluateActivity");

            Assert.Equal("Active", Text(await Activity(server, "Review"), "state"));
        }

        [Fact]
        public async Task ADelegationToAnAssigneeWhoVotedDone_CompletesDoneForTheDelegatedAssignment()
        {
            using var server = await Server();
            var part = await AddPart(server);
            var review = await Activity(server, "Review");
            await Item(server, "<Item type='Activity' action='edit' id='" + review.GetAttribute("id") + "'><can_delegate>1</can_delegate><consolidate_ondelegate>1</consolidate_ondelegate></Item>");
            await Item(server, "<Item type='Activity Assignment' action='add'><source_id>" + review.GetAttribute("id") + "</source_id><related_id>" + Ana
                + "</related_id><voting_weight>50</voting_weight><is_required>0</is_required><is_disabled>0</is_disabled></Item>");
            var byAna = await Vote(server, "EvaluateActivity", "ana", assignee: Ana);
            var afterAna = await Activity(server, "Review");

            var delegation = await Vote(server, "EvaluateActivity", assignee: Administrators, delegateTo: Ana);

            Assert.Null(Text(byAna, "//faultstring"));
            Assert.Equal("Active", Text(afterAna, "state"));
            Assert.Null(Text(delegation, "//faultstring"));
            review = await Activity(server, "Review");
            Assert.Equal(("Closed", "Done"), (Text(review, "state"), Text(review, "Relationships/Item[related_id/Item/@id='" + Administrators + "']/path")));
            Assert.Equal("Closed", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task ADelegationBelowTheFullWeight_ClosesTheDelegatorsAssignmentWithTheSummedWeight()
        {
            using var server = await Server();
            await AddPart(server);
            var review = await Activity(server, "Review");
            await Item(server, "<Item type='Activity' action='edit' id='" + review.GetAttribute("id") + "'><can_delegate>1</can_delegate><consolidate_ondelegate>1</consolidate_ondelegate></Item>");
            string administrators = ((XmlElement)review.SelectSingleNode("Relationships/Item[related_id/Item/@id='" + Administrators + "']")).GetAttribute("id");
            await Item(server, "<Item type='Activity Assignment' action='edit' id='" + administrators + "'><voting_weight>40</voting_weight><is_required>0</is_required></Item>");
            await Item(server, "<Item type='Activity Assignment' action='add'><source_id>" + review.GetAttribute("id") + "</source_id><related_id>" + Ana
                + "</related_id><voting_weight>30</voting_weight><is_required>0</is_required><is_disabled>0</is_disabled></Item>");
            await Vote(server, "EvaluateActivity", "ana", assignee: Ana);

            var delegation = await Vote(server, "EvaluateActivity", assignee: Administrators, delegateTo: Ana);

            Assert.Null(Text(delegation, "//faultstring"));
            var assignment = await Item(server, "<Item type='Activity Assignment' action='get' id='" + administrators + "' select='path,voting_weight'/>");
            Assert.Equal(("Done", 70), (Text(assignment, "path"), (int)double.Parse(Text(assignment, "voting_weight"), System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Fact]
        public async Task ADelegationOfTheAdministratorsReviewByAnaWithTwoAliases_ToWorld_AssignsNeitherOfHerAliases()
        {
            using var server = await Server();
            string deputy = (await Item(server, "<Item type='Identity' action='add'><name>Ana Deputy</name><is_alias>1</is_alias></Item>")).GetAttribute("id");
            await Item(server, "<Item type='User' action='edit' id='D0000000000000000000000000000001'><Relationships><Item type='Alias' action='add'><related_id>" + deputy + "</related_id></Item></Relationships></Item>");
            await Item(server, "<Item type='Identity' action='edit' id='" + Administrators + "'><Relationships><Item type='Member' action='add'><related_id>" + deputy + "</related_id></Item></Relationships></Item>");
            await AddPart(server);
            var review = await Activity(server, "Review");
            await Item(server, "<Item type='Activity' action='edit' id='" + review.GetAttribute("id") + "'><can_delegate>1</can_delegate></Item>");

            var delegation = await Vote(server, "EvaluateActivity", "ana", assignee: Administrators, delegateTo: World);

            Assert.Null(Text(delegation, "//faultstring"));
            review = await Activity(server, "Review");
            Assert.NotNull(review.SelectSingleNode("Relationships/Item[related_id/Item/@id='" + World + "']"));
            Assert.Null(review.SelectSingleNode("Relationships/Item[related_id/Item/@id='" + Ana + "' or related_id/Item/@id='" + deputy + "']"));
        }

        [Fact]
        public async Task ReassignActivity_HandsTheReviewToAna_WhoseVoteCounts_WhileTheAdministratorsIsRefused()
        {
            using var server = await Server();
            await AddPart(server);
            var review = await Activity(server, "Review");

            var answer = await server.SendSoapAsync("ReassignActivity", "<Item type='Activity' id='" + review.GetAttribute("id") + "'><identity_id>" + Ana + "</identity_id></Item>");
            var byAdmin = await Vote(server, "EvaluateActivity");
            var byAna = await Vote(server, "EvaluateActivity", "ana");

            Assert.Equal("Ok", Text(answer, "//Result"));
            Assert.Equal("The user is not one of the identities that may vote on the activity.", Text(byAdmin, "//faultstring"));
            Assert.Null(Text(byAna, "//faultstring"));
            Assert.Equal("Closed", Text(await Activity(server, "Review"), "state"));
        }

        [Fact]
        public async Task ActivateActivity_ActivatesTheEnd_WhichClosesTheProcess()
        {
            using var server = await Server();
            var part = await AddPart(server);
            var end = await Activity(server, "End");

            var answer = await server.SendSoapAsync("ActivateActivity", "<Item type='Activity' id='" + end.GetAttribute("id") + "'/>");

            Assert.Equal("Ok", Text(answer, "//Result"));
            Assert.Equal("Closed", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task GetAssignedActivities_ListsTheReviewInTheAdministratorsInBasket_AndBuildProcessReport_ReportsItsState()
        {
            using var server = await Server();
            var process = await Process(server, await AddPart(server));

            var inBasket = await server.SendSoapAsync("GetAssignedActivities", "<params><inBasketViewMode>Active</inBasketViewMode></params>");
            var report = await server.SendSoapAsync("BuildProcessReport", "<Item type='Workflow Process' id='" + process.GetAttribute("id") + "'/>");

            var review = (XmlElement)inBasket.SelectSingleNode("//Result/Item[@type='Activity']");
            Assert.Equal(("Review", "Administrators", "Done", "Part"), (Text(review, "name"), Text(review, "assignee"), Text(review, "Relationships/Item[@type='Workflow Process Path']/name"), Text(review, "WorkflowProcess/Item/attached_type_name")));
            Assert.Contains("<td align=\"left\">Review</td><td align=\"center\">Active</td><td align=\"left\">Administrators</td>", report.OuterXml);
        }

        [Fact]
        public async Task StartNamedWorkflow_RelatesAPendingProcessOfTheMap_WhichStartWorkflowStarts_AndCloseWorkflowCloses()
        {
            using var server = await Server(defaultWorkflow: false);
            var part = await AddPart(server);
            await AllowMap(server);

            var instantiated = await server.SendSoapAsync("InstantiateWorkflow", "<Item type='Part' id='" + part.GetAttribute("id") + "'><WorkflowMap>" + Map + "</WorkflowMap></Item>");
            var named = await server.SendSoapAsync("StartNamedWorkflow", "<Item type='Part' id='" + part.GetAttribute("id") + "' WorkflowMapId='" + Map + "'/>");
            var pending = await Process(server, part);
            var started = await server.SendSoapAsync("StartWorkflow", "<Item type='Workflow Process' id='" + pending.GetAttribute("id") + "'/>");
            var active = await Process(server, part);
            var closed = await server.SendSoapAsync("CloseWorkflow", "<Item type='Workflow Process' id='" + pending.GetAttribute("id") + "'/>");

            Assert.Equal(("Pending", "1"), (Text(instantiated, "//Result/Item[@type='Workflow Process']/state"), ((XmlElement)instantiated.SelectSingleNode("//Result/Item")).GetAttribute("wf_is_default")));
            Assert.Null(Text(named, "//faultstring"));
            Assert.Equal(("Pending", "Ok", "Active", "Ok"), (Text(pending, "state"), Text(started, "//Result"), Text(active, "state"), Text(closed, "//Result")));
            Assert.Equal("Closed", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task CancelWorkflow_CancelsTheProcessOfThePart()
        {
            using var server = await Server();
            var part = await AddPart(server);

            var answer = await server.SendSoapAsync("CancelWorkflow", "<Item type='Workflow Process' id='" + (await Process(server, part)).GetAttribute("id") + "'/>");

            Assert.Equal("Ok", Text(answer, "//Result"));
            Assert.Equal("Cancelled", Text(await Process(server, part), "state"));
        }

        [Fact]
        public async Task ExecuteEscalations_HandsTheOverdueReviewToItsEscalationIdentity()
        {
            using var server = await Server();
            await AddPart(server);
            var review = await Activity(server, "Review");
            await Item(server, "<Item type='Activity' action='edit' id='" + review.GetAttribute("id") + "'><escalate_to>" + Ana + "</escalate_to></Item>");

            // The escalations are due by the days in the time zone the client sends, as a client sends it.
            using var request = new HttpRequestMessage(HttpMethod.Post, "/InnovatorServer.aspx") { Content = new StringContent("<Item/>", Encoding.UTF8, "text/xml") };
            request.Headers.Add("SOAPACTION", "ExecuteEscalations");
            request.Headers.Add("AUTHUSERTOKEN", server.CreateToken("Backend"));
            request.Headers.Add("DATABASE", "Backend");
            request.Headers.Add("TIMEZONE_NAME", "UTC");
            using var response = await server.Client.SendAsync(request);

            Assert.Contains("<Result>Ok</Result>", await response.Content.ReadAsStringAsync());
            review = await Activity(server, "Review");
            Assert.Equal("1", Text(await Item(server, "<Item type='Activity' action='get' select='is_escalated' id='" + review.GetAttribute("id") + "'/>"), "is_escalated"));
            Assert.Equal(("1", "0"), (Text(review, "Relationships/Item[related_id/Item/@id='" + Administrators + "']/is_disabled"), Text(review, "Relationships/Item[related_id/Item/@id='" + Ana + "']/is_disabled")));
        }
    }
}
