/*
 * Flat record of a document element type with its parent id, sort order, type name and property
 * definitions, listed in MetaData, MetaData2 and StackItem.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class DocElementInline
    {
        public string id { get; set; }
        public string parentId { get; set; }
        public string name { get; set; }
        public int sortOrder { get; set; }
        public string docTypeName { get; set; }
        public List<DocElementProperty> properties { get; set; }
    }
}
