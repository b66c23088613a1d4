/*
 * Runs the GetAssignedTasks action in process through an Autofac container built with the InBasket
 * module, with every service it needs replaced by a fake. Project, alias, member and DFMEA rows
 * live in a TestDatabase seeded by SQL. Activity2 and assignment gets go to the Queries fake,
 * whose strings each test sets before calling Run. FMEA Action and Part queries travel over HTTP
 * to a local SoapServer answered by Answer. Run builds the request and processes it, and Grid
 * unpacks the grid XML held as text in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MethodInfo = System.Reflection.MethodInfo;
using DispatchProxy = System.Reflection.DispatchProxy;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.InBasket.Abstractions.Internal;
using Aras.Server.InBasket.DependencyInjection;
using Aras.Server.InBasket.GetAssignedTasksInternal;
using Autofac;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.InBasket
{
    public class GetAssignedTasksTests : IDisposable
    {
        /// <summary>
        /// {0} takes the item XML that Queries returns, wrapped in the envelope the code under test
        /// reads.
        /// </summary>
        private const string Soap = "<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result>{0}</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        private readonly SoapServer _server;
        private readonly Queries _getItem = new Queries();
        /// <summary>
        /// Looked up by the property name the ICacheProperties proxy receives, and a missing key
        /// yields null. The start date pattern reappears as the inputformat of grid column 5.
        /// </summary>
        private readonly Dictionary<string, PropertyInfo> _properties = new()
        {
            ["date_start_sched"] = new PropertyInfo { Name = "date_start_sched", Pattern = "yyyy-MM-dd" },
            ["date_due_sched"] = new PropertyInfo { Name = "date_due_sched", Pattern = "long_date" },
        };
        private readonly IContainer _container;
        private readonly TestDatabase _db = new TestDatabase();

        public GetAssignedTasksTests()
        {
            // Project 42 is Active and 77 Closed, so activities of 77 are dropped. U-ME's alias is
            // ID-ME, which is a member of ID-TEAM. ID-TEAM and ID-ALL are members of each other, a
            // cycle the identity walk must get through without repeating ids. ID-OTHER's group is
            // never reached. The DFMEA row gives the name Brake DFMEA and part P1.
            _db.ExecuteSQL(@"INSERT INTO innovator.PROJECT (KEYED_NAME, ID, WBS_ID, PROJECT_NUMBER, STATE) VALUES ('Apollo', 'PRJ-1', 'WBS-1', 42, 'Active'), ('Gemini', 'PRJ-2', 'WBS-2', 77, 'Closed');
INSERT INTO innovator.ALIAS (ID, SOURCE_ID, RELATED_ID) VALUES ('A1', 'U-ME', 'ID-ME'), ('A2', 'U-OTHER', 'ID-OTHER');
INSERT INTO innovator.MEMBER (ID, SOURCE_ID, RELATED_ID) VALUES ('M1', 'ID-TEAM', 'ID-ME'), ('M2', 'ID-ALL', 'ID-TEAM'), ('M3', 'ID-TEAM', 'ID-ALL'), ('M4', 'ID-ELSE', 'ID-OTHER');
INSERT INTO innovator.DFMEA (ID, KEYED_NAME, PART, PART_FAMILY) VALUES ('D1', 'Brake DFMEA', 'P1', NULL);
INSERT INTO innovator.DFMEA_FUNCTION_CHARACTERISTIC (ID, SOURCE_ID, RELATED_ID) VALUES ('CH1', 'FN1', 'y');");
            // Links D1 to item I1 and function FN1, then (through CH1 above) failure mode FM1,
            // cause C1, control CT1 and finally action F1. This lets F1 be traced back to its
            // DFMEA source.
            foreach (var (table, source, related) in new[] { ("DFMEA_DFMEA_ITEM", "D1", "I1"), ("DFMEA_ITEM_DFMEA_FUNCTION", "I1", "FN1"), ("CHAR_FMEA_FAILURE_MODE", "CH1", "FM1"), ("FMEA_FAILURE_MODE_FMEA_CAUSE", "FM1", "C1"), ("FMEA_CAUSE_FMEA_CONTROL", "C1", "CT1"), ("FMEA_CONTROL_FMEA_ACTION", "CT1", "F1") })
                _db.ExecuteSQL($"INSERT INTO innovator.{table} (ID, SOURCE_ID, RELATED_ID) VALUES ('x', '{source}', '{related}')");
            // Each request the server receives is answered by Answer and kept in Requests for
            // later checks.
            _server = new SoapServer((action, body) => Answer(action, body));
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new InBasketModule());
            // Only the get_InnDatabase getter returns the test database; every other member
            // returns null. ExternallyOwned keeps Autofac from disposing this instance along with
            // the container.
            builder.RegisterInstance(Proxy<IDatabase>.Create(m => m == "get_InnDatabase" ? _db : null)).ExternallyOwned();
            builder.RegisterInstance<IGetItem>(_getItem);
            // Every member answers U-ME, so the logged-on user is U-ME whatever is asked.
            builder.RegisterInstance(Proxy<ILogonUserInfo>.Create(m => "U-ME"));
            // Every identity lookup gives the keyed name the action row shows in cell 9.
            builder.RegisterInstance(Proxy<ICacheIdentity>.Create(m => new IdentityInfo { KeyedName = "Owner Identity" }));
            builder.RegisterInstance(Proxy<ICacheItemType>.Create(m => new ItemTypeInfo { Id = "IT-ACTIVITY2" }));
            // Only the second argument is used, as the property name looked up in _properties.
            builder.RegisterInstance(Proxy<ICacheProperties>.CreateWithArgs(a => _properties.GetValueOrDefault((string)a[1])));
            // The provider hands out a context whose every member answers en-US.
            builder.RegisterInstance(Proxy<ISessionI18nProvider>.Create(m => Proxy<ISessionI18nContext>.Create(n => "en-US")));
            // Item queries made through this connection reach the local SoapServer and are
            // answered by Answer.
            builder.RegisterInstance<IServerConnection>(new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null));
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _server.Dispose();
            _db.Dispose();
        }

        /// <summary>
        /// A ValidateUser action is answered with only a locale before any Item is looked for.
        /// Every other request is routed by the type attribute of the first Item in its body.
        /// </summary>
        private static string Answer(string action, XmlDocument body)
        {
            if (action == "ValidateUser")
                return "<Result><i18nsessioncontext><locale>en-US</locale></i18nsessioncontext></Result>";
            var item = (XmlElement)body.SelectSingleNode("//Item");
            switch (item.GetAttribute("type"))
            {
                case "FMEA Action":
                    // F1 is owned by ID-TEAM and locked by U-ME, and its escaped milestone name
                    // reads Seal & gasket once parsed. F2 carries an actual milestone date, and
                    // the test expects it absent from the grid.
                    return "<Result>"
                        + "<Item type='FMEA Action' id='F1'><id>F1</id><keyed_name>Seal check</keyed_name><state>Active</state><owned_by_id>ID-TEAM</owned_by_id><locked_by_id>U-ME</locked_by_id><milestone_due_date>2025-03-01</milestone_due_date><milestone_name>Seal &amp; gasket</milestone_name></Item>"
                        + "<Item type='FMEA Action' id='F2'><id>F2</id><keyed_name>Done one</keyed_name><milestone_actual_date>2025-01-01</milestone_actual_date></Item>"
                        + "</Result>";
                case "Part":
                    // Lets the action row's part P1 resolve to number PN-100.
                    return "<Result><Item type='Part' id='P1'><item_number>PN-100</item_number></Item></Result>";
                default:
                    return "<SOAP-ENV:Fault><faultcode>0</faultcode><faultstring>No items of type found.</faultstring></SOAP-ENV:Fault>";
            }
        }

        /// <summary>
        /// workflowTasks is always 0 and the view mode Active; only the project and action switches
        /// vary. The processor writes either the grid result or a fault into outDom.
        /// </summary>
        private XmlDocument Run(string projectTasks, string actionTasks)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml($"<params><workflowTasks>0</workflowTasks><projectTasks>{projectTasks}</projectTasks><actionTasks>{actionTasks}</actionTasks><inBasketViewMode>Active</inBasketViewMode></params>");
            var outDom = new XmlDocument();
            _container.Resolve<IActionProcessor>().Process(new GetAssignedTasks(inDom, outDom));
            return outDom;
        }

        private static XmlDocument Grid(XmlDocument outDom)
        {
            var grid = new XmlDocument();
            // The grid comes as text inside the result item, so it is loaded as a document of its
            // own. The SelectSingleNode call returns null when outDom holds a fault, and reading
            // its InnerText then throws.
            grid.LoadXml(outDom.SelectSingleNode("//Result/Item").InnerText);
            return grid;
        }

        [Fact]
        public void ProjectAndActionTasksOfTheUserAndTheUsersGroupsFillTheInBasketGrid()
        {
            // A1 belongs to project 42 and is locked by another user; A2 belongs to the closed
            // project 77 and must not appear.
            _getItem.Activities = "<Item type='Activity2' id='A1'><id>A1</id><proj_num>42</proj_num><keyed_name>Design review</keyed_name><state>Active</state><date_start_sched>2025-01-02</date_start_sched><message>Check it</message><locked_by_id>U-OTHER</locked_by_id></Item>"
                + "<Item type='Activity2' id='A2'><id>A2</id><proj_num>77</proj_num><keyed_name>Of a closed project</keyed_name></Item>";
            // The keyed name of the assigned identity becomes A1's last non-empty cell.
            _getItem.Assignments = "<Item type='Activity2 Assignment'><source_id>A1</source_id><related_id><Item type='Identity'><keyed_name>Design Team</keyed_name></Item></related_id></Item>";

            var grid = Grid(Run("1", "1"));

            var rows = grid.SelectNodes("/table/tr").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "A1", "F1" }, rows.Select(r => r.GetAttribute("id")));
            var project = rows[0];
            Assert.Equal(new[] { "Apollo", "Design review", "Active", "2025-01-02", "Check it", "Design Team" },
                project.SelectNodes("td[position() > 2]").Cast<XmlNode>().Where(td => td.InnerText != "").Select(td => td.InnerText));
            // Lock type 2 is what GetLockData gives for a lock held by U-OTHER.
            Assert.Equal("2", project.SelectSingleNode("userdata[@key='lockType']/@value").Value);
            Assert.Equal("PRJ-1", project.SelectSingleNode("userdata[@key='projectID']/@value").Value);
            // Column 5 takes the pattern of date_start_sched from _properties.
            Assert.Equal("yyyy-MM-dd", grid.SelectSingleNode("/table/columns/column[@order='5']/@inputformat").Value);
            var action = rows[1];
            // F1 is locked by U-ME, so its row uses the LockedByMe image.
            Assert.Contains("LockedByMe", action.InnerXml);
            // Source name and type come from walking the seeded link chain back to D1.
            Assert.Equal("Brake DFMEA", action.SelectSingleNode("userdata[@key='actionSourceName']/@value").Value);
            Assert.Equal("DFMEA", action.SelectSingleNode("userdata[@key='actionSourceType']/@value").Value);
            Assert.Equal("PN-100", action.SelectSingleNode("userdata[@key='part_number']/@value").Value);
            Assert.Equal("Seal & gasket", action.SelectSingleNode("userdata[@key='itemName']/@value").Value);
            Assert.Equal("Owner Identity", action.SelectSingleNode("td[9]").InnerText);
            // The user's alias identity, World and the groups it belongs to, directly or through others.
            var identities = "'ID-ME','A73B655731924CD0B027E4F4D5FCC0A9','ID-TEAM','ID-ALL'";
            // Takes the first request sent to the SoapServer for FMEA Action items. Its
            // owned_by_id filter must list the expected identities in this order, each only once.
            var fmea = _server.Requests.Select(r => r.Body.SelectSingleNode("//Item[@type='FMEA Action']")).First(i => i != null);
            Assert.Equal(identities, fmea.SelectSingleNode("owned_by_id").InnerText);
            Assert.Equal("in", fmea.SelectSingleNode("owned_by_id/@condition").Value);
        }

        [Fact]
        public void MissingStartDatePropertyAnswersAServerFault()
        {
            // With this entry gone, the properties cache answers null for the start date.
            _properties.Remove("date_start_sched");

            var outDom = Run("1", "0");

            Assert.Equal(FaultCodes.Aras_GeneralServerFault, outDom.SelectSingleNode("//*[local-name()='Fault']/faultcode").InnerText);
            Assert.Contains("date_start_sched", outDom.SelectSingleNode("//*[local-name()='Fault']/faultstring").InnerText);
        }

        [Fact]
        public void NoProjectActivityWritesANoItemsFault()
        {
            var outDom = new XmlDocument();

            // Calls the project-activity step directly while Queries still holds no activities, so
            // the Activity2 get returns an empty result.
            var rows = _container.Resolve<IActionProcessor>().Process(new GetAssignedProjectActivities("Both", "U-ME", "d", "d", outDom));

            Assert.Equal("", rows);
            // The state condition of the first recorded query covers both Pending and Active.
            Assert.Contains("'Pending','Active'", _getItem.Requests[0].SelectSingleNode("//state").InnerText);
            Assert.Equal("No items of type Activity2 found", outDom.SelectSingleNode("//*[local-name()='Fault']/faultstring").InnerText);
        }

        [Theory]
        [InlineData("", "0", "")]
        [InlineData("U-ME", "1", "../images/LockedByMe.svg")]
        [InlineData("U-OTHER", "2", "../images/LockedByOthers.svg")]
        public void LockStateTellsWhoHoldsTheLock(string lockedBy, string state, string image)
        {
            // An empty lockedBy gives state 0 and no image; the user's own id gives 1, and anyone
            // else gives 2.
            Assert.Equal((state, image), _container.Resolve<IActionProcessor>().Process(new GetLockData(lockedBy, "U-ME")));
        }

        /// <summary>Plays the item queries: Activity2 and Activity2 Assignment gets answer the test's items.</summary>
        private sealed class Queries : IGetItem
        {
            /// <summary>
            /// Item XML returned for Activity2 gets; empty by default.
            /// </summary>
            public string Activities = "";
            public string Assignments = "";
            /// <summary>
            /// Every request received, in order, so tests can check the conditions that were sent.
            /// </summary>
            public List<XmlDocument> Requests { get; } = new();

            public void GetItem(XmlDocument inDom, XmlDocument outDom)
            {
                Requests.Add(inDom);
                // Chosen by the type attribute of the request's root element: only Activity2 gets
                // Activities, and every other type gets Assignments.
                var items = inDom.DocumentElement.GetAttribute("type") == "Activity2" ? Activities : Assignments;
                // LoadXml replaces whatever outDom held with the envelope.
                outDom.LoadXml(string.Format(Soap, items));
            }

            /// <summary>
            /// The remaining members throw, so a call to any of them fails the test.
            /// </summary>
            public XmlDocument GetItem(XmlDocument inDom) => throw new NotSupportedException();
            public XmlDocument GetItemWithPropertyConditions(XmlDocument inDom) => throw new NotSupportedException();
            public XmlDocument GetItemByCriteria(string itemTypeName, CriteriaType criteriaType, string criteria, string select) => throw new NotSupportedException();
            public void GetSingleItem(string itemTypeName, string id, string select, XmlDocument outDom) => throw new NotSupportedException();
            public XmlDocument GetItem(ItemTypeInfo itemType, string[] idlist, string select, string orderBy, string levels, string language) => throw new NotSupportedException();
            public void FillItem(ItemTypeInfo itemType, IList<string> idlist, string select, string orderBy, string levels, string language, string serverEvents, XmlDocument outDom) => throw new NotSupportedException();
            public void GetItem_Implementation(XmlElement item, bool checkPermissions, int levels, int maxRecords, bool resultOnly, XmlDocument outDom) => throw new NotSupportedException();
            public IInnovatorDataSet GetItemInfoFromDatabaseById(ItemTypeInfo itemType, IEnumerable<string> properties, string id) => throw new NotSupportedException();
            public IInnovatorDataSet GetItemInfoFromDatabase(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria) => throw new NotSupportedException();
            public IInnovatorDataSet GetItemInfoFromDatabaseWithPermissionsCheck(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria) => throw new NotSupportedException();
            public QueryDataInfo GetSelectSql(ItemTypeInfo itemType, XmlElement item, bool ignorePermissions, bool countOnly, string permissionType) => throw new NotSupportedException();
        }

        /// <summary>
        /// Implements T at run time: every call on the interface lands in Invoke and is answered by
        /// _answer.
        /// </summary>
        private class Proxy<T> : DispatchProxy
        {
            private Func<MethodInfo, object[], object> _answer;

            /// <summary>
            /// Answers by method name; a property read arrives as its getter, such as
            /// get_InnDatabase.
            /// </summary>
            public static T Create(Func<string, object> answer) => CreateWithArgs((m, a) => answer(m.Name));

            public static T CreateWithArgs(Func<object[], object> answer) => CreateWithArgs((m, a) => answer(a));

            private static T CreateWithArgs(Func<MethodInfo, object[], object> answer)
            {
                // The object returned is a Proxy<T> that also implements T, so it can be cast
                // through object to set its answer.
                var proxy = DispatchProxy.Create<T, Proxy<T>>();
                ((Proxy<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod, args);
        }
    }
}
