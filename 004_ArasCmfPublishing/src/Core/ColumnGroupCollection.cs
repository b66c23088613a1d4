/*
 * Bundles a view's column groups with the default header style, the default group style and the
 * grid border color. The group list is created once and has no setter, so callers add to it rather
 * than replace it.
 */
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    public class ColumnGroupCollection
    {
        public ColumnGroupCollection()
        {
            ColumnGroups = new Collection<ColumnGroupElement>();
        }

        public CmfStyle DefaultHeaderStyle { get; set; }
        public CmfStyle DefaultColumnGroupStyle { get; set; }
        public Collection<ColumnGroupElement> ColumnGroups { get; }
        public string GridBorderColor { get; set; }
    }
}
