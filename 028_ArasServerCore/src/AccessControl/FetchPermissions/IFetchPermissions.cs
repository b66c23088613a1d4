/*
 * Contract that returns permission result items for the item ids in a request.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal interface IFetchPermissions
    {
        IReadOnlyCollection<FetchPermissionsResultItem> FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest);
    }
}
