/*
 * Declares an action that takes an item type's info and an id and returns relationship type id and
 * name pairs.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;

public sealed record GetRelationshipTypesWhereItemTypeUsedAsRelated(ItemTypeInfo ItemType, string Id) : IAction<IEnumerable<(string RelationshipTypeId, string RelationshipTypeName)>>
{
}
