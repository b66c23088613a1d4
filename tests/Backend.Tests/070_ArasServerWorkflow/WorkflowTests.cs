using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Core.SoapActions;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.DependencyInjection;
using Autofac;
using Microsoft.Data.Sqlite;
using Xunit;
using PropertyInfo = Aras.Server.Core.PropertyInfo;

namespace Backend.Tests.Workflow
{
    /// <summary>
    /// The workflow module's handlers over the workflow tables in an in-memory SQLite database.
    /// Process WP1 (attached to PART1) runs active activity A1, assigned (AA1) to the user's identity
    /// ID-ME, along path Go to pending activity A2. Map WM1, the default workflow of Part, runs
    /// activity template Start (path Go) to Review, which is assigned to ID-ME. The lifecycle's
    /// promotion is reduced to setting the item's state.
    /// </summary>
    public class WorkflowTests : IDisposable
    {
        private readonly Sqlite _db = new Sqlite();
        private readonly List<string> _added = new();
        private readonly IContainer _container;
        private int _ids;

        public WorkflowTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new WorkflowModule());
            builder.RegisterInstance(Proxy<IDatabase>.Create((m, a) => _db));
            builder.RegisterInstance(Proxy<ICache>.Create(Cache()));
            builder.RegisterInstance(Proxy<IErrorLookup>.Create((m, a) => a[0]));
            builder.RegisterInstance(Proxy<ICacheItemType>.Create((m, a) => ItemType(a.Length > 1 ? ((string)a[1]).Replace("IT-", "") : ((XmlElement)a[0]).GetAttribute("type"))));
            builder.RegisterInstance(Proxy<ICacheRelationshipType>.Create((m, a) => new RelationshipTypeInfo { Name = (string)a[1], RelatedItemTypeName = (string)a[1] == "Workflow Process Activity" ? "Activity" : null }));
            builder.RegisterInstance(Proxy<IGetItem>.Create(GetItem));
            builder.RegisterInstance<IInnovatorContext>(new Context());
            builder.RegisterInstance(new Promotions(_db)).As<IActionHandler<PromoteItemByIdList>>();
            builder.RegisterInstance(Proxy<IMethodEvaluator>.Create((m, a) => throw new NotSupportedException(m)));
            builder.RegisterInstance(Proxy<ITransformation>.Create((m, a) => throw new NotSupportedException(m)));
            builder.RegisterInstance(Proxy<IIdentityModule>.Create((m, a) => throw new NotSupportedException(m)));
            builder.RegisterInstance(Proxy<ITransaction>.Create((m, a) => throw new NotSupportedException(m)));
            builder.RegisterInstance(Proxy<ITransactionManager>.Create((m, a) => throw new NotSupportedException(m)));
            builder.RegisterInstance(Proxy<ILogonUserInfo>.Create((m, a) => "U-ME"));
            builder.RegisterInstance(Proxy<ISoapActionNameTransformer>.Create((m, a) => a[0]));
            builder.RegisterInstance(Proxy<ISecurityPermissions>.Create((m, a) => m == "get_CurrentUserIdentitiesList" ? new[] { "ID-ME" } : new Grant()));
            builder.RegisterInstance(Proxy<ICacheIdentity>.Create((m, a) => new IdentityInfo { Id = (string)a[1], Name = (string)a[1] }));
            builder.RegisterInstance(Proxy<ICacheTeam>.Create((m, a) => null));
            builder.RegisterInstance(Proxy<IGuidModule>.Create((m, a) => "N" + ++_ids));
            builder.RegisterInstance(Proxy<IAddItem>.Create((m, a) => { _added.Add(((XmlDocument)a[0]).OuterXml); ((XmlDocument)a[1]).LoadXml("<Item type='Workflow Process' id='NEWWP' />".WrapInEnvelope()); return null; }));
            builder.RegisterInstance(Proxy<ICacheProperties>.Create(Properties));
            builder.RegisterInstance(Proxy<ISessionI18nProvider>.Create((m, a) => Proxy<ISessionI18nContext>.Create((n, b) => "en")));
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        [Fact]
        public void VoteAlongPathClosesActivityAndActivatesNext()
        {
            var outDom = Vote("AA1");

            Assert.False(Soap.HasAnyFault(outDom), outDom.OuterXml);
            Assert.Equal("Closed|Active|Go", States());
        }

