/*
 * Pairs one item type's info with a map from each old item id to its new id, both fixed at
 * construction.
 */
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
	internal class ItemTypeChangedIds
	{
		internal readonly ItemTypeInfo ItemTypeInfo;
		internal readonly Dictionary<string, string> NewIdByOldId;

		internal ItemTypeChangedIds(
			ItemTypeInfo itemTypeInfo,
			Dictionary<string, string> newIdByOldId)
		{
			ItemTypeInfo = itemTypeInfo;
			NewIdByOldId = newIdByOldId;
		}
	}
}
