/*
 * Everything loaded for a document: the root tree item, element types, per-view metadata, property
 * definitions, and the column groups chosen for the current view, which DocumentEditorBase reads
 * after transformation.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class MetaData
    {
        public TreeItemModel rootItem { get; set; }
        public DocElementCollection docElementTypes { get; set; }
        public List<ViewMetaData> viewsData { get; set; }
        public string docTypeId { get; set; }
        public string itemId { get; set; }
        public List<DocElementInline> docElemTypeList { get; set; }
        public ColumnGroupCollection CurrentColumnGroupCollection { get; set; }
        public List<DocElementProperty> propertyTypeList { get; set; }
    }
}
