/*
 * Request record carrying an item type, its id list, the new lifecycle state and the instructions
 * for setting item state.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.UpdateItemsState;

public sealed record UpdateItemsStateInDb(
  ItemTypeInfo ItemTypeDef, IList<string> Idlist, LifeCycleStateInfo NewLifeCycleState, SetItemStateInstructions Instructions
) : IAction;
