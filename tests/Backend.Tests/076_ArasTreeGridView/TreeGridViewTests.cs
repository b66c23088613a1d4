using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;
using Aras.TreeGridView;
using Aras.TreeGridView.GetTreeGridData;
using Aras.TreeGridView.Model;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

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

    public class TreeGridViewTests
    {
        private sealed class NoServer : IServerConnection
        {
            public void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom) => throw new NotSupportedException();
            public string getUserID() => "U1";
            public string GetDatabaseName() => "Main";
            public string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType) => throw new NotSupportedException();
        }

        private sealed class Errors : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name;
            public string Lookup(string name, string par1, string par2) => name;
            public string Lookup(string name, object par1, string par2, string par3) => name;
            public string Lookup(string name, params object[] parameters) => name;
        }

        private static readonly Innovator Inn = new Innovator(new NoServer());

        // Query definition: part (qP) -rD-> document (qD) -rE-> file (qE); part -rO-> owner (qO).
        private readonly QueryItem _qP = new() { RefId = "qP", Alias = "part" };
        private readonly QueryItem _qD = new() { RefId = "qD", Alias = "doc" };
        private readonly QueryItem _qO = new() { RefId = "qO", Alias = "owner" };
        private readonly QueryItem _qE = new() { RefId = "qE", Alias = "file" };

        public TreeGridViewTests()
        {
            Link("rD", _qP, _qD);
            Link("rO", _qP, _qO);
            Link("rE", _qD, _qE);
        }

        private static void Link(string refId, QueryItem parent, QueryItem child)
        {
            var reference = new QueryReference { RefId = refId, ParentQueryItem = parent, ChildQueryItem = child };
            parent.OutgoingReferences.Add(reference);
            child.IncomingReferences.Add(reference);
        }

        private static Item Props(string type, params string[] nameValues)
        {
            Item item = Inn.newItem(type);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                item.setProperty(nameValues[i], nameValues[i + 1]);
            }
            return item;
        }

        private static TreeRowReference Reference(string parent, string child, string type, string order = "0") =>
            new(Props("rb_TreeRowReference", "parent_ref_id", parent, "child_ref_id", child, "reference_type", type, "view_order", order));

        // Rows: parts at the top, documents as their children, owners joined into the part's row.
        private static TreeGridViewDefinition View(params TreeRowReference[] references) => new(
            "Parts",
            new List<ColumnDefinition> { new(Props("rb_ColumnDefinition", "name", "name", "builder_method", nameof(TgvNameCell))) },
            new List<TreeRowDefinition>
            {
                new(Props("rb_TreeRowDefinition", "ref_id", "P", "query_item_ref_id", "qP")),
                new(Props("rb_TreeRowDefinition", "ref_id", "D", "query_item_ref_id", "qD")),
                new(Props("rb_TreeRowDefinition", "ref_id", "O", "query_item_ref_id", "qO")),
                new(Props("rb_TreeRowDefinition", "ref_id", "E", "query_item_ref_id", "qE")),
            },
            references.Length > 0 ? references : new List<TreeRowReference>
            {
                Reference(null, "P", "Child"), Reference("P", "D", "Child"), Reference("P", "O", "Join"), Reference("D", "E", "Child"),
            },
            new List<LocalStyle>());

        private static QueryResultItem Result(QueryItem queryItem, string path, string id)
        {
            var doc = new XmlDocument();
            doc.LoadXml($"<Item alias=\"{queryItem.Alias}\"><name>{id.ToUpperInvariant()}</name></Item>");
            var executionPath = new ExecutionPathVariable(path.Split('/', StringSplitOptions.RemoveEmptyEntries));
            return new QueryResultItem(doc.DocumentElement, queryItem, executionPath, new ReadOnlyDictionary<string, string>(new Dictionary<string, string> { ["id"] = id }));
        }

        private static TgvFlatXmlHelper Helper(TreeGridViewDefinition view, int? fetch = null, int levels = 0, int maxFetch = 1000) =>
            new(view, fetch, levels, new PathManager(new Errors(), maxFetch), null, null, NullLoggerFactory.Instance);

        private static string Ids(TreeRow row) => string.Join(",", row.ContextItems.Select(i => i.QueryItemResult.ItemId));

        [Fact]
        public void Query_results_become_rows_with_joined_items_and_child_rows()
        {
            var helper = Helper(View());
            QueryResultItem p1 = Result(_qP, "/", "p1"), p2 = Result(_qP, "/", "p2");
            helper.FlushRoot(p1);
            helper.FlushRoot(p2);
            p1.ChildItems.Add(Result(_qD, "/rD", "d1"));
            p1.ChildItems.Add(Result(_qO, "/rO", "o1"));
            p2.ChildItems.Add(Result(_qD, "/rD", "d2"));
            helper.FlushChildsOf(new[] { p1, p2 });
            helper.CompleteFlush();

            List<TreeRow> rows = helper.RootTreeRow.ChildRows;
            Assert.Equal(new[] { "p1,o1", "p2" }, rows.Select(Ids));
            Assert.Equal("P", rows[0].RowDefinition.RefId);
            Assert.Equal("d1", Ids(rows[0].ChildRows.Single()));
            Assert.Equal("D", rows[0].ChildRows[0].RowDefinition.RefId);
            Assert.Equal("/rO", rows[0].ContextData.Entries["qO"].QbPath);
        }

        [Fact]
        public void Each_join_alternative_gives_its_own_row()
        {
            var helper = Helper(View());
            QueryResultItem p1 = Result(_qP, "/", "p1");
            helper.FlushRoot(p1);
            p1.ChildItems.Add(Result(_qO, "/rO", "o1"));
            p1.ChildItems.Add(Result(_qO, "/rO", "o2"));
            helper.FlushChildsOf(new[] { p1 });
            helper.CompleteFlush();

            Assert.Equal(new[] { "p1,o1", "p1,o2" }, helper.RootTreeRow.ChildRows.Select(Ids));
        }

        [Fact]
        public void Child_reference_wins_over_join_and_unmapped_query_items_map_to_none()
        {
            var cache = new TgvFlatXmlCache(View(Reference(null, "P", "Child"), Reference("P", "O", "Join"), Reference("D", "O", "Child"), Reference("P", "D", "Join")));
            Assert.Equal(TgvFlatXmlMapOption.TopOrChild, cache.GetMapOption("qO"));
            Assert.Equal(TgvFlatXmlMapOption.Join, cache.GetMapOption("qD"));
            Assert.Equal(TgvFlatXmlMapOption.None, cache.GetMapOption("qX"));
        }

        [Fact]
        public void Row_definition_that_is_both_child_and_join_of_one_master_is_refused()
        {
            var helper = Helper(View(Reference(null, "P", "Child"), Reference("P", "O", "Join"), Reference("P", "O", "Child")));
            QueryResultItem p1 = Result(_qP, "/", "p1");
            helper.FlushRoot(p1);
            p1.ChildItems.Add(Result(_qO, "/rO", "o1"));
            Assert.Throws<InvalidOperationException>(() => helper.FlushChildsOf(new[] { p1 }));
        }

        [Fact]
        public void Queries_below_the_expanded_levels_fetch_one_master_row_and_skip_joins()
        {
            var helper = Helper(View(), levels: 1);
            QueryResultItem p1 = Result(_qP, "/", "p1");
            helper.FlushRoot(p1);
            var fetch = new GetItemFetchConfiguration();
            Assert.True(helper.NeedExecuteJoinQuery(Variables("rD"), _qD, fetch, null, out _));
            Assert.Null(fetch.Fetch);

            p1.ChildItems.Add(Result(_qD, "/rD", "d1"));
            helper.FlushChildsOf(new[] { p1 });
            Assert.True(helper.NeedExecuteJoinQuery(Variables("rD", "rE"), _qE, fetch, null, out _));
            Assert.Equal(1, fetch.Fetch);
            Assert.False(helper.NeedExecuteJoinQuery(Variables("rD", "rO"), _qO, new GetItemFetchConfiguration(), null, out _));
            Assert.False(helper.NeedExecuteJoinQuery(Variables("rX", "rE"), _qE, new GetItemFetchConfiguration(), null, out _));
        }

        private static VariableStorage Variables(params string[] path)
        {
            var variables = new VariableStorage();
            variables.SetVariable("ExecutionPath", new ExecutionPathVariable(path));
            return variables;
        }

        [Fact]
        public void Fetch_limit_keeps_one_extra_row_which_the_grid_shows_as_show_more()
        {
            TreeGridViewDefinition view = View();
            var helper = Helper(view, fetch: 1);
            foreach (string id in new[] { "p1", "p2", "p3" })
            {
                helper.FlushRoot(Result(_qP, "/", id));
            }
            helper.CompleteFlush();
            var formatter = new QueryDefinitionResultFormatter(view, Inn, new Errors(), null);
            List<TreeRow> rows = helper.RootTreeRow.ChildRows;
            rows.ForEach(formatter.ProcessTreeRow);

            List<GridRowJson> grid = new TreeGridRowsTransformer(null).GetRows(rows, helper.RootTreeRow, 1, "Show more", 1);

            Assert.Equal(new[] { "p1", "p2" }, rows.Select(Ids));
            Assert.Equal("P1", grid[0].cells[0].value);
            Assert.Equal("show_more", grid[1].cells[0].link);
            Assert.Equal(1, grid[1].offsetInfo.SkipRowsCount);
        }

        [Fact]
        public void Show_more_page_skips_the_rows_already_shown()
        {
            TreeGridViewDefinition view = View();
            var formatter = new QueryDefinitionResultFormatter(view, Inn, new Errors(), null);
            var helper = Helper(view);
            foreach (string id in new[] { "a", "b", "c" })
            {
                helper.FlushRoot(Result(_qP, "/", id));
            }
            helper.CompleteFlush();
            List<TreeRow> rows = helper.RootTreeRow.ChildRows;
            rows.ForEach(formatter.ProcessTreeRow);

            var transformer = new TreeGridRowsTransformer(1);
            List<GridRowJson> grid = transformer.GetRows(rows, helper.RootTreeRow, 1, "more", 1);

            Assert.Equal("B", grid[0].cells[0].value);
            Assert.Equal("1", grid[0].iconPath);
            Assert.Equal("part.svg", transformer.IconPathByKey[1]);
            Assert.Equal("1", grid[0].rowContextData.Entries["qP"].QbPathKey);
            Assert.Equal(2, grid[1].offsetInfo.SkipRowsCount);
        }

        [Fact]
        public void Rows_with_the_same_items_share_their_cells()
        {
            TreeGridViewDefinition view = View();
            var helper = Helper(view);
            QueryResultItem p1 = Result(_qP, "/", "p1");
            helper.FlushRoot(p1);
            helper.CompleteFlush();
            var copy = new TreeRow(view.TreeRowDefinitions.First(), helper.RootTreeRow.ChildRows[0].ContextItems);
            var formatter = new QueryDefinitionResultFormatter(view, Inn, new Errors(), null);
            int before = TgvNameCell.Calls;

            formatter.ProcessTreeRow(helper.RootTreeRow.ChildRows[0]);
            formatter.ProcessTreeRow(copy);

            Assert.Equal(1, TgvNameCell.Calls - before);
            Assert.Same(helper.RootTreeRow.ChildRows[0].Cells, copy.Cells);
        }

        [Fact]
        public void Column_without_builder_method_fails_the_row()
        {
            TreeGridViewDefinition view = View();
            view.ColumnDefinitions.Clear();
            view.ColumnDefinitions.Add(new ColumnDefinition(Props("rb_ColumnDefinition", "name", "empty")));
            var row = new TreeRow(view.TreeRowDefinitions.First(), Array.Empty<TreeRowItem>());

            var error = Assert.Throws<ArgumentException>(() => new QueryDefinitionResultFormatter(view, Inn, new Errors(), null).ProcessTreeRow(row));
            Assert.Equal("rb_TGVError rb_MissingBuilderMethod", error.Message);
        }

        [Fact]
        public void More_items_than_tgv_MaxFetchItemsCount_are_refused()
        {
            var helper = Helper(View(), maxFetch: 1);
            helper.FlushRoot(Result(_qP, "/", "p1"));
            Assert.Throws<InvalidOperationException>(() => helper.FlushRoot(Result(_qP, "/", "p2")));
        }
    }
}
