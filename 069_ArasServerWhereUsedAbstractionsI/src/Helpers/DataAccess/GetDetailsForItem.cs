/*
 * Declares an action that takes an item type prepared for usage checks and an item id, and yields
 * an ItemObject.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal.ObjectModel;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

public sealed record GetDetailsForItem(ItemTypeForUsageCheck ItemType, string ItemId) : IAction<ItemObject>;
