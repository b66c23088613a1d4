/*
 * One exported grid row: its id and its sub-rows, each mapping string keys to table cells.
 */
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    public class GridDataRow
    {
        public GridDataRow(Collection<SubRowDictionary> subrs)
        {
            this.subrs = subrs;
        }

        public Collection<SubRowDictionary> subrs { get; }
        public string id { get; set; }
    }
}
