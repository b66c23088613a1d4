/*
 * Result-less mediator action for one item: its type, id, current state, a release flag, an old
 * map id and an optional map.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting;

public sealed record SetLifeCycleMapStartState(
    ItemTypeInfo ItemType,
    string ItemId,
    string CurrentState,
    bool SetIsReleased,
    string DefaultLcMapOldId,
    LifeCycleMapInfo? DefaultLifeCycleMap) : IAction;
