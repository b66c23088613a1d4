/*
 * Immutable mediator request, with no result value, carrying the item type, item criteria, target
 * state and comments for a promotion.
 */
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion;

internal sealed record PromoteItemDefaultImplementation(
    ItemTypeInfo ItemType,
    ItemCriteria ItemCriteria,
    string ToState,
    string Comments) : Aras.Mediator.IAction;
