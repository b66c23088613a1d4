/*
 * Holds the shared services and builds a new ItemPropertiesExpressionVisitor for each entity type
 * and item type, so each visitor starts with its own empty properties container.
 */
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	class ItemPropertiesExpressionVisitorCreator: IItemPropertiesExpressionVisitorCreator
	{
		private readonly IXProperties _xProperties;
		private readonly ICachePermissions _cachePermissions;
		private readonly IUserIdItemIdItemAttributeSqlGenerator _itemAttributeSqlGenerator;

		public ItemPropertiesExpressionVisitorCreator(IXProperties xProperties,
			ICachePermissions cachePermissions,
			IUserIdItemIdItemAttributeSqlGenerator itemAttributeSqlGenerator)
		{
			_xProperties = xProperties;
			_cachePermissions = cachePermissions;
			_itemAttributeSqlGenerator = itemAttributeSqlGenerator;
		}

		public ItemPropertiesExpressionVisitor Create(CurrentEntityType entityType, ItemTypeInfo itemTypeInfo)
		{
			// The visitor constructor takes the item type before the entity type, the reverse of
			// this method's parameters.
			return new ItemPropertiesExpressionVisitor(_xProperties, _cachePermissions, _itemAttributeSqlGenerator, itemTypeInfo, entityType);
		}
	}
}