        [Fact]
        public void VoteLeavingRequiredAssignmentOpenKeepsActivityActive()
        {
            _db.ExecuteSQL("INSERT INTO innovator.ACTIVITY_ASSIGNMENT (ID, SOURCE_ID, RELATED_ID, VOTING_WEIGHT, IS_REQUIRED, IS_DISABLED) VALUES ('AA3', 'A1', 'ID-OTHER', 100, '1', '0')");

            Vote("AA1");

            Assert.Equal("Active|Pending|Go", States());
        }

        [Fact]
        public void VoteOnAssignmentOfAnotherIdentityIsRefused()
        {
            _db.ExecuteSQL("UPDATE innovator.ACTIVITY_ASSIGNMENT SET RELATED_ID = 'ID-OTHER' WHERE ID = 'AA1'");

            var error = Assert.Throws<InnovatorServerException>(() => Vote("AA1"));
            Assert.Equal("EvaluateActivity_UserNotInAllowedIdentities", error.Message);
            Assert.Equal("Active|Pending|", States());
        }

        [Fact]
        public void InstantiatingFromMapAddsProcessWithMapActivitiesAndPaths()
        {
            var outDom = new XmlDocument();

            _container.Resolve<IActionProcessor>().Process(new InstantiateWorkflow("WM1", "Part", "PART1", outDom));

            Assert.False(Soap.HasAnyFault(outDom), outDom.OuterXml);
            Assert.Equal("1", Soap.GetNotNullResponseItem(outDom, null).GetAttribute("wf_is_default"));
            var process = new XmlDocument();
            process.LoadXml(Assert.Single(_added));
            Assert.Equal("Workflow Process", process.DocumentElement.GetAttribute("type"));
            var activities = process.SelectNodes("//Item[@type='Activity']").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "Start", "Review" }, activities.Select(a => a.SelectSingleNode("name").InnerText));
            var path = (XmlElement)activities[0].SelectSingleNode("Relationships/Item[@type='Workflow Process Path']");
            Assert.Equal("Go|1|" + activities[1].GetAttribute("id"), path.SelectSingleNode("name").InnerText + "|" + path.SelectSingleNode("is_default").InnerText + "|" + path.SelectSingleNode("related_id").InnerText);
            Assert.Equal("ID-ME", activities[1].SelectSingleNode("Relationships/Item[@type='Activity Assignment']/related_id").InnerText);
        }

        private XmlDocument Vote(string assignmentId)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml($"<Item type='Activity' action='EvaluateActivity'><Activity>A1</Activity><ActivityAssignment>{assignmentId}</ActivityAssignment>" +
                "<Paths><Path id='WPP1'>Go</Path></Paths><DelegateTo>0</DelegateTo><Tasks /><Variables /><Authentication mode='' />" +
                "<Comments>ok</Comments><Complete>1</Complete></Item>");
            var outDom = new XmlDocument();
            _container.Resolve<IActionProcessor>().Process(new EvaluateActivity(inDom, outDom));
            return outDom;
        }

        /// <summary>The states of A1 and A2 and the path AA1 was closed along.</summary>
        private string States() => _db.ExecuteSelectCommand("SELECT (SELECT STATE FROM innovator.ACTIVITY WHERE ID='A1') || '|' || " +
            "(SELECT STATE FROM innovator.ACTIVITY WHERE ID='A2') || '|' || IFNULL((SELECT PATH FROM innovator.ACTIVITY_ASSIGNMENT WHERE ID='AA1'), '')").GetValue<string>(0);

        /// <summary>The item reads the handlers make, from the item type's table.</summary>
        private object GetItem(string method, object[] args)
        {
            if (method != "GetItemInfoFromDatabase")
                throw new NotSupportedException(method);
            var criteria = (ItemCriteria)args[2];
            return _db.ExecuteSelectCommand(
                $"SELECT {string.Join(",", (IEnumerable<string>)args[1])} FROM innovator.{((ItemTypeInfo)args[0]).InstanceData} WHERE {criteria.SqlClause}", criteria.Parameters);
        }

        /// <summary>An item type's properties are its table's columns.</summary>
        private object Properties(string method, object[] args)
        {
            var table = ((string)args[0]).Substring(3).Replace(' ', '_');
            var properties = new List<PropertyInfo>();
            using (var columns = _db.ExecuteSelectCommand($"SELECT name FROM pragma_table_info('{table}', 'innovator')"))
                for (; !columns.Eof; columns.MoveNext())
                    properties.Add(new PropertyInfo { Name = columns.GetValue<string>("name").ToLowerInvariant(), DataType = InnovatorDataType.String });
            return method == "GetPropertyInfo" ? properties.FirstOrDefault(p => p.Name == (string)args[1]) : new PropertiesList(properties);
        }

        private static ItemTypeInfo ItemType(string name) => new ItemTypeInfo { Id = "IT-" + name, Name = name, InstanceData = name.Replace(' ', '_') };

        /// <summary>A cache: each key's value is built once and then reused.</summary>
        private static Func<string, object[], object> Cache()
        {
            var entries = new Dictionary<string, object>();
            return (method, args) =>
            {
                if (method != "CacheDriver")
                    return null;
                var key = string.Join("|", ((ArrayList)args[0]).Cast<object>());
                if (!entries.TryGetValue(key, out var value))
                    entries[key] = value = ((Delegate)args[1]).DynamicInvoke(new ArrayList());
                return value;
            };
        }

        private sealed class Context : IInnovatorContext
        {
            public Microsoft.AspNetCore.Http.HttpRequest Request => null;
            public IInnovatorSession Session => null;
            public IInnovatorApplicationState Application => null;
            public string PhysicalApplicationPath => null;
            public string ClientIPAddress => null;
            Aras.OAuth.Model.TokenValidationInfo IInnovatorContext.TokenValidationInfo => null;
            public string GetDecodedHeader(string name) => "EvaluateActivity";
        }

        /// <summary>The lifecycle's promotion, reduced to setting the state of the items.</summary>
        private sealed class Promotions(InnovatorDatabase db) : IActionHandler<PromoteItemByIdList>
        {
            public void Invoke(PromoteItemByIdList action)
            {
                foreach (var id in action.Idlist)
                    db.ExecuteSQL($"UPDATE innovator.{action.Type.Replace(' ', '_')} SET STATE = @state WHERE ID = @id",
                        new InnovatorDBCommandParameterCollection { { "@state", InnovatorDataType.String, action.ToState }, { "@id", InnovatorDataType.Id, id } });
            }
        }

        private sealed class Grant : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>The workflow tables in an in-memory SQLite database.</summary>
        private sealed class Sqlite : InnovatorDatabase
        {
            public Sqlite() : base(ApplicationIntent.ReadWrite) { }

            protected override System.Data.Common.DbConnection CreateConnection()
            {
                var connection = new Connection();
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = @"ATTACH DATABASE ':memory:' AS innovator;
CREATE TABLE innovator.ACTIVITY (ID TEXT, NAME TEXT, STATE TEXT, SUBFLOW TEXT, MANAGED_BY_ID TEXT, ESCALATE_TO TEXT, WAIT_FOR_ALL_VOTES TEXT,
  WAIT_FOR_ALL_INPUTS TEXT, CAN_DELEGATE TEXT, CAN_REFUSE TEXT, IS_START TEXT, IS_END TEXT, IS_AUTO TEXT, CLONED_AS TEXT, ACTIVE_DATE TEXT, CLOSED_DATE TEXT);
INSERT INTO innovator.ACTIVITY (ID, NAME, STATE, IS_START, IS_END, IS_AUTO) VALUES ('A1', 'Review', 'Active', '1', '0', '0'), ('A2', 'Approve', 'Pending', '0', '0', '0');
CREATE TABLE innovator.WORKFLOW_PROCESS_ACTIVITY (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT);
INSERT INTO innovator.WORKFLOW_PROCESS_ACTIVITY VALUES ('WPA1', 'WP1', 'A1'), ('WPA2', 'WP1', 'A2');
CREATE TABLE innovator.ACTIVITY_ASSIGNMENT (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, PATH TEXT, LOCKED_BY_ID TEXT, VOTING_WEIGHT INTEGER, CLOSED_ON TEXT, CLOSED_BY TEXT,
  COMMENTS TEXT, IS_REQUIRED TEXT, IS_DISABLED TEXT, FOR_ALL_MEMBERS TEXT, ESCALATE_TO TEXT);
INSERT INTO innovator.ACTIVITY_ASSIGNMENT (ID, SOURCE_ID, RELATED_ID, VOTING_WEIGHT, IS_REQUIRED, IS_DISABLED) VALUES ('AA1', 'A1', 'ID-ME', 100, '0', '0'), ('AA2', 'A2', 'ID-ME', 100, '0', '0');
CREATE TABLE innovator.ACTIVITY_TASK (ID TEXT, SOURCE_ID TEXT, IS_REQUIRED TEXT);
CREATE TABLE innovator.WORKFLOW (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SOURCE_TYPE TEXT, BEHAVIOR TEXT);
INSERT INTO innovator.WORKFLOW VALUES ('W1', 'PART1', 'WP1', 'IT-Part', 'float');
CREATE TABLE innovator.LIFE_CYCLE_TRANSITION (ID TEXT, FROM_STATE TEXT, TO_STATE TEXT, ROLE TEXT);
CREATE TABLE innovator.LIFE_CYCLE_STATE (ID TEXT, NAME TEXT);
CREATE TABLE innovator.IDENTITY (ID TEXT, NAME TEXT, KEYED_NAME TEXT, IS_ALIAS TEXT);
INSERT INTO innovator.IDENTITY VALUES ('ID-ME', 'Me', 'Me', '1');
CREATE TABLE innovator.WORKFLOW_PROCESS_PATH_PRE (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SEQUENCE INTEGER);
CREATE TABLE innovator.WORKFLOW_PROCESS_PATH_POST (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SEQUENCE INTEGER);
CREATE TABLE innovator.METHOD (ID TEXT, NAME TEXT);
CREATE TABLE innovator.ACTIVITY_METHOD (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, EVENT TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.ACTIVITY_EMAIL (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, EVENT TEXT, TARGET TEXT, ALTERNATE_IDENTITY TEXT);
CREATE TABLE innovator.EMAIL_MESSAGE (ID TEXT, BODY_PLAIN TEXT, BODY_HTML TEXT, QUERY_STRING TEXT, FROM_USER TEXT, SUBJECT TEXT);
CREATE TABLE innovator.ACTIVITY_TRANSITION (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, EVENT TEXT, CONTROLLED_ITEMTYPE TEXT);
CREATE TABLE innovator.ACTIVITY_TASK_VALUE (ID TEXT, SOURCE_ID TEXT, TASK TEXT, COMPLETED_BY TEXT);
CREATE TABLE innovator.ACTIVITY_VARIABLE (ID TEXT, SOURCE_ID TEXT, IS_REQUIRED TEXT);
CREATE TABLE innovator.ACTIVITY_VARIABLE_VALUE (ID TEXT, SOURCE_ID TEXT, VARIABLE TEXT, VALUE TEXT);
CREATE TABLE innovator.WORKFLOW_PROCESS_PATH (ID TEXT, NAME TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, IS_DEFAULT TEXT, IS_OVERRIDE TEXT, SORT_ORDER INTEGER, IS_COMPLETE TEXT, IS_DISABLED TEXT);
INSERT INTO innovator.WORKFLOW_PROCESS_PATH (ID, NAME, SOURCE_ID, RELATED_ID, IS_DEFAULT, IS_OVERRIDE, IS_COMPLETE, IS_DISABLED) VALUES ('WPP1', 'Go', 'A1', 'A2', '1', '0', '0', '0');
CREATE TABLE innovator.ITEMTYPE (ID TEXT, NAME TEXT);
INSERT INTO innovator.ITEMTYPE VALUES ('IT-Part', 'Part');
CREATE TABLE innovator.ALLOWED_WORKFLOW (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, IS_DEFAULT TEXT, SORT_ORDER INTEGER);
INSERT INTO innovator.ALLOWED_WORKFLOW VALUES ('AW1', 'IT-Part', 'WM1', '1', 1);
CREATE TABLE innovator.PART (ID TEXT, KEYED_NAME TEXT, TEAM_ID TEXT, CURRENT_STATE TEXT, IS_CURRENT TEXT, CONFIG_ID TEXT);
INSERT INTO innovator.PART VALUES ('PART1', 'P-0001', NULL, NULL, '1', 'PART1');
CREATE TABLE innovator.WORKFLOW_MAP (ID TEXT, NAME TEXT, KEYED_NAME TEXT);
INSERT INTO innovator.WORKFLOW_MAP VALUES ('WM1', 'Review Map', 'Review Map');
CREATE TABLE innovator.WORKFLOW_PROCESS (ID TEXT, NAME TEXT, PROCESS_OWNER TEXT, STATE TEXT, SUB_OF TEXT, COPIED_FROM_STRING TEXT, CREATED_BY_ID TEXT, LOCKED_BY_ID TEXT);
INSERT INTO innovator.WORKFLOW_PROCESS (ID, NAME, STATE, CREATED_BY_ID) VALUES ('WP1', 'P-0001', 'Active', 'U-ME');
CREATE TABLE innovator.WORKFLOW_MAP_ACTIVITY (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
INSERT INTO innovator.WORKFLOW_MAP_ACTIVITY VALUES ('WMA1', 'WM1', 'AT1', 1), ('WMA2', 'WM1', 'AT2', 2);
CREATE TABLE innovator.ACTIVITY_TEMPLATE (ID TEXT, NAME TEXT, IS_START TEXT, IS_END TEXT, IS_AUTO TEXT);
INSERT INTO innovator.ACTIVITY_TEMPLATE VALUES ('AT1', 'Start', '1', '0', '1'), ('AT2', 'Review', '0', '0', '0');
CREATE TABLE innovator.WORKFLOW_MAP_PATH (ID TEXT, NAME TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, IS_DEFAULT TEXT, IS_OVERRIDE TEXT, SORT_ORDER INTEGER);
INSERT INTO innovator.WORKFLOW_MAP_PATH VALUES ('WMP1', 'Go', 'AT1', 'AT2', '1', '0', 1);
CREATE TABLE innovator.ACTIVITY_TEMPLATE_ASSIGNMENT (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER, VOTING_WEIGHT INTEGER, IS_REQUIRED TEXT, FOR_ALL_MEMBERS TEXT);
INSERT INTO innovator.ACTIVITY_TEMPLATE_ASSIGNMENT VALUES ('ATA1', 'AT2', 'ID-ME', 1, 100, '1', '0');
CREATE TABLE innovator.ACTIVITY_TEMPLATE_EMAIL (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.ACTIVITY_TEMPLATE_METHOD (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.ACTIVITY_TEMPLATE_TASK (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.ACTIVITY_TEMPLATE_TRANSITION (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.ACTIVITY_TEMPLATE_VARIABLE (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.WORKFLOW_MAP_PATH_POST (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.WORKFLOW_MAP_PATH_PRE (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);
CREATE TABLE innovator.WORKFLOW_MAP_VARIABLE (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, SORT_ORDER INTEGER);";
                command.ExecuteNonQuery();
                return connection;
            }
        }

        /// <summary>SQLite reads ISNULL as an operator, so the server dialect's ISNULL(a, b) is sent as IFNULL(a, b).</summary>
        private sealed class Connection() : SqliteConnection("Data Source=:memory:")
        {
            public override SqliteCommand CreateCommand() => new Command { Connection = this };

            private sealed class Command : SqliteCommand
            {
                public override string CommandText { get => base.CommandText; set => base.CommandText = value.Replace("ISNULL(", "IFNULL("); }
            }
        }

        private class Proxy<T> : DispatchProxy
        {
            private Func<string, object[], object> _answer;

            public static T Create(Func<string, object[], object> answer)
            {
                var proxy = DispatchProxy.Create<T, Proxy<T>>();
                ((Proxy<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args) => _answer(targetMethod.Name, args);
        }
    }
}
