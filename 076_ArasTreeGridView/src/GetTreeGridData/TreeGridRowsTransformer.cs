/*
 * Turns tree rows into the JSON row and cell objects sent to the grid. GetRows walks one level of
 * rows, applies paging from a fetch size and a skip count, and recurses into child levels while
 * levels remain to expand. When the page is full and another row exists, it ends the level with a
 * show-more row. CreateRow replaces icon and query-builder paths with small numeric keys recorded
 * in the two public lookup tables, and CreateCell maps each cell's view type to JSON fields. One
 * instance keeps these tables and a cell cache across all its calls, so keys stay consistent for
 * everything it produces.
 */
namespace Aras.TreeGridView.GetTreeGridData
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using Aras.TreeGridView.Model;
    using CellView = Aras.TreeGridView.Model.CellView;

    internal class TreeGridRowsTransformer
    {
        /// <summary>
        /// Reverse lookups for IconPathByKey and QbPathByKey, so a path seen again reuses its key
        /// instead of getting a new one.
        /// </summary>
        private readonly Dictionary<string, int> keyByIconPath = new Dictionary<string, int>();
        private readonly IDictionary<string, int> keyByQbPath = new Dictionary<string, int>();
        /// <summary>
        /// Cell arrays already built, keyed by the row's Cells dictionary instance, which compares
        /// by reference; rows sharing one Cells object share one GridCellJson array.
        /// </summary>
        private readonly Dictionary<Dictionary<ColumnDefinition, BuilderMethodResult>, GridCellJson[]> _gridCellsByTreeRowCells;
        /// <summary>
        /// Rows to skip at the start of each level before output begins; only applied when a fetch
        /// limit is in force.
        /// </summary>
        private readonly int? _skipRowsCount;

        /// <summary>
        /// Key-to-icon-path table filled as rows are built, while the rows themselves carry only
        /// the key.
        /// </summary>
        public IDictionary<int, string> IconPathByKey { get; }

        public IDictionary<int, string> QbPathByKey { get; }

        /// <summary>
        /// A fetch size equal to this, or any value below 1, means no limit and no show-more row.
        /// </summary>
        public const int UnlimitedFetch = -2;

        public TreeGridRowsTransformer(int? skipRowsCount)
        {
            IconPathByKey = new Dictionary<int, string>();
            QbPathByKey = new Dictionary<int, string>();
            _skipRowsCount = skipRowsCount;
            _gridCellsByTreeRowCells = new Dictionary<Dictionary<ColumnDefinition, BuilderMethodResult>, GridCellJson[]>();
        }

        /// <summary>
        /// Builds the JSON rows for one level. With levelsToExpand of 1 only this level is
        /// returned; each extra level recurses into ChildRows with the same fetch size and skip
        /// count. parentRow is not read here.
        /// </summary>
        public List<GridRowJson> GetRows(IEnumerable<TreeRow> treeRowsArg, TreeRow parentRow, int? fetchConst, string showMoreLabel, int levelsToExpand)
        {
            List<GridRowJson> rows = new List<GridRowJson>();

            var recordLimit = fetchConst;
            // Skipping needs a limit to count against, so a skip count without a fetch size is
            // rejected.
            if(recordLimit == null && _skipRowsCount != null)
            {
                throw new InvalidOperationException("Not supported case");
            }
            // The limit also covers the skipped rows. For example, fetch 10 with skip 20 gives a
            // limit of 30: rows 1-20 are consumed and skipped, rows 21-30 are returned, and row 31
            // becomes the show-more row with SkipRowsCount 30.
            recordLimit = recordLimit != null && recordLimit != UnlimitedFetch && recordLimit >= 1 ? recordLimit + _skipRowsCount.GetValueOrDefault() : null;
            int num = 0;
            foreach (TreeRow treeRow in treeRowsArg)
            {
                num++;
                if (recordLimit == null || recordLimit > 0)
                {
                    if(recordLimit != null)
                    {
                        recordLimit--;
                        // With no skip count the default of -1 keeps every row.
                        if(num <= _skipRowsCount.GetValueOrDefault(-1))
                        {
                            continue;
                        }
                    }
                    bool hasChildren = treeRow.ChildRows.Any();
                    GridRowJson newRow = CreateRow(treeRow, hasChildren, null, null);
                    if (levelsToExpand > 1)
                    {
                        newRow.childRows = GetRows(treeRow.ChildRows, treeRow, fetchConst, showMoreLabel, levelsToExpand - 1);
                    }
                    rows.Add(newRow);
                }
                else
                {
                    // The limit is spent and another row exists, so this row becomes the show-more
                    // marker instead of data. Its offset tells the client how many rows to skip on
                    // the next request.
                    var showMoreOffsetInfo = new ShowMoreOffsetInfo();
                    showMoreOffsetInfo.SkipRowsCount = num - 1;
                    GridRowJson newRow = CreateRow(treeRow, false, showMoreOffsetInfo, showMoreLabel);
                    rows.Add(newRow);
                    break;
                }
            }

            return rows;
        }

        private GridRowJson CreateRow(TreeRow treeRow, bool hasChildren, ShowMoreOffsetInfo showMoreOffsetInfo, string showMoreLabel)
        {
            GridRowJson newRow = new GridRowJson();

            // The icon path and the referencing flag come from the first cell's tree cell, so a
            // row with no cells would throw here.
            TreeCell iconPathInfo = treeRow.Cells.Values.First().BuilderMethodResultItem.TreeCell;

            string iconPath = showMoreOffsetInfo != null ? null : iconPathInfo.IconPath;
            if (iconPath != null)
            {
                if (!keyByIconPath.TryGetValue(iconPath, out var key))
                {
                    // New keys continue from the last one added, starting at 1, so the client gets
                    // short numeric keys and resolves them through IconPathByKey.
                    key = (IconPathByKey.Keys.Count == 0 ? 0 : IconPathByKey.Keys.Last()) + 1;
                    keyByIconPath[iconPath] = key;
                    IconPathByKey[key] = iconPath;
                }
                newRow.iconPath = key.ToString(CultureInfo.InvariantCulture);
            }

            if(showMoreOffsetInfo!= null)
            {
                newRow.offsetInfo = showMoreOffsetInfo;
            }
            else
            {
                newRow.rowContextData = treeRow.ContextData;
                // Each non-empty QbPath is swapped for its numeric key and then cleared, so the
                // path travels once in QbPathByKey rather than in every row.
                foreach (var entry in newRow.rowContextData.Entries)
                {
                    var itemData = entry.Value;
                    if (!string.IsNullOrEmpty(itemData.QbPath))
                    {
                        if (!keyByQbPath.TryGetValue(itemData.QbPath, out int key))
                        {
                            key = (QbPathByKey.Keys.Count == 0 ? 0 : QbPathByKey.Keys.Last()) + 1;
                            keyByQbPath[itemData.QbPath] = key;
                            QbPathByKey[key] = itemData.QbPath;
                        }
                        itemData.QbPathKey = key.ToString(CultureInfo.InvariantCulture);
                        itemData.QbPath = null;
                    }
                }

                if (iconPathInfo.IsReferencing)
                {
                    newRow.isReferencingItem = true;
                }
            }
            
            bool isShowMoreRow = showMoreOffsetInfo != null;
            // Show-more rows always build fresh cells and are never cached, because their cells
            // hold the label instead of data.
            if (isShowMoreRow || !_gridCellsByTreeRowCells.TryGetValue(treeRow.Cells, out GridCellJson[] gridCellJsons))
            {
                gridCellJsons = new GridCellJson[treeRow.Cells.Count];
                int k = 0;
                foreach (KeyValuePair<ColumnDefinition, BuilderMethodResult> builderMethodResultsByColumnName in treeRow.Cells)
                {
                    GridCellJson newCell = CreateCell(builderMethodResultsByColumnName.Value, isShowMoreRow, k == 0, showMoreLabel);
                    gridCellJsons[k] = newCell;
                    k++;
                }
                if (!isShowMoreRow)
                {
                    _gridCellsByTreeRowCells.Add(treeRow.Cells, gridCellJsons);
                }
            }

            newRow.cells = gridCellJsons;

            // hasChildren is only assigned when true; otherwise the row keeps its default.
            if (hasChildren)
            {
                newRow.hasChildren = hasChildren;
            }

            return newRow;
        }

        /// <summary>
        /// Builds one cell. For a show-more row only the first cell gets the show_more link and the
        /// label, and the others stay empty. For a data row the cell view decides the extra fields;
        /// views are checked in order and the first match wins.
        /// </summary>
        internal static GridCellJson CreateCell(BuilderMethodResult builderMethodResult,
            bool isShowMoreRow,
            bool isFirstTdTag,
            string showMoreLabel)
        {
            GridCellJson newCell = new GridCellJson();
            if (isShowMoreRow)
            {
                if (isFirstTdTag)
                {
                    newCell.link = "show_more";
                    newCell.value =  showMoreLabel;
                }
            }
            else
            {
                newCell.dataObject = builderMethodResult.BuilderMethodResultItem.TreeCell.DataObject;
                newCell.isSetterAllowed = builderMethodResult.BuilderMethodResultItem.TreeCell.IsSetterAllowed;
                CellView.ListView listView = null;
                if (TryCast(builderMethodResult.BuilderMethodResultItem.TreeCell.CellView, out CellView.ItemView itemView))
                {
                    // Item links are the quoted type name and id, XML-escaped, with null written
                    // as empty. For example, type Part and id A&B give 'Part','A&amp;B'.
                    newCell.link = "'" + (Escape(itemView.TypeName) ?? string.Empty) + "','" + (Escape(itemView.Id) ?? string.Empty) + "'";
                }
                else if (TryCast(builderMethodResult.BuilderMethodResultItem.TreeCell.CellView, out CellView.ListView lView))
                {
                    newCell.listName = lView.MetadataListName;
                    listView = lView;
                }
                else if (TryCast(builderMethodResult.BuilderMethodResultItem.TreeCell.CellView, out CellView.DateView dateView))
                {
                    newCell.viewType = "date";
                    newCell.dateFormat = dateView.DateFormat;
                }
                else if (TryCast(builderMethodResult.BuilderMethodResultItem.TreeCell.CellView, out CellView.DecimalView decimalView))
                {
                    newCell.viewType = "decimal";
                    newCell.scale = decimalView.Scale;
                    newCell.precision = decimalView.Precision;
                }
                else if (builderMethodResult.BuilderMethodResultItem.TreeCell.CellView is CellView.FloatView)
                {
                    newCell.viewType = "float";
                }
                else if (builderMethodResult.BuilderMethodResultItem.TreeCell.CellView is CellView.IntegerView)
                {
                    newCell.viewType = "integer";
                }
                else if (builderMethodResult.BuilderMethodResultItem.TreeCell.CellView is CellView.BooleanView)
                {
                    newCell.viewType = "boolean";
                }
                else if (builderMethodResult.BuilderMethodResultItem.TreeCell.CellView is CellView.ColorView)
                {
                    newCell.viewType = "color";
                }

                // List cells show the list value; every other cell shows the tree cell's value.
                newCell.value = listView != null ? listView.ListValue : builderMethodResult.BuilderMethodResultItem.TreeCell.Value;

            }

            return newCell;
        }

        /// <summary>
        /// Pattern-match cast that yields null on failure, letting CreateCell test the view types
        /// one after another.
        /// </summary>
        private static bool TryCast<T>(CellView.BaseView cellView, out T castedCellView)
            where T : CellView.BaseView
        {
            if (cellView is T castedView)
            {
                castedCellView = castedView;
                return true;
            }

            castedCellView = null;

            return false;
        }

        private static string Escape(string data)
        {
            return SecurityElement.Escape(data);
        }
    }
}
