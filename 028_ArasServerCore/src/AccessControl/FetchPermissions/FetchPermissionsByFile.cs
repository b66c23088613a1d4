/*
 * Works out which users may reach each requested File. The file ids are first turned by SQL into
 * rows of referencing item, file and item type, and those rows are grouped by item type. Each
 * group's item ids go back through the root permission fetcher as a single request. The resulting
 * item permissions are then copied onto every file those items reference, and the members of the
 * File Administrators identity are added to each file. Nothing is kept between calls beyond the
 * injected services.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsByFile : IFetchPermissionsInternal
	{
		private readonly IDatabase _database;
		private readonly IFetchPermissions _fetchPermissionsRoot;
		private readonly ICacheItemType _cacheItemType;
		private readonly IItemTypeItemIdByFileIdSqlBuilder _itemTypeItemIdByFileIdSqlBuilder;
		private readonly IUserIdentityCache _userIdentityCache;

		public FetchPermissionsByFile(
			IDatabase database,
			IFetchPermissions fetchPermissionsRoot,
			ICacheItemType cacheItemType,
			IItemTypeItemIdByFileIdSqlBuilder itemTypeItemIdByFileIdSqlBuilder,
			IUserIdentityCache userIdentityCache)
		{
			_database = database;
			_fetchPermissionsRoot = fetchPermissionsRoot;
			_cacheItemType = cacheItemType;
			_itemTypeItemIdByFileIdSqlBuilder = itemTypeItemIdByFileIdSqlBuilder;
			_userIdentityCache = userIdentityCache;
		}

		FetchPermissionsResult IFetchPermissionsInternal.FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest)
		{
			// Paging applies only to the SQL over file ids; the later per-type requests cover each
			// whole group.
			var itemTypeItemIdByFileId = GetItemTypeItemIdByFileId(fetchItemIdsRequest.IdList, fetchItemIdsRequest.PageBeginNumber, fetchItemIdsRequest.PageEndNumber);
			return FetchIdsForFileByItemType(itemTypeItemIdByFileId, fetchItemIdsRequest.ExcludeUsersUnableToLogon);
		}

		private Dictionary<string, List<ItemFileMap>> GetItemTypeItemIdByFileId(IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber)
		{
			var sqlQuery = _itemTypeItemIdByFileIdSqlBuilder.GetQuery(idList, pageBeginNumber, pageEndNumber);

			var resultSet = _database.InnDatabase.ExecuteSelectCommand(sqlQuery.Sql, sqlQuery.Parameters);

			var itemFileCollection = new Dictionary<string, List<ItemFileMap>>();

			// A null result set leaves the dictionary empty, so the call returns an empty result
			// and no item type is fetched.
			while (resultSet != null && !resultSet.Eof)
			{
				var itemId = (string)resultSet["ItemID"];
				var fileId = (string)resultSet["FileID"];
				var itemTypeId = (string)resultSet["ItemTypeID"];
				var itemFileMap = new ItemFileMap {FileId = fileId, ItemId = itemId};

				List<ItemFileMap> itemFileList;
				// Groups rows by item type id so each type needs one permission request; rows of
				// the same type append to the existing list.
				if (!itemFileCollection.TryGetValue(itemTypeId, out itemFileList))
				{
					itemFileCollection[itemTypeId] = new List<ItemFileMap> {itemFileMap};
				}
				else
				{
					itemFileList.Add(itemFileMap);
				}

				resultSet.MoveNext();
			}

			return itemFileCollection;
		}

		private FetchPermissionsResult FetchIdsForFileByItemType(Dictionary<string, List<ItemFileMap>> itemFileCollection, bool excludeUsersUnableToLogon)
		{
			var itemPermissions = new FetchPermissionsResult();

			foreach (var itemFilePair in itemFileCollection)
			{
				var itemType = _cacheItemType.GetItemType(CriteriaType.Id, itemFilePair.Key);
				var sourceIdList = itemFilePair.Value.Select(x => x.ItemId).ToList();
				// Pages 1 to Count so every item id of the group fits on one page; the root
				// fetcher picks the implementation for that item type, which may recurse back into
				// this factory's classes.
				var result = _fetchPermissionsRoot.FetchItemIds(new FetchItemIdsRequest(itemType, 1, sourceIdList.Count, sourceIdList, excludeUsersUnableToLogon));
				MapItemPermissionsToResult(result, itemPermissions, itemFilePair.Value, excludeUsersUnableToLogon);
			}

			return itemPermissions;
		}

		private void MapItemPermissionsToResult(
			IEnumerable<FetchPermissionsResultItem> itemPermissions,
			FetchPermissionsResult result,
			IReadOnlyCollection<ItemFileMap> itemFileMap,
			bool excludeUsersUnableToLogon)
		{
			// Fetched once per item type group and added to every file mapped in that group, even
			// when the item grants no users of its own.
			var fileAdmins = _userIdentityCache.GetUserIdsByIdentityId(SysIdentities.FileAdministrators, excludeUsersUnableToLogon);
			foreach (var itemPermission in itemPermissions)
			{
				// A file referenced by several items collects the union of all their users, e.g.
				// file F used by item A (users u1) and item B (users u2) ends with u1, u2 and the
				// administrators. Returned items with no matching row add nothing, and files whose
				// items are absent from the root result get no entry.
				foreach (var fileId in itemFileMap.Where(r => r.ItemId == itemPermission.ItemId).Select(r => r.FileId))
				{
					var resultItem = result.GetOrAddItem(fileId);
					resultItem.UserIds.UnionWith(fileAdmins);
					resultItem.UserIds.UnionWith(itemPermission.UserIds);
				}
			}
		}

		/// <summary>
		/// Pairs one referencing item with one file id so results can be mapped back from item to
		/// file.
		/// </summary>
		private struct ItemFileMap
		{
			internal string FileId { get; set; }

			internal string ItemId { get; set; }
		}
	}
}
