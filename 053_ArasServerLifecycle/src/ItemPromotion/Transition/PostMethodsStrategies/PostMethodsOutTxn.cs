/*
 * Same XML element and transition pair as its sibling record, yet a distinct IAction type.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition.PostMethodsStrategies
{
    internal sealed record PostMethodsOutTxn(XmlElement Item, LifeCycleTransitionInfo Transition) : IAction;
}
