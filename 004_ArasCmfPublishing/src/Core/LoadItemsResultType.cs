/*
 * Bundles the element records and property cell records returned by one load.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class LoadItemsResultType
    {
        public List<DocumentElementType> elementItems { get; set; }
        public List<TableItemType> propertiesItems { get; set; }
    }
}
