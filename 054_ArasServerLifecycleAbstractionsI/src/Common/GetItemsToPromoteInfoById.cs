/*
 * Mediator request taking an item type and an id, answered with a PromoteItemInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Common;

public sealed record GetItemsToPromoteInfoById(ItemTypeInfo ItemType, string Id) : IAction<PromoteItemInfo>;
