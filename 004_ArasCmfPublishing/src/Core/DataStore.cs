/*
 * Indexes one view's tree items, table cells, element types and property definitions by id, so
 * tree building and row export can look them up. The dictionaries start empty. Tree items must
 * already be stored before sorting, because DocumentEditorBase hands the store to
 * DataLoader.LoadMetaData and sorts the tree before it calls loadData. Indexer lookups throw
 * KeyNotFoundException for unknown ids, while getPropertyElements skips them.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class DataStore
    {

        public DataStore()
        {
            treeItemCollection = new Dictionary<string, TreeItemModel>();
            tableItemCollection = new Dictionary<string, TableItemModel>();
            propertyTypeHashTable = new Dictionary<string, DocElementProperty>();
        }

        public Dictionary<string, TreeItemModel> treeItemCollection { get; set; }

        public Dictionary<string, TableItemModel> tableItemCollection { get; set; }
        public DocElementCollection docElementTypeCollection { get; set; }
        public List<GroupDocElementType> groupElementTypes { get; set; }
        public Dictionary<string, DocElementProperty> propertyTypeHashTable { get; set; }

        /// <summary>
        /// Returns a tree item's cells in tableItemIds order, dropping ids with no stored cell; for
        /// example, ids [a, b, c] with only a and c stored gives [a, c].
        /// </summary>
        public List<TableItemModel> getPropertyElements(TreeItemModel element)
        {
            List<TableItemModel> result = new List<TableItemModel>();
            for (int i = 0; i < element.tableItemIds.Count; i++)
            {
                var sid = element.tableItemIds[i];
                TableItemModel item;
                if (this.tableItemCollection.TryGetValue(sid, out item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns children in childrenIds order, which sortTreeItems may have changed; a null
        /// element gives an empty list. An unknown child id throws KeyNotFoundException, so the
        /// null check only filters stored null values. With onlyVisible set, children whose type is
        /// missing or hidden are skipped.
        /// </summary>
        public List<TreeItemModel> getDocElementChildren(TreeItemModel element, bool onlyVisible = false)
        {
            List<TreeItemModel> result = new List<TreeItemModel>();
            if (element != null)
            {
                foreach (string id in element.childrenIds)
                {
                    TreeItemModel child = treeItemCollection[id];
                    if (child != null)
                    {
                        if (onlyVisible && !isDocElementVisible(child))
                        {
                            continue;
                        }
                        result.Add(child);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An element whose type cannot be resolved counts as hidden.
        /// </summary>
        private bool isDocElementVisible(TreeItemModel element)
        {
            DocElement elementType = getDocElementType(element);
            return elementType != null && elementType.visible;
        }

        /// <summary>
        /// Relies on docElementTypeCollection having been set, which loadData does. An unknown
        /// non-empty type id throws KeyNotFoundException from the keyed collection.
        /// </summary>
        private DocElement getDocElementType(TreeItemModel element)
        {
            if (element != null && !string.IsNullOrEmpty(element.documentElementTypeId))
            {
                return this.docElementTypeCollection[element.documentElementTypeId];
            }
            return null;
        }

        public TreeItemModel getDocElement(string id)
        {
            return treeItemCollection[id];
        }

        /// <summary>
        /// Keeps references to the given collections. Property definitions are indexed by id, and a
        /// later entry with the same id replaces an earlier one.
        /// </summary>
        public void loadData(DocElementCollection docElementCollection, ViewMetaData spreadsheetView, List<DocElementProperty> propertyTypeList)
        {
            docElementTypeCollection = docElementCollection;

            groupElementTypes = spreadsheetView.groupElementTypes;

            for (int i = 0; i < propertyTypeList.Count; i++)
            {
                propertyTypeHashTable[propertyTypeList[i].id] = propertyTypeList[i];
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that loadData did not register.
        /// </summary>
        public DocElementProperty getPropertyType(string id)
        {
            return propertyTypeHashTable[id];
        }
    }
}
