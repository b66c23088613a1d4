/*
 * Mediator action to promote items matched by criteria to a target state.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion;

internal sealed record PromoteItemByItemCriteria(ItemTypeInfo ItemType, ItemCriteria ItemCriteria, string ToState, string Comments) : IAction;
