using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM;
using Aras.TreeGridView;
using Aras.TreeGridView.Model;
using Backend.Tests.ArasServerCore;
using Backend.Tests.QueryBuilder;
using Backend.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.QueryBuilder.QueryBuilderTests;

namespace Backend.Tests.TreeGridView
{
    /// <summary>A builder method as a server method would hold it: the name of the row's first item.</summary>
    public class TgvNameCell : IBuilderMethod
    {
        internal static int Calls;

        public BuilderMethodResult Execute(BuilderMethodArguments args)
        {
            Calls++;
            var item = args.ContextItems.First().QueryItemResult;
            return new BuilderMethodResult { BuilderMethodResultItem = new BuilderMethodResultItem { TreeCell = new TreeCell { Value = item.GetProperty("name"), IconPath = "part.svg" } } };
        }
    }

    /// <summary>
    /// Tree grid views read by the server (rb_GetTreeGridData): the parts P-100 Wheel, P-200 Axle and
    /// P-300 Hub, in the order of their numbers (P), the lines of their BOM (B, in no row) and the
    /// parts these point at (C).
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class TreeGridViewTests
    {
        private const string View = "F0000000000000000000000000000001";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private static int _rows;

        private static void Add(InnovatorServerHost server, string table, params (string Column, string Value)[] values) =>
            GetItemTests.Insert(server, table, new[] { ("ID", (++_rows).ToString("X32")), ("PERMISSION_ID", SystemPermission) }.Concat(values).ToArray());

        /// <summary>The view's rows: P at the top, the references given between P and C; its one column, the name.</summary>
        private static InnovatorServerHost ServerWithView(string builderMethod = nameof(TgvNameCell), params (string Parent, string Child, string Type)[] references)
        {
            var server = ServerWithParts();
            const string definition = "F0000000000000000000000000000002";
            GetItemTests.Insert(server, "QRY_QUERYDEFINITION", ("ID", definition), ("PERMISSION_ID", SystemPermission), ("NAME", "Parts"));
            foreach (var (refId, type, select) in new[] { ("qP", Part, "name"), ("qB", PartBom, null), ("qC", Part, "name") })
            {
                string queryItem = (++_rows).ToString("X32");
                GetItemTests.Insert(server, "QRY_QUERYITEM", ("ID", queryItem), ("PERMISSION_ID", SystemPermission), ("SOURCE_ID", definition), ("ALIAS", refId), ("ITEM_TYPE", type), ("REF_ID", refId));
                if (select != null)
                {
                    Add(server, "QRY_QUERYITEMSELECTPROPERTY", ("SOURCE_ID", queryItem), ("PROPERTY_NAME", select));
                    Add(server, "QRY_QUERYITEMSORTPROPERTY", ("SOURCE_ID", queryItem), ("PROPERTY_NAME", "item_number"), ("SORT_ORDER", "1"));
                }
            }

            Add(server, "QRY_QUERYREFERENCE", ("SOURCE_ID", definition), ("REF_ID", "S"), ("CHILD_REF_ID", "qP"));
            Add(server, "QRY_QUERYREFERENCE", ("SOURCE_ID", definition), ("REF_ID", "R1"), ("PARENT_REF_ID", "qP"), ("CHILD_REF_ID", "qB"),
                ("FILTER_XML", "<condition><eq><property name='id' query_items_xpath=\"../Item[ref_id='qP']\"/><property name='source_id'/></eq></condition>"));
            Add(server, "QRY_QUERYREFERENCE", ("SOURCE_ID", definition), ("REF_ID", "R2"), ("PARENT_REF_ID", "qB"), ("CHILD_REF_ID", "qC"),
                ("FILTER_XML", "<condition><eq><property name='related_id' query_items_xpath=\"../Item[ref_id='qB']\"/><property name='id'/></eq></condition>"));

            GetItemTests.Insert(server, "RB_TREEGRIDVIEW", ("ID", View), ("PERMISSION_ID", SystemPermission), ("NAME", "Parts"), ("QUERY_DEFINITION", definition));
            Add(server, "RB_COLUMNDEFINITION", ("SOURCE_ID", View), ("NAME", "name"), ("BUILDER_METHOD", builderMethod));
            Add(server, "RB_TREEROWDEFINITION", ("SOURCE_ID", View), ("REF_ID", "P"), ("QUERY_ITEM_REF_ID", "qP"));
            Add(server, "RB_TREEROWDEFINITION", ("SOURCE_ID", View), ("REF_ID", "C"), ("QUERY_ITEM_REF_ID", "qC"));
            foreach (var (parent, child, type) in new[] { ((string)null, "P", "Child") }.Concat(references))
            {
                Add(server, "RB_TREEROWREFERENCE", ("SOURCE_ID", View), ("PARENT_REF_ID", parent), ("CHILD_REF_ID", child), ("REFERENCE_TYPE", type));
            }

            return server;
        }

        private static async Task<XmlDocument> GetTreeGridData(InnovatorServerHost server, string arguments) =>
            await server.SendSoapAsync("ApplyAML", "<AML><Item type='rb_TreeGridView' id='" + View + "' action='rb_GetTreeGridData'>" + arguments + "</Item></AML>");

        private static async Task<JObject> Grid(InnovatorServerHost server, string arguments) =>
            JObject.Parse((await GetTreeGridData(server, arguments)).SelectSingleNode("//Result").InnerText);

        private static string[] Names(JToken rows) => rows.Select(row => (string)row["cells"][0]["value"]).ToArray();

        private static string Ids(JToken row) => string.Join(",", ((JObject)row["rowContextData"]["Entries"]).Properties().Select(entry => entry.Name + "=" + entry.Value["Id"]));

        [Fact]
        public async Task View_AnswersTheRowsOfItsQueryDefinition_WithTheirChildRows_AndRowsOfTheSameItemsShareTheirCells()
        {
            using var server = ServerWithView(references: ("P", "C", "Child"));
            GetItemTests.Insert(server, "PART_BOM", ("ID", "B0000000000000000000000000000003"), ("SOURCE_ID", Hub), ("RELATED_ID", Axle), ("QUANTITY", "1"), ("PERMISSION_ID", SystemPermission));
            int calls = TgvNameCell.Calls;

            var grid = await Grid(server, "<levels>2</levels>");

            var rows = grid["rows"];
            Assert.Equal(new[] { "Wheel", "Axle", "Hub" }, Names(rows));
            Assert.Equal(new[] { "Axle", "Hub" }, Names(rows[0]["childRows"]));
            Assert.Equal(new[] { "Axle" }, Names(rows[2]["childRows"]));
            Assert.Equal("qC=" + Axle, Ids(rows[2]["childRows"][0]));
            Assert.True((bool)rows[0]["hasChildren"]);
            Assert.Equal("part.svg", (string)grid["iconPathByKey"][(string)rows[0]["iconPath"]]);
            // Three parts at the top and two below them: the axle's cells below the wheel and the hub are one.
            Assert.Equal(5, TgvNameCell.Calls - calls);
        }

        [Fact]
        public async Task View_JoinsItemsIntoTheirMastersRow_EachJoinedItemInARowOfItsOwn()
        {
            using var server = ServerWithView(references: ("P", "C", "Join"));

            var grid = await Grid(server, "");

            var rows = grid["rows"];
            Assert.Equal(new[] { "qP=" + Wheel + ",qC=" + Axle, "qP=" + Wheel + ",qC=" + Hub, "qP=" + Axle, "qP=" + Hub }, rows.Select(Ids));
            Assert.Equal("/R1/R2", (string)grid["qbPathByKey"][(string)rows[0]["rowContextData"]["Entries"]["qC"]["QbPathKey"]]);
        }

        [Fact]
        public async Task View_BelowTheLevelsExpanded_TellsOnlyWhetherARowHasChildren()
        {
            using var server = ServerWithView(references: ("P", "C", "Child"));

            var rows = (await Grid(server, "<levels>1</levels>"))["rows"];

            Assert.True((bool)rows[0]["hasChildren"]);
            Assert.Equal(JTokenType.Null, rows[0]["childRows"].Type);
            Assert.False((bool)rows[1]["hasChildren"]);
        }

        [Fact]
        public async Task View_ReadByTheFetchCount_EndsWithAShowMoreRow_WhoseOffsetTheNextPageSkips()
        {
            using var server = ServerWithView();

            var first = (await Grid(server, "<fetch>1</fetch>"))["rows"];
            var second = await Grid(server, "<fetch>1</fetch><offset_info>{\"CurrentOffsetByQbPath\":{\"SkipRowsCount\":1}}</offset_info>");

            Assert.Equal(new[] { "Wheel", "Show more..." }, Names(first));
            Assert.Equal(("show_more", 1), ((string)first[1]["cells"][0]["link"], (int)first[1]["offsetInfo"]["CurrentOffsetByQbPath"]["SkipRowsCount"]));
            Assert.Equal(new[] { "Axle", "Show more..." }, Names(second["rows"]));
            Assert.Equal(2, (int)second["rows"][1]["offsetInfo"]["CurrentOffsetByQbPath"]["SkipRowsCount"]);
            Assert.Equal("1", (string)second["rows"][0]["iconPath"]);
        }

        [Fact]
        public async Task View_ThatCannotBeBuilt_IsRefused()
        {
            using var server = ServerWithView("", ("P", "C", "Child"), ("P", "C", "Join"));

            var childAndJoin = await GetTreeGridData(server, "<levels>2</levels>");
            server.Database.ExecuteSQL("DELETE FROM [innovator].[RB_TREEROWREFERENCE] WHERE [REFERENCE_TYPE] = 'Join'");
            var noBuilderMethod = await GetTreeGridData(server, "");

            Assert.NotNull(childAndJoin.SelectSingleNode("//faultstring"));
            Assert.Contains("A column's builder method is not given.", noBuilderMethod.SelectSingleNode("//faultstring")?.InnerText);
        }

        [Fact]
        public async Task View_OfMoreItemsThanTgvMaxFetchItemsCount_IsRefused()
        {
            using var server = ServerWithView();
            Add(server, "VARIABLE", ("NAME", "tgv_MaxFetchItemsCount"), ("VALUE", "2"));

            var tooMany = await GetTreeGridData(server, "");

            Assert.NotNull(tooMany.SelectSingleNode("//faultstring"));
        }

        [Fact]
        public void RowDefinitions_AChildReferenceWinsOverAJoin_AndAnUnmappedQueryItemMapsToNone()
        {
            var inn = new Innovator(new HttpServerConnection("http://localhost:5000", "Backend", "admin", "admin", null, null));
            Item Props(string type, params string[] nameValues)
            {
                Item item = inn.newItem(type);
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    item.setProperty(nameValues[i], nameValues[i + 1]);
                }

                return item;
            }

            var rows = new[] { "P", "D", "O" }.Select(r => new TreeRowDefinition(Props("rb_TreeRowDefinition", "ref_id", r, "query_item_ref_id", "q" + r))).ToList();
            var references = new[] { (null, "P", "Child"), ("P", "O", "Join"), ("D", "O", "Child"), ("P", "D", "Join") }
                .Select(r => new TreeRowReference(Props("rb_TreeRowReference", "parent_ref_id", r.Item1, "child_ref_id", r.Item2, "reference_type", r.Item3))).ToList();
            var cache = new TgvFlatXmlCache(new TreeGridViewDefinition("Parts", new List<ColumnDefinition>(), rows, references, new List<LocalStyle>()));

            Assert.Equal(TgvFlatXmlMapOption.TopOrChild, cache.GetMapOption("qO"));
            Assert.Equal(TgvFlatXmlMapOption.Join, cache.GetMapOption("qD"));
            Assert.Equal(TgvFlatXmlMapOption.None, cache.GetMapOption("qX"));
        }
    }
}
