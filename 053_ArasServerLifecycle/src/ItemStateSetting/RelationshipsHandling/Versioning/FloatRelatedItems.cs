/*
 * Defines an action that carries a relationship type, a lifecycle state, and lists of relationship
 * ids and related item ids.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

#nullable enable

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.Versioning
{
    /// <summary>
    /// Positional record with no body: equality compares the two lists with their own Equals, which
    /// for List&lt;T&gt; means by reference.
    /// </summary>
    internal sealed record FloatRelatedItems(
        RelationshipTypeInfo RelTypeInfo,
        LifeCycleStateInfo LifeCycleState,
        IList<string> RelshipIds,
        IList<string> RelatedIds
    ) : IAction
    {
    }
}
