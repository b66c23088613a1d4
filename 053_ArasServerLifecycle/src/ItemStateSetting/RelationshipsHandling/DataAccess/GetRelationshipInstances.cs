/*
 * Mediator action taking a source item type ID and source IDs; its result groups relationship
 * instances by relationship type.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.RelationshipsHandling;

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.DataAccess
{
    internal sealed record GetRelationshipInstances(string SourceItemTypeId, IList<string> SourceIds) : IAction<Dictionary<RelationshipTypeInfo, List<RelationshipInstance>>>;
}
