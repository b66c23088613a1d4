using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// One row of the tree grid view: the items it shows, its cells by column and its child rows.
    /// </summary>
    public class TreeRow
    {
        public TreeRow(TreeRowDefinition rowDefinition, IEnumerable<TreeRowItem> contextItems)
        {
            RowDefinition = rowDefinition;
            ContextItems = contextItems?.ToList();
        }

        public TreeRowDefinition RowDefinition { get; }

        /// <summary>
        /// The items of the row, one for the row definition and one for each joined definition.
        /// </summary>
        public IReadOnlyCollection<TreeRowItem> ContextItems { get; }

        public List<TreeRow> ChildRows { get; } = new List<TreeRow>();

        public Dictionary<ColumnDefinition, BuilderMethodResult> Cells { get; set; } = new Dictionary<ColumnDefinition, BuilderMethodResult>();

        /// <summary>
        /// The ids and query builder paths of the row's items, made anew on each read and keyed by
        /// query item ref id.
        /// </summary>
        public RowContextData ContextData
        {
            get
            {
                var contextData = new RowContextData();
                foreach (TreeRowItem item in ContextItems ?? Enumerable.Empty<TreeRowItem>())
                {
                    contextData.Entries[item.QueryItemRefId] = new TreeRowItemData { Id = item.QueryItemResult.ItemId, QbPath = item.QbPath };
                }
                return contextData;
            }
        }
    }

    /// <summary>
    /// One query result item shown in a row.
    /// </summary>
    public class TreeRowItem
    {
        internal TreeRowItem(TreeRowDefinition treeRowDefinition, XmlElement itemContainer, string itemId, string queryItemRefId, string qbPath, string queryItemAlias)
        {
            TreeRowDefinition = treeRowDefinition;
            QueryItemRefId = queryItemRefId;
            QbPath = qbPath;
            QueryItemResult = new QueryItemResult(itemContainer, itemId, queryItemAlias, qbPath);
        }

        public TreeRowDefinition TreeRowDefinition { get; }

        public string QueryItemRefId { get; }

        /// <summary>
        /// The query builder execution path the item was fetched under.
        /// </summary>
        public string QbPath { get; }

        public QueryItemResult QueryItemResult { get; }
    }

    /// <summary>
    /// The id and query builder path of one row item, as sent to and back from the client.
    /// </summary>
    public class TreeRowItemData
    {
        public string Id { get; set; }

        public string QbPath { get; set; }

        public string QbPathKey { get; set; }
    }
}
