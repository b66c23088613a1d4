/*
 * Mediator request keyed by ItemTypeInfo and ItemId, answering with a Result map of string sets
 * and a ReferencedItemTypes set.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess
{
	public sealed record GetItemsWhereItemUsed(
		ItemTypeInfo ItemTypeInfo,
		string ItemId
	) : IAction<(
		Dictionary<string, HashSet<string>> Result,
		HashSet<string> ReferencedItemTypes
	)>
	{
	}
}
