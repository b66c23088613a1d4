/*
 * Resolves permissions for an ordinary item type directly from the database. A SQL builder chosen
 * for the item type returns rows pairing item ids with identity ids. Each identity is expanded
 * into user ids through the identity cache, and the users are collected per item. The MAC handler
 * then adjusts the same result object before it is returned. This implementation does not call
 * back into the root fetcher.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac;
using Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsByItemType : IFetchPermissionsInternal
	{
		private readonly IDatabase _database;
		private readonly IRevertedSecuredFunctionSqlBuilderFactory _revertedSecuredFunctionSqlBuilderFactory;
		private readonly IMacHandler _macHandler;
		private readonly IUserIdentityCache _userIdentityCache;

		public FetchPermissionsByItemType(
			IDatabase database,
			IRevertedSecuredFunctionSqlBuilderFactory revertedSecuredFunctionSqlBuilderFactory,
			IMacHandler macHandler,
			IUserIdentityCache userIdentityCache)
		{
			_database = database;
			_revertedSecuredFunctionSqlBuilderFactory = revertedSecuredFunctionSqlBuilderFactory;
			_macHandler = macHandler;
			_userIdentityCache = userIdentityCache;
		}

		FetchPermissionsResult IFetchPermissionsInternal.FetchItemIds(FetchItemIdsRequest fetchItemIdsRequest)
		{
			// The grant step must finish first, because the MAC step works on the result built
			// here.
			var itemPermissions = FetchItemIdWithDacRbacHandling(fetchItemIdsRequest);
			return FetchItemIdWithMacHandling(fetchItemIdsRequest.ItemType, itemPermissions);
		}

		private FetchPermissionsResult FetchItemIdWithDacRbacHandling(FetchItemIdsRequest fetchItemIdsRequest)
		{
			var itemPermissions = new FetchPermissionsResult();
			var sqlQuery = GetPermissionsQuery(fetchItemIdsRequest.ItemType, fetchItemIdsRequest.IdList, fetchItemIdsRequest.PageBeginNumber, fetchItemIdsRequest.PageEndNumber);
			var resultSet = _database.InnDatabase.ExecuteSelectCommand(sqlQuery.Sql, sqlQuery.Parameters);

			foreach (var result in resultSet.Enumerate())
			{
				var itemId = result.GetValue<string>("ID");
				var identityId = result.GetValue<string>("IdentityId");

				// The item is added before the identity check, so an item whose row carries a null
				// identity still appears with an empty user set.
				var itemResult = itemPermissions.GetOrAddItem(itemId);
				if (identityId != null)
				{
					// Several rows for one item merge through UnionWith, so a user reachable
					// through more than one identity is stored once.
					var userIds = _userIdentityCache.GetUserIdsByIdentityId(identityId, fetchItemIdsRequest.ExcludeUsersUnableToLogon);
					itemResult.UserIds.UnionWith(userIds);
				}
			}

			return itemPermissions;
		}

		private FetchPermissionsResult FetchItemIdWithMacHandling(ItemTypeInfo itemType, FetchPermissionsResult result)
		{
			// The handler changes the passed result in place; the same instance is returned.
			_macHandler.HandleResultWithMacLogic(itemType, result);
			return result;
		}

		private SqlQuery GetPermissionsQuery(ItemTypeInfo itemType, IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber)
		{
			// The factory picks a builder per item type, and that builder also receives the ids
			// and page bounds.
			var revertedSecuredFunctionSqlBuilder = _revertedSecuredFunctionSqlBuilderFactory.Create(itemType);
			return revertedSecuredFunctionSqlBuilder.GetQuery(itemType, idList, pageBeginNumber, pageEndNumber);
		}
	}
}
