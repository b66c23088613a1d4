/*
 * Pairs a single XML item element with a lifecycle transition, packaged as one IAction record.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition.PostMethodsStrategies
{
    internal sealed record PostMethodsInTxn(XmlElement Item, LifeCycleTransitionInfo Transition) : IAction;
}
