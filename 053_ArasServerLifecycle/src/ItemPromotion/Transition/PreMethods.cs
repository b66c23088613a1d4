/*
 * Packs an item type, a string Idlist and one lifecycle transition into an IAction.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition
{
  internal sealed record PreMethods(ItemTypeInfo ItemType, IList<string> Idlist, LifeCycleTransitionInfo Transition) : IAction;
}
