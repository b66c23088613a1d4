/*
 * Returns one FetchPermissionsResult, not an item collection, for an item-id request.
 */
namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal interface IFetchPermissionsInternal
    {
        FetchPermissionsResult FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest);
    }
}
