/*
 * Result record that indexes transitions both ways: one transition per item id, and the list of
 * item ids for each transition.
 */
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition;

internal record ItemTransitions(
    IDictionary<string, LifeCycleTransitionInfo> TransitionsByItemId,
    IDictionary<LifeCycleTransitionInfo, List<string>> ItemIdsByTransition);
