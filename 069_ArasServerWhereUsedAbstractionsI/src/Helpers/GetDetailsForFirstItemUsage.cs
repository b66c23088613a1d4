/*
 * Mediator request whose answer is a nullable (ItemId, ItemTypeName, ItemTypeId) tuple, so callers
 * must handle a null result.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Helpers
{
	/// <summary>
	/// The dictionary parameter has the same type that GetItemTypesWhereItemTypeUsed answers with.
	/// </summary>
	public sealed record GetDetailsForFirstItemUsage(
		string ItemId,
		Dictionary<string, ItemTypeForUsageCheck> ItemTypesWhereItemCanBeUsed,
		IList<(string ItemId, string ItemTypeName)> ItemsWhereCheckedItemUsed
	) : IAction<(
		string ItemId,
		string ItemTypeName,
		string ItemTypeId
	)?>
	{
	}
}
