/*
 * Node of the document tree kept in DataStore. It holds the ids of its parent, related and bound
 * items, its element type, and lists of child ids and cell ids that DataStore resolves by lookup.
 * The constructor creates all three lists empty.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class TreeItemModel
    {
        public TreeItemModel()
        {
            this.tableItemIds = new List<string>();
            this.childrenIds = new List<string>();
            this.docElementTypes = new List<DocElement>();
        }

        public string id { get; set; }
        public string text { get; set; }
        public string title { get; set; }
        public List<DocElement> docElementTypes { get; set; }
        public DocElement documentElementType { get; set; }
        public string documentElementTypeId { get; set; }
        public string rootItemId { get; set; }
        public string parentId { get; set; }
        public string relatedId { get; set; }
        public int sortOrder { get; set; }
        public string boundItemId { get; set; }
        public string boundItemConfigId { get; set; }
        /// <summary>
        /// Has no setter, so cell ids are added to the existing list.
        /// </summary>
        public List<string> tableItemIds { get; }
        /// <summary>
        /// DocumentEditorBase.sortTreeItems reorders this list in place, and
        /// DataStore.getDocElementChildren reads it in that order.
        /// </summary>
        public List<string> childrenIds { get; set; }
        public string parentRelId { get; set; }

        public string labelMethodName { get; set; }

        public int maxNodesOneType { get; set; }
    }
}
