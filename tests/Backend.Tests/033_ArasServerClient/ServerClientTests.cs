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
    /// The list options that the configurable grid's metadata writes (its job waits for the Grid item
    /// types, which the database does not ship), through the part's module and the server cache over an
    /// innovator schema in SQLite; the item read, permissions and the logged-on user are faked.
    /// </summary>
    public sealed class ServerClientTests : IDisposable
    {
        private static readonly string[] Tables =
        [
            "ITEMTYPE", "RELATIONSHIPTYPE", "FORM", "LIST", "IDENTITY", "METHOD", "COMMANDBARITEM", "CUI_CONTROL", "PRESENTATIONCOMMAND",
            "PRESENTATIONCONFIGURATION", "COMMANDBARSECTION", "CMF_CONTENTTYPE", "XCLASSIFICATIONTREE", "LIFE_CYCLE_STATE", "SEARCHMODE",
            "VARIABLE", "VALUE", "FILTER_LIST", "FILTER_VALUE",
        ];

        private readonly TestDatabase _db = new();
        private readonly IContainer _container;

        public ServerClientTests()
        {
            _db.ExecuteSQL(string.Concat(Tables.Select(t => $"DELETE FROM innovator.[{t}];")) + @"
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
                ? Fake.Of<ISecurityPermissions>()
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

        private static string Text(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath)?.InnerText;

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
