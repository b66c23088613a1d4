/*
 * Describes a grouped span of spreadsheet columns as read for a view: its start and end, label,
 * nesting level, style id and member column ids.
 */
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{ 
    internal class ColumnGroup
    {
        public int start { get; set; }
        public int end { get; set; }
        public string id { get; set; }
        public string label { get; set; }
        public string styleId { get; set; }
        public int level { get; set; }
        public Collection<string> columnIds { get; set; }
    }
}
