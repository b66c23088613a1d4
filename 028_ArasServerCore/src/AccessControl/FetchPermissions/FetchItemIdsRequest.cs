/*
 * Immutable request that tells the fetch-permissions code which items of one item type to return
 * ids for. It carries a page range, an optional id list and a flag about users who cannot log on,
 * and the constructor sets every value once.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal class FetchItemIdsRequest
    {
        public FetchItemIdsRequest(ItemTypeInfo itemType, int pageBeginNumber, int pageEndNumber, IEnumerable<string> idList, bool excludeUsersUnableToLogon)
        {
            ItemType = itemType;
            PageBeginNumber = pageBeginNumber;
            PageEndNumber = pageEndNumber;
            IdList = idList;
            ExcludeUsersUnableToLogon = excludeUsersUnableToLogon;
        }

        public ItemTypeInfo ItemType { get; }

        /// <summary>
        /// The begin and end page numbers are stored exactly as given, and no ordering or range
        /// check is made here.
        /// </summary>
        public int PageBeginNumber { get; }

        public int PageEndNumber { get; }

        public IEnumerable<string> IdList { get; }

        public bool ExcludeUsersUnableToLogon { get; }
    }
}
