using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition
{
  // we have dedicated action because we may have post methods that are only invoked outside of transactions
  internal sealed record PostMethods(ItemTypeInfo ItemType, IList<string> Idlist, LifeCycleTransitionInfo Transition) : IAction;
}
