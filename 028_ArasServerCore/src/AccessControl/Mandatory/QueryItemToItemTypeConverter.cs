/*
 * Resolves a query item alias to item type metadata. CurrentItem maps to the item type held by the
 * generation context, and CurrentUser is looked up in the item type cache by its id. Any other
 * alias, compared case-sensitively, throws.
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class QueryItemToItemTypeConverter : IQueryItemToItemTypeConverter
	{
		private readonly ICacheItemType _cacheItemType;

		public QueryItemToItemTypeConverter(ICacheItemType itemTypeCache)
		{
			_cacheItemType = itemTypeCache;
		}

		public ItemTypeInfo ConvertToItemTypeInfo(string queryItemAlias, string queryItemItemTypeId, MethodGeneratorContext context)
		{
			if ("CurrentItem".Equals(queryItemAlias, StringComparison.Ordinal))
			{
				return context.ItemTypeInfo;
			}

			if ("CurrentUser".Equals(queryItemAlias, StringComparison.Ordinal))
			{
				return _cacheItemType.GetItemType(CriteriaType.Id, queryItemItemTypeId);
			}

			throw new InvalidOperationException(FormattableString.Invariant($"Unknown alias: {queryItemAlias}"));
		}
	}
}
