/*
 * Mediator request answering with a WhereUsedItem array; its second parameter has exactly the
 * tuple shape GetItemsWhereItemUsed answers with, so that answer can be passed straight in.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess
{
	public sealed record GetReferencedStructureItems(
		ItemTypeInfo RootItemTypeInfo,
		(
			Dictionary<string, HashSet<string>> Result,
			HashSet<string> ReferencedItemTypes
		) ItemsWhereItemUsedResult
	) : IAction<WhereUsedItem[]>
	{
	}
}
