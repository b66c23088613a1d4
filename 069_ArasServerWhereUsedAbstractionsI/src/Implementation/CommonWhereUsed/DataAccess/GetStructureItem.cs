/*
 * Mediator request for a single WhereUsedItem, identified by a root ItemTypeInfo and an Id string.
 */
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess
{
	public sealed record GetStructureItem(ItemTypeInfo RootItemTypeInfo, string Id) : IAction<WhereUsedItem>
	{
	}
}
