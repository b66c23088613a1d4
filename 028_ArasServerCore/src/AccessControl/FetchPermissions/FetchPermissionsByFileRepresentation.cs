/*
 * Works out which users may reach each requested file representation. It follows the same route as
 * the File case: SQL turns the representation ids into rows of item, representation and item type,
 * and these are grouped by item type. The root fetcher resolves each group's item permissions, and
 * those users are copied onto every representation the items map to. Members of the representation
 * admin identity and the representation manager identity are added to every mapped representation
 * as well.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsByFileRepresentation : IFetchPermissionsInternal
	{
		private readonly IDatabase _database;
		private readonly IItemTypeItemIdByFileRepresentationIdSqlBuilder _sqlBuilder;
		private readonly IUserIdentityCache _userIdentityCache;
		private readonly ICacheItemType _cacheItemType;
		private readonly IFetchPermissions _fetchPermissionsRoot;

		public FetchPermissionsByFileRepresentation(
			IDatabase database,
			IItemTypeItemIdByFileRepresentationIdSqlBuilder sqlBuilder,
			IUserIdentityCache userIdentityCache,
			ICacheItemType cacheItemType,
			IFetchPermissions fetchPermissionsRoot)
		{
			_database = database;
			_sqlBuilder = sqlBuilder;
			_userIdentityCache = userIdentityCache;
			_cacheItemType = cacheItemType;
			_fetchPermissionsRoot = fetchPermissionsRoot;
		}

		FetchPermissionsResult IFetchPermissionsInternal.FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest)
		{
			var itemTypeItemIdByFileRepresentationId = GetItemTypeItemIdByRepresentationId(fetchItemIdsRequest.IdList, fetchItemIdsRequest.PageBeginNumber, fetchItemIdsRequest.PageEndNumber);
			return FetchIdsForRepresentationByItemType(itemTypeItemIdByFileRepresentationId, fetchItemIdsRequest.ExcludeUsersUnableToLogon);
		}

		private Dictionary<string, List<ItemRepresentationMap>> GetItemTypeItemIdByRepresentationId(IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber)
		{
			// Paging from the request is applied here; the per-type requests built later are not
			// paged.
			var sqlQuery = _sqlBuilder.GetSqlQuery(idList, pageBeginNumber, pageEndNumber);

			var resultSet = _database.InnDatabase.ExecuteSelectCommand(sqlQuery.Sql, sqlQuery.Parameters);

			var itemRepresentationCollection = new Dictionary<string, List<ItemRepresentationMap>>();

			// Each row adds one item-representation pair under its item type id, creating the list
			// on first sight of that type.
			foreach (var result in resultSet.Enumerate())
			{
				var itemTypeId = result.GetValue<string>("ItemTypeID");
				var itemRepresentationMap = new ItemRepresentationMap { RepresentationId = result.GetValue<string>("RepresentationID"), ItemId = result.GetValue<string>("ItemID") };

				List<ItemRepresentationMap> itemFileList;
				// One item may appear in several rows when it maps to more than one
				// representation, so the list can hold the same item id more than once.
				if (!itemRepresentationCollection.TryGetValue(itemTypeId, out itemFileList))
				{
					itemFileList = new List<ItemRepresentationMap>();
					itemRepresentationCollection[itemTypeId] = itemFileList;
				}
				itemFileList.Add(itemRepresentationMap);
			}

			return itemRepresentationCollection;
		}

		private FetchPermissionsResult FetchIdsForRepresentationByItemType(Dictionary<string, List<ItemRepresentationMap>> itemRepresentationCollection, bool excludeUsersUnableToLogon)
		{
			var itemPermissions = new FetchPermissionsResult();

			foreach (var itemRepresentationPair in itemRepresentationCollection)
			{
				var itemType = _cacheItemType.GetItemType(CriteriaType.Id, itemRepresentationPair.Key);
				var sourceIdList = itemRepresentationPair.Value.Select(r => r.ItemId).ToList();
				// Requests page 1 to Count so all item ids of this type come back in one call;
				// duplicate ids in the list are passed through as they are.
				var result = _fetchPermissionsRoot.FetchItemIds(new FetchItemIdsRequest(itemType, 1, sourceIdList.Count, sourceIdList, excludeUsersUnableToLogon));
				MapItemPermissionsToResult(result, itemPermissions, itemRepresentationPair.Value, excludeUsersUnableToLogon);
			}

			return itemPermissions;
		}

		private void MapItemPermissionsToResult(
			IEnumerable<FetchPermissionsResultItem> itemPermissions,
			FetchPermissionsResult result,
			IReadOnlyCollection<ItemRepresentationMap> itemRepresentationMap,
			bool excludeUsersUnableToLogon)
		{
			// Both identity lookups run once per item type group, and their users are added to
			// each representation mapped in that group.
			var fileRepresentationAdmin = _userIdentityCache.GetUserIdsByIdentityId(SysIdentities.FileRepresentationAdmin, excludeUsersUnableToLogon);
			var fileRepresentationManager = _userIdentityCache.GetUserIdsByIdentityId(SysIdentities.FileRepresentationManager, excludeUsersUnableToLogon);

			foreach (var itemPermission in itemPermissions)
			{
				// Every representation linked to the item receives the item's users, so a
				// representation shared by items of several types ends with the union of all of
				// them plus both identity sets. Representations whose items are missing from the
				// root result get no entry.
				foreach (var representationId in itemRepresentationMap.Where(r => r.ItemId == itemPermission.ItemId).Select(r => r.RepresentationId))
				{
					var resultItem = result.GetOrAddItem(representationId);
					resultItem.UserIds.UnionWith(fileRepresentationAdmin);
					resultItem.UserIds.UnionWith(fileRepresentationManager);
					resultItem.UserIds.UnionWith(itemPermission.UserIds);
				}
			}
		}

		/// <summary>
		/// Holds one item-to-representation link read from a single SQL row.
		/// </summary>
		private class ItemRepresentationMap
		{
			public string ItemId { get; set; }

			public string RepresentationId { get; set; }
		}
	}
}
