/*
 * Mediator action with no result type, bundling an item type, an id list, transition and
 * target-state ids, and instructions.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting;

public sealed record SetItemState(
    ItemTypeInfo ItemTypeDef,
    IList<string> Idlist,
    string TransitionId,
    string NewStateId,
    SetItemStateInstructions Instructions) : IAction;
