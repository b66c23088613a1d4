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
using Backend.Tests.Support;
using Xunit;
using PropertyInfo = Aras.Server.Core.PropertyInfo;

namespace Backend.Tests.Workflow
{
    /// <summary>
    /// The workflow module's handlers over the workflow rows in a test database.
    /// Process WP1 (attached to PART1) runs active activity A1, assigned (AA1) to the user's identity
    /// ID-ME, along path Go to pending activity A2. Map WM1, the default workflow of Part, runs
    /// activity template Start (path Go) to Review, which is assigned to ID-ME. The lifecycle's
    /// promotion is reduced to setting the item's state.
    /// </summary>
    public class WorkflowTests : IDisposable
    {
        private readonly TestDatabase _db = new TestDatabase();
        private readonly List<string> _added = new();
        private readonly IContainer _container;
        private int _ids;

        public WorkflowTests()
        {
            _db.ExecuteSQL(@"INSERT INTO innovator.ACTIVITY (ID, NAME, STATE, IS_START, IS_END, IS_AUTO) VALUES ('A1', 'Review', 'Active', '1', '0', '0'), ('A2', 'Approve', 'Pending', '0', '0', '0');
INSERT INTO innovator.WORKFLOW_PROCESS_ACTIVITY (ID, SOURCE_ID, RELATED_ID) VALUES ('WPA1', 'WP1', 'A1'), ('WPA2', 'WP1', 'A2');
INSERT INTO innovator.ACTIVITY_ASSIGNMENT (ID, SOURCE_ID, RELATED_ID, VOTING_WEIGHT, IS_REQUIRED, IS_DISABLED) VALUES ('AA1', 'A1', 'ID-ME', 100, '0', '0'), ('AA2', 'A2', 'ID-ME', 100, '0', '0');
INSERT INTO innovator.WORKFLOW (ID, SOURCE_ID, RELATED_ID, SOURCE_TYPE, BEHAVIOR) VALUES ('W1', 'PART1', 'WP1', 'IT-Part', 'float');
INSERT INTO innovator.[IDENTITY] (ID, NAME, KEYED_NAME, IS_ALIAS) VALUES ('ID-ME', 'Me', 'Me', '1');
INSERT INTO innovator.WORKFLOW_PROCESS_PATH (ID, NAME, SOURCE_ID, RELATED_ID, IS_DEFAULT, IS_OVERRIDE, IS_COMPLETE, IS_DISABLED) VALUES ('WPP1', 'Go', 'A1', 'A2', '1', '0', '0', '0');
DELETE FROM innovator.ITEMTYPE WHERE NAME = 'Part';
INSERT INTO innovator.ITEMTYPE (ID, NAME) VALUES ('IT-Part', 'Part');
INSERT INTO innovator.ALLOWED_WORKFLOW (ID, SOURCE_ID, RELATED_ID, IS_DEFAULT, SORT_ORDER) VALUES ('AW1', 'IT-Part', 'WM1', '1', 1);
INSERT INTO innovator.PART (ID, KEYED_NAME, TEAM_ID, CURRENT_STATE, IS_CURRENT, CONFIG_ID) VALUES ('PART1', 'P-0001', NULL, NULL, '1', 'PART1');
INSERT INTO innovator.WORKFLOW_MAP (ID, NAME, KEYED_NAME) VALUES ('WM1', 'Review Map', 'Review Map');
INSERT INTO innovator.WORKFLOW_PROCESS (ID, NAME, STATE, CREATED_BY_ID) VALUES ('WP1', 'P-0001', 'Active', 'U-ME');
INSERT INTO innovator.WORKFLOW_MAP_ACTIVITY (ID, SOURCE_ID, RELATED_ID, SORT_ORDER) VALUES ('WMA1', 'WM1', 'AT1', 1), ('WMA2', 'WM1', 'AT2', 2);
INSERT INTO innovator.ACTIVITY_TEMPLATE (ID, NAME, IS_START, IS_END, IS_AUTO) VALUES ('AT1', 'Start', '1', '0', '1'), ('AT2', 'Review', '0', '0', '0');
INSERT INTO innovator.WORKFLOW_MAP_PATH (ID, NAME, SOURCE_ID, RELATED_ID, IS_DEFAULT, IS_OVERRIDE, SORT_ORDER) VALUES ('WMP1', 'Go', 'AT1', 'AT2', '1', '0', 1);
INSERT INTO innovator.ACTIVITY_TEMPLATE_ASSIGNMENT (ID, SOURCE_ID, RELATED_ID, SORT_ORDER, VOTING_WEIGHT, IS_REQUIRED, FOR_ALL_MEMBERS) VALUES ('ATA1', 'AT2', 'ID-ME', 1, 100, '1', '0');");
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
        private string States() => _db.ExecuteSelectCommand("SELECT (SELECT STATE FROM innovator.ACTIVITY WHERE ID='A1') + '|' + " +
            "(SELECT STATE FROM innovator.ACTIVITY WHERE ID='A2') + '|' + ISNULL((SELECT PATH FROM innovator.ACTIVITY_ASSIGNMENT WHERE ID='AA1'), '')").GetValue<string>(0);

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
            using (var columns = _db.ExecuteSelectCommand($"SELECT COLUMN_NAME AS name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'innovator' AND TABLE_NAME = '{table}'"))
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
