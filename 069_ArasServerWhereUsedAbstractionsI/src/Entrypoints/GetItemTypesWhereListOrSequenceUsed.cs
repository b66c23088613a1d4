/*
 * Declares an action that takes an item type name and id and returns item type id, name and label
 * tuples.
 */
using Aras.Mediator;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;

public sealed record GetItemTypesWhereListOrSequenceUsed(string ItemTypeName, string Id) : IAction<IEnumerable<(string ItemTypeId, string ItemTypeName, string ItemTypeLabel)>>;
