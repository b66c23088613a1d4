/*
 * Mediator request taking one ItemTypeInfo and answering with a dictionary of
 * ItemTypeForUsageCheck values keyed by string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Helpers
{
	public sealed record GetItemTypesWhereItemTypeUsed(
		ItemTypeInfo ItemType
	) : IAction<Dictionary<string, ItemTypeForUsageCheck>>
	{
	}
}
