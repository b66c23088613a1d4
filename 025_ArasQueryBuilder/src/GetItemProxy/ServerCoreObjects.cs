/*
 * Bundles six server services into one object so they can travel as a single constructor argument,
 * as they do in MinProperty: the database, the item type and property caches, the i18n helper,
 * permissions and XProperties. Every field is readonly and is set only in the constructor.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class ServerCoreObjects
	{
		internal readonly IDatabase DbInnDatabase;
		internal readonly ICacheItemType CacheItemType;
		internal readonly ICacheProperties CacheProperties;
		internal readonly II18NHelper I18NHelper;
		internal readonly IPermissions Permissions;
		internal readonly IXProperties XProperties;
		
		public ServerCoreObjects(
			IDatabase dbInnDatabase,
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties,
			II18NHelper i18NHelper,
			IPermissions permissions,
			IXProperties xProperties)
		{
			DbInnDatabase = dbInnDatabase;
			CacheItemType = cacheItemType;
			CacheProperties = cacheProperties;
			I18NHelper = i18NHelper;
			Permissions = permissions;
			XProperties = xProperties;
		}
	}
}
