using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Client;
using Aras.Server.Client.SoapActions;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.ConfigSections;
using Aras.Server.LORRELIN;
using Autofac;
using Autofac.Core;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using PropertyInfo = Aras.Server.Core.PropertyInfo;

namespace Backend.Tests.ServerClient
{
    /// <summary>
    /// The client's SOAP actions through the part's module and the server cache, over an innovator
    /// schema in in-memory SQLite. Only the core services that nothing in the build implements yet
    /// (item reads, permissions, the logged-on user) are faked; the item read answers from SQLite.
    /// </summary>
    public sealed class ServerClientTests : IDisposable
    {
        private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result/></SOAP-ENV:Body></SOAP-ENV:Envelope>";

        private static readonly string[] Tables =
        [
            "ITEMTYPE", "RELATIONSHIPTYPE", "FORM", "LIST", "IDENTITY", "METHOD", "COMMANDBARITEM", "CUI_CONTROL", "PRESENTATIONCOMMAND",
            "PRESENTATIONCONFIGURATION", "COMMANDBARSECTION", "CMF_CONTENTTYPE", "XCLASSIFICATIONTREE", "LIFE_CYCLE_STATE", "SEARCHMODE",
            "VARIABLE", "VALUE", "FILTER_LIST", "FILTER_VALUE",
        ];

        private readonly TestDatabase _db = new();
        private readonly IContainer _container;
        private bool _isAdmin;

