/*
 * Creates an internal fetcher for one item type, given a root IFetchPermissions instance.
 */
namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal interface IFetchPermissionsInternalFactory
    {
        IFetchPermissionsInternal Create(ItemTypeInfo thisItemType, IFetchPermissions fetchPermissionsRoot);
    }
}
