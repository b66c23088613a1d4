/*
 * Resolves permissions for relationship items whose access follows their source item. A query maps
 * each requested item id to its source ids. The distinct source ids are resolved through the root
 * fetcher using the source item type, and each item then takes the union of its sources' users.
 * The MAC handler is applied last with the original item type. Subclasses may replace only the
 * choice of source type.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac;
using Aras.Server.Core.AccessControl.FetchPermissions.SrcAccess;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsBySrcAccessItemType : IFetchPermissionsInternal
	{
		private readonly ICacheItemType _cacheItemType;
		private readonly IQuery<ItemsSourceTypeQueryContext, IReadOnlyDictionary<string, ISet<string>>> _itemsSourceTypeQuery;
		private readonly IMacHandler _macHandler;
		private readonly IFetchPermissions _fetchPermissionsRoot;

		public FetchPermissionsBySrcAccessItemType(
			ICacheItemType cacheItemType,
			IQuery<ItemsSourceTypeQueryContext, IReadOnlyDictionary<string, ISet<string>>> itemsSourceTypeQuery,
			IMacHandler macHandler,
			IFetchPermissions fetchPermissionsRoot)
		{
			_cacheItemType = cacheItemType;
			_itemsSourceTypeQuery = itemsSourceTypeQuery;
			_macHandler = macHandler;
			_fetchPermissionsRoot = fetchPermissionsRoot;
		}

		FetchPermissionsResult IFetchPermissionsInternal.FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest)
		{
			// A null id list is treated as empty before it goes into the query context.
			var idList = fetchItemIdsRequest.IdList ?? new List<string>();
			var itemType = GetSourceTypeByItemType(fetchItemIdsRequest.ItemType);
			var itemsSourceTypeQueryContext = new ItemsSourceTypeQueryContext(idList, fetchItemIdsRequest.ItemType, itemType, fetchItemIdsRequest.PageBeginNumber, fetchItemIdsRequest.PageEndNumber);
			
			// The result maps each item id to the set of its source ids.
			var itemIdSourceIdCollection = _itemsSourceTypeQuery.Ask(itemsSourceTypeQueryContext);

			// Flattens and de-duplicates, e.g. {R1: {S1, S2}, R2: {S2}} gives [S1, S2], so each
			// source is resolved once.
			var sourceIdList = itemIdSourceIdCollection.SelectMany(i => i.Value).Distinct().ToList();
			// With no sources there is nothing to resolve, so an empty result is returned and MAC
			// handling is skipped.
			if (!sourceIdList.Any())
			{
				return new FetchPermissionsResult();
			}

			// Page 1 to Count keeps every source id on a single page of the source-type request.
			var sourceWithPermissionResult = (FetchPermissionsResult) _fetchPermissionsRoot.FetchItemIds(new FetchItemIdsRequest(
				itemType,
				1,
				sourceIdList.Count,
				sourceIdList,
				fetchItemIdsRequest.ExcludeUsersUnableToLogon));

			var itemPermissions = MergeSourceItemsToOriginItemsResults(itemIdSourceIdCollection, sourceWithPermissionResult);
			// MAC logic uses the requested relationship type, not the source type used for the
			// grants.
			_macHandler.HandleResultWithMacLogic(fetchItemIdsRequest.ItemType, itemPermissions);
			return itemPermissions;
		}

		/// <summary>
		/// By default the source type is the relationship's source item type, looked up by id.
		/// </summary>
		protected virtual ItemTypeInfo GetSourceTypeByItemType(ItemTypeInfo thisItemType)
		{
			return _cacheItemType.GetItemType(CriteriaType.Id, thisItemType.SourceIdIfRelationship);
		}

		private static FetchPermissionsResult MergeSourceItemsToOriginItemsResults(
			IReadOnlyDictionary<string, ISet<string>> itemIdSourceIdCollection, FetchPermissionsResult sourceWithPermissionResult)
		{
			var itemPermissions = new FetchPermissionsResult();
			foreach (var itemIdSourceIdPair in itemIdSourceIdCollection)
			{
				var itemId = itemIdSourceIdPair.Key;
				var sourceIdSet = itemIdSourceIdPair.Value;
				// The item is added even if its source set is empty, leaving it with no users.
				var itemPermission = itemPermissions.GetOrAddItem(itemId);

				foreach (var sourceId in sourceIdSet)
				{
					// A source missing from the source result is added there with an empty set, so
					// it contributes no users to the item.
					var sourcePermission = sourceWithPermissionResult.GetOrAddItem(sourceId);
					var userIds = sourcePermission.UserIds;
					itemPermission.UserIds.UnionWith(userIds);
				}
			}

			return itemPermissions;
		}
	}
}
