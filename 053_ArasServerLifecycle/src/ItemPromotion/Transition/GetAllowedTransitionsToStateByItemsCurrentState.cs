/*
 * Mediator request that answers with an ItemTransitions for promoting the given items, held in a
 * string-keyed dictionary, of one item type to ToState.
 */
using System.Collections.Generic;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition;

internal sealed record GetAllowedTransitionsToStateByItemsCurrentState(
    string ItemTypeName,
    Dictionary<string, PromoteItemInfo> ItemsToPromote,
    string ToState) : Aras.Mediator.IAction<ItemTransitions>;
