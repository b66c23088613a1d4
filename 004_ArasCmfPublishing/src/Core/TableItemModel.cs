/*
 * One table cell of a tree item: its value, style, the property and tree item it belongs to, and
 * layout values such as rowSpan and maxNodesOneType. DataStore.getPropertyElements resolves these
 * from a tree item's tableItemIds.
 */
namespace Aras.Cmf.Publishing.Core
{
    public class TableItemModel
    {
        public string id { get; set; }
        public string value { get; set; }
        public string tableItemId { get; set; }
        public bool isEmpty { get; set; }
        public string treeItemId { get; set; }
        public string elementReferenceId { get; set; }
        public CmfStyle cmfStyle { get; set; }
        public string propertyId { get; set; }
        public string propertyName { get; set; }
        public string propertyTypeId { get; set; }
        public int sortOrder { get; set; }


        public DocElementProperty property { get; set; }

        public int rowSpan { get; set; }

        public int maxNodesOneType { get; set; }

        public string parentNodeId { get; set; }

        public string nodeId { get; set; }
    }
}
