/*
 * Declares a mediator action whose result is a nullable tuple of the using item's id, property
 * column name and item type name.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;

public sealed record GetFirstItemUsage(ItemTypeInfo ItemToCheckItemType, string ItemIdToCheck, Dictionary<string, List<string>> ItemsToDeleteIDs) : IAction<(string itemIDWhereUsed, string propColumnName, string itemTypeNameWhereUsed)?>;