        public ServerClientTests()
        {
            _db.ExecuteSQL(string.Concat(Tables.Select(t => $"DELETE FROM innovator.[{t}];")) + @"
INSERT INTO innovator.ITEMTYPE (ID, NAME, MODIFIED_ON, CREATED_ON) VALUES ('IT1', 'Part', NULL, '2024-01-02 10:00:00'), ('IT2', 'Document', '2024-03-04 05:06:07', '2024-01-01 00:00:00');
INSERT INTO innovator.FORM (ID, NAME, KEYED_NAME, MODIFIED_ON, CREATED_ON) VALUES ('F1', 'Part Form', 'Part Form', '2024-01-31 15:45:00', '2024-01-01 00:00:00'), ('F2', 'Doc Form', 'Doc Form', '2023-05-05 00:00:00', '2023-01-01 00:00:00');
INSERT INTO innovator.METHOD (ID, NAME, METHOD_TYPE, METHOD_CODE, MODIFIED_ON, CREATED_ON) VALUES ('M1', 'onLoad', 'JavaScript', 'return 1;', '2024-02-01 00:00:00', '2024-01-01 00:00:00'), ('M2', 'onSave', 'C#', 'return;', '2025-01-01 00:00:00', '2024-01-01 00:00:00');
INSERT INTO innovator.VARIABLE (ID, NAME, VALUE, DEFAULT_VALUE, CREATED_ON) VALUES ('V1', 'MessageCheckInterval', '30', '60', '2024-01-01'), ('V2', 'Search Count Mode', '', 'Approximate', '2024-01-01');
INSERT INTO innovator.LIST (ID, NAME, KEYED_NAME, CREATED_ON) VALUES ('L1', 'Sizes', 'Sizes', '2024-01-01');
INSERT INTO innovator.VALUE (ID, SOURCE_ID, VALUE, LABEL, SORT_ORDER) VALUES ('LV2', 'L1', 'L', 'Large', 2), ('LV1', 'L1', 'S', NULL, 1);
INSERT INTO innovator.FILTER_LIST (ID, NAME, KEYED_NAME, CREATED_ON) VALUES ('FL1', 'Colours', 'Colours', '2024-01-01');
INSERT INTO innovator.FILTER_VALUE (ID, SOURCE_ID, VALUE, LABEL, SORT_ORDER, FILTER) VALUES ('FV1', 'FL1', 'R', 'Red', 1, 'warm');");

            var databaseId = Guid.NewGuid().ToString("N");
            var builder = new ContainerBuilder();
            builder.RegisterModule(new MetadataCacheModule());
            builder.RegisterInstance(Fake.Of<IDatabase>((name, _) => name switch { "get_Id" => databaseId, "get_InnDatabase" => _db, _ => null })).ExternallyOwned();
            builder.RegisterInstance(Fake.Of<IInnovatorServerConfig>((name, args) => name switch
            {
                "GetCacheSettings" => new CacheConfig(),
                "GetOperatingParameter" => args[1],
                _ => null,
            }));
            builder.RegisterInstance(Fake.Of<IInnovatorApplicationState>());
            builder.RegisterInstance(Fake.Of<IInnovatorSession>());
            builder.RegisterInstance(Fake.Of<ISessionI18nProvider>((_, _) => Fake.Of<ISessionI18nContext>((name, _) => name == "GetLanguageCode" ? "en" : null)));
            builder.RegisterInstance(Fake.Of<IErrorLookup>((_, args) => string.Join(" ", args.Select(a => a is object[] p ? string.Join(" ", p) : a))));
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            builder.RegisterInstance(Fake.Of<IGetItem>((name, args) => GetItem(name, args)));
            builder.RegisterInstance(Fake.Of<IPermissions>((name, _) => name == "get_CurrentSecurityPermissions"
                ? Fake.Of<ISecurityPermissions>((n, _) => n == "UserHasRootOrAdminIdentity" ? _isAdmin : null)
                : null));
            builder.RegisterInstance(Fake.Of<ILogonUserInfo>((name, _) => name == "get_ArasUserId" ? "U1" : null));
            builder.RegisterInstance(Fake.Of<ILorrelinLicenseManager>());
            builder.RegisterActionProcessor();
            builder.RegisterModule(new ServerClientModule());
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        /// <summary>A get of one item type with property criteria, from its table, with the selected columns (all when none).</summary>
        private XmlDocument GetItem(string name, object[] args)
        {
            var query = ((XmlDocument)args[0]).DocumentElement;
            var criteria = query.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "Relationships").ToList();
            var parameters = new InnovatorDBCommandParameterCollection();
            string where = string.Join(" AND ", criteria.Select((e, i) => { parameters.Add("@p" + i, InnovatorDataType.String, e.InnerText); return "[" + e.Name + "]=@p" + i; }));
            string sql = "SELECT * FROM " + _db.GetTableName(query.GetAttribute("type")) + (where.Length > 0 ? " WHERE " + where : string.Empty)
                + (query.GetAttribute("type").EndsWith("Value", StringComparison.Ordinal) ? " ORDER BY SORT_ORDER" : string.Empty);
            var select = query.GetAttribute("select").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var result = new XmlDocument();
            var resultNode = result.MakeBordersImplementation();
            using var rs = _db.ExecuteSelectCommand(sql, parameters);
            var columns = Enumerable.Range(0, rs.FieldCount).Select(rs.GetName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            for (; !rs.Eof; rs.MoveNext())
            {
                var item = (XmlElement)resultNode.AppendChild(result.CreateElement("Item"));
                item.SetAttribute("type", query.GetAttribute("type"));
                item.SetAttribute("id", rs.GetValue<string>("id"));
                foreach (var column in new[] { "name", "value", "default_value", "label", "sort_order", "filter" }.Where(c => columns.Contains(c) && (select.Length == 0 || select.Contains(c))))
                {
                    if (!rs.IsNull(column))
                        item.AppendChild(result.CreateElement(column)).InnerText = rs.GetValue<string>(column);
                }
            }

            if (name == "GetItem" && args.Length == 2)
            {
                ((XmlDocument)args[1]).LoadXml(result.OuterXml);
                return null;
            }

            return result;
        }

        private XmlDocument MainWindowInfo(string queryType)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml($"<Item><query_type>{queryType}</query_type></Item>");
            var outDom = new XmlDocument();
            outDom.LoadXml(Envelope);
            new GetArasMainWindowInfo(_container.Resolve<IActionProcessor>()).Main(inDom, outDom, null);
            return outDom;
        }

        private XmlDocument RunSoapAction(string name, string request)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(request);
            var outDom = new XmlDocument();
            var action = _container.ResolveKeyed<IAction>(name, new PositionalParameter(0, inDom), new PositionalParameter(1, outDom));
            _container.Resolve<IActionProcessor>().Process(action);
            return outDom;
        }

        private static string Text(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath)?.InnerText;

        [Fact]
        public void GetArasMainWindowInfo_AnswersEachRequestedPart()
        {
            var outDom = MainWindowInfo("GetServerVersion, GetMessageCheckInterval, GetMetadataInfoDates, IsFeatureTreeExpired");

            Assert.False(string.IsNullOrEmpty(Text(outDom, "//Result/GetServerVersionResult/Result")));
            Assert.Equal("30", Text(outDom, "//Result/MessageCheckInterval/Result"));
            // One element a metadata kind, holding the latest change of its items.
            var dates = outDom.SelectSingleNode("//Result/GetMetadataInfoDates");
            Assert.Equal(16, dates.ChildNodes.Count);
            Assert.Equal("20240131T154500", Text(outDom, "//GetMetadataInfoDates/FormDates"));
            Assert.Equal("20240304T050607", Text(outDom, "//GetMetadataInfoDates/ItemTypeDates"));
            // Only client (JavaScript) methods count.
            Assert.Equal("20240201T000000", Text(outDom, "//GetMetadataInfoDates/ClientMethodsDates"));
            // The feature tree is reported to root and admin users only.
            Assert.Null(outDom.SelectSingleNode("//Result/IsFeatureTreeExpiredResult"));
        }

