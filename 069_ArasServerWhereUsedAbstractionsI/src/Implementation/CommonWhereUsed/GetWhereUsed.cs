/*
 * Mediator request naming an item by type name and id, answering with one WhereUsedItem.
 */
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed
{
	public sealed record GetWhereUsed(string ItemTypeName, string ItemId) : IAction<DataAccess.DTO.WhereUsedItem>
	{
	}
}
