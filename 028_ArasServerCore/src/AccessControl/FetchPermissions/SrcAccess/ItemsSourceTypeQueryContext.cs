/*
 * Holds the inputs for one paged lookup as get-only properties set once in the constructor: origin
 * ids, origin and source item types, and page start and end numbers.
 */
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.SrcAccess
{
    internal class ItemsSourceTypeQueryContext
    {
        public IEnumerable<string> OriginIdList { get; }
        public ItemTypeInfo SourceType { get; }
        public ItemTypeInfo OriginType { get; }

        public int PageBeginNumber { get; }
        public int PageEndNumber { get; }

        /// <summary>
        /// The constructor takes the origin type before the source type, so swapped arguments would
        /// fill the wrong properties.
        /// </summary>
        public ItemsSourceTypeQueryContext(IEnumerable<string> originIdList, ItemTypeInfo originType, ItemTypeInfo sourceType, int pageBeginNumber, int pageEndNumber)
        {
            OriginIdList = originIdList;
            SourceType = sourceType;
            OriginType = originType;
            PageBeginNumber = pageBeginNumber;
            PageEndNumber = pageEndNumber;
        }
    }
}