        [Fact]
        public void GetArasMainWindowInfo_VariablesFallBackToTheirDefaultValue_AndAdminsSeeTheFeatureTreeExpired()
        {
            _isAdmin = true;
            var outDom = MainWindowInfo("GetSearchCountMode,IsFeatureTreeExpired");

            // An empty value counts as unset.
            Assert.Equal("Approximate", Text(outDom, "//Result/SearchCountMode/Result"));
            // No licence is held, so the feature tree counts as expired.
            Assert.Equal("True", Text(outDom, "//Result/IsFeatureTreeExpiredResult/Result"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("GetNothing")]
        public void GetArasMainWindowInfo_RejectsAMissingOrUnknownQueryType(string queryType)
        {
            Assert.Throws<ArgumentException>(() => MainWindowInfo(queryType));
        }

        [Fact]
        public void GetFormForDisplay_ReadsTheFormThatTheNameNames()
        {
            var outDom = RunSoapAction("GetFormForDisplay", "<Item type='Form' action='get'><name>Doc Form</name></Item>");

            var form = (XmlElement)outDom.SelectSingleNode("//Result/Item");
            Assert.Equal("F2", form.GetAttribute("id"));
            Assert.Equal("Doc Form", form.SelectSingleNode("name").InnerText);

            var fault = RunSoapAction("GetFormForDisplay", "<Item type='Part' action='get'/>");
            Assert.Equal("Criteria is not specified", Text(fault, "//faultstring"));
        }

        [Fact]
        public void AppendListValues_WritesTheListOptions_WithFilterValuesOnlyForFilterLists()
        {
            var processor = _container.Resolve<IActionProcessor>();
            var lists = new StringBuilder();
            var xml = new StringBuilder();
            processor.Process(new AppendListValues(lists, xml, new PropertyInfo { DataType = InnovatorDataType.List, DataSource = "L1" }));
            // A blank option first, then the values in sort order; a value without a label shows its value.
            Assert.Equal("<listitem value='' label=''/><listitem value=\"S\" label=\"S\"/><listitem value=\"L\" label=\"Large\"/>", lists.ToString());
            Assert.StartsWith("<Item type='List' id='L1'><Relationships><Item type=\"Value\" id=\"LV1\">", xml.ToString());

            lists.Clear();
            xml.Clear();
            processor.Process(new AppendListValues(lists, xml, new PropertyInfo { DataType = InnovatorDataType.FilterList, DataSource = "FL1" }));
            Assert.Equal("<listitem value='' label=''/><listitem value=\"R\" label=\"Red\"/>", lists.ToString());
            Assert.Contains("<filter>warm</filter>", xml.ToString());

            lists.Clear();
            processor.Process(new AppendListValues(lists, xml, new PropertyInfo { DataType = InnovatorDataType.Boolean, DataSource = "L1" }));
            Assert.StartsWith("<listitem value=\"S\"", lists.ToString());

            lists.Clear();
            processor.Process(new AppendListValues(lists, xml, new PropertyInfo { DataType = InnovatorDataType.List, DataSource = "NOPE" }));
            Assert.Equal(string.Empty, lists.ToString());
        }

        [Fact]
        public void CacheDates_ServesTheDatesOfTheNamedKind_AndItemTypeDatesForAnUnknownName()
        {
            var cacheDates = _container.Resolve<ICacheDates>();

            Assert.Equal(["M1"], cacheDates.GetItemsMetadata("ClientMethod").Select(d => d.Id));
            // An item never modified counts from its creation.
            var itemTypes = cacheDates.GetItemsMetadata("NoSuchKind").OrderBy(d => d.Id).ToList();
            Assert.Equal(["IT1", "IT2"], itemTypes.Select(d => d.Id));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0), itemTypes[0].ModifiedOn);
            Assert.Null(cacheDates.GetItemsMetadata(null));
        }

        [Fact]
        public void CacheList_RefusesAnUnknownListByName_AndFindsAFilterList()
        {
            var cacheList = _container.Resolve<ICacheList>();

            Assert.Throws<ArgumentException>(() => cacheList.GetList("Shapes", CriteriaType.Name));
            var colours = cacheList.GetList("Colours", CriteriaType.Name);
            Assert.Equal("FL1", colours.Id);
            Assert.Equal("Red", colours.ValueArr.Single().Label);
        }

        /// <summary>An interface whose calls go to a handler; unhandled calls return default.</summary>
        public class Fake : DispatchProxy
        {
            private Func<string, object[], object> _handler;

            public static T Of<T>(Func<string, object[], object> handler = null)
            {
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._handler = handler;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var result = _handler?.Invoke(method.Name, args);
                return result ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
            }
        }
    }
}
