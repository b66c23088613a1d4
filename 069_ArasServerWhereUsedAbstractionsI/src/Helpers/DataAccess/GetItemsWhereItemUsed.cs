/*
 * Declares an action that takes string-keyed item types and the item id to check, and returns a
 * sequence of lists of (item id, property id) pairs.
 */
using Aras.Mediator;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

public sealed record GetItemsWhereItemUsed(Dictionary<string, ItemTypeForUsageCheck> ItemTypesWhereItemCanBeUsed, string ItemIdToCheck) : IAction<IEnumerable<IList<(string ItemIDWhereUsed, string PropID)>>>
{
}
