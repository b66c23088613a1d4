/*
 * Implements the fetch-item-ids contract by delegation. For each request it asks the injected
 * factory for a worker tied to the request's item type, passes itself along, and returns that
 * worker's result unchanged.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal class FetchPermissions : IFetchPermissions
    {
        private readonly IFetchPermissionsInternalFactory _fetchPermissionsInternalFactory;

        public FetchPermissions(
            IFetchPermissionsInternalFactory fetchPermissionsInternalFactory)
        {
            _fetchPermissionsInternalFactory = fetchPermissionsInternalFactory;
        }

        IReadOnlyCollection<FetchPermissionsResultItem> IFetchPermissions.FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest)
        {
            // A fresh worker is created on every call, and this class keeps no per-request state.
            return _fetchPermissionsInternalFactory.Create(fetchItemIdsRequest.ItemType, this).FetchItemIds(fetchItemIdsRequest);
        }
    }
}
