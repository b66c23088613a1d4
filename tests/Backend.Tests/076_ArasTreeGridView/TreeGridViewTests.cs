/*
 * Drives rb_GetTreeGridData end to end on an in-process server and checks the JSON grid that comes
 * back, with one test that checks the mapping of row definitions in memory. ServerWithView starts
 * from ServerWithParts, which is imported from QueryBuilderTests. It adds the builder Method and a
 * view over the BOM query definition with rows P and C and the references given. Grid sends the
 * action and parses the JSON text of Result, and Names and Ids read each row's first cell and its
 * item ids. The builder counts its calls in the request state, so each cell's dataObject shows
 * which builder call made it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM;
using Aras.TreeGridView;
using Aras.TreeGridView.Model;
using Backend.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.QueryBuilder.QueryBuilderTests;

namespace Backend.Tests.TreeGridView
{
    /// <summary>
    /// Tree grid views read by the server (rb_GetTreeGridData), each made through AML with its
    /// builder Method: the parts P-100 Wheel, P-200 Axle and P-300 Hub at the top (P), the lines of
    /// their BOM (B, in no row) and the parts these point at (C).
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class TreeGridViewTests
    {
        /// <summary>
        /// The ids are fixed so that a test can edit the Method or address the view without reading
        /// them back.
        /// </summary>
        private const string View = "F0000000000000000000000000000001";
        private const string Builder = "F0000000000000000000000000000003";

        /// <summary>The cell of the row's first item: its name, and the number of the builder's call in the request.</summary>
        private const string BuilderCode = @"//MethodTemplateName=CSharp:Aras.TreeGridView.BuilderMethod;
int call = (int)(args.RequestState[""tgv_calls""] ?? 0) + 1;
args.RequestState[""tgv_calls""] = call;
string name = args.ContextItems.First().QueryItemResult.GetProperty(""name"");
return new BuilderMethodResult { BuilderMethodResultItem = new BuilderMethodResultItem { TreeCell = new TreeCell { Value = name, IconPath = ""part.svg"", DataObject = call.ToString() } } };";

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>The view's rows: P at the top, the references given between P and C; its one column, the name, built by the Method given.</summary>
        private static async Task<InnovatorServerHost> ServerWithView(string builderMethod = Builder, params (string Parent, string Child, string Type)[] references)
        {
            var server = ServerWithParts();
            // The method code is escaped so that characters special in XML cannot break the AML
            // around it.
            var reply = await Apply(server, $"<Item type='Method' action='add' id='{Builder}'><name>tgv_NameCell</name><method_type>C#</method_type><method_code>{SecurityElement.Escape(BuilderCode)}</method_code></Item>"
                + $"<Item type='rb_TreeGridView' action='add' id='{View}'><name>Parts</name><query_definition><Item type='qry_QueryDefinition' action='add'><name>Parts</name><Relationships>{AddedBomDefinition()}</Relationships></Item></query_definition><Relationships>"
                + $"<Item type='rb_ColumnDefinition' action='add'><name>name</name><builder_method>{builderMethod}</builder_method></Item>"
                + "<Item type='rb_TreeRowDefinition' action='add'><ref_id>P</ref_id><query_item_ref_id>P</query_item_ref_id></Item>"
                + "<Item type='rb_TreeRowDefinition' action='add'><ref_id>C</ref_id><query_item_ref_id>C</query_item_ref_id></Item>"
                + string.Concat(new[] { ((string)null, "P", "Child") }.Concat(references).Select(r =>
                    $"<Item type='rb_TreeRowReference' action='add'><parent_ref_id>{r.Item1}</parent_ref_id><child_ref_id>{r.Item2}</child_ref_id><reference_type>{r.Item3}</reference_type></Item>"))
                + "</Relationships></Item>");
            // When there is no fault, the null-conditional gives null and the assertion passes.
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            return server;
        }

        private static async Task<XmlDocument> GetTreeGridData(InnovatorServerHost server, string arguments) =>
            await server.SendSoapAsync("ApplyAML", "<AML><Item type='rb_TreeGridView' id='" + View + "' action='rb_GetTreeGridData'>" + arguments + "</Item></AML>");

        private static async Task<JObject> Grid(InnovatorServerHost server, string arguments) =>
            JObject.Parse((await GetTreeGridData(server, arguments)).SelectSingleNode("//Result").InnerText);

        private static string[] Names(JToken rows) => rows.Select(row => (string)row["cells"][0]["value"]).ToArray();

        /// <summary>
        /// The result looks like "P=&lt;id&gt;,C=&lt;id&gt;", one entry per row reference id of the
        /// row.
        /// </summary>
        private static string Ids(JToken row) => string.Join(",", ((JObject)row["rowContextData"]["Entries"]).Properties().Select(entry => entry.Name + "=" + entry.Value["Id"]));

        [Fact]
        public async Task View_AnswersTheRowsOfItsQueryDefinition_WithTheirChildRows_AndRowsOfTheSameItemsShareTheirCells()
        {
            using var server = await ServerWithView(references: ("P", "C", "Child"));
            // A BOM line Hub → Axle puts the axle below two parents, which lets the test see cells
            // being shared.
            Assert.Null((await Apply(server, $"<Item type='Part BOM' action='add'><source_id>{Hub}</source_id><related_id>{Axle}</related_id><quantity>1</quantity></Item>")).SelectSingleNode("//faultstring"));

            var grid = await Grid(server, "<levels>2</levels>");

            var rows = grid["rows"];
            Assert.Equal(new[] { "Wheel", "Axle", "Hub" }, Names(rows));
            Assert.Equal(new[] { "Axle", "Hub" }, Names(rows[0]["childRows"]));
            Assert.Equal(new[] { "Axle" }, Names(rows[2]["childRows"]));
            // The child row below the hub holds only its C item, the axle.
            Assert.Equal("C=" + Axle, Ids(rows[2]["childRows"][0]));
            Assert.True((bool)rows[0]["hasChildren"]);
            // A row's iconPath is a key into iconPathByKey, not the path itself.
            Assert.Equal("part.svg", (string)grid["iconPathByKey"][(string)rows[0]["iconPath"]]);
            // Three parts at the top and two below them, five calls: the axle's cells below the wheel and the hub are one.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "2" }, new[] { rows[0], rows[0]["childRows"][0], rows[0]["childRows"][1], rows[1], rows[2], rows[2]["childRows"][0] }.Select(row => (string)row["cells"][0]["dataObject"]));
        }

        [Fact]
        public async Task View_JoinsItemsIntoTheirMastersRow_EachJoinedItemInARowOfItsOwn()
        {
            // With a Join, the C items go into the row of their P item instead of becoming child
            // rows.
            using var server = await ServerWithView(references: ("P", "C", "Join"));

            var grid = await Grid(server, "");

            var rows = grid["rows"];
            // The wheel's two BOM children give it two rows, each with one C. The axle and the hub
            // have no C here, so each keeps a row with P only.
            Assert.Equal(new[] { "P=" + Wheel + ",C=" + Axle, "P=" + Wheel + ",C=" + Hub, "P=" + Axle, "P=" + Hub }, rows.Select(Ids));
            // QbPathKey is a key into qbPathByKey, which gives the query path of the item.
            Assert.Equal("/R1/R2", (string)grid["qbPathByKey"][(string)rows[0]["rowContextData"]["Entries"]["C"]["QbPathKey"]]);
        }

        [Fact]
        public async Task View_BelowTheLevelsExpanded_TellsOnlyWhetherARowHasChildren()
        {
            using var server = await ServerWithView(references: ("P", "C", "Child"));

            // With one level, child rows are not built, but hasChildren is still worked out.
            var rows = (await Grid(server, "<levels>1</levels>"))["rows"];

            Assert.True((bool)rows[0]["hasChildren"]);
            Assert.Equal(JTokenType.Null, rows[0]["childRows"].Type);
            Assert.False((bool)rows[1]["hasChildren"]);
        }

        [Fact]
        public async Task View_ReadByTheFetchCount_EndsWithAShowMoreRow_WhoseOffsetTheNextPageSkips()
        {
            using var server = await ServerWithView();

            var first = (await Grid(server, "<fetch>1</fetch>"))["rows"];
            // The offset of the show-more row is sent back as it came, and the server skips that
            // many top rows.
            var second = await Grid(server, "<fetch>1</fetch><offset_info>{\"CurrentOffsetByQbPath\":{\"SkipRowsCount\":1}}</offset_info>");

            Assert.Equal(new[] { "Wheel", "Show more..." }, Names(first));
            // With a fetch of 1, the first page is Wheel followed by a row whose link is show_more
            // and whose offset skips 1.
            Assert.Equal(("show_more", 1), ((string)first[1]["cells"][0]["link"], (int)first[1]["offsetInfo"]["CurrentOffsetByQbPath"]["SkipRowsCount"]));
            Assert.Equal(new[] { "Axle", "Show more..." }, Names(second["rows"]));
            // The offset accumulates: the second page skips 1, shows one row, and its show-more
            // row skips 2.
            Assert.Equal(2, (int)second["rows"][1]["offsetInfo"]["CurrentOffsetByQbPath"]["SkipRowsCount"]);
            // This checks the icon key that the second page's row carries.
            Assert.Equal("1", (string)second["rows"][0]["iconPath"]);
        }

        [Fact]
        public async Task View_CellOfAnItemView_LinksToTheItemByItsTypeAndId()
        {
            using var server = await ServerWithView();
            const string linkCode = @"//MethodTemplateName=CSharp:Aras.TreeGridView.BuilderMethod;
var result = args.ContextItems.First().QueryItemResult;
return new BuilderMethodResult { BuilderMethodResultItem = new BuilderMethodResultItem { TreeCell = new TreeCell { Value = result.GetProperty(""name""), CellView = new Aras.TreeGridView.Model.CellView.ItemView { TypeName = ""Part"", Id = result.ItemId } } } };";
            // The Method is edited under the same id, so the view's column uses the new code with
            // no change to the view.
            Assert.Null((await Apply(server, $"<Item type='Method' action='edit' id='{Builder}'><method_code>{SecurityElement.Escape(linkCode)}</method_code></Item>")).SelectSingleNode("//faultstring"));

            var rows = (await Grid(server, ""))["rows"];

            // An ItemView cell's link is its type and its id, each quoted and joined by a comma.
            Assert.Equal("'Part','" + Wheel + "'", (string)rows[0]["cells"][0]["link"]);
        }

        [Fact]
        public async Task View_ThatCannotBeBuilt_IsRefused()
        {
            // A Child and a Join reference between the same P and C make a view that the server
            // refuses for two levels.
            using var server = await ServerWithView(Builder, ("P", "C", "Child"), ("P", "C", "Join"));
            var childAndJoin = await GetTreeGridData(server, "<levels>2</levels>");
            // An empty builder_method gives the column no builder, which gives the specific fault
            // checked below.
            using var withoutBuilder = await ServerWithView("");

            var noBuilderMethod = await GetTreeGridData(withoutBuilder, "");

            Assert.NotNull(childAndJoin.SelectSingleNode("//faultstring"));
            Assert.Contains("A column's builder method is not given.", noBuilderMethod.SelectSingleNode("//faultstring")?.InnerText);
        }

        [Fact]
        public async Task View_OfMoreItemsThanTgvMaxFetchItemsCount_IsRefused()
        {
            using var server = await ServerWithView();
            // The Variable tgv_MaxFetchItemsCount caps the items read at 2, fewer than the three
            // parts at the top.
            Assert.Null((await Apply(server, "<Item type='Variable' action='add'><name>tgv_MaxFetchItemsCount</name><value>2</value></Item>")).SelectSingleNode("//faultstring"));

            var tooMany = await GetTreeGridData(server, "");

            Assert.NotNull(tooMany.SelectSingleNode("//faultstring"));
        }

        [Fact]
        public void RowDefinitions_AChildReferenceWinsOverAJoin_AndAnUnmappedQueryItemMapsToNone()
        {
            // The Innovator is used only to make Items whose properties are set here.
            var inn = new Innovator(new HttpServerConnection("http://localhost:5000", "Backend", "admin", "admin", null, null));
            Item Props(string type, params string[] nameValues)
            {
                Item item = inn.newItem(type);
                // The values come as name/value pairs, so an odd count would index past the end.
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    item.setProperty(nameValues[i], nameValues[i + 1]);
                }

                return item;
            }

            // Rows P, D and O map to the query items qP, qD and qO.
            var rows = new[] { "P", "D", "O" }.Select(r => new TreeRowDefinition(Props("rb_TreeRowDefinition", "ref_id", r, "query_item_ref_id", "q" + r))).ToList();
            var references = new[] { (null, "P", "Child"), ("P", "O", "Join"), ("D", "O", "Child"), ("P", "D", "Join") }
                .Select(r => new TreeRowReference(Props("rb_TreeRowReference", "parent_ref_id", r.Item1, "child_ref_id", r.Item2, "reference_type", r.Item3))).ToList();
            var cache = new TgvFlatXmlCache(new TreeGridViewDefinition("Parts", new List<ColumnDefinition>(), rows, references, new List<LocalStyle>()));

            // O is joined from P but is also a Child of D, and the Child reference wins, so qO
            // maps as TopOrChild.
            Assert.Equal(TgvFlatXmlMapOption.TopOrChild, cache.GetMapOption("qO"));
            Assert.Equal(TgvFlatXmlMapOption.Join, cache.GetMapOption("qD"));
            // qX has no row definition, so it maps to None.
            Assert.Equal(TgvFlatXmlMapOption.None, cache.GetMapOption("qX"));
        }
    }
}
