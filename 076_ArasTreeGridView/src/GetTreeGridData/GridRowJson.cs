using System.Collections.Generic;
using Aras.TreeGridView.Model;

namespace Aras.TreeGridView.GetTreeGridData
{
    /// <summary>
    /// One grid row as sent to the client; names are the JSON names.
    /// </summary>
    internal class GridRowJson
    {
        public string iconPath { get; set; }
        public bool isReferencingItem { get; set; }
        public bool hasChildren { get; set; }
        public ShowMoreOffsetInfo offsetInfo { get; set; }
        public RowContextData rowContextData { get; set; }
        public GridCellJson[] cells { get; set; }
        public List<GridRowJson> childRows { get; set; }
    }

    /// <summary>
    /// One grid cell as sent to the client.
    /// </summary>
    internal class GridCellJson
    {
        public string value { get; set; }
        public string dataObject { get; set; }
        public bool? isSetterAllowed { get; set; }
        public string link { get; set; }
        public string listName { get; set; }
        public string viewType { get; set; }
        public string dateFormat { get; set; }
        public int? scale { get; set; }
        public int? precision { get; set; }
    }
}
