/*
 * Mediator request that takes one lifecycle transition and answers with a string.
 */
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition;

internal sealed record GetPreAndPostMethodsTransitionTemplate(LifeCycleTransitionInfo Transition) : Aras.Mediator.IAction<string>;
