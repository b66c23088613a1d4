/*
 * Chooses the permission fetcher for an item type and supplies it with its shared services. The
 * checks run in order, and the first match wins. File, fr_RepresentationFile and fr_Representation
 * are matched by name without regard to case. After them come relationships that use source
 * access, and any other type falls back to the direct database fetcher. Each call builds a new
 * instance, and the root fetcher is passed to the implementations that send nested requests back
 * through it.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac;
using Aras.Server.Core.AccessControl.FetchPermissions.SrcAccess;
using Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsInternalFactory : IFetchPermissionsInternalFactory
	{
		private readonly IDatabase _database;
		private readonly ICacheItemType _cacheItemType;
		private readonly IUserIdentityCache _userIdentityCache;
		private readonly IRevertedSecuredFunctionSqlBuilderFactory _revertedSecuredFunctionSqlBuilderFactory;
		private readonly IQuery<ItemsSourceTypeQueryContext, IReadOnlyDictionary<string, ISet<string>>> _itemsSourceTypeQuery;
		private readonly IMacHandler _macHandler;
		private readonly IItemTypeItemIdByFileIdSqlBuilder _itemTypeItemIdByFileIdSqlBuilder;
		private readonly IItemTypeItemIdByFileRepresentationIdSqlBuilder _itemTypeItemIdByFileRepresentationIdSqlBuilder;

		public FetchPermissionsInternalFactory(
			IDatabase database,
			ICacheItemType cacheItemType,
			IUserIdentityCache userIdentityCache,
			IRevertedSecuredFunctionSqlBuilderFactory revertedSecuredFunctionSqlBuilderFactory,
			IQuery<ItemsSourceTypeQueryContext, IReadOnlyDictionary<string, ISet<string>>> itemsSourceTypeQuery,
			IMacHandler macHandler,
			IItemTypeItemIdByFileIdSqlBuilder itemTypeItemIdByFileIdSqlBuilder,
			IItemTypeItemIdByFileRepresentationIdSqlBuilder itemTypeItemIdByFileRepresentationIdSqlBuilder)
		{
			_database = database;
			_cacheItemType = cacheItemType;
			_userIdentityCache = userIdentityCache;
			_revertedSecuredFunctionSqlBuilderFactory = revertedSecuredFunctionSqlBuilderFactory;
			_itemsSourceTypeQuery = itemsSourceTypeQuery;
			_macHandler = macHandler;
			_itemTypeItemIdByFileIdSqlBuilder = itemTypeItemIdByFileIdSqlBuilder;
			_itemTypeItemIdByFileRepresentationIdSqlBuilder = itemTypeItemIdByFileRepresentationIdSqlBuilder;
		}

		/// <summary>
		/// Name checks come before the IsRelationshipAndUseSrcAccess flag, so the three named types
		/// take their own paths even when that flag is set.
		/// </summary>
		public IFetchPermissionsInternal Create(ItemTypeInfo thisItemType, IFetchPermissions fetchPermissionsRoot)
		{
			if (string.Equals(thisItemType.Name, "File", StringComparison.OrdinalIgnoreCase))
				return new FetchPermissionsByFile(_database, fetchPermissionsRoot, _cacheItemType, _itemTypeItemIdByFileIdSqlBuilder, _userIdentityCache);
			if (string.Equals(thisItemType.Name, "fr_RepresentationFile", StringComparison.OrdinalIgnoreCase))
				return new FetchPermissionsByFileRepresentationFile(_cacheItemType, _itemsSourceTypeQuery, _macHandler, fetchPermissionsRoot);
			if (string.Equals(thisItemType.Name, "fr_Representation", StringComparison.OrdinalIgnoreCase))
				return new FetchPermissionsByFileRepresentation(_database, _itemTypeItemIdByFileRepresentationIdSqlBuilder, _userIdentityCache, _cacheItemType, fetchPermissionsRoot);
			if (thisItemType.IsRelationshipAndUseSrcAccess)
				return new FetchPermissionsBySrcAccessItemType(_cacheItemType, _itemsSourceTypeQuery, _macHandler, fetchPermissionsRoot);
			// The default fetcher receives no root, because it resolves permissions with its own
			// SQL instead of nested requests.
			return new FetchPermissionsByItemType(_database, _revertedSecuredFunctionSqlBuilderFactory, _macHandler, _userIdentityCache);
		}
	}
}
