/*
 * Handles representation file items through the source-access path. It keeps the whole flow of its
 * base class and changes only the source type, which becomes the fr_Representation item type
 * whatever the requested type is.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac;
using Aras.Server.Core.AccessControl.FetchPermissions.SrcAccess;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsByFileRepresentationFile : FetchPermissionsBySrcAccessItemType
	{
		private readonly ICacheItemType _cacheItemType;

		public FetchPermissionsByFileRepresentationFile(
			ICacheItemType cacheItemType,
			IQuery<ItemsSourceTypeQueryContext, IReadOnlyDictionary<string, ISet<string>>> itemsSourceTypeQuery,
			IMacHandler macHandler,
			IFetchPermissions fetchPermissionsRoot)
			: base(cacheItemType, itemsSourceTypeQuery, macHandler, fetchPermissionsRoot)
		{
			_cacheItemType = cacheItemType;
		}

		protected override ItemTypeInfo GetSourceTypeByItemType(ItemTypeInfo thisItemType)
		{
			// Looked up by name and ignores thisItemType, so permissions of the linked
			// representation decide access to the representation file.
			return _cacheItemType.GetItemType(CriteriaType.Name, "fr_Representation");
		}
	}
}
