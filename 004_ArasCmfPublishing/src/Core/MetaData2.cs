/*
 * Pairs a flat list of element types with a list of view metadata entries.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class MetaData2
    {
        public List<DocElementInline> elementTypes { get; set; }
        public List<ViewMetaData> viewMetaData { get; set; }
    }
}
