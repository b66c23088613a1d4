/*
 * Layout metadata of one view: its columns, column groups, tree display data, named styles,
 * default header and group styles, border color and group element types. DocumentEditorBase picks
 * the entry whose id matches the view being exported, and DataStore.loadData takes its
 * groupElementTypes.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class ViewMetaData
    {
        public string id { get; set; }
        public string labelMethod { get; set; }
        public List<SpreadSheetColumn> spreadsheetColumns { get; set; }
        public Dictionary<string, TreeData> spreadsheetTree { get; set; }
        public List<ColumnGroup> spreadsheetColumnGroups { get; set; }
        public string docTypeId { get; set; }
        public string itemId { get; set; }
        public string name { get; set; }
        public Dictionary<string, CmfStyle> cmfStyles { get; set; }
        public string labelMethodName { get; set; }
        public CmfStyle defaultHealderStyle { get; set; }
        public CmfStyle defaultColumnGroupsStyle { get; set; }

        public string gridBorderColor { get; set; }

        public List<GroupDocElementType> groupElementTypes { get; set; }
    }
}
